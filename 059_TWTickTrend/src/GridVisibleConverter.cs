/*
 * Shows an element only while the bound series-info collection has at least one item. An empty
 * collection, null or any other type collapses it.
 */
using SciChart.Charting.Model.ChartData;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;

namespace TWTickTrend
{
    public class GridVisibleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool boolValue = false;
            if (value is ObservableCollection<SeriesInfo>)
            {
                boolValue = (value as ObservableCollection<SeriesInfo>).Count > 0;
            }
            // Collapsed rather than Hidden, so the element takes no layout space when there is
            // nothing to show.
            return boolValue ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
