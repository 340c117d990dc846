using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;

namespace TWWatchList
{
    /// <summary>
    /// One row of the watch list: C0 symbol, C1 name, C2 bid, C3 ask, C4 last, C5 change, C6
    /// change %, C7 last quantity, C8 volume, C9 time, C10 bid share of the book (-1 none), C11
    /// the hot-month mark, and the other quote fields by name. Every change is announced, so the
    /// grid follows the quote threads' updates.
    /// </summary>
    public class QuoteData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private void Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
            if (SecondLine.TryGetValue(name, out string cell)) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(cell));
        }

        /// <summary>
        /// The grid's second-line cells under the numbers the code's own field list gives them
        /// (SetRTDToList: the field headed TWWatchList.k(n+1) is Cn, as C1-C8 are headed k02-k09),
        /// and C51 the colour code of C21, the cell it colours: each follows the named field the
        /// quote handlers write.
        /// </summary>
        static readonly Dictionary<string, string> SecondLine = new Dictionary<string, string>
        {
            ["BidVolume"] = "C19", ["OpeningPrice"] = "C21", ["ReferencePrice"] = "C22", ["HighPrice"] = "C23", ["LowPrice"] = "C24",
            ["LowerLimitPrice"] = "C26", ["SettlementPrice"] = "C27", ["YClosedPrice"] = "C28", ["YTradeVolume"] = "C29",
            ["OpenInterest"] = "C30", ["Color_OpeningPrice"] = "C51"
        };
        public string C19 => BidVolume;
        public string C21 => OpeningPrice;
        public string C22 => ReferencePrice;
        public string C23 => HighPrice;
        public string C24 => LowPrice;
        public string C26 => LowerLimitPrice;
        public string C27 => SettlementPrice;
        public string C28 => YClosedPrice;
        public string C29 => YTradeVolume;
        public string C30 => OpenInterest;
        public int C51 => Color_OpeningPrice;

        /// <summary>The bid and ask prices can open an order box only while EnableOrderBox is not "0".</summary>
        public QuoteData(string c0, string c1, string c2, string c3, string c4, string c5, string c6, string c7, string c8, string c9,
                         double c10, string c11, string c12, string c13, string enableOrderBox, Visibility alertVisibility, ImageSource image)
        {
            Symbol = c0; C0 = c0; C1 = c1; C2 = c2; C3 = c3; C4 = c4; C5 = c5; C6 = c6; C7 = c7; C8 = c8; C9 = c9;
            C10 = c10; C11 = c11; C12 = c12; C13 = c13;
            Bid_Visible = Ask_Visible = enableOrderBox == "0" ? Visibility.Hidden : Visibility.Visible;
            AlertVisibility = alertVisibility;
            Image = image;
        }

        /// <summary>After the exchange was cleared: the quote fields empty until the symbol's quote comes again.</summary>
        public void ExClear()
        {
            C2 = C3 = C4 = C5 = C6 = C7 = C8 = C9 = "";
            C10 = -1;
            K = null;
            BidVolume = AskVolume = WrkBuys = WrkSells = BuyCount = SellCount = SimPrice = SimVolume = SimChange = "";
            OpeningPrice = ReferencePrice = HighPrice = LowPrice = UpperLimitPrice = LowerLimitPrice = SettlementPrice = "";
            YClosedPrice = YTradeVolume = OpenInterest = YOpenInterest = "";
            Color_TradeQuantity = Color_Change = Color_SimTrade = Color_SimChange = Color_OpeningPrice = Color_HighPrice = Color_LowPrice = 0;
            Color_UpperLimitPrice = Color_LowerLimitPrice = Color_SettlementPrice = Color_YClosedPrice = 0;
            SymbolStaus = GroupStaus = 0;
            Status = "";
        }

        public string Symbol { get; set; }
        public string Exchange { get; set; }
        public string Security { get; set; }
        public int Security_Type { get; set; }
        public string CallPut { get; set; } = "";
        public string StrikePrice { get; set; } = "";
        public int DigitSize { get; set; }
        public object dataobj { get; set; }
        public ImageSource Image { get; set; }

        string c0, c1, c2, c3, c4, c5, c6, c7, c8, c9, c11, c12, c13, month, status, k;
        double c10;
        public string C0 { get => c0; set => Set(ref c0, value); }
        public string C1 { get => c1; set => Set(ref c1, value); }
        public string C2 { get => c2; set => Set(ref c2, value); }
        public string C3 { get => c3; set => Set(ref c3, value); }
        public string C4 { get => c4; set => Set(ref c4, value); }
        public string C5 { get => c5; set => Set(ref c5, value); }
        public string C6 { get => c6; set => Set(ref c6, value); }
        public string C7 { get => c7; set => Set(ref c7, value); }
        public string C8 { get => c8; set => Set(ref c8, value); }
        public string C9 { get => c9; set => Set(ref c9, value); }
        public double C10 { get => c10; set => Set(ref c10, value); }
        public string C11 { get => c11; set => Set(ref c11, value); }
        public string C12 { get => c12; set => Set(ref c12, value); }
        public string C13 { get => c13; set => Set(ref c13, value); }
        public string Month { get => month; set => Set(ref month, value); }
        public string Status { get => status; set => Set(ref status, value); }
        /// <summary>"open,high,low,last" of the day, for the K-bar.</summary>
        public string K { get => k; set => Set(ref k, value); }

        Visibility bidVisible, askVisible, alertVisibility;
        public Visibility Bid_Visible { get => bidVisible; set => Set(ref bidVisible, value); }
        public Visibility Ask_Visible { get => askVisible; set => Set(ref askVisible, value); }
        public Visibility AlertVisibility { get => alertVisibility; set => Set(ref alertVisibility, value); }

        string bidVolume = "", askVolume = "", wrkBuys = "", wrkSells = "", buyCount = "", sellCount = "", simPrice = "", simVolume = "", simChange = "";
        public string BidVolume { get => bidVolume; set => Set(ref bidVolume, value); }
        public string AskVolume { get => askVolume; set => Set(ref askVolume, value); }
        public string WrkBuys { get => wrkBuys; set => Set(ref wrkBuys, value); }
        public string WrkSells { get => wrkSells; set => Set(ref wrkSells, value); }
        public string BuyCount { get => buyCount; set => Set(ref buyCount, value); }
        public string SellCount { get => sellCount; set => Set(ref sellCount, value); }
        public string SimPrice { get => simPrice; set => Set(ref simPrice, value); }
        public string SimVolume { get => simVolume; set => Set(ref simVolume, value); }
        public string SimChange { get => simChange; set => Set(ref simChange, value); }

        string openingPrice = "", referencePrice = "", highPrice = "", lowPrice = "", upperLimitPrice = "", lowerLimitPrice = "", settlementPrice = "";
        string yClosedPrice = "", yTradeVolume = "", openInterest = "", yOpenInterest = "", symbolCode = "", beginDate = "", endDate = "";
        public string OpeningPrice { get => openingPrice; set => Set(ref openingPrice, value); }
        public string ReferencePrice { get => referencePrice; set => Set(ref referencePrice, value); }
        public string HighPrice { get => highPrice; set => Set(ref highPrice, value); }
        public string LowPrice { get => lowPrice; set => Set(ref lowPrice, value); }
        public string UpperLimitPrice { get => upperLimitPrice; set => Set(ref upperLimitPrice, value); }
        public string LowerLimitPrice { get => lowerLimitPrice; set => Set(ref lowerLimitPrice, value); }
        public string SettlementPrice { get => settlementPrice; set => Set(ref settlementPrice, value); }
        public string YClosedPrice { get => yClosedPrice; set => Set(ref yClosedPrice, value); }
        public string YTradeVolume { get => yTradeVolume; set => Set(ref yTradeVolume, value); }
        public string OpenInterest { get => openInterest; set => Set(ref openInterest, value); }
        public string YOpenInterest { get => yOpenInterest; set => Set(ref yOpenInterest, value); }
        public string SymbolCode { get => symbolCode; set => Set(ref symbolCode, value); }
        public string BeginDate { get => beginDate; set => Set(ref beginDate, value); }
        public string EndDate { get => endDate; set => Set(ref endDate, value); }

        /// <summary>Colour codes of getColorType: 0 none, 1 up, 2 down, 3 upper limit, 4 lower limit.</summary>
        int colorTradeQuantity, colorChange, colorSimTrade, colorSimChange, colorOpeningPrice, colorHighPrice, colorLowPrice;
        int colorUpperLimitPrice, colorLowerLimitPrice, colorSettlementPrice, colorYClosedPrice, symbolStaus, groupStaus;
        public int Color_TradeQuantity { get => colorTradeQuantity; set => Set(ref colorTradeQuantity, value); }
        public int Color_Change { get => colorChange; set => Set(ref colorChange, value); }
        public int Color_SimTrade { get => colorSimTrade; set => Set(ref colorSimTrade, value); }
        public int Color_SimChange { get => colorSimChange; set => Set(ref colorSimChange, value); }
        public int Color_OpeningPrice { get => colorOpeningPrice; set => Set(ref colorOpeningPrice, value); }
        public int Color_HighPrice { get => colorHighPrice; set => Set(ref colorHighPrice, value); }
        public int Color_LowPrice { get => colorLowPrice; set => Set(ref colorLowPrice, value); }
        public int Color_UpperLimitPrice { get => colorUpperLimitPrice; set => Set(ref colorUpperLimitPrice, value); }
        public int Color_LowerLimitPrice { get => colorLowerLimitPrice; set => Set(ref colorLowerLimitPrice, value); }
        public int Color_SettlementPrice { get => colorSettlementPrice; set => Set(ref colorSettlementPrice, value); }
        public int Color_YClosedPrice { get => colorYClosedPrice; set => Set(ref colorYClosedPrice, value); }
        /// <summary>The symbol's own trading status and its group's number (1-based) in the spot's group status string.</summary>
        public int SymbolStaus { get => symbolStaus; set => Set(ref symbolStaus, value); }
        public int GroupStaus { get => groupStaus; set => Set(ref groupStaus, value); }
    }

    /// <summary>
    /// The trading status of a spot (underlying) symbol: its own status, its per-group status
    /// digits, and the listed symbols that take their status from it.
    /// </summary>
    public class SymbolStatus
    {
        public int nStatus;
        public string strGroupStatus = "";
        public List<string> ListSymbol = new List<string>();
    }
}
