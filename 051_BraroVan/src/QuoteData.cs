using System.ComponentModel;

namespace BraroVan
{
    /// <summary>
    /// The latest quote of an order box's symbol, as display strings, with the colour codes of
    /// Common.getColorType; the boxes fill their price grid and price fields from it.
    /// </summary>
    public class MiniQuoteData
    {
        public string Exchange { get; set; } = "";
        public string Bid { get; set; } = "";
        public string Ask { get; set; } = "";
        public int BidVolume { get; set; }
        public int AskVolume { get; set; }
        public string TradingPrice { get; set; } = "";
        public string ReferencePrice { get; set; } = "";
        public string OpeningPrice { get; set; } = "";
        public string HighPrice { get; set; } = "";
        public string LowPrice { get; set; } = "";
        public string UpperLimitPrice { get; set; } = "";
        public string LowerLimitPrice { get; set; } = "";
        public string UsedMargin { get; set; } = "";
        public int ColorBid { get; set; }
        public int ColorAsk { get; set; }
        public int ColorTrade { get; set; }
        public int ColorUpper { get; set; }
        public int ColorLower { get; set; }
    }

    /// <summary>One row of an order box's price grid (upper limit/high, ask, bid, lower limit/low): title, price and colour code.</summary>
    public class VerticalQuoteData : INotifyPropertyChanged
    {
        private string _Title;
        private string _Value;
        private int _Color;

        public VerticalQuoteData(string title, string value)
        {
            _Title = title;
            _Value = value;
        }

        public string Title
        {
            get { return _Title; }
            set { _Title = value; Notify("Title"); }
        }

        public string Value
        {
            get { return _Value; }
            set { _Value = value; Notify("Value"); }
        }

        public int Color
        {
            get { return _Color; }
            set { _Color = value; Notify("Color"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void Notify(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
