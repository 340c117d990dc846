/*
 * Dialog for editing five quantity values. The constructor wires the buttons and, only when the
 * EnableFontSize setting is "1", applies a configured font size to the window and its controls. OK
 * joins the five text boxes with "|", broadcasts the result and stores it as a common property.
 * Cancel and the templated close button only close the window, and the templated title bar lets
 * the user drag it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;
using static I4Framework.Define;

namespace TWFlashOrderStop

{
    /// <summary>
    /// QtySettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class QtySettingWindow : Window
    {
        private string DockTraderFontsizeString = "11";
        private int DockTraderFontsizeInt = 11;
        private string EnableFontSize = "0";

        public QtySettingWindow()
        {
            InitializeComponent();

            // Borrows the main window's icon, so Application.Current.MainWindow must exist when
            // this dialog is constructed.
            this.Icon = System.Windows.Application.Current.MainWindow.Icon;

            btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            btn_no.Click += new RoutedEventHandler(btn_no_Click);

            
            try
            {
                // Read with a default of "0", so the font size is changed only when the setting
                // explicitly holds "1".
                EnableFontSize = (String)Func.GetAppGlobalPermanentData("EnableFontSize", "0", false);

                DockTraderFontsizeString = "11";

                if (EnableFontSize == "1")
                {
                    // Values "1", "2" and "3" select the Small, Medium and Large keys with
                    // defaults 11, 13 and 15; any other value reads the Large key but with a
                    // default of 11.
                    String FontSize = (String)Func.GetAppGlobalPermanentData("FontSize", "1", false);
                    if (FontSize == "1")
                    {
                        DockTraderFontsizeString = Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString();
                    }
                    else if (FontSize == "2")
                    {
                        DockTraderFontsizeString = Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString();
                    }
                    else if (FontSize == "3")
                    {
                        DockTraderFontsizeString = Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString();
                    }
                    else
                    {
                        DockTraderFontsizeString = Func.GetAppCommonProperty("DockTrader.FontSize.Large", "11").ToString();
                    }

                    // A failed parse sets the value to 0, which the next check turns into 11; for
                    // example, "abc" gives 0 and then 11.
                    int.TryParse(DockTraderFontsizeString, out DockTraderFontsizeInt);
                    if (DockTraderFontsizeInt <= 0)
                    {
                        DockTraderFontsizeInt = 11;
                    }

                    // Each named control is assigned the size explicitly, alongside the window
                    // itself.
                    this.FontSize = DockTraderFontsizeInt;
                    btn_ok.FontSize = DockTraderFontsizeInt;
                    btn_no.FontSize = DockTraderFontsizeInt;
                    qty1.FontSize = DockTraderFontsizeInt;
                    qty2.FontSize = DockTraderFontsizeInt;
                    qty3.FontSize = DockTraderFontsizeInt;
                    qty4.FontSize = DockTraderFontsizeInt;
                    qty5.FontSize = DockTraderFontsizeInt;

                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        
        }

        void btn_no_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // For example, entries 1, 2, 5, 10 and 20 give "1|2|5|10|20"; empty boxes leave
                // empty segments, such as "1||5||".
                String value = qty1.Text + "|" + qty2.Text + "|" + qty3.Text + "|" + qty4.Text + "|" + qty5.Text;
                // The message is sent before the value is persisted. If either step throws, the
                // error is logged and the window still closes.
                I4Framework.Func.SendMessage(this, MessageType.DATA, value, "TWFlashOrderStop.QtySettingWindow.Changed");

                I4Framework.Func.SetAppCommonProperty("TWFlashOrderStop_QtySetting", value, false);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            this.Close();
        }

        /// <summary>
        /// Both template parts are optional; when one is absent from the template, its handler is
        /// simply not attached.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button btn = GetTemplateChild("PART_Close") as Button;

            if (btn != null)
            {
                btn.Click += new RoutedEventHandler(btn_no_Click);
            }


            Border bdr;

            bdr = GetTemplateChild("PART_TITLEBAR") as Border;

            if (bdr != null)
            {
                bdr.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }
        }
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, which holds here because it runs only from
            // MouseLeftButtonDown.
            this.DragMove(); 
        }

    }
}
