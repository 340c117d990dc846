/*
 * Window that closes itself when its button raises Button_Click.
 */
using System.Windows;

namespace TWFlashOrderStop
{
    public partial class TechROD : Window
    {
        public TechROD()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
