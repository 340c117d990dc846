/*
 * Holds one option contract's quote row for a WPF view. Every property stores its value, returns
 * early on an equal assignment, and raises PropertyChanged so bindings refresh. Setters for trade
 * price, bid, ask and the three IV fields call matching ChangeXColor methods. Each of those either
 * computes a settled color code from the quote (type 0, or whenever the display setting
 * UpdateChangeColor is "0"), or paints a highlight and arms a one-shot System.Threading.Timer
 * whose callback repeats the call with type 0 about one second later. Timers are created lazily,
 * rescheduled through Change and released by DisposeAllTimer, while some getters derive display
 * text or sizes from stored values.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using TCore.PublicDom;
using System.Threading;

namespace RenteTo
{
    /// <summary>
    /// The constructor dereferences the owning control, its TargetQuoteControl and its
    /// TQuoteControl, so a null there throws during construction. Later color methods read the
    /// control's mCommon settings inside try blocks, so failures there are logged rather than
    /// thrown.
    /// </summary>
    public class OptionData : INotifyPropertyChanged
    {
        /// <summary>
        /// Owning control. It supplies the chart-button flag and font size at construction and the
        /// UpdateChangeColor setting read on every color change.
        /// </summary>
        public UserControl1 globalUserControl;

        /// <summary>
        /// Delay in milliseconds before a highlighted cell reverts. Each highlight arms its timer
        /// with this due time and a period of 0, so the callback runs once, 1000 ms after the
        /// latest update.
        /// </summary>
        private int timer_time = 1000;
        /// <summary>
        /// One timer per highlighted column. Each stays null until its first highlight, is reused
        /// through Change afterwards, and is set back to null by DisposeAllTimer, after which the
        /// next highlight builds a new one.
        /// </summary>
        private Timer bidColorTimer;
        private Timer askColorTimer;
        private Timer priceColorTimer;
        private Timer ivColorTimer;
        private Timer bivColorTimer;
        private Timer sivColorTimer;

        #region implement INotifyPropertyChanged data update notification
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name and does nothing when no handler is attached.
        /// Names must match the bound property names exactly, including derived ones such as
        /// OpenInterestChange and PositionString, which have no backing field of their own.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));

            }
        }
        #endregion
                
        #region 資料欄位
        /// <summary>
        /// Backing fields for the bound properties. Prices, greeks and IV values are kept as the
        /// strings assigned, and only the color methods and IV setters parse them into numbers.
        /// </summary>
        private string _Symbol;
        private decimal _StrikePrice;
        private string _Ask;
        private string _Bid;
        private int _AskVolume;
        private int _BidVolume;
        private string _Change;
        private string _ChangePercent;
        private string _TradingPrice;
        private string _ReferencePrice;
        private string _OpeningPrice;
        private string _HighPrice;
        private string _LowPrice;
        private string _YClosedPrice;
        private string _UpperLimitPrice;
        private string _LowerLimitPrice;
        private string _TradeQuantity;
        private string _TradeVolume;
        private string _YTradeVolume;
        private string _Delta;
        private string _Gamma;
        private string _Theta;
        private string _Vega;
        private string _Rho;
        private string _TimeValue;
        private string _InnerValue;
        private string _Theory;
        private string _IV;
        private string _IVChange;
        private string _HV20;
        private string _SettlementPrice;
        private string _SecurityName;
        private string _Month;
        private string _CallPut;
        private int _OpenInterest;
        private int _YOpenInterest;
        private string _BIV;
        private string _SIV;

        // 隱含波動率(預估趨勢用)
        private string _PreIV;

        /// <summary>
        /// _BarValue and _MaxBarValue are the inputs, and _BarValueRatio is recomputed from them
        /// whenever either one changes.
        /// </summary>
        private double _BarValue = default(double);
        private double _MaxBarValue = default(double);
        private double _BarValueRatio = default(double);

        private string _EndDate;
        private string _UpdateTime;
        private string _Margin;
        private int _Position;
        private int _BuyPosition;
        private int _SellPosition;
        private string _Leverage;
        private string _RealLeverage;
        private string _PremiumRate;
        private string _BreakEvenRate;
        private string _SellNakedRate;
        private string _TradeSymbol;
        private string _SetPRIADJ;
        private string _EndDateString;
        /// <summary>
        /// Integer color codes for binding. Depending on the column, they come from
        /// Common.getColorType, Common.Price_Status or BgColor_Option, each cast to int.
        /// </summary>
        private int _ColorTrade;
        private int _ColorChange;
        private int _ColorAsk;
        private int _ColorBid;
        private int _ColorSettlement;
        private int _ColorDelta;
        private int _ColorGamma;
        private int _ColorTheta;
        private int _ColorVega;
        private int _ColorRho;
        private int _ColorOpeningPrice;
        private int _ColorHighPrice;
        private int _ColorLowPrice;
        private int _ColorYClosedPrice;
        private int _ColorUpperLimitPrice;
        private int _ColorLowerLimitPrice;
        private int _ColorPosition;
        private int _ColorIV;
        private int _ColorBIV;
        private int _ColorSIV;

        /// <summary>
        /// Bid/ask presentation state, starting as the arrow cursor. The constructor overwrites all
        /// four values from the chart-button setting.
        /// </summary>
        private Cursor _BidAskCursor = Cursors.Arrow;
        private string _BidAskDecorations;
        private Visibility _BidAskButtonVisibility;
        private Visibility _BidAskTextVisibility;
        /// <summary>
        /// Holds the raw font size; the BidAskButtonMaxHeight getter adds padding to it on every
        /// read.
        /// </summary>
        private double _BidAskButtonMaxHeight;
        private string _ProductStatus;
        /// <summary>
        /// The constructor starts this at -1 and ProductStatus at an empty string.
        /// </summary>
        private int _IntProductStatus;

        /// <summary>
        /// Plain long and string values with no color or derived logic attached; each only notifies
        /// under its own name.
        /// </summary>
        private long _lSimPrice;
        private long _lSimVolume;
        private long _lSimChange;
        private string _strSymbol;
        private long _lReferencePrice;

        /// <summary>
        /// Refers to this instance after construction. Its setter raises no notification.
        /// </summary>
        private object _dataobj;


        /// <summary>
        /// Stores the symbol and strike directly in the backing fields, so no PropertyChanged is
        /// raised. It then fixes the bid/ask presentation from the owning control's settings.
        /// </summary>
        public OptionData(string symbol, decimal strikeprice, UserControl1 input)
        {
            this.globalUserControl = input;

            this._Symbol = symbol;
            this._StrikePrice = strikeprice;

            // With the chart button enabled, bid and ask show as an underlined button with a hand
            // cursor; otherwise they show as plain text with the arrow cursor. Exactly one of the
            // two visibilities is Visible either way.
            if (globalUserControl.TargetQuoteControl.showTechChartButton)
            {
                this._BidAskCursor = Cursors.Hand;
                this._BidAskDecorations = "underline";
                this._BidAskButtonVisibility = Visibility.Visible;
                this._BidAskTextVisibility = Visibility.Collapsed;
            }
            else
            {
                this._BidAskCursor = Cursors.Arrow;
                this._BidAskDecorations = "";
                this._BidAskButtonVisibility = Visibility.Collapsed;
                this._BidAskTextVisibility = Visibility.Visible;
            }
            // Stores the font size as is. The BidAskButtonMaxHeight getter turns it into a height,
            // so 14 becomes 24.
            this._BidAskButtonMaxHeight = globalUserControl.TQuoteControl.fontsize;

            // Writes straight to the fields, so these initial values raise no notification.
            this._ProductStatus = "";
            this._IntProductStatus = -1;
            this._dataobj = this;
        }

        // 將timer重置停用
        public void DisposeAllTimer()
        {
            // Disposes each timer that exists and nulls its field, so a later highlight makes the
            // matching SetXColorTimer create a fresh timer. A callback already queued on the
            // thread pool can still run after Dispose, which only recomputes a settled color. Any
            // exception is logged, not rethrown.
            try
            {
                if (bidColorTimer != null)
                {
                    bidColorTimer.Dispose();
                    bidColorTimer = null;
                }
                if (askColorTimer != null)
                {
                    askColorTimer.Dispose();
                    askColorTimer = null;
                }
                if (priceColorTimer != null)
                {
                    priceColorTimer.Dispose();
                    priceColorTimer = null;
                }
                if (ivColorTimer != null)
                {
                    ivColorTimer.Dispose();
                    ivColorTimer = null;
                }
                if (bivColorTimer != null)
                {
                    bivColorTimer.Dispose();
                    bivColorTimer = null;
                }
                if (sivColorTimer != null)
                {
                    sivColorTimer.Dispose();
                    sivColorTimer = null;
                }
            }
            catch (Exception ex)
            {
                // Logs message and stack trace at LOG_INFO, and the method returns normally.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, null, new string[] {ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Creates the bid timer on first use or reschedules the existing one. Callers pass
        /// timer_time and leave periodTime at 0, so it fires once. Rescheduling before it fires
        /// pushes the revert back, so a burst of bid updates keeps the cell highlighted until 1000
        /// ms after the last one.
        /// </summary>
        private void SetBidColorTimer(int dueTime = 0, int periodTime = 0)
        {
            try
            {
                if (bidColorTimer == null)
                {
                    bidColorTimer = new Timer(DoChangeBidColor, null, dueTime, periodTime);
                }
                else
                {
                    bidColorTimer.Change(dueTime, periodTime);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        
        /// <summary>
        /// Timer callback, run on a thread-pool thread. It recomputes the settled color with type
        /// 0, so the resulting ColorBid notification is raised from that thread.
        /// </summary>
        private void DoChangeBidColor(Object state)
        {
            ChangeBidColor(0);
        }
        
        /// <summary>
        /// Type 0 computes the settled color; 1 (new quote) and 2 (timer) paint SKYBLUE and arm the
        /// revert timer. When UpdateChangeColor is "0", highlighting is off and every type computes
        /// the settled color directly, with no timer involved.
        /// </summary>
        public void ChangeBidColor(int type)
        {
            try
            {
                // 系統設定中的[最新成交價、內行、外行變色條件]改為由左上角[系統設定]的[資料顯示設定]控制
                if (type == 0 || globalUserControl.mCommon.UpdateChangeColor == "0")
                {
                    // Bid, reference and both limit strings are each converted through
                    // ConvertToTrade for this symbol. Common.getColorType then classifies the bid
                    // against them, and the returned code goes to ColorBid.
                    decimal dBid = (decimal)TCoreAPI.Util.ConvertToTrade(this.Symbol, this.Bid);
                    decimal dReferencePrice = (decimal)TCoreAPI.Util.ConvertToTrade(this.Symbol, this.ReferencePrice);
                    decimal dUpperLimitPrice = (decimal)TCoreAPI.Util.ConvertToTrade(this.Symbol, this.UpperLimitPrice);
                    decimal dLowerLimitPrice = (decimal)TCoreAPI.Util.ConvertToTrade(this.Symbol, this.LowerLimitPrice);

                    int colortype = Common.getColorType(1, dBid, dReferencePrice, dUpperLimitPrice, dLowerLimitPrice);
                    this.ColorBid = colortype;
                }
                else
                {
                    // Types 1 and 2 both paint SKYBLUE; any other nonzero type leaves ColorBid
                    // unchanged but still reaches the timer call below.
                    if (type == 1)// 新報價
                    {
                        this.ColorBid = (int)Common.Price_Status.SKYBLUE;
                    }
                    else if (type == 2) // Timer觸發
                    {
                        this.ColorBid = (int)Common.Price_Status.SKYBLUE;
                    }
                    // Arms or postpones the one-shot revert, whose callback calls this method
                    // again with type 0.
                    SetBidColorTimer(timer_time);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same create-or-reschedule pattern as SetBidColorTimer, applied to the ask column's
        /// timer.
        /// </summary>
        private void SetAskColorTimer(int dueTime = 0, int periodTime = 0)
        {
            try
            {
                if (askColorTimer == null)
                {
                    askColorTimer = new Timer(DoChangeAskColor, null, dueTime, periodTime);
                }
                else
                {
                    askColorTimer.Change(dueTime, periodTime);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Timer callback that reverts the ask cell by recomputing its color with type 0.
        /// </summary>
        private void DoChangeAskColor(Object state)
        {
            ChangeAskColor(0);
        }

        /// <summary>
        /// Mirrors ChangeBidColor for the ask price. The Ask setter calls it with 1, and reference
        /// or limit price changes call it with 0.
        /// </summary>
        public void ChangeAskColor(int type)
        {
            try
            {
                // 系統設定中的[最新成交價、內行、外行變色條件]改為由左上角[系統設定]的[資料顯示設定]控制
                if (type == 0 || globalUserControl.mCommon.UpdateChangeColor == "0")
                {
                    // Conversion and classification match the bid path, with Ask as the compared
                    // price and ColorAsk as the target.
                    decimal dAsk = (decimal)TCoreAPI.Util.ConvertToTrade(this.Symbol, this.Ask);
                    decimal dReferencePrice = (decimal)TCoreAPI.Util.ConvertToTrade(this.Symbol, this.ReferencePrice);
                    decimal dUpperLimitPrice = (decimal)TCoreAPI.Util.ConvertToTrade(this.Symbol, this.UpperLimitPrice);
                    decimal dLowerLimitPrice = (decimal)TCoreAPI.Util.ConvertToTrade(this.Symbol, this.LowerLimitPrice);
                    int colortype = Common.getColorType(1, dAsk, dReferencePrice, dUpperLimitPrice, dLowerLimitPrice);
                    this.ColorAsk = colortype;
                }
                else
                {
                    if (type == 1)// 新報價
                    {
                        this.ColorAsk = (int)Common.Price_Status.SKYBLUE;
                    }
                    else if (type == 2) // Timer觸發
                    {
                        this.ColorAsk = (int)Common.Price_Status.SKYBLUE;
                    }
                    // Re-arms the ask revert; repeated ask quotes keep pushing it back by
                    // timer_time.
                    SetAskColorTimer(timer_time);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Same create-or-reschedule pattern, for the trade price column's timer.
        /// </summary>
        private void SetPriceColorTimer(int dueTime = 0, int periodTime = 0)
        {
            try
            {
                if (priceColorTimer == null)
                {
                    priceColorTimer = new Timer(DoChangePriceColor, null, dueTime, periodTime);
                }
                else
                {
                    priceColorTimer.Change(dueTime, periodTime);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Timer callback that reverts ColorTrade to the settled code.
        /// </summary>
        private void DoChangePriceColor(Object state)
        {
            ChangePriceColor(0);
        }

        /// <summary>
        /// Driven by TradingPrice with type 1, and by reference or limit price changes and its own
        /// timer with type 0. Its settled code is written to ColorTrade.
        /// </summary>
        public void ChangePriceColor(int type)
        {
            try
            {
                // 系統設定中的[最新成交價、內行、外行變色條件]改為由左上角[系統設定]的[資料顯示設定]控制
                if (type == 0 || globalUserControl.mCommon.UpdateChangeColor == "0")
                {
                    // The last trade price is the compared value. The reference and limit
                    // conversions are the same as in the bid and ask paths.
                    decimal dPrice = (decimal)TCoreAPI.Util.ConvertToTrade(this.Symbol, this.TradingPrice);
                    decimal dReferencePrice = (decimal)TCoreAPI.Util.ConvertToTrade(this.Symbol, this.ReferencePrice);
                    decimal dUpperLimitPrice = (decimal)TCoreAPI.Util.ConvertToTrade(this.Symbol, this.UpperLimitPrice);
                    decimal dLowerLimitPrice = (decimal)TCoreAPI.Util.ConvertToTrade(this.Symbol, this.LowerLimitPrice);

                    int colortype = Common.getColorType(1, dPrice, dReferencePrice, dUpperLimitPrice, dLowerLimitPrice);
                    this.ColorTrade = colortype;
                }
                else
                {
                    if (type == 1)// 新報價
                    {
                        this.ColorTrade = (int)Common.Price_Status.SKYBLUE;
                    }
                    else if (type == 2) // Timer觸發
                    {
                        this.ColorTrade = (int)Common.Price_Status.SKYBLUE;
                    }
                    // Arms or postpones the one-shot revert of the trade price cell.
                    SetPriceColorTimer(timer_time);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        // 隱含波動率(IV)變色
        private void SetIVColorTimer(int dueTime = 0, int periodTime = 0)
        {
            // Create-or-reschedule for the IV column's timer, used one-shot like the other
            // columns.
            try
            {
                if (ivColorTimer == null)
                {
                    ivColorTimer = new Timer(DoChangeIVColor, null, dueTime, periodTime);
                }
                else
                {
                    ivColorTimer.Change(dueTime, periodTime);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Timer callback that recomputes the settled IV-versus-PreIV color.
        /// </summary>
        private void DoChangeIVColor(Object state)
        {
            ChangeIVColor(0);
        }
        /// <summary>
        /// The settled IV color compares IV with PreIV rather than with reference or limit prices.
        /// The PreIV setter and the timer call it with 0; the IV setter calls it with the code it
        /// computed.
        /// </summary>
        public void ChangeIVColor(int type)
        {
            try
            {
                // 系統設定中的[最新成交價、內行、外行變色條件]改為由左上角[系統設定]的[資料顯示設定]控制
                if (type == 0 || globalUserControl.mCommon.UpdateChangeColor == "0")
                {
                    // Both values start at 0, so a null or unparseable string counts as 0 in the
                    // comparison.
                    decimal dIV = 0, dPreIV = 0;

                    if (this.IV != null)
                    {
                        // Strips the percent sign before parsing, so "25.30%" parses as 25.30.
                        Decimal.TryParse(this.IV.Replace("%", ""), out dIV);
                    }

                    if (this.PreIV != null)
                    {
                        Decimal.TryParse(this.PreIV.Replace("%", ""), out dPreIV);
                    }

                    // Equal values give Normal, a rise gives Increase and a fall gives Decrease.
                    // For example, IV "25.3%" against PreIV "24.1%" gives Increase, and both null
                    // gives Normal.
                    this.ColorIV = dIV == dPreIV ? (int)TCore.PublicDom.BgColor_Option.Normal : dIV > dPreIV ? (int)TCore.PublicDom.BgColor_Option.Increase : (int)TCore.PublicDom.BgColor_Option.Decrease;
                }
                else
                {
                    // Types 1 and 2 paint SKYBLUE. Any other nonzero type leaves ColorIV as it was
                    // before the timer is armed.
                    if (type == 1)
                    {
                        this.ColorIV = (int)Common.Price_Status.SKYBLUE;
                    }
                    else if (type == 2)
                    {
                        this.ColorIV = (int)Common.Price_Status.SKYBLUE;
                    }
                    // The revert timer lands on the IV-versus-PreIV color computed in the type 0
                    // branch.
                    SetIVColorTimer(timer_time);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Create-or-reschedule for the bid-side IV column's timer.
        /// </summary>
        private void SetBIVColorTimer(int dueTime = 0, int periodTime = 0)
        {
            try
            {
                if (bivColorTimer == null)
                {
                    bivColorTimer = new Timer(DoChangeBIVColor, null, dueTime, periodTime);
                }
                else
                {
                    bivColorTimer.Change(dueTime, periodTime);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Timer callback that resets ColorBIV to its settled value.
        /// </summary>
        private void DoChangeBIVColor(Object state)
        {
            ChangeBIVColor(0);
        }
        /// <summary>
        /// The settled BIV color is always Normal, with no comparison made. A nonzero type paints
        /// SKYBLUE only when it is 1 or 2, then arms the one-shot revert back to Normal.
        /// </summary>
        public void ChangeBIVColor(int type)
        {
            try
            {
                // 系統設定中的[最新成交價、內行、外行變色條件]改為由左上角[系統設定]的[資料顯示設定]控制
                if (type == 0 || globalUserControl.mCommon.UpdateChangeColor == "0")
                {
                    this.ColorBIV = (int)TCore.PublicDom.BgColor_Option.Normal;
                }
                else
                {
                    if (type == 1)
                    {
                        this.ColorBIV = (int)Common.Price_Status.SKYBLUE;
                    }
                    else if (type == 2)
                    {
                        this.ColorBIV = (int)Common.Price_Status.SKYBLUE;
                    }
                    SetBIVColorTimer(timer_time);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Create-or-reschedule for the sell-side IV column's timer.
        /// </summary>
        private void SetSIVColorTimer(int dueTime = 0, int periodTime = 0)
        {
            try
            {
                if (sivColorTimer == null)
                {
                    sivColorTimer = new Timer(DoChangeSIVColor, null, dueTime, periodTime);
                }
                else
                {
                    sivColorTimer.Change(dueTime, periodTime);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Timer callback that resets ColorSIV to its settled value.
        /// </summary>
        private void DoChangeSIVColor(Object state)
        {
            ChangeSIVColor(0);
        }
        /// <summary>
        /// Same behavior as ChangeBIVColor, applied to ColorSIV and its own timer.
        /// </summary>
        public void ChangeSIVColor(int type)
        {
            try
            {
                // 系統設定中的[最新成交價、內行、外行變色條件]改為由左上角[系統設定]的[資料顯示設定]控制
                if (type == 0 || globalUserControl.mCommon.UpdateChangeColor == "0")
                {
                    this.ColorSIV = (int)TCore.PublicDom.BgColor_Option.Normal;
                }
                else
                {
                    if (type == 1)
                    {
                        this.ColorSIV = (int)Common.Price_Status.SKYBLUE;
                    }
                    else if (type == 2)
                    {
                        this.ColorSIV = (int)Common.Price_Status.SKYBLUE;
                    }
                    SetSIVColorTimer(timer_time);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_INFO, null, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        #endregion

        #region 資料屬性
        /// <summary>
        /// Most properties below follow one pattern: return on an equal value, store it, then
        /// notify under their own name. Only the ones noted also trigger color work or extra
        /// notifications.
        /// </summary>
        public string EndDateString { get { return this._EndDateString; } set { if (this._EndDateString == value) { return; } this._EndDateString = value; Notify("EndDateString"); } }
        /// <summary>
        /// Always reads as an empty string. The setter discards its value and raises nothing.
        /// </summary>
        public string RowTitle{get{return "";} set{}}

        public string Symbol { get { return this._Symbol; } set { if (this._Symbol == value) { return; } this._Symbol = value; Notify("Symbol"); } }
        public decimal StrikePrice { get { return this._StrikePrice; } set { if (this._StrikePrice == value) { return; } this._StrikePrice = value; Notify("StrikePrice"); } }
        /// <summary>
        /// A changed ask notifies, then calls ChangeAskColor with 1. The cell turns SKYBLUE and
        /// reverts after timer_time, or is colored at once when UpdateChangeColor is "0".
        /// </summary>
        public string Ask { get { return this._Ask; } set { if (this._Ask == value) { return; } this._Ask = value; Notify("Ask"); this.ChangeAskColor(1); } }
        /// <summary>
        /// Same highlight flow as Ask, for the bid column through ChangeBidColor.
        /// </summary>
        public string Bid { get { return this._Bid; } set { if (this._Bid == value) { return; } this._Bid = value; Notify("Bid"); this.ChangeBidColor(1); } }
        public int AskVolume { get { return this._AskVolume; } set { if (this._AskVolume == value) { return; } this._AskVolume = value; Notify("AskVolume"); } }
        public int BidVolume { get { return this._BidVolume; } set { if (this._BidVolume == value) { return; } this._BidVolume = value; Notify("BidVolume"); } }
        public string Change { get { return this._Change; } set { if (this._Change == value) { return; } this._Change = value; Notify("Change"); } }
        /// <summary>
        /// Reads "0.00%" as an empty string so unchanged rows show a blank. The stored value and
        /// the equality check still use the raw string.
        /// </summary>
        public string ChangePercent { get { return (this._ChangePercent == "0.00%") ? "" : this._ChangePercent; } set { if (this._ChangePercent == value) { return; } this._ChangePercent = value; Notify("ChangePercent"); } }
        /// <summary>
        /// A new trade price highlights the trade cell through ChangePriceColor with type 1.
        /// </summary>
        public string TradingPrice { get { return this._TradingPrice; } set { if (this._TradingPrice == value) { return; } this._TradingPrice = value; Notify("TradingPrice"); this.ChangePriceColor(1); } }
        /// <summary>
        /// Reference and limit prices are inputs to all three getColorType calls. Changing any of
        /// them recomputes the price, bid and ask colors at once with type 0, with no highlight or
        /// timer.
        /// </summary>
        public string ReferencePrice { get { return this._ReferencePrice; } set { if (this._ReferencePrice == value) { return; } this._ReferencePrice = value; Notify("ReferencePrice"); this.ChangePriceColor(0); this.ChangeBidColor(0); this.ChangeAskColor(0); } }
        public string OpeningPrice { get { return this._OpeningPrice; } set { if (this._OpeningPrice == value) { return; } this._OpeningPrice = value; Notify("OpeningPrice"); } }
        public string HighPrice { get { return this._HighPrice; } set { if (this._HighPrice == value) { return; } this._HighPrice = value; Notify("HighPrice"); } }
        public string LowPrice { get { return this._LowPrice; } set { if (this._LowPrice == value) { return; } this._LowPrice = value; Notify("LowPrice"); } }
        public string YClosedPrice { get { return this._YClosedPrice; } set { if (this._YClosedPrice == value) { return; } this._YClosedPrice = value; Notify("YClosedPrice"); } }
        /// <summary>
        /// Same recomputation as ReferencePrice, because the upper limit is one of the
        /// classification inputs.
        /// </summary>
        public string UpperLimitPrice { get { return this._UpperLimitPrice; } set { if (this._UpperLimitPrice == value) { return; } this._UpperLimitPrice = value; Notify("UpperLimitPrice"); this.ChangePriceColor(0); this.ChangeBidColor(0); this.ChangeAskColor(0); } }
        /// <summary>
        /// Same recomputation as ReferencePrice, for the lower limit.
        /// </summary>
        public string LowerLimitPrice { get { return this._LowerLimitPrice; } set { if (this._LowerLimitPrice == value) { return; } this._LowerLimitPrice = value; Notify("LowerLimitPrice"); this.ChangePriceColor(0); this.ChangeBidColor(0); this.ChangeAskColor(0); } }
        /// <summary>
        /// A stored "0" reads as an empty string; the two volume properties below do the same.
        /// </summary>
        public string TradeQuantity { get { return (this._TradeQuantity == "0") ? "" : this._TradeQuantity; } set { if (this._TradeQuantity == value) { return; } this._TradeQuantity = value; Notify("TradeQuantity"); } }
        public string TradeVolume { get { return (this._TradeVolume == "0") ? "" : this._TradeVolume; } set { if (this._TradeVolume == value) { return; } this._TradeVolume = value; Notify("TradeVolume"); } }
        public string YTradeVolume {get {return (this._YTradeVolume == "0") ? "" : this._YTradeVolume;} set { if (this._YTradeVolume == value) { return; } this._YTradeVolume = value; Notify("YTradeVolume"); } }
        public string Delta { get { return this._Delta; } set { if (this._Delta == value) { return; } this._Delta = value; Notify("Delta"); } }
        public string Gamma { get { return this._Gamma; } set { if (this._Gamma == value) { return; } this._Gamma = value; Notify("Gamma"); } }
        public string Theta { get { return this._Theta; } set { if (this._Theta == value) { return; } this._Theta = value; Notify("Theta"); } }
        public string Vega { get { return this._Vega; } set { if (this._Vega == value) { return; } this._Vega = value; Notify("Vega"); } }
        public string Rho { get { return this._Rho; } set { if (this._Rho == value) { return; } this._Rho = value; Notify("Rho"); } }
        public string TimeValue { get { return this._TimeValue; } set { if (this._TimeValue == value) { return; } this._TimeValue = value; Notify("TimeValue"); } }
        public string InnerValue { get { return this._InnerValue; } set { if (this._InnerValue == value) { return; } this._InnerValue = value; Notify("InnerValue"); } }
        public string Theory { get { return this._Theory; } set { if (this._Theory == value) { return; } this._Theory = value; Notify("Theory"); } }
        /// <summary>
        /// Before storing, compares the incoming IV with the previous one to choose the code passed
        /// to ChangeIVColor.
        /// </summary>
        public string IV
        {
            get { return this._IV; }
            set
            {
                if (this._IV == value) { return; }

                // Both values start at 0, so a null, unparseable or zero value on either side
                // leaves iPriceColor at 0.
                decimal dIV = 0, dFOIV = 0;

                if (value != null)
                {
                    Decimal.TryParse(value.Replace("%", ""), out dIV);
                }

                if (this._IV != null)
                {
                    Decimal.TryParse(this._IV.Replace("%", ""), out dFOIV);
                }

                // 變色代碼
                int iPriceColor = 0;
                // A change is classified only when both values are nonzero. For example, 24.0% to
                // 25.5% gives RED, 25.5% to 24.0% gives GREEN, and a first value replacing null
                // gives 0.
                if ((dIV != 0) && (dFOIV != 0))
                {
                    if (dIV > dFOIV)
                    {
                        iPriceColor = (int)Common.Price_Status.RED;
                    }
                    else if (dIV < dFOIV)
                    {
                        iPriceColor = (int)Common.Price_Status.GREEN;
                    }
                }

                // Storing and notifying come before ChangeIVColor, so that method reads the new IV
                // when it compares against PreIV.
                this._IV = value;
                Notify("IV");
                // With code 0, the settled IV-versus-PreIV color is computed at once. Any other
                // code takes the highlight-and-timer branch unless UpdateChangeColor is "0".
                this.ChangeIVColor(iPriceColor);
            }
        }
        public string IVChange { get { return this._IVChange; } set { if (this._IVChange == value) { return; } this._IVChange = value; Notify("IVChange"); } }
        public string HV20 { get { return this._HV20; } set { if (this._HV20 == value) { return; } this._HV20 = value; Notify("HV20"); } }
        public string SettlementPrice { get { return this._SettlementPrice; } set { if (this._SettlementPrice == value) { return; } this._SettlementPrice = value; Notify("SettlementPrice"); } }
        public string SecurityName { get { return this._SecurityName; } set { if (this._SecurityName == value) { return; } this._SecurityName = value; Notify("SecurityName"); } }
        public string Month { get { return this._Month; } set { if (this._Month == value) { return; } this._Month = value; Notify("Month"); } }
        public string CallPut { get { return this._CallPut; } set { if (this._CallPut == value) { return; } this._CallPut = value; Notify("CallPut"); } }
        /// <summary>
        /// Also notifies OpenInterestChange, which is derived from this value and YOpenInterest.
        /// </summary>
        public int OpenInterest { get { return this._OpenInterest; } set { if (this._OpenInterest == value) { return; } this._OpenInterest = value; Notify("OpenInterest"); Notify("OpenInterestChange"); } }
        /// <summary>
        /// Notifies OpenInterestChange as well, since it is the other operand of the difference.
        /// </summary>
        public int YOpenInterest { get { return this._YOpenInterest; } set { if (this._YOpenInterest == value) { return; } this._YOpenInterest = value; Notify("YOpenInterest"); Notify("OpenInterestChange"); } }
        /// <summary>
        /// OpenInterest minus YOpenInterest; 1500 and 1200 give 300. The setter is ignored.
        /// </summary>
        public int OpenInterestChange { get { return this.OpenInterest - this.YOpenInterest; } set { } }
        /// <summary>
        /// Uses the same previous-versus-new classification as IV and passes the result to
        /// ChangeBIVColor, whose settled color is always Normal.
        /// </summary>
        public string BIV
        {
            get { return this._BIV; }
            set
            {
                if (this._BIV == value) { return; }

                decimal dBIV = 0, dFOBIV = 0;

                if (value != null)
                {
                    Decimal.TryParse(value.Replace("%", ""), out dBIV);
                }

                if (this._BIV != null)
                {
                    Decimal.TryParse(this._BIV.Replace("%", ""), out dFOBIV);
                }

                // 變色代碼
                int iPriceColor = 0;
                // Both sides must be nonzero to get RED or GREEN; otherwise 0 is passed and
                // ColorBIV settles to Normal immediately.
                if ((dBIV != 0) && (dFOBIV != 0))
                {
                    if (dBIV > dFOBIV)
                    {
                        iPriceColor = (int)Common.Price_Status.RED;
                    }
                    else if (dBIV < dFOBIV)
                    {
                        iPriceColor = (int)Common.Price_Status.GREEN;
                    }
                }

                this._BIV = value;
                Notify("BIV");
                this.ChangeBIVColor(iPriceColor);
            }
        }
        /// <summary>
        /// Same previous-versus-new classification as BIV, feeding ChangeSIVColor.
        /// </summary>
        public string SIV
        {
            get { return this._SIV; }
            set
            {
                if (this._SIV == value) { return; }

                decimal dSIV = 0, dFOSIV = 0;

                if (value != null)
                {
                    Decimal.TryParse(value.Replace("%", ""), out dSIV);
                }

                if (this._SIV != null)
                {
                    Decimal.TryParse(this._SIV.Replace("%", ""), out dFOSIV);
                }

                // 變色代碼
                int iPriceColor = 0;
                // As with BIV, a zero on either side yields 0 and an immediate settle to Normal.
                if ((dSIV != 0) && (dFOSIV != 0))
                {
                    if (dSIV > dFOSIV)
                    {
                        iPriceColor = (int)Common.Price_Status.RED;
                    }
                    else if (dSIV < dFOSIV)
                    {
                        iPriceColor = (int)Common.Price_Status.GREEN;
                    }
                }

                this._SIV = value;
                Notify("SIV");
                this.ChangeSIVColor(iPriceColor);
            }
        }

        /// <summary>
        /// PreIV is the baseline that IV is compared against, so changing it recomputes the settled
        /// IV color at once with type 0.
        /// </summary>
        public string PreIV { get { return this._PreIV; } set { if (this._PreIV == value) { return; } this._PreIV = value; Notify("PreIV"); ChangeIVColor(0); } }

        /// <summary>
        /// Setting BarValue updates BarValueRatio. BarValue itself raises no notification, so
        /// bindings see only the ratio change.
        /// </summary>
        public double BarValue
        {
            get { return this._BarValue; }
            set
            {
                if (this._BarValue.Equals(value))
                {
                    return;
                }
                this._BarValue = value;
                // A zero maximum yields a ratio of 0 instead of dividing. Otherwise, for example,
                // 30 with a maximum of 120 gives 0.25.
                if (this._MaxBarValue.Equals(0))
                {
                    this.BarValueRatio = 0;
                }
                else
                {
                    this.BarValueRatio =  (double) _BarValue / _MaxBarValue;
                }
            }
        }

        /// <summary>
        /// Same ratio rule as BarValue. A new maximum rescales the ratio of the current value, and
        /// only BarValueRatio notifies.
        /// </summary>
        public double MaxBarValue
        {
            get { return this._MaxBarValue; }
            set
            {
                if (this._MaxBarValue.Equals(value))
                {
                    return;
                }
                this._MaxBarValue = value;

                if (this._MaxBarValue.Equals(0))
                {
                    this.BarValueRatio = 0;
                }
                else
                {
                    this.BarValueRatio = (double)_BarValue / _MaxBarValue;
                }
            }
        }

        /// <summary>
        /// Notifies only when the computed ratio actually differs from the stored one.
        /// </summary>
        public double BarValueRatio { get { return this._BarValueRatio; } set { if (this._BarValueRatio.Equals(value)) { return; } this._BarValueRatio = value; Notify("BarValueRatio"); } }

        public string EndDate { get { return this._EndDate; } set { if (this._EndDate == value) { return; } this._EndDate = value; Notify("EndDate"); } }
        public string UpdateTime { get { return this._UpdateTime; } set { if (this._UpdateTime == value) { return; } this._UpdateTime = value; Notify("UpdateTime"); } }

        public string Margin { get { return this._Margin; } set { if (this._Margin == value) { return; } this._Margin = value; Notify("Margin"); } }
        /// <summary>
        /// Also notifies PositionString, whose text shows this value.
        /// </summary>
        public int Position { get { return this._Position; } set { if (this._Position == value) { return; } this._Position = value; Notify("Position"); Notify("PositionString"); } }
        /// <summary>
        /// Shows Position as text only when BuyPosition or SellPosition is nonzero, otherwise an
        /// empty string. For example, Position 0 with BuyPosition 2 and SellPosition 2 shows "0".
        /// The setter is ignored.
        /// </summary>
        public string PositionString { get { return (this.BuyPosition != 0 || this.SellPosition != 0) ? this.Position.ToString() : ""; } set { } }
        /// <summary>
        /// Notifies PositionString because its visibility rule depends on the buy and sell
        /// positions.
        /// </summary>
        public int BuyPosition { get { return this._BuyPosition; } set { if (this._BuyPosition == value) { return; } this._BuyPosition = value; Notify("BuyPosition"); Notify("PositionString"); } }
        public int SellPosition { get { return this._SellPosition; } set { if (this._SellPosition == value) { return; } this._SellPosition = value; Notify("SellPosition"); Notify("PositionString"); } }
        public string Leverage { get { return this._Leverage; } set { if (this._Leverage == value) { return; } this._Leverage = value; Notify("Leverage"); } }
        public string RealLeverage { get { return this._RealLeverage; } set { if (this._RealLeverage == value) { return; } this._RealLeverage = value; Notify("RealLeverage"); } }
        public string PremiumRate { get { return this._PremiumRate; } set { if (this._PremiumRate == value) { return; } this._PremiumRate = value; Notify("PremiumRate"); } }
        public string BreakEvenRate { get { return this._BreakEvenRate; } set { if (this._BreakEvenRate == value) { return; } this._BreakEvenRate = value; Notify("BreakEvenRate"); } }
        public string SellNakedRate { get { return this._SellNakedRate; } set { if (this._SellNakedRate == value) { return; } this._SellNakedRate = value; Notify("SellNakedRate"); } }
        public string TradeSymbol { get { return this._TradeSymbol; } set { if (this._TradeSymbol == value) { return; } this._TradeSymbol = value; Notify("TradeSymbol"); } }
        public string SetPRIADJ { get { return this._SetPRIADJ; } set { if (this._SetPRIADJ == value) { return; } this._SetPRIADJ = value; Notify("SetPRIADJ"); } }

        /// <summary>
        /// Color codes read by the view. ColorTrade, ColorAsk, ColorBid, ColorIV, ColorBIV and
        /// ColorSIV are written by the ChangeXColor methods, including from timer callbacks on
        /// thread-pool threads.
        /// </summary>
        public int ColorTrade { get { return this._ColorTrade; } set { if (this._ColorTrade == value) { return; } this._ColorTrade = value; Notify("ColorTrade"); } }
        public int ColorChange { get { return this._ColorChange; } set { if (this._ColorChange == value) { return; } this._ColorChange = value; Notify("ColorChange"); } }
        public int ColorAsk { get { return this._ColorAsk; } set { if (this._ColorAsk == value) { return; } this._ColorAsk = value; Notify("ColorAsk"); } }
        public int ColorBid { get { return this._ColorBid; } set { if (this._ColorBid == value) { return; } this._ColorBid = value; Notify("ColorBid"); } }
        public int ColorSettlement { get { return this._ColorSettlement; } set { if (this._ColorSettlement == value) { return; } this._ColorSettlement = value; Notify("ColorSettlement"); } }
        public int ColorDelta { get { return this._ColorDelta; } set { if (this._ColorDelta == value) { return; } this._ColorDelta = value; Notify("ColorDelta"); } }
        public int ColorGamma { get { return this._ColorGamma; } set { if (this._ColorGamma == value) { return; } this._ColorGamma = value; Notify("ColorGamma"); } }
        public int ColorTheta { get { return this._ColorTheta; } set { if (this._ColorTheta == value) { return; } this._ColorTheta = value; Notify("ColorTheta"); } }
        public int ColorVega { get { return this._ColorVega; } set { if (this._ColorVega == value) { return; } this._ColorVega = value; Notify("ColorVega"); } }
        public int ColorRho { get { return this._ColorRho; } set { if (this._ColorRho == value) { return; } this._ColorRho = value; Notify("ColorRho"); } }
        public int ColorOpeningPrice { get { return this._ColorOpeningPrice; } set { if (this._ColorOpeningPrice == value) { return; } this._ColorOpeningPrice = value; Notify("ColorOpeningPrice"); } }
        public int ColorHighPrice { get { return this._ColorHighPrice; } set { if (this._ColorHighPrice == value) { return; } this._ColorHighPrice = value; Notify("ColorHighPrice"); } }
        public int ColorLowPrice { get { return this._ColorLowPrice; } set { if (this._ColorLowPrice == value) { return; } this._ColorLowPrice = value; Notify("ColorLowPrice"); } }
        public int ColorYClosedPrice { get { return this._ColorYClosedPrice; } set { if (this._ColorYClosedPrice == value) { return; } this._ColorYClosedPrice = value; Notify("ColorYClosedPrice"); } }
        public int ColorUpperLimitPrice { get { return this._ColorUpperLimitPrice; } set { if (this._ColorUpperLimitPrice == value) { return; } this._ColorUpperLimitPrice = value; Notify("ColorUpperLimitPrice"); } }
        public int ColorLowerLimitPrice { get { return this._ColorLowerLimitPrice; } set { if (this._ColorLowerLimitPrice == value) { return; } this._ColorLowerLimitPrice = value; Notify("ColorLowerLimitPrice"); } }
        public int ColorPosition { get { return this._ColorPosition; } set { if (this._ColorPosition == value) { return; } this._ColorPosition = value; Notify("ColorPosition"); } }
        public int ColorIV { get { return this._ColorIV; } set { if (this._ColorIV == value) { return; } this._ColorIV = value; Notify("ColorIV"); } }
        public int ColorBIV { get { return this._ColorBIV; } set { if (this._ColorBIV == value) { return; } this._ColorBIV = value; Notify("ColorBIV"); } }
        public int ColorSIV { get { return this._ColorSIV; } set { if (this._ColorSIV == value) { return; } this._ColorSIV = value; Notify("ColorSIV"); } }
        /// <summary>
        /// The presentation properties below start with the values the constructor chose from the
        /// chart-button setting. Their setters let that choice be changed afterwards with
        /// notification.
        /// </summary>
        public Cursor BidAskCursor { get { return this._BidAskCursor; } set { if (this._BidAskCursor == value) { return; } this._BidAskCursor = value; Notify("BidAskCursor"); } }
        public string BidAskDecorations { get { return this._BidAskDecorations; } set { if (this._BidAskDecorations == value) { return; } this._BidAskDecorations = value; Notify("BidAskDecorations"); } }
        public Visibility BidAskButtonVisibility { get { return this._BidAskButtonVisibility; } set { if (this._BidAskButtonVisibility == value) { return; } this._BidAskButtonVisibility = value; Notify("BidAskButtonVisibility"); } }
        public Visibility BidAskTextVisibility { get { return this._BidAskTextVisibility; } set { if (this._BidAskTextVisibility == value) { return; } this._BidAskTextVisibility = value; Notify("BidAskTextVisibility"); } }
        /// <summary>
        /// The getter adds 6 plus a step that grows with the stored size: 2 up to 11, 3 up to 13, 4
        /// up to 16, 5 up to 19, 6 up to 22, and 7 above that. So 14 gives 24 and 24 gives 37. The
        /// setter compares and stores the raw size.
        /// </summary>
        public Double BidAskButtonMaxHeight { get { return (this._BidAskButtonMaxHeight <= 11) ? this._BidAskButtonMaxHeight + 2 + 6 : (this._BidAskButtonMaxHeight <= 13) ? this._BidAskButtonMaxHeight + 3 + 6 : (this._BidAskButtonMaxHeight <= 16) ? this._BidAskButtonMaxHeight + 4 + 6 : (this._BidAskButtonMaxHeight <= 19) ? this._BidAskButtonMaxHeight + 5 + 6 : (this._BidAskButtonMaxHeight <= 22) ? this._BidAskButtonMaxHeight + 6 + 6 : this._BidAskButtonMaxHeight + 7 + 6; } set { if (this._BidAskButtonMaxHeight.Equals(value)) { return; } this._BidAskButtonMaxHeight = value; Notify("BidAskButtonMaxHeight"); } }
        
        /// <summary>
        /// Plain holder with no equality check or notification; the constructor points it at this
        /// instance.
        /// </summary>
        public object dataobj { get { return this._dataobj; } set { this._dataobj = value; } }

        /// <summary>
        /// Starts as an empty string and pairs with IntProductStatus, which starts at -1. Neither
        /// triggers any color work.
        /// </summary>
        public string ProductStatus { get { return _ProductStatus; } set { if (_ProductStatus == value) { return; } _ProductStatus = value; Notify("ProductStatus"); } }
        public int IntProductStatus { get { return _IntProductStatus; } set { if (_IntProductStatus == value) { return; } _IntProductStatus = value; Notify("IntProductStatus"); } }
        
        /// <summary>
        /// Notifying long values with no derived logic; lSimVolume, lSimChange, strSymbol and
        /// lReferencePrice below behave the same way.
        /// </summary>
        public long lSimPrice { get { return this._lSimPrice; } set { if (this._lSimPrice == value) { return; } this._lSimPrice = value; Notify("lSimPrice"); } }
        public long lSimVolume { get { return this._lSimVolume; } set { if (this._lSimVolume == value) { return; } this._lSimVolume = value; Notify("lSimVolume"); } }
        public long lSimChange { get { return this._lSimChange; } set { if (this._lSimChange == value) { return; } this._lSimChange = value; Notify("lSimChange"); } }
        public string strSymbol { get { return this._strSymbol; } set { if (this._strSymbol == value) { return; } this._strSymbol = value; Notify("strSymbol"); } }
        public long lReferencePrice { get { return this._lReferencePrice; } set { if (this._lReferencePrice == value) { return; } this._lReferencePrice = value; Notify("lReferencePrice"); } }

        #endregion
    }
}
