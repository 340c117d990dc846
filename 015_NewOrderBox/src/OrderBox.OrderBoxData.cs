/*
 * Prefills an order box's price fields from live quote strings and subscribes the underlying
 * symbol's quote, and defines two bindable models for the box's account, quote, position and
 * option state. SetDefaultPrice reads OrderType and m_side and copies Bid, Ask or TradingPrice
 * from orderData into the price text boxes, falling back to ReferencePrice when the copied text is
 * a placeholder. OrderBoxData and PositionData hold plain backing fields behind properties, and
 * most setters skip a value equal to the current one, store it and raise PropertyChanged. Some
 * setters raise a different or an extra property name so that derived display properties are read
 * again.
 */
using System;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;

using TCoreAPI;

using I4Framework;
using static I4Framework.Define;

namespace NewOrderBox
{
    /// <summary>
    /// Interaction logic for OrderBox.xaml
    /// </summary>
    public partial class OrderBox : UserControl
    {
        //依委託類別，將買賣價帶入價格欄位
        private void SetDefaultPrice()
        {
            // Only OrderType values "2", "3" and "4" are handled; any other value leaves every
            // price box unchanged. Within each branch, m_side 2 takes Bid, m_side 1 takes Ask and
            // any other side takes TradingPrice, all copied as raw strings from orderData.
            if (OrderType == "2")
            {
                //限價
                if (m_side == 2)
                {
                    // Side 2 fills the single limit box from the bid, so the price starts at the
                    // quote on that side of the book.
                    textBox_price.Text = orderData.Bid;
                }
                else if (m_side == 1)
                {
                    textBox_price.Text = orderData.Ask;
                }
                else
                {
                    // Only this limit branch guards TradingPrice: it is copied when it parses as a
                    // decimal. For a text such as "-" the box keeps whatever text it already held,
                    // and that text then goes through the fallback check below.
                    decimal price = default(decimal);
                    if (decimal.TryParse(orderData.TradingPrice, out price))
                    {
                        textBox_price.Text = orderData.TradingPrice;
                    }
                }
                // "0", "-" and the empty string count as no usable quote and are replaced by
                // ReferencePrice. For example, with m_side 1 and Ask "-", the box first gets "-"
                // and then becomes ReferencePrice. ReferencePrice is not checked, so it can itself
                // be "-" or empty.
                if (textBox_price.Text == "0" || textBox_price.Text == "-" || textBox_price.Text == "")
                {
                    textBox_price.Text = orderData.ReferencePrice;
                }
            }
            else if (OrderType == "3")
            {
                //停損
                if (m_side == 2)
                {
                    textBox_stopPrice.Text = orderData.Bid;
                }
                else if (m_side == 1)
                {
                    textBox_stopPrice.Text = orderData.Ask;
                }
                else
                {
                    // Unlike the limit branch, the stop branch copies TradingPrice without a
                    // decimal parse check. A non-numeric value lands in the box unless it is one
                    // of the three fallback texts.
                    textBox_stopPrice.Text = orderData.TradingPrice;
                }
                if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                {
                    textBox_stopPrice.Text = orderData.ReferencePrice;
                }
            }
            else if (OrderType == "4")
            {
                //停損限價
                if (m_side == 2)
                {
                    // The stop-limit type fills both boxes from the same quote field, so both
                    // start at the same price.
                    textBox_stopPrice.Text = orderData.Bid;
                    textBox_limitPrice.Text = orderData.Bid;
                }
                else if (m_side == 1)
                {
                    textBox_stopPrice.Text = orderData.Ask;
                    textBox_limitPrice.Text = orderData.Ask;
                }
                else
                {
                    textBox_stopPrice.Text = orderData.TradingPrice;
                    textBox_limitPrice.Text = orderData.TradingPrice;
                }
                // Each box is checked on its own. In practice both came from the same source, so
                // both fall back together to ReferencePrice.
                if (textBox_limitPrice.Text == "0" || textBox_limitPrice.Text == "-" || textBox_limitPrice.Text == "")
                {
                    textBox_limitPrice.Text = orderData.ReferencePrice;
                }
                if (textBox_stopPrice.Text == "0" || textBox_stopPrice.Text == "-" || textBox_stopPrice.Text == "")
                {
                    textBox_stopPrice.Text = orderData.ReferencePrice;
                }
            }
        }

