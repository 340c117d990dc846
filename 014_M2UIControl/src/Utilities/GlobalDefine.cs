using Puzzle.Predefine.Interfaces.Services.Quote;

namespace M2UIControl.Utilities
{
    /// <summary>
    /// 全域變數，此類別的定義於 UI 視圖範圍內，與應用無關
    /// </summary>
    public static class GlobalDefine
    {
        /// <summary>
        ///模型的主軸ID
        /// </summary>
        public const string PrimaryAxisId = "PrimaryAxis";

        /// <summary>
        /// 模型的副軸ID
        /// </summary>
        public const string SecondaryAxisId = "SecondaryAxis";

        /// <summary>
        /// This holds a single shared quote service for the whole process. It is visible only
        /// within this assembly.
        /// </summary>
        internal static IQuoteService QuoteService;
    }
}

namespace M2UIControl.Utilities
{
    /// <summary>
    /// The axis ids of GlobalDefine under the names the panes use.
    /// </summary>
    public static class IdProvider
    {
        public const string PRIMARY_AXIS_ID = GlobalDefine.PrimaryAxisId;
        public const string SECONDARY_AXIS_ID = GlobalDefine.SecondaryAxisId;
    }
}
