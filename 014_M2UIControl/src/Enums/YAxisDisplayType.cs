namespace M2UIControl.Enums
{
    /// <summary>
    /// Y軸標籤顯示類型
    /// </summary>
    public enum YAxisDisplayType
    {
        /// <summary>
        /// 不顯示標籤
        /// </summary>
        None,

        /// <summary>
        /// 顯示價格
        /// </summary>
        Price,

        /// <summary>
        /// 顯示價格和漲跌幅
        /// </summary>
        PriceAndPercentage,

        /// <summary>
        /// 顯示漲跌, without the value annotations
        /// </summary>
        Change,
    }
}
