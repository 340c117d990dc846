using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using I4Framework;

namespace TCoreAPI
{
    /// <summary>
    /// The program's order confirmation: a sub-title, rows of title and value, and confirm/cancel
    /// buttons; ShowDialog answers true when the order is confirmed. A value shown as "Buy" or
    /// "Sell" takes the buy (red) or sell (green) colour; strBtnBS "B"/"S" styles the confirm
    /// button as a buy or sell button.
    /// </summary>
    public class OrderConfirmWindow : Window
    {
        private readonly TextBlock textSubTitle = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(10, 10, 10, 5) };
        private readonly Grid gridData = new Grid { Margin = new Thickness(10, 0, 10, 0) };
        private readonly Button btn_ok = new Button { MinWidth = 80, Margin = new Thickness(5), IsDefault = true };
        private readonly Button btn_cancel = new Button { MinWidth = 80, Margin = new Thickness(5), IsCancel = true };

        public string strBtnBS = "N";

        public double dbBtnFontsize = 0;

        public string SubTitle
        {
            get { return textSubTitle.Text; }
            set { textSubTitle.Text = value; }
        }

        public OrderConfirmWindow()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            gridData.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gridData.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            btn_ok.Content = Func.GetResource("TCoreAPI.DialogWindow.k001", "OK").ToString();
            btn_cancel.Content = Func.GetResource("TCoreAPI.DialogWindow.k002", "Cancel").ToString();
            btn_ok.Click += (sender, e) => DialogResult = true;
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 10, 0, 10) };
            buttons.Children.Add(btn_ok);
            buttons.Children.Add(btn_cancel);
            StackPanel panel = new StackPanel();
            panel.Children.Add(textSubTitle);
            panel.Children.Add(gridData);
            panel.Children.Add(buttons);
            Content = panel;
        }

        /// <summary>One row: the title and its value; the styles name the value's colour ("Buy", "Sell", or "Data" for plain).</summary>
        public void AddData(string title, string data, string titleStyle, string titleBackStyle, string dataStyle, string dataBackStyle)
        {
            int nRow = gridData.RowDefinitions.Count;
            gridData.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            TextBlock textTitle = new TextBlock { Text = title, Margin = new Thickness(0, 2, 15, 2) };
            TextBlock textData = new TextBlock { Text = data, Margin = new Thickness(0, 2, 0, 2) };
            if (dataStyle == "Buy")
                textData.Foreground = Brushes.Red;
            else if (dataStyle == "Sell")
                textData.Foreground = Brushes.Green;
            Grid.SetRow(textTitle, nRow);
            Grid.SetRow(textData, nRow);
            Grid.SetColumn(textData, 1);
            gridData.Children.Add(textTitle);
            gridData.Children.Add(textData);
        }

        /// <summary>The confirm and cancel buttons' captions.</summary>
        public void SetButtonText(string ok, string cancel)
        {
            btn_ok.Content = ok;
            btn_cancel.Content = cancel;
        }

        /// <summary>Applies the button font size and the confirm button's buy/sell style once the rows are in.</summary>
        public void RecalculateLayout()
        {
            if (dbBtnFontsize > 0)
            {
                btn_ok.FontSize = dbBtnFontsize;
                btn_cancel.FontSize = dbBtnFontsize;
            }
            if (strBtnBS == "B")
                btn_ok.Style = Func.GetResource("DockBuyButton") as Style;
            else if (strBtnBS == "S")
                btn_ok.Style = Func.GetResource("DockSellButton") as Style;
        }
    }
}
