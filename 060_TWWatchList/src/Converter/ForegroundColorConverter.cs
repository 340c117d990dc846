/*
 * Picks a foreground brush for an integer price-state code, and the binding's ConverterParameter
 * string selects one of four key sets: mode "1", mode "3", mode "4", or any other mode as the
 * highlight set. Each branch compares the code against fixed values and looks the brush up by key
 * through Func.GetResource. The result is cast with as, so a resource that is not a
 * SolidColorBrush yields null. ConvertBack throws, so bindings must be one-way.
 */
namespace TWWatchList.Converter {
    using System;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows;
    using I4Framework;
    using TWWatchList;
    using System.Windows.Controls;
    
    
    internal class ForegroundColorConverter : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Unboxing requires the value to be an Int32; null or another type throws here.
            Int32 price = (Int32)value;
            // A null parameter makes the Equals calls below throw, so every binding must supply a
            // mode string.
            string mode = (string)parameter;
            // Unlike the background converter, mode "3" is not grouped with "1" here. Mode "1" has
            // no case for code 5, so 5 gets the Par brush like any unlisted code.
            if ((mode.Equals("1"))) {
                if ((price == 0)) {
                    return (Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush);
                }
                if ((price == 1)) {
                    return (Func.GetResource("DockQuote_FG_Up", null) as SolidColorBrush);
                }
                if ((price == 2)) {
                    return (Func.GetResource("DockQuote_FG_Down", null) as SolidColorBrush);
                }
                if ((price == 3)) {
                    return (Func.GetResource("DockQuote_FG_UpperLimit", null) as SolidColorBrush);
                }
                if ((price == 4)) {
                    return (Func.GetResource("DockQuote_FG_LowerLimit", null) as SolidColorBrush);
                }
                return (Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush);
            }
            else {
                // Mode "3" tells apart only codes 1 and 2, through the Buy and Sell keys; 0, 3, 4
                // and every other code get Par.
                if (mode.Equals("3")) {
                    if ((price == 0)) {
                        return (Func.GetResource("TWWatchList_FG_Par", null) as SolidColorBrush);
                    }
                    if ((price == 1)) {
                        Func.GetResource("TWWatchList_FG_Buy", null);
                        return (Func.GetResource("TWWatchList_FG_Buy", null) as SolidColorBrush);
                    }
                    if ((price == 2)) {
                        return (Func.GetResource("TWWatchList_FG_Sell", null) as SolidColorBrush);
                    }
                    return (Func.GetResource("TWWatchList_FG_Par", null) as SolidColorBrush);
                }
                else {
                    // In mode "4", codes 0 and 3 and every unlisted code share the Par_BuySell
                    // brush; only 1 and 2 differ.
                    if (mode.Equals("4")) {
                        if ((price == 0)) {
                            return (Func.GetResource("TWWatchList_FG_Par_BuySell", null) as SolidColorBrush);
                        }
                        if ((price == 1)) {
                            return (Func.GetResource("TWWatchList_FG_Up", null) as SolidColorBrush);
                        }
                        if ((price == 2)) {
                            return (Func.GetResource("TWWatchList_FG_Down", null) as SolidColorBrush);
                        }
                        if ((price == 3)) {
                            return (Func.GetResource("TWWatchList_FG_Par_BuySell", null) as SolidColorBrush);
                        }
                        return (Func.GetResource("TWWatchList_FG_Par_BuySell", null) as SolidColorBrush);
                    } else {
                        // Reached for any other mode string, for example "2"; codes other than 1
                        // and 2 get the plain highlight brush.
                        if ((price == 1)) {
                            return Func.GetResource("TWWatchList_FG_Up_Highlight", null) as SolidColorBrush;
                        }
                        if ((price == 2)) {
                            return Func.GetResource("TWWatchList_FG_Down_Highlight", null) as SolidColorBrush;
                        }
                        return Func.GetResource("TWWatchList_FG_Highlight", null) as SolidColorBrush;
                    }
                }
            }
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
