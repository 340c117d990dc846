namespace TWOptionCompositeOffset
{
    /// <summary>Price colour codes that the colour converters compare (the same 0-4 codes as the other parts' quote colours).</summary>
    public enum MarketFlag { Par = 0, Up = 1, Down = 2, UpperLimit = 3, LowerLimit = 4 }
}
