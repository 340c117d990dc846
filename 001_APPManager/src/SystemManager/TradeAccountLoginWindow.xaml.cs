/*
 * Collects a broker choice, an account and a password and, depending on the broker, either a PIN
 * or a certificate file and password, then joins them into one credential string to add a trade
 * account. The constructor registers three framework messages and applies the theme. Loaded fills
 * the broker combo box from the two parallel public lists, and the selection handler shows the PIN
 * or certificate rows for the chosen broker. Pressing Enter, clicking the login button or using
 * the popup keyboard's return key all run btn_login_Click, which validates the input, calls
 * AddTradeAccount and starts a timer that later reveals the cancel button. OnFrameworkMessageEx
 * handles BindingTradeAccountResult with a success or failure dialog, and closing that dialog
 * closes this window.
 */
using I4Framework;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml.Linq;

namespace APPManager.SystemManager
{
    /// <summary>
    /// TradeAccountLoginWindow.xaml 的互動邏輯
    /// </summary>
    public partial class TradeAccountLoginWindow : Window
    {
        /// <summary>
        /// Reveals btn_cancel after the configured delay once a login is submitted. Only one timer
        /// runs at a time, because a new submission stops the old one and the tick handler stops
        /// and clears it.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer showCancelTimer;
        /// <summary>
        /// Serves as the DataContext. The login handler reads PINSamePwd and Id from it, Loaded
        /// sets ConnectTypeVisibility, and the certificate picker writes CertPath.
        /// </summary>
        public TradeAccountLoginData loginData = new TradeAccountLoginData();
        public List<string> list_permission = new List<string>();

        /// <summary>
        /// Created on the first click of img_keyboard0, bound to the password box, and reused on
        /// later clicks.
        /// </summary>
        private PopupKeyboard.Keyboard keyboard0;

        /// <summary>
        /// Broker IDs, matched to list_brokerName by index. Both lists must be filled before the
        /// window loads, because Loaded builds the combo box from them.
        /// </summary>
        public List<string> list_brokerID = new List<string>();

        /// <summary>
        /// If this list is shorter than list_brokerID, Loaded throws at the first missing index.
        /// The exception is caught and logged, so brokers added before that point stay and the rest
        /// are left out.
        /// </summary>
        public List<string> list_brokerName = new List<string>();

        public TradeAccountLoginWindow()
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            // Publishes this instance through MainContent so other code can reach the open binding
            // window.
            MainContent.accountBindingWindow = this;
            DataContext = loginData;
            this.Loaded += TradeAccountLoginWindow_Loaded;
            this.Closed += TradeAccountLoginWindow_Closed;

            textBox_account.GotKeyboardFocus += textBox_account_GotKeyboardFocus;
            textBox_pwd.GotKeyboardFocus += textBox_pwd_GotKeyboardFocus;

            textBox_account.KeyDown += textBox_account_KeyDown;
            textBox_pwd.KeyDown += textBox_pwd_KeyDown;
            passwordCertPwd.KeyDown += PasswordCertPwd_KeyDown;

            btn_login.Click += btn_login_Click;
            btn_cancel.Click += btn_cancel_Click;

            if (I4Framework.Prop.MainWindow.IsLoaded)
            {
                this.Icon = I4Framework.Prop.MainWindow.Icon;
            }

            // These registrations route the three named messages to OnFrameworkMessageEx.
            // TradeAccountLoginWindow_Closed removes all three again.
            I4Framework.Func.RegisterMessage(this, "BindingTradeAccountResult");
            I4Framework.Func.RegisterMessage(this, "UpdateNeedCert");
            I4Framework.Func.RegisterMessage(this, "UpdateNeedLicenseKey");

