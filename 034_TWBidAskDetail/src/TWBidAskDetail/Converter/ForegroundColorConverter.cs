/*
 * Chooses a theme foreground brush from an integer state code when ConverterParameter equals "1",
 * and otherwise returns the bound value as is. Codes 0 through 4 map to the Par, Up, Down,
 * UpperLimit and LowerLimit keys under DockQuote_FG_, with unknown codes such as -1 or 7 drawn as
 * Par.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace TWBidAskDetail.Converter
{
    class ForegroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing runs before the parameter test, so the bound value must be a boxed int in
            // every mode.
            int _value = (int)value;
            if ((string)parameter == "1")
            {
                if (_value == 0)
                {
                    // A resource that is not a SolidColorBrush becomes null through the as cast.
                    return I4Framework.Func.GetResource("DockQuote_FG_Par") as SolidColorBrush;
                }
                else if (_value == 1)
                {
                    return I4Framework.Func.GetResource("DockQuote_FG_Up") as SolidColorBrush;
                }
                else if (_value == 2)
                {
                    return I4Framework.Func.GetResource("DockQuote_FG_Down") as SolidColorBrush;
                }
                else if (_value == 3)
                {
                    return I4Framework.Func.GetResource("DockQuote_FG_UpperLimit") as SolidColorBrush;
                }
                else if (_value == 4)
                {
                    return I4Framework.Func.GetResource("DockQuote_FG_LowerLimit") as SolidColorBrush;
                }
                else
                {
                    return I4Framework.Func.GetResource("DockQuote_FG_Par") as SolidColorBrush;
                }
            }
            else
            {
                return value;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion is one-way; binding back to the source throws.
            throw new NotImplementedException();
        }
    }
}
