using System;

namespace Puzzle.Predefine.Enum.Services.Order
{
    /// <summary>
    /// NewOrder is pinned to 0, and the later actions follow in declaration order. Inserting a
    /// member shifts every value after it.
    /// </summary>
    public enum OrderAction
    {
        NewOrder = 0,
        ReplacePrice,
        ReplaceQty,          
        ReplacePriceAndQty,
        CancelOrder
    }
}
