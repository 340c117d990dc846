/*
 * A chart window with a custom template. It wires the template's minimize, maximize and close
 * buttons and its title bar to its own handlers, and it shows the resize grip. Closing only hides
 * the window, so the same instance can be shown again later. Maximizing saves the current size in
 * normalWidth and normalHeight, and restoring reads that size back.
 */
using I4Framework;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;

namespace RenteTo.Charts
{
    public partial class TechChartWindow : Window
    {
        /// <summary>
        /// Size saved just before the window is maximized, which the restore branch applies again.
        /// Both fields stay 0 until the first maximize.
        /// </summary>
        double normalWidth;
        double normalHeight;

        public TechChartWindow()
        {
            InitializeComponent();
            this.Icon = Application.Current.MainWindow.Icon;
            this.Title = Func.GetResource("RenteTo.k1203", "Tech Chart").ToString();
            this.Closing += TechChartWindow_Closing;
        }

        /// <summary>
        /// Cancels the close and hides the window instead, so the window object survives and can be
        /// shown again.
        /// </summary>
        private void TechChartWindow_Closing(object sender, CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        /// <summary>
        /// Template parts are looked up by name, and any missing or differently typed part is
        /// skipped, so a template without them still applies.
        /// </summary>
        public override void OnApplyTemplate()
        {
            var minimizebutton = GetTemplateChild("CommonMinimizeRadialButton") as Button;
            var maximizebutton = GetTemplateChild("CommonMaximizeRadialButton") as Button;
            var closebutton = GetTemplateChild("CommonCloseRadialButton") as Button;
            if (minimizebutton != null)
                minimizebutton.Click += btn_min_Click;
            if (maximizebutton != null)
                maximizebutton.Click += btn_max_Click;
            if (closebutton != null)
                closebutton.Click += btn_close_Click;

            var border = GetTemplateChild("PART_TITLEBAR") as Border;
            if (border != null)
                border.MouseLeftButtonDown += bdr_MouseLeftButtonDown;

            var rg = GetTemplateChild("i4_WindowResizeGrip") as ResizeGrip;
            if (rg != null)
                rg.Visibility = Visibility.Visible;
        }

        private void btn_max_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState == WindowState.Normal)
            {
                normalWidth = this.ActualWidth;
                normalHeight = this.ActualHeight;
                // Uses the screen that holds the application's main window, not this window, and
                // caps the maximized size at that screen's working area, which leaves out the
                // taskbar.
                System.Windows.Forms.Screen currentScreen = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(Application.Current.MainWindow).Handle);
                this.MaxHeight = currentScreen.WorkingArea.Height;
                this.MaxWidth = currentScreen.WorkingArea.Width;
                WindowState = WindowState.Maximized;
                // Width and Height are also set to the caps after the switch to Maximized.
                this.Height = this.MaxHeight;
                this.Width = this.MaxWidth;
            }
            else
            {
                // Applies the size saved by the last maximize. MaxWidth and MaxHeight stay at the
                // screen caps.
                this.Width = normalWidth;
                this.Height = normalHeight;
                WindowState = WindowState.Normal;
            }
        }

        private void btn_min_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Hides the window like the Closing handler does, rather than calling Close.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }
    }
}
