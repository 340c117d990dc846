/*
 * Holds one row's display name plus a check flag and an enable flag for the confirm window, and
 * tells bound views about changes through PropertyChanged. Check, Enable and Name raise a
 * notification only when the new value differs from the stored one. RowTitle always reads as an
 * empty string and ignores assignments.
 */
using System;
using System.ComponentModel;


namespace TWConsecutive
{
    /// <summary>
    ///  For Confirm Windows: 各欄位要顯示的資料
    /// </summary>
    public class ColumnData : INotifyPropertyChanged
    {
        private bool _Check;

        private bool _Enable;
        
        private string _Name;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached; with none, the call
        /// does nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Assigns the backing fields directly, so no notification fires during construction;
        /// enable defaults to true.
        /// </summary>
        public ColumnData(string name, bool call, bool enable = true)
        {
            _Name = name;
            _Check = call;
            _Enable = enable;
        }

        public String RowTitle
        {
            get
            {
                return "";
            }
            set
            {

            }
        }

        public bool Check
        {
            get
            {
                return _Check;
            }
            set
            {
                // Returning early on an equal value skips the event, so setting true over true
                // notifies no one.
                if (_Check == value)
                    return;
                _Check = value;
                this.Notify(nameof(Check));
            }
        }

        public bool Enable
        {
            get
            {
                return _Enable;
            }
            set
            {
                if (_Enable == value)
                    return;
                _Enable = value;
                this.Notify(nameof(Enable));
            }
        }
        /// <summary>
        /// 要顯示的資料
        /// </summary>
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // String equality compares contents, so assigning an equal but separate string
                // raises no notification.
                if (_Name == value)
                    return;
                _Name = value;
                this.Notify(nameof(Name));
            }
        }
        
    }
}
