/*
 * Window that hosts the shared MainContent.spreadStraetgySetting control in its border and hides
 * rather than closes, so that one control and its loaded state outlive each showing. The dark
 * style is chosen from MainContent.AppExtendedResources, and OnApplyTemplate wires the template's
 * close button and title bar.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace APPManager.SystemManager
{
    public partial class SpreadStrategySettingWindow : Window
    {
        public SpreadStrategySettingWindow()
        {
            InitializeComponent();

            Common.SetRenderModeSoftwareOnly(this);

            // Copies the icon only once the main window has loaded.
            if (Prop.MainWindow.IsLoaded)
            {
                this.Icon = Prop.MainWindow.Icon;
            }

            //======对每一个windows，我们只给它固定一个容器，当要切换所显示的内容时，只改child的内容
            border.Child = MainContent.spreadStraetgySetting;
            if (MainContent.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
            // Called right after the style is set, so the close button and title bar of the
            // applied template get their handlers.
            OnApplyTemplate();

            this.Closing += new System.ComponentModel.CancelEventHandler(this.SpreadStrategySettingWindow_Closing);


            this.Title = Func.GetResource("SpreadStrategySetting.WindowTitle", "价差策略设定").ToString();
        }

        private void SpreadStrategySettingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            // Cancelling the close keeps the window object reusable for later showings.
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            Button btn_Close = this.GetTemplateChild("PART_Close") as Button;
            // Template parts may be absent, in which case no handler is attached.
            if (btn_Close != null)
            {
                btn_Close.Click += new RoutedEventHandler(this.btn_close_Click);
            }

            Border titleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (titleBar != null)
            {
                titleBar.MouseLeftButtonDown += new MouseButtonEventHandler(this.bdr_MouseLeftButtonDown);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is not pressed; the error is logged instead
                // of propagating.
                this.DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.LOG_STATUS_ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Hide();
            }
        }

        public void Reload()
        {
        }
    }
}
