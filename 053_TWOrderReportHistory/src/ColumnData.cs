/*
 * Holds one column's name, checked state and enabled flag for data binding. Each setter raises
 * PropertyChanged with the property's name, but only when the stored value actually changes.
 */
using System.ComponentModel;


namespace TWOrderReportHistory
{
    public class ColumnData : INotifyPropertyChanged
    {
        #region
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises the event only when a handler is subscribed; with no subscribers the call does
        /// nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// Writes the fields directly, so building an instance raises no notifications; call
        /// becomes the initial Check value and enable defaults to true.
        /// </summary>
        public ColumnData(string name, bool call, bool enable = true)
        {
            this._Name = name;
            this._Check = call;
            this._Enable = enable;
        }
        #endregion

        private bool _Check = false;
        private bool _Enable = true;
        private string _Name = null;

        public string RowTitle
        {
            get
            { return ""; }
            set
            {
                
            }
        }

        public bool Check
        {
            set
            {
                // Returning early on an equal value keeps listeners from seeing events for no-op
                // assignments.
                if (this._Check == value) return;
                this._Check = value;
                this.Notify("Check");
            }
            get
            {
                return _Check;
            }
        }

        public bool Enable
        {
            set
            {
                if (this._Enable == value) return;
                this._Enable = value;
                this.Notify("Enable");
            }
            get
            {
                return _Enable;
            }
        }


        public string Name
        {
            set
            {
                // Strings compare by value here, so assigning equal text, or null over null,
                // raises nothing.
                if (this._Name == value) return;
                this._Name = value;
                this.Notify("Name");
            }
            get
            {
                return _Name;
            }
        }

    }
}
