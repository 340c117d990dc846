namespace TWStockQuote.Models
{
    /// <summary>
    /// ComboBoxData
    /// </summary>
    public class ComboBoxData
    {
        /// <summary>
        /// 項目名稱
        /// </summary>
        public string ComboBoxItem;

        /// <summary>
        /// 項目代碼
        /// </summary>
        public string Tag;

    }
}
