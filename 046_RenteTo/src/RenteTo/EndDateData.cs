/*
 * Holds two string values, an end date and a scroll-view group, for data binding. Both start as
 * "0". Each setter ignores an unchanged value and otherwise raises PropertyChanged with that
 * property's name.
 */
using System.ComponentModel;

namespace RenteTo
{
    public class EndDateData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; with no subscribers a change is
        /// just stored.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        private string _EndDateValue = "0";

        public string EndDateValue
        {
            get
            {
                return _EndDateValue;
            }
            set
            {
                // Ordinal string comparison; re-assigning the same text raises no notification, so
                // bound views are not refreshed needlessly.
                if (_EndDateValue == value)
                {
                    return;
                }
                _EndDateValue = value;
                this.Notify("EndDateValue");
            }
        }

        private string _ScrollViewGroup = "0";

        public string ScrollViewGroup
        {
            get
            {
                return _ScrollViewGroup;
            }
            set
            {
                if (_ScrollViewGroup == value)
                {
                    return;
                }
                _ScrollViewGroup = value;
                this.Notify("ScrollViewGroup");
            }
        }
    }
}
