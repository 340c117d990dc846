/*
 * Builds a Thickness from three bound numbers. The right margin is half the first, the bottom
 * margin is half the second minus the third, and left and top stay zero.
 */
using I4Framework;
using System;
using System.Windows;
using System.Windows.Data;

namespace TWTickTrend
{
    public class MarginConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // E.g. 200, 100 and 10 give right 100 and bottom 40. Fewer than three values, or a
                // non-numeric one, lands in the catch.
                return new Thickness(System.Convert.ToDouble(0), System.Convert.ToDouble(0), System.Convert.ToDouble(values[0]) / 2, System.Convert.ToDouble(values[1]) / 2 - System.Convert.ToDouble(values[2]));
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.系統, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return new Thickness(0, 0, 0, 0);
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
