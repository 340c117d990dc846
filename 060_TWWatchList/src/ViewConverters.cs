using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using TCoreAPI;

namespace TWWatchList
{
    /// <summary>A found symbol as the search box's text: "ID Name".</summary>
    public class SymbolLookupDataToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is SymbolLookupData data ? data.ID + " " + data.Name : value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// A size taken from another (a font size, or an element's width or height): the value times
    /// the first number of the parameter ("0.212;0.173" gives 0.212 times), or the value itself
    /// without one. The view's Mc1, Mc2, Dc2 and Fc2 resources are this converter.
    /// </summary>
    public class FontSizeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || value == DependencyProperty.UnsetValue) return DependencyProperty.UnsetValue;
            double size = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            string factor = (parameter as string ?? "").Split(';')[0];
            return double.TryParse(factor, NumberStyles.Float, CultureInfo.InvariantCulture, out double f) ? size * f : size;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>The view declares the size converter under these names too.</summary>
    public class Font2SizeConverter : FontSizeConverter { }

    public class FontSize2Converter : FontSizeConverter { }

    /// <summary>
    /// Foreground of a quote text: from a colour code (0-4 as getColorType gives) the DockQuote_FG
    /// brush; without a code (the first value) the binding's fallback colour stays.
    /// </summary>
    public class StatusColorConverter : IValueConverter, IMultiValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is int code ? new Converter.ForegroundColorConverter().Convert(code, targetType, "1", culture) : DependencyProperty.UnsetValue;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values != null && values.Length > 0 ? Convert(values[0], targetType, parameter, culture) : DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
