/*
 * Holds the quote and result values for one two-leg option row, and tells listeners when any of
 * them changes, through the standard INotifyPropertyChanged event. Each property follows the same
 * pattern: a private backing field plus a setter that returns early when the new value equals the
 * stored one, otherwise stores it and calls Notify with the property's name. Code that fills the
 * row therefore causes one event per real change. Code that binds to it gets an event only for
 * values that actually differ. Leg-specific data comes in pairs suffixed 1 and 2, while month and
 * call/put are kept once.
 */
using System.ComponentModel;

namespace TWOptionSpread
{
    /// <summary>
    /// 選擇權價差資訊類別
    /// </summary>
    public class OptionData : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by Notify with the changed property's name; stays null until some listener
        /// subscribes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            // With no subscribers the change is stored silently and nothing is raised.
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        /// <summary>
        /// 建構
        /// </summary>
        /// <param name="symbol1"></param>
        /// <param name="symbol2"></param>
        /// <param name="strikeprice1"></param>
        /// <param name="strikeprice2"></param>
        /// <param name="month"></param>
        /// <param name="cp"></param>
        public OptionData(string symbol1, string symbol2, string strikeprice1, string strikeprice2, string month = "", string cp = "")
        {
            // dataobj points back at the instance itself, so anything reading dataobj gets this
            // same row object unless it is later replaced.
            this._dataobj = this;

            // The constructor writes backing fields directly rather than going through the
            // setters, so constructing a row raises no PropertyChanged events.
            this._Symbol1 = symbol1;
            this._Symbol2 = symbol2;
            this._StrikePrice1 = strikeprice1;
            this._StrikePrice2 = strikeprice2;
            // Volumes and MaxQty start at zero explicitly, while prices, entry, profit, loss and
            // odds strings stay null until first assigned.
            this._Volume1 = 0;
            this._Volume2 = 0;
            this._MaxQty = 0;
            // month and cp default to empty strings, so a row built with only four arguments has
            // "" here, not null.
            this._Month1 = month;
            this._CallPut1 = cp;

        }


        private string _Month1;
        /// <summary>
        /// 月份1
        /// </summary>
        public string Month1
        {
            get { return _Month1; }
            // String == compares contents, so assigning an equal but separate string instance does
            // not fire an event.
            set { if (_Month1 == value) return; _Month1 = value; Notify("Month1"); }
        }

        private string _CallPut1;
        /// <summary>
        /// Call Put 1
        /// </summary>
        public string CallPut1
        {
            get { return _CallPut1; }
            set { if (_CallPut1 == value) return; _CallPut1 = value; Notify("CallPut1"); }
        }


        private string _Symbol1;
        /// <summary>
        /// 商品代碼1
        /// </summary>
        public string Symbol1
        {
            get { return _Symbol1; }
            set { if (_Symbol1 == value) return; _Symbol1 = value; Notify("Symbol1"); }
        }

        private string _Symbol2;
        /// <summary>
        /// 商品代碼2
        /// </summary>
        public string Symbol2
        {
            get { return _Symbol2; }
            set { if (_Symbol2 == value) return; _Symbol2 = value; Notify("Symbol2"); }
        }

        private string _StrikePrice1;
        /// <summary>
        /// 履約價1
        /// </summary>
        public string StrikePrice1
        {
            get { return _StrikePrice1; }
            set { if (_StrikePrice1 == value) return; _StrikePrice1 = value; Notify("StrikePrice1"); }
        }

        private string _StrikePrice2;
        /// <summary>
        /// 履約價2
        /// </summary>
        public string StrikePrice2
        {
            get { return _StrikePrice2; }
            set { if (_StrikePrice2 == value) return; _StrikePrice2 = value; Notify("StrikePrice2"); }
        }

        /// <summary>
        /// Prices are kept as strings exactly as assigned; nothing in this class parses or
        /// validates them.
        /// </summary>
        private string _Bid1;
        /// <summary>
        /// 撮合買進價
        /// </summary>
        public string Bid1
        {
            get { return _Bid1; }
            set { if (_Bid1 == value) return; _Bid1 = value; Notify("Bid1"); }
        }

        /// <summary>
        /// Color values are plain ints with no range check; zero is the initial value until a
        /// caller sets one.
        /// </summary>
        private int _ColorBid1;
        /// <summary>
        /// 委買價背景色
        /// </summary>
        public int ColorBid1
        {
            get { return _ColorBid1; }
            set { if (_ColorBid1 == value) return; _ColorBid1 = value; Notify("ColorBid1"); }
        }

        private string _Ask1;
        /// <summary>
        /// 撮合賣出價
        /// </summary>
        public string Ask1
        {
            get { return _Ask1; }
            set { if (_Ask1 == value) return; _Ask1 = value; Notify("Ask1"); }
        }

        private int _ColorAsk1;
        /// <summary>
        /// 委賣價背景色
        /// </summary>
        public int ColorAsk1
        {
            get { return _ColorAsk1; }
            set { if (_ColorAsk1 == value) return; _ColorAsk1 = value; Notify("ColorAsk1"); }
        }

