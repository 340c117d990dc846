namespace RenteTo
{
    /// <summary>
    /// One row of the combination grid (dataGrid_Com): the strike's call row with the synthetic
    /// futures prices built from the call and put quotes (BidCom = strike + call ask - put bid,
    /// AskCom = strike - (put ask - call bid)) and their gaps to the underlying's best prices.
    /// </summary>
    public class CombineData : OptionData
    {
        public CombineData(string symbol, decimal strikeprice, UserControl1 input, int fontsize)
            : base(symbol, strikeprice, input)
        {
            BidAskButtonMaxHeight = fontsize;
        }

        private decimal _BidCom;
        public decimal BidCom { get { return _BidCom; } set { if (_BidCom == value) return; _BidCom = value; Notify("BidCom"); } }
        private decimal _AskCom;
        public decimal AskCom { get { return _AskCom; } set { if (_AskCom == value) return; _AskCom = value; Notify("AskCom"); } }
        private string _BidIncome = "";
        public string BidIncome { get { return _BidIncome; } set { if (_BidIncome == value) return; _BidIncome = value; Notify("BidIncome"); } }
        private string _AskIncome = "";
        public string AskIncome { get { return _AskIncome; } set { if (_AskIncome == value) return; _AskIncome = value; Notify("AskIncome"); } }
    }
}
