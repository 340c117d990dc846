/*
 * Holds one position row for a WPF position list. The constructor copies account, quantity, price,
 * margin and cost values into fields, then derives the available amount, underlying and month,
 * product type, display names, position and open cost, days to expiry and exercise state. Each
 * setter stores a value only when it differs and raises PropertyChanged for itself and for the
 * computed and Sort_ properties that read it. Some setters trigger recalculation: TradingPrice
 * updates intrinsic value and market value, and CalcMarketValue then re-sums account totals over
 * Common.list_all_position through CalcMVO. Text getters format values, and Sort_ getters parse
 * that text back to decimal, giving 0 when it won't parse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xceed.Wpf.Toolkit;
using TCoreAPI;
using I4Framework;
using System.Windows;

namespace Order
{
    /// <summary>
    /// Quantity comes in two forms: Qty is used as a size, and the comparison of SumLongQty with
    /// SumShortQty decides direction. Most signed figures here (market value, position and open
    /// cost, available amount, the Qty-Greek columns) take a result built from Qty and negate it
    /// when the row is net short. Notification is raised by hand through Notify, so any new derived
    /// property must be added to the Notify calls of every setter whose value it reads.
    /// </summary>
    public class PositionData : INotifyPropertyChanged
    {
        #region Property
        /// <summary>
        /// Written by CalcMarketValue: true once a positive trading or reference price was found,
        /// false when neither is positive. While false, MarketValue holds "-" and DayPLString shows
        /// "-".
        /// </summary>
        private bool _HasPrice = false;
        private string _Account = "";
        private string _AccountName = "";
        private string _Underlying;
        private string _LongShort = "";
        /// <summary>
        /// Used as an unsigned size. CalcMarketValue, CalcPositionCost, CalcOpenCost and the
        /// Qty-Greek getters take their sign from SumLongQty versus SumShortQty, and
        /// AvailableAmount uses the absolute value of this field.
        /// </summary>
        private int _Qty = 0;
        private int _YQty = 0;
        private int _TQty = 0;
        private int _SumLongQty = 0;
        private int _SumShortQty = 0;
        /// <summary>
        /// Stored as a long. CalcPositionCost divides it by 10^10 before multiplying, and the
        /// AvgPriceString getter passes the raw long to TCoreAPI display conversion. A value of
        /// long.MinValue displays as empty text.
        /// </summary>
        private long _AvgPrice = 0;
        private long _LongAvgPrice = 0;
        private long _ShortAvgPrice = 0;
        /// <summary>
        /// Same long form as _AvgPrice. CalcOpenCost divides it by 10^10 to get the price behind
        /// OpenCost, and OpenPriceString formats it with the tick-size rule.
        /// </summary>
        private long _OpenPrice = 0;
        /// <summary>
        /// Decimal P&amp;L values that the getters and setters still compare with long.MinValue.
        /// When that exact value arrives, the display text and the matching percentage become "-".
        /// </summary>
        private decimal _OpenPL = 0;
        private decimal _DayPL = 0;
        /// <summary>
        /// Text, not a number. The DayPL and Commission setters write DayPL minus Commission
        /// formatted with "N", and the NetPL setter parses it back to choose ColorNetPL and compute
        /// NetPLPercent.
        /// </summary>
        private string _NetPL;
        /// <summary>
        /// Result of SetBtnEnable. It is recomputed whenever a sum, Qty, FrozenAmount or an
        /// availability property changes, and once in the constructor.
        /// </summary>
        private bool _BtnEnable = false;
        private string _Month;
        private string _BrokerID = "";
        /// <summary>
        /// Numeric copy of the side code. The constructor fills it with int.Parse of the same
        /// string that _LongShort keeps raw.
        /// </summary>
        private int _Side = 0;
        private string _Symbol = "";
        private string _SymbolA = "";
        private string _SymbolB = "";
        private string _CurrencyToSystem = "";
        private string _CallPut = "";
        private string _EndDate = "";
        private string _HV20;
        private string _IV;
        private string _BIV;
        private string _SIV;
        private string _PIV;
        /// <summary>
        /// The Qty-Greek getters only compare these four longs with long.MinValue to show "-". The
        /// numbers they format come from the string fields Delta, Gamma, Theta and Vega.
        /// </summary>
        private long _DeltaLong = 0;
        private long _GammaLong = 0;
        private long _ThetaLong = 0;
        private long _VegaLong = 0;
        private string _Delta;
        private string _Gamma;
        private string _Theta;
        private string _Vega;
        private string _Rho;
        private string _ProfitLoss = "-";
        private string _FutureOrOption = "";
        private int _BidVolume = 0;
        private int _AskVolume = 0;
        private string _StrikePrice = "";
        private string _RealValue;
        private string _PositionCost = "";
        public string _OpenProfitLoss = "-";
        private string _TradingPrice;
        private string _UpperLimitPrice;
        private string _LowerLimitPrice;
        private string _ReferencePrice;
        private string _Change;
        private string _ChangePercent;
        private string _MarketValue;
        private string _Bid;
        private string _Ask;
        private string _Mid;
        private string _Theory;
        private string _Liquidation;
        private string _PrevSettlementPrice = "";
        private string _SettlementPrice = "";
        private string _SettlementPriceChange;
        private string _SettlementPriceChangePercent;
        private bool _IsShow = true;
        private string _Product = "";
        private string _ProductName = "";
        private string _UsedMargin = "";
        private string _FrozenMargin = "";
        private string _Commission = "";
        private string _PLMark;
        private string _PLTrading;
        private string _MarksChg;
        private string _MarksMargin;
        private string _IVChg;
        private string _SL;
        private string _TP;
        /// <summary>
        /// The three percentage texts start as "-". They are rewritten by the OpenPL, DayPL, NetPL
        /// and PositionCost setters whenever the value or its base changes.
        /// </summary>
        private string _OpenPLPercent = "-";
        private string _DayPLPercent = "-";
        private string _NetPLPercent = "-";
        private string _Future = "";
        private string _FutureName;
        private string _FutureTradingPrice;
        private string _FutureSettlementPrice;
        private string _FuturePrevSettlementPrice;
        private string _FutureChange;
        private string _FutureChangePercent;
        private string _CurrencyToClient;
        private string _SetPRIADJ = "";

        /// <summary>
        /// Color codes are small integers exposed through matching properties. The calculations
        /// below set 0, 1 or 2 by sign, 3 or 4 for ColorSide, and Common.getColorType supplies
        /// ColorMid and ColorTheory. Codes that no shown calculation writes keep their defaults
        /// until set from outside.
        /// </summary>
        private int _ColorTrade = 0;

        private int _ColorUpper = 0;
        private int _ColorLower = 0;
        private int _ColorChange = 0;
        private int _ColorValue = 0;
        private int _ColorDayPL = 0;
        private int _ColorOpenPL = 0;
        private int _ColorNetPL = 0;
        private int _ColorPositionCost = 0;
        private int _ColorOpenCost = 0;
        private int _ColorSide = 0;
        private int _ColorQty = 0;
        private int _ColorTheory = 0;
        private int _ColorMid = 0;
        private int _ColorBid = 0;
        private int _ColorAsk = 0;
        private int _ColorAvgPrice = 0;
        private int _ColorSettlementPrice = 0;
        private int _ColorFuture = 0;

        private bool _IsAnalysis = false;
        private bool _EnableAnalysis = false;
        /// <summary>
        /// Tracks whether this row's Symbol is in Common.list_filter_position_symbol. The IsFilter
        /// setter keeps the two in step, and the constructor resets the field directly without
        /// touching the list.
        /// </summary>
        private bool _IsFilter = false;
        private bool _IsExpand = false;
        public Hashtable hash_reportid_qty = new Hashtable();  

        private bool _IsDetail = false;
        private string _UID = "";
        private string _StrategyNo = "";
        private string _Strategy = "";
        private string _GroupPrice = "";
        private int _GroupQty = 0;

        /// <summary>
        /// Visible for summary rows and Hidden for detail rows. The constructor sets it once from
        /// the isdetail argument.
        /// </summary>
        private Visibility _ExpanderVisibility = Visibility.Visible;
        /// <summary>
        /// The four exercise flags and the near-expiry flag start Collapsed. Only
        /// UpdateExerciseVisibility changes them, and it acts only on symbols that start with
        /// "TC.O.".
        /// </summary>
        private Visibility _ExerciseVisibility1 = Visibility.Collapsed;
        private Visibility _ExerciseVisibility2 = Visibility.Collapsed;
        private Visibility _ExerciseVisibility3 = Visibility.Collapsed;
        private Visibility _ExerciseVisibility4 = Visibility.Collapsed;
        private Visibility _TimeCloseVisibility = Visibility.Collapsed; 

        /// <summary>
        /// Plain public field that raises no notification. UpdateExerciseVisibility sets 1 when a
        /// call's underlying is above its strike or a put's is below it, and 2 in every other case
        /// it handles, including a missing price. It stays 0 until then.
        /// </summary>
        public int ValueType = 0;
        #endregion

        #region Extended Property
        private string _SecurityName;
        /// <summary>
        /// Whole days from today to EndDate. The constructor and UpdateExerciseVisibility fill it,
        /// and it stays 0 when EndDate is empty or won't parse.
        /// </summary>
        private int _LeftDay = 0;
        private int _FrozenAmount = 0;
        /// <summary>
        /// Only a cache. The AvailableAmount getter recomputes and overwrites it on every read, so
        /// the constructor's value lasts only until the first access.
        /// </summary>
        private int _AvailableAmount = 0;
        private int _LongFrozen = 0;
        private int _ShortFrozen = 0;
        private int _LongFrozenAmount = 0;
        private int _ShortFrozenAmount = 0;
        private int _OpenVolume = 0;
        private int _CloseVolume = 0;
        private string _OpenAmount = "";
        private string _CloseAmount = "";
        private string _OpenCost = "";
        private string _CloseProfitByDate = "";
        private string _CloseProfitByTrade = "";
        private string _PreMargin = "";
        private string _FrozenCash = "";
        private string _CashIn = "";
        private int _StrikeFrozen = 0;
        private string _StrikeFrozenAmount = "";
        private int _AbandonFrozen = 0;
        private int _CombLongPosition = 0;
        private int _CombShortPosition = 0;
        private int _CombLongFrozen = 0;
        private int _CombShortFrozen = 0;
        private int _Covered = 0;
        private int _TodayLongQty = 0;
        private int _TodayShortQty = 0;
        private int _YdLongQty = 0;
        private int _YdShortQty = 0;
        private int _WorkingLong = 0;
        private int _WorkingShort = 0;
        private string _Time = "";
        private string _Exchange = "";
        private string _ProductType = "";
        private string _SpreadType = "";
        private decimal _InOutValue = 0;
        private int _LongSelfCloseVolume = 0;
        private int _ShortSelfCloseVolume = 0;
        private int _Lock_ExecFrozen = 0;
        private int _LongAvailable = 0;
        private int _ShortAvailable = 0;
        private int _TodayBuyQty = 0;
        private int _TodaySellQty = 0;
        private int _TodayTotalQty = 0;
        private string _OptionStyle = "0";
        #endregion

        #region Event
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the given name. Callers also pass names of computed
        /// properties such as QtyDelta or ExerciseStatus so that bindings read them again. Names
        /// are not checked, so a misspelled name updates nothing.
        /// </summary>
        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion

        /// <summary>
        /// Enables the row's button when SumLongQty is at least a positive LongAvailable, or
        /// otherwise when SumShortQty is at least a positive ShortAvailable. For example,
        /// SumLongQty 5 with LongAvailable 3 gives true. LongAvailable 0 falls through to the short
        /// test, and both availabilities 0 give false. The Qty and FrozenAmount setters also call
        /// it, although neither value enters the test.
        /// </summary>
        private void SetBtnEnable()
        {
            // bl stays false if the comparison throws, and it is still assigned to BtnEnable after
            // the catch. A failure therefore disables the button rather than leaving the old
            // state.
            bool bl = false;
            try
            {
                if (this.SumLongQty >= this.LongAvailable && this.LongAvailable > 0)
                {
                    bl = true;
                }
                else
                {
                    if (this.SumShortQty >= this.ShortAvailable && this.ShortAvailable > 0)
                        bl = true;
                    else
                        bl = false;
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, exception.StackTrace);
            }
            
            this.BtnEnable = bl;
        }

        //保證金試算邏輯
        private void CalcMVO(string broker_acc)
        {
            // For each Common.marginData entry whose "BrokerID-Account" equals broker_acc, sums
            // the market values of this account's shown, non-flat rows in
            // Common.list_all_position. Symbols starting "TC.O." go into mvo and symbols starting
            // "TC.S" into mvs, each converted to the entry's currency. Each total is stored under
            // "broker_acc-currency" and broadcast only when it differs from the stored value.
            // Every call rescans all rows, so one price change on any row recomputes the whole
            // account.
            try
            {
                //currency 換成成交幣別

                //取得帳號數量
                int broker_accNum = 0;
                // Counts the margin entries that share this broker-account key. With two or more,
                // only the entry whose CurrencyToClient is Common.BaseCurrencyString gets sums;
                // the others keep mvo and mvs at 0. Those zeros are still stored and broadcast
                // when they differ from the stored value.
                foreach (MarginData md in Common.marginData)
                {
                    // The key is built as BrokerID, "-", Account; for example, broker "B" and
                    // account "A1" give "B-A1". It must equal broker_acc exactly, because string
                    // equality here is ordinal and case-sensitive.
                    if ((md.BrokerID + "-" + md.Account) == broker_acc)
                        broker_accNum++;
                }
                
                foreach (MarginData margin in Common.marginData)
                {
                    // Entries for other accounts are skipped before any sums start, so their
                    // stored totals are untouched by this call.
                    if ((margin.BrokerID + "-" + margin.Account) != broker_acc)
                        continue;

                    decimal mvo = 0;//sum選擇權
                    decimal mvs = 0;//sum股票
                    // CurrencyToSystem is preferred, and CurrencyToClient is used when it is
                    // empty. The chosen code is the target of every rate lookup in this pass and
                    // the suffix of the dictionary key.
                    string currency = margin.CurrencyToSystem;
                    if (currency == "")
                        currency = margin.CurrencyToClient;//沒有換算也沒有清算為交易
                    
                    // The two branches differ only in whether the base-currency condition must
                    // hold; the row filtering and summation inside them match.
                    if (broker_accNum > 1)//同一個broker_acc底下有多個wallet
                    {
                        #region 同一個broker_acc底下有多個wallet
                        // This test compares CurrencyToClient, not the currency chosen above, with
                        // the base currency string, so the stored key can carry a different
                        // currency than the one compared here.
                        if ((margin.BrokerID + "-" + margin.Account) == broker_acc && margin.CurrencyToClient == Common.BaseCurrencyString)//成立時，代表為本位幣
                        {
                            // ToList copies the shared list first, so the loop walks a copy rather
                            // than the live collection that other rows may be changing.
                            foreach (PositionData pd in Common.list_all_position.ToList())
                            {
                                if (pd.Symbol.StartsWith("TC.O."))
                                {
                                    // A row counts when it belongs to this broker-account, has a
                                    // non-zero long or short sum, and is shown. Its MarketValue
                                    // text is parsed: "-" fails and adds 0. "N"-formatted text
                                    // such as "2,550.00" parses because decimal.TryParse's default
                                    // number style allows group separators.
                                    if ((pd.BrokerID + "-" + pd.Account) == broker_acc && (pd.SumLongQty != 0 || pd.SumShortQty != 0) && pd.IsShow)
                                    {
                                        decimal tempdecimal = 0;
                                        decimal.TryParse(pd.MarketValue, out tempdecimal);
                                        // The rate is requested for the pair
                                        // "rowCurrency/targetCurrency" but is applied only when
                                        // the two differ and the returned text parses. Otherwise
                                        // the value is added unconverted. For example, market
                                        // value 1,000 with rate "30.5" adds 30,500.
                                        string exchange = TCoreAPI.Util.GetCurrencyExchangeRate(pd.CurrencyToClient + "/" + currency);
                                        if (currency != pd.CurrencyToClient)
                                        {
                                            decimal excnum = 0;
                                            if (decimal.TryParse(exchange, out excnum))
                                            {
                                                tempdecimal *= excnum;
                                            }
                                        }
                                        mvo += tempdecimal;
                                    }
                                }
                                else if (pd.Symbol.StartsWith("TC.S"))
                                {
                                    // Same filter and currency conversion as the option branch,
                                    // accumulated into mvs instead of mvo.
                                    if ((pd.BrokerID + "-" + pd.Account) == broker_acc && (pd.SumLongQty != 0 || pd.SumShortQty != 0) && pd.IsShow)
                                    {
                                        decimal tempdecimal = 0;
                                        decimal.TryParse(pd.MarketValue, out tempdecimal);
                                        string exchange = TCoreAPI.Util.GetCurrencyExchangeRate(pd.CurrencyToClient + "/" + currency);
                                        if (currency != pd.CurrencyToClient)
                                        {
                                            decimal excnum = 0;
                                            if (decimal.TryParse(exchange, out excnum))
                                            {
                                                tempdecimal *= excnum;
                                            }
                                        }
                                        mvs += tempdecimal;
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        #region 同一個broker_acc底下只有一個wallet
                        // Repeats the outer loop's filter, so it always holds here. The body
                        // matches the multi-wallet summation without the base-currency condition.
                        if ((margin.BrokerID + "-" + margin.Account) == broker_acc)
                        {
                            foreach (PositionData pd in Common.list_all_position.ToList())
                            {
                                if (pd.Symbol.StartsWith("TC.O."))
                                {
                                    // Same row test as in the multi-wallet branch: this account, a
                                    // non-zero sum, and IsShow true. Hidden rows never reach the
                                    // totals, however large their market value text.
                                    if ((pd.BrokerID + "-" + pd.Account) == broker_acc && (pd.SumLongQty != 0 || pd.SumShortQty != 0) && pd.IsShow)
                                    {
                                        decimal tempdecimal = 0;
                                        decimal.TryParse(pd.MarketValue, out tempdecimal);
                                        string exchange = TCoreAPI.Util.GetCurrencyExchangeRate(pd.CurrencyToClient + "/" + currency);
                                        if (currency != pd.CurrencyToClient)
                                        {
                                            decimal excnum = 0;
                                            if (decimal.TryParse(exchange, out excnum))
                                            {
                                                tempdecimal *= excnum;
                                            }
                                        }
                                        mvo += tempdecimal;
                                    }
                                }
                                else if (pd.Symbol.StartsWith("TC.S"))
                                {
                                    if ((pd.BrokerID + "-" + pd.Account) == broker_acc && (pd.SumLongQty != 0 || pd.SumShortQty != 0) && pd.IsShow)
                                    {
                                        decimal tempdecimal = 0;
                                        decimal.TryParse(pd.MarketValue, out tempdecimal);
                                        string exchange = TCoreAPI.Util.GetCurrencyExchangeRate(pd.CurrencyToClient + "/" + currency);
                                        if (currency != pd.CurrencyToClient)
                                        {
                                            decimal excnum = 0;
                                            if (decimal.TryParse(exchange, out excnum))
                                            {
                                                tempdecimal *= excnum;
                                            }
                                        }
                                        mvs += tempdecimal;

                                    }
                                }
                            }
                        }
                        #endregion
                    }

                    bool flag;
                    flag = false;
                    // A key missing from the dictionary counts as changed, so the first
                    // calculation for a key always publishes, even a total of 0.
                    if (Common.m_dict_AccMVO.ContainsKey(broker_acc + "-" + currency))
                    {
                        decimal old_mvo = Common.m_dict_AccMVO[broker_acc + "-" + currency];
                        if (old_mvo != mvo)
                            flag = true;
                    }
                    else
                        flag = true;
                    if (flag)
                    {
                        // Stores the total, then sends a three-item list: the
                        // "broker_acc-currency" key, the new total as text, and broker_acc alone.
                        // For example, broker_acc "B-A1" with currency "C" gives key "B-A1-C".
                        Common.m_dict_AccMVO[broker_acc + "-" + currency] = mvo;
                        List<string> list_mvo = new List<string>();
                        list_mvo.Add(broker_acc + "-" + currency);
                        list_mvo.Add(mvo.ToString());
                        list_mvo.Add(broker_acc);
                        Func.SendMessage(this, Define.MessageType.PROGRAM, list_mvo, "OrderManager_ChangeAccountMVO");
                    }

                    // Resets the flag and repeats the check for mvs against Common.m_dict_AccMVS,
                    // published under its own message name. Either total can be sent while the
                    // other is not.
                    flag = false;
                    if (Common.m_dict_AccMVS.ContainsKey(broker_acc + "-" + currency))
                    {
                        decimal old_mvs = Common.m_dict_AccMVS[broker_acc + "-" + currency];
                        if (old_mvs != mvs)
                            flag = true;
                    }
                    else
                        flag = true;
                    if (flag)
                    {
                        Common.m_dict_AccMVS[broker_acc + "-" + currency] = mvs;
                        List<string> list_mvo = new List<string>();
                        list_mvo.Add(broker_acc + "-" + currency);
                        list_mvo.Add(mvs.ToString());
                        list_mvo.Add(broker_acc);
                        Func.SendMessage(this, Define.MessageType.PROGRAM, list_mvo, "OrderManager_ChangeAccountMVS");
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception stops the remaining entries and logs only the stack trace. Totals
                // already stored and sent earlier in the loop stay as they are.
                Func.SystemLogger(Define.LogStatus.ERROR, this, exception.StackTrace);
            }
        }

        /// <summary>
        /// Values this row as price × point value × Qty, negated for net-short rows, writes it to
        /// MarketValue and then refreshes the account totals through CalcMVO. For example, price
        /// 25.5, point value 50, Qty 2 on a short row gives 25.5 × 50 × 2 = 2,550, shown as
        /// "-2,550.00" under a two-decimal culture. The IsShow, TradingPrice and
        /// PrevSettlementPrice setters call it.
        /// </summary>
        public void CalcMarketValue()
        {
            try
            {
                // Instrument metadata for the row's symbol supplies the point value. The same
                // lookup feeds CalcPositionCost, CalcOpenCost and the tick-size formatting of the
                // price texts.
                TCoreAPI.Util.InstrumentInfo ii2 = TCoreAPI.Util.GetInstrumentInfo(this.Symbol);
                decimal pv2 = 0;
                decimal S2 = 0;
                // A point value that doesn't parse sets MarketValue to "-" and skips CalcMVO, so
                // the account totals are not refreshed for this change.
                if (decimal.TryParse(ii2.PointValue, out pv2))
                {
                    // Hidden rows count as 0 but keep their previous HasPrice. A hidden row that
                    // once had a price therefore shows a formatted zero rather than "-", and
                    // CalcMVO excludes it anyway.
                    if (this.IsShow)
                    {
                        decimal num = 0;
                        // TradingPrice is tried first. A zero, negative or unparsable trade price
                        // falls back to ReferencePrice.
                        decimal.TryParse(this.TradingPrice, out num);
                        if (num <= 0)
                            decimal.TryParse(this.ReferencePrice, out num);
                        // When neither price is positive, HasPrice is cleared. This also makes
                        // DayPLString show "-" until a price arrives.
                        if (num > 0)
                        {
                            S2 = num * pv2 * Convert.ToDecimal(this.Qty);
                            this.HasPrice = true;
                        }
                        else
                        {
                            S2 = 0;
                            this.HasPrice = false;
                        }
                    }
                    else
                        S2 = 0;

                    /*確認如果是(空)方， 轉為負的市值*/
                    if (this.SumLongQty < this.SumShortQty)
                        S2 = -S2;

                    // A flat row, with equal sums, keeps a positive value. The "-" written when
                    // there is no price is parsed as 0 by CalcMVO, so the row adds nothing to the
                    // totals.
                    if (this.HasPrice == false)
                        this.MarketValue = "-";
                    else
                        this.MarketValue = ((double)S2).ToString("N");

                    // The key format "BrokerID-Account" must match the one CalcMVO builds from
                    // margin entries and rows, or this row's account would never be summed.
                    string broker_acc = this.BrokerID + "-" + this.Account;
                    CalcMVO(broker_acc);
                }
                else
                {
                    this.MarketValue = "-";
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, exception.StackTrace);
            }
        }

        /// <summary>
        /// Computes PositionCost = (AvgPrice / 10^10) × Qty × point value, negated unless the row
        /// is net long, and sets ColorPositionCost, ColorSide and ColorQty. For example, AvgPrice
        /// 1,000,000,000,000 gives 100. With Qty 2 and point value 50, a long row gets "10,000.00"
        /// and color 1, and a short row gets "-10,000.00" and color 2. Writing through the
        /// PositionCost setter also recomputes DayPLPercent and NetPLPercent.
        /// </summary>
        public void CalcPositionCost()
        {
            try
            {
                // A negative result, including one from a long.MinValue AvgPrice, makes the cost
                // "-". Zero passes and yields a formatted zero, with ColorPositionCost left as it
                // was.
                decimal avgprice = (decimal)this.AvgPrice / 10000000000L;
                if (avgprice >= 0)
                {
                    decimal tempnum = 0;
                    string pointvalue = TCoreAPI.Util.GetInstrumentInfo(this.Symbol).PointValue;
                    if (decimal.TryParse(pointvalue, out tempnum))
                    {
                        // Unlike CalcMarketValue, which negates only when short exceeds long, a
                        // flat row takes the negated branch here.
                        if (this.SumLongQty > this.SumShortQty)
                            this.PositionCost = (avgprice * (Convert.ToDecimal(this.Qty) * tempnum)).ToString("N");
                        else
                            this.PositionCost = (avgprice * ((-Convert.ToDecimal(this.Qty)) * tempnum)).ToString("N");

                        // The "N" text is parsed back with the current culture that produced it,
                        // so its group separators parse correctly.
                        if (decimal.Parse(this.PositionCost) > 0)
                            this.ColorPositionCost = 1;
                        else if (decimal.Parse(this.PositionCost) < 0)
                            this.ColorPositionCost = 2;
                    }
                    else
                        this.PositionCost = "-";
                }
                else
                {
                    this.PositionCost = "-";
                }


                // ColorSide is 3 for net long and 4 otherwise, which includes flat rows.
                if (this.SumLongQty > this.SumShortQty)
                {
                    this.ColorSide = 3;
                }
                else
                {
                    this.ColorSide = 4;
                }


                // ColorQty is 1 for long, 2 for short and 0 for flat, so unlike ColorSide it
                // separates the flat case.
                if (this.SumLongQty > this.SumShortQty)
                    this.ColorQty = 1;
                else if (this.SumLongQty < this.SumShortQty)
                    this.ColorQty = 2;
                else
                    this.ColorQty = 0;
            }
            catch (Exception exception)
            {
                // Only the stack trace is logged. Costs and colors set before the exception stay,
                // and later steps in the method are skipped.
                Func.SystemLogger(Define.LogStatus.ERROR, this, exception.StackTrace);
            }
        }
        /// <summary>
        /// Uses the CalcPositionCost formula with OpenPrice and writes the result to OpenCost. For
        /// example, OpenPrice 980,000,000,000 gives 98, and with Qty 2 and point value 50 a long
        /// row gets "9,800.00". The OpenCost setter only notifies, so OpenPLPercent keeps the base
        /// that OpenCost held when OpenPL last changed.
        /// </summary>
        public void CalcOpenCost()
        {
            try
            {
                // Same 10^10 divisor and negative check as CalcPositionCost, so a long.MinValue
                // OpenPrice makes OpenCost "-".
                decimal openprice = (decimal)this.OpenPrice / 10000000000L;
                if (openprice >= 0)
                {
                    decimal tempnum = 0;
                    string pointvalue = TCoreAPI.Util.GetInstrumentInfo(this.Symbol).PointValue;
                    if (decimal.TryParse(pointvalue, out tempnum))
                    {
                        if (this.SumLongQty > this.SumShortQty)
                            this.OpenCost = (openprice * (Convert.ToDecimal(this.Qty) * tempnum)).ToString("N");
                        else
                            this.OpenCost = (openprice * ((-Convert.ToDecimal(this.Qty)) * tempnum)).ToString("N");

                        decimal positioncost = 0;
                        decimal.TryParse(this.PositionCost, out positioncost);
                        if (positioncost > 0)
                            this.ColorOpenCost = 1;
                        else if (positioncost < 0)
                            this.ColorOpenCost = 2;
                    }
                    else
                        this.OpenCost = "-";
                }
                else
                {
                    this.OpenCost = "-";
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, exception.StackTrace);
            }
        }

        /// <summary>
        /// Copies arguments straight into fields, bypassing setters and their side effects, then
        /// derives the computed state. Order matters: sums and availabilities come before
        /// SetBtnEnable and the cost calculations, Symbol before the symbol parsing,
        /// UpdateExerciseVisibility and the name lookups, and EndDate before LeftDay. Exceptions
        /// from int.Parse of side or from splitting the symbol are not caught here and escape to
        /// the caller.
        /// </summary>
        public PositionData(string account, string product, string side, int qty, int tqty, int yqty, int sumlongqty, int sumshortqty, long avgprice, long longavgprice, long shortavgprice, decimal day_pl, decimal open_pl, string brokerid, string symbol, string symbola, string symbolb, string currencytosystem, string accountname, string usedmargin, string frozenmargin, string commission, string strikeprice, string callput, string settlementprice, string prevsettlementprice, string uid, string strategyno, string groupprice, int groupqty, bool isdetail, int frozenamount, int longfrozen, int shortfrozen, int longfrozenamount, int shortfrozenamount, int openvolume, int closevolume, string positioncost, string opencost, string openamount, string closeamount, string closeprofitbydate, string closeprofitbytrade, string premargin, string frozencash, string cashin, int strikefrozen, string strikefrozenamount, int abandonfrozen, int comblongposition, int combshortposition, int comblongfrozen, int combshortfrozen, int covered, int todaylongqty, int todayshortqty, int ydlongqty, int ydshortqty, int workinglong, int workingshort, string time, int lockexecfrozen, int longavailable, int shortavailable, int todaybuyqty, int todaysellqty, int todaytotalqty, long openprice, string exchange, string enddate, string spreadtype, int longselfclosevolume, int shortselfclosevolume, string setPRIADJ)
        {
            // dataobj points back to the row itself.
            this.dataobj = this;
            _Future = "";
            _LongSelfCloseVolume = longselfclosevolume;
            _ShortSelfCloseVolume = shortselfclosevolume;
            _SetPRIADJ = setPRIADJ;
            _Account = account;
            _Product = product;
            _LongShort = side;
            _Qty = qty;
            _TQty = tqty;
            _YQty = yqty;
            _SumLongQty = sumlongqty;
            _SumShortQty = sumshortqty;
            _AvgPrice = avgprice;
            _LongAvgPrice = longavgprice;
            _ShortAvgPrice = shortavgprice;
            _AccountName = accountname;
            _UsedMargin = usedmargin;
            _FrozenMargin = frozenmargin;
            _Commission = commission;
            _StrikePrice = strikeprice;
            _CallPut = callput;
            _SettlementPrice = settlementprice;
            _PrevSettlementPrice = prevsettlementprice;
            _FrozenAmount = frozenamount;
            _LongFrozen = longfrozen;
            _ShortFrozen = shortfrozen;
            _LongFrozenAmount = longfrozenamount;
            _ShortFrozenAmount = shortfrozenamount;
            _OpenVolume = openvolume;
            _CloseVolume = closevolume;
            _PositionCost = positioncost;
            _OpenCost = opencost;
            _OpenAmount = openamount;
            _CloseAmount = closeamount;
            _CloseProfitByDate = closeprofitbydate;
            _CloseProfitByTrade = closeprofitbytrade;
            _PreMargin = premargin;
            _FrozenCash = frozencash;
            _CashIn = cashin;
            _StrikeFrozen = strikefrozen;
            _StrikeFrozenAmount = strikefrozenamount;
            _AbandonFrozen = abandonfrozen;
            _CombLongPosition = comblongposition;
            _CombShortPosition = combshortposition;
            _CombLongFrozen = comblongfrozen;
            _CombShortFrozen = combshortfrozen;
            _Covered = covered;
            _TodayLongQty = todaylongqty;
            _TodayShortQty = todayshortqty;
            _YdLongQty = ydlongqty;
            _YdShortQty = ydshortqty;
            _WorkingLong = workinglong;
            _WorkingShort = workingshort;
            _Time = time;
            _Exchange = exchange;
            _EndDate = enddate;
            _SpreadType = spreadtype;
            _Lock_ExecFrozen = lockexecfrozen;
            _LongAvailable = longavailable;
            _ShortAvailable = shortavailable;
            _TodayBuyQty = todaybuyqty;
            _TodaySellQty = todaysellqty;
            _TodayTotalQty = todaytotalqty;
            _OpenPrice = openprice;
            _OptionStyle = "0";
            _ProductName = "";

            try
            {
                // Available = |Qty| − |FrozenAmount|, negated below for net-short rows. For
                // example, Qty 10 with 3 frozen on a short row gives -7, and Qty 2 with 5 frozen
                // on a long row gives -3. The catch only logs.
                decimal absQty = Math.Abs(Convert.ToDecimal(_Qty));
                decimal absFrozen = Math.Abs(Convert.ToDecimal(_FrozenAmount));
                _AvailableAmount = (int)(absQty - absFrozen);
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, exception.Message + Environment.NewLine + exception.StackTrace);
            }
            // This sign flip sits outside the try, so it also runs when the subtraction failed and
            // _AvailableAmount still holds 0.
            if (this.SumLongQty < this.SumShortQty)
                _AvailableAmount = -_AvailableAmount;

            // int.Parse throws FormatException on a non-numeric side, and nothing here catches it.
            // side must therefore be an integer code such as the "1" and "2" that LongShort maps
            // to Buy and Sell.
            _Side = int.Parse(side);
            _IsExpand = false;
            _IsDetail = isdetail;
            // Detail rows hide the expander and summary rows show it. Changing IsDetail later does
            // not revisit this choice.
            if (!_IsDetail)
                _ExpanderVisibility = Visibility.Visible;
            else
                _ExpanderVisibility = Visibility.Hidden;

            _UID = uid;
            _StrategyNo = strategyno;
            _GroupPrice = groupprice;
            _GroupQty = groupqty;
            // An empty strategy number leaves Strategy empty; otherwise ToggleButtons supplies the
            // display name for the number.
            if (_StrategyNo != "")
                _Strategy = ToggleButtons.GetStrategyName(_StrategyNo);
            else
                _Strategy = "";

            _Symbol = symbol;
            _SymbolA = symbola;
            _SymbolB = symbolb;
            // Reads the second dot-separated segment, and any value other than "S" becomes
            // FutureOrOption; for example, "A.F.C" gives "F". A non-empty symbol without a dot
            // makes index 1 throw out of the constructor.
            if (symbol != "")
            {
                string symbolType = symbol.Split(new char[] { '.' })[1];
                if (symbolType != "S")
                    this.FutureOrOption = symbolType;
            }

            _DayPL = day_pl;
            _OpenPL = open_pl;
            _BrokerID = brokerid;
            // Runs after _LongAvailable, _ShortAvailable and both sums were assigned above. Moved
            // earlier, it would see zeros and leave the button disabled.
            this.SetBtnEnable();
            _CurrencyToSystem = currencytosystem;
            // The analysis and filter flags start off. Because IsFilter's setter is bypassed, the
            // shared filter list is not touched during construction.
            _IsAnalysis = false;
            _EnableAnalysis = false;
            _IsFilter = false;
            _ColorPositionCost = 0;
            _IsShow = true;

            // Underlying is the fourth segment and Month the fifth, each left null when the symbol
            // is shorter. For example, "A.B.C.D.E" gives Underlying "D" and Month "E", and "A.B.C"
            // leaves both null.
            if (symbol != null && symbol != "")
            {
                string[] symbolItems = symbol.Split(new char[] { '.' });
                if (symbolItems.Length >= 4)
                    _Underlying = symbolItems[3];
                if (symbolItems.Length >= 5)
                    _Month = symbolItems[4];
            }

            // Both calculations read Symbol, Qty, the sums, and AvgPrice or OpenPrice, all
            // assigned above. They go through the property setters, so the PositionCost setter
            // also derives DayPLPercent and NetPLPercent here.
            this.CalcPositionCost();
            this.CalcOpenCost();

            // Resets the exercise and near-expiry flags before UpdateExerciseVisibility, so
            // non-option rows, for which that method returns at once, keep them collapsed.
            _ExerciseVisibility1 = Visibility.Collapsed;
            _ExerciseVisibility2 = Visibility.Collapsed;
            _ExerciseVisibility3 = Visibility.Collapsed;
            _ExerciseVisibility4 = Visibility.Collapsed;
            _TimeCloseVisibility = Visibility.Collapsed;

            try
            {
                if (this.EndDate != "")
                {
                    // Formatting today as yyyy/MM/dd and parsing it back drops the time of day, so
                    // the subtraction counts calendar days. For example, an end date three days
                    // ahead gives 3, and one in the past gives a negative number.
                    DateTime today = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));
                    string enddate_str = this.EndDate;
                    // An 8-character value is read as yyyyMMdd and rewritten with slashes. Any
                    // other length goes to Convert.ToDateTime as it is, and parse failures are
                    // swallowed, leaving LeftDay at 0.
                    if (enddate_str.Length == 8)
                        enddate_str = enddate_str.Substring(0, 4) + "/" + enddate_str.Substring(4, 2) + "/" + enddate_str.Substring(6, 2);
                    this.LeftDay = Convert.ToDateTime(enddate_str).Subtract(today).Days;
                }
            }
            catch (Exception)
            { }

            // Placed after Symbol, EndDate, StrikePrice, CallPut and the sums are set, because it
            // reads all of them. For symbols not starting "TC.O." it returns at once.
            this.UpdateExerciseVisibility();

            // ProductType joins segments two to four, so "A.B.C.D.E" gives "B.C.D". A symbol with
            // fewer than four segments, including an empty one, is used whole.
            string[] symbolParts = this.Symbol.Split(new char[] { '.' });
            if (symbolParts.Length >= 4)
                _ProductType = symbolParts[1] + "." + symbolParts[2] + "." + symbolParts[3];
            else
                _ProductType = this.Symbol;

            // Without a spread type, either empty or "0", the product name is TCoreAPI's name for
            // the single symbol, and Product keeps the constructor argument.
            if (string.IsNullOrEmpty(_SpreadType) || _SpreadType == "0")
            {
                _ProductName = TCoreAPI.Util.GetSymbolName(_Symbol);
            }
            else
            {
                string spreadName = "";
                string[] spreadParts = _Symbol.Split(new char[] { '.' });
                // Looks first for a resource keyed by the spread type plus the symbol's third
                // segment, then by the spread type alone. The empty default means not found. If
                // both lookups are empty, Product keeps its argument and ProductName falls back to
                // it at the end.
                if (spreadParts.Length >= 3)
                    spreadName = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType + "." + spreadParts[2], "").ToString();
                if (spreadName == "")
                    spreadName = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType, "").ToString();

                if (spreadName != "")
                {
                    // A found spread name replaces the product argument and seeds ProductName
                    // before the leg names are appended.
                    _Product = spreadName;
                    _ProductName = spreadName;

                    string showNameA = TCoreAPI.Util.GetProductShowName(_SymbolA);
                    string showNameB = TCoreAPI.Util.GetProductShowName(_SymbolB);
                    // When both legs have show names, Product becomes "<spread name> <A> & <B>".
                    if (showNameA != "" && showNameB != "")
                        _Product = _Product + " " + showNameA + " & " + showNameB;
                    else
                    {
                        // Fallback when either show name is missing: the spread symbol is split on
                        // '^'. The first leg drops its first three dot segments and the second leg
                        // is used as it is; for example, "A.B.C.D.E^F" gives "D.E" and "F".
                        // Without a '^', the whole symbol is appended after the spread name.
                        string[] legs = _Symbol.Split(new char[] { '^' });
                        if (legs.Length > 1)
                        {
                            showNameA = legs[0];
                            string[] legItems = showNameA.Split(new char[] { '.' });
                            // A first leg with four or fewer segments is kept whole, and so is one
                            // whose remaining segments join to empty text.
                            if (legItems.Length > 3)
                            {
                                showNameA = "";
                                for (int i = 3; i < legItems.Length; i++)
                                {
                                    if (showNameA.Length > 0)
                                        showNameA += ".";
                                    showNameA += legItems[i];
                                }
                            }
                            if (showNameA == "")
                                showNameA = legs[0];
                            showNameB = legs[1];
                            _Product = _Product + " " + showNameA + " & " + showNameB;
                        }
                        else
                            _Product = _Product + " " + _Symbol;
                    }

                    // Builds ProductName the same way as Product, using TCoreAPI symbol names for
                    // the legs instead of show names, with the same '^' fallback.
                    string symbolNameA = TCoreAPI.Util.GetSymbolName(_SymbolA);
                    string symbolNameB = TCoreAPI.Util.GetSymbolName(_SymbolB);
                    if (symbolNameA != "" && symbolNameB != "")
                        _ProductName = _ProductName + " " + symbolNameA + " & " + symbolNameB;
                    else
                    {
                        string[] legs = _Symbol.Split(new char[] { '^' });
                        if (legs.Length > 1)
                        {
                            symbolNameA = legs[0];
                            string[] legItems = symbolNameA.Split(new char[] { '.' });
                            if (legItems.Length > 3)
                            {
                                symbolNameA = "";
                                for (int i = 3; i < legItems.Length; i++)
                                {
                                    if (symbolNameA.Length > 0)
                                        symbolNameA += ".";
                                    symbolNameA += legItems[i];
                                }
                            }
                            if (symbolNameA == "")
                                symbolNameA = legs[0];
                            symbolNameB = legs[1];
                            _ProductName = _ProductName + " " + symbolNameA + " & " + symbolNameB;
                        }
                        else
                            _ProductName = _ProductName + " " + _Symbol;
                    }
                }
            }

            // ProductName is never left empty while Product has text, for example when the
            // symbol-name lookup or every spread lookup returned nothing.
            if (_ProductName == "")
                _ProductName = _Product;
        }

        public string ProfitLoss
        {
            get
            {
                return _ProfitLoss;
            }
            set
            {
                if (_ProfitLoss == value)
                    return;
                _ProfitLoss = value;

                this.Notify("ProfitLoss");
            }
        }
        public string FutureOrOption
        {
            get
            {
                return _FutureOrOption;
            }
            set
            {
                if (_FutureOrOption == value)
                    return;
                _FutureOrOption = value;

                this.Notify("FutureOrOption");
            }
        }
        /// <summary>
        /// Always returns empty text, and the setter discards writes.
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
        public bool HasPrice
        {
            get
            {
                return _HasPrice;
            }
            set
            {
                if (_HasPrice == value)
                    return;
                _HasPrice = value;

                this.Notify("HasPrice");
            }
        }
        /// <summary>
        /// Showing or hiding the row recomputes its market value. That also reruns CalcMVO, where
        /// hidden rows are left out of the account totals.
        /// </summary>
        public bool IsShow
        {
            get
            {
                return _IsShow;
            }
            set
            {
                if (_IsShow == value)
                    return;
                _IsShow = value;

                this.Notify("IsShow");
                this.CalcMarketValue();
            }
        }
        
        /// <summary>
        /// Raises ShowAccount, the display text derived from BrokerID and Account, rather than
        /// Account itself.
        /// </summary>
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

                this.Notify("ShowAccount");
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
                if (_AccountName == value)
                    return;
                _AccountName = value;

                this.Notify("ShowAccount");
            }
        }
        /// <summary>
        /// A mapped name from ToggleButtons.dict_brokerAcc_showName for "BrokerID-Account" takes
        /// priority. Otherwise accounts starting "1998_" or "1999_" show whole, and others show the
        /// part after the first '-'; for example, "X-123" gives "123" and "A-B-C" gives "B". An
        /// account without a '-' shows whole, and the setter ignores writes.
        /// </summary>
        public string ShowAccount
        {
            get
            {
                if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(BrokerID + "-" + Account))
                {
                    return ToggleButtons.dict_brokerAcc_showName[BrokerID + "-" + Account];
                }
                else
                {
                    if (Account.StartsWith("1998_") || Account.StartsWith("1999_"))
                    {
                        return Account;
                    }
                    else
                    {
                        string[] accs = Account.Split(new char[] { '-' });
                        if (accs.Length > 1)
                            return accs[1];
                        else
                            return Account;
                    }
                }
            }
            set
            {

            }
        }
        public string Product
        {
            get
            {
                return _Product;
            }
            set
            {
                if (_Product == value)
                    return;
                _Product = value;

                this.Notify("Product");
            }
        }
        public string ProductName
        {
            get
            {
                return _ProductName;
            }
            set
            {
                if (_ProductName == value)
                    return;
                _ProductName = value;

                this.Notify("ProductName");
            }
        }
        public string Underlying
        {
            get
            {
                return _Underlying;
            }
            set
            {
                if (_Underlying == value)
                    return;
                _Underlying = value;

                this.Notify("Underlying");
            }
        }
        /// <summary>
        /// The getter returns localized text while the setter stores and compares the raw code, so
        /// reading the value and writing it back does not round-trip. "1" gives Buy followed by an
        /// ideographic space (U+3000), "2" gives Sell preceded by one, and any other code gives
        /// empty text.
        /// </summary>
        public string LongShort
        {
            get
            {
                if (_LongShort == "1")
                    return string.Format("{0}\u3000", I4Framework.Func.GetResource("TradeReport.k49", "Buy"));
                else if (_LongShort == "2")
                    return string.Format("\u3000{0}", I4Framework.Func.GetResource("TradeReport.k50", "Sell"));
                else
                    return "";
            }
            set
            {
                if (_LongShort == value)
                    return;
                _LongShort = value;

                this.Notify("LongShort");
            }
        }

        /// <summary>
        /// Besides its own text, this re-notifies the net quantity and the four Qty-Greek columns,
        /// because each derives its sign from the long/short comparison. SetBtnEnable and
        /// UpdateExerciseVisibility rerun because both read SumLongQty. MarketValue and the costs
        /// are not recalculated here.
        /// </summary>
        public int SumLongQty
        {
            get
            {
                return _SumLongQty;
            }
            set
            {
                if (_SumLongQty == value)
                    return;
                _SumLongQty = value;

                this.Notify("SumLongQty");
                this.Notify("SumLongQtyString");

                this.Notify("QtyString");
                this.Notify("Sort_QtyString");

                this.Notify("QtyDelta");
                this.Notify("Sort_QtyDelta");

                this.Notify("QtyGamma");
                this.Notify("Sort_QtyGamma");

                this.Notify("QtyTheta");
                this.Notify("Sort_QtyTheta");

                this.Notify("QtyVega");
                this.Notify("Sort_QtyVega");

                this.SetBtnEnable();

                this.UpdateExerciseVisibility();
            }
        }
        public string SumLongQtyString
        {
            get
            {
                return _SumLongQty.ToString();
            }
            set
            {

            }
        }
        /// <summary>
        /// Same notifications and button refresh as SumLongQty, without rerunning
        /// UpdateExerciseVisibility.
        /// </summary>
        public int SumShortQty
        {
            get
            {
                return _SumShortQty;
            }
            set
            {
                if (_SumShortQty == value)
                    return;
                _SumShortQty = value;

                this.Notify("SumShortQty");
                this.Notify("SumShortQtyString");

                this.Notify("QtyString");
                this.Notify("Sort_QtyString");

                this.Notify("QtyDelta");
                this.Notify("Sort_QtyDelta");

                this.Notify("QtyGamma");
                this.Notify("Sort_QtyGamma");

                this.Notify("QtyTheta");
                this.Notify("Sort_QtyTheta");

                this.Notify("QtyVega");
                this.Notify("Sort_QtyVega");

                this.SetBtnEnable();
            }
        }
        public string SumShortQtyString
        {
            get
            {
                return _SumShortQty.ToString();
            }
            set
            {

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

                this.Notify("TQty");
                this.Notify("TQtyString");
                this.Notify("Sort_TQtyString");
            }
        }
        public string TQtyString
        {
            get
            {
                return _TQty.ToString();
            }
            set
            {
            }
        }
        /// <summary>
        /// Each Sort_ property parses its text form to decimal after removing "%", returning 0 for
        /// null or unparsable text such as "-". Its setter discards writes.
        /// </summary>
        public decimal Sort_TQtyString
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.TQtyString == null ? "" : this.TQtyString.Replace("%", ""), out d);
                return d;
            }
            set
            {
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

                this.Notify("YQty");
                this.Notify("YQtyString");
                this.Notify("Sort_YQtyString");
            }
        }
        public string YQtyString
        {
            get
            {
                return _YQty.ToString();
            }
            set
            {
            }
        }
        public decimal Sort_YQtyString
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.YQtyString == null ? "" : this.YQtyString.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }

        /// <summary>
        /// Re-notifies AvailableAmount and the Qty-Greek columns that multiply by Qty, then reruns
        /// SetBtnEnable. Market value and costs are not recalculated here.
        /// </summary>
        public int Qty
        {
            get
            {
                return _Qty;
            }
            set
            {
                if (_Qty == value)
                    return;
                _Qty = value;

                this.Notify("Qty");

                this.Notify("AvailableAmount");

                this.Notify("QtyDelta");
                this.Notify("Sort_QtyDelta");

                this.Notify("QtyGamma");
                this.Notify("Sort_QtyGamma");

                this.Notify("QtyTheta");
                this.Notify("Sort_QtyTheta");

                this.Notify("QtyVega");
                this.Notify("Sort_QtyVega");

                this.SetBtnEnable();
            }
        }
        /// <summary>
        /// Shows the net quantity SumLongQty − SumShortQty, but "0" whenever Qty is 0, whatever the
        /// sums. For example, Qty 3 with long 5 and short 2 gives "3", and Qty 0 with long 5 gives
        /// "0".
        /// </summary>
        public string QtyString
        {
            get
            {
                if (this.Qty == 0)
                    return "0";
                else
                {
                    return (this.SumLongQty - this.SumShortQty).ToString();
                }
            }
            set
            {
            }
        }
        /// <summary>
        /// Sorts by the net-quantity text, so rows with Qty 0 sort as 0 even when their sums
        /// differ.
        /// </summary>
        public decimal Sort_QtyString
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.QtyString == null ? "" : this.QtyString.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }
        public long AvgPrice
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

                this.Notify("AvgPrice");
                this.Notify("AvgPriceString");
            }
        }
        /// <summary>
        /// Display decimals come from the instrument's tick size: the number of digits after '.' in
        /// the parsed tick, plus one, is passed to ConvertToDisplay2. For example, tick "0.05" has
        /// 2 digits, so 3 is passed, and tick "1" passes 1. decimal keeps trailing zeros, so
        /// "0.050" counts 3. An unparsable tick falls back to ConvertToDisplay, and long.MinValue
        /// shows empty.
        /// </summary>
        public string AvgPriceString
        {
            get
            {
                string strAvgPrice = "";
                string symbol = this.Symbol;
                TCoreAPI.Util.InstrumentInfo fi = TCoreAPI.Util.GetInstrumentInfo(symbol);
                int ll = -1;
                decimal dtick = 0;
                if (decimal.TryParse(fi.TickSize, out dtick))
                {
                    string stick = dtick.ToString();
                    if (stick.IndexOf('.') > 0)
                        ll = stick.Length - stick.IndexOf('.') - 1;
                    else
                        ll = 0;
                    strAvgPrice = this.AvgPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay2(symbol, this.AvgPrice,true,ll + 1);
                }
                else
                {
                    strAvgPrice = this.AvgPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(symbol, this.AvgPrice);
                }

                return strAvgPrice;
            }
            set
            {
            }
        }
        /// <summary>
        /// Also rewrites OpenPLPercent as OpenPL / |OpenCost| × 100 with two decimals. For example,
        /// OpenPL 250 over OpenCost "-10,000.00" gives "2.50%". An OpenCost that is 0 or
        /// unparsable, such as "-" or "", gives "-".
        /// </summary>
        public decimal OpenPL
        {
            get
            {
                return _OpenPL;
            }
            set
            {
                if (_OpenPL == value)
                    return;
                _OpenPL = value;

                this.Notify("OpenPL");
                this.Notify("OpenPLString");

                this.Notify("Sort_OpenPL");

                decimal openCost = 0;
                decimal.TryParse(this.OpenCost, out openCost);
                if (openCost == 0)
                    this.OpenPLPercent = "-";
                else
                {
                    if (_OpenPL == long.MinValue)
                        this.OpenPLPercent = "-";
                    else
                        this.OpenPLPercent = string.Format("{0:F2}%", _OpenPL / System.Math.Abs(openCost) * 100);
                }
            }
        }
        /// <summary>
        /// Unlike DayPLString, this ignores HasPrice and shows the value as soon as it is set.
        /// </summary>
        public string OpenPLString
        {
            get
            {
                if (_OpenPL == long.MinValue)
                    return "-";
                else
                    return _OpenPL.ToString("N");
            }
            set
            {
            }
        }
        /// <summary>
        /// Returns the raw decimal, including a long.MinValue value, rather than the displayed
        /// text.
        /// </summary>
        public decimal Sort_OpenPL
        {
            get
            {
                return this.OpenPL;
            }
            set
            {
            }
        }
        public string OpenPLPercent
        {
            get
            {
                return _OpenPLPercent;
            }
            set
            {
                if (_OpenPLPercent == value)
                    return;
                _OpenPLPercent = value;

                this.Notify("OpenPLPercent");

                this.Notify("Sort_OpenPLPercent");
            }
        }
        /// <summary>
        /// Removing "%" lets "2.50%" sort as 2.50, while "-" sorts as 0.
        /// </summary>
        public decimal Sort_OpenPLPercent
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.OpenPLPercent == null ? "" : this.OpenPLPercent.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }
        /// <summary>
        /// Recomputes NetPL as DayPL minus the parsed Commission (0 if unparsable) and DayPLPercent
        /// against |PositionCost|. For example, DayPL 500, Commission "30" and PositionCost
        /// "10,000.00" give NetPL "470.00" and DayPLPercent "5.00%". Setting NetPL in turn updates
        /// ColorNetPL and NetPLPercent.
        /// </summary>
        public decimal DayPL
        {
            get
            {
                return _DayPL;
            }
            set
            {
                if (_DayPL == value)
                    return;
                _DayPL = value;

                this.Notify("DayPL");
                this.Notify("DayPLString");

                this.Notify("Sort_DayPL");

                decimal FloatingPL = 0;
                decimal.TryParse(this.Commission, out FloatingPL);

                this.NetPL = (_DayPL - FloatingPL).ToString("N");

                decimal positionCost = 0;
                decimal.TryParse(this.PositionCost, out positionCost);
                if (positionCost == 0)
                    this.DayPLPercent = "-";
                else
                {
                    if (_DayPL == long.MinValue)
                        this.DayPLPercent = "-";
                    else
                        this.DayPLPercent = string.Format("{0:F2}%", _DayPL / System.Math.Abs(positionCost) * 100);
                }
            }
        }
        /// <summary>
        /// Shows "-" until CalcMarketValue has found a price (HasPrice), even when DayPL already
        /// holds a value.
        /// </summary>
        public string DayPLString
        {
            get
            {
                if (this.HasPrice)
                {
                    if (_DayPL == long.MinValue)
                        return "-";
                    else
                        return _DayPL.ToString("N");
                }
                else
                    return "-";
            }
            set
            {
            }
        }
        /// <summary>
        /// Sorts by the raw DayPL, so rows displayed as "-" for lack of a price still sort by their
        /// value.
        /// </summary>
        public decimal Sort_DayPL
        {
            get
            {
                return this.DayPL;
            }
            set
            {
            }
        }
        public string DayPLPercent
        {
            get
            {
                return _DayPLPercent;
            }
            set
            {
                if (_DayPLPercent == value)
                    return;
                _DayPLPercent = value;

                this.Notify("DayPLPercent");

                this.Notify("Sort_DayPLPercent");
            }
        }
        public decimal Sort_DayPLPercent
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.DayPLPercent == null ? "" : this.DayPLPercent.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }
        /// <summary>
        /// Colors by sign: 1 for positive, 2 for negative, and 0 for zero or unparsable text. The
        /// percentage is "-" for "-" or empty text, "0%" when PositionCost is 0 or unparsable, and
        /// otherwise NetPL / |PositionCost| × 100. For example, "470.00" over "-10,000.00" gives
        /// "4.70%".
        /// </summary>
        public string NetPL
        {
            get
            {
                return _NetPL;
            }
            set
            {
                if (_NetPL == value)
                    return;
                _NetPL = value;

                this.Notify("NetPL");

                this.Notify("Sort_NetPL");

                decimal d;
                decimal.TryParse(_NetPL, out d);
                if (d > 0)
                    this.ColorNetPL = 1;
                else if (d < 0)
                    this.ColorNetPL = 2;
                else
                    this.ColorNetPL = 0;

                if(_NetPL == "-" || _NetPL == "")
                {
                    this.NetPLPercent = "-";
                }
                else
                {
                    decimal positionCost = 0;
                    decimal.TryParse(this.PositionCost, out positionCost);
                    if (positionCost == 0)
                        this.NetPLPercent = "0%";
                    else
                        this.NetPLPercent = string.Format("{0:F2}%", d / System.Math.Abs(positionCost) * 100);
                }
            }
        }
        /// <summary>
        /// Removing "%" has no effect on NetPL text, which carries none; group separators in the
        /// "N" format still parse.
        /// </summary>
        public decimal Sort_NetPL
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.NetPL == null ? "" : this.NetPL.Replace("%",""), out d);
                return d;
            }
            set
            {
            }
        }
        public string NetPLPercent
        {
            get
            {
                return _NetPLPercent;
            }
            set
            {
                if (_NetPLPercent == value)
                    return;
                _NetPLPercent = value;

                this.Notify("NetPLPercent");

                this.Notify("Sort_NetPLPercent");
            }
        }
        public decimal Sort_NetPLPercent
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.NetPLPercent == null ? "" : this.NetPLPercent.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }

        public bool BtnEnable
        {
            get
            {
                return _BtnEnable;
            }
            set
            {
                if (_BtnEnable == value)
                    return;
                _BtnEnable = value;

                this.Notify("BtnEnable");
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

                this.Notify("BrokerID");
            }
        }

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

                this.Notify("Side");
            }
        }

        /// <summary>
        /// Only stores the value and notifies. FutureOrOption, Underlying, Month, ProductType and
        /// the names the constructor derived from the symbol keep their old values.
        /// </summary>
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

                this.Notify("Symbol");
            }
        }
        public string SymbolA
        {
            get
            {
                return _SymbolA;
            }
            set
            {
                if (_SymbolA == value)
                    return;
                _SymbolA = value;

                this.Notify("SymbolA");
            }
        }
        public string SymbolB
        {
            get
            {
                return _SymbolB;
            }
            set
            {
                if (_SymbolB == value)
                    return;
                _SymbolB = value;

                this.Notify("SymbolB");
            }
        }
        public string CurrencyToSystem
        {
            get
            {
                return _CurrencyToSystem;
            }
            set
            {
                if (_CurrencyToSystem == value)
                    return;
                _CurrencyToSystem = value;

                this.Notify("CurrencyToSystem");
            }
        }

        /// <summary>
        /// Recomputes DayPLPercent and NetPLPercent against the new cost; both become "-" when the
        /// cost is 0 or won't parse, as with "-". For example, cost "20,000.00" with DayPL 500 and
        /// NetPL "470.00" gives "2.50%" and "2.35%". An unparsable NetPL counts as 0.
        /// </summary>
        public string PositionCost
        {
            get
            {
                return _PositionCost;
            }
            set
            {
                if (_PositionCost == value)
                    return;
                _PositionCost = value;

                this.Notify("PositionCost");
                this.Notify("Sort_PositionCost");

                decimal avgCost = 0;
                decimal.TryParse(PositionCost, out avgCost);
                if (avgCost == 0)
                    this.DayPLPercent = "-";
                else
                {
                    if (this.DayPL == long.MinValue)
                        this.DayPLPercent = "-";
                    else
                        this.DayPLPercent = string.Format("{0:F2}%", this.DayPL / Math.Abs(avgCost) * 100);
                }

                decimal netPL = 0;
                decimal.TryParse(NetPL, out netPL);
                if (avgCost == 0)
                    this.NetPLPercent = "-";
                else
                    this.NetPLPercent = string.Format("{0:F2}%", netPL / Math.Abs(avgCost) * 100);
            }
        }
        public decimal Sort_PositionCost
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.PositionCost == null ? "" : this.PositionCost.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }

        /// <summary>
        /// For rows whose CallPut is "c" or "p" in either case, refreshes RealValue as the
        /// non-negative distance between trade and strike. For example, strike 100 and trade 112
        /// give a call "12.00" and a put "0.00". A strike of null or "-" skips this step, and other
        /// CallPut values leave RealValue as it was. Market value and account totals are then
        /// recomputed.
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
                this.Notify("TradingPrice");
                this.Notify("Sort_TradingPrice");

                if (this.StrikePrice != null && this.StrikePrice != "-")
                {
                    decimal dcmTrade = 0;
                    decimal.TryParse(this.TradingPrice, out dcmTrade);

                    decimal dcmStrikePrice = 0;
                    decimal.TryParse(this.StrikePrice, out dcmStrikePrice);

                    if (this.CallPut.ToLower() == "c")
                        this.RealValue = Math.Max(dcmTrade - dcmStrikePrice, 0).ToString("N");
                    else if (this.CallPut.ToLower() == "p")
                        this.RealValue = Math.Max(dcmStrikePrice - dcmTrade, 0).ToString("N");

                }
                this.CalcMarketValue();
            }
        }
        /// <summary>
        /// decimal.TryParse returns false for null, so a missing price sorts as 0 without the null
        /// check the other Sort_ getters use.
        /// </summary>
        public decimal Sort_TradingPrice
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.TradingPrice, out d);
                return d;
            }
            set
            {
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

                this.Notify("UpperLimitPrice");
                this.Notify("Sort_UpperLimitPrice");
            }
        }
        public decimal Sort_UpperLimitPrice
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.UpperLimitPrice == null ? "" : this.UpperLimitPrice.Replace("%", ""), out d);
                return d;
            }
            set
            {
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

                this.Notify("LowerLimitPrice");
                this.Notify("Sort_LowerLimitPrice");
            }
        }
        public decimal Sort_LowerLimitPrice
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.LowerLimitPrice == null ? "" : this.LowerLimitPrice.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }
        public string Change
        {
            get
            {
                return _Change;
            }
            set
            {
                if (_Change == value)
                    return;
                _Change = value;

                this.Notify("Change");
                this.Notify("Sort_Change");
            }
        }
        /// <summary>
        /// Also strips the ▲ and ▼ markers, so "▲1.5" and "▼1.5" both sort as 1.5 unless the text
        /// also carries a minus sign.
        /// </summary>
        public decimal Sort_Change
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.Change == null ? "" : this.Change.Replace("%", "").Replace("▼", "").Replace("▲", ""), out d);
                return d;
            }
            set
            {
            }
        }
        public string ChangePercent
        {
            get
            {
                return _ChangePercent;
            }
            set
            {
                if (_ChangePercent == value)
                    return;
                _ChangePercent = value;

                this.Notify("ChangePercent");
            }
        }
        /// <summary>
        /// Written by CalcMarketValue as "-" or a signed "N"-formatted number. CalcMVO parses it
        /// back when summing account totals.
        /// </summary>
        public string MarketValue
        {
            get
            {

                return _MarketValue;
            }
            set
            {
                if (_MarketValue == value)
                    return;
                _MarketValue = value;

                this.Notify("MarketValue");
                this.Notify("Sort_MarketValue");
            }
        }
        public decimal Sort_MarketValue
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.MarketValue == null ? "" : this.MarketValue.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }
        /// <summary>
        /// Liquidation is re-notified because its getter returns Bid for long and flat rows; the
        /// Ask setter does the same for short rows.
        /// </summary>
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

                this.Notify("Bid");
                this.Notify("Sort_Bid");
                this.Notify("Liquidation");
            }
        }
        public decimal Sort_Bid
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.Bid == null ? "" : this.Bid.Replace("%", ""), out d);
                return d;
            }
            set
            {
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

                this.Notify("Ask");
                this.Notify("Sort_Ask");
                this.Notify("Liquidation");
            }
        }
        public decimal Sort_Ask
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.Ask == null ? "" : this.Ask.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }
        /// <summary>
        /// Computed on every read as (Bid + Ask) / 2, with an unparsable side counting as 0. For
        /// example, "10.5" and "11" give "10.75". When reference and limit prices are present, the
        /// getter also sets ColorMid through Common.getColorType on prices converted by
        /// ConvertToTrade. When Bid or Ask is null it sets ColorMid to 0 and returns empty text.
        /// </summary>
        public string Mid
        {
            get
            { 
                if (this.Bid != null && this.Ask != null)
                { 
                    decimal d1 = 0;
                    decimal d2 = 0;
                    decimal.TryParse(this.Bid, out d1);
                    decimal.TryParse(this.Ask, out d2);

                    // decimal division keeps the fractional digits, so "10" and "11" give "10.5";
                    // the {0} format adds no rounding.
                    string midnum = string.Format("{0}", (d1 + d2) / 2);

                    if (midnum != null && this.ReferencePrice != null && this.UpperLimitPrice != null && this.LowerLimitPrice != null)
                    {
                        long l1 = TCoreAPI.Util.ConvertToTrade(this.Symbol, midnum);
                        long l2 = TCoreAPI.Util.ConvertToTrade(this.Symbol, this.ReferencePrice);
                        long l3 = TCoreAPI.Util.ConvertToTrade(this.Symbol, this.UpperLimitPrice);
                        long l4 = TCoreAPI.Util.ConvertToTrade(this.Symbol, this.LowerLimitPrice);

                        this.ColorMid = Common.getColorType((int)Define.COLOR_TYPE.DOWNCOLOR, l1, l2, l3, l4);
                    }

                    return midnum;
                }
                else
                {
                    this.ColorMid = 0;
                    return "";
                }
            }
            set
            {
                if (_Mid == value)
                    return;
                _Mid = value;

                this.Notify("Mid");
                this.Notify("Sort_Mid");
            }
        }
        /// <summary>
        /// The color is derived before notifying, using the same getColorType comparison as Mid. It
        /// stays unchanged when Theory, the reference price or a limit price is null.
        /// </summary>
        public string Theory
        {
            get
            {
                return _Theory;
            }
            set
            {
                if (_Theory == value)
                    return;
                _Theory = value;

                if (_Theory != null && this.ReferencePrice != null && this.UpperLimitPrice != null && this.LowerLimitPrice != null)
                {
                    long l1 = TCoreAPI.Util.ConvertToTrade(this.Symbol, _Theory);
                    long l2 = TCoreAPI.Util.ConvertToTrade(this.Symbol, this.ReferencePrice);
                    long l3 = TCoreAPI.Util.ConvertToTrade(this.Symbol, this.UpperLimitPrice);
                    long l4 = TCoreAPI.Util.ConvertToTrade(this.Symbol, this.LowerLimitPrice);

                    this.ColorTheory = Common.getColorType((int)Define.COLOR_TYPE.DOWNCOLOR, l1, l2, l3, l4);
                }

                this.Notify("Theory");
                this.Notify("Sort_Theory");
            }
        }
        public decimal Sort_Theory
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.Theory == null ? "" : this.Theory.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }
        public string Liquidation
        {
            get
            {
                // A net short row shows the Ask here, a long or flat row the Bid (a long closes by
                // selling). The setter's stored value is never returned.
                if (this.SumLongQty < this.SumShortQty)
                    return this.Ask;
                else
                    return this.Bid;
            }
            set
            {
                if (_Liquidation == value)
                    return;
                _Liquidation = value;

                this.Notify("Liquidation");
                this.Notify("Sort_Liquidation");
            }
        }

        /// <summary>
        /// Written by the TradingPrice setter for call and put rows, as "N"-formatted text that is
        /// never negative.
        /// </summary>
        public string RealValue
        {
            get
            {
                return _RealValue;
            }
            set
            {
                if (_RealValue == value)
                    return;
                _RealValue = value;
                this.Notify("RealValue");
                this.Notify("Sort_RealValue");
            }
        }
        public decimal Sort_RealValue
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.RealValue == null ? "" : this.RealValue.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }

        public string UsedMargin
        {
            get
            {
                return _UsedMargin;
            }
            set
            {

                if (_UsedMargin == value)
                    return;
                _UsedMargin = value;

                this.Notify("UsedMargin");
                this.Notify("Sort_UsedMargin");
            }
        }
        public decimal Sort_UsedMargin
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.UsedMargin == null ? "" : this.UsedMargin.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }
        public string FrozenMargin
        {
            get
            {
                return _FrozenMargin;
            }
            set
            {

                if (_FrozenMargin == value)
                    return;
                _FrozenMargin = value;

                this.Notify("FrozenMargin");
                this.Notify("Sort_FrozenMargin");
            }
        }
        public decimal Sort_FrozenMargin
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.FrozenMargin == null ? "" : this.FrozenMargin.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }
        /// <summary>
        /// Rewrites NetPL as DayPL minus the parsed commission, as the DayPL setter does, so NetPL
        /// follows whichever of the two changed last. For example, DayPL 500 and Commission "45.5"
        /// give "454.50".
        /// </summary>
        public string Commission
        {
            get
            {
                return _Commission;
            }
            set
            {
                if (_Commission == value)
                    return;
                _Commission = value;
                this.Notify("Commission");
                this.Notify("Sort_Commission");

                decimal FloatingPL = 0;
                decimal.TryParse(this.Commission, out FloatingPL);

                this.NetPL = (this.DayPL - FloatingPL).ToString("N");
            }
        }
        public decimal Sort_Commission
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.Commission == null ? "" : this.Commission.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }

        public string Future
        {
            get
            {
                return _Future;
            }
            set
            {
                if (_Future == value)
                    return;
                _Future = value;
                this.Notify("Future");
            }
        }
        public string FutureName
        {
            get
            {
                return _FutureName;
            }
            set
            {
                if (_FutureName == value)
                    return;
                _FutureName = value;
                this.Notify("FutureName");
            }
        }
        /// <summary>
        /// Reruns the exercise flags and InOutValue. Both fall back to this price when
        /// FutureSettlementPrice doesn't parse to a positive number.
        /// </summary>
        public string FutureTradingPrice
        {
            get
            {
                return _FutureTradingPrice;
            }
            set
            {
                if (_FutureTradingPrice == value)
                    return;
                _FutureTradingPrice = value;
                this.Notify("FutureTradingPrice");
                this.Notify("Sort_FutureTradingPrice");

                this.UpdateExerciseVisibility();
                this.UpdateInOutValue();
            }
        }
        public decimal Sort_FutureTradingPrice
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.FutureTradingPrice == null ? "" : this.FutureTradingPrice.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }
        public string FutureChange
        {
            get
            {
                return _FutureChange;
            }
            set
            {
                if (_FutureChange == value)
                    return;
                _FutureChange = value;

                this.Notify("FutureChange");
                this.Notify("Sort_FutureChange");
            }
        }
        public decimal Sort_FutureChange
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.FutureChange == null ? "" : this.FutureChange.Replace("%", "").Replace("▼", "").Replace("▲", ""), out d);
                return d;
            }
            set
            {
            }
        }
        public string FutureChangePercent
        {
            get
            {
                return _FutureChangePercent;
            }
            set
            {
                if (_FutureChangePercent == value)
                    return;
                _FutureChangePercent = value;

                this.Notify("FutureChangePercent");
                this.Notify("Sort_FutureChangePercent");
            }
        }
        public decimal Sort_FutureChangePercent
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.FutureChangePercent == null ? "" : this.FutureChangePercent.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }
        /// <summary>
        /// First choice of underlying price for InOutValue and the exercise flags. Only InOutValue
        /// is refreshed when it changes.
        /// </summary>
        public string FutureSettlementPrice
        {
            get
            {
                return _FutureSettlementPrice;
            }
            set
            {
                if (_FutureSettlementPrice == value)
                    return;
                _FutureSettlementPrice = value;
                this.Notify("FutureSettlementPrice");

                this.UpdateInOutValue();
            }
        }
        /// <summary>
        /// Last fallback for the underlying price, used when neither the settlement nor the trading
        /// price parses positive.
        /// </summary>
        public string FuturePrevSettlementPrice
        {
            get
            {
                return _FuturePrevSettlementPrice;
            }
            set
            {
                if (_FuturePrevSettlementPrice == value)
                    return;
                _FuturePrevSettlementPrice = value;
                this.Notify("FuturePrevSettlementPrice");

                this.UpdateInOutValue();
            }
        }
        /// <summary>
        /// Fallback price for CalcMarketValue and the reference passed to getColorType by Mid and
        /// Theory. Setting it recomputes neither.
        /// </summary>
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

                this.Notify("ReferencePrice");
                this.Notify("Sort_ReferencePrice");
            }
        }
        public decimal Sort_ReferencePrice
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.ReferencePrice == null ? "" : this.ReferencePrice.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }
        /// <summary>
        /// Triggers CalcMarketValue, which re-values the row and refreshes the account totals.
        /// </summary>
        public string PrevSettlementPrice
        {
            get
            {
                return _PrevSettlementPrice;
            }
            set
            {
                if (_PrevSettlementPrice == value)
                    return;
                _PrevSettlementPrice = value;
                this.Notify("PrevSettlementPrice");
                this.Notify("Sort_PrevSettlementPrice");

                this.CalcMarketValue();
            }
        }
        public decimal Sort_PrevSettlementPrice
        {
            get
            {
                decimal beginbalance = 0;
                decimal.TryParse(this.PrevSettlementPrice == null ? "" : this.PrevSettlementPrice.Replace("%", ""), out beginbalance);
                return beginbalance;
            }
            set
            {
            }
        }

        public string SettlementPrice
        {
            get
            {
                return _SettlementPrice;
            }
            set
            {
                if (_SettlementPrice == value)
                    return;
                _SettlementPrice = value;

                this.Notify("SettlementPrice");
                this.Notify("Sort_SettlementPrice");
            }
        }
        public decimal Sort_SettlementPrice
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.SettlementPrice == null ? "" : this.SettlementPrice.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }
        public string SettlementPriceChange
        {
            get
            {
                return _SettlementPriceChange;
            }
            set
            {
                if (_SettlementPriceChange == value)
                    return;
                _SettlementPriceChange = value;

                this.Notify("SettlementPriceChange");
                this.Notify("Sort_SettlementPriceChange");
            }
        }
        public decimal Sort_SettlementPriceChange
        {
            get
            {
                decimal d = 0;
                string stemp = this.SettlementPriceChange == null ? "" : this.SettlementPriceChange.Replace("%", "").Replace("▼", "").Replace("▲", "");
                decimal.TryParse(stemp, out d);
                return d;
            }
            set
            {
            }
        }
        public string SettlementPriceChangePercent
        {
            get
            {
                return _SettlementPriceChangePercent;
            }
            set
            {
                if (_SettlementPriceChangePercent == value)
                    return;
                _SettlementPriceChangePercent = value;

                this.Notify("SettlementPriceChangePercent");
                this.Notify("Sort_SettlementPriceChangePercent");
            }
        }
        public decimal Sort_SettlementPriceChangePercent
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.SettlementPriceChangePercent == null ? "" : this.SettlementPriceChangePercent.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }

        public long OpenPrice
        {
            get
            {
                return _OpenPrice;
            }
            set
            {
                if (_OpenPrice == value)
                    return;
                _OpenPrice = value;

                this.Notify("OpenPrice");
                this.Notify("OpenPriceString");
            }
        }
        /// <summary>
        /// Same tick-size formatting as AvgPriceString, applied to OpenPrice; long.MinValue shows
        /// empty.
        /// </summary>
        public string OpenPriceString
        {
            get
            {
                string strOpenPrice = "";
                TCoreAPI.Util.InstrumentInfo fi = TCoreAPI.Util.GetInstrumentInfo(this.Symbol);
                int ll = -1;
                decimal dtick = 0;
                if (decimal.TryParse(fi.TickSize, out dtick))
                {
                    string stick = dtick.ToString();
                    if (stick.IndexOf('.') > 0)
                        ll = stick.Length - stick.IndexOf('.') - 1;
                    else
                        ll = 0;
                    strOpenPrice = this.OpenPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay2(this.Symbol, this.OpenPrice,true,ll + 1);
                }
                else
                {
                    strOpenPrice = this.OpenPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(this.Symbol, this.OpenPrice);
                }


                return strOpenPrice;
            }
            set
            {
            }
        }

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
                this.Notify("ColorTrade");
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
                this.Notify("ColorUpper");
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
                this.Notify("ColorLower");
            }
        }
        public int ColorChange
        {
            get
            {
                return _ColorChange;
            }
            set
            {
                if (_ColorChange == value)
                    return;
                _ColorChange = value;
                this.Notify("ColorChange");
            }
        }
        public int ColorValue
        {
            get
            {
                return _ColorValue;
            }
            set
            {
                if (_ColorValue == value)
                    return;
                _ColorValue = value;


                this.Notify("ColorValue");
            }
        }

        public int ColorOpenPL
        {
            get
            {
                return _ColorOpenPL;
            }
            set
            {
                if (_ColorOpenPL == value)
                    return;
                _ColorOpenPL = value;

                this.Notify("ColorOpenPL");
            }
        }
        public int ColorDayPL
        {
            get
            {
                return _ColorDayPL;
            }
            set
            {
                if (_ColorDayPL == value)
                    return;
                _ColorDayPL = value;

                this.Notify("ColorDayPL");
            }
        }
        public int ColorNetPL
        {
            get
            {
                return _ColorNetPL;
            }
            set
            {
                if (_ColorNetPL == value)
                    return;
                _ColorNetPL = value;

                this.Notify("ColorNetPL");
            }
        }

        public int ColorPositionCost
        {
            get
            {
                return _ColorPositionCost;
            }
            set
            {
                if (_ColorPositionCost == value)
                    return;
                _ColorPositionCost = value;

                this.Notify("ColorPositionCost");
            }
        }
        public int ColorOpenCost
        {
            get
            {
                return _ColorOpenCost;
            }
            set
            {
                if (_ColorOpenCost == value)
                    return;
                _ColorOpenCost = value;

                this.Notify("ColorOpenCost");
            }
        }
        public int ColorSide
        {
            get
            {
                return _ColorSide;
            }
            set
            {
                if (_ColorSide == value)
                    return;
                _ColorSide = value;
                this.Notify("ColorSide");
            }
        }
        public int ColorQty
        {
            get
            {
                return _ColorQty;
            }
            set
            {
                if (_ColorQty == value)
                    return;
                _ColorQty = value;
                this.Notify("ColorQty");
            }
        }
        public int ColorTheory
        {
            get
            {
                return _ColorTheory;
            }
            set
            {
                if (_ColorTheory == value)
                    return;
                _ColorTheory = value;
                this.Notify("ColorTheory");
            }
        }
        public int ColorMid
        {
            get
            {
                return _ColorMid;
            }
            set
            {
                if (_ColorMid == value)
                    return;
                _ColorMid = value;
                this.Notify("ColorMid");
            }
        }
        /// <summary>
        /// Also re-notifies ColorLiquidation, which mirrors ColorBid for long and flat rows and
        /// ColorAsk for short ones.
        /// </summary>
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

                this.Notify("ColorBid");
                this.Notify("ColorLiquidation");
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

                this.Notify("ColorAsk");
                this.Notify("ColorLiquidation");
            }
        }
        /// <summary>
        /// Uses the same net-short test as Liquidation, so the shown price and its color come from
        /// the same side. The setter discards writes.
        /// </summary>
        public int ColorLiquidation
        {
            get
            {
                if (this.SumLongQty < this.SumShortQty)
                    return this.ColorAsk;
                else
                    return this.ColorBid;
            }
            set
            {
            }
        }
        public int ColorAvgPrice
        {
            get
            {
                return _ColorAvgPrice;
            }
            set
            {
                if (_ColorAvgPrice == value)
                    return;
                _ColorAvgPrice = value;
                this.Notify("ColorAvgPrice");
            }
        }
        public int ColorSettlementPrice
        {
            get
            {
                return _ColorSettlementPrice;
            }
            set
            {
                if (_ColorSettlementPrice == value)
                    return;
                _ColorSettlementPrice = value;
                this.Notify("ColorSettlementPrice");
            }
        }
        public int ColorFuture
        {
            get
            {
                return _ColorFuture;
            }
            set
            {
                if (_ColorFuture == value)
                    return;
                _ColorFuture = value;
                this.Notify("ColorFuture");
            }
        }

        public bool IsAnalysis
        {
            get
            {
                return _IsAnalysis;
            }
            set
            {
                if (_IsAnalysis == value)
                    return;
                _IsAnalysis = value;
                this.Notify("IsAnalysis");
            }
        }
        public bool EnableAnalysis
        {
            get
            {
                return _EnableAnalysis;
            }
            set
            {
                if (_EnableAnalysis == value)
                    return;

                _EnableAnalysis = value;
                this.Notify("EnableAnalysis");
            }
        }

        /// <summary>
        /// Keeps Common.list_filter_position_symbol in step, adding the Symbol once when set and
        /// removing it when cleared, then broadcasts a filter query. The list holds symbols, not
        /// rows, so rows sharing a Symbol share one entry, and clearing any of them removes it.
        /// </summary>
        public bool IsFilter
        {
            get
            {
                return _IsFilter;
            }
            set
            {
                if (_IsFilter == value)
                    return;
                _IsFilter = value;

                this.Notify("IsFilter");

                if (_IsFilter)
                {
                    if (!Common.list_filter_position_symbol.Contains(this.Symbol))
                        Common.list_filter_position_symbol.Add(this.Symbol);
                }
                else
                {
                    if (Common.list_filter_position_symbol.Contains(this.Symbol))
                        Common.list_filter_position_symbol.Remove(this.Symbol);
                }
                Func.SendMessage(this, Define.MessageType.QUERY, null, "OrderManager_FilterPositionSymbol");
            }
        }

        public string CallPut
        {
            get
            {
                return _CallPut;
            }
            set
            {
                if (_CallPut == value)
                    return;
                _CallPut = value;

                this.Notify("CallPut");
            }
        }

        /// <summary>
        /// Recomputes LeftDay and the expiry flags through UpdateExerciseVisibility, which acts
        /// only on "TC.O." symbols; other rows keep the LeftDay set in the constructor.
        /// </summary>
        public string EndDate
        {
            get
            {
                return _EndDate;
            }
            set
            {
                if (_EndDate == value)
                    return;
                _EndDate = value;

                this.Notify("EndDate");
                this.UpdateExerciseVisibility();
            }
        }

        public string HV20
        {
            get
            {
                return _HV20;
            }
            set
            {
                if (_HV20 == value)
                    return;
                _HV20 = value;

                this.Notify("HV20");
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

                this.Notify("IV");
                this.Notify("Sort_IV");
            }
        }
        public decimal Sort_IV
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.IV == null ? "" : this.IV.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }

        public string BIV
        {
            get
            {
                return _BIV;
            }
            set
            {
                if (_BIV == value)
                    return;
                _BIV = value;

                this.Notify("BIV");
            }
        }
        public string SIV
        {
            get
            {
                return _SIV;
            }
            set
            {
                if (_SIV == value)
                    return;
                _SIV = value;

                this.Notify("SIV");
            }
        }
        public string PIV
        {
            get
            {
                return _PIV;
            }
            set
            {
                if (_PIV == value)
                    return;
                _PIV = value;
                this.Notify("PIV");
            }
        }

        public long DeltaLong
        {
            get
            {
                return _DeltaLong;
            }
            set
            {
                if (_DeltaLong == value)
                    return;
                _DeltaLong = value;

                this.Notify("DeltaLong");
            }
        }
        public long GammaLong
        {
            get
            {
                return _GammaLong;
            }
            set
            {
                if (_GammaLong == value)
                    return;
                _GammaLong = value;

                this.Notify("GammaLong");
            }
        }
        public long ThetaLong
        {
            get
            {
                return _ThetaLong;
            }
            set
            {
                if (_ThetaLong == value)
                    return;
                _ThetaLong = value;

                this.Notify("ThetaLong");
            }
        }
        public long VegaLong
        {
            get
            {
                return _VegaLong;
            }
            set
            {
                if (_VegaLong == value)
                    return;
                _VegaLong = value;

                this.Notify("VegaLong");
            }
        }
        /// <summary>
        /// Delta also feeds DeltaAbs and QtyDelta, so those and their Sort_ forms are re-notified.
        /// </summary>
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

                this.Notify("Delta");
                this.Notify("Sort_Delta");
                this.Notify("DeltaAbs");
                this.Notify("Sort_DeltaAbs");

                this.Notify("QtyDelta");
                this.Notify("Sort_QtyDelta");
            }
        }
        public decimal Sort_Delta
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.Delta == null ? "" : this.Delta.Replace("%", ""), out d);
                return d;
            }
            set
            {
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

                this.Notify("Gamma");
                this.Notify("Sort_Gamma");
                this.Notify("QtyGamma");
                this.Notify("Sort_QtyGamma");
            }
        }
        public decimal Sort_Gamma
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.Gamma == null ? "" : this.Gamma.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }
        public string Theta
        {
            get
            {
                return _Theta;
            }
            set
            {
                if (_Theta == value)
                    return;
                _Theta = value;

                this.Notify("Theta");
                this.Notify("Sort_Theta");

                this.Notify("QtyTheta");
                this.Notify("Sort_QtyTheta");
            }
        }
        public decimal Sort_Theta
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.Theta == null ? "" : this.Theta.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }
        public string Vega
        {
            get
            {
                return _Vega;
            }
            set
            {
                if (_Vega == value)
                    return;
                _Vega = value;

                this.Notify("Vega");
                this.Notify("Sort_Vega");

                this.Notify("QtyVega");
                this.Notify("Sort_QtyVega");
            }
        }
        public decimal Sort_Vega
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.Vega == null ? "" : this.Vega.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }

        /// <summary>
        /// Position delta is Delta × Qty, with Qty negated for net-short rows, formatted with
        /// Common.frac_Delta decimals. For example, Delta "0.45", Qty 4, short, 2 decimals gives
        /// "-1.80". Symbols starting "TC.F." show the signed quantity alone, such as "-4.00". The
        /// result is "-" when DeltaLong is long.MinValue, and an unparsable Delta counts as 0.
        /// </summary>
        public string QtyDelta
        {
            get
            {
                if (this.DeltaLong == long.MinValue)
                    return "-";
                else
                {
                    int q = this.Qty;
                    if (this.SumShortQty > this.SumLongQty)
                        q = -q;

                    decimal deltalong = 0;
                    decimal.TryParse(this.Delta, out deltalong);

                    string strResult = string.Format("{0:F" + Common.frac_Delta + "}", deltalong * q);
                    if (this.Symbol.StartsWith("TC.F."))
                    {
                        strResult = string.Format("{0:F" + Common.frac_Delta + "}", q);
                    }

                    return strResult;
                }
            }
            set
            {
            }
        }
        public decimal Sort_QtyDelta
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.Delta == null ? "" : this.QtyDelta.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }

        /// <summary>
        /// Same scheme as QtyDelta using Gamma, GammaLong and Common.frac_Gamma, without the
        /// "TC.F." case. For example, Gamma "0.02" with Qty 5 on a long row and 3 decimals gives
        /// "0.100".
        /// </summary>
        public string QtyGamma
        {
            get
            {
                if (this.GammaLong == long.MinValue)
                    return "-";
                else
                {
                    int q = this.Qty;
                    if (this.SumShortQty > this.SumLongQty)
                        q = -q;

                    decimal deltalong = 0;
                    decimal.TryParse(this.Gamma, out deltalong);

                    string strResult = string.Format("{0:F" + Common.frac_Gamma + "}", deltalong * q);
                    return strResult; 
                }
            }
            set
            {
            }
        }
        public decimal Sort_QtyGamma
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.QtyGamma == null ? "" : this.QtyGamma.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }

        /// <summary>
        /// Same scheme using Theta and Common.frac_Theta. For example, Theta "-1.2" with Qty 3 on a
        /// short row gives 3.6 before formatting.
        /// </summary>
        public string QtyTheta
        {
            get
            {
                if (this.ThetaLong == long.MinValue)
                    return "-";
                else
                {
                    int q = this.Qty;
                    if (this.SumShortQty > this.SumLongQty)
                        q = -q;

                    decimal deltalong = 0;
                    decimal.TryParse(this.Theta, out deltalong);

                    string strResult = string.Format("{0:F" + Common.frac_Theta + "}", deltalong * q);
                    return strResult;
                }
            }
            set
            {
            }
        }
        public decimal Sort_QtyTheta
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.QtyTheta == null ? "" : this.QtyTheta.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }

        /// <summary>
        /// Same scheme using Vega and Common.frac_Vega; a VegaLong of long.MinValue shows "-".
        /// </summary>
        public string QtyVega
        {
            get
            {
                if (this.VegaLong == long.MinValue)
                    return "-";
                else
                {
                    int q = this.Qty;
                    if (this.SumShortQty > this.SumLongQty)
                        q = -q;

                    decimal deltalong = 0;
                    decimal.TryParse(this.Vega, out deltalong);

                    string strResult = string.Format("{0:F" + Common.frac_Vega + "}", deltalong * q);
                    return strResult;
                }
            }
            set
            {
            }
        }
        public decimal Sort_QtyVega
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.QtyVega == null ? "" : this.QtyVega.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }

        /// <summary>
        /// Magnitude of the parsed Delta as plain decimal text; for example, "-0.45" gives "0.45",
        /// and unparsable text gives "0".
        /// </summary>
        public string DeltaAbs
        {
            get
            {

                decimal d = 0;
                decimal.TryParse(this.Delta, out d);
                return Math.Abs(d).ToString();
            }
            set
            {
            }
        }
        public decimal Sort_DeltaAbs
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.DeltaAbs == null ? "" : this.DeltaAbs.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }

        public string Rho
        {
            get
            {
                return _Rho;
            }
            set
            {
                if (_Rho == value)
                    return;
                _Rho = value;

                this.Notify("Rho");
                this.Notify("Sort_Rho");
            }
        }
        public decimal Sort_Rho
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.Rho == null ? "" : this.Rho.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }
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
                this.Notify("BidVolume");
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

                this.Notify("AskVolume");
            }
        }
        /// <summary>
        /// Both the exercise flags and InOutValue depend on the strike, so both are recalculated.
        /// </summary>
        public string StrikePrice
        {
            get
            {
                return _StrikePrice;
            }
            set
            {
                if (_StrikePrice == value)
                    return;
                _StrikePrice = value;

                this.Notify("StrikePrice");
                this.Notify("Sort_StrikePrice");

                this.UpdateExerciseVisibility();
                this.UpdateInOutValue();
            }
        }
        public decimal Sort_StrikePrice
        {
            get
            {
                decimal d = 0;
                decimal.TryParse(this.StrikePrice == null ? "" : this.StrikePrice.Replace("%", ""), out d);
                return d;
            }
            set
            {
            }
        }

        /// <summary>
        /// Set from the fifth symbol segment at construction; later Symbol changes do not update
        /// it.
        /// </summary>
        public string Month
        {
            get
            {
                return _Month;
            }
            set
            {
                if (_Month == value)
                    return;
                _Month = value;

                this.Notify("Month");
            }
        }

        public string PLMark
        {
            get
            {
                return _PLMark;
            }
            set
            {
                if (_PLMark == value)
                    return;
                _PLMark = value;

                this.Notify("PLMark");
            }
        }
        public string PLTrading
        {
            get
            {
                return _PLTrading;
            }
            set
            {
                if (_PLTrading == value)
                    return;
                _PLTrading = value;

                this.Notify("PLTrading");
            }
        }
        public string MarksChg
        {
            get
            {
                return _MarksChg;
            }
            set
            {
                if (_MarksChg == value)
                    return;
                _MarksChg = value;

                this.Notify("MarksChg");
            }
        }

        public string MarksMargin
        {
            get
            {
                return _MarksMargin;
            }
            set
            {
                if (_MarksMargin == value)
                    return;
                _MarksMargin = value;

                this.Notify("MarksMargin");
            }
        }

        public string IVChg
        {
            get
            {
                return _IVChg;
            }
            set
            {
                if (_IVChg == value)
                    return;
                _IVChg = value;

                this.Notify("IVChg");
            }
        }

        public string SL
        {
            get
            {
                return _SL;
            }
            set
            {
                if (_SL == value)
                    return;
                _SL = value;

                this.Notify("SL");
            }
        }

        public string TP
        {
            get
            {
                return _TP;
            }
            set
            {
                if (_TP == value)
                    return;
                _TP = value;

                this.Notify("TP");
            }
        }

        public string CurrencyToClient
        {
            get
            {
                return _CurrencyToClient;
            }
            set
            {
                if (_CurrencyToClient == value)
                    return;
                _CurrencyToClient = value;

                this.Notify("CurrencyToClient");
            }
        }

        /// <summary>
        /// After notifying, broadcasts "OrderManager_SetFilter" with an empty string payload.
        /// </summary>
        public bool IsExpand
        {
            get
            {
                return _IsExpand;
            }
            set
            {
                if (_IsExpand == value)
                    return;
                _IsExpand = value;

                this.Notify("IsExpand");

                Func.SendMessage(this, Define.MessageType.QUERY, "", "OrderManager_SetFilter");
            }
        }

        /// <summary>
        /// Changing it later does not update ExpanderVisibility, which the constructor derived from
        /// it.
        /// </summary>
        public bool IsDetail
        {
            get
            {
                return _IsDetail;
            }
            set
            {
                if (_IsDetail == value)
                    return;
                _IsDetail = value;

                this.Notify("IsDetail");
                 
            }
        }

        public string StrategyNo
        {
            get
            {
                return _StrategyNo;
            }
            set
            {
                if (_StrategyNo == value)
                    return;
                _StrategyNo = value;

                this.Notify("StrategyNo");
            }
        }

        public string Strategy
        {
            get
            {
                return _Strategy;
            }
            set
            {
                if (_Strategy == value)
                    return;
                _Strategy = value;

                this.Notify("Strategy");
            }
        }

        public int GroupQty
        {
            get
            {
                return _GroupQty;
            }
            set
            {
                if (_GroupQty == value)
                    return;
                _GroupQty = value;

                this.Notify("GroupQty");
            }
        }

        public string UID
        {
            get
            {
                return _UID;
            }
            set
            {
                if (_UID == value)
                    return;
                _UID = value;

                this.Notify("UID");
            }
        }

        public string GroupPrice
        {
            get
            {
                return _GroupPrice;
            }
            set
            {
                if (_GroupPrice == value)
                    return;
                _GroupPrice = value;

                this.Notify("GroupPrice");
            }
        }

        public Visibility ExpanderVisibility
        {
            get
            {
                return _ExpanderVisibility;
            }
            set
            {
                if (_ExpanderVisibility == value)
                    return;
                _ExpanderVisibility = value;

                this.Notify("ExpanderVisibility");
            }
        }

        public Visibility ExerciseVisibility1
        {
            get
            {
                return _ExerciseVisibility1;
            }
            set
            {
                if (_ExerciseVisibility1 == value)
                    return;
                _ExerciseVisibility1 = value;

                this.Notify("ExerciseVisibility1");
            }
        }
        public Visibility ExerciseVisibility2
        {
            get
            {
                return _ExerciseVisibility2;
            }
            set
            {
                if (_ExerciseVisibility2 == value)
                    return;
                _ExerciseVisibility2 = value;

                this.Notify("ExerciseVisibility2");
            }
        }
        public Visibility ExerciseVisibility3
        {
            get
            {
                return _ExerciseVisibility3;
            }
            set
            {
                if (_ExerciseVisibility3 == value)
                    return;
                _ExerciseVisibility3 = value;

                this.Notify("ExerciseVisibility3");
            }
        }
        public Visibility ExerciseVisibility4
        {
            get
            {
                return _ExerciseVisibility4;
            }
            set
            {
                if (_ExerciseVisibility4 == value)
                    return;
                _ExerciseVisibility4 = value;

                this.Notify("ExerciseVisibility4");
            }
        }
        public Visibility TimeCloseVisibility
        {
            get
            {
                return _TimeCloseVisibility;
            }
            set
            {
                if (_TimeCloseVisibility == value)
                    return;
                _TimeCloseVisibility = value;

                this.Notify("TimeCloseVisibility");
            }
        }

        public string SecurityName
        {
            get { return _SecurityName; }
            set
            {
                if (_SecurityName == value)
                    return;
                _SecurityName = value;
                Notify("SecurityName");
            }
        }

        public int LeftDay
        {
            get { return _LeftDay; }
            set
            {
                if (_LeftDay == value)
                    return;
                _LeftDay = value;
                Notify("LeftDay");
            }
        }

        /// <summary>
        /// Localized prefix, "Left Day: " by default, followed by the current LeftDay number.
        /// </summary>
        public string LeftDayString
        {
            get { string show = I4Framework.Func.GetResource("PositionReport.k46", "Left Day: ").ToString() + _LeftDay;
                return show; 
            }
            set
            {
            }
        }

        /// <summary>
        /// AvailableAmount depends on this value, so it is re-notified, and SetBtnEnable reruns.
        /// </summary>
        public int FrozenAmount
        {
            get { return _FrozenAmount; }
            set
            {
                if (_FrozenAmount == value)
                    return;
                _FrozenAmount = value;
                Notify("FrozenAmount");

                Notify("AvailableAmount");
                SetBtnEnable();
            }
        }

        /// <summary>
        /// Recomputed on every read from the current Qty, FrozenAmount and long/short comparison.
        /// For example, Qty 10 with 4 frozen on a long row gives 6. The setter discards writes.
        /// </summary>
        public int AvailableAmount
        {
            get
            {
                _AvailableAmount = System.Math.Abs(this.Qty) - System.Math.Abs(_FrozenAmount);
                if (this.SumLongQty < this.SumShortQty)
                    _AvailableAmount = -_AvailableAmount;

                return _AvailableAmount;
            }
            set
            {
            }
        }

        public int LongFrozen
        {
            get { return _LongFrozen; }
            set
            {
                if (_LongFrozen == value)
                    return;
                _LongFrozen = value;
                Notify("LongFrozen");
            }
        }

        public int ShortFrozen
        {
            get { return _ShortFrozen; }
            set
            {
                if (_ShortFrozen == value)
                    return;
                _ShortFrozen = value;
                Notify("ShortFrozen");
            }
        }

        public int LongFrozenAmount
        {
            get { return _LongFrozenAmount; }
            set
            {
                if (_LongFrozenAmount == value)
                    return;
                _LongFrozenAmount = value;
                Notify("LongFrozenAmount");
            }
        }

        public int ShortFrozenAmount
        {
            get { return _ShortFrozenAmount; }
            set
            {
                if (_ShortFrozenAmount == value)
                    return;
                _ShortFrozenAmount = value;
                Notify("ShortFrozenAmount");
            }
        }

        public int OpenVolume
        {
            get { return _OpenVolume; }
            set
            {
                if (_OpenVolume == value)
                    return;
                _OpenVolume = value;
                Notify("OpenVolume");
            }
        }

        public int CloseVolume
        {
            get { return _CloseVolume; }
            set
            {
                if (_CloseVolume == value)
                    return;
                _CloseVolume = value;
                Notify("CloseVolume");
            }
        }

        public string OpenAmount
        {
            get { return _OpenAmount; }
            set
            {
                if (_OpenAmount == value)
                    return;
                _OpenAmount = value;
                Notify("OpenAmount");
            }
        }

        public string CloseAmount
        {
            get { return _CloseAmount; }
            set
            {
                if (_CloseAmount == value)
                    return;
                _CloseAmount = value;
                Notify("CloseAmount");
            }
        }

        public string OpenCost
        {
            get { return _OpenCost; }
            set
            {
                if (_OpenCost == value)
                    return;
                _OpenCost = value;
                Notify("OpenCost");
            }
        }

        public string CloseProfitByDate
        {
            get { return _CloseProfitByDate; }
            set
            {
                if (_CloseProfitByDate == value)
                    return;
                _CloseProfitByDate = value;
                Notify("CloseProfitByDate");
            }
        }

        public string CloseProfitByTrade
        {
            get { return _CloseProfitByTrade; }
            set
            {
                if (_CloseProfitByTrade == value)
                    return;
                _CloseProfitByTrade = value;
                Notify("CloseProfitByTrade");
            }
        }

        public string PreMargin
        {
            get { return _PreMargin; }
            set
            {
                if (_PreMargin == value)
                    return;
                _PreMargin = value;
                Notify("PreMargin");
            }
        }

        public string FrozenCash
        {
            get { return _FrozenCash; }
            set
            {
                if (_FrozenCash == value)
                    return;
                _FrozenCash = value;
                Notify("FrozenCash");
            }
        }

        public string CashIn
        {
            get { return _CashIn; }
            set
            {
                if (_CashIn == value)
                    return;
                _CashIn = value;
                Notify("CashIn");
            }
        }

        public int StrikeFrozen
        {
            get { return _StrikeFrozen; }
            set
            {
                if (_StrikeFrozen == value)
                    return;
                _StrikeFrozen = value;
                Notify("StrikeFrozen");
            }
        }

        public string StrikeFrozenAmount
        {
            get { return _StrikeFrozenAmount; }
            set
            {
                if (_StrikeFrozenAmount == value)
                    return;
                _StrikeFrozenAmount = value;
                Notify("StrikeFrozenAmount");
            }
        }

        public int AbandonFrozen
        {
            get { return _AbandonFrozen; }
            set
            {
                if (_AbandonFrozen == value)
                    return;
                _AbandonFrozen = value;
                Notify("AbandonFrozen");
            }
        }

        public int CombLongPosition
        {
            get { return _CombLongPosition; }
            set
            {
                if (_CombLongPosition == value)
                    return;
                _CombLongPosition = value;
                Notify("CombLongPosition");
            }
        }

        public int CombShortPosition
        {
            get { return _CombShortPosition; }
            set
            {
                if (_CombShortPosition == value)
                    return;
                _CombShortPosition = value;
                Notify("CombShortPosition");
            }
        }

        public int CombLongFrozen
        {
            get { return _CombLongFrozen; }
            set
            {
                if (_CombLongFrozen == value)
                    return;
                _CombLongFrozen = value;
                Notify("CombLongFrozen");
            }
        }

        public int CombShortFrozen
        {
            get { return _CombShortFrozen; }
            set
            {
                if (_CombShortFrozen == value)
                    return;
                _CombShortFrozen = value;
                Notify("CombShortFrozen");
            }
        }

        public int Covered
        {
            get { return _Covered; }
            set
            {
                if (_Covered == value)
                    return;
                _Covered = value;
                Notify("Covered");
            }
        }

        public int TodayLongQty
        {
            get { return _TodayLongQty; }
            set
            {
                if (_TodayLongQty == value)
                    return;
                _TodayLongQty = value;
                Notify("TodayLongQty");
            }
        }

        public int TodayShortQty
        {
            get { return _TodayShortQty; }
            set
            {
                if (_TodayShortQty == value)
                    return;
                _TodayShortQty = value;
                Notify("TodayShortQty");
            }
        }

        public int YdLongQty
        {
            get { return _YdLongQty; }
            set
            {
                if (_YdLongQty == value)
                    return;
                _YdLongQty = value;
                Notify("YdLongQty");
            }
        }

        public int YdShortQty
        {
            get { return _YdShortQty; }
            set
            {
                if (_YdShortQty == value)
                    return;
                _YdShortQty = value;
                Notify("YdShortQty");
            }
        }

        public long LongAvgPrice
        {
            get
            {
                return _LongAvgPrice;
            }
            set
            {
                if (_LongAvgPrice == value)
                    return;
                _LongAvgPrice = value;

                this.Notify("LongAvgPrice");
                this.Notify("LongAvgPriceString");
            }
        }
        /// <summary>
        /// Same tick-size formatting as AvgPriceString, applied to LongAvgPrice.
        /// </summary>
        public string LongAvgPriceString
        {
            get
            {
                string strAvgPrice = "";
                string symbol = this.Symbol;
                TCoreAPI.Util.InstrumentInfo fi = TCoreAPI.Util.GetInstrumentInfo(symbol);
                int ll = -1;
                decimal dtick = 0;
                if (decimal.TryParse(fi.TickSize, out dtick))
                {
                    string stick = dtick.ToString();
                    if (stick.IndexOf('.') > 0)
                        ll = stick.Length - stick.IndexOf('.') - 1;
                    else
                        ll = 0;
                    strAvgPrice = this.LongAvgPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay2(symbol, this.LongAvgPrice,true,ll + 1);
                }
                else
                {
                    strAvgPrice = this.LongAvgPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(symbol, this.LongAvgPrice);
                }

                return strAvgPrice;
            }
            set
            {
            }
        }

        public long ShortAvgPrice
        {
            get
            {
                return _ShortAvgPrice;
            }
            set
            {
                if (_ShortAvgPrice == value)
                    return;
                _ShortAvgPrice = value;

                this.Notify("ShortAvgPrice");
                this.Notify("ShortAvgPriceString");
            }
        }
        /// <summary>
        /// Same tick-size formatting as AvgPriceString, applied to ShortAvgPrice.
        /// </summary>
        public string ShortAvgPriceString
        {
            get
            {
                string strAvgPrice = "";
                string symbol = this.Symbol;
                TCoreAPI.Util.InstrumentInfo fi = TCoreAPI.Util.GetInstrumentInfo(symbol);
                int ll = -1;
                decimal dtick = 0;
                if (decimal.TryParse(fi.TickSize, out dtick))
                {
                    string stick = dtick.ToString();
                    if (stick.IndexOf('.') > 0)
                        ll = stick.Length - stick.IndexOf('.') - 1;
                    else
                        ll = 0;
                    strAvgPrice = this.ShortAvgPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay2(symbol, this.ShortAvgPrice,true,ll + 1);
                }
                else
                {
                    strAvgPrice = this.ShortAvgPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(symbol, this.ShortAvgPrice);
                }

                return strAvgPrice;
            }
            set
            {
            }
        }

        public int WorkingLong
        {
            get { return _WorkingLong; }
            set
            {
                if (_WorkingLong == value)
                    return;
                _WorkingLong = value;
                Notify("WorkingLong");
            }
        }

        public int WorkingShort
        {
            get { return _WorkingShort; }
            set
            {
                if (_WorkingShort == value)
                    return;
                _WorkingShort = value;
                Notify("WorkingShort");
            }
        }

        public string Time
        {
            get { return _Time; }
            set
            {
                if (_Time == value)
                    return;
                _Time = value;
                Notify("Time");
            }
        }

        public string Exchange
        {
            get { return _Exchange; }
            set
            {
                if (_Exchange == value)
                    return;
                _Exchange = value;
                Notify("Exchange");
            }
        }

        public string ProductType
        {
            get { return _ProductType; }
            set
            {
                if (_ProductType == value)
                    return;
                _ProductType = value;
                Notify("ProductType");
            }
        }

        public string SpreadType
        {
            get { return _SpreadType; }
            set
            {
                if (_SpreadType == value)
                    return;
                _SpreadType = value;
                Notify("SpreadType");
            }
        }

        /// <summary>
        /// Set by UpdateInOutValue; the setter also notifies the "N"-formatted text in
        /// InOutValueString.
        /// </summary>
        public decimal InOutValue
        {
            get { return _InOutValue; }
            set
            {
                if (_InOutValue == value)
                    return;
                _InOutValue = value;
                Notify("InOutValue");
                Notify("InOutValueString");
            }
        }
        public string InOutValueString
        {
            get
            {
                return this.InOutValue.ToString("N");
            }
            set
            {
            }
        }

        public int LongSelfCloseVolume
        {
            get { return _LongSelfCloseVolume; }
            set
            {
                if (_LongSelfCloseVolume == value)
                    return;
                _LongSelfCloseVolume = value;
                Notify("LongSelfCloseVolume");
            }
        }
        public int ShortSelfCloseVolume
        {
            get { return _ShortSelfCloseVolume; }
            set
            {
                if (_ShortSelfCloseVolume == value)
                    return;
                _ShortSelfCloseVolume = value;
                Notify("ShortSelfCloseVolume");
            }
        }
        public string SetPRIADJ
        {
            get { return _SetPRIADJ; }
            set
            {
                if (_SetPRIADJ == value)
                    return;
                _SetPRIADJ = value;
                Notify("SetPRIADJ");
            }
        }
        public int Lock_ExecFrozen
        {
            get { return _Lock_ExecFrozen; }
            set
            {
                if (_Lock_ExecFrozen == value)
                    return;
                _Lock_ExecFrozen = value;
                Notify("Lock_ExecFrozen");
            }
        }
        /// <summary>
        /// SetBtnEnable compares against this value, so it reruns when it changes; ShortAvailable
        /// does the same.
        /// </summary>
        public int LongAvailable
        {
            get { return _LongAvailable; }
            set
            {
                if (_LongAvailable == value)
                    return;
                _LongAvailable = value;
                Notify("LongAvailable");
                SetBtnEnable();
            }
        }
        public int ShortAvailable
        {
            get { return _ShortAvailable; }
            set
            {
                if (_ShortAvailable == value)
                    return;
                _ShortAvailable = value;
                Notify("ShortAvailable");
                SetBtnEnable();
            }
        }
        public int TodayBuyQty
        {
            get { return _TodayBuyQty; }
            set
            {
                if (_TodayBuyQty == value)
                    return;
                _TodayBuyQty = value;
                Notify("TodayBuyQty");
            }
        }

        public int TodaySellQty
        {
            get { return _TodaySellQty; }
            set
            {
                if (_TodaySellQty == value)
                    return;
                _TodaySellQty = value;
                Notify("TodaySellQty");
            }
        }
        public int TodayTotalQty
        {
            get { return _TodayTotalQty; }
            set
            {
                if (_TodayTotalQty == value)
                    return;
                _TodayTotalQty = value;
                Notify("TodayTotalQty");

            }
        }
        /// <summary>
        /// Starts as "0" in both the field and the constructor and changes only through this
        /// setter.
        /// </summary>
        public string OptionStyle
        {
            get { return _OptionStyle; }
            set
            {
                if (_OptionStyle == value)
                    return;
                _OptionStyle = value;
                Notify("OptionStyle");
            }
        }

        #region Local_Method

        /// <summary>
        /// For symbols starting "TC.O.", recomputes LeftDay, the near-expiry flag, the four
        /// exercise flags and ValueType. The underlying is FutureSettlementPrice, else
        /// FutureTradingPrice, else FuturePrevSettlementPrice, whichever parses positive first. A
        /// call with the underlying above its strike, or a put below it, gets ValueType 1 and flag
        /// 1 when long, 2 otherwise; the other handled cases get ValueType 2 and flag 3 or 4. For
        /// example, call strike 100, underlying 105, SumLongQty 2 sets ExerciseVisibility1.
        /// </summary>
        private void UpdateExerciseVisibility()
        {
            if (!this.Symbol.StartsWith("TC.O."))
                return;

            // -1 marks an unknown day count and keeps TimeCloseVisibility collapsed when EndDate
            // is empty or won't parse.
            int dayLeft = -1;
            try
            {
                DateTime today = Convert.ToDateTime(DateTime.Now.ToString("yyyy/MM/dd"));
                string enddate = this.EndDate;
                if (enddate.Length == 8)
                    enddate = enddate.Substring(0, 4) + "/" + enddate.Substring(4, 2) + "/" + enddate.Substring(6, 2);
                
                if (enddate != "")
                {
                    dayLeft = Convert.ToDateTime(enddate).Subtract(today).Days;
                    this.LeftDay = dayLeft;
                }
            }
            catch (Exception)
            { }

            // An expiry within 0 to 6 days shows the near-expiry indicator: 6 days left shows it,
            // while 7 or -1 do not.
            if (dayLeft >= 0 && dayLeft <= 6)
                this.TimeCloseVisibility = Visibility.Visible;
            else
                this.TimeCloseVisibility = Visibility.Collapsed;
            
            decimal strikeprice = 0;
            decimal.TryParse(this.StrikePrice, out strikeprice);

            decimal underlying = 0;
            decimal.TryParse(this.FutureSettlementPrice, out underlying);
            if (underlying <= 0)
                decimal.TryParse(this.FutureTradingPrice, out underlying);
            if (underlying <= 0)
                decimal.TryParse(this.FuturePrevSettlementPrice, out underlying);


            // When either price is missing or 0, ValueType is 2 and flag 3 or 4 is set, so
            // ExerciseStatus reads -1.
            if (underlying == 0 || strikeprice == 0)
            {
                this.ValueType = 2;

                this.ExerciseVisibility1 = Visibility.Collapsed;
                this.ExerciseVisibility2 = Visibility.Collapsed;

                // Long here means SumLongQty > 0, not a comparison with SumShortQty, so a row with
                // both sums positive gets the long flag.
                if (this.SumLongQty > 0)
                {
                    this.ExerciseVisibility3 = Visibility.Visible;
                    this.ExerciseVisibility4 = Visibility.Collapsed;
                }
                else
                {
                    this.ExerciseVisibility3 = Visibility.Collapsed;
                    this.ExerciseVisibility4 = Visibility.Visible;
                }
            }
            else
            {
                // CallPut is matched case-sensitively against "C" and "P" here. Any other value
                // leaves all four flags and ValueType as they were.
                if (this.CallPut == "C")
                {
                    if (underlying > strikeprice)
                    {
                        this.ValueType = 1;

                        this.ExerciseVisibility3 = Visibility.Collapsed;
                        this.ExerciseVisibility4 = Visibility.Collapsed;
                        if (this.SumLongQty > 0)
                        {
                            this.ExerciseVisibility1 = Visibility.Visible;
                            this.ExerciseVisibility2 = Visibility.Collapsed;
                        }
                        else
                        {
                            this.ExerciseVisibility1 = Visibility.Collapsed;
                            this.ExerciseVisibility2 = Visibility.Visible;
                        }
                    }
                    else
                    {
                        this.ValueType = 2;

                        this.ExerciseVisibility1 = Visibility.Collapsed;
                        this.ExerciseVisibility2 = Visibility.Collapsed;
                        if (this.SumLongQty > 0)
                        {
                            this.ExerciseVisibility3 = Visibility.Visible;
                            this.ExerciseVisibility4 = Visibility.Collapsed;
                        }
                        else
                        {
                            this.ExerciseVisibility3 = Visibility.Collapsed;
                            this.ExerciseVisibility4 = Visibility.Visible;
                        }
                    }
                }
                else if (this.CallPut == "P")
                {
                    if (underlying < strikeprice)
                    {
                        this.ValueType = 1;

                        this.ExerciseVisibility3 = Visibility.Collapsed;
                        this.ExerciseVisibility4 = Visibility.Collapsed;
                        if (this.SumLongQty > 0)
                        {
                            this.ExerciseVisibility1 = Visibility.Visible;
                            this.ExerciseVisibility2 = Visibility.Collapsed;
                        }
                        else
                        {
                            this.ExerciseVisibility1 = Visibility.Collapsed;
                            this.ExerciseVisibility2 = Visibility.Visible;
                        }
                    }
                    else
                    {
                        this.ValueType = 2;

                        this.ExerciseVisibility1 = Visibility.Collapsed;
                        this.ExerciseVisibility2 = Visibility.Collapsed;
                        if (this.SumLongQty > 0)
                        {
                            this.ExerciseVisibility3 = Visibility.Visible;
                            this.ExerciseVisibility4 = Visibility.Collapsed;
                        }
                        else
                        {
                            this.ExerciseVisibility3 = Visibility.Collapsed;
                            this.ExerciseVisibility4 = Visibility.Visible;
                        }
                    }
                }

                // ExerciseStatus is derived from the four flags, so it is re-notified once they
                // are set.
                Notify("ExerciseStatus");
            }
        }

        /// <summary>
        /// For calls, InOutValue = underlying − strike; for puts, strike − underlying, using the
        /// same underlying fallback as UpdateExerciseVisibility. For example, put strike 100 with
        /// underlying 95 gives 5, and a call at the same prices gives -5. Unparsable prices count
        /// as 0, and other CallPut values leave InOutValue unchanged.
        /// </summary>
        private void UpdateInOutValue()
        {
            if (this.CallPut == "C" || this.CallPut == "P")
            {
                decimal d_StrikePrice = 0;
                decimal.TryParse(this.StrikePrice, out d_StrikePrice);

                decimal d_Underlying = 0;
                decimal.TryParse(this.FutureSettlementPrice, out d_Underlying);
                if (d_Underlying <= 0)
                    decimal.TryParse(this.FutureTradingPrice, out d_Underlying);
                if (d_Underlying <= 0)
                    decimal.TryParse(this.FuturePrevSettlementPrice, out d_Underlying);

                if (this.CallPut == "C")
                {
                    this.InOutValue = d_Underlying - d_StrikePrice;
                }
                else if (this.CallPut == "P")
                {
                    this.InOutValue = d_StrikePrice - d_Underlying;
                }
            }
        }
        #endregion
        /// <summary>
        /// Returns 1 when flag 1 or 2 is visible, -1 when flag 3 or 4 is, and 0 when none is. Rows
        /// not starting "TC.O." keep all flags collapsed and so read 0.
        /// </summary>
        public int ExerciseStatus
        {
            get
            {
                if (this.ExerciseVisibility1 == Visibility.Visible || this.ExerciseVisibility2 == Visibility.Visible)
                    return 1;
                else if (this.ExerciseVisibility3 == Visibility.Visible || this.ExerciseVisibility4 == Visibility.Visible)
                    return -1;
                else
                    return 0;
            }
            set
            {
                
            }
        }


        /// <summary>
        /// The constructor sets it to the row itself.
        /// </summary>
        public object dataobj { get; set; }
        public object QuoteData { get; set; }
        public object QuoteDataGreeks { get; set; }
    }
}
