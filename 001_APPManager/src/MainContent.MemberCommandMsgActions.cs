/*
 * Runs the UI actions that MainContent takes in response to member, login and connection messages.
 * These actions include showing login-error, forced-login, blacklist, reconnect and payment
 * dialogs, updating the shown login ID and membership expiry, resetting stored account passwords,
 * and tearing down windows and cached data after logout. Most methods wrap their work in try/catch
 * and log failures through I4Framework.Func.SystemLogger so a UI error does not reach the caller;
 * a few static ones swallow exceptions silently, and three have no handler at all. State is shared
 * through MainContent's static fields such as login_id, loginWin, connWin and member_left_day, and
 * through other windows' static self references. The password-expiry path runs from
 * ShowLoginErrorDialog through button handlers into ChangeExpiredPassword or KeepCurrentPassword.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices.AccountManagement;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Net.NetworkInformation;
using System.Security.Principal;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using APPManager.SystemManager;
using CefSharp;
using I4Framework;
using Newtonsoft.Json;
using TCoreAPI;
using Xceed.Wpf.Toolkit;
using FormsMessageBox = System.Windows.Forms.MessageBox;
using FormsMessageBoxButtons = System.Windows.Forms.MessageBoxButtons;
using FormsMessageBoxDefaultButton = System.Windows.Forms.MessageBoxDefaultButton;
using FormsMessageBoxIcon = System.Windows.Forms.MessageBoxIcon;
using FormsMessageBoxOptions = System.Windows.Forms.MessageBoxOptions;
using FormsDialogResult = System.Windows.Forms.DialogResult;
using ReadINI;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Writes errmsg into the open two-step authentication window registered under broker_acc;
        /// when no window is registered for that key, nothing happens and no window is created.
        /// </summary>
        private void ShowAuthenticationTwoStepMessage(string broker_acc, string errmsg)
        {
            try
            {
                if (AuthenticationTwoStepWindow.dict_win.ContainsKey(broker_acc))
                {
                    AuthenticationTwoStepWindow.dict_win[broker_acc].textBlock_msg.Text = errmsg;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(
                    I4Framework.Define.LogStatus.Error,
                    this,
                    new string[] { ex.Message + Environment.NewLine + ex.StackTrace }
                );
            }
        }

        /// <summary>
        /// Wrapper that keeps an exception from ShowSettlementWindow from escaping; the failure is
        /// logged with its stack trace instead.
        /// </summary>
        private void ShowSettlementWindowSafely(string broker_account)
        {
            try
            {
                ShowSettlementWindow(broker_account);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(
                    I4Framework.Define.LogStatus.Error,
                    this,
                    new string[] { ex.Message + Environment.NewLine + ex.StackTrace }
                );
            }
        }

        /// <summary>
        /// Launches an app through Common.ExecMCApp; any exception is discarded without logging, so
        /// a failed launch leaves no trace here.
        /// </summary>
        private static void RunMCApp(string name, string tag)
        {
            try
            {
                Common.ExecMCApp(name, tag, 0);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Empties both places messages are shown: the message box container's stack panel and, if
        /// the announcement window exists, its own message list.
        /// </summary>
        private void ClearAllMessages()
        {
            try
            {
                MainContent.messageBoxContainer.msg_stackPanel.Children.Clear();
                if (MainContent.announceWin != null)
                {
                    MainContent.announceWin.ClearMessage();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(
                    I4Framework.Define.LogStatus.Error,
                    this,
                    new string[] { ex.Message + Environment.NewLine + ex.StackTrace }
                );
            }
        }

        /// <summary>
        /// Chooses the login ID text and pushes it to the status bar and the floating-mode control,
        /// skipping either one that has no live instance.
        /// </summary>
        private void UpdateLoginIdDisplay()
        {
            try
            {
                string login_id_text = MainContent.login_id;
                // For TC4 or MCTrader builds the ID comes from Common.loginData instead of
                // MainContent.login_id; a purely numeric ID is masked through
                // TCoreAPI.Util.MaskID, while any other ID is shown as it is.
                if (Common.IsTC4 || Common.version_type == Common.VersionType.MCTrader)
                {
                    decimal number;
                    // decimal.TryParse is used only as a numeric test; the parsed number is not
                    // used afterwards.
                    if (decimal.TryParse(Common.loginData.Id, out number))
                    {
                        login_id_text = TCoreAPI.Util.MaskID(Common.loginData.Id);
                    }
                    else
                    {
                        login_id_text = Common.loginData.Id;
                    }
                }
                if (StatusBar.self != null)
                {
                    StatusBar.self.ChangeLoginID(login_id_text);
                }
                if (FloatingModeUserControl.self != null)
                {
                    FloatingModeUserControl.self.ChangeLoginID(login_id_text);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(
                    I4Framework.Define.LogStatus.Error,
                    this,
                    new string[] { ex.Message + Environment.NewLine + ex.StackTrace }
                );
            }
        }

        /// <summary>
        /// Puts the UI back into its logged-out state: disables menu entries, hides windows,
        /// switches the page and clears cached account and connection data. msgCode is passed on to
        /// ShowMainWindow.
        /// </summary>
        private void ResetAfterLogout(int msgCode)
        {
            try
            {
                // The login menu item is disabled and relabelled here; EnableLoginMenuItem turns
                // it back on later.
                loginMenuItem.Enabled = false;
                loginMenuItem.Text =
                    ((object)I4Framework.Func.GetResource("APPM.k807", null)).ToString();
                // Only tray menu items whose Tag is one of the listed values are disabled;
                // untagged items and entries that are not ToolStripMenuItem are left as they are.
                foreach (object item in MainContent.m_notifyIcon.ContextMenuStrip.Items)
                {
                    System.Windows.Forms.ToolStripMenuItem menuItem =
                        item as System.Windows.Forms.ToolStripMenuItem;
                    if (menuItem != null && menuItem.Tag != null)
                    {
                        string tag = menuItem.Tag.ToString();
                        if (
                            tag == "1"
                            || tag == "2"
                            || tag == "3"
                            || tag == "4"
                            || tag == "5"
                            || tag == "m2_apps_management"
                        )
                        {
                            menuItem.Enabled = false;
                        }
                    }
                }
                // The main window is hidden and re-shown only when windowSate is not -3; with -3
                // the window state is left untouched.
                if (MainContent.windowSate != -3)
                {
                    I4Framework.Prop.MainWindow.Hide();
                    // When a login had happened, the main window is shown again with msgCode and
                    // the privacy-terms window is opened after it.
                    if (MainContent.islogined)
                    {
                        ShowMainWindow(true, -1, -1, msgCode, false, false);
                        MainContent.ShowPrivacyTermsWindow();
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(
                    I4Framework.Define.LogStatus.Error,
                    this,
                    new string[] { ex.Message + Environment.NewLine + ex.StackTrace }
                );
            }

            // A separate try block, so a failure while resetting menus or the main window above
            // still lets the page switch and data clearing run.
            try
            {
                // With ShowApps "1", page 1 is shown unless MainWindowPostfix is "4", in which
                // case the current page stays; any other ShowApps value selects page 3.
                if (MainContent.ShowApps == "1")
                {
                    if (MainContent.MainWindowPostfix != "4")
                    {
                        ShowPage(1, 1, "", "", true);
                    }
                }
                else
                {
                    ShowPage(3, 1, "", "", true);
                }

                // A live TradeAccount instance clears its own data; without one, the static
                // collections are cleared directly, so either way no accounts from the previous
                // session remain.
                if (TradeAccount.self != null)
                {
                    TradeAccount.self.ClearData();
                }
                else
                {
                    TradeAccount.dict_broker_name.Clear();
                    TradeAccount.dict_broker_canChangePwd.Clear();
                    TradeAccount.dict_account.Clear();
                    TradeAccount.hash_trade_account.Clear();
                    TradeAccount.hash_trade_account2.Clear();
                    TradeAccount.hash_trade_group_default.Clear();
                    TradeAccount.hash_trade_group.Clear();
                    TradeAccount.dict_subBrokerAcc_status.Clear();
                    TradeAccount.dict_brokerAcc_subAcc.Clear();
                    TradeAccount.dict_account_inventorID.Clear();
                    TradeAccount.dict_mainBrokerAcc_status.Clear();
                    TradeAccount.dict_brokerGroupAcc_status.Clear();
                }
                // Connection lists and the page panels are cleared so the next login starts from
                // empty lists.
                ConnectionWindow.connDatas.Clear();
                ConnectionWindow.connDatas_login.Clear();
                MainContent.page3.stackPanel1.Children.Clear();
                MainContent.page3.stackPanel2.Children.Clear();
                MainContent.page4.stackPanel1.Children.Clear();

                if (MainContent.appStoreWin != null)
                {
                    MainContent.appStoreWin.Hide();
                }
                if (MainContent.connWin != null)
                {
                    MainContent.connWin.Hide();
                }
                if (MainContent.helpWin != null)
                {
                    MainContent.helpWin.Hide();
                }
                if (MainContent.announceWin != null)
                {
                    MainContent.announceWin.Hide();
                }
                if (MainContent.quoteWin != null)
                {
                    MainContent.quoteWin.Hide();
                }
                if (MainContent.priceWin != null)
                {
                    MainContent.priceWin.Hide();
                }
                // The risk window is hidden only in the TW version; in other versions it is not
                // touched here.
                if (
                    Common.version_type == Common.VersionType.TW
                    && MainContent.riskWin != null
                )
                {
                    MainContent.riskWin.Hide();
                }
                if (MainContent.mcgoWin != null)
                {
                    MainContent.mcgoWin.Hide();
                }
                if (MainContent.allSettingWin != null)
                {
                    MainContent.allSettingWin.Hide();
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(
                    I4Framework.Define.LogStatus.Error,
                    this,
                    new string[] { ex.Message + Environment.NewLine + ex.StackTrace }
                );
            }
        }

        /// <summary>
        /// Turns the login menu item back on after ResetAfterLogout disabled it; a failure is
        /// logged.
        /// </summary>
        private void EnableLoginMenuItem()
        {
            try
            {
                loginMenuItem.Enabled = true;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(
                    I4Framework.Define.LogStatus.Error,
                    this,
                    new string[] { ex.Message + Environment.NewLine + ex.StackTrace }
                );
            }
        }

        /// <summary>
        /// Finds the account whose broker name contains brokerName and whose account equals
        /// loginId, asks TradeAccountAPI to reset its password, and clears the password cached on
        /// the list item.
        /// </summary>
        private void ResetTradeAccountPassword(string brokerName, string loginId)
        {
            try
            {
                // Each panel is searched separately and stops at its first match, so at most one
                // item per panel is reset. A matching item in both panels leads to two reset
                // calls. If TradeAccount.self is null, the exception is caught and logged and
                // nothing is reset.
                foreach (AccountListItem item in TradeAccount.self.stackPanel1.Children)
                {
                    // brokerName is a substring match while the account must match exactly; for
                    // example brokerName "AB" also matches an item named "XABY".
                    if (item.brokerName.Contains(brokerName) && item.account == loginId)
                    {
                        MainContent.TradeAccountAPI.ResetAccountPassword(item.brokerID, item.account);
                        I4Framework.Func.SystemLogger(
                            I4Framework.Define.LogStatus.Attention,
                            this,
                            new string[]
                            {
                                "ResetAccountPassword BrokerID=" + item.brokerID + " InventorID=" + item.account
                            }
                        );
                        item.password = "";
                        break;
                    }
                }
                foreach (AccountListItem item in TradeAccount.self.stackPanel2.Children)
                {
                    if (item.brokerName.Contains(brokerName) && item.account == loginId)
                    {
                        MainContent.TradeAccountAPI.ResetAccountPassword(item.brokerID, item.account);
                        I4Framework.Func.SystemLogger(
                            I4Framework.Define.LogStatus.Attention,
                            this,
                            new string[]
                            {
                                "ResetAccountPassword BrokerID=" + item.brokerID + " InventorID=" + item.account
                            }
                        );
                        item.password = "";
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(
                    I4Framework.Define.LogStatus.Error,
                    this,
                    new string[] { ex.Message + Environment.NewLine + ex.StackTrace }
                );
            }
        }

        /// <summary>
        /// Shows a non-modal dialog whose preset text gets msgText appended on a new line. Any
        /// exception from building or showing it is discarded silently.
        /// </summary>
        private static void ShowLoginMessageDialog(string msgText)
        {
            try
            {
                DialogWindow win = new DialogWindow(98, true, "", "", true);
                win.text3.Text = win.text3.Text + Environment.NewLine + msgText;
                try
                {
                    // The dialog is owned by the main window only when the main window may be
                    // shown and is already loaded; an unloaded owner would make the Owner
                    // assignment fail.
                    if (
                        MainContent.DoNotShowMainWindow != "1"
                        && Application.Current.MainWindow.IsLoaded
                    )
                    {
                        win.Owner = Application.Current.MainWindow;
                    }
                    // With MainWindowPostfix "4" the dialog is centred on the screen instead of
                    // relative to its owner.
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(
                        I4Framework.Define.LogStatus.Error,
                        Application.Current,
                        new string[] { ex.Message + Environment.NewLine + ex.StackTrace }
                    );
                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    win.ShowInTaskbar = true;
                }
                // Topmost is set, the window is shown and activated, then Topmost is cleared,
                // which brings it to the front once without keeping it above other windows.
                win.Topmost = true;
                win.Show();
                win.Activate();
                win.Topmost = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Wrapper that logs, rather than propagates, any exception from ShowAnnouncement.
        /// </summary>
        private void ShowAnnouncementSafely(string date, string time, string msgTitle, string msg, string url)
        {
            try
            {
                ShowAnnouncement(date, time, msgTitle, msg, url);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(
                    I4Framework.Define.LogStatus.Error,
                    this,
                    new string[] { ex.Message + Environment.NewLine + ex.StackTrace }
                );
            }
        }

        /// <summary>
        /// Asks the user in a modal dialog whether to drop and re-establish the connection for
        /// brokerID and loginId; both the question and a cancel are logged.
        /// </summary>
        private void AskDisconnectAndConnect(string brokerID, string brokerName, string loginId)
        {
            try
            {
                I4Framework.Func.SystemLogger(
                    I4Framework.Define.LogStatus.Attention,
                    this,
                    new string[] { "詢問是否 斷線重連 " + brokerID + " " + loginId }
                );
                // The dialog text argument is the broker name and login ID joined by a space, so
                // the user sees which account is meant.
                DialogWindow win = new DialogWindow(78, true, "", brokerName + " " + loginId, true);
                try
                {
                    if (
                        MainContent.DoNotShowMainWindow != "1"
                        && Application.Current.MainWindow.IsLoaded
                    )
                    {
                        win.Owner = Application.Current.MainWindow;
                    }
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(
                        I4Framework.Define.LogStatus.Error,
                        Application.Current,
                        new string[] { ex.Message + Environment.NewLine + ex.StackTrace }
                    );
                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    win.ShowInTaskbar = true;
                }
                win.Topmost = true;
                // ShowDialog blocks until the user answers, so DialogResult is final when it is
                // read below.
                win.ShowDialog();
                // Only an explicit true triggers ConnectionWindow.DisconnectAndConnect; false or a
                // closed window (null) counts as cancel.
                if (win.DialogResult == true)
                {
                    ConnectionWindow.self.DisconnectAndConnect(brokerID, loginId);
                }
                else
                {
                    I4Framework.Func.SystemLogger(
                        I4Framework.Define.LogStatus.Attention,
                        this,
                        new string[] { "斷線重連 取消 " + brokerID + " " + loginId }
                    );
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(
                    I4Framework.Define.LogStatus.Error,
                    this,
                    new string[] { ex.Message + Environment.NewLine + ex.StackTrace }
                );
            }
        }

        /// <summary>
        /// Resets the stored password of a connection's account through TradeAccountAPI and logs
        /// the IDs used.
        /// </summary>
        private void ResetConnectionPassword(ConnectionData connData)
        {
            try
            {
                // SelectBrokerID is preferred and BrokerID is the fallback when it is null or
                // empty.
                string brokerID = connData.SelectBrokerID;
                if (string.IsNullOrEmpty(connData.SelectBrokerID))
                {
                    brokerID = connData.BrokerID;
                }
                // A comma-separated list is cut to its first entry, e.g. "B1,B2" becomes "B1".
                // IndexOf > 0 means a value that starts with a comma, like ",B2", is passed on
                // whole.
                if (brokerID.IndexOf(",") > 0)
                {
                    brokerID = brokerID.Split(new char[] { ',' })[0];
                }
                MainContent.TradeAccountAPI.ResetAccountPassword(brokerID, connData.InventorID);
                // The log records BrokerID and SelectBrokerID as stored on connData, not the
                // resolved brokerID that was passed to the API.
                I4Framework.Func.SystemLogger(
                    I4Framework.Define.LogStatus.Attention,
                    this,
                    new string[]
                    {
                        "ResetAccountPassword BrokerID=" + connData.BrokerID
                        + " SelectBrokerID=" + connData.SelectBrokerID
                        + " InventorID=" + connData.InventorID
                    }
                );
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(
                    I4Framework.Define.LogStatus.Error,
                    this,
                    new string[] { ex.Message + Environment.NewLine + ex.StackTrace }
                );
            }
        }

        /// <summary>
        /// Removes the account from the connection window; if connWin is null or the call throws,
        /// the error is logged against the application.
        /// </summary>
        private static void DeleteConnectionAccount(string brokerID, string loginId)
        {
            try
            {
                MainContent.connWin.DeleteAccount(brokerID, loginId);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(
                    I4Framework.Define.LogStatus.Error,
                    Application.Current,
                    new string[] { ex.Message + Environment.NewLine + ex.StackTrace }
                );
            }
        }

        /// <summary>
        /// Shows the blacklist warning, reusing the window if it is already open. Whether
        /// CloseSystem runs depends on enableBlackListProcess and the user's answer.
        /// </summary>
        private void ShowBlackListWarning(string enableBlackListProcess, string msgText)
        {
            try
            {
                // An already open and loaded window is only updated with the new data and raised;
                // ShowDialog is not called again.
                if (BlackListWindow.isShowingWindow && BlackListWindow.self.IsLoaded)
                {
                    BlackListWindow.self.SetData(enableBlackListProcess, msgText);
                    BlackListWindow.self.Topmost = true;
                    DialogWindow.list_all_dialogWindow.Add(BlackListWindow.self);
                    // With enableBlackListProcess "2" the system is closed regardless of what the
                    // user chose.
                    if (enableBlackListProcess == "2")
                    {
                        I4Framework.Func.SystemLogger(
                            I4Framework.Define.LogStatus.Attention,
                            this,
                            new string[] { "MsgCode=-268 --> CloseSystem by force" }
                        );
                        CloseSystem(true, false, true, true);
                    }
                    else if (BlackListWindow.self != null && BlackListWindow.self.DialogResult == true)
                    {
                        I4Framework.Func.SystemLogger(
                            I4Framework.Define.LogStatus.Attention,
                            this,
                            new string[] { "MsgCode=-268 --> CloseSystem by user" }
                        );
                        CloseSystem(true, false, true, true);
                    }
                }
                else
                {
                    // No usable window is open, so a new one is created, registered in
                    // list_all_dialogWindow and shown modally.
                    BlackListWindow win = new BlackListWindow(enableBlackListProcess, msgText);
                    try
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(
                            I4Framework.Define.LogStatus.Error,
                            Application.Current,
                            new string[] { ex.Message + Environment.NewLine + ex.StackTrace }
                        );
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        win.ShowInTaskbar = true;
                    }
                    win.Topmost = true;
                    DialogWindow.list_all_dialogWindow.Add(win);
                    // ShowDialog blocks, so the forced-close check and the DialogResult check
                    // below see the user's final answer.
                    win.ShowDialog();
                    if (enableBlackListProcess == "2")
                    {
                        I4Framework.Func.SystemLogger(
                            I4Framework.Define.LogStatus.Attention,
                            this,
                            new string[] { "MsgCode=-268 --> CloseSystem by force" }
                        );
                        CloseSystem(true, false, true, true);
                    }
                    else if (win.DialogResult == true)
                    {
                        I4Framework.Func.SystemLogger(
                            I4Framework.Define.LogStatus.Attention,
                            this,
                            new string[] { "MsCode=-268 --> CloseSystem by user" }
                        );
                        CloseSystem(true, false, true, true);
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(
                    I4Framework.Define.LogStatus.Error,
                    this,
                    new string[] { ex.Message + Environment.NewLine + ex.StackTrace }
                );
            }
        }

        /// <summary>
        /// Shows the VIP payment dialog, given MCVipPayUrl, centred on the screen with a taskbar
        /// button and no owner. Any exception is discarded silently.
        /// </summary>
        private static void ShowVipPayDialog(string MCVipPayUrl)
        {
            try
            {
                DialogWindow win = new DialogWindow(95, true, "", MCVipPayUrl, true);
                try
                {
                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    win.ShowInTaskbar = true;
                }
                catch (Exception ex)
                {
                    I4Framework.Func.SystemLogger(
                        I4Framework.Define.LogStatus.Error,
                        Application.Current,
                        new string[] { ex.Message + Environment.NewLine + ex.StackTrace }
                    );
                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    win.ShowInTaskbar = true;
                }
                // Same raise-once pattern as the other dialogs: Topmost is on only while the
                // window is shown and activated.
                win.Topmost = true;
                win.Show();
                win.Activate();
                win.Topmost = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Passes the expiry date text to the status bar when one exists; there is no exception
        /// handling here.
        /// </summary>
        private static void ShowStatusBarExpire(string date)
        {
            if (StatusBar.self != null)
            {
                StatusBar.self.ShowExpire(date);
            }
        }

        /// <summary>
        /// Looks up the permission ID for the current TACRegion, fetches its expiry from memberAPI
        /// and keeps the smallest remaining day count seen so far in MainContent's static member
        /// fields.
        /// </summary>
        private void UpdateMemberExpire(Dictionary<string, string> dict_expire)
        {
            try
            {
                string permission = "";
                // A missing region key or a non-integer permission value leaves all member fields
                // unchanged.
                if (dict_expire.TryGetValue(MainContent.TACRegion, out permission))
                {
                    int permissionId = 0;
                    if (int.TryParse(permission, out permissionId))
                    {
                        string expire = MainContent.memberAPI.GetPermissionExpire(permissionId);
                        Trace.WriteLine(
                            "GetPermissionExpire(" + permissionId.ToString() + ") = " + expire
                        );
                        // The expiry is parsed with the current culture and reformatted to
                        // "yyyy/MM/dd"; a value that cannot be parsed throws and is logged by the
                        // catch below.
                        DateTime expireDate = Convert.ToDateTime(expire);
                        expire = expireDate.ToString("yyyy/MM/dd");
                        // Today is rebuilt from its formatted date, which drops the time of day,
                        // so left counts whole days from midnight.
                        DateTime today = Convert.ToDateTime(
                            DateTime.Now.ToString("yyyy/MM/dd"),
                            System.Globalization.CultureInfo.InvariantCulture
                        );
                        TimeSpan left = expireDate.Subtract(today);
                        // int.MinValue marks that no expiry has been recorded yet. After that, a
                        // later permission only replaces the stored values when it leaves fewer
                        // days.
                        if (
                            MainContent.member_left_day == int.MinValue
                            || left.Days < MainContent.member_left_day
                        )
                        {
                            // Example: an expiry five days after today gives left.Days = 5. That
                            // value is stored, member_expire takes the formatted date, and since 5
                            // < 7 is_member_expired becomes true. An already-passed expiry gives a
                            // negative count, which is stored as 0.
                            MainContent.member_left_day = left.Days;
                            if (MainContent.member_left_day < 0)
                            {
                                MainContent.member_left_day = 0;
                            }
                            MainContent.member_expire = expire;
                            // is_member_expired is only ever set to true here; nothing in this
                            // method sets it back to false.
                            if (MainContent.member_left_day < 7)
                            {
                                MainContent.is_member_expired = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(
                    I4Framework.Define.LogStatus.Error,
                    this,
                    new string[] { ex.Message + Environment.NewLine + ex.StackTrace }
                );
            }
        }

        /// <summary>
        /// Retries the login with force enabled, passing onlyLoginDCore through, either directly or
        /// after the user confirms a prompt. Only TCoreLoginWindow4 and TCoreLoginWindow5 login
        /// windows are handled; any other type does nothing.
        /// </summary>
        private void ConfirmForceLogin(bool onlyLoginDCore)
        {
            try
            {
                // When ForceLogin is already set, the login is retried without asking.
                if (Common.loginData.ForceLogin)
                {
                    TCoreLoginWindow4 loginWindow4 = MainContent.loginWin as TCoreLoginWindow4;
                    if (loginWindow4 != null)
                    {
                        loginWindow4.DoLogin(true, 0, true, onlyLoginDCore);
                    }
                    else
                    {
                        TCoreLoginWindow5 loginWindow5 = MainContent.loginWin as TCoreLoginWindow5;
                        if (loginWindow5 != null)
                        {
                            loginWindow5.DoLogin(true, 0, true, onlyLoginDCore);
                        }
                    }
                }
                else
                {
                    // The prompt text is three resource strings joined by newlines; a missing
                    // resource contributes an empty string via the null-conditional ToString.
                    string text =
                        ((object)I4Framework.Func.GetResource("ForceLoginWindow.k04", (object)""))?.ToString()
                        + Environment.NewLine
                        + ((object)I4Framework.Func.GetResource("ForceLoginWindow.k05", (object)""))?.ToString()
                        + Environment.NewLine
                        + ((object)I4Framework.Func.GetResource("ForceLoginWindow.k06", (object)""))?.ToString();
                    TCoreAPI.DialogWindow win = new TCoreAPI.DialogWindow(false);
                    // The owner is first set to the main window, then replaced by the login window
                    // if that is loaded, so the login window wins when both are available.
                    if (
                        MainContent.DoNotShowMainWindow != "1"
                        && Application.Current.MainWindow.IsLoaded
                    )
                    {
                        win.Owner = Application.Current.MainWindow;
                    }
                    if (MainContent.loginWin.IsLoaded)
                    {
                        win.Owner = MainContent.loginWin;
                    }
                    win.txtBlock1.Text = text;
                    win.Width = 350;
                    win.ShowDialog();
                    // Only a confirmed dialog repeats the login; cancelling leaves the login
                    // window as it is.
                    if (win.DialogResult == true)
                    {
                        TCoreLoginWindow4 loginWindow4 = MainContent.loginWin as TCoreLoginWindow4;
                        if (loginWindow4 != null)
                        {
                            loginWindow4.DoLogin(true, 0, true, onlyLoginDCore);
                        }
                        else
                        {
                            TCoreLoginWindow5 loginWindow5 = MainContent.loginWin as TCoreLoginWindow5;
                            if (loginWindow5 != null)
                            {
                                loginWindow5.DoLogin(true, 0, true, onlyLoginDCore);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(
                    I4Framework.Define.LogStatus.Error,
                    this,
                    new string[] { ex.Message + Environment.NewLine + ex.StackTrace }
                );
            }
        }

        /// <summary>
        /// Shows Common.loginData.ErrMsg in a modal dialog. For msgCode -23 and for ITS106
        /// messages, the buttons are reconfigured to offer a follow-up action.
        /// </summary>
        private void ShowLoginErrorDialog(int msgCode, string msgText)
        {
            try
            {
                TCoreAPI.DialogWindow win = new TCoreAPI.DialogWindow(false);
                // The No button starts hidden, so a plain error shows a single OK button; the two
                // special cases make it visible again.
                win.btn_no.Visibility = Visibility.Collapsed;
                if (
                    MainContent.DoNotShowMainWindow != "1"
                    && Application.Current.MainWindow.IsLoaded
                )
                {
                    win.Owner = Application.Current.MainWindow;
                }
                if (MainContent.loginWin.IsLoaded)
                {
                    win.Owner = MainContent.loginWin;
                }
                win.txtBlock1.Text = Common.loginData.ErrMsg;
                win.Width = 350;

                // For -23 a Cancel button is added. OK is relabelled to open
                // Common.OpenCertificateUrl only when a CertificateUrl global value is configured.
                if (msgCode == -23)
                {
                    win.btn_no.Visibility = Visibility.Visible;
                    win.btn_no.Content =
                        ((object)I4Framework.Func.GetResource("TCoreAPI.DialogWindow.k002", (object)"取消")).ToString();
                    if (
                        !string.IsNullOrEmpty(
                            I4Framework.Func.GetAppGlobalPermanentData("CertificateUrl", "", false)
                        )
                    )
                    {
                        win.btn_ok.Content =
                            ((object)I4Framework.Func.GetResource("TCoreLogin.Certificate", (object)"申請憑證")).ToString();
                        win.btn_ok.Click += (sender, args) => Common.OpenCertificateUrl();
                    }
                }
                else if (msgText.ToUpper().Contains("ITS106"))
                {
                    // The first space-separated token is split on '-'. For example "X-B1-Y-K-V1-V2
                    // text" gives parts X, B1, Y, K, V1, V2, so broker = "B1", key = "K" and value
                    // = "V1-V2". A token with fewer than four parts throws, and the catch logs it
                    // without showing the dialog.
                    string code = msgText.Split(new char[] { ' ' })[0];
                    string[] parts = code.Split(new char[] { '-' });
                    string broker = parts[1];
                    string broker_acc = broker + "-" + Common.loginData.Id;
                    string key = parts[3];
                    string value = "";
                    // Parts from index 4 onward are joined back with '-', so a value that itself
                    // contains dashes is kept whole.
                    for (int idx = 4; idx < parts.Length; idx++)
                    {
                        if (value.Length > 0)
                        {
                            value += "-";
                        }
                        value += parts[idx];
                    }
                    // When text follows the code, "-B1-Y-K-V1-V2" (every part after the first,
                    // each preceded by '-') is removed from ErrMsg before display; a message that
                    // is only the code is shown unchanged.
                    if (msgText.Split(new char[] { ' ' }).Length > 1)
                    {
                        code = "-" + parts[1] + "-" + parts[2] + "-" + parts[3] + "-" + value;
                        win.txtBlock1.Text = Common.loginData.ErrMsg.Replace(code, "");
                    }
                    win.btn_no.Visibility = Visibility.Visible;
                    win.btn_ok.Content =
                        ((object)I4Framework.Func.GetResource("TCoreLogin.ChangePassword", (object)"立即變更")).ToString();
                    win.btn_no.Content =
                        ((object)I4Framework.Func.GetResource("TCoreLogin.NoChangePassword", (object)"暫不變更")).ToString();
                    // The handlers capture broker_acc, broker, key and value from this message, so
                    // each button acts on the account that produced the error.
                    win.btn_ok.Click += (sender, args) => ChangeExpiredPassword(broker_acc);
                    win.btn_no.Click += (sender, args) => KeepCurrentPassword(broker, key, value);
                }
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(
                    I4Framework.Define.LogStatus.Error,
                    this,
                    new string[] { ex.Message + Environment.NewLine + ex.StackTrace }
                );
            }
        }

        /// <summary>
        /// Lets the user change an expired password, then restores the connection state according
        /// to version and result. The branch order below decides whether TCore is restarted.
        /// </summary>
        private void ChangeExpiredPassword(string broker_acc)
        {
            string url = I4Framework.Func.GetAppGlobalPermanentData("ChangePwdUrl2", "", false);
            // A configured ChangePwdUrl2 is opened with the system handler and replaces the in-app
            // dialog entirely.
            if (!string.IsNullOrEmpty(url))
            {
                Process.Start(new ProcessStartInfo(url));
                return;
            }

            DialogWindow_ChangePassword win = new DialogWindow_ChangePassword(0, false);
            win.m_broker_account = broker_acc;
            win.Title =
                ((object)I4Framework.Func.GetResource("APPM.k1922", (object)"Password Expired Change Password")).ToString();
            win.ShowInTaskbar = false;
            win.Topmost = true;
            DialogWindow.list_all_dialogWindow.Add(win);
            // With MainWindowPostfix "4" the dialog is centred on the screen; otherwise the main
            // window is brought up first so the dialog appears over it.
            if (MainContent.MainWindowPostfix == "4")
            {
                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            else
            {
                ShowMainWindow(true, -1, -1, -1, false, false);
            }
            win.ShowDialog();

            // A dialog closed without any result skips all follow-up steps.
            if (!win.DialogResult.HasValue)
            {
                return;
            }

            // In the TW version TCore is always restarted, whatever the result. WaitTCoreExit must
            // finish before PrepareMemberAPI and ConnectTCore, so the new connection is not made
            // to a process that is still exiting.
            if (Common.IsTW)
            {
                MainContent.KillProcess("TCore", false, true, false);
                MainContent.WaitTCoreExit();
                PrepareMemberAPI();
                MainContent.ConnectTCore(true);
                ShowMainWindow(true, -1, -1, -1, false, false);
                return;
            }

            // On success with a logged-in user, the connection window is shown on the current
            // screen if it exists, otherwise the main window; with an empty login_id nothing more
            // happens.
            if (win.DialogResult.GetValueOrDefault())
            {
                if (MainContent.login_id != "")
                {
                    if (MainContent.connWin != null)
                    {
                        MainContent.connWin.Show();
                        MainContent.connWin.Activate();
                        Common.ShowWindowInCurrentScreen(MainContent.connWin);
                        return;
                    }
                    ShowMainWindow(true, -1, -1, -1, false, false);
                }
            }
            else if (MainContent.NewAppManager == "2" || MainContent.MainWindowPostfix == "4")
            {
                if (MainContent.login_id != "")
                {
                    if (MainContent.connWin != null)
                    {
                        MainContent.connWin.Show();
                        MainContent.connWin.Activate();
                        Common.ShowWindowInCurrentScreen(MainContent.connWin);
                        return;
                    }
                    ShowMainWindow(true, -1, -1, -1, false, false);
                }
            }
            else
            {
                MainContent.KillProcess("TCore", false, true, false);
                MainContent.WaitTCoreExit();
                PrepareMemberAPI();
                MainContent.ConnectTCore(true);
                ShowMainWindow(true, -1, -1, -1, false, false);
            }
        }

        /// <summary>
        /// Records the choice to keep the current password in LoginTmp_&lt;broker&gt;.ini under
        /// TCoreRelease\Configs, storing key as Name and value as Value for the current login ID,
        /// then repeats the login.
        /// </summary>
        private static void KeepCurrentPassword(string broker, string key, string value)
        {
            string path =
                I4Framework.Prop.AppRootPath + "TCoreRelease\\Configs\\LoginTmp_" + broker + ".ini";
            TCoreAPI.Util.WriteString(Common.loginData.Id, "Name", key, path, "utf-8");
            TCoreAPI.Util.WriteString(Common.loginData.Id, "Value", value, path, "utf-8");
            // Only a TCoreLoginWindow5 login window triggers the repeated login; with any other
            // login window the file is written but no login click follows.
            TCoreLoginWindow5 loginWindow5 = MainContent.loginWin as TCoreLoginWindow5;
            if (loginWindow5 != null)
            {
                loginWindow5.btn_login_Click(null, null);
            }
        }
    }
}
