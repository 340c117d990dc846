namespace BraroVan.Defines
{
    /// <summary>
    /// Order field codes as the trade client takes them (NOPFutOpt.Side, OrderType, TimeInForce,
    /// PositionEffect): the same numbers the order boxes send from their combo boxes.
    /// </summary>
    public enum BuySell { Buy = 1, Sell = 2 }

    public enum OrderType { Market = 1, Limit = 2, Stop = 3, StopLimit = 4 }

    /// <summary>The time-in-force combo's items in order: ROD, IOC, FOK (index + 1).</summary>
    public enum TimeInForce { ROD = 1, IOC = 2, FOK = 3 }

    /// <summary>The position-effect combo's tags: 0 open, 1 close, 4 automatic.</summary>
    public enum PositionEffect { Open = 0, Close = 1, Auto = 4 }

    /// <summary>The look of a cycling toggle button (CycleBoxData).</summary>
    public enum StyleToggleButton { Default }
}
