using System.Windows;
using I4Framework;

namespace TWConsecutive
{
    /// <summary>
    /// A message with an OK button. Where the "do not show again" box is shown and checked on OK, the
    /// choice is kept (TWConsecutive_HideCloseInfo) and the box starts checked next time, which its
    /// caller reads to skip the message.
    /// </summary>
    public partial class InfoDialog : Window
    {
        public InfoDialog()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            ChkShowNextTime.IsChecked = Func.GetAppCommonProperty("TWConsecutive_HideCloseInfo", "0").ToString() == "1";
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            if (ChkShowNextTime.Visibility == Visibility.Visible && ChkShowNextTime.IsChecked == true)
            {
                Func.SetAppCommonProperty("TWConsecutive_HideCloseInfo", "1");
            }
            DialogResult = true;
        }
    }
}
