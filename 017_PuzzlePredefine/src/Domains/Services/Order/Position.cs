namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// One position of an account in a symbol, as the order service (026) reports it through
    /// IOrderService.OnPosition.
    /// </summary>
    public class Position
    {
        public string BrokerID { get; set; }

        public string AccountID { get; set; }

        public string Symbol { get; set; }

        /// <summary>Total long and short quantity held.</summary>
        public int SumLongQty { get; set; }

        public int SumShortQty { get; set; }

        public string AveragePriceString { get; set; }

        public string FloatProfitByTradeString { get; set; }
    }
}
