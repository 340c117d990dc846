/*
 * Turns an integer price-state code into a WPF background resource for data binding, with the
 * converter parameter choosing the mapping. Every branch looks up a named resource through
 * Func.GetResource and casts it with "as", so a missing resource or one of the wrong type yields
 * null rather than an exception. The binding is one-way.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;
using I4Framework;
using System.Windows;

// 大小暠Bg
namespace TWFutureQuote.Converter
{
    internal class BackgroundColorConverter : IValueConverter
    {
        /// <summary>
        /// The value must be a boxed int, because unboxing anything else throws
        /// InvalidCastException and a null value throws NullReferenceException; a null parameter
        /// falls through to the last branch.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int i = (int)value;
            string flag = (string)parameter;
            // Flags "1" and "3" share one brush table in which codes 0 through 5 each have their
            // own key.
            if (flag == "1" || flag == "3")
            {
                if (i == 0)
                {
                    return Func.GetResource("DockQuote_BG_Par", null) as SolidColorBrush;
                }
                else if (i == 1)
                {
                    return Func.GetResource("DockQuote_BG_Up", null) as SolidColorBrush;
                }
                else if (i == 2)
                {
                    return Func.GetResource("DockQuote_BG_Down", null) as SolidColorBrush;
                }
                else if (i == 3)
                {
                    return Func.GetResource("DockQuote_BG_UpperLimit", null) as SolidColorBrush;
                }
                else if (i == 4)
                {
                    return Func.GetResource("DockQuote_BG_LowerLimit", null) as SolidColorBrush;
                }
                else if (i == 5)
                {
                    return Func.GetResource("DockQuote_BG_Update", null) as SolidColorBrush;
                }
                else
                {
                    // Codes outside 0 to 5 use the same brush as code 0.
                    return Func.GetResource("DockQuote_BG_Par", null) as SolidColorBrush;
                }
            }
            else if (flag == "4")
            {
                // Flag "4" returns a Style rather than a brush, so it must be bound to a Style
                // property; its codes map the same way as the brush table.
                if (i == 0)
                {
                    return Func.GetResource("DockQuoteButton_Par",null) as Style;
                }
                else if (i == 1)
                {
                    return Func.GetResource("DockQuoteButton_Up",null) as Style;
                }
                else if (i == 2)
                {
                    return Func.GetResource("DockQuoteButton_Down",null) as Style;
                }
                else if (i == 3)
                {
                    return Func.GetResource("DockQuoteButton_UpperLimit",null) as Style;
                }
                else if (i == 4)
                {
                    return Func.GetResource("DockQuoteButton_LowerLimit",null) as Style;
                }
                else if (i == 5)
                {
                    return Func.GetResource("DockQuoteButton_Update", null) as Style;
                }
                else
                {
                    return Func.GetResource("DockQuoteButton_Par",null) as Style;
                }

            }
            else
            {
                // Any other flag, including null, uses highlight mode: only the limit codes 3 and
                // 4 keep their own brushes, and all other codes, including 0, get the highlight
                // brush.
                if (i == 3)
                {
                    return Func.GetResource("DockQuote_BG_UpperLimit",null) as SolidColorBrush;
                }
                else if (i == 4)
                {
                    return Func.GetResource("DockQuote_BG_LowerLimit",null) as SolidColorBrush;
                }
                else
                {
                    return Func.GetResource("FutureTW_BG_Highlight",null) as SolidColorBrush;
                }
            }
        }

        /// <summary>
        /// Converting back is not supported, so this converter only works in one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
