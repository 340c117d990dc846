/*
 * Maps an integer price-state code to a WPF resource, and the binding's ConverterParameter string
 * chooses the kind of resource. Modes "1" and "3" give a background brush, mode "4" gives a button
 * Style, and any other mode gives a highlight brush. Convert only branches on the code and the
 * mode, then fetches each result by key through Func.GetResource. ConvertBack throws, so the
 * converter suits one-way bindings only.
 */
namespace TWWatchList.Converter {
    using System;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows;
    using I4Framework;
    using TWWatchList;
    using System.Windows.Controls;
    
    
    internal class BackgroundColorConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // The bound value must be a boxed Int32; null or any other type makes this unboxing
            // throw.
            Int32 price = (Int32)value;
            // The parameter must be a non-null string, since Equals is called on it below.
            string mode = (string)parameter;
            // Codes 0 to 5 each have their own key, and any other code, such as 6 or -1, falls
            // through to the Par brush. The as cast gives null if the resource found is not a
            // SolidColorBrush.
            if ((mode.Equals("1") || mode.Equals("3"))) {
                if ((price == 0)) {
                    return (Func.GetResource("DockQuote_BG_Par", null) as SolidColorBrush);
                }
                if ((price == 1)) {
                    return (Func.GetResource("DockQuote_BG_Up", null) as SolidColorBrush);
                }
                if ((price == 2)) {
                    return (Func.GetResource("DockQuote_BG_Down", null) as SolidColorBrush);
                }
                if ((price == 3)) {
                    return (Func.GetResource("DockQuote_BG_UpperLimit", null) as SolidColorBrush);
                }
                if ((price == 4)) {
                    return (Func.GetResource("DockQuote_BG_LowerLimit", null) as SolidColorBrush);
                }
                if ((price == 5)) {
                    return (Func.GetResource("DockQuote_BG_Update", null) as SolidColorBrush);
                }
                return (Func.GetResource("DockQuote_BG_Par", null) as SolidColorBrush);
            }
            else {
                // This branch returns a Style rather than a brush, so it only fits a target
                // property that takes a Style.
                if (mode.Equals("4")) {
                    if ((price == 0)) {
                        return (Func.GetResource("DockQuoteButton_Par", null) as Style);
                    }
                    if ((price == 1)) {
                        return (Func.GetResource("DockQuoteButton_Up", null) as Style);
                    }
                    if ((price == 2)) {
                        return (Func.GetResource("DockQuoteButton_Down", null) as Style);
                    }
                    if ((price == 3)) {
                        return (Func.GetResource("DockQuoteButton_UpperLimit", null) as Style);
                    }
                    if ((price == 4)) {
                        return (Func.GetResource("DockQuoteButton_LowerLimit", null) as Style);
                    }
                    if ((price == 5)) {
                        return (Func.GetResource("DockQuoteButton_Update", null) as Style);
                    }
                    return (Func.GetResource("DockQuoteButton_Par", null) as Style);
                } else {
                    // The remaining modes tell apart only codes 3 and 4; codes 0, 1, 2, 5 and any
                    // other code share the plain highlight brush.
                    if ((price == 3)) {
                        return Func.GetResource("TWWatchList_BG_UpperLimit_Highlight", null) as SolidColorBrush;
                    }
                    if ((price == 4)) {
                        return Func.GetResource("TWWatchList_BG_LowerLimit_Highlight", null) as SolidColorBrush;
                    }
                    return Func.GetResource("TWWatchList_BG_Highlight", null) as SolidColorBrush;
                }
            }
        }
        
        /// <summary>
        /// Always throws, so a TwoWay or OneWayToSource binding fails when it writes back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
