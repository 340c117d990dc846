namespace Puzzle.Predefine.Constants
{
    /// <summary>
    /// Formats of the keys that orders, reports and positions are grouped by.
    /// </summary>
    public static class PuzzleConstant
    {
        /// <summary>
        /// {0} exchange, {1} broker, {2} account: "(TWF)B1-A1", the key the order service (026)
        /// keeps positions under.
        /// </summary>
        public const string AccountKeyFormat = "({0}){1}-{2}";

        /// <summary>{0} exchange, {1} symbol, {2} broker, {3} account.</summary>
        public const string ChannelKeyFormat = "{0}:{1}:{2}-{3}";

        /// <summary>{0} exchange, {1} symbol, {2} broker, {3} account, {4} side, {5} open/close.</summary>
        public const string PositionKeyFormat = "{0}:{1}:{2}-{3}:{4}:{5}";

        /// <summary>The account key of no exchange, broker or account.</summary>
        public const string EmptyAccountKey = "()-";
    }
}
