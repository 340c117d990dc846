/*
 * Computes the geometry and colour of a small candlestick bar drawn inside a 23-unit-tall area
 * from an "open,high,low,close" string. The parameter selects which output to return: a brush, the
 * body top, the body bottom, or a fixed extent. Offsets are measured downward from the top, so a
 * higher price gives a smaller number.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;
using I4Framework;


// 計算Kbar長度
namespace TWFutureQuote.Converter
{
    internal class KBarValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value returns 0 for every parameter; a malformed number throws
            // FormatException, and fewer than four fields throws IndexOutOfRangeException.
            if ((string)value == null)
            {
                return 0;
            }
            string[] num = ((string)value).Split(',');
            long open = long.Parse(num[0]);
            long high = long.Parse(num[1]);

            long low = long.Parse(num[2]);
            long close = long.Parse(num[3]);
            // An open above the reported high raises the high to the open.
            if (open > high)
            {
                high = open;
            }
            if (low > high)
            {
                low = open;
            }
            double candle,x;
            // A flat range would divide by zero, so the body is centred at 11.5 to 12.
            if (high - low == 0)
            {
                candle = 11.5;
                x = 12;
            }
            else
            {
                // The right side is long arithmetic with integer division before conversion to
                // double. Example: open 100, high 110, low 90, close 105 gives 23 - 345/20 = 23 -
                // 17 = 6 for the body top and 23 - 230/20 = 12 for the bottom.
                candle = 23 - 23 * ((open > close ? open : close) - low) / (high - low);
                x = 23 - 23 * ((open < close ? open : close) - low) / (high - low);
                // When open equals close the body would have no height, so the bottom is pushed
                // one unit below the top.
                if (candle.Equals(x))
                {
                    x = candle + 1;
                }
            }
            // Parameter "0" picks the par, down or up brush by comparing open with close.
            if ((string)parameter == "0")
            {
                if (open == close)
                {
                    return Func.GetResource("Dock_KBar_Par",null) as SolidColorBrush;
                }
                else if (open > close)
                {
                    return (Func.GetResource("Dock_KBar_Down",null) as SolidColorBrush);
                }
                else if (open < close)
                {
                    return Func.GetResource("Dock_KBar_Up",null) as SolidColorBrush;
                }
            }
            else if ((string)parameter == "1")
            {
                // Parameters "1" and "2" return the body top and bottom, replacing anything
                // outside 0 to 23 with 0.
                if (candle <= 23 && candle >= 0)
                {
                    return candle;
                }
                else
                {
                    return 0;
                }
                 
            }
            else if ((string)parameter == "2")
            {

                if (x <= 23 && x >= 0)
                {
                    return x;
                }
                else
                {
                    return 0;
                }         
            }
            else if ((string)parameter == "3")
            {
                return 0;
            }
            else if ((string)parameter == "4")
            {
                if (high == low)
                {
                    return 0;
                }
                else
                {
                    return 23;
                }
            }
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

}
