/*
 * Turns one futures quote snapshot into the display strings, raw numbers, brushes and mini-chart
 * values that one quote row binds to. Every bound property forwards to a single private QuoteData
 * model and raises a change notification only when the new value differs from the stored one.
 * Update reads the quote and picks which prices to show, with special handling for symbols
 * containing ".TWF." and for simulated matching. It then derives the percentages, the K-bar
 * coordinates and the bid/ask ratio bar, and sets the colours last. When the module's flash
 * setting is on, a changed bid, ask or trade price gets a highlight, and one of three 800 ms
 * dispatcher timers restores its normal colour on its next tick.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

using System.Text.RegularExpressions;
using I4Framework;
using TCoreAPI;
using ProductSelector2.ViewModel;

namespace TWStockQuote.ViewModels
{
    /// <summary>
    /// Row view model holding one model instance and three highlight timers. Symbol and DigitSize
    /// must be set before Update runs, because Update searches and splits Symbol and passes both to
    /// every price-formatting call. A null Symbol makes the first Contains call throw, and the
    /// catch in Update logs it and skips the whole snapshot.
    /// </summary>
    public class QuoteDataViewModel : ViewModelBase
    {
        /// <summary>
        /// Gives string-keyed access to any public property of this class through reflection, so a
        /// caller can read or write a column by its property name. The lookup is exact and
        /// case-sensitive, and it runs on every access because nothing is cached.
        /// </summary>
        public object this[string propertyName]
        {
            get
            {
                Type myType = typeof(QuoteDataViewModel);
                PropertyInfo myPropInfo = myType.GetProperty(propertyName);
                // An unknown name returns a boxed int 0 instead of throwing, so a missing property
                // reads the same as a numeric zero.
                if (null == myPropInfo)
                    return 0;
                // GetValue goes through the property's own getter, so the value comes from the
                // model exactly as a binding would read it.
                return myPropInfo.GetValue(this, null);
            }
            set
            {
                Type myType = typeof(QuoteDataViewModel);
                PropertyInfo myPropInfo = myType.GetProperty(propertyName);
                // Nothing checks for a missing property here. The name must match a property that
                // has a setter, and the value must be assignable to that property's type, or
                // reflection throws. Because the write goes through the normal setter, the
                // equality check and change notification still run.
                myPropInfo.SetValue(this, value, null);
            }
        }

        /// <summary>
        /// Backing store for every property below. Each getter and setter reads and writes this one
        /// instance, so the view model keeps no copies of its own.
        /// </summary>
        private Models.QuoteData m_objModel = new Models.QuoteData();

        /// <summary>
        /// Update stores this view model itself here. The comparison is by reference, so only the
        /// first Update raises a notification for it; later calls assign the same instance and
        /// return early.
        /// </summary>
        public object dataObj
        {
            get { return this.m_objModel.dataObj; }
            set
            {
                if (this.m_objModel.dataObj == value) return;
                this.m_objModel.dataObj = value;
                OnPropertyChanged("dataObj");
            }
        }
        /// <summary>
        /// Update never writes Symbol, but it reads it throughout. It tests Symbol for ".TWF.",
        /// splits it on dots for ShowSymbol and ShowSymbolCode, and passes it to every
        /// ConvertToDisplay2 call.
        /// </summary>
        public string Symbol
        {
            get { return this.m_objModel.Symbol; }
            set
            {
                if (this.m_objModel.Symbol == value) return;
                this.m_objModel.Symbol = value;
                OnPropertyChanged("Symbol");
            }
        }

        /// <summary>
        /// 小數點位數,後端就不傳了，前端用商品代碼去取得小數點
        /// </summary>
        public int DigitSize
        {
            // Update passes this value as the last argument to every ConvertToDisplay2 call, so it
            // should hold the right value before the first Update.
            get { return this.m_objModel.DigitSize; }
            set
            {
                if (this.m_objModel.DigitSize == value) return;
                this.m_objModel.DigitSize = value;
                OnPropertyChanged("DigitSize");
            }
        }
        /// <summary>
        /// Update recomputes this only for symbols containing ".TWF.". For any other symbol it
        /// keeps whatever was last assigned. When it is true, Update shows the values at quote
        /// indexes 122 to 124 in place of the real trade price, change and volume, and the
        /// market-price text for the two special bid and ask values.
        /// </summary>
        public bool IsSim
        {
            get { return this.m_objModel.IsSim; }
            set
            {
                if (this.m_objModel.IsSim == value) return;
                this.m_objModel.IsSim = value;
                OnPropertyChanged("IsSim");
            }
        }
        /// <summary>
        /// The four K-bar values are positions on a 0 to 23 scale, not prices. Update fills them
        /// from the day's open, high, low and trade price.
        /// </summary>
        public long KBarHighPrice
        {
            get { return this.m_objModel.KBarHighPrice; }
            set
            {
                if (this.m_objModel.KBarHighPrice == value) return;
                this.m_objModel.KBarHighPrice = value;
                OnPropertyChanged("KBarHighPrice");
            }
        }
        public long KBarLowPrice
        {
            get { return this.m_objModel.KBarLowPrice; }
            set
            {
                if (this.m_objModel.KBarLowPrice == value) return;
                this.m_objModel.KBarLowPrice = value;
                OnPropertyChanged("KBarLowPrice");
            }
        }
        public long KBarOpen
        {
            get { return this.m_objModel.KBarOpen; }
            set
            {
                if (this.m_objModel.KBarOpen == value) return;
                this.m_objModel.KBarOpen = value;
                OnPropertyChanged("KBarOpen");
            }
        }
        public long KBarClose
        {
            get { return this.m_objModel.KBarClose; }
            set
            {
                if (this.m_objModel.KBarClose == value) return;
                this.m_objModel.KBarClose = value;
                OnPropertyChanged("KBarClose");
            }
        }
        /// <summary>
        /// Chosen by comparing the opening price with the real trade price. Equal prices, a higher
        /// open and a lower open pick the module's par, down and up brushes respectively.
        /// </summary>
        public SolidColorBrush KBarColor
        {
            get { return this.m_objModel.KBarColor; }
            set
            {
                if (this.m_objModel.KBarColor == value) return;
                this.m_objModel.KBarColor = value;
                OnPropertyChanged("KBarColor");
            }
        }
        /// <summary>
        /// Share of the summed bid volumes in the summed bid and ask volumes, from 0 to 1. It is -1
        /// when both sums are zero.
        /// </summary>
        public double BarChartPercent
        {
            get { return this.m_objModel.BarChartPercent; }
            set
            {
                if (this.m_objModel.BarChartPercent == value) return;
                this.m_objModel.BarChartPercent = value;
                OnPropertyChanged("BarChartPercent");
            }
        }
        /// <summary>
        /// Star-sized width text for the bid side, built as BarChartPercent followed by "*", for
        /// example "0.3*". It is "0" when the percent is -1.
        /// </summary>
        public string BarChartWidth1
        {
            get { return this.m_objModel.BarChartWidth1; }
            set
            {
                if (this.m_objModel.BarChartWidth1 == value) return;
                this.m_objModel.BarChartWidth1 = value;
                OnPropertyChanged("BarChartWidth1");
            }
        }
        /// <summary>
        /// Ask-side width text holding the remainder 1 - BarChartPercent, for example "0.7*" when
        /// the bid share is 0.3. It is also "0" for the -1 marker, so both sides collapse together.
        /// </summary>
        public string BarChartWidth2
        {
            get { return this.m_objModel.BarChartWidth2; }
            set
            {
                if (this.m_objModel.BarChartWidth2 == value) return;
                this.m_objModel.BarChartWidth2 = value;
                OnPropertyChanged("BarChartWidth2");
            }
        }
        /// <summary>
        /// Holds the first run of digits found in the quote's string at index 1, or an empty string
        /// when that string has none.
        /// </summary>
        public string ShowStockNumber
        {
            get { return this.m_objModel.ShowStockNumber; }
            set
            {
                if (this.m_objModel.ShowStockNumber == value) return;
                this.m_objModel.ShowStockNumber = value;
                OnPropertyChanged("ShowStockNumber");
            }
        }
        public string ShowSymbolName
        {
            get { return this.m_objModel.ShowSymbolName; }
            set
            {
                if (this.m_objModel.ShowSymbolName == value) return;
                this.m_objModel.ShowSymbolName = value;
                OnPropertyChanged("ShowSymbolName");
            }
        }
        public string ShowStar
        {
            get { return this.m_objModel.ShowStar; }
            set
            {
                if (this.m_objModel.ShowStar == value) return;
                this.m_objModel.ShowStar = value;
                OnPropertyChanged("ShowStar");
            }
        }
        /// <summary>
        /// Display text for the bid, or "-" when the chosen bid is long.MinValue. Update compares
        /// the previous text with the new text to decide whether to flash the bid cell.
        /// </summary>
        public string ShowBid
        {
            get { return this.m_objModel.ShowBid; }
            set
            {
                if (this.m_objModel.ShowBid == value) return;
                this.m_objModel.ShowBid = value;
                OnPropertyChanged("ShowBid");
            }
        }
        /// <summary>
        /// Display text for the ask, built by the same rules as ShowBid. Its previous text drives
        /// the ask flash.
        /// </summary>
        public string ShowAsk
        {
            get { return this.m_objModel.ShowAsk; }
            set
            {
                if (this.m_objModel.ShowAsk == value) return;
                this.m_objModel.ShowAsk = value;
                OnPropertyChanged("ShowAsk");
            }
        }
        /// <summary>
        /// Shows the simulated price from index 122 when IsSim is true, and the real trade price
        /// otherwise. The previous text decides whether the trade-price cell flashes.
        /// </summary>
        public string ShowTradingPrice
        {
            get { return this.m_objModel.ShowTradingPrice; }
            set
            {
                if (this.m_objModel.ShowTradingPrice == value) return;
                this.m_objModel.ShowTradingPrice = value;
                OnPropertyChanged("ShowTradingPrice");
            }
        }
        /// <summary>
        /// Shows "-" when the last trade quantity is zero or negative. Otherwise it shows the plain
        /// number.
        /// </summary>
        public string ShowTradeQuantity
        {
            get { return this.m_objModel.ShowTradeQuantity; }
            set
            {
                if (this.m_objModel.ShowTradeQuantity == value) return;
                this.m_objModel.ShowTradeQuantity = value;
                OnPropertyChanged("ShowTradeQuantity");
            }
        }
        /// <summary>
        /// Shows the simulated volume from index 123 when IsSim is true, and the real total volume
        /// otherwise. A zero or negative value shows "-" in both cases.
        /// </summary>
        public string ShowTradeVolume
        {
            get { return this.m_objModel.ShowTradeVolume; }
            set
            {
                if (this.m_objModel.ShowTradeVolume == value) return;
                this.m_objModel.ShowTradeVolume = value;
                OnPropertyChanged("ShowTradeVolume");
            }
        }
        /// <summary>
        /// Arrow-prefixed change text: ▲ for a rise, ▼ with the absolute value for a fall, and "-"
        /// for no change. It can be null when the change is missing, and ShowChangePercent treats
        /// null the same as "-".
        /// </summary>
        public string ShowChange
        {
            get { return this.m_objModel.ShowChange; }
            set
            {
                if (this.m_objModel.ShowChange == value) return;
                this.m_objModel.ShowChange = value;
                OnPropertyChanged("ShowChange");
            }
        }
        /// <summary>
        /// Percent text with two decimals, for example "5.00%". It is "-" whenever ShowChange is
        /// null or "-".
        /// </summary>
        public string ShowChangePercent
        {
            get { return this.m_objModel.ShowChangePercent; }
            set
            {
                if (this.m_objModel.ShowChangePercent == value) return;
                this.m_objModel.ShowChangePercent = value;
                OnPropertyChanged("ShowChangePercent");
            }
        }
        /// <summary>
        /// Formatted straight from quote.HighPrice. The open-price adjustment later in Update does
        /// not touch this text.
        /// </summary>
        public string ShowHighPrice
        {
            get { return this.m_objModel.ShowHighPrice; }
            set
            {
                if (this.m_objModel.ShowHighPrice == value) return;
                this.m_objModel.ShowHighPrice = value;
                OnPropertyChanged("ShowHighPrice");
            }
        }
        /// <summary>
        /// Formatted straight from quote.LowPrice. The K-bar adjustment can change the low used for
        /// colouring, but never this text.
        /// </summary>
        public string ShowLowPrice
        {
            get { return this.m_objModel.ShowLowPrice; }
            set
            {
                if (this.m_objModel.ShowLowPrice == value) return;
                this.m_objModel.ShowLowPrice = value;
                OnPropertyChanged("ShowLowPrice");
            }
        }
        /// <summary>
        /// For ".TWF." symbols this can merge or replace the level-0 bid volume with the volume at
        /// index 71, depending on the price at index 70.
        /// </summary>
        public string ShowBidVolume
        {
            get { return this.m_objModel.ShowBidVolume; }
            set
            {
                if (this.m_objModel.ShowBidVolume == value) return;
                this.m_objModel.ShowBidVolume = value;
                OnPropertyChanged("ShowBidVolume");
            }
        }
        /// <summary>
        /// Shows the reference price, or yesterday's close when the quote has no reference price.
        /// </summary>
        public string ShowReferencePrice
        {
            get { return this.m_objModel.ShowReferencePrice; }
            set
            {
                if (this.m_objModel.ShowReferencePrice == value) return;
                this.m_objModel.ShowReferencePrice = value;
                OnPropertyChanged("ShowReferencePrice");
            }
        }
        /// <summary>
        /// Ask-side counterpart of ShowBidVolume; it uses indexes 72 and 73.
        /// </summary>
        public string ShowAskVolume
        {
            get { return this.m_objModel.ShowAskVolume; }
            set
            {
                if (this.m_objModel.ShowAskVolume == value) return;
                this.m_objModel.ShowAskVolume = value;
                OnPropertyChanged("ShowAskVolume");
            }
        }
        /// <summary>
        /// Formatted from quote.OpeningPrice, with "-" when the value is missing.
        /// </summary>
        public string ShowOpeningPrice
        {
            get { return this.m_objModel.ShowOpeningPrice; }
            set
            {
                if (this.m_objModel.ShowOpeningPrice == value) return;
                this.m_objModel.ShowOpeningPrice = value;
                OnPropertyChanged("ShowOpeningPrice");
            }
        }
        /// <summary>
        /// Limit prices are shown as text here and also stored raw in LongUpperLimitPrice and
        /// LongLowerLimitPrice, which the colour calls read.
        /// </summary>
        public string ShowUpperLimitPrice
        {
            get { return this.m_objModel.ShowUpperLimitPrice; }
            set
            {
                if (this.m_objModel.ShowUpperLimitPrice == value) return;
                this.m_objModel.ShowUpperLimitPrice = value;
                OnPropertyChanged("ShowUpperLimitPrice");
            }
        }
        public string ShowLowerLimitPrice
        {
            get { return this.m_objModel.ShowLowerLimitPrice; }
            set
            {
                if (this.m_objModel.ShowLowerLimitPrice == value) return;
                this.m_objModel.ShowLowerLimitPrice = value;
                OnPropertyChanged("ShowLowerLimitPrice");
            }
        }
        /// <summary>
        /// Formatted from quote.SettlementPrice, with "-" when the value is missing.
        /// </summary>
        public string ShowSettlementPrice
        {
            get { return this.m_objModel.ShowSettlementPrice; }
            set
            {
                if (this.m_objModel.ShowSettlementPrice == value) return;
                this.m_objModel.ShowSettlementPrice = value;
                OnPropertyChanged("ShowSettlementPrice");
            }
        }
        /// <summary>
        /// Shown only under the volume or Month condition in Update; otherwise "-".
        /// </summary>
        public string ShowYClosedPrice
        {
            get { return this.m_objModel.ShowYClosedPrice; }
            set
            {
                if (this.m_objModel.ShowYClosedPrice == value) return;
                this.m_objModel.ShowYClosedPrice = value;
                OnPropertyChanged("ShowYClosedPrice");
            }
        }
        /// <summary>
        /// Plain number, or "-" when the value is missing. The raw value also goes to
        /// LongYTradeVolume.
        /// </summary>
        public string ShowYTradeVolume
        {
            get { return this.m_objModel.ShowYTradeVolume; }
            set
            {
                if (this.m_objModel.ShowYTradeVolume == value) return;
                this.m_objModel.ShowYTradeVolume = value;
                OnPropertyChanged("ShowYTradeVolume");
            }
        }
        /// <summary>
        /// Today's and yesterday's open interest are shown as plain numbers, or "-" when missing.
        /// </summary>
        public string ShowOpenInterest
        {
            get { return this.m_objModel.ShowOpenInterest; }
            set
            {
                if (this.m_objModel.ShowOpenInterest == value) return;
                this.m_objModel.ShowOpenInterest = value;
                OnPropertyChanged("ShowOpenInterest");
            }
        }
        public string ShowYOpenInterest
        {
            get { return this.m_objModel.ShowYOpenInterest; }
            set
            {
                if (this.m_objModel.ShowYOpenInterest == value) return;
                this.m_objModel.ShowYOpenInterest = value;
                OnPropertyChanged("ShowYOpenInterest");
            }
        }
        /// <summary>
        /// Range of high minus low over yesterday's close, with two decimals. The quote's own high
        /// and low are used, before any open-based adjustment.
        /// </summary>
        public string ShowAmplitudePercent
        {
            get { return this.m_objModel.ShowAmplitudePercent; }
            set
            {
                if (this.m_objModel.ShowAmplitudePercent == value) return;
                this.m_objModel.ShowAmplitudePercent = value;
                OnPropertyChanged("ShowAmplitudePercent");
            }
        }
        public string ShowSpotPrice
        {
            get { return this.m_objModel.ShowSpotPrice; }
            set
            {
                if (this.m_objModel.ShowSpotPrice == value) return;
                this.m_objModel.ShowSpotPrice = value;
                OnPropertyChanged("ShowSpotPrice");
            }
        }
        public string ShowSpread
        {
            get { return this.m_objModel.ShowSpread; }
            set
            {
                if (this.m_objModel.ShowSpread == value) return;
                this.m_objModel.ShowSpread = value;
                OnPropertyChanged("ShowSpread");
            }
        }
        /// <summary>
        /// Text form of LongMargin. It reads "0" when the quote has no parsable UsedMargin value.
        /// </summary>
        public string ShowMargin
        {
            get { return this.m_objModel.ShowMargin; }
            set
            {
                if (this.m_objModel.ShowMargin == value) return;
                this.m_objModel.ShowMargin = value;
                OnPropertyChanged("ShowMargin");
            }
        }
        /// <summary>
        /// Local trade time with milliseconds, for example "17:30:15.123", when the date and time
        /// parse. If parsing fails, it holds the plain "HH:mm:ss" built from the quote.
        /// </summary>
        public string ShowTime
        {
            get { return this.m_objModel.ShowTime; }
            set
            {
                if (this.m_objModel.ShowTime == value) return;
                this.m_objModel.ShowTime = value;
                OnPropertyChanged("ShowTime");
            }
        }
        /// <summary>
        /// Built from the dot-separated segments of Symbol. A five-segment symbol joins two
        /// segments; any other count uses one.
        /// </summary>
        public string ShowSymbol
        {
            get { return this.m_objModel.ShowSymbol; }
            set
            {
                if (this.m_objModel.ShowSymbol == value) return;
                this.m_objModel.ShowSymbol = value;
                OnPropertyChanged("ShowSymbol");
            }
        }
        /// <summary>
        /// Joins the third and fourth dot-separated segments with a dot. A five-segment symbol also
        /// appends a four-character slice of the fifth.
        /// </summary>
        public string ShowSymbolCode
        {
            get { return this.m_objModel.ShowSymbolCode; }
            set
            {
                if (this.m_objModel.ShowSymbolCode == value) return;
                this.m_objModel.ShowSymbolCode = value;
                OnPropertyChanged("ShowSymbolCode");
            }
        }
        /// <summary>
        /// Total working buy and sell volumes are shown as plain numbers with no "-" case, so a
        /// zero shows as "0".
        /// </summary>
        public string ShowWrkBuys
        {
            get { return this.m_objModel.ShowWrkBuys; }
            set
            {
                if (this.m_objModel.ShowWrkBuys == value) return;
                this.m_objModel.ShowWrkBuys = value;
                OnPropertyChanged("ShowWrkBuys");
            }
        }
        public string ShowWrkSells
        {
            get { return this.m_objModel.ShowWrkSells; }
            set
            {
                if (this.m_objModel.ShowWrkSells == value) return;
                this.m_objModel.ShowWrkSells = value;
                OnPropertyChanged("ShowWrkSells");
            }
        }
        /// <summary>
        /// Buy and sell order counts are shown as plain numbers, like the working volumes.
        /// </summary>
        public string ShowBuyCount
        {
            get { return this.m_objModel.ShowBuyCount; }
            set
            {
                if (this.m_objModel.ShowBuyCount == value) return;
                this.m_objModel.ShowBuyCount = value;
                OnPropertyChanged("ShowBuyCount");
            }
        }
        public string ShowSellCount
        {
            get { return this.m_objModel.ShowSellCount; }
            set
            {
                if (this.m_objModel.ShowSellCount == value) return;
                this.m_objModel.ShowSellCount = value;
                OnPropertyChanged("ShowSellCount");
            }
        }
        /// <summary>
        /// A begin or end date of zero shows as "-". Any other value shows its plain number.
        /// </summary>
        public string ShowBeginDate
        {
            get { return this.m_objModel.ShowBeginDate; }
            set
            {
                if (this.m_objModel.ShowBeginDate == value) return;
                this.m_objModel.ShowBeginDate = value;
                OnPropertyChanged("ShowBeginDate");
            }
        }
        public string ShowEndDate
        {
            get { return this.m_objModel.ShowEndDate; }
            set
            {
                if (this.m_objModel.ShowEndDate == value) return;
                this.m_objModel.ShowEndDate = value;
                OnPropertyChanged("ShowEndDate");
            }
        }
        /// <summary>
        /// Copied from quote.Exchange without a missing-value check.
        /// </summary>
        public string ShowExchange
        {
            get { return this.m_objModel.ShowExchange; }
            set
            {
                if (this.m_objModel.ShowExchange == value) return;
                this.m_objModel.ShowExchange = value;
                OnPropertyChanged("ShowExchange");
            }
        }
        /// <summary>
        /// Copied from the quote's string item at index 5.
        /// </summary>
        public string ShowQuoteSource
        {
            get { return this.m_objModel.ShowQuoteSource; }
            set
            {
                if (this.m_objModel.ShowQuoteSource == value) return;
                this.m_objModel.ShowQuoteSource = value;
                OnPropertyChanged("ShowQuoteSource");
            }
        }
        /// <summary>
        /// Simulated price from index 122. Zero or a missing value shows "-".
        /// </summary>
        public string ShowSimPrice
        {
            get { return this.m_objModel.ShowSimPrice; }
            set
            {
                if (this.m_objModel.ShowSimPrice == value) return;
                this.m_objModel.ShowSimPrice = value;
                OnPropertyChanged("ShowSimPrice");
            }
        }
        /// <summary>
        /// Simulated volume from index 123. Zero, negative or missing shows "-".
        /// </summary>
        public string ShowSimVolume
        {
            get { return this.m_objModel.ShowSimVolume; }
            set
            {
                if (this.m_objModel.ShowSimVolume == value) return;
                this.m_objModel.ShowSimVolume = value;
                OnPropertyChanged("ShowSimVolume");
            }
        }
        /// <summary>
        /// Arrow text for the simulated change at index 124. It is shown only while the simulated
        /// volume is positive; otherwise it is "-".
        /// </summary>
        public string ShowSimChange
        {
            get { return this.m_objModel.ShowSimChange; }
            set
            {
                if (this.m_objModel.ShowSimChange == value) return;
                this.m_objModel.ShowSimChange = value;
                OnPropertyChanged("ShowSimChange");
            }
        }
        /// <summary>
        /// Update reads this but never writes it. For ".TWF." symbols, its text decides IsSim by
        /// comparison with two localised resource strings.
        /// </summary>
        public string ShowStatus
        {
            get { return this.m_objModel.ShowStatus; }
            set
            {
                if (this.m_objModel.ShowStatus == value) return;
                this.m_objModel.ShowStatus = value;
                OnPropertyChanged("ShowStatus");
            }
        }
        /// <summary>
        /// Raw bid kept after formatting, so the bid timer can recompute colours without the quote.
        /// It is stored even when ShowBid shows "-" or the market text.
        /// </summary>
        public long LongBid
        {
            get { return this.m_objModel.LongBid; }
            set
            {
                if (this.m_objModel.LongBid == value) return;
                this.m_objModel.LongBid = value;
                OnPropertyChanged("LongBid");
            }
        }
        /// <summary>
        /// Raw ask kept for the ask timer's recolouring, with the same rules as LongBid.
        /// </summary>
        public long LongAsk
        {
            get { return this.m_objModel.LongAsk; }
            set
            {
                if (this.m_objModel.LongAsk == value) return;
                this.m_objModel.LongAsk = value;
                OnPropertyChanged("LongAsk");
            }
        }
        /// <summary>
        /// Always the real trade price, even when IsSim makes ShowTradingPrice show the simulated
        /// one. The trade-price timer colours from this value.
        /// </summary>
        public long LongTradePrice
        {
            get { return this.m_objModel.LongTradePrice; }
            set
            {
                if (this.m_objModel.LongTradePrice == value) return;
                this.m_objModel.LongTradePrice = value;
                OnPropertyChanged("LongTradePrice");
            }
        }
        /// <summary>
        /// Holds yesterday's close when the quote has no reference price. The three timer handlers
        /// read it together with the two limit prices.
        /// </summary>
        public long LongReferencePrice
        {
            get { return this.m_objModel.LongReferencePrice; }
            set
            {
                if (this.m_objModel.LongReferencePrice == value) return;
                this.m_objModel.LongReferencePrice = value;
                OnPropertyChanged("LongReferencePrice");
            }
        }
        /// <summary>
        /// Raw limit prices are passed to every colour call in Update and in the timer handlers.
        /// </summary>
        public long LongUpperLimitPrice
        {
            get { return this.m_objModel.LongUpperLimitPrice; }
            set
            {
                if (this.m_objModel.LongUpperLimitPrice == value) return;
                this.m_objModel.LongUpperLimitPrice = value;
                OnPropertyChanged("LongUpperLimitPrice");
            }
        }
        public long LongLowerLimitPrice
        {
            get { return this.m_objModel.LongLowerLimitPrice; }
            set
            {
                if (this.m_objModel.LongLowerLimitPrice == value) return;
                this.m_objModel.LongLowerLimitPrice = value;
                OnPropertyChanged("LongLowerLimitPrice");
            }
        }
        /// <summary>
        /// Always the real total volume, even when IsSim makes ShowTradeVolume show the simulated
        /// one.
        /// </summary>
        public long LongTradeVolume
        {
            get { return this.m_objModel.LongTradeVolume; }
            set
            {
                if (this.m_objModel.LongTradeVolume == value) return;
                this.m_objModel.LongTradeVolume = value;
                OnPropertyChanged("LongTradeVolume");
            }
        }
        /// <summary>
        /// Raw copy of quote.YTradeVolume, stored without a missing-value check.
        /// </summary>
        public long LongYTradeVolume
        {
            get { return this.m_objModel.LongYTradeVolume; }
            set
            {
                if (this.m_objModel.LongYTradeVolume == value) return;
                this.m_objModel.LongYTradeVolume = value;
                OnPropertyChanged("LongYTradeVolume");
            }
        }
        /// <summary>
        /// Computed on every Update with double division, so a zero reference price gives infinity
        /// or NaN instead of throwing. A NaN never equals itself, so this setter then raises a
        /// notification on every update.
        /// </summary>
        public double douChangePercent
        {
            get { return this.m_objModel.douChangePercent; }
            set
            {
                if (this.m_objModel.douChangePercent == value) return;
                this.m_objModel.douChangePercent = value;
                OnPropertyChanged("douChangePercent");
            }
        }
        /// <summary>
        /// Absolute value of douChangePercent, for example 3.5 for both +3.5 and -3.5.
        /// </summary>
        public double douSortChangePercent
        {
            get { return this.m_objModel.douSortChangePercent; }
            set
            {
                if (this.m_objModel.douSortChangePercent == value) return;
                this.m_objModel.douSortChangePercent = value;
                OnPropertyChanged("douSortChangePercent");
            }
        }
        /// <summary>
        /// Numeric form of the amplitude text, computed from the same high, low and close.
        /// </summary>
        public double douAmplitudePercent
        {
            get { return this.m_objModel.douAmplitudePercent; }
            set
            {
                if (this.m_objModel.douAmplitudePercent == value) return;
                this.m_objModel.douAmplitudePercent = value;
                OnPropertyChanged("douAmplitudePercent");
            }
        }
        public long LongSpread
        {
            get { return this.m_objModel.LongSpread; }
            set
            {
                if (this.m_objModel.LongSpread == value) return;
                this.m_objModel.LongSpread = value;
                OnPropertyChanged("LongSpread");
            }
        }
        /// <summary>
        /// Parsed UsedMargin divided by 10000000000 and rounded to a whole number.
        /// </summary>
        public long LongMargin
        {
            get { return this.m_objModel.LongMargin; }
            set
            {
                if (this.m_objModel.LongMargin == value) return;
                this.m_objModel.LongMargin = value;
                OnPropertyChanged("LongMargin");
            }
        }
        /// <summary>
        /// Raw quote.Change, stored before the missing-value check, so it can hold long.MinValue.
        /// </summary>
        public long LongChange
        {
            get { return this.m_objModel.LongChange; }
            set
            {
                if (this.m_objModel.LongChange == value) return;
                this.m_objModel.LongChange = value;
                OnPropertyChanged("LongChange");
            }
        }
        /// <summary>
        /// Brush setters compare by reference, so assigning a different brush object raises a
        /// notification even when its colour is the same.
        /// </summary>
        public SolidColorBrush Bid_Foreground
        {
            get { return this.m_objModel.Bid_Foreground; }
            set
            {
                if (this.m_objModel.Bid_Foreground == value) return;
                this.m_objModel.Bid_Foreground = value;
                OnPropertyChanged("Bid_Foreground");
            }
        }
        public SolidColorBrush Bid_Background
        {
            get { return this.m_objModel.Bid_Background; }
            set
            {
                if (this.m_objModel.Bid_Background == value) return;
                this.m_objModel.Bid_Background = value;
                OnPropertyChanged("Bid_Background");
            }
        }
        public SolidColorBrush Ask_Foreground
        {
            get { return this.m_objModel.Ask_Foreground; }
            set
            {
                if (this.m_objModel.Ask_Foreground == value) return;
                this.m_objModel.Ask_Foreground = value;
                OnPropertyChanged("Ask_Foreground");
            }
        }
        public SolidColorBrush Ask_Background
        {
            get { return this.m_objModel.Ask_Background; }
            set
            {
                if (this.m_objModel.Ask_Background == value) return;
                this.m_objModel.Ask_Background = value;
                OnPropertyChanged("Ask_Background");
            }
        }
        /// <summary>
        /// With flashing on, these two brushes hold the highlight for up to 800 ms after a change.
        /// Otherwise Update sets them from the trade price each time.
        /// </summary>
        public SolidColorBrush TradingPrice_Foreground
        {
            get { return this.m_objModel.TradingPrice_Foreground; }
            set
            {
                if (this.m_objModel.TradingPrice_Foreground == value) return;
                this.m_objModel.TradingPrice_Foreground = value;
                OnPropertyChanged("TradingPrice_Foreground");
            }
        }
        public SolidColorBrush TradingPrice_Background
        {
            get { return this.m_objModel.TradingPrice_Background; }
            set
            {
                if (this.m_objModel.TradingPrice_Background == value) return;
                this.m_objModel.TradingPrice_Background = value;
                OnPropertyChanged("TradingPrice_Background");
            }
        }
        /// <summary>
        /// Coloured from quote.FlagOfBuySell rather than from a price.
        /// </summary>
        public SolidColorBrush TradeQuantity_Foreground
        {
            get { return this.m_objModel.TradeQuantity_Foreground; }
            set
            {
                if (this.m_objModel.TradeQuantity_Foreground == value) return;
                this.m_objModel.TradeQuantity_Foreground = value;
                OnPropertyChanged("TradeQuantity_Foreground");
            }
        }
        public SolidColorBrush TradeQuantity_Background
        {
            get { return this.m_objModel.TradeQuantity_Background; }
            set
            {
                if (this.m_objModel.TradeQuantity_Background == value) return;
                this.m_objModel.TradeQuantity_Background = value;
                OnPropertyChanged("TradeQuantity_Background");
            }
        }
        /// <summary>
        /// The change and change-percent brushes both come from the real trade price against the
        /// reference, even while IsSim is true.
        /// </summary>
        public SolidColorBrush Change_Foreground
        {
            get { return this.m_objModel.Change_Foreground; }
            set
            {
                if (this.m_objModel.Change_Foreground == value) return;
                this.m_objModel.Change_Foreground = value;
                OnPropertyChanged("Change_Foreground");
            }
        }
        public SolidColorBrush Change_Background
        {
            get { return this.m_objModel.Change_Background; }
            set
            {
                if (this.m_objModel.Change_Background == value) return;
                this.m_objModel.Change_Background = value;
                OnPropertyChanged("Change_Background");
            }
        }
        public SolidColorBrush ChangePercent_Foreground
        {
            get { return this.m_objModel.ChangePercent_Foreground; }
            set
            {
                if (this.m_objModel.ChangePercent_Foreground == value) return;
                this.m_objModel.ChangePercent_Foreground = value;
                OnPropertyChanged("ChangePercent_Foreground");
            }
        }
        public SolidColorBrush ChangePercent_Background
        {
            get { return this.m_objModel.ChangePercent_Background; }
            set
            {
                if (this.m_objModel.ChangePercent_Background == value) return;
                this.m_objModel.ChangePercent_Background = value;
                OnPropertyChanged("ChangePercent_Background");
            }
        }
        /// <summary>
        /// The high and low brushes use Update's adjusted local high and low, which can differ from
        /// the shown text.
        /// </summary>
        public SolidColorBrush HighPrice_Foreground
        {
            get { return this.m_objModel.HighPrice_Foreground; }
            set
            {
                if (this.m_objModel.HighPrice_Foreground == value) return;
                this.m_objModel.HighPrice_Foreground = value;
                OnPropertyChanged("HighPrice_Foreground");
            }
        }
        public SolidColorBrush HighPrice_Background
        {
            get { return this.m_objModel.HighPrice_Background; }
            set
            {
                if (this.m_objModel.HighPrice_Background == value) return;
                this.m_objModel.HighPrice_Background = value;
                OnPropertyChanged("HighPrice_Background");
            }
        }
        public SolidColorBrush LowPrice_Foreground
        {
            get { return this.m_objModel.LowPrice_Foreground; }
            set
            {
                if (this.m_objModel.LowPrice_Foreground == value) return;
                this.m_objModel.LowPrice_Foreground = value;
                OnPropertyChanged("LowPrice_Foreground");
            }
        }
        public SolidColorBrush LowPrice_Background
        {
            get { return this.m_objModel.LowPrice_Background; }
            set
            {
                if (this.m_objModel.LowPrice_Background == value) return;
                this.m_objModel.LowPrice_Background = value;
                OnPropertyChanged("LowPrice_Background");
            }
        }
        /// <summary>
        /// Coloured from the opening price against the reference and limit prices.
        /// </summary>
        public SolidColorBrush OpeningPrice_Foreground
        {
            get { return this.m_objModel.OpeningPrice_Foreground; }
            set
            {
                if (this.m_objModel.OpeningPrice_Foreground == value) return;
                this.m_objModel.OpeningPrice_Foreground = value;
                OnPropertyChanged("OpeningPrice_Foreground");
            }
        }
        public SolidColorBrush OpeningPrice_Background
        {
            get { return this.m_objModel.OpeningPrice_Background; }
            set
            {
                if (this.m_objModel.OpeningPrice_Background == value) return;
                this.m_objModel.OpeningPrice_Background = value;
                OnPropertyChanged("OpeningPrice_Background");
            }
        }
        /// <summary>
        /// The limit prices get only a background brush. Each is coloured by passing the limit
        /// itself as the price.
        /// </summary>
        public SolidColorBrush UpperLimitPrice_Background
        {
            get { return this.m_objModel.UpperLimitPrice_Background; }
            set
            {
                if (this.m_objModel.UpperLimitPrice_Background == value) return;
                this.m_objModel.UpperLimitPrice_Background = value;
                OnPropertyChanged("UpperLimitPrice_Background");
            }
        }
        public SolidColorBrush LowerLimitPrice_Background
        {
            get { return this.m_objModel.LowerLimitPrice_Background; }
            set
            {
                if (this.m_objModel.LowerLimitPrice_Background == value) return;
                this.m_objModel.LowerLimitPrice_Background = value;
                OnPropertyChanged("LowerLimitPrice_Background");
            }
        }
        /// <summary>
        /// Coloured from the settlement price with the same first argument as the other prices.
        /// </summary>
        public SolidColorBrush SettlementPrice_Foreground
        {
            get { return this.m_objModel.SettlementPrice_Foreground; }
            set
            {
                if (this.m_objModel.SettlementPrice_Foreground == value) return;
                this.m_objModel.SettlementPrice_Foreground = value;
                OnPropertyChanged("SettlementPrice_Foreground");
            }
        }
        public SolidColorBrush SettlementPrice_Background
        {
            get { return this.m_objModel.SettlementPrice_Background; }
            set
            {
                if (this.m_objModel.SettlementPrice_Background == value) return;
                this.m_objModel.SettlementPrice_Background = value;
                OnPropertyChanged("SettlementPrice_Background");
            }
        }

        /// <summary>
        /// Coloured from the simulated price at index 122 rather than from the trade price.
        /// </summary>
        public SolidColorBrush SimPrice_Foreground
        {
            get { return this.m_objModel.SimPrice_Foreground; }
            set
            {
                if (this.m_objModel.SimPrice_Foreground == value) return;
                this.m_objModel.SimPrice_Foreground = value;
                OnPropertyChanged("SimPrice_Foreground");
            }
        }
        public SolidColorBrush SimPrice_Background
        {
            get { return this.m_objModel.SimPrice_Background; }
            set
            {
                if (this.m_objModel.SimPrice_Background == value) return;
                this.m_objModel.SimPrice_Background = value;
                OnPropertyChanged("SimPrice_Background");
            }
        }
        /// <summary>
        /// Uses the same simulated-price colour call as SimPrice, not the simulated change value.
        /// </summary>
        public SolidColorBrush SimChange_Foreground
        {
            get { return this.m_objModel.SimChange_Foreground; }
            set
            {
                if (this.m_objModel.SimChange_Foreground == value) return;
                this.m_objModel.SimChange_Foreground = value;
                OnPropertyChanged("SimChange_Foreground");
            }
        }
        public SolidColorBrush SimChange_Background
        {
            get { return this.m_objModel.SimChange_Background; }
            set
            {
                if (this.m_objModel.SimChange_Background == value) return;
                this.m_objModel.SimChange_Background = value;
                OnPropertyChanged("SimChange_Background");
            }
        }
        /// <summary>
        /// Coloured from the real trade price, like Change, not from the amplitude value.
        /// </summary>
        public SolidColorBrush AmplitudePercent_Foreground
        {
            get { return this.m_objModel.AmplitudePercent_Foreground; }
            set
            {
                if (this.m_objModel.AmplitudePercent_Foreground == value) return;
                this.m_objModel.AmplitudePercent_Foreground = value;
                OnPropertyChanged("AmplitudePercent_Foreground");
            }
        }
        public SolidColorBrush AmplitudePercent_Background
        {
            get { return this.m_objModel.AmplitudePercent_Background; }
            set
            {
                if (this.m_objModel.AmplitudePercent_Background == value) return;
                this.m_objModel.AmplitudePercent_Background = value;
                OnPropertyChanged("AmplitudePercent_Background");
            }
        }
        public SolidColorBrush SpotPrice_Foreground
        {
            get { return this.m_objModel.SpotPrice_Foreground; }
            set
            {
                if (this.m_objModel.SpotPrice_Foreground == value) return;
                this.m_objModel.SpotPrice_Foreground = value;
                OnPropertyChanged("SpotPrice_Foreground");
            }
        }
        public SolidColorBrush SpotPrice_Background
        {
            get { return this.m_objModel.SpotPrice_Background; }
            set
            {
                if (this.m_objModel.SpotPrice_Background == value) return;
                this.m_objModel.SpotPrice_Background = value;
                OnPropertyChanged("SpotPrice_Background");
            }
        }
        public SolidColorBrush Spread_Foreground
        {
            get { return this.m_objModel.Spread_Foreground; }
            set
            {
                if (this.m_objModel.Spread_Foreground == value) return;
                this.m_objModel.Spread_Foreground = value;
                OnPropertyChanged("Spread_Foreground");
            }
        }
        public SolidColorBrush Spread_Background
        {
            get { return this.m_objModel.Spread_Background; }
            set
            {
                if (this.m_objModel.Spread_Background == value) return;
                this.m_objModel.Spread_Background = value;
                OnPropertyChanged("Spread_Background");
            }
        }
        /// <summary>
        /// Created once in the constructor. Update restarts it when the bid text changes, and
        /// BidChangeColorOver stops it after restoring the colours.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer ChangeBidColorTimer
        {
            get { return this.m_objModel.ChangeBidColorTimer; }
            set
            {
                if (this.m_objModel.ChangeBidColorTimer == value) return;
                this.m_objModel.ChangeBidColorTimer = value;
                OnPropertyChanged("ChangeBidColorTimer");
            }
        }
        /// <summary>
        /// Ask highlight timer, paired with AskChangeColorOver in the same way as the bid timer.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer ChangeAskColorTimer
        {
            get { return this.m_objModel.ChangeAskColorTimer; }
            set
            {
                if (this.m_objModel.ChangeAskColorTimer == value) return;
                this.m_objModel.ChangeAskColorTimer = value;
                OnPropertyChanged("ChangeAskColorTimer");
            }
        }
        /// <summary>
        /// Trade-price highlight timer, paired with TradePriceChangeColorOver.
        /// </summary>
        public System.Windows.Threading.DispatcherTimer ChangeTradePriceColorTimer
        {
            get { return this.m_objModel.ChangeTradePriceColorTimer; }
            set
            {
                if (this.m_objModel.ChangeTradePriceColorTimer == value) return;
                this.m_objModel.ChangeTradePriceColorTimer = value;
                OnPropertyChanged("ChangeTradePriceColorTimer");
            }
        }

        /// <summary>
        /// Wires the three highlight timers and nothing else, so every other value starts as the
        /// model's default. The parameterless DispatcherTimer constructor binds to the current
        /// thread's dispatcher, so ticks run on the thread that builds this object.
        /// </summary>
        public QuoteDataViewModel()
        {
            try
            {
                this.ChangeBidColorTimer = new System.Windows.Threading.DispatcherTimer();
                this.ChangeBidColorTimer.Tick += new EventHandler(BidChangeColorOver);
                // 800 ms is how long a changed cell keeps the update highlight before its tick
                // handler recolours it.
                this.ChangeBidColorTimer.Interval = TimeSpan.FromMilliseconds(800);

                this.ChangeAskColorTimer = new System.Windows.Threading.DispatcherTimer();
                this.ChangeAskColorTimer.Tick += new EventHandler(AskChangeColorOver);
                this.ChangeAskColorTimer.Interval = TimeSpan.FromMilliseconds(800);

                this.ChangeTradePriceColorTimer = new System.Windows.Threading.DispatcherTimer();
                this.ChangeTradePriceColorTimer.Tick += new EventHandler(TradePriceChangeColorOver);
                this.ChangeTradePriceColorTimer.Interval = TimeSpan.FromMilliseconds(800);
            }
            catch (Exception ex)
            {
                // A failure is logged under the caller name ".ctor" and not rethrown, so
                // construction still completes.
                this.WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Rebuilds every display string, brush and chart value from one quote snapshot. The steps
        /// run in order inside one try block, so an exception from any of them leaves every later
        /// field holding its previous value.
        /// </summary>
        public void Update(GarviRex.QuoteDataFuture quote)
        {
            try
            {
                // Points dataObj at this instance. Only the first call raises a notification,
                // because later calls assign the same reference.
                dataObj = (QuoteDataViewModel)this;

                // Index 1 of the quote's string items supplies the name that GetNumber scans for
                // digits.
                string strSymbolName = quote.GetStringFromIndex(1).ToString();

                this.ShowStockNumber = this.GetNumber(strSymbolName);

                //帳戶為試撮要顯示商品為試撮，商品不為試撮要顯示商品為正常
                if (Symbol.Contains(".TWF."))
                {
                    string tstrSimText = Func.GetResource("TWStockQuote.QuoteDataGrid.Status.1", "試撮").ToString();
                    string tstrForbiddenText = Func.GetResource("TWStockQuote.QuoteDataGrid.Status.2", "禁刪").ToString();

                    // Update never sets ShowStatus, so IsSim follows status text written
                    // elsewhere. The text is matched exactly against the two localised resource
                    // strings, whose fallbacks are given in the calls.
                    if (this.ShowStatus.Equals(tstrSimText) || this.ShowStatus.Equals(tstrForbiddenText))
                    {
                        IsSim = true;
                    }
                    else
                        IsSim = false;
                }

                #region 即時報價

                #region 即時出價

                // The flag stays false when the previous text was "-", so the first real bid after
                // an empty one does not flash.
                bool isBidChange = false;
                // Captured before ShowBid is overwritten, because the flash comparison below needs
                // the old text.
                string tstrBid = this.ShowBid;
                // Starts from quote.Bid. For ".TWF." symbols it is replaced by the value at index
                // 70 when that value exists and is higher; for example, Bid 100 with 101 at index
                // 70 gives 101.
                long tBid = quote.Bid;

                //Bid上是特別的數，要抓Bid1比較大的價格
                if (Symbol.Contains(".TWF.") && quote.GetValueFromIndex(70) != long.MinValue && quote.GetValueFromIndex(70) > tBid)
                    tBid = quote.GetValueFromIndex(70);

                // Plus or minus 999999999000 gets its own branch. With IsSim on a ".TWF." symbol
                // it shows the localised market-price text; otherwise it is formatted like any
                // other price.
                if (tBid.Equals(999999999000) || tBid.Equals(-999999999000))
                {
                    if (Symbol.Contains(".TWF.") && IsSim == true)
                    {
                        this.ShowBid = Func.GetResource("TWStockQuote.QuoteDataGrid.Market", "市價").ToString();
                    }
                    else
                        this.ShowBid = tBid == long.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay2(this.Symbol, tBid, true, this.DigitSize);
                }
                else
                    this.ShowBid = tBid == long.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay2(this.Symbol, tBid, true, this.DigitSize);

                // The raw value is stored even when the display became "-" or the market text, and
                // the bid timer recolours from it.
                this.LongBid = tBid;
                // The comparison is on display text, so a flash needs the formatted string to
                // differ, for example "100" becoming "101".
                if (!tstrBid.Equals("-"))
                {
                    if (this.ShowBid.Equals(tstrBid))
                        isBidChange = false;
                    else
                        isBidChange = true;
                }
                #endregion

                #region 即時要價

                bool isAskChange = false;
                string tstrAsk = this.ShowAsk;
                // Mirrors the bid section, but for ".TWF." symbols the value at index 72 replaces
                // the ask when it exists and is lower; for example, Ask 105 with 104 at index 72
                // gives 104.
                long tAsk = quote.Ask;

                //Ask上是特別的數要抓Ask1比較大的價格
                if (Symbol.Contains(".TWF.") && quote.GetValueFromIndex(72) != long.MinValue && quote.GetValueFromIndex(72) < tAsk)
                    tAsk = quote.GetValueFromIndex(72);

                // The same two special values as the bid get the market text only under IsSim on a
                // ".TWF." symbol.
                if (tAsk.Equals(999999999000) || tAsk.Equals(-999999999000))
                {
                    if (Symbol.Contains(".TWF.") && IsSim == true)
                    {
                        this.ShowAsk = Func.GetResource("TWStockQuote.QuoteDataGrid.Market", "市價").ToString();
                    }
                    else
                        this.ShowAsk = tAsk == long.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay2(this.Symbol, tAsk, true, this.DigitSize);
                }
                else
                    this.ShowAsk = tAsk == long.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay2(this.Symbol, tAsk, true, this.DigitSize);

                // Stored raw for the ask timer, as with LongBid.
                this.LongAsk = tAsk;
                // No flash is flagged when the previous ask text was "-".
                if (!tstrAsk.Equals("-"))
                {
                    if (this.ShowAsk.Equals(tstrAsk))
                        isAskChange = false;
                    else
                        isAskChange = true;
                }
                #endregion

                //即時成交
                this.ShowTradeQuantity = quote.TradeQuantity <= 0 || quote.TradeQuantity == int.MinValue ? "-" : quote.TradeQuantity.ToString();

                // A missing reference price falls back to yesterday's close. tReferencePrice is
                // then reused for the change percent and for every colour call below.
                long tReferencePrice = quote.ReferencePrice;
                if (tReferencePrice == long.MinValue)
                    tReferencePrice = quote.YClosedPrice;

                this.ShowReferencePrice = tReferencePrice == long.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay2(this.Symbol, tReferencePrice, true, this.DigitSize);
                this.LongReferencePrice = tReferencePrice;

                // High and low are formatted as received. The later open-price adjustment affects
                // only the K-bar and the high and low colours, so ShowHighPrice, ShowLowPrice and
                // the amplitude all use the quote's values.
                long tHighPrice = quote.HighPrice;
                this.ShowHighPrice = tHighPrice == long.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay2(this.Symbol, tHighPrice, true, this.DigitSize);

                long tLowPrice = quote.LowPrice;
                this.ShowLowPrice = tLowPrice == long.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay2(this.Symbol, tLowPrice, true, this.DigitSize);

                // For ".TWF." symbols: when index 70 is above the original quote.Bid, the volume
                // comes only from index 71. When index 70 equals the chosen bid, the two volumes
                // add; for example, 5 at quote.Bid plus 3 at index 71 gives 8.
                long tBidVolume = quote.BidVolume;
                if (Symbol.Contains(".TWF."))
                {
                    if (quote.GetValueFromIndex(70) != long.MinValue && quote.GetValueFromIndex(70) > quote.Bid)
                        tBidVolume = quote.GetValueFromIndex(71);
                    else if (quote.GetValueFromIndex(70) == tBid && tBid != long.MinValue)
                        tBidVolume = quote.BidVolume + quote.GetValueFromIndex(71);
                }
                this.ShowBidVolume = tBidVolume == long.MinValue ? "-" : tBidVolume.ToString();

                // Ask counterpart of the bid-volume rule. It replaces the volume with index 73
                // when index 72 is below quote.Ask, and adds them when the prices match.
                long tAskVolume = quote.AskVolume;
                if (Symbol.Contains(".TWF."))
                {
                    if (quote.GetValueFromIndex(72) != long.MinValue && quote.GetValueFromIndex(72) < quote.Ask)
                        tAskVolume = quote.GetValueFromIndex(73);
                    else if (quote.GetValueFromIndex(72) == tAsk && tAsk != long.MinValue)
                        tAskVolume = quote.AskVolume + quote.GetValueFromIndex(73);
                }
                this.ShowAskVolume = tAskVolume == long.MinValue ? "-" : tAskVolume.ToString();

                long tOpeningPrice = quote.OpeningPrice;
                this.ShowOpeningPrice = tOpeningPrice == long.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay2(this.Symbol, tOpeningPrice, true, this.DigitSize);

                // Limits are stored raw as well, because every colour call and the timer handlers
                // need them.
                long tUpperLimit = quote.UpperLimitPrice;
                this.ShowUpperLimitPrice = tUpperLimit == long.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay2(this.Symbol, tUpperLimit, true, this.DigitSize);
                this.LongUpperLimitPrice = tUpperLimit;

                long tLowerLimit = quote.LowerLimitPrice;
                this.ShowLowerLimitPrice = tLowerLimit == long.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay2(this.Symbol, tLowerLimit, true, this.DigitSize);
                this.LongLowerLimitPrice = tLowerLimit;

                long tSettlementPrice = quote.SettlementPrice;
                this.ShowSettlementPrice = tSettlementPrice == long.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay2(this.Symbol, tSettlementPrice, true, this.DigitSize);

                // This close is also the denominator of the amplitude further down.
                long tClosedPrice = quote.YClosedPrice;
                // Yesterday's close shows only when there was volume yesterday or the Month field
                // parses to zero or less. An empty or non-numeric Month reads as 0.
                this.ShowYClosedPrice = quote.YTradeVolume > 0 || !int.TryParse(quote.Month, out int iMonth) || iMonth <= 0 ? TCoreAPI.Util.ConvertToDisplay2(this.Symbol, tClosedPrice, true, this.DigitSize) : "-";

                long tYTradeVolume = quote.YTradeVolume;
                this.ShowYTradeVolume = tYTradeVolume == long.MinValue ? "-" : tYTradeVolume.ToString();
                this.LongYTradeVolume = quote.YTradeVolume;

                long tOpenInterest = quote.OpenInterest;
                this.ShowOpenInterest = tOpenInterest == long.MinValue ? "-" : tOpenInterest.ToString();

                long tYOpenInterest = quote.YOpenInterest;
                this.ShowYOpenInterest = tYOpenInterest == long.MinValue ? "-" : tYOpenInterest.ToString();

                // TradeDate's digits are reshaped only when there are at least eight of them, so
                // YYYYMMDD becomes YYYY/MM/DD. A shorter value is passed to the parse unchanged.
                string tTradeDate = quote.TradeDate.ToString();
                string tTradeTime = null;

                if (tTradeDate.Length >= 8)
                    tTradeDate = tTradeDate.Substring(0, 4) + "/" + tTradeDate.Substring(4, 2) + "/" + tTradeDate.Substring(6, 2);

                // PreciseTime is divided by 1000, the next three digits become milliseconds, and a
                // second division leaves HHMMSS. For example, 93015123456 gives 93015123,
                // milliseconds 123, then 93015.
                long tMillSecond = 0;
                long nPreciseTime = quote.PreciseTime;

                nPreciseTime = nPreciseTime / 1000;
                tMillSecond = nPreciseTime % 1000;
                nPreciseTime = nPreciseTime / 1000;

                // The HHMMSS number is split into two-digit fields, so 93015 becomes "09:30:15".
                tTradeTime = string.Format("{0:00}:{1:00}:{2:00}", (nPreciseTime / 10000 % 100), (nPreciseTime / 100 % 100), nPreciseTime % 100);

                DateTime dTime;

                // Parsing uses the current culture. On success the time is treated as UTC and
                // converted to the machine's zone, for example 09:30:15 becomes 17:30:15 at UTC+8.
                // TimeOfDay prints hh:mm:ss because the parsed value has no fraction, and the
                // milliseconds are appended to it.
                if (DateTime.TryParse(tTradeDate + " " + tTradeTime, out dTime))
                {
                    DateTime dUTCtime = DateTime.SpecifyKind(DateTime.Parse(tTradeDate + " " + tTradeTime), DateTimeKind.Utc);
                    DateTime dLocaltime = dUTCtime.ToLocalTime();
                    tTradeDate = dLocaltime.ToShortDateString();
                    tTradeTime = Convert.ToString(dLocaltime.TimeOfDay);
                    tTradeTime = string.Format("{0}.{1:000}", tTradeTime, tMillSecond);
                }

                this.ShowTime = tTradeTime;



                // The segment count decides the layout. Exactly five segments use the fifth one;
                // any other count stops at the fourth.
                if (Symbol.Split('.').Count() == 5)
                {
                    // ShowSymbol joins segments 3 and 4 with a space, and ShowSymbolCode appends
                    // four characters of segment 4 starting at its third. For example,
                    // "a.b.c.d.eeffgg" gives "d eeffgg" and "c.d ffgg". Segment 4 needs at least
                    // six characters, or Substring throws and the rest of Update is skipped.
                    this.ShowSymbol = string.IsNullOrEmpty(Symbol) ? "-" : this.Symbol.Split('.')[3] + " " + this.Symbol.Split('.')[4];
                    this.ShowSymbolCode = string.IsNullOrEmpty(Symbol) ? "-" : this.Symbol.Split('.')[2] + "." + this.Symbol.Split('.')[3] + " " + this.Symbol.Split('.')[4].Substring(2, 4);
                }
                else
                {
                    // Uses only segments 2 and 3, so "a.b.c.d" gives "d" and "c.d". A symbol with
                    // fewer than four segments throws here and ends the update.
                    this.ShowSymbol = string.IsNullOrEmpty(Symbol) ? "-" : this.Symbol.Split('.')[3];
                    this.ShowSymbolCode = string.IsNullOrEmpty(Symbol) ? "-" : this.Symbol.Split('.')[2] + "." + this.Symbol.Split('.')[3];
                }

                // Totals are shown without a "-" check, so zero shows as "0".
                int tTotalBidVolume = quote.TotalBidVolume;
                this.ShowWrkBuys = tTotalBidVolume.ToString();

                int tTotalAskVolume = quote.TotalAskVolume;
                this.ShowWrkSells = tTotalAskVolume.ToString();

                this.ShowBuyCount = quote.TotalBidCount.ToString();
                this.ShowSellCount = quote.TotalAskCount.ToString();

                // A zero date shows as "-". Any other value shows its plain number.
                this.ShowBeginDate = quote.BeginDate == 0 ? "-" : quote.BeginDate.ToString();
                this.ShowEndDate = quote.EndDate == 0 ? "-" : quote.EndDate.ToString();

                this.ShowExchange = quote.Exchange;
                // Index 5 of the string items is shown as the quote source.
                this.ShowQuoteSource = quote.GetStringFromIndex(5);

                #endregion

                #region 模擬 CalCenter.cs

                // The real trade price is read once here. It feeds the K-bar, the real trade-price
                // display and the K-bar colour.
                long tTradingPrice = quote.TradingPrice;

                //模擬價
                long tCalPrice = quote.GetValueFromIndex(122);
                // Zero, as well as the missing value, hides the simulated price.
                this.ShowSimPrice = tCalPrice == 0 || tCalPrice == long.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay2(this.Symbol, tCalPrice, true, this.DigitSize);

                //模擬量
                long tCalVolume = quote.GetValueFromIndex(123);
                // A simulated volume of zero or less hides the volume, and through ShowSimChange
                // also hides the simulated change.
                this.ShowSimVolume = tCalVolume <= 0 || tCalVolume == long.MinValue ? "-" : tCalVolume.ToString();

                //模擬漲跌
                long tCalChange = quote.GetValueFromIndex(124);
                // Stays null when index 124 is missing. ShowSimChange uses it only while the
                // simulated volume is positive.
                string tCalChangeString = null;
                if (tCalChange != long.MinValue)
                {
                    // Positive values get ▲ and negative values get ▼ with their absolute value.
                    // The Replace removes a "0 " that directly follows the arrow.
                    if (tCalChange > 0)
                        tCalChangeString = string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay2(this.Symbol, tCalChange, true, this.DigitSize)).Replace("▲0 ", "▲");
                    else if (tCalChange < 0)
                        tCalChangeString = string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay2(this.Symbol, Math.Abs(tCalChange), true, this.DigitSize)).Replace("▼0 ", "▼");
                    else
                        tCalChangeString = "-";
                }
                this.ShowSimChange = tCalVolume > 0 ? tCalChangeString : "-";
                #endregion


                #region 最新 TradingPrice 已在 CalCenter 中計算
                // Same flash rule as bid and ask, applied to the trade-price text.
                bool isTradingPriceChange = false;
                string tstrTradingPrice = this.ShowTradingPrice;
                long tTradingPrice2 = tTradingPrice;

                // IsSim swaps only the displayed text. LongTradePrice and the colour calls below
                // still use the real trade price in tTradingPrice2.
                if (IsSim == true)
                {
                    this.ShowTradingPrice = tCalPrice == 0 || tCalPrice == long.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay2(this.Symbol, tCalPrice, true, this.DigitSize);
                }
                else
                    this.ShowTradingPrice = tTradingPrice2 == long.MinValue ? "-" : TCoreAPI.Util.ConvertToDisplay2(this.Symbol, tTradingPrice2, true, this.DigitSize);


                this.LongTradePrice = tTradingPrice2;
                // No flash is flagged when the previous trade-price text was "-".
                if (!tstrTradingPrice.Equals("-"))
                {
                    if (this.ShowTradingPrice.Equals(tstrTradingPrice))
                        isTradingPriceChange = false;
                    else
                        isTradingPriceChange = true;
                }
                #endregion

                #region 最新 Change 已在 CalCenter 中計算
                // The raw change is stored before the missing-value check, so LongChange can hold
                // long.MinValue.
                long tChange = quote.Change;
                this.LongChange = tChange;
                string tChangeString = null;
                if (tChange != long.MinValue)
                {
                    if (tChange > 0)
                        tChangeString = string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay2(this.Symbol, tChange, true, this.DigitSize)).Replace("▲0 ", "▲");
                    else if (tChange < 0)
                        tChangeString = string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay2(this.Symbol, Math.Abs(tChange), true, this.DigitSize)).Replace("▼0 ", "▼");
                    else
                        tChangeString = "-";
                }

                // In simulation, ShowChange reuses the simulated change text under the same
                // positive-volume condition as ShowSimChange.
                if (IsSim == true)
                {
                    this.ShowChange = tCalVolume > 0 ? tCalChangeString : "-";
                }
                else
                    this.ShowChange = tChangeString;

                // Always uses the real change and reference price, even in simulation. For
                // example, a change of 50 on a reference of 1000 gives 5.0, shown as "5.00%".
                douChangePercent = ((double)tChange / (double)tReferencePrice) * 100;
                douSortChangePercent = Math.Abs(douChangePercent);
                // The text is "-" whenever ShowChange is null or "-". In simulation that depends
                // on the simulated volume and change, while the number shown still comes from the
                // real change.
                this.ShowChangePercent = ShowChange == null || ShowChange.Equals("-") ? "-" : string.Format("{0:0.00}%", ((double)tChange / (double)tReferencePrice) * 100);
                #endregion
                // In simulation the shown volume is the one from index 123, with the same "-" rule
                // as ShowSimVolume.
                if (IsSim == true)
                {
                    this.ShowTradeVolume = tCalVolume <= 0 || tCalVolume == long.MinValue ? "-" : tCalVolume.ToString();
                }
                else
                    this.ShowTradeVolume = quote.TradeVolume <= 0 || quote.TradeVolume == long.MinValue ? "-" : quote.TradeVolume.ToString();


                // Stored unfiltered, so zero or long.MinValue reach LongTradeVolume unchanged.
                this.LongTradeVolume = quote.TradeVolume;

                // Uses the quote's high and low before the open adjustment below. For example,
                // high 120, low 90 and close 100 give 30 and "30.00%". The division is in doubles,
                // so a zero close gives infinity or NaN rather than an exception.
                douAmplitudePercent = (((double)tHighPrice - (double)tLowPrice) / (double)tClosedPrice) * 100;
                this.ShowAmplitudePercent = string.Format("{0:0.00}%", ((double)tHighPrice - (double)tLowPrice) / (double)tClosedPrice * 100);

                // The UsedMargin string item is parsed as a double, and a missing or non-numeric
                // value leaves 0. Math.Round rounds ties to even, so 25000000000 becomes 2.5 and
                // then 2.
                string tstrMargin = quote.GetStringItem("UsedMargin");
                double tMargin = 0;
                double.TryParse(tstrMargin, out tMargin);
                this.LongMargin = (long)Math.Round(tMargin / 10000000000, 0);
                this.ShowMargin = this.LongMargin.ToString();

                //開盤價比最高價還高時
                if (tOpeningPrice > tHighPrice)
                {
                    // Raising the high to the open keeps the open inside the K-bar range.
                    // tHighPrice is a local copy, so ShowHighPrice is unaffected, but the
                    // high-price colour below uses the raised value.
                    tHighPrice = tOpeningPrice;
                }

                // If the low still exceeds the high, it is replaced by the opening price, and that
                // value also feeds the low-price colour.
                if (tLowPrice > tHighPrice)
                {
                    tLowPrice = tOpeningPrice;
                }

                // The larger of open and trade maps to tLowCoord and the smaller to tHighCoord,
                // and a higher price gives a smaller number on the 0 to 23 scale.
                double tLowCoord = 0.0;
                double tHighCoord = 0.0;

                // A flat range gives nothing to scale by, so fixed values of 11.5 and 12.0 are
                // used instead. The long casts below turn them into 11 and 12.
                if ((tHighPrice - tLowPrice) == 0)
                {
                    tLowCoord = 11.5d;
                    tHighCoord = 12.0d;
                }
                else
                {
                    // The arithmetic inside the parentheses is all long, so the division
                    // truncates. With open 100, trade 110, low 90 and high 120, 23*20/30 is 15,
                    // giving tLowCoord 8, and 23*10/30 is 7, giving tHighCoord 16.
                    tLowCoord = 23 - (23 * ((tOpeningPrice > tTradingPrice ? tOpeningPrice : tTradingPrice) - tLowPrice) / (tHighPrice - tLowPrice));
                    tHighCoord = 23 - (23 * ((tOpeningPrice < tTradingPrice ? tOpeningPrice : tTradingPrice) - tLowPrice) / (tHighPrice - tLowPrice));

                    // Equal ends, as when open equals trade, are moved one unit apart; for
                    // example, 8 and 8 become 8 and 9.
                    if (tLowCoord.Equals(tHighCoord))
                        tHighCoord = tLowCoord + 1;
                }

                // Compares the open with the real trade price even in simulation.
                if (tOpeningPrice.Equals(tTradingPrice))
                    KBarColor = TWStockQuoteModule.KBarParColor;
                else if (tOpeningPrice > tTradingPrice)
                    KBarColor = TWStockQuoteModule.KBarDownColor;
                else if (tOpeningPrice < tTradingPrice)
                    KBarColor = TWStockQuoteModule.KBarUpColor;

                //KBar 的起點終點有正確顯示，才把起始X座標正確
                if (tLowCoord > 23 || tLowCoord < 0)
                    KBarOpen = 0;
                else
                    KBarOpen = (long)tLowCoord;

                // A coordinate outside 0 to 23 falls back to 0. In-range values are truncated by
                // the long cast.
                if (tHighCoord > 23 || tHighCoord < 0)
                    KBarClose = 0;
                else
                    KBarClose = (long)tHighCoord;

                // KBarHighPrice is always 0, and KBarLowPrice is 23 except 0 for a flat range, so
                // both mark ends of the scale rather than prices.
                KBarHighPrice = 0;

                if (tHighPrice == tLowPrice)
                    KBarLowPrice = 0;
                else
                    KBarLowPrice = 23;

                //委買量
                double tBid_Position = quote.BidVolume + quote.BidVolume1
                    + quote.BidVolume2 + quote.BidVolume3 + quote.BidVolume4
                    + quote.BidVolume5 + quote.BidVolume6 + quote.BidVolume7
                    + quote.BidVolume8 + quote.BidVolume9;

                //委賣量
                double tAsk_Position = quote.AskVolume + quote.AskVolume1
                    + quote.AskVolume2 + quote.AskVolume3 + quote.AskVolume4
                    + quote.AskVolume5 + quote.AskVolume6 + quote.AskVolume7
                    + quote.AskVolume8 + quote.AskVolume9;

                // Each sum covers quote.BidVolume or quote.AskVolume plus the nine numbered
                // levels. For example, bids of 30 and asks of 70 give 0.3. When both sums are
                // zero, the -1 marker makes both widths "0".
                this.BarChartPercent = (tBid_Position + tAsk_Position).Equals(0) ? -1 : tBid_Position / (tBid_Position + tAsk_Position);
                // The width strings are the double with "*" appended, so in that example the two
                // sides split their space 0.3* to 0.7*.
                this.BarChartWidth1 = this.BarChartPercent.Equals(-1) ? "0" : string.Format("{0}*", this.BarChartPercent);
                this.BarChartWidth2 = this.BarChartPercent.Equals(-1) ? "0" : string.Format("{0}*", (1 - this.BarChartPercent));

                //委買委賣是否要變色
                if (TWStockQuoteModule.m_bIsUpdateChangeColor)
                {
                    // With flashing on, only cells whose text changed get the par foreground and
                    // update background. Unchanged cells keep the brushes they already had, and
                    // the level colours return when each timer ticks.
                    if (isBidChange)
                    {
                        //時間未結束就重置
                        ChangeBidColorTimer.Stop();
                        // Stopping before starting restarts the 800 ms countdown, so a burst of
                        // changes keeps the highlight until 800 ms after the last one.
                        this.Bid_Foreground = TWStockQuoteModule.Foreground_Par;
                        this.Bid_Background = TWStockQuoteModule.Background_Update;
                        ChangeBidColorTimer.Start();
                    }

                    if (isAskChange)
                    {
                        //時間未結束就重置
                        ChangeAskColorTimer.Stop();
                        this.Ask_Foreground = TWStockQuoteModule.Foreground_Par;
                        this.Ask_Background = TWStockQuoteModule.Background_Update;
                        ChangeAskColorTimer.Start();
                    }

                    if (isTradingPriceChange)
                    {
                        ChangeTradePriceColorTimer.Stop();
                        // Same restart rule for the trade-price cell; the highlight brushes come
                        // from the module, as for bid and ask.
                        this.TradingPrice_Foreground = TWStockQuoteModule.Foreground_Par;
                        this.TradingPrice_Background = TWStockQuoteModule.Background_Update;
                        ChangeTradePriceColorTimer.Start();
                    }
                }
                else
                {
                    //委買價格
                    this.Bid_Foreground = TWStockQuoteModule.GetForegroundColor(1, tBid, tReferencePrice, tUpperLimit, tLowerLimit);
                    // With flashing off, bid, ask and trade price are coloured directly from their
                    // values against the reference and limit prices on every update.
                    this.Bid_Background = TWStockQuoteModule.GetBackgroundColor(1, tBid, tReferencePrice, tUpperLimit, tLowerLimit);

                    //委賣價格
                    this.Ask_Foreground = TWStockQuoteModule.GetForegroundColor(1, tAsk, tReferencePrice, tUpperLimit, tLowerLimit);
                    this.Ask_Background = TWStockQuoteModule.GetBackgroundColor(1, tAsk, tReferencePrice, tUpperLimit, tLowerLimit);

                    this.TradingPrice_Foreground = TWStockQuoteModule.GetForegroundColor(1, tTradingPrice2, tReferencePrice, tUpperLimit, tLowerLimit);
                    this.TradingPrice_Background = TWStockQuoteModule.GetBackgroundColor(1, tTradingPrice2, tReferencePrice, tUpperLimit, tLowerLimit);
                }

                //即時量
                this.TradeQuantity_Foreground = TWStockQuoteModule.GetForegroundColor(2, quote.FlagOfBuySell, tReferencePrice, tUpperLimit, tLowerLimit);
                // These calls take quote.FlagOfBuySell with first argument 2 instead of a price.
                this.TradeQuantity_Background = TWStockQuoteModule.GetBackgroundColor(2, quote.FlagOfBuySell, tReferencePrice, tUpperLimit, tLowerLimit);

                //最新漲跌
                this.Change_Foreground = TWStockQuoteModule.GetForegroundColor(0, tTradingPrice2, tReferencePrice, tUpperLimit, tLowerLimit);
                // Change, change percent and amplitude all use first argument 0 with the real
                // trade price, so in simulation their colours do not follow the simulated change.
                this.Change_Background = TWStockQuoteModule.GetBackgroundColor(0, tTradingPrice2, tReferencePrice, tUpperLimit, tLowerLimit);

                //最新漲跌幅
                this.ChangePercent_Foreground = TWStockQuoteModule.GetForegroundColor(0, tTradingPrice2, tReferencePrice, tUpperLimit, tLowerLimit);
                this.ChangePercent_Background = TWStockQuoteModule.GetBackgroundColor(0, tTradingPrice2, tReferencePrice, tUpperLimit, tLowerLimit);

                //最高價格
                this.HighPrice_Foreground = TWStockQuoteModule.GetForegroundColor(1, tHighPrice, tReferencePrice, tUpperLimit, tLowerLimit);
                // Uses the adjusted local high from the K-bar step, not the value shown in
                // ShowHighPrice.
                this.HighPrice_Background = TWStockQuoteModule.GetBackgroundColor(1, tHighPrice, tReferencePrice, tUpperLimit, tLowerLimit);

                //最低價格
                this.LowPrice_Foreground = TWStockQuoteModule.GetForegroundColor(1, tLowPrice, tReferencePrice, tUpperLimit, tLowerLimit);
                // Uses the possibly replaced local low, not the value shown in ShowLowPrice.
                this.LowPrice_Background = TWStockQuoteModule.GetBackgroundColor(1, tLowPrice, tReferencePrice, tUpperLimit, tLowerLimit);

                //開盤價格
                this.OpeningPrice_Foreground = TWStockQuoteModule.GetForegroundColor(1, tOpeningPrice, tReferencePrice, tUpperLimit, tLowerLimit);
                this.OpeningPrice_Background = TWStockQuoteModule.GetBackgroundColor(1, tOpeningPrice, tReferencePrice, tUpperLimit, tLowerLimit);

                //結算價
                this.SettlementPrice_Foreground = TWStockQuoteModule.GetForegroundColor(1, tSettlementPrice, tReferencePrice, tUpperLimit, tLowerLimit);
                this.SettlementPrice_Background = TWStockQuoteModule.GetBackgroundColor(1, tSettlementPrice, tReferencePrice, tUpperLimit, tLowerLimit);

                //試撮
                this.SimPrice_Foreground = TWStockQuoteModule.GetForegroundColor(0, tCalPrice, tReferencePrice, tUpperLimit, tLowerLimit);
                // The simulated colours are computed even when ShowSimPrice shows "-".
                this.SimPrice_Background = TWStockQuoteModule.GetBackgroundColor(0, tCalPrice, tReferencePrice, tUpperLimit, tLowerLimit);

                //試撮漲跌
                this.SimChange_Foreground = TWStockQuoteModule.GetForegroundColor(0, tCalPrice, tReferencePrice, tUpperLimit, tLowerLimit);
                this.SimChange_Background = TWStockQuoteModule.GetBackgroundColor(0, tCalPrice, tReferencePrice, tUpperLimit, tLowerLimit);

                //漲停價格
                this.UpperLimitPrice_Background = TWStockQuoteModule.GetBackgroundColor(1, tUpperLimit, tReferencePrice, tUpperLimit, tLowerLimit);

                //跌停價格
                this.LowerLimitPrice_Background = TWStockQuoteModule.GetBackgroundColor(1, tLowerLimit, tReferencePrice, tUpperLimit, tLowerLimit);

                //震幅
                this.AmplitudePercent_Foreground = TWStockQuoteModule.GetForegroundColor(0, tTradingPrice2, tReferencePrice, tUpperLimit, tLowerLimit);
                this.AmplitudePercent_Background = TWStockQuoteModule.GetBackgroundColor(0, tTradingPrice2, tReferencePrice, tUpperLimit, tLowerLimit);
            }
            catch (Exception ex)
            {
                // The exception is logged under the caller name "Update" and not rethrown, so the
                // caller gets no signal that the snapshot was only partly applied.
                this.WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// 藉由商品中文取得次序
        /// </summary>
        /// <param name="symbolName">商品中文名稱</param>
        /// <returns></returns>
        private string GetNumber(string symbolName)
        {
            // Returns the first run of decimal digits in the name; .NET's \d also matches
            // non-ASCII digits. For example, "AB12C34" gives "12". With no digits the loop never
            // runs and "" is returned.
            try
            {
                // Regex.Matches evaluates lazily, so returning inside the loop computes only the
                // first match.
                foreach (object match in Regex.Matches(symbolName, "\\d+"))
                {
                    return ((Match)match).Value;
                }
            }
            catch (Exception ex)
            {
                // A null name makes Regex.Matches throw. The exception is logged and the method
                // falls through to return "".
                this.WriteLog(string.Format("{0}", ex), true);
            }
            return "";
        }

        #region 報價五幅表 字體變色
        /// <summary>
        /// This runs on the tick of the bid timer. It reapplies the level colours from the stored
        /// raw values and stops the timer until the next highlight.
        /// </summary>
        public void BidChangeColorOver(object sender, EventArgs e)
        {
            try
            {
                // Recolours from LongBid and the stored reference and limit prices, so the colours
                // reflect the latest Update even if several updates arrived within the 800 ms.
                this.Bid_Foreground = TWStockQuoteModule.GetForegroundColor(1, this.LongBid, this.LongReferencePrice, this.LongUpperLimitPrice, this.LongLowerLimitPrice);
                this.Bid_Background = TWStockQuoteModule.GetBackgroundColor(1, this.LongBid, this.LongReferencePrice, this.LongUpperLimitPrice, this.LongLowerLimitPrice);
                // The timer is stopped last, so if a colour call throws the timer keeps running
                // and ticks again 800 ms later.
                this.ChangeBidColorTimer.Stop();
            }
            catch (Exception ex)
            {
                this.WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Ask counterpart of BidChangeColorOver. It recolours from LongAsk and the stored
        /// reference and limit prices, then stops the ask timer.
        /// </summary>
        public void AskChangeColorOver(object sender, EventArgs e)
        {
            try
            {
                this.Ask_Foreground = TWStockQuoteModule.GetForegroundColor(1, this.LongAsk, this.LongReferencePrice, this.LongUpperLimitPrice, this.LongLowerLimitPrice);
                this.Ask_Background = TWStockQuoteModule.GetBackgroundColor(1, this.LongAsk, this.LongReferencePrice, this.LongUpperLimitPrice, this.LongLowerLimitPrice);
                this.ChangeAskColorTimer.Stop();
            }
            catch (Exception ex)
            {
                this.WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Trade-price counterpart. It colours from LongTradePrice, which holds the real trade
        /// price even when IsSim shows the simulated one.
        /// </summary>
        public void TradePriceChangeColorOver(object sender, EventArgs e)
        {
            try
            {
                this.TradingPrice_Foreground = TWStockQuoteModule.GetForegroundColor(1, this.LongTradePrice, this.LongReferencePrice, this.LongUpperLimitPrice, this.LongLowerLimitPrice);
                this.TradingPrice_Background = TWStockQuoteModule.GetBackgroundColor(1, this.LongTradePrice, this.LongReferencePrice, this.LongUpperLimitPrice, this.LongLowerLimitPrice);
                this.ChangeTradePriceColorTimer.Stop();
            }
            catch (Exception ex)
            {
                this.WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        /// <summary>
        /// Prefixes the message with the class name and the calling member's name, which
        /// CallerMemberName supplies. For example, "[QuoteDataViewModel][Update]" is followed by
        /// the exception text, and the result goes to the module logger along with this instance.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName]string strCaller = null)
        {
            TWStockQuoteModule.WriteLog("[QuoteDataViewModel][" + strCaller + "]" + strMsg, this, bIsException);
        }
    }
}
