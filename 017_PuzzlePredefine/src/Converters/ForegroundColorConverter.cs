/*
 * Chooses a foreground brush for a bound value by the converter parameter string, reading brushes
 * from application resources by key. Parameter "5" looks at the sign of a number parsed from the
 * value's text. "1", "3" and "4" map an integer code to status, buy/sell or up/down colors. Any
 * other parameter, null included, maps to highlight brushes. Only "5" accepts a value that is not
 * an int, and conversion is one-way.
 */
using System;
using System.Windows.Media;
using System.Windows.Data;

using System.Windows;
namespace Puzzle.Predefine.Converters
{
    public class ForegroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var type = (String)parameter;

            // This branch runs before the int cast below, so the value here may be any object
            // whose text parses as a decimal.
            if (type == "5")
            {
                decimal decNumber = 0;
                // Text that fails to parse leaves decNumber at 0, so it takes the par brush like a
                // real zero: "-2.5" gives down, "abc" gives par.
                decimal.TryParse(value.ToString(), out decNumber);
                // A value equal to long.MinValue gets the par brush instead of the down brush a
                // negative number would get.
                if (decNumber == long.MinValue)
                {
                    return Application.Current.FindResource("OM_FG_Par") as SolidColorBrush;
                }
                else if (decNumber > 0)
                {
                    return Application.Current.FindResource("OM_FG_Up") as SolidColorBrush;
                }
                else if (decNumber < 0)
                {
                    return Application.Current.FindResource("OM_FG_Down") as SolidColorBrush;
                }
                else
                {
                    return Application.Current.FindResource("OM_FG_Par") as SolidColorBrush;
                }
            }

            // All remaining branches need a boxed int; any other type throws InvalidCastException
            // here.
            var colorId = (int)value;

            if (type == "1")
            {
                // Codes 0 to 4 map to the par, up, down, upper-limit and lower-limit brushes;
                // other codes map to par.
                if (colorId == 0)
                {
                    return Application.Current.FindResource("OM_FG_Par") as SolidColorBrush;
                }
                else if (colorId == 1)
                {
                    return Application.Current.FindResource("OM_FG_Up") as SolidColorBrush;
                }
                else if (colorId == 2)
                {
                    return Application.Current.FindResource("OM_FG_Down") as SolidColorBrush;
                }
                else if (colorId == 3)
                {
                    return Application.Current.FindResource("OM_FG_UpperLimit") as SolidColorBrush;
                }
                else if (colorId == 4)
                {
                    return Application.Current.FindResource("OM_FG_LowerLimit") as SolidColorBrush;
                }
                return Application.Current.FindResource("OM_FG_Par") as SolidColorBrush;
            }
            else if (type == "3")
            {
                // Here codes 1 and 2 switch to the buy and sell brushes, while 0 and all other
                // codes use par.
                if (colorId == 0)
                {
                    return Application.Current.FindResource("OM_FG_Par") as SolidColorBrush;
                }
                else if (colorId == 1)
                {
                    var bdka = Application.Current.FindResource("OM_FG_Buy");
                    return Application.Current.FindResource("OM_FG_Buy") as SolidColorBrush;
                }
                else if (colorId == 2)
                {
                    return Application.Current.FindResource("OM_FG_Sell") as SolidColorBrush;
                }
                return Application.Current.FindResource("OM_FG_Par") as SolidColorBrush;
            }
            else if (type == "4")
            {
                if (colorId == 0)
                {
                    return Application.Current.FindResource("OM_FG_Up") as SolidColorBrush;
                }
                else if (colorId == 1)
                {
                    return Application.Current.FindResource("OM_FG_Down") as SolidColorBrush;
                }
                else if (colorId == 2)
                {
                    // Code 2 builds a new brush from a fixed hex color string on each call instead
                    // of reading a resource. Codes other than 0, 1 and 2 use DataGridFG.
                    return (SolidColorBrush)new BrushConverter().ConvertFromString("#ff1E90FF");
                }
                else
                {
                    return Application.Current.FindResource("DataGridFG") as SolidColorBrush;
                }
            }
            else
            {
                // Codes 1 and 2 return their highlight brushes. Other codes fall through to the
                // general highlight brush below, which only this branch reaches because the other
                // branches all return.
                if (colorId == 1)
                {
                    return Application.Current.FindResource("OM_FG_Up_Highlight") as SolidColorBrush;
                }
                else if (colorId == 2)
                {
                    return Application.Current.FindResource("OM_FG_Down_Highlight") as SolidColorBrush;
                }
            }

            return Application.Current.FindResource("OM_FG_Highlight") as SolidColorBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
