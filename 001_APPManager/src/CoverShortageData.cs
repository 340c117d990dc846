/*
 * Holds one bindable row of cover-shortage data for a WPF view. Setters store the value and raise
 * PropertyChanged so bound controls refresh. The constructor writes the backing fields directly,
 * so creating a row raises no notifications. The product display name is derived from the stock id
 * on each read.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using TCoreAPI;

namespace APPManager
{
    public class CoverShortageData : INotifyPropertyChanged
    {
        object _dataobj;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when at least one handler is attached, so a row with no bound view
        /// can still be updated.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        string _TYPE = "";
        public string RowTitle { get { return ""; } set { } }

        string _BrokerID = "";
        public string BrokerID { get { return _BrokerID; } set { _BrokerID = value; Notify("BrokerID"); } }

        string _InventorID = "";
        public string InventorID { get { return _InventorID; } set { _InventorID = value; Notify("InventorID"); } }

        string _ShowAccount = "";
        public string ShowAccount { get { return _ShowAccount; } set { _ShowAccount = value; Notify("ShowAccount"); } }


        string _STK_ID = "";
        /// <summary>
        /// PRODUCT is computed from STK_ID and has no field of its own, so its binding is told to
        /// refresh here as well.
        /// </summary>
        public string STK_ID { get { return _STK_ID; } set { _STK_ID = value; Notify("STK_ID"); Notify("PRODUCT"); } }

        string _LOCK_AMOUNT = "";
        public string LOCK_AMOUNT { get { return _LOCK_AMOUNT; } set { _LOCK_AMOUNT = value; Notify("LOCK_AMOUNT"); } }

        string _SHORT_AMOUNT = "";        
        public string SHORT_AMOUNT { get { return _SHORT_AMOUNT; } set { _SHORT_AMOUNT = value; Notify("SHORT_AMOUNT"); } }

        string _PRESHORT_AMOUNT = "";
        public string PRESHORT_AMOUNT { get { return _PRESHORT_AMOUNT; } set { _PRESHORT_AMOUNT = value; Notify("PRESHORT_AMOUNT"); } }

        string _NOTICE = "";
        public string NOTICE { get { return _NOTICE; } set { _NOTICE = value; Notify("NOTICE"); } }

        /// <summary>
        /// Returns STK_ID unchanged when it is empty, or when Util.GetSymbolName gives back an
        /// empty name. An empty STK_ID skips the lookup and returns "".
        /// </summary>
        public string PRODUCT { get { if (STK_ID != "") { string name = Util.GetSymbolName(STK_ID); if (name != "") { return name; } } return STK_ID; } set { } }

        bool _EnableCoverLock =true;
        public bool EnableCoverLock { get { return _EnableCoverLock; } set { _EnableCoverLock = value; Notify("EnableCoverLock"); } }

        /// <summary>
        /// Starts out as the row itself, set in the constructor. Assigning it raises no
        /// notification.
        /// </summary>
        public object dataobj { get { return _dataobj; } set { _dataobj = value; } }

        public CoverShortageData(string type, string brokerid, string inventorid, string showaccount, string stk_id, string lock_amount, string short_amount, string preshort_amount, string notice)
        {
            _dataobj = this;
            _TYPE = type;
            _BrokerID = brokerid;
            _InventorID = inventorid;
            _ShowAccount = showaccount;
            _STK_ID = stk_id;
            _LOCK_AMOUNT = lock_amount;
            _SHORT_AMOUNT = short_amount;
            _PRESHORT_AMOUNT = preshort_amount;
            _NOTICE = notice;

            // A stock id containing ".SZSE", such as "000001.SZSE", turns the cover lock off. Any
            // other id keeps the default of true.
            if (_STK_ID.Contains(".SZSE"))
            {
                _EnableCoverLock = false;
            }
        }

    }
}
