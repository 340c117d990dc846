/*
 * Applies batches of account data from the trading API to the shared collections held in Common.
 * MarginManager_Jalrelor matches each incoming ADIMargin to a MarginData record by broker, account
 * and both currencies, creating the record when none is found. It turns the raw long amounts into
 * display strings and overlays per-account figures kept in Common dictionaries, then sets the
 * multi-currency button state and posts messages. PositionManager_Jalrelor and
 * ExerciseManager_Jalrelor bring one account's positions and exercise records in line with a fresh
 * list. The report methods add report data to the shared report lists and queue a filter update on
 * every UserControl2 through the WPF dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I4Framework;
using TCTradeWrapperAPILib;
using System.Threading.Tasks;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace Order
{
    public partial class ToggleButtons : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Runs in two passes over shared state: first it fills one MarginData per input item, then
        /// it recomputes multi-currency visibility across all of Common.marginData. itemCount only
        /// steers messaging. Any value &gt;= 0 sends a per-account update for each item and a final
        /// reload message. -200 skips the per-item messages and asks for the query-fail window with
        /// argument 4. Any other negative value sends nothing. hasBaseCurrency decides which newly
        /// created records are added to Common.marginData.
        /// </summary>
        private void MarginManager_Jalrelor(List<ADIMargin> list_margin, int itemCount, bool hasBaseCurrency, ToggleButtons cz)
        {
            // This outer catch only covers the visibility pass and the final messages. Each input
            // item has its own try below, so a failure on one item is logged and the loop moves on
            // to the next.
            try
            {
                // An empty list_margin skips straight to the visibility pass, which still runs
                // over the existing records and still sends the closing message.
                foreach (ADIMargin data in list_margin)
                {
                    try
                    {
                        MarginData md = null;

                        // Linear search by broker, account, client currency and system currency,
                        // and the first match wins. Only Common.marginData is searched, not
                        // dict_marginData.
                        foreach (MarginData mdAll in Common.marginData)
                        {
                            if (mdAll.BrokerID == data.BrokerID &&
                                mdAll.Account == data.Account &&
                                mdAll.CurrencyToClient == data.CurrencyToClient &&
                                mdAll.CurrencyToSystem == data.CurrencyToSystem)
                            {
                                md = mdAll;
                                break;
                            }
                        }

                        // A new record gets its identifiers from the input item and starts with
                        // every other text field empty. Fields that a given pass does not write
                        // keep these start values.
                        if (md == null)
                        {
                            md = new MarginData(data.AccountName, data.LoginID, data.BrokerID, data.Account, "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "", "");
                            md.CurrencyToClient = data.CurrencyToClient;

                            try
                            {
                                // With hasBaseCurrency true, a new record in a non-base client
                                // currency is not added to Common.marginData. It is still filled
                                // and stored in dict_marginData below. Because the search above
                                // only looks in Common.marginData, such a record is never found
                                // again, so each pass builds a new object and replaces the
                                // dictionary entry.
                                if (!hasBaseCurrency ||
                                    md.CurrencyToClient == Common.BaseCurrencyString)
                                {
                                    Common.marginData.Add(md);//顯示帳號結算資訊 & MarginReport
                                }
                            }
                            catch (Exception er)
                            {
                                Func.SystemLogger(Define.LogStatus.ERR, cz, "(" + Thread.CurrentThread.ManagedThreadId
                                    + ") " + er.Message + Environment.NewLine + er.StackTrace);
                            }
                        }

                        // The key is broker, account, client currency and system currency joined
                        // by "-". For example, broker "B1", account "A9", client "USD" and system
                        // "TWD" give "B1-A9-USD-TWD". A later item with the same four values
                        // overwrites the entry.
                        Common.dict_marginData[data.BrokerID + "-" + data.Account + "-" + data.CurrencyToClient + "-" + data.CurrencyToSystem] = md;

                        #region Margin

                        // Amounts arrive as longs scaled by 1,000,000, and long.MinValue marks a
                        // value the source did not supply. Each field written from these below
                        // shows "-" for that marker and otherwise shows the value divided by
                        // 1,000,000.
                        long BeginningBalance = data.BeginningBalance;
                        long PreCredit = data.PreCredit;//前日信用額度
                        long PreMortgage = data.PreMortgage;//前日質押
                        long Mortgage = data.Mortgage;//當日質押
                        long Deposit = data.Deposit;
                        long Withdraw = data.Withdraw;
                        long EndingBalance = data.EndingBalance;
                        long GrossPL = data.GrossPL;//平倉損益
                        long GrossPL_Option = 0;
                        // Values read through GetItemData go through long.TryParse. When parsing
                        // fails, the out value is 0, so a missing item shows as zero rather than
                        // "-". A successfully parsed long.MinValue text would still map to "-".
                        long.TryParse(data.GetItemData("GrossOptionPL"), out GrossPL_Option);
                        long Commission = 0;
                        long.TryParse(data.GetItemData("Commissions"), out Commission);
                        long CurrMargin = data.CurrMargin;//持倉保證金
                        long FrozenMargin = data.FrozenMargin;//凍結保證金
                        long FrozenCommission = data.FrozenCommission;//凍結手續費                              
                        long OptionPremium = data.OptionPremium;//選擇權權利金
                        long FrozenCash = data.FrozenCash;//凍結金
                        long Credit = data.Credit;//信用額度
                        long ExcessEquity = data.ExcessEquity;//當日權益

                        long ReserveBalance = data.ReserveBalance;//保留保證金
                        long WithdrawQuota = data.WithdrawQuota;//可出金餘額

                        long PreMargin = data.PreMargin;
                        long CashIn = data.CashIn;
                        long DeliveryMargin = data.DeliveryMargin;

                        // OTEnPL is read here but forced to 0 whenever GrossPL was supplied. In
                        // that case it can be replaced further down by the per-account value in
                        // m_dict_AccOTEnPL.
                        long OTEnPL = 0;//選擇權未沖銷部位損益
                        long.TryParse(data.GetItemData("OTEnPL"), out OTEnPL);
                        if (GrossPL != long.MinValue)
                            OTEnPL = 0;

                        // The fields in this block are only refreshed when OrderManager_Jalrelor
                        // is "1". Otherwise they keep whatever an earlier pass stored, or their
                        // empty start values.
                        if (cz.OrderManager_Jalrelor == "1")//統一版本
                        {
                            // Worked example: a NetPL of 12345678901 becomes 12345.678901m, and
                            // "N" formats it with the current culture's group separator and
                            // decimal digits. Under an en-US culture that gives "12,345.68".
                            long networkfee = data.NetPL;
                            md.NetPL = networkfee == long.MinValue ? "-" : ((decimal)networkfee / new decimal(1000000)).ToString("N");
                            //交易所結算費
                            long exchClearnetFee = data.ExchangeClearinigFee;
                            md.ExchangeClearinigFee = exchClearnetFee == long.MinValue ? "-" : ((decimal)exchClearnetFee / new decimal(1000000)).ToString("N");
                            //trandeTime
                            string transactTime;
                            try
                            {
                                // TransactTime is read as an HHMMSS integer, and each pair of
                                // digits is taken with division and modulo 100. For example, 93015
                                // gives hours 9, minutes 30 and seconds 15, shown as "09:30:15".
                                // If formatting throws, the field is set to an empty string.
                                transactTime = string.Format("{0:00}:{1:00}:{2:00}", (data.TransactTime / 10000) % 100, (data.TransactTime / 100) % 100, data.TransactTime % 100);
                            }
                            catch (Exception)
                            {
                                transactTime = "";
                            }
                            md.TransactTime = transactTime;
                            // LoginID is copied only in this branch. For records created earlier,
                            // it otherwise stays as passed to the constructor.
                            md.LoginID = data.LoginID;
                            //tradeDate
                            long transactDate = data.TransactDate;
                            md.TransactDate = transactDate == long.MinValue ? "-" : ((decimal)transactDate / new decimal(1000000)).ToString("N");
                            //CashActivity
                            long cash = data.CashActivity;
                            md.CashActivity = cash == long.MinValue ? "-" : ((decimal)cash / new decimal(1000000)).ToString("N");
                            //OptionNetMarketValue
                            long marketValue = data.OptionNetMarketValue;
                            md.OptionNetMarketValue = marketValue == long.MinValue ? "-" : ((decimal)marketValue / new decimal(1000000)).ToString("N");
                            //InitialMarginRequirement
                            long initialMarg = data.InitialMarginRequirement;
                            md.InitialMarginRequirement = initialMarg == long.MinValue ? "-" : ((decimal)initialMarg / new decimal(1000000)).ToString("N");
                            //PreDeposit
                            long preDeposit = data.PreDeposit;
                            md.PreDeposit = preDeposit == long.MinValue ? "-" : ((decimal)preDeposit / new decimal(1000000)).ToString("N");
                            //ExchngMrg
                            long exchngMarg = data.ExchangeMargin;
                            md.ExchangeMargin = exchngMarg == long.MinValue ? "-" : ((decimal)exchngMarg / new decimal(1000000)).ToString("N");
                            //ExrcIncm
                            long exrcIncm = data.ExerciseIncome;
                            md.ExerciseIncome = exrcIncm == long.MinValue ? "-" : ((decimal)exrcIncm / new decimal(1000000)).ToString("N");
                            //MrgnDfct
                            long margeDefc = data.MarginDeficit;
                            md.MarginDeficit = margeDefc == long.MinValue ? "-" : ((decimal)margeDefc / new decimal(1000000)).ToString("N");
                            //brkgTieAmntChrg
                            long BrokerageFee = data.BrokerageFee;
                            md.BrokerageFee = BrokerageFee == long.MinValue ? "-" : ((decimal)BrokerageFee / new decimal(1000000)).ToString("N");
                            //AccntVulnMkt
                            long acctAssetValue = data.AccountValueAtMarket;
                            md.AccountValueAtMarket = acctAssetValue == long.MinValue ? "-" : ((decimal)acctAssetValue / new decimal(1000000)).ToString("N");
                            //ExchngDlvryMrg
                            long exchangeDMG = data.ExchangeDeliveryMargin;
                            md.ExchangeDeliveryMargin = exchangeDMG == long.MinValue ? "-" : ((decimal)exchangeDMG / new decimal(1000000)).ToString("N");
                            //cyXchgRt
                            long cyXchgRt = data.CurrencyConversionRate;
                            md.CurrencyConversionRate = cyXchgRt == long.MinValue ? "-" : ((decimal)cyXchgRt / new decimal(1000000)).ToString("N");
                            //_IncmBlnc
                            long _income = data.IncomeBalance;
                            md.IncomeBalance = _income == long.MinValue ? "-" : ((decimal)_income / new decimal(1000000)).ToString("N");
                            //intr
                            long intr = data.Interest;
                            md.Interest = intr == long.MinValue ? "-" : ((decimal)intr / new decimal(1000000)).ToString("N");
                            //intrBase
                            long intrBase = data.InterestBase;
                            md.InterestBase = intrBase == long.MinValue ? "-" : ((decimal)intrBase / new decimal(1000000)).ToString("N");
                            //xchgRt
                            long xchgRt = data.ConvertedAccountValueAtMkt;
                            md.ConvertedAccountValueAtMkt = xchgRt == long.MinValue ? "-" : ((decimal)xchgRt / new decimal(1000000)).ToString("N");
                            //LongOptnPL
                            long LongOptnPL = 0;
                            long.TryParse(data.GetItemData("UPLForOptions"), out LongOptnPL);
                            // This field uses the parameterless ToString, unlike the "N" format
                            // used elsewhere, so it shows no group separators and no fixed number
                            // of decimals. For example, 1500000 gives "1.5" rather than "1.50".
                            md.UPLForOptions = LongOptnPL == long.MinValue ? "-" : ((decimal)LongOptnPL / new decimal(1000000)).ToString();
                            //LongOptnNetMrktVal
                            long LongOptnNetMrktVal = 0;
                            long.TryParse(data.GetItemData("LongOptionNetMarketValue"), out LongOptnNetMrktVal);
                            md.LongOptionNetMarketValue = LongOptnNetMrktVal == long.MinValue ? "-" : ((decimal)LongOptnNetMrktVal / new decimal(1000000)).ToString("N");
                            //ShrOptnNetMrktVal
                            long ShrOptnNetMrktVal = 0;
                            long.TryParse(data.GetItemData("ShortOptionNetMarketValue"), out ShrOptnNetMrktVal);
                            md.ShortOptionNetMarketValue = ShrOptnNetMrktVal == long.MinValue ? "-" : ((decimal)ShrOptnNetMrktVal / new decimal(1000000)).ToString("N");
                            //MrgnxcssAmnt
                            long MarginExcess = 0;
                            long.TryParse(data.GetItemData("MarginExcess"), out MarginExcess);
                            md.MarginExcess = MarginExcess == long.MinValue ? "-" : ((decimal)MarginExcess / new decimal(1000000)).ToString("N");
                            //AdjstedCrdt  調整後權益數值
                            long AdjustedEquity = 0;
                            long.TryParse(data.GetItemData("AdjustedEquity"), out AdjustedEquity);
                            md.AdjustedEquity = AdjustedEquity == long.MinValue ? "-" : ((decimal)AdjustedEquity / new decimal(1000000)).ToString("N");
                            //XchgRt
                            long ExchangeRate = 0;
                            long.TryParse(data.GetItemData("ExchangeRate"), out ExchangeRate);
                            md.ExchangeRate = ExchangeRate == long.MinValue ? "-" : ((decimal)ExchangeRate / new decimal(1000000)).ToString("N");
                            //DTrdMrg
                            long daytradeMargin = 0;
                            long.TryParse(data.GetItemData("_DayTradeMargin"), out daytradeMargin);
                            md.DayTradeMargin = daytradeMargin == long.MinValue ? "-" : ((decimal)daytradeMargin / new decimal(1000000)).ToString("N");
                            //eftxMargin
                            long eftxMargin = 0;
                            long.TryParse(data.GetItemData("EFTXMargin"), out eftxMargin);
                            md.EFTXMargin = eftxMargin == long.MinValue ? "-" : ((decimal)eftxMargin / new decimal(1000000)).ToString("N");
                            //WthldPrm
                            long wthldPrm = 0;
                            long.TryParse(data.GetItemData("WithholdPremiun"), out wthldPrm);
                            md.WithholdPremiun = wthldPrm == long.MinValue ? "-" : ((decimal)wthldPrm / new decimal(1000000)).ToString("N");
                            //OB
                            long ob = 0;
                            long.TryParse(data.GetItemData("OB"), out ob);
                            md.OB = ob == long.MinValue ? "-" : ((decimal)ob / new decimal(1000000)).ToString("N");
                            //PreTotalEquity
                            long preTotEquity = 0;
                            long.TryParse(data.GetItemData("PreTotalEquity"), out preTotEquity);
                            md.PreTotalEquity = preTotEquity == long.MinValue ? "-" : ((decimal)preTotEquity / new decimal(1000000)).ToString("N");
                            //ToatlRiskInterests_Night
                            long ToatlRiskInterests_Night = 0;
                            long.TryParse(data.GetItemData("ToatlRiskInterests_Night"), out ToatlRiskInterests_Night);
                            md.ToatlRiskInterests_Night = ToatlRiskInterests_Night == long.MinValue ? "-" : ((decimal)ToatlRiskInterests_Night / new decimal(1000000)).ToString("N");
                            //OpenFutureEquity_Night
                            long OpenFutureEquity_Night = 0;
                            long.TryParse(data.GetItemData("OpenFutureEquity_Night"), out OpenFutureEquity_Night);
                            md.OpenFutureEquity_Night = OpenFutureEquity_Night == long.MinValue ? "-" : ((decimal)OpenFutureEquity_Night / new decimal(1000000)).ToString("N");
                            //RiskInterests_Night
                            long RiskInterests_Night = 0;
                            long.TryParse(data.GetItemData("RiskInterests_Night"), out RiskInterests_Night);
                            md.RiskInterests_Night = RiskInterests_Night == long.MinValue ? "-" : ((decimal)RiskInterests_Night / new decimal(1000000)).ToString("N");
                        }

                        // These fields are written on every pass, whatever the value of
                        // OrderManager_Jalrelor. TotalEquity comes from a typed property and so
                        // can carry the long.MinValue marker. The fund-mortgage and precious-metal
                        // values come from GetItemData and default to 0.
                        long TotalEquity = data.TotalEquity;//動態權益
                        long PreFundMortgageIn = 0;//可抵充保證金，昨日
                        long.TryParse(data.GetItemData("PreFundMortgageIn"), out PreFundMortgageIn);
                        long PreFundMortgageOut = 0;//已抵充保證金，昨日
                        long.TryParse(data.GetItemData("PreFundMortgageOut"), out PreFundMortgageOut);
                        long FundMortgageIn = 0;//可抵充保證金，今日
                        long.TryParse(data.GetItemData("FundMortgageIn"), out FundMortgageIn);
                        long FundMortgageOut = 0;//已抵充保證金，今日
                        long.TryParse(data.GetItemData("FundMortgageOut"), out FundMortgageOut);
                        long FundMortgageAvailable = 0;//可抵充保證金餘額，今日
                        long.TryParse(data.GetItemData("FundMortgageAvailable"), out FundMortgageAvailable);
                        long MortgageableFund = 0;
                        long.TryParse(data.GetItemData("MortgageableFund"), out MortgageableFund);

                        long SpecProductMargin = 0;//貴金屬-持倉保證金 
                        long.TryParse(data.GetItemData("SpecProductMargin"), out SpecProductMargin);
                        long SpecProductFrozenMargin = 0;//貴金屬凍結保證金
                        long.TryParse(data.GetItemData("SpecProductFrozenMargin"), out SpecProductFrozenMargin);
                        long SpecProductCommission = 0;//貴金屬手續費
                        long.TryParse(data.GetItemData("SpecProductCommission"), out SpecProductCommission);
                        long SpecProductFrozenCommission = 0;//貴金屬冷凍手續費
                        long.TryParse(data.GetItemData("SpecProductFrozenCommission"), out SpecProductFrozenCommission);
                        long SpecProductPositionProfit = 0;//貴金屬-持倉盈虧  
                        long.TryParse(data.GetItemData("SpecProductPositionProfit"), out SpecProductPositionProfit);
                        long SpecProductCloseProfit = 0;//貴金屬-平倉盈虧
                        long.TryParse(data.GetItemData("SpecProductCloseProfit"), out SpecProductCloseProfit);
                        long SpecProductPositionProfitByAlg = 0;//貴金屬-盯市持倉盈虧按昨結算價)      
                        long.TryParse(data.GetItemData("SpecProductPositionProfitByAlg"), out SpecProductPositionProfitByAlg);
                        long SpecProductExchangeMargin = 0;//貴金屬-交易所保證金
                        long.TryParse(data.GetItemData("SpecProductExchangeMargin"), out SpecProductExchangeMargin);

                        string CurrencyToClient = data.CurrencyToClient;
                        string CurrencyToSystem = data.CurrencyToSystem;
                        // For a record found by the search these already match the lookup keys.
                        // For a new record this is what sets CurrencyToSystem, since the
                        // constructor call above does not receive it.
                        md.CurrencyToClient = CurrencyToClient;
                        md.CurrencyToSystem = CurrencyToSystem;

                        md.BeginningBalance = BeginningBalance == long.MinValue ? "-" : ((decimal)BeginningBalance / new decimal(1000000)).ToString("N");
                        md.PreCredit = PreCredit == long.MinValue ? "-" : ((decimal)PreCredit / new decimal(1000000)).ToString("N");
                        md.PreMortgage = PreMortgage == long.MinValue ? "-" : ((decimal)PreMortgage / new decimal(1000000)).ToString("N");
                        md.Mortgage = Mortgage == long.MinValue ? "-" : ((decimal)Mortgage / new decimal(1000000)).ToString("N");
                        md.Deposit = Deposit == long.MinValue ? "-" : ((decimal)Deposit / new decimal(1000000)).ToString("N");
                        md.Withdraw = Withdraw == long.MinValue ? "-" : ((decimal)Withdraw / new decimal(1000000)).ToString("N");
                        md.EndingBalance = EndingBalance == long.MinValue ? "-" : ((decimal)EndingBalance / new decimal(1000000)).ToString("N");
                        md.GrossPL = GrossPL == long.MinValue ? "-" : ((decimal)GrossPL / new decimal(1000000)).ToString("N");
                        md.GrossOptionPL = GrossPL_Option == long.MinValue ? "-" : ((decimal)GrossPL_Option / new decimal(1000000)).ToString("N");
                        md.Commission = Commission == long.MinValue ? "-" : ((decimal)Commission / new decimal(1000000)).ToString("N");
                        md.CurrMargin = CurrMargin == long.MinValue ? "-" : ((decimal)CurrMargin / new decimal(1000000)).ToString("N");
                        md.FrozenMargin = FrozenMargin == long.MinValue ? "-" : ((decimal)FrozenMargin / new decimal(1000000)).ToString("N");
                        md.FrozenCommission = FrozenCommission == long.MinValue ? "-" : ((decimal)FrozenCommission / new decimal(1000000)).ToString("N");
                        md.OptionPremium = OptionPremium == long.MinValue ? "-" : ((decimal)OptionPremium / new decimal(1000000)).ToString("N");
                        md.FrozenCash = FrozenCash == long.MinValue ? "-" : ((decimal)FrozenCash / new decimal(1000000)).ToString("N");
                        md.Credit = Credit == long.MinValue ? "-" : ((decimal)Credit / new decimal(1000000)).ToString("N");
                        md.ReserveBalance = ReserveBalance == long.MinValue ? "-" : ((decimal)ReserveBalance / new decimal(1000000)).ToString("N");
                        md.WithdrawQuota = WithdrawQuota == long.MinValue ? "-" : ((decimal)WithdrawQuota / new decimal(1000000)).ToString("N");

                        md.PreMargin = PreMargin == long.MinValue ? "-" : ((decimal)PreMargin / new decimal(1000000)).ToString("N");
                        md.CashIn = CashIn == long.MinValue ? "-" : ((decimal)CashIn / new decimal(1000000)).ToString("N");
                        md.OTEnPL = OTEnPL == long.MinValue ? "-" : ((decimal)OTEnPL / new decimal(1000000)).ToString("N");
                        md.DeliveryMargin = DeliveryMargin == long.MinValue ? "-" : ((decimal)DeliveryMargin / new decimal(1000000)).ToString("N");

                        // The daily equity and dynamic equity are stored in the *_Query fields,
                        // not in fields named after their source properties.
                        md.ExcessEquity_Query = ExcessEquity == long.MinValue ? "-" : ((decimal)ExcessEquity / new decimal(1000000)).ToString("N");
                        md.Dynamic_Query = TotalEquity == long.MinValue ? "-" : ((decimal)TotalEquity / new decimal(1000000)).ToString("N");

                        // These conversions have no "-" branch. A missing or unparsable item shows
                        // as a formatted zero.
                        md.PreFundMortgageIn = ((decimal)PreFundMortgageIn / new decimal(1000000)).ToString("N");
                        md.PreFundMortgageOut = ((decimal)PreFundMortgageOut / new decimal(1000000)).ToString("N");
                        md.FundMortgageIn = ((decimal)FundMortgageIn / new decimal(1000000)).ToString("N");
                        md.FundMortgageOut = ((decimal)FundMortgageOut / new decimal(1000000)).ToString("N");
                        md.FundMortgageAvailable = ((decimal)FundMortgageAvailable / new decimal(1000000)).ToString("N");
                        md.MortgageableFund = ((decimal)MortgageableFund / new decimal(1000000)).ToString("N");

                        md.SpecProductMargin = ((decimal)SpecProductMargin / new decimal(1000000)).ToString("N");
                        md.SpecProductFrozenMargin = ((decimal)SpecProductFrozenMargin / new decimal(1000000)).ToString("N");
                        md.SpecProductCommission = ((decimal)SpecProductCommission / new decimal(1000000)).ToString("N");
                        md.SpecProductFrozenCommission = ((decimal)SpecProductFrozenCommission / new decimal(1000000)).ToString("N");
                        md.SpecProductPositionProfit = ((decimal)SpecProductPositionProfit / new decimal(1000000)).ToString("N");
                        md.SpecProductCloseProfit = ((decimal)SpecProductCloseProfit / new decimal(1000000)).ToString("N");
                        md.SpecProductPositionProfitByAlg = ((decimal)SpecProductPositionProfitByAlg / new decimal(1000000)).ToString("N");
                        md.SpecProductExchangeMargin = ((decimal)SpecProductExchangeMargin / new decimal(1000000)).ToString("N");

                        // The overlay dictionaries below are keyed by broker, account and system
                        // currency only, for example "B1-A9-TWD". Records that differ only in
                        // client currency therefore receive the same overlaid figure. The OTEnPL
                        // overlay applies only when GrossPL was supplied, the same case in which
                        // the parsed OTEnPL was zeroed.
                        if (GrossPL != long.MinValue)
                        {
                            if (Common.m_dict_AccOTEnPL.ContainsKey(md.BrokerID + "-" + md.Account + "-" + md.CurrencyToSystem))
                            {
                                decimal aa = Common.m_dict_AccOTEnPL[md.BrokerID + "-" + md.Account + "-" + md.CurrencyToSystem];
                                md.OTEnPL = aa.ToString("N");
                            }
                        }

                        // OpenTradeEquity and OpenTradeEquityFuture change only when their key
                        // exists. Otherwise they keep the value from an earlier pass, or their
                        // start value for a new record.
                        if (Common.m_dict_AccPL.ContainsKey(md.BrokerID + "-" + md.Account + "-" + md.CurrencyToSystem))
                        {
                            decimal aa = Common.m_dict_AccPL[md.BrokerID + "-" + md.Account + "-" + md.CurrencyToSystem];
                            md.OpenTradeEquity = aa.ToString("N");
                        }

                        if (Common.m_dict_AccPLFuture.ContainsKey(md.BrokerID + "-" + md.Account + "-" + md.CurrencyToSystem))
                        {
                            decimal aa = Common.m_dict_AccPLFuture[md.BrokerID + "-" + md.Account + "-" + md.CurrencyToSystem];
                            md.OpenTradeEquityFuture = aa.ToString("N");
                        }

                        // Unlike the two fields above, MVO and MVS are written on every pass and
                        // fall back to 0 when the account has no entry.
                        decimal mvo = 0m;
                        if (Common.m_dict_AccMVO.ContainsKey(md.BrokerID + "-" + md.Account + "-" + md.CurrencyToSystem))
                            mvo = Common.m_dict_AccMVO[md.BrokerID + "-" + md.Account + "-" + md.CurrencyToSystem];
                        md.MVO = mvo.ToString("N");

                        decimal mvs = 0m;
                        if (Common.m_dict_AccMVS.ContainsKey(md.BrokerID + "-" + md.Account + "-" + md.CurrencyToSystem))
                            mvs = Common.m_dict_AccMVS[md.BrokerID + "-" + md.Account + "-" + md.CurrencyToSystem];
                        md.MVS = mvs.ToString("N");
                        #endregion


                        // The payload names the account and client currency, for example
                        // "B1-A9-USD", but not the system currency.
                        if (itemCount >= 0)
                            Func.SendMessage(cz, Define.MessageType.Order, data.BrokerID + "-" + data.Account + "-" + data.CurrencyToClient, "OrderManager_AccountMarginUpdate");
                    }
                    catch (Exception er)
                    {
                        Func.SystemLogger(Define.LogStatus.ERR, cz, "(" + Thread.CurrentThread.ManagedThreadId
                            + ") " + er.Message + Environment.NewLine + er.StackTrace);
                    }
                }

                //顯示多幣別按鈕
                foreach (MarginData md in Common.marginData)
                {
                    // Only records listed in Common.marginData are visited. A base-currency record
                    // becomes Visible when dict_marginData holds any key for the same broker and
                    // account under another client currency. For example, with base "TWD", the key
                    // "B1-A9-USD-TWD" makes record B1/A9/TWD Visible, while "B1-A9-TWD-TWD" alone
                    // does not. Keys are copied with ToList before the scan.
                    if (md.CurrencyToClient == Common.BaseCurrencyString)
                    {
                        //若是BaseCurrency 是顯示 Visible
                        foreach (string key in Common.dict_marginData.Keys.ToList())
                        {
                            // The key must begin with this record's Broker-Account followed by a
                            // separator, and its client currency slot must not be the base
                            // currency. A record that already shows Visible is never reset to
                            // Collapsed by this branch.
                            if (key.StartsWith(md.BrokerID + "-" + md.Account + "-") && key.StartsWith(md.BrokerID + "-" + md.Account + "-" + Common.BaseCurrencyString + "-") == false)
                            {
                                md.MultipleCurrencyVisibility = Visibility.Visible;
                                break;
                            }
                        }
                    }
                    else
                    {
                        //若不是 則關閉  
                        md.MultipleCurrencyVisibility = Visibility.Collapsed;
                    }
                }

                // The closing message is sent once per call, after every item and the visibility
                // pass have run. Its value is decided only by itemCount, not by whether any item
                // failed.
                if (itemCount >= 0)
                    Func.SendMessage(cz, Define.MessageType.Order, null, "OrderManager_MarginReloadOK");
                else if (itemCount == -200)//調用銀行轉帳權限OK
                    Func.SendMessage(cz, Define.MessageType.Order, 4, "OrderManager_ShowQueryMarginFailMsgWindow");
            }
            catch (Exception er)
            {
                Func.SystemLogger(Define.LogStatus.ERR, cz, "(" + Thread.CurrentThread.ManagedThreadId
                    + ") " + er.Message + Environment.NewLine + er.StackTrace);
            }
        }

        /// <summary>
        /// Reconciles one account, given as "Broker-Account" in AccMask, against the symbols it
        /// still holds. Any stored position for that account whose symbol is not in list_symbol has
        /// its quantities zeroed, its market value recalculated, and is then removed. Positions of
        /// other accounts and positions whose symbol is listed are left untouched. An empty
        /// list_symbol removes every position of the account.
        /// </summary>
        private void PositionManager_Jalrelor(List<string> list_symbol, string AccMask, ToggleButtons cz)
        {
            try
            {
                // The loop walks a ToList copy, so removing from Common.positionDatas inside the
                // loop does not disturb the enumeration. The copy itself is taken outside the lock
                // that guards Remove.
                foreach (PositionData data in Common.positionDatas.ToList())
                {
                    if (data.BrokerID + "-" + data.Account == AccMask)
                    {
                        if (list_symbol.Contains(data.Symbol) == false)
                        {
                            // The zeroing and CalcMarketValue run before removal, so anything
                            // still holding this PositionData object sees zero quantities.
                            data.Qty = 0;
                            data.SumLongQty = 0;
                            data.SumShortQty = 0;
                            data.CalcMarketValue();
                            lock (Common.positionDatas)
                            {
                                Common.positionDatas.Remove(data);
                            }

                            // A message is sent for each removed position that has IsFilter set,
                            // so one call can post it several times or not at all.
                            if (data.IsFilter)
                            {
                                Func.SendMessage(cz, Define.MessageType.Order, null, "OrderManager_FilterPositionSymbol");
                            }
                        }
                    }
                }
            }
            catch (Exception er)
            {
                Func.SystemLogger(Define.LogStatus.ERR, cz, "(" + Thread.CurrentThread.ManagedThreadId
                    + ") " + er.Message + Environment.NewLine + er.StackTrace);
            }
        }

        /// <summary>
        /// Replaces one account's exercise records. All entries in Common.exerciseDatas whose
        /// broker and account join to AccMask are removed first, then each incoming item is passed
        /// to SendMessageToExerciseStatus in list order.
        /// </summary>
        private void ExerciseManager_Jalrelor(List<ExerciseData> list_edata, string AccMask, ToggleButtons cz)
        {
            try
            {
                // The removal has its own try, so a failure while clearing old records is logged
                // and the new items are still sent.
                try
                {
                    // Cast<ExerciseData> throws if any element is of another type, and that
                    // exception is caught by the try above. ToList takes a copy, so entries can be
                    // removed during the loop.
                    foreach (var x in Common.exerciseDatas.Cast<ExerciseData>().ToList())
                    {
                        if (x.BrokerID + "-" + x.Account == AccMask)
                            Common.exerciseDatas.Remove(x);
                    }
                }
                catch (Exception er)
                {
                    Func.SystemLogger(Define.LogStatus.ERR, cz, "(" + Thread.CurrentThread.ManagedThreadId
                        + ") " + er.Message + Environment.NewLine + er.StackTrace);
                }

                foreach (var x in list_edata)
                {
                    cz.SendMessageToExerciseStatus(x);
                }
            }
            catch (Exception er)
            {
                Func.SystemLogger(Define.LogStatus.ERR, cz, "(" + Thread.CurrentThread.ManagedThreadId
                    + ") " + er.Message + Environment.NewLine + er.StackTrace);
            }
        }

        /// <summary>
        /// Handles a snapshot of a report. Each UserControl2 in Common.list_uc2 gets a filter
        /// update, then the first element of Common.groupReportDatas that compares equal to
        /// reportData is removed.
        /// </summary>
        private void ReportManager_SnapshotReport(ReportData reportData, DispatcherPriority priority)
        {
            try
            {
                // Parallel.ForEach only queues the updates: each SetReportFilter call posts to the
                // dispatcher and returns at once. The removal below can therefore happen before
                // any SetFilter has actually run. If a call throws, Parallel.ForEach reports it as
                // an AggregateException, which the catch here logs.
                Parallel.ForEach<UserControl2>(Common.list_uc2, uc2 => SetReportFilter(uc2, reportData, priority));

                //移除Group裡面拿到Snapshot的先前資料
                if (Common.groupReportDatas.Contains(reportData))
                    Common.groupReportDatas.Remove(reportData);
            }
            catch (Exception er)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, "(" + Thread.CurrentThread.ManagedThreadId
                    + ") " + er.Message + Environment.NewLine + er.StackTrace);
            }
        }

        /// <summary>
        /// Puts new report data at the front of a shared list, so the newest entry is at index 0.
        /// reportType 0 adds to Common.list_all_report and queues a filter update on every
        /// UserControl2. reportType 1 only adds to Common.groupReportDatas, with no filter update.
        /// Any other value does nothing.
        /// </summary>
        private void ReportManager_Jalrelor(ReportData reportData, DispatcherPriority priority, int reportType)
        {
            try
            {
                if (reportType == 0)
                {
                    Common.list_all_report.Insert(0, reportData);
                    Parallel.ForEach<UserControl2>(Common.list_uc2, uc2 => SetReportFilter(uc2, reportData, priority));
                }
                else if (reportType == 1)
                    Common.groupReportDatas.Insert(0, reportData);
            }
            catch (Exception er)
            {
                Func.SystemLogger(Define.LogStatus.ERR, this, "(" + Thread.CurrentThread.ManagedThreadId
                    + ") " + er.Message + Environment.NewLine + er.StackTrace);
            }
        }

        /// <summary>
        /// Posts the SetFilter call to this control's dispatcher at the given priority and returns
        /// without waiting. Exceptions thrown inside the posted delegate are caught and logged on
        /// the dispatcher thread, so they do not reach the method that called SetReportFilter.
        /// </summary>
        private void SetReportFilter(UserControl2 uc2, ReportData reportData, DispatcherPriority priority)
        {
            Dispatcher.BeginInvoke(priority,
                new ThreadStart(delegate
                {
                    try
                    {
                        uc2.SetFilter(null, true, reportData);
                    }
                    catch (Exception er)
                    {
                        Func.SystemLogger(Define.LogStatus.ERR, this, "(" + Thread.CurrentThread.ManagedThreadId
                            + ") " + er.Message + Environment.NewLine + er.StackTrace);
                    }
                }));
        }
    }
}
