namespace Puzzle.Predefine.Enum.Services.Order
{
    /// <summary>
    /// Says whether an order is the header of a group, a child of one, or a standalone order.
    /// </summary>
    public enum GroupOrderType
    {
        GroupHeader,
        GroupSub,
        Normal,

        // Spellings the order service (026) uses.
        Single = Normal,
        StrategyOrder = GroupHeader
    }
}
