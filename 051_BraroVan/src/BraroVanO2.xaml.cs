using System;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using TCoreAPI;
using static I4Framework.Define;

namespace BraroVan
{
    /// <summary>
    /// 選擇權複式單: a two-leg option order box, shown by MainOrderBoxControl.ShowOrderBoxOPT2 in an
    /// OrderBoxWindow ("O2"). Each leg has its side and option symbol; price, quantity, order type
    /// and time in force are the order's. The order goes out as one futures/options order with
    /// both legs (SymbolA/SymbolB, Side1/Side2).
    /// </summary>
    public partial class BraroVanO2 : UserControl
    {
        /// <summary>The trade client orders go through; MainOrderBoxControl hands it in.</summary>
        public TCTradeWrapperAPILib.CTCTradeAPIEx TradeAPI;

        // "BrokerID-Account" of the account chosen in the selector
        private string m_strAccMask = "";

        public BraroVanO2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Fills the box. Type 102 brings both legs (symbol, side, month, strike, call/put "1"/"2");
        /// type 0 only the option group, the legs being entered in the box. The account
        /// ("BrokerID-Account") is chosen when given.
        /// </summary>
        public void SetData(int type, string group, string account, string symbolName,
            string symbol1, string symbol2, int side1, int side2, string month1, string month2,
            string strike1, string strike2, string callPut1, string callPut2, int qty, string price)
        {
            if (!string.IsNullOrEmpty(account))
            {
                AccountSelector.SetAccount(account);
            }
            Text_Group.Text = (group + " " + symbolName).Trim();
            Text_Symbol1.Text = symbol1;
            Text_Symbol2.Text = symbol2;
            ComboSide1.SelectedIndex = side1 == 2 ? 1 : 0;
            ComboSide2.SelectedIndex = side2 == 1 ? 0 : 1;
            Text_Leg1.Text = LegText(month1, strike1, callPut1);
            Text_Leg2.Text = LegText(month2, strike2, callPut2);
            Text_Qty.Text = (qty > 0 ? qty : 1).ToString();
            Text_Price.Text = price;
        }

        /// <summary>Empties the legs and the price when the window closes.</summary>
        public void ClearData()
        {
            SetData(0, "", "", "", "", "", 1, 2, "", "", "", "", "", "", 1, "");
        }

        /// <summary>"202703 23000 C": the leg's month, strike and call/put ("1" call, "2" put).</summary>
        public static string LegText(string month, string strike, string callPut)
        {
            string cp = callPut == "1" ? "C" : callPut == "2" ? "P" : callPut;
            return string.Join(" ", new[] { month, strike, cp }).Trim();
        }

        /// <summary>
        /// The two-leg symbol of two option symbols, in the form the core gives two-leg contracts
        /// ("TC.F2.TWF.MXF.202406^MXF.202407"): "TC.O2." + leg 1 without "TC.O." + "^" + leg 2
        /// without "TC.O." and its exchange. "" unless both are option symbols of one exchange.
        /// </summary>
        public static string ComboSymbol(string symbol1, string symbol2)
        {
            string[] leg1 = (symbol1 ?? "").Split('.');
            string[] leg2 = (symbol2 ?? "").Split('.');
            if (leg1.Length < 4 || leg2.Length < 4 || leg1[0] != "TC" || leg1[1] != "O" || leg2[0] != "TC" || leg2[1] != "O" || leg1[2] != leg2[2])
                return "";
            return "TC.O2." + string.Join(".", leg1, 2, leg1.Length - 2) + "^" + string.Join(".", leg2, 3, leg2.Length - 3);
        }

        private void AccountSelector_OnAccountChanged(string AccMask)
        {
            m_strAccMask = AccMask ?? "";
        }

        private void ButtonOrder_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string symbol1 = Text_Symbol1.Text.Trim();
                string symbol2 = Text_Symbol2.Text.Trim();
                string symbol = ComboSymbol(symbol1, symbol2);
                int side1 = Convert.ToInt32((ComboSide1.SelectedItem as ComboBoxItem).Tag);
                int side2 = Convert.ToInt32((ComboSide2.SelectedItem as ComboBoxItem).Tag);
                int orderType = Convert.ToInt32((ComboOrderType.SelectedItem as ComboBoxItem).Tag);
                int timeInForce = Convert.ToInt32((ComboTimeInForce.SelectedItem as ComboBoxItem).Tag);
                int qty;
                int.TryParse(Text_Qty.Text, out qty);
                decimal price;
                int dash = m_strAccMask.IndexOf('-');
                // As in the other boxes, an order without account, legs or quantity is not sent.
                if (TradeAPI == null || dash < 0 || symbol == "" || qty <= 0)
                    return;
                if (orderType == (int)Defines.OrderType.Limit && !decimal.TryParse(Text_Price.Text, out price))
                {
                    ShowMessage(Func.GetResource("BraroVan.OrderBox.m08", "價格錯誤").ToString());
                    return;
                }

