/*
 * Shows a modal dialog that asks for an order quantity for one or two option positions, or shows a
 * message panel instead. The caller first calls SetMode, which stores the dialog type, sets the
 * title and picks which grids are visible. SetItem then reads that stored type to fill the
 * buy/sell labels and symbol names and to work out nLimitQty, the largest quantity OK will accept.
 * SetFont and RecalculateLayout only adjust appearance. When OK passes the check, the entered text
 * is kept in strQty and DialogResult becomes true, so the caller reads strQty after ShowDialog
 * returns true.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Interop;
using I4Framework;

namespace TWOptionCompositeOffset
{
    public partial class ActionWinodw : Window
    {
        /// <summary>
        /// Holds the accepted quantity text. It keeps its initial "0" unless OK succeeds, so it is
        /// meaningful only after ShowDialog returned true.
        /// </summary>
        public string strQty = "0";
        /// <summary>
        /// Error text shown when the entered quantity fails the check. SetItem builds it with
        /// nLimitQty embedded, and it stays empty in message mode or if SetItem never ran.
        /// </summary>
        private string strErrQtyText = "";
        /// <summary>
        /// Set by SetMode and read by SetItem, so SetMode has to be called before SetItem for
        /// SetItem to pick the right branch.
        /// </summary>
        private ActionDialogType DisplayType;

        /// <summary>
        /// Upper bound for the quantity accepted by OK. It stays 0 until SetItem assigns it in one
        /// of the four order modes.
        /// </summary>
        private int nLimitQty = 0;

        /// <summary>
        /// Copying the icon needs Application.Current.MainWindow to exist; if it is null the
        /// constructor throws a NullReferenceException.
        /// </summary>
        public ActionWinodw()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            this.Icon = System.Windows.Application.Current.MainWindow.Icon;

            btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            btn_cancel.Click += new RoutedEventHandler(btn_cancel_click);
        }

        /// <summary>
        /// Hooks the close button and the title bar found in the window template. Each part is
        /// looked up by name and skipped if the template lacks it, so a template without them
        /// leaves the window without close-by-button or drag behaviour.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button btnClose = this.GetTemplateChild("PART_Close") as Button;
            if (btnClose != null)
            {
                btnClose.Click += new RoutedEventHandler(btn_close_Click);
            }

            Border titlebar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (titlebar != null)
            {
                titlebar.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();

        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is valid only while the left mouse button is down, which holds inside this
            // MouseLeftButtonDown handler.
            this.DragMove();
        }

        public void SetFont(double dbFontsize)
        {
            // Applies one size to the window and sets both buttons directly to the same value.
            FontSize = dbFontsize;
			btn_ok.FontSize = dbFontsize;
			btn_cancel.FontSize = dbFontsize;
		}

        public void SetMode(ActionDialogType TypeMode)
        {
            DisplayType = TypeMode;
            // The four order modes show the quantity input and the buttons and differ only in
            // title. Message mode collapses both and shows only the message grid, so no OK or
            // Cancel button is visible there.
            switch (TypeMode)
            {
                case ActionDialogType.ComPositeMode:
                    Title = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k01", null).ToString();
                    ActionGrid.Visibility = Visibility.Visible;
                    MsgGrid.Visibility = Visibility.Collapsed;
                    BtnGrid.Visibility = Visibility.Visible;
                    break;

             case ActionDialogType.ComPositeMode2:
                    Title = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k02", null).ToString();
                    ActionGrid.Visibility = Visibility.Visible;
                    MsgGrid.Visibility = Visibility.Collapsed;
                    BtnGrid.Visibility = Visibility.Visible;
                    break;

                case ActionDialogType.OffsetMode:
                    Title = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k03", null).ToString();
                    ActionGrid.Visibility = Visibility.Visible;
                    MsgGrid.Visibility = Visibility.Collapsed;
                    BtnGrid.Visibility = Visibility.Visible;
                    break;

                case ActionDialogType.OffsetMode2:
                    Title = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k04", null).ToString();
                    ActionGrid.Visibility = Visibility.Visible;
                    MsgGrid.Visibility = Visibility.Collapsed;
                    BtnGrid.Visibility = Visibility.Visible;
                    break;

                case ActionDialogType.MsgMode://自動口數進單訊息
                    Title = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k10", null).ToString();
                    ActionGrid.Visibility = Visibility.Collapsed;
                    MsgGrid.Visibility = Visibility.Visible;
                    BtnGrid.Visibility = Visibility.Collapsed;
                    break;

            }

        }

        public void RecalculateLayout()
        {
            // Deferred to Loaded priority so it runs after layout has measured MainGrid and
            // ActualHeight holds real values. The window only grows: with MainGrid at 300 the
            // target is 350, and it is applied only when the window is currently shorter than
            // that.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new System.Threading.ThreadStart(() =>
            {
                double nHeight = MainGrid.ActualHeight + 50;
                if (this.ActualHeight < nHeight)
                    this.Height = nHeight;
            }));
        }

        /// <summary>
        /// Fills the labels and nLimitQty according to DisplayType. ComPositeMode and OffsetMode
        /// use both positions, ComPositeMode2 reads both legs from pData1 alone, and OffsetMode2
        /// shows one position and hides the second row. In message mode no branch matches and
        /// nothing is set.
        /// </summary>
        public void SetItem(QueryDetailPositionData pData1, QueryDetailPositionData pData2)
        {
            if (DisplayType == ActionDialogType.ComPositeMode)
            {
                this.tbBuySell2.Visibility = Visibility.Visible;
                this.tbSymbolName2.Visibility = Visibility.Visible;

                // The side label depends on which summed quantity is positive, with long checked
                // first. When both are zero, the label keeps whatever text and colour it had
                // before.
                if (pData1.nSumLongQty > 0)
                {
                    this.tbBuySell.Text = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k07", null).ToString();
                    this.tbBuySell.Foreground = Func.GetResource("TWOptionCompositeOffset_FG_Up", null) as SolidColorBrush;
                }
                else if (pData1.nSumShortQty > 0)
                {
                    this.tbBuySell.Text = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k08", null).ToString();
                    this.tbBuySell.Foreground = Func.GetResource("TWOptionCompositeOffset_FG_Down", null) as SolidColorBrush;
                }

                if (pData2.nSumLongQty > 0)
                {
                    this.tbBuySell2.Text = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k07", null).ToString();
                    this.tbBuySell2.Foreground = Func.GetResource("TWOptionCompositeOffset_FG_Up", null) as SolidColorBrush;
                }
                else if (pData2.nSumShortQty > 0)
                {
                    this.tbBuySell2.Text = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k08", null).ToString();
                    this.tbBuySell2.Foreground = Func.GetResource("TWOptionCompositeOffset_FG_Down", null) as SolidColorBrush;
                }

                this.tbSymbolName.Text = pData1.strSymbolName;
                this.tbSymbolName2.Text = pData2.strSymbolName;

                //取兩個商品中可沖銷最小的口數
                nLimitQty = Math.Min(Math.Abs(pData1.nQty), Math.Abs(pData2.nQty));

                // The limit is the smaller absolute quantity of the two positions, so signs do not
                // matter: nQty values of -5 and 3 give 3. The same number goes into the prompt and
                // into the error text that OK shows.
                string proQtyText = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k09", null).ToString()
                                 + nLimitQty.ToString()
                                 + Func.GetResource("TWOptionCompositeOffset_ActionWindow.k09_2", null).ToString();
                this.tbQtyText.Text = proQtyText;

                strErrQtyText = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k11", null).ToString()
                                 + nLimitQty.ToString()
                                 + Func.GetResource("TWOptionCompositeOffset_ActionWindow.k11_2", null).ToString();
            }
            if (DisplayType == ActionDialogType.ComPositeMode2)
            {
                this.tbBuySell2.Visibility = Visibility.Visible;
                this.tbSymbolName2.Visibility = Visibility.Visible;

                // Here both legs come from nSide1 and nSide2 on pData1. The value 1 gives the k07
                // label with the up brush, and any other value gives k08 with the down brush, so
                // each label is always set in this mode.
                if (pData1.nSide1 == 1)
                {
                    this.tbBuySell.Text = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k07", null).ToString();
                    this.tbBuySell.Foreground = Func.GetResource("TWOptionCompositeOffset_FG_Up", null) as SolidColorBrush;
                }
                else
                {
                    this.tbBuySell.Text = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k08", null).ToString();
                    this.tbBuySell.Foreground = Func.GetResource("TWOptionCompositeOffset_FG_Down", null) as SolidColorBrush;
                }

                if (pData1.nSide2 == 1)
                {
                    this.tbBuySell2.Text = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k07", null).ToString();
                    this.tbBuySell2.Foreground = Func.GetResource("TWOptionCompositeOffset_FG_Up", null) as SolidColorBrush;
                }
                else
                {
                    this.tbBuySell2.Text = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k08", null).ToString();
                    this.tbBuySell2.Foreground = Func.GetResource("TWOptionCompositeOffset_FG_Down", null) as SolidColorBrush;
                }

                this.tbSymbolName.Text = pData1.strSymbolName1;
                this.tbSymbolName2.Text = pData1.strSymbolName2;

                //取兩個商品口數
                nLimitQty = Math.Abs(pData1.nQty);

                // The limit here is the absolute quantity of pData1 alone, so nQty -4 gives 4;
                // pData2 is not read in this branch.
                string proQtyText = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k09", null).ToString()
                                 + nLimitQty.ToString()
                                 + Func.GetResource("TWOptionCompositeOffset_ActionWindow.k09_2", null).ToString();
                this.tbQtyText.Text = proQtyText;

                strErrQtyText = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k11", null).ToString()
                                 + nLimitQty.ToString()
                                 + Func.GetResource("TWOptionCompositeOffset_ActionWindow.k11_2", null).ToString();
            }
            // This begins a separate if/else chain, so OffsetMode2 is tested only when the mode is
            // not OffsetMode. The two composite branches above sit in independent ifs.
            if (DisplayType == ActionDialogType.OffsetMode)
            {
                this.tbBuySell2.Visibility = Visibility.Visible;
                this.tbSymbolName2.Visibility = Visibility.Visible;

                if (pData1.nSumLongQty > 0)
                {
                    this.tbBuySell.Text = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k07", null).ToString();
                    this.tbBuySell.Foreground = Func.GetResource("TWOptionCompositeOffset_FG_Up", null) as SolidColorBrush;
                }
                else if (pData1.nSumShortQty > 0)
                {
                    this.tbBuySell.Text = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k08", null).ToString();
                    this.tbBuySell.Foreground = Func.GetResource("TWOptionCompositeOffset_FG_Down", null) as SolidColorBrush;
                }

                if (pData2.nSumLongQty > 0)
                {
                    this.tbBuySell2.Text = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k07", null).ToString();
                    this.tbBuySell2.Foreground = Func.GetResource("TWOptionCompositeOffset_FG_Up", null) as SolidColorBrush;
                }
                else if (pData2.nSumShortQty > 0)
                {
                    this.tbBuySell2.Text = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k08", null).ToString();
                    this.tbBuySell2.Foreground = Func.GetResource("TWOptionCompositeOffset_FG_Down", null) as SolidColorBrush;
                }

                this.tbSymbolName.Text = pData1.strSymbolName;
                this.tbSymbolName2.Text = pData2.strSymbolName;

                //取兩個商品中可沖銷最小的口數
                nLimitQty = Math.Min(Math.Abs(pData1.nQty), Math.Abs(pData2.nQty));

                string proQtyText = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k09", null).ToString()
                                 + nLimitQty.ToString()
                                 + Func.GetResource("TWOptionCompositeOffset_ActionWindow.k09_2", null).ToString();
                this.tbQtyText.Text = proQtyText;

                strErrQtyText = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k11", null).ToString()
                                 + nLimitQty.ToString()
                                 + Func.GetResource("TWOptionCompositeOffset_ActionWindow.k11_2", null).ToString();
            }
            else if (DisplayType == ActionDialogType.OffsetMode2)
            {
                // Only one position is shown in this mode, so the second row is collapsed and the
                // limit comes from pData1 alone.
                this.tbBuySell2.Visibility = Visibility.Collapsed;
                this.tbSymbolName2.Visibility = Visibility.Collapsed;

                if (pData1.nSumLongQty > 0)
                {
                    this.tbBuySell.Text = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k07", null).ToString();
                    this.tbBuySell.Foreground = Func.GetResource("TWOptionCompositeOffset_FG_Up", null) as SolidColorBrush;
                }
                else if (pData1.nSumShortQty > 0)
                {
                    this.tbBuySell.Text = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k08", null).ToString();
                    this.tbBuySell.Foreground = Func.GetResource("TWOptionCompositeOffset_FG_Down", null) as SolidColorBrush;
                }

                this.tbSymbolName.Text = pData1.strSymbolName;

                nLimitQty = Math.Abs(pData1.nQty);

                string proQtyText = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k09", null).ToString()
                                 + nLimitQty.ToString()
                                 + Func.GetResource("TWOptionCompositeOffset_ActionWindow.k09_2", null).ToString();
                this.tbQtyText.Text = proQtyText;

                strErrQtyText = Func.GetResource("TWOptionCompositeOffset_ActionWindow.k11", null).ToString()
                                 + nLimitQty.ToString()
                                 + Func.GetResource("TWOptionCompositeOffset_ActionWindow.k11_2", null).ToString();
            }
        }


        // 確認後動作
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            int nQty;
            // The entry must parse as an int and be no more than nLimitQty, and strQty stores the
            // typed text rather than the parsed number. With a limit of 3, "2" is accepted, while
            // "5" or "abc" opens the error box.
            if (int.TryParse(this.Text_Qty.Text, out nQty) && nQty <= nLimitQty)
            {
                //開始送單
                strQty = this.Text_Qty.Text;
                // Setting DialogResult closes the window and makes ShowDialog return true. It
                // throws InvalidOperationException if the window was opened with Show.
                this.DialogResult = true;
            }
            else
            {
                // On rejection, an owned message window shows strErrQtyText with only a centred OK
                // button. This dialog stays open so the user can enter another quantity.
                DialogWindow d = new DialogWindow(false)
                {
                    Owner = Window.GetWindow(this),
                    txtBlock1 = { Text = strErrQtyText }, 
                    checkBox = { Visibility = Visibility.Collapsed },
                    btn_no = { Visibility = Visibility.Collapsed },
                    btn_ok = { Margin = new Thickness(0, -15, 0, 0), HorizontalAlignment = HorizontalAlignment.Center }
                };
                d.ShowDialog();
            }
        }

        private void btn_cancel_click(object sender, RoutedEventArgs e)
        {
            // Closes the dialog with ShowDialog returning false and leaves strQty unchanged.
            this.DialogResult = false;
        }
    }
}
