/*
 * Defines the bindable data objects behind the order panel: one base class that raises change
 * notices, the ladder's price levels, the quote area, the cancel buttons, the account with its
 * position figures, and a plain position record. Most setters go through NotifyData.Set, which
 * raises PropertyChanged only when the new value differs. Several AccountData setters notify on
 * every write instead. Some setters also raise the name of a read-only text property derived from
 * them. Missing prices and quantities are marked with long.MinValue or int.MinValue rather than
 * null or zero, and the clear methods put those markers back.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace TWFlashOrderStop
{
    /// <summary>Property change notice shared by the panel's bound rows and figures.</summary>
    public abstract class NotifyData : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised only through Notify, with the property name as the only payload, so a listener
        /// must read the property back to get the value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and notifies under the given name, except when the value is unchanged.
        /// For example, setting Price from "100" to "100" raises nothing.
        /// </summary>
        protected void Set<T>(ref T field, T value, string name)
        {
            // This is the static object.Equals, so two nulls count as equal and strings compare by
            // content. A repeated identical quote therefore raises no event.
            if (Equals(field, value)) return;
            field = value;
            // The notice comes after the assignment, so a listener that reads the property inside
            // the handler sees the new value.
            Notify(name);
        }

        /// <summary>
        /// With no subscriber the null-conditional call does nothing. A new
        /// PropertyChangedEventArgs is made on each call.
        /// </summary>
        protected void Notify(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// One price level of the ladder: the price, the market depth, the own working orders and the
    /// colour codes MyColorConverter turns into brushes.
    /// </summary>
    public class QuoteData : NotifyData
    {
        /// <summary>
        /// Every text field starts as "" rather than null, so a fresh level binds as blank, and ini
        /// puts the same "" back.
        /// </summary>
        string price = "", symbol = "", ask = "", bid = "", askCount = "", bidCount = "", askSnapShot = "", bidSnapShot = "";
        string buyL = "", sellL = "", buyLToolTip = "", sellLToolTip = "", tradeQuantityString = "";
        /// <summary>
        /// long.MinValue is the empty-level marker that ini restores. A real price never needs this
        /// value.
        /// </summary>
        long priceLong = long.MinValue;
        double fontSize = 12;
        FontWeight fontWeight = FontWeights.Normal;
        Cursor buyCursor = Cursors.Arrow, sellCursor = Cursors.Arrow, cursorTypeR = Cursors.Hand, cursorTypeG = Cursors.Hand;
        /// <summary>
        /// The colour codes start at 0. ini leaves them alone, so a blanked level keeps its last
        /// colours until the caller resets them.
        /// </summary>
        int colorAsk, colorBid, colorTAsk, colorTBid, colorPrice, colorTPrice, colorDown, colorTTradeQuantity, colorReport, colorReport2;
        int colorOrderBack, colorOrderBackAsk, colorOrderBackBid, colorOrderBackOCOAsk, colorOrderBackOCOBid, colorOrderFrontAsk, colorOrderFrontBid;

        public string Price { get => price; set => Set(ref price, value, nameof(Price)); }
        public long PriceLong { get => priceLong; set => Set(ref priceLong, value, nameof(PriceLong)); }
        public string Symbol { get => symbol; set => Set(ref symbol, value, nameof(Symbol)); }
        public string Ask { get => ask; set => Set(ref ask, value, nameof(Ask)); }
        public string Bid { get => bid; set => Set(ref bid, value, nameof(Bid)); }
        public string AskCount { get => askCount; set => Set(ref askCount, value, nameof(AskCount)); }
        public string BidCount { get => bidCount; set => Set(ref bidCount, value, nameof(BidCount)); }
        public string AskSnapShot { get => askSnapShot; set => Set(ref askSnapShot, value, nameof(AskSnapShot)); }
        public string BidSnapShot { get => bidSnapShot; set => Set(ref bidSnapShot, value, nameof(BidSnapShot)); }
        public string BuyL { get => buyL; set => Set(ref buyL, value, nameof(BuyL)); }
        public string SellL { get => sellL; set => Set(ref sellL, value, nameof(SellL)); }
        public string BuyLToolTip { get => buyLToolTip; set => Set(ref buyLToolTip, value, nameof(BuyLToolTip)); }
        public string SellLToolTip { get => sellLToolTip; set => Set(ref sellLToolTip, value, nameof(SellLToolTip)); }
        /// <summary>040's spelling of BuyLToolTip / SellLToolTip.</summary>
        public string BuyLToolTips { get => BuyLToolTip; set => BuyLToolTip = value; }
        /// <summary>
        /// Like BuyLToolTips, this forwards to SellLToolTip, and its notice is raised under that
        /// name.
        /// </summary>
        public string SellLToolTips { get => SellLToolTip; set => SellLToolTip = value; }
        public string TradeQuantityString { get => tradeQuantityString; set => Set(ref tradeQuantityString, value, nameof(TradeQuantityString)); }
        public double Font_Size { get => fontSize; set => Set(ref fontSize, value, nameof(Font_Size)); }
        public FontWeight Font_Weight { get => fontWeight; set => Set(ref fontWeight, value, nameof(Font_Weight)); }
        public Cursor BuyCursor { get => buyCursor; set => Set(ref buyCursor, value, nameof(BuyCursor)); }
        public Cursor SellCursor { get => sellCursor; set => Set(ref sellCursor, value, nameof(SellCursor)); }
        public Cursor Cursor_TypeR { get => cursorTypeR; set => Set(ref cursorTypeR, value, nameof(Cursor_TypeR)); }
        public Cursor Cursor_TypeG { get => cursorTypeG; set => Set(ref cursorTypeG, value, nameof(Cursor_TypeG)); }
        public int Color_Ask { get => colorAsk; set => Set(ref colorAsk, value, nameof(Color_Ask)); }
        public int Color_Bid { get => colorBid; set => Set(ref colorBid, value, nameof(Color_Bid)); }
        public int Color_TAsk { get => colorTAsk; set => Set(ref colorTAsk, value, nameof(Color_TAsk)); }
        public int Color_TBid { get => colorTBid; set => Set(ref colorTBid, value, nameof(Color_TBid)); }
        public int Color_Price { get => colorPrice; set => Set(ref colorPrice, value, nameof(Color_Price)); }
        public int Color_TPrice { get => colorTPrice; set => Set(ref colorTPrice, value, nameof(Color_TPrice)); }
        public int Color_Down { get => colorDown; set => Set(ref colorDown, value, nameof(Color_Down)); }
        public int Color_TTradeQuantity { get => colorTTradeQuantity; set => Set(ref colorTTradeQuantity, value, nameof(Color_TTradeQuantity)); }
        public int Color_Report { get => colorReport; set => Set(ref colorReport, value, nameof(Color_Report)); }
        public int Color_Report2 { get => colorReport2; set => Set(ref colorReport2, value, nameof(Color_Report2)); }
        public int Color_OrderBack { get => colorOrderBack; set => Set(ref colorOrderBack, value, nameof(Color_OrderBack)); }
        public int Color_OrderBackAsk { get => colorOrderBackAsk; set => Set(ref colorOrderBackAsk, value, nameof(Color_OrderBackAsk)); }
        public int Color_OrderBackBid { get => colorOrderBackBid; set => Set(ref colorOrderBackBid, value, nameof(Color_OrderBackBid)); }
        public int Color_OrderBackOCOAsk { get => colorOrderBackOCOAsk; set => Set(ref colorOrderBackOCOAsk, value, nameof(Color_OrderBackOCOAsk)); }
        public int Color_OrderBackOCOBid { get => colorOrderBackOCOBid; set => Set(ref colorOrderBackOCOBid, value, nameof(Color_OrderBackOCOBid)); }
        public int Color_OrderFrontAsk { get => colorOrderFrontAsk; set => Set(ref colorOrderFrontAsk, value, nameof(Color_OrderFrontAsk)); }
        public int Color_OrderFrontBid { get => colorOrderFrontBid; set => Set(ref colorOrderFrontBid, value, nameof(Color_OrderFrontBid)); }

        /// <summary>Blanks the level (no price, depth or orders); the colours are left to the caller.</summary>
        public void ini()
        {
            // A chained assignment runs the setters from right to left, all with "". Each one
            // raises a notice only if its field was not already empty.
            Price = Ask = Bid = AskCount = BidCount = AskSnapShot = BidSnapShot = "";
            BuyL = SellL = BuyLToolTip = SellLToolTip = TradeQuantityString = "";
            // Sets the marker last, after the text fields, so anything keyed on PriceLong sees the
            // level already blank.
            PriceLong = long.MinValue;
        }
    }

    /// <summary>The quote area above the ladder: last price, change, volumes, time and their colours.</summary>
    public class QuoteData2 : NotifyData
    {
        string price = "", upDn = "", updateTime = "";
        /// <summary>
        /// int.MinValue means no trade yet. The *Text properties turn it into "" and any other
        /// value into its decimal digits, such as 1234 into "1234".
        /// </summary>
        int tradeQuantity = int.MinValue, tradeVolume = int.MinValue;
        /// <summary>
        /// The brushes stay null until the quote handler assigns them.
        /// </summary>
        SolidColorBrush singleFG, priceFG, priceBG, upDnFG;

        public string Price { get => price; set => Set(ref price, value, nameof(Price)); }
        public string UpDn { get => upDn; set => Set(ref upDn, value, nameof(UpDn)); }
        public string UpdateTime { get => updateTime; set => Set(ref updateTime, value, nameof(UpdateTime)); }
        /// <summary>int.MinValue: none yet (shown blank).</summary>
        public int TradeQuantity { get => tradeQuantity; set { Set(ref tradeQuantity, value, nameof(TradeQuantity)); Notify(nameof(TradeQuantityText)); } }
        /// <summary>
        /// TradeVolumeText is notified even when Set found no change, because the text has no
        /// setter of its own to raise it.
        /// </summary>
        public int TradeVolume { get => tradeVolume; set { Set(ref tradeVolume, value, nameof(TradeVolume)); Notify(nameof(TradeVolumeText)); } }
        /// <summary>
        /// Has no backing field; it is recomputed on each read from tradeQuantity.
        /// </summary>
        public string TradeQuantityText => tradeQuantity == int.MinValue ? "" : tradeQuantity.ToString();
        public string TradeVolumeText => tradeVolume == int.MinValue ? "" : tradeVolume.ToString();
        public SolidColorBrush SingleFG { get => singleFG; set => Set(ref singleFG, value, nameof(SingleFG)); }
        public SolidColorBrush PriceFG { get => priceFG; set => Set(ref priceFG, value, nameof(PriceFG)); }
        public SolidColorBrush PriceBG { get => priceBG; set => Set(ref priceBG, value, nameof(PriceBG)); }
        public SolidColorBrush UpDnFG { get => upDnFG; set => Set(ref upDnFG, value, nameof(UpDnFG)); }
    }

    /// <summary>The cancel buttons' captions and states and the ladder's side headers.</summary>
    public class OrderData : NotifyData
    {
        string lAsk = "", lBid = "", cancelBuyQty = "", cancelSellQty = "";
        /// <summary>
        /// Both flags default to false, so the two cancel buttons start disabled until a caller
        /// enables them.
        /// </summary>
        bool cancelBuyIsEnable, cancelSellIsEnable;
        /// <summary>
        /// The button font starts at 13, while QuoteData's font starts at 12.
        /// </summary>
        double fontsize = 13;

        public string L_ask { get => lAsk; set => Set(ref lAsk, value, nameof(L_ask)); }
        public string L_bid { get => lBid; set => Set(ref lBid, value, nameof(L_bid)); }
        public string btn_CancelBuyQty { get => cancelBuyQty; set => Set(ref cancelBuyQty, value, nameof(btn_CancelBuyQty)); }
        public string btn_CancelSellQty { get => cancelSellQty; set => Set(ref cancelSellQty, value, nameof(btn_CancelSellQty)); }
        public bool btn_CancelBuyIsEnable { get => cancelBuyIsEnable; set => Set(ref cancelBuyIsEnable, value, nameof(btn_CancelBuyIsEnable)); }
        public bool btn_CancelSellIsEnable { get => cancelSellIsEnable; set => Set(ref cancelSellIsEnable, value, nameof(btn_CancelSellIsEnable)); }
        public double btn_Fontsize { get => fontsize; set => Set(ref fontsize, value, nameof(btn_Fontsize)); }
    }

    /// <summary>
    /// A trading account (033's account: number, name, broker, kinds, shown text) with what the
    /// panel shows for it on the current symbol: the position, its average prices and the floating
    /// profit. Prices are in trade form (x 10^10), long.MinValue when there is none.
    /// </summary>
    public class AccountData : TWBatchOrderBox.AccountData
    {
        string brokerName = "", orderExchange = "", symbol = "";
        decimal longQty, shortQty, sumQty, floatProfitByTrade;
        /// <summary>
        /// The average prices start at long.MinValue held as a decimal. The conversion is exact, so
        /// the later (long) cast gets the same marker back.
        /// </summary>
        decimal longAvgPrice = long.MinValue, shortAvgPrice = long.MinValue, sumAvgPrice = long.MinValue;

        /// <summary>
        /// Leaves the base members at whatever the base class's parameterless constructor sets.
        /// </summary>
        public AccountData() { }
        /// <summary>
        /// Only account, accountName, brokerID, accountType and region reach the base, with a fixed
        /// true. brokerName and orderExchange stay in this class.
        /// </summary>
        public AccountData(string account, string accountName, string brokerID, string brokerName, string accountType, string orderExchange, string region)
            : base(account, accountName, brokerID, accountType, region, true)
        {
            // These are written to the fields directly, so no PropertyChanged is raised during
            // construction.
            this.brokerName = brokerName;
            this.orderExchange = orderExchange;
        }

        /// <summary>
        /// Compares with string ==, so an equal value raises nothing, just like Set.
        /// </summary>
        public string BrokerName { get => brokerName; set { if (brokerName == value) return; brokerName = value; Notify(nameof(BrokerName)); } }
        public string OrderExchange { get => orderExchange; set { if (orderExchange == value) return; orderExchange = value; Notify(nameof(OrderExchange)); } }
        /// <summary>
        /// The auto-properties here raise no change notice when written.
        /// </summary>
        public string ServerKeyForIceCream { get; set; } = "";
        public string Currency { get; set; } = "";
        /// <summary>
        /// From here on, setters notify on every write, even when the value is unchanged, unlike
        /// BrokerName and OrderExchange.
        /// </summary>
        public string Symbol { get => symbol; set { symbol = value; Notify(nameof(Symbol)); } }
        public long lMultiplier { get; set; } = 1;
        public decimal LongQty { get => longQty; set { longQty = value; Notify(nameof(LongQty)); } }
        /// <summary>Negative: the short holding.</summary>
        public decimal ShortQty { get => shortQty; set { shortQty = value; Notify(nameof(ShortQty)); } }
        public decimal SumQty { get => sumQty; set { sumQty = value; Notify(nameof(SumQty)); } }
        /// <summary>
        /// Also raises SumLongAvgPriceString, because that text is computed from LongAvgPrice.
        /// </summary>
        public decimal LongAvgPrice { get => longAvgPrice; set { longAvgPrice = value; Notify(nameof(LongAvgPrice)); Notify(nameof(SumLongAvgPriceString)); } }
        public decimal ShortAvgPrice { get => shortAvgPrice; set { shortAvgPrice = value; Notify(nameof(ShortAvgPrice)); Notify(nameof(SumShortPriceString)); } }
        /// <summary>
        /// No derived string depends on SumAvgPrice, so only its own name is raised.
        /// </summary>
        public decimal SumAvgPrice { get => sumAvgPrice; set { sumAvgPrice = value; Notify(nameof(SumAvgPrice)); } }
        public decimal FloatProfitByTrade { get => floatProfitByTrade; set { floatProfitByTrade = value; Notify(nameof(FloatProfitByTrade)); } }
        /// <summary>The average prices as the symbol shows them ("" when there is none).</summary>
        public string SumLongAvgPriceString => TCoreAPI.Util.ConvertToDisplay(Symbol, (long)LongAvgPrice);
        /// <summary>
        /// Casting decimal to long keeps the long.MinValue marker exact, but a value outside long's
        /// range throws OverflowException. Symbol's setter does not raise these string names, so
        /// only a change of the average price triggers a re-read.
        /// </summary>
        public string SumShortPriceString => TCoreAPI.Util.ConvertToDisplay(Symbol, (long)ShortAvgPrice);

        /// <summary>No account: every field back to empty, no position and no profit.</summary>
        public void AccountDataClear()
        {
            // Account, AccountName, BrokerID, AccountType and AccountDisplay belong to the base
            // class. Each one is set to "" through its own setter.
            Account = AccountName = BrokerID = AccountType = "";
            AccountDisplay = BrokerName = OrderExchange = ServerKeyForIceCream = Currency = Symbol = "";
            // Zeroes the quantities and profit. Every setter here notifies unconditionally, so
            // bound views refresh even if the values were already 0.
            LongQty = ShortQty = SumQty = FloatProfitByTrade = 0;
            // Restores the no-price marker. The Long and Short writes also refresh the two display
            // strings.
            LongAvgPrice = ShortAvgPrice = SumAvgPrice = long.MinValue;
        }
    }

    /// <summary>One position of an account (prices in trade form, ShortQty negative).</summary>
    public class PositionShow
    {
        public string Account { get; set; } = "";
        public string Symbol { get; set; } = "";
        public string Currency { get; set; } = "";
        public int Side { get; set; }
        public int Qty { get; set; }
        public decimal AvgPrice { get; set; }
        public decimal BuyAvgPrice { get; set; }
        public decimal SellAvgPrice { get; set; }
        /// <summary>
        /// The long copies of the buy and sell averages start at the long.MinValue marker. The
        /// decimal AvgPrice, BuyAvgPrice and SellAvgPrice start at 0 instead.
        /// </summary>
        public long BuyAvgPrice_Long { get; set; } = long.MinValue;
        public long SellAvgPrice_Long { get; set; } = long.MinValue;
        public decimal LongQty { get; set; }
        public decimal ShortQty { get; set; }
        /// <summary>
        /// LongAvgPrice and ShortAvgPrice use the same long.MinValue marker as AccountData, so the
        /// values can be copied across unchanged.
        /// </summary>
        public decimal LongAvgPrice { get; set; } = long.MinValue;
        public decimal ShortAvgPrice { get; set; } = long.MinValue;
        public decimal FloatProfitByTrade { get; set; }
    }

    /// <summary>An own order waiting for its answer: how many check ticks it has waited.</summary>
    public struct CheckOrderData
    {
        /// <summary>
        /// As a struct field without an initializer, nTimes starts at 0, and both strings start as
        /// null rather than "".
        /// </summary>
        public int nTimes;
        public string strReportId;
        public string strAccSymbol;
    }

    /// <summary>The spin directions of the quantity/tick boxes (0 up, else down) and the order modes ROD, ROD stop market, ROD stop limit (the order types 2, 3, 4).</summary>
    public enum ProdcutOrder { AddOne = 0, DownOne = 1, ROD = 2, RODSM = 3, RODSL = 4 }

    /// <summary>
    /// Buy is 1 and Sell is 2, so default(OrderSide), which is 0, is not a named side.
    /// </summary>
    public enum OrderSide { Buy = 1, Sell = 2 }

    /// <summary>Report order types the ladder files under the stop price.</summary>
    public enum OrderType { LIMIT = 2, STOP_MARKET = 3, STOP_LIMIT = 4 }

    /// <summary>The colour codes (MyColorConverter) of the price column: text, then background.</summary>
    public enum MDCellColor
    {
        High = 5, TradingPriceUp = 80, TradingPriceDown = 81, UpperLimitPrice = 84, LowerLimitPrice = 85,
        PriceMiddle = 16, PriceTradingPrice = 22, PriceHighBorder = 23, PriceLowBorder = 24, PriceUpperLimitPrice = 86, PriceLowerLimitPrice = 87,
    }

    /// <summary>Why the panel was unloaded: 1 when a custom layout was switched to.</summary>
    public enum DockLayoutChangingType { NORMAL = 0, CUSTOM_LAYOUT_SWITCH = 1 }
}
