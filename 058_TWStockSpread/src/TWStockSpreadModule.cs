/*
 * Maps a price against its reference and limit prices to one of a fixed set of quote-panel
 * brushes, and writes this module's log entries. The brushes are static fields read once from
 * application resources when the class is first used. The two colour methods share the same
 * decision tree: one returns foreground brushes and the other background brushes. long.MinValue is
 * treated throughout as a missing price. Both methods log any exception through WriteLog and fall
 * back to the par brush, so a caller always gets one of the fields below; that field is null when
 * its resource was missing or was not a SolidColorBrush.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Windows.Media;

namespace TWStockSpread
{
    #region UI

    public class TWStockSpreadModule
    {
        #region  Color

        //K線
        public static SolidColorBrush KBarParColor = Func.GetResource("Dock_KBar_Par", null) as SolidColorBrush;

        /// <summary>
        /// Each brush is resolved once, at type initialisation; the as cast leaves the field null
        /// when the resource lookup does not return a SolidColorBrush.
        /// </summary>
        public static SolidColorBrush KBarDownColor = Func.GetResource("Dock_KBar_Down", null) as SolidColorBrush;

        public static SolidColorBrush KBarUpColor = Func.GetResource("Dock_KBar_Up", null) as SolidColorBrush;

        //報價
        public static SolidColorBrush Foreground_Par = Func.GetResource("DockQuote_FG_Par", null) as SolidColorBrush;

        public static SolidColorBrush Foreground_Up = Func.GetResource("DockQuote_FG_Up", null) as SolidColorBrush;

        public static SolidColorBrush Foreground_Down = Func.GetResource("DockQuote_FG_Down", null) as SolidColorBrush;

        public static SolidColorBrush Foreground_UpperLimit = Func.GetResource("DockQuote_FG_UpperLimit", null) as SolidColorBrush;

        public static SolidColorBrush Foreground_LowerLimit = Func.GetResource("DockQuote_FG_LowerLimit", null) as SolidColorBrush;

        public static SolidColorBrush Foreground_Buy = Func.GetResource("DockQuote_FG_Buy", null) as SolidColorBrush;

        public static SolidColorBrush Foreground_Sell = Func.GetResource("DockQuote_FG_Sell", null) as SolidColorBrush;

        public static SolidColorBrush Foreground_Up_Highlight = Func.GetResource("DockQuote_FG_Up_Highlight", null) as SolidColorBrush;

        public static SolidColorBrush Foreground_Down_Highlight = Func.GetResource("DockQuote_FG_Down_Highlight", null) as SolidColorBrush;

        public static SolidColorBrush Background_Par = Func.GetResource("DockQuote_BG_Par", null) as SolidColorBrush;

        public static SolidColorBrush Background_Up = Func.GetResource("DockQuote_BG_Up", null) as SolidColorBrush;

        public static SolidColorBrush Background_Down = Func.GetResource("DockQuote_BG_Down", null) as SolidColorBrush;

        public static SolidColorBrush Background_UpperLimit = Func.GetResource("DockQuote_BG_UpperLimit", null) as SolidColorBrush;

        public static SolidColorBrush Background_LowerLimit = Func.GetResource("DockQuote_BG_LowerLimit", null) as SolidColorBrush;

        public static SolidColorBrush Background_Buy = Func.GetResource("DockQuote_BG_Buy", null) as SolidColorBrush;

        public static SolidColorBrush Background_Sell = Func.GetResource("DockQuote_BG_Sell", null) as SolidColorBrush;

        public static SolidColorBrush Background_Update = Func.GetResource("DockQuote_BG_Update", null) as SolidColorBrush;

        public static SolidColorBrush Background_Up_Highlight = Func.GetResource("DockQuote_BG_Up_Highlight", null) as SolidColorBrush;

        public static SolidColorBrush Background_Down_Highlight = Func.GetResource("DockQuote_BG_Down_Highlight", null) as SolidColorBrush;

        //高亮、更新於價差變色功能
        public static bool m_bIsUpdateChangeColor = false;

        #endregion

        #region  Global

        /// <summary>
        /// 計算報價面板字型色
        /// </summary>
        /// <param name="type">代表雙色／三色</param>
        /// <param name="value">收盤價,判斷用</param>
        /// <param name="reference">昨收價</param>
        /// <param name="upper">漲停價</param>
        /// <param name="lower">跌停價</param>
        /// <returns></returns>
        public static SolidColorBrush GetForegroundColor(int type, long value, long reference, long upper, long lower)
        {
            // Any exception inside is logged, and execution then drops to the final return of the
            // par brush.
            try
            {
                //如果沒有漲跌停價,無法判斷,會導致全部為平盤色
                //所以只要其中一個為Long.MinValue,就改為 2色
                if (upper == long.MinValue || lower == long.MinValue)
                    type = 0;

                // A missing value short-circuits to par before the type is looked at, so every
                // type, including 2, shows par for long.MinValue.
                if (value == long.MinValue)
                    return Foreground_Par;

                // type selects the scheme: 0 compares with reference only, 1 adds the limit
                // colours, 2 reads value as a code, and any other number gives par. Because the
                // downgrade above runs first, a type 1 or type 2 call with either limit at
                // long.MinValue is handled as type 0.
                switch (type)
                {
                    case 0://2色
                        if (value == long.MinValue || reference == long.MinValue)
                            return Foreground_Par;

                        // Example: value 101 with reference 100 gives Foreground_Up, 99 gives
                        // Foreground_Down, and a missing reference gives par.
                        if (value == reference)
                            return Foreground_Par;
                        else if (value > reference)
                            return Foreground_Up;
                        else
                            return Foreground_Down;

                    case 1://3色,但是首頁要固定拿道昨收 & 漲跌幅
                        if (value == long.MinValue || reference == long.MinValue)
                            return Foreground_Par;

                        // Limit checks come before the reference comparison, so a price at or
                        // beyond a limit always gets the limit colour. Example with reference 100,
                        // upper 110 and lower 90: 110 or 111 gives UpperLimit, 90 gives
                        // LowerLimit, 105 gives Up and 95 gives Down.
                        if (value >= upper)
                            return Foreground_UpperLimit;
                        else if (value <= lower)
                            return Foreground_LowerLimit;
                        else if (value == reference)
                            return Foreground_Par;
                        else if (value > reference)
                            return Foreground_Up;
                        else
                            return Foreground_Down;
                    case 2://排行榜的內盤外盤更新色
                        // Here value is a code rather than a price, and reference is ignored: 2
                        // gives Up, 1 gives Down, and any other code gives par.
                        if (value == 2)
                            return Foreground_Up;
                        else if (value == 1)
                            return Foreground_Down;
                        else
                            return Foreground_Par;
                    default:
                        return Foreground_Par;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), nameof(TWStockSpreadModule), true);
            }

            return Foreground_Par;
        }

        /// <summary>
        /// 計算報價面板 背景底色
        /// </summary>
        /// <param name="type">代表雙色／三色</param>
        /// <param name="value">收盤價</param>
        /// <param name="reference">昨收價</param>
        /// <param name="upper">漲停價</param>
        /// <param name="lower">跌停價</param>
        /// <returns></returns>
        public static SolidColorBrush GetBackgroundColor(int type, long value, long reference, long upper, long lower)
        {
            try
            {
                //如果沒有漲跌停價,無法判斷,會導致全部為平盤色
                //所以只要其中一個為Long.MinValue,就改為 2色
                if (upper == long.MinValue || lower == long.MinValue)
                    type = 0;

                // Same order of checks as GetForegroundColor, returning the matching background
                // brushes instead.
                if (value == long.MinValue)
                    return Background_Par;

                switch (type)
                {
                    case 0://2色
                        if (value == long.MinValue || reference == long.MinValue)
                            return Background_Par;

                        if (value == reference)
                            return Background_Par;
                        else if (value > reference)
                            return Background_Up;
                        else
                            return Background_Down;

                    case 1://3色
                        if (value == long.MinValue || reference == long.MinValue)
                            return Background_Par;

                        // Example with reference 100, upper 110 and lower 90: 112 gives
                        // Background_UpperLimit and 100 gives Background_Par.
                        if (value >= upper)
                            return Background_UpperLimit;
                        else if (value <= lower)
                            return Background_LowerLimit;
                        else if (value == reference)
                            return Background_Par;
                        else if (value > reference)
                            return Background_Up;
                        else
                            return Background_Down;

                    case 2://排行榜的內盤外盤更新色
                        if (value == 2)
                            return Background_Up;
                        else if (value == 1)
                            return Background_Down;
                        else
                            return Background_Par;
                    default:
                        return Background_Par;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), nameof(TWStockSpreadModule), true);
            }

            return Background_Par;
        }

        /// <summary>
        /// Sends a message to the framework system logger at exception or verbose level, prefixed
        /// with the module tag and the hash code of obj. obj must not be null, since GetHashCode is
        /// called on it. The colour methods pass the class name string as obj, so their entries
        /// carry that string's hash.
        /// </summary>
        public static void WriteLog(string strMsg, object obj, bool bIsException = false)
        {
            if (bIsException)
                Func.SystemLogger(LogStatus.LOGEXCEPTION, obj, string.Format("[TWStockSpreadModule][{0}]{1}", obj.GetHashCode(), strMsg));
            else
                Func.SystemLogger(LogStatus.LOGVERBOSE, obj, string.Format("[TWStockSpreadModule][{0}]{1}", obj.GetHashCode(), strMsg));
        }

        #endregion
    }

    #endregion
}
