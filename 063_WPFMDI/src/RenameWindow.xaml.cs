using System.Windows;

namespace WPF.MDI
{
    /// <summary>
    /// Asks for a tab's new name: textBox holds it, OK sets DialogResult true (an empty name
    /// restores the tab's own).
    /// </summary>
    public partial class RenameWindow : Window
    {
        public RenameWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            textBox.Focus();
            textBox.SelectAll();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
