/*
 * Converts an integer code into a brush for one-way WPF bindings. Some codes return fixed brushes,
 * others return OrderBox static members, a color string from an application property, or a
 * framework resource. A null value, any unlisted code and the codes grouped at the top of the
 * switch all come out as Transparent.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace TWFlashOrderStop
{
    public class MyColorConverter : IValueConverter
    {
        /// <summary>
        /// The value must be a boxed int, since the unboxing cast throws InvalidCastException for
        /// any other type. The target type, parameter and culture are ignored.
        /// </summary>
        public object Convert(object value, Type typeTarget, object param, CultureInfo culture)
        {
            if (value != null)
            {
                switch ((int)value)
                {
                    // These codes break out of the switch and reach the final Transparent return,
                    // the same as default; for example, 17 or 30 yields Transparent.
                    case 6:
                    case 7:
                    case 8:
                    case 9:
                    case 10:
                    case 17:
                    case 26:
                    case 27:
                    case 28:
                    case 29:
                    case 30:
                    case 31:
                    case 32:
                    case 33:
                    case 34:
                    case 35:
                    case 36:
                    case 37:
                    case 38:
                    case 39:
                        break;
                    case -1:
                        return Brushes.DarkGray;
                    case 0:
                        return Brushes.Transparent;
                    case 1:
                        // OrderBox members are returned as they stand, so the binding receives
                        // whatever each static member holds at the moment of conversion.
                        return OrderBox.strAskBackground;
                    case 2:
                        return OrderBox.strPriceBackground;
                    case 3:
                        return OrderBox.strBidBackground;
                    case 4:
                        return Brushes.Black;
                    case 5:
                        return Brushes.White;
                    case 11:
                        return OrderBox.strAskHighlightBackground;
                    case 12:
                        return OrderBox.strBidHighlightBackground;
                    // Codes 13, 14 and 15 share one member, as do 2 and 16, and likewise 42 and
                    // 43; changing one shared member changes every code that uses it.
                    case 13:
                        return OrderBox.strPriceForeground;
                    case 14:
                        return OrderBox.strPriceForeground;
                    case 15:
                        return OrderBox.strPriceForeground;
                    case 16:
                        return OrderBox.strPriceBackground;
                    case 18:
                        return OrderBox.strAskForeground;
                    case 19:
                        return OrderBox.strBidForeground;
                    case 20:
                        return OrderBox.strTradeQtyForeground;
                    case 21:
                        return OrderBox.strPriceNotTransBackground;
                    case 22:
                        return OrderBox.strTradePriceBackground;
                    case 23:
                        return OrderBox.strHighBackground;
                    case 24:
                        return OrderBox.strLowBackground;
                    case 25:
                        return OrderBox.strProcessingOrderForeground;
                    case 40: // Stop Order 委託價
                        return Brushes.Orange;
                    case 41:
                        // A new BrushConverter parses the hex text on each call; ConvertFromString
                        // throws if the text cannot be parsed as a color.
                        return new BrushConverter().ConvertFromString("#383838");
                    case 42:
                        return OrderBox.strBidOrderBackground;
                    case 43:
                        return OrderBox.strBidOrderBackground;
                    case 80: // OrderBox上漲
                        return OrderBox.strPriceUpForeground;
                    case 81: // OrderBox下跌
                        return OrderBox.strPriceDownForeground;
                    case 82: // 平盤為黑色
                         return Brushes.Black;
                    case 83:
                        // The property is read on every conversion with "#A6BCF9" as its default,
                        // so a changed setting shows at the next conversion.
                        return new BrushConverter().ConvertFromString(I4Framework.Func.GetAppCommonProperty("TWFlashOrderStop_HighLowBackground", "#A6BCF9").ToString());
                    case 84: // 格主框架色彩設定 | 前景色

                        // The "as" cast gives null when the resource is absent or is not a
                        // SolidColorBrush, so the binding gets null rather than Transparent.
                        return I4Framework.Func.GetResource("DockQuote_FG_UpperLimit", null) as SolidColorBrush;
                    case 85: // 格主框架色彩設定 | 前景色

                        return I4Framework.Func.GetResource("DockQuote_FG_LowerLimit", null) as SolidColorBrush;
                    case 86: // 格主框架色彩設定 | 背景色

                        return I4Framework.Func.GetResource("DockQuote_BG_UpperLimit", null) as SolidColorBrush;
                    case 87: // 格主框架色彩設定 | 背景色

                        return I4Framework.Func.GetResource("DockQuote_BG_LowerLimit", null) as SolidColorBrush;
                    default:
                        break;
                }
            }

            // A null value skips the switch and lands here.
            return Brushes.Transparent;
        }

        public object ConvertBack(object value, Type typeTarget, object param, CultureInfo culture)
        {
            // Reverse conversion is unsupported, so this converter fits only one-way bindings.
            throw new System.NotSupportedException();
        }
    }
}
