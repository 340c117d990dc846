using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace WPF.MDI
{
    /// <summary>
    /// Gives a readable text brush for a tab background colour: black on light, white on dark.
    /// </summary>
    public class BackgroundToForegroundConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Color color = value is Color c ? c : Colors.Black;
            double luminance = 0.299 * color.R + 0.587 * color.G + 0.114 * color.B;
            return new SolidColorBrush(luminance > 128 ? Colors.Black : Colors.White);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
