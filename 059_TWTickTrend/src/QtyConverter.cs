/*
 * Produces quantity text for a chart binding with the 口 suffix. It uses the first series-info
 * item's Y value as a whole number, or the stored Qty when the collection is empty. The owner sets
 * Qty; ReferencePrice and Symbol are stored but not read by Convert.
 */
using I4Framework;
using SciChart.Charting.Model.ChartData;
using System;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace TWTickTrend
{
    // Binding口數
    public class QtyConverter : IValueConverter
    {
        public long ReferencePrice
        {
            get
            {
                return referencePrice;
            }

            set
            {
                if (value == referencePrice) return;
                referencePrice = value;
            }
        }

        public string Symbol
        {
            get
            {
                return symbol;
            }

            set
            {
                if (value == symbol) return;
                symbol = value;
            }
        }

        public int Qty
        {
            get
            {
                return _Qty;
            }

            set
            {
                if (value == _Qty) return;
                _Qty = value;
            }
        }

        public QtyConverter()
        {
            referencePrice = 0;
            // Zero, so the empty-collection path shows 0口 until the owner sets Qty.
            _Qty = 0;
        }

        long referencePrice;
        private string symbol;
        private int _Qty;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A null or non-collection value leaves this null; Count then throws and the catch
                // answers.
                ObservableCollection<SeriesInfo> anotherCollection = value as ObservableCollection<SeriesInfo>;
                if (anotherCollection.Count > 0)
                {
                    var x = anotherCollection[0];

                    long longValue = (long)x.YValue;
                    // E.g. a Y value of 25 gives "25口".
                    return longValue.ToString() + "口";
                }

                return _Qty.ToString() + "口";
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.系統, this, ex.Message + Environment.NewLine + ex.StackTrace);
                // The "**" prefix flags the error path while still showing the stored quantity,
                // e.g. "**0口" before Qty has been set.
                return "**" + _Qty.ToString() + "口";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
