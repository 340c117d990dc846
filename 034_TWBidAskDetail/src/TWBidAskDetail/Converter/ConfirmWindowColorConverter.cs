/*
 * Turns a string tag into a brush for the confirm window's data grid, using the foreground set
 * when ConverterParameter is "FG" and the background set otherwise. Known tags map to theme
 * resources, any other non-blank string is parsed as a color, and null or blank values get the
 * matching Default resource.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;


namespace TWBidAskDetail.converter
{
    class ConfirmWindowColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both casts require strings; a non-string value or parameter throws
            // InvalidCastException, while null passes through.
            string _value = (string)value;
            string _parameter = (string)parameter;
            // Null becomes empty so the tag comparisons and the blank check below treat it as "no
            // color given".
            if (_value == null) { _value = ""; }
            if (_parameter == "FG")
            {
                if (_value == "Header")
                {
                    return I4Framework.Func.GetResource("Dock_ConfirmWindow_DataGridFG_Header") as SolidColorBrush;
                }
                else if (_value == "Data")
                {
                    return I4Framework.Func.GetResource("Dock_ConfirmWindow_DataGridFG_Data") as SolidColorBrush;
                }
                else if (_value == "Buy")
                {
                    return I4Framework.Func.GetResource("Dock_ConfirmWindow_DataGridFG_Buy") as SolidColorBrush;
                }
                else if (_value == "Sell")
                {
                    return I4Framework.Func.GetResource("Dock_ConfirmWindow_DataGridFG_Sell") as SolidColorBrush;
                }
                else if (_value == "Contract")
                {
                    return I4Framework.Func.GetResource("Dock_ConfirmWindow_DataGridFG_Contract") as SolidColorBrush;
                }
                else
                {
                    // Free-form values are parsed as WPF colors, so "Red" or "#FF0000" yield a new
                    // brush, while an unparsable string makes ColorConverter throw instead of
                    // falling back to Default.
                    if (!string.IsNullOrWhiteSpace(_value))
                        return new SolidColorBrush((Color)ColorConverter.ConvertFromString(_value));
                    else
                        return I4Framework.Func.GetResource("Dock_ConfirmWindow_DataGridFG_Default") as SolidColorBrush;
                }
            }
            else
            {
                // Any parameter other than "FG", including null, lands here, where only Header and
                // Data are named resources and every other non-blank tag goes to color parsing.
                if (_value == "Header")
                {
                    return I4Framework.Func.GetResource("Dock_ConfirmWindow_DataGridBG_Header") as SolidColorBrush;
                }
                else if (_value == "Data")
                {
                    return I4Framework.Func.GetResource("Dock_ConfirmWindow_DataGridBG_Data") as SolidColorBrush;
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(_value))
                        return new SolidColorBrush((Color)ColorConverter.ConvertFromString(_value));
                    else
                        return I4Framework.Func.GetResource("Dock_ConfirmWindow_DataGridBG_Default") as SolidColorBrush;
                }
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();

        }
    }

}
