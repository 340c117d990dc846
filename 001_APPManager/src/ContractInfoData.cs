/*
 * Holds one row of contract info for a data grid: broker and inventor ids, a display account, a
 * symbol and a notice. Each settable property raises PropertyChanged when written, so bound cells
 * refresh. Product is derived from Symbol on every read, so the Symbol setter also announces
 * Product. The constructor fills backing fields directly and raises no events.
 */
namespace APPManager
{
    public class ContractInfoData : System.ComponentModel.INotifyPropertyChanged
    {
        private object _dataobj;
        #region Property
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; with no subscribers the invoke
        /// is skipped.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }
        public string RowTitle
        {
            // Always reads as empty and ignores writes, so a bound column for it stays blank.
            get { return ""; }
            set { }
        }
        public string BrokerID
        {
            get { return _BrokerID; }
            set
            {
                _BrokerID = value;
                Notify("BrokerID");
            }
        }
        public string InventorID
        {
            get { return _InventorID; }
            set
            {
                _InventorID = value;
                Notify("InventorID");
            }
        }
        public string ShowAccount
        {
            get { return _ShowAccount; }
            set
            {
                _ShowAccount = value;
                Notify("ShowAccount");
            }
        }
        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                _Symbol = value;
                Notify("Symbol");
                // Product has no backing field, so listeners learn of its change only through this
                // extra notification.
                Notify("Product");
            }
        }
        public string Notice
        {
            get { return _Notice; }
            set
            {
                _Notice = value;
                Notify("Notice");
            }
        }
        public string Product
        {
            get
            {
                // A non-empty symbol is looked up for a display name; if the lookup returns empty,
                // the raw symbol is shown instead.
                if (Symbol != "")
                {
                    string product = TCoreAPI.Util.GetSymbolName(Symbol);
                    if (product != "")
                        return product;
                }
                return Symbol;
            }
            set { }
        }
        public object dataobj
        {
            get
            {
                return _dataobj;
            }
            set
            {
                _dataobj = value;
            }
        }

        private string _BrokerID = "";
        private string _InventorID = "";
        private string _ShowAccount = "";
        private string _Symbol = "";
        private string _Notice = "";
        public ContractInfoData(string brokerid, string inventorid, string showaccount, string symbol, string notice)
        {
            // Points dataobj at the row itself, so a binding on dataobj yields the whole row
            // object.
            this._dataobj = this;
            this._BrokerID = brokerid;
            this._InventorID = inventorid;
            this._ShowAccount = showaccount;
            this._Symbol = symbol;
            this._Notice = notice;
        }

        #endregion
    }
}
