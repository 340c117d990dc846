/*
 * Holds one account's balance and margin snapshot as a Prism bindable object, with nearly all
 * monetary figures kept as display strings that raise change notices when set. The only
 * calculation is Risk, which parses the current-margin and total-equity strings and divides one by
 * the other, picking the direction from a global setting looked up lazily through the service
 * locator. Setting TotalEquity, CurrMargin or DynamicEquity also raises a change notice for Risk
 * so bound views re-read it. clone builds a separate copy, update copies another instance's values
 * onto this one in place so existing bindings see the new figures, and the key methods build
 * lookup text from the identifier fields.
 */
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using CommonServiceLocator;
using Prism.Mvvm;
using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Domains.Services.Order
{
    /// <summary>
    /// Derives from Prism's BindableBase for SetProperty and RaisePropertyChanged, and is handled
    /// as IMarginTemplate, the type that clone returns and update accepts.
    /// </summary>
    public class BalanceMargin : BindableBase, IMarginTemplate
    {
        /// <summary>
        /// Resolved on the first read of Risk rather than in the constructor, then cached; clone
        /// and update do not copy it, so each instance resolves it separately.
        /// </summary>
        private IGobalSetting _gobalSetting;
        /// <summary>
        /// Three-part pattern with hyphen separators; for example string.Format(KeyFormat, "B1",
        /// "A9", "X") gives "B1-A9-X". It is static, so no instance is needed to use it.
        /// </summary>
        public static string KeyFormat { get { return "{0}-{1}-{2}"; } }
        /// <summary>
        /// Plain auto-property with no change notice, unlike the properties around it; ToMarginKey
        /// returns it unchanged, and clone and update copy it.
        /// </summary>
        public string Key { get; set; }
        private string _loginID;
        /// <summary>
        /// Like most properties in this class, the setter goes through Prism's SetProperty, which
        /// stores the value and raises PropertyChanged with this property's name only when the new
        /// value differs from the stored one.
        /// </summary>
        public string LoginID
        {
            get
            {
                return _loginID;
            }

            set
            {
                this.SetProperty(ref _loginID, value);
            }
        }
        private string _userName;
        public string UserName
        {
            get
            {
                return _userName;
            }

            set
            {
                this.SetProperty(ref _userName, value);
            }
        }
        private string _brokerID;
        public string BrokerID
        {
            get
            {
                return _brokerID;
            }

            set
            {
                this.SetProperty(ref _brokerID, value);
            }
        }
        private string _brokerName;
        public string BrokerName
        {
            get
            {
                return _brokerName;
            }

            set
            {
                this.SetProperty(ref _brokerName, value);
            }
        }
        private string _accountID;
        public string AccountID
        {
            get
            {
                return _accountID;
            }

            set
            {
                this.SetProperty(ref _accountID, value);
            }
        }

        private string _accountName;
        public string AccountName
        {
            get
            {
                return _accountName;
            }

            set
            {
                this.SetProperty(ref _accountName, value);
            }
        }
        private DateTime _transactionTimeUTC;
        /// <summary>
        /// A DateTime, so before any assignment it holds DateTime.MinValue rather than null, unlike
        /// the string properties.
        /// </summary>
        public DateTime TransactionTimeUTC
        {
            get
            {
                return _transactionTimeUTC;
            }

            set
            {
                this.SetProperty(ref _transactionTimeUTC, value);
            }
        }

        #region Balance Pad

        /// <summary>
        /// The values in this region are held as strings, not numbers; apart from TotalEquity and
        /// CurrMargin, which Risk parses, nothing in this class reads them back, so their text
        /// format is whatever the setter supplies.
        /// </summary>
        private string _beginningBalance;
        /// <summary>
        /// 期初余额
        /// </summary>
        public string BeginningBalance
        {
            get
            {
                return _beginningBalance;
            }

            set
            {
                this.SetProperty(ref _beginningBalance, value);
            }
        }


        private string _commissions;
        /// <summary>
        /// 佣金とペナルティ
        /// </summary>
        public string Commissions
        {
            get
            {
                return _commissions;
            }

            set
            {
                this.SetProperty(ref _commissions, value);
            }
        }

        private string _EstCommission;
        /// <summary>
        /// 予約手续费
        /// </summary>
        public string EstCommission
        {
            get
            {
                return _EstCommission;
            }

            set
            {
                this.SetProperty(ref _EstCommission, value);
            }
        }

        private string _frozenCommission;
        /// <summary>
        /// Total Reservation and Trading fees
        /// </summary>
        public string FrozenCommission//手续费冻结
        {
            get
            {
                return _frozenCommission;
            }

            set
            {
                this.SetProperty(ref _frozenCommission, value);
            }
        }
        private string _exchangeClearinigFee;
        /// <summary>
        /// 交易所清算费
        /// </summary>
        public string ExchangeClearinigFee
        {
            get
            {
                return _exchangeClearinigFee;
            }

            set
            {
                this.SetProperty(ref _exchangeClearinigFee, value);
            }
        }

        private string _brokerageFee;
        /// <summary>
        /// Brokerage Fee
        /// </summary>
        public string BrokerageFee
        {
            get
            {
                return _brokerageFee;
            }

            set
            {
                this.SetProperty(ref _brokerageFee, value);
            }
        }

        private string _grossPL;
        /// <summary>
        /// 毛利
        /// </summary>
        public string GrossPL
        {
            get
            {
                return _grossPL;
            }

            set
            {
                this.SetProperty(ref _grossPL, value);
            }
        }

        private string _grossOptionPL;
        /// <summary>
        /// 期权毛盈亏
        /// </summary>
        public string GrossOptionPL
        {
            get
            {
                return _grossOptionPL;
            }

            set
            {
                this.SetProperty(ref _grossOptionPL, value);
            }
        }

        private string _optionPremium;
        /// <summary>
        /// 币权模式，期权权利金
        /// </summary>
        public string OptionPremium
        {
            get
            {
                return _optionPremium;
            }

            set
            {
                this.SetProperty(ref _optionPremium, value);
            }
        }

        private string _cashIn;
        /// <summary>
        /// 出入金
        /// </summary>
        public string CashIn
        {
            get
            {
                return _cashIn;
            }

            set
            {
                this.SetProperty(ref _cashIn, value);
            }
        }

        private string _netPL;
        /// <summary>
        /// 净盈亏
        /// </summary>
        public string NetPL
        {
            get
            {
                return _netPL;
            }

            set
            {
                this.SetProperty(ref _netPL, value);
            }
        }

        private string _deposit;
        /// <summary>
        /// 存款
        /// </summary>
        public string Deposit
        {
            get
            {
                return _deposit;
            }

            set
            {
                this.SetProperty(ref _deposit, value);
            }
        }

        private string _withdraw;
        /// <summary>
        /// 取款
        /// </summary>
        public string Withdraw
        {
            get
            {
                return _withdraw;
            }

            set
            {
                this.SetProperty(ref _withdraw, value);
            }
        }

        private string _cashActivity;
        /// <summary>
        /// 出入金余额
        /// </summary>
        public string CashActivity
        {
            get
            {
                return _cashActivity;
            }

            set
            {
                this.SetProperty(ref _cashActivity, value);
            }
        }


        private string _excessEquity;
        /// <summary>
        /// Excess Equity(Before Adjusting Floating Profit and Loss by Trade on Forward Account)
        /// </summary>
        public string ExcessEquity
        {
            get
            {
                return _excessEquity;
            }

            set
            {
                this.SetProperty(ref _excessEquity, value);
            }
        }

        private string _withdrawQuota;
        /// <summary>
        /// 可取资金
        /// </summary>
        public string WithdrawQuota
        {
            get
            {
                return _withdrawQuota;
            }

            set
            {
                this.SetProperty(ref _withdrawQuota, value);
            }
        }

        private string _endingBalance;
        /// <summary>
        /// 期末余额
        /// </summary>
        public string EndingBalance
        {
            get
            {
                return _endingBalance;
            }

            set
            {
                this.SetProperty(ref _endingBalance, value);
            }
        }

        private string _openTradeEquity;
        /// <summary>
        /// 持仓盈亏
        /// </summary>
        public string OpenTradeEquity
        {
            get
            {
                return _openTradeEquity;
            }

            set
            {
                this.SetProperty(ref _openTradeEquity, value);
            }
        }

        private string _FloatProfitByTrade;
        /// <summary>
        /// 逐笔浮动盈亏
        /// </summary>
        public string FloatProfitByTrade
        {
            get
            {
                return _FloatProfitByTrade;
            }

            set
            {
                this.SetProperty(ref _FloatProfitByTrade, value);
            }
        }
        private string _FloatProfitByDate;
        /// <summary>
        /// 逐日浮动盈亏
        /// </summary>
        public string FloatProfitByDate
        {
            get
            {
                return _FloatProfitByDate;
            }

            set
            {
                this.SetProperty(ref _FloatProfitByDate, value);
            }
        }

        /// <summary>
        /// Risk parses this text with decimal.Parse, so it must be a number in the current culture
        /// or the placeholder "-", which counts as zero; null or any other text makes Risk return
        /// an empty string.
        /// </summary>
        private string _totalEquity;
        /// <summary>
        /// 今权益
        /// </summary>
        public string TotalEquity
        {
            get
            {
                return _totalEquity;
            }

            set
            {
                this.SetProperty(ref _totalEquity, value);

                // Raised after SetProperty whether or not the value changed, because Risk has no
                // setter of its own and bound views would otherwise keep showing the old ratio.
                RaisePropertyChanged("Risk");
            }
        }

        private string _optionNetMarketValue;
        /// <summary>
        /// 盘中期权市值
        /// </summary>
        public string OptionNetMarketValue
        {
            get
            {
                return _optionNetMarketValue;
            }

            set
            {
                this.SetProperty(ref _optionNetMarketValue, value);
            }
        }

        private string _optionPremiumCoin;
        /// <summary>
        /// 币权模式，期权权利金资金数额（以币计）
        /// </summary>
        public string OptionPremiumCoin
        {
            get
            {
                return _optionPremiumCoin;
            }

            set
            {
                this.SetProperty(ref _optionPremiumCoin, value);
            }
        }

        private string _acccountValueAtMarket;
        /// <summary>
        /// 币权模式，账户总价值(浮动)(币权模式下客户权益)
        /// </summary>
        public string AccountValueAtMarket
        {
            get
            {
                return _acccountValueAtMarket;
            }

            set
            {
                this.SetProperty(ref _acccountValueAtMarket, value);
            }
        }

        private string _initialMarginRequirement;
        /// <summary>
        /// 期初需求
        /// </summary>
        public string InitialMarginRequirement
        {
            get
            {
                return _initialMarginRequirement;
            }

            set
            {
                this.SetProperty(ref _initialMarginRequirement, value);
            }
        }

        private string _maintenanceMarginRequirement;
        /// <summary>
        /// 期末需求
        /// </summary>
        public string MaintenanceMarginRequirement
        {
            get
            {
                return _maintenanceMarginRequirement;
            }

            set
            {
                this.SetProperty(ref _maintenanceMarginRequirement, value);
            }
        }

        /// <summary>
        /// One of the two inputs of Risk, parsed under the same rules as TotalEquity: "-" counts as
        /// zero and unparsable text makes Risk empty.
        /// </summary>
        private string _currMargin;
        /// <summary>
        /// 当前保证金
        /// </summary>
        public string CurrMargin
        {
            get
            {
                return _currMargin;
            }

            set
            {
                this.SetProperty(ref _currMargin, value);

                // Same unconditional notice as in TotalEquity; when both change in one update,
                // Risk is raised twice, and only the second notice follows both new values.
                RaisePropertyChanged("Risk");
            }
        }

        private string _marginDeficit;
        /// <summary>
        /// 保证金不足
        /// </summary>
        public string MarginDeficit
        {
            get
            {
                return _marginDeficit;
            }

            set
            {
                this.SetProperty(ref _marginDeficit, value);
            }
        }

        private string _frozenMargin;
        /// <summary>
        /// 保证金冻结
        /// </summary>
        public string FrozenMargin
        {
            get
            {
                return _frozenMargin;
            }

            set
            {
                this.SetProperty(ref _frozenMargin, value);
            }
        }

        private string _frozenCash;
        /// <summary>
        /// 现金冻结
        /// </summary>
        public string FrozenCash
        {
            get
            {
                return _frozenCash;
            }

            set
            {
                this.SetProperty(ref _frozenCash, value);
            }
        }

        private string _reserveBalance;
        /// <summary>
        /// 预留余额
        /// </summary>
        public string ReserveBalance
        {
            get
            {
                return _reserveBalance;
            }

            set
            {
                this.SetProperty(ref _reserveBalance, value);
            }
        }

        private string _credit;
        /// <summary>
        /// 信用额
        /// </summary>
        public string Credit
        {
            get
            {
                return _credit;
            }

            set
            {
                this.SetProperty(ref _credit, value);
            }
        }

        private string _mortgage;
        /// <summary>
        /// 抵押金额
        /// </summary>
        public string Mortgage
        {
            get
            {
                return _mortgage;
            }

            set
            {
                this.SetProperty(ref _mortgage, value);
            }
        }

        private string _preMortgage;
        /// <summary>
        /// 昨日抵押金
        /// </summary>
        public string PreMortgage
        {
            get
            {
                return _preMortgage;
            }

            set
            {
                this.SetProperty(ref _preMortgage, value);
            }
        }

        private string _preCredit;
        /// <summary>
        /// 昨日信用额
        /// </summary>
        public string PreCredit
        {
            get
            {
                return _preCredit;
            }

            set
            {
                this.SetProperty(ref _preCredit, value);
            }
        }

        private string _preDeposit;
        /// <summary>
        /// 昨日出入金
        /// </summary>
        public string PreDeposit
        {
            get
            {
                return _preDeposit;
            }

            set
            {
                this.SetProperty(ref _preDeposit, value);
            }
        }

        private string _preMargin;
        /// <summary>
        /// 昨保证金
        /// </summary>
        public string PreMargin
        {
            get
            {
                return _preMargin;
            }

            set
            {
                this.SetProperty(ref _preMargin, value);
            }
        }

        private string _exchangeMargin;
        /// <summary>
        /// 交易所初始保证金
        /// </summary>
        public string ExchangeMargin
        {
            get
            {
                return _exchangeMargin;
            }

            set
            {
                this.SetProperty(ref _exchangeMargin, value);
            }
        }

        private string _deliveryMargin;
        /// <summary>
        /// 交收保证金总和
        /// </summary>
        public string DeliveryMargin
        {
            get
            {
                return _deliveryMargin;
            }

            set
            {
                this.SetProperty(ref _deliveryMargin, value);
            }
        }

        private string _exchangeDeliveryMargin;
        /// <summary>
        /// 交易所交收保证金
        /// </summary>
        public string ExchangeDeliveryMargin
        {
            get
            {
                return _exchangeDeliveryMargin;
            }

            set
            {
                this.SetProperty(ref _exchangeDeliveryMargin, value);
            }
        }

        private string _exerciseIncome;
        /// <summary>
        /// 期权行权盈亏
        /// </summary>
        public string ExerciseIncome
        {
            get
            {
                return _exerciseIncome;
            }

            set
            {
                this.SetProperty(ref _exerciseIncome, value);
            }
        }

        private string _incomeBalance;
        /// <summary>
        /// 交收余額
        /// </summary>
        public string IncomeBalance
        {
            get
            {
                return _incomeBalance;
            }

            set
            {
                this.SetProperty(ref _incomeBalance, value);
            }
        }

        private string _interestBase;
        /// <summary>
        /// 计息底额
        /// </summary>
        public string InterestBase
        {
            get
            {
                return _interestBase;
            }

            set
            {
                this.SetProperty(ref _interestBase, value);
            }
        }

        private string _interest;
        /// <summary>
        /// 利息收支
        /// </summary>
        public string Interest
        {
            get
            {
                return _interest;
            }

            set
            {
                this.SetProperty(ref _interest, value);
            }
        }

        private string _currencyToSystem;
        /// <summary>
        /// 账户结算币种
        /// </summary>
        public string CurrencyToSystem
        {
            get
            {
                return _currencyToSystem;
            }

            set
            {
                this.SetProperty(ref _currencyToSystem, value);
            }
        }

        private string _currencyToClient;
        /// <summary>
        /// 客户报价币种
        /// </summary>
        public string CurrencyToClient
        {
            get
            {
                return _currencyToClient;
            }

            set
            {
                this.SetProperty(ref _currencyToClient, value);
            }
        }

        private string _currencyConversionRate;
        /// <summary>
        /// 客户币与结算币间的转换率
        /// </summary>
        public string CurrencyConversionRate
        {
            get
            {
                return _currencyConversionRate;
            }

            set
            {
                this.SetProperty(ref _currencyConversionRate, value);
            }
        }

        private string _convertedAccountValueAtMkt;
        /// <summary>
        /// 转换后以客户币表示的账户总价值
        /// </summary>
        public string ConvertedAccountValueAtMkt
        {
            get
            {
                return _convertedAccountValueAtMkt;
            }

            set
            {
                this.SetProperty(ref _convertedAccountValueAtMkt, value);
            }
        }

        private string tryExcessEquity;
        /// <summary>
        /// 扣除持仓浮动盈亏后的盈余
        /// </summary>
        public string TryExcessEquity
        {
            get
            {
                return tryExcessEquity;
            }

            set
            {
                this.SetProperty(ref tryExcessEquity, value);
            }
        }

        private string _marketPremium;
        /// <summary>
        /// 盘中权利金
        /// </summary>
        public string MarketPremium
        {
            get
            {
                return _marketPremium;
            }

            set
            {
                this.SetProperty(ref _marketPremium, value);
            }
        }

        private string _dynamicEquity;
        /// <summary>
        /// 动态权益
        /// </summary>
        public string DynamicEquity
        {
            get
            {
                return _dynamicEquity;
            }

            set
            {
                this.SetProperty(ref _dynamicEquity, value);

                // Raises a Risk notice after every set, whether or not the value changed; the Risk
                // getter itself reads only CurrMargin and TotalEquity.
                RaisePropertyChanged("Risk");
            }
        }


        /// <summary>
        /// Computed on every read with no backing field, and returned as a percentage string with
        /// three decimals. Both inputs are parsed, the ratio direction comes from the global
        /// MarginLevelCal setting, and a zero divisor leaves the rate at 0, so the result is
        /// "0.000%". Any exception during parsing or the service lookup gives an empty string
        /// instead of reaching the binding.
        /// </summary>
        public string Risk
        {
            get
            {
                // The catch turns decimal.Parse failures (null, empty or non-numeric text),
                // decimal overflow, a failed service-locator lookup and a null setting into
                // string.Empty.
                try
                {
                    // Only the exact string "-" maps to zero; any other placeholder text goes to
                    // decimal.Parse and ends in the catch.
                    decimal marginVal = CurrMargin == "-" ? 0 : decimal.Parse(CurrMargin);
                    decimal balanceVal = TotalEquity == "-" ? 0 : decimal.Parse(TotalEquity);
                    decimal rate = 0;
                    // Lazy lookup: the first read stores the setting in the field, so later reads
                    // skip the service locator; if the lookup returns null, the next line throws
                    // into the catch and the next read tries again.
                    if (_gobalSetting == null)
                    {
                        _gobalSetting = ServiceLocator.Current.GetInstance<IGobalSetting>();
                    }
                    // Compared as a string: exactly "1" selects margin divided by equity, and any
                    // other value, including null, selects equity divided by margin.
                    if (_gobalSetting.MarginLevelCal == "1")
                    {
                        //保证金率=当前保证金/今权益
                        if (balanceVal != 0)
                        {
                            // Rounded to four places before scaling, so the percentage keeps at
                            // most two meaningful decimals. Example: margin 2500 and equity 10000
                            // give 0.25, then 25.00, shown as "25.000%"; margin 1 and equity 3
                            // give 0.3333, then 33.33, shown as "33.330%".
                            rate = Math.Round(marginVal / balanceVal, 4) * 100;
                        }
                    }
                    else
                    {
                        //保证金率=今权益/当前保证金
                        if (marginVal != 0)
                        {
                            // Inverse ratio: equity 10000 over margin 2500 gives 4, so "400.000%".
                            // When margin is zero or "-", the division is skipped and the result
                            // is "0.000%" rather than a divide-by-zero error.
                            rate = Math.Round(balanceVal / marginVal, 4) * 100;
                        }
                    }
                    // "F3" formats with the current culture, so the decimal separator follows it,
                    // for example "25,000%" where a comma is the separator; the percent sign is
                    // appended as plain text, not applied as a format.
                    return rate.ToString("F3") + "%";
                }
                catch (Exception)
                { return string.Empty; }
            }
        }


        private string _riskRate;

        /// <summary>
        /// Stored text set from outside, kept apart from the computed Risk; nothing in this class
        /// keeps the two in step. clone and update copy it as stored.
        /// </summary>
        public string RiskRate
        {
            get
            {
                return _riskRate;
            }

            set
            {
                this.SetProperty(ref _riskRate, value);
            }
        }
        /// <summary>
        /// Public fields rather than properties, so adding or changing entries raises no change
        /// notice; clone and update copy the entries key by key instead of sharing the dictionary
        /// object.
        /// </summary>
        public Dictionary<string, string> MarginStyleData = new Dictionary<string, string>();
        public Dictionary<string, string> MarginStyleHeader = new Dictionary<string, string>();


        private string _MarginStyleType;
        /// <summary>
        /// clone copies this value, but update does not assign it, so an in-place update leaves it
        /// as it was.
        /// </summary>
        public string MarginStyleType
        {
            get
            {
                return _MarginStyleType;
            }

            set
            {
                this.SetProperty(ref _MarginStyleType, value);
            }
        }

        private string _PnL;

        public string PnL
        {
            get
            {
                return _PnL;
            }

            set
            {
                this.SetProperty(ref _PnL, value);
            }
        }

        private string _TdBSPnL;

        public string TdBSPnL
        {
            get
            {
                return _TdBSPnL;
            }

            set
            {
                this.SetProperty(ref _TdBSPnL, value);
            }
        }

        private string _TheoMktVal;

        public string TheoMktVal
        {
            get
            {
                return _TheoMktVal;
            }

            set
            {
                this.SetProperty(ref _TheoMktVal, value);
            }
        }

        private string _TheoMktValEquity;

        public string TheoMktValEquity
        {
            get
            {
                return _TheoMktValEquity;
            }

            set
            {
                this.SetProperty(ref _TheoMktValEquity, value);
            }
        }

        #endregion
        private MarginDataType _marginDataType;
        /// <summary>
        /// Copied as-is by clone and update; SetProperty compares it with the default equality of
        /// its type before raising a notice.
        /// </summary>
        public MarginDataType MarginDataType
        {
            get
            {
                return _marginDataType;
            }

            set
            {
                this.SetProperty(ref _marginDataType, value);
            }
        }

        /// <summary>
        /// Builds a new BalanceMargin and assigns each stored property through its setter. Strings
        /// are immutable, so sharing them links nothing between the copies, and the two
        /// dictionaries get new instances filled with the same entries, so later edits to either
        /// copy's dictionaries do not reach the other. Risk is not assigned because it is
        /// recomputed from the copied TotalEquity and CurrMargin, and the cached global setting is
        /// not carried over.
        /// </summary>
        public IMarginTemplate clone()
        {
            // Built with the parameterless constructor, so the copy starts with empty dictionaries
            // and no subscribers; the setter notices raised below reach no listener.
            BalanceMargin _new = new BalanceMargin();
            _new.Key = this.Key;
            _new.LoginID = this.LoginID;
            _new.UserName = this.UserName;
            _new.BrokerID = this.BrokerID;
            _new.BrokerName = this.BrokerName;
            _new.AccountID = this.AccountID;
            _new.AccountName = this.AccountName;
            _new.TransactionTimeUTC = this.TransactionTimeUTC;
            _new.BeginningBalance = this.BeginningBalance;
            _new.Commissions = this.Commissions;
            _new.EstCommission = this.EstCommission;
            _new.FrozenCommission = this.FrozenCommission;
            _new.ExchangeClearinigFee = this.ExchangeClearinigFee;
            _new.BrokerageFee = this.BrokerageFee;
            _new.GrossPL = this.GrossPL;
            _new.GrossOptionPL = this.GrossOptionPL;
            _new.OptionPremium = this.OptionPremium;
            _new.CashIn = this.CashIn;
            _new.NetPL = this.NetPL;
            _new.Deposit = this.Deposit;
            _new.Withdraw = this.Withdraw;
            _new.CashActivity = this.CashActivity;
            _new.ExcessEquity = this.ExcessEquity;
            _new.WithdrawQuota = this.WithdrawQuota;
            _new.EndingBalance = this.EndingBalance;
            _new.OpenTradeEquity = this.OpenTradeEquity;
            _new.FloatProfitByTrade = this.FloatProfitByTrade;
            _new.FloatProfitByDate = this.FloatProfitByDate;
            _new.TotalEquity = this.TotalEquity;
            _new.OptionNetMarketValue = this.OptionNetMarketValue;
            _new.OptionPremiumCoin = this.OptionPremiumCoin;
            _new.AccountValueAtMarket = this.AccountValueAtMarket;
            _new.InitialMarginRequirement = this.InitialMarginRequirement;
            _new.MaintenanceMarginRequirement = this.MaintenanceMarginRequirement;
            _new.CurrMargin = this.CurrMargin;
            _new.MarginDeficit = this.MarginDeficit;
            _new.FrozenMargin = this.FrozenMargin;
            _new.FrozenCash = this.FrozenCash;
            _new.ReserveBalance = this.ReserveBalance;
            _new.Credit = this.Credit;
            _new.Mortgage = this.Mortgage;
            _new.PreMortgage = this.PreMortgage;
            _new.PreCredit = this.PreCredit;
            _new.PreDeposit = this.PreDeposit;
            _new.PreMargin = this.PreMargin;
            _new.ExchangeMargin = this.ExchangeMargin;
            _new.DeliveryMargin = this.DeliveryMargin;
            _new.ExchangeDeliveryMargin = this.ExchangeDeliveryMargin;
            _new.ExerciseIncome = this.ExerciseIncome;
            _new.IncomeBalance = this.IncomeBalance;
            _new.InterestBase = this.InterestBase;
            _new.Interest = this.Interest;
            _new.CurrencyToSystem = this.CurrencyToSystem;
            _new.CurrencyToClient = this.CurrencyToClient;
            _new.CurrencyConversionRate = this.CurrencyConversionRate;
            _new.ConvertedAccountValueAtMkt = this.ConvertedAccountValueAtMkt;
            _new.TryExcessEquity = this.TryExcessEquity;
            _new.MarketPremium = this.MarketPremium;
            _new.DynamicEquity = this.DynamicEquity;
            _new.MarginDataType = this.MarginDataType;
            _new.RiskRate = this.RiskRate;
            _new.MarginStyleType = this.MarginStyleType;
            _new.PnL = this.PnL;
            _new.TdBSPnL = this.TdBSPnL;
            _new.TheoMktVal = this.TheoMktVal;
            _new.TheoMktValEquity = this.TheoMktValEquity;
            // Indexer assignment rather than Add, so a key already present would be overwritten
            // instead of throwing; on a new copy the dictionaries start empty. Values are string
            // references and are shared as they are.
            foreach (string key in this.MarginStyleHeader.Keys)
            {
                _new.MarginStyleHeader[key] = this.MarginStyleHeader[key];
            }
            foreach (string key in this.MarginStyleData.Keys)
            {
                _new.MarginStyleData[key] = this.MarginStyleData[key];
            }
            return _new;
        }

        /// <summary>
        /// Joins broker and account with a hyphen: BrokerID "B1" and AccountID "A9" give "B1-A9".
        /// string.Format writes null as empty, so a missing BrokerID gives "-A9".
        /// </summary>
        public string ToAccountKey()
        {
            return string.Format("{0}-{1}", BrokerID, AccountID);
        }

        /// <summary>
        /// Builds the same BrokerID-AccountID text as ToAccountKey; changing one format without the
        /// other makes the two keys differ for the same instance.
        /// </summary>
        public string ToChannelKey()
        {
            return string.Format("{0}-{1}", BrokerID, AccountID);
        }

        /// <summary>
        /// Returns Key as stored, which is null if nothing assigned it; unlike the other two keys,
        /// it is not built from the identifier fields.
        /// </summary>
        public string ToMarginKey()
        {
            return this.Key;
        }

        /// <summary>
        /// Copies another instance's values onto this one in place, so views bound to this object
        /// refresh through the setters' notices without needing a new object. Input that is null or
        /// not a BalanceMargin is ignored without error. Only properties whose value differs raise
        /// PropertyChanged, except that TotalEquity, CurrMargin and DynamicEquity always raise the
        /// Risk notice.
        /// </summary>
        public void update(IMarginTemplate mar)
        {
            // The as-cast gives null both for null input and for any other IMarginTemplate type,
            // so both cases fall through and do nothing.
            BalanceMargin _new = mar as BalanceMargin;
            if (_new != null)
            {
                // Key and the identity fields are overwritten too, so ToMarginKey, ToAccountKey
                // and ToChannelKey return the source's keys after the call.
                this.Key = _new.Key;
                this.LoginID = _new.LoginID;
                this.UserName = _new.UserName;
                this.BrokerID = _new.BrokerID;
                this.BrokerName = _new.BrokerName;
                this.AccountID = _new.AccountID;
                this.AccountName = _new.AccountName;
                this.TransactionTimeUTC = _new.TransactionTimeUTC;

                this.BeginningBalance = _new.BeginningBalance;
                this.Commissions = _new.Commissions;
                this.EstCommission = _new.EstCommission;
                this.FrozenCommission = _new.FrozenCommission;
                this.ExchangeClearinigFee = _new.ExchangeClearinigFee;
                this.BrokerageFee = _new.BrokerageFee;
                this.GrossPL = _new.GrossPL;
                this.GrossOptionPL = _new.GrossOptionPL;
                this.OptionPremium = _new.OptionPremium;
                this.CashIn = _new.CashIn;
                this.NetPL = _new.NetPL;
                this.Deposit = _new.Deposit;
                this.Withdraw = _new.Withdraw;
                this.CashActivity = _new.CashActivity;
                this.ExcessEquity = _new.ExcessEquity;
                this.WithdrawQuota = _new.WithdrawQuota;
                this.EndingBalance = _new.EndingBalance;

                this.OpenTradeEquity = _new.OpenTradeEquity;

                this.FloatProfitByTrade = _new.FloatProfitByTrade;
                this.FloatProfitByDate = _new.FloatProfitByDate;

                // Order matters to observers of Risk: this notice is raised while CurrMargin still
                // holds its old value, the one from CurrMargin a few lines later follows both new
                // values, and DynamicEquity raises it a third time.
                this.TotalEquity = _new.TotalEquity;

                this.OptionNetMarketValue = _new.OptionNetMarketValue;
                this.OptionPremiumCoin = _new.OptionPremiumCoin;
                this.AccountValueAtMarket = _new.AccountValueAtMarket;

                this.InitialMarginRequirement = _new.InitialMarginRequirement;
                this.MaintenanceMarginRequirement = _new.MaintenanceMarginRequirement;
                this.CurrMargin = _new.CurrMargin;
                this.MarginDeficit = _new.MarginDeficit;
                this.FrozenMargin = _new.FrozenMargin;
                this.FrozenCash = _new.FrozenCash;
                this.ReserveBalance = _new.ReserveBalance;
                this.Credit = _new.Credit;
                this.Mortgage = _new.Mortgage;
                this.PreMortgage = _new.PreMortgage;
                this.PreCredit = _new.PreCredit;
                this.PreDeposit = _new.PreDeposit;
                this.PreMargin = _new.PreMargin;
                this.ExchangeMargin = _new.ExchangeMargin;
                this.DeliveryMargin = _new.DeliveryMargin;
                this.ExchangeDeliveryMargin = _new.ExchangeDeliveryMargin;

                this.ExerciseIncome = _new.ExerciseIncome;

                this.IncomeBalance = _new.IncomeBalance;

                this.InterestBase = _new.InterestBase;
                this.Interest = _new.Interest;
                this.CurrencyToSystem = _new.CurrencyToSystem;
                this.CurrencyToClient = _new.CurrencyToClient;
                this.CurrencyConversionRate = _new.CurrencyConversionRate;
                this.ConvertedAccountValueAtMkt = _new.ConvertedAccountValueAtMkt;
                this.TryExcessEquity = _new.TryExcessEquity;
                this.MarketPremium = _new.MarketPremium;
                this.DynamicEquity = _new.DynamicEquity;
                this.MarginDataType = _new.MarginDataType;

                // RiskRate is copied as stored text; Risk needs no copying since it is recomputed
                // on read.
                this.RiskRate = _new.RiskRate;
                this.PnL = _new.PnL;
                this.TdBSPnL = _new.TdBSPnL;
                this.TheoMktVal = _new.TheoMktVal;
                this.TheoMktValEquity = _new.TheoMktValEquity;
                // Merges rather than replaces: keys from the source overwrite or add entries, but
                // keys present only in this instance remain after the update. The data dictionary
                // below is merged the same way.
                foreach (string key in _new.MarginStyleHeader.Keys)
                {
                    this.MarginStyleHeader[key] = _new.MarginStyleHeader[key];
                }
                foreach (string key in _new.MarginStyleData.Keys)
                {
                    this.MarginStyleData[key] = _new.MarginStyleData[key];
                }
            }
        }
    }
}
