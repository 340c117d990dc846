/*
 * Code-behind for a modal dialog that asks for a child window name, prefilled from a localized
 * resource plus an optional number, and reports the choice through DialogResult. The OK and Cancel
 * buttons, the Escape key and the template's PART_Close button all end by setting DialogResult.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace WidgetsContainer.Views
{
    /// <summary>
    /// AddNewWindow.xaml 的互動邏輯
    /// </summary>
    public partial class AddNewWindow : Window
    {
        public AddNewWindow(int count)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;

            if (I4Framework.Func.GetAppCommonProperty("AppExtendedResources", "").ToString() == "Dark")
            {
                this.Style = I4Framework.Func.GetResource("BlackWindow") as Style;
            }

   
            // Called explicitly so that PART_Close gets hooked if the template is already applied.
            // GetTemplateChild returns null otherwise, and OnApplyTemplate checks for that.
            OnApplyTemplate();
            // With count 3 and the fallback text, the name becomes "Child Window3"; a count of
            // zero or below adds no suffix.
            if (count > 0)
            {
                textBox_name.Text = I4Framework.Func.GetResource("WidgetsContainer.AddChildWindow.ChildName", "Child Window").ToString() + count.ToString();
            }
            else
            {
                textBox_name.Text = I4Framework.Func.GetResource("WidgetsContainer.AddChildWindow.ChildName", "Child Window").ToString();
            }

            this.KeyDown += AddNewWindow_KeyDown;
        }

        private void AddNewWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                btn_cancel_Click(btn_cancel, null);
            }
        }

        public override void OnApplyTemplate()
        {
            Button btnClose = GetTemplateChild("PART_Close") as Button;
            if (btnClose != null)
            {
                btnClose.Click += btn_cancel_Click;
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and hands the value back
            // to the caller.
            this.DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void textBox_name_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only an empty name disables OK; a name made only of whitespace is accepted.
            if (string.IsNullOrEmpty(textBox_name.Text))
            {
                btn_ok.IsEnabled = false;
            }
            else
            {
                btn_ok.IsEnabled = true;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            textBox_name.Focus();
        }
    }
}