        /// <summary>
        /// Int properties compare by value too, so repeatedly setting the same quantity produces a
        /// single notification at most.
        /// </summary>
        private int _Volume1;
        /// <summary>
        /// 數量1
        /// </summary>
        public int Volume1
        {
            get { return _Volume1; }
            set { if (_Volume1 == value) return; _Volume1 = value; Notify("Volume1"); }
        }

        private string _Bid2;
        /// <summary>
        /// 撮合買進價
        /// </summary>
        public string Bid2
        {
            get { return _Bid2; }
            set { if (_Bid2 == value) return; _Bid2 = value; Notify("Bid2"); }
        }

        private int _ColorBid2;
        /// <summary>
        /// 委買價背景色
        /// </summary>
        public int ColorBid2
        {
            get { return _ColorBid2; }
            set { if (_ColorBid2 == value) return; _ColorBid2 = value; Notify("ColorBid2"); }
        }

        private string _Ask2;
        /// <summary>
        /// 撮合賣出價
        /// </summary>
        public string Ask2
        {
            get { return _Ask2; }
            set { if (_Ask2 == value) return; _Ask2 = value; Notify("Ask2"); }
        }

        private int _ColorAsk2;
        /// <summary>
        /// 委賣價背景色
        /// </summary>
        public int ColorAsk2
        {
            get { return _ColorAsk2; }
            set { if (_ColorAsk2 == value) return; _ColorAsk2 = value; Notify("ColorAsk2"); }
        }

        private int _Volume2;
        /// <summary>
        /// 數量2
        /// </summary>
        public int Volume2
        {
            get { return _Volume2; }
            set { if (_Volume2 == value) return; _Volume2 = value; Notify("Volume2"); }
        }

        /// <summary>
        /// Starts at zero from the constructor and is only changed through this setter.
        /// </summary>
        private int _MaxQty;
        /// <summary>
        /// 最大口數
        /// </summary>
        public int MaxQty
        {
            get { return _MaxQty; }
            set { if (_MaxQty == value) return; _MaxQty = value; Notify("MaxQty"); }
        }

        /// <summary>
        /// Unlike most properties this one has no doc comment, but it follows the same compare,
        /// store, notify pattern.
        /// </summary>
        private string _AppearancePrice;
        public string AppearancePrice
        {
            get { return _AppearancePrice; }
            set { if (_AppearancePrice == value) return; _AppearancePrice = value; Notify("AppearancePrice"); }
        }

        private string _EntryPrice;
        /// <summary>
        /// 進場價
        /// </summary>
        public string EntryPrice
        {
            get { return _EntryPrice; }
            set { if (_EntryPrice == value) return; _EntryPrice = value; Notify("EntryPrice"); }
        }

        /// <summary>
        /// The only decimal field; it starts at 0 and, because decimal == compares numerically,
        /// setting 1.0 after 1.00 raises no event.
        /// </summary>
        private decimal _BalancePoint;
        /// <summary>
        /// 收支點
        /// </summary>
        public decimal BalancePoint
        {
            get { return _BalancePoint; }
            // The name passed to Notify must match the property name exactly, so renaming a
            // property means updating this string as well.
            set { if (_BalancePoint == value) return; _BalancePoint = value; Notify("BalancePoint"); }
        }

        private string _MaxProfit;
        /// <summary>
        /// 最大利潤
        /// </summary>
        public string MaxProfit
        {
            get { return _MaxProfit; }
            set { if (_MaxProfit == value) return; _MaxProfit = value; Notify("MaxProfit"); }
        }


        /// <summary>
        /// The color fields for profit, loss and odds pair with the string values above them, but
        /// each notifies on its own, without reference to the others.
        /// </summary>
        private int _ColorMaxProfit;
        public int ColorMaxProfit
        {
            get { return _ColorMaxProfit; }
            set { if (_ColorMaxProfit == value) return; _ColorMaxProfit = value; Notify("ColorMaxProfit"); }
        }

        private string _MaxLoss;
        /// <summary>
        /// 最大損失
        /// </summary>
        public string MaxLoss
        {
            get { return _MaxLoss; }
            set { if (_MaxLoss == value) return; _MaxLoss = value; Notify("MaxLoss"); }
        }

        private int _ColorMaxLoss;
        public int ColorMaxLoss
        {
            get { return _ColorMaxLoss; }
            set { if (_ColorMaxLoss == value) return; _ColorMaxLoss = value; Notify("ColorMaxLoss"); }
        }

        /// <summary>
        /// Stored as a string like the other result values, so any formatting is up to whoever
        /// assigns it.
        /// </summary>
        private string _Odds;
        /// <summary>
        /// 勝率
        /// </summary>
        public string Odds
        {
            get { return _Odds; }
            set { if (_Odds == value) return; _Odds = value; Notify("Odds"); }
        }

        private int _ColorOdds;
        public int ColorOdds
        {
            get { return _ColorOdds; }
            set { if (_ColorOdds == value) return; _ColorOdds = value; Notify("ColorOdds"); }
        }



        /// <summary>
        /// Set to the row itself in the constructor and exposed as a plain object.
        /// </summary>
        private object _dataobj;
        public object dataobj
        {
            get { return _dataobj; }
            // This setter has no equality check and calls no Notify, so replacing dataobj is
            // invisible to PropertyChanged listeners.
            set { _dataobj = value; }
        }




    }
}