        /// <summary>
        /// Requests quote updates for symbol_underlying through the QuoteAPI handle and writes the
        /// symbol and the result to the system log. The result is only logged and never inspected,
        /// so a failed subscription does not change the control's state.
        /// </summary>
        private void SubscribeUnderlying()
        {
            I4Framework.Func.SystemLogger(LogStatus.INFO, this, "SubSymbol underlying in Quoteupdate:" + symbol_underlying);
            // SubSymbol returns a string that is passed straight to the log. The second argument
            // is passed as 1.
            string subret = TCoreAPI.Quote.SubSymbol(QuoteAPI, 1, symbol_underlying);
            I4Framework.Func.SystemLogger(LogStatus.INFO, this, "SubSymbol  in Quoteupdate ret=" + subret);
        }
    }

    /// <summary>
    /// Bindable view model for one order box. It holds account, symbol, position totals, average
    /// prices, option figures, quote prices with their color codes, and the visibility of
    /// time-in-force and retry controls. Prices and option figures are kept as display strings
    /// rather than numbers, so their text, such as "-" or "0", is what reaches the UI and
    /// SetDefaultPrice.
    /// </summary>
    public class OrderBoxData : INotifyPropertyChanged
    {
        private string _Account;
        private string _AccountName;
        private string _BrokerID;
        private string _Symbol;
        private string _Product;
        private int _Side;
        private int _Qty;



        /// <summary>
        /// YQty and TQty are only stored and notified here. No property in this class combines
        /// them.
        /// </summary>
        private int _YQty;
        private int _TQty;

        private int _SumBuyQty;
        private int _SumSellQty;

        private string _AvgPrice;
        private string _BuyAvgPrice;
        private string _SellAvgPrice;

        private string _IV;
        private string _Delta;
        private string _Gamma;

        private string _TradingPrice;
        private string _UpperLimitPrice;
        private string _LowerLimitPrice;
        private string _Bid;
        private string _Ask;
        private string _ReferencePrice;
        private int _BidVolume;
        private int _AskVolume;

        private string _HighPrice;
        private string _LowPrice;
        private string _OpeningPrice;
        /// <summary>
        /// Both volume texts start as "-", so the box shows a placeholder until they are first set.
        /// </summary>
        private string _MaxLockVolumn = "-";
        private string _MAXUnLockVolumn = "-";
        /// <summary>
        /// Volumn starts as the text "1" and, like the other strings, is never parsed here.
        /// </summary>
        private string _Volumn = "1";
        private bool _CheckTradeCost;

        /// <summary>
        /// These two start Collapsed on purpose. The visibility fields without an initializer take
        /// the enum default, which is Visible.
        /// </summary>
        private System.Windows.Visibility _CheckTradeCostVisibility = Visibility.Collapsed;
        private System.Windows.Visibility _LoadingVisibility = Visibility.Collapsed;

        private int _ColorTrade;
        private int _ColorUpper;
        private int _ColorLower;
        private int _ColorBid;
        private int _ColorAsk;

