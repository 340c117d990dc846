using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// The member login window: the member id and password (Common.loginData), remember password,
    /// the login button and the refusal message. The member client answers through its command
    /// messages (MainContent handles success, refusal, force login and blacklist).
    /// </summary>
    public class TCoreLoginWindow4 : Window
    {
        private readonly PasswordBox passwordBox = new PasswordBox { Margin = new Thickness(0, 4, 0, 4) };
        // With EnableCaptcha "1" (which turns auto-login off) the login button asks for the code the captcha shows.
        private readonly Captcha captcha;
        private readonly TextBox captchaBox;

        public TCoreLoginWindow4()
        {
            Title = Common.login_window_title;
            Width = 320;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Common.SetRenderModeSoftwareOnly(this);
            DataContext = Common.loginData;
            if (Common.loginData.Id == "") Common.loginData.Id = Func.GetAppCommonProperty("MemberID", "").ToString();

            StackPanel panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock { Text = Func.GetResource("TCoreLogin.k001", "Member ID").ToString() });
            TextBox id = new TextBox { Margin = new Thickness(0, 4, 0, 4) };
            id.SetBinding(TextBox.TextProperty, new Binding("Id") { UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            panel.Children.Add(id);
            panel.Children.Add(new TextBlock { Text = Func.GetResource("TCoreLogin.k002", "Password").ToString() });
            panel.Children.Add(passwordBox);
            CheckBox remember = new CheckBox
            {
                Content = Func.GetResource("TCoreLogin.k003", "Remember password").ToString(),
                IsChecked = Func.GetAppCommonProperty("RememberPwd", "0").ToString() == "1",
            };
            remember.Click += (s, e) => Func.SetAppCommonProperty("RememberPwd", remember.IsChecked == true ? "1" : "0", false, null);
            panel.Children.Add(remember);
            if (Func.GetAppGlobalPermanentData("EnableCaptcha", "0", false) == "1")
            {
                captchaBox = new TextBox { Margin = new Thickness(0, 4, 0, 4) };
                captcha = new Captcha { Height = 30, Cursor = System.Windows.Input.Cursors.Hand };
                panel.Children.Add(new TextBlock { Text = Func.GetResource("TCoreLogin.Captcha", "Verification code").ToString() });
                panel.Children.Add(captchaBox);
                panel.Children.Add(captcha);
            }
            TextBlock error = new TextBlock { TextWrapping = TextWrapping.Wrap, Foreground = System.Windows.Media.Brushes.Red, Margin = new Thickness(0, 4, 0, 4) };
            error.SetBinding(TextBlock.TextProperty, "ErrMsg");
            panel.Children.Add(error);
            Button login = new Button { Content = Func.GetResource("APPM.k807", "Log in").ToString(), IsDefault = true, Height = 28 };
            login.SetBinding(IsEnabledProperty, "LoginEnable");
            login.Click += btn_login_Click;
            panel.Children.Add(login);
            Content = panel;
        }

        public void btn_login_Click(object sender, RoutedEventArgs e)
        {
            if (captcha != null && captchaBox.Text.Trim() != captcha.code)
            {
                Common.loginData.ErrMsg = Func.GetResource("TCoreLogin.CaptchaError", "Wrong verification code").ToString();
                captchaBox.Text = "";
                captcha.Reset();
                return;
            }
            DoLogin(false, 0, true, false);
        }

        /// <summary>
        /// Signs the member in through the member client: the typed password (or the remembered
        /// one) goes as its MD5. forceLogin takes over a session open elsewhere; onlyLoginDCore
        /// signs in to the data core only. A refused login lets the user try again.
        /// </summary>
        public void DoLogin(bool forceLogin, int loginType, bool showLoading, bool onlyLoginDCore)
        {
            try
            {
                if (passwordBox.Password != "") Common.loginData.Pwd = passwordBox.Password;
                if (Common.loginData.Pwd != "") Common.pwd_md5 = Common.CreateMD5Hash(Common.loginData.Pwd);
                Common.loginType = loginType;
                Common.id = Common.loginData.Id;
                Common.loginData.ErrMsg = "";
                Common.loginData.LoginEnable = false;
                Func.SystemLogger(Define.LogStatus.DEBUG, this, "[DoLogin] forceLogin=" + forceLogin + " onlyLoginDCore=" + onlyLoginDCore);
                int ret = MainContent.memberAPI.Login(Common.id, Common.pwd_md5, loginType, forceLogin, onlyLoginDCore);
                if (ret < 0) Common.loginData.LoginEnable = true;
            }
            catch (Exception ex)
            {
                Common.loginData.LoginEnable = true;
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Closing only hides the login window; the tray's login item shows it again.</summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (MainContent.IsShutingDown) return;
            e.Cancel = true;
            Hide();
        }
    }

    /// <summary>The TW login window (the one an ITS106 password notice logs in again with).</summary>
    public class TCoreLoginWindow5 : TCoreLoginWindow4
    {
    }
}
