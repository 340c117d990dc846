namespace LanneLio
{
    /// <summary>
    /// One account's margin row as AccountManager keeps it (BrokerID-Account-OBType-Currency):
    /// the members its margin cache reads.
    /// </summary>
    public class MarginData
    {
        public string BrokerID { get; set; } = "";
        public string Account { get; set; } = "";
        public string OBType { get; set; } = "";
        public string CurrencyToClient { get; set; } = "";
        public string ExcessEquity { get; set; } = "";
    }
}
