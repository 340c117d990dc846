/*
 * Holds one row of cover-shortage data for a grid: broker and inventor ids, display account, stock
 * id, lock, short and pre-short amounts, a notice, and an action type. All values are kept as
 * strings. Every property except ActionType raises PropertyChanged when set. Product is looked up
 * from STK_ID on each read, so changing STK_ID also announces Product.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using static ReadINI.ReadINI;
using static System.Net.Mime.MediaTypeNames;

namespace APPManager
{
    public class CoverShortageData : System.ComponentModel.INotifyPropertyChanged
    {
        private object _dataobj;
        #region Property
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// Auto-property with no change notification, so a later change does not refresh bound
        /// cells.
        /// </summary>
        public string ActionType { get; set; }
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
        public string STK_ID
        {
            get { return _STK_ID; }
            set
            {
                _STK_ID = value;
                Notify("STK_ID");
                // Product is computed, not stored, so this is the only notice its listeners get.
                Notify("Product");
            }
        }
        public string LOCK_AMOUNT
        {
            get { return _LOCK_AMOUNT; }
            set
            {
                _LOCK_AMOUNT = value;
                Notify("LOCK_AMOUNT");
            }
        }
        public string SHORT_AMOUNT
        {
            get { return _SHORT_AMOUNT; }
            set
            {
                _SHORT_AMOUNT = value;
                Notify("SHORT_AMOUNT");
            }
        }
        public string PRESHORT_AMOUNT
        {
            get { return _PRESHORT_AMOUNT; }
            set
            {
                _PRESHORT_AMOUNT = value;
                Notify("PRESHORT_AMOUNT");
            }
        }
        public string NOTICE
        {
            get { return _NOTICE; }
            set
            {
                _NOTICE = value;
                Notify("NOTICE");
            }
        }
        public string Product
        {
            get
            {
                // A non-empty STK_ID is resolved to a symbol name; an empty lookup result falls
                // back to the raw STK_ID.
                if (STK_ID != "")
                {
                    string product = TCoreAPI.Util.GetSymbolName(STK_ID);
                    if (product != "")
                        return product;
                }
                return STK_ID;
            }
            // Writes are ignored; the value always comes from STK_ID.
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
        private string _STK_ID = "";
        private string _LOCK_AMOUNT = "";
        private string _SHORT_AMOUNT = "";
        private string _PRESHORT_AMOUNT = "";
        private string _NOTICE = "";
        /// <summary>
        /// Parameters are in the order SetData passes them: type, broker, inventor, display
        /// account, stock id, then the three amounts and the notice. Fields are set directly, so no
        /// notifications fire.
        /// </summary>
        public CoverShortageData(string type, string brokerid, string inventorid, string account, string stk_id, string lock_amount, string short_amount, string preshort_amount, string notice)
        {
            // The row refers to itself through dataobj, so a binding on dataobj returns the row.
            this._dataobj = this;
            ActionType = type;
            this._BrokerID = brokerid;
            this._InventorID = inventorid;
            this._ShowAccount = account;
            this._STK_ID = stk_id;
            this._LOCK_AMOUNT = lock_amount;
            this._SHORT_AMOUNT = short_amount;
            this._PRESHORT_AMOUNT = preshort_amount;
            this._NOTICE = notice;
        }

        #endregion
    }
}
