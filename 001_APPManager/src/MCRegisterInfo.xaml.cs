/*
 * Shows the registration details held in MainContent.list_mcdrm for the product that matches the
 * running app. On load it calls MainContent.GetMCDRM(false), and the query button calls
 * GetMCDRM(true). In both cases the screen is updated later, in OnFrameworkMessageEx, when a
 * message in the "ShowMCDRM" group arrives; the constructor registers for that group. That handler
 * clears the four text boxes and picks an entry by TCSystemName and product code. It turns the
 * entry's expiry date into an expired or available label, and shows a message panel instead of the
 * grid when any field ends up empty.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Diagnostics;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;
using I4Framework;
using static I4Framework.Define;

namespace APPManager
{
    /// <summary>
    /// MCRegisterInfo.xaml 的互動邏輯
    /// </summary>
    public partial class MCRegisterInfo : Window
    {
        public MCRegisterInfo()
        {
            InitializeComponent();
            // Attaches the close-button and title-bar drag handlers to the template parts; a part
            // that cannot be found yet comes back null and is skipped.
            this.OnApplyTemplate();
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }

            this.Loaded += MCRegisterInfo_Loaded;
            // Registers this window under the "ShowMCDRM" group, the same string
            // OnFrameworkMessageEx checks before it touches any control.
            Func.RegisterMessage(this, "ShowMCDRM", false);
        }

        ~MCRegisterInfo()
        {
            Func.UnRegisterMessage(this, "ShowMCDRM");
        }

        private void MCRegisterInfo_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only requests the registration list; the data is shown when the "ShowMCDRM"
                // message reaches OnFrameworkMessageEx, not by this call. A failure is only logged
                // and leaves the controls as the markup set them.
                MainContent.GetMCDRM(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public override void OnApplyTemplate()
        {
            Button btnClose = this.GetTemplateChild("PART_Close") as Button;
            if (btnClose != null)
            {
                btnClose.Click += new RoutedEventHandler(btn_close_Click);
            }

            Border bdrTitleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdrTitleBar != null)
            {
                bdrTitleBar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Drops the "ShowMCDRM" registration made in the constructor before the window closes.
            Func.UnRegisterMessage(this, "ShowMCDRM");
            this.Close();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer held down, so the exception is
                // logged instead of escaping the mouse handler.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Messages of any other group are ignored. The handler first restores the normal view: it
        /// hides the reloading notice, re-enables the query button that btn_query_Click disabled,
        /// and shows the info grid.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                if (Group.ToString() == "ShowMCDRM")
                {
                    border_reload_msg.Visibility = Visibility.Collapsed;
                    btn_query.IsEnabled = true;
                    grid_info.Visibility = Visibility.Visible;
                    border_msg.Visibility = Visibility.Collapsed;
                    // TCSystemName decides which product code in the list belongs to this app. An
                    // empty or unlisted name matches nothing, so the boxes stay empty and the
                    // message panel is shown.
                    string AppName = Func.GetAppGlobalPermanentData("TCSystemName", "", false);
                    string Product = "";
                    string name = "";
                    string code = "";
                    string expire = "";
                    string number = "";
                    // The boxes are cleared first so that a refresh which finds no match does not
                    // leave the previous result on screen.
                    textBox_name.Text = name;
                    textBox_code.Text = code;
                    textBox_expire.Text = expire;
                    textBox_number.Text = number;
                    foreach (string o in MainContent.list_mcdrm)
                    {
                        // Each entry has the form "product|name|code|expire|number". Entries with
                        // fewer than five fields are skipped, and any extra fields are ignored.
                        string[] arrTemp = o.ToString().Split('|');
                        if (arrTemp.Length >= 5)
                        {
                            Product = arrTemp[0];
                            name = arrTemp[1];
                            code = arrTemp[2];
                            expire = arrTemp[3];
                            number = arrTemp[4];
                            // If the date does not parse, the empty catch leaves expire as the
                            // date text with '/' already turned into '-', and that text is shown
                            // instead of a label.
                            try
                            {
                                Boolean isExpire = false;
                                // A date written with '/' is converted to the '-' form and given
                                // the time 23:59:59. The entry therefore counts as valid through
                                // the whole expiry day and becomes expired only after that day
                                // ends on the local clock.
                                expire = expire.Replace("/", "-");
                                DateTime dtExpire = DateTime.ParseExact(expire + " 23:59:59", "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                                if (DateTime.Now > dtExpire)
                                {
                                    isExpire = true;
                                }
                                if (isExpire)
                                {
                                    // The date text is replaced by a resource label, with built-in
                                    // text used if the resource is missing.
                                    expire = Func.GetResource("MCRegisterInfo.IsExipre", "已到期").ToString();
                                }
                                else
                                {
                                    expire = Func.GetResource("MCRegisterInfo.NotExipre", "可用").ToString();
                                }
                            }
                            catch (Exception)
                            {
                            }

                            // For MCTraderUAT every well-formed entry is written without
                            // returning, so the last one in the list stays on screen. Each other
                            // name accepts only its own product code and returns on the first
                            // match, which also skips the empty-field check below.
                            switch (AppName)
                            {
                                case "MCTraderUAT":
                                    textBox_name.Text = name;
                                    textBox_code.Text = code;
                                    textBox_expire.Text = expire;
                                    textBox_number.Text = number;
                                    break;
                                case "MCTrader8s":
                                    if (Product == "mc8")
                                    {
                                        textBox_name.Text = name;
                                        textBox_code.Text = code;
                                        textBox_expire.Text = expire;
                                        textBox_number.Text = number;
                                        return;
                                    }
                                    break;
                                case "MCTrader12":
                                case "MCTrader":
                                    if (Product == "mccn")
                                    {
                                        textBox_name.Text = name;
                                        textBox_code.Text = code;
                                        textBox_expire.Text = expire;
                                        textBox_number.Text = number;
                                        return;
                                    }
                                    break;
                                case "MCTraderJY":
                                    if (Product == "mcjy")
                                    {
                                        textBox_name.Text = name;
                                        textBox_code.Text = code;
                                        textBox_expire.Text = expire;
                                        textBox_number.Text = number;
                                        return;
                                    }
                                    break;
                                case "MCTraderTELBETOR8s":
                                    if (Product == "mc8")
                                    {
                                        textBox_name.Text = name;
                                        textBox_code.Text = code;
                                        textBox_expire.Text = expire;
                                        textBox_number.Text = number;
                                        return;
                                    }
                                    break;
                                case "MCTraderTELBETOR":
                                    if (Product == "mc9")
                                    {
                                        textBox_name.Text = name;
                                        textBox_code.Text = code;
                                        textBox_expire.Text = expire;
                                        textBox_number.Text = number;
                                        return;
                                    }
                                    break;
                                case "MCTrader14":
                                case "MCTrader14UAT":
                                    if (Product == "mcps")
                                    {
                                        textBox_name.Text = name;
                                        textBox_code.Text = code;
                                        textBox_expire.Text = expire;
                                        textBox_number.Text = number;
                                        return;
                                    }
                                    break;
                                default:
                                    break;
                            }

                        }
                    }
                    // This check is reached when no entry returned early, or for MCTraderUAT after
                    // the whole list. Any empty box, including one filled from an empty field of a
                    // matched entry, swaps the info grid for the message panel.
                    if (textBox_name.Text == "" || textBox_code.Text == "" || textBox_expire.Text == "" || textBox_number.Text == "")
                    {
                        grid_info.Visibility = Visibility.Collapsed;
                        border_msg.Visibility = Visibility.Visible;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_query_Click(object sender, RoutedEventArgs e)
        {
            // Shows the reloading notice and disables the button; OnFrameworkMessageEx reverses
            // both when it handles the next "ShowMCDRM" message.
            border_reload_msg.Visibility = Visibility.Visible;
            btn_query.IsEnabled = false;
            MainContent.GetMCDRM(true);
        }

    }
}
