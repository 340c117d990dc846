/*
 * Carries one margin row as plain settable properties with no logic of its own: most figures are a
 * string defaulting to "" paired with a bool ...Different flag defaulting to false. The
 * constructor fills only a few figures, so the side, currencies, labels, the remaining figures and
 * every flag must be set by the caller after construction. Nothing here raises change
 * notifications or ties a figure to its flag.
 */
namespace TWQueryMargin
{
    /// <summary>
    /// One account-currency row of the margin view: the core's margin figures as display text, the
    /// row's side (OB "1" foreign, else domestic), currencies and labels. A figure's *Different flag
    /// marks a night-session value that differs from the day-session row of the same account,
    /// currency and side (the view shows it in the "up" colour).
    /// </summary>
    public class MarginData
    {
        /// <summary>The margin row's values as the account views pass them (only these are shown here).</summary>
        public MarginData(string accountName, string loginID, string account, string brokerID,
            string beginningBalance, string preCredit, string preMortgage, string mortgage, string deposit,
            string withdraw, string endingBalance, string grossPL, string grossOptionPL, string openTradeEquity,
            string commission, string currMargin, string frozenMargin, string frozenCommission, string optionPremium,
            string frozenCash, string credit, string excessEquity, string reserveBalance)
        {
            // Of the 23 arguments only ten are stored, as given; the others, such as accountName,
            // loginID, preCredit, deposit and reserveBalance, are not kept. A null argument
            // replaces the property's "" initializer, since initializers run before this body.
            Account = account;
            BrokerID = brokerID;
            BeginningBalance = beginningBalance;
            EndingBalance = endingBalance;
            GrossPL = grossPL;
            Commission = commission;
            CurrMargin = currMargin;
            FrozenMargin = frozenMargin;
            OptionPremium = optionPremium;
            ExcessEquity = excessEquity;
        }

        /// <summary>
        /// Account and BrokerID default to "", but the constructor always overwrites them with its
        /// arguments.
        /// </summary>
        public string Account { get; set; } = "";
        public string BrokerID { get; set; } = "";
        public string OB { get; set; } = "";
        /// <summary>
        /// Neither currency is a constructor argument; both stay "" until set.
        /// </summary>
        public string CurrencyToClient { get; set; } = "";
        public string CurrencyToSystem { get; set; } = "";
        public string DisplayCurrency { get; set; } = "";
        public string SetCurrency { get; set; } = "";
        /// <summary>
        /// S56, S12, S17, S20 and S25 have no Different flag, unlike the figures from
        /// BeginningBalance on, so no difference can be marked for them.
        /// </summary>
        public string S56 { get; set; } = "";
        public string S12 { get; set; } = "";
        public string S17 { get; set; } = "";
        public string S20 { get; set; } = "";
        public string S25 { get; set; } = "";
        /// <summary>
        /// Like the fields above, GrossPLForOB and OptionValue have no difference flag.
        /// </summary>
        public string GrossPLForOB { get; set; } = "";
        public string OptionValue { get; set; } = "";

