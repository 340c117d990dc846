/*
 * Runs a settings window that is hidden rather than closed, so the same instance can be shown
 * again. The constructor picks the dark style when the app theme is "Dark" and then calls
 * OnApplyTemplate, which looks up the template's close button and title bar. Those two parts are
 * wired to hide the window and to drag it. The Closing handler, the close button and the Escape
 * key all end in Hide, never in a real close.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using Xceed.Wpf.Toolkit;
using TCoreAPILib;
using TCMemberLoginAPILib;

namespace APPManager
{
    /// <summary>
    /// SlicedSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class SlicedSettingWindow : Window
    {
        public SlicedSettingWindow()
        {
            InitializeComponent();
            // Takes the main window's icon only once that window is loaded.
            Common.SetRenderModeSoftwareOnly(this);
            if (Prop.MainWindow.IsLoaded)
            {
                this.Icon = Prop.MainWindow.Icon;
            }
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
            // Called by hand after the Style may have changed, so the handlers below get attached
            // to the parts of the template now in use.
            this.OnApplyTemplate();
            this.Closing += SlicedSettingWindow_Closing;
        }

        private void SlicedSettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close and hiding instead keeps this instance alive, so callers can
            // show it again later.
            this.Hide();
            e.Cancel = true;
        }

        /// <summary>
        /// 建立Window control template時，需重新Overrides OnApplyTemplate()
        /// 如不這麼做, 當Style中有定義TemplateBinding的控制項時, 會因為找不到而無法Binding
        /// </summary>
        public override void OnApplyTemplate()
        {
            // GetTemplateChild returns null when no template with these part names is applied, so
            // each hook is skipped in that case.
            Button pCloseBtn = this.GetTemplateChild("PART_Close") as Button;
            if (pCloseBtn != null)
            {
                pCloseBtn.Click += btn_close_Click;
            }

            Border pMoveBdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (pMoveBdr != null)
            {
                pMoveBdr.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Move form while left button grid
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException unless the left mouse button is down.
                // Any exception is logged, so a failed drag leaves the window where it is.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.INIT, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Escape hides the window the same way the close button does.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Hide();
            }
        }
    }
}
