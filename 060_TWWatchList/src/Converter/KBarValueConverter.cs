/*
 * Turns a comma-separated bar string of open, high, low and close into one value for drawing a
 * candlestick, with the mode string in ConverterParameter choosing which value. Mode "0" returns
 * the body brush by comparing open with close. Modes "1" and "2" return the body's top and bottom
 * on a 0 to 23 scale, with high at 0 and low at 23. Modes "3" and "4" return constants. A flat
 * bar, where high equals low, takes its own branch, so the scaling never divides by zero.
 */
namespace TWWatchList.Converter {
    using System;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows;
    using I4Framework;
    using TWWatchList;
    using System.Windows.Controls;
    
    
    internal class KBarValueConverter : IValueConverter {
        /// <summary>
        /// 0 先開收盤 收盤-開盤方塊顏色
        /// 1 先開最低 最低- ((先開&gt;先收)?先開:先收) 上影線
        /// 2 最高-((先開&lt;先收)?先開:先收) 下影線
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // 輸入值("開高低收量")、參數("模式 0 1 2 3 4 normal, up,down,separator,view")
            string barInfo = (string)value;
            string mode = (string)parameter;
            // A null input returns a boxed Int32 0, while the positions elsewhere are boxed
            // doubles, so the target must accept both.
            if ((barInfo == null)) {
                return 0;
            }
            // 轉換值
            string[] bars = barInfo.Split(',');
            // At least four fields are needed or indexing throws. A field that fails to parse
            // becomes 0, because TryParse writes 0 on failure.
            long outputValue = 0;
            long.TryParse(bars[0], out outputValue);
            long open = outputValue;
            long.TryParse(bars[1], out outputValue);
            long high = outputValue;
            long.TryParse(bars[2], out outputValue);
            long low = outputValue;
            long.TryParse(bars[3], out outputValue);
            long close = outputValue;
            // Adjusts inconsistent data. Example: open 40, high 30, low 45 first raises high to
            // 40, then low 45 is above 40 and is reset to 40, which sends the bar into the flat
            // branch.
            if ((open > high)) {
                high = open;
            }
            if ((low > high)) {
                low = open;
            }
            if (high - low == 0) {
                // With no range, the body is placed at the fixed positions 11 and 12. Within this
                // branch mode "4" always yields 0, because high equals low.
                double candletop = 11;
                double candlebottom = 12;
                if (mode.Equals("0")) {
                    if ((open == close)) {
                        return Func.GetResource("Dock_KBar_Par", null) as SolidColorBrush;
                    }
                    if ((open > close)) {
                        return Func.GetResource("Dock_KBar_Down", null) as SolidColorBrush;
                    }
                    if ((open < close)) {
                        return Func.GetResource("Dock_KBar_Up", null) as SolidColorBrush;
                    }
                }
                else {
                    if (mode.Equals("1")) {
                        if ((candletop > 23) || (candletop < 0)) {
                            return 0;
                        }
                        return candletop;
                    }
                    if (mode.Equals("2")) {
                        if ((candlebottom > 23) || (candlebottom < 0)) {
                            return 0;
                        }
                        return candlebottom;
                    }
                    if (mode.Equals("3")) {
                        return 0;
                    }
                    if (mode.Equals("4")) {
                        if (high == low) {
                            return 0;
                        }
                        return 23;
                    }
                }
                return 0;
            }
            // The long arithmetic truncates before the result becomes a double. Example: open 100,
            // high 110, low 90, close 105 gives a top of 23 - 345/20 = 23 - 17 = 6 and a bottom of
            // 23 - 230/20 = 23 - 11 = 12.
            double candleTop = 23 - ((23 * (((open > close) ? open : close) - low)) / (high - low));
            double candleBottom = 23 - ((23 * (((open < close) ? open : close) - low)) / (high - low));
            // When open equals close both positions match, so the bottom is moved down one unit to
            // keep the body visible.
            if (candleTop.Equals(candleBottom)) {
                candleBottom = (candleTop + 1);
            }
            if (mode.Equals("0")) {
                if ((open == close)) {
                    // 平
                    return Func.GetResource("Dock_KBar_Par", null) as SolidColorBrush;
                }
                if ((open > close)) {
                    // 跌
                    return Func.GetResource("Dock_KBar_Down", null) as SolidColorBrush;
                }
                if ((open < close)) {
                    // 漲
                    return Func.GetResource("Dock_KBar_Up", null) as SolidColorBrush;
                }
            }
            else {
                // An open or close outside low..high can push a position off the scale. For
                // example, close 120 with high 110 and low 90 gives 23 - 690/20 = 23 - 34 = -11,
                // which is returned as 0.
                if (mode.Equals("1")) {
                    // 上影線
                    if ((candleTop > 23) || (candleTop < 0)) {
                        return 0;
                    }
                    return candleTop;
                }
                if (mode.Equals("2")) {
                    // 下影線
                    if ((candleBottom > 23) || (candleBottom < 0)) {
                        return 0;
                    }
                    return candleBottom;
                }
                if (mode.Equals("3")) {
                    // 分隔線
                    return 0;
                }
                if (mode.Equals("4")) {
                    // 如果沒有變化 or 沒行情
                    if (high == low) {
                        return 0;
                    }
                    return 23;
                }
            }
            return 0;
        }
        
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            throw new NotImplementedException();
        }
    }
}
