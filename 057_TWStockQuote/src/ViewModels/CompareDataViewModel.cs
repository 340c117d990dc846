/*
 * Holds the display state of one comparison row and turns raw futures quote values into display
 * text and colors. Every property reads and writes a single CompareData instance and, on a real
 * change, passes its own name to OnPropertyChanged. Update takes a QuoteDataFuture, formats prices
 * with Symbol and DigitSize, and shows long.MinValue values as "-". It also computes the expiry
 * countdown and asks TWStockQuoteModule for brushes and button styles. Symbol and DigitSize should
 * be set before Update, because every formatting call reads them.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using TCoreAPI;
using GarviRex;
using TWStockQuote.Models;
using ProductSelector2.ViewModel;

namespace TWStockQuote.ViewModels
{
    public class CompareDataViewModel : ViewModelBase
    {
        #region "Property"
        /// <summary>
        /// Declared as object, so the equality check compares references. Once Update has set this
        /// to the row itself, later Update calls return early here and raise no further notice for
        /// it.
        /// </summary>
        public object dataObj
        {
            get { return m_objModel.dataObj; }
            set
            {
                if (m_objModel.dataObj == value)
                {
                    return;
                }
                m_objModel.dataObj = value;

                OnPropertyChanged("dataObj");
            }
        }

        /// <summary>
        /// Update checks Symbol for ".TWF." to decide whether the extra bid and ask values apply.
        /// It also passes Symbol to every ConvertToDisplay2 call and to GetExpirationDate. A null
        /// Symbol makes the Contains call throw, and Update's catch then logs it.
        /// </summary>
        public string Symbol
        {
            get { return m_objModel.Symbol; }
            set
            {
                if (m_objModel.Symbol == value)
                {
                    return;
                }
                m_objModel.Symbol = value;
                OnPropertyChanged("Symbol");
            }
        }

        /// <summary>
        /// Update never assigns the two Visibility properties, so they keep whatever the caller
        /// sets. It does reassign both button Style properties on every successful pass.
        /// </summary>
        public Visibility CompareSymbolNameButtonVisibility
        {
            get { return m_objModel.CompareSymbolNameButtonVisibility; }
            set
            {
                if (m_objModel.CompareSymbolNameButtonVisibility == value)
                {
                    return;
                }
                m_objModel.CompareSymbolNameButtonVisibility = value;
                OnPropertyChanged("CompareSymbolNameButtonVisibility");
            }
        }

        /// <summary>
        /// Passed as the last argument to every ConvertToDisplay2 call in Update. Changing it
        /// alters the text only after the next Update.
        /// </summary>
        public int DigitSize
        {
            get { return m_objModel.DigitSize; }
            set
            {
                if (m_objModel.DigitSize == value)
                {
                    return;
                }
                m_objModel.DigitSize = value;
                OnPropertyChanged("DigitSize");
            }
        }

        /// <summary>
        /// Not set by Update; it holds whatever the caller assigns.
        /// </summary>
        public string ShowSymbolName
        {
            get { return m_objModel.ShowSymbolName; }
            set
            {
                if (m_objModel.ShowSymbolName == value)
                {
                    return;
                }
                m_objModel.ShowSymbolName = value;
                OnPropertyChanged("ShowSymbolName");
            }
        }

        public string ShowTradingPrice
        {
            get { return m_objModel.ShowTradingPrice; }
            set
            {
                if (m_objModel.ShowTradingPrice == value)
                {
                    return;
                }
                m_objModel.ShowTradingPrice = value;
                OnPropertyChanged("ShowTradingPrice");
            }
        }

        /// <summary>
        /// Filled by Update from quote.Change as an arrow plus a magnitude, or "-" for zero.
        /// </summary>
        public string ShowChange
        {
            get { return m_objModel.ShowChange; }
            set
            {
                if (m_objModel.ShowChange == value)
                {
                    return;
                }
                m_objModel.ShowChange = value;
                OnPropertyChanged("ShowChange");
            }
        }

        public string ShowBid
        {
            get { return m_objModel.ShowBid; }
            set
            {
                if (m_objModel.ShowBid == value)
                {
                    return;
                }
                m_objModel.ShowBid = value;
                OnPropertyChanged("ShowBid");
            }
        }

        public Visibility CompareBidButtonVisibility
        {
            get { return m_objModel.CompareBidButtonVisibility; }
            set
            {
                if (m_objModel.CompareBidButtonVisibility == value)
                {
                    return;
                }
                m_objModel.CompareBidButtonVisibility = value;
                OnPropertyChanged("CompareBidButtonVisibility");
            }
        }

        public Style CompareBidButtonStyle
        {
            get { return m_objModel.CompareBidButtonStyle; }
            set
            {
                if (m_objModel.CompareBidButtonStyle == value)
                {
                    return;
                }
                m_objModel.CompareBidButtonStyle = value;
                OnPropertyChanged("CompareBidButtonStyle");
            }
        }

        public string ShowAsk
        {
            get { return m_objModel.ShowAsk; }
            set
            {
                if (m_objModel.ShowAsk == value)
                {
                    return;
                }
                m_objModel.ShowAsk = value;
                OnPropertyChanged("ShowAsk");
            }
        }

        public Visibility CompareAskButtonVisibility
        {
            get { return m_objModel.CompareAskButtonVisibility; }
            set
            {
                if (m_objModel.CompareAskButtonVisibility == value)
                {
                    return;
                }
                m_objModel.CompareAskButtonVisibility = value;
                OnPropertyChanged("CompareAskButtonVisibility");
            }
        }

        public Style CompareAskButtonStyle
        {
            get { return m_objModel.CompareAskButtonStyle; }
            set
            {
                if (m_objModel.CompareAskButtonStyle == value)
                {
                    return;
                }
                m_objModel.CompareAskButtonStyle = value;
                OnPropertyChanged("CompareAskButtonStyle");
            }
        }

        public string ShowHighPrice
        {
            get { return m_objModel.ShowHighPrice; }
            set
            {
                if (m_objModel.ShowHighPrice == value)
                {
                    return;
                }
                m_objModel.ShowHighPrice = value;
                OnPropertyChanged("ShowHighPrice");
            }
        }

        public string ShowLowPrice
        {
            get { return m_objModel.ShowLowPrice; }
            set
            {
                if (m_objModel.ShowLowPrice == value)
                {
                    return;
                }
                m_objModel.ShowLowPrice = value;
                OnPropertyChanged("ShowLowPrice");
            }
        }

        public string ShowTradeVolume
        {
            get { return m_objModel.ShowTradeVolume; }
            set
            {
                if (m_objModel.ShowTradeVolume == value)
                {
                    return;
                }
                m_objModel.ShowTradeVolume = value;
                OnPropertyChanged("ShowTradeVolume");
            }
        }

        /// <summary>
        /// Holds one of three things: the expiry as yy/MM/dd followed by the remaining day count in
        /// parentheses, the raw expiry text when it is shorter than eight characters, or "-".
        /// </summary>
        public string ShowEndDate
        {
            get { return m_objModel.ShowEndDate; }
            set
            {
                if (m_objModel.ShowEndDate == value)
                {
                    return;
                }
                m_objModel.ShowEndDate = value;
                OnPropertyChanged("ShowEndDate");
            }
        }
        #endregion "Property"

        #region "Color Block"
        /// <summary>
        /// Every brush in this region is reassigned on each successful Update. The values come from
        /// TWStockQuoteModule's color helpers, using the same quote's reference price and daily
        /// limits.
        /// </summary>
        public SolidColorBrush TradingPrice_Foreground
        {
            get { return m_objModel.TradingPrice_Foreground; }
            set
            {
                if (m_objModel.TradingPrice_Foreground == value)
                {
                    return;
                }
                m_objModel.TradingPrice_Foreground = value;
                OnPropertyChanged("TradingPrice_Foreground");
            }
        }

        public SolidColorBrush TradingPrice_Background
        {
            get { return m_objModel.TradingPrice_Background; }
            set
            {
                if (m_objModel.TradingPrice_Background == value)
                {
                    return;
                }
                m_objModel.TradingPrice_Background = value;
                OnPropertyChanged("TradingPrice_Background");
            }
        }

        public SolidColorBrush Change_Foreground
        {
            get { return m_objModel.Change_Foreground; }
            set
            {
                if (m_objModel.Change_Foreground == value)
                {
                    return;
                }
                m_objModel.Change_Foreground = value;
                OnPropertyChanged("Change_Foreground");
            }
        }

        public SolidColorBrush Change_Background
        {
            get { return m_objModel.Change_Background; }
            set
            {
                if (m_objModel.Change_Background == value)
                {
                    return;
                }
                m_objModel.Change_Background = value;
                OnPropertyChanged("Change_Background");
            }
        }

        public SolidColorBrush Bid_Foreground
        {
            get { return m_objModel.Bid_Foreground; }
            set
            {
                if (m_objModel.Bid_Foreground == value)
                {
                    return;
                }
                m_objModel.Bid_Foreground = value;
                OnPropertyChanged("Bid_Foreground");
            }
        }

        public SolidColorBrush Bid_Background
        {
            get { return m_objModel.Bid_Background; }
            set
            {
                if (m_objModel.Bid_Background == value)
                {
                    return;
                }
                m_objModel.Bid_Background = value;
                OnPropertyChanged("Bid_Background");
            }
        }

        public SolidColorBrush Ask_Foreground
        {
            get { return m_objModel.Ask_Foreground; }
            set
            {
                if (m_objModel.Ask_Foreground == value)
                {
                    return;
                }
                m_objModel.Ask_Foreground = value;
                OnPropertyChanged("Ask_Foreground");
            }
        }

        public SolidColorBrush Ask_Background
        {
            get { return m_objModel.Ask_Background; }
            set
            {
                if (m_objModel.Ask_Background == value)
                {
                    return;
                }
                m_objModel.Ask_Background = value;
                OnPropertyChanged("Ask_Background");
            }
        }

        public SolidColorBrush HighPrice_Foreground
        {
            get { return m_objModel.HighPrice_Foreground; }
            set
            {
                if (m_objModel.HighPrice_Foreground == value)
                {
                    return;
                }
                m_objModel.HighPrice_Foreground = value;
                OnPropertyChanged("HighPrice_Foreground");
            }
        }

        public SolidColorBrush HighPrice_Background
        {
            get { return m_objModel.HighPrice_Background; }
            set
            {
                if (m_objModel.HighPrice_Background == value)
                {
                    return;
                }
                m_objModel.HighPrice_Background = value;
                OnPropertyChanged("HighPrice_Background");
            }
        }

        public SolidColorBrush LowPrice_Foreground
        {
            get { return m_objModel.LowPrice_Foreground; }
            set
            {
                if (m_objModel.LowPrice_Foreground == value)
                {
                    return;
                }
                m_objModel.LowPrice_Foreground = value;
                OnPropertyChanged("LowPrice_Foreground");
            }
        }

        public SolidColorBrush LowPrice_Background
        {
            get { return m_objModel.LowPrice_Background; }
            set
            {
                if (m_objModel.LowPrice_Background == value)
                {
                    return;
                }
                m_objModel.LowPrice_Background = value;
                OnPropertyChanged("LowPrice_Background");
            }
        }
        #endregion "Color Block"

        /// <summary>
        /// Refreshes every quote-derived field from one quote snapshot. The steps run in order
        /// inside one try block. An exception partway through leaves the earlier fields updated and
        /// the later ones, including all colors, at their previous values; the exception is only
        /// logged.
        /// </summary>
        public void Update(QuoteDataFuture quote)
        {
            try
            {
                //隊列回調
                this.dataObj = this;

                // For symbols containing ".TWF.", the value at quote index 70 replaces the bid
                // when it is present and higher, so the shown bid is the larger of the two.
                // Example: Bid 100 and index 70 value 102 show 102. If Bid is long.MinValue, any
                // present index 70 value wins.
                long lBidPrice = quote.Bid;
                if (Symbol.Contains(".TWF.") == true)
                {
                    if (quote.GetValueFromIndex(70) != long.MinValue && quote.GetValueFromIndex(70) > lBidPrice)
                    {
                        lBidPrice = quote.GetValueFromIndex(70);
                    }
                }
                // long.MinValue marks an absent value throughout Update and is shown as "-". Every
                // other value goes through ConvertToDisplay2 with Symbol and DigitSize.
                this.ShowBid = (lBidPrice == long.MinValue) ? "-" : TCoreAPI.Util.ConvertToDisplay2(this.Symbol, lBidPrice, true, DigitSize);
                // The ask takes the index 72 value only when it is lower than quote.Ask. When
                // quote.Ask is long.MinValue, nothing is lower, so the ask stays absent and shows
                // "-" even if index 72 holds a value.
                long lAskPrice = quote.Ask;
                if (Symbol.Contains(".TWF.") == true)
                {
                    if (quote.GetValueFromIndex(72) != long.MinValue && quote.GetValueFromIndex(72) < lAskPrice)
                    {
                        lAskPrice = quote.GetValueFromIndex(72);
                    }
                }
                this.ShowAsk = (lAskPrice == long.MinValue) ? "-" : TCoreAPI.Util.ConvertToDisplay2(this.Symbol, lAskPrice, true, DigitSize);
                long lTodayPrice = quote.HighPrice;
                this.ShowHighPrice = (lTodayPrice == long.MinValue) ? "-" : TCoreAPI.Util.ConvertToDisplay2(this.Symbol, lTodayPrice, true, DigitSize);
                long lBottomPrice = quote.LowPrice;
                this.ShowLowPrice = (lBottomPrice == long.MinValue) ? "-" : TCoreAPI.Util.ConvertToDisplay2(this.Symbol, lBottomPrice, true, DigitSize);

                // The trade price also drives the Change column's colors further down.
                long lTradePrice = quote.TradingPrice;
                this.ShowTradingPrice = (lTradePrice == long.MinValue) ? "-" : TCoreAPI.Util.ConvertToDisplay2(this.Symbol, lTradePrice, true, DigitSize);

                //20151215: 增加 Change (漲跌) 與 ChangePercent (漲跌百分比) 欄位
                long lChange = quote.Change;
                // Stays null when lChange is long.MinValue, so ShowChange is then set to null
                // rather than "-".
                string strChgValue = null;
                if (lChange != long.MinValue)
                {
                    if (lChange > 0)
                    {
                        // A positive change gets a leading ▲. The Replace removes a "0 " that sits
                        // directly after the arrow in the formatted text.
                        strChgValue = string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay2(this.Symbol, lChange, true, DigitSize)).Replace("▲0 ", "▲");
                    }
                    else if (lChange < 0)
                    {
                        // A negative change is formatted from its absolute value behind ▼. lChange
                        // cannot be long.MinValue here, so Math.Abs cannot overflow.
                        strChgValue = string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay2(this.Symbol, Math.Abs(lChange), true, DigitSize)).Replace("▼0 ", "▼");
                    }
                    else
                    {
                        strChgValue = "-";
                    }
                }
                this.ShowChange = strChgValue;

                // Volume is shown as plain integer text, without ConvertToDisplay2. Zero, negative
                // and long.MinValue volumes all show "-".
                this.ShowTradeVolume = ((quote.TradeVolume <= 0) || (quote.TradeVolume == long.MinValue)) ? "-" : quote.TradeVolume.ToString();

                // The color helpers compare prices against this reference, which falls back to the
                // previous close when the reference is absent. If both are absent, long.MinValue
                // is passed on.
                long lReferncePrice = quote.ReferencePrice;
                if (lReferncePrice == long.MinValue)
                {
                    lReferncePrice = quote.YClosedPrice;
                }

                long lUpLimit = quote.UpperLimitPrice;
                long lDownLimit = quote.LowerLimitPrice;
                // The length of this text decides whether it is parsed as a date or shown as it
                // is.
                string strMMYYYY_End = TCoreAPI.Util.GetExpirationDate(this.Symbol);
                // 先判斷是否是數字或期貨代碼合約年份
                if (strMMYYYY_End.Length >= 8)
                {
                    // With eight or more characters, the characters at positions 2–7 are read as
                    // year, month and day pairs and joined as yy/MM/dd. Anything before position 2
                    // or after position 7 is ignored.
                    string strEnd = strMMYYYY_End.Substring(2, 2) + "/" + strMMYYYY_End.Substring(4, 2) + "/" + strMMYYYY_End.Substring(6, 2);
                    DateTime today, endday;
                    int totalsec;
                    DateTime tmp = DateTime.Now;
                    tmp = tmp.AddSeconds(+0);
                    // Formatting and reparsing truncates now to midnight, so the subtraction below
                    // counts whole calendar days.
                    today = Convert.ToDateTime(tmp.ToString("yyyy\\/MM\\/dd"));
                    // Prefixing "20" makes a four-digit year. Convert.ToDateTime parses with the
                    // current culture and throws on an invalid date; the catch logs that, and the
                    // color updates are skipped.
                    endday = Convert.ToDateTime("20" + strEnd);
                    // The day count is 0 on the expiry day and negative once the date has passed.
                    totalsec = (endday.Subtract(today)).Days;
                    this.ShowEndDate = string.Format("{0}({1})", strEnd, totalsec);
                }
                else
                {
                    // Shorter non-empty text is shown unchanged, and empty text shows "-".
                    this.ShowEndDate = string.IsNullOrEmpty(strMMYYYY_End) ? "-" : strMMYYYY_End;
                }

                // Each price column gets a foreground, a background and, for bid and ask, a button
                // style. All are computed from the same inputs: first argument 1, the column's own
                // price (bid and ask after the index 70/72 adjustment), the reference price, and
                // the upper and lower limits.
                this.Bid_Foreground = TWStockQuoteModule.GetForegroundColor(1, lBidPrice, lReferncePrice, lUpLimit, lDownLimit);
                this.Bid_Background = TWStockQuoteModule.GetBackgroundColor(1, lBidPrice, lReferncePrice, lUpLimit, lDownLimit);
                this.CompareBidButtonStyle = TWStockQuoteModule.GetButtonStyle(1, lBidPrice, lReferncePrice, lUpLimit, lDownLimit);
                this.Ask_Foreground = TWStockQuoteModule.GetForegroundColor(1, lAskPrice, lReferncePrice, lUpLimit, lDownLimit);
                this.Ask_Background = TWStockQuoteModule.GetBackgroundColor(1, lAskPrice, lReferncePrice, lUpLimit, lDownLimit);
                this.CompareAskButtonStyle = TWStockQuoteModule.GetButtonStyle(1, lAskPrice, lReferncePrice, lUpLimit, lDownLimit);
                this.TradingPrice_Foreground = TWStockQuoteModule.GetForegroundColor(1, lTradePrice, lReferncePrice, lUpLimit, lDownLimit);
                this.TradingPrice_Background = TWStockQuoteModule.GetBackgroundColor(1, lTradePrice, lReferncePrice, lUpLimit, lDownLimit);
                // The Change column passes 0 as the first argument together with the trade price,
                // so its colors follow the last trade rather than lChange.
                this.Change_Foreground = TWStockQuoteModule.GetForegroundColor(0, lTradePrice, lReferncePrice, lUpLimit, lDownLimit);
                this.Change_Background = TWStockQuoteModule.GetBackgroundColor(0, lTradePrice, lReferncePrice, lUpLimit, lDownLimit);
                this.HighPrice_Foreground = TWStockQuoteModule.GetForegroundColor(1, lTodayPrice, lReferncePrice, lUpLimit, lDownLimit);
                this.HighPrice_Background = TWStockQuoteModule.GetBackgroundColor(1, lTodayPrice, lReferncePrice, lUpLimit, lDownLimit);
                this.LowPrice_Foreground = TWStockQuoteModule.GetForegroundColor(1, lBottomPrice, lReferncePrice, lUpLimit, lDownLimit);
                this.LowPrice_Background = TWStockQuoteModule.GetBackgroundColor(1, lBottomPrice, lReferncePrice, lUpLimit, lDownLimit);
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failing quote does not reach the
                // caller.
                this.WriteLog(string.Format("{0}", ex), bIsException: true);                
            }
        }

        /// <summary>
        /// Prefixes the message with the class tag and, through CallerMemberName, the calling
        /// member's name. It then hands the message to TWStockQuoteModule.WriteLog together with
        /// this instance.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            TWStockQuoteModule.WriteLog("[CompareDataViewModel]" + "[" + strCaller + "]" + strMsg, this, bIsException);
        }

        /// <summary>
        /// Single backing store behind every property of this view model.
        /// </summary>
        private CompareData m_objModel = new CompareData();
        public CompareDataViewModel()
        {

        }
    }
}
