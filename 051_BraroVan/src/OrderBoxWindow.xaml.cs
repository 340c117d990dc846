/*
 * Hosts one of three order panels (OrderBox, OrderBoxF2 or BraroVanO2) in a window owned by the
 * application's main window, with its title and cleanup chosen by a type code. The constructor
 * sets the owner, icon, title, font size and start position, and SetType then changes the code.
 * The template's close button clears the matching panel and only hides the window, so the window
 * can be shown again. A real close also clears the panel and then calls
 * MainOrderBoxControl.RemoveWin with an index matching the type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using I4Framework;

namespace BraroVan
{
    public partial class OrderBoxWindow : Window
    {
        /// <summary>
        /// Type code read by the title and both close paths: "F" for OrderBox, "F2" for OrderBoxF2
        /// and "O2" for BraroVanO2. It stays "F" when SetType is never called.
        /// </summary>
        private string Type = "F";

        public OrderBoxWindow()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            Icon = Application.Current.MainWindow.Icon;
            Title = ((object)Func.GetResource("BraroVan.OrderBox.s10", "Order Box")).ToString();
            var fontsize = (double)13;
            // 套用字體顯示方式
            if (Func.GetAppGlobalPermanentData("EnableFontSize", "1", false).ToString() == "1")
            {
                // The setting "1", "2" or "3" picks the small, medium or large size property. Any
                // other value leaves fontsize at 13, so a setting of "4" gives 13.
                var choiceFontSize = Func.GetAppGlobalPermanentData("FontSize", "2", false).ToString();
                if (choiceFontSize == "1")
                {
                    double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString(),
                        out fontsize);
                }
                else if (choiceFontSize == "2")
                {
                    double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString(),
                        out fontsize);
                }
                else if (choiceFontSize == "3")
                {
                    double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString(),
                        out fontsize);
                }
                // Set only when the font-size option is "1". Otherwise FontSize is not changed
                // here.
                FontSize = fontsize;
            }
            Closed += OrderBoxWindow_Closed;
            // When the main window is minimized or hidden, the window opens centered on the
            // screen. The returns only skip the CenterOwner assignment below.
            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
                return;
            }
            if (Application.Current.MainWindow.Visibility == Visibility.Hidden)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen;
                return;
            }
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        /// <summary>
        /// Stores the code for the close paths and sets the matching title. An unknown code is
        /// still stored but keeps the current title, and a later close then neither clears a panel
        /// nor calls RemoveWin.
        /// </summary>
        public void SetType(string type)
        {
            Type = type;
            if (type == "F")
            {
                Title = ((object)Func.GetResource("BraroVan.OrderBox.s10", "Order Box")).ToString();
            }
            else if (type == "F2")
            {
                Title = ((object)Func.GetResource("BraroVan.OrderBox.s28", "SpreadOrder Box")).ToString();
            }
            else if (type == "O2")
            {
                Title = ((object)Func.GetResource("BraroVan.OrderBox.s29", "multiOPT Box")).ToString();
            }
        }

        /// <summary>
        /// Hides the window, as its close button does, so a box in it (015's OrderBox) can close
        /// it after an order and its owner can show it again.
        /// </summary>
        public void WindowClose()
        {
            Hide();
        }

        /// <summary>
        /// Runs on a real close. It clears the panel matching Type, hides the window, and activates
        /// the owner, or the main window if there is no owner and the main window is visible. It
        /// then passes the window to RemoveWin.
        /// </summary>
        private void OrderBoxWindow_Closed(object sender, EventArgs e)
        {
            if (Type == "F")
            {
                var orderBox = Content as OrderBox;
                if (orderBox != null) orderBox.ClearData();
            }
            else if (Type == "F2")
            {
                var orderBoxf2 = Content as OrderBoxF2;
                if (orderBoxf2 != null) orderBoxf2.ClearData();
            }
            else if (Type == "O2")
            {
                var orderBoxo2 = Content as BraroVanO2;
                if (orderBoxo2 != null) orderBoxo2.ClearData();
            }
            Hide();
            if (Owner != null)
            {
                System.Threading.Thread.Sleep(10);
                Owner.Activate();
            }
            else if (Application.Current.MainWindow != null &&
                     Application.Current.MainWindow.Visibility == Visibility.Visible)
            {
                System.Threading.Thread.Sleep(10);
                Application.Current.MainWindow.Activate();
            }
            if (Type == "F")
            {
                // Indexes 0, 1 and 2 go with F, F2 and O2.
                MainOrderBoxControl.RemoveWin(this, 0);
            }
            else if (Type == "F2")
            {
                MainOrderBoxControl.RemoveWin(this, 1);
            }
            else if (Type == "O2")
            {
                MainOrderBoxControl.RemoveWin(this, 2);
            }
        }

        /// <summary>
        /// Wires the template's close button and title bar by part name. A template lacking either
        /// part leaves it unwired, and any exception is logged instead of thrown.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                var tButton = GetTemplateChild("PART_Close") as Button;
                if (tButton != null)
                {
                    tButton.Click += btn_close_Click;
                }
                var tBorder = GetTemplateChild("PART_TITLEBAR") as Border;
                if (tBorder != null)
                {
                    tBorder.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Error, this, new[] {ex.Message + Environment.NewLine + ex.StackTrace});
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets a left press on the title bar part drag the window.
            DragMove();
        }

        /// <summary>
        /// Hides instead of closing, so neither the Closed handler nor RemoveWin runs and the same
        /// window instance can be shown again.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            if (Type == "F")
            {
                var orderBox = Content as OrderBox;
                if (orderBox != null) orderBox.ClearData();
            }
            else if (Type == "F2")
            {
                var orderBoxf2 = Content as OrderBoxF2;
                if (orderBoxf2 != null) orderBoxf2.ClearData();
            }
            else if (Type == "O2")
            {
                var orderBoxo2 = Content as BraroVanO2;
                if (orderBoxo2 != null) orderBoxo2.ClearData();
            }
            if (Owner != null)
            {
                System.Threading.Thread.Sleep(10);
                Owner.Activate();
            }
            else if (Application.Current.MainWindow != null &&
                     Application.Current.MainWindow.Visibility == Visibility.Visible)
            {
                System.Threading.Thread.Sleep(10);
                Application.Current.MainWindow.Activate();
            }
        }
    }
}
