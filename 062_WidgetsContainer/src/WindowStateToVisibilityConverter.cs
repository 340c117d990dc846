/*
 * Maps a bound WindowState to Visibility: Visible for Minimized, and Collapsed for every other
 * state, for null and for a non-WindowState value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace WidgetsContainer
{
    /// <summary>Visible while the bound window is minimized, collapsed otherwise.</summary>
    public class WindowStateToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is WindowState state && state == WindowState.Minimized ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way only: a binding that writes the value back throws here.
            throw new NotSupportedException();
        }
    }
}
