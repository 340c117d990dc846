using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using I4Framework;

namespace APPManager.SystemManager
{
    /// <summary>
    /// The trade-account connection list of the "4" main window: logged-in accounts
    /// (connDatas_login, Status 2) above the others (connDatas). TradeAccount's status handler
    /// fills both lists; a row whose Status changes is moved to its list here.
    /// </summary>
    public partial class ConnectionWindow : Window
    {
        public static ConnectionWindow self = null;
        public static ObservableCollection<ConnectionData> connDatas = new ObservableCollection<ConnectionData>();
        public static ObservableCollection<ConnectionData> connDatas_login = new ObservableCollection<ConnectionData>();
        /// <summary>Accounts bound twice: broker ID → account; TradeAccount deletes them instead of listing them.</summary>
        public static Dictionary<string, string> dict_delete_broker_account = new Dictionary<string, string>();
        /// <summary>"broker-account" → certificate path given at login.</summary>
        public static Dictionary<string, string> dict_acc_certPath = new Dictionary<string, string>();

        public ConnectionWindow()
        {
            InitializeComponent();
            self = this;
            dataGrid_login.ItemsSource = connDatas_login;
            dataGrid.ItemsSource = connDatas;
            UpdateDataGridHeight();
        }

        public static void RefreshView()
        {
            CollectionViewSource.GetDefaultView(connDatas_login).Refresh();
            CollectionViewSource.GetDefaultView(connDatas).Refresh();
        }

        /// <summary>Moves each row to the list of its status: logged in (2) or not.</summary>
        public void UpdateDataStatus()
        {
            foreach (ConnectionData item in connDatas.Where(c => c.Status == 2).ToList())
            {
                connDatas.Remove(item);
                if (!connDatas_login.Contains(item)) connDatas_login.Add(item);
            }
            foreach (ConnectionData item in connDatas_login.Where(c => c.Status != 2).ToList())
            {
                connDatas_login.Remove(item);
                if (!connDatas.Contains(item)) connDatas.Add(item);
            }
        }

        /// <summary>A list with no rows is hidden.</summary>
        public void UpdateDataGridHeight()
        {
            dataGrid_login.Visibility = connDatas_login.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
            dataGrid.Visibility = connDatas.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>A new connection: the broker list (type 0, which comes back here when closed), whose brokers open the login.</summary>
        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            if (MainContent.win_broker == null)
                MainContent.win_broker = new BrokerListWindow(0);
            Hide();
            MainContent.win_broker.Show();
            MainContent.win_broker.Activate();
        }

        /// <summary>Takes the account off both lists.</summary>
        public void DeleteAccount(string brokerID, string loginId)
        {
            foreach (ObservableCollection<ConnectionData> list in new[] { connDatas_login, connDatas })
                foreach (ConnectionData item in list.Where(c => c.BrokerID.Contains(brokerID) && c.InventorID == loginId).ToList())
                    list.Remove(item);
            dict_delete_broker_account.Remove(brokerID);
            UpdateDataGridHeight();
        }

        /// <summary>Logs the account in again with the password its row holds.</summary>
        public void DisconnectAndConnect(string brokerID, string loginId)
        {
            ConnectionData conn = connDatas_login.Concat(connDatas).FirstOrDefault(c => c.BrokerID.Contains(brokerID) && c.InventorID == loginId);
            if (conn == null || string.IsNullOrEmpty(conn.Password))
                return;
            string selectBrokerID = string.IsNullOrEmpty(conn.SelectBrokerID) ? brokerID : conn.SelectBrokerID;
            MainContent.memberAPI.AddTradeAccount(selectBrokerID, loginId, conn.Password, 0);
            Func.SystemLogger(Define.LogStatus.DEBUG, this, "AddTradeAccount " + selectBrokerID + " " + loginId);
        }
    }
}
