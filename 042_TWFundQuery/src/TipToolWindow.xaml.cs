/*
 * Shows a fixed tip window whose text comes from localized resources, with built-in defaults
 * describing exchange-request time batches and related notes. The constructor picks a font size
 * from the app's saved settings and applies it to the window and each text block. When the
 * window's template is applied, its custom close button and title bar are wired up so the
 * borderless window can be closed and dragged.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TWFundQuery
{
    /// <summary>
    /// TipToolWindow.xaml 的互動邏輯
    /// </summary>
    public partial class TipToolWindow : Window
    {
        /// <summary>
        /// Starting size, applied unchanged when the saved size choice is anything other than "1",
        /// "2" or "3".
        /// </summary>
        double dbFontsize = 11;
        public TipToolWindow()
        {
            InitializeComponent();
            // Any exception in the steps below skips the remaining setup and is only logged, so
            // the window can open with default fonts or empty text.
            try
            {
                // WPF throws if a window becomes its own owner or is owned by a window that has
                // not been shown, hence both checks.
                Window owner = Application.Current.MainWindow;
                if (owner != null && owner != this && owner.IsLoaded)
                    this.Owner = owner;
                Icon = Application.Current.MainWindow.Icon;
                // Sizing is skipped entirely unless the flag reads "1", which is also its default
                // when unset.
                if (Func.GetAppGlobalPermanentData("EnableFontSize", "1", true).ToString() == "1")
                {
                    string sz = Func.GetAppGlobalPermanentData("FontSize", "2", false).ToString();
                    // For example, the default choice "2" reads the medium property, whose own
                    // default is "13", so the window and all nine text blocks get size 13.
                    if (sz == "1")
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString(), out dbFontsize);
                    else if (sz == "2")
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString(), out dbFontsize);
                    else if (sz == "3")
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString(), out dbFontsize);
                    // Each block is set explicitly as well as the window.
                    this.FontSize = dbFontsize;
                    tbTitle1.FontSize = dbFontsize;
                    tbContext11.FontSize = dbFontsize;
                    tbContext12.FontSize = dbFontsize;
                    tbContext13.FontSize = dbFontsize;
                    tbContext14.FontSize = dbFontsize;
                    tbTitle2.FontSize = dbFontsize;
                    tbContext21.FontSize = dbFontsize;
                    tbContext22.FontSize = dbFontsize;
                    tbContext23.FontSize = dbFontsize;
                }

                // Each text uses its resource key, and the second argument is the fallback.
                tbTitle1.Text = Func.GetResource("TWFundQuery.TipToolWindow.tbTitle.k01", "換匯申請時間為為週一至週五每個營業日").ToString();
                tbContext11.Text = Func.GetResource("TWFundQuery.TipToolWindow.tbContext.k11", "．00:00－09:00視為當日換匯第一批。").ToString();
                tbContext12.Text = Func.GetResource("TWFundQuery.TipToolWindow.tbContext.k12", "．09:00－11:00視為當日換匯第二批。").ToString();
                tbContext13.Text = Func.GetResource("TWFundQuery.TipToolWindow.tbContext.k13", "．11:00－14:00視為當日換匯第三批。").ToString();
                tbContext14.Text = Func.GetResource("TWFundQuery.TipToolWindow.tbContext.k14", "．14:00－24:00視為隔日換匯。").ToString();
                tbTitle2.Text = Func.GetResource("TWFundQuery.TipToolWindow.tbTitle.k02", "注意事項：").ToString();
                tbContext21.Text = Func.GetResource("TWFundQuery.TipToolWindow.tbContext.k21", "．1.欲轉換金額不足時，系統不會告知錯誤訊息，請於每日批次執行時間過後進行查詢。").ToString();
                tbContext22.Text = Func.GetResource("TWFundQuery.TipToolWindow.tbContext.k22", "．2.申請以轉換後幣別為基礎換匯，則本公司會依照您的換匯順序完成換匯申請，但本公司結算部於每日批次執行出金相關作業時，如遇權益數不足而無法執行時，將會強制取消客戶的換匯申請。").ToString();
                tbContext23.Text = Func.GetResource("TWFundQuery.TipToolWindow.tbContext.k23", "．3.申請隔日出金，因不確定是否能執行成功，屬於隔日帳，故於隔日查詢才有資料。若您下個營業日查詢不到該筆換匯資料，則表示該筆換匯申請失敗；如有疑問請電洽您所屬的營業員。").ToString();

            }
            catch (Exception ex)
            {
                // Failures are logged as warnings rather than rethrown, so construction still
                // completes.
                I4Framework.Func.SystemLogger(Define.LogStatus.Warn, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// The template parts are looked up by name, and a missing part simply leaves that
        /// behaviour unwired.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button btnClose = this.GetTemplateChild("PART_Close") as Button;
            if (btnClose != null)
                btnClose.Click += btn_close_Click;
            System.Windows.Controls.Border bar = this.GetTemplateChild("PART_TITLEBAR") as System.Windows.Controls.Border;
            if (bar != null)
            {
                bar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }
        /// <summary>
        /// DragMove only works while the left button is held down, which this handler guarantees.
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
