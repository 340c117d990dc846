/*
 * Supplies a theme background brush for an integer state code when the binding's
 * ConverterParameter is the string "1"; any other parameter returns the bound value untouched.
 * Codes 0 to 4 select the DockQuote_BG_ keys Par, Up, Down, UpperLimit and LowerLimit, and every
 * other code, for example 5, falls back to Par.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace TWBidAskDetail.Converter
{
    class BackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The int unboxing happens before the parameter test, so a null or non-int value
            // throws even when no brush is wanted.
            int _value = (int)value;
            if ((string)parameter == "1")
            {
                if (_value == 0)
                {
                    return I4Framework.Func.GetResource("DockQuote_BG_Par") as SolidColorBrush;
                }
                else if (_value == 1)
                {
                    return I4Framework.Func.GetResource("DockQuote_BG_Up") as SolidColorBrush;
                }
                else if (_value == 2)
                {
                    return I4Framework.Func.GetResource("DockQuote_BG_Down") as SolidColorBrush;
                }
                else if (_value == 3)
                {
                    return I4Framework.Func.GetResource("DockQuote_BG_UpperLimit") as SolidColorBrush;
                }
                else if (_value == 4)
                {
                    return I4Framework.Func.GetResource("DockQuote_BG_LowerLimit") as SolidColorBrush;
                }
                else
                {
                    return I4Framework.Func.GetResource("DockQuote_BG_Par") as SolidColorBrush;
                }
            }
            else
            {
                return value;
            }
        }

        public object ConvertBack(object value,Type targetType,object parameter, CultureInfo culture)
        {
            // Only source-to-target conversion is supported.
            throw new NotImplementedException();

        }
    }
}
