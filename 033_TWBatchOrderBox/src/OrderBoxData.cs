/*
 * Holds the state of one order box for a WPF view. That state covers the account and broker,
 * either a single symbol or a merged symbol with two legs and a side for each leg, quantities and
 * running buy/sell totals, prices kept as text, order settings in both string and int form, and
 * Visibility switches for order-type and time-in-force controls. Each writable property raises
 * PropertyChanged through Notify, so bound controls refresh. Most setters return early when the
 * new value equals the stored one. ShowAccount, SumBuyQtyString and SumSellQtyString are computed
 * on read with empty setters, so their change events come from the setters of the fields they
 * read. No setter copies a string form into its int counterpart or back.
 */
using System.ComponentModel;
using System.Windows;

namespace TWBatchOrderBox
{
  /// <summary>
  /// Three constructors cover a blank box, a single-symbol box and a merged two-leg box. Fields a
  /// constructor does not set keep their defaults: null strings, 0 for ints, false for the bool,
  /// and Visible for the Visibility fields.
  /// </summary>
  public class OrderBoxData : INotifyPropertyChanged
    {
        /// <summary>
        /// Constructors write these backing fields directly and skip Notify. No handler can be
        /// attached before the instance exists, so no listener misses those values.
        /// </summary>
        private string _Account;
        private string _AccountName;
        private string _AccountID;
        private string _BrokerID;
        private string _Symbol;
        /// <summary>
        /// The per-leg fields ending in 1 or 2 matter only for a merged box. Its constructor fills
        /// the symbols and sides, while Contract1, Contract2, CallPut1, CallPut2, BuySell1 and
        /// BuySell2 are set only through their setters. For a single-symbol box they stay null or
        /// 0.
        /// </summary>
        private string _Symbol1;
        private string _Symbol2;
        private string _Price;
        private string _Contract;
        private string _Contract1;
        private string _Contract2;
        /// <summary>
        /// _Side is 1 after the parameterless constructor and the caller's value after the others.
        /// It is a plain int with no link in this class to the string _BuySell.
        /// </summary>
        private int _Side;
        private int _Side1;
        private int _Side2;
        private int _Qty;
        private int _YQty;
        private int _TQty;
        private int _SumBuyQty;
        private int _SumSellQty;
        /// <summary>
        /// _Deno is 1 after either constructor with parameters but stays 0 after the parameterless
        /// one.
        /// </summary>
        private int _Deno;
        private int _CallPut1;
        private int _CallPut2;
        private string _AvgPrice;
        private string _BuyAvgPrice;
        private string _SellAvgPrice;
        private string _Position;
        private string _BuySell;
        private string _BuySell1;
        private string _BuySell2;
        private string _TimeInForce;
        private string _OrderType;
        /// <summary>
        /// Position effect, time in force and order type each have a separate int field and string
        /// field here; setting one form leaves the other as it was.
        /// </summary>
        private int _nPositionEffect;
        private int _nTimeInForce;
        private int _nOrderType;
        private string _PositionEffect;
        private string _StopPrice;

        private string _strTimeInForceList;
        private string _ShowPrice;
        private string _ShowStopPrice;
        private bool _DayTrade;
        private string _Exchange;
        private int _nStrategyIndex;
        private int _ColorPosition;
        #region////////// Visibility ///////////
        /// <summary>
        /// Visibility's default member is Visible, so every flag below starts visible until a
        /// setter assigns Hidden or Collapsed.
        /// </summary>
        private Visibility _RODVisibility;
        private Visibility _IOCVisibility;
        private Visibility _FOKVisibility;
        private Visibility _LimitFlagVisibility;
        private Visibility _MarketFlagVisibility;
        private Visibility _MWPFlagVisibility;
        private Visibility _AdvanceItemVisibility;
        private Visibility _StopFlagVisibility;
        private Visibility _StopLimitFlagVisibility;
        #endregion

