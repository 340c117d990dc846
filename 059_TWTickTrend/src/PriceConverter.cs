/*
 * Turns the series-info collection from a chart binding into current-price text. It uses the first
 * item's Y value, formatted for Symbol through Util.ConvertToDisplay2, or LastPrice when the
 * collection is empty. The owner must set Symbol and LastPrice; ReferencePrice is stored but not
 * read by Convert.
 */
using I4Framework;
using SciChart.Charting.Model.ChartData;
using System;
using System.Collections.ObjectModel;
using System.Windows.Data;
using TCoreAPI;

namespace TWTickTrend
{
    // Binding現價
    public class PriceConverter : IValueConverter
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

        public string LastPrice
        {
            get
            {
                return lastPrice;
            }

            set
            {
                if (value == lastPrice) return;
                lastPrice = value;
            }
        }

        public PriceConverter()
        {
            referencePrice = 0;
            // Empty, so the empty-collection path shows nothing until the owner supplies a price.
            lastPrice = "";
        }

        long referencePrice;
        private string symbol;
        private string lastPrice;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A null or non-matching value makes as return null; reading Count then throws
                // into the catch.
                ObservableCollection<SeriesInfo> anotherCollection = value as ObservableCollection<SeriesInfo>;
                if (anotherCollection.Count > 0)
                {
                    var x = anotherCollection[0];

                    long longValue = (long)x.YValue;

                    return Util.ConvertToDisplay2(Symbol, longValue, true, 0);
                }

                return LastPrice;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.系統, this, ex.Message + Environment.NewLine + ex.StackTrace);
                // The "**" prefix marks text shown after a failure while still carrying the last
                // known price.
                return "**" + LastPrice;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
