namespace M2UIControl.Enums
{
    /// <summary>
    /// 區間類型
    /// </summary>
    public enum IntervalType
    {
        /// <summary>
        /// 秒
        /// </summary>
        Second = 0,

        /// <summary>
        /// 分鐘
        /// </summary>
        Minute = 1,
    }
}
