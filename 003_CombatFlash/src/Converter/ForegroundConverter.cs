/*
 * Turns an integer color code, matched against the EColor values, into a WPF brush for a binding's
 * foreground. Each code resolves one of four ways: a fixed brush from Brushes, a fixed hex string,
 * a hex string fetched from an app setting by key with a built-in default, or a brush taken from a
 * resource or from static fields on CombatFlashView. Codes that are unmatched, and a null input,
 * fall through to a transparent brush.
 */
using CombatFlash.Views;
using I4Framework;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace CombatFlash.Converter
{
    /// <summary>
    /// One-way value converter. It has no fields, so each call depends only on the incoming value
    /// and on what the setting, resource and view lookups return at that moment.
    /// </summary>
    class ForegroundConverter : IValueConverter
    {
        /// <summary>
        /// The value must unbox as an int, or the cast throws InvalidCastException; typeTarget,
        /// param and culture are ignored.
        /// </summary>
        public object Convert(object value, Type typeTarget, object param, CultureInfo culture)
        {
            // A null value skips the switch and ends at the transparent fallback at the end of the
            // method.
            if (value != null)
            {
                // Several codes share a result. Upper, Lower, Red and Green all give Transparent,
                // and BidQ, AskQ and TextForeground all read the DataGridFG resource.
                switch ((int)value)
                {
                    case (int)EColor.Gray:
                        return Brushes.DarkGray;
                    case (int)EColor.Transparent:
                        return Brushes.Transparent;
                    case (int)EColor.Ask:
                        // Setting-backed cases call GetAppCommonProperty with a key and a default
                        // hex string, call ToString on the result, and parse it with a new
                        // BrushConverter. No brush is cached here, so the lookup and the parse run
                        // again on every conversion.
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_AskColor", "#0B7BAF").ToString());
                    case (int)EColor.Orange:
                        return new BrushConverter().ConvertFromString("#FA9917");
                    case (int)EColor.Bid:
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_BidColor", "#902525").ToString());
                    case (int)EColor.Black:
                        return Brushes.Black;
                    case (int)EColor.Silver:
                        return Brushes.Silver;
                    case (int)EColor.White:
                        return Brushes.White;
                    case (int)EColor.AltGray:
                        return Brushes.Gray;
                    case (int)EColor.BidHighLight:
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_BidHighLightColor", "#0D96D6").ToString());
                    case (int)EColor.AskHighLight:
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_AskHighLightColor", "#D23636").ToString());
                    case (int)EColor.BidQ:
                        // The as cast returns null when the DataGridFG resource is not a
                        // SolidColorBrush, and that null is what the binding receives.
                        return Func.GetResource("DataGridFG") as SolidColorBrush;
                    case (int)EColor.AskQ:
                        return Func.GetResource("DataGridFG") as SolidColorBrush;
                    case (int)EColor.PriceNonTradedForegroundColor:
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_PriceNonTradedForegroundColor", "#808080").ToString());
                    case (int)EColor.Upper:
                    case (int)EColor.Lower:
                        return Brushes.Transparent;
                    case (int)EColor.BidHighLightForegroundColor:
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_BidHighLightForegroundColor", "#FFFFFF").ToString());
                    case (int)EColor.AskHighLightForegroundColor:
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_AskHighLightForegroundColor", "#FFFFFF").ToString());
                    case (int)EColor.HighPrice:
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_HighPrice", "#D0492D").ToString());
                    case (int)EColor.LowPrice:
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_LowPrice", "#2FAEE8").ToString());
                    case (int)EColor.MouseWheelLine:
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_MouseWheelLine", "#FFA500").ToString());
                    case (int)EColor.CenterLine:
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_CenterLine", "#383838").ToString());
                    case (int)EColor.Red:
                        return Brushes.Transparent;
                    case (int)EColor.Green:
                        return Brushes.Transparent;
                    // This hex value is fixed in code and has no setting key, like the Orange case
                    // above.
                    case (int)EColor.CrossRed:
                        return new BrushConverter().ConvertFromString("#EA8223");
                    case (int)EColor.Up://上漲顏色
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_Up", "#FF666D").ToString());
                    case (int)EColor.Down://下跌顏色
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_Down", "#68AC4E").ToString());
                    case (int)EColor.TextForeground:
                        return Func.GetResource("DataGridFG") as SolidColorBrush;
                    case (int)EColor.TrendLine:
                        // TrendLine uses the same key and default as Bid, and GrandTrendLine uses
                        // those of Ask. Changing either setting therefore recolors the matching
                        // trend line too.
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_BidColor", "#902525").ToString());
                    case (int)EColor.GrandTrendLine:
                        return new BrushConverter().ConvertFromString(Func.GetAppCommonProperty("FastOrderBox_AskColor", "#0B7BAF").ToString());
                    // These cases return static brushes held by CombatFlashView, so their color is
                    // whatever the view has stored there when the binding refreshes.
                    case (int)EColor.T:
                        return CombatFlashView.brush_T;
                    case (int)EColor.O:
                        return CombatFlashView.brush_O;
                    case (int)EColor.L:
                        return CombatFlashView.brush_L;
                    case (int)EColor.SL:
                        return CombatFlashView.brush_SL;
                    case (int)EColor.SP:
                        return CombatFlashView.brush_SP;
                    case (int)EColor.TS:
                        return CombatFlashView.brush_TS;
                    case (int)EColor.FTakeSma:
                        return CombatFlashView.brush_sm;
                    case (int)EColor.FTakeSpanLine:
                        return CombatFlashView.brush_sl;
                    case (int)EColor.FTakeBuyStackOrder:
                        return CombatFlashView.brush_stack;
                    case (int)EColor.FTakeSellStackOrder:
                        return CombatFlashView.brush_gray;
                }
            }
            // Reached both for null input and for any code the switch does not list.
            return Brushes.Transparent;
        }

        /// <summary>
        /// Reverse conversion is not supported. A TwoWay or OneWayToSource binding that pushes a
        /// value back through this converter throws.
        /// </summary>
        public object ConvertBack(object value, Type typeTarget, object param, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
