/*
 * Handles several jobs of the main content control around the tray and system events. Topic
 * callbacks from memberAPI are logged, copied into a struct and queued for a single lazily created
 * TopicWorker. Settlement windows are kept one per broker account in dict_settlementWin, and each
 * request publishes a CTP_SETTLEMENT topic. Controller zip packages replace their existing folders
 * and have their version stamped. The tray context menu is built around the static m_notifyIcon,
 * every item routing its clicks to mi_Click by Tag, and the apps submenu is rebuilt each time it
 * opens.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Markup;
using System.Windows.Forms;
using TCoreAPI;
using System.IO;
using Microsoft.Win32;
using System.Text;
using I4Framework;
using I4Framework.Serializable;
using System.Xml;
using System.Xml.Serialization;
using System.Threading;
using Xceed.Wpf.Toolkit;
using System.Windows.Controls.Primitives;
using System.Drawing;
using Xceed.Wpf.Toolkit.Primitives;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Data;
using CefSharp;
using Newtonsoft.Json.Linq;
using System.Data.OleDb;
using CefSharp.Wpf;
using db = TCoreAPI.Util;
using static APPManager.Common;
using static I4Framework.Func;

namespace APPManager
{
    /// <summary>
    /// MainContent.xaml 的互動邏輯
    /// </summary>
    public partial class MainContent : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
    {
        #region MemberAPI_OnSetTopic
        /// <summary>
        /// Runs on each topic callback. It logs, copies the four values into a
        /// MemberAPIOnSetTopicStruct and adds it to TopicQueue. The first call creates and starts
        /// worker_topic, and later calls call Resume on that same worker instead of creating
        /// another.
        /// </summary>
        private void memberAPI_OnSetTopic(string strTopic, int lParam, string strParam, ref object pvParam)
        {
            // Every topic except REPLAY.SystemTimeChanged is logged together with its numeric and
            // string parameters.
            if (strTopic != "REPLAY.SystemTimeChanged")
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, "[memberAPI_OnSetTopic] strTopic=" + strTopic + " lParam=" + lParam.ToString() + " strParam=" + strParam);
            }
            
            // Only the string form of pvParam is kept, and a null pvParam stays null. The ref
            // parameter is never written back to the caller.
            string pvparam = null;
            if (pvParam != null)
            {
                pvparam = pvParam.ToString();
                Func.SystemLogger(Define.LogStatus.INFO, this, "[memberAPI_OnSetTopic] pvParam=" + pvparam);
            }

            // The queued struct holds plain copies, so nothing in the queue refers back to the
            // caller's ref object.
            MainContent.MemberAPIOnSetTopicStruct data = new MainContent.MemberAPIOnSetTopicStruct();
            data.strTopic = strTopic;
            data.lParam = lParam;
            data.strParam = strParam;
            data.pvparam = pvparam;
            TopicQueue.Enqueue(data);
            if (worker_topic == null)
            {
                worker_topic = new TopicWorker();
                worker_topic.Start();
            }
            else 
            {
                worker_topic.Resume();
            }
        }

        /// <summary>
        /// Keeps one settlement window per broker_account in dict_settlementWin. It shows and
        /// activates that window on the window's own thread, starts its timer, and publishes a
        /// CTP_SETTLEMENT request. Any exception along the way is only logged.
        /// </summary>
        public void ShowSettlementWindow(string broker_account)
        {
            try
            {
                Func.SystemLogger(Define.LogStatus.INFO, this, "[ShowSettlementWindow] broker_account=" + broker_account);
                APPManager.ShowSettlementWindow win = null;
                // A cached window is reused. It gets the same "<account>@:" message a new window
                // is built with, and its selected date and DateString are cleared so the previous
                // result is not shown again.
                if (dict_settlementWin.ContainsKey(broker_account))
                {
                    win = dict_settlementWin[broker_account];
                    win.ShowMessage(broker_account + "@:");
                    win.select_date = "";
                    win.settlementData.DateString = "";
                }
                else
                {
                    // The new window is stored in the dictionary before it is shown, so a second
                    // call for the same account reuses it rather than opening another.
                    win = new APPManager.ShowSettlementWindow(broker_account + "@:");
                    dict_settlementWin[broker_account] = win;
                    // The icon copy is posted to this control's dispatcher. It happens only if the
                    // main window has loaded, and a failure is logged without stopping the rest of
                    // the method.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Delegate)new ThreadStart(() =>
                    {
                        try
                        {
                            //set settlement win icon
                            if (System.Windows.Application.Current.MainWindow.IsLoaded)
                            {
                                win.Icon = System.Windows.Application.Current.MainWindow.Icon; 
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    ));
                }

                // If the caller is already on the window's thread, it is shown at once. Otherwise
                // Show and Activate are posted and run later.
                if (win.Dispatcher.CheckAccess())
                {
                    win.Show();
                    win.Activate();
                }
                else
                {
                    win.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Delegate)new ThreadStart(() =>
                    {
                        try
                        {
                            win.Show();
                            win.Activate();
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }
                    ));
                }
                

                // StartTimer runs straight after, on the caller's thread, so it can run before a
                // posted Show has happened.
                win.StartTimer();

                // For example, broker_account "A123" gives "A123,Request". It is published with
                // lParam 0 and an empty string as the object parameter.
                string strParam = "" + broker_account + ",Request";
                Func.SystemLogger(Define.LogStatus.INFO, this, "(manual) send topic CTP_SETTLEMENT lParam=0 strParam=" + strParam);
                object o = "";
                memberAPI.TopicPublish("CTP_SETTLEMENT", 0, strParam, ref o);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 解壓縮controller檔案
        /// </summary>
        private void UnzipControllerFiles()
        {

            // Scans only the top level of controllerPath for files whose extension is ".zip" in
            // any case. A file name such as "Foo_1.2.zip" is split on '_' into controller_name
            // "Foo" and versionStr "1.2". With more underscores, as in "Foo_1_2.zip", only the
            // first two parts count, giving version "1".
            try
            {
                // A missing controller folder means there is nothing to unpack.
                if (!Directory.Exists(controllerPath))
                {
                    return;
                }

                DirectoryInfo di1 = new DirectoryInfo(controllerPath);
                FileInfo[] files = di1.GetFiles();
                foreach (FileInfo fi in files)
                {
                    if (fi.Extension.ToLower() == ".zip")
                    {
                        //zip解壓縮
                        string[] para = fi.Name.Substring(0, fi.Name.IndexOf(".zip"))
                            .Split('_');
                        // A name without '_' has no para[1]. The resulting exception ends the
                        // whole scan through the outer catch, so later zips in the folder are not
                        // processed either.
                        string controller_name = para[0];
                        string versionStr = para[1];
                        // A zip is unpacked only when a folder of the same name already exists.
                        // Its old contents are deleted first, and zips with no matching folder are
                        // left in place. Paths are built by plain concatenation, so controllerPath
                        // is expected to end with a directory separator.
                        if (Directory.Exists(controllerPath + controller_name))
                        {
                            Common.DeleteDirectory(controllerPath + controller_name, this);

                            // The encoding for UnZip comes from the AppBinaryEncoding app
                            // property, with "UTF-8" as the default. The zip is deleted only after
                            // UnZip returns without throwing.
                            Encoding logEncoding = Encoding.GetEncoding(Func.GetAppProperty("AppBinaryEncoding", "UTF-8").ToString());
                            UnZip(fi.FullName, controllerPath + controller_name, logEncoding);
                            File.Delete(fi.FullName);

                            //更新版本號
                            string settingPath = controllerPath + controller_name + "\\SettingInfo.xml";
                            // The version is stamped only if the unpacked package contains
                            // SettingInfo.xml. Its properties are read, VERSION is replaced with
                            // the number taken from the zip name, and the file is rewritten as
                            // indented UTF-8.
                            if (File.Exists(settingPath))
                            {
                                Property<string, string> settingProp = new Property<string, string>();
                                // The reader is closed before a writer opens the same path.
                                // Without that, the writer would fail because the file is still
                                // held open by the reader.
                                XmlTextReader xmlreader = new XmlTextReader(settingPath);
                                settingProp.ReadXml(xmlreader);
                                xmlreader.Close();

                                settingProp["VERSION"] = versionStr;

                                //update
                                XmlTextWriter tw = new XmlTextWriter(settingPath, Encoding.UTF8);
                                tw.Formatting = Formatting.Indented;
                                settingProp.WriteXml(tw);
                                tw.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }
        #endregion
        #region MainWindow showed
        //Trigger by MainWindow Show 
        private void MainContent_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // isFirstTimeHideWindow is static. The first time this fires while the main window is
            // not visible, the flag is cleared and the tray balloon is shown, so the balloon
            // appears only once per process.
            if (MainContent.isFirstTimeHideWindow)
            {
                if (System.Windows.Application.Current.MainWindow.Visibility != Visibility.Visible)
                {
                    MainContent.isFirstTimeHideWindow = false;
                    MainContent.ShowNotifyIconBalloon();
                }
            }

            // A main window that becomes visible while nobody is logged in (login_id is empty) is
            // hidden again. The hide is queued at ContextIdle, so it runs after the dispatcher's
            // higher-priority pending work rather than inside this event.
            if (System.Windows.Application.Current.MainWindow.Visibility == Visibility.Visible && login_id == "")
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (System.Delegate)new ThreadStart(() => 
                {
                    try
                    {
                        Prop.MainWindow.Hide();
                    }
                    catch(Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
                ));
            }   
        }

        /// <summary>
        /// Static, so it can be called without an instance, and it does nothing if no tray icon
        /// exists. The balloon text is resource APPM.k927, or empty when that resource is null,
        /// followed by a new line and the login window title.
        /// </summary>
        public static void ShowNotifyIconBalloon()
        {
            try
            {
                if (m_notifyIcon == null)
                    return;
                MainContent.m_notifyIcon.BalloonTipText = GetResource("APPM.k927", "")?.ToString() + Environment.NewLine + Common.login_window_title;
                MainContent.m_notifyIcon.BalloonTipTitle = " ";
                MainContent.m_notifyIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
                MainContent.m_notifyIcon.Visible = true;
                // With local login the icon is still made visible, but no balloon is shown.
                // Otherwise the balloon is requested for 5000 milliseconds.
                if (Common.UseLocalLogin == "1")
                    return;
                MainContent.m_notifyIcon.ShowBalloonTip(5000);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// SessionEndReasons has only Logoff and SystemShutdown, and both cases run the same
        /// shutdown. Nothing is disconnected when memberAPI is null, even if other API objects
        /// exist. Each API that exists is disconnected, and the two quote APIs also need their
        /// connected flag set. The thread then pauses for 500 ms before CoreQuit.
        /// </summary>
        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.INFO, this, "[SystemEvents_SessionEnding] start");
            switch (e.Reason)
            {
                case SessionEndReasons.Logoff:
                    {
                        if (memberAPI != null)
                        {
                            if (QuoteAccountAPI != null)
                            {
                                QuoteAccountAPI.Disconnect();
                            }
                            if (TradeAccountAPI != null)
                            {
                                TradeAccountAPI.Disconnect();
                            }
                            if(QuoteAdvAPI != null && quoteAdvAPI_connected)
                            {
                                QuoteAdvAPI.Disconnect();
                            }
                            if (TradeAdvAPI != null)
                            {
                                TradeAdvAPI.Disconnect();
                            }
                            if (QuoteAPI != null && quoteAPI_connected)
                            {
                                QuoteAPI.Disconnect();
                            }
                            Trace.WriteLine("[SystemEvents_SessionEnding] Logoff CoreQuit");
                            // This blocks the thread raising the session event for half a second,
                            // between the disconnect calls and CoreQuit.
                            Thread.Sleep(500);
                            memberAPI.CoreQuit();
                        }
                        Func.SystemLogger(Define.LogStatus.INFO, this, "[SystemEvents_SessionEnding] OS Logoff");
                        break;
                    }
                case SessionEndReasons.SystemShutdown:
                    {
                        if (memberAPI != null)
                        {
                            if (QuoteAccountAPI != null)
                            {
                                QuoteAccountAPI.Disconnect();
                            }
                            if (TradeAccountAPI != null)
                            {
                                TradeAccountAPI.Disconnect();
                            }
                            if (QuoteAdvAPI != null && quoteAdvAPI_connected)
                            {
                                QuoteAdvAPI.Disconnect();
                            }
                            if (TradeAdvAPI != null)
                            {
                                TradeAdvAPI.Disconnect();
                            }
                            if (QuoteAPI != null && quoteAPI_connected)
                            {
                                QuoteAPI.Disconnect();
                            }
                            Trace.WriteLine("[SystemEvents_SessionEnding] SystemShutdown CoreQuit");
                            Thread.Sleep(500);
                            memberAPI.CoreQuit();
                        }
                        Func.SystemLogger(Define.LogStatus.INFO, this, "[SystemEvents_SessionEnding] OS Shutdown");
                        break;
                    }
            }
            Func.SystemLogger(Define.LogStatus.INFO, this, "[SystemEvents_SessionEnding] end");
        }

        /// <summary>
        /// Builds a new WinForms context menu for the tray icon. Every item's click goes to
        /// mi_Click, and each item is told apart by its Tag. With UseLocalLogin "1", only Quote
        /// service, Help, Message Log, the separator and Close system are added. Settings, apps
        /// management and Account management are disabled when built. If the lock border is
        /// showing, only Unlock and Close system stay visible.
        /// </summary>
        private void CreateSystemTrayMenu2()
        {
            try
            {
                ContextMenuStrip webContextMenu = new ContextMenuStrip();
                if (m_notifyIcon != null)
                {
                    // The strip is attached to the icon before any items are added. A missing
                    // image makes Image.FromFile throw, and the catch then leaves the icon with
                    // only the items added so far.
                    m_notifyIcon.ContextMenuStrip = webContextMenu;
                }
                if (webContextMenu != null)
                {
                    System.Windows.Forms.ToolStripMenuItem menuItem;
                    if (Common.UseLocalLogin != "1")
                    {
                        menuItem = new System.Windows.Forms.ToolStripMenuItem();
                        menuItem.Text = GetResource("APPM.k806", "Account management").ToString();

                        menuItem.Tag = "4";
                        menuItem.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_account.png");
                        menuItem.Click += mi_Click;
                        webContextMenu.Items.Add(menuItem);

                    }
                    menuItem = new System.Windows.Forms.ToolStripMenuItem();
                    menuItem.Text = GetResource("APPM.k805", "Quote service").ToString();
                    
                    menuItem.Tag = "3";
                    menuItem.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_quote.png");
                    menuItem.Click += mi_Click;
                    webContextMenu.Items.Add(menuItem);

                    ToolStripSeparator tsp;
                    if (Common.UseLocalLogin != "1")
                    {
                        // In M2 mode the apps entry gets a submenu seeded with a separator tagged
                        // "" and an "appstore" item. Mi_DropDownOpening inserts the installed apps
                        // above these two every time the submenu opens.
                        if (Common.IsM2)
                        {
                            menuItem = new System.Windows.Forms.ToolStripMenuItem();
                            menuItem.Text = GetResource("APPM.k814", "Apps management").ToString();

                            menuItem.Tag = "m2_apps_management";
                            menuItem.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_apps.png");
                            menuItem.Click += mi_Click;
                            webContextMenu.Items.Add(menuItem);

                            tsp = new System.Windows.Forms.ToolStripSeparator();
                            tsp.Tag = "";
                            menuItem.DropDownItems.Add(tsp);

                            System.Windows.Forms.ToolStripMenuItem menuItemMore;
                            menuItemMore = new System.Windows.Forms.ToolStripMenuItem();
                            menuItemMore.Text = GetResource("APPM.k814", "Apps management").ToString();

                            menuItemMore.Tag = "appstore";
                            menuItemMore.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_apps.png");
                            menuItemMore.Click += mi_Click;
                            menuItem.DropDownItems.Add(menuItemMore);

                            menuItem.DropDownOpening += Mi_DropDownOpening;

                        }
                        else
                        {
                            // Outside M2 mode a plain apps entry with Tag "2" is added, and only
                            // when ShowApps is "1".
                            if (ShowApps == "1")
                            {
                                menuItem = new System.Windows.Forms.ToolStripMenuItem();
                                menuItem.Text = GetResource("APPM.k804", "Apps management").ToString();

                                menuItem.Tag = "2";
                                menuItem.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_apps.png");
                                menuItem.Click += mi_Click;
                                webContextMenu.Items.Add(menuItem);

                            }
                        }

                    }

                    if (Common.UseLocalLogin != "1")
                    {
                        menuItem = new System.Windows.Forms.ToolStripMenuItem();
                        menuItem.Text = GetResource("APPM.k803", "Settings").ToString();

                        menuItem.Tag = "1";
                        menuItem.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_setting.png");
                        menuItem.Click += mi_Click;
                        webContextMenu.Items.Add(menuItem);

                        // The Website item is added unless the DisableWebSite global data is set
                        // to something other than the default "0".
                        if (GetAppGlobalPermanentData("DisableWebSite", "0", false) == "0")
                        {
                            menuItem = new System.Windows.Forms.ToolStripMenuItem();
                            menuItem.Text = GetResource("APPM.k802", "Website").ToString();

                            menuItem.Tag = "0";
                            menuItem.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_web.png");
                            menuItem.Click += mi_Click;
                            webContextMenu.Items.Add(menuItem);
                        }
                    }

                    menuItem = new System.Windows.Forms.ToolStripMenuItem();
                    menuItem.Text = GetResource("APPM.k3204", "Help").ToString();

                    menuItem.Tag = "help";
                    menuItem.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_help.png");
                    menuItem.Click += mi_Click;
                    webContextMenu.Items.Add(menuItem);

                    if (Common.UseLocalLogin != "1")
                    {
                        menuItem = new System.Windows.Forms.ToolStripMenuItem();
                        menuItem.Text = GetResource("APPM.k808", "Unlock").ToString();

                        menuItem.Tag = "unlock";
                        menuItem.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_unlock.png");
                        menuItem.Click += mi_Click;
                        webContextMenu.Items.Add(menuItem);
                        // Unlock is added but hidden. The lock-state block at the end of this
                        // method is the only place here that makes it visible.
                        menuItem.Visible = false;
                    }

                    menuItem = new System.Windows.Forms.ToolStripMenuItem();
                    menuItem.Text = GetResource("APPM.k811", "Message Log").ToString();

                    menuItem.Tag = "log";
                    menuItem.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_log.png");
                    menuItem.Click += mi_Click;
                    webContextMenu.Items.Add(menuItem);

                    tsp = new System.Windows.Forms.ToolStripSeparator();
                    tsp.Tag = "";
                    webContextMenu.Items.Add(tsp);

                    if (Common.UseLocalLogin != "1")
                    {
                        // loginMenuItem is a field, not created in this method. When no one is
                        // logged in its text is "Log in". Otherwise it reads "Log out (id)", where
                        // the id is login_id for loginType 0 and Common.id for any other type.
                        if (login_id == "")
                        {
                            loginMenuItem.Text = GetResource("APPM.k807", "Log in").ToString();
                        }
                        else
                        {
                            string login_id_show = "";
                            if (Common.loginType == 0)
                            {
                                login_id_show = login_id;
                            }
                            else
                            {
                                //use api key
                                login_id_show = Common.id;
                            }
                            // When MaskLoginID is "1", TW versions always mask the id. TC4 or
                            // MCTrader versions mask Common.loginData.Id, not the chosen id, and
                            // only if it starts with "+886" or parses as a decimal. For example,
                            // "0912345678" is masked, while "abc@x" is shown unmasked.
                            if (GetAppGlobalPermanentData("MaskLoginID", "0", false) == "1")
                            {

                                if (IsTW)
                                {
                                    login_id_show = Util.MaskID(login_id_show);
                                }
                                else if (IsTC4 || Common.version_type == VersionType.MCTrader)
                                {
                                    decimal bak;
                                    if (Common.loginData.Id.StartsWith("+886") || decimal.TryParse(Common.loginData.Id, out bak))
                                    {
                                        login_id_show = Util.MaskID(Common.loginData.Id);
                                    }
                        

                                }

                            }



                            // An empty id leaves just the "Log out" text with no brackets.
                            if (string.IsNullOrEmpty(login_id_show))
                            {
                                loginMenuItem.Text = GetResource("APPM.k801", "Log out").ToString();
                            }
                            else
                            {
                                loginMenuItem.Text = GetResource("APPM.k801", "Log out").ToString()
                         + " (" + login_id_show + ")"
                         + "";

                            }
                        }
                        loginMenuItem.Tag = "loginout";
                        loginMenuItem.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_account.png");
                        loginMenuItem.Click += mi_Click;
                        // The login item's tag, image and handler are always set. It joins the
                        // menu only when ShowLogout is "1".
                        if (GetAppGlobalPermanentData("ShowLogout", "0", false) == "1")
                        {
                            webContextMenu.Items.Add(loginMenuItem);
                        }
                    }

                    menuItem = new System.Windows.Forms.ToolStripMenuItem();
                    menuItem.Text = GetResource("APPM.k809", "Close system").ToString();

                    menuItem.Tag = "close";
                    menuItem.Image = System.Drawing.Image.FromFile(Prop.AppDictionariesAPath + "Images\\systemtray_exit.png");
                    menuItem.Click += mi_Click;
                    webContextMenu.Items.Add(menuItem);
                }

                // This loop reads the strip through m_notifyIcon, so a null icon throws here and
                // the exception is only logged. The `as` cast skips separators, and only the
                // listed tags are disabled.
                foreach (object item in m_notifyIcon.ContextMenuStrip.Items)
                {
                    ToolStripMenuItem m = item as ToolStripMenuItem;
                    if (m != null && m.Tag != null)
                    {
                        if (m.Tag.ToString() == "1" || m.Tag.ToString() == "2" || m.Tag.ToString() == "3" || m.Tag.ToString() == "4" || m.Tag.ToString() == "5" || m.Tag.ToString() == "m2_apps_management")
                        {
                            m.Enabled = false;
                        }
                    }
                }

                // If the main window's LockWindowBorder is showing, every tagged menu item except
                // unlock and close is hidden.
                System.Windows.Controls.Border LockWindowBorder = Prop.MainWindow.FindName("LockWindowBorder") as System.Windows.Controls.Border;
                if (LockWindowBorder != null && LockWindowBorder.Visibility == Visibility.Visible)
                {
                    if (m_notifyIcon.ContextMenuStrip != null)
                    {
                        foreach (ToolStripMenuItem m in m_notifyIcon.ContextMenuStrip.Items.OfType<ToolStripMenuItem>())
                        {
                            if (m.Tag != null)
                            {
                                if (m.Tag.ToString() == "unlock" || m.Tag.ToString() == "close")
                                {
                                    m.Visible = true;
                                }
                                else
                                {
                                    m.Visible = false;
                                }
                            }
                        }
                    }

                }

            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }

            
        }

        /// <summary>
        /// Rebuilds the apps submenu each time it opens. Items left over from the previous opening
        /// are removed first, then the installed apps are inserted at the top. When the MC service
        /// key is present, a separator and one entry per existing MC executable follow.
        /// </summary>
        private void Mi_DropDownOpening(object sender, EventArgs e)
        {
            try
            {
                System.Windows.Forms.ToolStripMenuItem stamp = sender as System.Windows.Forms.ToolStripMenuItem;
                // The loop walks a copy made by ToList, because removing items while enumerating
                // the live collection would throw. Every menu item except "appstore" is removed,
                // along with the "mc_separator" separator. The seed separator tagged "" is kept.
                foreach (var child in stamp.DropDownItems.Cast<object>().ToList())
                {
                    ToolStripMenuItem itemChild = child as ToolStripMenuItem;
                    if (itemChild != null && itemChild.Tag.ToString() != "appstore")
                    {
                        stamp.DropDownItems.Remove(itemChild);
                    }
                    else
                    {
                        ToolStripSeparator sep = child as ToolStripSeparator;
                        if (sep != null && sep.Tag != null && sep.Tag.ToString() == "mc_separator")
                        {
                            stamp.DropDownItems.Remove(sep);
                        }
                    }
                }

                // index is the next insert position. Apps keep the order of the stackPanel and
                // appear above the kept separator and the appstore item.
                int index = 0;

                if (AppManagement.self != null)
                {
                    foreach (AppListItemSmall app in AppManagement.self.stackPanel.Children)
                    {
                        System.Windows.Forms.ToolStripMenuItem subMi = new System.Windows.Forms.ToolStripMenuItem();

                        // Each app entry shows appName and stores appId in Tag, which App_Click
                        // later runs.
                        subMi.Text = app.appName;
                        subMi.Tag = app.appId;
                        subMi.Click += App_Click;

                        //icon
                        string source = Prop.AppRootPath + "AppFiles\\" + app.appId + "\\AppImg.png";
                        string target = Prop.AppRootPath + "AppFiles\\" + app.appId + "_AppImg.png";
                        if (System.IO.File.Exists(source))
                        {
                            try
                            {
                                if (System.IO.File.Exists(target))
                                {
                                    System.IO.File.Delete(target);
                                }
                                System.IO.File.Copy(source, target, true);
                            }
                            catch (Exception)
                            {
                            }
                            subMi.Image = System.Drawing.Image.FromFile(Prop.AppRootPath + "AppFiles\\" + app.appId + "_AppImg.png");
                        }
                        stamp.DropDownItems.Insert(index, subMi);
                        index++;
                    }

                }

                // The key list is refreshed on every opening. MC entries appear only when it
                // contains Common.mc_service_key, and the separator is added only if there is at
                // least one MC path.
                Common.GetAppServiceKeyList();
                Func.SystemLogger(Define.LogStatus.INFO, this, "3 AppServiceKeyList = " + MainContent.AppServiceKeyList);
                if (MainContent.AppServiceKeyList.Contains(Common.mc_service_key))
                {
                    if (MainContent.list_mc_exe_path.Count > 0)
                    {
                        ToolStripSeparator splitter3 = new System.Windows.Forms.ToolStripSeparator();
                        splitter3.Tag = "mc_separator";
                        stamp.DropDownItems.Insert(index, splitter3);
                        index++;
                    }

                    foreach(string exe_info in MainContent.list_mc_exe_path)
                    {
                        // Each entry has the form "exe path|description|directory". For example,
                        // "C:\x\a.exe|Tool A|C:\x" gives text "Tool A" and Tag "MC:C:\x". An entry
                        // with fewer than three parts throws and stops the rest of the rebuild.
                        string[] info_list = exe_info.Split('|');
                        string exefullName = info_list[0];
                        string fileDesc = info_list[1];
                        string exeDir = info_list[2];

                        // Executables that no longer exist on disk are skipped. Each entry's icon
                        // is taken from the file's associated icon.
                        if (File.Exists(exefullName))
                        {
                            System.Windows.Forms.ToolStripMenuItem mi_sub = new System.Windows.Forms.ToolStripMenuItem();

                            mi_sub.Text = fileDesc;
                            mi_sub.Tag = "MC:" + exeDir;
                            mi_sub.Click += App_Click;

                            System.Drawing.Icon iconExt = System.Drawing.Icon.ExtractAssociatedIcon(exefullName);
                            mi_sub.Image = iconExt.ToBitmap();
                            stamp.DropDownItems.Insert(index, mi_sub);
                            index++;
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                Logger.Exception(this, ex);
            }

        }

        /// <summary>
        /// Routes a submenu click by its Tag. A Tag of "MC:C:\x" runs ExecMCApp with the item text
        /// and "C:\x", the part after the three-character prefix. Any other Tag is treated as an
        /// app id for ExecRunAsApp.
        /// </summary>
        private void App_Click(object sender, EventArgs e)
        {
            try
            {
                System.Windows.Forms.ToolStripMenuItem menu = sender as System.Windows.Forms.ToolStripMenuItem;
                if (menu.Tag.ToString().StartsWith("MC:"))
                {
                    Common.ExecMCApp(menu.Text, menu.Tag.ToString().Substring(3));
                }
                else
                {
                    string appId = menu.Tag.ToString();
                    ExecRunAsApp(appId, "", true);
                }
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        private void btn10_Click(object sender, RoutedEventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.INFO, this, "CloseSystem from btn10_Click");
            // Closes the system with a fixed set of flags, after logging that the request came
            // from this button.
            CloseSystem(false, true, true, true);
        }

        private void btn4_Click(object sender, RoutedEventArgs e)
        {
            // The click only disables the button itself.
            btn4.IsEnabled = false;
        }

        private void btn3_Click(object sender, RoutedEventArgs e)
        {
            // The count is increased before the modal dialog opens. ShowDialog blocks here until
            // the dialog is closed.
            self.UpdateConfirmDialogCount++;
            DialogWindow dWindow = new DialogWindow(1, true, "", "", true);
            // The main window becomes the owner and is activated only when it may be shown and has
            // loaded. With MainWindowPostfix "4" the dialog is centred on the screen instead.
            if (MainContent.DoNotShowMainWindow != "1")
            {
                if (System.Windows.Application.Current.MainWindow.IsLoaded)
                {
                    dWindow.Owner = System.Windows.Application.Current.MainWindow;
                    System.Windows.Application.Current.MainWindow.Activate();
                }
            }
            if (MainContent.MainWindowPostfix == "4")
            {
                dWindow.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            }
            dWindow.ShowDialog();
        }


        /// <summary>
        /// Turns a button's Tag into a page number for ShowPage. A null or non-numeric Tag does
        /// nothing, and a sender that is not a Button throws and is logged.
        /// </summary>
        private void btn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Windows.Controls.Button menu = sender as System.Windows.Controls.Button;
                if (menu.Tag != null)
                {
                    int menuItemInt = -1;
                    if (int.TryParse(menu.Tag.ToString(), out menuItemInt))
                    {
                        ShowPage(menuItemInt);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
