/*
 * Holds one account-currency funds row as display strings and derives two figures by parsing that
 * text back to decimals. Dynamic combines the parsed figures and formats the total with "N".
 * CalExcessEquity parses that total again and stores the available-funds result in ExcessEquity.
 * Both go through D, so the properties that default to "" (FutOpenTradeEquity, CashIn,
 * DeliveryMargin and others) count as 0 until set, and they must be set before CalExcessEquity is
 * called.
 */
using System.Globalization;

namespace BraroVan
{
    /// <summary>
    /// One account's funds row of AccountManager (one currency pair): the core's margin figures as
    /// "N"-formatted money, and the equity, P/L and risk values AccountManager works out from them.
    /// </summary>
    public class MarginData
    {
        /// <summary>
        /// Copies each argument to its property unchanged, with no parsing or checks; a null passed
        /// in stays null and later reads as 0 in D.
        /// </summary>
        public MarginData(string accountName, string loginID, string account, string brokerID,
            string beginningBalance, string preCredit, string preMortgage, string mortgage, string deposit,
            string withdraw, string endingBalance, string grossPL, string grossOptionPL, string openTradeEquity,
            string commission, string currMargin, string frozenMargin, string frozenCommission, string optionPremium,
            string frozenCash, string credit, string excessEquity, string reserveBalance)
        {
            AccountName = accountName;
            LoginID = loginID;
            Account = account;
            BrokerID = brokerID;
            BeginningBalance = beginningBalance;
            PreCredit = preCredit;
            PreMortgage = preMortgage;
            Mortgage = mortgage;
            Deposit = deposit;
            Withdraw = withdraw;
            EndingBalance = endingBalance;
            GrossPL = grossPL;
            GrossOptionPL = grossOptionPL;
            OpenTradeEquity = openTradeEquity;
            Commission = commission;
            CurrMargin = currMargin;
            FrozenMargin = frozenMargin;
            FrozenCommission = frozenCommission;
            OptionPremium = optionPremium;
            FrozenCash = frozenCash;
            Credit = credit;
            ExcessEquity = excessEquity;
            ReserveBalance = reserveBalance;
        }

        public string AccountName { get; set; }
        public string LoginID { get; set; }
        public string Account { get; set; }
        public string BrokerID { get; set; }
        public string BeginningBalance { get; set; }
        public string PreCredit { get; set; }
        public string PreMortgage { get; set; }
        public string Mortgage { get; set; }
        public string Deposit { get; set; }
        public string Withdraw { get; set; }
        public string EndingBalance { get; set; }
        public string GrossPL { get; set; }
        public string GrossOptionPL { get; set; }
        public string OpenTradeEquity { get; set; }
        /// <summary>
        /// Not a constructor argument: it stays "" and adds 0 to Dynamic until a caller sets it.
        /// </summary>
        public string FutOpenTradeEquity { get; set; } = "";
        public string FutureTodayPL { get; set; } = "";
        public string Commission { get; set; }
        public string CurrMargin { get; set; }
        public string FrozenMargin { get; set; }
        public string FrozenCommission { get; set; }
        public string OptionPremium { get; set; }
        public string FrozenCash { get; set; }
        public string Credit { get; set; }
        public string ExcessEquity { get; set; }
        public string ReserveBalance { get; set; }
        public string WithdrawQuota { get; set; } = "";
        public string PreMargin { get; set; } = "";
        public string DeliveryMargin { get; set; } = "";
        public string CashIn { get; set; } = "";
        public string CurrencyToClient { get; set; } = "";
        public string CurrencyToSystem { get; set; } = "";
        public string Risk { get; set; } = "";
        public string RefRisk { get; set; } = "";
        public string MarketValue { get; set; } = "";

        /// <summary>
        /// Dynamic equity: ending balance plus today's closed P/L, the futures' open P/L, option
        /// premium and cash in, less commission (an empty or "-" figure counts as 0).
        /// </summary>
        public string Dynamic
        {
            get
            {
                // Example: EndingBalance "1,000.00", GrossPL "50.00", FutOpenTradeEquity "-20.00",
                // OptionPremium and CashIn "", Commission "5.00" gives 1000 + 50 - 20 + 0 + 0 - 5
                // = "1,025.00" under an en-US culture; it is recomputed on every read.
                return (D(EndingBalance) + D(GrossPL) + D(FutOpenTradeEquity) + D(OptionPremium) + D(CashIn) - D(Commission)).ToString("N");
            }
        }

        /// <summary>Available funds: dynamic equity less margin, frozen margin, commission, cash and delivery margin, plus credit.</summary>
        public void CalExcessEquity()
        {
            // Works from Dynamic's rounded "N" text, so the result carries that rounding; e.g.
            // Dynamic "1,025.00", CurrMargin "300.00", Credit "100.00" and the rest empty give
            // 1025 - 300 + 100 = "825.00". ExcessEquity is stored, so it does not follow inputs
            // changed after this call.
            ExcessEquity = (D(Dynamic) - D(CurrMargin) - D(FrozenMargin) - D(FrozenCommission) - D(DeliveryMargin) - D(FrozenCash) + D(Credit)).ToString("N");
        }

        private static decimal D(string money)
        {
            decimal d;
            // NumberStyles.Number accepts a leading sign, group separators and a decimal point, so
            // text written by ToString("N") under the same culture parses back; null, "" or
            // anything that fails to parse gives 0 instead of throwing.
            return decimal.TryParse(money, NumberStyles.Number, CultureInfo.CurrentCulture, out d) ? d : 0;
        }
    }
}
