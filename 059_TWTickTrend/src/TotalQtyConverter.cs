/*
 * Produces cumulative quantity text for a chart binding. The first series-info item's
 * DataSeriesIndex is used to look up TotalQty in the control's TrendDataList, so the series and
 * the list must share indexing. With an empty collection it shows the list's last TotalQty. Each
 * failure has its own text: "口" for an index past the list or no control, "**口" for no data, and
 * "***口" for an exception.
 */
using I4Framework;
using SciChart.Charting.Model.ChartData;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

namespace TWTickTrend
{
    // Binding總量
    public class TotalQtyConverter : IValueConverter
    {
        private SciTickTrendControl _userControl;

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

        /// <summary>
        /// The control is needed for any number to appear; passing null leaves only the fallback
        /// texts.
        /// </summary>
        public TotalQtyConverter(SciTickTrendControl userControl)
        {
            _userControl = userControl;

            referencePrice = 0;
        }

        long referencePrice;
        private string symbol;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                ObservableCollection<SeriesInfo> anotherCollection = value as ObservableCollection<SeriesInfo>;
                if (anotherCollection.Count > 0)
                {
                    var x = anotherCollection[0];

                    // A negative index passes this test but throws on the lookup, which ends in
                    // "***口".
                    if (_userControl != null && x.DataSeriesIndex < _userControl.TrendDataList.Count)
                    {
                        var dataTotalQty = _userControl.TrendDataList[x.DataSeriesIndex].TotalQty;

                        return dataTotalQty.ToString() + "口";
                    }
                    else
                    {
                        return "口";
                    }
                }

                if (_userControl != null && _userControl.TrendDataList.Count > 0)
                {
                    // E.g. if the list's last entry has TotalQty 3500, an empty collection shows
                    // "3500口".
                    var dataTotalQty = _userControl.TrendDataList.Last().TotalQty;

                    return dataTotalQty.ToString() + "口";
                }
                return "**口";
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.系統, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return "***口";
            }

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
