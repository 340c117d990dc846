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
        CancelOrder,

        // Spellings the order service (026) uses for the members above.
        Normal = NewOrder,
        Modify_Price = ReplacePrice,
        Modify_Qty = ReplaceQty,
        Modify_Price_And_Qty = ReplacePriceAndQty,
        Cancel = CancelOrder
    }
}
