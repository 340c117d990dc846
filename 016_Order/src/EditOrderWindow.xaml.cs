/*
 * Shows a dialog for changing the quantity, limit price or stop/touch price of an existing order
 * described by a ReportData. The constructor copies the report's values into an EditOrderData that
 * is bound as DataContext, picks a quantity step, derives a price tick from instrument info, and
 * shows or hides fields by order type. The spin handlers move prices by that tick in trade format;
 * the edit button compares edited values with the report to choose a replace type and passes them
 * to the static ChangeOrderPriceVolume. That method builds a NOPReplaceOrder, sends it through
 * ToggleButtons.TradeAPI, logs it and shows an error dialog when the call returns a negative code.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using Xceed.Wpf.Toolkit;
using I4Framework;
using TCoreAPI;
using TCTradeWrapperAPILib;

namespace Order
{
    public partial class EditOrderWindow : Window
    {
        /// <summary>
        /// Order being edited, set once in the constructor; the spin and edit handlers read its
        /// Symbol, ReportID and original prices and quantity from here.
        /// </summary>
        private ReportData report = null;
        private EditOrderData editData = new EditOrderData(); //宣告一個自訂類別Class供綁定元件的資料來源

        /// <summary>
        /// Price tick in display units, shared by both price spinners; it stays 0 when no tick size
        /// parses, and a 0 tick makes every spin do nothing.
        /// </summary>
        private decimal m_priceInterval = 0;

        public EditOrderWindow(ReportData rd)
        {
            // Must run before any named control such as intUpDown_qty is touched below.
            InitializeComponent();

            this.KeyDown += new KeyEventHandler(EditOrderWindow_KeyDown);

            // Binding Source
            this.DataContext = editData;


            this.Icon = Prop.MainWindow.Icon;


            report = rd; //由父視窗(下單管理)新建中帶入委託單報告實體物件

            if (report != null)
            {
                // 將EditOrderData綁上UI顯示
                editData.StrikePrice = report.StrikePrice;
                editData.Contract = report.Product;
                editData.OrderType = report.OrderType;
                editData.OrderTypeString = report.OrderTypeString;
                editData.TimeInForce = report.TimeInForce;
                editData.TimeInForceString = report.TimeInForceString;
                editData.StopPrice = report.StopPrice;
                editData.Price = report.OrderPrice;
                // The starting quantity is LeavesQty; btn_edit_Click later subtracts the edited
                // quantity from this same report value.
                editData.Qty = report.LeavesQty;

                // For "TC.S." symbols the step becomes 100 only when the current quantity is at
                // least 100; otherwise Increment copies whatever Minimum the markup set. For
                // example, a quantity of 300 gives a minimum and increment of 100, while a
                // quantity of 50 keeps the markup's minimum as the step.
                if (report.Symbol.StartsWith("TC.S."))
                {
                    if (editData.Qty >= 100)
                        intUpDown_qty.Minimum = 100;
                    intUpDown_qty.Increment = intUpDown_qty.Minimum;
                }
                else
                {
                    // Other symbols step by 1, which also makes intUpDown_qty_ValueChanged return
                    // without rounding.
                    intUpDown_qty.Minimum = 1;
                    intUpDown_qty.Increment = intUpDown_qty.Minimum;
                }
                

                // Market orders have no price to edit, so both the spinner and its text box are
                // disabled.
                if (editData.OrderType == (int)EnumOrderType.Market)
                {
                    // 市價單不須修改價格
                    buttonSpinner_price.IsEnabled = false;
                    text_price.IsEnabled = false;
                }

                // The strike price row is shown only when the report carries a non-empty strike
                // price.
                if (editData.StrikePrice == "")
                {
                    title_strikeprice.Visibility = Visibility.Hidden;
                    text_strikeprice.Visibility = Visibility.Hidden;
                }
                else
                {
                    title_strikeprice.Visibility = Visibility.Visible;
                    text_strikeprice.Visibility = Visibility.Visible;
                }


                //取得商品的跳動點
                if (report.SymbolA == "" && report.SymbolB == "")
                {
                    // 單腳
                    Util.InstrumentInfo info = Util.GetInstrumentInfo(report.Symbol);
                    string tickSize = info.TickSize;
                    // A failed parse leaves m_priceInterval at 0, which disables both price
                    // spinners.
                    decimal.TryParse(tickSize, out m_priceInterval);
                }
                else
                {
                    // 複式
                    string tickSizeA = "";
                    string tickSizeB = "";
                    // Spread orders look up each leg's tick only when that leg's symbol is
                    // non-empty; a missing leg keeps its tick text empty, which parses to 0.
                    if (report.SymbolA != "")
                    {
                        tickSizeA = Util.GetInstrumentInfo(report.SymbolA).TickSize;
                    }

                    if(report.SymbolB != "")
                    {
                        tickSizeB = Util.GetInstrumentInfo(report.SymbolB).TickSize;
                    }

                    decimal decimalTickSizeA = 0;
                    decimal decimalTickSizeB = 0;
                    decimal.TryParse(tickSizeA, out decimalTickSizeA);
                    decimal.TryParse(tickSizeB, out decimalTickSizeB);
                    // Uses the smaller positive leg tick: legs of 0.5 and 0.25 give 0.25; if only
                    // one leg parses to a positive value, that one is used; if neither does,
                    // m_priceInterval stays 0.
                    if (decimalTickSizeA > 0 && decimalTickSizeB > 0)
                        m_priceInterval = Math.Min(decimalTickSizeA, decimalTickSizeB);
                    else if (decimalTickSizeA > 0)
                        m_priceInterval = decimalTickSizeA;
                    else if (decimalTickSizeB > 0)
                        m_priceInterval = decimalTickSizeB;
                }
                

                // The trigger-price row appears for Stop, StopLimit, MIT and LIT orders; its label
                // reads "Stop Price" for the stop types and "Touch Price" for MIT and LIT.
                if (report.OrderType == (int)EnumOrderType.Stop || report.OrderType == (int)EnumOrderType.StopLimit || report.OrderType == (int)EnumOrderType.MIT || report.OrderType == (int)EnumOrderType.LIT)
                {
                    title_stopPrice.Visibility = Visibility.Visible;
                    buttonSpinner_stopPrice.Visibility = Visibility.Visible;

                    if (report.OrderType == (int)EnumOrderType.Stop || report.OrderType == (int)EnumOrderType.StopLimit)
                    {
                        title_stopPrice.Text = Func.GetResource("EditOrder.k10", "Stop Price").ToString();
                    }
                    else
                    {
                        title_stopPrice.Text = Func.GetResource("EditOrder.k11", "Touch Price").ToString();
                    }
                }
                else
                {
                    title_stopPrice.Visibility = Visibility.Hidden;
                    buttonSpinner_stopPrice.Visibility = Visibility.Hidden;
                }

                // The limit-price row appears only for Limit, StopLimit and LIT orders, so Market,
                // Stop and MIT orders hide it.
                if (report.OrderType == (int)EnumOrderType.Limit || report.OrderType == (int)EnumOrderType.StopLimit || report.OrderType == (int)EnumOrderType.LIT)
                {
                    title_price.Visibility = Visibility.Visible;
                    buttonSpinner_price.Visibility = Visibility.Visible;
                }
                else
                {
                    title_price.Visibility = Visibility.Hidden;
                    buttonSpinner_price.Visibility = Visibility.Hidden;
                }
            }

            intUpDown_qty.ValueChanged += new RoutedPropertyChangedEventHandler<object>(intUpDown_qty_ValueChanged);
            btn_edit.Click += new RoutedEventHandler(btn_edit_Click); //edit (改價改量)
            btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click); //cancel
            buttonSpinner_price.Spin += new EventHandler<Xceed.Wpf.Toolkit.SpinEventArgs>(buttonSpinner_price_Spin);
            buttonSpinner_stopPrice.Spin += new EventHandler<Xceed.Wpf.Toolkit.SpinEventArgs>(buttonSpinner_stopPrice_Spin);


            // The dark theme swaps in the BlackWindow style and shows the separator line.
            if (Common.AppExtendedResources == "Dark") //暗色系主題
            {
                System.Windows.Style st = Func.GetResource("BlackWindow", null) as System.Windows.Style;
                this.Style = st;
                line.Visibility = Visibility.Visible; //分隔線
            }
        }

        private void EditOrderWindow_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Escape closes the dialog without sending anything; any exception is logged.
                if (e.Key == Key.Escape)
                {
                    Close();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        // 調整委託量事件
        // 下限數量 = 100
        // 調整方式則每次加100
        private void intUpDown_qty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // A step of 1 accepts every integer, so nothing needs rounding.
            if (intUpDown_qty.Increment == 1)
                return;

            // Setting Value below raises ValueChanged again, so the handler detaches first;
            // because the try block catches every exception, the reattach at the end always runs.
            intUpDown_qty.ValueChanged -= intUpDown_qty_ValueChanged; // 避免進入遞回

            try
            {
                // A null Value makes this cast throw; the catch logs it and the value is left as
                // is.
                int value = (int)intUpDown_qty.Value;
                // Rounds to the nearest multiple of the step, with halves going up, and never goes
                // below one step. With a step of 100: 250 gives 2.5, rounded to 3, so 300; 149
                // gives 1.49, rounded to 1, so 100; 30 rounds to 0 and is raised to 100.
                double div = 1.0 * value / (int)intUpDown_qty.Increment;
                div = Math.Round(div, 0, MidpointRounding.AwayFromZero);
                int mod = (int)div * (int)intUpDown_qty.Increment;
                if (mod <= (int)intUpDown_qty.Increment)
                    mod = (int)intUpDown_qty.Increment;
                intUpDown_qty.Value = mod;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            intUpDown_qty.ValueChanged += intUpDown_qty_ValueChanged;
        }

        private void buttonSpinner_stopPrice_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                // Up steps by +1 tick and down by -1.
                int direction = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    direction = 1;
                }
                else
                {
                    direction = -1;
                }

                // With no tick size known, the spinner leaves the stop price unchanged.
                if (m_priceInterval == 0)
                {
                    return;
                }

                if (m_priceInterval > 0)
                {
                    try
                    {
                        // The displayed stop price is converted to the integer trade format. The
                        // tick is multiplied by 10,000,000,000 and added or subtracted, then the
                        // result is converted back to display text. A tick of 0.25 moves the trade
                        // value by 2,500,000,000 per click.
                        long price = Util.ConvertToTrade(report.Symbol, editData.StopPrice);
                        long tmp = (long)(m_priceInterval * 10000000000);
                        price = price + direction * tmp;
                        string strPrice = Util.ConvertToDisplay(report.Symbol, price);

                        editData.StopPrice = strPrice;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Works like the stop-price spinner but reads and writes editData.Price.
        /// </summary>
        private void buttonSpinner_price_Spin(object sender, SpinEventArgs e)
        {
            try
            {
                int direction = 0;
                if (e.Direction == Xceed.Wpf.Toolkit.SpinDirection.Increase)
                {
                    direction = 1;
                }
                else
                {
                    direction = -1;
                }

                if (m_priceInterval == 0)
                {
                    return;
                }

                if (m_priceInterval > 0)
                {
                    try
                    {
                        long price = Util.ConvertToTrade(report.Symbol, editData.Price);
                        long tmp = (long)(m_priceInterval * 10000000000);
                        price = price + direction * tmp;
                        string strPrice = Util.ConvertToDisplay(report.Symbol, price);

                        editData.Price = strPrice;
                    }
                    catch (Exception ex)
                    {
                        Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        // 可以修改, 成功後利用改單的callback設定單價和量
        private void btn_edit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stays -1 when nothing changed; in that case no replace request is sent, but the
                // window still closes.
                int ReplaceExecType = -1;
                // Remaining quantity minus the edited quantity, for example 5 remaining edited to
                // 3 gives 2; this difference is the qty passed on for quantity changes.
                int changeQty = report.LeavesQty - editData.Qty;
                long changePrice = 0;
                long changeStopPrice = 0;

                // Prices are compared as the text held in the report and in editData, so spinner
                // output is checked against the report's original text.
                switch (report.OrderType)
                {
                    case (int)EnumOrderType.Market://市價單
                        // A market order can only change quantity.
                        if (report.LeavesQty != editData.Qty)
                            ReplaceExecType = (int)EnumReplaceType.ByQty;
                        break;
                    case (int)EnumOrderType.Limit://限價單
                        // The new price is converted even when only the quantity changed;
                        // ChangeOrderPriceVolume ignores it for ByQty.
                        changePrice = Util.ConvertToTrade(report.Symbol, editData.Price);
                        if (report.OrderPrice != editData.Price && report.LeavesQty != editData.Qty)
                            ReplaceExecType = (int)EnumReplaceType.ByQtyAndPrice;
                        else if (report.LeavesQty != editData.Qty)
                            ReplaceExecType = (int)EnumReplaceType.ByQty;
                        else if (report.OrderPrice != editData.Price)
                            ReplaceExecType = (int)EnumReplaceType.ByPrice;
                        break;
                    // For Stop and MIT orders a trigger-price change counts as ByPrice, and the
                    // new value travels in changeStopPrice while changePrice stays 0.
                    case (int)EnumOrderType.Stop://停損單
                    case (int)EnumOrderType.MIT:
                        changeStopPrice = Util.ConvertToTrade(report.Symbol, editData.StopPrice);
                        if (report.StopPrice != editData.StopPrice && report.LeavesQty != editData.Qty)
                            ReplaceExecType = (int)EnumReplaceType.ByQtyAndPrice;
                        else if (report.LeavesQty != editData.Qty)
                            ReplaceExecType = (int)EnumReplaceType.ByQty;
                        else if (report.StopPrice != editData.StopPrice)
                            ReplaceExecType = (int)EnumReplaceType.ByPrice;
                        break;
                    // For StopLimit and LIT orders a change to either the limit price or the
                    // trigger price counts as a price change.
                    case (int)EnumOrderType.StopLimit://停損限價單
                    case (int)EnumOrderType.LIT:
                        changePrice = Util.ConvertToTrade(report.Symbol, editData.Price);
                        changeStopPrice = Util.ConvertToTrade(report.Symbol, editData.StopPrice);
                        if ((report.OrderPrice != editData.Price || report.StopPrice != editData.StopPrice) && report.LeavesQty != editData.Qty)
                            ReplaceExecType = (int)EnumReplaceType.ByQtyAndPrice;
                        else if (report.LeavesQty != editData.Qty)
                            ReplaceExecType = (int)EnumReplaceType.ByQty;
                        else if (report.OrderPrice != editData.Price || report.StopPrice != editData.StopPrice)
                            ReplaceExecType = (int)EnumReplaceType.ByPrice;
                        break;
                }

                // The request goes out only when some change was detected; the window closes
                // afterwards either way, unless an exception skips to the catch.
                if(ReplaceExecType >= 0) ChangeOrderPriceVolume(ReplaceExecType, report.ReportID, changeQty, changePrice, changeStopPrice);
                this.Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 修改委託 
        /// price / stop_price = 交易格式的新價格
        /// </summary>
        public static void ChangeOrderPriceVolume(int ReplaceExecType, string report_id, int qty, long price, long stop_price)
        {
            try
            {
                // 呼叫TCore API
                NOPReplaceOrder info = new NOPReplaceOrder();
                // The replace type and report ID are always set; which other fields are filled
                // depends on the type.
                info.ReplaceExecType = ReplaceExecType;
                info.ReportID = report_id;

                // 依照是否要改量來設定參數
                if (ReplaceExecType == (int)EnumReplaceType.ByQty || ReplaceExecType == (int)EnumReplaceType.ByQtyAndPrice)
                {
                    // The quantity field is filled only for ByQty and ByQtyAndPrice requests.
                    info.OrderQty = qty;
                }

                // 依照是否要改價來設定參數
                if (ReplaceExecType == (int)EnumReplaceType.ByPrice || ReplaceExecType == (int)EnumReplaceType.ByQtyAndPrice)
                {
                    // The limit price is filled only for ByPrice and ByQtyAndPrice requests.
                    info.Price = price;
                }

                // The stop price is filled whenever it is non-zero, whatever the replace type;
                // zero means the field is left unset.
                if (stop_price != 0)
                    info.StopPrice = stop_price;

                // A negative return code means the replace call failed; the request is logged
                // first, so both successful and failed calls appear in the log.
                int ret = ToggleButtons.TradeAPI.ReplaceOrder(info);

                Func.SystemLogger(Define.LogStatus.INFO, System.Windows.Application.Current, "[ChangeOrderPriceVolume] ReportID=" + info.ReportID + " ReplaceExecType=" + info.ReplaceExecType + " OrderQty=" + info.OrderQty + " Price=" + info.Price + " StopPrice=" + info.StopPrice);

                if (ret < 0)
                {
                    // The error code is turned into message text by the same helper used for
                    // new-order errors.
                    string err = TCoreAPI.Util.GetNewOrderErrorMsg(ret);
                    Func.SystemLogger(Define.LogStatus.INFO, System.Windows.Application.Current, "ReplaceOrder error message = " + err + " ReportID = " + info.ReportID);

                    // Shows the error in a modal dialog owned by the main window, with the No
                    // button hidden and OK moved to the edge, so OK is the only choice.
                    TCoreAPI.DialogWindow win = new TCoreAPI.DialogWindow(false); //是否有取消
                    win.Owner = System.Windows.Application.Current.MainWindow;
                    win.txtBlock1.Text = err;
                    win.btn_no.Visibility = Visibility.Hidden;
                    win.btn_ok.Margin = new System.Windows.Thickness(0);
                    win.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, System.Windows.Application.Current, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Hooks the close button and the draggable title bar when the applied template provides
        /// those named parts; a template without them leaves both unhooked.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button btnClose = this.GetTemplateChild("PART_Close") as Button;
                if (btnClose != null)
                    btnClose.Click += new RoutedEventHandler(btn_close_Click);

                Border bdrTitlebar = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (bdrTitlebar != null)
                    bdrTitlebar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.FAIL, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be moved by dragging its custom title bar.
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void textBox_qty_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Typed text is rejected unless the check accepts it as positive-integer input.
            e.Handled = !Common.IsTextAllowed_PosInt(e.Text);
        }

        private void textBox_price_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Price boxes accept only text that passes the positive-number check.
            e.Handled = !Common.IsTextAllowed_PosNum(e.Text);
        }

        /// <summary>
        /// Blocks copy, cut and paste, so text can only come in through typed input, which the
        /// PreviewTextInput filters check.
        /// </summary>
        private void textBox_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Command == ApplicationCommands.Copy
                || e.Command == ApplicationCommands.Cut
                || e.Command == ApplicationCommands.Paste)
                e.Handled = true;
        }
    }
}
