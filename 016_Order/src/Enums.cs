namespace Order
{
    /// <summary>Which report list a report goes to: single orders (0) or group orders (1).</summary>
    public enum ReportType { OnePhase = 0, TwoPhase = 1 }

    /// <summary>Codes of the order manager's rows.</summary>
    public static class OrderManager
    {
        /// <summary>The side of a position row (the trade client's buy 1 / sell 2).</summary>
        public enum SIDE { SIDE_LONG = 1, SIDE_SHORT = 2 }

        /// <summary>Colour code of a profit figure, as Common.getColorType gives it.</summary>
        public enum ColorMode { COLOR_MODE_NORMAL = 0, COLOR_MODE_UP = 1, COLOR_MODE_DOWN = 2 }
    }

    /// <summary>Price colour codes of Common.getColorType.</summary>
    public enum PriceDataType { ParPrice = 0, UpPrice = 1, DownPrice = 2, UpperLimitPrice = 3, LowerLimitPrice = 4 }

    /// <summary>Quote side of a price cell.</summary>
    public enum OrderType { Offer = 0, Bid = 1, Ask = 2 }

    /// <summary>Side of an order row (the trade client's buy 1 / sell 2, then a borrow).</summary>
    public enum OrderSide { Buy = 1, Sell = 2, Borrow = 3 }

    /// <summary>The trade client's order types of a report.</summary>
    public enum EnumOrderType { Market = 1, Limit = 2, Stop = 3, StopLimit = 4, MIT = 5, LIT = 6 }

    /// <summary>The trade client's replace kinds: change the price, take quantity off, or both.</summary>
    public enum EnumReplaceType { ByPrice = 0, ByQty = 1, ByQtyAndPrice = 2 }

    /// <summary>The trade client's NewOrder2 kinds: a stock order or a futures/options order.</summary>
    public enum FunctionMode { NewStockNOP = 8, NewFutOptNOP = 9 }

    /// <summary>
    /// Message types of this part's DialogWindow (a position query timeout, a message the caller
    /// writes, an exercise refused); NoTouchPrice is TCoreAPI's market-order-not-enabled status.
    /// </summary>
    public enum WarningMessage { NoTouchPrice = 1, Comm_Error = 6, QueryPositionTimeOut = 8, Exercise_Fail = 9, Open_Position_Error = 10 }

    /// <summary>Fixed values of the account selectors.</summary>
    public static class ConstantString
    {
        public const string ALL_ACCOUNTS = "ALL_ACCOUNTS";
    }
}
