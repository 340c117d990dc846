namespace RenteTo
{
    /// <summary>
    /// One leg of the strategy order list (Common.orderDatas): its option symbol
    /// ("...&lt;month&gt;.C|P.&lt;strike&gt;"), call/put side, order type and whether it takes part in
    /// the profit-and-loss analysis.
    /// </summary>
    public class OrderData
    {
        public string Symbol = "";
        public string CallPut = "";
        public int OrderType2;
        public bool IsAnalysis = true;
        public bool IsDetail = true;

        /// <summary>
        /// The strike is the symbol's last dot field; a symbol without one gives 0.
        /// </summary>
        public decimal GetStrikePrice()
        {
            decimal strike;
            decimal.TryParse(Symbol.Substring(Symbol.LastIndexOf('.') + 1), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out strike);
            return strike;
        }
    }
}
