/*
 * Supplies the quote module's shared display resources and its colour-picking rules. Brushes and
 * button styles are pulled from application resources once, when the class's static fields first
 * initialise. Three selectors then compare a price (value) with its reference price and its upper
 * and lower limits, and return the matching Par, Up, Down, UpperLimit or LowerLimit variant. All
 * three treat long.MinValue as "no data" and fall back to the Par variant on missing input, on an
 * unhandled type or after a logged exception. The static flag for update colouring is written by
 * the column-setting window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using BraroVan;
using I4Framework;
using static I4Framework.Define;
using System.Security.Cryptography;

namespace TWStockQuote
{
    /// <summary>
    /// Holds only static members, so every view shares the same brush and style instances and the
    /// same m_bIsUpdateChangeColor flag; the filter brushes are built through converter, which must
    /// stay declared above them because static initialisers run in text order.
    /// </summary>
    public class TWStockQuoteModule
    {
        #region Color

        /// <summary>
        /// K棒Par Color
        /// </summary>
        public static SolidColorBrush KBarParColor = Func.GetResource("Dock_KBar_Par", null) as SolidColorBrush;

        /// <summary>
        /// K棒Down Color
        /// </summary>
        public static SolidColorBrush KBarDownColor = Func.GetResource("Dock_KBar_Down", null) as SolidColorBrush;

        /// <summary>
        /// K棒Up Color
        /// </summary>
        public static SolidColorBrush KBarUpColor = Func.GetResource("Dock_KBar_Up", null) as SolidColorBrush;

        /// <summary>
        /// 前景色Par
        /// </summary>
        public static SolidColorBrush Foreground_Par = Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush;

        /// <summary>
        /// 前景色Up
        /// </summary>
        public static SolidColorBrush Foreground_Up = Func.GetResource("DockQuote_FG_Up", null) as SolidColorBrush;

        /// <summary>
        /// 前景色Down
        /// </summary>
        public static SolidColorBrush Foreground_Down = Func.GetResource("DockQuote_FG_Down", null) as SolidColorBrush;

        /// <summary>
        /// 前景色UpperLimit
        /// </summary>
        public static SolidColorBrush Foreground_UpperLimit = Func.GetResource("DockQuote_FG_UpperLimit", null) as SolidColorBrush;

        /// <summary>
        /// 前景色LowerLimit
        /// </summary>
        public static SolidColorBrush Foreground_LowerLimit = Func.GetResource("DockQuote_FG_LowerLimit", null) as SolidColorBrush;

        /// <summary>
        /// 前景色Buy
        /// </summary>
        public static SolidColorBrush Foreground_Buy = Func.GetResource("DockQuote_FG_Buy", null) as SolidColorBrush;

        /// <summary>
        /// 前景色Sell
        /// </summary>
        public static SolidColorBrush Foreground_Sell = Func.GetResource("DockQuote_FG_Sell", null) as SolidColorBrush;

        /// <summary>
        /// Highlight前景色Up
        /// </summary>
        public static SolidColorBrush Foreground_Up_Highlight = Func.GetResource("DockQuote_FG_Up_Highlight", null) as SolidColorBrush;

        /// <summary>
        /// Highlight前景色Down
        /// </summary>
        public static SolidColorBrush Foreground_Down_Highlight = Func.GetResource("DockQuote_FG_Down_Highlight", null) as SolidColorBrush;

        /// <summary>
        /// 背景色Par
        /// </summary>
        public static SolidColorBrush Background_Par = Func.GetResource("DockQuote_BG_Par", null) as SolidColorBrush;

        /// <summary>
        /// 背景色Up
        /// </summary>
        public static SolidColorBrush Background_Up = Func.GetResource("DockQuote_BG_Up", null) as SolidColorBrush;

        /// <summary>
        /// 背景色Down
        /// </summary>
        public static SolidColorBrush Background_Down = Func.GetResource("DockQuote_BG_Down", null) as SolidColorBrush;

        /// <summary>
        /// 背景色UpperLimit
        /// </summary>
        public static SolidColorBrush Background_UpperLimit = Func.GetResource("DockQuote_BG_UpperLimit", null) as SolidColorBrush;

        /// <summary>
        /// 背景色LowerLimit
        /// </summary>
        public static SolidColorBrush Background_LowerLimit = Func.GetResource("DockQuote_BG_LowerLimit", null) as SolidColorBrush;

        /// <summary>
        /// 背景色Buy
        /// </summary>
        public static SolidColorBrush Background_Buy = Func.GetResource("DockQuote_BG_Buy", null) as SolidColorBrush;

        /// <summary>
        /// 背景色Sell
        /// </summary>
        public static SolidColorBrush Background_Sell = Func.GetResource("DockQuote_BG_Sell", null) as SolidColorBrush;

        /// <summary>
        /// 背景色Update
        /// </summary>
        public static SolidColorBrush Background_Update = Func.GetResource("DockQuote_BG_Update", null) as SolidColorBrush;

        /// <summary>
        /// Highlight背景色Up
        /// </summary>
        public static SolidColorBrush Background_Up_Highlight = Func.GetResource("DockQuote_BG_Up_Highlight", null) as SolidColorBrush;

        /// <summary>
        /// Highlight背景色Down
        /// </summary>
        public static SolidColorBrush Background_Down_Highlight = Func.GetResource("DockQuote_BG_Down_Highlight", null) as SolidColorBrush;

        /// <summary>
        /// Button Par Style
        /// </summary>
        public static Style Button_Style_Par = Func.GetResource("DockQuoteButton_Par", null) as Style;

        /// <summary>
        /// Button Up Style
        /// </summary>
        public static Style Button_Style_Up = Func.GetResource("DockQuoteButton_Up", null) as Style;

        /// <summary>
        /// Button Down Style
        /// </summary>
        public static Style Button_Style_Down = Func.GetResource("DockQuoteButton_Down", null) as Style;

        /// <summary>
        /// Button UpperLimit Style
        /// </summary>
        public static Style Button_Style_UpperLimit = Func.GetResource("DockQuoteButton_UpperLimit", null) as Style;

        /// <summary>
        /// Button LowerLimit Style
        /// </summary>
        public static Style Button_Style_LowerLimit = Func.GetResource("DockQuoteButton_LowerLimit", null) as Style;

        /// <summary>
        /// Button Upadte Style
        /// </summary>
        public static Style Button_Style_Update = Func.GetResource("DockQuoteButton_Update", null) as Style;

        /// <summary>
        /// String to Color Converter 
        /// </summary>
        public static BrushConverter converter = new BrushConverter();

        /// <summary>
        /// FilterTextBox Enter Par Color
        /// </summary>
        public static Brush Foreground_Filter_TextBox_Enter = (Brush)converter.ConvertFromString("#000000");

        /// <summary>
        /// FilterTextBox NoValue Par Color
        /// </summary>
        public static Brush Foreground_Filter_TextBox_NoValue = (Brush)converter.ConvertFromString("#8E91A3");

        /// <summary>
        /// 是否變色
        /// </summary>
        public static bool m_bIsUpdateChangeColor = false;

        /// <summary>
        /// 指定前景色
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <param name="reference"></param>
        /// <param name="upper"></param>
        /// <param name="lower"></param>
        /// <returns></returns>
        public static SolidColorBrush GetForegroundColor(int type, long value, long reference, long upper, long lower)
        {
            // Any exception in the comparison is logged below and the method then falls through to
            // Foreground_Par.
            try
            {
                // Works on a copy of type so that missing limits can lower the mode without
                // touching the argument.
                var nType = type;
                // long.MinValue marks a value with no data; such a value gets the Par colour
                // whatever the mode.
                if (value == long.MinValue)
                {
                    return Foreground_Par;
                }

                // Without both limits the limit checks cannot run, so the mode drops to 0; this
                // also applies to mode 2, e.g. type 2, value 2, reference 5 and lower missing
                // gives Foreground_Down by comparing 2 < 5, not Foreground_Up by the direction
                // code.
                if (upper == long.MinValue || lower == long.MinValue)
                {
                    nType = 0;
                }

                // Mode 0 is a plain comparison with the reference price, e.g. against reference
                // 100 a value of 105 gives Foreground_Up, 95 gives Foreground_Down and 100 gives
                // Foreground_Par.
                if (nType == 0)
                {
                    if (value == long.MinValue || reference == long.MinValue)
                    {
                        return Foreground_Par;
                    }

                    if (value == reference)
                    {
                        return Foreground_Par;
                    }

                    if (value > reference)
                    {
                        return Foreground_Up;
                    }

                    return Foreground_Down;
                }

                // Mode 1 checks the limits before the reference, so a price at a limit takes the
                // limit colour instead of Up or Down: with reference 100, upper 110 and lower 90,
                // value 110 gives Foreground_UpperLimit, 108 gives Foreground_Up and 90 gives
                // Foreground_LowerLimit.
                if (nType == 1)
                {
                    if (value == long.MinValue || reference == long.MinValue)
                    {
                        return Foreground_Par;
                    }

                    // The >= and <= tests make any value at or beyond a limit count as that limit.
                    if (value >= upper)
                    {
                        return Foreground_UpperLimit;
                    }

                    if (value <= lower)
                    {
                        return Foreground_LowerLimit;
                    }

                    if (value == reference)
                    {
                        return Foreground_Par;
                    }

                    if (value > reference)
                    {
                        return Foreground_Up;
                    }

                    return Foreground_Down;
                }

                // Mode 2 reads value as a direction code, not a price: 2 means up, 1 means down
                // and anything else is Par; reference is not used here, although both limits must
                // still be present to reach this branch.
                if (nType == 2)
                {
                    if (value == 2)
                    {
                        return Foreground_Up;
                    }

                    if (value == 1)
                    {
                        return Foreground_Down;
                    }

                    return Foreground_Par;
                }
            }
            catch (Exception ex)
            {
                // The class name string is passed as the log object, so the hash in the message is
                // that string's, not an instance's.
                WriteLog(string.Format("{0}", ex), nameof(TWStockQuoteModule), true);
            }
            // Reached after a logged exception and for any type other than 0, 1 or 2.
            return Foreground_Par;
        }

        /// <summary>
        /// 指定背景色
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <param name="reference"></param>
        /// <param name="upper"></param>
        /// <param name="lower"></param>
        /// <returns></returns>
        public static SolidColorBrush GetBackgroundColor(int type, long value, long reference, long upper, long lower)
        {
            // Follows the same decision order as GetForegroundColor but returns the Background_
            // brushes; if the rules change, change both together so text and cell colours keep
            // agreeing.
            try
            {
                var nType = type;
                if (value == long.MinValue)
                {
                    return Background_Par;
                }

                // Missing limits again force mode 0, whatever type was passed.
                if (upper == long.MinValue || lower == long.MinValue)
                {
                    nType = 0;
                }

                if (nType == 0)
                {
                    if (value == long.MinValue || reference == long.MinValue)
                    {
                        return Background_Par;
                    }

                    if (value == reference)
                    {
                        return Background_Par;
                    }

                    if (value > reference)
                    {
                        return Background_Up;
                    }

                    return Background_Down;
                }

                // Mode 1 example: with reference 100, upper 110 and lower 90, value 89 gives
                // Background_LowerLimit because the lower check comes before the reference
                // comparison.
                if (nType == 1)
                {
                    if (value == long.MinValue || reference == long.MinValue)
                    {
                        return Background_Par;
                    }

                    if (value >= upper)
                    {
                        return Background_UpperLimit;
                    }

                    if (value <= lower)
                    {
                        return Background_LowerLimit;
                    }

                    if (value == reference)
                    {
                        return Background_Par;
                    }

                    if (value > reference)
                    {
                        return Background_Up;
                    }

                    return Background_Down;
                }

                // Same direction codes as the foreground selector: 2 is up, 1 is down and any
                // other value is Par.
                if (nType == 2)
                {
                    if (value == 2)
                    {
                        return Background_Up;
                    }

                    if (value == 1)
                    {
                        return Background_Down;
                    }

                    return Background_Par;
                }

                // Unlike the foreground selector, an unknown type returns here inside the try; the
                // result is the same Par brush.
                return Background_Par;
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), nameof(TWStockQuoteModule), true);
            }
            // Only reached after an exception has been logged.
            return Background_Par;
        }

        /// <summary>
        /// 指定Button顏色(Only Text)
        /// </summary>
        /// <param name="type"></param>
        /// <param name="value"></param>
        /// <param name="reference"></param>
        /// <param name="upper"></param>
        /// <param name="lower"></param>
        /// <returns></returns>
        public static Style GetButtonStyle(int type, long value, long reference, long upper, long lower)
        {
            // Has only modes 0 and 1, so type 2 with both limits present skips both branches and
            // ends with Button_Style_Par whatever the value.
            try
            {
                var nType = type;
                if (value == long.MinValue)
                {
                    return Button_Style_Par;
                }

                // Missing limits lower the mode to 0, so even type 2 is then compared with the
                // reference price.
                if (upper == long.MinValue || lower == long.MinValue)
                {
                    nType = 0;
                }

                if (nType == 0)
                {
                    if (value == long.MinValue || reference == long.MinValue)
                    {
                        return Button_Style_Par;
                    }

                    if (value == reference)
                    {
                        return Button_Style_Par;
                    }

                    if (value > reference)
                    {
                        return Button_Style_Up;
                    }

                    return Button_Style_Down;
                }

                if (nType == 1)
                {
                    if (value == long.MinValue || reference == long.MinValue)
                    {
                        return Button_Style_Par;
                    }

                    // Limits are checked before the reference here as well, so a button at a limit
                    // gets the limit style, not the up or down style.
                    if (value >= upper)
                    {
                        return Button_Style_UpperLimit;
                    }

                    if (value <= lower)
                    {
                        return Button_Style_LowerLimit;
                    }

                    if (value == reference)
                    {
                        return Button_Style_Par;
                    }

                    if (value > reference)
                    {
                        return Button_Style_Up;
                    }

                    return Button_Style_Down;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), nameof(TWStockQuoteModule), true);
            }
            // Fallback for an exception, for type 2 and for any other type not handled above.
            return Button_Style_Par;
        }

        /// <summary>
        /// ToggleButton_Close的路徑字串
        /// </summary>
        public static string ToggleButton_Path_Open = "M 21.18 24.45 L 22.44 23.19 L 16.5 17.25 L 22.44 11.31 L 21.18 10.05 L 13.98 17.25 L 21.18 24.45 Z M 13.59 24.45 L 14.85 23.19 L 8.91 17.25 L 14.85 11.31 L 13.59 10.05 L 6.39 17.25 L 13.59 24.45 Z";

        /// <summary>
        /// ToggleButton_Open的路徑字串
        /// </summary>
        public static string ToggleButton_Path_Close = "M 15.24 24.45 L 22.44 17.25 L 15.24 10.05 L 13.98 11.31 L 19.92 17.25 L 13.98 23.19 L 15.24 24.45 Z M 7.65 24.45 L 14.85 17.25 L 7.65 10.05 L 6.39 11.31 L 12.33 17.25 L 6.39 23.19 L 7.65 24.45 Z";
        #endregion

        /// <summary>
        /// 寫Log
        /// </summary>
        /// <param name="strMsg">文字</param>
        /// <param name="obj">物件</param>
        /// <param name="bIsException">是否為例外錯誤log，預設否</param>
        public static void WriteLog(string strMsg, object obj, bool bIsException = false)
        {
            // The flag only picks the log level; both paths prefix the module tag and obj's hash
            // code, so obj must not be null or GetHashCode throws before anything is logged.
            if (bIsException == true)
            {
                Func.SystemLogger(LogStatus.Exception, obj, $"[TWStockQuoteModule][{obj.GetHashCode()}]{strMsg}");
            }
            else
            {
                Func.SystemLogger(LogStatus.InfoLog, obj, $"[TWStockQuoteModule][{obj.GetHashCode()}]{strMsg}");
            }
        }
    }
}
