/*
 * User control showing the login ID and the server time bound to shared data. Its Tag is read on
 * load as "colour,flag": the first part colours the login ID, and a flag of "0" hides the plus
 * text and image. Other code reaches the control through the static self to change the login ID.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;


namespace APPManager
{
    public partial class UserInfo : UserControl
    {
        /// <summary>
        /// Each new instance overwrites this, so it refers to the most recently constructed
        /// control.
        /// </summary>
        public static UserInfo self;

        public UserInfo()
        {
            this.InitializeComponent();

            self = this;
            this.text_server_time.DataContext = MainContent.serverTimeData;

            this.Loaded += UserInfo_Loaded;
        }

        private void UserInfo_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.Tag != null)
                {
                    // Example: Tag "#FF0000,0" gives a red login ID and hides text_plus and image.
                    // A bad colour throws in ConvertFromString after the hiding step, so the
                    // hiding still happens and the error is logged.
                    string[] tag = this.Tag.ToString().Split(',');

                    if (tag.Length > 1)
                        if (tag[1] == "0")
                        {
                            this.text_plus.Visibility = Visibility.Collapsed;
                            this.image.Visibility = Visibility.Collapsed;
                        }

                    if (tag.Length > 0)
                        this.text_loginid.Foreground = new BrushConverter().ConvertFromString(tag[0]) as SolidColorBrush;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void ChangeLoginID(string loginid)
        {
            this.text_loginid.Text = loginid;
        }
    }
}
