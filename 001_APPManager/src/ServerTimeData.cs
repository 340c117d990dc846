/*
 * Holds the replay date, time and speed plus the server and local clock strings as bindable
 * properties, each with a visibility flag for its display. Every setter skips values equal to the
 * stored one, and otherwise stores the value and raises PropertyChanged under the property's name.
 * The class does no formatting or timing itself; callers supply ready-made strings.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace APPManager
{
    public class ServerTimeData : INotifyPropertyChanged
    {
        //Declare the event INotifyPropertyChanged.PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        //Notify
        protected void Notify(String propName)
        {
            // With no subscribers the event is null and the notification is skipped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// The strings start as "" so bound text shows blank rather than null.
        /// </summary>
        private string _ReplayDate = "";
        private string _ReplayTime = "";
        private string _ReplaySpeed = "";
        private string _ServerTime = "";
        private string _LocalTime = "";
        private Visibility _ReplayTimeVisibility = Visibility.Collapsed;
        /// <summary>
        /// Without an initializer this takes Visibility's zero value, Visible, so the server time
        /// shows by default while the replay and local times start Collapsed.
        /// </summary>
        private Visibility _ServerTimeVisibility;
        private Visibility _LocalTimeVisibility = Visibility.Collapsed;

        public ServerTimeData()
        {
        }

        public String ReplayDate
        {
            get { return _ReplayDate; }
            set
            {
                // The equality guard keeps repeated assignments of the same text from raising
                // change events.
                if (_ReplayDate == value) return;
                _ReplayDate = value;
                Notify("ReplayDate");
            }
        }
        public String ReplayTime
        {
            get { return _ReplayTime; }
            set
            {
                if (_ReplayTime == value) return;
                _ReplayTime = value;
                Notify("ReplayTime");
            }
        }

        public String ReplaySpeed
        {
            get { return _ReplaySpeed; }
            set
            {
                if (_ReplaySpeed == value) return;
                _ReplaySpeed = value;
                Notify("ReplaySpeed");
            }
        }
        public String ServerTime
        {
            get { return _ServerTime; }
            set
            {
                if (_ServerTime == value) return;
                _ServerTime = value;
                Notify("ServerTime");
            }
        }
        public String LocalTime
        {
            get { return _LocalTime; }
            set
            {
                if (_LocalTime == value) return;
                _LocalTime = value;
                Notify("LocalTime");
            }
        }

        public Visibility ReplayTimeVisibility
        {
            get { return _ReplayTimeVisibility; }
            set
            {
                if (_ReplayTimeVisibility == value) return;
                _ReplayTimeVisibility = value;
                Notify("ReplayTimeVisibility");
            }
        }
        /// <summary>
        /// Callers toggle this together with the other two visibilities to choose which clock the
        /// view shows.
        /// </summary>
        public Visibility ServerTimeVisibility
        {
            get { return _ServerTimeVisibility; }
            set
            {
                if (_ServerTimeVisibility == value) return;
                _ServerTimeVisibility = value;
                Notify("ServerTimeVisibility");
            }
        }
        public Visibility LocalTimeVisibility
        {
            get { return _LocalTimeVisibility; }
            set
            {
                if (_LocalTimeVisibility == value) return;
                _LocalTimeVisibility = value;
                Notify("LocalTimeVisibility");
            }
        }
    }
}
