/*
 * Links a group of interval toggle buttons to the chart's interval through a multi-binding. The
 * button parameter has the form "number-TypeName": "5-Second" parses to 5 and Second. Convert
 * checks a button when both bound values equal the parsed pair. ConvertBack raises
 * OnIntervalChanged only when a button is checked. It returns DoNothing for both sources, so a
 * handler must apply the change.
 */
using M2UIControl.Enums;
using System;
using System.Globalization;
using System.Windows.Data;

namespace M2UIControl.Converters
{
    /// <summary>
    /// Checks an interval button when the view's Interval and IntervalType match its parameter
    /// ("5-Second", "1-Minute"); checking a button reports its interval through OnIntervalChanged.
    /// </summary>
    public class IntervalConverter : IMultiValueConverter
    {
        public event Action<int, IntervalType> OnIntervalChanged;

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Equals compares boxed values, so values[0] must be an int and values[1] an
            // IntervalType to match.
            return values.Length > 1 && Parse(parameter, out int iInterval, out IntervalType enumType)
                && Equals(values[0], iInterval) && Equals(values[1], enumType);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            if (value is bool bIsChecked && bIsChecked && Parse(parameter, out int iInterval, out IntervalType enumType))
            {
                OnIntervalChanged?.Invoke(iInterval, enumType);
            }
            return new object[] { Binding.DoNothing, Binding.DoNothing };
        }

        private static bool Parse(object parameter, out int iInterval, out IntervalType enumType)
        {
            enumType = IntervalType.Minute;
            var arrPart = (parameter as string ?? "").Split('-');
            // Returns false when there is no type part ("15") or when a part does not parse.
            return int.TryParse(arrPart[0], out iInterval) && arrPart.Length > 1 && Enum.TryParse(arrPart[1], out enumType);
        }
    }
}
