/*
 * Modal yes/no dialog: OK or Return sets DialogResult true, Cancel or Escape false, which closes a
 * window shown with ShowDialog and returns that value to its caller.
 */
using System.Windows;
using System.Windows.Input;

namespace WidgetsContainer
{
    /// <summary>
    /// CloseOptionWindow.xaml 的互動邏輯
    /// </summary>
    public partial class CloseOptionWindow : Window
    {
        public CloseOptionWindow()
        {
            this.InitializeComponent();
            btn_ok.Click += btn_ok_Click;
            btn_cancel.Click += btn_cancel_Click;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        /// <summary>
        /// Keys mirror the buttons; any other key leaves the dialog open.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.DialogResult = false;
            }
            else if (e.Key == Key.Return)
            {
                this.DialogResult = true;
            }
        }
    }
}
