/*
 * Subscribes the order box's instrument and its underlying to quote data through TCoreAPI.Quote,
 * logging each request and its return value, and drives an expiry warning made of two message
 * panels inside a shared grid. ShowAlertMsg fills in the end date, a message chosen by symbol
 * prefix and the days left. Each hide method collapses one panel and collapses the grid only when
 * the other panel is already collapsed. The static fields are shared by every OrderBox instance.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TCoreAPI;
using Xceed.Wpf.Toolkit;

namespace NewOrderBox
{
    public partial class OrderBox : System.Windows.Controls.UserControl
    {
        public static int combobox_slice_selectindex = 0; // combobox selection
        private static int m_tick = 0;
        public static int diff_servertime = 0;
        public static string server_date = "";
        /// <summary>
        /// The file name is appended with no separator, so AppRootPath must already end with one.
        /// </summary>
        public static string user_setting_file = I4Framework.Prop.AppRootPath + "UserSetting.ini";
        private static Dictionary<string, int> BreakRefMultiple = new Dictionary<string, int>();
        private static Dictionary<string, decimal> BreakRefPercent = new Dictionary<string, decimal>();
        private static Dictionary<string, List<decimal>> TASPriceLimit = new Dictionary<string, List<decimal>>();
        public static int capacity = 512;

        private void SubSymbol()
        {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.WARN, this, "SubSymbol:" + this.orderData.Symbol);
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.WARN, this, "SubGreeks:" + this.orderData.Symbol);
            // The return strings are only logged, so a failed symbol subscription does not stop
            // the Greeks request that follows.
            string retSubSymbol = TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, this.orderData.Symbol);
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.WARN, this, "SubSymbol ret=" + retSubSymbol);
            string retSubGreeks = TCoreAPI.Quote.SubGreeks(QuoteAPI, this.orderData.Symbol, "");
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.WARN, this, "SubGreeks ret=" + retSubGreeks);
        }

        private void SubSymbolUnderlying()
        {
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.WARN, this, "SubSymbolUnderlying:" + this.symbol_underlying);
            string retSubSymbol = TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, this.symbol_underlying);
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.WARN, this, "SubSymbol Underlying ret=" + retSubSymbol);
        }

        private void ShowAlertMsg()
        {
            this.grid_msg.Visibility = Visibility.Visible;
            this.stackPanel_msg1.Visibility = Visibility.Visible;

            this.text_endDate.Text = this.m_end_date;

            // Only the "TC.F." and "TC.O." prefixes set the message; for any other symbol,
            // text_context keeps whatever text it already had.
            if (this.m_symbol.StartsWith("TC.F."))
            {
                this.text_context.Text = I4Framework.Func.GetResource("NewOrderBox.k67", "期货合约临近到期日").ToString();
            }
            else if (this.m_symbol.StartsWith("TC.O."))
            {
                this.text_context.Text = I4Framework.Func.GetResource("NewOrderBox.k39", "期权合约临近到期日").ToString();  
            }


            // With m_left_day 3 this gives "(3" followed directly by the resource text and ")",
            // with no space added between them.
            this.text_leftday.Text = "(" + this.m_left_day + I4Framework.Func.GetResource("NewOrderBox.k40", "day to end").ToString() +")";
            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.WARN, this, "m_left_day <= mIn_left_day Symbol = " + this.orderData.Symbol + " EndDate = " + this.text_leftday.Text);
        }

        private void HideStackPanelMsg1()
        {
            // The other panel is checked before this one is collapsed, so the grid disappears only
            // once both panels are hidden; if msg2 is still visible, only msg1 goes.
            if (this.stackPanel_msg2.Visibility == Visibility.Collapsed)
            {
                this.grid_msg.Visibility = Visibility.Collapsed;
            }
            this.stackPanel_msg1.Visibility = Visibility.Collapsed;
        }

        private void HideStackPanelMsg2()
        {
            // Mirrors HideStackPanelMsg1 with the roles of the two panels swapped.
            if (this.stackPanel_msg1.Visibility == Visibility.Collapsed)
            {
                this.grid_msg.Visibility = Visibility.Collapsed;
            }
            this.stackPanel_msg2.Visibility = Visibility.Collapsed;
        }
    }
}
