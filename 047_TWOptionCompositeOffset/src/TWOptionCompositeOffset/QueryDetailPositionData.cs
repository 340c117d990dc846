/*
 * Holds one row of a position grid for WPF data binding: either a single contract or a two-leg
 * combination (bIsOPT2), whose per-leg values live in fields ending in 1 and 2. Raw values go
 * through setters that ignore unchanged input and raise PropertyChanged for themselves and for the
 * display properties that depend on them, so bound cells re-read. Init reads nSide, nQty,
 * decAvgPrice, bIsOPT2 and bOpt2SingleMode, so those must be set before it runs. It splits the
 * quantity into long or short sums, sets colour codes and refreshes the quantity columns that fit
 * the mode. Price cells are formatted by Util.ConvertToDisplay2, using a decimal count from
 * GetDecimal, which reads the static tick-size table and price-column switch on UserControl1.
 */
namespace TWOptionCompositeOffset
{
    using I4Framework;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;
    using TCoreAPI;

    /// <summary>
    /// The combined display getters (symbol, name, month, CP, strike, price, trade time, average
    /// price) return the unsuffixed field when bIsOPT2 is false. When it is true they return leg 1
    /// and leg 2 joined by a newline, so one cell shows two lines.
    /// </summary>
    public class QueryDetailPositionData : INotifyPropertyChanged
    {
        private bool _bBtnChecked;
        private bool _bBtnEnable;
        private string _strAccount;
        private string _strAccountName;
        private string _strBrokerID;
        private string _strBrokerName;
        private string _strSymbolID;
        private string _strSymbolID1;
        private string _strSymbolID2;
        private string _strSymbolName;
        private string _strSymbolName1;
        private string _strSymbolName2;
        /// <summary>
        /// Long and short position sizes shown in the sum columns. Init fills one of them from nQty
        /// in single-contract mode; in two-leg mode the leg columns show Math.Abs(_nQty) instead.
        /// </summary>
        private int _nSumLongQty;
        private int _nSumShortQty;
        /// <summary>
        /// Signed quantity. Init turns a positive short quantity negative, so after Init the sign
        /// tells long from short.
        /// </summary>
        private int _nQty;
        private decimal _decLongAvgPrice;
        private decimal _decShortAvgPrice;
        private decimal _decAvgPrice;
        /// <summary>
        /// Average prices per leg. A value equal to long.MinValue (-9223372036854775808) is
        /// formatted as an empty string, and every formatting getter checks for it before dividing
        /// or casting.
        /// </summary>
        private decimal _decMatchAvgPrice1;
        private decimal _decMatchAvgPrice2;
        private long _lTradePrice;
        private long _lTradePrice1;
        private long _lTradePrice2;
        private long _lRefPrice;
        private long _lRefPrice1;
        private long _lRefPrice2;
        private long _lSetPrice;
        private long _lSetPrice1;
        private long _lSetPrice2;
        private string _strPrice;
        private string _strPrice1;
        private string _strPrice2;
        private string _strCurrencyToSystem;
        private string _strCurrency;
        private string _strType;
        private string _strExchange;
        private string _strMonth;
        private string _strMonth1;
        private string _strMonth2;
        private string _strCP;
        private string _strCP1;
        private string _strCP2;
        private string _strStrikePrice;
        private string _strStrikePrice1;
        private string _strStrikePrice2;
        private string _strTradeTime;
        private string _strTradeTime1;
        private string _strTradeTime2;
        /// <summary>
        /// In Init, 1 routes the quantity to the long sum and any other value to the short sum. The
        /// leg visibility and leg sum getters test 1 for the long column and 2 for the short
        /// column.
        /// </summary>
        private int _nSide;
        private int _nSide1;
        private int _nSide2;
        private decimal _decProfit;
        /// <summary>
        /// Colour codes: -1 from the constructor until Init replaces it with 0, 1 or 2 based on the
        /// sign of nQty.
        /// </summary>
        private int _nColorQty;
        private int _nColorProfit;
        /// <summary>
        /// Two-leg flag. Its setter raises no notification, so it should be set before the row is
        /// bound or before Init raises the refresh events.
        /// </summary>
        private bool _bIsOPT2;
        /// <summary>
        /// When true alongside bIsOPT2, the row uses the single-contract sum columns and visibility
        /// rules instead of the per-leg ones.
        /// </summary>
        private bool _bOpt2SingleMode;
        private string _strOrderID;
        private string _strOrderID2;
        private string _strMatchedID;
        private string _strMatchedID2;
        private string _strSplitID;
        private string _strSplitID2;
        private string _strTransactDate;
        private string _strSide;
        /// <summary>
        /// Decimal count that GetDecimal returns when the symbol's tick list has exactly one entry;
        /// Init resets it to 0.
        /// </summary>
        public int nDigitLength;
        public string strAccMask;
        private object _dataobj;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached; otherwise the call
        /// does nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propName));
            }
        }

        public QueryDetailPositionData()
        {
            // Leg symbols start as empty strings rather than null, so strShowSymbolID and the
            // formatting calls receive strings before the legs are filled.
            this._strSymbolID1 = "";
            this._strSymbolID2 = "";
            // -1 marks a row whose colours Init has not assigned yet.
            this._nColorQty = -1;
            this._nColorProfit = -1;
            this._bIsOPT2 = false;
        }

        /// <summary>
        /// Always reads as an empty string; assigned values are discarded.
        /// </summary>
        public string RowTitle
        {
            get
            {
                return "";
            }
            set
            {
            }
        }

        public bool bBtnCheck
        {
            get
            {
                return this._bBtnChecked;
            }
            set
            {
                // Skipping equal values keeps bindings from receiving redundant change events. The
                // same guard appears in most setters below.
                if (this._bBtnChecked != value)
                {
                    this._bBtnChecked = value;
                    this.Notify("bBtnCheck");
                }
            }
        }

        public bool bBtnEnable
        {
            get
            {
                return this._bBtnEnable;
            }
            set
            {
                if (this._bBtnEnable != value)
                {
                    this._bBtnEnable = value;
                    this.Notify("bBtnEnable");
                }
            }
        }

        public decimal decAvgPrice
        {
            get
            {
                return this._decAvgPrice;
            }
            set
            {
                if (this._decAvgPrice != value)
                {
                    this._decAvgPrice = value;
                    // Besides its own name, this raises the derived average-price and sum-column
                    // names so cells built from it re-read their text.
                    this.Notify("decAvgPrice");
                    this.Notify("strShowAvgPrice");
                    this.Notify("strShowSumLongQty");
                    this.Notify("strShowSumShortQty");
                }
            }
        }

        public decimal decLongAvgPrice
        {
            get
            {
                return this._decLongAvgPrice;
            }
            set
            {
                if (this._decLongAvgPrice != value)
                {
                    this._decLongAvgPrice = value;
                    this.Notify("decLongAvgPrice");
                    this.Notify("strShowSumLongQty");
                }
            }
        }

        public decimal decMatchAvgPrice1
        {
            get
            {
                return this._decMatchAvgPrice1;
            }
            set
            {
                if (this._decMatchAvgPrice1 != value)
                {
                    this._decMatchAvgPrice1 = value;
                    // The leg-1 average feeds strShowAvgPrice and both leg-1 sum columns, so all
                    // three are refreshed together.
                    this.Notify("decMatchAvgPrice1");
                    this.Notify("strShowAvgPrice");
                    this.Notify("strShowSumLongQty1");
                    this.Notify("strShowSumShortQty1");
                }
            }
        }

        public decimal decMatchAvgPrice2
        {
            get
            {
                return this._decMatchAvgPrice2;
            }
            set
            {
                if (this._decMatchAvgPrice2 != value)
                {
                    this._decMatchAvgPrice2 = value;
                    // Same as leg 1, but for the leg-2 average and the leg-2 sum columns.
                    this.Notify("decMatchAvgPrice2");
                    this.Notify("strShowAvgPrice");
                    this.Notify("strShowSumLongQty2");
                    this.Notify("strShowSumShortQty2");
                }
            }
        }

        public decimal decProfit
        {
            get
            {
                return this._decProfit;
            }
            set
            {
                // Unlike most setters, this assigns and notifies even when the value is unchanged.
                this._decProfit = value;
                this.Notify("decProfit");
            }
        }

        public decimal decShortAvgPrice
        {
            get
            {
                return this._decShortAvgPrice;
            }
            set
            {
                if (this._decShortAvgPrice != value)
                {
                    this._decShortAvgPrice = value;
                    this.Notify("decShortAvgPrice");
                    this.Notify("strShowSumShortQty");
                }
            }
        }

        public object dataobj
        {
            get
            {
                return this._dataobj;
            }
            set
            {
                // Plain storage with no notification; Init points it at the row itself.
                this._dataobj = value;
            }
        }

        public int nColorProfit
        {
            get
            {
                return this._nColorProfit;
            }
            set
            {
                if (this._nColorProfit != value)
                {
                    this._nColorProfit = value;
                    this.Notify("nColorProfit");
                }
            }
        }

        public int nColorQty
        {
            get
            {
                return this._nColorQty;
            }
            set
            {
                if (this._nColorQty != value)
                {
                    this._nColorQty = value;
                    this.Notify("nColorQty");
                }
            }
        }

        public int nQty
        {
            get
            {
                return this._nQty;
            }
            set
            {
                if (this._nQty != value)
                {
                    this._nQty = value;
                    this.Notify("nQty");
                    // The leg sum columns display Math.Abs(_nQty), so a quantity change must
                    // refresh all four of them as well as strShowQty.
                    this.Notify("strShowQty");
                    this.Notify("strShowSumLongQty1");
                    this.Notify("strShowSumShortQty1");
                    this.Notify("strShowSumLongQty2");
                    this.Notify("strShowSumShortQty2");
                }
            }
        }

        public int nSide
        {
            get
            {
                return this._nSide;
            }
            set
            {
                if (this._nSide != value)
                {
                    this._nSide = value;
                    this.Notify("nSide");
                }
            }
        }

        public int nSide1
        {
            get
            {
                return this._nSide1;
            }
            set
            {
                if (this._nSide1 != value)
                {
                    this._nSide1 = value;
                    this.Notify("nSide1");
                }
            }
        }

        public int nSide2
        {
            get
            {
                return this._nSide2;
            }
            set
            {
                if (this._nSide2 != value)
                {
                    this._nSide2 = value;
                    this.Notify("nSide2");
                }
            }
        }

        public int nSumLongQty
        {
            get
            {
                return this._nSumLongQty;
            }
            set
            {
                if (this._nSumLongQty != value)
                {
                    this._nSumLongQty = value;
                    this.Notify("nSumLongQty");
                    // strShowSumLongQty and SumLongQtyVisibility both depend on this value, but
                    // only the text column is notified here.
                    this.Notify("strShowSumLongQty");
                }
            }
        }

        public int nSumShortQty
        {
            get
            {
                return this._nSumShortQty;
            }
            set
            {
                if (this._nSumShortQty != value)
                {
                    this._nSumShortQty = value;
                    this.Notify("nSumShortQty");
                    this.Notify("strShowSumShortQty");
                }
            }
        }

        public string strAccount
        {
            get
            {
                return this._strAccount;
            }
            set
            {
                if (this._strAccount != value)
                {
                    this._strAccount = value;
                    this.Notify("strAccount");
                    // strShowAccount is built from broker ID and account, so it is refreshed
                    // whenever either changes.
                    this.Notify("strShowAccount");
                }
            }
        }

        public string strAccountName
        {
            get
            {
                return this._strAccountName;
            }
            set
            {
                if (this._strAccountName != value)
                {
                    this._strAccountName = value;
                    this.Notify("strAccountName");
                    this.Notify("strShowAccount");
                }
            }
        }

        public string strBrokerID
        {
            get
            {
                return this._strBrokerID;
            }
            set
            {
                if (this._strBrokerID != value)
                {
                    this._strBrokerID = value;
                    this.Notify("strBrokerID");
                    this.Notify("strShowAccount");
                }
            }
        }

        public string strBrokerName
        {
            get
            {
                return this._strBrokerName;
            }
            set
            {
                if (this._strBrokerName != value)
                {
                    this._strBrokerName = value;
                    this.Notify("strBrokerName");
                    this.Notify("strShowAccount");
                }
            }
        }

        public string strCP
        {
            get
            {
                return this._strCP;
            }
            set
            {
                if (this._strCP != value)
                {
                    this._strCP = value;
                    this.Notify("strCP");
                }
            }
        }

        public string strCP1
        {
            get
            {
                return this._strCP1;
            }
            set
            {
                if (this._strCP1 != value)
                {
                    this._strCP1 = value;
                    this.Notify("strCP1");
                }
            }
        }

        public string strCP2
        {
            get
            {
                return this._strCP2;
            }
            set
            {
                if (this._strCP2 != value)
                {
                    this._strCP2 = value;
                    this.Notify("strCP2");
                }
            }
        }

        public string strCurrency
        {
            get
            {
                return this._strCurrency;
            }
            set
            {
                if (this._strCurrency != value)
                {
                    this._strCurrency = value;
                    this.Notify("strCurrency");
                }
            }
        }

        public string strCurrencyToSystem
        {
            get
            {
                return this._strCurrencyToSystem;
            }
            set
            {
                if (this._strCurrencyToSystem != value)
                {
                    this._strCurrencyToSystem = value;
                    this.Notify("strCurrencyToSystem");
                }
            }
        }

        public string strExchange
        {
            get
            {
                return this._strExchange;
            }
            set
            {
                if (this._strExchange != value)
                {
                    this._strExchange = value;
                    this.Notify("strExchange");
                }
            }
        }

        public bool bIsOPT2
        {
            get
            {
                return this._bIsOPT2;
            }
            set
            {
                // Stores without notifying, so no derived display property refreshes because of
                // this assignment alone.
                if (this._bIsOPT2 != value)
                {
                    this._bIsOPT2 = value;
                }
            }
        }

        public bool bOpt2SingleMode
        {
            get
            {
                return this._bOpt2SingleMode;
            }
            set
            {
                // Also silent; Init and the visibility getters read it at the time they run.
                if (this._bOpt2SingleMode != value)
                {
                    this._bOpt2SingleMode = value;
                }
            }
        }

        public string strMatchedID
        {
            get
            {
                return this._strMatchedID;
            }
            set
            {
                if (this._strMatchedID != value)
                {
                    this._strMatchedID = value;
                    this.Notify("strMatchedID");
                }
            }
        }

        public string strMatchedID2
        {
            get
            {
                return this._strMatchedID2;
            }
            set
            {
                if (this._strMatchedID2 != value)
                {
                    this._strMatchedID2 = value;
                    this.Notify("strMatchedID2");
                }
            }
        }

        public string strMonth
        {
            get
            {
                return this._strMonth;
            }
            set
            {
                if (this._strMonth != value)
                {
                    this._strMonth = value;
                    this.Notify("strMonth");
                }
            }
        }

        public string strMonth1
        {
            get
            {
                return this._strMonth1;
            }
            set
            {
                if (this._strMonth1 != value)
                {
                    this._strMonth1 = value;
                    this.Notify("strMonth1");
                }
            }
        }

        public string strMonth2
        {
            get
            {
                return this._strMonth2;
            }
            set
            {
                if (this._strMonth2 != value)
                {
                    this._strMonth2 = value;
                    this.Notify("strMonth2");
                }
            }
        }

        public string strOrderID
        {
            get
            {
                return this._strOrderID;
            }
            set
            {
                if (this._strOrderID != value)
                {
                    this._strOrderID = value;
                    this.Notify("strOrderID");
                }
            }
        }

        public string strOrderID2
        {
            get
            {
                return this._strOrderID2;
            }
            set
            {
                if (this._strOrderID2 != value)
                {
                    this._strOrderID2 = value;
                    this.Notify("strOrderID2");
                }
            }
        }

        public long lRefPrice
        {
            get
            {
                return this._lRefPrice;
            }
            set
            {
                if (this._lRefPrice != value)
                {
                    this._lRefPrice = value;
                    this.Notify("lRefPrice");
                }
            }
        }

        public long lRefPrice1
        {
            get
            {
                return this._lRefPrice1;
            }
            set
            {
                if (this._lRefPrice1 != value)
                {
                    this._lRefPrice1 = value;
                    this.Notify("lRefPrice1");
                }
            }
        }

        public long lRefPrice2
        {
            get
            {
                return this._lRefPrice2;
            }
            set
            {
                if (this._lRefPrice2 != value)
                {
                    this._lRefPrice2 = value;
                    this.Notify("lRefPrice2");
                }
            }
        }

        public long lSetPrice
        {
            get
            {
                return this._lSetPrice;
            }
            set
            {
                if (this._lSetPrice != value)
                {
                    this._lSetPrice = value;
                    this.Notify("lSetPrice");
                }
            }
        }

        public long lSetPrice1
        {
            get
            {
                return this._lSetPrice1;
            }
            set
            {
                if (this._lSetPrice1 != value)
                {
                    this._lSetPrice1 = value;
                    this.Notify("lSetPrice1");
                }
            }
        }

        public long lSetPrice2
        {
            get
            {
                return this._lSetPrice2;
            }
            set
            {
                if (this._lSetPrice2 != value)
                {
                    this._lSetPrice2 = value;
                    this.Notify("lSetPrice2");
                }
            }
        }

        public long lTradePrice
        {
            get
            {
                return this._lTradePrice;
            }
            set
            {
                if (this._lTradePrice != value)
                {
                    this._lTradePrice = value;
                    this.Notify("lTradePrice");
                }
            }
        }

        public long lTradePrice1
        {
            get
            {
                return this._lTradePrice1;
            }
            set
            {
                if (this._lTradePrice1 != value)
                {
                    this._lTradePrice1 = value;
                    this.Notify("lTradePrice1");
                }
            }
        }

        public long lTradePrice2
        {
            get
            {
                return this._lTradePrice2;
            }
            set
            {
                if (this._lTradePrice2 != value)
                {
                    this._lTradePrice2 = value;
                    this.Notify("lTradePrice2");
                }
            }
        }

        public System.Windows.Visibility SumLongQtyVisibility
        {
            get
            {
                // Visible only for a positive long sum in single-contract mode: a plain row, or a
                // two-leg row with bOpt2SingleMode. Otherwise Hidden, which keeps the cell's
                // layout space.
                if ((this.nSumLongQty > 0) && (!this.bIsOPT2 || this.bOpt2SingleMode))
                {
                    return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Hidden;
            }
            set
            {
                // The assigned value is ignored. Assigning anything only raises the change event
                // so the binding re-evaluates the getter; the other visibility setters work the
                // same way.
                this.Notify("SumLongQtyVisibility");
            }
        }

        public System.Windows.Visibility SumLongQtyVisibility1
        {
            get
            {
                // Shown only for a two-leg row outside single mode whose leg 1 is on side 1 and
                // whose long sum is non-zero. For example, bIsOPT2 true, bOpt2SingleMode false,
                // nSide1 1 and nSumLongQty 4 gives Visible.
                if ((this.bIsOPT2 && (this.bOpt2SingleMode == false)) && ((this._nSide1 == 1) && (this._nSumLongQty != 0)))
                {
                    return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Hidden;
            }
            set
            {
                this.Notify("SumLongQtyVisibility1");
            }
        }

        public System.Windows.Visibility SumLongQtyVisibility2
        {
            get
            {
                // Same rule as leg 1, but tested against nSide2.
                if ((this.bIsOPT2 && (this.bOpt2SingleMode == false)) && ((this._nSide2 == 1) && (this._nSumLongQty != 0)))
                {
                    return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Hidden;
            }
            set
            {
                this.Notify("SumLongQtyVisibility2");
            }
        }

        public System.Windows.Visibility SumQtyTextVisibility
        {
            get
            {
                if (this.bIsOPT2)
                {
                    return System.Windows.Visibility.Visible;
                }
                // Collapsed, unlike Hidden, gives up the layout space entirely, so the element
                // occupies nothing on plain rows.
                return System.Windows.Visibility.Collapsed;
            }
            set
            {
                this.Notify("SumQtyTextVisibility");
            }
        }

        public System.Windows.Visibility SumShortQtyVisibility
        {
            get
            {
                // Mirror of the long rule: a positive short sum in single-contract mode.
                if ((this.nSumShortQty > 0) && (!this.bIsOPT2 || this.bOpt2SingleMode))
                {
                    return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Hidden;
            }
            set
            {
                this.Notify("SumShortQtyVisibility");
            }
        }

        public System.Windows.Visibility SumShortQtyVisibility1
        {
            get
            {
                // A two-leg row outside single mode whose leg 1 is on side 2 and whose short sum
                // is non-zero.
                if ((this.bIsOPT2 && (this.bOpt2SingleMode == false)) && ((this._nSide1 == 2) && (this._nSumShortQty != 0)))
                {
                    return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Hidden;
            }
            set
            {
                this.Notify("SumShortQtyVisibility1");
            }
        }

        public System.Windows.Visibility SumShortQtyVisibility2
        {
            get
            {
                if ((this.bIsOPT2 && (this.bOpt2SingleMode == false)) && ((this._nSide2 == 2) && (this._nSumShortQty != 0)))
                {
                    return System.Windows.Visibility.Visible;
                }
                return System.Windows.Visibility.Hidden;
            }
            set
            {
                this.Notify("SumShortQtyVisibility2");
            }
        }

        /// <summary>
        /// The sum getters in this class read UserControl1.bShowPriceColumn, not this property.
        /// </summary>
        public bool showPriceColumn { get; set; }

        public string strPrice
        {
            get
            {
                return this._strPrice;
            }
            set
            {
                if (this._strPrice != value)
                {
                    this._strPrice = value;
                    // strShowPrice and the unsuffixed sum columns are refreshed along with the raw
                    // price.
                    this.Notify("strPrice");
                    this.Notify("strShowPrice");
                    this.Notify("strShowSumLongQty");
                    this.Notify("strShowSumShortQty");
                }
            }
        }

        public string strPrice1
        {
            get
            {
                return this._strPrice1;
            }
            set
            {
                if (this._strPrice1 != value)
                {
                    this._strPrice1 = value;
                    // The leg-1 price also refreshes strShowPrice and the leg-1 sum columns.
                    this.Notify("strPrice1");
                    this.Notify("strShowPrice");
                    this.Notify("strShowSumLongQty1");
                    this.Notify("strShowSumShortQty1");
                }
            }
        }

        public string strPrice2
        {
            get
            {
                return this._strPrice2;
            }
            set
            {
                if (this._strPrice2 != value)
                {
                    this._strPrice2 = value;
                    this.Notify("strPrice2");
                    this.Notify("strShowPrice");
                    this.Notify("strShowSumLongQty2");
                    this.Notify("strShowSumShortQty2");
                }
            }
        }

        public string strShowAccount
        {
            get
            {
                // Joins broker ID and account with a hyphen; for example, broker "B1" and account
                // "A1" give "B1-A1". Null parts become empty in string concatenation.
                return (this._strBrokerID + "-" + this._strAccount);
            }
            set
            {
            }
        }

        public string strShowAvgPrice
        {
            get
            {
                // nOffset stays 0 whenever the matching price is the long.MinValue sentinel. In
                // that case the display string is empty anyway, so the offset is never used.
                int nOffset = 0;
                if (this.bIsOPT2)
                {
                    string str2 = "";
                    // A two-leg row formats each leg with its own symbol and average price, then
                    // stacks them on two lines.
                    if (this._decMatchAvgPrice1 != -9223372036854775808M)
                    {
                        // The price is divided by 10000000000 before the tick lookup, and
                        // GetDecimal adds 1 to the digit count it finds.
                        nOffset = this.GetDecimal(this._decMatchAvgPrice1 / 10000000000, 1);
                    }
                    // The cast from decimal to long drops any fractional part and throws
                    // OverflowException if the value is outside the long range.
                    string str3 = (this._decMatchAvgPrice1 == -9223372036854775808M) ? "" : Util.ConvertToDisplay2(this.strSymbolID1, (long)this._decMatchAvgPrice1, true, nOffset);
                    if (this._decMatchAvgPrice2 != -9223372036854775808M)
                    {
                        nOffset = this.GetDecimal(this._decMatchAvgPrice2 / 10000000000, 1);
                    }
                    str2 = (this._decMatchAvgPrice2 == -9223372036854775808M) ? "" : Util.ConvertToDisplay2(this.strSymbolID2, (long)this._decMatchAvgPrice2, true, nOffset);
                    // If leg 1 is the sentinel and leg 2 is not, the result starts with a newline,
                    // which leaves the first line blank.
                    return (str3 + "\n" + str2);
                }
                if (this._decAvgPrice != -9223372036854775808M)
                {
                    nOffset = this.GetDecimal(this._decAvgPrice / 10000000000, 1);
                }
                // The single-contract path formats decAvgPrice against strSymbolID, using the same
                // sentinel and offset rules.
                return ((this._decAvgPrice == -9223372036854775808M) ? "" : Util.ConvertToDisplay2(this.strSymbolID, (long)this._decAvgPrice, true, nOffset));
            }
            set
            {
            }
        }

        public string strShowCP
        {
            get
            {
                if (this.bIsOPT2)
                {
                    // Two-leg rows show both legs' CP values on separate lines; the month, strike,
                    // symbol and name getters follow the same pattern.
                    return (this._strCP1 + "\n" + this._strCP2);
                }
                return this._strCP;
            }
            set
            {
            }
        }

        public string strShowMonth
        {
            get
            {
                if (this.bIsOPT2)
                {
                    return (this._strMonth1 + "\n" + this._strMonth2);
                }
                return this._strMonth;
            }
            set
            {
            }
        }

        public string strShowPrice
        {
            get
            {
                if (this.bIsOPT2)
                {
                    return (this._strPrice1 + "\n" + this._strPrice2);
                }
                return this._strPrice;
            }
            set
            {
            }
        }

        public string strShowQty
        {
            get
            {
                // Positive quantities get an explicit plus sign: 3 gives "+3", -3 gives "-3", and
                // 0 gives "0".
                if (this._nQty > 0)
                {
                    return ("+" + this._nQty.ToString());
                }
                return this._nQty.ToString();
            }
            set
            {
            }
        }

        public string strShowStrikePrice
        {
            get
            {
                if (this.bIsOPT2)
                {
                    return (this._strStrikePrice1 + "\n" + this._strStrikePrice2);
                }
                return this._strStrikePrice;
            }
            set
            {
            }
        }

        public string strShowSumLongQty
        {
            get
            {
                string str = "";
                // Text appears only for a positive long sum in single-contract mode; any other
                // case returns an empty string.
                if (this._nSumLongQty > 0)
                {
                    if (!this.bIsOPT2 || this.bOpt2SingleMode)
                    {
                        int nOffset = 0;
                        // The long column formats decLongAvgPrice, which Init copies from
                        // decAvgPrice when the side is 1.
                        if (this._decLongAvgPrice != -9223372036854775808M)
                        {
                            nOffset = this.GetDecimal(this._decLongAvgPrice / 10000000000, 1);
                        }
                        string str2 = (this._decLongAvgPrice == -9223372036854775808M) ? "" : Util.ConvertToDisplay2(this.strSymbolID, (long)this._decLongAvgPrice, true, nOffset);
                        // With the shared price-column switch on, the text is "quantity @ price",
                        // for example "5 @ " followed by the formatted price. If the price is the
                        // sentinel, the text ends with "@ " and nothing after it.
                        if (UserControl1.bShowPriceColumn)
                        {
                            return (this._nSumLongQty.ToString() + " @ " + str2.ToString());
                        }
                        return this._nSumLongQty.ToString();
                    }
                }
                return str;
            }
            set
            {
            }
        }

        public string strShowSumLongQty1
        {
            get
            {
                string str = "";
                // This getter does not check bIsOPT2. It fills whenever leg 1 is on side 1, and
                // SumLongQtyVisibility1 decides whether it is seen.
                if (this._nSide1 == 1)
                {
                    int nOffset = 0;
                    if (this._decMatchAvgPrice1 != -9223372036854775808M)
                    {
                        // The leg-1 average, divided as in strShowAvgPrice, picks the digit count.
                        nOffset = this.GetDecimal(this._decMatchAvgPrice1 / 10000000000, 1);
                    }
                    string str2 = (this._decMatchAvgPrice1 == -9223372036854775808M) ? "" : Util.ConvertToDisplay2(this.strSymbolID1, (long)this._decMatchAvgPrice1, true, nOffset);
                    if (UserControl1.bShowPriceColumn)
                    {
                        // The absolute value is used because Init may have made nQty negative. For
                        // example, nQty -2 shows "2 @ price" or just "2".
                        return (Math.Abs(this._nQty).ToString() + " @ " + str2.ToString());
                    }
                    return Math.Abs(this._nQty).ToString();
                }
                return str;
            }
            set
            {
            }
        }

        public string strShowSumLongQty2
        {
            get
            {
                string str = "";
                // Leg 2's long column, filled when nSide2 is 1; the quantity is the same absolute
                // nQty used for leg 1.
                if (this._nSide2 == 1)
                {
                    int nOffset = 0;
                    if (this._decMatchAvgPrice2 != -9223372036854775808M)
                    {
                        nOffset = this.GetDecimal(this._decMatchAvgPrice2 / 10000000000, 1);
                    }
                    string str2 = (this._decMatchAvgPrice2 == -9223372036854775808M) ? "" : Util.ConvertToDisplay2(this.strSymbolID2, (long)this._decMatchAvgPrice2, true, nOffset);
                    if (UserControl1.bShowPriceColumn)
                    {
                        return (Math.Abs(this._nQty).ToString() + " @ " + str2.ToString());
                    }
                    return Math.Abs(this._nQty).ToString();
                }
                return str;
            }
            set
            {
            }
        }

        public string strShowSumShortQty
        {
            get
            {
                string str = "";
                // Text appears only for a positive short sum in single-contract mode. The price
                // comes from decShortAvgPrice, which Init copies from decAvgPrice for non-long
                // sides.
                if (this._nSumShortQty > 0)
                {
                    if (!this.bIsOPT2 || this.bOpt2SingleMode)
                    {
                        int nOffset = 0;
                        if (this._decShortAvgPrice != -9223372036854775808M)
                        {
                            nOffset = this.GetDecimal(this._decShortAvgPrice / 10000000000, 1);
                        }
                        string str2 = (this._decShortAvgPrice == -9223372036854775808M) ? "" : Util.ConvertToDisplay2(this.strSymbolID, (long)this._decShortAvgPrice, true, nOffset);
                        // Same "quantity @ price" layout as the long column, controlled by the
                        // shared UserControl1 switch.
                        if (UserControl1.bShowPriceColumn)
                        {
                            return (this._nSumShortQty.ToString() + " @ " + str2.ToString());
                        }
                        return this._nSumShortQty.ToString();
                    }
                }
                return str;
            }
            set
            {
            }
        }

        public string strShowSumShortQty1
        {
            get
            {
                string str = "";
                // Filled when leg 1 is on side 2, using the leg-1 average and symbol.
                if (this._nSide1 == 2)
                {
                    int nOffset = 0;
                    if (this._decMatchAvgPrice1 != -9223372036854775808M)
                    {
                        nOffset = this.GetDecimal(this._decMatchAvgPrice1 / 10000000000, 1);
                    }
                    string str2 = (this._decMatchAvgPrice1 == -9223372036854775808M) ? "" : Util.ConvertToDisplay2(this.strSymbolID1, (long)this._decMatchAvgPrice1, true, nOffset);
                    if (UserControl1.bShowPriceColumn)
                    {
                        return (Math.Abs(this._nQty).ToString() + " @ " + str2.ToString());
                    }
                    return Math.Abs(this._nQty).ToString();
                }
                return str;
            }
            set
            {
            }
        }

        public string strShowSumShortQty2
        {
            get
            {
                string str = "";
                // Filled when leg 2 is on side 2, using the leg-2 average and symbol.
                if (this._nSide2 == 2)
                {
                    int nOffset = 0;
                    if (this._decMatchAvgPrice2 != -9223372036854775808M)
                    {
                        nOffset = this.GetDecimal(this._decMatchAvgPrice2 / 10000000000, 1);
                    }
                    string str2 = (this._decMatchAvgPrice2 == -9223372036854775808M) ? "" : Util.ConvertToDisplay2(this.strSymbolID2, (long)this._decMatchAvgPrice2, true, nOffset);
                    if (UserControl1.bShowPriceColumn)
                    {
                        return (Math.Abs(this._nQty).ToString() + " @ " + str2.ToString());
                    }
                    return Math.Abs(this._nQty).ToString();
                }
                return str;
            }
            set
            {
            }
        }

        public string strShowSymbolID
        {
            get
            {
                if (this.bIsOPT2)
                {
                    return (this._strSymbolID1 + "\n" + this._strSymbolID2);
                }
                return this._strSymbolID;
            }
            set
            {
            }
        }

        public string strShowSymbolName
        {
            get
            {
                if (this.bIsOPT2)
                {
                    return (this._strSymbolName1 + "\n" + this._strSymbolName2);
                }
                return this._strSymbolName;
            }
            set
            {
            }
        }

        public string strShowTradeTime
        {
            get
            {
                if (this.bIsOPT2)
                {
                    // Reads the public properties rather than the fields, with the same result
                    // because those getters return the fields directly.
                    return (this.strTradeTime1 + "\n" + this.strTradeTime2);
                }
                return this.strTradeTime;
            }
            set
            {
            }
        }

        public string strSide
        {
            get
            {
                return this._strSide;
            }
            set
            {
                // Stored without notification, and no derived property in this class reads it.
                if (this._strSide != value)
                {
                    this._strSide = value;
                }
            }
        }

        public string strSplitID
        {
            get
            {
                return this._strSplitID;
            }
            set
            {
                if (this._strSplitID != value)
                {
                    this._strSplitID = value;
                    this.Notify("strSplitID");
                }
            }
        }

        public string strSplitID2
        {
            get
            {
                return this._strSplitID2;
            }
            set
            {
                if (this._strSplitID2 != value)
                {
                    this._strSplitID2 = value;
                    this.Notify("strSplitID2");
                }
            }
        }

        public string strStrikePrice
        {
            get
            {
                return this._strStrikePrice;
            }
            set
            {
                if (this._strStrikePrice != value)
                {
                    this._strStrikePrice = value;
                    this.Notify("strStrikePrice");
                }
            }
        }

        public string strStrikePrice1
        {
            get
            {
                return this._strStrikePrice1;
            }
            set
            {
                if (this._strStrikePrice1 != value)
                {
                    this._strStrikePrice1 = value;
                    this.Notify("strStrikePrice1");
                }
            }
        }

        public string strStrikePrice2
        {
            get
            {
                return this._strStrikePrice2;
            }
            set
            {
                if (this._strStrikePrice2 != value)
                {
                    this._strStrikePrice2 = value;
                    this.Notify("strStrikePrice2");
                }
            }
        }

        public string strSymbolID
        {
            get
            {
                return this._strSymbolID;
            }
            set
            {
                if (this._strSymbolID != value)
                {
                    this._strSymbolID = value;
                    this.Notify("strSymbolID");
                    this.Notify("strShowSymbolID");
                }
            }
        }

        public string strSymbolID1
        {
            get
            {
                return this._strSymbolID1;
            }
            set
            {
                if (this._strSymbolID1 != value)
                {
                    this._strSymbolID1 = value;
                    this.Notify("strSymbolID1");
                    this.Notify("strShowSymbolID");
                }
            }
        }

        public string strSymbolID2
        {
            get
            {
                return this._strSymbolID2;
            }
            set
            {
                if (this._strSymbolID2 != value)
                {
                    this._strSymbolID2 = value;
                    this.Notify("strSymbolID2");
                    this.Notify("strShowSymbolID");
                }
            }
        }

        public string strSymbolName
        {
            get
            {
                return this._strSymbolName;
            }
            set
            {
                if (this._strSymbolName != value)
                {
                    this._strSymbolName = value;
                    this.Notify("strSymbolName");
                    this.Notify("strShowSymbolName");
                }
            }
        }

        public string strSymbolName1
        {
            get
            {
                return this._strSymbolName1;
            }
            set
            {
                if (this._strSymbolName1 != value)
                {
                    this._strSymbolName1 = value;
                    this.Notify("strSymbolName1");
                    this.Notify("strShowSymbolName");
                }
            }
        }

        public string strSymbolName2
        {
            get
            {
                return this._strSymbolName2;
            }
            set
            {
                if (this._strSymbolName2 != value)
                {
                    this._strSymbolName2 = value;
                    this.Notify("strSymbolName2");
                    this.Notify("strShowSymbolName");
                }
            }
        }

        public string strTradeTime
        {
            get
            {
                return this._strTradeTime;
            }
            set
            {
                if (this._strTradeTime != value)
                {
                    this._strTradeTime = value;
                    this.Notify("strTradeTime");
                    this.Notify("strShowTradeTime");
                }
            }
        }

        public string strTradeTime1
        {
            get
            {
                return this._strTradeTime1;
            }
            set
            {
                if (this._strTradeTime1 != value)
                {
                    this._strTradeTime1 = value;
                    this.Notify("strTradeTime1");
                    this.Notify("strShowTradeTime");
                }
            }
        }

        public string strTradeTime2
        {
            get
            {
                return this._strTradeTime2;
            }
            set
            {
                if (this._strTradeTime2 != value)
                {
                    this._strTradeTime2 = value;
                    this.Notify("strTradeTime2");
                    this.Notify("strShowTradeTime");
                }
            }
        }

        public string strTransactDate
        {
            get
            {
                return this._strTransactDate;
            }
            set
            {
                if (this._strTransactDate != value)
                {
                    this._strTransactDate = value;
                    this.Notify("strTransactDate");
                }
            }
        }

        public string strType
        {
            get
            {
                return this._strType;
            }
            set
            {
                if (this._strType != value)
                {
                    this._strType = value;
                    this.Notify("strType");
                }
            }
        }

        public void Init()
        {
            // The row references itself through dataobj.
            this._dataobj = this;
            this.nDigitLength = 0;
            // strType takes the string form of the resource looked up under this key, with "O" as
            // the second argument.
            this.strType = Func.GetResource("TWOptionCompositeOffset.k27", "O").ToString();
            // Only single-contract rows, or two-leg rows in single mode, are split into long and
            // short sums.
            if (!this.bIsOPT2 || this.bOpt2SingleMode)
            {
                // Side 1 is long. For example, nQty 5 gives nSumLongQty 5, and the long average
                // takes decAvgPrice.
                if (this.nSide == 1)
                {
                    this.nSumLongQty = this.nQty;
                    this.nColorQty = 2;
                    this.decLongAvgPrice = this.decAvgPrice;
                }
                else
                {
                    // Any other side is short. A positive quantity such as 3 is copied to
                    // nSumShortQty, and nQty becomes -3. If nQty is already zero or negative,
                    // nSumShortQty keeps its earlier value and nQty is left unchanged.
                    if (this.nQty > 0)
                    {
                        this.nSumShortQty = this.nQty;
                        this.nQty = 0 - this.nQty;
                    }
                    this.nColorQty = 1;
                    this.decShortAvgPrice = this.decAvgPrice;
                }
            }
            // The colour is decided again from the sign of nQty, replacing the value set in the
            // branch above: positive 0, negative 1, zero 2. For example, the short case with nQty
            // 3 ends with nQty -3 and colour 1.
            if (this.nQty > 0)
            {
                this.nColorQty = 0;
            }
            else if (this.nQty < 0)
            {
                this.nColorQty = 1;
            }
            else
            {
                this.nColorQty = 2;
            }
            // Only a non-zero quantity enables the button; a zero quantity leaves bBtnEnable
            // unchanged.
            if (this.nQty != 0)
            {
                this.bBtnEnable = true;
            }
            // Mode changes and the shared price-column switch raise no events of their own, so the
            // sum columns for the current mode are refreshed here explicitly.
            if (!this.bIsOPT2 || this.bOpt2SingleMode)
            {
                this.Notify("strShowSumLongQty");
                this.Notify("strShowSumShortQty");
            }
            else
            {
                this.Notify("strShowSumLongQty1");
                this.Notify("strShowSumShortQty1");
                this.Notify("strShowSumLongQty2");
                this.Notify("strShowSumShortQty2");
            }
        }

        /// <summary>
        /// Returns how many decimals to show for decPrice (already divided by 10000000000 by the
        /// callers), plus nOffset. With no usable tick data, the result is just nOffset.
        /// </summary>
        public int GetDecimal(decimal decPrice, int nOffset = 1)
        {
            int num = 0;
            // The lookup runs only when the shared table holds more than one symbol. With zero or
            // one entry, num stays 0 and the result is nOffset.
            if (UserControl1.dict_SymbolToTicksizeList.Count > 1)
            {
                string key = this.strSymbolID;
                // Two-leg rows always use leg 1's symbol as the key, including when the caller is
                // formatting leg 2's price.
                if (this.bIsOPT2)
                {
                    key = this.strSymbolID1;
                }
                if (UserControl1.dict_SymbolToTicksizeList.ContainsKey(key))
                {
                    List<Util.TickSize> list = UserControl1.dict_SymbolToTicksizeList[key];
                    // A single tick entry means a fixed precision, taken from nDigitLength rather
                    // than the entry itself.
                    if (list.Count == 1)
                    {
                        num = this.nDigitLength;
                    }
                    else
                    {
                        string str = "";
                        // The scan assumes the list is ordered by rising price. It takes the tick
                        // value of the first entry whose price exceeds decPrice, or the last entry
                        // if none does. An empty list leaves str empty.
                        for (int i = 0; i < list.Count; i++)
                        {
                            Util.TickSize size = list[i];
                            // For example, with entries (10, 0.01), (50, 0.05) and (1000, 0.5) and
                            // decPrice 30, the loop stops at 50 and takes "0.05".
                            if (size.price > decPrice)
                            {
                                str = size.value.ToString();
                                break;
                            }
                            str = size.value.ToString();
                        }
                        // The digit count is the number of characters after the dot. For "0.05",
                        // the length is 4 and the dot is at index 1, so 4 - 1 - 1 = 2, and the
                        // method returns 3 with the default offset. A string without a dot, or
                        // with a dot at index 0, gives 0.
                        if (str.IndexOf('.') > 0)
                        {
                            num = (str.Length - str.IndexOf('.')) - 1;
                        }
                        else
                        {
                            num = 0;
                        }
                    }
                }
            }
            // nOffset is added after the lookup, so every caller in this class, which passes 1,
            // gets one more digit than the tick table gives.
            return (num + nOffset);
        }
    }
}
