/*
 * Holds one date and month pair as strings for binding, and raises PropertyChanged through Notify
 * whenever a setter stores a different value. RowTitle reads as an empty string and discards
 * assignments.
 */
using System.ComponentModel;
using I4Framework;

namespace UserDefineHotMonth
{
    public class MonthData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for propName; the null check skips the call when no handler is
        /// attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #region PROPERTY
        public string RowTitle
        {
            get
            {
                return "";
            }
            set { }
        }

        private string _Date = "";
        public string Date
        {
            get
            {
                return _Date;
            }
            set
            {
                // Equal strings return early, so reassigning the current date raises no event.
                if (_Date == value) return;
                _Date = value;
                Notify("Date");
            }
        }


        private string _Month = "";
        public string Month
        {
            get
            {
                return _Month;
            }
            set
            {
                if (_Month == value) return;
                _Month = value;
                Notify("Month");
            }
        }
        /// <summary>
        /// Writes the backing fields directly, so construction raises no change notifications.
        /// </summary>
        public MonthData(string date, string month)
        {
            _Date = date;
            _Month = month;
        }
        #endregion
    }
}
