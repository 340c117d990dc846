/*
 * Shows a modal message or confirmation window whose text, button captions and button layout are
 * chosen by an integer type code passed to the constructor. The constructor loads the localized
 * strings through Func.GetResource and hides the text lines and buttons that type does not use.
 * The Loaded handler then collapses the grid column of any hidden button, so the remaining button
 * takes its space. OK and Cancel report their choice back to the caller through DialogResult.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Order
{
    /// <summary>
    /// DialogWindow.xaml 的互動邏輯
    /// </summary>
    public partial class DialogWindow : Window
    {
        /// <summary>
        /// Type code from the constructor: 1 and 2 ask for confirmation with both buttons, while 3
        /// to 13 show a single notice with only OK; any other value leaves the window as the markup
        /// defines it.
        /// </summary>
        int m_type = 0;


        public string ExeFileName = "";
        public string appId = "";
        public string appName = "";
        public string appCate = "";
        public string statusCode = "";
        public string timeStamp = "";
        public string force_update = "0";

        /// <summary>
        /// 初始化對話窗口
        /// </summary>
        /// <param name="type">對話內容類型</param>
        /// <param name="showButton">是否顯示按鈕</param>
        public DialogWindow(int type, bool showButton = true, string appName = "", string param1 = "")
        {
            // Must run before the following lines, because the named elements such as btn_ok and
            // grid_buttons are only created by InitializeComponent.
            InitializeComponent();
            m_type = type;
            // Loaded is handled rather than fixing the columns here, so the column layout reflects
            // any button visibility the caller changes between construction and showing.
            this.Loaded += DialogWindow_Loaded;
            btn_ok.Click += btn_ok_Click;
            btn_cancel.Click += btn_cancel_Click;

            // Collapsing the whole button row hides both buttons, so the user can only close the
            // window by other means and DialogResult stays unset.
            if (!showButton)
            {
                grid_buttons.Visibility = Visibility.Collapsed;
            }

            // A minimized or hidden main window is not a useful anchor, so in those two cases the
            // dialog is centered on the screen instead.
            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            }
            else if (Application.Current.MainWindow.Visibility == Visibility.Hidden)
            {
                this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            }
            else
            {
                // CenterOwner positions relative to the Owner window, which this constructor does
                // not assign; the caller sets it before showing.
                this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
            }

            // Each branch pulls strings by resource key, and the second argument is the fallback
            // when the key is missing; types 1 and 2 fall back to empty strings.
            if (m_type == 1)
            {
                text1.Text = Func.GetResource("OrderManager.DialogWindow.k03", "").ToString();
                text2.Visibility = Visibility.Collapsed;
                text3.Visibility = Visibility.Collapsed;

                btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01", "").ToString();
                btn_cancel.Content = Func.GetResource("OrderManager.DialogWindow.k02", "").ToString();
                // The red button style marks OK as the button that confirms the action, used only
                // for the two confirmation types.
                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare", null);
            }
            else if (m_type == 2)
            {
                text1.Text = Func.GetResource("OrderManager.DialogWindow.k04", "").ToString();
                // Type 2 is the only case that fills and keeps all three text lines visible.
                text2.Text = Func.GetResource("OrderManager.DialogWindow.k05", "").ToString();
                text3.Text = Func.GetResource("OrderManager.DialogWindow.k06", "").ToString();

                btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01", "").ToString();
                btn_cancel.Content = Func.GetResource("OrderManager.DialogWindow.k02", "").ToString();
                btn_ok.Style = (Style)Func.GetResource("RedButtonSquare", null);
            }
            else if (m_type == 3)
            {
                text1.Text = Func.GetResource("OrderManager.DialogWindow.k07", "Change Price/Quantity Fail").ToString();
                text2.Visibility = Visibility.Collapsed;
                text3.Visibility = Visibility.Collapsed;

                btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01", "").ToString();
                // Hiding Cancel here leads the Loaded handler to zero column 1 and remove the OK
                // margin.
                btn_cancel.Visibility = Visibility.Collapsed;
            }
            else if (m_type == 4)
            {
                text1.Text = Func.GetResource("OrderManager.DialogWindow.k08", "Margin Query Fail").ToString();
                text2.Visibility = Visibility.Collapsed;
                text3.Visibility = Visibility.Collapsed;

                btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01", "").ToString();
                btn_cancel.Visibility = Visibility.Collapsed;
            }
            else if (m_type == 5)
            {
                text1.Text = Func.GetResource("OrderManager.DialogWindow.k09", "Position Query Fail").ToString();
                text2.Visibility = Visibility.Collapsed;
                text3.Visibility = Visibility.Collapsed;

                btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01", "").ToString();
                btn_cancel.Visibility = Visibility.Collapsed;
            }
            else if (m_type == 6)
            {
                // Type 6 sets no message text, so text1 keeps whatever the markup or the caller
                // gives it.
                text2.Visibility = Visibility.Collapsed;
                text3.Visibility = Visibility.Collapsed;

                btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01", "").ToString();
                btn_cancel.Visibility = Visibility.Collapsed;
            }
            else if (m_type == 7)
            {
                text1.Text = Func.GetResource("OrderManager.DialogWindow.k10", "Margin Query Timeout").ToString();
                text2.Visibility = Visibility.Collapsed;
                text3.Visibility = Visibility.Collapsed;

                btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01", "").ToString();
                btn_cancel.Visibility = Visibility.Collapsed;
            }
            else if (m_type == 8)
            {
                text1.Text = Func.GetResource("OrderManager.DialogWindow.k11", "Position Query Timeout").ToString();
                text2.Visibility = Visibility.Collapsed;
                text3.Visibility = Visibility.Collapsed;

                btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01", "").ToString();
                btn_cancel.Visibility = Visibility.Collapsed;
            }
            else if (m_type == 9)
            {
                text1.Text = Func.GetResource("OrderManager.DialogWindow.k12", "Short side cannot exercise").ToString();
                text2.Visibility = Visibility.Collapsed;
                text3.Visibility = Visibility.Collapsed;

                btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01", "").ToString();
                btn_cancel.Visibility = Visibility.Collapsed;
            }
            else if (m_type == 10)
            {
                text1.Text = Func.GetResource("OrderManager.DialogWindow.k13", "Long avaliable qty is not enough").ToString();
                text2.Visibility = Visibility.Collapsed;
                text3.Visibility = Visibility.Collapsed;

                btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01", "").ToString();
                btn_cancel.Visibility = Visibility.Collapsed;
            }
            else if (m_type == 11)
            {
                text1.Text = Func.GetResource("OrderManager.DialogWindow.k14", "Closed Position Query Timeout").ToString();
                text2.Visibility = Visibility.Collapsed;
                text3.Visibility = Visibility.Collapsed;

                btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01", "").ToString();
                btn_cancel.Visibility = Visibility.Collapsed;
            }
            else if (m_type == 12)
            {
                text1.Text = Func.GetResource("OrderManager.DialogWindow.k15", "Closed Position Query Fail").ToString();
                text2.Visibility = Visibility.Collapsed;
                text3.Visibility = Visibility.Collapsed;

                btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01", "").ToString();
                btn_cancel.Visibility = Visibility.Collapsed;
            }
            else if (m_type == 13)
            {
                text1.Text = Func.GetResource("OrderManager.DialogWindow.k16", "Closed Position Query Not Supported").ToString();
                text2.Visibility = Visibility.Collapsed;
                text3.Visibility = Visibility.Collapsed;

                btn_ok.Content = Func.GetResource("OrderManager.DialogWindow.k01", "").ToString();
                btn_cancel.Visibility = Visibility.Collapsed;
            }
        }

        void DialogWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Only the button visibility is checked here; collapsing grid_buttons through
            // showButton leaves both buttons Visible, so nothing changes in that case.
            if (btn_ok.Visibility != Visibility.Visible || btn_cancel.Visibility != Visibility.Visible)
            {
                // Because this is an else-if chain, when both buttons are hidden only column 0 is
                // zeroed and column 1 keeps its width.
                if (btn_ok.Visibility != Visibility.Visible)
                {
                    // A zero GridLength is a fixed zero width, so the column takes no space even
                    // if its definition was star-sized.
                    grid_buttons.ColumnDefinitions[0].Width = new GridLength(0);
                }
                else if (btn_cancel.Visibility != Visibility.Visible)
                {
                    grid_buttons.ColumnDefinitions[1].Width = new GridLength(0);
                    // With Cancel gone, dropping the OK margin lets it fill its column without the
                    // gap that separated it from Cancel.
                    btn_ok.Margin = new Thickness(0);
                }
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // When the window is shown with ShowDialog, setting DialogResult closes it and
            // ShowDialog returns false to the caller.
            this.DialogResult = false;
        }
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            // Closes the modal window and makes ShowDialog return true, which the confirmation
            // types 1 and 2 use as the user's approval.
            this.DialogResult = true;
        }
    }
}
