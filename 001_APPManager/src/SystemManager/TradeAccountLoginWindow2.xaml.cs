/*
 * Binds a trade account to a broker session through a WPF dialog. When the window loads it fills
 * combobox_group from the static BrokerList2 dictionaries, filtered by Common.SessionType, and
 * picking a group fills combobox_connect with that group's session keys.
 * Combobox_connect_SelectionChanged sets the PIN and certificate row heights from
 * TradeAccount.dict_broker_NeedCert, and Btn_login_Click later reads those heights to decide what
 * to pack into the password. The login click validates input, enforces count limits and duplicate
 * checks, and calls memberAPI.AddTradeAccount. The outcome arrives later as the framework message
 * "BindingTradeAccountResult", handled in OnFrameworkMessageEx. The constructor registers the
 * message groups and the Closed handler unregisters them.
 */
using I4Framework;
using static I4Framework.Define;
using Microsoft.Win32;
using PopupKeyboard;
using ReadINI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace APPManager.SystemManager
{
    /// <summary>
    /// TradeAccountLoginWindow2.xaml 的互動邏輯
    /// </summary>
    public partial class TradeAccountLoginWindow2 : Window
    {
        /// <summary>
        /// Created anew on each login attempt that reaches AddTradeAccount. It is set back to null
        /// after its first tick, so it fires at most once per attempt.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer showCancelTimer;
        /// <summary>
        /// Created lazily on the first click of the keyboard image and bound to textBox_pwd; it is
        /// reused for every later click.
        /// </summary>
        private PopupKeyboard.Keyboard keyboard0;

        /// <summary>
        /// Serves as the window's DataContext; Btn_login_Click reads PINSamePwd and Id from it, and
        /// the certificate chooser writes CertPath into it.
        /// </summary>
        public TradeAccountLoginData loginData = new TradeAccountLoginData();
        private BrokerList2 brokerList = new BrokerList2();

        /// <summary>
        /// Both values are filled from the app common properties when the window loads, and stay
        /// empty when a property is missing.
        /// </summary>
        private string ConnectType1 = "";
        private string ConnectType2 = "";

        public TradeAccountLoginWindow2()
        {
            this.InitializeComponent();

            Common.SetRenderModeSoftwareOnly(this);

            // The DataContext is set before any handler runs, so values written to loginData from
            // here on reach the bound controls.
            DataContext = loginData;
            loginData.ConnectTypeVisibility = Visibility.Visible;

            Loaded += TradeAccountLoginWindow2_Loaded;
            Closed += TradeAccountLoginWindow2_Closed;
            this.textBox_account.GotKeyboardFocus += TextBox_account_GotKeyboardFocus;
            this.textBox_pwd.GotKeyboardFocus += TextBox_pwd_GotKeyboardFocus;
            this.textBox_account.KeyDown += TextBox_account_KeyDown;
            this.textBox_pwd.KeyDown += TextBox_pwd_KeyDown;
            this.passwordCertPwd.KeyDown += PasswordCertPwd_KeyDown;
            btn_login.Click += Btn_login_Click;
            btn_cancel.Click += Btn_cancel_Click;

            // Called directly so the close button in the window template gets its Click handler.
            // If a template part is not found, the `is` checks in OnApplyTemplate simply skip it.
            this.OnApplyTemplate();
            // These three groups are routed to OnFrameworkMessageEx. The Closed handler
            // unregisters all three.
            Func.RegisterMessage(this, "BindingTradeAccountResult", false);
            Func.RegisterMessage(this, "UpdateNeedCert", false);
            Func.RegisterMessage(this, "UpdateNeedLicenseKey", false);

            // With the dark theme, the window takes the BlackWindow style and the watermarks get a
            // light grey brush so they stay visible on the dark background.
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;

                watermark_id.Foreground = new BrushConverter().ConvertFromString("#999999") as System.Windows.Media.SolidColorBrush;
                watermark_pwd.Foreground = new BrushConverter().ConvertFromString("#999999") as System.Windows.Media.SolidColorBrush;
                watermark_PIN.Foreground = new BrushConverter().ConvertFromString("#999999") as System.Windows.Media.SolidColorBrush;
            }

            // The keyboard icon shows only when the global flag EnablePopupKeyboard is "1". Any
            // failure while loading the icon image is swallowed so the constructor still
            // completes.
            try
            {
                if (I4Framework.Func.GetAppGlobalPermanentData("EnablePopupKeyboard", "0") == "1")
                {
                    this.img_keyboard0.Visibility = Visibility.Visible;
                }
                else
                {
                    this.img_keyboard0.Visibility = Visibility.Collapsed;
                }
                if (MainContent.AppExtendedResources == "Dark")
                {
                    this.img_keyboard0.Source = Func.GetImageFromFile(this, Prop.CommonComPath + "Images\\keyboard_white.png", System.Drawing.Imaging.ImageFormat.Png);
                }
                else
                {
                    this.img_keyboard0.Source = Func.GetImageFromFile(this, Prop.CommonComPath + "Images\\keyboard.png", System.Drawing.Imaging.ImageFormat.Png);
                }
            }
            catch (Exception ex)
            {
            }

            // The communication password field stays visible only when that feature is "1". In
            // that case Btn_login_Click will not proceed while textBox_pwd2 is empty.
            if (!(Common.EnableCommunicationPassword == "1"))
            {
                this.watermark_pwd2.Visibility = System.Windows.Visibility.Collapsed;
                this.textBox_pwd2.Visibility = System.Windows.Visibility.Collapsed;
            }

            // The dynamic password field is hidden unless its feature is "1". When it is enabled,
            // its value is sent even if it is empty.
            if (!(Common.EnableDynamicPassword == "1"))
            {
                this.watermark_pwd3.Visibility = System.Windows.Visibility.Collapsed;
                this.textBox_pwd3.Visibility = System.Windows.Visibility.Collapsed;
            }

            // Each label comes from a localized resource key, with the second argument as the
            // fallback text.
            checkBox_PINSamePwd.Content = Func.GetResource("TCoreLogin.PINSamePwd", "同密码").ToString();

            this.watermark_PIN.Text = Func.GetResource("TCoreLogin.PIN", "PIN 码").ToString();
            this.watermark_certpath.Text = Func.GetResource("TCoreLogin.EnterCertPath", "請選擇憑證 *.pxf").ToString();
            this.watermark_certpwd.Text = Func.GetResource("TCoreLogin.EnterCertPwd", "請輸入憑證密碼").ToString();
            this.textBox_TradeCert.Text = Func.GetResource("TCoreLogin.TradeCert", "交易憑證").ToString();
        }

        /// <summary>
        /// Enter in this box, in the password box or in the account box starts the same login as
        /// the button. The null sender and args are fine because Btn_login_Click does not read
        /// them.
        /// </summary>
        private void PasswordCertPwd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Btn_login_Click(null, null);
            }
        }

        private void TextBox_pwd_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Btn_login_Click(null, null);
            }
        }

        private void TextBox_account_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                Btn_login_Click(null, null);
            }
        }

        /// <summary>
        /// Releases the message registrations made in the constructor. In layout "4" it also brings
        /// the broker window back to the front after this one closes.
        /// </summary>
        private void TradeAccountLoginWindow2_Closed(object sender, EventArgs e)
        {
            try
            {
                Func.UnRegisterMessage(this, "BindingTradeAccountResult");
                Func.UnRegisterMessage(this, "UpdateNeedCert");
                Func.UnRegisterMessage(this, "UpdateNeedLicenseKey");

                if (MainContent.MainWindowPostfix == "4" && MainContent.win_broker != null)
                {
                    MainContent.win_broker.Activate();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return;
        }

        /// <summary>
        /// Only hides border_login and the cancel button again; nothing is sent to memberAPI here.
        /// </summary>
        private void Btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.border_login.Visibility = Visibility.Collapsed;
                this.btn_cancel.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return;
        }

        /// <summary>
        /// Validates the form, enforces the account limits, and submits the account. Each check
        /// that fails shows a dialog and returns early, and any exception is logged rather than
        /// thrown.
        /// </summary>
        private void Btn_login_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TCoreAPI.Logger.Debug(this, "[btn_login_Click] start");

                // For JALRELOR builds, it counts the existing logins, skipping those whose broker
                // adapter starts with "AlgoTradeSIM" and counting brokers missing from the adapter
                // map. Example: tradecc=2 with three logins, one of them AlgoTradeSIM, gives
                // totalCount=2, and 0<=2<=2 blocks the attempt. A negative tradecc never blocks.
                if (MainContent.TCSystemName.StartsWith("JALRELOR") || Common.version_type == Common.VersionType.JALRELOR)
                {
                    int totalCount = 0;
                    foreach (ConnectionData connData in ConnectionWindow.connDatas_login)
                    {
                        if (TradeAccount.dict_broker_adapter.ContainsKey(connData.SelectBrokerID))
                        {
                            if (!TradeAccount.dict_broker_adapter[connData.SelectBrokerID].StartsWith("AlgoTradeSIM"))
                            {
                                totalCount++;
                            }
                        }
                        else
                        {
                            totalCount++;
                        }
                    }
                    if (MainContent.tradecc >= 0 && MainContent.tradecc <= totalCount)
                    {
                        Close();
                        // The limit dialog's owner is the first loaded of: the broker window, the
                        // connection window, the main window. If setting the owner throws, the
                        // dialog instead opens centered on screen, with a taskbar entry and the
                        // app title.
                        DialogWindow win = new DialogWindow(70, true);
                        try
                        {
                            if (MainContent.win_broker != null && MainContent.win_broker.IsLoaded)
                            {
                                win.Owner = MainContent.win_broker;
                            }
                            else if (MainContent.connWin != null && MainContent.connWin.IsLoaded)
                            {
                                win.Owner = MainContent.connWin;
                            }
                            else if (Application.Current.MainWindow.IsLoaded)
                            {
                                win.Owner = Application.Current.MainWindow;
                            }
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            }
                        }
                        catch (Exception ex)
                        {
                            win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            win.ShowInTaskbar = true;
                            win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                        }
                        win.ShowDialog();
                        return;
                    }
                }

                // Only the account and certificate path are trimmed; passwords are used exactly as
                // typed.
                string id = this.textBox_account.Text.Trim();
                string pwd = this.textBox_pwd.Password;
                string pin = this.textBox_PIN.Password;
                string certPath = this.textBox_CertPath.Text.Trim();
                string certPwd = this.passwordCertPwd.Password;

                // The checks run in order: empty account, account format (rule 1), then empty
                // password. The first one that fails shows dialog 34 with its message and stops.
                if (id == "")
                {
                    DialogWindow warningWin = new DialogWindow(34, true);
                    warningWin.text3.Text = Func.GetResource("APPM.k969").ToString(); //  "Please enter account";
                    warningWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    warningWin.Owner = this;
                    warningWin.ShowDialog();
                    return;
                }
                else if (!Common.CheckAccountFormat(1, id.Trim()))
                {
                    DialogWindow warningWin = new DialogWindow(34, true);
                    warningWin.text3.Text = Func.GetResource("TCoreLogin.k052").ToString(); // "帳號輸入錯誤";

                    warningWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    warningWin.Owner = this;
                    warningWin.ShowDialog();
                    return;
                }
                else if (pwd == "")
                {
                    DialogWindow warningWin = new DialogWindow(34, true);
                    warningWin.text3.Text = Func.GetResource("APPM.k970").ToString(); //  "Please enter password";
                    warningWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                    warningWin.Owner = this;
                    warningWin.ShowDialog();
                    return;
                }
                else if (this.combobox_connect.SelectedItem != null)
                {
                    ComboBoxItem cbi = combobox_connect.SelectedItem as ComboBoxItem;
                    // The item's Tag is the session key. It is used both for the BizType
                    // permission lookup and as the broker ID passed to AddTradeAccount.
                    string sessionKey = cbi.Tag.ToString();
                    string permission = MainContent.TradeAccountAPI.GetPermission(sessionKey, "BizType");

                    // Picks the over-limit dialog by business type. Any permission containing "F"
                    // wins, so "SF" gives 842 with tradecc_f. Only an exact "O" or "S" gives 843
                    // or 841. Anything else keeps 84 with a count of 0. The window closes after
                    // the dialog.
                    if (MainContent.IsOverTradeccSFO(permission))
                    {
                        int defaultCount = 0;
                        int title = 84;

                        if (permission.Contains("F"))
                        {
                            title = 842;
                            defaultCount = MainContent.tradecc_f;
                        }
                        else if (permission == "O")
                        {
                            title = 843;
                            defaultCount = MainContent.tradecc_o;
                        }
                        else if (permission == "S")
                        {
                            title = 841;
                            defaultCount = MainContent.tradecc_s;
                        }

                        DialogWindow win = new DialogWindow(title, true, "", defaultCount.ToString());
                        try
                        {
                            win.Owner = this;
                            if (MainContent.MainWindowPostfix == "4")
                            {
                                win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            }
                        }
                        catch (Exception ex)
                        {
                            win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                            win.ShowInTaskbar = true;
                            win.Title = Func.GetResource("App.LoginWindowTitle", Func.GetResource("App.Name").ToString()).ToString() + Func.GetAppGlobalPermanentData("Postfix." + Prop.AppCulture, "");
                        }
                        win.ShowDialog();
                        this.Close();
                        return;
                    }
                    else
                    {
                        string selectBrokerID = cbi.Tag.ToString();
                        // The duplicate check runs only when a group is selected. An existing
                        // login with the same InventorID whose session maps to the same broker
                        // group is rejected. The id is compared as typed, before the upper-casing
                        // for Common.IsTW further down.
                        ComboBoxItem bgd = combobox_group.SelectedItem as ComboBoxItem;
                        if (bgd != null)
                        {
                            string selectBrokerGroup = MainContent.TradeAccountAPI.GetBrokerGroup(selectBrokerID);
                            Func.SystemLogger(LogStatus.DEBUG, this, "sessionKey=" + selectBrokerID + " broker_group=" + selectBrokerGroup);
                            List<ConnectionData> connDatas = ConnectionWindow.connDatas_login.ToList<ConnectionData>();
                            foreach (ConnectionData connData in connDatas)
                            {
                                if (id == connData.InventorID)
                                {
                                    string brokerGroup2 = MainContent.TradeAccountAPI.GetBrokerGroup(connData.SelectBrokerID);
                                    Func.SystemLogger(LogStatus.DEBUG, this, "check BrokerID=" + connData.BrokerID + " InventorID=" + connData.InventorID + " broker_group2=" + brokerGroup2);
                                    if (selectBrokerGroup == brokerGroup2)
                                    {
                                        Func.SystemLogger(LogStatus.DEBUG, this, "trade account exist!! " + selectBrokerID + " " + id);
                                        DialogWindow warningWin = new DialogWindow(34, true);
                                        warningWin.text3.Text = Func.GetResource("APPM.k99066").ToString(); //  "Trade account exists";
                                        warningWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                                        warningWin.Owner = this;
                                        warningWin.Topmost = true;
                                        // The duplicate warning is shown modeless and topmost, and
                                        // the method returns at once without waiting for it.
                                        warningWin.Show();
                                        return;
                                    }
                                }
                            }
                        }

                        // An empty communication password ends the attempt silently, with no
                        // message. A non-empty value is handed to memberAPI before the account is
                        // added.
                        if (Common.EnableCommunicationPassword == "1")
                        {
                            if (string.IsNullOrEmpty(this.textBox_pwd2.Password))
                            {
                                return;
                            }
                            MainContent.memberAPI.SetGeneralService("CommunicationPassword", this.textBox_pwd2.Password);
                        }

                        if (Common.EnableDynamicPassword == "1")
                        {
                            MainContent.memberAPI.SetGeneralService("DynamicPassword", this.textBox_pwd3.Password);
                        }

                        if (Common.IsTW)
                        {
                            id = id.ToUpper();
                        }

                        // Marks the binding status for key "brokerID-id" as -1 before the request
                        // is sent. When Common.IsTW is set, the key uses the upper-cased id.
                        TradeAccount.dict_binding_account_status[selectBrokerID + "-" + id] = -1;

                        // The PIN row's height is 0 when hidden, and GridLength(1.0, Auto) when
                        // shown, whose Value is 1.0. The placeholder "xxxxxxxxxx" with
                        // same-password unchecked appends nothing.
                        if (this.row_PIN.Height.Value != 0d)
                        {
                            if (!(pin == "xxxxxxxxxx" && loginData.PINSamePwd == false))
                            {
                                if (loginData.PINSamePwd)
                                {
                                    // Instead of a PIN, a marker value is appended so the password
                                    // itself serves as the PIN.
                                    pwd = pwd + Common.separator_PIN + Common.strPINSamePwd;
                                }
                                else
                                {
                                    // A PIN that fails format rule 2 shows dialog 103, hides
                                    // border_login, and aborts.
                                    if (!Common.CheckAccountFormat(2, pin))
                                    {
                                        TCoreAPI.Logger.Debug(this, "[btn_login_Click] CheckAccountFormat return=false --> PIN 碼不符合規則");
                                        DialogWindow win = new DialogWindow(103, true);
                                        try
                                        {
                                            // The PIN error dialog is owned by this window only
                                            // when MainContent.loginWin is loaded; otherwise it
                                            // gets its own taskbar entry.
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
                                            win.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                                            win.ShowInTaskbar = true;
                                        }
                                        win.ShowDialog();

                                        this.border_login.Visibility = Visibility.Collapsed;

                                        return;
                                    }
                                    else
                                    {
                                        if (!string.IsNullOrEmpty(pin))
                                        {
                                            // Example: pwd "abc" with PIN "1234" becomes "abc" +
                                            // separator_PIN + "1234". An empty PIN that passed the
                                            // format check adds nothing.
                                            pwd = pwd + Common.separator_PIN + pin;
                                        }
                                    }
                                }
                            }
                        }

                        // Only one of the PIN and certificate rows can be open after
                        // Combobox_connect_SelectionChanged ("1" versus "3"), so normally only one
                        // suffix is appended. A placeholder certificate password or an empty path
                        // skips the certificate data.
                        if (this.row_CertPwd.Height.Value != 0d)
                        {
                            if (!(certPwd == "xxxxxxxxxx" || certPath == ""))
                            {
                                // The untrimmed path is remembered under "brokerID-" plus
                                // loginData.Id, which is not the local id used for the request.
                                ConnectionWindow.dict_acc_certPath[selectBrokerID + "-" + loginData.Id] = this.textBox_CertPath.Text;

                                // Backslashes are doubled before packing, so C:\a\b.pfx is sent as
                                // C:\\a\\b.pfx. The final value is pwd, separator, certificate
                                // password, separator, path.
                                certPath = certPath.Replace("\\", "\\\\");
                                pwd = pwd + Common.separator_PIN + certPwd + Common.separator_PIN + certPath;
                            }
                        }

                        // The request is only submitted here; success or failure comes back later
                        // through the BindingTradeAccountResult message.
                        MainContent.memberAPI.AddTradeAccount(selectBrokerID, id, pwd, 0);
                        Func.SystemLogger(LogStatus.DEBUG, this, "AddTradeAccount " + selectBrokerID + " " + id);

                        // The delay is in milliseconds, with "10000" as the default. Text that
                        // does not parse, or parses to 0, also falls back to 10000, so the cancel
                        // button appears after 10 seconds.
                        string timeToShowCancelLogin = Func.GetAppCommonProperty("TimeToShowCancelLogin", "10000").ToString();
                        int timeToShowCancelLogin2 = 0;
                        int.TryParse(timeToShowCancelLogin, out timeToShowCancelLogin2);
                        if (timeToShowCancelLogin2 == 0)
                        {
                            timeToShowCancelLogin2 = 10000;
                        }
                        // Stopping the previous timer keeps a pending tick from an earlier attempt
                        // from firing alongside the new one.
                        if (this.showCancelTimer != null)
                        {
                            this.showCancelTimer.Stop();
                        }
                        // Setting IsEnabled in the initializer starts the timer at once.
                        this.showCancelTimer = new System.Windows.Threading.DispatcherTimer()
                        {
                            Interval = TimeSpan.FromMilliseconds(timeToShowCancelLogin2),
                            IsEnabled = true
                        };
                        // The first tick reveals the cancel button, then stops and drops the timer
                        // so it fires only once.
                        this.showCancelTimer.Tick += (object timerSender, EventArgs timerArgs) =>
                        {
                            try
                            {
                                this.btn_cancel.Visibility = Visibility.Visible;
                                this.showCancelTimer.Stop();
                                this.showCancelTimer = null;
                            }
                            catch (Exception ex)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                            }
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return;
        }

        /// <summary>
        /// Selecting all on focus lets new typing replace the old password instead of appending to
        /// it.
        /// </summary>
        private void TextBox_pwd_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            textBox_pwd.SelectAll();
        }

        private void TextBox_account_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            textBox_account.SelectAll();
        }
        
        /// <summary>
        /// Rebuilds the broker group list each time the window loads, then selects the first group,
        /// which fills the connection list through SelectionChanged.
        /// </summary>
        private void TradeAccountLoginWindow2_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                combobox_group.Items.Clear();

                // Detaching before attaching keeps a repeated Loaded from subscribing the handler
                // twice.
                combobox_group.SelectionChanged -= new SelectionChangedEventHandler(this.combobox_group_SelectionChanged);
                combobox_group.SelectionChanged += new SelectionChangedEventHandler(this.combobox_group_SelectionChanged);

                ConnectType1 = Func.GetAppCommonProperty("ConnectType1", "").ToString();
                ConnectType2 = Func.GetAppCommonProperty("ConnectType2", "").ToString();

                foreach (string brokerGroup in BrokerList2.dict_BrokerList.Keys)
                {
                    bool canShowItem = false;

                    // With no Common.SessionType, every group is shown. Otherwise only groups
                    // whose session type matches are shown, unless the session-type map is empty,
                    // in which case all groups are shown. A group missing from a non-empty map
                    // throws, which the catch logs, and the loop stops there.
                    if (Common.SessionType != "")
                    {
                        if (BrokerList2.dict_BrokerSessionType.Count > 0)
                        {
                            if (BrokerList2.dict_BrokerSessionType[brokerGroup] == Common.SessionType)
                            {
                                canShowItem = true;
                            }
                        }
                        else
                        {
                            canShowItem = true;
                        }
                    }
                    else
                    {
                        canShowItem = true;
                    }

                    if (canShowItem)
                    {
                        ComboBoxItem cbi = new ComboBoxItem();
                        cbi.Tag = brokerGroup;
                        cbi.Content = BrokerList2.dict_BrokerList[brokerGroup];
                        combobox_group.Items.Add(cbi);
                    }
                }

                if (combobox_group.Items.Count > 0)
                {
                    combobox_group.SelectedIndex = 0;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return;
        }

        /// <summary>
        /// Fills combobox_connect from two parallel lists that share an index:
        /// dict_BrokerSessionKey supplies each Tag and dict_BrokerSessionName each label. The names
        /// list must be at least as long as the keys list, or the loop throws and is logged.
        /// </summary>
        private void combobox_group_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.combobox_connect.Items.Clear();
                ComboBoxItem cbi = (combobox_group as ComboBox).SelectedItem as ComboBoxItem;
                if (cbi != null)
                {
                    string orderbarGroupKey = cbi.Tag.ToString();
                    List<string> orderbarGKeys = BrokerList2.dict_BrokerSessionKey[orderbarGroupKey];
                    List<string> orderbarGNames = BrokerList2.dict_BrokerSessionName[orderbarGroupKey];
                    for (int i = 0; i < orderbarGKeys.Count; i++)
                    {
                        string gKey = orderbarGKeys[i];
                        string gName = orderbarGNames[i];

                        ComboBoxItem _cbi = new ComboBoxItem();
                        _cbi.Tag = gKey;
                        _cbi.Content = gName;
                        this.combobox_connect.Items.Add(_cbi);
                    }
                    if (this.combobox_connect.Items.Count > 0)
                    {
                        // Selecting the first connection gives the login button a session to use
                        // without any user action.
                        this.combobox_connect.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return;
        }

        /// <summary>
        /// Receives the groups registered in the constructor and logs each one with its data.
        /// UpdateNeedLicenseKey has no effect here. UpdateNeedCert re-applies the PIN and
        /// certificate rows for the current connection.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            Func.SystemLogger(LogStatus.DEBUG, this, Group.ToString() + " MsgData=" + (MsgData != null ? MsgData.ToString() : ""));
            try
            {
                if(Group.ToString() == "UpdateNeedLicenseKey")
                {
                }
                else if(Group.ToString() == "UpdateNeedCert")
                {
                    Combobox_connect_SelectionChanged(null, null);
                }
                else if (Group.ToString() == "BindingTradeAccountResult")
                {
                    // MsgData must be a boxed int; anything else throws and is logged. Status 2
                    // reports success, 1 shows border_login, and every other value reports
                    // failure.
                    int Status = (int)MsgData;
                    if (Status == 2)
                    {
                        DialogWindow iwin = new DialogWindow(34, true);
                        // Closing either result dialog closes this window through win_Closed.
                        iwin.Closed += win_Closed;
                        iwin.text3.Text = Func.GetResource("APPM.k971").ToString(); //  "Adding trade account success";
                        iwin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        iwin.Owner = this;
                        iwin.Topmost = true;
                        iwin.Show();
                    }
                    else if (Status == 1)
                    {
                        this.border_login.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        DialogWindow warningWin = new DialogWindow(34, true);
                        warningWin.Closed += win_Closed;
                        warningWin.text3.Text = Func.GetResource("APPM.k972").ToString(); //  "Adding trade account fail";
                        warningWin.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
                        warningWin.Owner = this;
                        warningWin.Topmost = true;
                        warningWin.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return;
        }

        /// <summary>
        /// Runs when a result dialog closes: it resets the visibility of border_login and the
        /// cancel button, closes this window, unregisters the result message, and calls
        /// MainContent.GrayWindow(false).
        /// </summary>
        private void win_Closed(object sender, EventArgs e)
        {
            try
            {
                Func.SystemLogger(LogStatus.DEBUG, this, "[win_Closed] close binding account window");

                this.border_login.Visibility = Visibility.Collapsed;
                this.btn_cancel.Visibility = Visibility.Hidden;

                Close();

                Func.UnRegisterMessage(this, "BindingTradeAccountResult");
                MainContent.GrayWindow(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return;
        }

        public override void OnApplyTemplate()
        {
            // Hooks the template's close button to btn_close_Click and hides the template's icon
            // image. Missing parts are skipped.
            if (this.GetTemplateChild("PART_Close") is Button button)
                button.Click += new RoutedEventHandler(this.btn_close_Click);

            if (this.GetTemplateChild("image_icon") is Image image)
            {
                image.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Closes the window and unregisters the result message. The Closed handler then
        /// unregisters all three groups.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
            Func.UnRegisterMessage(this, "BindingTradeAccountResult");
        }

        /// <summary>
        /// Collapses all four optional rows first, so a connection without certificate needs leaves
        /// them hidden. NeedCert "1" opens the PIN row, "3" opens the three certificate rows, and
        /// any other value or a missing key keeps them all closed. Btn_login_Click later reads
        /// these heights.
        /// </summary>
        private void Combobox_connect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                this.row_PIN.Height = new GridLength(0);
                this.row_TradeCert.Height = new GridLength(0);
                this.row_CertPath.Height = new GridLength(0);
                this.row_CertPwd.Height = new GridLength(0);

                if (this.combobox_connect.SelectedItem == null)
                {
                    return;
                }

                ComboBoxItem cbi = this.combobox_connect.SelectedItem as ComboBoxItem;
                if (cbi == null || cbi.Tag == null)
                {
                    return;
                }

                string sessionKey = cbi.Tag.ToString();
                if (TradeAccount.dict_broker_NeedCert.ContainsKey(sessionKey))
                {
                    if (TradeAccount.dict_broker_NeedCert[sessionKey] == "1")
                    {
                        this.row_PIN.Height = new GridLength(1.0, GridUnitType.Auto);
                    }
                    else if (TradeAccount.dict_broker_NeedCert[sessionKey] == "3")
                    {
                        this.row_TradeCert.Height = new GridLength(1.0, GridUnitType.Auto);
                        this.row_CertPath.Height = new GridLength(1.0, GridUnitType.Auto);
                        this.row_CertPwd.Height = new GridLength(1.0, GridUnitType.Auto);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Toggles the popup keyboard: created once with the dark flag when the theme is Dark, then
        /// closed if open, otherwise reloaded and opened.
        /// </summary>
        private void Img_keyboard0_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (keyboard0 == null)
                {
                    bool theme = false;
                    if (MainContent.AppExtendedResources == "Dark")
                    {
                        theme = true;
                    }
                    keyboard0 = new PopupKeyboard.Keyboard(this.textBox_pwd, theme);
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
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Applies keyboard tokens to textBox_pwd: "return" starts a login, "clear" empties the
        /// box, "back" removes the last character when there is one, and any other string is
        /// appended as typed.
        /// </summary>
        void Keyboard0_OnKeyClick(object sender, string s)
        {
            if (s == "return")
            {
                Btn_login_Click(null, null);
            }
            else if (s == "clear")
            {
                textBox_pwd.Password = "";
            }
            else if (s == "back")
            {
                if (textBox_pwd.Password.Length > 0)
                {
                    textBox_pwd.Password = textBox_pwd.Password.Remove(textBox_pwd.Password.Length - 1);
                }
            }
            else
            {
                textBox_pwd.Password += s;
            }
        }

        private void checkBox_PINSamePwd_Click(object sender, RoutedEventArgs e)
        {
            //is check? disable textbox_pin : enable textbox_pin
            if (checkBox_PINSamePwd.IsChecked == true)
            {
                // Only the enabled state changes here; Btn_login_Click decides from
                // loginData.PINSamePwd, not from this check box.
                textBox_PIN.IsEnabled = false;
            }
            else
            {
                textBox_PIN.IsEnabled = true;
            }
        }

        /// <summary>
        /// Opens a file chooser on the desktop, filtered to *.pfx. It returns the chosen path on
        /// OK, null on cancel, and "" if the dialog throws.
        /// </summary>
        string SelectFile()
        {
            try
            {
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
                dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                dlg.Filter = "pfx files (*.pfx)|*.pfx|All files (*.*)|*.*";
                dlg.Title = Func.GetResource("APPM.k708").ToString(); //  "Choose file...";
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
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

        private void textBox_CertPath_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Both null and "" keep the current path, so cancelling the chooser leaves the field
            // unchanged.
            string certPath = SelectFile();
            if (!string.IsNullOrEmpty(certPath))
            {
                this.loginData.CertPath = certPath;
            }
        }
    }
}
