/*
 * Builds a dialog in code: a title, a message, an optional checkbox and OK/Cancel buttons are
 * placed into the grids declared in the window's XAML. OK and Cancel report their choice through
 * DialogResult. In auto-close mode the buttons are hidden, the close image is shown, and a click
 * anywhere on the window starts the fade-out. Once loaded, that mode also starts a one-shot 3000
 * ms timer that fades the window out. The close image, the window click and the timer all go
 * through FadeOutWindow, which cancels any pending timer, plays a 0.1 second opacity fade and then
 * closes the window.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace TWOptionCompositeOffset
{
    /// <summary>
    /// DialogWindow.xaml 的互動邏輯
    /// </summary>
    public partial class DialogWindow : Window
    {
        /// <summary>
        /// Public so a caller can set text, content or visibility before the window loads;
        /// Window1_Loaded reads the buttons' visibility at that point to size the button columns.
        /// </summary>
        public TextBlock txtBlock1 = new TextBlock();
        public TextBlock txtBlockTitle = new TextBlock();
        public CheckBox checkBox = new CheckBox();
        public Button btn_ok = new Button();
        public Button btn_no = new Button();


        /// <summary>
        /// Holds the one-shot timer from StartCloseTimer; FadeOutWindow disposes and clears it, so
        /// closing by hand first stops a pending auto close from firing later.
        /// </summary>
        System.Threading.Timer closeTimer;
        bool auto_close;
        public DialogWindow(bool autoClose = false)
        {
            InitializeComponent();

            auto_close = autoClose;

            // The title, message and checkbox go into rows 0, 1 and 2 of the XAML grid, with 10
            // units of side margin so wrapped text stays off the edges.
            Grid.SetRow(txtBlockTitle, 0);
            txtBlockTitle.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            txtBlockTitle.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            txtBlockTitle.Foreground = Brushes.White;
            txtBlockTitle.TextWrapping = TextWrapping.Wrap;
            txtBlockTitle.Margin = new Thickness(10, 0, 10, 0);
            grid.Children.Add(txtBlockTitle);

            Grid.SetRow(txtBlock1, 1);
            txtBlock1.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
            txtBlock1.VerticalAlignment = System.Windows.VerticalAlignment.Center;
            txtBlock1.Foreground = Brushes.White;
            txtBlock1.TextWrapping = TextWrapping.Wrap;
            txtBlock1.Margin = new Thickness(10, 0, 10, 0);
            grid.Children.Add(txtBlock1);

            Grid.SetRow(checkBox, 2);
            // Collapsed by default; a caller that wants the checkbox must set its content and make
            // it visible.
            checkBox.Visibility = Visibility.Collapsed;
            checkBox.Foreground = Brushes.White;
            checkBox.VerticalAlignment = VerticalAlignment.Center;
            checkBox.Margin = new Thickness(10, 0, 10, 10);
            grid.Children.Add(checkBox);

            // OK sits in column 0 aligned right and Cancel in column 1 aligned left, so the two
            // meet at the column boundary with 7 + 7 = 14 units between them.
            Grid.SetColumn(btn_ok, 0);
            Grid.SetColumn(btn_no, 1);

            btn_ok.Style = Func.GetResource("DockEnterButton") as Style;
            btn_no.Style = Func.GetResource("DockCancelButton") as Style;

            btn_ok.Content = Func.GetResource("TCoreAPI.DialogWindow.k001", "OK").ToString();
            btn_no.Content = Func.GetResource("TCoreAPI.DialogWindow.k002", "Cancel").ToString();
            btn_ok.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            btn_ok.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            btn_no.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            btn_no.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            btn_ok.MinWidth = 60;
            btn_no.MinWidth = 60;
            btn_ok.MinHeight = 30;
            btn_no.MinHeight = 30;
            // The -15 top margin pulls both buttons 15 units up, out of the space their grid row
            // would otherwise give them.
            btn_ok.Margin = new Thickness(0, -15, 7, 0);
            btn_no.Margin = new Thickness(7, -15, 0, 0);

            // Pressing Enter triggers the OK click.
            btn_ok.IsDefault = true;

            grid_buttons.Children.Add(btn_ok);
            grid_buttons.Children.Add(btn_no);

            btn_ok.Click += btn_ok_Click;
            btn_no.Click += btn_no_Click;

            // The close image's handler is always attached, but this constructor makes the image
            // visible only in auto-close mode.
            image_close.MouseLeftButtonUp += image_close_MouseLeftButtonUp;

            this.Loaded += Window1_Loaded;

            // Auto-close mode hides both buttons, so Window1_Loaded later collapses the whole
            // button grid.
            if (auto_close)
            {
                this.MouseLeftButtonDown += DialogWindow_MouseLeftButtonDown;
                btn_ok.Visibility = Visibility.Collapsed;
                btn_no.Visibility = Visibility.Collapsed;
                image_close.Visibility = Visibility.Visible;
            }
        }

        private void image_close_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                FadeOutWindow();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Trace, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void DialogWindow_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                FadeOutWindow();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Trace, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// A due time of time milliseconds with period 0 makes the timer fire once; its callback
        /// runs on a thread-pool thread.
        /// </summary>
        public void StartCloseTimer(int time)
        {
            closeTimer = new System.Threading.Timer(new System.Threading.TimerCallback(CloseSelf), null, time, 0);
        }

        /// <summary>
        /// Runs on the timer's thread, so the fade is posted to the window's dispatcher because WPF
        /// objects may only be touched on the UI thread.
        /// </summary>
        public void CloseSelf(object state)
        {
            try
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(() =>
                {
                    try
                    {
                        FadeOutWindow();
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.Trace, null, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Trace, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// FillBehavior.Stop would snap opacity back to 1 after the animation, but Completed closes
        /// the window at that moment. If building or starting the animation throws, the window
        /// closes at once instead.
        /// </summary>
        private void FadeOutWindow()
        {
            try
            {
                if (closeTimer != null)
                {
                    closeTimer.Dispose();
                    closeTimer = null;
                }

                DoubleAnimation opacityAnimation = new DoubleAnimation
                {
                    From = 1,
                    To = 0,
                    FillBehavior = System.Windows.Media.Animation.FillBehavior.Stop,
                    BeginTime = TimeSpan.FromSeconds(0),
                    Duration = new Duration(TimeSpan.FromSeconds(.1)),
                };
                Storyboard storyboard = new Storyboard();
                Storyboard.SetTarget(opacityAnimation, this);
                Storyboard.SetTargetProperty(opacityAnimation, new PropertyPath(UIElement.OpacityProperty));
                storyboard.Children.Add(opacityAnimation);
                storyboard.Completed += (s, a) =>
                {
                    Close();
                };
                storyboard.Begin();
            }
            catch (Exception ex)
            {
                Close();
                Func.SystemLogger(Define.LogStatus.Trace, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs after the constructor and any caller setup. A collapsed button gets a zero-width
        /// column, and the button grid is hidden when both buttons are collapsed.
        /// </summary>
        void Window1_Loaded(object sender, RoutedEventArgs e)
        {
            if (btn_ok.Visibility == Visibility.Collapsed)
            {
                grid_buttons.ColumnDefinitions[0].Width = new GridLength(0);
            }
            if (btn_no.Visibility == Visibility.Collapsed)
            {
                grid_buttons.ColumnDefinitions[1].Width = new GridLength(0);
            }

            if (btn_ok.Visibility == Visibility.Collapsed && btn_no.Visibility == Visibility.Collapsed)
            {
                grid_buttons.Visibility = Visibility.Collapsed;
            }

            if (auto_close)
            {
                // 3000 ms after loading, CloseSelf starts the fade unless a click has already
                // closed the window.
                StartCloseTimer(3000);
            }
        }

        /// <summary>
        /// When the window was opened with ShowDialog, setting DialogResult closes it, and
        /// ShowDialog returns false.
        /// </summary>
        void btn_no_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

    }
}
