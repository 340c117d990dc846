/*
 * Hosts the shared MainContent.page10 content in a window that hides instead of closing. The
 * constructor puts that content into border, applies the dark window style when the dark theme is
 * active, and hooks the template's close button and title bar. A close request, the close button
 * and the Escape handler each hide the window and put page10 back into border, so the same
 * instance can be shown again.
 */
using I4Framework;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager.SystemManager
{
    /// <summary>
    /// TradeAccountGroupWindow.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class TradeAccountGroupWindow : Window
    {
        public TradeAccountGroupWindow()
        {
            InitializeComponent();

            Common.SetRenderModeSoftwareOnly(this);

            if (Prop.MainWindow.IsLoaded)
            {
                Icon = Prop.MainWindow.Icon;
            }

            // The content is a shared page object, not a new one, so any state it holds carries
            // over between showings.
            border.Child = MainContent.page10;

            if (MainContent.AppExtendedResources == "Dark")
            {
                Style = Func.GetResource("BlackWindow") as Style;
            }

            OnApplyTemplate();

            Closing += TradeAccountGroupWindow_Closing;

            IsVisibleChanged += TradeAccountGroupWindow_IsVisibleChanged;
        }

        private void TradeAccountGroupWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            _ = MainContent.page10;
        }

        private void TradeAccountGroupWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Hide();
            border.Child = MainContent.page10;

            // Cancelling keeps the window reusable, because a closed WPF window cannot be shown
            // again.
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            var btnClose = GetTemplateChild("PART_Close") as Button;
            if (btnClose != null)
                btnClose.Click += btn_close_Click;

            var btnTitleBar = GetTemplateChild("PART_TITLEBAR") as Border;
            if (btnTitleBar != null)
                btnTitleBar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            border.Child = MainContent.page10;
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left button is no longer pressed; that error is logged
                // instead of raised.
                DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.STATUS, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Null arguments are fine here because btn_close_Click ignores both.
                btn_close_Click(null, null);
            }
        }
    }
}
