/*
 * Holds one trading account's margin and equity figures as display strings and recomputes the
 * derived figures whenever an input figure changes, raising PropertyChanged so that bound WPF
 * views refresh. Each setter stores the value, notifies, then calls one or more private
 * calculators; those calculators parse the current strings as decimals, treating anything
 * unparsable such as "-" or "" as zero. They write their results back through other setters, so
 * one change can ripple onward. For example, a new EndingBalance recomputes Dynamic, which in turn
 * recomputes Risk, NetLiquidityValue (and with it RefRisk) and ExcessEquity. Each setter's
 * equality check ends the chain once a value stops changing. A separate calculator publishes the
 * account's closed plus open P&L into a shared dictionary on Common.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using I4Framework;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using Order;

namespace Order
{
    /// <summary>
    /// Serves as a bindable view-model row. Nearly all figures are strings so that the placeholder
    /// "-" can be shown until real data arrives. DetailData lets the same type also hold child rows
    /// beneath this one.
    /// </summary>
    public class MarginData : INotifyPropertyChanged
    {
        #region 跟AccountName相關的欄位

        /// <summary>
        /// 交易帳號名稱
        /// </summary>
        private String _AccountName;

        /// <summary>
        /// 登入帳號ID
        /// </summary>
        private String _LoginID;

        /// <summary>
        /// Broker ID
        /// </summary>
        private String _BrokerID;

        /// <summary>
        /// 交易帳號
        /// </summary>
        private String _Account;

        /// <summary>
        /// 本位幣
        /// </summary>
        private String _CurrencyToClient;

        /// <summary>
        /// 系統幣別
        /// </summary>
        private String _CurrencyToSystem;

        /// <summary>
        /// 帳號等級
        /// </summary>
        private String _AccountType;

        #endregion 跟AccountName相關的欄位

        /// <summary>
        /// 昨日結存
        /// </summary>
        private String _BeginningBalance = "-";

        /// <summary>
        /// 前日應收(付)
        /// </summary>
        private String _PreCredit = "-";

        /// <summary>
        /// 前日融通
        /// </summary>
        private String _PreMortgage = "-";

        /// <summary>
        /// 融通金額
        /// </summary>
        private String _Mortgage = "-";

        /// <summary>
        /// 出金金額
        /// </summary>
        private String _Deposit = "-";

        /// <summary>
        /// 入金金額
        /// </summary>
        private String _Withdraw = "-";

        /// <summary>
        /// 本日結存
        /// </summary>
        private String _EndingBalance = "-";

        /// <summary>
        /// 平倉損益
        /// </summary>
        private String _GrossPL = "-";

        /// <summary>
        /// 期貨選擇權平倉損益
        /// </summary>
        private String _GrossOptionPL = "-";

        /// <summary>
        /// 浮動損益 期貨
        /// </summary>
        private String _OpenTradeEquity = "-";

        /// <summary>
        /// 浮動損益(OTE) 期權 + 期貨
        /// </summary>
        private String _OpenTradeEquityFuture = "-";

        /// <summary>
        /// 手續費
        /// </summary>
        private String _Commission = "-";

        /// <summary>
        /// 原始保證金
        /// </summary>
        private String _CurrMargin = "-";

        /// <summary>
        /// 全倉凍結保證金
        /// </summary>
        private String _FrozenMargin = "-";

        /// <summary>
        /// 凍結交易稅
        /// </summary>
        private String _FrozenCommission = "-";

        /// <summary>
        /// 期權權利金
        /// </summary>
        private String _OptionPremium = "-";

        /// <summary>
        /// 全倉凍結盈虧
        /// </summary>
        private String _FrozenCash = "-";

        // <summary>
        /// 沖銷額度
        /// </summary>
        private String _Credit = "-";

        /// <summary>
        /// 可用餘額
        /// </summary>
        private String _ExcessEquity = "-";

        /// <summary>
        /// 選取的帳號計算可下的總口數餘額
        /// </summary>
        private String _ExcessEquity_Query = "-";

        /// <summary>
        /// 稅後權益數
        /// </summary>
        private String _ReserveBalance = "-";

        /// <summary>
        /// 出金額度
        /// </summary>
        private String _WithdrawQuota = "-";

        /// <summary>
        /// 前日原始保證金
        /// </summary>
        private String _PreMargin = "-";

        /// <summary>
        /// 動態權益
        /// </summary>
        private String _Dynamic = "-";

        /// <summary>
        /// 動態權益
        /// </summary>
        private String _Dynamic_Query = "-";

        /// <summary>
        /// 風險率
        /// </summary>
        private String _Risk = "-";

        /// <summary>
        /// 參考風險率
        /// </summary>
        private String _RefRisk = "-";

        /// <summary>
        /// 期限
        /// </summary>
        private String _CashIn = "-";

        /// <summary>
        /// 浮動損益(OTE) 期權
        /// </summary>
        private String _OTEnPL = "-";

        /// <summary>
        /// 淨值
        /// </summary>
        private String _NetLiquidityValue = "-";
        
        /// <summary>
        /// MVO
        /// </summary>
        private String _MVO = "-";

        /// <summary>
        /// MVS
        /// </summary>
        private String _MVS = "-";

        /// <summary>
        /// 交割保證金
        /// </summary>
        private String _DeliveryMargin = "-";

        /// <summary>
        /// 墊款入帳
        /// </summary>
        private String _PreFundMortgageIn = "-";

        /// <summary>
        /// 墊款出帳
        /// </summary>
        private String _PreFundMortgageOut = "-";

        /// <summary>
        /// 可提金額_入帳
        /// </summary>
        private String _FundMortgageIn = "-";

        /// <summary>
        /// 可提金額
        /// </summary>
        private String _FundMortgageOut = "-";

        /// <summary>
        /// 可提款
        /// </summary>
        private String _FundMortgageAvailable = "-";

        /// <summary>
        /// 可融資額
        /// </summary>
        private String _MortgageableFund = "-";

        /// <summary>
        /// 特殊商品原始保證金
        /// </summary>
        private String _SpecProductMargin = "-";

        /// <summary>
        /// 特殊商品全倉凍結保證金
        /// </summary>
        private String _SpecProductFrozenMargin = "-";

        /// <summary>
        /// 特殊商品手續費
        /// </summary>
        private String _SpecProductCommission = "-";

        /// <summary>
        /// 特殊商品全倉凍結盈虧
        /// </summary>
        private String _SpecProductFrozenCommission = "-";

        /// <summary>
        /// 特殊商品浮動盈虧
        /// </summary>
        private String _SpecProductPositionProfit = "-";

        /// <summary>
        /// 特殊商品平倉盈虧
        /// </summary>
        private String _SpecProductCloseProfit = "-";

        /// <summary>
        /// 特殊商品盯市浮動盈虧
        /// </summary>
        private String _SpecProductPositionProfitByAlg = "-";

        /// <summary>
        /// 特殊商品交易所保證金
        /// </summary>
        private String _SpecProductExchangeMargin = "-";

        /// <summary>
        /// 多幣別區塊Grid顯示可視性
        /// </summary>
        private Visibility _MultipleCurrencyVisibility = Visibility.Collapsed;

        /// <summary>
        /// 展開或收合的圖片
        /// </summary>
        private BitmapImage _ExpandImage = null;

        /// <summary>
        /// 平倉損益+浮動損益
        /// </summary>
        private String _NetPL = "-";

        /// <summary>
        /// 交易所費
        /// </summary>
        private String _ExchangeClearinigFee = "-";

        /// <summary>
        /// 選擇權盈虧
        /// </summary>
        private String _UPLForOptions = "-";

        /// <summary>
        /// 期權履約權利金收入
        /// </summary>
        private String _ExerciseIncome = "-";

        /// <summary>
        /// 現有權益
        /// </summary>
        private String _Equity = "-";

        /// <summary>
        /// 未增值權利金市值
        /// </summary>
        private String _LongOptionNetMarketValue = "-";

        /// <summary>
        /// 未增值義務金市值
        /// </summary>
        private String _ShortOptionNetMarketValue = "-";

        /// <summary>
        /// 浮動權益（OTE)
        /// </summary>
        private String _SumEquity = "-";

        /// <summary>
        /// 保證金不足
        /// </summary>
        private String _MarginExcess = "-";

        /// <summary>
        /// 調整後權益數
        /// </summary>
        private String _AdjustedEquity = "-";

        /// <summary>
        /// 保證金差額
        /// </summary>
        private String _MarginDeficit = "-";

        /// <summary>
        /// 交割時間
        /// </summary>
        private String _TransactTime = "-";

        /// <summary>
        /// 經紀人費用
        /// </summary>
        private String _BrokerageFee = "-";//#10949

        /// <summary>
        /// 交易日期
        /// </summary>
        private String _TransactDate = "-";

        /// <summary>
        /// 現金活動
        /// </summary>
        private String _CashActivity = "-";

        /// <summary>
        /// 期權平倉盈虧
        /// </summary>
        private String _OptionNetMarketValue = "-";

        /// <summary>
        /// 期權浮動盈虧
        /// </summary>
        private String _AccountValueAtMarket = "-";

        /// <summary>
        /// 實際保證金佔用
        /// </summary>
        private String _InitialMarginRequirement = "-";

        /// <summary>
        /// 昨日入金金額
        /// </summary>
        private String _PreDeposit = "-";

        /// <summary>
        /// 交易所保證金
        /// </summary>
        private String _ExchangeMargin = "-";

        /// <summary>
        /// 交易所交割保證金
        /// </summary>
        private String _ExchangeDeliveryMargin = "-";

        /// <summary>
        /// 貨幣兌換率
        /// </summary>
        private String _CurrencyConversionRate = "-";

        /// <summary>
        /// 轉換後账户市值
        /// </summary>
        private String _ConvertedAccountValueAtMkt = "-";

        /// <summary>
        /// 轉換後账户市值
        /// </summary>
        private String _IncomeBalance = "-";

        /// <summary>
        /// 利息
        /// </summary>
        private String _InterestBase = "-";

        /// <summary>
        /// 8月份CCM利息(保留欄位)
        /// </summary>
        private String _Interest = "-";

        /// <summary>
        /// 匯率
        /// </summary>

        private String _ExchangeRate = "-";

        /// <summary>
        /// DayTrade 保證金
        /// </summary>
        private String _DayTradeMargin = "-";

        /// <summary>
        /// Margining for Exercise or Expiry
        /// </summary>
        private String _EFTXMargin = "-";

        /// <summary>
        /// 解凍權利金_EOP狀態下也有
        /// </summary>
        private String _WithholdPremiun = "-";

        /// <summary>
        /// 持有部位營業額
        /// </summary>
        private String _OB = "-";

        /// <summary>
        /// 前日權益數
        /// </summary>
        private String _PreTotalEquity = "-";

        #region //NightTrade

        /// <summary>
        ///总风险权益
        /// </summary>
        private String _ToatlRiskInterests_Night = "-";

        /// <summary>
        ///开仓期货浮动损益
        /// </summary>
        private String _OpenFutureEquity_Night = "-";

        /// <summary>
        /// 风险权益
        /// </summary>
        private String _RiskInterests_Night = "-";

        #endregion

        /// <summary>
        /// Only the four identity arguments are required. Every other listed figure defaults to ""
        /// and is assigned straight into its field. A row built with defaults therefore shows
        /// blanks for those figures but "-" for any field the constructor does not touch. Because
        /// fields are written directly rather than through the properties, no notifications fire
        /// and no derived figure such as Dynamic, Risk or ExcessEquity is computed here. They stay
        /// at their "-" defaults until a recalculating setter runs.
        /// </summary>
        public MarginData(
            String accountName,
            String loginID,
            String brokerID,
            String account,
            String beginningBalance = "",
            String preCredit = "",
            String preMortgage = "",
            String mortgage = "",
            String deposit = "",
            String withdraw = "",
            String endingBalance = "",
            String grossPL = "",
            String grossOptionPL = "",
            String openTradeEquity = "",
            String commission = "",
            String currMargin = "",
            String frozenMargin = "",
            String frozenCommission = "",
            String optionPremium = "",
            String frozenCash = "",
            String credit = "",
            String excessEquity = "",
            String reserveBalance = "",
            String withdrawQuota = "",
            String preMargin = "",
            String currencytoclient = "",
            String cashIn = "",
            String otenpl = "",
            String netPL = "",
            String _ExchangeClearinigFee = "")
        {
            // MVO starts as a formatted zero (for example "0.00" under an en-US culture) instead
            // of "-". The parse in the net liquidity calculation gives the same zero either way.
            _MVO = 0.ToString("N");

            // The identity fields feed ShowAccount and the dictionary key built in CalcOTEnPL.
            // They are set before any property access could read them.
            _AccountName = accountName;
            _LoginID = loginID;
            _BrokerID = brokerID;
            _Account = account;

            // These raw assignments skip the setters on purpose. Going through EndingBalance,
            // GrossPL, CurrMargin and the others here would start several recalculation chains
            // halfway through construction.
            _BeginningBalance = beginningBalance;
            _PreCredit = preCredit;
            _PreMortgage = preMortgage;
            _Mortgage = mortgage;
            _Deposit = deposit;
            _Withdraw = withdraw;
            _EndingBalance = endingBalance;
            _GrossPL = grossPL;
            _GrossOptionPL = grossOptionPL;

            _OpenTradeEquity = openTradeEquity;
            _Commission = commission;
            _CurrMargin = currMargin;
            _FrozenMargin = frozenMargin;

            _FrozenCommission = frozenCommission;
            _OptionPremium = optionPremium;
            _FrozenCash = frozenCash;
            _Credit = credit;
            _ExcessEquity = excessEquity;
            _ReserveBalance = reserveBalance;
            _WithdrawQuota = withdrawQuota;
            _PreMargin = preMargin;

            // CurrencyToSystem is not among the parameters and stays null until its setter is
            // called. Until then, the key written by CalcOTEnPL ends in an empty segment, for
            // example "B01-123-".
            _CurrencyToClient = currencytoclient;
            _CashIn = cashIn;
            _OTEnPL = otenpl;

            // AccountType is blanked, so it never shows the "-" placeholder that most other
            // figures start with.
            _AccountType = "";             

            // The expand icon is loaded once per instance from the application's dictionary path.
            // It is stored without notification, because no binding can observe the object yet.
            _ExpandImage = I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesRPath + @"Images/expand.png", System.Drawing.Imaging.ImageFormat.Png, true);

            _NetPL = "-";
            // The parameter has the same name as the field, which is why "this." is needed to
            // reach the field. An empty argument (the default) leaves the field at "-", and any
            // other value replaces it.
            if (_ExchangeClearinigFee != "") this._ExchangeClearinigFee = _ExchangeClearinigFee;
        }

        /// <summary>
        /// 計算可用餘額
        /// </summary>
        private void CalcExcessEquity()
        {
            // Computes the available balance as Dynamic minus CurrMargin, FrozenMargin,
            // FrozenCommission, DeliveryMargin and FrozenCash, plus Credit. Any exception is
            // logged and swallowed, so ExcessEquity keeps its previous value.
            try
            {
                // Decimal.TryParse accepts group separators and a leading sign in the current
                // culture, so strings produced by ToString("N") parse back correctly. Its out
                // value is zero on failure, which makes "-", "" and null all count as 0.
                Decimal dyanmic_d = 0;
                Decimal.TryParse(Dynamic, out dyanmic_d);
                Decimal currmargin_d = 0;
                Decimal.TryParse(CurrMargin, out currmargin_d);
                Decimal frozenmargin_d = 0;
                Decimal.TryParse(FrozenMargin, out frozenmargin_d);
                Decimal frozencommission_d = 0;
                Decimal.TryParse(FrozenCommission, out frozencommission_d);
                Decimal delivery_d = 0;
                Decimal.TryParse(DeliveryMargin, out delivery_d);
                Decimal frozencash_d = 0;
                Decimal.TryParse(FrozenCash, out frozencash_d);
                Decimal credit_d = 0;
                Decimal.TryParse(Credit, out credit_d);
                // Worked example: Dynamic 102,750.00, CurrMargin 20,000, FrozenMargin 1,000,
                // FrozenCommission 50, DeliveryMargin 0, FrozenCash 200 and Credit 500 give
                // 102,750 − 20,000 − 1,000 − 50 − 0 − 200 + 500 = 82,000.00.
                Decimal excessequity_d = dyanmic_d - currmargin_d - frozenmargin_d - frozencommission_d - delivery_d - frozencash_d + credit_d;
                // The result goes through the ExcessEquity setter, which only notifies when the
                // formatted text differs from the current one.
                this.ExcessEquity = excessequity_d.ToString("N");     
            }
            catch (Exception ex)
            {
                // Errors go to the framework logger with message and stack trace. Callers, which
                // are all setters, never see an exception from this calculation.
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 計算動態權益
        /// </summary>
        public void CalcDynamic()
        {
            // Reads the latest strings through the public getters, so it always works on values
            // already stored by the setter that triggered it. It is public, so outside code can
            // force a refresh after changing inputs, such as ExchangeClearinigFee, whose setters
            // do not call it.
            try
            {
                // Deposit and Withdraw are parsed alongside the other inputs, but only the terms
                // in the sum below reach the result.
                Decimal endbalance_d = 0;
                Decimal.TryParse(EndingBalance, out endbalance_d);
                Decimal deposit_d = 0;
                Decimal.TryParse(Deposit, out deposit_d);
                Decimal withdraw_d = 0;
                Decimal.TryParse(Withdraw, out withdraw_d);
                Decimal grosspl_d = 0;
                Decimal.TryParse(GrossPL, out grosspl_d);
                Decimal opentrade_d = 0;
                // The open trade term comes from OpenTradeEquityFuture, not OpenTradeEquity.
                // Setting either one triggers this method, but only the former changes its input.
                Decimal.TryParse(OpenTradeEquityFuture, out opentrade_d);
                Decimal optionpremium_d = 0;
                Decimal.TryParse(OptionPremium, out optionpremium_d);
                Decimal cashin_d = 0;
                Decimal.TryParse(CashIn, out cashin_d);
                Decimal commission_d = 0;
                Decimal.TryParse(Commission, out commission_d);
                Decimal exchangeClearingFee_d = 0;
                // The fee is added exactly as parsed. A charge therefore lowers Dynamic only when
                // the incoming string is negative.
                Decimal.TryParse(ExchangeClearinigFee, out exchangeClearingFee_d);
                // Dynamic equity is the ending balance plus closed P&L, open trade equity, option
                // premium and today's cash in, less commission, with the exchange clearing fee as
                // the core signs it. For example, 100,000 + 2,000 + 500 + 300 + 0 - 50 + 0 =
                // 102,750.00.
                Decimal dynamic_d = endbalance_d + grosspl_d + opentrade_d + optionpremium_d + cashin_d - commission_d + exchangeClearingFee_d;
                // Assigning Dynamic starts the next stage of the chain. Its setter reruns
                // UpdateRisk, CalcNetLiquidityValue and CalcExcessEquity, but only when the
                // formatted text actually changes.
                this.Dynamic = dynamic_d.ToString("N");                
            }
            catch (Exception ex)
            {
                // A failure leaves Dynamic and everything derived from it unchanged, and it is
                // only visible in the system log.
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 計算OTE
        /// </summary>
        private void CalcOTEnPL()
        {
            // Produces closed plus open P&L for display and for the shared per-account dictionary
            // on Common.
            try
            {
                // The guard skips the whole computation while GrossPL is still blank or the "-"
                // placeholder. In that case OTEnPL and the shared dictionary entry keep their
                // previous values, unlike the other calculators, which would treat the blank as
                // zero.
                if (this.GrossPL != "" && this.GrossPL != "-")
                {
                    Decimal gross_d = 0;
                    Decimal.TryParse(GrossPL, out gross_d);
                    Decimal otea_d = 0;
                    Decimal.TryParse(OpenTradeEquityFuture, out otea_d);
                    // Worked example: GrossPL 1,000.00 and OpenTradeEquityFuture -250.00 give
                    // 750.00.
                    Decimal ote_d = gross_d + otea_d;
                    // OTEnPL is written through its setter, which only notifies and does not
                    // cascade further.
                    OTEnPL = ote_d.ToString("N");
                    // The indexer adds the key or replaces an existing entry, so repeated
                    // recalculations keep a single entry per broker, account and system currency.
                    // The key joins BrokerID, Account and CurrencyToSystem with "-", and the raw
                    // decimal is stored rather than the formatted string.
                    Common.m_dict_AccOTEnPL[BrokerID + "-" + Account + "-" + CurrencyToSystem] = ote_d;
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 計算淨值
        /// </summary>
        private void CalcNetLiquidityValue()
        {
            // Net liquidity value is Dynamic plus MVO plus MVS. Any of them still at "-" counts as
            // zero.
            try
            {
                Decimal dyanmic = 0;
                Decimal.TryParse(Dynamic, out dyanmic);
                Decimal mvo = 0;
                Decimal.TryParse(MVO, out mvo);
                Decimal mvs = 0;
                Decimal.TryParse(MVS, out mvs);
                // Worked example: Dynamic 102,750.00, MVO 1,200.00 and MVS -800.00 give
                // 103,150.00.
                Decimal NetLiquidityValue_d = dyanmic + mvo + mvs;
                // Writing through the setter triggers UpdateRefRisk, so the reference risk always
                // follows the net liquidity value.
                NetLiquidityValue = NetLiquidityValue_d.ToString("N");
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 計算MVS
        /// </summary>
        private void CalcMVS()
        {
            try
            {
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 重新计算风险率
        /// </summary>
        private void UpdateRisk()
        {
            // Common.MarginLevelCal chooses the ratio direction. "1" gives margin over equity; any
            // other value gives equity over margin. Either way the ratio is rounded to four places
            // before scaling to a percentage.
            try
            {
                // CurrMargin and Dynamic are re-read from their current strings, so the method is
                // correct whichever of the two setters triggered it.
                Decimal curr = 0;
                Decimal.TryParse(CurrMargin, out curr);
                Decimal Dyn_d = 0;
                Decimal.TryParse(Dynamic, out Dyn_d);
                Decimal Risk_d = 0;
                // The comparison is an ordinal string check, so only the exact text "1" selects
                // margin over equity.
                if (Common.MarginLevelCal == "1")
                {
                    // A zero denominator (including an unparsable Dynamic) skips the division and
                    // leaves the risk at 0, so the display reads "0.00%" instead of an error.
                    if (Dyn_d != 0)
                        //#10557
                        Risk_d = Math.Round(curr / Dyn_d, 4) * 100;
                }
                else
                {
                    // Worked example for this branch: Dynamic 30,000 and CurrMargin 20,000 give
                    // 1.5, then 150, shown as "150.00%". Math.Round on a decimal uses banker's
                    // rounding, so a midpoint such as 0.12345 becomes 0.1234.
                    if (curr != 0)
                        //#10557
                        Risk_d = Math.Round(Dyn_d / curr, 4) * 100;
                }
                // F2 always yields two decimals, and the percent sign is appended as literal text.
                // Example in the other branch: 20,000 / 30,000 = 0.6667 after rounding, which
                // displays as "66.67%".
                Risk = Risk_d.ToString("F2") + '%';
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 重新计算参考风险率
        /// </summary>
        private void UpdateRefRisk()
        {
            // Mirrors UpdateRisk but uses NetLiquidityValue in place of Dynamic, so it reflects
            // MVO and MVS as well.
            try
            {
                Decimal curr = 0;
                Decimal.TryParse(CurrMargin, out curr);
                Decimal NLV = 0;
                // A NetLiquidityValue still at "-" parses as zero. Under the "1" setting the
                // division is then skipped, and the result stays at 0.
                Decimal.TryParse(NetLiquidityValue, out NLV);
                Decimal Risk_d = 0;
                // The same global switch as in UpdateRisk decides the direction, so Risk and
                // RefRisk always use the same convention.
                if (Common.MarginLevelCal == "1")
                {
                    if (NLV != 0)
                        Risk_d = Math.Round(curr / NLV, 4) * 100;
                }
                else
                {
                    if (curr != 0)
                        Risk_d = Math.Round(NLV / curr, 4) * 100;
                }
                // Worked example: CurrMargin 20,000 and NetLiquidityValue 103,150 under the "1"
                // setting give 0.1939, which displays as "19.39%".
                RefRisk = Risk_d.ToString("F2") + '%';
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Always reads as empty, and assignments are discarded. Binding to it shows a blank cell
        /// and never raises a change.
        /// </summary>
        public string RowTitle
        {
            get { return ""; }
            set { }
        }

        #region Notify

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for one property name. Derived properties such as ShowAccount are
        /// refreshed by extra explicit calls in the setters that feed them.
        /// </summary>
        protected void Notify(String propName)
        {
            // With no subscribers the event is null, so the check keeps setters usable on rows
            // that are not bound yet.
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #endregion Notify

        #region Account load的欄位

        /// <summary>
        /// 帐户显示名称
        /// </summary>
        public String ShowAccount
        {
            // Resolves the label in three steps: a configured display name keyed by
            // "BrokerID-Account", then the raw account for the two reserved prefixes, then the
            // second dash-separated segment.
            get
            {
                // The shared dictionary takes precedence over any pattern rule, so an entry added
                // there changes the label without touching the account string.
                if (ToggleButtons.dict_brokerAcc_showName.ContainsKey(BrokerID + "-" + Account))
                    return ToggleButtons.dict_brokerAcc_showName[BrokerID + "-" + Account];
                else
                {                    
                    // Accounts starting with "1998_" or "1999_" are shown whole and are never
                    // split on dashes.
                    if (Account.StartsWith("1998_") || Account.StartsWith("1999_"))
                        return Account;
                    else
                    {
                        // Worked example: "F01-12345" splits into two parts, so the label is
                        // "12345". "A-B-C" yields "B", because only index 1 is used.
                        string[] array_account = Account.Split('-');
                        if (array_account.Length > 1)
                            return array_account[1];
                    }

                    // An account with no dash, or any other case not matched above, is shown
                    // unchanged.
                    return Account;
                }
            }
            // Assignments are ignored, because the label is always derived from BrokerID and
            // Account.
            set { }
        }

        /// <summary>
        /// 交易帳號名稱
        /// </summary>
        public String AccountName
        {
            set
            {
                // Equal strings return early, so rebinding identical data neither raises events
                // nor repeats work.
                if (value == _AccountName)
                    return;
                _AccountName = value;
                // ShowAccount is notified alongside AccountName, so any label bound to it re-reads
                // its getter.
                Notify("AccountName");
                Notify("ShowAccount");
            }

            get
            {
                return this._AccountName;
            }
        }

        /// <summary>
        /// 登入帳號ID
        /// </summary>
        public String LoginID
        {
            set
            {
                if (value == _LoginID)
                    return;
                _LoginID = value;
                Notify("LoginID");
            }

            get
            {
                return this._LoginID;
            }
        }

        /// <summary>
        /// BrokerID
        /// </summary>
        public String BrokerID
        {
            set
            {
                if (value == _BrokerID)
                    return;
                _BrokerID = value;
                Notify("BrokerID");
            }

            get
            {
                return this._BrokerID;
            }
        }

        /// <summary>
        /// 交易帳號
        /// </summary>
        public String Account
        {
            // Account is part of the ShowAccount key and the CalcOTEnPL dictionary key. Changing
            // it notifies ShowAccount but does not rewrite any existing dictionary entry.
            set
            {
                if (value == _Account)
                    return;
                _Account = value;
                // Notifying ShowAccount here matters because its getter depends on Account.
                Notify("Account");
                Notify("ShowAccount");
            }

            get
            {
                return this._Account;
            }
        }

        /// <summary>
        /// 昨日結存
        /// </summary>
        public String BeginningBalance
        {
            set
            {
                if (value == this._BeginningBalance)
                    return;

                this._BeginningBalance = value;
                this.Notify("BeginningBalance");
            }

            get
            {
                return this._BeginningBalance;
            }
        }

        /// <summary>
        /// 前日應收(付)
        /// </summary>
        public String PreCredit
        {
            set
            {
                if (value == this._PreCredit)
                    return;

                this._PreCredit = value;
                this.Notify("PreCredit");
            }

            get
            {
                return this._PreCredit;
            }
        }

        /// <summary>
        /// 前日融通
        /// </summary>
        public String PreMortgage
        {
            set
            {
                if (value == this._PreMortgage)
                    return;

                this._PreMortgage = value;
                this.Notify("PreMortgage");
            }

            get
            {
                return this._PreMortgage;
            }
        }

        /// <summary>
        /// 融通金額
        /// </summary>
        public String Mortgage
        {
            set
            {
                if (value == this._Mortgage)
                    return;

                this._Mortgage = value;
                this.Notify("Mortgage");
            }

            get
            {
                return this._Mortgage;
            }
        }

        /// <summary>
        /// 出金金額
        /// </summary>
        public String Deposit
        {
            set
            {
                if (value == this._Deposit)
                    return;

                this._Deposit = value;
                this.Notify("Deposit");
            }

            get
            {
                return this._Deposit;
            }
        }

        /// <summary>
        /// 入金金額
        /// </summary>
        public String Withdraw
        {
            set
            {
                if (value == this._Withdraw)
                    return;

                this._Withdraw = value;
                this.Notify("Withdraw");
            }

            get { return this._Withdraw; }
        }

        /// <summary>
        /// 本日結存
        /// </summary>
        public String EndingBalance
        {
            // Ending balance feeds three derived figures: Dynamic (through CalcDynamic), Equity
            // and SumEquity.
            set
            {
                if (value == this._EndingBalance)
                    return;

                this._EndingBalance = value;
                this.Notify("EndingBalance");

                // CalcDynamic runs first, so Risk, NetLiquidityValue, RefRisk and ExcessEquity are
                // refreshed in the same call chain before the equity totals are computed.
                CalcDynamic();
                // Equity and SumEquity read the private fields directly and do not depend on
                // Dynamic, so their order after CalcDynamic is not significant.
                CalculateEquity();
                CalculateSumEquity();
            }

            get
            {
                return this._EndingBalance;
            }
        }

        /// <summary>
        /// 平倉盈虧
        /// </summary>
        public String GrossPL
        {
            set
            {
                if (value == this._GrossPL)
                    return;

                this._GrossPL = value;
                this.Notify("GrossPL");
                // Closed P&L changes both Dynamic and the combined OTE figure. CalcOTEnPL only
                // runs its body once GrossPL holds a real value.
                this.CalcDynamic();
                CalcOTEnPL();
            }

            get
            {
                return this._GrossPL;
            }
        }

        /// <summary>
        /// 期貨+選擇權損益
        /// </summary>
        public String NetPL
        {
            // NetPL is a plain stored string. None of the calculators here reads or writes it.
            set
            {
                if (value == this._NetPL)
                    return;

                this._NetPL = value;
                this.Notify("NetPL");
            }

            get
            {
                return this._NetPL;
            }
        }

        /// <summary>
        /// 期貨選擇權平倉盈虧
        /// </summary>
        public String GrossOptionPL
        {
            set
            {
                if (value == this._GrossOptionPL)
                    return;

                this._GrossOptionPL = value;
                this.Notify("GrossOptionPL");
            }

            get
            {
                return this._GrossOptionPL;
            }
        }

        /// <summary>
        /// 浮動盈虧 期貨
        /// </summary>
        public String OpenTradeEquity
        {
            set
            {
                if (value == this._OpenTradeEquity)
                    return;

                this._OpenTradeEquity = value;
                this.Notify("OpenTradeEquity");
                // OpenTradeEquity triggers the Dynamic and OTE recalculations, but those read
                // OpenTradeEquityFuture. Only Equity and SumEquity use this value directly.
                this.CalcDynamic();
                this.CalcOTEnPL();
                CalculateEquity();
                CalculateSumEquity();
            }

            get
            {
                return this._OpenTradeEquity;
            }
        }

        /// <summary>
        /// 浮动盈亏(OTE) 选择权+期货
        /// </summary>
        public String OpenTradeEquityFuture
        {
            set
            {
                if (value == this._OpenTradeEquityFuture)
                    return;

                this._OpenTradeEquityFuture = value;
                this.Notify("OpenTradeEquityFuture");
                // Changing this value recomputes both Dynamic and OTEnPL, since both sums include
                // it.
                this.CalcDynamic();
                this.CalcOTEnPL();
            }

            get
            {
                return this._OpenTradeEquityFuture;
            }
        }

        /// <summary>
        /// 手續費
        /// </summary>
        public String Commission
        {
            set
            {
                if (value == this._Commission)
                    return;

                this._Commission = value;
                this.Notify("Commission");
                // Commission is subtracted in CalcDynamic, so a higher value lowers Dynamic and,
                // through it, ExcessEquity and the net liquidity value.
                this.CalcDynamic();
            }

            get
            {
                return this._Commission;
            }
        }

        /// <summary>
        /// 原始保證金
        /// </summary>
        public String CurrMargin
        {
            set
            {
                if (value == this._CurrMargin)
                    return;

                this._CurrMargin = value;
                this.Notify("CurrMargin");
                // Margin appears in both risk ratios and in the available balance, so all three
                // are recomputed here. NetLiquidityValue itself is unaffected.
                UpdateRisk();
                UpdateRefRisk();
                this.CalcExcessEquity();
            }

            get
            {
                return this._CurrMargin;
            }
        }

        /// <summary>
        /// 全倉凍結保證金
        /// </summary>
        public String FrozenMargin
        {
            set
            {
                if (value == this._FrozenMargin)
                    return;

                this._FrozenMargin = value;
                this.Notify("FrozenMargin");
                // Frozen margin only reduces the available balance, so it only triggers
                // CalcExcessEquity.
                this.CalcExcessEquity();
            }

            get
            {
                return this._FrozenMargin;
            }
        }

        /// <summary>
        /// 凍結交易稅
        /// </summary>
        public String FrozenCommission
        {
            set
            {
                if (value == this._FrozenCommission)
                    return;

                this._FrozenCommission = value;
                this.Notify("FrozenCommission");
                this.CalcExcessEquity();
            }

            get
            {
                return this._FrozenCommission;
            }
        }

        /// <summary>
        /// 期權權利金
        /// </summary>
        public String OptionPremium
        {
            set
            {
                if (value == this._OptionPremium)
                    return;

                this._OptionPremium = value;
                this.Notify("OptionPremium");
                // Option premium is added into Dynamic, so a change here propagates through the
                // full Dynamic chain.
                this.CalcDynamic();
            }

            get
            {
                return this._OptionPremium;
            }
        }
     

        /// <summary>
        /// 全倉凍結盈虧
        /// </summary>
        public String FrozenCash
        {
            set
            {
                if (value == this._FrozenCash)
                    return;

                this._FrozenCash = value;
                this.Notify("FrozenCash");
                this.CalcExcessEquity();
            }

            get
            {
                return this._FrozenCash;
            }
        }

        /// <summary>
        /// 沖銷額度
        /// </summary>
        public String Credit
        {
            set
            {
                if (value == this._Credit)
                    return;

                this._Credit = value;
                this.Notify("Credit");
                // Credit is the only term added back in CalcExcessEquity. Every other margin-side
                // term is subtracted.
                this.CalcExcessEquity();
            }

            get
            {
                return this._Credit;
            }
        }

        /// <summary>
        /// 可用餘額
        /// </summary>
        public String ExcessEquity
        {
            set
            {
                // ExcessEquity is normally written by CalcExcessEquity. A value assigned from
                // outside lasts only until the next input change recomputes it.
                if (value == this._ExcessEquity)
                    return;

                this._ExcessEquity = value;
                this.Notify("ExcessEquity");
            }

            get
            {
                return this._ExcessEquity;
            }
        }

        /// <summary>
        /// 可用餘額_查詢表
        /// </summary>
        public String ExcessEquity_Query
        {
            set
            {
                if (value == this._ExcessEquity_Query)
                    return;

                this._ExcessEquity_Query = value;
                this.Notify("ExcessEquity_Query");
            }

            get
            {
                return this._ExcessEquity_Query;
            }
        }

        /// <summary>
        /// 稅後權益數
        /// </summary>
        public String ReserveBalance
        {
            set
            {
                if (value == this._ReserveBalance)
                    return;

                this._ReserveBalance = value;
                this.Notify("ReserveBalance");
            }

            get
            {
                return this._ReserveBalance;
            }
        }

        /// <summary>
        /// 出金額度
        /// </summary>
        public String WithdrawQuota
        {
            set
            {
                if (value == this._WithdrawQuota)
                    return;

                this._WithdrawQuota = value;
                this.Notify("WithdrawQuota");
            }

            get
            {
                return this._WithdrawQuota;
            }
        }

        /// <summary>
        /// 前日原始保證金
        /// </summary>
        public String PreMargin
        {
            set
            {
                if (value == this._PreMargin)
                    return;

                this._PreMargin = value;
                this.Notify("PreMargin");
            }

            get
            {
                return this._PreMargin;
            }
        }

        /// <summary>
        /// 動態權益
        /// </summary>
        public String Dynamic
        {
            set
            {
                if (value == this._Dynamic)
                    return;

                this._Dynamic = value;
                this.Notify("Dynamic");
                // Risk must follow Dynamic directly. RefRisk follows indirectly, through the
                // NetLiquidityValue setter reached by the next call.
                UpdateRisk();
                // This step can itself write NetLiquidityValue, which calls UpdateRefRisk before
                // control returns here.
                CalcNetLiquidityValue();
                // ExcessEquity is recomputed last, from the new Dynamic and the current
                // margin-side figures.
                CalcExcessEquity();
            }

            get
            {
                return this._Dynamic;
            }
        }

        /// <summary>
        /// 動態權益_查詢表
        /// </summary>
        public String Dynamic_Query
        {
            set
            {
                if (value == this._Dynamic_Query)
                    return;

                this._Dynamic_Query = value;
                this.Notify("Dynamic_Query");
            }

            get
            {
                return this._Dynamic_Query;
            }
        }

        /// <summary>
        /// 風險率
        /// </summary>
        public String Risk
        {
            set
            {
                // Risk is a formatted percentage string such as "66.67%". Nothing in this class
                // parses it back.
                if (value == this._Risk)
                    return;

                this._Risk = value;
                this.Notify("Risk");
            }

            get
            {
                return this._Risk;
            }
        }

        /// <summary>
        /// 參考風險率
        /// </summary>
        public String RefRisk
        {
            set
            {
                if (value == this._RefRisk)
                    return;

                this._RefRisk = value;
                this.Notify("RefRisk");
            }

            get
            {
                return this._RefRisk;
            }
        }

        /// <summary>
        /// 本位幣
        /// </summary>
        public String CurrencyToClient
        {
            set
            {
                if (value == this._CurrencyToClient)
                    return;

                this._CurrencyToClient = value;
                this.Notify("CurrencyToClient");
            }

            get
            {
                return this._CurrencyToClient;
            }
        }

        /// <summary>
        /// 系統幣別
        /// </summary>
        public String CurrencyToSystem
        {
            set
            {
                if (value == this._CurrencyToSystem)
                    return;

                // CurrencyToSystem changes the dictionary key used by CalcOTEnPL. The next OTE
                // recalculation writes under the new key, and any entry under the old key remains.
                this._CurrencyToSystem = value;
                this.Notify("CurrencyToSystem");
            }

            get
            {
                return this._CurrencyToSystem;
            }
        }

        /// <summary>
        ///  帳號等級
        /// </summary>
        public String AccountType
        {
            set
            {
                if (value == this._AccountType)
                    return;

                this._AccountType = value;
                this.Notify("AccountType");
            }

            get
            {
                return this._AccountType;
            }
        }

        /// <summary>
        /// 期限 今日入(出)金
        /// </summary>
        public String CashIn
        {
            set
            {
                if (value == this._CashIn)
                    return;
                this._CashIn = value;
                this.Notify("CashIn");
                // Today's cash in or out is added into Dynamic, so deposits and withdrawals
                // recorded here move the whole chain.
                this.CalcDynamic();
            }

            get
            {
                return this._CashIn;
            }
        }

        /// <summary>
        /// 浮動盈虧(OTE) 選擇權
        /// </summary>
        public String OTEnPL
        {
            set
            {
                if (value == this._OTEnPL)
                    return;

                // OTEnPL is normally produced by CalcOTEnPL. Setting it directly does not touch
                // the shared dictionary.
                this._OTEnPL = value;
                this.Notify("OTEnPL");
            }

            get
            {
                return this._OTEnPL;
            }
        }

        /// <summary>
        /// 淨值
        /// </summary>
        public String NetLiquidityValue
        {
            set
            {
                if (value == this._NetLiquidityValue)
                    return;
                this._NetLiquidityValue = value;
                this.Notify("NetLiquidityValue");
                // The reference risk depends only on CurrMargin and this value, so it is refreshed
                // here and in the CurrMargin setter.
                UpdateRefRisk();
            }

            get
            {
                return this._NetLiquidityValue;
            }
        }

        /// <summary>
        /// MVO
        /// </summary>
        public String MVO
        {
            set
            {
                if (value == this._MVO)
                    return;

                this._MVO = value;
                this.Notify("MVO");
                // MVO enters only the net liquidity sum, so a change reaches NetLiquidityValue and
                // RefRisk, but not Dynamic or Risk.
                CalcNetLiquidityValue();
            }

            get
            {
                return this._MVO;
            }
        }

        /// <summary>
        /// MVS
        /// </summary>
        public String MVS
        {
            set
            {
                if (value == this._MVS)
                    return;

                this._MVS = value;
                this.Notify("MVS");
                // The net liquidity value is recomputed first, then CalcDynamic runs and can
                // trigger another net liquidity pass through the Dynamic setter.
                this.CalcNetLiquidityValue();
                this.CalcDynamic();
            }

            get
            {
                return this._MVS;
            }
        }

        /// <summary>
        /// 交割保證金
        /// </summary>
        public String DeliveryMargin
        {
            set
            {
                if (value == this._DeliveryMargin)
                    return;
                this._DeliveryMargin = value;
                this.Notify("DeliveryMargin");
                // Delivery margin is subtracted in CalcExcessEquity, so it only affects the
                // available balance.
                this.CalcExcessEquity();
            }
            get
            {
                return this._DeliveryMargin;
            }
        }

        /// <summary>
        /// 墊款入帳
        /// </summary>
        public String PreFundMortgageIn
        {
            set
            {
                if (value == this._PreFundMortgageIn)
                    return;
                // The following figures, from here through the night-trade values, are
                // pass-through fields. Each stores the string, notifies under its own name, and
                // feeds no calculation in this class.
                this._PreFundMortgageIn = value;
                this.Notify("PreFundMortgageIn");
            }
            get
            {
                return this._PreFundMortgageIn;
            }
        }

        /// <summary>
        /// 墊款出帳
        /// </summary>
        public String PreFundMortgageOut
        {
            set
            {
                if (value == this._PreFundMortgageOut)
                    return;
                this._PreFundMortgageOut = value;
                this.Notify("PreFundMortgageOut");
            }
            get
            {
                return this._PreFundMortgageOut;
            }
        }

        /// <summary>
        /// 可提金額_入帳
        /// </summary>
        public String FundMortgageIn
        {
            set
            {
                if (value == this._FundMortgageIn)
                    return;
                this._FundMortgageIn = value;
                this.Notify("FundMortgageIn");
            }
            get
            {
                return this._FundMortgageIn;
            }
        }

        /// <summary>
        /// 可提金額
        /// </summary>
        public String FundMortgageOut
        {
            set
            {
                if (value == this._FundMortgageOut)
                    return;
                this._FundMortgageOut = value;
                this.Notify("FundMortgageOut");
            }
            get
            {
                return this._FundMortgageOut;
            }
        }

        /// <summary>
        /// 可提款
        /// </summary>
        public String FundMortgageAvailable
        {
            set
            {
                if (value == this._FundMortgageAvailable)
                    return;
                this._FundMortgageAvailable = value;
                this.Notify("FundMortgageAvailable");
            }
            get
            {
                return this._FundMortgageAvailable;
            }
        }

        /// <summary>
        /// 可融資額
        /// </summary>
        public String MortgageableFund
        {
            set
            {
                if (value == this._MortgageableFund)
                    return;
                this._MortgageableFund = value;
                this.Notify("MortgageableFund");
            }
            get
            {
                return this._MortgageableFund;
            }
        }

        /// <summary>
        /// 特殊商品原始保證金
        /// </summary>
        public String SpecProductMargin
        {
            set
            {
                if (value == this._SpecProductMargin)
                    return;

                this._SpecProductMargin = value;
                this.Notify("SpecProductMargin");
            }
            get
            {
                return this._SpecProductMargin;
            }
        }

        /// <summary>
        /// 特殊商品全倉凍結保證金
        /// </summary>
        public String SpecProductFrozenMargin
        {
            set
            {
                if (value == this._SpecProductFrozenMargin)
                    return;

                this._SpecProductFrozenMargin = value;
                this.Notify("SpecProductFrozenMargin");
            }
            get
            {
                return this._SpecProductFrozenMargin;
            }
        }

        /// <summary>
        /// 特殊商品手續費
        /// </summary>
        public String SpecProductCommission
        {
            set
            {
                if (value == this._SpecProductCommission)
                    return;

                this._SpecProductCommission = value;
                this.Notify("SpecProductCommission");
            }
            get
            {
                return this._SpecProductCommission;
            }
        }

        /// <summary>
        /// 特殊商品全倉凍結手續費
        /// </summary>
        public String SpecProductFrozenCommission
        {
            set
            {
                if (value == this._SpecProductFrozenCommission)
                    return;

                this._SpecProductFrozenCommission = value;
                this.Notify("SpecProductFrozenCommission");
            }
            get
            {
                return this._SpecProductFrozenCommission;
            }
        }

        /// <summary>
        /// 特殊商品浮動盈虧
        /// </summary>
        public String SpecProductPositionProfit
        {
            set
            {
                if (value == this._SpecProductPositionProfit)
                    return;

                this._SpecProductPositionProfit = value;
                this.Notify("SpecProductPositionProfit");
            }
            get
            {
                return this._SpecProductPositionProfit;
            }
        }

        /// <summary>
        /// 特殊商品平倉盈虧
        /// </summary>
        public String SpecProductCloseProfit
        {
            set
            {
                if (value == this._SpecProductCloseProfit)
                    return;

                this._SpecProductCloseProfit = value;
                this.Notify("SpecProductCloseProfit");
            }
            get
            {
                return this._SpecProductCloseProfit;
            }
        }

        /// <summary>
        /// 特殊商品盯市浮動盈虧
        /// </summary>
        public String SpecProductPositionProfitByAlg
        {
            set
            {
                if (value == this._SpecProductPositionProfitByAlg)
                    return;

                this._SpecProductPositionProfitByAlg = value;
                this.Notify("SpecProductPositionProfitByAlg");
            }
            get
            {
                return this._SpecProductPositionProfitByAlg;
            }
        }

        /// <summary>
        /// 特殊商品交易所保證金
        /// </summary>
        public String SpecProductExchangeMargin
        {
            set
            {
                if (value == this._SpecProductExchangeMargin)
                    return;

                this._SpecProductExchangeMargin = value;
                this.Notify("SpecProductExchangeMargin");
            }
            get
            {
                return this._SpecProductExchangeMargin;
            }
        }

        /// <summary>
        /// 多幣別區塊Grid顯示可視性
        /// </summary>
        public Visibility MultipleCurrencyVisibility
        {
            set
            {
                // Visibility is an enum, so the guard compares values and only real changes reach
                // the bound grid.
                if (value == this._MultipleCurrencyVisibility)
                    return;

                this._MultipleCurrencyVisibility = value;
                this.Notify("MultipleCurrencyVisibility");
            }
            get
            {
                return this._MultipleCurrencyVisibility;
            }
        }

        /// <summary>
        /// 展開或收合的圖片
        /// </summary>
        public BitmapImage ExpandImage
        {
            set
            {
                // The guard compares image references, so assigning a newly loaded copy of the
                // same picture still notifies.
                if (value == this._ExpandImage)
                    return;

                this._ExpandImage = value;
                this.Notify("ExpandImage");
            }

            get
            {
                return this._ExpandImage;
            }
        }

        /// <summary>
        /// 交易所費
        /// </summary>
        public String ExchangeClearinigFee
        {
            set
            {
                if (value == this._ExchangeClearinigFee)
                    return;

                // Storing a new fee does not rerun CalcDynamic, even though that method reads the
                // fee. The new fee enters Dynamic only when another input's setter or an outside
                // call triggers the recalculation.
                this._ExchangeClearinigFee = value;
                this.Notify("ExchangeClearinigFee");
            }
            get
            {
                return this._ExchangeClearinigFee;
            }
        }

        /// <summary>
        /// 選擇權盈虧
        /// </summary>
        public String UPLForOptions
        {
            set
            {
                if (value == this._UPLForOptions)
                    return;

                this._UPLForOptions = value;
                this.Notify("UPLForOptions");
            }
            get
            {
                return this._UPLForOptions;
            }
        }

        /// <summary>
        /// 期權履約權利金收入
        /// </summary>
        public String ExerciseIncome
        {
            set
            {
                if (value == this._ExerciseIncome)
                    return;

                this._ExerciseIncome = value;
                this.Notify("ExerciseIncome");
            }
            get
            {
                return this._ExerciseIncome;
            }
        }

        /// <summary>
        /// 現有權益
        /// </summary>
        public String Equity
        {
            set
            {
                // Equity is normally written by CalculateEquity, which sets "-" when neither of
                // its inputs parses.
                if (value == this._Equity)
                    return;

                this._Equity = value;
                this.Notify("Equity");
            }
            get
            {
                return this._Equity;
            }
        }

        /// <summary>
        /// 未增值權利金市值
        /// </summary>
        public String LongOptionNetMarketValue
        {
            set
            {
                if (value == this._LongOptionNetMarketValue)
                    return;

                this._LongOptionNetMarketValue = value;
                this.Notify("LongOptionNetMarketValue");
                // Long option market value is one of the four SumEquity terms, so the total is
                // recomputed on each change.
                CalculateSumEquity();
            }
            get
            {
                return this._LongOptionNetMarketValue;
            }
        }

        /// <summary>
        /// 未增值義務金市值
        /// </summary>
        public String ShortOptionNetMarketValue
        {
            set
            {
                if (value == this._ShortOptionNetMarketValue)
                    return;

                this._ShortOptionNetMarketValue = value;
                this.Notify("ShortOptionNetMarketValue");
                // Short option market value is added, not subtracted. A short position therefore
                // lowers SumEquity only when its string is negative.
                CalculateSumEquity();
            }
            get
            {
                return this._ShortOptionNetMarketValue;
            }
        }

        /// <summary>
        /// 浮動權益（OTE)
        /// </summary>
        public String SumEquity
        {
            set
            {
                // SumEquity is written by CalculateSumEquity, which reruns on changes to
                // EndingBalance, OpenTradeEquity and both option market values.
                if (value == this._SumEquity)
                    return;

                this._SumEquity = value;
                this.Notify("SumEquity");
            }
            get
            {
                return this._SumEquity;
            }
        }

        /// <summary>
        /// 保證金不足
        /// </summary>
        public String MarginExcess
        {
            set
            {
                if (value == this._MarginExcess)
                    return;

                this._MarginExcess = value;
                this.Notify("MarginExcess");
            }
            get
            {
                return this._MarginExcess;
            }
        }

        /// <summary>
        /// 調整後權益數
        /// </summary>
        public String AdjustedEquity
        {
            set
            {
                if (value == this._AdjustedEquity)
                    return;

                this._AdjustedEquity = value;
                this.Notify("AdjustedEquity");
            }
            get
            {
                return this._AdjustedEquity;
            }
        }

        /// <summary>
        /// 保證金差額
        /// </summary>
        public String MarginDeficit
        {
            set
            {
                if (value == this._MarginDeficit)
                    return;

                this._MarginDeficit = value;
                this.Notify("MarginDeficit");
            }
            get
            {
                return this._MarginDeficit;
            }
        }

        /// <summary>
        /// 交割時間
        /// </summary>
        public String TransactTime
        {
            set
            {
                if (value == this._TransactTime)
                    return;

                this._TransactTime = value;
                this.Notify("TransactTime");
            }
            get
            {
                return this._TransactTime;
            }
        }

        /// <summary>
        /// 經紀人費用
        /// </summary>
        public String BrokerageFee
        {
            set
            {
                if (value == this._BrokerageFee)
                    return;

                this._BrokerageFee = value;
                this.Notify("BrokerageFee");
            }
            get
            {
                return this._BrokerageFee;
            }
        }
        /// <summary>
        /// 交易日期
        /// </summary>
        public String TransactDate
        {
            set
            {
                if (value == this._TransactDate)
                    return;

                this._TransactDate = value;
                this.Notify("TransactDate");
            }
            get
            {
                return this._TransactDate;
            }
        }

        /// <summary>
        /// 現金活動
        /// </summary>
        public String CashActivity
        {
            set
            {
                if (value == this._CashActivity)
                    return;

                this._CashActivity = value;
                this.Notify("CashActivity");
            }
            get
            {
                return this._CashActivity;
            }
        }

        /// <summary>
        /// 期權平倉盈虧
        /// </summary>
        public String OptionNetMarketValue
        {
            set
            {
                if (value == this._OptionNetMarketValue)
                    return;

                this._OptionNetMarketValue = value;
                this.Notify("OptionNetMarketValue");
            }
            get
            {
                return this._OptionNetMarketValue;
            }
        }

        /// <summary>
        /// 期權浮動盈虧
        /// </summary>
        public String AccountValueAtMarket
        {
            set
            {
                if (value == this._AccountValueAtMarket)
                    return;

                this._AccountValueAtMarket = value;
                this.Notify("AccountValueAtMarket");
            }
            get
            {
                return this._AccountValueAtMarket;
            }
        }

        /// <summary>
        /// 實際保證金佔用
        /// </summary>
        public String InitialMarginRequirement
        {
            set
            {
                if (value == this._InitialMarginRequirement)
                    return;

                this._InitialMarginRequirement = value;
                this.Notify("InitialMarginRequirement");
            }
            get
            {
                return this._InitialMarginRequirement;
            }
        }

        /// <summary>
        /// 昨日入金金額
        /// </summary>
        public String PreDeposit
        {
            set
            {
                if (value == this._PreDeposit)
                    return;

                this._PreDeposit = value;
                this.Notify("PreDeposit");
            }
            get
            {
                return this._PreDeposit;
            }
        }

        /// <summary>
        /// 交易所保證金
        /// </summary>
        public String ExchangeMargin
        {
            set
            {
                if (value == this._ExchangeMargin)
                    return;

                this._ExchangeMargin = value;
                this.Notify("ExchangeMargin");
            }
            get
            {
                return this._ExchangeMargin;
            }
        }

        /// <summary>
        /// 交易所交割保證金
        /// </summary>
        public String ExchangeDeliveryMargin
        {
            set
            {
                if (value == this._ExchangeDeliveryMargin)
                    return;

                this._ExchangeDeliveryMargin = value;
                this.Notify("ExchangeDeliveryMargin");
            }
            get
            {
                return this._ExchangeDeliveryMargin;
            }
        }

        /// <summary>
        /// 貨幣兌換率
        /// </summary>
        public String CurrencyConversionRate
        {
            set
            {
                if (value == this._CurrencyConversionRate)
                    return;

                this._CurrencyConversionRate = value;
                this.Notify("CurrencyConversionRate");
            }
            get
            {
                return this._CurrencyConversionRate;
            }
        }

        /// <summary>
        /// 轉換後账户市值
        /// </summary>
        public String ConvertedAccountValueAtMkt
        {
            set
            {
                if (value == this._ConvertedAccountValueAtMkt)
                    return;

                this._ConvertedAccountValueAtMkt = value;
                this.Notify("ConvertedAccountValueAtMkt");
            }
            get
            {
                return this._ConvertedAccountValueAtMkt;
            }
        }

        /// <summary>
        /// 轉換後账户市值
        /// </summary>
        public String IncomeBalance
        {
            set
            {
                if (value == this._IncomeBalance)
                    return;

                this._IncomeBalance = value;
                this.Notify("IncomeBalance");
            }
            get
            {
                return this._IncomeBalance;
            }
        }

        /// <summary>
        /// 利息
        /// </summary>
        public String InterestBase
        {
            set
            {
                if (value == this._InterestBase)
                    return;

                this._InterestBase = value;
                this.Notify("InterestBase");
            }
            get
            {
                return this._InterestBase;
            }
        }

        /// <summary>
        /// 8月份CCM利息(保留欄位)
        /// </summary>
        public String Interest
        {
            set
            {
                if (value == this._Interest)
                    return;

                this._Interest = value;
                this.Notify("Interest");
            }
            get
            {
                return this._Interest;
            }
        }

        /// <summary>
        /// 匯率
        /// </summary>
        public String ExchangeRate
        {
            set
            {
                if (value == this._ExchangeRate)
                    return;

                this._ExchangeRate = value;
                this.Notify("ExchangeRate");
            }
            get
            {
                return this._ExchangeRate;
            }
        }

        /// <summary>
        /// DayTrade 保證金
        /// </summary>
        public String DayTradeMargin
        {
            set
            {
                if (value == this._DayTradeMargin)
                    return;

                this._DayTradeMargin = value;
                this.Notify("DayTradeMargin");
            }
            get
            {
                return this._DayTradeMargin;
            }
        }

        /// <summary>
        /// Margining for Exercise or Expiry
        /// </summary>
        public String EFTXMargin
        {
            set
            {
                if (value == this._EFTXMargin)
                    return;

                this._EFTXMargin = value;
                this.Notify("EFTXMargin");
            }
            get
            {
                return this._EFTXMargin;
            }
        }

        /// <summary>
        /// 解凍權利金_EOP狀態下也有
        /// </summary>
        public String WithholdPremiun
        {
            set
            {
                if (value == this._WithholdPremiun)
                    return;

                this._WithholdPremiun = value;
                this.Notify("WithholdPremiun");
            }
            get
            {
                return this._WithholdPremiun;
            }
        }

        /// <summary>
        /// 持有部位營業額
        /// </summary>
        public String OB
        {
            set
            {
                if (value == this._OB)
                    return;

                this._OB = value;
                this.Notify("OB");
            }
            get
            {
                return this._OB;
            }
        }

        /// <summary>
        /// 前日權益數
        /// </summary>
        public String PreTotalEquity
        {
            set
            {
                if (value == this._PreTotalEquity)
                    return;

                this._PreTotalEquity = value;
                this.Notify("PreTotalEquity");
            }
            get
            {
                return this._PreTotalEquity;
            }
        }

        #region //NightTrade
        /// <summary>
        ///总风险权益
        /// </summary>
        public String ToatlRiskInterests_Night
        {
            set
            {
                if (value == this._ToatlRiskInterests_Night)
                    return;
                this._ToatlRiskInterests_Night = value;
                this.Notify("ToatlRiskInterests_Night");
            }

            get
            {
                return this._ToatlRiskInterests_Night;
            }
        }

        /// <summary>
        ///开仓期货浮动损益
        /// </summary>
        public String OpenFutureEquity_Night
        {
            set
            {
                if (value == this._OpenFutureEquity_Night)
                    return;

                this._OpenFutureEquity_Night = value;
                this.Notify("OpenFutureEquity_Night");
            }

            get
            {
                return this._OpenFutureEquity_Night;
            }
        }

        /// <summary>
        /// 风险权益
        /// </summary>
        public String RiskInterests_Night
        {
            set
            {
                if (value == this._RiskInterests_Night)
                    return;

                this._RiskInterests_Night = value;
                this.Notify("RiskInterests_Night");
            }

            get
            {
                return this._RiskInterests_Night;
            }
        }
        #endregion
        #endregion 跟Account load相關的欄位

        #region Equity

        /// <summary>
        /// Current equity is EndingBalance plus OpenTradeEquity. It reads the private fields, so it
        /// sees values stored a moment earlier by the calling setter.
        /// </summary>
        private void CalculateEquity()
        {
            Decimal endingBalance;
            // Parse success is recorded separately from the value, because a failed parse still
            // yields zero and would otherwise be indistinguishable from a real zero.
            bool isEndingBalance = Decimal.TryParse(this._EndingBalance, out endingBalance);

            Decimal openTradeEquity;
            bool isOpenTradeEquity = Decimal.TryParse(this._OpenTradeEquity, out openTradeEquity);

            // "-" is shown only when both inputs fail to parse. If just one parses, the other
            // counts as zero. For example, EndingBalance "100,000.00" with OpenTradeEquity "-"
            // gives "100,000.00".
            if (!(isEndingBalance || isOpenTradeEquity))
            {
                this.Equity = "-";
                return;
            }           

            // Worked example: EndingBalance 100,000 and OpenTradeEquity 2,500 give "102,500.00"
            // under an en-US culture. Writing through the setter notifies only on change.
            this.Equity = (openTradeEquity + endingBalance).ToString("N");
        }

        #endregion Equity

        #region SumEquity

        /// <summary>
        /// Floating equity adds ending balance, open trade equity and both option market values.
        /// Like CalculateEquity, it reads the private fields.
        /// </summary>
        private void CalculateSumEquity()
        {
            Decimal endingBalance;
            bool isEndingBalance = Decimal.TryParse(this._EndingBalance, out endingBalance);

            Decimal openTradeEquity;
            bool isOpenTradeEquity = Decimal.TryParse(this._OpenTradeEquity, out openTradeEquity);

            Decimal longOptionNetMarketValue;
            // Each term records whether it parsed, so the total can stay at "-" until at least one
            // real figure has arrived.
            bool isLongOptionNetMarketValue = Decimal.TryParse(this._LongOptionNetMarketValue, out longOptionNetMarketValue);

            Decimal shortOptionNetMarketValue;
            bool isShortOptionNetMarketValue = Decimal.TryParse(this._ShortOptionNetMarketValue, out shortOptionNetMarketValue);


            // The placeholder is kept only while all four inputs are unparsable. Any single parsed
            // input produces a numeric total.
            if (!(isEndingBalance || isOpenTradeEquity ||
                isLongOptionNetMarketValue || isShortOptionNetMarketValue))
            {
                this.SumEquity = "-";
                return;
            }

            // Worked example: 100,000 + 2,500 + 1,200 + (-700) = 103,000.00. Any inputs still at
            // "-" contribute zero to the sum.
            this.SumEquity = (openTradeEquity + endingBalance + longOptionNetMarketValue + shortOptionNetMarketValue).ToString("N");            
        }

        #endregion SumEquity

        #region DetailData

        /// <summary>
        /// Each row owns its own empty child collection from the start, so bindings to DetailData
        /// never see null unless a caller assigns null.
        /// </summary>
        private ObservableCollection<MarginData> _DetailData = new ObservableCollection<MarginData>();

        /// <summary>
        /// Replacing the collection notifies under "DetailData". Adding or removing child rows
        /// raises the collection's own change events instead.
        /// </summary>
        public ObservableCollection<MarginData> DetailData
        {
            set
            {
                // The guard compares references, so reassigning the same collection instance is
                // ignored, while a different instance with identical contents still notifies.
                if (value == this._DetailData)
                    return;

                this._DetailData = value;
                this.Notify("DetailData");
            }
            get
            {
                return this._DetailData;
            }
        }

        #endregion DetailData

        #region ChkStatus

        /// <summary>
        /// Starts unchecked on every new row. Only the setter changes it, and it feeds no
        /// calculation.
        /// </summary>
        private bool _ChkStatus = false;

        /// <summary>
        /// A bool property with the same change-only notification rule as the string figures, for a
        /// check-box binding.
        /// </summary>
        public bool ChkStatus
        {
            set
            {
                if (value == this._ChkStatus)
                    return;
                this._ChkStatus = value;
                this.Notify("ChkStatus");
            }
            get
            {
                return this._ChkStatus;
            }
        }

        #endregion ChkStatus
    }
}
