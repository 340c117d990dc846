/*
 * A modal message window whose wording, button captions and OK button style are chosen by an
 * integer type given to the constructor and read from localized resources. The constructor wires
 * the key and click handlers, can hide the button row, and picks where the window opens from the
 * main window's state. Escape, Enter and the two buttons all end the dialog by setting
 * DialogResult, so a caller of ShowDialog reads the user's choice from its return value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace BraroVan
{
    /// <summary>
    /// DialogWindow.xaml 的互動邏輯
    /// </summary>
    public partial class DialogWindow : Window
    {
        /// <summary>
        /// Set once in the constructor; it selects the layout there and is the value both click
        /// handlers switch on.
        /// </summary>
        private int m_type = 0;
        public string ExeFileName = "";
        public string appId = "";
        public string appName = "";
        public string appCate = "";
        public string statusCode = "";
        public string timeStamp = "";
        public string force_update = "0";

        /// <summary>
        /// Types 1 to 5 each choose a layout; any other type leaves the texts and buttons as the
        /// window's markup defines them. For example, type 3 shows one line of text and only an OK
        /// button.
        /// </summary>
        public DialogWindow(int type, bool showButton = true, string appName = "", string param1 = "")
        {
            InitializeComponent();
            m_type = type;
            PreviewKeyDown += new KeyEventHandler(DialogWindow_PreviewKeyDown);
            btn_ok.Click += new RoutedEventHandler(btn_ok_Click);
            btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);

            // With the row collapsed, only Escape, Enter or closing the window can end the dialog.
            if (!showButton)
            {
                this.stackPanel_buttons.Visibility = Visibility.Collapsed;
            }

            // The dialog centers on its owner only when the main window is neither minimized nor
            // hidden, since otherwise there is no visible window to center over.
            if ((Application.Current.MainWindow.WindowState == System.Windows.WindowState.Minimized))
            {
                this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            }
            else if ((Application.Current.MainWindow.Visibility == System.Windows.Visibility.Hidden))
            {
                this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            }
            else
            {
                this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            }

            if (m_type == 1)
            {
                // Collapsing text2 and text3 rather than blanking them also removes the space they
                // would take in the layout.
                text1.Text = I4Framework.Func.GetResource("BraroVan.Dialogwindow.k03", "").ToString();
                text2.Visibility = Visibility.Collapsed;
                text3.Visibility = Visibility.Collapsed;
                // Type 1 reads its button captions from the Order keys, while every other type
                // reads them from the BraroVan keys.
                btn_ok.Content = I4Framework.Func.GetResource("Order.Dialogwindow.k01", "").ToString();
                btn_cancel.Content = I4Framework.Func.GetResource("Order.Dialogwindow.k02", "").ToString();
                // The style is looked up with a null fallback and cast, so the OK button gets the
                // red style in types 1, 2, 4 and 5; type 3 keeps the default style.
                btn_ok.Style = (Style)I4Framework.Func.GetResource("RedButton", null);
            }
            else if (m_type == 2)
            {
                text1.Text = I4Framework.Func.GetResource("BraroVan.Dialogwindow.k04", "").ToString();
                text2.Text = I4Framework.Func.GetResource("BraroVan.Dialogwindow.k05", "").ToString();
                text3.Text = I4Framework.Func.GetResource("BraroVan.Dialogwindow.k06", "").ToString();
                btn_ok.Content = I4Framework.Func.GetResource("BraroVan.Dialogwindow.k01", "").ToString();
                btn_cancel.Content = I4Framework.Func.GetResource("BraroVan.Dialogwindow.k02", "").ToString();
                btn_ok.Style = (Style)I4Framework.Func.GetResource("RedButton", null);

            }
            else if (m_type == 3)
            {
                // This is the only lookup with a non-empty fallback, so type 3 still shows
                // readable text if the key is missing.
                text1.Text = I4Framework.Func.GetResource("BraroVan.Dialogwindow.k07", "Change Price/Quantity Fail").ToString();
                text2.Visibility = Visibility.Collapsed;
                text3.Visibility = Visibility.Collapsed;
                btn_ok.Content = I4Framework.Func.GetResource("BraroVan.Dialogwindow.k01", "").ToString();
                // With Cancel hidden, this notice can only be acknowledged with OK, Enter or
                // Escape.
                btn_cancel.Visibility = Visibility.Collapsed;
                
            }
            else if (m_type == 4)
            {
                text1.Text = I4Framework.Func.GetResource("BraroVan.Dialogwindow.k09", "").ToString();
                text2.Text = I4Framework.Func.GetResource("BraroVan.Dialogwindow.k10", "").ToString();
                text3.Text = I4Framework.Func.GetResource("BraroVan.Dialogwindow.k11", "").ToString();
                btn_ok.Content = I4Framework.Func.GetResource("BraroVan.Dialogwindow.k01", "").ToString();
                btn_cancel.Content = I4Framework.Func.GetResource("BraroVan.Dialogwindow.k02", "").ToString();
                btn_ok.Style = (Style)I4Framework.Func.GetResource("RedButton", null);
            }
            else if (m_type == 5)
            {
                // Type 5 is a one-line notice like type 3, but with the red OK style.
                text1.Text = I4Framework.Func.GetResource("BraroVan.Dialogwindow.k12", "").ToString();
                btn_ok.Content = I4Framework.Func.GetResource("BraroVan.Dialogwindow.k01", "").ToString();
                btn_ok.Style = (Style)I4Framework.Func.GetResource("RedButton", null);
                text2.Visibility = Visibility.Collapsed;
                text3.Visibility = Visibility.Collapsed;
                btn_cancel.Visibility = Visibility.Collapsed;
            }

        }

        /// <summary>
        /// PreviewKeyDown reaches the window before the focused control, so Escape and Enter work
        /// whichever control has focus; setting DialogResult closes a window shown with ShowDialog.
        /// </summary>
        private void DialogWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            //esc = cancel
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                DialogResult = false;
            }
            //enter = OK
            else if (e.Key == System.Windows.Input.Key.Return)
            {
                DialogResult = true;
            }	//END if
        }


        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Only the default case exists, so every type closes with false.
            switch (m_type)
            {
                default:
                    DialogResult = false;
                    break;
            }//END switch

        }



        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // Only the default case exists, so every type closes with true.
            switch (m_type)
            {
                default:
                    DialogResult = true;
                    break;
            }//END switch

        }

    }
}
