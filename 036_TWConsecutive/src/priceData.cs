namespace TWConsecutive
{
    /// <summary>
    /// The last quote of one subscribed leg (prices ×10^10 as the quote client gives them; long.MinValue
    /// until a quote arrives).
    /// </summary>
    public class priceData
    {
        public long LastPrice = long.MinValue;
        public long BidPrice = long.MinValue;
        public long AskPrice = long.MinValue;
    }
}
