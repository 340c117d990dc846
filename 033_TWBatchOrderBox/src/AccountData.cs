/*
 * Holds one trading account's identifiers and a display label, raising PropertyChanged so bound
 * views refresh when a property is set. The full constructor turns a string of account-type
 * letters into localized characters joined by slashes and can add a region label. It builds
 * AccountDisplay from these values once; later setters do not rebuild it. Localized text comes
 * from Func.GetResource, which is given fallback text.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Resources;
using System.Windows;
using I4Framework;
namespace TWBatchOrderBox
{
    public class AccountData : INotifyPropertyChanged
    {
        /// <summary>
        /// Raises PropertyChanged for the named property only when at least one handler is
        /// subscribed.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Starts every text field empty; AccountDisplay stays null until it is assigned.
        /// </summary>
        public AccountData()
        {
            _Account = "";
            _AccountName = "";
            _BrokerID = "";
            _AccountType = ""; 
        }
        public AccountData(string account, string accountname, string brokerid, string stype, string strRegion,bool bShowRegion)
        {

            // Each letter S, F or O is replaced by its localized label, and any other character is
            // kept.
            _AccountType = stype.Replace("S", Func.GetResource("Order.AccountManager.Stock","证").ToString()).Replace("F", Func.GetResource("Order.AccountManager.Future","期").ToString()).Replace("O", Func.GetResource("Order.AccountManager.Option","权").ToString());
            string tempAccType = "";
            // Puts a slash between every character of the replaced text, so "SF" with the fallback
            // labels becomes "证/期"; an empty type gives "".
            for (int i = 0 ; i < _AccountType.Count() ; i++)
            {
                if (i == 0)
                    tempAccType = _AccountType[i].ToString();
                else
                    tempAccType = tempAccType+"/"+_AccountType[i].ToString();
            }
            _AccountType = tempAccType;
            _Account = account;
            _AccountName = accountname;
            _BrokerID = brokerid;

            string zone = "";
            // Region codes "2", "4" and "6" each pick a label; any other code, or bShowRegion
            // false, leaves zone empty.
            if (bShowRegion)
            {
                if (strRegion == "2")
                    zone = Func.GetResource("BraroVan.OrderBox.s35", "內").ToString();
                else if (strRegion == "4")
                    zone = Func.GetResource("BraroVan.OrderBox.s36", "外").ToString();
                else if (strRegion == "6")
                    zone = Func.GetResource("BraroVan.OrderBox.s37", "全").ToString();
            }
            // With type "S", region "2" shown, account "123" and name "Main", the fallback labels
            // give "证 內123 (Main)".
            _AccountDisplay = _AccountType + " " + zone + _Account + " (" + _AccountName + ")";
        }
        private string _AccountType;

        public string AccountType
        {
            get { return _AccountType; }
            set
            {
                // An equal value returns early, so assigning the same value again raises no change
                // event.
                if (_AccountType == value) return;
                _AccountType = value;
                this.Notify("AccountType");
            }
        }
        private string _Account;

        public string Account
        {
            get { return _Account; }
            set
            {
                if (_Account == value) return;
                _Account = value;
                this.Notify("Account");
            }
        }
        private string _AccountName;

        public string AccountName
        {
            get { return _AccountName; }
            set
            {
                if (_AccountName == value) return;
                _AccountName = value;
                this.Notify("AccountName");
            }
        }
        private string _BrokerID;

        public string BrokerID
        {
            get { return _BrokerID; }
            set
            {
                if (_BrokerID == value) return;
                _BrokerID = value;
                this.Notify("BrokerID");
            }
        }
        private string _AccountDisplay;

        public string AccountDisplay
        {
            get { return _AccountDisplay; }
            set
            {
                if (_AccountDisplay == value) return;
                _AccountDisplay = value;
                this.Notify("AccountDisplay");
            }
        }
    }
}
