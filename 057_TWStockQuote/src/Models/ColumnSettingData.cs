namespace TWStockQuote.Models
{
    /// <summary>
    /// 欄位設定Data
    /// </summary>
    public class ColumnSettingData
    {
        /// <summary>
        /// 名稱
        /// </summary>
        public string Name;

        /// <summary>
        /// 選取狀態
        /// </summary>
        public bool Check;

        /// <summary>
        /// 商品名稱字型
        /// </summary>
        public int SystemFontSize;

    }
}
