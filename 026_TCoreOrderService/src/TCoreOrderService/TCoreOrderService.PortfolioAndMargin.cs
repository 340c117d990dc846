/*
 * Turns trade-API callbacks and local caches into display-ready position, closed-position, margin
 * and portfolio data, and feeds results into _orderWorkSet as keyed work-set contexts. The
 * position tracker snapshot is read under a lock on a tracker item that is made once.
 * Closed-position details for one account mask are grouped per symbol, summed and averaged, then
 * each summary is stored and fed. Margin records are fetched by index up to a count given by the
 * callback, scaled from millionths into strings, and broadcast only after the whole batch is
 * built. PortfolioUpdate rebuilds _portfolios from an ini file and raises OnPortfolioUpdate, while
 * two static helpers split a '^'-joined spread symbol into legs and build product display names
 * from them.
 */
using CommonServiceLocator;
using I4Framework;
using static I4Framework.Define;
using Prism.Events;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Enum;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Order;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using TCoreAPI;
using System.Linq;
using TCTradeWrapperAPILib;

namespace TCoreOrderService
{
    public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
    {
        /// <summary>
        /// Fills the shared tracker item from the trade API and sends its full text as an
        /// UpdatePositionTrackerCommand under the fixed key "PositionTracker", so every snapshot
        /// goes to the same channel.
        /// </summary>
        public void TradeApi_OnPositionTracker()
        {
            // The tracker item is created on first use and reused by every later call; it is also
            // the lock object below.
            if (m_adiPosTracker == null)
            {
                m_adiPosTracker = GetPositionTrackerItem();
            }
            string posTrackerData = "";
            // The fill and the GetAllData read happen under one lock, so a concurrent call cannot
            // refill the item between them; the feed runs after the lock is released and uses only
            // the copied string.
            lock (m_adiPosTracker)
            {
                _tradeApi.GetPositionTracker(m_adiPosTracker);
                posTrackerData = m_adiPosTracker.GetSubKeys("GetAllData");
            }
            _orderWorkSet.Feed(new PositionCommandWorkSetContext()
            {
                Key = "PositionTracker",
                Value = new UpdatePositionTrackerCommand()
                {
                    posTrackerData = posTrackerData
                }
            });
        }

        #region 平倉彙總
        /// <summary>
        /// Rebuilds per-symbol closed-position summaries for one account mask ("BrokerID-Account")
        /// from the detail cache. Amounts are summed, long and short average prices are
        /// volume-weighted, and each summary is stored and fed to _orderWorkSet with only the final
        /// one marked IsLast. Any exception is logged, and summaries not yet fed are dropped.
        /// </summary>
        private void CreateClosedPositionSummary(string AccMask)
        {
            try
            {
                //目前作法為如 key=AccMask 取 value List <Puzzle.Predefine.Domains.Services.Order.ClosedPositionData>把資料填到List<Puzzle.Predefine.Domains.Services.Order.ClosedPositionData>

                ClosedPositionDataWorkSetDataContext p;
                List<ClosedPositionData> tmp;
                // Removes the cached list for this mask before rebuilding; the summaries built
                // below are handed to StoreClosedPositionData.
                _closedPositionDatas.TryRemove(AccMask, out tmp);
                List<Puzzle.Predefine.Domains.Services.Order.ClosedPositionData> dataList = new List<Puzzle.Predefine.Domains.Services.Order.ClosedPositionData>();
                Dictionary<string, long> LastVolume = new Dictionary<string, long>();    //EP1234需求，同一商品(DayOffset)平倉彙總均價等於最近期之平倉彙總均價(平倉總量>0)
                // LastPoints keeps, per summary, the decimal places of the last average-price
                // string seen, used later to round the averages. Keys of both dictionaries are
                // Account + BrokerID + Symbol joined with no separator.
                Dictionary<string, int> LastPoints = new Dictionary<string, int>();
                // The detail lists are read while holding the lock on the whole detail dictionary;
                // the storing and feeding loop further down runs outside the lock.
                lock (_closedPositionDatas_detail)
                {
                    if (_closedPositionDatas_detail.ContainsKey(AccMask))
                    {
                        foreach (ClosedPositionData pd in _closedPositionDatas_detail[AccMask])
                        {
                            ClosedPositionData summaryPd = null;
                            // Skips details whose own broker and account do not form the requested
                            // mask, even if they sit under that mask's key.
                            if (pd.BrokerID + "-" + pd.Account == AccMask)
                            {
                                // Linear search for an existing summary with the same mask and
                                // symbol, so all details of one symbol merge into one row and
                                // dataList keeps first-seen symbol order.
                                foreach (Puzzle.Predefine.Domains.Services.Order.ClosedPositionData pd_ in dataList)
                                {

                                    if (pd_.BrokerID + "-" + pd_.Account == AccMask && pd_.Symbol == pd.Symbol)
                                    {
                                        summaryPd = pd_;
                                        summaryPd.DetailList = summaryPd.DetailList.ToList();//EP1010 20180621 log中發現有因不同商品用同個DAYOFFSET ClosedPositionData產生Enum.Concurrent.ConcurrentBag到這邊.
                                        break;
                                    }
                                }
                                if (summaryPd == null)
                                { //EP1010 20180625 同個商品用同個DAYOFFSET ClosedPositionData產生Enum.Concurrent.ConcurrentBag到這.
                                    summaryPd = new Puzzle.Predefine.Domains.Services.Order.ClosedPositionData();
                                    summaryPd.Account = pd.Account;
                                    summaryPd.AccountName = pd.AccountName;
                                    summaryPd.BrokerID = pd.BrokerID;
                                    summaryPd.BrokerName = pd.BrokerName;
                                    summaryPd.Symbol = pd.Symbol;
                                    // Each new summary starts both counters at zero, so the
                                    // lookups in the averaging loop below always find its key.
                                    LastVolume[summaryPd.Account + summaryPd.BrokerID + summaryPd.Symbol] = 0;
                                    dataList.Add(summaryPd);
                                    LastPoints[summaryPd.Account + summaryPd.BrokerID + summaryPd.Symbol] = 0;
                                }
                                // The detail is kept in the summary's DetailList, then its amounts
                                // are added in; long.MinValue marks a missing amount and counts as
                                // zero, so the sentinel never enters a sum.
                                summaryPd.DetailList.Add(pd);
                                //***數值資料
                                decimal tmpDate = summaryPd.CloseProfitByDate == long.MinValue ? 0 : summaryPd.CloseProfitByDate;
                                decimal tmpPDate = pd.CloseProfitByDate == long.MinValue ? 0 : pd.CloseProfitByDate;
                                decimal tmpTrade = summaryPd.CloseProfitByTrade == long.MinValue ? 0 : summaryPd.CloseProfitByTrade;
                                decimal tmpPTrade = pd.CloseProfitByTrade == long.MinValue ? 0 : pd.CloseProfitByTrade;
                                // The display text is rebuilt from the running total with
                                // TCoreConvertToDisplay after every detail, so the text from the
                                // last detail is what remains.
                                summaryPd.CloseProfitByDate = tmpDate + tmpPDate;
                                summaryPd.CloseProfitByTrade = tmpTrade + tmpPTrade;
                                //EP1010 20180625 平倉彙總根據這邊做為加總計算顯示文字 才依照 Precision 顯示. 但是本來就有來源的源頭就給精度.
                                summaryPd.CloseProfitByDateString = TCoreConvertToDisplay(summaryPd.Symbol, summaryPd.CloseProfitByDate, -3);
                                summaryPd.CloseProfitByTradeString = TCoreConvertToDisplay(summaryPd.Symbol, summaryPd.CloseProfitByTrade, -3);

                                // Lot counts are added directly, with no sentinel check.
                                summaryPd.LongLots = summaryPd.LongLots + pd.LongLots;
                                summaryPd.ShortLots = summaryPd.ShortLots + pd.ShortLots;
                                decimal tmpFee = summaryPd.Fee == long.MinValue ? 0 : summaryPd.Fee;
                                decimal tmpPFee = pd.Fee == long.MinValue ? 0 : pd.Fee;
                                summaryPd.Fee = tmpFee + tmpPFee;
                                summaryPd.FeeString = TCoreConvertToDisplay(summaryPd.Symbol, summaryPd.Fee, -3);
                                decimal tmpTax = summaryPd.Tax == long.MinValue ? 0 : summaryPd.Tax;
                                decimal tmpPTax = pd.Tax == long.MinValue ? 0 : pd.Tax;
                                summaryPd.Tax = tmpTax + tmpPTax;
                                summaryPd.TaxString = TCoreConvertToDisplay(summaryPd.Symbol, summaryPd.Tax, -3);

                                //EP1234需求，同一商品(DayOffset)平倉彙總均價等於最近期之平倉彙總均價(平倉總量>0)
                                long tmpLongAvgPrice = pd.LongAvgPrice == long.MinValue ? 0 : pd.LongAvgPrice;
                                long tmpShortAvgPrice = pd.ShortAvgPrice == long.MinValue ? 0 : pd.ShortAvgPrice;
                                // CloseVolume goes into one running total per summary whatever the
                                // side, and that same total later divides both the long and the
                                // short sums.
                                long volume = pd.CloseVolume;
                                LastVolume[summaryPd.Account + summaryPd.BrokerID + summaryPd.Symbol] = volume + LastVolume[summaryPd.Account + summaryPd.BrokerID + summaryPd.Symbol];
                                // Only positive long prices count. The summary field accumulates
                                // price × volume, so after all details it holds the weighted
                                // numerator: prices 100 and 110 (in the stored 10^10 scale) with
                                // volumes 2 and 3 give 100×2 + 110×3 = 530.
                                if (tmpLongAvgPrice > 0)
                                {
                                    // Points counts the digits after the dot in the display
                                    // string: "123.45" gives 6 − 3 − 1 = 2.
                                    int Points = pd.LongAvgPriceString.Length - pd.LongAvgPriceString.IndexOf('.') - 1;  //EP925 多空都平倉
                                    LastPoints[summaryPd.Account + summaryPd.BrokerID + summaryPd.Symbol] = Points;
                                    long tmpSummaryLongAvgPrice = summaryPd.LongAvgPrice;
                                    // A summary field that is still zero or negative is treated as
                                    // empty, so the first positive detail overwrites it rather
                                    // than adding to it.
                                    if (tmpSummaryLongAvgPrice > 0)
                                    {
                                        summaryPd.LongAvgPrice = tmpLongAvgPrice * volume + tmpSummaryLongAvgPrice;
                                    }
                                    else
                                    {
                                        summaryPd.LongAvgPrice = tmpLongAvgPrice * volume;
                                    }
                                }
                                // Same accumulation for the short side; when one detail has both
                                // sides, the short string's decimal count overwrites the one taken
                                // from the long side.
                                if (tmpShortAvgPrice > 0)
                                {
                                    int Points = pd.ShortAvgPriceString.Length - pd.ShortAvgPriceString.IndexOf('.') - 1; //EP925 多空都平倉
                                    LastPoints[summaryPd.Account + summaryPd.BrokerID + summaryPd.Symbol] = Points;
                                    long tmpSummaryShortAvgPrice = summaryPd.ShortAvgPrice;
                                    if (tmpSummaryShortAvgPrice > 0)
                                    {
                                        summaryPd.ShortAvgPrice = tmpShortAvgPrice * volume + tmpSummaryShortAvgPrice;
                                    }
                                    else
                                    {
                                        summaryPd.ShortAvgPrice = tmpShortAvgPrice * volume;
                                    }
                                }
                            }
                        }
                    }
                }

                // Second pass: turns each accumulated sum into an average, formats it, stores the
                // summary and feeds it under its channel key.
                for (int i = 0; i < dataList.Count; i++)
                {
                    Puzzle.Predefine.Domains.Services.Order.ClosedPositionData css = dataList[i];
                    // tmpLongAvg reads ShortAvgPrice and tmpShortAvg reads LongAvgPrice; each is
                    // written back to the field it came from, so long and short results stay on
                    // their own sides. Dividing by 10^10 leaves the stored scale before dividing
                    // by volume.
                    decimal tmpLongAvg = (decimal)css.ShortAvgPrice / 10000000000m;
                    decimal tmpShortAvg = (decimal)css.LongAvgPrice / 10000000000m;
                    // A sum of zero or less means no detail had a positive long price, so the
                    // field gets the long.MinValue sentinel for "no value".
                    if (tmpShortAvg <= 0)
                    {
                        css.LongAvgPrice = long.MinValue;
                    }
                    else
                    {
                        long LastPointCNT_volume = LastVolume[css.Account + css.BrokerID + css.Symbol];
                        int LastPointCNT_points = LastPoints[css.Account + css.BrokerID + css.Symbol];
                        // Continuing the example, if those two details are the only ones: 530 / 5
                        // = 106. The result is rounded to LastPoints decimals, multiplied by 10^10
                        // and truncated back into the stored long scale.
                        tmpShortAvg = decimal.Round(tmpShortAvg / LastPointCNT_volume, LastPointCNT_points);
                        css.LongAvgPrice = (long)(tmpShortAvg * 10000000000m);
                    }

                    if (tmpLongAvg <= 0)
                    {
                        css.ShortAvgPrice = long.MinValue;
                    }
                    else
                    {
                        long LastPointCNT_volume = LastVolume[css.Account + css.BrokerID + css.Symbol];
                        int LastPointCNT_points = LastPoints[css.Account + css.BrokerID + css.Symbol];
                        tmpLongAvg = decimal.Round(tmpLongAvg / LastPointCNT_volume, LastPointCNT_points);
                        css.ShortAvgPrice = (long)(tmpLongAvg * 10000000000m);
                    }
                    // Averages use display mode -2, while the summed amounts above use -3.
                    css.LongAvgPriceString = TCoreConvertToDisplay(css.Symbol, css.LongAvgPrice, -2);
                    css.ShortAvgPriceString = TCoreConvertToDisplay(css.Symbol, css.ShortAvgPrice, -2);
                    bool IsLast = false;
                    // IsLast is true only for the final summary; with an empty dataList nothing is
                    // stored or fed.
                    if (i == dataList.Count - 1)
                    {
                        IsLast = true;
                    }
                    css.IsLast = IsLast;
                    // Each summary is stored before it is fed, and a new context object is made
                    // for each one.
                    StoreClosedPositionData(css, false);
                    p = new ClosedPositionDataWorkSetDataContext() { Key = css.ToChannelKey(), Value = css };
                    _orderWorkSet.Feed(p);
                }
            }
            catch (Exception ex)
            {
                // The error is only logged; it is not rethrown to the caller.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); //EP1253
            }
        }
        #endregion
        #region 投組資料
        #region 更新投組資料
        /// <summary>
        /// 更新投組資料
        /// </summary>
        private void PortfolioUpdate()
        {
            // Rebuilds _portfolios from an ini file under AppManagerPath and raises
            // OnPortfolioUpdate with the list; nothing happens while no accounts are loaded.
            // Errors are logged and leave _portfolios as far as it was rebuilt.
            try
            {
                // The reader lock guards only the count check and is released on both paths; the
                // _accounts lookups below run without it.
                _AccountLock.AcquireReaderLock(Timeout.Infinite);
                if (_accounts.Count == 0)
                {
                    _AccountLock.ReleaseReaderLock();
                    return;
                }
                _AccountLock.ReleaseReaderLock();
                string IniFile = string.Empty;
                IniFile = System.IO.Path.Combine(I4Framework.Prop.AppManagerPath, PORTFOLIO_FILE_NAME);
                // Falls back to the default file name; if neither file exists, _portfolios and
                // subscribers are left untouched.
                if (!System.IO.File.Exists(IniFile))
                {
                    IniFile = System.IO.Path.Combine(I4Framework.Prop.AppManagerPath, PORTFOLIO_DEFAULT_FILE_NAME);
                }
                if (System.IO.File.Exists(IniFile))
                {
                    string[] Sections = TCoreAPI.Util.ReadSections(IniFile);
                    // Because the list is cleared before the loop, a failure partway through
                    // leaves only the sections read so far.
                    _portfolios.Clear();
                    foreach (string s in Sections)
                    {
                        // The ALL section adds a default Portfolio; no description, accounts or
                        // symbols are read for it.
                        if (s == Portfolio.ALLSection)
                        {
                            _portfolios.Add(new Portfolio());
                        }
                        else
                        {
                            string Description = TCoreAPI.Util.ReadString(s, "Description", "", IniFile);
                            // Accounts are ';'-separated keys into _accounts. Unknown or empty
                            // entries are skipped, so a portfolio can end up with no accounts.
                            string[] Accounts = TCoreAPI.Util.ReadString(s, "Account", "", IniFile).Split(';');
                            List<TradingAccount> AccList = new List<TradingAccount>();
                            foreach (string acc in Accounts)
                            {
                                if (_accounts.ContainsKey(acc))
                                {
                                    AccList.Add(_accounts[acc]);
                                }
                            }
                            string[] tmpSymbols = TCoreAPI.Util.ReadString(s, "ProductSymbol", "", IniFile).Split(';');
                            List<string> sySymbols = new List<string>();
                            foreach (string sySymbol in tmpSymbols)
                            {
                                // Splitting an empty value yields one empty string, which this
                                // check drops, so a missing ProductSymbol key gives an empty
                                // symbol list.
                                if (!string.IsNullOrEmpty(sySymbol))
                                {
                                    sySymbols.Add(sySymbol);
                                }
                            }
                            Portfolio pf = new Portfolio(s, Description, AccList, sySymbols);
                            _portfolios.Add(pf);
                        }
                    }
                    // Subscribers receive the same list object that this service keeps.
                    if (OnPortfolioUpdate != null)
                    {
                        OnPortfolioUpdate(this._portfolios);
                    }
                }

            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
            }
        }
        #endregion

        #endregion

        //*****20150407 margin移轉至broker端處理
        private string ConvertMarginDataToString(string strVal)
        {
            // Turns a margin value stored in millionths into text. A string that fails to parse as
            // decimal, or that equals the long.MinValue sentinel, gives "-"; otherwise "12500000"
            // gives "12.5".
            string val = "-";
            decimal tmpVal;
            if (decimal.TryParse(strVal, out tmpVal))
            {
                if (tmpVal != long.MinValue)
                {
                    val = (tmpVal / 1000000m).ToString();
                }
            }
            return val;
        }

        /// <summary>
        /// Handles a margin callback. It fetches count records for accountMask from the trade API,
        /// converts each into a BalanceMargin of display strings, then feeds each one as an
        /// AddAccountMarginCommand. A count of zero or a null _tradeApi does nothing. An exception
        /// anywhere is written to Trace and no record of the batch is fed, because feeding starts
        /// only after the loop.
        /// </summary>
        public void OnMarginUpdate(int type, string accountMask, int count)
        {
            if (count == 0)
            {
                return;
            }

            try
            {
                if (_tradeApi != null)
                {
                    List<BalanceMargin> marginData = new List<BalanceMargin>();
                    for (int i = 0; i < count; i++)
                    {
                        // A new item is taken for each index, so each BalanceMargin reads from its
                        // own item.
                        ADIMargin itm = GetMarginItem();
                        // A return of 0 ends the loop early, so fewer than count records may be
                        // built.
                        if (_tradeApi.GetAccountData(type, i, accountMask, itm) == 0)
                            break;
                        // The key combines broker, account and client currency through
                        // BalanceMargin.KeyFormat, so one account can have a row per currency.
                        string Key = string.Format(BalanceMargin.KeyFormat, itm.BrokerID, itm.Account, itm.CurrencyToClient);
                        string MarginStyleType = "";
                        // _accounts is keyed "BrokerID-Account"; an unknown account leaves
                        // MarginStyleType empty, which skips the style step below.
                        if (_accounts.ContainsKey(itm.BrokerID + "-" + itm.Account))
                        {
                            MarginStyleType = _accounts[itm.BrokerID + "-" + itm.Account].MarginStyleType;
                        }
                        DateTime tmpTransactionTimeUTC = DateTime.Now;

                        try
                        {
                            // TransactDate packs year*10000+month*100+day and TransactTime packs
                            // hour*10000+minute*100+second, so time 93005 gives 9:30:05.
                            // Out-of-range parts make the constructor throw, and the value then
                            // stays DateTime.Now.
                            tmpTransactionTimeUTC = new DateTime(itm.TransactDate / 10000, itm.TransactDate % 10000 / 100, itm.TransactDate % 100, itm.TransactTime / 10000, itm.TransactTime % 10000 / 100, itm.TransactTime % 100, DateTimeKind.Utc);
                        }
                        catch (Exception) { }
                        long BeginningBalance = itm.BeginningBalance;
                        long EndingBalance = itm.EndingBalance;
                        long ExcessEquity = itm.ExcessEquity;

                        string beginningBalanceVal = "0";
                        // A balance of exactly 0 is replaced by the "OriBeginningBalance" item
                        // string; ending balance and excess equity follow the same pattern with
                        // their own "Ori" items.
                        if (BeginningBalance == 0)
                        {
                            beginningBalanceVal = this.ConvertMarginDataToString(itm.GetItemData("OriBeginningBalance"));
                        }
                        else
                        {
                            beginningBalanceVal = this.ConvertMarginDataToString(BeginningBalance.ToString());
                        }

                        string endingBalanceVal = "0";
                        if (EndingBalance == 0)
                        {
                            endingBalanceVal = this.ConvertMarginDataToString(itm.GetItemData("OriEndingBalance"));
                        }
                        else
                        {
                            endingBalanceVal = this.ConvertMarginDataToString(EndingBalance.ToString());
                        }

                        string excessEquityVal = "0";
                        if (ExcessEquity == 0)
                        {
                            excessEquityVal =
                                this.ConvertMarginDataToString(itm.GetItemData("OriExcessEquity"));
                        }
                        else
                        {
                            excessEquityVal = this.ConvertMarginDataToString(ExcessEquity.ToString());
                        }
                        string strRiskRate = "";
                        string strRiskRateValue = itm.GetItemData("RiskRate");
                        // An empty RiskRate item gives "", the sentinel gives "-", and a number is
                        // scaled from millionths; text that fails to parse also leaves "".
                        if (string.IsNullOrEmpty(strRiskRateValue))
                        {
                            strRiskRate = "";
                        }
                        else
                        {
                            decimal decRiskRateValue;
                            if (decimal.TryParse(strRiskRateValue, out decRiskRateValue))
                            {
                                if (decRiskRateValue == long.MinValue)
                                    strRiskRate = "-";
                                else
                                    strRiskRate = (decRiskRateValue / 1000000m).ToString();
                            }
                        }

                        // These extra values come as item-data strings through
                        // ConvertMarginDataToString; the typed fields in the initializer repeat
                        // the same sentinel check and 1,000,000 scaling inline.
                        string estCommission = this.ConvertMarginDataToString(itm.GetItemData("EstCommission"));
                        string grossOptionPL = this.ConvertMarginDataToString(itm.GetItemData("GrossOptionPL"));
                        string optionPremiumCoin = this.ConvertMarginDataToString(itm.GetItemData("OptionPremiumCoin"));
                        string tryExcessEquity = this.ConvertMarginDataToString(itm.GetItemData("TryExcessEquity"));
                        string marketPremium = this.ConvertMarginDataToString(itm.GetItemData("MarketPremium"));
                        string dynamicEquity = this.ConvertMarginDataToString(itm.GetItemData("DynamicEquity"));
                        string floatprofitbytrade = this.ConvertMarginDataToString(itm.GetItemData("FloatProfitByTrade"));
                        string floatprofitbydate = this.ConvertMarginDataToString(itm.GetItemData("FloatProfitByDate"));
                        string Pnl = this.ConvertMarginDataToString(itm.GetItemData("PnL"));
                        string tdbspnL = this.ConvertMarginDataToString(itm.GetItemData("TdBSPnL"));
                        string theomktval = this.ConvertMarginDataToString(itm.GetItemData("TheoMktVal"));
                        string theomktvalequity = this.ConvertMarginDataToString(itm.GetItemData("TheoMktValEquity"));

                        // Type 5 is recorded as day margin; any other type is recorded as interval
                        // margin.
                        BalanceMargin a = new BalanceMargin()
                        {
                            Key = Key,
                            LoginID = itm.LoginID,
                            UserName = itm.UserName,
                            BrokerID = itm.BrokerID,
                            BrokerName = itm.BrokerName,
                            AccountID = itm.Account,
                            AccountName = itm.AccountName,
                            MarginDataType = (type == 5)
                                                ? MarginDataType.DayMargin
                                                : MarginDataType.IntervalMargin,
                            TransactionTimeUTC = tmpTransactionTimeUTC,
                            BeginningBalance = beginningBalanceVal,
                            Commissions = itm.Commissions == long.MinValue ? "-" : ((decimal)itm.Commissions / 1000000m).ToString(),
                            EstCommission = estCommission,
                            FrozenCommission = itm.FrozenCommission == long.MinValue ? "-" : ((decimal)itm.FrozenCommission / 1000000m).ToString(),
                            ExchangeClearinigFee = itm.ExchangeClearinigFee == long.MinValue ? "-" : ((decimal)itm.ExchangeClearinigFee / 1000000m).ToString(),
                            BrokerageFee = itm.BrokerageFee == long.MinValue ? "-" : ((decimal)itm.BrokerageFee / 1000000m).ToString(),
                            GrossPL = itm.GrossPL == long.MinValue ? "-" : ((decimal)itm.GrossPL / 1000000m).ToString(),
                            GrossOptionPL = grossOptionPL,
                            OptionPremium = itm.OptionPremium == long.MinValue ? "-" : ((decimal)itm.OptionPremium / 1000000m).ToString(),
                            CashIn = itm.CashIn == long.MinValue ? "-" : ((decimal)itm.CashIn / 1000000m).ToString(),
                            NetPL = itm.NetPL == long.MinValue ? "-" : ((decimal)itm.NetPL / 1000000m).ToString(),
                            Deposit = itm.Deposit == long.MinValue ? "-" : ((decimal)itm.Deposit / 1000000m).ToString(),
                            Withdraw = itm.Withdraw == long.MinValue ? "-" : ((decimal)itm.Withdraw / 1000000m).ToString(),
                            CashActivity = itm.CashActivity == long.MinValue ? "-" : ((decimal)itm.CashActivity / 1000000m).ToString(),
                            ExcessEquity = excessEquityVal,
                            WithdrawQuota = itm.WithdrawQuota == long.MinValue ? "-" : ((decimal)itm.WithdrawQuota / 1000000m).ToString(),
                            EndingBalance = endingBalanceVal,
                            OpenTradeEquity = itm.OpenTradeEquity == long.MinValue ? "-" : ((decimal)itm.OpenTradeEquity / 1000000m).ToString(),
                            TotalEquity = itm.TotalEquity == long.MinValue ? "-" : ((decimal)itm.TotalEquity / 1000000m).ToString(),
                            OptionNetMarketValue = itm.OptionNetMarketValue == long.MinValue ? "-" : ((decimal)itm.OptionNetMarketValue / 1000000m).ToString(),
                            OptionPremiumCoin = optionPremiumCoin,
                            AccountValueAtMarket = itm.AccountValueAtMarket == long.MinValue ? "-" : ((decimal)itm.AccountValueAtMarket / 1000000m).ToString(),
                            InitialMarginRequirement = itm.InitialMarginRequirement == long.MinValue ? "-" : ((decimal)itm.InitialMarginRequirement / 1000000m).ToString(),
                            MaintenanceMarginRequirement = itm.MaintenanceMarginRequirement == long.MinValue ? "-" : ((decimal)itm.MaintenanceMarginRequirement / 1000000m).ToString(),
                            CurrMargin = itm.CurrMargin == long.MinValue ? "-" : ((decimal)itm.CurrMargin / 1000000m).ToString(),
                            MarginDeficit = itm.MarginDeficit == long.MinValue ? "-" : ((decimal)itm.MarginDeficit / 1000000m).ToString(),
                            FrozenMargin = itm.FrozenMargin == long.MinValue ? "-" : ((decimal)itm.FrozenMargin / 1000000m).ToString(),
                            FrozenCash = itm.FrozenCash == long.MinValue ? "-" : ((decimal)itm.FrozenCash / 1000000m).ToString(),
                            ReserveBalance = itm.ReserveBalance == long.MinValue ? "-" : ((decimal)itm.ReserveBalance / 1000000m).ToString(),
                            Credit = itm.Credit == long.MinValue ? "-" : ((decimal)itm.Credit / 1000000m).ToString(),
                            Mortgage = itm.Mortgage == long.MinValue ? "-" : ((decimal)itm.Mortgage / 1000000m).ToString(),
                            PreMortgage = itm.PreMortgage == long.MinValue ? "-" : ((decimal)itm.PreMortgage / 1000000m).ToString(),
                            PreCredit = itm.PreCredit == long.MinValue ? "-" : ((decimal)itm.PreCredit / 1000000m).ToString(),
                            PreDeposit = itm.PreDeposit == long.MinValue ? "-" : ((decimal)itm.PreDeposit / 1000000m).ToString(),
                            PreMargin = itm.PreMargin == long.MinValue ? "-" : ((decimal)itm.PreMargin / 1000000m).ToString(),
                            ExchangeMargin = itm.ExchangeMargin == long.MinValue ? "-" : ((decimal)itm.ExchangeMargin / 1000000m).ToString(),
                            DeliveryMargin = itm.DeliveryMargin == long.MinValue ? "-" : ((decimal)itm.DeliveryMargin / 1000000m).ToString(),
                            ExchangeDeliveryMargin = itm.ExchangeDeliveryMargin == long.MinValue ? "-" : ((decimal)itm.ExchangeDeliveryMargin / 1000000m).ToString(),
                            ExerciseIncome = itm.ExerciseIncome == long.MinValue ? "-" : ((decimal)itm.ExerciseIncome / 1000000m).ToString(),
                            IncomeBalance = itm.IncomeBalance == long.MinValue ? "-" : ((decimal)itm.IncomeBalance / 1000000m).ToString(),
                            InterestBase = itm.InterestBase == long.MinValue ? "-" : ((decimal)itm.InterestBase / 1000000m).ToString(),
                            Interest = itm.Interest == long.MinValue ? "-" : ((decimal)itm.Interest / 1000000m).ToString(),
                            CurrencyToSystem = itm.CurrencyToSystem,
                            CurrencyToClient = itm.CurrencyToClient,
                            CurrencyConversionRate = itm.CurrencyConversionRate == long.MinValue ? "-" : ((decimal)itm.CurrencyConversionRate / 1000000m).ToString(),
                            ConvertedAccountValueAtMkt = itm.ConvertedAccountValueAtMkt == long.MinValue ? "-" : ((decimal)itm.ConvertedAccountValueAtMkt / 1000000m).ToString(),
                            TryExcessEquity = tryExcessEquity,
                            MarketPremium = marketPremium,
                            DynamicEquity = dynamicEquity,
                            RiskRate = strRiskRate,
                            MarginStyleType = MarginStyleType,
                            FloatProfitByTrade = floatprofitbytrade,
                            FloatProfitByDate = floatprofitbydate,
                            PnL = Pnl,
                            TdBSPnL = tdbspnL,
                            TheoMktVal = theomktval,
                            TheoMktValEquity = theomktvalequity
                        };
                        // EP1253 以下設計與正確算法
                        decimal tmp;
                        // A "-" value fails to parse and leaves tmp at 0, so both zero and missing
                        // excess equity display as "-". Otherwise MarginIsIntegerType picks the
                        // format: "#" prints no decimal places, "N2" prints two with group
                        // separators, and NoConvert or an unlisted value keeps the text as is.
                        decimal.TryParse(a.ExcessEquity, out tmp);
                        if (tmp == 0)
                        {
                            a.ExcessEquity = "-";
                        }
                        else
                        {
                            switch (_gobalSetting.MarginIsIntegerType)
                            {
                                case MarginIsIntegerTypeEnum.NoConvert:
                                    break;
                                case MarginIsIntegerTypeEnum.CeilConvert:
                                    a.ExcessEquity = tmp.ToString("#");
                                    break;
                                case MarginIsIntegerTypeEnum.CeilConvert_2:
                                    a.ExcessEquity = tmp.ToString("N2");
                                    break;
                            }
                        }

                        decimal tmp2;
                        // TryExcessEquity follows the same zero-to-"-" and formatting rule as
                        // ExcessEquity above.
                        decimal.TryParse(a.TryExcessEquity, out tmp2);
                        if (tmp2 == 0)
                        {
                            a.TryExcessEquity = "-";
                        }
                        else
                        {
                            switch (_gobalSetting.MarginIsIntegerType)
                            {
                                case MarginIsIntegerTypeEnum.NoConvert:
                                    break;
                                case MarginIsIntegerTypeEnum.CeilConvert:
                                    a.TryExcessEquity = tmp2.ToString("#");
                                    break;
                                case MarginIsIntegerTypeEnum.CeilConvert_2:
                                    a.TryExcessEquity = tmp2.ToString("N2");
                                    break;
                            }
                        }

                        //MarginStyle
                        try
                        {
                            // Adds per-style columns. Both MarginStyleType and AppManagerPath must
                            // be non-empty, and the file name is appended directly to
                            // AppManagerPath with no separator added.
                            if (!string.IsNullOrEmpty(a.MarginStyleType) && !string.IsNullOrEmpty(I4Framework.Prop.AppManagerPath))
                            {
                                string iniFile = I4Framework.Prop.AppManagerPath + "MarginStyleType_" + a.MarginStyleType + ".ini";
                                if (System.IO.File.Exists(iniFile))
                                {
                                    // Each key in the COLUMN section names a column whose value is
                                    // the header text. The raw value is the item's "MG_"+key data,
                                    // and a section named after the key can map that raw value to
                                    // display text; an unmapped value is kept as is.
                                    string[] keys = TCoreAPI.Util.ReadKeys("COLUMN", iniFile);
                                    if (keys != null)
                                    {
                                        foreach (string key in keys)
                                        {
                                            string headerText = TCoreAPI.Util.ReadString("COLUMN", key, "", iniFile);
                                            a.MarginStyleHeader[key] = headerText;

                                            string val = itm.GetItemData("MG_" + key);
                                            string convertVal = TCoreAPI.Util.ReadString(key, val, "", iniFile);
                                            if (!string.IsNullOrEmpty(convertVal))
                                            {
                                                val = convertVal;
                                            }
                                            a.MarginStyleData[key] = val;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure here is logged, and the margin row is still added without
                            // its style data.
                            _logManager.Error(this, ex);
                        }

                        marginData.Add(a);
                    }

                    //廣播保證金資訊
                    for (int i = 0; i < marginData.Count; i++)
                    {
                        BalanceMargin m = marginData[i];
                        _orderWorkSet.Feed(new MarginCommandWorkSetContext()
                        {
                            Key = m.ToChannelKey(),
                            Value = new AddAccountMarginCommand()
                            {
                                Margin = m
                            }
                        });
                    }
                    // marginData is local, so clearing it only ends this call's batch.
                    marginData.Clear();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Splits a '^'-joined spread symbol into leg symbols. It acts only when the symbol holds
        /// '^' after its first character and both outputs arrive empty; otherwise the outputs are
        /// left as passed.
        /// </summary>
        public static void GetSymbolAB(string _Symbol, ref string _SymbolA, ref string _SymbolB)
        {
            try
            {
                if (_Symbol.IndexOf("^") > 0 && _SymbolA == "" && _SymbolB == "")
                {
                    string[] strSymbol = _Symbol.Split('^');
                    // A "TC.FO." first part containing ".C." or ".P." becomes an option leg A with
                    // a future leg B; otherwise leg A is the future and leg B the option. Leg B
                    // takes the third dot element of leg A plus the part after '^'.
                    if (strSymbol[0].StartsWith("TC.FO."))
                    {
                        if (strSymbol[0].Contains(".C.") || strSymbol[0].Contains(".P."))
                        {
                            _SymbolA = strSymbol[0].Replace("TC.FO", "TC.O");
                            string[] symbolelement = _SymbolA.Split('.');
                            _SymbolB = "TC.F." + symbolelement[2] + "." + strSymbol[1];
                        }
                        else
                        {
                            _SymbolA = strSymbol[0].Replace("TC.FO", "TC.F");
                            string[] symbolelement = _SymbolA.Split('.');
                            _SymbolB = "TC.O." + symbolelement[2] + "." + strSymbol[1];
                        }
                    }
                    else
                    {
                        // Other spreads map "TC.F2"/"TC.O2" to "TC.F"/"TC.O" and build leg B from
                        // leg A's first three elements: "TC.F2.EX.AB.M1^AB.M2" gives A
                        // "TC.F.EX.AB.M1" and B "TC.F.EX.AB.M2".
                        _SymbolA = strSymbol[0].Replace("TC.F2", "TC.F").Replace("TC.O2", "TC.O");
                        string[] symbolelement = _SymbolA.Split('.');
                        _SymbolB = symbolelement[0] + "." + symbolelement[1] + "." + symbolelement[2] + "." + strSymbol[1];
                    }
                }
            }
            catch (Exception ex)
            {
                // A first part with fewer than three dot elements throws on indexing; the error is
                // traced, and _SymbolA may already be set while _SymbolB stays empty.
                System.Diagnostics.Trace.WriteLine(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        /// <summary>
        /// Builds the product code text and product name for a symbol. It prefers a spread-type
        /// label followed by the two legs' names and falls back to the raw symbol. Results go to
        /// the ref parameters; errors are logged and leave them as set so far.
        /// </summary>
        public static void GetProductAndProductName(string _Symbol, string _SymbolA, string _SymbolB, string _SpreadType, string _SpreadTypeString, ref string _Product, ref string _ProductName)
        {
            try
            {
                string stype = "";
                string[] symbolelement = _Symbol.Split('.');
                // The first choice of label is a resource keyed by spread type and the symbol's
                // third dot element. A non-empty _SpreadTypeString overrides it, and a resource
                // keyed by spread type alone is the last try.
                if (symbolelement.Length >= 3)
                {
                    string pc = symbolelement[2];
                    stype = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType + "." + pc, "").ToString();
                }
                if (!string.IsNullOrEmpty(_SpreadTypeString))
                {
                    stype = _SpreadTypeString;
                }
                if (stype == "")
                {
                    stype = I4Framework.Func.GetResource("TCoreAPI.SpreadType.k" + _SpreadType, "").ToString();
                }
                // With no spread type, type "0" or no label, names are built without a label. A
                // '^' symbol with both legs gives "A & B" from show names and from symbol names;
                // one without legs gives the raw symbol and leaves _ProductName to the final
                // fallback.
                if (string.IsNullOrEmpty(_SpreadType) || _SpreadType == "0" || string.IsNullOrEmpty(stype))
                {
                    if (_Symbol.IndexOf("^") > 0)
                    {
                        if (_SymbolA != "" && _SymbolB != "")
                        {
                            string product1 = _SymbolA;
                            string product2 = _SymbolB;
                            string showAName = Util.GetProductShowName(product1);
                            string showBName = Util.GetProductShowName(product2);
                            _Product = showAName + " & " + showBName;

                            string showAName2 = Util.GetSymbolName(product1);
                            string showBName2 = Util.GetSymbolName(product2);
                            _ProductName = showAName2 + " & " + showBName2;
                        }
                        else
                        {
                            _Product = _Symbol;
                        }
                    }
                    else
                    {
                        _Product = Util.GetProductShowName(_Symbol);
                        _ProductName = Util.GetSymbolName(_Symbol);
                    }
                }
                else
                {
                    _Product = stype;
                    _ProductName = stype;
                    string product1 = _SymbolA;
                    string product2 = _SymbolB;
                    string showAName = Util.GetProductShowName(product1);
                    string showBName = Util.GetProductShowName(product2);
                    // If either leg lacks a show name, the raw symbol is parsed instead. For
                    // "TC.F.EX.AB.M1^AB.M2" the first part keeps elements from the fourth on,
                    // giving "<label> AB.M1 & AB.M2"; a first part with three elements or fewer is
                    // used whole.
                    if (showAName != "" && showBName != "")
                    {
                        _Product = _Product + " " + showAName + " & " + showBName;
                    }
                    else
                    {
                        string[] tmp = _Symbol.Split('^');
                        if (tmp.Length > 1)
                        {
                            showAName = tmp[0];
                            string[] tmp2 = showAName.Split('.');
                            if (tmp2.Length > 3)//TC.IP.NMS.NASDAQ? 
                            {
                                showAName = "";
                                for (int i = 3; i < tmp2.Length; i++)
                                {
                                    if (showAName.Length > 0)
                                        showAName += ".";
                                    showAName += tmp2[i];
                                }
                            }
                            if (showAName == "")
                            {
                                showAName = tmp[0];
                            }
                            showBName = tmp[1];
                            _Product = _Product + " " + showAName + " & " + showBName;
                        }
                        else
                        {
                            // With no '^', the symbol's own show name replaces the label entirely,
                            // and the raw symbol is the last resort.
                            string sn = Util.GetProductShowName(_Symbol);
                            if (sn != "")
                            {
                                _Product = sn;
                            }
                            else
                            {
                                _Product = _Symbol;
                            }
                        }
                    }

                    // The name side repeats the same steps with GetSymbolName in place of
                    // GetProductShowName.
                    string showAName2 = Util.GetSymbolName(product1);
                    string showBName2 = Util.GetSymbolName(product2);
                    if (showAName2 != "" && showBName2 != "")
                    {
                        _ProductName = _ProductName + " " + showAName2 + " & " + showBName2;
                    }
                    else
                    {
                        string[] tmp = _Symbol.Split('^');
                        if (tmp.Length > 1)
                        {
                            showAName2 = tmp[0];
                            string[] tmp2 = showAName2.Split('.');
                            if (tmp2.Length > 3)//TC.IP.NMS.NASDAQ? 
                            {
                                showAName2 = "";
                                for (int i = 3; i < tmp2.Length; i++)
                                {
                                    if (showAName2.Length > 0)
                                        showAName2 += ".";
                                    showAName2 += tmp2[i];
                                }
                            }
                            if (showAName2 == "")
                            {
                                showAName2 = tmp[0];
                            }
                            showBName2 = tmp[1];
                            _ProductName = _ProductName + " " + showAName2 + " & " + showBName2;
                        }
                        else
                        {
                            string sn = Util.GetSymbolName(_Symbol);
                            if (sn != "")
                            {
                                _ProductName = sn;
                            }
                            else
                            {
                                _ProductName = _Symbol;
                            }
                        }
                    }
                }

                // As a final fallback, an empty product becomes the symbol and an empty name
                // copies the product. These fire only on empty values, so a non-empty value passed
                // in by the caller survives any branch that does not assign it.
                if (_Product == "")
                {
                    _Product = _Symbol;
                }
                if (_ProductName == "")
                {
                    _ProductName = _Product;
                }
            }
            catch (Exception ex)
            {
                // _logManager is used from this static method, so it is a static member shared by
                // all instances.
                _logManager.Error(string.Format("TCoreOrderService GetProductAndProductName exception {0}", ex.ToString()));
            }
        }
    }
}
