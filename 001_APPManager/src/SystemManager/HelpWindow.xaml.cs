/*
 * Shows help inside a window that reuses the shared page6 content. Closing only hides the window,
 * so the same instance and its content can be shown again. The close button, Escape and the
 * title-bar drag are wired to the template parts when the template is applied.
 */
using System;
using System.Windows;
using System.Windows.Input;
using I4Framework;
using static I4Framework.Define;

namespace APPManager.SystemManager
{
    /// <summary>
    /// HelpWindow.xaml 的互動邏輯
    /// </summary>
    public partial class HelpWindow : System.Windows.Window
    {
        public HelpWindow()
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);

            // The main window's icon is copied only if that window has already loaded; otherwise
            // the window keeps its own icon.
            if (Prop.MainWindow.IsLoaded)
                Icon = Prop.MainWindow.Icon;

            // A WPF element can have only one parent: page6 is taken from the host that holds it
            // (the settings pages show it too) each time this window shows.
            border.Child = PageHostWindow.TakePage(MainContent.page6);
            IsVisibleChanged += (s, e) => { if (IsVisible) border.Child = PageHostWindow.TakePage(MainContent.page6); };

            if (MainContent.AppExtendedResources == "Dark")
                this.Style = Func.GetResource("BlackWindow", null) as Style;

            // The null checks in the override make a missing PART_Close or PART_TITLEBAR harmless.
            // This includes the case where the template has not been applied yet.
            this.OnApplyTemplate();
            this.Closing += new System.ComponentModel.CancelEventHandler(HelpWindow_Closing);
        }

        /// <summary>
        /// Cancelling the close and hiding instead keeps the window object reusable. It is never
        /// disposed by the user closing it.
        /// </summary>
        void HelpWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            System.Windows.Controls.Button btn = this.GetTemplateChild("PART_Close") as System.Windows.Controls.Button;
            if (btn != null)
            {
                btn.Click += new System.Windows.RoutedEventHandler(this.btn_close_Click);
            }

            // Find the PART_TITLEBAR and subscribe to its pressed event. This allows the user to move the window.
            System.Windows.Controls.Border titleBar = this.GetTemplateChild("PART_TITLEBAR") as System.Windows.Controls.Border;
            if (titleBar != null)
            {
                titleBar.MouseLeftButtonDown += new MouseButtonEventHandler(this.bdr_MouseLeftButtonDown);
            }
        }

        private void btn_close_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// DragMove can throw, for example if the mouse button is no longer pressed. The exception
        /// is logged instead of ending the app.
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Escape goes through the same path as the close button, which hides the window.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btn_close_Click(null, null);
            }
        }
    }
}
