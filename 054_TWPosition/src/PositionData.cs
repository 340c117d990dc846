/*
 * Keeps one row of a position view as a bindable object: raw position, quote and contract values
 * go into private fields through change-notifying setters, and display text, colors, sort keys and
 * visibilities are recomputed from those fields each time they are read. A row is either a single
 * instrument or a two-leg option pair (bIsOPT2). A pair is shown either as one net value
 * (bOpt2SingleMode) or as two values, one per leg, separated by a newline. The caller fills the
 * fields, either directly or by passing a fresh instance to Update, and then calls Init. Init
 * detects the two-leg case, sets the type label and quantity color, and decides whether the row's
 * button is enabled. Price text comes from GetDecimal, which combines the shared tick-size table
 * in UserControl1 with the instrument's numerator. That digit count is then passed to
 * GetShowPrice, which formats the price through Util.ConvertToDisplay2.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using TCoreAPI;

namespace TWPosition
{
    /// <summary>
    /// Computed properties have no backing field. A view only re-reads them when a raw setter calls
    /// Notify with their name. Any new dependency between a raw field and a display getter
    /// therefore needs a matching Notify call in that field's setter, or the bound cell keeps
    /// showing stale text.
    /// </summary>
    public class PositionData : INotifyPropertyChanged
    {
        #region Property

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for one property name and does nothing when no handler is
        /// attached. The names are plain strings, so renaming a property also means renaming it in
        /// every Notify call that mentions it.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this
                    , new PropertyChangedEventArgs(propName));
            }
        }
        #endregion

        #region BindingData
        /// <summary>
        /// Written only at the end of Init, through the bBtnEnable property, so the view is told
        /// when the button state changes.
        /// </summary>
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
        /// Long and short totals. Init compares the short total and the short available amount by
        /// their absolute values, so either sign is accepted there.
        /// </summary>
        private int _nSumLongQty;
        private int _nSumShortQty;
        /// <summary>
        /// Net quantity. Its sign picks the quantity color in Init and decides whether strShowQty
        /// gets a leading plus sign.
        /// </summary>
        private int _nQty;
        /// <summary>
        /// Average prices are held as scaled numbers. Int64.MinValue marks "no price". The display
        /// getters divide the stored value by 10^10 to get the plain price used for the tick-size
        /// lookup in GetDecimal.
        /// </summary>
        private decimal _decLongAvgPrice;
        private decimal _decShortAvgPrice;
        private decimal _decAvgPrice;
        /// <summary>
        /// Per-leg average prices of a two-leg row. They feed strShowAvgPrice, the per-leg quantity
        /// labels and decSortAvgPrice.
        /// </summary>
        private decimal _decMatchAvgPrice1;
        private decimal _decMatchAvgPrice2;
        /// <summary>
        /// The long trade, reference and set prices are only stored and announced. None of the
        /// getters in this class reads them.
        /// </summary>
        private long _lTradePrice;
        private long _lTradePrice1;
        private long _lTradePrice2;
        private long _lRefPrice;
        private long _lRefPrice1;
        private long _lRefPrice2;
        private long _lSetPrice;
        private long _lSetPrice1;
        private long _lSetPrice2;
        /// <summary>
        /// Text prices for the single instrument and for each leg. strShowPrice and
        /// decSortTradePrice parse them as decimals, and text that does not parse counts as 0.
        /// </summary>
        private string _strPrice;
        private string _strPrice1;
        private string _strPrice2;
        /// <summary>
        /// Bid-side and ask-side quote texts. strShowRivalPrice picks between them by each leg's
        /// side.
        /// </summary>
        private string _strBuyPrice;
        private string _strBuyPrice1;
        private string _strBuyPrice2;
        private string _strSellPrice;
        private string _strSellPrice1;
        private string _strSellPrice2;
        private string _strBaseCurrency;
        private string _strCurrencyToSystem;
        private string _strCurrency;
        private string _strType;
        private string _strExchange;
        private string _strMonth;
        private string _strMonth1;
        private string _strMonth2;
        /// <summary>
        /// Call/put markers. The spread logic compares them with the literal values "P" and "C".
        /// </summary>
        private string _strCP;
        private string _strCP1;
        private string _strCP2;
        private string _strStrikePrice;
        private string _strStrikePrice1;
        private string _strStrikePrice2;
        private string _strTradeTime;
        private string _strTradeTime1;
        private string _strTradeTime2;
        private int _nLongAvailable;
        private int _nShortAvailable;
        /// <summary>
        /// Side codes, compared against the pmOrderSide Buy and Sell values cast to int. Any other
        /// value matches neither branch in the getters that use them.
        /// </summary>
        private int _nSide;
        private int _nSide1;
        private int _nSide2;
        private decimal _decProfit;
        private int _nColorQty;
        private int _nColorProfit;
        private int _Color_Trade;
        /// <summary>
        /// True for a two-leg option row. Init sets it from the symbol prefixes, and most display
        /// getters branch on it first.
        /// </summary>
        private bool _bIsOPT2 = false;
        /// <summary>
        /// Within a two-leg row, chooses net display (one combined value) over per-leg display (one
        /// line per leg).
        /// </summary>
        private bool _bOpt2SingleMode;
        /// <summary>
        /// When true, Init always leaves the button disabled, whatever the quantities are.
        /// </summary>
        private bool _bNamelessSymbol;
        /// <summary>
        /// Public field, so assigning it raises no change notification. Update copies it across.
        /// </summary>
        public int nDigitLength;

        /// <summary>
        /// Always reads as the empty string. The setter discards its value so that a two-way
        /// binding can still write to it.
        /// </summary>
        public string RowTitle { get { return ""; } set { } }
        public bool bNamelessSymbol
        {
            get { return _bNamelessSymbol; }
            // No notification is raised, because the value only matters when Init runs.
            set
            {
                if (_bNamelessSymbol == value)
                {
                    return;
                }
                _bNamelessSymbol = value;
            }
        }

        public bool bBtnEnable
        {
            get { return _bBtnEnable; }
            set
            {
                if (_bBtnEnable == value) return;
                _bBtnEnable = value;
                Notify("bBtnEnable");
            }
        }
        /// <summary>
        /// Also announces strShowAccount, whose getter joins the broker ID and this account.
        /// </summary>
        public string strAccount
        {
            get { return _strAccount; }
            set
            {
                if (_strAccount == value) return;
                _strAccount = value;
                Notify("strAccount");
                Notify("strShowAccount");
            }
        }
        public string strAccountName
        {
            get { return _strAccountName; }
            set
            {
                if (_strAccountName == value) return;
                _strAccountName = value;
                Notify("strAccountName");
                Notify("strShowAccount");
            }
        }
        public string strBrokerID
        {
            get { return _strBrokerID; }
            set
            {
                if (_strBrokerID == value) return;
                _strBrokerID = value;
                Notify("strBrokerID");
                Notify("strShowAccount");
            }
        }
        public string strBrokerName
        {
            get { return _strBrokerName; }
            set
            {
                if (_strBrokerName == value) return;
                _strBrokerName = value;
                Notify("strBrokerName");
                Notify("strShowAccount");
            }
        }
        public string strSymbolID
        {
            get { return _strSymbolID; }
            set
            {
                if (_strSymbolID == value) return;
                _strSymbolID = value;
                Notify("strSymbolID");
                Notify("strShowSymbolID");
            }
        }
        public string strSymbolID1
        {
            get { return _strSymbolID1; }
            set
            {
                if (_strSymbolID1 == value) return;
                _strSymbolID1 = value;
                Notify("strSymbolID1");
                Notify("strShowSymbolID");
            }
        }
        public string strSymbolID2
        {
            get { return _strSymbolID2; }
            set
            {
                if (_strSymbolID2 == value) return;
                _strSymbolID2 = value;
                Notify("strSymbolID2");
                Notify("strShowSymbolID");
            }
        }
        public string strSymbolName
        {
            get { return _strSymbolName; }
            set
            {
                if (_strSymbolName == value) return;
                _strSymbolName = value;
                Notify("strSymbolName");
                Notify("strShowSymbolName");
            }
        }
        public string strSymbolName1
        {
            get { return _strSymbolName1; }
            set
            {
                if (_strSymbolName1 == value) return;
                _strSymbolName1 = value;
                Notify("strSymbolName1");
                Notify("strShowSymbolName");
            }
        }
        public string strSymbolName2
        {
            get { return _strSymbolName2; }
            set
            {
                if (_strSymbolName2 == value) return;
                _strSymbolName2 = value;
                Notify("strSymbolName2");
                Notify("strShowSymbolName");
            }
        }
        /// <summary>
        /// Announces strShowSumLongQty and then runs RefreshVisibility. The visibility getters and
        /// strShowQty read this total, so they would otherwise stay stale after it changes.
        /// </summary>
        public int nSumLongQty
        {
            get { return _nSumLongQty; }
            set
            {
                if (_nSumLongQty == value) return;
                _nSumLongQty = value;
                Notify("nSumLongQty");
                Notify("strShowSumLongQty");
                this.RefreshVisibility();
            }
        }
        public int nSumShortQty
        {
            get { return _nSumShortQty; }
            set
            {
                if (_nSumShortQty == value) return;
                _nSumShortQty = value;
                Notify("nSumShortQty");
                Notify("strShowSumShortQty");
                this.RefreshVisibility();
            }
        }
        /// <summary>
        /// The net quantity appears in strShowQty and in every sum label's guard conditions, so all
        /// seven display names are announced here.
        /// </summary>
        public int nQty
        {
            get { return _nQty; }
            set
            {
                if (_nQty == value) return;
                _nQty = value;
                Notify("nQty");
                Notify("strShowQty");
                Notify("strShowSumLongQty");
                Notify("strShowSumShortQty");
                Notify("strShowSumLongQty1");
                Notify("strShowSumShortQty1");
                Notify("strShowSumLongQty2");
                Notify("strShowSumShortQty2");
            }
        }
        /// <summary>
        /// Each side code is announced together with strBuySell, which builds its text from all
        /// three side values.
        /// </summary>
        public int nSide
        {
            get { return _nSide; }
            set
            {
                if (_nSide == value) return;
                _nSide = value;
                Notify("nSide");
                Notify("strBuySell");
            }
        }
        public int nSide1
        {
            get { return _nSide1; }
            set
            {
                if (_nSide1 == value) return;
                _nSide1 = value;
                Notify("nSide1");
                Notify("strBuySell");
            }
        }
        public int nSide2
        {
            get { return _nSide2; }
            set
            {
                if (_nSide2 == value) return;
                _nSide2 = value;
                Notify("nSide2");
                Notify("strBuySell");
            }
        }
        /// <summary>
        /// Auto-property with no notification; no getter in this class reads it.
        /// </summary>
        public string spreadType { get; set; }
        public decimal decLongAvgPrice
        {
            get { return _decLongAvgPrice; }
            set
            {
                if (_decLongAvgPrice == value) return;
                _decLongAvgPrice = value;
                Notify("decLongAvgPrice");
            }
        }
        public decimal decShortAvgPrice
        {
            get { return _decShortAvgPrice; }
            set
            {
                if (_decShortAvgPrice == value) return;
                _decShortAvgPrice = value;
                Notify("decShortAvgPrice");
            }
        }
        /// <summary>
        /// Feeds the single-instrument branch of strShowAvgPrice. It also announces the six
        /// quantity labels so that every price-bearing cell refreshes at the same time.
        /// </summary>
        public decimal decAvgPrice
        {
            get { return _decAvgPrice; }
            set
            {
                if (_decAvgPrice == value) return;
                _decAvgPrice = value;
                Notify("decAvgPrice");
                Notify("strShowAvgPrice");
                Notify("strShowSumLongQty");
                Notify("strShowSumShortQty");
                Notify("strShowSumLongQty1");
                Notify("strShowSumShortQty1");
                Notify("strShowSumLongQty2");
                Notify("strShowSumShortQty2");
            }
        }
        /// <summary>
        /// Leg-one average price. It drives the first line of the two-leg average price, the
        /// leg-one quantity labels and decSortAvgPrice for two-leg rows.
        /// </summary>
        public decimal decMatchAvgPrice1
        {
            get { return _decMatchAvgPrice1; }
            set
            {
                if (_decMatchAvgPrice1 == value) return;
                _decMatchAvgPrice1 = value;
                Notify("decMatchAvgPrice1");
                Notify("strShowAvgPrice");
                Notify("strShowSumLongQty");
                Notify("strShowSumShortQty");
                Notify("strShowSumLongQty1");
                Notify("strShowSumShortQty1");
                Notify("strShowSumLongQty2");
                Notify("strShowSumShortQty2");
            }
        }
        public decimal decMatchAvgPrice2
        {
            get { return _decMatchAvgPrice2; }
            set
            {
                if (_decMatchAvgPrice2 == value) return;
                _decMatchAvgPrice2 = value;
                Notify("decMatchAvgPrice2");
                Notify("strShowAvgPrice");
                Notify("strShowSumLongQty");
                Notify("strShowSumShortQty");
                Notify("strShowSumLongQty1");
                Notify("strShowSumShortQty1");
                Notify("strShowSumLongQty2");
                Notify("strShowSumShortQty2");
            }
        }
        public long lTradePrice
        {
            get { return _lTradePrice; }
            set
            {
                if (_lTradePrice == value) return;
                _lTradePrice = value;
                Notify("lTradePrice");
            }
        }
        public long lTradePrice1
        {
            get { return _lTradePrice1; }
            set
            {
                if (_lTradePrice1 == value) return;
                _lTradePrice1 = value;
                Notify("lTradePrice1");
            }
        }
        public long lTradePrice2
        {
            get { return _lTradePrice2; }
            set
            {
                if (_lTradePrice2 == value) return;
                _lTradePrice2 = value;
                Notify("lTradePrice2");
            }
        }
        public long lRefPrice
        {
            get { return _lRefPrice; }
            set
            {
                if (_lRefPrice == value) return;
                _lRefPrice = value;
                Notify("lRefPrice");
            }
        }
        public long lRefPrice1
        {
            get { return _lRefPrice1; }
            set
            {
                if (_lRefPrice1 == value) return;
                _lRefPrice1 = value;
                Notify("lRefPrice1");
            }
        }
        public long lRefPrice2
        {
            get { return _lRefPrice2; }
            set
            {
                if (_lRefPrice2 == value) return;
                _lRefPrice2 = value;
                Notify("lRefPrice2");
            }
        }
        public long lSetPrice
        {
            get { return _lSetPrice; }
            set
            {
                if (_lSetPrice == value) return;
                _lSetPrice = value;
                Notify("lSetPrice");
            }
        }
        public long lSetPrice1
        {
            get { return _lSetPrice1; }
            set
            {
                if (_lSetPrice1 == value) return;
                _lSetPrice1 = value;
                Notify("lSetPrice1");
            }
        }
        public long lSetPrice2
        {
            get { return _lSetPrice2; }
            set
            {
                if (_lSetPrice2 == value) return;
                _lSetPrice2 = value;
                Notify("lSetPrice2");
            }
        }
        /// <summary>
        /// Each price text announces strShowPrice, which combines or stacks the three price fields
        /// depending on the row mode.
        /// </summary>
        public string strPrice
        {
            get { return _strPrice; }
            set
            {
                if (_strPrice == value) return;
                _strPrice = value;
                Notify("strPrice");
                Notify("strShowPrice");
            }
        }
        public string strPrice1
        {
            get { return _strPrice1; }
            set
            {
                if (_strPrice1 == value) return;
                _strPrice1 = value;
                Notify("strPrice1");
                Notify("strShowPrice");
            }
        }
        public string strPrice2
        {
            get { return _strPrice2; }
            set
            {
                if (_strPrice2 == value) return;
                _strPrice2 = value;
                Notify("strPrice2");
                Notify("strShowPrice");
            }
        }
        /// <summary>
        /// Each bid or ask text announces strShowRivalPrice, which picks from all six quote fields.
        /// </summary>
        public string strBuyPrice
        {
            get { return _strBuyPrice; }
            set
            {
                if (_strBuyPrice == value) return;
                _strBuyPrice = value;
                Notify("strBuyPrice");
                Notify("strShowRivalPrice");
            }
        }
        public string strBuyPrice1
        {
            get { return _strBuyPrice1; }
            set
            {
                if (_strBuyPrice1 == value) return;
                _strBuyPrice1 = value;
                Notify("strBuyPrice1");
                Notify("strShowRivalPrice");
            }
        }
        public string strBuyPrice2
        {
            get { return _strBuyPrice2; }
            set
            {
                if (_strBuyPrice2 == value) return;
                _strBuyPrice2 = value;
                Notify("strBuyPrice2");
                Notify("strShowRivalPrice");
            }
        }
        public string strSellPrice
        {
            get { return _strSellPrice; }
            set
            {
                if (_strSellPrice == value) return;
                _strSellPrice = value;
                Notify("strSellPrice");
                Notify("strShowRivalPrice");
            }
        }
        public string strSellPrice1
        {
            get { return _strSellPrice1; }
            set
            {
                if (_strSellPrice1 == value) return;
                _strSellPrice1 = value;
                Notify("strSellPrice1");
                Notify("strShowRivalPrice");
            }
        }
        public string strSellPrice2
        {
            get { return _strSellPrice2; }
            set
            {
                if (_strSellPrice2 == value) return;
                _strSellPrice2 = value;
                Notify("strSellPrice2");
                Notify("strShowRivalPrice");
            }
        }
        /// <summary>
        /// Base currency for strCurrencyRate. The setter announces strCurrency and strCurrencyRate,
        /// the two currency texts that depend on it.
        /// </summary>
        public string strBaseCurrency
        {
            get { return _strBaseCurrency; }
            set
            {
                if (_strBaseCurrency == value) return;
                _strBaseCurrency = value;
                Notify("strCurrency");
                Notify("strCurrencyRate");
            }
        }
        public string strCurrencyToSystem
        {
            get { return _strCurrencyToSystem; }
            set
            {
                if (_strCurrencyToSystem == value) return;
                _strCurrencyToSystem = value;
                Notify("strCurrencyToSystem");
            }
        }
        public string strCurrency
        {
            get { return _strCurrency; }
            set
            {
                if (_strCurrency == value) return;
                _strCurrency = value;
                Notify("strCurrency");
                Notify("strCurrencyRate");
            }
        }
        /// <summary>
        /// Builds the currency text, optionally followed by the exchange rate into the base
        /// currency. It returns "" when there is no currency and the bare currency when there is no
        /// base currency. Otherwise it looks up the rate and appends it in parentheses, for example
        /// "USD(30)".
        /// </summary>
        public string strCurrencyRate
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_strCurrency))
                {
                    return "";
                }

                if (string.IsNullOrWhiteSpace(_strBaseCurrency))
                {
                    return _strCurrency;
                }
                // The lookup key is the currency and the base currency joined by a slash, for
                // example "USD/TWD".
                var exchangeRate = TCoreAPI.Util.GetCurrencyExchangeRate(_strCurrency + "/" + strBaseCurrency);
                // A rate text of "0" means no rate is available, so only the currency code is
                // shown.
                if (exchangeRate == "0")
                {
                    return _strCurrency;
                }

                // Trailing zeros are removed first and then a dangling dot. For example, "30.000"
                // becomes "30." and then "30", and "31.250" becomes "31.25".
                exchangeRate = exchangeRate.TrimEnd('0');
                exchangeRate = exchangeRate.TrimEnd('.');
                return _strCurrency + "(" + exchangeRate + ")";

            }
        }

        /// <summary>
        /// Init assigns this from a resource: one label for options and another for futures.
        /// </summary>
        public string strType
        {
            get { return _strType; }
            set
            {
                if (_strType == value) return;
                _strType = value;
                Notify("strType");
            }
        }
        public string strExchange
        {
            get { return _strExchange; }
            set
            {
                if (_strExchange == value) return;
                _strExchange = value;
                Notify("strExchange");
            }
        }
        /// <summary>
        /// For a two-leg net row whose legs differ in side, call/put and month, strShowPrice and
        /// strShowRivalPrice parse both month texts with decimal.Parse and compare them. Text that
        /// cannot be parsed makes those getters throw a FormatException.
        /// </summary>
        public string strMonth
        {
            get { return _strMonth; }
            set
            {
                if (_strMonth == value) return;
                _strMonth = value;
                Notify("strMonth");
            }
        }
        public string strMonth1
        {
            get { return _strMonth1; }
            set
            {
                if (_strMonth1 == value) return;
                _strMonth1 = value;
                Notify("strMonth1");
            }
        }
        public string strMonth2
        {
            get { return _strMonth2; }
            set
            {
                if (_strMonth2 == value) return;
                _strMonth2 = value;
                Notify("strMonth2");
            }
        }
        public string strCP
        {
            get { return _strCP; }
            set
            {
                if (_strCP == value) return;
                _strCP = value;
                Notify("strCP");
            }
        }
        public string strCP1
        {
            get { return _strCP1; }
            set
            {
                if (_strCP1 == value) return;
                _strCP1 = value;
                Notify("strCP1");
            }
        }
        public string strCP2
        {
            get { return _strCP2; }
            set
            {
                if (_strCP2 == value) return;
                _strCP2 = value;
                Notify("strCP2");
            }
        }
        /// <summary>
        /// When the legs share a call/put marker and a month, the spread getters parse both strike
        /// texts with decimal.Parse. Such rows therefore need numeric strike text.
        /// </summary>
        public string strStrikePrice
        {
            get { return _strStrikePrice; }
            set
            {
                if (_strStrikePrice == value) return;
                _strStrikePrice = value;
                Notify("strStrikePrice");
            }
        }
        public string strStrikePrice1
        {
            get { return _strStrikePrice1; }
            set
            {
                if (_strStrikePrice1 == value) return;
                _strStrikePrice1 = value;
                Notify("strStrikePrice1");
            }
        }
        public string strStrikePrice2
        {
            get { return _strStrikePrice2; }
            set
            {
                if (_strStrikePrice2 == value) return;
                _strStrikePrice2 = value;
                Notify("strStrikePrice2");
            }
        }
        /// <summary>
        /// Each trade time announces strShowTradeTime, which only returns the single-instrument
        /// time.
        /// </summary>
        public string strTradeTime
        {
            get { return _strTradeTime; }
            set
            {
                if (_strTradeTime == value) return;
                _strTradeTime = value;
                Notify("strTradeTime");
                Notify("strShowTradeTime");
            }
        }
        public string strTradeTime1
        {
            get { return _strTradeTime1; }
            set
            {
                if (_strTradeTime1 == value) return;
                _strTradeTime1 = value;
                Notify("strTradeTime1");
                Notify("strShowTradeTime");
            }
        }
        public string strTradeTime2
        {
            get { return _strTradeTime2; }
            set
            {
                if (_strTradeTime2 == value) return;
                _strTradeTime2 = value;
                Notify("strTradeTime2");
                Notify("strShowTradeTime");
            }
        }
        /// <summary>
        /// Raises no notification. Init sets it after the symbol fields are filled, and the display
        /// getters only pick it up the next time they are read.
        /// </summary>
        public bool bIsOPT2
        {
            get { return _bIsOPT2; }
            set
            {
                if (_bIsOPT2 == value) return;
                _bIsOPT2 = value;
            }
        }
        /// <summary>
        /// Raises no notification. Update copies it before any other field so that the getters
        /// triggered by later notifications already see the new mode.
        /// </summary>
        public bool bOpt2SingleMode
        {
            get { return _bOpt2SingleMode; }
            set
            {
                if (_bOpt2SingleMode == value) return;
                _bOpt2SingleMode = value;
            }
        }
        /// <summary>
        /// Single instruments and net two-leg rows show the net quantity, with a "+" before
        /// positive values (5 becomes "+5", while -3 and 0 stay as they are). Per-leg rows show the
        /// positive total twice around a slash, one number per leg: a long total of 3 gives "3/3".
        /// If neither total is positive, per-leg rows fall back to the signed net quantity.
        /// </summary>
        public string strShowQty
        {
            get
            {
                if (bIsOPT2)
                {
                    if (bOpt2SingleMode)
                    {
                        if (_nQty > 0)
                        {
                            return "+" + ((int)_nQty).ToString();
                        }
                        else
                        {
                            return ((int)_nQty).ToString();
                        }
                    }
                    else
                    {
                        if (nSumLongQty > 0)
                        {
                            return ((int)nSumLongQty).ToString() + "/" + ((int)nSumLongQty).ToString();
                        }
                        else if (nSumShortQty > 0)
                        {
                            return ((int)nSumShortQty).ToString() + "/" + ((int)nSumShortQty).ToString();
                        }
                        else if ((int)_nQty > 0)
                        {
                            return "+" + ((int)_nQty).ToString();
                        }
                        else
                        {
                            return ((int)_nQty).ToString();
                        }
                    }
                }
                else
                {
                    if (_nQty > 0)
                    {
                        return "+" + ((int)_nQty).ToString();
                    }
                    else
                    {
                        return ((int)_nQty).ToString();
                    }
                }
            }
            // The setter discards its value; the text is always derived from the quantities.
            set { }
        }
        public int nLongAvailable
        {
            get { return _nLongAvailable; }
            set
            {
                if (_nLongAvailable == value) return;
                _nLongAvailable = value;
                Notify("nLongAvailable");
            }
        }
        public int nShortAvailable
        {
            get { return _nShortAvailable; }
            set
            {
                if (_nShortAvailable == value) return;
                _nShortAvailable = value;
                Notify("nShortAvailable");
            }
        }
        /// <summary>
        /// Joins broker ID and account with a hyphen: broker "B1" and account "123" give "B1-123".
        /// </summary>
        public string strShowAccount
        {
            get
            {
                return _strBrokerID + "-" + _strAccount;
            }
            set { }
        }
        /// <summary>
        /// Long total followed by "@" and the formatted long average price, for single instruments
        /// and net two-leg rows only. Per-leg rows get "". A missing price (Int64.MinValue) leaves
        /// only "qty@".
        /// </summary>
        public string strShowSumLongQty
        {
            get
            {
                string strShowSumLongQty = "";
                if (!bIsOPT2 || bOpt2SingleMode)
                {
                    int decimalOffset = 0;
                    if (decLongAvgPrice != Int64.MinValue)
                    {
                        // The stored price is divided by 10^10 for the tick-band lookup:
                        // 185000000000 gives 18.5. The offset of 3 is added to the tick's decimal
                        // places before the numerator digits are subtracted.
                        decimalOffset = GetDecimal(strSymbolID, decLongAvgPrice / 10000000000, 3);
                    }
                    string strAvgPrice = decLongAvgPrice == Int64.MinValue ? "" : GetShowPrice(strSymbolID, decLongAvgPrice, decimalOffset);
                    strShowSumLongQty = _nSumLongQty.ToString() + "@" + strAvgPrice;
                }
                return strShowSumLongQty;
            }
        }
        /// <summary>
        /// Same layout as the long label, built from the short total and the short average price.
        /// </summary>
        public string strShowSumShortQty
        {
            get
            {
                string strShowSumShortQty = "";
                if (!bIsOPT2 || bOpt2SingleMode)
                {
                    int decimalOffset = 0;
                    if (decShortAvgPrice != Int64.MinValue)
                    {
                        decimalOffset = GetDecimal(strSymbolID, decShortAvgPrice / 10000000000, 3);
                    }
                    string strAvgPrice = decShortAvgPrice == Int64.MinValue ? "" : GetShowPrice(strSymbolID, decShortAvgPrice, decimalOffset);
                    strShowSumShortQty = _nSumShortQty.ToString() + "@" + strAvgPrice;
                }
                return strShowSumShortQty;
            }
        }
        /// <summary>
        /// Leg-one label, used only when leg one is a buy and has a symbol. Net rows show the long
        /// total. Per-leg rows show whichever total is positive, long first. If neither is positive
        /// the label stays "" and its visibility getter hides it.
        /// </summary>
        public string strShowSumLongQty1
        {
            get
            {
                string strShowSumLongQty = "";
                if (_nSide1 == (int)pmOrderSide.Buy && !string.IsNullOrEmpty(strSymbolID1))
                {
                    int decimalOffset = 0;
                    if (_decMatchAvgPrice1 != Int64.MinValue)
                    {
                        decimalOffset = GetDecimal(strSymbolID1, _decMatchAvgPrice1 / 10000000000, 3);
                    }
                    string strAvgPrice = decMatchAvgPrice1 == Int64.MinValue ? "" : GetShowPrice(strSymbolID1, decMatchAvgPrice1, decimalOffset);
                    if (bOpt2SingleMode)
                    {
                        strShowSumLongQty = _nSumLongQty.ToString() + " @ " + strAvgPrice.ToString();
                    }
                    else if (_nSumLongQty > 0)
                    {
                        strShowSumLongQty = _nSumLongQty.ToString() + " @ " + strAvgPrice.ToString();
                    }
                    else if (_nSumShortQty > 0)
                    {
                        strShowSumLongQty = _nSumShortQty.ToString() + " @ " + strAvgPrice.ToString();
                    }
                }
                return strShowSumLongQty;
            }
        }
        /// <summary>
        /// Leg-two buy label, built the same way as the leg-one label but from the leg-two side and
        /// the leg-two average price.
        /// </summary>
        public string strShowSumLongQty2
        {
            get
            {
                string strShowSumLongQty = "";
                if (_nSide2 == (int)pmOrderSide.Buy && !string.IsNullOrEmpty(strSymbolID2))
                {
                    int decimalOffset = 0;
                    if (_decMatchAvgPrice2 != Int64.MinValue)
                    {
                        decimalOffset = GetDecimal(strSymbolID2, _decMatchAvgPrice2 / 10000000000, 3);
                    }
                    string strAvgPrice = decMatchAvgPrice2 == Int64.MinValue ? "" : GetShowPrice(strSymbolID1, decMatchAvgPrice2, decimalOffset);
                    // Assigns the long total up front, so if neither total is positive the label
                    // keeps this text rather than becoming "".
                    strShowSumLongQty = _nSumLongQty.ToString() + " @ " + strAvgPrice.ToString();
                    if (bOpt2SingleMode)
                    {
                        strShowSumLongQty = _nSumLongQty.ToString() + " @ " + strAvgPrice.ToString();
                    }
                    else if (_nSumLongQty > 0)
                    {
                        strShowSumLongQty = _nSumLongQty.ToString() + " @ " + strAvgPrice.ToString();
                    }
                    else if (_nSumShortQty > 0)
                    {
                        strShowSumLongQty = _nSumShortQty.ToString() + " @ " + strAvgPrice.ToString();
                    }
                }
                return strShowSumLongQty;
            }
        }
        /// <summary>
        /// Leg-one sell label. In net mode it shows the absolute short total, so a short total of
        /// -2 prints "2 @ ...". Per-leg rows pick the positive total, long first.
        /// </summary>
        public string strShowSumShortQty1
        {
            get
            {
                string strShowSumShortQty = "";
                if (_nSide1 == (int)pmOrderSide.Sell && !string.IsNullOrEmpty(strSymbolID1))
                {
                    int decimalOffset = 0;
                    if (_decMatchAvgPrice1 != Int64.MinValue)
                    {
                        decimalOffset = GetDecimal(strSymbolID1, _decMatchAvgPrice1 / 10000000000, 3);
                    }
                    string strAvgPrice = decMatchAvgPrice1 == Int64.MinValue ? "" : GetShowPrice(strSymbolID1, decMatchAvgPrice1, decimalOffset);
                    if (bOpt2SingleMode)
                    {
                        strShowSumShortQty = Math.Abs(_nSumShortQty).ToString() + " @ " + strAvgPrice.ToString();
                    }
                    else if (_nSumLongQty > 0)
                    {
                        strShowSumShortQty = _nSumLongQty.ToString() + " @ " + strAvgPrice.ToString();
                    }
                    else if (_nSumShortQty > 0)
                    {
                        strShowSumShortQty = _nSumShortQty.ToString() + " @ " + strAvgPrice.ToString();
                    }
                }
                return strShowSumShortQty;
            }
        }
        /// <summary>
        /// Leg-two sell label, built the same way as the leg-one sell label but from the leg-two
        /// side and price.
        /// </summary>
        public string strShowSumShortQty2
        {
            get
            {
                string strShowSumShortQty = "";
                if (_nSide2 == (int)pmOrderSide.Sell && !string.IsNullOrEmpty(strSymbolID2))
                {
                    int decimalOffset = 0;
                    if (_decMatchAvgPrice2 != Int64.MinValue)
                    {
                        decimalOffset = GetDecimal(strSymbolID2, _decMatchAvgPrice2 / 10000000000, 3);
                    }
                    string strAvgPrice = decMatchAvgPrice2 == Int64.MinValue ? "" : GetShowPrice(strSymbolID1, decMatchAvgPrice2, decimalOffset);
                    if (bOpt2SingleMode)
                    {
                        strShowSumShortQty = Math.Abs(_nSumShortQty).ToString() + " @ " + strAvgPrice.ToString();
                    }
                    else if (_nSumLongQty > 0)
                    {
                        strShowSumShortQty = _nSumLongQty.ToString() + " @ " + strAvgPrice.ToString();
                    }
                    else if (_nSumShortQty > 0)
                    {
                        strShowSumShortQty = _nSumShortQty.ToString() + " @ " + strAvgPrice.ToString();
                    }
                }
                return strShowSumShortQty;
            }
        }
        /// <summary>
        /// Average price text. Per-leg rows with both leg symbols present get two trimmed prices,
        /// one per line. All other rows get the single average price, or "" when it is
        /// Int64.MinValue.
        /// </summary>
        public string strShowAvgPrice
        {
            get
            {
                string strAvgPrice = "";
                int decimalOffset = 0;
                //組合
                if (bIsOPT2 && !bOpt2SingleMode && !string.IsNullOrEmpty(strSymbolID1) && !string.IsNullOrEmpty(strSymbolID2))
                {
                    // Each leg is formatted with digits from GetDecimal and then stripped of
                    // trailing zeros, so "18.500" displays as "18.5".
                    string price1 = "";
                    string price2 = "";
                    decimalOffset = GetDecimal(strSymbolID1, _decMatchAvgPrice1 / 10000000000, 3);
                    price1 = _decMatchAvgPrice1 == Int64.MinValue ? "" : GetShowPrice(strSymbolID1, _decMatchAvgPrice1, decimalOffset);
                    // The dot check keeps whole numbers intact. Without it, TrimEnd('0') would
                    // turn "120" into "12".
                    if (price1.IndexOf('.') > 0)
                    {
                        price1 = price1.TrimEnd('0');
                        price1 = price1.TrimEnd('.');
                    }
                    decimalOffset = GetDecimal(strSymbolID2, _decMatchAvgPrice2 / 10000000000, 3);
                    price2 = _decMatchAvgPrice2 == Int64.MinValue ? "" : GetShowPrice(strSymbolID2, _decMatchAvgPrice2, decimalOffset);
                    if (price2.IndexOf('.') > 0)
                    {
                        price2 = price2.TrimEnd('0');
                        price2 = price2.TrimEnd('.');
                    }
                    // The newline puts the legs on separate lines in the cell, matching the
                    // stacked symbol, month and strike columns.
                    strAvgPrice = price1 + "\n" + price2;
                }
                else
                {
                    if (_decAvgPrice != Int64.MinValue)
                    {
                        decimalOffset = GetDecimal(strSymbolID, _decAvgPrice / 10000000000, 3);
                    }
                    strAvgPrice = _decAvgPrice == Int64.MinValue ? "" : GetShowPrice(strSymbolID, _decAvgPrice, decimalOffset);
                }
                return strAvgPrice;
            }
        }

        /// <summary>
        /// Two-leg rows stack both leg symbols on two lines; single rows show the one symbol.
        /// </summary>
        public string strShowSymbolID
        {
            get
            {
                if (bIsOPT2)
                    return strSymbolID1 + "\n" + strSymbolID2;
                else
                    return strSymbolID;
            }
            set { }
        }
        /// <summary>
        /// Also falls back to the stacked leg names when the single-instrument name is blank or
        /// whitespace.
        /// </summary>
        public string strShowSymbolName
        {
            get
            {
                if (bIsOPT2 || string.IsNullOrWhiteSpace(_strSymbolName))
                    return strSymbolName1 + "\n" + strSymbolName2;
                else
                    return strSymbolName;
            }
            set { }
        }
        /// <summary>
        /// Read only when the view asks for it; none of the month setters announces this name.
        /// </summary>
        public string strShowMonth
        {
            get
            {
                if (bIsOPT2)
                    return _strMonth1 + "\n" + _strMonth2;
                else
                    return _strMonth;
            }
            set { }
        }
        public string strShowStrikePrice
        {
            get
            {
                if (bIsOPT2)
                    return strStrikePrice1 + "\n" + strStrikePrice2;
                else
                    return strStrikePrice;
            }
            set { }
        }
        public string strShowCP
        {
            get
            {
                if (bIsOPT2)
                    return strCP1 + "\n" + strCP2;
                else
                    return strCP;
            }
            set { }
        }
        /// <summary>
        /// Side label built from two resource strings, the first used for buy sides and the second
        /// for sell sides. Ideographic spaces (U+3000) pad buy labels on the right and sell labels
        /// on the left, so the two kinds sit in different halves of the cell. In net two-leg mode
        /// each leg gets its own line. A side combination that matches no branch falls through to
        /// the unpadded buy label.
        /// </summary>
        public string strBuySell
        {
            get
            {
                if (bIsOPT2 && bOpt2SingleMode)
                {
                    if (_nSide1 == (int)pmOrderSide.Buy && _nSide2 == (int)pmOrderSide.Buy)
                        return Func.GetResource("TWPosition.s01").ToString() + "　\n" + Func.GetResource("TWPosition.s01").ToString() + "　";
                    else if (_nSide1 == (int)pmOrderSide.Buy && _nSide2 == (int)pmOrderSide.Sell)
                        return Func.GetResource("TWPosition.s01").ToString() + "　\n　" + Func.GetResource("TWPosition.s02").ToString();
                    else if (_nSide1 == (int)pmOrderSide.Sell && _nSide2 == (int)pmOrderSide.Buy)
                        return "　" + Func.GetResource("TWPosition.s02").ToString() + "\n" + Func.GetResource("TWPosition.s01").ToString() + "　";
                    else if (_nSide1 == (int)pmOrderSide.Sell && _nSide2 == (int)pmOrderSide.Sell)
                        return "　" + Func.GetResource("TWPosition.s02").ToString() + "\n　" + Func.GetResource("TWPosition.s02").ToString();
                }
                else
                {
                    if (_nSide == (int)pmOrderSide.Buy)
                        return Func.GetResource("TWPosition.s01").ToString() + "　";
                    else if (_nSide == (int)pmOrderSide.Sell)
                        return "　" + Func.GetResource("TWPosition.s02").ToString();
                }
                return Func.GetResource("TWPosition.s01").ToString();
            }
        }
        /// <summary>
        /// Opposing-quote text. For net two-leg rows it turns the two legs' quotes into one spread
        /// value. For per-leg rows it stacks the two quotes. For single rows it picks by position
        /// or side.
        /// </summary>
        public string strShowRivalPrice
        {
            get
            {
                if (this._bIsOPT2 && this._bOpt2SingleMode)
                {
                    decimal price = 0.0m;
                    decimal p1 = 0.0m;
                    // Each leg uses the bid text when bought and the ask text when sold.
                    // Unparsable text, or a side that is neither buy nor sell, leaves that leg at
                    // 0.
                    if (nSide1 == (int)pmOrderSide.Buy)
                    {
                        decimal.TryParse(this._strBuyPrice1, out p1);
                    }
                    else if (nSide1 == (int)pmOrderSide.Sell)
                        decimal.TryParse(this._strSellPrice1, out p1);

                    decimal p2 = 0.0m;
                    if (nSide2 == (int)pmOrderSide.Buy)
                    {
                        decimal.TryParse(this._strBuyPrice2, out p2);
                    }
                    else if (nSide2 == (int)pmOrderSide.Sell)
                        decimal.TryParse(this._strSellPrice2, out p2);
                    // Legs on the same side add up: 5.2 and 3.1 give 8.3.
                    if (this._nSide1 == this._nSide2)
                    {
                        price = p1 + p2;
                    }
                    else
                    {//咬填
                        // Legs of opposite sides with different call/put markers: the difference
                        // is taken with the put leg first when leg one is the put, and in the
                        // other order otherwise.
                        if (this.strCP1 != this.strCP2)
                        {
                            if (this.strCP1 == "P")
                                price = p1 - p2;
                            else
                                price = p2 - p1;
                        }
                        else
                        {
                            // Same call/put marker and same month: the strikes decide the order.
                            // For calls, the lower strike comes first: strike1 100 < strike2 110
                            // with p1 5.2 and p2 3.1 gives 2.1. For puts, the higher strike comes
                            // first.
                            if (this._strMonth1 == this._strMonth2)
                            {
                                //判斷strike
                                decimal strike1 = decimal.Parse(this._strStrikePrice1);
                                decimal strike2 = decimal.Parse(this._strStrikePrice2);
                                if (this.strCP1 == "C")
                                {
                                    if (strike1 < strike2)
                                        price = p1 - p2;
                                    else
                                        price = p2 - p1;
                                }
                                else
                                {
                                    if (strike1 > strike2)
                                        price = p1 - p2;
                                    else
                                        price = p2 - p1;
                                }
                            }
                            else
                            {
                                //判斷到期月份
                                decimal month1 = decimal.Parse(this._strMonth1);
                                decimal month2 = decimal.Parse(this._strMonth2);
                                // Different months: the leg whose month text parses to the larger
                                // number comes first.
                                if (month1 > month2)
                                    price = p1 - p2;
                                else
                                    price = p2 - p1;
                            }
                        }
                    }
                    // The decimal is formatted with the current culture and no fixed number of
                    // digits, so 2.10m prints as "2.10".
                    return price.ToString();
                }
                else if (this._bIsOPT2)
                {
                    // Per-leg mode: each leg's quote is chosen by side and the two are stacked. A
                    // leg with an unknown side contributes "".
                    string price1 = "";
                    if (nSide1 == (int)pmOrderSide.Buy)
                        price1 = this._strBuyPrice1;
                    else if (nSide1 == (int)pmOrderSide.Sell)
                        price1 = this._strSellPrice1;

                    string price2 = "";
                    if (nSide2 == (int)pmOrderSide.Buy)
                        price2 = this._strBuyPrice2;
                    else if (nSide2 == (int)pmOrderSide.Sell)
                        price2 = this._strSellPrice2;
                    return price1.ToString() + "\n" + price2;
                }
                else
                {
                    // When both long and short totals are nonzero, the ask and bid texts are shown
                    // as "ask/bid". Otherwise the single side decides: a buy shows the bid text,
                    // and anything else shows the ask text.
                    if (nSumLongQty != 0 && nSumShortQty != 0)
                        return this._strSellPrice + "/" + this._strBuyPrice;
                    else if (this.nSide == (int)pmOrderSide.Buy)
                        return this._strBuyPrice;
                    else
                        return this._strSellPrice;
                }
            }
            set { }
        }
        /// <summary>
        /// Last-price text, following the same spread rules as strShowRivalPrice but always using
        /// the plain leg prices rather than choosing by side. In net mode, unparsable leg prices
        /// count as 0.
        /// </summary>
        public string strShowPrice
        {
            get
            {
                if (this._bIsOPT2 && this._bOpt2SingleMode)
                {
                    decimal price = 0.0m;
                    decimal p1 = 0.0m;
                    decimal.TryParse(this._strPrice1, out p1);
                    decimal p2 = 0.0m;
                    decimal.TryParse(this._strPrice2, out p2);

                    if (this._nSide1 == this._nSide2)
                    {
                        price = p1 + p2;
                    }
                    else
                    {//咬填
                        if (this.strCP1 != this.strCP2)
                        {
                            if (this.strCP1 == "P")
                                price = p1 - p2;
                            else
                                price = p2 - p1;
                        }
                        else
                        {
                            if (this._strMonth1 == this._strMonth2)
                            {
                                //判斷strike
                                decimal strike1 = decimal.Parse(this._strStrikePrice1);
                                decimal strike2 = decimal.Parse(this._strStrikePrice2);
                                if (this.strCP1 == "C")
                                {
                                    if (strike1 < strike2)
                                        price = p1 - p2;
                                    else
                                        price = p2 - p1;
                                }
                                else
                                {
                                    if (strike1 > strike2)
                                        price = p1 - p2;
                                    else
                                        price = p2 - p1;
                                }
                            }
                            else
                            {
                                //判斷到期月份
                                decimal month1 = decimal.Parse(this._strMonth1);
                                decimal month2 = decimal.Parse(this._strMonth2);
                                if (month1 > month2)
                                    price = p1 - p2;
                                else
                                    price = p2 - p1;
                            }
                        }
                    }
                    return price.ToString();
                }
                else if (this._bIsOPT2)
                    return this._strPrice1 + "\n" + this._strPrice2;
                else
                    return this._strPrice;
            }
            set { }
        }
        /// <summary>
        /// Always returns the single-instrument trade time, even for two-leg rows.
        /// </summary>
        public string strShowTradeTime
        {
            get
            {
                return this.strTradeTime;
            }
            set { }
        }
        /// <summary>
        /// Besides its own notification it runs RefreshVisibility, which re-announces the
        /// visibility and quantity texts.
        /// </summary>
        public int nColorQty
        {
            get { return _nColorQty; }
            set
            {
                if (_nColorQty == value) return;
                _nColorQty = value;
                Notify("nColorQty");
                this.RefreshVisibility();
            }
        }
        public int nColorProfit
        {
            get { return _nColorProfit; }
            set
            {
                if (_nColorProfit == value) return;
                _nColorProfit = value;
                Notify("nColorProfit");
            }
        }
        public int Color_Trade
        {
            get { return _Color_Trade; }
            set
            {
                if (_Color_Trade == value) return;
                _Color_Trade = value;
                Notify("Color_Trade");
            }
        }
        /// <summary>
        /// The setter ignores the assigned value and only raises the notification, which makes a
        /// bound view re-read the getter. Visible only for single or net rows with a nonzero long
        /// total.
        /// </summary>
        public Visibility SumLongQtyVisibility
        {
            get
            {
                if (!bIsOPT2 || bOpt2SingleMode)
                {
                    if ((int)_nSumLongQty != 0) return Visibility.Visible;
                }
                // Hidden keeps the element's layout space, unlike the Collapsed value used by
                // SumQtyTextVisibility.
                return Visibility.Hidden;
            }
            set
            {
                Notify("SumLongQtyVisibility");
            }
        }
        public Visibility SumShortQtyVisibility
        {
            get
            {
                if (!bIsOPT2 || bOpt2SingleMode)
                {
                    if ((int)_nSumShortQty != 0) return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
            set
            {
                Notify("SumShortQtyVisibility");
            }
        }
        /// <summary>
        /// In per-leg mode, visibility follows the label text: "" and text starting with "0" (for
        /// example "0 @ 18.5") are hidden. A negative total such as "-3 @ ..." does not start with
        /// "0" and stays visible.
        /// </summary>
        public Visibility SumLongQtyVisibility1
        {
            get
            {
                if (!bOpt2SingleMode)
                {
                    if (string.IsNullOrEmpty(strShowSumLongQty1) || strShowSumLongQty1.StartsWith("0"))
                        return Visibility.Hidden;
                    else
                        return Visibility.Visible;
                }
                else
                {
                    if (bIsOPT2 && !bOpt2SingleMode && _nSide1 == (int)pmOrderSide.Buy && (int)_nSumLongQty != 0) return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
            set
            {
                Notify("SumLongQtyVisibility1");
            }
        }
        /// <summary>
        /// Same text rule as the leg-one long visibility, applied to the leg-two long label.
        /// </summary>
        public Visibility SumLongQtyVisibility2
        {
            get
            {
                if (!bOpt2SingleMode)
                {
                    if (string.IsNullOrEmpty(strShowSumLongQty2) || strShowSumLongQty2.StartsWith("0"))
                        return Visibility.Hidden;
                    else
                        return Visibility.Visible;
                }
                else
                {
                    if (bIsOPT2 && !bOpt2SingleMode && _nSide2 == (int)pmOrderSide.Buy && (int)_nSumLongQty != 0) return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
            set
            {
                Notify("SumLongQtyVisibility2");
            }
        }
        /// <summary>
        /// Same text rule, applied to the leg-one short label.
        /// </summary>
        public Visibility SumShortQtyVisibility1
        {
            get
            {
                if (!bOpt2SingleMode)
                {
                    if (string.IsNullOrEmpty(strShowSumShortQty1) || strShowSumShortQty1.StartsWith("0"))
                        return Visibility.Hidden;
                    else
                        return Visibility.Visible;
                }
                else
                {
                    if (bIsOPT2 && !bOpt2SingleMode && _nSide1 == (int)pmOrderSide.Sell && (int)_nSumShortQty != 0) return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
            set
            {
                Notify("SumShortQtyVisibility1");
            }
        }
        /// <summary>
        /// Same text rule, applied to the leg-two short label.
        /// </summary>
        public Visibility SumShortQtyVisibility2
        {
            get
            {
                if (!bOpt2SingleMode)
                {
                    if (string.IsNullOrEmpty(strShowSumShortQty2) || strShowSumShortQty2.StartsWith("0"))
                        return Visibility.Hidden;
                    else
                        return Visibility.Visible;
                }
                else
                {
                    if (bIsOPT2 && !bOpt2SingleMode && _nSide2 == (int)pmOrderSide.Sell && (int)_nSumShortQty != 0) return Visibility.Visible;
                }
                return Visibility.Hidden;
            }
            set
            {
                Notify("SumShortQtyVisibility2");
            }
        }
        /// <summary>
        /// Collapsed rather than Hidden for single rows, so the element takes no layout space at
        /// all.
        /// </summary>
        public Visibility SumQtyTextVisibility
        {
            get
            {
                if (bIsOPT2)
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
            set
            {
                Notify("SumQtyTextVisibility");
            }
        }

        /// <summary>
        /// Unlike the other setters, this one has no equality check, so each assignment
        /// re-announces the profit, its text and its color. The color field is written directly and
        /// then announced separately.
        /// </summary>
        public decimal decProfit
        {
            get { return _decProfit; }
            set
            {
                this._decProfit = value;
                // Int64.MinValue means "no profit figure" and gets color -1, the same value the
                // constructor uses. Positive profits are red, negative ones blue, and zero is -1.
                if (this._decProfit == Int64.MinValue)
                {
                    _nColorProfit = -1;
                }
                else if (_decProfit > 0)
                {
                    _nColorProfit = (int)Func.FontColor.Red;
                }
                else if (_decProfit < 0)
                {
                    _nColorProfit = (int)Func.FontColor.Blue;
                }
                else
                    _nColorProfit = -1;
                Notify("decProfit");
                Notify("strProfit");
                Notify("nColorProfit");
            }
        }
        /// <summary>
        /// "-" for a missing figure. Otherwise the value is formatted with the "N" format under the
        /// current culture: 1234.5 gives "1,234.50" with comma grouping.
        /// </summary>
        public string strProfit
        {
            get
            {
                if (decProfit == Int64.MinValue)
                {
                    return "-";
                }
                return string.Format("{0:N}", decProfit);
            }
        }
        /// <summary>
        /// Plain reference with no notification. Init points it at the row itself.
        /// </summary>
        public object dataobj
        {
            get { return _dataobj; }
            set { _dataobj = value; }
        }
        private object _dataobj;
        #endregion
        /// <summary>
        /// The leg symbols start as "" so that the StartsWith checks in Init can run on them.
        /// strSymbolID starts out null and must be assigned before Init is called, otherwise
        /// StartsWith throws and Init's catch logs the exception.
        /// </summary>
        public PositionData()
        {
            this._strSymbolID1 = "";
            this._strSymbolID2 = "";
            this._nColorQty = -1;
            this._nColorProfit = -1;
            this._bIsOPT2 = false;
        }
        /// <summary>
        /// Sort key: the leg-one strike for two-leg rows, otherwise the single strike. Text that
        /// cannot be parsed sorts as 0. The setter only re-announces the name.
        /// </summary>
        public decimal decSortStrikePrice
        {
            get
            {
                decimal strikePrice = 0.0M;
                if (this.bIsOPT2)
                    decimal.TryParse(this._strStrikePrice1, out strikePrice);
                else
                    decimal.TryParse(this._strStrikePrice, out strikePrice);
                return strikePrice;
            }
            set
            {
                this.Notify("decSortStrikePrice");
            }
        }
        public decimal decSortTradePrice
        {
            get
            {
                // The starting value is overwritten by TryParse, which writes 0 when parsing
                // fails, so unparsable prices sort as 0.
                decimal price = Int64.MinValue;
                if (this.bIsOPT2)
                    decimal.TryParse(this.strPrice1, out price);
                else
                    decimal.TryParse(this.strPrice, out price);
                return price;
            }
            set
            {
                this.Notify("decSortTradePrice");
            }
        }
        /// <summary>
        /// Two-leg rows sort by the leg-one average price and single rows by the overall average.
        /// Both keep the Int64.MinValue marker.
        /// </summary>
        public decimal decSortAvgPrice
        {
            get
            {
                if (this.bIsOPT2)
                    return this._decMatchAvgPrice1;
                else
                    return this._decAvgPrice;
            }
            set
            {
                this.Notify("decSortAvgPrice");
            }
        }
        /// <summary>
        /// Call this after the fields are filled. It derives the two-leg flag, type label, quantity
        /// color and button state from the current values. The local bBtnEnable shadows the
        /// property and is applied only after the try block, so a thrown exception leaves the
        /// button disabled.
        /// </summary>
        public void Init()
        {
            bool bBtnEnable = false;
            try
            {
                
                _dataobj = this;
                // 建構商品的標題顯示使用
                if (_strSymbolID.StartsWith("TC.O2.") || (_strSymbolID1.StartsWith("TC.O.") && _strSymbolID2.StartsWith("TC.O.")))
                {
                    // A row becomes two-leg when its own symbol starts with "TC.O2." or when both
                    // leg symbols start with "TC.O.". Nothing here sets the flag back to false.
                    bIsOPT2 = true; 
                }
               
                // The comparison is with "" only, so any other value, including null, counts as an
                // option, as does every two-leg row.
                if (_strCP != "" || bIsOPT2)
                {
                    strType = Func.GetResource("TWPosition.k23", "O").ToString();
                }
                else
                {
                    strType = Func.GetResource("TWPosition.k22", "F").ToString();
                }



                // Quantity color from the net sign: positive red, negative blue, zero black. The
                // property setter also runs RefreshVisibility.
                if (_nQty > 0)
                {
                    nColorQty =(int)Func.FontColor.Red;
                }
                else if (_nQty < 0)
                {
                    nColorQty = (int)Func.FontColor.Blue;
                }
                else
                {
                    nColorQty = (int)Func.FontColor.Black;
                }

                // Two-leg rows enable the button whenever either total is positive.
                if (bIsOPT2)
                {
                    if (nSumLongQty > 0 || nSumShortQty > 0)
                    {
                        bBtnEnable = true;
                    }
                    else
                    {
                        bBtnEnable = false;
                    }
                }
                else
                {
                    // Single rows need both a position and an available amount on the same side.
                    // The short side is checked by absolute value: a short total of -2 with -2
                    // available enables the button.
                    if (_nSumLongQty > 0 && _nLongAvailable > 0)
                    {
                        bBtnEnable = true;
                    }
                    else if (Math.Abs(_nSumShortQty) > 0 && Math.Abs(_nShortAvailable) > 0)
                    {
                        bBtnEnable = true;
                    }
                    else
                    {
                        bBtnEnable = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the method then continues to the button step.
                UserControl1.WriteLog(Define.LogStatus.Exception, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }

            // Rows flagged as nameless override the computed state and keep the button disabled.
            if (bNamelessSymbol)
            {
                this.bBtnEnable = false;
            }
            else
            {
                this.bBtnEnable = bBtnEnable;
            }
        }
        /// <summary>
        /// Returns how many decimal places to display for a price. That is the decimal places of
        /// the matching tick size, plus nOffset, minus the digits of the instrument's numerator,
        /// with a floor of 0. Example: tick "0.05" gives 2, offset 3 gives 5, numerator 100 removes
        /// 2, result 3. The whole calculation runs only when the tick table holds more than one
        /// symbol and the symbol is non-empty; otherwise the result is 0 and no offset is added.
        /// </summary>
        public int GetDecimal(string strSymbolID, decimal decPrice, int nOffset = 1)
        {
            var t = strSymbolID;
            // Two-leg rows always look up the leg-one symbol, whatever symbol was passed in.
            if (bIsOPT2)
            {
                t = strSymbolID1;
            }
            //1.取得商品的檔位內容，分為1檔或1+檔，與20以內或以上的判斷
            int nDec = 0;
            if (UserControl1.dict_SymbolToTicksizeList.Count > 1 && !string.IsNullOrEmpty(t))
            {
                if (UserControl1.dict_SymbolToTicksizeList.ContainsKey(t))
                {
                    // A symbol missing from the table keeps nDec at 0, but the offset and
                    // numerator adjustment below still apply.
                    List<Util.TickSize> tickSize = UserControl1.dict_SymbolToTicksizeList[t];
                    //2.檔位內容只有1檔的，表示小數點後1位符合條件
                    if (tickSize.Count == 1)
                    {
                        // With one tick band, the decimal places are counted from the tick value's
                        // text. "0.05" has 4 characters and its dot is at index 1, giving 4 - 1 -
                        // 1 = 2.
                        string doubleString = "";
                        var tmp = tickSize[0];

                        doubleString = tmp.value.ToString();
                        if (doubleString.IndexOf('.') > 0)
                            nDec = doubleString.Length - doubleString.IndexOf('.') - 1;
                        else
                            nDec = 0;
                    }
                    //3.檔位內容超過1檔
                    //if (strPrice < 前), 使用前面檔位的小數點判斷
                    //else使用該檔位的小數點判斷
                    else
                    {
                        // Whole-number prices take the first band whose bound is above the price,
                        // or the last band when none is. Example: bands at 10 and 50 with price 20
                        // select the band at 50.
                        if ((decPrice % 1) == 0)
                        {
                            string doubleString = "";
                            for (int i = 0; i < tickSize.Count; i++)
                            {
                                var tmp = tickSize[i];

                                if (tmp.price > decPrice)
                                {
                                    doubleString = tmp.value.ToString();
                                    break;
                                }
                                else
                                    doubleString = tmp.value.ToString();
                            }
                            if (doubleString.IndexOf('.') > 0)
                                nDec = doubleString.Length - doubleString.IndexOf('.') - 1;
                            else
                                nDec = 0;
                        }
                        else
                        {
                            // Fractional prices look only at bands whose tick value is itself
                            // fractional, so a band with a whole-number tick never sets the digit
                            // count.
                            string doubleString = "";
                            for (int i = 0; i < tickSize.Count; i++)
                            {
                                var tmp = tickSize[i];
                                //找到最小跳動單位，不為0的時候，依然採用前面價格檔位的
                                if (tmp.value % 1 != 0)
                                {
                                    if (tmp.price > decPrice)
                                    {
                                        doubleString = tmp.value.ToString();
                                        break;
                                    }
                                    doubleString = tmp.value.ToString();
                                }
                            }
                            if (doubleString.IndexOf('.') > 0)
                                nDec = doubleString.Length - doubleString.IndexOf('.') - 1;
                            else
                                nDec = 0;
                        }
                    }

                }
                // The numerator digits are subtracted and the total is clamped at zero: 1 + 1 - 3
                // = -1 becomes 0.
                nDec = nDec + nOffset - nMultiplierDigits(t);
                nDec = nDec < 0 ? 0 : nDec;
            }

            return nDec;
        }
        /// <summary>
        /// Formats a scaled price for display. Util.ConvertToDisplay2 produces the base text. If
        /// that text contains a slash, the number before the slash is tidied. Otherwise the text is
        /// re-formatted to nDec decimals and then stripped of trailing zeros. Int64.MinValue gives
        /// "".
        /// </summary>
        public string GetShowPrice(string strSymbolID, decimal decPrice, int nDec)
        {
            // The decimal is cast to long before conversion, so any fractional part of the stored
            // value is dropped.
            string strPrice = decPrice == Int64.MinValue ? "" : Util.ConvertToDisplay2(strSymbolID, (long)decPrice, false, nDec);
            if (strPrice.Contains('/'))
            {
                // Fractional text is expected as a whole part, a space, then
                // "numerator/denominator". Text without the space or the slash is returned
                // unchanged.
                var sP = strPrice.Split(' ');//原來的價格
                if (sP.Length > 1)
                {
                    var arry = sP[1].Split('/');
                    if (arry.Length > 1)
                    {
                        decimal d = Int64.MinValue;
                        // The numerator is formatted to three places and then trimmed: "12
                        // 3.500/32" becomes "12 3.5/32", and "12 4.000/32" becomes "12 4/32".
                        if (decimal.TryParse(arry[0], out d))
                        {
                            //小數、零位數
                            string dOffset = string.Format("{0:F3}", d);
                            if (dOffset.Contains('.'))
                            {
                                dOffset = dOffset.TrimEnd('0');
                                dOffset = dOffset.TrimEnd('.');
                            }
                            strPrice = sP[0] + " " + dOffset + "/" + arry[1];
                        }

                    }
                }
            }
            else if (!string.IsNullOrWhiteSpace(strPrice))
            {
                // Plain numeric text is rebuilt with a fixed number of decimals. Text that does
                // not parse skips that step and goes straight to trimming.
                decimal d = Int64.MinValue;
                if (decimal.TryParse(strPrice, out d))
                {
                    // When the caller asks for zero or fewer places but the value has a fraction,
                    // the digits already present are kept. "18.25" with nDec 0 uses 2 places.
                    if (d % 1 != 0 && nDec <=0)
                    {
                        nDec = strPrice.Length - strPrice.IndexOf(".") - 1;
                    }
                    // For example "F3" turns 18.5 into "18.500", which the trimming below turns
                    // back into "18.5".
                    string s = "{0:F" + nDec.ToString() + "}";
                    d = decimal.Parse(strPrice);
                    strPrice = string.Format(s, d);
                }

                // Only dotted text is trimmed, so "120" keeps its zero while "120.000" becomes
                // "120".
                if (strPrice.Contains('.') && !strPrice.Contains('/'))
                {
                    strPrice = strPrice.TrimEnd('0');
                    strPrice = strPrice.TrimEnd('.');
                }
            }
            return strPrice;
        }
        /// <summary>
        /// Returns the floor of the base-10 logarithm of the instrument's numerator, or 0 when the
        /// numerator is 1 or less. A numerator of 100 gives 2 and 50 gives 1. The numerator text
        /// must parse as a long, or long.Parse throws.
        /// </summary>
        public int nMultiplierDigits(string strSymbolID)
        {
            long num = 0;

            num = long.Parse(Util.GetInstrumentInfo(strSymbolID).Numerator);

            if (num > 1)
                return (int)Math.Log10(num);
            else
                return 0;
        }
        /// <summary>
        /// Re-announces every visibility getter and the quantity texts that depend on the totals or
        /// the quantity color. It is called from the setters of those values.
        /// </summary>
        void RefreshVisibility()
        {
            Notify("SumLongQtyVisibility");
            Notify("SumShortQtyVisibility");
            Notify("SumLongQtyVisibility1");
            Notify("SumShortQtyVisibility1");
            Notify("SumLongQtyVisibility2");
            Notify("SumShortQtyVisibility2");
            Notify("strShowQty");
            Notify("strShowSumLongQty");
            Notify("strShowSumShortQty");
        }

        /// <summary>
        /// Copies another row's values through the public setters, so each change raises its
        /// notifications on this instance. The two-leg flag, the price and quote texts, trade
        /// times, long prices, type, colors, button state and dataobj are not copied, and Init is
        /// not called again, so values derived in Init stay as they were.
        /// </summary>
        public void Update(PositionData positionData)
        {
            // Copied first because the notifications raised by the later setters re-read display
            // getters that branch on this mode.
            this.bOpt2SingleMode = positionData.bOpt2SingleMode;
            this.strAccount = positionData.strAccount;
            this.strAccountName = positionData.strAccountName;
            this.strBrokerID = positionData.strBrokerID;
            this.strBrokerName = positionData.strBrokerName;
            this.strSymbolID = positionData.strSymbolID;
            this.strSymbolID1 = positionData.strSymbolID1;
            this.strSymbolID2 = positionData.strSymbolID2;
            this.strSymbolName = positionData.strSymbolName;
            this.strSymbolName1 = positionData.strSymbolName1;
            this.strSymbolName2 = positionData.strSymbolName2;
            this.strMonth = positionData.strMonth;
            this.strMonth1 = positionData.strMonth1;
            this.strMonth2 = positionData.strMonth2;
            this.strCP = positionData.strCP;
            this.strCP1 = positionData.strCP1;
            this.strCP2 = positionData.strCP2;
            this.strStrikePrice = positionData.strStrikePrice;
            this.strStrikePrice1 = positionData.strStrikePrice1;
            this.strStrikePrice2 = positionData.strStrikePrice2;
            this.nSide = positionData.nSide;
            this.nSide1 = positionData.nSide1;
            this.nSide2 = positionData.nSide2;
            this.decMatchAvgPrice1 = positionData.decMatchAvgPrice1;
            this.decMatchAvgPrice2 = positionData.decMatchAvgPrice2;
            this.nLongAvailable = positionData.nLongAvailable;
            this.nShortAvailable = positionData.nShortAvailable;
            // The totals are copied before the net quantity and the prices, so the
            // RefreshVisibility passes they trigger already see the new totals.
            this.nSumLongQty = positionData.nSumLongQty;
            this.nSumShortQty = positionData.nSumShortQty;
            this.nQty = positionData.nQty;
            this.decLongAvgPrice = positionData.decLongAvgPrice;
            this.decShortAvgPrice = positionData.decShortAvgPrice;
            this.decAvgPrice = positionData.decAvgPrice;
            this.lSetPrice = positionData.lSetPrice;
            this.lRefPrice = positionData.lRefPrice;
            this.strBaseCurrency = positionData.strBaseCurrency;
            this.strCurrencyToSystem = positionData.strCurrencyToSystem;
            this.strExchange = positionData.strExchange;
            this.nDigitLength = positionData.nDigitLength;
            this.strCurrency = positionData.strCurrency;
            this.bNamelessSymbol = positionData.bNamelessSymbol;
            // Copied last. Its setter always notifies and recomputes the profit color, even when
            // the value is unchanged.
            this.decProfit = positionData.decProfit;

        }

    }
}
