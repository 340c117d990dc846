using System.Collections.Generic;

namespace Quote
{
    /// <summary>
    /// One account's position figures by symbol, as GroupList.TradeAPI_OnAccountUpdate fills them
    /// from the account's position records: net position, working buys and working sells.
    /// </summary>
    public class PositionData
    {
        /// <summary>"BrokerID-Account".</summary>
        public string Account = "";
        public Dictionary<string, int> dic_symbolqty = new Dictionary<string, int>();
        public Dictionary<string, int> dic_symbolbuy = new Dictionary<string, int>();
        public Dictionary<string, int> dic_symbolsell = new Dictionary<string, int>();
    }
}