        /// <summary>
        /// From here on each figure is followed by its own flag. The flag is a separate property:
        /// writing a figure does not change it, so code that replaces a value must also reset or
        /// recompute the flag, or a stale mark stays.
        /// </summary>
        public string BeginningBalance { get; set; } = "";
        /// <summary>
        /// False on a new row; the constructor sets BeginningBalance but none of the flags.
        /// </summary>
        public bool BeginningBalanceDifferent { get; set; }
        public string PreOpenTradeEquity { get; set; } = "";
        public bool PreOpenTradeEquityDifferent { get; set; }
        public string CashActivity { get; set; } = "";
        public bool CashActivityDifferent { get; set; }
        public string UPLForFuture { get; set; } = "";
        public bool UPLForFutureDifferent { get; set; }
        public string Commission { get; set; } = "";
        public bool CommissionDifferent { get; set; }
        public string ExerciseIncome { get; set; } = "";
        public bool ExerciseIncomeDifferent { get; set; }
        public string ExchangeClearinigFee { get; set; } = "";
        public bool ExchangeClearinigFeeDifferent { get; set; }
        public string S46 { get; set; } = "";
        public bool S46Different { get; set; }
        public string OptionPremium { get; set; } = "";
        public bool OptionPremiumDifferent { get; set; }
        /// <summary>
        /// FrozenMargin, like GrossPL, EndingBalance, ExcessEquity and CurrMargin, is one of the
        /// figures the constructor fills.
        /// </summary>
        public string FrozenMargin { get; set; } = "";
        public bool FrozenMarginDifferent { get; set; }
        public string FrozenpPremium { get; set; } = "";
        public bool FrozenpPremiumDifferent { get; set; }
        public string GrossPL { get; set; } = "";
        public bool GrossPLDifferent { get; set; }
        public string S47 { get; set; } = "";
        public bool S47Different { get; set; }
        public string EndingBalance { get; set; } = "";
        public bool EndingBalanceDifferent { get; set; }
        public string S48 { get; set; } = "";
        public bool S48Different { get; set; }
        public string S49 { get; set; } = "";
        public bool S49Different { get; set; }
        public string S50 { get; set; } = "";
        public bool S50Different { get; set; }
        public string FPL { get; set; } = "";
        public bool FPLDifferent { get; set; }
        public string ExcessEquity { get; set; } = "";
        public bool ExcessEquityDifferent { get; set; }
        public string MsgEquity { get; set; } = "";
        public bool MsgEquityDifferent { get; set; }
        public string S57 { get; set; } = "";
        public bool S57Different { get; set; }
        /// <summary>
        /// The constructor's currMargin lands here; its flag and CurrMarginBaseOB still start at
        /// their defaults.
        /// </summary>
        public string CurrMargin { get; set; } = "";
        public bool CurrMarginDifferent { get; set; }
        public string UPLForOptions { get; set; } = "";
        public bool UPLForOptionsDifferent { get; set; }
        public string MaintenanceMarginRequirement { get; set; } = "";
        public bool MaintenanceMarginRequirementDifferent { get; set; }
        public string MsgTotalEquity { get; set; } = "";
        public bool MsgTotalEquityDifferent { get; set; }
        public string MarginDeficit { get; set; } = "";
        public bool MarginDeficitDifferent { get; set; }
        public string MarginLevel { get; set; } = "";
        public bool MarginLevelDifferent { get; set; }
        public string S52 { get; set; } = "";
        public bool S52Different { get; set; }
        public string LongOptionNetMarketValue { get; set; } = "";
        public bool LongOptionNetMarketValueDifferent { get; set; }
        public string S53 { get; set; } = "";
        public bool S53Different { get; set; }
        public string ShortOptionNetMarketValue { get; set; } = "";
        public bool ShortOptionNetMarketValueDifferent { get; set; }
        public string S54 { get; set; } = "";
        public bool S54Different { get; set; }
        public string MarginExcess { get; set; } = "";
        public bool MarginExcessDifferent { get; set; }
        public string S55 { get; set; } = "";
        public bool S55Different { get; set; }
        public string S58 { get; set; } = "";
        public bool S58Different { get; set; }
        public string S61 { get; set; } = "";
        public bool S61Different { get; set; }
        public string S59 { get; set; } = "";
        public bool S59Different { get; set; }
        public string S62 { get; set; } = "";
        public bool S62Different { get; set; }
        public string S67 { get; set; } = "";
        public bool S67Different { get; set; }
        public string S66 { get; set; } = "";
        public bool S66Different { get; set; }
        public string S64 { get; set; } = "";
        public bool S64Different { get; set; }
        public string S63 { get; set; } = "";
        public bool S63Different { get; set; }
        public string S65 { get; set; } = "";
        public bool S65Different { get; set; }
        public string S68 { get; set; } = "";
        public bool S68Different { get; set; }
        public string S69 { get; set; } = "";
        public bool S69Different { get; set; }
        public string S60 { get; set; } = "";
        public bool S60Different { get; set; }
        public string S70 { get; set; } = "";
        public bool S70Different { get; set; }
        public string S71 { get; set; } = "";
        public bool S71Different { get; set; }
        public string S72 { get; set; } = "";
        public bool S72Different { get; set; }
        public string S8 { get; set; } = "";
        public bool S8Different { get; set; }
        /// <summary>
        /// TransactTime and QueryTime are held as text and carry difference flags like the money
        /// figures; their format is whatever the caller writes.
        /// </summary>
        public string TransactTime { get; set; } = "";
        public bool TransactTimeDifferent { get; set; }
        /// <summary>
        /// CurrMarginBaseOB and ExcessEquityBaseOB are separate from CurrMargin and ExcessEquity:
        /// the constructor sets only the latter, so these stay "" until set.
        /// </summary>
        public string CurrMarginBaseOB { get; set; } = "";
        public bool CurrMarginBaseOBDifferent { get; set; }
        public string ExcessEquityBaseOB { get; set; } = "";
        public bool ExcessEquityBaseOBDifferent { get; set; }
        public string QueryTime { get; set; } = "";
        public bool QueryTimeDifferent { get; set; }
    }
}
