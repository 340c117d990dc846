namespace M2UIControl.Enums
{
    /// <summary>
    /// 資料狀態
    /// </summary>
    public enum DataStatus
    {
        /// <summary>
        /// Zero is the default value of the enum, so an unset status reads as None rather than
        /// Querying or Complete.
        /// </summary>
        None = 0,

        /// <summary>
        /// 正在送資料中
        /// </summary>
        Querying = 1,

        /// <summary>
        /// 送資料完畢
        /// </summary>
        Complete = 2,
    }
}
