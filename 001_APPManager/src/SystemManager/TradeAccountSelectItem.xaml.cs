using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// One account row of TradeAccountGroupModify (the group's members, checked, and the other
    /// known accounts): connection, account, status and type, with the order multiplier and
    /// accuracy the group saves for it.
    /// </summary>
    public partial class TradeAccountSelectItem : UserControl
    {
        public string inventorID = "";
        public string inventorName = "";
        public string brokerID = "";
        public string account = "";
        public string accountName = "";
        public string accountType = "";
        public string status = "";
        public int userAdd = 0;
        public string GrpAcctOrdType = "";

        public TradeAccountSelectItem()
        {
            InitializeComponent();
            Loaded += (s, e) =>
            {
                text2.Text = string.IsNullOrEmpty(inventorName) ? inventorID : inventorID + " " + inventorName;
                text3.Text = string.IsNullOrEmpty(accountName) ? account : account + " " + accountName;
            };
        }
    }
}
