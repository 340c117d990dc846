using System.Windows.Controls;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// The page of one trade account (opened from its AccountListItem): broker, account and login
    /// status. TradeAccount's status handler refreshes it while it shows that account.
    /// </summary>
    public partial class AccountInfoPage : UserControl
    {
        public static AccountInfoPage self = null;

        public AccountListItem accountListItem;
        public string brokerID = "";
        public string brokerName = "";
        public string account = "";
        public string accountName = "";
        public int status;
        public int BrokerType;

        public AccountInfoPage()
        {
            InitializeComponent();
        }

        /// <param name="reset">true when the page is opened for an account (its card's values are taken as they are).</param>
        public void UpdateAccountInfo(bool reset)
        {
            if (!reset && accountListItem != null)
                accountName = accountListItem.accountName;
            text_broker.Text = brokerName;
            text_account.Text = string.IsNullOrEmpty(accountName) ? account : account + " " + accountName;
            // The connection list's status texts (ConnectionData.StatusString).
            text_status.Text = status == 2 ? Func.GetResource("SM.k1191", "").ToString() : status == 0 ? Func.GetResource("SM.k1192", "").ToString() : status == 1 ? Func.GetResource("SM.k1193", "").ToString() : status.ToString();
        }
    }
}
