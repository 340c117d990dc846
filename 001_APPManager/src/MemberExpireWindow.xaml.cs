/*
 * Shows an id, an expiry value and a day count passed in by the caller, and offers a button that
 * opens a configured pay URL. The constructor fills in the three text boxes and shows the button
 * only when MCMemberPayUrl or MemberPayUrl is set. On load the window activates itself through the
 * dispatcher. The button click launches the URL with Process.Start, using MCMemberPayUrl when it
 * is set and MemberPayUrl otherwise.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Threading;
using System.Diagnostics;
using I4Framework;
using static I4Framework.Define;

namespace APPManager
{
    /// <summary>
    /// MemberExpireWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MemberExpireWindow : Window
    {
        public MemberExpireWindow(string id, string expire, int leftDay)
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);

            this.OnApplyTemplate();
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }

            this.Loaded += new RoutedEventHandler(MemberExpireWindow_Loaded);

            this.textBox_id.Text = id;
            this.textBox_expire.Text = expire;
            this.textBox_lefDay.Text = leftDay.ToString();
            string MCMemberPayUrl = Func.GetAppGlobalPermanentData("MCMemberPayUrl", "", false);
            // MCMemberPayUrl takes precedence, and MemberPayUrl is read only when it is empty. If
            // both are empty, the button keeps the visibility set in markup.
            if (MCMemberPayUrl != "")
            {
                this.btn_open.Visibility = Visibility.Visible;
            }
            else
            {
                string MemberPayUrl = Func.GetAppGlobalPermanentData("MemberPayUrl", "", false);
                if (MemberPayUrl != "")
                {
                    this.btn_open.Visibility = Visibility.Visible;
                }
            }
        }

        private void MemberExpireWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Activation is queued on the dispatcher rather than run inside Loaded, so it
                // happens after the current loading work. Errors in either stage are logged.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(delegate
                {
                    try
                    {
                        this.Activate();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));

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
            Func.UnRegisterMessage(this, "ShowMCDRM");
            this.Close();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is not held down, so the exception is
                // logged instead of leaving the handler.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_open_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Uses the same precedence as the constructor: MCMemberPayUrl first, then
                // MemberPayUrl. With neither set the click does nothing, and a failed launch is
                // only logged.
                string MCMemberPayUrl = Func.GetAppGlobalPermanentData("MCMemberPayUrl", "", false);
                if (MCMemberPayUrl != "")
                {

                    Process.Start(new ProcessStartInfo(MCMemberPayUrl));
                }
                else
                {
                    string MemberPayUrl = Func.GetAppGlobalPermanentData("MemberPayUrl", "", false);
                    if (MemberPayUrl != "")
                    {
                        Process.Start(new ProcessStartInfo(MemberPayUrl));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

    }
}