        /// <summary>
        /// These seven have no initializer, so each time-in-force visibility starts as
        /// Visibility.Visible until a caller hides it.
        /// </summary>
        private System.Windows.Visibility _RODVisibility;
        private System.Windows.Visibility _IOCVisibility;
        private System.Windows.Visibility _FOKVisibility;
        private System.Windows.Visibility _OPGVisibility;
        private System.Windows.Visibility _GTCVisibility;
        private System.Windows.Visibility _GTDVisibility;
        private System.Windows.Visibility _GISVisibility;
        /// <summary>
        /// The retry controls start Collapsed, unlike the time-in-force controls above.
        /// </summary>
        private System.Windows.Visibility _RetryIOCVisibility = Visibility.Collapsed;
        private System.Windows.Visibility _RetryFOKVisibility = Visibility.Collapsed;
        private System.Windows.Visibility _RetrySettingVisibility = Visibility.Collapsed;
        /// <summary>
        /// Default retry values are 5 times and an interval of 500. The setters apply no range
        /// check, so zero or negative values are stored as given.
        /// </summary>
        private int _RetryTimes = 5;
        private int _RetryTimeInterval = 500;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for the given name when at least one handler is attached. The
        /// name is a plain string, so renaming a property without updating its Notify call leaves
        /// bindings without updates.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }
        /// <summary>
        /// Object reference exposed through dataobj; the constructor points it at this instance.
        /// </summary>
        object _dataobj;
        /// <summary>
        /// Stores the arguments straight into the backing fields, so no PropertyChanged is raised
        /// for them and the Qty clamp to 1 is skipped. A qty of 0 or less is kept as given. Product
        /// is derived from the symbol through TCoreAPI.Util.GetProductShowName, the same call the
        /// Symbol setter makes.
        /// </summary>
        public OrderBoxData(string account, string accountname, string brokerid, string symbol, int side, int qty)
        {
            _Account = account;
            _AccountName = accountname;
            _BrokerID = brokerid;
            _Symbol = symbol;
            _Side = side;
            _Qty = qty;
            _Product = TCoreAPI.Util.GetProductShowName(_Symbol);

            _dataobj = this;
        }


        public System.Windows.Visibility LoadingVisibility
        {
            get
            {
                return _LoadingVisibility;
            }
            set
            {
                // The pattern used by most setters: an equal value returns before any
                // notification, so repeated quote updates with unchanged text cause no binding
                // refresh.
                if (_LoadingVisibility == value)
                    return;
                _LoadingVisibility = value;
                Notify("LoadingVisibility");
            }
        }


        public System.Windows.Visibility CheckTradeCostVisibility
        {
            get
            {
                return _CheckTradeCostVisibility;
            }
            set
            {
                if (_CheckTradeCostVisibility == value)
                    return;
                _CheckTradeCostVisibility = value;
                Notify("CheckTradeCostVisibility");
            }
        }
        /// <summary>
        /// CheckTradeCost and its visibility are separate properties. Setting one does not change
        /// or notify the other.
        /// </summary>
        public bool CheckTradeCost
        {
            get
            {
                return _CheckTradeCost;
            }
            set
            {
                if (_CheckTradeCost == value)
                    return;
                _CheckTradeCost = value;
                Notify("CheckTradeCost");
            }
        }
        public string MaxLockVolumn
        {
            get
            {
                return _MaxLockVolumn;
            }
            set
            {
                if (_MaxLockVolumn == value)
                    return;
                _MaxLockVolumn = value;
                Notify("MaxLockVolumn");
            }
        }
        public string MAXUnLockVolumn
        {
            get
            {
                return _MAXUnLockVolumn;
            }
            set
            {
                if (_MAXUnLockVolumn == value)
                    return;
                _MAXUnLockVolumn = value;
                Notify("MAXUnLockVolumn");
            }
        }
        public string Volumn
        {
            get
            {
                return _Volumn;
            }
            set
            {
                if (_Volumn == value)
                    return;
                _Volumn = value;
                Notify("Volumn");
            }
        }
        public string BrokerID
        {
            get
            {
                return _BrokerID;
            }
            set
            {
                if (_BrokerID == value)
                    return;
                _BrokerID = value;
                Notify("BrokerID");
            }
        }
        public string Account
        {
            get
            {
                return _Account;
            }
            set
            {
                // Raises "ShowAccount" rather than "Account", so bindings on ShowAccount read the
                // combined text again after a change.
                if (_Account == value)
                    return;
                _Account = value;
                Notify("ShowAccount");
            }
        }
        public string Symbol
        {
            get
            {
                return _Symbol;
            }
            set
            {
                if (_Symbol == value)
                    return;
                _Symbol = value;
                Notify("Symbol");
                // Assigning through the Product property, not the field, means Product is also
                // notified. A Symbol change therefore raises Symbol and then Product, in that
                // order.
                Product = TCoreAPI.Util.GetProductShowName(_Symbol);
            }
        }
        public string AccountName
        {
            get
            {
                return _AccountName;
            }
            set
            {
                // Like Account, a change raises only "ShowAccount".
                if (_AccountName == value)
                    return;
                _AccountName = value;
                Notify("ShowAccount");
            }
        }
        public string Product
        {
            get
            {
                return _Product;
            }
            // This setter has no equality check, so every assignment, including the one from the
            // Symbol setter, raises Product even when the name is unchanged.
            set
            {
                _Product = value;
                Notify("Product");
            }
        }

