using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace Order.Converter
{
    /// <summary>
    /// Gives a position group's expander its open state from the state kept under the group's name
    /// by the views' Expanded/Collapsed handlers; a group not yet opened or closed starts open.
    /// </summary>
    public class IsExpandConverter : IValueConverter
    {
        public static Dictionary<string, bool> dict = new Dictionary<string, bool>();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool expanded;
            if (value != null && dict.TryGetValue(value.ToString(), out expanded)) return expanded;
            return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
