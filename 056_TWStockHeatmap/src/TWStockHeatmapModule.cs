/*
 * Holds the heatmap's shared logging helper and its brushes. Each message is tagged with a module
 * prefix and the hash code of the object passed in. Each brush is looked up once by resource key
 * when the class is first used, and all views share the results.
 */
using I4Framework;
using System.Windows.Media;

namespace TWStockHeatmap
{
    public class TWStockHeatmapModule
    {
        /// <summary>
        /// 寫 trace log，會自動帶入 [TWStockHeatmapModule]
        /// </summary>
        /// <param name="strMsg"></param>
        /// <param name="obj"></param>
        public static void WriteLog(string strMsg, object obj, bool bIsException = false)
        {
            // The flag selects the log level, TW_ERR or TW_WAR, and the text is otherwise the
            // same. For example, a hash code of 12345 and the message "load" give
            // "[TWStockHeatmapModule][12345]load". The obj argument must not be null, because
            // GetHashCode is called on it.
            if (bIsException)
                Func.SystemLogger(Define.LogStatus.TW_ERR, obj, new string[] { string.Format("[TWStockHeatmapModule][{0}]{1}", obj.GetHashCode(), strMsg) });
            else
                Func.SystemLogger(Define.LogStatus.TW_WAR, obj, new string[] { string.Format("[TWStockHeatmapModule][{0}]{1}", obj.GetHashCode(), strMsg) });

        }

        /// <summary>
        /// The "as Brush" cast leaves a field null when the lookup returns something that is not a
        /// Brush, so code that uses these fields must allow for null.
        /// </summary>
        public static Brush Foreground_Par = Func.GetResource("TWStockHeatmap_FG_Par", null) as Brush;
        public static Brush Background_Par = Func.GetResource("TWStockHeatmap_BG_Par", null) as Brush;
        /// <summary>
        /// Rising and falling cells each get three background levels, with matching keys numbered 1
        /// to 3.
        /// </summary>
        public static Brush Background_Up_1 = Func.GetResource("TWStockHeatmap_BG_Up_1", null) as Brush;//漲
        public static Brush Background_Up_2 = Func.GetResource("TWStockHeatmap_BG_Up_2", null) as Brush;
        public static Brush Background_Up_3 = Func.GetResource("TWStockHeatmap_BG_Up_3", null) as Brush;
        public static Brush Background_Down_1 = Func.GetResource("TWStockHeatmap_BG_Down_1", null) as Brush;//跌
        public static Brush Background_Down_2 = Func.GetResource("TWStockHeatmap_BG_Down_2", null) as Brush;
        public static Brush Background_Down_3 = Func.GetResource("TWStockHeatmap_BG_Down_3", null) as Brush;

        public static Brush Foreground_StockName_Par = Func.GetResource("TWStockHeatmap_SymbolName_FG_Par", null) as Brush;
        public static Brush Foreground_StockNumber_Par = Func.GetResource("TWStockHeatmap_SymbolNumber_FG_Par", null) as Brush;
        public static Brush Foreground_Change_Par = Func.GetResource("TWStockHeatmap_Change_FG_Par", null) as Brush;
        /// <summary>
        /// Name, number and change text share one brush set for both rising and falling cells, and
        /// use a separate set for unchanged cells.
        /// </summary>
        public static Brush Foreground_StockName_UpAndDown = Func.GetResource("TWStockHeatmap_SymbolName_FG_UpAndDown", null) as Brush;
        public static Brush Foreground_StockNumber_UpAndDown = Func.GetResource("TWStockHeatmap_SymbolNumber_FG_UpAndDown", null) as Brush;
        public static Brush Foreground_Change_UpAndDown = Func.GetResource("TWStockHeatmap_Change_FG_UpAndDown", null) as Brush;
        public static Brush Background_Button_Click = Func.GetResource("TWStockHeatmap_Color_Enable_False_White_Brush", null) as Brush;
    }
}
