/*
 * Holds, as change-notifying properties, the display state of the target quote strip for the
 * monitored contract, its underlying (the _Underlying members) and the order future (the _Future
 * members). Every setter goes through Set, which stores a new value and raises PropertyChanged
 * under the property's own name, and does nothing when the value equals the stored one. The class
 * computes nothing itself: its owner writes formatted strings, colour codes, volumes and averages
 * into it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;

namespace RenteTo
{
    /// <summary>
    /// The quote strip of the target row (TargetQuote): the monitored future or month contract, its
    /// underlying and the future used for orders. Text fields hold display strings ("-" when no
    /// value); the Color fields are Common.getColorType codes; every change is notified to the view.
    /// </summary>
    public class TargetData : INotifyPropertyChanged
    {
        /// <summary>
        /// Kept as given to the constructor and public so that holders of the strip can reach the
        /// owning control; no member of this class reads it.
        /// </summary>
        public UserControl1 globalUserControl;

        /// <summary>
        /// Only stores the control. Every property starts at its initializer value ("" for text, 0
        /// for numbers, Visible for the bid/ask visibility), and no event is raised until a setter
        /// changes one.
        /// </summary>
        public TargetData(UserControl1 input)
        {
            globalUserControl = input;
        }

        /// <summary>
        /// Raised once per actual change, synchronously inside the setter, on whichever thread made
        /// the assignment; with no subscriber the null-conditional call skips it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Shared by every property setter. CallerMemberName fills propName with the calling
        /// property's name, so each notification carries exactly the name a binding path uses, and
        /// renaming a property renames its notification with it.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propName = null)
        {
            // Static object.Equals compares by value: strings by content, ints, longs and
            // Visibility after boxing, and doubles such that NaN equals NaN. Writing the same
            // quote twice, or NaN twice, therefore raises no second event.
            if (Equals(field, value))
                return;
            // The field changes before the event, so a handler that reads the property back sees
            // the new value.
            field = value;
            // null is not equal to "", so setting a text property to null after "" does notify and
            // leaves null in the field.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Text fields start as "" rather than null. Assigning "" at startup is therefore silent,
        /// while the first real value, such as "-" when there is no quote, raises one
        /// PropertyChanged("Symbol").
        /// </summary>
        private string _Symbol = "";
        public string Symbol { get { return _Symbol; } set { Set(ref _Symbol, value); } }
        private string _Name = "";
        public string Name { get { return _Name; } set { Set(ref _Name, value); } }
        /// <summary>
        /// Prices are kept as preformatted strings and compared as text, so "100" and "100.0" count
        /// as different values and each notifies.
        /// </summary>
        private string _TradingPrice = "";
        public string TradingPrice { get { return _TradingPrice; } set { Set(ref _TradingPrice, value); } }
        private string _BestBuyPrice = "";
        public string BestBuyPrice { get { return _BestBuyPrice; } set { Set(ref _BestBuyPrice, value); } }
        private string _BestSellPrice = "";
        public string BestSellPrice { get { return _BestSellPrice; } set { Set(ref _BestSellPrice, value); } }
        private string _HighPrice = "";
        public string HighPrice { get { return _HighPrice; } set { Set(ref _HighPrice, value); } }
        private string _LowPrice = "";
        public string LowPrice { get { return _LowPrice; } set { Set(ref _LowPrice, value); } }
        private string _YClosedPrice = "";
        public string YClosedPrice { get { return _YClosedPrice; } set { Set(ref _YClosedPrice, value); } }
        /// <summary>
        /// Change and ChangePercent are separate strings; nothing here keeps them consistent with
        /// TradingPrice or YClosedPrice, so the writer must set each one.
        /// </summary>
        private string _Change = "";
        public string Change { get { return _Change; } set { Set(ref _Change, value); } }
        private string _ChangePercent = "";
        public string ChangePercent { get { return _ChangePercent; } set { Set(ref _ChangePercent, value); } }
        private string _Time = "";
        public string Time { get { return _Time; } set { Set(ref _Time, value); } }
        private string _EndDate = "";
        public string EndDate { get { return _EndDate; } set { Set(ref _EndDate, value); } }
        /// <summary>
        /// EndDate and LeftDay are stored independently as text; this class does not derive the day
        /// count from the end date.
        /// </summary>
        private string _LeftDay = "";
        public string LeftDay { get { return _LeftDay; } set { Set(ref _LeftDay, value); } }
        private string _IV = "";
        public string IV { get { return _IV; } set { Set(ref _IV, value); } }
        private string _HV20 = "";
        public string HV20 { get { return _HV20; } set { Set(ref _HV20, value); } }
        private string _Delta = "";
        public string Delta { get { return _Delta; } set { Set(ref _Delta, value); } }
        private string _MarketPosition = "";
        public string MarketPosition { get { return _MarketPosition; } set { Set(ref _MarketPosition, value); } }
        /// <summary>
        /// Month, Position and OpeningPrice follow the same pattern: one backing field and one
        /// notification name per property.
        /// </summary>
        private string _Month = "";
        public string Month { get { return _Month; } set { Set(ref _Month, value); } }
        private string _Position = "";
        public string Position { get { return _Position; } set { Set(ref _Position, value); } }
        private string _OpeningPrice = "";
        public string OpeningPrice { get { return _OpeningPrice; } set { Set(ref _OpeningPrice, value); } }
        /// <summary>
        /// Each instrument has its own lookup name (plain, _Underlying, _Future), so each must be
        /// written separately.
        /// </summary>
        private string _LookUpName = "";
        public string LookUpName { get { return _LookUpName; } set { Set(ref _LookUpName, value); } }
        /// <summary>
        /// The _Underlying members repeat the main contract's quote fields for the underlying, each
        /// with its own field and notification name. An update to one instrument therefore never
        /// raises events for the other.
        /// </summary>
        private string _Symbol_Underlying = "";
        public string Symbol_Underlying { get { return _Symbol_Underlying; } set { Set(ref _Symbol_Underlying, value); } }
        private string _Name_Underlying = "";
        public string Name_Underlying { get { return _Name_Underlying; } set { Set(ref _Name_Underlying, value); } }
        private string _TradingPrice_Underlying = "";
        public string TradingPrice_Underlying { get { return _TradingPrice_Underlying; } set { Set(ref _TradingPrice_Underlying, value); } }
        private string _BestBuyPrice_Underlying = "";
        public string BestBuyPrice_Underlying { get { return _BestBuyPrice_Underlying; } set { Set(ref _BestBuyPrice_Underlying, value); } }
        private string _BestSellPrice_Underlying = "";
        public string BestSellPrice_Underlying { get { return _BestSellPrice_Underlying; } set { Set(ref _BestSellPrice_Underlying, value); } }
        private string _HighPrice_Underlying = "";
        public string HighPrice_Underlying { get { return _HighPrice_Underlying; } set { Set(ref _HighPrice_Underlying, value); } }
        private string _LowPrice_Underlying = "";
        public string LowPrice_Underlying { get { return _LowPrice_Underlying; } set { Set(ref _LowPrice_Underlying, value); } }
        private string _YClosedPrice_Underlying = "";
        public string YClosedPrice_Underlying { get { return _YClosedPrice_Underlying; } set { Set(ref _YClosedPrice_Underlying, value); } }
        private string _Change_Underlying = "";
        public string Change_Underlying { get { return _Change_Underlying; } set { Set(ref _Change_Underlying, value); } }
        private string _ChangePercent_Underlying = "";
        public string ChangePercent_Underlying { get { return _ChangePercent_Underlying; } set { Set(ref _ChangePercent_Underlying, value); } }
        private string _Time_Underlying = "";
        public string Time_Underlying { get { return _Time_Underlying; } set { Set(ref _Time_Underlying, value); } }
        private string _EndDate_Underlying = "";
        public string EndDate_Underlying { get { return _EndDate_Underlying; } set { Set(ref _EndDate_Underlying, value); } }
        private string _LeftDay_Underlying = "";
        public string LeftDay_Underlying { get { return _LeftDay_Underlying; } set { Set(ref _LeftDay_Underlying, value); } }
        private string _IV_Underlying = "";
        public string IV_Underlying { get { return _IV_Underlying; } set { Set(ref _IV_Underlying, value); } }
        private string _HV20_Underlying = "";
        public string HV20_Underlying { get { return _HV20_Underlying; } set { Set(ref _HV20_Underlying, value); } }
        /// <summary>
        /// Only the underlying and the future have a ReferencePrice, and only the underlying has a
        /// SecurityName; the main contract has neither.
        /// </summary>
        private string _ReferencePrice_Underlying = "";
        public string ReferencePrice_Underlying { get { return _ReferencePrice_Underlying; } set { Set(ref _ReferencePrice_Underlying, value); } }
        private string _LookUpName_Underlying = "";
        public string LookUpName_Underlying { get { return _LookUpName_Underlying; } set { Set(ref _LookUpName_Underlying, value); } }
        private string _SecurityName_Underlying = "";
        public string SecurityName_Underlying { get { return _SecurityName_Underlying; } set { Set(ref _SecurityName_Underlying, value); } }
        /// <summary>
        /// BIV_Underlying, SIV_Underlying and PIV_Underlying are display strings like the rest; no
        /// member here sets or derives them.
        /// </summary>
        private string _BIV_Underlying = "";
        public string BIV_Underlying { get { return _BIV_Underlying; } set { Set(ref _BIV_Underlying, value); } }
        private string _SIV_Underlying = "";
        public string SIV_Underlying { get { return _SIV_Underlying; } set { Set(ref _SIV_Underlying, value); } }
        private string _PIV_Underlying = "";
        public string PIV_Underlying { get { return _PIV_Underlying; } set { Set(ref _PIV_Underlying, value); } }
        /// <summary>
        /// The _Future group is smaller: trade price, best bid and ask, end date, lookup name, name
        /// and reference price, with no colour, volume or average members of its own.
        /// </summary>
        private string _TradingPrice_Future = "";
        public string TradingPrice_Future { get { return _TradingPrice_Future; } set { Set(ref _TradingPrice_Future, value); } }
        private string _BestBuyPrice_Future = "";
        public string BestBuyPrice_Future { get { return _BestBuyPrice_Future; } set { Set(ref _BestBuyPrice_Future, value); } }
        private string _BestSellPrice_Future = "";
        public string BestSellPrice_Future { get { return _BestSellPrice_Future; } set { Set(ref _BestSellPrice_Future, value); } }
        private string _EndDate_Future = "";
        public string EndDate_Future { get { return _EndDate_Future; } set { Set(ref _EndDate_Future, value); } }
        private string _LookUpName_Future = "";
        public string LookUpName_Future { get { return _LookUpName_Future; } set { Set(ref _LookUpName_Future, value); } }
        private string _Name_Future = "";
        public string Name_Future { get { return _Name_Future; } set { Set(ref _Name_Future, value); } }
        private string _ReferencePrice_Future = "";
        public string ReferencePrice_Future { get { return _ReferencePrice_Future; } set { Set(ref _ReferencePrice_Future, value); } }
        /// <summary>
        /// Colour codes are ints that start at 0, so writing 0 before any other value raises
        /// nothing. Codes are compared by value, so the view updates only when a code actually
        /// changes.
        /// </summary>
        private int _ColorTradingPrice;
        public int ColorTradingPrice { get { return _ColorTradingPrice; } set { Set(ref _ColorTradingPrice, value); } }
        private int _ColorBid;
        public int ColorBid { get { return _ColorBid; } set { Set(ref _ColorBid, value); } }
        private int _ColorAsk;
        public int ColorAsk { get { return _ColorAsk; } set { Set(ref _ColorAsk, value); } }
        private int _ColorHigh;
        public int ColorHigh { get { return _ColorHigh; } set { Set(ref _ColorHigh, value); } }
        private int _ColorLow;
        public int ColorLow { get { return _ColorLow; } set { Set(ref _ColorLow, value); } }
        private int _ColorIV;
        public int ColorIV { get { return _ColorIV; } set { Set(ref _ColorIV, value); } }
        private int _ColorBestBuy;
        public int ColorBestBuy { get { return _ColorBestBuy; } set { Set(ref _ColorBestBuy, value); } }
        private int _ColorBestSell;
        public int ColorBestSell { get { return _ColorBestSell; } set { Set(ref _ColorBestSell, value); } }
        /// <summary>
        /// The underlying has its own eight colour codes, mirroring the main contract's and set
        /// independently of them.
        /// </summary>
        private int _ColorTradingPrice_Underlying;
        public int ColorTradingPrice_Underlying { get { return _ColorTradingPrice_Underlying; } set { Set(ref _ColorTradingPrice_Underlying, value); } }
        private int _ColorBid_Underlying;
        public int ColorBid_Underlying { get { return _ColorBid_Underlying; } set { Set(ref _ColorBid_Underlying, value); } }
        private int _ColorAsk_Underlying;
        public int ColorAsk_Underlying { get { return _ColorAsk_Underlying; } set { Set(ref _ColorAsk_Underlying, value); } }
        private int _ColorHigh_Underlying;
        public int ColorHigh_Underlying { get { return _ColorHigh_Underlying; } set { Set(ref _ColorHigh_Underlying, value); } }
        private int _ColorLow_Underlying;
        public int ColorLow_Underlying { get { return _ColorLow_Underlying; } set { Set(ref _ColorLow_Underlying, value); } }
        private int _ColorIV_Underlying;
        public int ColorIV_Underlying { get { return _ColorIV_Underlying; } set { Set(ref _ColorIV_Underlying, value); } }
        private int _ColorBestBuy_Underlying;
        public int ColorBestBuy_Underlying { get { return _ColorBestBuy_Underlying; } set { Set(ref _ColorBestBuy_Underlying, value); } }
        private int _ColorBestSell_Underlying;
        public int ColorBestSell_Underlying { get { return _ColorBestSell_Underlying; } set { Set(ref _ColorBestSell_Underlying, value); } }
        /// <summary>
        /// Volumes are 64-bit counts starting at 0 rather than formatted text, so bindings receive
        /// the raw numbers.
        /// </summary>
        private long _BuyVolume;
        public long BuyVolume { get { return _BuyVolume; } set { Set(ref _BuyVolume, value); } }
        private long _SellVolume;
        public long SellVolume { get { return _SellVolume; } set { Set(ref _SellVolume, value); } }
        private long _TradingVolume;
        public long TradingVolume { get { return _TradingVolume; } set { Set(ref _TradingVolume, value); } }
        /// <summary>
        /// The underlying's volumes mirror the main ones but raise separate notifications.
        /// </summary>
        private long _BuyVolume_Underlying;
        public long BuyVolume_Underlying { get { return _BuyVolume_Underlying; } set { Set(ref _BuyVolume_Underlying, value); } }
        private long _SellVolume_Underlying;
        public long SellVolume_Underlying { get { return _SellVolume_Underlying; } set { Set(ref _SellVolume_Underlying, value); } }
        private long _TradingVolume_Underlying;
        public long TradingVolume_Underlying { get { return _TradingVolume_Underlying; } set { Set(ref _TradingVolume_Underlying, value); } }
        /// <summary>
        /// The underlying's moving averages are doubles starting at 0.0, so an unset average reads
        /// as 0 rather than "-".
        /// </summary>
        private double _MA5_Underlying;
        public double MA5_Underlying { get { return _MA5_Underlying; } set { Set(ref _MA5_Underlying, value); } }
        private double _MA10_Underlying;
        public double MA10_Underlying { get { return _MA10_Underlying; } set { Set(ref _MA10_Underlying, value); } }
        private double _MA20_Underlying;
        public double MA20_Underlying { get { return _MA20_Underlying; } set { Set(ref _MA20_Underlying, value); } }
        /// <summary>
        /// The GVX averages are likewise doubles; because Equals treats NaN as equal to NaN,
        /// writing NaN repeatedly raises only the first change.
        /// </summary>
        private double _GVX_MA3_Underlying;
        public double GVX_MA3_Underlying { get { return _GVX_MA3_Underlying; } set { Set(ref _GVX_MA3_Underlying, value); } }
        private double _GVX_MA5_Underlying;
        public double GVX_MA5_Underlying { get { return _GVX_MA5_Underlying; } set { Set(ref _GVX_MA5_Underlying, value); } }
        private double _GVX_MA10_Underlying;
        public double GVX_MA10_Underlying { get { return _GVX_MA10_Underlying; } set { Set(ref _GVX_MA10_Underlying, value); } }
        /// <summary>
        /// The only member that starts away from its type's default: the underlying's bid/ask area
        /// stays Visible until it is set to another Visibility.
        /// </summary>
        private Visibility _BidAskVisibility_Underlying = Visibility.Visible;
        public Visibility BidAskVisibility_Underlying { get { return _BidAskVisibility_Underlying; } set { Set(ref _BidAskVisibility_Underlying, value); } }
    }
}
