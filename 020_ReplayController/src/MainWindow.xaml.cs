using System.Collections.Generic;
using System.Windows;
using GarviRex;
using TCoreAPI;

namespace ReplayController
{
    /// <summary>
    /// The program's start window: connects the quote client that SelectProductWindow reads the
    /// PORTFOLIO classifications from, and keeps the picked products ("category,group,product")
    /// in list_param, which each new SelectProductWindow starts with checked.
    /// </summary>
    public partial class MainWindow : Window
    {
        public static LormeLinAPIEx QuoteAPI;
        public static List<string> list_param = new List<string>();

        public MainWindow()
        {
            InitializeComponent();
            QuoteAPI = new LormeLinAPIEx();
            Quote.Connect(QuoteAPI);
        }

        private void btn_select_Click(object sender, RoutedEventArgs e)
        {
            // Closing the picker hides it, which ends ShowDialog; owned, it closes with this window.
            SelectProductWindow window = new SelectProductWindow { Owner = this };
            window.ShowDialog();
            list_param = new List<string>(window.list_select);
            list_product.ItemsSource = list_param;
        }
    }
}
