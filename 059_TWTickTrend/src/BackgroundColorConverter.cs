/*
 * Maps a signed integer to a brush from the application resources. A positive value gets the up
 * brush, a negative value the down brush and zero the par brush.
 */
using I4Framework;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace TWTickTrend
{
    public class BackgroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast is not guarded, so a null or non-int value throws out of the
            // converter.
            int iVal = (int)value;

            if (iVal > 0)
            {
                return Func.GetResource("DockQuote_FG_Up") as SolidColorBrush;
            }
            else if (iVal < 0)
            {
                return Func.GetResource("DockQuote_FG_Down") as SolidColorBrush;
            }
            else
            {
                return Func.GetResource("DockQuote_FG_Par") as SolidColorBrush;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
