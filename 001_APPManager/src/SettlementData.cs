/*
 * Holds bindable state for a settlement view: message and date texts, a selected date as both
 * value and string, broker account and display name, window title, settlement info text and two
 * visibility flags. Each setter returns early when the new value equals the current one. As a
 * result, PropertyChanged fires only on a real change, and bound controls are not refreshed
 * needlessly.
 */
using I4Framework;
using Microsoft.Win32;
using System;
using System.Windows;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using static System.Net.Mime.MediaTypeNames;

namespace APPManager
{
    public class SettlementData : System.ComponentModel.INotifyPropertyChanged
    {
        #region Property
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Invokes PropertyChanged only when at least one handler is attached.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }
        private string _Message = "";
        private string _DateString = "";
        /// <summary>
        /// Holds default(DateTime) until assigned; the setter compares by value, so assigning the
        /// same date raises nothing.
        /// </summary>
        private System.DateTime _SelectDate;   //抓取日期格式date
        private string _SelectDateString = ""; //抓取日期格式字串
        private string _BrokerAccount = ""; //帳號
        private string _DisplayAccountName = ""; //帳號+帳戶
        private string _WinTitle = "";
        private string _InfoString = ""; //顯示的結算資訊
        /// <summary>
        /// Collapsed starts the info area hidden and taking no layout space.
        /// </summary>
        private System.Windows.Visibility _InfoVisibility = System.Windows.Visibility.Collapsed;
        /// <summary>
        /// Hidden starts the reload control invisible while still reserving its space, unlike
        /// Collapsed.
        /// </summary>
        private System.Windows.Visibility _ReloadVisibility = System.Windows.Visibility.Hidden;

        public string Message
        {
            get
            {
                return _Message;
            }
            set
            {
                // String equality is by value, so setting identical text, including "" at the
                // start, raises no event.
                if (_Message == value)
                    return;

                _Message = value;
                Notify("Message");
            }
        }


        public string DateString
        {
            get
            {
                return _DateString;
            }
            set
            {
                if (_DateString == value)
                    return;

                _DateString = value;
                Notify("DateString");
            }
        }

        public System.DateTime SelectDate
        {
            get
            {
                return _SelectDate;
            }
            set
            {
                // DateTime equality compares ticks and ignores Kind, so the same instant with a
                // different Kind counts as unchanged and raises nothing.
                if (_SelectDate == value)
                    return;

                _SelectDate = value;
                Notify("SelectDate");
            }
        }

        public string SelectDateString
        {
            get
            {
                return _SelectDateString;
            }
            set
            {
                if (_SelectDateString == value)
                    return;

                _SelectDateString = value;
                Notify("SelectDateString");
            }
        }

        public string BrokerAccount
        {
            get
            {
                return _BrokerAccount;
            }
            set
            {
                if (_BrokerAccount == value)
                    return;

                _BrokerAccount = value;
                Notify("BrokerAccount");
            }
        }

        public string DisplayAccountName
        {
            get
            {
                return _DisplayAccountName;
            }
            set
            {
                if (_DisplayAccountName == value)
                    return;

                _DisplayAccountName = value;
                Notify("DisplayAccountName");
            }
        }

        public string WinTitle
        {
            get
            {
                return _WinTitle;
            }
            set
            {
                if (_WinTitle == value)
                    return;

                _WinTitle = value;
                Notify("WinTitle");
            }
        }

        public string InfoString
        {
            get
            {
                return _InfoString;
            }
            set
            {
                if (_InfoString == value)
                    return;

                _InfoString = value;
                Notify("InfoString");
            }
        }

        public System.Windows.Visibility InfoVisibility
        {
            get
            {
                return _InfoVisibility;
            }
            set
            {
                // Visibility is an enum, so assigning the current state raises nothing and
                // bindings see only real transitions.
                if (_InfoVisibility == value)
                    return;

                _InfoVisibility = value;
                Notify("InfoVisibility");
            }
        }

        public System.Windows.Visibility ReloadVisibility
        {
            get
            {
                return _ReloadVisibility;
            }
            set
            {
                // Moving between Hidden and Visible keeps the layout steady, because Hidden still
                // reserves the control's space.
                if (_ReloadVisibility == value)
                    return;

                _ReloadVisibility = value;
                Notify("ReloadVisibility");
            }
        }
        #endregion

    }
}
