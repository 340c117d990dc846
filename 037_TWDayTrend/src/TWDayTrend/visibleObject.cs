/*
 * Holds one visibility flag, false at first, and raises PropertyChanged only when an assignment
 * changes its value, so bound views refresh without redundant notices.
 */
using System.ComponentModel;

namespace TWDayTrend
{

    public class visibleObject : INotifyPropertyChanged
    {
        bool visible = false;

        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
            }
        }

        public bool Visible
        {
            set
            {
                // Returning early on an equal value stops repeated assignments from firing events.
                if (this.visible == value) return;
                this.visible = value;
                Notify("Visible");
            }
            get
            {
                return visible;
            }
        }
    }
}