        public string ShowAccount
        {
            get
            {
                // Appends the name in parentheses unless AccountName is exactly empty. For
                // example, Account "X1" with AccountName "Y" gives "X1 (Y)", and with "" gives
                // "X1". A null name is not equal to "", so it produces "X1 ()".
                return this.Account + (this.AccountName == "" ? "" : " (" + this.AccountName + ")");
            }
            // Assignments are ignored. The empty setter lets a binding with a two-way mode attach
            // without failing.
            set
            {
                //不能做任何事情
            }
        }

        public int SumBuyQty
        {
            get
            {

                return _SumBuyQty;
            }
            set
            {
                if (_SumBuyQty == value)
                    return;
                // Both the number and its display string are notified, because SumBuyQtyString is
                // computed from the same field.
                _SumBuyQty = value;
                Notify("SumBuyQty");
                Notify("SumBuyQtyString");
            }
        }

        public String SumBuyQtyString
        {
            get
            {
                // Zero shows as an empty cell instead of "0". Any other value, including a
                // negative one, is shown as its number.
                if (_SumBuyQty != 0)
                {
                    return _SumBuyQty.ToString();
                }
                else
                {
                    return "";
                }
            }
            // Assignments are ignored; the text follows SumBuyQty only.
            set
            {
                //不能做任何事情
            }
        }


        public int SumSellQty
        {
            get
            {
                return _SumSellQty;
            }
            set
            {
                if (_SumSellQty == value)
                    return;
                // Mirrors SumBuyQty: both the count and its display string are notified.
                _SumSellQty = value;
                Notify("SumSellQty");
                Notify("SumSellQtyString");
            }
        }

        public String SumSellQtyString
        {
            get
            {
                // Same rule as the buy side: 0 becomes "" and every other value is shown as is.
                if (_SumSellQty != 0)
                {
                    return _SumSellQty.ToString();
                }
                else
                {
                    return "";
                }
            }
            set
            {
                //不能做任何事情
            }
        }

