/*
 * Builds a dialog whose message text, optional checkbox and OK/Cancel buttons are created in code
 * and placed into grids declared in the XAML. OK and Cancel set DialogResult; Escape closes at
 * once, and the close image fades the window out. With autoClose, Cancel is hidden, a click
 * anywhere fades the window, and on Loaded a one-shot timer fires after 3000 ms; its callback
 * marshals the fade onto the UI thread. The fade disposes any pending timer, animates opacity from
 * 1 to 0 over 0.1 s and closes the window when the storyboard completes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using I4Framework;

using System.Threading;

namespace TWFlashOrderStop
{
    /// <summary>
    /// DialogWindow.xaml 的互動邏輯
    /// </summary>
    public partial class DialogWindow : Window, IDisposable
    {
        /// <summary>
        /// One-shot System.Threading.Timer, set only by StartCloseTimer and released through
        /// Dispose; a non-null value means an auto-close is still pending.
        /// </summary>
        private Timer closeTimer;
        public TextBlock txtBlock1 = new TextBlock();
        public CheckBox checkBox = new CheckBox();

        public Button btn_ok = new Button();
        public Button btn_no = new Button();
        /// <summary>
        /// Fixed by the constructor; it decides the single-button layout, click-to-dismiss and the
        /// timer started on Loaded.
        /// </summary>
        bool auto_close = false;


        public DialogWindow(bool autoClose = false)
        {
            InitializeComponent();

            auto_close = autoClose;
            Grid.SetRow(txtBlock1, 0);
            txtBlock1.HorizontalAlignment = HorizontalAlignment.Center;
            txtBlock1.VerticalAlignment = VerticalAlignment.Center;
            txtBlock1.Foreground = Brushes.White;
            txtBlock1.TextWrapping = TextWrapping.Wrap;
            txtBlock1.Margin = new Thickness(10, 0, 10, 0);
            grid.Children.Add(txtBlock1);

            Grid.SetRow(checkBox, 1);
            // Hidden by default; callers can show it through the public field.
            checkBox.Visibility = Visibility.Collapsed;
            checkBox.Foreground = Brushes.White;
            checkBox.VerticalAlignment = VerticalAlignment.Center;
            checkBox.Margin = new Thickness(10, 0, 10, 10);
            grid.Children.Add(checkBox);

            Grid.SetColumn(btn_ok, 0);
            Grid.SetColumn(btn_no, 1);
            btn_ok.Style = Func.GetResource("DockEnterButton", null) as Style;
            btn_no.Style = Func.GetResource("DockCancelButton", null) as Style;

            btn_ok.Content = Func.GetResource("TCoreAPI.DialogWindow.k001", "OK").ToString();
            btn_no.Content = Func.GetResource("TCoreAPI.DialogWindow.k002", "Cancel").ToString();
            btn_ok.HorizontalAlignment = HorizontalAlignment.Right;
            btn_ok.VerticalAlignment = VerticalAlignment.Top;
            btn_no.HorizontalAlignment = HorizontalAlignment.Left;
            btn_no.VerticalAlignment = VerticalAlignment.Top;
            btn_ok.MinWidth = 60;
            btn_no.MinWidth = 60;
            btn_ok.MinHeight = 30;
            btn_no.MinHeight = 30;
            // The negative top margin shifts both buttons 15 units upward within their grid.
            btn_ok.Margin = new Thickness(0, -15, 7, 0);
            btn_no.Margin = new Thickness(7, -15, 0, 0);
            // Makes Enter act as a click on OK.
            btn_ok.IsDefault = true;
            grid_buttons.Children.Add(btn_ok);
            grid_buttons.Children.Add(btn_no);
            btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            btn_no.Click += new RoutedEventHandler(btn_no_Click);

            image_close.MouseLeftButtonUp += new MouseButtonEventHandler(image_close_MouseLeftButtonUp);


            this.Loaded += new RoutedEventHandler(Window1_Loaded);
            this.PreviewKeyDown += new KeyEventHandler(DialogWindow_PreviewKeyDown);
            // Auto-close dialogs keep only OK, and a left click anywhere on the window starts the
            // fade.
            if (auto_close)
            {
                this.MouseLeftButtonDown += new MouseButtonEventHandler(DialogWindow_MouseLeftButtonDown);
                btn_no.Visibility = Visibility.Collapsed;
            }
        }

        private void DialogWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape closes immediately, skipping the fade and leaving DialogResult unset.
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void image_close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                FadeOutWindow();
            }
            catch (Exception _e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, _e.Message + Environment.NewLine + _e.StackTrace);
            }
        }

        private void DialogWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                FadeOutWindow();
            }
            catch (Exception _e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, _e.Message + Environment.NewLine + _e.StackTrace);
            }
        }

        public void StartCloseTimer(int time)
        {
            // Due time is the given milliseconds and the period is 0, so the callback runs once.
            // Resetting disposed lets a later Dispose release this new timer.
            closeTimer = new Timer(new TimerCallback(CloseSelf), null, time, 0);
            disposed = false;
        }

        /// <summary>
        /// Timer callbacks run on a thread-pool thread, so the fade is queued to the window's
        /// Dispatcher; exceptions on either side are logged, not rethrown.
        /// </summary>
        public void CloseSelf(object state)
        {
            try
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    try
                    {
                        FadeOutWindow();
                    }
                    catch (Exception __e)
                    {
                        Func.SystemLogger(Define.LogStatus.ERROR, this, __e.Message + Environment.NewLine + __e.StackTrace);
                    }
                }));
            }
            catch (Exception _e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, null, _e.Message + Environment.NewLine + _e.StackTrace);
            }
        }
        bool disposed = false;
        /// <summary>
        /// Repeated calls do nothing after the first; the only resource released is the close
        /// timer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing && closeTimer != null)
                {
                    closeTimer.Dispose();
                    closeTimer = null;
                }
                
                disposed = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        private void FadeOutWindow()
        {
            try
            {
                // Disposing the timer before fading keeps a pending callback from starting a
                // second fade after a manual close.
                if (closeTimer != null)
                {
                    Dispose();
                }

                // FillBehavior.Stop would snap opacity back to 1, but the Completed handler closes
                // the window at the end of the animation.
                DoubleAnimation anim = new DoubleAnimation
                {
                    From = 1,
                    To = 0,
                    FillBehavior = FillBehavior.Stop,
                    BeginTime = TimeSpan.FromSeconds(0),
                    Duration = new Duration(TimeSpan.FromSeconds(0.1))
                };

                Storyboard sb = new Storyboard();

                Storyboard.SetTarget(anim, this);
                Storyboard.SetTargetProperty(anim, new PropertyPath(Window.OpacityProperty));

                sb.Children.Add(anim);

                sb.Completed += (s, e) =>
                {
                    Close();
                };

                sb.Begin();
            }
            catch (Exception e)
            {
                // If the animation cannot be set up, the window is closed straight away and the
                // error is logged afterwards.
                this.Close();
                Func.SystemLogger(Define.LogStatus.ERROR, null, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Collapses the width of the column of each hidden button so the remaining button takes
        /// the space; for example, autoClose collapses btn_no, so column 1 becomes 0 wide. With
        /// both buttons hidden the whole button grid is collapsed.
        /// </summary>
        private void Window1_Loaded(object sender, RoutedEventArgs e)
        {
            if (btn_ok.Visibility == Visibility.Collapsed)
            {
                grid_buttons.ColumnDefinitions[0].Width = new GridLength(0);
            }
            if (btn_no.Visibility == Visibility.Collapsed)
            {
                grid_buttons.ColumnDefinitions[1].Width = new GridLength(0);
            }
            if (btn_ok.Visibility == Visibility.Collapsed
                && btn_no.Visibility == Visibility.Collapsed)
            {
                grid_buttons.Visibility = Visibility.Collapsed;
            }

            if (auto_close)
            {
                // The timer starts only once the window is loaded, giving the user 3000 ms before
                // the fade.
                StartCloseTimer(3000);
            }
        }
        private void btn_no_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and hands this value back
            // to the caller.
            DialogResult = false;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // Also reached by pressing Enter, since OK is the default button.
            DialogResult = true;
        }
    }
}
