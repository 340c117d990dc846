/*
 * Holds one bar of trend data (date, time, open, high, low, close and volume) and raises
 * PropertyChanged whenever a setter stores a different value, so any bound view can refresh. A
 * setter that receives the current value returns early and raises nothing. Clone copies all seven
 * values into a new instance, which starts with no PropertyChanged handlers.
 */
using System;
using System.ComponentModel;

namespace TWDayTrend
{
    internal class TrendData : INotifyPropertyChanged
    {
        private int _Date;
        private int _Time;
        private Int64 _Open;
        private Int64 _High;
        private Int64 _Low;
        private Int64 _Close;
        private Int64 _Volume;
        /// <summary>
        /// The getter always returns an empty string, and the setter discards the value without
        /// raising a change notification.
        /// </summary>
        public String RowTitle
        {
            get
            {
                return "";
            }
            set { }
        }
        public int Date
        {
            get { return _Date; }
            set
            {
                // This equality check skips notifying when the value is unchanged. For example,
                // setting Date to 20000101 on a default instance raises no event.
                if (_Date == value) return;
                _Date = value;
                Notify("Date");
            }
        }

        public int Time
        {
            get { return _Time; }
            set
            {
                if (_Time == value) return;
                _Time = value;
                Notify("Time");
            }
        }

        public Int64 Open
        {
            get { return _Open; }
            set
            {
                if (_Open == value) return;
                _Open = value;
                Notify("Open");
            }
        }

        public Int64 High
        {
            get { return _High; }
            set
            {
                if (_High == value) return;
                _High = value;
                Notify("High");
            }
        }

        public Int64 Low
        {
            get { return _Low; }
            set
            {
                if (_Low == value) return;
                _Low = value;
                Notify("Low");
            }
        }

        public Int64 Close
        {
            get { return _Close; }
            set
            {
                if (_Close == value) return;
                _Close = value;
                Notify("Close");
            }
        }
        public Int64 Volume
        {
            get { return _Volume; }
            set
            {
                if (_Volume == value) return;
                _Volume = value;
                Notify("Volume");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Date starts at 20000101 and Time at 0. High, Low, Close and Volume start at
        /// Int64.MinValue, while Open keeps its default of 0.
        /// </summary>
        public TrendData()
        {
            _Date = 20000101;
            _Time = 0;
            _High = Int64.MinValue;
            _Low = Int64.MinValue;
            _Close = Int64.MinValue;
            _Volume = Int64.MinValue;
        }
        /// <summary>
        /// Fields are assigned directly, so construction raises no PropertyChanged events.
        /// </summary>
        public TrendData(int Date, int Time, long open, long high, long low, long close,long Volume)
        {
            _Date = Date;
            _Time = Time;
            _Open = open;
            _High = high;
            _Low = low;
            _Close = close;
            _Volume = Volume;
        }

        public TrendData Clone()
        {
            return new TrendData(_Date, _Time, _Open, _High, _Low, _Close, _Volume);
        }

        /// <summary>
        /// Does nothing when no handler is attached. Otherwise it passes the property name, which
        /// listeners use to tell which value changed.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