        public int TQty
        {
            get
            {
                return _TQty;
            }
            set
            {
                if (_TQty == value)
                    return;
                _TQty = value;
                Notify("TQty");
            }
        }
        public int YQty
        {
            get
            {
                return _YQty;
            }
            set
            {
                if (_YQty == value)
                    return;
                _YQty = value;
                Notify("YQty");
            }
        }
        public int Qty
        {
            get
            {
                return _Qty;
            }
            // The equality check compares the incoming value before clamping. Setting 0 or a
            // negative value stores 1 and still notifies, so a bound field shows 1 again. If the
            // constructor stored 0, assigning 0 returns early and the quantity stays 0.
            set
            {
                if (_Qty == value)
                    return;
                _Qty = value;
                // For example, entering -3 stores 1, and entering 5 stores 5.
                if (_Qty <= 0)
                {
                    _Qty = 1;
                }
                Notify("Qty");
            }
        }
        public string AvgPrice
        {
            get
            {
                return _AvgPrice;
            }
            set
            {
                if (_AvgPrice == value)
                    return;
                _AvgPrice = value;
                Notify("AvgPrice");
            }
        }
        public string BuyAvgPrice
        {
            get
            {
                return _BuyAvgPrice;
            }
            set
            {
                if (_BuyAvgPrice == value)
                    return;
                _BuyAvgPrice = value;
                Notify("BuyAvgPrice");
            }
        }
        public string SellAvgPrice
        {
            get
            {
                return _SellAvgPrice;
            }
            set
            {
                if (_SellAvgPrice == value)
                    return;
                _SellAvgPrice = value;
                Notify("SellAvgPrice");
            }
        }
        public string IV
        {
            get
            {
                return _IV;
            }
            set
            {
                if (_IV == value)
                    return;
                _IV = value;
                Notify("IV");
            }
        }
        public string Delta
        {
            get
            {
                return _Delta;
            }
            set
            {
                if (_Delta == value)
                    return;
                _Delta = value;
                Notify("Delta");
            }
        }
        public string Gamma
        {
            get
            {
                return _Gamma;
            }
            set
            {
                if (_Gamma == value)
                    return;
                _Gamma = value;
                Notify("Gamma");
            }
        }
        /// <summary>
        /// Side is stored as an int with no check on its value. SetDefaultPrice reads its own
        /// m_side, not this property.
        /// </summary>
        public int Side
        {
            get
            {
                return _Side;
            }
            set
            {
                if (_Side == value)
                    return;
                _Side = value;
                Notify("Side");
            }
        }
        /// <summary>
        /// TradingPrice, Bid, Ask and ReferencePrice are the strings SetDefaultPrice copies into
        /// the price boxes, so their exact text decides whether the ReferencePrice fallback runs.
        /// </summary>
        public string TradingPrice
        {
            get
            {
                return _TradingPrice;
            }
            set
            {
                if (_TradingPrice == value)
                    return;
                _TradingPrice = value;
                Notify("TradingPrice");
            }
        }
        public string UpperLimitPrice
        {
            get
            {
                return _UpperLimitPrice;
            }
            set
            {
                if (_UpperLimitPrice == value)
                    return;
                _UpperLimitPrice = value;
                Notify("UpperLimitPrice");
            }
        }
        public string LowerLimitPrice
        {
            get
            {
                return _LowerLimitPrice;
            }
            set
            {
                if (_LowerLimitPrice == value)
                    return;
                _LowerLimitPrice = value;
                Notify("LowerLimitPrice");
            }
        }
        public string Bid
        {
            get
            {
                return _Bid;
            }
            set
            {
                if (_Bid == value)
                    return;
                _Bid = value;
                Notify("Bid");
            }
        }
        public string Ask
        {
            get
            {
                return _Ask;
            }
            set
            {
                if (_Ask == value)
                    return;
                _Ask = value;
                Notify("Ask");
            }
        }
        public string ReferencePrice
        {
            get
            {
                return _ReferencePrice;
            }
            set
            {
                if (_ReferencePrice == value)
                    return;
                _ReferencePrice = value;
                Notify("ReferencePrice");
            }
        }
        /// <summary>
        /// Bid and ask volumes are ints, while the prices next to them are strings.
        /// </summary>
        public int BidVolume
        {
            get
            {
                return _BidVolume;
            }
            set
            {
                if (_BidVolume == value)
                    return;
                _BidVolume = value;
                Notify("BidVolume");
            }
        }
        public int AskVolume
        {
            get
            {
                return _AskVolume;
            }
            set
            {
                if (_AskVolume == value)
                    return;
                _AskVolume = value;
                Notify("AskVolume");
            }
        }
        public string HighPrice
        {
            get
            {
                return _HighPrice;
            }
            set
            {
                if (_HighPrice == value)
                    return;
                _HighPrice = value;
                Notify("HighPrice");
            }
        }
        public string LowPrice
        {
            get
            {
                return _LowPrice;
            }
            set
            {
                if (_LowPrice == value)
                    return;
                _LowPrice = value;
                Notify("LowPrice");
            }
        }
        public string OpeningPrice
        {
            get
            {
                return _OpeningPrice;
            }
            set
            {
                if (_OpeningPrice == value)
                    return;
                _OpeningPrice = value;
                Notify("OpeningPrice");
            }
        }
        /// <summary>
        /// Color codes are plain ints with no range check, stored and notified like the other
        /// fields.
        /// </summary>
        public int ColorTrade
        {
            get
            {
                return _ColorTrade;
            }
            set
            {
                if (_ColorTrade == value)
                    return;
                _ColorTrade = value;
                Notify("ColorTrade");
            }
        }

