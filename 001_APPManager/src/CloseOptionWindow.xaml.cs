/*
 * Modal dialog offering to hide or close the application, with a do-not-show-again checkbox. OK or
 * Enter returns true and Cancel or Escape returns false, leaving callers to read the radio buttons
 * and checkbox themselves.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;

namespace APPManager
{
    /// <summary>
    /// CloseOptionWindow.xaml 的互動邏輯
    /// </summary>
    public partial class CloseOptionWindow : Window
    {
        public CloseOptionWindow()
        {
            InitializeComponent();
            Common.SetRenderModeSoftwareOnly(this);
            btn_ok.Click += btn_ok_Click;
            btn_cancel.Click += btn_cancel_Click;
            // The close option's label replaces the [SystemName] placeholder with the login window
            // title; an empty resource yields an empty label.
            radioBtn_close.Content = Func.GetResource("APPM.k4002", "").ToString().Replace(@"[SystemName]", Common.login_window_title);
            // Outside the Dark theme the title area switches to a different style and the option
            // texts are set to black to match it.
            if(MainContent.AppExtendedResources != "Dark")
            {
                PART_Title.Style = Func.GetResource("DialogWindowGrid_2", null) as System.Windows.Style;
                radioBtn_hide.Foreground = System.Windows.Media.Brushes.Black;
                radioBtn_close.Foreground = System.Windows.Media.Brushes.Black;
                checkBox_doNotShowAgain.Foreground = System.Windows.Media.Brushes.Black;
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        /// <summary>
        /// Keys other than Escape and Return leave the dialog open.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
            }
            else if (e.Key == Key.Return)
            {
                DialogResult = true;
            }
        }
    }
}
