/*
 * Sorts position rows and holds a bindable profit summary. PosDataCompare orders PositionData by
 * symbol length, then by the bIsOPT2 flag, then by symbol text. SummaryData raises PropertyChanged
 * so bound views refresh the total profit, its text form and a color code.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace TWPosition
{
    public class PosDataCompare : IComparer<PositionData>
    {
        /// <summary>
        /// Shorter symbols sort first, so "AB" precedes "ABC" whatever the flags. At equal length
        /// an OPT2 row sorts after a non-OPT2 row, two OPT2 rows count as equal, and only two
        /// non-OPT2 rows compare their text.
        /// </summary>
        public int Compare(PositionData pd1, PositionData pd2)
        {
            if (pd1.strSymbolID.Length > pd2.strSymbolID.Length)
            {
                return 1;
            }
            else if (pd1.strSymbolID.Length < pd2.strSymbolID.Length)
            {
                return -1;
            }
            else if (pd1.strSymbolID.Length == pd2.strSymbolID.Length)
            {
                if (pd1.bIsOPT2 && pd2.bIsOPT2)
                {
                    return 0;
                }
                else if (pd1.bIsOPT2 && !pd2.bIsOPT2)
                {
                    return 1;
                }
                else if (!pd1.bIsOPT2 && pd2.bIsOPT2)
                {
                    return -1;
                }
                else
                {
                    return pd1.strSymbolID.CompareTo(pd2.strSymbolID);
                }

            }
            return 1;
        }
    }

    public class SummaryData : INotifyPropertyChanged
    {

        //公開成員: PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        //受保護的方法: 通知發生異動
        protected void Notify(string propName)
        {
            //當有做任何屬性值修改時，以下程式會被執行到
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Assigns the backing field directly, so no notification fires and nColorTotalPorfit keeps
        /// its default 0.
        /// </summary>
        public SummaryData()
        {
            _decTotlaProfit = 0;
        }

        private decimal _decTotlaProfit;
        public decimal decTotlaProfit
        {
            get { return _decTotlaProfit; }
            set
            {
                if (_decTotlaProfit == value)
                    return;
                _decTotlaProfit = value;
                // Color code for the view: 0 for a gain, 1 for a loss, 2 for exactly zero.
                if (_decTotlaProfit > 0)
                {
                    nColorTotalPorfit = 0;
                }
                else if (_decTotlaProfit < 0)
                {
                    nColorTotalPorfit = 1;

                }
                else
                {
                    nColorTotalPorfit = 2;
                }
                Notify("decTotlaProfit");
                Notify("strTotlaProfit");//note: need to update as well!
            }
        }
        private int _nColorTotalPorfit;
        public int nColorTotalPorfit
        {
            get { return _nColorTotalPorfit; }
            set
            {
                if (_nColorTotalPorfit == value)
                    return;
                _nColorTotalPorfit = value;
                Notify("nColorTotalPorfit");
            }
        }

        public string strCurrency;

        /// <summary>
        /// Computed from decTotlaProfit with the N format, so 1234.5 shows as 1,234.50 under en-US.
        /// It has no field of its own, which is why the profit setter raises its change notice.
        /// </summary>
        public string strTotlaProfit
        {
            get { return String.Format("{0:N}", decTotlaProfit); }
            set { }
        }

    }//end id class
}
