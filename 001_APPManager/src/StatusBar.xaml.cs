/*
 * Drives the main status bar. It shows connection lights, quote-server lights, login ID and
 * expiry, server or local time, and an RTD toggle. Callers reach the single live instance through
 * the static self field. Per-channel status codes go in through SetLightColor and are stored in
 * the shared static StatusLightData. That object turns them into text, brushes and an aggregate
 * light that the bound controls redraw from change notifications. AddQuoteStatus keeps one
 * QuoteStatusLight per server name. The RTD menu flips rtd_status, publishes it through the member
 * API, saves it, and writes a throttle interval into the registry.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// StatusBar.xaml 的互動邏輯
    /// </summary>
    public partial class StatusBar : UserControl
    {
        /// <summary>
        /// Set to the most recently constructed instance. Other code reaches the bar through this
        /// field.
        /// </summary>
        public static StatusBar self = null;
        /// <summary>
        /// Shared by StatusLightData's brush getters for status codes 1 (green), 0 (orange) and -1
        /// (red).
        /// </summary>
        public static System.Windows.Media.SolidColorBrush brush_red
            = new BrushConverter().ConvertFromString("#D0492D") as SolidColorBrush;
        public static System.Windows.Media.SolidColorBrush brush_orange
            =new BrushConverter().ConvertFromString("#EA8223") as SolidColorBrush;
        public static System.Windows.Media.SolidColorBrush brush_green
            = new BrushConverter().ConvertFromString("#68AC4E") as SolidColorBrush;
        /// <summary>
        /// RTD toggle state. SetRTDToTCore and SetRTDStatus both read this field, so it must be
        /// updated before they are called.
        /// </summary>
        public bool rtd_status = false;

        /// <summary>
        /// One static instance is bound by every StatusBar, so status set through any of them shows
        /// in all.
        /// </summary>
        public static StatusLightData statusLightData = new StatusLightData();
        public StatusBar()
        {
            InitializeComponent();
            self = this;

            // The light and its floating tip share the same data, so the tip's text and the
            // light's colour always come from the same codes.
            border_light.DataContext = statusLightData;
            floatingTip1.DataContext = statusLightData;
            floatingTip1.PlacementTarget = border_light;
            floatingTip1.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            floatingTip1.VerticalOffset = 10;

            // Both time texts bind to the same object, whose two visibility properties decide
            // which one is shown.
            text_serverTime.DataContext = MainContent.serverTimeData;
            text_localTime.DataContext = MainContent.serverTimeData;
            if(Func.GetAppGlobalPermanentData("EnableRTD", "", false) == "1")
            {
                menu_rtd.Visibility = Visibility.Visible;
            }
            else
            {
                menu_rtd.Visibility = Visibility.Hidden;
            }

            // The quote title and quote columns start at zero width. AddQuoteStatus widens them
            // when the first quote server is added.
            grid_status.ColumnDefinitions[2].Width = new GridLength(0); //quote title
            grid_status.ColumnDefinitions[3].Width = new GridLength(0); //quote

            // The login ID and expiry become clickable links only when a member center URL is
            // configured.
            if (!string.IsNullOrEmpty(Func.GetAppGlobalPermanentData("MemberCenterUrl", "", false)))
            {
                text_loginid.IsHitTestVisible = true;
                text_loginid.ToolTip = Func.GetResource("StatusBar.MemberCenter", "点击进入会员中心，查看会员信息").ToString();
                text_expire.IsHitTestVisible = true;
                text_expire.ToolTip = Func.GetResource("StatusBar.MemberCenter", "点击进入会员中心，查看会员信息").ToString();
                text_loginid.Cursor = Cursors.Hand;
                text_expire.Cursor = Cursors.Hand;
                text_loginid.MouseLeftButtonDown += Text_loginid_MouseLeftButtonDown;
                text_expire.MouseLeftButtonDown += Text_loginid_MouseLeftButtonDown;
            }

            // TC4 layout: a shorter bar with message and RTD icons hidden, and the texts, light,
            // login ID and expiry moved into other grid columns with their own margins.
            if (Common.IsTC4)
            {
                this.Height = 25;
                menu_message.Visibility = Visibility.Hidden;
                menu_rtd.Visibility = Visibility.Hidden;
                grid.ColumnDefinitions[0].Width = new GridLength(10, GridUnitType.Auto); //ReplayTime
                grid.ColumnDefinitions[4].Width = new GridLength(10, GridUnitType.Star);
                Grid.SetColumn(text_replayTime, 1);
                Grid.SetColumn(text_serverTime, 1);
                Grid.SetColumn(text_localTime, 1);
                Grid.SetColumn(border_light, 3);
                Grid.SetColumn(text_loginid, 5);
                Grid.SetColumn(text_expire, 6);
                text_replayTime.Margin = new Thickness(10, 0, 10, 0);
                text_serverTime.Margin = new Thickness(10, 0, 10, 0);
                text_localTime.Margin = new Thickness(10, 0, 10, 0);
                text_loginid.Margin = new Thickness(10, 0, 10, 0);
                text_expire.Margin = new Thickness(0, 0, 10, 0);
            }

            try
            {
                // A light-theme variant for main window postfix "4" that recolours the divider,
                // server time and login ID and swaps the message icon style. Errors here are
                // ignored, so the default look stays.
                if(MainContent.MainWindowPostfix == "4" && MainContent.AppExtendedResources != "Dark")
                {
                    line1.Stroke = new BrushConverter().ConvertFromString("#B6B4B6") as SolidColorBrush;
                    text_serverTime.Foreground = System.Windows.Media.Brushes.Black;
                    menu_message.Style = this.Resources["ImageMessageStyle2"] as Style;
                    text_loginid.Foreground = new BrushConverter().ConvertFromString("#2D7DCF") as SolidColorBrush;
                }
            }
            catch (Exception) { }
        }

        private void Text_loginid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The URL is read again at click time, so a setting that is cleared after construction
            // makes the click do nothing.
            string url = Func.GetAppGlobalPermanentData("MemberCenterUrl", "", false);
            if (!string.IsNullOrEmpty(url))
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(url));
            }
        }

        /// <summary>
        /// Creates or updates one light per server name. A matching name only refreshes the
        /// address, ping time and limits of the existing light. A new name adds a light. Adding one
        /// also hides the single built-in quote light and text and opens the quote columns to 65
        /// and 103 pixels. It then moves the tip 70 pixels left.
        /// </summary>
        public void AddQuoteStatus(string ServerName, string ServerAddress,int PingPongTime, int DnLimit, int UpLimit)
        {
            try
            {
                bool found = false;
                // The loop casts every child to QuoteStatusLight. A child of any other type
                // throws, and the catch below ends the call with no change for the rest.
                foreach (QuoteStatusLight item in stackPanel_quote.Children)
                {
                    if (item.data.ServerName == ServerName)
                    {
                        found = true;
                        item.data.ServerAddress = ServerAddress;
                        item.data.PingPongTime = PingPongTime;
                        item.data.DnLimit = DnLimit;
                        item.data.UpLimit = UpLimit;
                        break;
                    }
                }
                if (!found)
                {
                    QuoteStatusLight quoteStatusLight = new QuoteStatusLight(ServerName, ServerAddress);
                    quoteStatusLight.data.PingPongTime = PingPongTime;
                    quoteStatusLight.data.DnLimit = DnLimit;
                    quoteStatusLight.data.UpLimit = UpLimit;
                    stackPanel_quote.Children.Add(quoteStatusLight);

                    // Repeated on each new server, which is harmless: later adds set the same
                    // values again.
                    border_light_quote.Visibility = Visibility.Hidden;
                    text_quote_title.Visibility = Visibility.Hidden;
                    text_quote_status.Visibility = Visibility.Hidden;
                    grid_status.ColumnDefinitions[2].Width = new GridLength(65);
                    grid_status.ColumnDefinitions[3].Width = new GridLength(103);
                    floatingTip1.HorizontalOffset = -70;
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Only "Trade", "Quote" and "Message" are recognised, with a case-sensitive match. Any
        /// other type is ignored. Setting a value equal to the current one raises no notifications.
        /// </summary>
        public void SetLightColor(string type, int status)
        {
            try
            {
                if(type == "Trade")
                {
                    statusLightData.StatusTrade = status;
                }
                else if (type == "Quote")
                {
                    statusLightData.StatusQuote = status;
                }
                else if (type == "Message")
                {
                    statusLightData.StatusMessage = status;
                }
            }
            catch (Exception) { }
        }
        public void ChangeLoginID(string loginid)
        {
            text_loginid.Text = loginid;
        }
        /// <summary>
        /// A null or empty date leaves the current text and visibility as they are, so an expiry
        /// already shown is not cleared.
        /// </summary>
        public void ShowExpire(string date)
        {
            if(!(string.IsNullOrEmpty(date)))
            {
                text_expire.Text = date;
                text_expire.Visibility = Visibility.Visible;
            }
        }
        private void menu_message_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ((MainContent)MainContent.self).ShowSystemMessageLog();
        }
        /// <summary>
        /// Clicking the server time hides it and shows local time. The local-time handler below
        /// reverses this, so each click swaps the two.
        /// </summary>
        private void text_serverTime_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MainContent.serverTimeData.ServerTimeVisibility = Visibility.Collapsed;
                MainContent.serverTimeData.LocalTimeVisibility = Visibility.Visible;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.INIT, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void text_localTime_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                MainContent.serverTimeData.ServerTimeVisibility = Visibility.Visible;
                MainContent.serverTimeData.LocalTimeVisibility = Visibility.Collapsed;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.INIT, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void Menu_rtd_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Flips the field before publishing, because SetRTDToTCore branches on rtd_status.
                rtd_status = rtd_status ? false : true;
                
                //通知TCore端 Start RTD
                SetRTDToTCore(rtd_status);

                SetRTDStatus();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.INIT, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Publishes the RTDEnable topic with "1" or "0" and stores RTDStatus, both taken from
        /// rtd_status. It then walks the numerically named version subkeys (such as "16.0") of the
        /// registry key it opens under HKEY_CURRENT_USER. When enabled, it writes
        /// RTDThrottleInterval to the Options path under each one. Returns true once at least one
        /// numeric subkey is found. Returns false if the key is missing, no subkey is numeric, or
        /// an exception occurs. The topic publish and the saved status still happen in those cases,
        /// unless the publish itself throws.
        /// </summary>
        public bool SetRTDToTCore(bool status)
        {
            bool rtn = false;
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser;
                if (rtd_status)
                {
                    object trans = null;
                    MainContent.memberAPI.TopicPublish("RTDEnable", 1, "1", ref trans);
                    Func.SystemLogger(Define.LogStatus.CLIENT, this, "[SetRTDToTCore] send topic RTDEnable strParam=1");
                    Func.SetAppGlobalPermanentData("RTDStatus", "1");
                }
                else
                {
                    object trans = null;
                    MainContent.memberAPI.TopicPublish("RTDEnable", 1, "0", ref trans);
                    Func.SystemLogger(Define.LogStatus.CLIENT, this, "[SetRTDToTCore] send topic RTDEnable strParam=0");
                    Func.SetAppGlobalPermanentData("RTDStatus", "0");
                }

                // Opened writable under HKEY_CURRENT_USER. Null means the key does not exist, and
                // then no registry value is written.
                key = key.OpenSubKey(@"Software\Microsoft\Office", true);
                if (key != null)
                {
                    foreach (var subKeyName in key.GetSubKeyNames())
                    {
                        double val = 0;
                        // Only subkeys whose names parse as numbers are treated. Other subkey
                        // names are skipped.
                        if (double.TryParse(subKeyName, out val))
                        {
                            // The opened subkey's Name is its full path starting with
                            // HKEY_CURRENT_USER, which is the form Registry.SetValue needs.
                            string path = key.OpenSubKey(subKeyName).Name + @"\Excel\Options";
                            if (rtd_status)
                            {
                                // The interval comes from app settings with "500" as default. A
                                // value that does not parse, such as "abc", also falls back to
                                // 500.
                                string rtdInterval = Func.GetAppGlobalPermanentData("RTDThrottleInterval", "500", false);
                                int ii = 500;
                                if (int.TryParse(rtdInterval, out ii))
                                {
                                }
                                else
                                {
                                    ii = 500;
                                }

                                // Passing an int makes Registry.SetValue store a DWORD value,
                                // creating the path if needed.
                                Microsoft.Win32.Registry.SetValue(path, "RTDThrottleInterval", ii);
                                Func.SystemLogger(Define.LogStatus.CLIENT, this, "[SetRTDToTCore] " + path + " RTDThrottleInterval=" + ii.ToString() + " (ms)");
                                rtn = true;
                            }
                            else
                            {
                                // Disabling writes nothing to the registry, so an interval set
                                // earlier stays in place.
                                rtn = true;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.INIT, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return rtn;
        }

        public void SetRTDStatus()
        {
            try
            {
                if (rtd_status)
                {
                    // The on and off icon styles come from this control's resources and follow
                    // rtd_status.
                    menu_rtd.Style = this.Resources["ImageRTDStyle_on"] as Style;
                }
                else
                {
                    menu_rtd.Style = this.Resources["ImageRTDStyle_off"] as Style;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.INIT, Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void border_light_MouseEnter(object sender, MouseEventArgs e)
        {
            // The status tip opens while the pointer is over the light and closes when it leaves.
            floatingTip1.IsOpen = true;
        }

        private void border_light_MouseLeave(object sender, MouseEventArgs e)
        {
            floatingTip1.IsOpen = false;
        }
    }
    /// <summary>
    /// View model behind the status lights. It holds three integer codes: 1 means normal, 0 and -1
    /// mean error, -2 on trade means not logged in, and -100 is the initial unset value. All
    /// strings and brushes are computed from those codes in getters. Their setters discard any
    /// value, so the only way to change what is shown is through the three Status properties.
    /// </summary>
    public class StatusLightData : INotifyPropertyChanged
    {

        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Every channel starts at -100, so StatusAll starts at -100 and every light is gray until
        /// a code is set.
        /// </summary>
        private int _StatusTrade = -100;
        private int _StatusQuote = -100;
        private int _StatusMessage = -100;
        private System.Windows.Media.SolidColorBrush _BrushTrade = System.Windows.Media.Brushes.Gray;
        private System.Windows.Media.SolidColorBrush _BrushQuote = System.Windows.Media.Brushes.Gray;
        private System.Windows.Media.SolidColorBrush _BrushMessage = System.Windows.Media.Brushes.Gray;
        private System.Windows.Media.SolidColorBrush _BrushAll = System.Windows.Media.Brushes.Gray;

        public int StatusTrade
        {
            get
            {
                return this._StatusTrade;
            }
            set
            {
                // Unchanged values return early, so no notifications are raised for repeated
                // updates.
                if (this._StatusTrade == value)
                    return;

                this._StatusTrade = value;
                // Every derived property that reads StatusTrade is notified as well, so bound
                // strings, brushes and the aggregate are fetched again.
                this.Notify("StatusTrade");
                this.Notify("StatusTradeString");
                this.Notify("StatusAll");
                this.Notify("BrushTrade");
                this.Notify("BrushAll");
            }
        }
        public int StatusQuote
        {
            get
            {
                return this._StatusQuote;
            }
            set
            {
                if (this._StatusQuote == value)
                    return;

                this._StatusQuote = value;
                // Same notification set as StatusTrade, for the quote channel.
                this.Notify("StatusQuote");
                this.Notify("StatusQuoteString");
                this.Notify("StatusAll");
                this.Notify("BrushQuote");
                this.Notify("BrushAll");
            }
        }
        public int StatusMessage
        {
            get
            {
                return this._StatusMessage;
            }
            set
            {
                if (this._StatusMessage == value)
                    return;

                this._StatusMessage = value;
                // Same notification set as StatusTrade, for the message channel.
                this.Notify("StatusMessage");
                this.Notify("StatusMessageString");
                this.Notify("StatusAll");
                this.Notify("BrushMessage");
                this.Notify("BrushAll");
            }
        }
        /// <summary>
        /// Aggregate code for the main light. It is 1 or -1 only when all counted channels share
        /// that code, -100 only when all are unset, and otherwise 0. When trade is -2, trade is
        /// left out and only quote and message count. Examples: 1,1,0 gives 0 (orange); -2,1,1
        /// gives 1 (green); 1,-1,1 gives 0.
        /// </summary>
        public int StatusAll
        {
            get
            {
                if (this.StatusTrade == -2)
                {
                    if (this.StatusQuote == 1 && this.StatusMessage == 1)
                        return 1;
                    else if (this.StatusQuote == -1 && this.StatusMessage == -1)
                        return -1;
                    else if (this.StatusQuote == -100 && this.StatusMessage == -100)
                        return -100;
                    else
                        return 0;
                }
                // Any mix, including one unset channel among set ones, falls through to 0.
                if (this.StatusTrade == 1 && this.StatusQuote == 1 && this.StatusMessage == 1)
                    return 1;
                else if (this.StatusTrade == -1 && this.StatusQuote == -1 && this.StatusMessage == -1)
                    return -1;
                else if (this.StatusTrade == -100 && this.StatusQuote == -100 && this.StatusMessage == -100)
                    return -100;
                else
                    return 0;
            }
            set
            {
            }
        }
        /// <summary>
        /// Codes 0 and -1 share the same error text. Code -2 has its own text here only. Any other
        /// code, -100 included, gives an empty string.
        /// </summary>
        public string StatusTradeString
        {
            get
            {
                if (this.StatusTrade == 1)
                    return Func.GetResource("StatusBar.k04", "正常").ToString();
                else if (this.StatusTrade == 0)
                    return Func.GetResource("StatusBar.k05", "异常").ToString();
                else if (this.StatusTrade == -1)
                    return Func.GetResource("StatusBar.k05", "异常").ToString();
                else if (this.StatusTrade == -2)
                    return Func.GetResource("StatusBar.NoLogin", "未登入").ToString();
                else
                    return "";
            }
            set
            {
            }
        }
        public string StatusQuoteString
        {
            get
            {
                // Unlike trade, -2 has no text for quote and message and gives an empty string.
                if (this.StatusQuote == 1)
                    return Func.GetResource("StatusBar.k04", "Normal").ToString();
                else if (this.StatusQuote == 0)
                    return Func.GetResource("StatusBar.k05", "Error").ToString();
                else if (this.StatusQuote == -1)
                    return Func.GetResource("StatusBar.k05", "Error").ToString();
                else
                    return "";
            }
            set
            {
            }
        }
        public string StatusMessageString
        {
            get
            {
                if (this.StatusMessage == 1)
                    return Func.GetResource("StatusBar.k04", "Normal").ToString();
                else if (this.StatusMessage == 0)
                    return Func.GetResource("StatusBar.k05", "Error").ToString();
                else if (this.StatusMessage == -1)
                    return Func.GetResource("StatusBar.k05", "Error").ToString();
                else
                    return "";
            }
            set
            {
            }
        }
        public SolidColorBrush BrushTrade
        {
            get
            {
                // Codes 1, 0 and -1 map to the shared green, orange and red brushes. Every other
                // code, including -2 and -100, is gray.
                if (this.StatusTrade == 1)
                    return StatusBar.brush_green;
                else if (this.StatusTrade == 0)
                    return StatusBar.brush_orange;
                else if (this.StatusTrade == -1)
                    return StatusBar.brush_red;
                else
                    return System.Windows.Media.Brushes.Gray;
            }
            set
            {
            }
        }
        public SolidColorBrush BrushQuote
        {
            get
            {
                if (this.StatusQuote == 1)
                    return StatusBar.brush_green;
                else if (this.StatusQuote == 0)
                    return StatusBar.brush_orange;
                else if (this.StatusQuote == -1)
                    return StatusBar.brush_red;
                else
                    return System.Windows.Media.Brushes.Gray;
            }
            set
            {
            }
        }
        public SolidColorBrush BrushMessage
        {
            get
            {
                if (this.StatusMessage == 1)
                    return StatusBar.brush_green;
                else if (this.StatusMessage == 0)
                    return StatusBar.brush_orange;
                else if (this.StatusMessage == -1)
                    return StatusBar.brush_red;
                else
                    return System.Windows.Media.Brushes.Gray;
            }
            set
            {
            }
        }
        public SolidColorBrush BrushAll
        {
            get
            {
                // Uses the same mapping as the channel brushes, applied to StatusAll. The -100
                // aggregate is gray.
                if (this.StatusAll == 1)
                    return StatusBar.brush_green;
                else if (this.StatusAll == 0)
                    return StatusBar.brush_orange;
                else if (this.StatusAll == -1)
                    return StatusBar.brush_red;
                else
                    return System.Windows.Media.Brushes.Gray;
            }
            set
            {
            }
        }
    }

}
