/*
 * Holds one tick record (date, precise time, trading price, quantity, total quantity and index) as
 * an object that data binding can watch. Each property setter compares the new value with its
 * stored field, returns early when they are equal, and otherwise stores it and calls Notify with
 * the property's name. The constructors write the fields directly, so building a record never
 * raises PropertyChanged.
 */
using System;
using System.ComponentModel;

namespace TWTickTrend
{
    public class TrendData : INotifyPropertyChanged
    {
        private int _Date;
        private long _PreciseTime;
        private long _TradingPrice;
        private int _Qty;
        private int _TotalQty;
        private long _Index;

        /// <summary>
        /// RowTitle always reads as an empty string, and its setter discards whatever is assigned
        /// without raising a notification.
        /// </summary>
        public String RowTitle { get { return "";  } set { } }

        public int Date
        {
            get { return _Date; }
            set
            {
                // An equal value returns before Notify, so listeners get no event for an
                // assignment that changes nothing.
                if(this._Date == value)
                {
                    return;
                }
                this._Date = value;
                Notify("Date");
            }
        }

        public long PreciseTime
        {
            get { return _PreciseTime; }
            set
            {
                if (this._PreciseTime == value)
                {
                    return;
                }
                this._PreciseTime = value;
                Notify("PreciseTime");
            }
        }

        public long TradingPrice
        {
            get { return _TradingPrice; }
            set
            {
                if (this._TradingPrice == value)
                {
                    return;
                }
                this._TradingPrice = value;
                Notify("TradingPrice");
            }
        }

        public int Qty
        {
            get { return _Qty; }
            set
            {
                if (this._Qty == value)
                {
                    return;
                }
                this._Qty = value;
                Notify("Qty");
            }
        }

        public int TotalQty
        {
            get { return _TotalQty; }
            set
            {
                if (this._TotalQty == value)
                {
                    return;
                }
                this._TotalQty = value;
                Notify("TotalQty");
            }
        }

        public long Index
        {
            get { return _Index; }
            set
            {
                if (this._Index == value)
                {
                    return;
                }
                this._Index = value;
                Notify("Index");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// TradingPrice starts at Int64.MinValue rather than zero, so a default record is told
        /// apart from one priced at 0. Date starts at 20000101.
        /// </summary>
        public TrendData()
        {
            _Date = 20000101;
            _PreciseTime = 0;
            _TradingPrice = Int64.MinValue;
            _Qty = 0;
            _TotalQty = 0;
            _Index = 0;
        }

        /// <summary>
        /// Assigns the fields directly, bypassing the setters, so no PropertyChanged event fires
        /// even if a listener were somehow attached.
        /// </summary>
        public TrendData(int nDate, Int64 lPreciseTime, Int64 lTradingPrice, int nQty,int nTotalQty, long lIndex)
        {
            _Date = nDate;
            _PreciseTime = lPreciseTime;
            _TradingPrice = lTradingPrice;
            _Qty = nQty;
            _TotalQty = nTotalQty;
            _Index = lIndex;
        }

        /// <summary>
        /// With no subscribers PropertyChanged is null and nothing happens. The name passed must
        /// match the property name exactly, or bindings will not refresh.
        /// </summary>
        protected void Notify(String propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
    }
}