        public int ColorUpper
        {
            get
            {
                return _ColorUpper;
            }
            set
            {
                if (_ColorUpper == value)
                    return;
                _ColorUpper = value;
                Notify("ColorUpper");
            }
        }

        public int ColorLower
        {
            get
            {
                return _ColorLower;
            }
            set
            {
                if (_ColorLower == value)
                    return;
                _ColorLower = value;
                Notify("ColorLower");
            }
        }

        public int ColorBid
        {
            get
            {
                return _ColorBid;
            }
            set
            {
                if (_ColorBid == value)
                    return;
                _ColorBid = value;
                Notify("ColorBid");
            }
        }

        public int ColorAsk
        {
            get
            {
                return _ColorAsk;
            }
            set
            {
                if (_ColorAsk == value)
                    return;
                _ColorAsk = value;
                Notify("ColorAsk");
            }
        }


        /// <summary>
        /// One visibility per time-in-force option, each notified under its own name. Changing one
        /// never changes another.
        /// </summary>
        public System.Windows.Visibility RODVisibility
        {
            get
            {
                return _RODVisibility;
            }
            set
            {
                if (_RODVisibility == value)
                    return;
                _RODVisibility = value;
                Notify("RODVisibility");
            }
        }
        public System.Windows.Visibility IOCVisibility
        {
            get
            {
                return _IOCVisibility;
            }
            set
            {
                if (_IOCVisibility == value)
                    return;
                _IOCVisibility = value;
                Notify("IOCVisibility");
            }
        }
        public System.Windows.Visibility FOKVisibility
        {
            get
            {
                return _FOKVisibility;
            }
            set
            {
                if (_FOKVisibility == value)
                    return;
                _FOKVisibility = value;
                Notify("FOKVisibility");
            }
        }
        public System.Windows.Visibility OPGVisibility
        {
            get
            {
                return _OPGVisibility;
            }
            set
            {
                if (_OPGVisibility == value)
                    return;
                _OPGVisibility = value;
                Notify("OPGVisibility");
            }
        }
        public System.Windows.Visibility GTCVisibility
        {
            get
            {
                return _GTCVisibility;
            }
            set
            {
                if (_GTCVisibility == value)
                    return;
                _GTCVisibility = value;
                Notify("GTCVisibility");
            }
        }
        public System.Windows.Visibility GTDVisibility
        {
            get
            {
                return _GTDVisibility;
            }
            set
            {
                if (_GTDVisibility == value)
                    return;
                _GTDVisibility = value;
                Notify("GTDVisibility");
            }
        }
        public System.Windows.Visibility GISVisibility
        {
            get
            {
                return _GISVisibility;
            }
            set
            {
                if (_GISVisibility == value)
                    return;
                _GISVisibility = value;
                Notify("GISVisibility");
            }
        }

        /// <summary>
        /// The retry visibilities are independent of IOCVisibility and FOKVisibility. Each must be
        /// set on its own.
        /// </summary>
        public System.Windows.Visibility RetryIOCVisibility
        {
            get
            {
                return _RetryIOCVisibility;
            }
            set
            {
                if (_RetryIOCVisibility == value)
                    return;
                _RetryIOCVisibility = value;
                Notify("RetryIOCVisibility");
            }
        }

