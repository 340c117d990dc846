/*
 * A settings dialog for sending orders. Init copies the caller's current values into the text
 * boxes and price radio buttons. The confirm button parses them back into public fields and closes
 * with a true DialogResult, and the caller reads those fields afterwards.
 */
using System.Windows;
using System.Windows.Controls;
using BraroVan.Defines;

namespace BraroVan
{
    /// <summary>
    /// SpecialSettingWIndow.xaml 的互動邏輯
    /// </summary>
    public partial class SpecialSettingWindow : Window
    {
        public int nOrderCountSingle = 5;
        public int nMutliThread;
        public int nOrderCountMutli;
        public int nInterval = 1000;
        public int nRepeat = 5;
        public int nPriceType;

        public SpecialSettingWindow()
        {
            InitializeComponent();
            // Setting the main window as owner keeps this dialog above it and closes it along with
            // the main window.
            this.Owner = Application.Current.MainWindow;
        }

        public void Init(int singleCount,int mutliCount, int interval, int repeat,int pricetype)
        {
            this.tbOrderTimes.Text = singleCount.ToString();
            this.tbOrderTimes2.Text = mutliCount.ToString();
            this.tbInterval.Text = interval.ToString();
            this.tbRepeat.Text = repeat.ToString();
            // A price type other than 0, 1 or 2 leaves every radio button in its initial state.
            if(pricetype == 0)
            {
                Radio_Price.IsChecked = true;
            }
            else if(pricetype == 1)
            {
                Radio_BuyPrice.IsChecked = true;
            }
            else if (pricetype == 2)
            {
                Radio_SellPrice.IsChecked = true;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // An empty or non-numeric field is rejected before anything is stored: the window
            // stays open.
            int count1, count2, interval, repeat;
            if (!int.TryParse(this.tbOrderTimes.Text, out count1) || !int.TryParse(this.tbOrderTimes2.Text, out count2)
                || !int.TryParse(this.tbInterval.Text, out interval) || !int.TryParse(this.tbRepeat.Text, out repeat))
                return;
            // Both counts positive gives mode 0 and stores both. Only the second positive gives
            // mode 2: count1 = 0, count2 = 3 stores 3 and keeps nOrderCountSingle at its prior
            // value, 5 by default. Any other case gives mode 1 and stores count1 even when it is
            // zero or negative.
            if(count1 > 0 && count2 > 0)
            {
                this.nMutliThread = 0;
                nOrderCountSingle = count1;
                nOrderCountMutli = count2;
            }
            else if(count2 > 0)
            {
                this.nMutliThread = 2;
                nOrderCountMutli = count2;
            }
            else
            {
                this.nMutliThread = 1;
                nOrderCountSingle = count1;
            }
            

            this.nInterval = interval;
            this.nRepeat = repeat;

            // If no radio button is checked, nPriceType keeps its previous value.
            if(Radio_Price.IsChecked == true)
            {
                nPriceType = 0;
            }
            else if (Radio_BuyPrice.IsChecked == true)
            {
                nPriceType = 1;
            }
            else if (Radio_SellPrice.IsChecked == true)
            {
                nPriceType = 2;
            }

            // Setting DialogResult closes a window opened with ShowDialog and makes that call
            // return true.
            this.DialogResult = true;
        }
    }
}
