/*
 * Maps an integer market flag to a brush or a button style for WPF bindings, and the converter
 * parameter chooses the kind of result. Parameters "1" and "3" give background brushes, "2" gives
 * button styles, and any other parameter gives highlight brushes. Every lookup goes through
 * Func.GetResource by key. Unknown flags fall back to the par resource or to the plain highlight
 * brush.
 */
using I4Framework;
using System;
using System.Globalization;
using System.Windows.Data;

namespace TWOptionCompositeOffset.Converter
{
    class BackgroundColorConverter : IValueConverter
    {
        /// <summary>
        /// The bound value must be a boxed int and the parameter a string, or these casts throw
        /// InvalidCastException.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int type = (int)value;
            string para = (string)parameter;

            // 1-Cell, 3-頂端;
            if (para == "1" || para == "3")
            {
                // Flags are compared to MarketFlag members cast to int, and the as cast yields
                // null when the resource found is not a SolidColorBrush.
                if (type == (int)MarketFlag.Par)
                    return Func.GetResource("TWOptionCompositeOffset_BG_Par") as System.Windows.Media.SolidColorBrush;
                else if (type == (int)MarketFlag.Up)
                    return Func.GetResource("TWOptionCompositeOffset_BG_Up") as System.Windows.Media.SolidColorBrush;
                else if (type == (int)MarketFlag.Down)
                    return Func.GetResource("TWOptionCompositeOffset_BG_Down") as System.Windows.Media.SolidColorBrush;
                else if (type == (int)MarketFlag.UpperLimit)
                    return Func.GetResource("TWOptionCompositeOffset_BG_UpperLimit") as System.Windows.Media.SolidColorBrush;
                else if (type == (int)MarketFlag.LowerLimit)
                    return Func.GetResource("TWOptionCompositeOffset_BG_LowerLimit") as System.Windows.Media.SolidColorBrush;
                else
                    return Func.GetResource("TWOptionCompositeOffset_BG_Par") as System.Windows.Media.SolidColorBrush;
            }
            // 2-Button;
            else if (para == "2")
            {
                // Uses the same flag order as the background branch, but these resources are Style
                // objects, so this parameter only suits a Style target.
                if (type == (int)MarketFlag.Par)
                    return Func.GetResource("TWOptionCompositeOffset_ButtonStyle_Par") as System.Windows.Style;
                else if (type == (int)MarketFlag.Up)
                    return Func.GetResource("TWOptionCompositeOffset_ButtonStyle_Up") as System.Windows.Style;
                else if (type == (int)MarketFlag.Down)
                    return Func.GetResource("TWOptionCompositeOffset_ButtonStyle_Down") as System.Windows.Style;
                else if (type == (int)MarketFlag.UpperLimit)
                    return Func.GetResource("TWOptionCompositeOffset_ButtonStyle_UpperLimit") as System.Windows.Style;
                else if (type == (int)MarketFlag.LowerLimit)
                    return Func.GetResource("TWOptionCompositeOffset_ButtonStyle_LowerLimit") as System.Windows.Style;
                else
                    return Func.GetResource("TWOptionCompositeOffset_ButtonStyle_Par") as System.Windows.Style;
            }
            // 4-Highlight
            else
            {
                // Any parameter other than "1", "2" or "3" lands here, including null. Only the
                // two limit flags get their own highlight brushes, so Up and Down share the plain
                // one.
                if (type == (int)MarketFlag.UpperLimit)
                    return Func.GetResource("TWOptionCompositeOffset_BG_UpperLimit_Highlight") as System.Windows.Media.SolidColorBrush;
                else if (type == (int)MarketFlag.LowerLimit)
                    return Func.GetResource("TWOptionCompositeOffset_BG_LowerLimit_Highlight") as System.Windows.Media.SolidColorBrush;
                else
                    return Func.GetResource("TWOptionCompositeOffset_BG_Highlight") as System.Windows.Media.SolidColorBrush;
            }
        }

        /// <summary>
        /// Conversion is one way: converting back throws, so bindings that use this converter
        /// cannot write to their source.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
