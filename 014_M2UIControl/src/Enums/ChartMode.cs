namespace M2UIControl.Enums
{
    /// <summary>
    /// 技術走勢在主視窗顯示型態
    /// </summary>
    public enum ChartMode
    {
        /// <summary>
        /// 預設型態(點的數字)
        /// </summary>
        None = 0,

        /// <summary>
        /// 漲跌幅(%)
        /// </summary>
        Percentage = 1,

        /// <summary>
        /// 漲跌比較(+ -)
        /// </summary>
        Changed = 2,
    }
}