        /// <summary>
        /// After any constructor this refers to the instance itself, giving a binding an object
        /// reference to the whole box.
        /// </summary>
        private object _dataobj;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with this instance as sender and the given name; with no handler
        /// attached it does nothing. The name is not checked against the class's properties, so
        /// listeners get exactly the string passed in.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// Blank box with Side 1 and quantity 1; account, symbols and prices stay null, and Deno
        /// stays 0.
        /// </summary>
        public OrderBoxData()
        {
            _Side = 1;
            _Qty = 1;
            _dataobj = this;
        }

        /// <summary>
        /// Single-symbol box: symbolName is stored in Contract, not in Symbol, and Deno is fixed at
        /// 1. Per-leg fields keep their defaults.
        /// </summary>
        public OrderBoxData(string account, string accountname, string brokerid, string symbol, string symbolName, int side, int qty)
        {
            _Account = account;
            _AccountName = accountname;
            _BrokerID = brokerid;
            _Symbol = symbol;
            _Contract = symbolName;
            _Side = side;
            _Qty = qty;
            _Deno = 1;
            // This goes through the property setter, but the field already holds 0, so the
            // equality check returns before Notify and no event is raised.
            nStrategyIndex = 0;
            _dataobj = this;
        }

        /// <summary>
        /// Merged box: Mergesymbol becomes Symbol, the legs go to Symbol1/Symbol2 and Side1/Side2,
        /// and symbolName fills Contract. Contract1, Contract2 and nStrategyIndex keep their
        /// defaults of null, null and 0.
        /// </summary>
        public OrderBoxData(string account, string accountname, string brokerid, string Mergesymbol, string symbol1, string symbol2, string symbolName, int side, int side1, int side2, int qty )
        {
            _Account = account;
            _AccountName = accountname;
            _BrokerID = brokerid;
            _Symbol = Mergesymbol;
            _Symbol1 = symbol1;
            _Symbol2 = symbol2;
            _Contract = symbolName;
            _Side = side;
            _Side1 = side1;
            _Side2 = side2;
            _Qty = qty;
            _Deno = 1;
            _dataobj = this;
        }

        public string Account
        {
            get
            {
                return _Account;
            }
            set
            {
                // String == compares contents, so assigning equal text, or null over null, returns
                // without an event.
                if (_Account == value) return;
                _Account = value;
                // Announces ShowAccount instead of Account, so the combined label refreshes; a
                // binding to Account itself gets no change event from this setter.
                Notify("ShowAccount");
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
                if (_AccountName == value) return;
                _AccountName = value;
                // As with Account, only ShowAccount is announced when the name changes.
                Notify("ShowAccount");
            }
        }

        public string AccountID
        {
            get
            {
                return _AccountID;
            }
            set
            {
                if (_AccountID == value) return;
                this._AccountID = value;
                Notify("AccountID");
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
                if (_BrokerID == value) return;
                this._BrokerID = value;
                Notify("BrokerID");
            }
        }

        /// <summary>
        /// Built on every read from Account and AccountName. The empty setter discards any value,
        /// so a two-way binding cannot change it.
        /// </summary>
        public string ShowAccount
        {
            // Example: Account "123" and AccountName "Main" give "123 (Main)". Concatenation
            // treats null as empty, so a null AccountName gives "123 ()".
            get { return Account + " (" + AccountName + ")"; }
            set
            {

            }
        }

        public string Symbol
        {
            get { return _Symbol; }
            set
            {
                if (_Symbol == value) return;
                _Symbol = value;
                Notify("Symbol");
            }
        }

        public string Symbol1
        {
            get { return _Symbol1; }
            set
            {
                if (_Symbol1 == value) return;
                _Symbol1 = value;
                Notify("Symbol1");
            }
        }

        public string Symbol2
        {
            get { return _Symbol2; }
            set
            {
                if (_Symbol2 == value) return;
                _Symbol2 = value;
                Notify("Symbol2");
            }
        }

        public string Price
        {
            get
            {
                return _Price;
            }
            set
            {
                if (_Price == value) return;
                _Price = value;
                Notify("Price");
            }
        }

        public string StopPrice
        {
            get
            {
                return _StopPrice;
            }
            set
            {
                if (_StopPrice == value) return;
                _StopPrice = value;
                Notify("StopPrice");
            }
        }