            // The dark theme swaps the window style and recolours the watermarks and the separator
            // line; other themes keep their XAML values.
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = I4Framework.Func.GetResource("BlackWindow", null) as Style;
                watermark_id.Foreground = new BrushConverter().ConvertFromString("#999999") as Brush;
                watermark_pwd.Foreground = new BrushConverter().ConvertFromString("#999999") as Brush;
                watermark_PIN.Foreground = new BrushConverter().ConvertFromString("#999999") as Brush;
                watermark_certpath.Foreground = new BrushConverter().ConvertFromString("#999999") as Brush;
                watermark_certpwd.Foreground = new BrushConverter().ConvertFromString("#999999") as Brush;
                line.Stroke = new BrushConverter().ConvertFromString("#3F3F46") as Brush;

            }

            // Called here so that the template's close button and icon are handled now.
            // GetTemplateChild returns null for a part that is not present, and the null checks
            // skip it.
            OnApplyTemplate();
            try
            {
                // The keyboard icon shows only when the global value "EnablePopupKeyboard" is "1";
                // the default "0" hides it. Failures while loading the icon image are swallowed,
                // leaving only the keyboard button affected.
                if(I4Framework.Func.GetAppGlobalPermanentData("EnablePopupKeyboard", "0", false) == "1")
                    img_keyboard0.Visibility = Visibility.Visible;
                else
                    img_keyboard0.Visibility = Visibility.Collapsed;
                if (MainContent.AppExtendedResources == "Dark")
                {
                    img_keyboard0.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.CommonComPath + @"Images\keyboard_white.png", System.Drawing.Imaging.ImageFormat.Png, true);
                }
                else
                {
                    img_keyboard0.Source = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.CommonComPath + @"Images\keyboard.png", System.Drawing.Imaging.ImageFormat.Png, true);
                }
            }
            catch (Exception)
            {
                // non-critical exception
            }


            checkBox_PINSamePwd.Content = I4Framework.Func.GetResource("TCoreLogin.PINSamePwd", "同密码").ToString();
            watermark_PIN.Text = I4Framework.Func.GetResource("TCoreLogin.PIN", "PIN 码").ToString();
            watermark_certpath.Text = I4Framework.Func.GetResource("TCoreLogin.EnterCertPath", "請選擇憑證 *.pxf").ToString();
            watermark_certpwd.Text = I4Framework.Func.GetResource("TCoreLogin.EnterCertPwd", "請輸入憑證密碼").ToString();
            textBox_TradeCert.Text = I4Framework.Func.GetResource("TCoreLogin.TradeCert", "交易憑證").ToString();

        }

        /// <summary>
        /// Removes the three message registrations. When MainWindowPostfix is "4" and the broker
        /// window exists, it brings that window back to the front. Errors are logged.
        /// </summary>
        private void TradeAccountLoginWindow_Closed(object sender, EventArgs e)
        {
            try
            {
                I4Framework.Func.UnRegisterMessage(this, "BindingTradeAccountResult");
                I4Framework.Func.UnRegisterMessage(this, "UpdateNeedCert");
                I4Framework.Func.UnRegisterMessage(this, "UpdateNeedLicenseKey");

                if (MainContent.MainWindowPostfix == "4")
                {
                    if (MainContent.win_broker != null)
                    {
                        MainContent.win_broker.Activate();
                    }                       
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Hides only border_login and btn_cancel so the form can be edited again; nothing else is
        /// changed.
        /// </summary>
        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                border_login.Visibility = Visibility.Collapsed;
                btn_cancel.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Enter in the account box submits, exactly like clicking login. The handler ignores its
        /// arguments, so passing nulls is fine.
        /// </summary>
        private void textBox_account_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    btn_login_Click(null, null);
                }

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same Enter-to-submit behaviour for the password box.
        /// </summary>
        private void textBox_pwd_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    btn_login_Click(null, null);
                }

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        private void PasswordCertPwd_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Key == Key.Return)
                {
                    btn_login_Click(null, null);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Checks run in order: account-count limit, empty account, account format, empty password,
        /// then a duplicate in the same broker group. The first failure shows a dialog and returns.
        /// Only after all checks pass does it build the credential string and call AddTradeAccount.
        /// </summary>
        private void btn_login_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The limit applies only for JALRELOR system names or version type. It counts
                // logged-in connections whose broker has no adapter entry or whose adapter name
                // does not start with "AlgoTradeSIM". If tradecc is 0 or more and not above that
                // count, the window closes and a dialog replaces the login. For example, tradecc 2
                // with two counted connections blocks, tradecc 0 always blocks, and tradecc -1
                // never blocks.
                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                {
                    //JALRELOR才做
                    int login_Count = 0;
                    foreach (var connData in ConnectionWindow.connDatas_login)
                    {
                        if(!TradeAccount.dict_broker_adapter.ContainsKey(connData.SelectBrokerID)|| !TradeAccount.dict_broker_adapter[connData.SelectBrokerID].StartsWith("AlgoTradeSIM"))
                            login_Count++;
                    }
                    if (MainContent.tradecc >= 0 && MainContent.tradecc <= login_Count)
                    {
                        this.Close();
                        DialogWindow win = new DialogWindow(70, true, "", "", true);
                        // Owner is assigned after this window has closed. If the assignment
                        // throws, the catch centres the dialog on screen, shows it in the taskbar
                        // and builds its title from the login-title resource plus the
                        // culture-specific postfix.
                        try
                        {
                            win.Owner = this;
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            }
                        }
                        catch (Exception ex)
                        {
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            win.ShowInTaskbar = true;
                            win.Title = I4Framework.Func.GetResource("App.LoginWindowTitle", I4Framework.Func.GetResource("App.Name", "").ToString()).ToString() + I4Framework.Func.GetAppGlobalPermanentData("Postfix." + I4Framework.Prop.AppCulture, "", false).ToString();
                        }
                        win.ShowDialog();
                        return;
                    }
                }
                // With nothing selected, SelectedItem is null and this line throws. The outer
                // catch only logs it, so the click has no visible effect.
                var brokerID = (comboBox_connectType.SelectedItem as ComboBoxItem).Tag.ToString();
                string account = textBox_account.Text.Trim();
                var pwd = textBox_pwd.Password;
                string pincode = textBox_PIN.Password;
                // The account and certificate path are trimmed; the password boxes are not, so
                // spaces inside passwords survive.
                string certpath = textBox_CertPath.Text.Trim();
                string certpwd = passwordCertPwd.Password;



                // Each validation dialog is modal. Its Closed handler, win_Closed2, hides
                // border_login and btn_cancel and ungreys the main window, leaving this window
                // open for correction.
                if (account == "")
                {
                    var win = new DialogWindow(34, true, "", "", true);
                    win.Owner = this;
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    win.Closed += win_Closed2;
                    win.text3.Text = I4Framework.Func.GetResource("APPM.k969", "Please enter account").ToString();
                    win.Topmost = true;
                    win.ShowDialog();
                    return;
                }


                // Rule 1 is applied to the account; rule 2 is applied to the PIN further down.
                if(!Common.CheckAccountFormat(1, account.Trim()))
                {
                    var win = new DialogWindow(34, true, "", "", true);
                    win.Owner = this;
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    win.Closed += win_Closed2;
                    win.text3.Text = I4Framework.Func.GetResource("TCoreLogin.k052", "Account format error").ToString();
                    win.Topmost = true;
                    win.ShowDialog();
                    return;
                }

                if (pwd == "")
                {
                    var win = new DialogWindow(34, true, "", "", true);
                    win.Owner = this;
                    if (MainContent.MainWindowPostfix == "4")
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    win.Closed += win_Closed2;
                    win.text3.Text = I4Framework.Func.GetResource("APPM.k970", "Please enter password").ToString();
                    win.Topmost = true;
                    win.ShowDialog();
                    return;
                }
                // An entry counts as a duplicate only when its InventorID equals the account and
                // its broker maps to the same broker group. For example, the same account under
                // brokers of two different groups is allowed. ToList iterates a snapshot. The
                // comparison uses the account as typed, before the uppercasing below. The notice
                // is non-modal with no Closed handler, so the form stays as it is.
                string broker_group = MainContent.TradeAccountAPI.GetBrokerGroup(brokerID);
                foreach (var connData in ConnectionWindow.connDatas_login.ToList())
                {
                    if (account == connData.InventorID)
                    {
                        string existID_group = MainContent.TradeAccountAPI.GetBrokerGroup(connData.SelectBrokerID);
                        if (broker_group == existID_group)
                        {
                            I4Framework.Func.SystemLogger(Define.LogStatus.Log, this, "trade account exist!! " + brokerID + " " + account);
                            DialogWindow win = new DialogWindow(34, true, "", "", true)
                            {
                                text3 = { Text = I4Framework.Func.GetResource("APPM.k99066", "Trade account exists").ToString() },
                                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                                Owner = this,
                                Topmost = true
                            };
                            win.Show();
                            return;
                        }
                    }
                }

                // From here the request counts as in progress: border_login shows and btn_cancel
                // stays hidden until the timer fires.
                border_login.Visibility = Visibility.Visible;
                btn_cancel.Visibility = Visibility.Hidden;
                // When IsTW is set, the uppercased account is what both the status key and
                // AddTradeAccount receive.
                if (Common.IsTW)
                {
                    account = account.ToUpper();
                }
                // The status entry is keyed by the broker ID, "-", and the account, e.g.
                // "B1-A123", and is reset to -1 before sending.
                TradeAccount.dict_binding_account_status[brokerID + "-" + account] = -1;
                // The PIN is appended only while its row is shown, which
                // comboBox_connectType_SelectionChanged decides from dict_broker_NeedCert value
                // "1". With PINSamePwd set, the marker Common.strPINSamePwd follows the separator
                // instead of a PIN. Otherwise the PIN must pass rule 2, and a non-empty PIN is
                // appended, e.g. "pw" + separator + "1234". A PIN equal to the literal compared
                // here is skipped unless PINSamePwd is set.
                if (row_PIN.Height.Value != 0)
                {
                    if ((pincode != "xxxxxxxxxx") || loginData.PINSamePwd)
                    {
                        if (loginData.PINSamePwd)
                        {
                            pwd = pwd + Common.separator_PIN + Common.strPINSamePwd;
                        }
                        else
                        {
                            // A PIN that fails the check shows a modal dialog. The dialog is owned
                            // by this window only while MainContent.loginWin is loaded; otherwise
                            // it appears in the taskbar. After it closes, border_login is hidden
                            // again and nothing is sent.
                            if (!Common.CheckAccountFormat(2, pincode))
                            {
                                TCoreAPI.Logger.Debug(this, "[btn_login_Click] CheckAccountFormat return=false --> PIN 碼不符合規則");
                                var win = new DialogWindow(103, true, "", "", true);
                                try
                                {
                                    if (MainContent.loginWin != null && MainContent.loginWin.IsLoaded)
                                    {
                                        win.Owner = this;
                                    }
                                    else
                                    {
                                        win.ShowInTaskbar = true;
                                    }
                                }
                                catch (Exception ex)
                                {
                                    win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    win.ShowInTaskbar = true;
                                }
                                win.ShowDialog();
                                border_login.Visibility = Visibility.Collapsed;
                                return;
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(pincode))
                                {
                                    pwd = pwd + Common.separator_PIN + pincode;
                                }
                                
                            }
                        }
                    }

                }
                // Certificate data is appended only while the certificate rows are shown
                // (dict_broker_NeedCert "3"), a path is present and the certificate password
                // differs from the compared literal. The layout is: password, separator,
                // certificate password, separator, path. Backslashes in the path are doubled, so
                // C:\c\a.pfx becomes C:\\c\\a.pfx. The undoubled path is stored in
                // dict_acc_certPath under the broker ID, "-", and loginData.Id.
                if (row_CertPwd.Height.Value != 0)
                {
                    if (certpwd != "xxxxxxxxxx" && !string.IsNullOrEmpty(certpath))//代表有设置过密码
                    {
                        ConnectionWindow.dict_acc_certPath[brokerID + "-" + loginData.Id] = textBox_CertPath.Text;
                        certpath = certpath.Replace(@"\", @"\\");
                        pwd = pwd + Common.separator_PIN + certpwd + Common.separator_PIN + certpath;
                    }
                }

                // The combined string is the single password argument. This handler does not wait
                // for a result; OnFrameworkMessageEx reacts to BindingTradeAccountResult.
                MainContent.memberAPI.AddTradeAccount(brokerID, account, pwd);
                I4Framework.Func.SystemLogger(Define.LogStatus.Log, this, "AddTradeAccount " + brokerID + " " + account);

                // The delay in milliseconds comes from the app property "TimeToShowCancelLogin",
                // with default "10000". An unparsable value or "0" becomes 10000, so "abc" gives
                // 10 s and "3000" gives 3 s. The previous timer is stopped first, so a repeated
                // submission restarts the delay.
                string strTime = I4Framework.Func.GetAppCommonProperty("TimeToShowCancelLogin", "10000").ToString();
                int ito = 0;
                int.TryParse(strTime, out ito);
                if (ito == 0)
                {
                    ito = 10000;
                }
                if (this.showCancelTimer != null)
                {
                    this.showCancelTimer.Stop();
                }
                // Setting IsEnabled starts the timer at once. Subscribing Tick on the next
                // statement is still in time, because ticks are delivered through this same UI
                // dispatcher after the handler returns.
                this.showCancelTimer = new System.Windows.Threading.DispatcherTimer()
                {
                    Interval = TimeSpan.FromMilliseconds(ito),
                    IsEnabled = true
                };
                // The first tick reveals btn_cancel, then stops and drops the timer, so it fires
                // only once per submission.
                this.showCancelTimer.Tick += new EventHandler((object timerSender, EventArgs timerArgs) =>
                {
                    try
                    {
                        btn_cancel.Visibility = Visibility.Visible;
                        this.showCancelTimer.Stop();
                        this.showCancelTimer = null;
                    }
                    catch (Exception ex)
                    {
                        I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                });
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Focuses the account box, then adds one item per broker, with the name as content and the
        /// ID as Tag, which login reads back. The broker selector is made visible only for more
        /// than one broker, and index 0 becomes the default choice. Empty lists leave nothing
        /// selected, so a later login fails at reading the Tag.
        /// </summary>
        private void TradeAccountLoginWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                textBox_account.Focus();
                for (int j = 0; j < list_brokerID.Count; j++)
                {
                    var brokerID = list_brokerID[j];
                    var brokerName = list_brokerName[j];
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = brokerName;
                    item.Tag = brokerID;
                    comboBox_connectType.Items.Add(item);
                }
                if (comboBox_connectType.Items.Count > 0)
                {
                    if (comboBox_connectType.Items.Count > 1)
                        loginData.ConnectTypeVisibility = Visibility.Visible;
                    comboBox_connectType.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Selecting all text on focus lets typing replace the previous content; the account box
        /// below does the same.
        /// </summary>
        private void textBox_pwd_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            textBox_pwd.SelectAll();
        }

        private void textBox_account_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            textBox_account.SelectAll();
        }


        /// <summary>
        /// Hooks the template's PART_Close button to btn_close_Click and hides the template's
        /// image_icon. Parts missing from the active template are skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button b = this.GetTemplateChild("PART_Close") as Button;
                if (b != null)
                {
                    b.Click += btn_close_Click;
                }
                Image image_icon = this.GetTemplateChild("image_icon") as Image;
                if (image_icon != null)
                {
                    image_icon.Visibility = Visibility.Collapsed;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Closing raises the Closed event, whose handler also removes this registration and the
        /// other two.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.Close();
                I4Framework.Func.UnRegisterMessage(this, "BindingTradeAccountResult");
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Logs every message with its data, then dispatches on Group's text. UpdateNeedLicenseKey
        /// does nothing. UpdateNeedCert reruns the selection handler so the PIN and certificate
        /// rows follow the updated dict_broker_NeedCert.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, I4Framework.Define.MessageType MsgType, object MsgData, object Group)
        {
            I4Framework.Func.SystemLogger(Define.LogStatus.Log, this, Group.ToString() + " MsgData=" + MsgData?.ToString());
            try
            {
                if (Group.ToString() == "UpdateNeedLicenseKey")
                {
                }
                else if (Group.ToString() == "UpdateNeedCert")
                {
                    comboBox_connectType_SelectionChanged(null, null);
                }
                else if (Group.ToString() == "BindingTradeAccountResult")
                {
                    // MsgData must be a boxed int; any other type throws here, and the exception
                    // is caught and logged.
                    int result = (int)MsgData;
                    // The success dialog is non-modal. Its Closed handler, win_Closed, closes this
                    // window.
                    if (result == 2) //ok
                    {
                        var win = new DialogWindow(34, true, "", "", true);
                        win.Owner = this;
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                        win.Closed += win_Closed;
                        win.text3.Text = I4Framework.Func.GetResource("APPM.k971", "Adding trade account success").ToString();
                        win.Topmost = true;
                        win.Show();

                    }
                    else if (result == 1) //pending
                    {
                        // A pending result only keeps border_login visible.
                        border_login.Visibility = Visibility.Visible;
                    }
                    else if (result == 0 || result == -1)//fail
                    {
                        // Broker and account are read again from the controls, trimmed but not
                        // uppercased. When the result is 0 and that key is listed in
                        // list_changePwd_brokerAcc, the entry is removed once and no dialog
                        // appears. Otherwise the failure dialog's closing also closes this window.
                        var brokerID = (comboBox_connectType.SelectedItem as ComboBoxItem).Tag.ToString();
                        string account = textBox_account.Text.Trim();
                        if (result == 0 && MainContent.list_changePwd_brokerAcc.Contains(brokerID+"-"+account))
                        {
                            //更改密碼不做提醒，因為會互動
                            MainContent.list_changePwd_brokerAcc.Remove(brokerID + "-" + account);
                            border_login.Visibility = Visibility.Visible;
                            return;

                        }

                        var win = new DialogWindow(34, true, "", "", true);
                        win.Owner = this;
                        if (MainContent.MainWindowPostfix == "4")
                        {
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                        win.Closed += win_Closed;
                        win.text3.Text = I4Framework.Func.GetResource("APPM.k972", "Adding trade account fail").ToString();
                        win.Topmost = true;
                        win.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Runs when the success or failure dialog closes. It hides the progress controls, closes
        /// this window and ungreys the main window through GrayWindow(false).
        /// </summary>
        private void win_Closed(object sender, EventArgs e)
        {
            try
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Log, this, "[win_Closed] close binding account window");
                border_login.Visibility = Visibility.Collapsed;
                btn_cancel.Visibility = Visibility.Hidden;
                this.Close();
                I4Framework.Func.UnRegisterMessage(this, "BindingTradeAccountResult");
                MainContent.GrayWindow(false);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Runs after validation dialogs. Unlike win_Closed, it leaves this window open so the user
        /// can correct the input.
        /// </summary>
        private void win_Closed2(object sender, EventArgs e)
        {
            try
            {
                border_login.Visibility = Visibility.Collapsed;
                btn_cancel.Visibility = Visibility.Hidden;
                MainContent.GrayWindow(false);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

        }

        /// <summary>
        /// Toggles the popup keyboard. Reload runs before each opening, not when closing.
        /// </summary>
        private void Img_keyboard0_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (keyboard0 == null)
                {
                    bool isDark = false;
                    if (MainContent.AppExtendedResources == "Dark")
                    {
                        isDark = true;
                    }

                    keyboard0 = new PopupKeyboard.Keyboard(textBox_pwd, isDark);
                    keyboard0.OnKeyClick += Keyboard0_OnKeyClick;
                }
                if (keyboard0.isOpen)
                {
                    keyboard0.CloseKeyboard();
                }
                else
                {
                    keyboard0.Reload();
                    keyboard0.OpenKeyboard();
                }

            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// "return" submits and "clear" empties the password. "back" drops the last character, so
        /// "abc" becomes "ab", and does nothing on an empty password. Any other text is appended
        /// unchanged.
        /// </summary>
        private void Keyboard0_OnKeyClick(object sender, string s)
        {
            if (s == "return")
            {
                btn_login_Click(null, null);
                return;
            }
            if (s == "clear")
            {
                textBox_pwd.Password = "";
                return;
            }
            if (s == "back")
            {
                if (textBox_pwd.Password.Length > 0)
                {
                    textBox_pwd.Password = textBox_pwd.Password.Remove(textBox_pwd.Password.Length - 1);
                }
                return;
            }
            textBox_pwd.Password = textBox_pwd.Password + s;
        }

        /// <summary>
        /// All four rows collapse first so a previous broker's rows don't linger. Value "1" then
        /// shows the PIN row and "3" shows the three certificate rows. Other values, unknown
        /// brokers or a null selection leave everything hidden. btn_login_Click relies on these
        /// heights.
        /// </summary>
        private void comboBox_connectType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                row_PIN.Height = new GridLength(0);
                row_TradeCert.Height = new GridLength(0);
                row_CertPath.Height = new GridLength(0);
                row_CertPwd.Height = new GridLength(0);
                
                ComboBoxItem cmbi = comboBox_connectType.SelectedItem as ComboBoxItem;
                if (cmbi == null || cmbi.Tag == null)
                {
                    return;
                }
                var brokerID = cmbi.Tag.ToString();


                if (TradeAccount.dict_broker_NeedCert.ContainsKey(brokerID))
                {
                    if (TradeAccount.dict_broker_NeedCert[brokerID] == "1")//代表真正登入交易要輸入密碼
                    {
                        this.row_PIN.Height = new GridLength(1, GridUnitType.Auto);
                    }
                    else if (TradeAccount.dict_broker_NeedCert[brokerID] == "3")//代表憑證
                    {
                        this.row_TradeCert.Height = new GridLength(1, GridUnitType.Auto);
                        this.row_CertPath.Height = new GridLength(1, GridUnitType.Auto);
                        this.row_CertPwd.Height = new GridLength(1, GridUnitType.Auto);
                    }
                }

            }
            catch (Exception ex)
            {
                TCoreAPI.Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Only enables or disables the PIN box; the login handler reads loginData.PINSamePwd, not
        /// the checkbox.
        /// </summary>
        private void checkBox_PINSamePwd_Click(object sender, RoutedEventArgs e)
        {
            if (checkBox_PINSamePwd.IsChecked == true)
            {
                textBox_PIN.IsEnabled = false;
            }
            else
            {
                textBox_PIN.IsEnabled = true;
            }
        }

        /// <summary>
        /// Returns the chosen path on OK, null on cancel and "" on an exception. The caller treats
        /// both null and "" as no selection. The dialog opens on the desktop with pfx files listed
        /// first.
        /// </summary>
        private string SelectFile()
        {
            try
            {
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();

                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                dlg.Filter = "pfx files (*.pfx)|*.pfx|All files (*.*)|*.*";
                dlg.Title = I4Framework.Func.GetResource("APPM.k708", "Choose file...").ToString();
                var res = dlg.ShowDialog();
                if (res == System.Windows.Forms.DialogResult.OK)
                {
                    return dlg.FileName;
                }
                return null;
            }
            catch (Exception ex)
            {
            }
            return "";
        }

        /// <summary>
        /// Opens the picker on any mouse press in the path box. Only a non-empty result replaces
        /// loginData.CertPath, so cancelling keeps the previous path.
        /// </summary>
        private void textBox_CertPath_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            string path = SelectFile();
            if (!string.IsNullOrEmpty(path))
            {
                loginData.CertPath = path;
            }
        }
    }
}
