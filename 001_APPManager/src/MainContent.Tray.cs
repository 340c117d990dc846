using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// MainContent's notices: the tray's notice cards and message log, the update mark on the tray
    /// icon, announcements, the crash alert, the terms window and the main menu's items.
    /// </summary>
    public partial class MainContent : UserControl
    {
        /// <summary>Milliseconds a notice card stays (the SystemTrayMessageTimeout setting; 0 keeps it until closed).</summary>
        public static int SystemTrayMessageTimeout = 10000;

        /// <summary>
        /// A notice: it goes to the message log and, with popup and the SystemAlertMessage setting
        /// on, shows as a card above the tray (code "0" when none is given; the app and version
        /// let a finished install take its update notice away).
        /// </summary>
        public void ShowSystemTrayMessage(string title, string msg, string url = "", string appid = "", string ver = "", bool isHtml = false,
            int width = 0, int height = 0, string msgCode = "", string date = "", string time = "", string imageUrl = "", bool popup = true)
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(() => ShowSystemTrayMessage(title, msg, url, appid, ver, isHtml, width, height, msgCode, date, time, imageUrl, popup)));
                return;
            }
            try
            {
                DateTime now = DateTime.Now;
                SystemMessageLogViewer.AddLog(date != "" ? date : now.ToString("yyyy/MM/dd"), time != "" ? time : now.ToString("HH:mm:ss"), title, msgCode, msg, url);
                if (!popup || Func.GetAppCommonProperty("SystemAlertMessage", "1").ToString() != "1") return;
                SystemTrayMessageBox box = new SystemTrayMessageBox(title, msg, msgCode == "" ? "0" : msgCode, appid, ver);
                if (width > 0) box.Width = width;
                if (height > 0) box.Height = height;
                messageBoxContainer.Add(box, SystemTrayMessageTimeout / 1000);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>The tray icon's text tells whether an update waits.</summary>
        public void ChangeSystemTrayIcon(bool hasUpdate)
        {
            if (m_notifyIcon == null) return;
            string text = Common.login_window_title;
            if (hasUpdate) text += " - " + Func.GetResource("APPM.k917", "Update available, please update");
            m_notifyIcon.Text = text.Length > 63 ? text.Substring(0, 63) : text;
        }

        /// <summary>The trading core ended unexpectedly: the user is told to check the orders it held.</summary>
        private static void ShowCrashOrderAlertMessage()
        {
            MessageBox.Show(Func.GetResource("APPM.CrashOrderAlert", "TCore closed unexpectedly. Please check your orders.").ToString(), Common.login_window_title);
        }

        /// <summary>An announcement in the announcement window (shown, newest on top).</summary>
        private void ShowAnnouncement(string date, string time, string msgTitle, string msg, string url)
        {
            if (announceWin == null) announceWin = new AnnouncementWindow();
            announceWin.AddMessage(date, time, msgTitle, msg, url);
            announceWin.Show();
            announceWin.Activate();
        }

        /// <summary>The privacy terms once the login window is back, when there are terms and DoNotShowPrivacyTermsWindow isn't "1".</summary>
        public static void ShowPrivacyTermsWindow()
        {
            if (Func.GetAppGlobalPermanentData("DoNotShowPrivacyTermsWindow", "0") == "1") return;
            if (TextFileWindow.FindFile("PrivacyTerms") == null) return;
            new PrivacyTermsWindow(0).Show();
        }

        /// <summary>
        /// The main menu: a layout entry (Tag "layout") loads the layout of its name, a setting
        /// item opens its window ("window:name"); other items carry the page they show ("page" or
        /// "page,sub-page").
        /// </summary>
        private void menu_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MenuItem item = sender as MenuItem;
                string tag = item?.Tag?.ToString() ?? "";
                if (tag == "layout")
                {
                    string layout_name = item.Header.ToString();
                    if (NewAppManager == "2" || MainWindowPostfix == "4")
                        SystemManager.WorkSpace.self.LoadLayout(layout_name, null);
                    else
                        LayoutSetting.self.LoadLayout(layout_name, null);
                    return;
                }
                if (tag.StartsWith("window:"))
                {
                    OpenSettingWindow(tag.Substring(7));
                    return;
                }
                int[] page = tag.Split(',').Select(s => int.TryParse(s, out int n) ? n : 0).ToArray();
                if (page[0] > 0) ShowPage(page[0], page.Length > 1 ? page[1] : 1);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
