/*
 * Represents one entry in the system message log. The constructor applies dark colors, and the
 * Loaded handler adds the message code once the owner has set msgCode. Clicking the URL text
 * starts a process from that text. When the entry shows HTML in webBrowser, the entry resizes
 * itself to the page's content height. Failures in both handlers go to the system logger with the
 * login window as the source.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// SystemMessageLogItem.xaml 的互動邏輯
    /// </summary>
    public partial class SystemMessageLogItem : UserControl
    {
        public int type = 0; // 0: 一般消息／錯誤消息, 1: 開戶連結消息, 2: 登入後廣告消息, 3: 登入後廣告圖片消息 , 4:滾動消息 , 5:套餐推荐消息

        /// <summary>
        /// This field is read only in the Loaded handler, so it must be assigned before the control
        /// loads. Changes made afterwards are never displayed.
        /// </summary>
        public string msgCode = "";

        public SystemMessageLogItem()
        {
            InitializeComponent();
            
            this.Loaded += SystemMessageLogItem_Loaded;

            if (MainContent.AppExtendedResources == "Dark")
            {
                main_border.Background = new BrushConverter().ConvertFromString("#333337") as Brush;
                txt_appname.Foreground = Brushes.White;
                txt_msgcode.Foreground = Brushes.LightGray;
                txt_date.Foreground = Brushes.LightGray;
                txt_time.Foreground = Brushes.LightGray;
                txt_info.Foreground = Brushes.LightGray;
            }
        }

        void SystemMessageLogItem_Loaded(object sender, RoutedEventArgs e)
        {
            // Both an empty code and "0" mean there is no code to show. For example, "1234" is
            // displayed as "(1234)".
            if (msgCode != "" && msgCode != "0")
            {
                txt_msgcode.Text = "(" + msgCode + ")";
            }
        }

        private void txt_url_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (txt_url.Text != null && txt_url.Text != "")
                {
                    // The process is started from the text alone. A target that cannot be launched
                    // throws, and the catch below logs it.
                    Process.Start(new ProcessStartInfo(txt_url.Text));
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, MainContent.loginWin, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        #region WebBrowser 載入 HTML 後設置高度
        private void webBrowser_LoadCompleted(object sender, NavigationEventArgs e)
        {
            try
            {
                // Sizing runs only while the browser is visible. The document is a COM object
                // reached through dynamic, so a missing body throws at run time and lands in the
                // catch.
                if (this.webBrowser.Visibility == System.Windows.Visibility.Visible)
                {
                    //http://stackoverflow.com/questions/26811603/how-to-set-height-according-to-actual-height-of-webbrowser-contents-after-its-di

                    webBrowser.Height = (int)((dynamic)webBrowser.Document).body.scrollHeight;

                    // The item is made 50 units taller than the HTML content. For example, a
                    // scrollHeight of 300 gives a 300-high browser inside a 350-high item.
                    this.Height = (int)((dynamic)webBrowser.Document).body.scrollHeight + 50;

                    //使 WebBrowser 本身不要出現滾動條
                    String js = "document.documentElement.style.overflow ='hidden'";
                    ((WebBrowser)((WebBrowser)sender)).InvokeScript("execScript", new Object[] { js, "JavaScript" });
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, MainContent.loginWin, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion
    }
}
