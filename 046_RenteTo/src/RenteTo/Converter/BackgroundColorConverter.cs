/*
 * A WPF binding converter that maps an integer state code to a brush or a Style, where the
 * ConverterParameter string picks the mapping table. Most branches fetch named resources through
 * Func.GetResource and cast them with as, so a missing or wrong-typed resource yields null instead
 * of throwing. Parameters "4" and "6" return Style objects rather than brushes. Any unmatched
 * parameter falls through to a highlight mapping.
 */
using I4Framework;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
namespace RenteTo.Converter
{
    class BackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value must be a boxed int and the parameter a string, or a cast error is
            // thrown. A null parameter throws on Equals.
            int val = (int)value;
            string para = (string)parameter;

            // Codes 0 to 5 map to the par, up, down, upper-limit, lower-limit and update brushes,
            // and any other code falls back to par. For example, value 2 with parameter "3" gives
            // DockQuote_BG_Down.
            if (para.Equals("1") || para.Equals("3"))//正常
            {
                if (val == 0)
                    return Func.GetResource("DockQuote_BG_Par") as System.Windows.Media.SolidColorBrush;
                else if (val == 1)
                    return Func.GetResource("DockQuote_BG_Up") as System.Windows.Media.SolidColorBrush;
                else if (val == 2)
                    return Func.GetResource("DockQuote_BG_Down") as System.Windows.Media.SolidColorBrush;
                else if (val == 3)
                    return Func.GetResource("DockQuote_BG_UpperLimit") as System.Windows.Media.SolidColorBrush;
                else if (val == 4)
                    return Func.GetResource("DockQuote_BG_LowerLimit") as System.Windows.Media.SolidColorBrush;
                else if (val == 5)
                    return Func.GetResource("DockQuote_BG_Update") as System.Windows.Media.SolidColorBrush;
                else
                    return Func.GetResource("DockQuote_BG_Par") as System.Windows.Media.SolidColorBrush;
            }
            // Uses the same code table as above but returns button Styles.
            if (para.Equals("4"))//正常button
            {
                if (val == 0)
                    return Func.GetResource("DockQuoteButton_Par") as Style;
                else if (val == 1)
                    return Func.GetResource("DockQuoteButton_Up") as Style;
                else if (val == 2)
                    return Func.GetResource("DockQuoteButton_Down") as Style;
                else if (val == 3)
                    return Func.GetResource("DockQuoteButton_UpperLimit") as Style;
                else if (val == 4)
                    return Func.GetResource("DockQuoteButton_LowerLimit") as Style;
                else if (val == 5)
                    return Func.GetResource("DockQuoteButton_Update") as Style;
                else
                    return Func.GetResource("DockQuoteButton_Par") as Style;
            }
            // Only codes 0 to 2 are distinct here. Code 1 builds a brush from a hex color, code 2
            // builds one from a named color, and every other code gives the par resource.
            if (para.Equals("5"))//未連線1
            {
                if (val == 0)
                    return Func.GetResource("DockQuote_BG_Par") as System.Windows.Media.SolidColorBrush;
                else if (val == 1)
                    return (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("#CCCCCC");
                else if (val == 2)
                    return (System.Windows.Media.SolidColorBrush)new System.Windows.Media.BrushConverter().ConvertFromString("SkyBlue");
                else
                    return Func.GetResource("DockQuote_BG_Par") as System.Windows.Media.SolidColorBrush;
            }
            // Works like parameter "4" but has no branch for code 5, so 5 falls back to the par
            // style.
            if (para.Equals("6"))//未連線1 button
            {
                if (val == 0)
                    return Func.GetResource("DockQuoteButton_Par") as Style;
                else if (val == 1)
                    return Func.GetResource("DockQuoteButton_Up") as Style;
                else if (val == 2)
                    return Func.GetResource("DockQuoteButton_Down") as Style;
                else if (val == 3)
                    return Func.GetResource("DockQuoteButton_UpperLimit") as Style;
                else if (val == 4)
                    return Func.GetResource("DockQuoteButton_LowerLimit") as Style;
                else
                    return Func.GetResource("DockQuoteButton_Par") as Style;
            }
            // Tests only the sign: a negative value gives green, while zero or a positive value
            // gives red.
            if (para.Equals("7"))//未連線2
            {
                if (val < 0) return System.Windows.Media.Brushes.Green;
                else return System.Windows.Media.Brushes.Red;
            }
            // Only the limit codes 3 and 4 change the brush. Every other code, including 0 to 2,
            // returns the target-quote background.
            if (para.Equals("8"))//targetquote
            {
                var defaultc = Func.GetResource("RenteTo.TargetQuote.Background") as SolidColorBrush;
                if (val == 0)
                    return defaultc;
                else if (val == 1)
                    return defaultc;
                else if (val == 2)
                    return defaultc;
                else if (val == 3)
                    return Func.GetResource("DockQuote_BG_UpperLimit") as System.Windows.Media.SolidColorBrush;
                else if (val == 4)
                    return Func.GetResource("DockQuote_BG_LowerLimit") as System.Windows.Media.SolidColorBrush;
                else return defaultc;
            }
            // Ignores the value entirely.
            if (para.Equals("9"))
            {
                return System.Windows.Media.Brushes.Blue;
            }


            // Reached for any other parameter string: 3 and 4 give limit highlight brushes, and
            // every other code gives the option-trader highlight.
            if (val == 3)
                return Func.GetResource("DockQuot_BG_UpperLimit_Highlight") as System.Windows.Media.SolidColorBrush;
            else if (val == 4)
                return Func.GetResource("DockQuot_BG_LowerLimit_Highlight") as System.Windows.Media.SolidColorBrush;
            else
                return Func.GetResource("RenteTo.OptionTrader_BG_Highlight") as System.Windows.Media.SolidColorBrush;
        }

        /// <summary>
        /// Converting back to the source is unsupported and throws, so bindings that use this
        /// converter must not write back.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter,
         System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }

}
