/*
 * Maps an integer code to a WPF resource, chosen by the converter parameter string. "1" and "3"
 * give background brushes, "2" gives button Style objects, "4" alternates two detail backgrounds,
 * and any other parameter, null included, gives highlight brushes. Every lookup goes through
 * Application.Current.FindResource, which throws when a key is missing. The as-casts yield null
 * when the resource has another type. Conversion is one-way.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Puzzle.Predefine.Converters
{
    public class BackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed int, or this cast throws InvalidCastException. The
            // parameter must be a string or null.
            int colorId = (int)value;
            string type = (String)parameter;

            if (type == "1" || type == "3")
            {
                // Codes 0 to 4 pick the par, up, down, upper-limit and lower-limit brushes; any
                // other code falls back to par.
                if (colorId == 0)
                {
                    return Application.Current.FindResource("OM_BG_Par") as SolidColorBrush;
                }
                else if (colorId == 1)
                {
                    return Application.Current.FindResource("OM_BG_Up") as SolidColorBrush;
                }
                else if (colorId == 2)
                {
                    return Application.Current.FindResource("OM_BG_Down") as SolidColorBrush;
                }
                else if (colorId == 3)
                {
                    return Application.Current.FindResource("OM_BG_UpperLimit") as SolidColorBrush;
                }
                else if (colorId == 4)
                {
                    return Application.Current.FindResource("OM_BG_LowerLimit") as SolidColorBrush;
                }
                else
                {
                    return Application.Current.FindResource("OM_BG_Par") as SolidColorBrush;
                }
            }
            else if (type == "2")
            {
                // Same five codes as above, but the results are Styles, so this parameter only
                // suits a Style-typed target.
                if (colorId == 0)
                {
                    return Application.Current.FindResource("OrderManager_ButtonStyle_Par") as Style;
                }
                else if (colorId == 1)
                {
                    return Application.Current.FindResource("OrderManager_ButtonStyle_Up") as Style;
                }
                else if (colorId == 2)
                {
                    return Application.Current.FindResource("OrderManager_ButtonStyle_Down") as Style;
                }
                else if (colorId == 3)
                {
                    return Application.Current.FindResource("OrderManager_ButtonStyle_UpperLimit") as Style;
                }
                else if (colorId == 4)
                {
                    return Application.Current.FindResource("OrderManager_ButtonStyle_LowerLimit") as Style;
                }
                return Application.Current.FindResource("OrderManager_ButtonStyle_Par") as Style;
            }
            else if (type == "4")
            {
                // C# remainder keeps the sign: 6 gives 0 and the first background, while 7 gives 1
                // and -7 gives -1, and both of those take the second.
                if (colorId % 2 == 0)
                {
                    return Application.Current.FindResource("Detail.Background1") as SolidColorBrush;
                }
                return Application.Current.FindResource("Detail.Background2") as SolidColorBrush;
            }
            else
            {
                // Only codes 3 and 4 have their own highlight brush; every other code, 1 and 2
                // included, gets the general highlight.
                if (colorId == 3)
                {
                    return Application.Current.FindResource("OM_BG_UpperLimit_Highlight") as SolidColorBrush;
                }
                else if (colorId == 4)
                {
                    return Application.Current.FindResource("OM_BG_LowerLimit_Highlight") as SolidColorBrush;
                }
                else
                {
                    return Application.Current.FindResource("OM_BG_Highlight") as SolidColorBrush;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
