using System.Collections.ObjectModel;

namespace Order
{
    /// <summary>
    /// One row of the closed positions: a closed trade's close row or its open row (from the
    /// core's closed-position records), or a per-symbol summary row of an account with the trades
    /// behind it in DetailData. Prices and money are display text.
    /// </summary>
    public class ClosedPositionData
    {
        private int? _LongLots;
        private int? _ShortLots;

        public string Account { get; set; }
        public string AccountName { get; set; }
        public string BrokerID { get; set; }
        public string BrokerName { get; set; }
        public string Symbol { get; set; }
        public string Exchange { get; set; }
        public string OrderID { get; set; }
        public string OrgOrderID { get; set; }
        public int Side { get; set; }
        public int CloseVolume { get; set; }
        public string OpenPrice { get; set; }
        public string ClosePrice { get; set; }
        public string LongAvgPrice { get; set; }
        public string ShortAvgPrice { get; set; }
        public string CloseProfitByDate { get; set; }
        public string CloseProfitByTrade { get; set; }
        public int ColorCloseProfitByDate { get; set; }
        public int ColorCloseProfitByTrade { get; set; }
        public string Fee { get; set; }
        public string Tax { get; set; }
        public string TransactDate { get; set; }
        /// <summary>Sort key of a trade's rows: fetch time, then 0 for the open row, 1 for the close row.</summary>
        public string Index { get; set; }
        public string SetPRIADJ { get; set; }

        /// <summary>Lots on the long side: a trade row's volume when it is a long row, else what a summary row adds up.</summary>
        public int LongLots
        {
            get { return _LongLots ?? (Side == (int)OrderManager.SIDE.SIDE_LONG ? CloseVolume : 0); }
            set { _LongLots = value; }
        }

        /// <summary>Lots on the short side, as LongLots.</summary>
        public int ShortLots
        {
            get { return _ShortLots ?? (Side == (int)OrderManager.SIDE.SIDE_SHORT ? CloseVolume : 0); }
            set { _ShortLots = value; }
        }

        /// <summary>The trades of a summary row, filled when its details are opened.</summary>
        public ObservableCollection<ClosedPositionData> DetailData { get; } = new ObservableCollection<ClosedPositionData>();
    }
}