        public System.Windows.Visibility RetryFOKVisibility
        {
            get
            {
                return _RetryFOKVisibility;
            }
            set
            {
                if (_RetryFOKVisibility == value)
                    return;
                _RetryFOKVisibility = value;
                Notify("RetryFOKVisibility");
            }
        }

        public System.Windows.Visibility RetrySettingVisibility
        {
            get
            {
                return _RetrySettingVisibility;
            }
            set
            {
                if (_RetrySettingVisibility == value)
                    return;
                _RetrySettingVisibility = value;
                Notify("RetrySettingVisibility");
            }
        }
        /// <summary>
        /// Stored exactly as assigned. Nothing in this class reads RetryTimes or RetryTimeInterval.
        /// </summary>
        public int RetryTimes
        {
            get
            {
                return _RetryTimes;
            }
            set
            {
                if (_RetryTimes == value)
                    return;
                _RetryTimes = value;
                Notify("RetryTimes");
            }
        }
        public int RetryTimeInterval
        {
            get
            {
                return _RetryTimeInterval;
            }
            set
            {
                if (_RetryTimeInterval == value)
                    return;
                _RetryTimeInterval = value;
                Notify("RetryTimeInterval");
            }
        }
        /// <summary>
        /// Unlike the other properties, assigning dataobj raises no PropertyChanged and has no
        /// equality check. It replaces the self-reference set by the constructor.
        /// </summary>
        public object dataobj
        {
            get { return _dataobj; }
            set { _dataobj = value; }
        }
    }

    /// <summary>
    /// Smaller bindable model for one position, keyed by broker, account and symbol, with quantity,
    /// TQty, YQty and available amounts. It has no explicit constructor, so every field starts at
    /// its initializer or default, and every setter follows the equal-value check and notify
    /// pattern.
    /// </summary>
    public class PositionData : INotifyPropertyChanged
    {
        private int _Qty;
        private int _TQty;
        private int _YQty;
        /// <summary>
        /// Available is an independent field. It is not computed from Qty, TQty or YQty here.
        /// </summary>
        private int _Available;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        /// <summary>
        /// The key strings start as "" rather than null, so comparisons and concatenations on a
        /// fresh instance see empty text.
        /// </summary>
        string _BrokerID = "";
        string _Account = "";
        string _Symbol = "";

        public string BrokerID
        {
            get
            {
                return _BrokerID;
            }
            set
            {
                if (_BrokerID == value)
                    return;
                _BrokerID = value;
                Notify("BrokerID");
            }
        }

        public string Account
        {
            get
            {
                return _Account;
            }
            set
            {
                if (_Account == value)
                    return;
                _Account = value;
                // Unlike OrderBoxData.Account, this setter raises "Account" itself, since this
                // class has no combined display property.
                Notify("Account");
            }
        }
        public string Symbol
        {
            get
            {
                return _Symbol;
            }
            // Unlike OrderBoxData.Symbol, a change here raises only Symbol and derives no product
            // name.
            set
            {
                if (_Symbol == value)
                    return;
                _Symbol = value;
                Notify("Symbol");


            }
        }
        public int Qty
        {
            get
            {
                return _Qty;
            }
            // No clamp here: zero and negative quantities are stored as given, which differs from
            // OrderBoxData.Qty.
            set
            {
                if (_Qty == value)
                    return;
                _Qty = value;
                Notify("Qty");
            }
        }
        public int TQty
        {
            get
            {
                return _TQty;
            }
            set
            {
                if (_TQty == value)
                    return;
                _TQty = value;
                Notify("TQty");
            }
        }
        public int YQty
        {
            get
            {
                return _YQty;
            }
            set
            {
                if (_YQty == value)
                    return;
                _YQty = value;
                Notify("YQty");
            }
        }

        public int Available
        {
            get
            {
                return _Available;
            }
            set
            {
                if (_Available == value)
                    return;
                _Available = value;
                Notify("Available");
            }
        }
    }
    
}
