/*
 * Holds one heatmap tile's quote state and turns each QuoteDataFuture update into display strings,
 * numbers and a background brush. Every public property reads and writes a shared QuoteData model
 * and raises a change notification only when the new value differs from the stored one. Update
 * fills the change, percent, volume, symbol number and tooltip from the quote. SetColor then maps
 * the stored percent onto the Up/Down threshold bands, so it shows the latest quote only if it
 * runs after Update. Exceptions in either method are caught and passed to WriteLog instead of
 * being rethrown.
 */
using TCoreAPI;
using System;
using System.Windows;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TWStockHeatmap.ViewModels;
using TWStockHeatmap.Models;
using ProductSelector2.ViewModel;
using GarviRex;


namespace TWStockHeatmap.ViewModels
{
    public class QuoteDataViewModel : ViewModelBase
    {
        /// <summary>
        /// Backing store for every property below; the view model keeps no other copy of the
        /// values.
        /// </summary>
        QuoteData m_objModel = new QuoteData();
        #region ===== global =====
        /// <summary>
        /// Each property follows the same pattern: compare with the model value, return early when
        /// equal, otherwise store it and raise OnPropertyChanged with the property's name.
        /// Assigning an equal value therefore never notifies bindings.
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
        /// Passed with Symbol to Util.ConvertToDisplay2 when Update formats the raw change, so it
        /// must be set before Update runs.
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
        public string ToolTip
        {
            get { return m_objModel.ToolTip; }
            set
            {
                if (m_objModel.ToolTip == value)
                {
                    return;
                }

                m_objModel.ToolTip = value;
                OnPropertyChanged("ToolTip");
            }
        }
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
        public string ShowSymbolNumber
        {
            get { return m_objModel.ShowSymbolNumber; }
            set
            {
                if (m_objModel.ShowSymbolNumber == value)
                {
                    return;
                }

                m_objModel.ShowSymbolNumber = value;
                OnPropertyChanged("ShowSymbolNumber");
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
        /// <summary>
        /// Holds the absolute percent with two decimals; the sign is kept apart in
        /// ShowChangeUpOrDown.
        /// </summary>
        public string ShowChangePercent
        {
            get { return m_objModel.ShowChangePercent; }
            set
            {
                if (m_objModel.ShowChangePercent == value)
                {
                    return;
                }

                m_objModel.ShowChangePercent = value;
                OnPropertyChanged("ShowChangePercent");
            }
        }
        public string ShowChangeUpOrDown
        {
            get { return m_objModel.ShowChangeUpOrDown; }
            set
            {
                if (m_objModel.ShowChangeUpOrDown == value)
                {
                    return;
                }

                m_objModel.ShowChangeUpOrDown = value;
                OnPropertyChanged("ShowChangeUpOrDown");
            }
        }
        /// <summary>
        /// Raw volume from the last quote; long.MinValue is stored as 0, and every other value is
        /// stored unchanged.
        /// </summary>
        public long LongTradeVolume
        {
            get { return m_objModel.LongTradeVolume; }
            set
            {
                if (m_objModel.LongTradeVolume == value)
                {
                    return;
                }

                m_objModel.LongTradeVolume = value;
                OnPropertyChanged("LongTradeVolume");
            }
        }
        /// <summary>
        /// Set on every Update, so it can hold long.MinValue when the quote had no change value,
        /// even though ShowChange and douChange keep their earlier values.
        /// </summary>
        public long LongChange
        {
            get { return m_objModel.LongChange; }
            set
            {
                if (m_objModel.LongChange == value)
                {
                    return;
                }

                m_objModel.LongChange = value;
                OnPropertyChanged("LongChange");
            }
        }

        public double douTradeVolume
        {
            get { return m_objModel.douTradeVolume; }
            set
            {
                if (m_objModel.douTradeVolume == value)
                {
                    return;
                }

                m_objModel.douTradeVolume = value;
                OnPropertyChanged("douTradeVolume");
            }
        }
        /// <summary>
        /// The change parsed back from its display string, so it carries whatever scaling
        /// ConvertToDisplay2 applies; it is 0 when that string does not parse.
        /// </summary>
        public double douChange
        {
            get { return m_objModel.douChange; }
            set
            {
                if (m_objModel.douChange == value)
                {
                    return;
                }

                m_objModel.douChange = value;
                OnPropertyChanged("douChange");
            }
        }
        public double douChangePercent
        {
            get { return m_objModel.douChangePercent; }
            set
            {
                if (m_objModel.douChangePercent == value)
                {
                    return;
                }

                m_objModel.douChangePercent = value;
                OnPropertyChanged("douChangePercent");
            }
        }
        /// <summary>
        /// Only SetColor assigns this, from the brushes defined on TWStockHeatmapModule.
        /// </summary>
        public Brush Change_Background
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
        /// <summary>
        /// Up1..Up3 and Down1..Down3 are the percent boundaries SetColor compares against; its
        /// bands assume Up1 &lt; Up2 &lt; Up3 and Down1 &gt; Down2 &gt; Down3.
        /// </summary>
        public double Up1
        {
            get { return m_objModel.Up1; }
            set
            {
                if (m_objModel.Up1 == value)
                {
                    return;
                }

                m_objModel.Up1 = value;
                OnPropertyChanged("Up1");
            }
        }
        public double Up2
        {
            get { return m_objModel.Up2; }
            set
            {
                if (m_objModel.Up2 == value)
                {
                    return;
                }

                m_objModel.Up2 = value;
                OnPropertyChanged("Up2");
            }
        }
        public double Up3
        {
            get { return m_objModel.Up3; }
            set
            {
                if (m_objModel.Up3 == value)
                {
                    return;
                }

                m_objModel.Up3 = value;
                OnPropertyChanged("Up3");
            }
        }
        public double Down1
        {
            get { return m_objModel.Down1; }
            set
            {
                if (m_objModel.Down1 == value)
                {
                    return;
                }

                m_objModel.Down1 = value;
                OnPropertyChanged("Down1");
            }
        }
        public double Down2
        {
            get { return m_objModel.Down2; }
            set
            {
                if (m_objModel.Down2 == value)
                {
                    return;
                }

                m_objModel.Down2 = value;
                OnPropertyChanged("Down2");
            }
        }
        public double Down3
        {
            get { return m_objModel.Down3; }
            set
            {
                if (m_objModel.Down3 == value)
                {
                    return;
                }

                m_objModel.Down3 = value;
                OnPropertyChanged("Down3");
            }
        }
        #endregion

        #region ==== Public method ====
        public void Update(QuoteDataFuture quote)
        {
            try
            {
                // Points dataObj at this view model; after the first Update the setter's equality
                // check makes this a no-op.
                dataObj = this;

                double douLastData = 0;
                long logChange = quote.Change;
                this.LongChange = logChange;
                // long.MinValue marks a quote with no change value, so ShowChange and douChange
                // are left as they were.
                if (logChange != long.MinValue)
                {
                    if (logChange > 0)
                    {
                        // Positive and negative changes go through the same formatter, which
                        // receives the sign in the raw value.
                        this.ShowChange = Util.ConvertToDisplay2(this.Symbol ,logChange, true, DigitSize);
                    }
                    else if (logChange < 0)
                    {
                        this.ShowChange = Util.ConvertToDisplay2(this.Symbol, logChange, true, DigitSize);
                    }
                    else if (logChange == 0)
                    {
                        // Zero is written as a fixed string rather than passed to the formatter.
                        this.ShowChange = "0.00";
                    }
                    else
                    {
                        this.ShowChange = "-";
                    }
                    // double.TryParse sets douLastData to 0 when the display string cannot be
                    // parsed, so douChange becomes 0 rather than keeping its old value.
                    double.TryParse(Util.ConvertToDisplay2(this.Symbol, logChange, true, DigitSize), out douLastData);
                    this.douChange = douLastData;
                }

                var YClosedPrice = quote.ReferencePrice;    //參考價
                if (YClosedPrice == long.MinValue)          //如果參考價沒有在這個商品的資訊中,改用昨收價.
                    YClosedPrice = quote.YClosedPrice;

                // Percent change is Change divided by the reference price, times 100. For example,
                // a change of 150 on a reference price of 5000 gives 3.0. Both values are raw
                // longs, so any scale they share cancels out. If ShowChange is still null (Change
                // was long.MinValue on every update so far) or is "-", the percent is forced to 0.
                // It is also forced to 0 when this quote carries no change value.
                this.douChangePercent = ((logChange == long.MinValue || this.ShowChange == null || this.ShowChange.Equals("-"))) ? 0 : ((double)logChange / (double)YClosedPrice * 100);
                // Splits the percent into an unsigned text and a sign, for example -1.5 gives
                // ShowChangePercent "1.50" and ShowChangeUpOrDown "-".
                if (douChangePercent < 0)
                {
                    this.ShowChangePercent = string.Format("{0:0.00}", Math.Abs(douChangePercent));
                    this.ShowChangeUpOrDown = "-";
                }
                else if (douChangePercent > 0)
                {
                    this.ShowChangePercent = string.Format("{0:0.00}", douChangePercent);
                    this.ShowChangeUpOrDown = "+";
                }
                else if (douChangePercent == 0)
                {
                    // Zero gets no sign so the display shows just "0.00".
                    this.ShowChangePercent = "0.00";
                    this.ShowChangeUpOrDown = "";
                }
                else
                {
                    // Reached only when douChangePercent is NaN, for example 0 divided by a zero
                    // reference price, since NaN fails all three comparisons above.
                    this.ShowChangePercent = "-";
                    this.ShowChangeUpOrDown = "";
                }

                // Zero, negative and missing volumes all display as "-".
                this.ShowTradeVolume = (quote.TradeVolume <= 0 || quote.TradeVolume == long.MinValue) ? "-" : quote.TradeVolume.ToString();
                this.LongTradeVolume = quote.TradeVolume == long.MinValue ? 0 : quote.TradeVolume;

                // Round-trips the long through its string form to get the same value as a double;
                // a parse failure would leave 0.
                double.TryParse(this.LongTradeVolume.ToString(), out douLastData);
                this.douTradeVolume = douLastData;

                // The text at index 1 of the quote is treated as the symbol name, and the first
                // run of digits in it becomes ShowSymbolNumber.
                string strSymbolName = quote.GetStringFromIndex(1).ToString();
                this.ShowSymbolNumber = GetNumber(strSymbolName);

                // ShowSymbolName is not set by Update, so the tooltip uses whatever name was
                // assigned to the tile earlier.
                this.ToolTip = this.ShowSymbolName + "\n成交量 : " + this.ShowTradeVolume +"\n漲跌 : "+ this.ShowChange;
            }
            catch (Exception ex)
            {
                // Properties assigned before the exception keep their new values, so a failed
                // Update can leave the tile partly refreshed.
                WriteLog(string.Format("{0}", ex), true, "Update");
            }
        }

        /// <summary>字串比對,取出第一組數字 </summary>
        /// <param name="symbolName">商品名稱</param>
        /// <return>回傳第一組數字,找不到時回傳空字串</return>
        private string GetNumber(string symbolName)
        {
            try
            {
                // Takes the first run of digits, for example "ABC123XY45" gives "123". A null name
                // makes Regex.Matches throw, which is logged and ends in the empty-string return.
                MatchCollection objMatches = Regex.Matches(symbolName, @"\d+");

                foreach (Match match in objMatches)
                {
                    // Returns on the first match, so later digit runs are ignored.
                    return match.Value;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "GetNumber");
            }

            // Reached when the name contains no digits or the match threw.
            return "";
        }

        /// <summary>檢查背景色 </summary>
        public void SetColor()
        {
            try
            {
                double currentData = 0;
                // Rounds the percent to two decimals before comparing, so for example 2.996
                // becomes 3.00 and lands in the band starting at Up3 = 3. Format and parse use the
                // same current culture.
                double.TryParse(string.Format("{0:0.00}", douChangePercent), out currentData);

                // Neutral band is strictly between Down1 and Up1; a value exactly equal to Up1 or
                // Down1 falls into the first up or down band instead.
                if (currentData < Up1 && currentData > Down1)
                {
                    this.Change_Background = TWStockHeatmapModule.Background_Par;
                }
                else if (currentData >= Up1 && currentData < Up2)
                {
                    this.Change_Background = TWStockHeatmapModule.Background_Up_1;
                }
                else if (currentData >= Up2 && currentData < Up3)
                {
                    this.Change_Background = TWStockHeatmapModule.Background_Up_2;
                }
                else if (currentData >= Up3)
                {
                    this.Change_Background = TWStockHeatmapModule.Background_Up_3;
                }
                else if (currentData <= Down1 && currentData > Down2)
                {
                    this.Change_Background = TWStockHeatmapModule.Background_Down_1;
                }
                else if (currentData <= Down2 && currentData > Down3)
                {
                    this.Change_Background = TWStockHeatmapModule.Background_Down_2;
                }
                else if (currentData <= Down3)
                {
                    // If none of the branches match, such as when the thresholds are not ordered
                    // as assumed, Change_Background keeps its previous brush.
                    this.Change_Background = TWStockHeatmapModule.Background_Down_3;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "SetColor");
            }                
        }
        #endregion

        #region ==== Private method ====
        /// <summary>記錄除錯訊息 </summary>
        /// <param name="strMsg">訊息內容</param>
        /// <param name="bIsException">是否為例外訊息</param>
        /// <param name="strCaller">呼叫來源</param>
        private void WriteLog(string strMsg, Boolean bIsException = false, [CallerMemberName] string strCaller = null)
        {
            // Prefixes each message with the class name and the caller in brackets, for example
            // "[QuoteDataViewModel][Update]". Every call site in this class passes the caller name
            // explicitly, so CallerMemberName supplies it only when it is omitted.
            TWStockHeatmapModule.WriteLog("[QuoteDataViewModel]["  + strCaller + "]" + strMsg, this, bIsException);
        }
        #endregion


    }
}
