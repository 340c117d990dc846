/*
 * Turns any value whose text parses as a double into its sign: 1, -1 or 0. Text that does not
 * parse also gives 0, and "-3.5" gives -1. Parsing uses the current thread culture, not the
 * culture argument.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace Puzzle.Predefine.Converters
{
    public class NumberConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var refValue = 0d;
            if (double.TryParse(value.ToString(), out refValue))
            {
                if (refValue > 0)
                {
                    return 1;
                }
                else if (refValue < 0)
                {
                    return -1;
                }
            }
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Writes the parameter back to the source only when the value is boxed true; otherwise
            // Binding.DoNothing leaves the source untouched.
            if (!value.Equals(true))
            {
                return Binding.DoNothing;
            }
            else
            {
                return parameter;
            }
        }
    }
}
