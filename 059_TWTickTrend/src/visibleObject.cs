/*
 * Holds a single boolean, Visible, that starts false and raises PropertyChanged through Notify
 * only when an assignment actually changes its value.
 */
using System;
using System.ComponentModel;

namespace TWTickTrend
{
    public class visibleObject : INotifyPropertyChanged
    {
        bool visible = false;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(String propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                // Re-assigning the current value returns here, so no event is raised.
                if (this.visible == value)
                {
                    return;
                }
                this.visible = value;
                Notify("Visible");
            }
        }
   }
}
