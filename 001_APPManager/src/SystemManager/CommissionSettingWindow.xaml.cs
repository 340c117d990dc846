/*
 * Provides a reusable WPF window that shows the commission settings element owned by MainContent.
 * The constructor sets software rendering, copies the main window's icon once that window has
 * loaded, hosts the shared element, and picks the dark style when the app theme is "Dark".
 * Closing, the close button and Escape all hide the window instead of destroying it, so the same
 * instance and its hosted content can be shown again.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager.SystemManager
{
    /// <summary>
    /// CommissionSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class CommissionSettingWindow : Window
    {
        public CommissionSettingWindow()
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);

            if (Prop.MainWindow.IsLoaded)
            {
                this.Icon = Prop.MainWindow.Icon;
            }
            // 將 MainContent 中的手續費設定內容放到這個視窗 (MainContent 中的內容不會被刪除)
            this.border.Child = MainContent.commissionSetting;
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }
            // Called directly after the style change, with null checks below, because template
            // parts may not exist yet.
            this.OnApplyTemplate();
            this.Closing += new System.ComponentModel.CancelEventHandler(this.RiskSettingWindow_Closing);
        }

        private void RiskSettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            // Cancelling the close keeps the window object alive for reuse after Hide.
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            Button button = base.GetTemplateChild("PART_Close") as Button;
            if (button != null)
            {
                button.Click += new RoutedEventHandler(this.btn_close_Click);
            }
            Border border = base.GetTemplateChild("PART_TITLEBAR") as Border;
            if (border != null)
            {
                border.MouseLeftButtonDown += new MouseButtonEventHandler(this.bdr_MouseLeftButtonDown);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws when the left button is no longer pressed, so the failure is logged
            // instead of crashing the window.
            try
            {
                base.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, new string[]
                {
            ex.Message + Environment.NewLine + ex.StackTrace
                });
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Hide();
            }
        }

        /// <summary>
        /// 重新整理透過 data binding 的 UI 元件
        /// </summary>
        public void Reload()
        {
        }

    }
}
