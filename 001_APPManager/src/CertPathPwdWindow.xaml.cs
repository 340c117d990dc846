/*
 * Asks for a trading certificate's file path and password for one account. Labels come from
 * localized resources, and a dark window style is used when the app theme is Dark. Path and
 * password live in a CertPathPwdWindowData object bound as DataContext, so callers read data after
 * ShowDialog returns true from OK. The last chosen path is stored per account in the user settings
 * file and restored on load if the file still exists. Clicking the path box opens a file picker
 * and saves any new choice, while Close, Cancel and OK set DialogResult to end the modal dialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// CertPathPwdWindow.xaml 的互動邏輯
    /// </summary>
    public partial class CertPathPwdWindow : Window
    {
        public CertPathPwdWindowData data = new CertPathPwdWindowData();
        /// <summary>
        /// Used in the settings key CertPath_&lt;account&gt; and, on FB systems, in the certificate
        /// folder path.
        /// </summary>
        public string m_account = "";
        public CertPathPwdWindow(string account)
        {
            InitializeComponent();
            DataContext = data;
            m_account = account;
            // Hooks the close button and title bar; each part is wired only when GetTemplateChild
            // returns it at this point.
            OnApplyTemplate();
            if(MainContent.AppExtendedResources == "Dark")
            {
                Style = Func.GetResource("BlackWindow", null) as System.Windows.Style;
            }
            text_path.Text = Func.GetResource("TCoreLogin.CertPath", "憑證位置").ToString();
            text_pwd.Text = Func.GetResource("TCoreLogin.CertPwd", "憑證密碼").ToString();
            btn_ok.Content = Func.GetResource("TCoreLogin.OK", "確定").ToString();
            btn_cancel.Content = Func.GetResource("TCoreLogin.Cancel", "取消").ToString();
            Title = Func.GetResource("TCoreLogin.TradeCert", "交易憑證").ToString();
            // Only systems whose name starts with FB show the instruction text, and only when the
            // resource text is not empty.
            if (MainContent.TCSystemName.StartsWith("FB"))
            {
                // The resource stores line breaks as a literal backslash-n pair, which Replace
                // turns into real newlines.
                text_msg.Text = Func.GetResource("CertPathPwdWindow.Msg", "1. 電子交易全面實施 CA 驗證。\\n2. 委託下單請使用憑證，在確認憑證路徑後，輸入憑證密碼。\\n3. 憑證下載預設路徑為 C:\\CASyralor\\您的身分證字號。").ToString().Replace("\\n", Environment.NewLine);
                if (!string.IsNullOrEmpty(text_msg.Text))
                {
                    text_msg.Visibility = Visibility.Visible;
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The empty default means no saved path; a saved path whose file no longer exists
                // is ignored, leaving CertPath empty.
                string path = TCoreAPI.Util.ReadString("AppManager", "CertPath_" + m_account, "", MainContent.user_setting_file);
                if (!string.IsNullOrEmpty(path) == true && System.IO.File.Exists(path) == true)
                {
                    data.CertPath = path;
                }
                // Activation is queued on the dispatcher so it runs after this handler returns,
                // bringing the dialog to the front; failures are logged.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate
                {
                    try
                    {
                        this.Activate();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                    return;
                });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Wires the custom chrome: PART_Close cancels the dialog and PART_TITLEBAR lets the user
        /// drag the window.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button btn = this.GetTemplateChild("PART_Close") as Button;
            if (btn != null)
            {
                btn.Click += btn_close_Click;
            }
            Border bdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr != null)
            {
                bdr.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is no longer pressed; the error is logged
                // rather than propagated.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes the window and makes ShowDialog return true, after which
            // callers read data.
            DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Returns the chosen file, null on cancel, or "" on error. Callers treat both as no
        /// selection. The folder order is the account folder, then the CASyralor root (FB systems
        /// only), then the Desktop.
        /// </summary>
        private string SelectFile()
        {
            try
            {
                var dlg = new System.Windows.Forms.OpenFileDialog();
                bool useInitialDirectory = false;
                if (MainContent.TCSystemName.StartsWith("FB"))
                {
                    string path = @"C:\CASyralor\" + m_account;
                    if (System.IO.Directory.Exists(path))
                    {
                        useInitialDirectory = true;
                        dlg.InitialDirectory = path;
                    }
                    else
                    {
                        path = @"C:\CASyralor\";
                        if (System.IO.Directory.Exists(path))
                        {
                            useInitialDirectory = true;
                            dlg.InitialDirectory = path;
                        }
                    }
                }
                if(useInitialDirectory == false)
                {
                    dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                }
                dlg.Filter = "pfx files (*.pfx)|*.pfx|All files (*.*)|*.*";
                dlg.Title = Func.GetResource("APPM.k708", "Choose file...").ToString();
                return dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dlg.FileName : null;
            }
            catch (Exception)
            {

            }
            return "";
        }

        private void textBox_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            string path = SelectFile();
            // Null from a cancel and empty from an error both skip saving, so the previous path
            // stays in place.
            if(!string.IsNullOrEmpty(path) == true)
            {
                // Saved under the account's key before the binding updates, so the next window for
                // the same account starts with this file.
                TCoreAPI.Util.WriteString("AppManager", "CertPath_" + m_account, path, MainContent.user_setting_file);
                data.CertPath = path;
            }
        }
    }

    /// <summary>
    /// View model for the dialog. Both properties start empty, and each setter raises
    /// PropertyChanged only when the value actually changes, so bindings skip redundant updates.
    /// </summary>
    public class CertPathPwdWindowData : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }
        public CertPathPwdWindowData()
        {
            _CertPath = "";
            _CertPwd = "";
        }
        private string _CertPath;
        public string CertPath
        {
            get { return _CertPath; }
            set
            {
                if (_CertPath == value)
                {
                    return;
                }
                _CertPath = value;
                Notify("CertPath");
            }
        }
        private string _CertPwd;
        public string CertPwd
        {
            get { return _CertPwd; }
            set
            {
                if (_CertPwd == value)
                {
                    return;
                }
                _CertPwd = value;
                Notify("CertPwd");
            }
        }
    }
}
