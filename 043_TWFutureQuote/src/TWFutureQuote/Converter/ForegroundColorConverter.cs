/*
 * Maps an integer price-state code to a foreground brush resource for WPF binding, with the string
 * parameter selecting one of several colour schemes. Each branch fetches a named resource through
 * Func.GetResource and casts it with "as", so an absent or mistyped resource gives null. Every
 * scheme falls back to the par brush for codes it does not list.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;
using I4Framework;

// 大小暠FG
namespace TWFutureQuote.Converter
{
    internal class ForegroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing requires the value to be an int; a null or other type throws before any
            // flag is checked.
            int i = (int)value;
            string flag = (string)parameter;
            // Flag "1" gives codes 0 to 4 their own par, up, down, upper-limit and lower-limit
            // brushes.
            if (flag == "1")
            {
                if (i == 0)
                {
                    return Func.GetResource("DockQuote_FG_Par",null) as SolidColorBrush;
                }
                else if (i == 1)
                {
                    return Func.GetResource("DockQuote_FG_Up",null) as SolidColorBrush;
                }
                else if (i == 2)
                {
                    return Func.GetResource("DockQuote_FG_Down",null) as SolidColorBrush;
                }
                else if (i == 3)
                {
                    return Func.GetResource("DockQuote_FG_UpperLimit",null) as SolidColorBrush;
                }
                else if (i == 4)
                {
                    return Func.GetResource("DockQuote_FG_LowerLimit",null) as SolidColorBrush;
                }
                else
                {
                    return Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush;
                }
            }
            else if (flag == "3")
            {
                // Flag "3" colours code 1 with the buy brush and code 2 with the sell brush
                // instead of up and down, and has no limit colours.
                if (i == 0)
                {
                    return Func.GetResource("DockQuote_FG_Par",null) as SolidColorBrush;
                }
                else if (i == 1)
                {
                    // FG_Buy
                    Func.GetResource("DockQuote_FG_Buy",null);
                    return Func.GetResource("DockQuote_FG_Buy",null) as SolidColorBrush;
                }
                else if (i == 2)
                {
                    return Func.GetResource("DockQuote_FG_Sell",null) as SolidColorBrush;
                }
                else
                {
                    return Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush;
                }
            }
            else if (flag == "4")
            {
                // Flag "4" uses up and down brushes for codes 1 and 2, but limit code 3 and every
                // other code fall back to the par brush.
                if (i == 0)
                {
                    return Func.GetResource("DockQuote_FG_Par",null) as SolidColorBrush;
                }
                else if (i == 1)
                {
                    return Func.GetResource("DockQuote_FG_Up",null) as SolidColorBrush;
                }
                else if (i == 2)
                {
                    return Func.GetResource("DockQuote_FG_Down",null) as SolidColorBrush;
                }
                else if (i == 3)
                {
                    return Func.GetResource("DockQuote_FG_Par",null) as SolidColorBrush;
                }
                else
                {
                    return Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush;
                }
            }
            else
            {
                // Any other flag, including null, uses the highlight variants for codes 1 and 2
                // and par for everything else.
                if (i == 1)
                {
                    return Func.GetResource("DockQuote_FG_Up_Highlight",null) as SolidColorBrush;
                }
                else if (i == 2)
                {
                    return Func.GetResource("DockQuote_FG_Down_Highlight",null) as SolidColorBrush;
                }
                else
                {
                    return Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush;
                }
            }
        }

        /// <summary>
        /// Only one-way conversion is supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