        /// <summary>
        /// Unlike most setters this has no equality check, so every assignment raises Contract,
        /// even when the text is unchanged.
        /// </summary>
        public string Contract
        {
            get { return _Contract; }
            set
            {
                _Contract = value;
                Notify("Contract");
            }
        }
        
        /// <summary>
        /// Contract1 and Contract2 also notify on every assignment, with no equality check.
        /// </summary>
        public string Contract1
        {
            get { return _Contract1; }
            set
            {
                _Contract1 = value;
                Notify("Contract1");
            }
        }
        
        public string Contract2
        {
            get
            {
                return _Contract2;
            }
            set
            {
                _Contract2 = value;
                Notify("Contract2");
            }
        }

        /// <summary>
        /// Notifies only Side; BuySell is a separate string and does not change with it.
        /// </summary>
        public int Side
        {
            get { return _Side; }
            set
            {
                if (_Side == value) return;
                _Side = value;
                Notify("Side");
            }
        }

        public int Side1
        {
            get { return _Side1; }
            set
            {
                if (_Side1 == value) return;
                _Side1 = value;
                Notify("Side1");
            }
        }

        public int Side2
        {
            get { return _Side2; }
            set
            {
                if (_Side2 == value) return;
                _Side2 = value;
                Notify("Side2");
            }
        }
        /// <summary>
        /// Raises both SumBuyQty and SumBuyQtyString, since the string property is computed from
        /// this field and cannot raise its own event.
        /// </summary>
        public int SumBuyQty
        {
            get { return _SumBuyQty; }
            set
            {
                if (_SumBuyQty == value) return;
                _SumBuyQty = value;
                Notify("SumBuyQty");
                Notify("SumBuyQtyString");
            }
        }

        public string SumBuyQtyString
        {
            get
            {
                // Zero is shown as an empty string, so an empty total leaves its cell blank. Any
                // other value uses ToString, including negatives: 5 gives "5" and -2 gives "-2".
                if (_SumBuyQty != 0)
                {
                    return _SumBuyQty.ToString();
                }
                else
                {
                    return "";
                }

            }
            // Empty setter: the text always follows SumBuyQty and cannot be set on its own.
            set
            {

            }
        }
        /// <summary>
        /// Sell-side counterpart of SumBuyQty; each real change announces both the number and its
        /// text form.
        /// </summary>
        public int SumSellQty
        {
            get { return _SumSellQty; }
            set
            {
                if (_SumSellQty == value) return;
                _SumSellQty = value;
                Notify("SumSellQty");
                Notify("SumSellQtyString");
            }
        }

        public string SumSellQtyString
        {
            get
            {
                // Same rule as the buy side: 0 shows as "", and 12 shows as "12".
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

            }
        }

        /// <summary>
        /// TQty and YQty are independent values; this class never adds them into Qty or the two
        /// sums.
        /// </summary>
        public int TQty
        {
            get { return _TQty; }
            set
            {
                if (_TQty == value) return;
                _TQty = value;
                Notify("TQty");
            }
        }

