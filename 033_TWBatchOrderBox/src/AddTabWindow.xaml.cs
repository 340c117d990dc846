using System.Windows;

namespace TWBatchOrderBox
{
    /// <summary>
    /// 委託匣分頁名稱: asks for a list name (a new one, or strDefaultName to rename); sTabName holds
    /// it after OK.
    /// </summary>
    public partial class AddTabWindow : Window
    {
        public string strDefaultName = "";

        public string sTabName = "";

        public AddTabWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            txtTabName.Text = strDefaultName;
            txtTabName.Focus();
            txtTabName.SelectAll();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // The name becomes the list's INI section, so an empty name is not taken.
            sTabName = txtTabName.Text.Trim();
            if (sTabName == "")
                return;
            DialogResult = true;
        }
    }
}
