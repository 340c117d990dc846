/*
 * Dialog window whose OK button sets DialogResult to true and whose cancel and template close
 * buttons set it to false. In WPF this closes a window opened with ShowDialog and becomes that
 * call's return value.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit;

namespace WPF.MDI
{
    /// <summary>
    /// ColorPickerWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ColorPickerWindow : Window
    {
        public ColorPickerWindow()
        {
            InitializeComponent();
            // The template may not be applied yet, so this call can find nothing to wire.
            OnApplyTemplate();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        public override void OnApplyTemplate()
        {
            // Looks up the close button named PART_Close in the window template; if the part is
            // missing, the cast yields null and no handler is attached.
            var button = GetTemplateChild("PART_Close") as Button;
            if (button != null)
            {
                button.Click += Btn_close_Click;
            }
        }

        private void Btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