        public int YQty
        {
            get { return _YQty; }
            set
            {
                if (_YQty == value) return;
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
            set
            {
                if (_Qty == value) return;
                _Qty = value;
                // Each real change announces QtyString and then Qty. On a fresh blank box, setting
                // 1 raises nothing, because the constructor already stored 1.
                Notify("QtyString");
                Notify("Qty");
            }
        }

        /// <summary>
        /// Prices are kept as strings, so nothing is parsed or rounded here. "10.50" and "10.5"
        /// count as different values, and switching between them raises an event.
        /// </summary>
        public string AvgPrice
        {
            get
            {
                return _AvgPrice;
            }
            set
            {
                if (_AvgPrice == value) return;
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
                if (_BuyAvgPrice == value) return;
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
                if (_SellAvgPrice == value) return;
                _SellAvgPrice = value;
                Notify("SellAvgPrice");
            }
        }

        public string Position
        {
            get
            {
                return _Position;
            }
            set
            {
                if (_Position == value) return;
                _Position = value;
                Notify("Position");
            }
        }

        public string BuySell
        {
            get
            {
                return _BuySell;
            }
            set
            {
                if (_BuySell == value) return;
                _BuySell = value;
                Notify("BuySell");
            }
        }

        public string BuySell1
        {
            get
            {
                return _BuySell1;
            }
            set
            {
                if (_BuySell1 == value) return;
                _BuySell1 = value;
                Notify("BuySell1");
            }
        }

        public string BuySell2
        {
            get
            {
                return _BuySell2;
            }
            set
            {
                if (_BuySell2 == value) return;
                _BuySell2 = value;
                Notify("BuySell2");
            }
        }

        public string TimeInForce
        {
            get
            {
                return _TimeInForce;
            }
            set
            {
                if (_TimeInForce == value) return;
                _TimeInForce = value;
                Notify("TimeInForce");
            }
        }

        public string OrderType
        {
            get
            {
                return _OrderType;
            }
            set
            {
                if (_OrderType == value) return;
                _OrderType = value;
                Notify("OrderType");
            }
        }

        public string PositionEffect
        {
            get
            {
                return _PositionEffect;
            }
            set
            {
                if (_PositionEffect == value) return;
                _PositionEffect = value;
                Notify("PositionEffect");
            }
        }

        /// <summary>
        /// Accepts any int, including zero and negatives; the only values set by this class come
        /// from the constructors, 1 or 0.
        /// </summary>
        public int Deno
        {
            get
            {
                return _Deno;
            }
            set
            {
                if (_Deno == value) return;
                _Deno = value;
                Notify("Deno");
            }
        }

        /// <summary>
        /// CallPut1 and CallPut2 are plain ints with no range check, and their default is 0.
        /// </summary>
        public int CallPut1
        {
            get
            {
                return _CallPut1;
            }
            set
            {
                if (_CallPut1 == value) return;
                _CallPut1 = value;
                Notify("CallPut1");
            }
        }

        public int CallPut2
        {
            get
            {
                return _CallPut2;
            }
            set
            {
                if (_CallPut2 == value) return;
                _CallPut2 = value;
                Notify("CallPut2");
            }
        }

        //Position顏色
        public int Color_Position
        {
            get
            {
                return _ColorPosition;
            }
            // Stored as an int; the class gives its values no meaning and only announces changes
            // under the name Color_Position.
            set
            {
                if (_ColorPosition == value) return;
                _ColorPosition = value;
                Notify("Color_Position" );
            }
        }
        #region//////// Visibility ////////
        /// <summary>
        /// Each time-in-force flag is set independently, and showing one does not hide another.
        /// Keeping ROD, IOC and FOK consistent is left to whoever sets them.
        /// </summary>
        public Visibility RODVisibility
        {
            get
            {
                return _RODVisibility;
            }
            set
            {
                if (_RODVisibility == value) return;
                _RODVisibility = value;
                Notify("RODVisibility");
            }
        }

        public Visibility IOCVisibility
        {
            get
            {
                return _IOCVisibility;
            }
            set
            {
                if (_IOCVisibility == value) return;
                _IOCVisibility = value;
                Notify("IOCVisibility");
            }
        }

        public Visibility FOKVisibility
        {
            get
            {
                return _FOKVisibility;
            }
            set
            {
                if (_FOKVisibility == value) return;
                _FOKVisibility = value;
                Notify("FOKVisibility");
            }
        }

        /// <summary>
        /// The order-type flags Limit, Market, MWP, Stop and StopLimit follow the same pattern and
        /// are not tied to nOrderType or OrderType.
        /// </summary>
        public Visibility LimitFlagVisibility
        {
            get
            {
                return _LimitFlagVisibility;
            }
            set
            {
                if (_LimitFlagVisibility == value) return;
                _LimitFlagVisibility = value;
                Notify("LimitFlagVisibility");
            }
        }

        public Visibility MarketFlagVisibility
        {
            get
            {
                return _MarketFlagVisibility;
            }
            set
            {
                if (_MarketFlagVisibility == value) return;
                _MarketFlagVisibility = value;
                Notify("MarketFlagVisibility");
            }
        }

        public Visibility MWPFlagVisibility
        {
            get
            {
                return _MWPFlagVisibility;
            }
            set
            {
                if (_MWPFlagVisibility == value) return;
                _MWPFlagVisibility = value;
                Notify("MWPFlagVisibility");
            }
        }

        /// <summary>
        /// Same compare-then-notify pattern as the other flags; nothing in this class sets it
        /// besides callers.
        /// </summary>
        public Visibility AdvanceItemVisibility
        {
            get
            {
                return _AdvanceItemVisibility;
            }
            set
            {
                if (_AdvanceItemVisibility == value) return;
                _AdvanceItemVisibility = value;
                Notify("AdvanceItemVisibility");
            }
        }
        public Visibility StopFlagVisibility
        {
            get
            {
                return _StopFlagVisibility;
            }
            set
            {
                if (_StopFlagVisibility == value) return;
                _StopFlagVisibility = value;
                Notify("StopFlagVisibility");
            }
        }
        public Visibility StopLimitFlagVisibility
        {
            get
            {
                return _StopLimitFlagVisibility;
            }
            set
            {
                if (_StopLimitFlagVisibility == value) return;
                _StopLimitFlagVisibility = value;
                Notify("StopLimitFlagVisibility");
            }
        }
        #endregion

        /// <summary>
        /// Changing this does not update TimeInForce, strTimeInForceList or the ROD/IOC/FOK
        /// visibilities.
        /// </summary>
        public int nTimeInForce
        {
            get
            {
                return _nTimeInForce;
            }
            set
            {
                if (_nTimeInForce == value) return;
                _nTimeInForce = value;
                Notify("nTimeInForce");
            }
        }

        public int nOrderType
        {
            get
            {
                return _nOrderType;
            }
            set
            {
                if (_nOrderType == value) return;
                _nOrderType = value;
                Notify("nOrderType");
            }
        }

        public int nPositionEffect
        {
            get
            {
                return _nPositionEffect;
            }
            set
            {
                if (_nPositionEffect == value) return;
                _nPositionEffect = value;
                Notify("nPositionEffect");
            }
        }

        /// <summary>
        /// Held as a single string; the class neither splits it nor checks it against nTimeInForce.
        /// </summary>
        public string strTimeInForceList
        {
            get
            {
                return _strTimeInForceList;
            }
            set
            {
                if (_strTimeInForceList == value) return;
                _strTimeInForceList = value;
                Notify("strTimeInForceList");
            }
        }

        /// <summary>
        /// Independent of Price: setting Price does not refresh ShowPrice, and the reverse is also
        /// true. ShowStopPrice and StopPrice relate in the same way.
        /// </summary>
        public string ShowPrice
        {
            get
            {
                return _ShowPrice;
            }
            set
            {
                if (_ShowPrice == value) return;
                _ShowPrice = value;
                Notify("ShowPrice");
            }
        }

        public string ShowStopPrice
        {
            get
            {
                return _ShowStopPrice;
            }
            set
            {
                if (_ShowStopPrice == value) return;
                _ShowStopPrice = value;
                Notify("ShowStopPrice");
            }
        }

        /// <summary>
        /// False after every constructor until a caller sets it.
        /// </summary>
        public bool DayTrade
        {
            get
            {
                return _DayTrade;
            }
            set
            {
                if (_DayTrade == value) return;
                _DayTrade = value;
                Notify("DayTrade");
            }
        }
        public string Exchange
        {
            get
            {
                return _Exchange;
            }
            set
            {
                if (_Exchange == value) return;
                _Exchange = value;
                Notify("Exchange");
            }
        }

        /// <summary>
        /// 0 after every constructor. The single-symbol constructor assigns it explicitly, and the
        /// others leave the default.
        /// </summary>
        public int nStrategyIndex
        {
            get
            {
                return _nStrategyIndex;
            }
            set
            {
                if (_nStrategyIndex == value) return;
                _nStrategyIndex = value;
                Notify("nStrategyIndex");
            }
        }

        public object dataobj
        {
            get
            {
                return _dataobj;
            }
            set
            {
                // Every constructor points this at the instance itself, and a caller may point it
                // elsewhere. No event is raised here, so a binding keeps the old reference until
                // it reads the property again.
                _dataobj = value;
            }
        }    

    }

}
