/*
 * Binding converter that shows int and long values as their plain digits and anything else, null
 * included, as "-"; converting back parses non-empty strings as double and yields int 0 for null,
 * empty or non-string input.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TCoreAPI;

namespace ValleTix.Components.Base
{
    public class ValueToStringConverter : IValueConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || (value is string && value.ToString() == ""))
            {
                return 0;
            }
            if (value is string)
            {
                return double.Parse(value.ToString());
            }
            return 0;
        }
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) { return "-"; }
            if (value is int || value is long)
            {
                return value.ToString();
            }
            return "-";
        }
    }
}
