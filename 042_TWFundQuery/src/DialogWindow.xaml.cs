/*
 * A dialog that shows four title/value text block pairs, with colors and label text read from
 * resources and sizes taken from the global font setting. It can also close itself.
 * StartCloseTimer schedules a single thread-pool callback, CloseSelf marshals that callback onto
 * the UI thread, and FadeOutWindow disposes the timer, then animates Opacity to zero and closes
 * the window when the animation completes. When built with autoClose, the window also shows its
 * close image and hooks a mouse-down handler. The OK and No buttons only set DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;
using I4Framework;

namespace TWFundQuery
{
    /// <summary>
    /// DialogWindow.xaml 的互動邏輯
    /// </summary>
    public partial class DialogWindow : Window
    {
        /// <summary>
        /// Held so FadeOutWindow can dispose it. It stays null until StartCloseTimer runs.
        /// </summary>
        Timer closeTimer = null;
        private bool auto_close;
        private double dbFontsize = 11;
        public DialogWindow(bool autoClose = false)
        {
            InitializeComponent();
            auto_close = autoClose;
            #region 2017/6/15 加入字型大小設定切換功能
            // Font sizing is skipped unless the global flag is "1". Size values other than "1" to
            // "3" keep the default of 11.
            if (Func.GetAppGlobalPermanentData("EnableFontSize", "1", true).ToString() == "1")
            {
                string strSize = Func.GetAppGlobalPermanentData("FontSize", "2", false).ToString();
                switch (strSize)
                {
                    case "1":
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString(), out dbFontsize);
                        break;
                    case "2":
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString(), out dbFontsize);
                        break;
                    case "3":
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString(), out dbFontsize);
                        break;
                }
                this.FontSize = dbFontsize;
                // Title blocks (1, 3, 6, 8) are two points larger than their value blocks (2, 4,
                // 7, 9). For example, a Medium size of 13 gives titles 15 and values 13.
                txtBlock1.FontSize = dbFontsize + 2;
                txtBlock2.FontSize = dbFontsize;
                txtBlock3.FontSize = dbFontsize + 2;
                txtBlock4.FontSize = dbFontsize;
                txtBlock6.FontSize = dbFontsize + 2;
                txtBlock7.FontSize = dbFontsize;
                txtBlock8.FontSize = dbFontsize + 2;
                txtBlock9.FontSize = dbFontsize;
            }
            #endregion

            txtBlock1.Text = Func.GetResource("TWFundQuery.FundTransferWindow.DialogWindow.k01", "期貨商國內銀行帳號").ToString();
            txtBlock3.Text = Func.GetResource("TWFundQuery.FundTransferWindow.DialogWindow.k02", "投資人國內銀行帳號").ToString();
            txtBlock6.Text = Func.GetResource("TWFundQuery.FundTransferWindow.DialogWindow.k03", "期貨商國外銀行帳號").ToString();
            txtBlock8.Text = Func.GetResource("TWFundQuery.FundTransferWindow.DialogWindow.k04", "投資人國外銀行帳號").ToString();
            // Title and value colors are hex strings from resources, with defaults, turned into
            // brushes. A resource string that BrushConverter cannot parse throws here, inside the
            // constructor.
            txtBlock1.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString(Func.GetResource("TWFundQuery.DialogWindow.ForegroundTitle", "#FBA100").ToString());
            txtBlock2.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString(Func.GetResource("DockQuote_FG_Par", "#FFFFFF").ToString());
            txtBlock3.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString(Func.GetResource("TWFundQuery.DialogWindow.ForegroundTitle", "#FBA100").ToString());
            txtBlock4.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString(Func.GetResource("DockQuote_FG_Par", "#FFFFFF").ToString());
            txtBlock6.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString(Func.GetResource("TWFundQuery.DialogWindow.ForegroundTitle", "#FBA100").ToString());
            txtBlock7.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString(Func.GetResource("DockQuote_FG_Par", "#FFFFFF").ToString());
            txtBlock8.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString(Func.GetResource("TWFundQuery.DialogWindow.ForegroundTitle", "#FBA100").ToString());
            txtBlock9.Foreground = (SolidColorBrush)new BrushConverter().ConvertFromString(Func.GetResource("DockQuote_FG_Par", "#FFFFFF").ToString());
            this.Loaded += new RoutedEventHandler(Window1_Loaded);
            // Only auto-close dialogs get the visible close image and the window-level mouse-down
            // hook.
            if (auto_close)
            {
                this.MouseLeftButtonDown += DialogWindow_MouseLeftButtonDown;
                this.image_close.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void image_close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
        }

        private void DialogWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Period 0 makes the System.Threading.Timer fire once, after the given number of
        /// milliseconds. Calling this again replaces the field, so only the latest timer can be
        /// disposed by FadeOutWindow.
        /// </summary>
        public void StartCloseTimer(int time)
        {
            closeTimer = new Timer(new TimerCallback(CloseSelf), null, time, 0);
        }

        //自行關閉視窗
        public void CloseSelf(object state)
        {
            try
            {
                // The timer callback runs on a thread-pool thread, so the fade and Close must be
                // queued onto the window's dispatcher. Touching the window directly from that
                // thread would throw.
                this.Dispatcher.BeginInvoke(
                  System.Windows.Threading.DispatcherPriority.Normal,
                  new ThreadStart(delegate
                  {
                      try
                      {
                          FadeOutWindow();
                      }
                      catch (Exception ex)
                      {
                          Func.SystemLogger(Define.LogStatus.Fail, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                      }
                  }));
            }
            catch (Exception ex)
            {
                // Logged with a null source because the failure happened outside the UI thread's
                // context.
                Func.SystemLogger(Define.LogStatus.Fail, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// 視窗淡出效果
        /// </summary>
        private void FadeOutWindow()
        {
            try
            {
                // Disposing here stops the one-shot timer if the fade was started another way
                // first, such as the close image.
                if (closeTimer != null)
                {
                    closeTimer.Dispose();
                    closeTimer = null;
                }
                // Opacity runs from 1 to 0 over 0.1 seconds. FillBehavior.Stop would restore the
                // value afterward, but the window is closed when the animation completes, so the
                // restored value is never seen.
                DoubleAnimation da = new DoubleAnimation()
                {
                    From = 1,
                    To = 0,
                    FillBehavior = FillBehavior.Stop,
                    BeginTime = TimeSpan.FromSeconds(0),
                    Duration = new Duration(TimeSpan.FromSeconds(0.1))
                };
                Storyboard story = new Storyboard(); //建立Storyboard
                Storyboard.SetTarget(da, this);
                Storyboard.SetTargetProperty(da, new PropertyPath("Opacity"));
                story.Children.Add(da);
                // Close runs only after the storyboard finishes, so the fade is visible before the
                // window disappears.
                story.Completed += (s, eea) =>
                {
                    this.Close();
                };
                story.Begin();
            }
            catch (Exception ex)
            {
                // If building or starting the animation fails, the window is closed at once,
                // without a fade.
                this.Close();
                Func.SystemLogger(Define.LogStatus.Fail, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        private void Window1_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void btn_no_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void image_close_Click(object sender, RoutedEventArgs e)
        {
            // Records a negative result before starting the same fade-and-close path the timer
            // uses.
            this.DialogResult = false;
            FadeOutWindow();
        }
    }
}
