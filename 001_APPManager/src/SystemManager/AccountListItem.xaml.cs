using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// One trade account in TradeAccount's lists (stackPanel1 logged in, stackPanel2 not): broker
    /// name, account and name, and a light for the login status. A click opens the account's
    /// AccountInfoPage.
    /// </summary>
    public partial class AccountListItem : UserControl
    {
        public string brokerID = "";
        public string brokerName = "";
        public string account = "";
        public string accountName = "";
        public string password = "";
        public int BrokerType;
        public bool canDelete = true;

        private int _status;
        /// <summary>TCTradeAccountAPILib.LoginStatus: 2 logged in (green), 1 trying (orange), 0 not logged in (gray).</summary>
        public int status
        {
            get { return _status; }
            set { _status = value; light.Fill = value == 2 ? Brushes.LimeGreen : value == 1 ? Brushes.Orange : Brushes.Gray; }
        }

        public AccountListItem()
        {
            InitializeComponent();
            grid.MouseLeftButtonUp += grid_MouseLeftButtonUp;
            Loaded += (s, e) => { text1.Text = brokerName; text2.Text = string.IsNullOrEmpty(accountName) ? account : account + " " + accountName; };
        }

        private void grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // In TradeAccount's delete mode (its Done button shown) the card does not open.
                if (TradeAccount.self != null && TradeAccount.self.btn_done.Visibility == Visibility.Visible)
                    return;
                JumpIntoAccountInfoPage();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>Shows this account in the shared AccountInfoPage, where the settings pages show their sub-pages.</summary>
        public void JumpIntoAccountInfoPage()
        {
            if (AccountInfoPage.self == null)
                AccountInfoPage.self = new AccountInfoPage();
            AccountInfoPage page = AccountInfoPage.self;
            page.accountListItem = this;
            page.brokerID = brokerID;
            page.brokerName = brokerName;
            page.account = account;
            page.accountName = accountName;
            page.status = status;
            page.BrokerType = BrokerType;
            page.UpdateAccountInfo(true);
            if (MainContent.MainWindowPostfix == "4" && MainContent.allSettingWin != null)
                MainContent.allSettingWin.Context.Content = page;
            else if (MainContent.NewAppManager == "1" || MainContent.NewAppManager == "2")
                SystemSettingPage.self.Context.Content = page;
            else
                MainContent.self.Context.Content = page;
        }
    }
}
