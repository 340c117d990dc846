/*
 * Collects an old password and a new one typed twice, then either asks the trading core to change
 * it or, in mode 2, only hands encoded and hashed values back to the caller. The mode given to the
 * constructor (m_type) decides which controls show, whether the window listens for ChangePwdResult
 * messages and what btn_ok_Click does. While the user types, each box keeps every character passed
 * through Common.EncryptChar. btn_ok_Click decodes the boxes, builds pipe-joined IceEncode strings
 * and MD5 hex digests, validates them and, for modes 0 and 1, publishes TRADE.CHANGE_PASSWORD. The
 * reply reaches OnFrameworkMessageEx, which closes the dialog with a result; callers must set
 * m_broker_account before the window loads, because the Loaded handler parses it.
 */
using I4Framework;
using static I4Framework.Define;
using PopupKeyboard;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace APPManager
{
	/// <summary>
	/// DialogWindow_ChangePassword.xaml 的互動邏輯
	/// </summary>
	public partial class DialogWindow_ChangePassword : Window
	{
		/// <summary>
		/// Dialog mode. Modes 0 and 1 publish a change request and wait for ChangePwdResult, and
		/// mode 2 only fills the public result fields and closes. Mode 1 also leaves grid visible
		/// unless Common.IsTW is set.
		/// </summary>
		private int m_type = 0;
		/// <summary>
		/// Set by the caller before the window loads and parsed in
		/// DialogWindow_ChangePassword_Loaded. In mode 0 a leading "chain:" part is stripped off
		/// there, and btn_no_Click and Btn_ignore_Click send what remains.
		/// </summary>
		public string m_broker_account = "";
		/// <summary>
		/// Read only after a successful change, to decide whether to offer re-sending the
		/// certificate. A null value skips that offer.
		/// </summary>
		public SystemManager.ConnectionData connData;
		/// <summary>
		/// Popup keyboards, one per password box. Each is created on the first click of its icon
		/// and reused afterwards.
		/// </summary>
		private Keyboard keyboard0;
        private Keyboard keyboard1;
        private Keyboard keyboard2;
        /// <summary>
        /// Outputs of btn_ok_Click: every decoded character passed through IceEncode, joined with
        /// '|'. They are reset on each OK click, and in mode 2 they are the dialog's result.
        /// </summary>
        public string old_pwd_ice = "";
		public string pwd1_ice = "";
		public string pwd2_ice = "";
		/// <summary>
		/// Lowercase hex MD5 of the ASCII bytes of the old and new password, 32 characters each,
		/// rebuilt on every OK click.
		/// </summary>
		public string old_pwd_md5 = "";
		public string pwd_md5 = "";
		/// <summary>
		/// Parsed from m_broker_account in Loaded. Joined as brokerid-account they lead every
		/// change request, and a ChangePwdResult is handled only when its first field matches this
		/// text.
		/// </summary>
		private string brokerid = "";
		private string account = "";
		/// <summary>
		/// Picks an owner window, wires all handlers, applies the dark style and keyboard icons,
		/// and registers for ChangePwdResult in modes 0 and 1. showIgnoreButton only has an effect
		/// in mode 0, where it replaces the cancel button with the ignore button.
		/// </summary>
		public DialogWindow_ChangePassword(int type=0, bool showIgnoreButton=false)
		{
			InitializeComponent();

			Common.SetRenderModeSoftwareOnly(this);

			m_type = type;
			if (m_type == 0)
			{
				grid.Visibility = Visibility.Collapsed; ;
				if (showIgnoreButton)
				{
					btn_ignore.Visibility = Visibility.Visible;
					btn_no.Visibility = Visibility.Collapsed;
				}
			} else if (m_type == 1)
			{
				grid.Visibility = Visibility.Visible;
			}
			else if (m_type == 2)
			{
				grid.Visibility = Visibility.Collapsed;
			}

			// Common.IsTW hides the grid whatever the mode.
			if (Common.IsTW)
			{
				grid.Visibility = Visibility.Collapsed;
			}

			this.Icon = Application.Current.MainWindow.Icon;

			// The owner is tried in order: connWin when MainWindowPostfix is "4", then settingWin,
			// then the main window unless DoNotShowMainWindow is "1". If none applies, Owner stays
			// unset.
			try
			{
				if (MainContent.MainWindowPostfix == "4" && MainContent.connWin.IsLoaded)
				{
					this.Owner = MainContent.connWin;
				}
				else if (MainContent.settingWin != null && MainContent.settingWin.IsLoaded)
				{
					this.Owner = MainContent.settingWin;
				}
				else if (Application.Current.MainWindow.IsLoaded && MainContent.DoNotShowMainWindow != "1")
				{
					this.Owner = Application.Current.MainWindow;
				}
			}
			catch (Exception)
			{
				// Any exception in those checks makes the login window the owner, for example when
				// MainWindowPostfix is "4" but connWin is null.
				this.Owner = MainContent.loginWin;
			}

			this.Loaded += new RoutedEventHandler(DialogWindow_ChangePassword_Loaded);
			btn_no.Click += new RoutedEventHandler(btn_no_Click);
			btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
			btn_ignore.Click += new RoutedEventHandler(Btn_ignore_Click);

			pwdbox_oldpwd.GotFocus += new RoutedEventHandler(pwdbox_oldpwd_GotFocus);
			pwdbox_pwd1.GotFocus += new RoutedEventHandler(pwdbox_pwd1_GotFocus);
			pwdbox_pwd2.GotFocus += new RoutedEventHandler(pwdbox_pwd2_GotFocus);
			
			pwdbox_oldpwd.PasswordChanged += Pwdbox_oldpwd_PasswordChanged;
			pwdbox_pwd1.PasswordChanged += Pwdbox_pwd1_PasswordChanged;
			pwdbox_pwd2.PasswordChanged += Pwdbox_pwd2_PasswordChanged;
			pwdbox_oldpwd.KeyUp += Pwdbox_oldpwd_KeyUp;
			pwdbox_pwd1.KeyUp += Pwdbox_pwd1_KeyUp;
			pwdbox_pwd2.KeyUp += Pwdbox_pwd2_KeyUp;

			// Only the modes that publish a request listen for its reply; mode 2 never registers.
			if (m_type==0 || m_type == 1)
			{
				Func.RegisterMessage(this, "ChangePwdResult", false);
			}

			if (MainContent.AppExtendedResources == "Dark")
			{
				this.Style = Func.GetResource("BlackWindow", null) as Style;
			}

            // Hooks the template's close button and title bar; see OnApplyTemplate.
            OnApplyTemplate();

            try
			{
				// The keyboard icons show only when the global setting EnablePopupKeyboard is "1"
				// (default "0"). Any failure in this block is swallowed and leaves the icons and
				// rule text as they were.
				if (Func.GetAppGlobalPermanentData("EnablePopupKeyboard", "0", false) == "1")
				{
					img_keyboard0.Visibility = System.Windows.Visibility.Visible;
                    img_keyboard1.Visibility = System.Windows.Visibility.Visible;
                    img_keyboard2.Visibility = System.Windows.Visibility.Visible;
                }
				else
				{
					img_keyboard0.Visibility = System.Windows.Visibility.Collapsed;
                    img_keyboard1.Visibility = System.Windows.Visibility.Collapsed;
                    img_keyboard2.Visibility = System.Windows.Visibility.Collapsed;
                }

                if (MainContent.AppExtendedResources == "Dark")
                {
                    img_keyboard0.Source = Func.GetImageFromFile(this, Prop.CommonComPath + "Images\\keyboard_white.png", System.Drawing.Imaging.ImageFormat.Png, isOriginSize: true);
                    img_keyboard1.Source = Func.GetImageFromFile(this, Prop.CommonComPath + "Images\\keyboard_white.png", System.Drawing.Imaging.ImageFormat.Png, isOriginSize: true);
                    img_keyboard2.Source = Func.GetImageFromFile(this, Prop.CommonComPath + "Images\\keyboard_white.png", System.Drawing.Imaging.ImageFormat.Png, isOriginSize: true);
                }
                else
                {
                    img_keyboard0.Source = Func.GetImageFromFile(this, Prop.CommonComPath + "Images\\keyboard.png", System.Drawing.Imaging.ImageFormat.Png, isOriginSize: true);
                    img_keyboard1.Source = Func.GetImageFromFile(this, Prop.CommonComPath + "Images\\keyboard.png", System.Drawing.Imaging.ImageFormat.Png, isOriginSize: true);
                    img_keyboard2.Source = Func.GetImageFromFile(this, Prop.CommonComPath + "Images\\keyboard.png", System.Drawing.Imaging.ImageFormat.Png, isOriginSize: true);
                }

                string str_pwdRule = Func.GetResource("APPM.PasswordRule", "").ToString();
                if (!string.IsNullOrEmpty(str_pwdRule))
                {
                    // The resource writes line breaks as a literal backslash-n, which is turned
                    // into real line breaks. An empty resource leaves text_rule hidden as it was.
                    text_rule.Text = str_pwdRule.Replace("\\n", Environment.NewLine);
                    text_rule.Visibility = Visibility.Visible;
                }
            }
            catch { }
		}

        /// <summary>
        /// Both template parts are optional. If PART_Close or PART_TITLEBAR is missing, the window
        /// simply gets no close or drag handling from it.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button closeButton = this.GetTemplateChild("PART_Close") as Button;
            if (closeButton != null)
            {
                closeButton.Click += Btn_close_Click;
            }

            Border bdrTitleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdrTitleBar != null)
            {
                bdrTitleBar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        /// <summary>
        /// Closing from the title bar goes through the cancel path. In mode 0 this still publishes
        /// the empty change request, and the message registration is dropped.
        /// </summary>
        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            btn_no_Click(null, null);
        }

        /// <summary>
        /// DragMove throws when the left button is no longer down. The exception is logged instead
        /// of being passed on.
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try { this.DragMove(); }
            catch (Exception ex) { Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }

        /// <summary>
        /// PasswordBox has no public way to place the caret, so its non-public Select(start,
        /// length) is called through reflection. Calling SetSelection(box, box.Password.Length, 0)
        /// puts the caret after the last character with nothing selected.
        /// </summary>
        private void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, length });
        }

        /// <summary>
        /// After each key release the caret is put back at the end, so the next keystroke appends.
        /// The handlers for the other two boxes do the same.
        /// </summary>
        private void Pwdbox_pwd2_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            string password = pwdbox_pwd2.Password;
            SetSelection(pwdbox_pwd2, pwdbox_pwd2.Password.Length, 0);
        }

        private void Pwdbox_pwd1_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            string password = pwdbox_pwd1.Password;
            SetSelection(pwdbox_pwd1, pwdbox_pwd1.Password.Length, 0);
        }

        private void Pwdbox_oldpwd_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            string password = pwdbox_oldpwd.Password;
            SetSelection(pwdbox_oldpwd, pwdbox_oldpwd.Password.Length, 0);
        }

        /// <summary>
        /// Rewrites the box so that every character it holds is the output of Common.EncryptChar;
        /// btn_ok_Click later reverses this with Common.DecryptChar. The handler detaches itself
        /// first because assigning Password raises PasswordChanged again, which would otherwise
        /// re-enter this method without end.
        /// </summary>
        private void Pwdbox_pwd2_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                pwdbox_pwd2.PasswordChanged -= Pwdbox_pwd2_PasswordChanged;
                string pwd = pwdbox_pwd2.Password;

                string tmp = "";
                foreach (char c in pwd)
                {
                    tmp += Common.EncryptChar(c);
                }
                pwdbox_pwd2.Password = tmp;
                // After Password is replaced, the caret is moved back behind the last character so
                // typing continues at the end.
                SetSelection(pwdbox_pwd2, tmp.Length, 0);
                tmp = "";
                pwdbox_pwd2.PasswordChanged += Pwdbox_pwd2_PasswordChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same rewrite as Pwdbox_pwd2_PasswordChanged, for the first new-password box.
        /// </summary>
        private void Pwdbox_pwd1_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                pwdbox_pwd1.PasswordChanged -= Pwdbox_pwd1_PasswordChanged;
                string pwd = pwdbox_pwd1.Password;

                string tmp = "";
                foreach (char c in pwd)
                {
                    tmp += Common.EncryptChar(c);
                }
                pwdbox_pwd1.Password = tmp;
                SetSelection(pwdbox_pwd1, tmp.Length, 0);
                tmp = "";
                pwdbox_pwd1.PasswordChanged += Pwdbox_pwd1_PasswordChanged;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same rewrite as Pwdbox_pwd2_PasswordChanged, for the old-password box.
        /// </summary>
        private void Pwdbox_oldpwd_PasswordChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                pwdbox_oldpwd.PasswordChanged -= Pwdbox_oldpwd_PasswordChanged;
                string pwd = pwdbox_oldpwd.Password;
                
                string tmp = "";
                foreach (char c in pwd)
                {
                    tmp += Common.EncryptChar(c);
                }
                pwdbox_oldpwd.Password = tmp;
                SetSelection(pwdbox_oldpwd, tmp.Length, 0);
                tmp = "";
                pwdbox_oldpwd.PasswordChanged += Pwdbox_oldpwd_PasswordChanged;
            } catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void DialogWindow_Deactivated(object sender, EventArgs e)
        {
        }

        private void DialogWindow_Activated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Selecting everything on focus lets the next keystroke replace the whole entry. The other
        /// two boxes do the same.
        /// </summary>
        private void pwdbox_pwd2_GotFocus(object sender, RoutedEventArgs e)
        {
            pwdbox_pwd2.SelectAll();
        }

        private void pwdbox_pwd1_GotFocus(object sender, RoutedEventArgs e)
        {
            pwdbox_pwd1.SelectAll();
        }

        private void pwdbox_oldpwd_GotFocus(object sender, RoutedEventArgs e)
        {
            pwdbox_oldpwd.SelectAll();
        }

        /// <summary>
        /// Drops the ChangePwdResult registration when the window object is collected.
        /// </summary>
        ~DialogWindow_ChangePassword()
        {
            Func.UnRegisterMessage(this, "ChangePwdResult");
        }

        /// <summary>
        /// Decodes the three boxes and builds the ICE and MD5 outputs. It then checks in order for
        /// an empty field, a mismatch and a weak password, and runs the mode-specific step only
        /// when all checks pass. Every failed check empties all three boxes, so the user must
        /// re-enter everything.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Outputs are reset first, so a failed attempt never leaves values from an earlier
                // one.
                old_pwd_ice = "";
                pwd1_ice = "";
                pwd2_ice = "";
                old_pwd_md5 = "";
                pwd_md5 = "";
                // DecryptChar restores the typed character. Convert.ToSByte accepts only codes 0
                // to 127; any other character throws, and the outer catch logs it and aborts. For
                // a typed "ab", old_pwd_ice becomes IceEncode of 'a', then "|", then IceEncode of
                // 'b'.
                char[] decoded_old_pwd = new char[pwdbox_oldpwd.Password.Length];
                for (int i = 0; i < pwdbox_oldpwd.Password.Length; i++)
                {
                    char tmp = Common.DecryptChar(pwdbox_oldpwd.Password[i]);
                    decoded_old_pwd[i] = tmp;
                    if (old_pwd_ice.Length > 0)
                        old_pwd_ice += "|";
                    old_pwd_ice += MainContent.memberAPI.IceEncode(Convert.ToSByte(tmp));
                }
                char[] decoded_pwd1 = new char[pwdbox_pwd1.Password.Length];
                for (int i = 0; i < pwdbox_pwd1.Password.Length; i++)
                {
                    char tmp = Common.DecryptChar(pwdbox_pwd1.Password[i]);
                    decoded_pwd1[i] = tmp;
                    if (pwd1_ice.Length > 0)
                        pwd1_ice += "|";
                    pwd1_ice += MainContent.memberAPI.IceEncode(Convert.ToSByte(tmp));
                }
                // The confirmation box is only ICE-encoded and not kept as plain text; it is
                // compared with pwd1_ice further down.
                for (int i = 0; i < pwdbox_pwd2.Password.Length; i++)
                {
                    char tmp = Common.DecryptChar(pwdbox_pwd2.Password[i]);
                    if (pwd2_ice.Length > 0)
                        pwd2_ice += "|";
                    pwd2_ice += MainContent.memberAPI.IceEncode(Convert.ToSByte(tmp));
                }

                // Strength is judged on the decoded new password before it is wiped. Common.IsTW
                // turns the check off.
                bool weakPwdCheck = Common.CheckPwdRule2(1, decoded_pwd1);
                if (Common.IsTW)
                    weakPwdCheck = false;

                // Every character already passed ToSByte, so ASCII encoding keeps each one
                // unchanged. Each hash byte is written as two lowercase hex digits, giving a
                // 32-character string.
                System.Security.Cryptography.MD5 md5 = System.Security.Cryptography.MD5.Create();
                byte[] old_pwdBytes = System.Text.Encoding.ASCII.GetBytes(decoded_old_pwd);
                byte[] old_pwdHash = md5.ComputeHash(old_pwdBytes);
                // Plain copies are zeroed as soon as they are hashed. The later Array.Clear calls
                // on the same arrays repeat this on each exit path.
                Array.Clear(decoded_old_pwd, 0, decoded_old_pwd.Length);
                Array.Clear(old_pwdBytes, 0, old_pwdBytes.Length);
                System.Text.StringBuilder sb1 = new System.Text.StringBuilder();
                for (int i = 0; i < old_pwdHash.Length; i++)
                {
                    sb1.Append(old_pwdHash[i].ToString("x2"));
                }
                old_pwd_md5 = sb1.ToString();

                byte[] pwd_Bytes = System.Text.Encoding.ASCII.GetBytes(decoded_pwd1);
                byte[] pwdHash = md5.ComputeHash(pwd_Bytes);
                Array.Clear(decoded_pwd1, 0, decoded_pwd1.Length);
                Array.Clear(pwd_Bytes, 0, pwd_Bytes.Length);
                System.Text.StringBuilder sb2 = new System.Text.StringBuilder();
                for (int i = 0; i < pwdHash.Length; i++)
                {
                    sb2.Append(pwdHash[i].ToString("x2"));
                }
                pwd_md5 = sb2.ToString();


                // An empty box produces an empty ICE string, so this catches any blank field.
                if (old_pwd_ice == "" || pwd1_ice == "" || pwd2_ice == "")
                {
                    text_msg.Text = Func.GetResource("APPM.k1907", "Password could not be empty").ToString();
                    pwdbox_oldpwd.Password = "";
                    pwdbox_pwd1.Password = "";
                    pwdbox_pwd2.Password = "";

                    Array.Clear(decoded_old_pwd, 0, decoded_old_pwd.Length);
                    Array.Clear(decoded_pwd1, 0, decoded_pwd1.Length);
                    return;
                }
                // A mismatch between the two new-password entries is found by comparing their ICE
                // strings.
                if (pwd1_ice != pwd2_ice)
                {
                    text_msg.Text = I4Framework.Func.GetResource("APPM.k1906", "Password not match").ToString();
                    pwdbox_oldpwd.Password = "";
                    pwdbox_pwd1.Password = "";
                    pwdbox_pwd2.Password = "";

                    Array.Clear(decoded_old_pwd, 0, decoded_old_pwd.Length);
                    Array.Clear(decoded_pwd1, 0, decoded_pwd1.Length);
                    return;
                }

                try
                {
                    // The weak-password block runs only when both settings are "1". With the
                    // defaults "0" and "1" it stays off until CheckWeakPwd is turned on, and a
                    // failure here is logged while the request goes ahead.
                    string strCheckWeakPwd = Func.GetAppGlobalPermanentData("CheckWeakPwd", "0", false);
                    string strCheckWeakTradePwd = Func.GetAppGlobalPermanentData("CheckWeakTradePwd", "1", false);

                    if(strCheckWeakPwd == "1" && strCheckWeakTradePwd == "1")
                    {
                        if(weakPwdCheck)
                        {
                            pwdbox_oldpwd.Password = "";
                            pwdbox_pwd1.Password = "";
                            pwdbox_pwd2.Password = "";

                            Array.Clear(decoded_old_pwd, 0, decoded_old_pwd.Length);
                            Array.Clear(decoded_pwd1, 0, decoded_pwd1.Length);
                            string strmsg = Func.GetResource("TCoreLogin.k051", "Your password is too weak.").ToString();
                            DialogWindow PwdDlg = new DialogWindow(34, showDontShowText: true) { text3 = { Text = strmsg }, WindowStartupLocation = WindowStartupLocation.CenterOwner, Owner = this };
                            PwdDlg.ShowDialog();
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                }

                // The mode 0 request joins brokerid-account, the old and new ICE strings and a
                // needCertify flag of "0" with "[,]", for example "B01-12345[,]<old>[,]<new>[,]0".
                // The dialog stays disabled until OnFrameworkMessageEx handles the reply.
                if (m_type == 0)
                {
                    pwdbox_oldpwd.Password = "";
                    pwdbox_pwd1.Password = "";
                    pwdbox_pwd2.Password = "";

                    Array.Clear(decoded_old_pwd, 0, decoded_old_pwd.Length);
                    Array.Clear(decoded_pwd1, 0, decoded_pwd1.Length);
                    this.IsEnabled = false;
                    string needCertify = "0";
                    object publishResult = "";
                    MainContent.memberAPI.TopicPublish("TRADE.CHANGE_PASSWORD", 0, brokerid + "-" + account + "[,]" + old_pwd_ice + "[,]" + pwd1_ice + "[,]" + needCertify, ref publishResult);
                    Func.SystemLogger(LogStatus.DEBUG, this, "[btn_ok_Click] send topic TRADE.CHANGE_PASSWORD " + brokerid + "-" + account);
                    // The core answers the change in the publish's answer slot
                    // ("broker-account,,,code,message"): it comes back as the ChangePwdResult
                    // OnFrameworkMessageEx waits for.
                    if (!string.IsNullOrEmpty(publishResult as string))
                        Func.SendMessage(this, MessageType.Normal, publishResult, "ChangePwdResult");
                }
                else if (m_type == 1)
                {
                    pwdbox_oldpwd.Password = ""; pwdbox_pwd1.Password = ""; pwdbox_pwd2.Password = "";

                    Array.Clear(decoded_old_pwd, 0, decoded_old_pwd.Length);
                    Array.Clear(decoded_pwd1, 0, decoded_pwd1.Length);
                    this.IsEnabled = false;
                    // The account-type radio buttons give "0" or "1". With neither checked, the
                    // last field of the request is empty.
                    string chgtype = "";
                    if (account_type1.IsChecked == true)
                        chgtype = "0";
                    else if (account_type2.IsChecked == true)
                        chgtype = "1";

                    object publishResult = "";
                    MainContent.memberAPI.TopicPublish("TRADE.CHANGE_PASSWORD", 0, brokerid + "-" + account + "[,]" + old_pwd_ice + "[,]" + pwd1_ice + "[,]" + chgtype, ref publishResult);
                    Func.SystemLogger(LogStatus.DEBUG, this, "[btn_ok_Click] send topic TRADE.CHANGE_PASSWORD " + brokerid + "-" + account);
                    if (!string.IsNullOrEmpty(publishResult as string))
                        Func.SendMessage(this, MessageType.Normal, publishResult, "ChangePwdResult");
                }
                else if (m_type == 2)
                {
                    pwdbox_oldpwd.Password = ""; pwdbox_pwd1.Password = ""; pwdbox_pwd2.Password = "";

                    Array.Clear(decoded_old_pwd, 0, decoded_old_pwd.Length);
                    Array.Clear(decoded_pwd1, 0, decoded_pwd1.Length);
                    // Mode 2 publishes nothing. The caller reads the ICE and MD5 fields after the
                    // dialog returns true.
                    this.DialogResult = true;
                    MainContent.GrayWindow(false);
                }
                // Final wipe of the boxes and plain arrays for every mode.
                pwdbox_oldpwd.Password = ""; pwdbox_pwd1.Password = ""; pwdbox_pwd2.Password = "";

                Array.Clear(decoded_old_pwd, 0, decoded_old_pwd.Length);
                Array.Clear(decoded_pwd1, 0, decoded_pwd1.Length);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Cancel. In mode 0 the core is still told, with a request whose password fields are all
        /// empty, such as "B01-12345[,][,][,]". Every mode then unregisters and closes with false.
        /// </summary>
        private void btn_no_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_type == 0)
                {
                    object publishResult = "";
                    MainContent.memberAPI.TopicPublish("TRADE.CHANGE_PASSWORD", 0, m_broker_account + "[,][,][,]", ref publishResult);
                    Func.SystemLogger(LogStatus.DEBUG, this, "[btn_no_Click] send topic TRADE.CHANGE_PASSWORD " + m_broker_account);
                }
                Func.UnRegisterMessage(this, "ChangePwdResult");
                this.DialogResult = false;
                MainContent.GrayWindow(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Works like btn_no_Click, but in mode 0 the request carries the fixed text "xxxxx" in the
        /// old-password field and empty new-password and flag fields.
        /// </summary>
        private void Btn_ignore_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_type == 0)
                {
                    object publishResult = "";
                    MainContent.memberAPI.TopicPublish("TRADE.CHANGE_PASSWORD", 0, m_broker_account + "[,]xxxxx[,][,]", ref publishResult);
                    Func.SystemLogger(LogStatus.DEBUG, this, "[Btn_ignore_Click] send topic TRADE.CHANGE_PASSWORD " + m_broker_account);
                }
                Func.UnRegisterMessage(this, "ChangePwdResult");
                this.DialogResult = false;
                MainContent.GrayWindow(false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Mode 0 accepts "chain:broker-account". For example, "C1:B01-12345" gives chainName "C1",
        /// brokerid "B01" and account "12345", shows "12345（C1）" and leaves m_broker_account as
        /// "B01-12345". Only the first '-' splits, so the account may contain more dashes. With no
        /// '-' at all, Substring throws and the catch closes the window.
        /// </summary>
        private void DialogWindow_ChangePassword_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (m_type == 0)
                {
                    string chainName = "";
                    if (m_broker_account.Contains(":"))
                    {
                        string[] tmp1 = m_broker_account.Split(':');
                        chainName = tmp1[0];
                        m_broker_account = tmp1[1];
                    }
                    int idx = m_broker_account.IndexOf("-");
                    brokerid = m_broker_account.Substring(0, idx);
                    account = m_broker_account.Substring(idx + 1);
                    text_account.Text = account;
                    if (!string.IsNullOrEmpty(chainName))
                    {
                        text_account.Text += "（" + chainName + "）";
                    }
                }
                else if (m_type == 1)
                {
                    // Mode 1 splits at ':' when one is present, for example "B01:12345", and
                    // otherwise at '-'. Text with neither separator throws on tmp1[1], and the
                    // catch closes the window.
                    if (m_broker_account.Contains(":"))
                    {
                        string[] tmp1 = m_broker_account.Split(':');
                        brokerid = tmp1[0];
                        account = tmp1[1];
                        text_account.Text = account;
                    }
                    else
                    {
                        string[] tmp1 = m_broker_account.Split('-');
                        brokerid = tmp1[0];
                        account = tmp1[1];
                        text_account.Text = account;
                    }
                }
                else if (m_type == 2)
                {
                    // Mode 2 shows the text unparsed, so brokerid and account stay empty.
                    text_account.Text = m_broker_account;
                }
				// Focus is queued at ContextIdle priority, so it runs only after the dispatcher
				// has finished its pending loading and rendering work.
				this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate
				{
					try
					{
						pwdbox_oldpwd.Focus();
					}
					catch (Exception ex)
					{
						Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
					}
				});
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                this.Close();
            }
        }

        /// <summary>
        /// Handles the core's reply, for example "B01-12345,,,0,OK". The group must be
        /// ChangePwdResult, and with five or more comma-separated items the first must equal
        /// brokerid-account or the message is ignored. Item 3 is the result code and item 4 the
        /// message. Exceptions, such as a null Group, are logged.
        /// </summary>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
		{
			Func.SystemLogger(LogStatus.DEBUG, this, "[OnFrameworkMessageEx] MsgData=" + (MsgData != null ? MsgData.ToString() : null) + " Group=" + (Group != null ? Group.ToString() : null));
			try
			{
				if (Group.ToString() == "ChangePwdResult")
				{
					string[] sMsgItems = MsgData.ToString().Split(',');
					if(sMsgItems.Length>=5)
					{
						string broker_account__account = sMsgItems[0].Trim();
						string result = sMsgItems[3].Trim();
						string err_msg = sMsgItems[4].Trim();
						if (broker_account__account != brokerid + "-" + account)
						{
							return;
						}
						// A non-empty resource named ChangePwdErrorMsg.<code> replaces the core's
						// message.
						string err = Func.GetResource("ChangePwdErrorMsg." + result, "").ToString();
						if (err != "")
							err_msg = err;
						// Code "0" means success; any other code is a failure.
						if (result == "0")
						{
							if (Common.IsTW)
							{
								DialogWindow dlgsuccess = new DialogWindow(36, showDontShowText: true) { Owner = this, text3 = { Text = Func.GetResource("APPM.k1916", "Change password success").ToString() } };
								dlgsuccess.ShowDialog();
							}
							// Separates broker from account: "B01-12345" gives broker "B01" and
							// _account "12345".
							string broker = broker_account__account.Split('-')[0];
							string _account = broker_account__account.Replace(broker + "-", "");
							string needCert;

							// Certificate re-sending is offered only when the broker is listed
							// with NeedCert "1" and connData has PINSamePwd set.
							if (SystemManager.TradeAccount.dict_broker_NeedCert.TryGetValue(broker, out needCert) && needCert == "1")
							{
								if (needCert == "1")
								{
									if (connData != null && connData.PINSamePwd && connData.PINSamePwd)
									{
										DialogWindow resendCert = new DialogWindow(102, showDontShowText: true, text2: _account)
										{
											Owner = this,
											broker_acc = broker_account__account
										};
										resendCert.ShowDialog();
										// DialogResult stays null when the prompt is closed
										// without a choice. Only true publishes TRADE.SMCert, with
										// 3 as the second argument and "broker-account|OK" as the
										// data.
										if (resendCert.DialogResult != null)
										{
											if ((bool)resendCert.DialogResult)
											{
												object publishResult = "";
												MainContent.memberAPI.TopicPublish("TRADE.SMCert", 3, broker_account__account + "|OK", ref publishResult);
												TCoreAPI.Logger.Debug(this, "memberAPI.TopicPublish TRADE.SMCert " + 3.ToString() + " " + broker_account__account + "|OK");
											}
										}
									}
								}
							}
							Func.UnRegisterMessage(this, "ChangePwdResult");
							this.DialogResult = true;
							MainContent.GrayWindow(false);
						}
						else
						{
							// The failure dialog shows the message followed by the code in
							// brackets. Under Common.IsTW the window is re-enabled for another
							// try; otherwise it unregisters and closes with false.
							DialogWindow dlg2 = new DialogWindow(36, showDontShowText: true) { Owner = this, text3 = { Text = err_msg + " (" + result + ")" } };
							dlg2.ShowDialog();
							if (Common.IsTW)
							{
								this.IsEnabled = true;
							}
							else
							{
								Func.UnRegisterMessage(this, "ChangePwdResult");
								this.DialogResult = false;
								MainContent.GrayWindow(false);
							}
						}
					}
					else
					{
						// A reply with fewer than five items closes the dialog as failed.
						// DialogResult is set only while the window is visible.
						Func.UnRegisterMessage(this, "ChangePwdResult");
						if (this.IsVisible)
							this.DialogResult = false;
						MainContent.GrayWindow(false);
					}
				}
			}
			catch (Exception ex)
			{
				Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

        /// <summary>
        /// Creates the keyboard for pwdbox_oldpwd on first use, runs Reload before each opening and
        /// toggles it open or closed. It then closes the other two keyboards, so at most one is
        /// open at a time.
        /// </summary>
        private void Img_keyboard0_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if(keyboard0==null)
                {
                    bool isdark = false;
                    if (MainContent.AppExtendedResources == "Dark")
                    {
                        isdark = true;
                    }
                    keyboard0 = new Keyboard(pwdbox_oldpwd, isdark);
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

                if (keyboard1 != null)
                {
                    keyboard1.CloseKeyboard();
                }
                if (keyboard2 != null)
                {
                    keyboard2.CloseKeyboard();
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Key names: "return" does nothing, "clear" empties the box, "back" drops the last stored
        /// character (nothing on an empty box), and anything else is appended. Each Password
        /// assignment raises PasswordChanged, so the box is re-encoded by
        /// Pwdbox_oldpwd_PasswordChanged.
        /// </summary>
        private void Keyboard0_OnKeyClick(Object sender, String s)
        {
            if (s == "return")
            {
            }
            else
            {
                if (s == "clear")
                {
                    pwdbox_oldpwd.Password = "";
                }
                else if (s == "back")
                {
                    if (pwdbox_oldpwd.Password.Length > 0)
                        pwdbox_oldpwd.Password = pwdbox_oldpwd.Password.Remove(pwdbox_oldpwd.Password.Length - 1);
                }
                else
                {
                    pwdbox_oldpwd.Password += s;
                }
            }
        }

        /// <summary>
        /// Same toggling as Img_keyboard0_MouseLeftButtonUp, for the first new-password box.
        /// </summary>
        private void Img_keyboard1_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (keyboard1 == null)
                {
                    bool isdark = false;
                    if (MainContent.AppExtendedResources == "Dark")
                    {
                        isdark = true;
                    }
                    keyboard1 = new Keyboard(pwdbox_pwd1, isdark);
                    keyboard1.OnKeyClick += Keyboard1_OnKeyClick;
                }

                if (keyboard1.isOpen)
                {
                    keyboard1.CloseKeyboard();
                }
                else
                {
                    keyboard1.Reload();
                    keyboard1.OpenKeyboard();
                }

                if (keyboard0 != null)
                {
                    keyboard0.CloseKeyboard();
                }
                if (keyboard2 != null)
                {
                    keyboard2.CloseKeyboard();
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same key handling as Keyboard0_OnKeyClick, applied to pwdbox_pwd1.
        /// </summary>
        private void Keyboard1_OnKeyClick(Object sender, String s)
        {
            if (s == "return")
            {
            }
            else
            {
                if (s == "clear")
                {
                    pwdbox_pwd1.Password = "";
                }
                else if (s == "back")
                {
                    if (pwdbox_pwd1.Password.Length > 0)
                        pwdbox_pwd1.Password = pwdbox_pwd1.Password.Remove(pwdbox_pwd1.Password.Length - 1);
                }
                else
                {
                    pwdbox_pwd1.Password += s;
                }
            }
        }

        /// <summary>
        /// Same toggling as Img_keyboard0_MouseLeftButtonUp, for the confirmation box.
        /// </summary>
        private void Img_keyboard2_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                if (keyboard2 == null)
                {
                    bool isdark = false;
                    if (MainContent.AppExtendedResources == "Dark")
                    {
                        isdark = true;
                    }
                    keyboard2 = new Keyboard(pwdbox_pwd2, isdark);
                    keyboard2.OnKeyClick += Keyboard2_OnKeyClick;
                }

                if (keyboard2.isOpen)
                {
                    keyboard2.CloseKeyboard();
                }
                else
                {
                    keyboard2.Reload();
                    keyboard2.OpenKeyboard();
                }

                if (keyboard0 != null)
                {
                    keyboard0.CloseKeyboard();
                }
                if (keyboard1 != null)
                {
                    keyboard1.CloseKeyboard();
                }

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same key handling as Keyboard0_OnKeyClick, applied to pwdbox_pwd2.
        /// </summary>
        private void Keyboard2_OnKeyClick(Object sender, String s)
        {
            if (s == "return")
            {
            }
            else
            {
                if (s == "clear")
                {
                    pwdbox_pwd2.Password = "";
                }
                else if (s == "back")
                {
                    if (pwdbox_pwd2.Password.Length > 0)
                        pwdbox_pwd2.Password = pwdbox_pwd2.Password.Remove(pwdbox_pwd2.Password.Length - 1);
                }
                else
                {
                    pwdbox_pwd2.Password += s;
                }
            }
        }
    }
}
