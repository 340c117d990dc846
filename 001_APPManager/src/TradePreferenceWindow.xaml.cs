/*
 * Window that hosts the shared trade-preference element held by MainContent and is hidden instead
 * of closed, so the same window and content can be shown again. Closing, the template close button
 * and Escape all end in Hide. The constructor wires the close button and title-bar dragging
 * through an explicit OnApplyTemplate call after any dark style is set.
 */
using I4Framework;
using System;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace APPManager
{
    public partial class TradePreferenceWindow : Window
    {
        /// <summary>
        /// #初始化
        /// </summary>
        public TradePreferenceWindow()
        {
            this.InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);

            if (Prop.MainWindow.IsLoaded) this.Icon = Prop.MainWindow.Icon;

            // The border takes the shared instance from MainContent rather than building its own,
            // so settings shown here are the ones held there.
            this.border.Child = MainContent.tradePreference;

            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }

            // The template parts are looked up now so the close and drag handlers are attached; a
            // part that is not found is skipped by the pattern checks.
            this.OnApplyTemplate();
            this.Closing += new CancelEventHandler(RiskSettingWindow_Closing);
        }

        private void RiskSettingWindow_Closing(object sender, CancelEventArgs e)
        {
            this.Hide();
            // Cancelling keeps this window instance alive for later Show calls.
            e.Cancel = true;//在关闭消息执行完成之前，让窗口只做隐藏动作
        }

        public override void OnApplyTemplate()
        {
            if (this.GetTemplateChild("PART_Close") is Button btnClose)
                btnClose.Click += new RoutedEventHandler(this.btn_close_Click);

            if (this.GetTemplateChild("PART_TITLEBAR") is Border border)
                border.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.bdr_MouseLeftButtonDown);
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws if the left button is no longer pressed; that case is logged
                // instead of crashing.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Debug, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape behaves like the close button and only hides the window.
            if (e.Key == Key.Escape)
            {
                this.Hide();
            }
        }
    }
}
