/*
 * A WPF binding converter that turns an integer code into a foreground brush taken from named
 * resources, with the string ConverterParameter picking the table. Tables "1" and "5" map
 * price-state codes 0 to 4, "3" maps buy and sell codes, and "4" colors by the sign of the value.
 * Any other parameter uses a limit-colored fallback. A missing resource comes back as null through
 * the as casts.
 */
using I4Framework;
using System;
using System.Windows.Data;


namespace RenteTo.Converter
{
    class ForegroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,object parameter, System.Globalization.CultureInfo culture)
        {
            // Same preconditions as the background converter: the value must be a boxed int and
            // the parameter a non-null string, or an exception is thrown.
            int val = (int)value;
            string para = (string)parameter;

            // Codes 0 to 4 pick the par, up, down, upper-limit and lower-limit brushes. Any other
            // code, such as 5, falls back to par.
            if (para.Equals("1"))//正常
            {
                if (val == 0)
                    return Func.GetResource("DockQuote_FG_Par") as System.Windows.Media.SolidColorBrush;
                else if (val == 1)
                    return Func.GetResource("DockQuote_FG_Up") as System.Windows.Media.SolidColorBrush;
                else if (val == 2)
                    return Func.GetResource("DockQuote_FG_Down") as System.Windows.Media.SolidColorBrush;
                else if (val == 3)
                    return Func.GetResource("DockQuote_FG_UpperLimit") as System.Windows.Media.SolidColorBrush;
                else if (val == 4)
                    return Func.GetResource("DockQuote_FG_LowerLimit") as System.Windows.Media.SolidColorBrush;
                else
                    return Func.GetResource("DockQuote_FG_Par") as System.Windows.Media.SolidColorBrush;
            }
            // Code 1 selects the buy brush and code 2 the sell brush, while 0 and any other code
            // use par.
            if (para.Equals("3"))//買賣
            {
                if (val == 0)
                    return Func.GetResource("DockQuote_FG_Par") as System.Windows.Media.SolidColorBrush;
                else if (val == 1)
                {
                    Func.GetResource("DockQuote_FG_Buy");
                    return Func.GetResource("DockQuote_FG_Buy") as System.Windows.Media.SolidColorBrush;
                }
                else if (val == 2)
                    return Func.GetResource("DockQuote_FG_Sell") as System.Windows.Media.SolidColorBrush;
                else
                    return Func.GetResource("DockQuote_FG_Par") as System.Windows.Media.SolidColorBrush;
            }

            // Looks only at the sign: for example, +15 gives the up brush, -3 gives the down
            // brush, and 0 gives par.
            if (para.Equals("4"))//最新成交價
            {
                if (val > 0)
                    return Func.GetResource("DockQuote_FG_Up") as System.Windows.Media.SolidColorBrush;
                else if (val < 0)
                    return Func.GetResource("DockQuote_FG_Down") as System.Windows.Media.SolidColorBrush;
                else
                    return Func.GetResource("DockQuote_FG_Par") as System.Windows.Media.SolidColorBrush;
            }
            // Same mapping as parameter "1".
            if (para.Equals("5"))//正常特殊
            {
                if (val == 0)
                    return Func.GetResource("DockQuote_FG_Par") as System.Windows.Media.SolidColorBrush;
                else if (val == 1)
                    return Func.GetResource("DockQuote_FG_Up") as System.Windows.Media.SolidColorBrush;
                else if (val == 2)
                    return Func.GetResource("DockQuote_FG_Down") as System.Windows.Media.SolidColorBrush;
                else if (val == 3)
                    return Func.GetResource("DockQuote_FG_UpperLimit") as System.Windows.Media.SolidColorBrush;
                else if (val == 4)
                    return Func.GetResource("DockQuote_FG_LowerLimit") as System.Windows.Media.SolidColorBrush;
                else
                    return Func.GetResource("DockQuote_FG_Par") as System.Windows.Media.SolidColorBrush;
            }

            // Unknown parameter: code 2 gives the lower-limit brush, and 1 or any other code gives
            // the upper-limit brush.
            if (val == 1)
                return Func.GetResource("DockQuote_FG_UpperLimit") as System.Windows.Media.SolidColorBrush;
            else if (val == 2)
                return Func.GetResource("DockQuote_FG_LowerLimit") as System.Windows.Media.SolidColorBrush;
            else
                return Func.GetResource("DockQuote_FG_UpperLimit") as System.Windows.Media.SolidColorBrush;
        }

        /// <summary>
        /// One-way only, since converting back throws.
        /// </summary>
        public object ConvertBack(object value, System.Type targetType, object parameter,
         System.Globalization.CultureInfo culture)
        {
            throw new System.NotImplementedException();
        }
    }
}