                if (!Common.CKStatus.bDisableWindow)
                {
                    OrderConfirmWindow win = new OrderConfirmWindow();
                    win.Owner = Window.GetWindow(this);
                    win.SubTitle = Func.GetResource("BraroVan.OrderBox.s11", "Confirm Order").ToString();
                    win.AddData(Func.GetResource("BraroVan.OrderBox.s12.1", "Contract1").ToString(), symbol1, "Header", "Header", "Data", "Data");
                    win.AddData(Func.GetResource("BraroVan.OrderBox.s12.2", "Contract2").ToString(), symbol2, "Header", "Header", "Data", "Data");
                    win.AddData(Func.GetResource("BraroVan.OrderBox.s13", "Account").ToString(), m_strAccMask.Substring(dash + 1), "Header", "Header", "Data", "Data");
                    win.AddData(Func.GetResource("BraroVan.OrderBox.s16.1", "BuySell1").ToString(), (ComboSide1.SelectedItem as ComboBoxItem).Content.ToString(), "Header", "Header", side1 == 1 ? "Buy" : "Sell", "Data");
                    win.AddData(Func.GetResource("BraroVan.OrderBox.s16.2", "BuySell2").ToString(), (ComboSide2.SelectedItem as ComboBoxItem).Content.ToString(), "Header", "Header", side2 == 1 ? "Buy" : "Sell", "Data");
                    win.AddData(Func.GetResource("BraroVan.OrderBox.s18", "Type").ToString(), (ComboOrderType.SelectedItem as ComboBoxItem).Content + " / " + (ComboTimeInForce.SelectedItem as ComboBoxItem).Content, "Header", "Header", "Data", "Data");
                    win.AddData(Func.GetResource("BraroVan.OrderBox.s19", "Price").ToString(), orderType == (int)Defines.OrderType.Limit ? Text_Price.Text : "", "Header", "Header", "Data", "Data");
                    win.AddData(Func.GetResource("BraroVan.OrderBox.s21", "Qty").ToString(), qty.ToString(), "Header", "Header", "Data", "Data");
                    win.RecalculateLayout();
                    if (win.ShowDialog() != true)
                        return;
                }

                TCTradeWrapperAPILib.NOPFutOpt order = new TCTradeWrapperAPILib.NOPFutOpt();
                order.BrokerID = m_strAccMask.Substring(0, dash);
                order.Account = m_strAccMask.Substring(dash + 1);
                order.Symbol = symbol;
                order.SymbolA = symbol1;
                order.SymbolB = symbol2;
                order.Side = side1;
                order.Side1 = side1;
                order.Side2 = side2;
                order.OrderQty = qty;
                order.OrderType = orderType;
                order.TimeInForce = timeInForce;
                order.PositionEffect = (int)Defines.PositionEffect.Auto;
                order.Price = orderType == (int)Defines.OrderType.Limit ? Util.ConvertToTrade(symbol1, Text_Price.Text).ToString() : "0";
                order.UserKey1 = Member.MemberID;
                order.UserKey3 = "BraroVanO2";
                int ret = TWTradeController.TWTradeController.NewOrder2(TradeAPI, TWTradeController.SendOrderType.SO_FREE, order, "");
                Func.SystemLogger(LogStatus.Info, this, "[BraroVanO2] NewOrder2 " + symbol + " " + side1 + "/" + side2 + " " + qty + "@" + order.Price + " ret=" + ret);
                if (ret < 0)
                {
                    ShowMessage(Util.GetNewOrderErrorMsg(ret));
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void ShowMessage(string message)
        {
            TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
            dialog.Owner = Window.GetWindow(this);
            dialog.txtBlock1.Text = message;
            dialog.btn_no.Visibility = Visibility.Collapsed;
            dialog.ShowDialog();
        }
    }
}
