/*
 * Holds one column setting: a name, a check flag and a font size.
 */
using I4Framework;

namespace TWStockSpread.Models
{
    class ColumnSettingData
    {
        public string Name;
        public bool Check;
        public int SystemFontSize;
    }
}
