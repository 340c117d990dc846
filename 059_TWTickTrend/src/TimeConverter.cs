/*
 * Produces time text for a chart binding from the first series-info item's already formatted X
 * value. With an empty collection it falls back to LastTime, which the owner sets. ReferencePrice
 * and Symbol are stored but not read by Convert.
 */
using I4Framework;
using SciChart.Charting.Model.ChartData;
using System;
using System.Collections.ObjectModel;
using System.Windows.Data;

namespace TWTickTrend
{
    // Binding成交時間
    public class TimeConverter : IValueConverter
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

        public string LastTime
        {
            get
            {
                return lastTime;
            }

            set
            {
                if (value == lastTime) return;
                lastTime = value;
            }
        }

        public TimeConverter()
        {
            referencePrice = 0;
            // Starts empty, so an empty collection shows blank text until the owner supplies a
            // time.
            lastTime = "";
        }

        long referencePrice;
        private string symbol;
        private string lastTime;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // A null or wrong-type value leaves this null; reading Count then throws and the
                // catch handles it.
                ObservableCollection<SeriesInfo> anotherCollection = value as ObservableCollection<SeriesInfo>;
                if (anotherCollection.Count > 0)
                {
                    var x = anotherCollection[0];

                    return x.FormattedXValue;
                }

                return LastTime;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.系統, this, ex.Message + Environment.NewLine + ex.StackTrace);
                // The "**" prefix marks the error path but still shows the last time the owner
                // supplied.
                return "**" + LastTime;
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
