/*
 * Turns a position-change notification from the trading API into Position objects and queues them
 * on the order work set. OnPositionUpdate does one of two things. With an empty count it only
 * reports removal. Otherwise it walks up to count record indexes, reads each one into one of three
 * cached ADIPosition items, and copies the fields that the given type needs into a new Position.
 * Update IDs for each key, kept in dictionaries that persist between calls, decide whether account
 * data and PnL/Greeks are refilled, and only records with a change are kept. After the loop it
 * logs the raw quantities when they differ from the last log for that account, publishes counts
 * for types 7 and 8, sorts the kept positions and feeds one add command per position, with the
 * last one marked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I4Framework;
using Puzzle.Predefine.Interfaces;
using TCTradeWrapperAPILib;
using Puzzle.Predefine.Interfaces.Services.Order;
using Puzzle.Predefine.Domains.Services.Order;
using System.Runtime.InteropServices;
using Puzzle.Predefine.Enum;
using TCoreAPI;
using BSType = Puzzle.Predefine.Domains.Services.Order.BSType;
using Newtonsoft.Json;
using System.Dynamic;
using System.Windows;

namespace TCoreOrderService
{
	public partial class TCoreOrderService : IAccountService, IProcessMessageService, IOrderService
	{
        #region OnPositionUpdate

        /// <summary>
        /// type selects which cached item is used, which branch fills the Position, and which
        /// counters and logs are touched. accountMask is passed straight to GetAccountData and is
        /// also compared with "broker-account" strings. count is the number of record indexes to
        /// try, and bSim routes reading to the simulation item. All work happens synchronously,
        /// including feeding the work set, before the method returns.
        /// </summary>
        public void OnPositionUpdate(int type, string accountMask, int count, bool bSim)
        {
            // Any exception thrown while reading or converting records lands in the outer catch,
            // which only logs it. Commands are fed only after the loop, so a failure partway
            // through means no position from this call is queued at all.
            try
            {
                // A zero count means there are no records to read. For type 7 it becomes a removal
                // notice for the matching accounts; for every other type the method simply
                // returns.
                if (count == 0)
                {
                    if (type == 7)
                    {
                        // Takes a snapshot of the account values with ToList, so the loop iterates
                        // a separate list rather than the dictionary's live value collection.
                        List<TradingAccount> list_acct = _accounts.Values.ToList();

                        foreach (var acct in list_acct)
                        {
                            // The mask is compared with BrokerId and AccountId joined by a hyphen,
                            // e.g. broker "B1" and account "A9" match the mask "B1-A9". Every
                            // account that matches raises the event, not just the first one.
                            if ((acct.BrokerId + "-" + acct.AccountId) == accountMask)
                            {
                                if (OnPositionRemove != null)
                                {
                                    // Only the broker and account IDs are passed; the first and
                                    // last arguments are null, so subscribers get no position
                                    // object or extra data with a removal.
                                    OnPositionRemove(null, acct.BrokerId, acct.AccountId, null);
                                }
                            }
                        }
                    }
                    // Returns for every type when count is zero. No log line is written, no count
                    // event is published, and nothing is fed to the work set.
                    return;
                }
                // Type 6 with a non-zero count is dropped before any record is read.
                if (type == 6) return;

                // Without a trade API handle no record can be fetched, so the call ends quietly
                // after the checks above.
                if (_tradeApi != null)
                {
                    // Collects the positions that changed in this call. Only these are counted,
                    // sorted and fed to the work set after the loop.
                    List<Position> ToClearPosition_ = new List<Position>();
                    // The log line starts with the mask and gets one segment per logged record,
                    // e.g. "B1-A9|SYM,L=2,S=0,Q=2,LA=2,SA=0" for a record with two long, none
                    // short and a total of two.
                    string strLog = accountMask;
                    // Indexes 0 to count-1 are tried in order. The loop can stop early at the
                    // first index the API reports as empty, so count is only an upper bound.
                    for (int i = 0; i < count; i++)
                    {
                        ADIPosition curPosition = null;
                        // bSim is checked before type, so a simulated call with type 8 still uses
                        // the sim item, not the combination item. Each of the three items is
                        // created once by GetPositionItem and then reused for every later record
                        // and every later call of the same kind.
                        if (bSim)
                        {
                            // First use of the sim item: it is created lazily, so nothing is
                            // allocated for simulated data until a simulated update arrives.
                            if (m_adiSimPosition == null)
                            {
                                m_adiSimPosition = GetPositionItem();
                            }
                            else
                            {
                                // A reused item is sent the ClearAllData request before
                                // GetAccountData fills it for the next index, so it is not handed
                                // to the API in the state left by the previous record.
                                m_adiSimPosition.GetItemData("ClearAllData");
                            }
                            curPosition = m_adiSimPosition;
                        }

                        else if (type == 8)
                        {
                            // Type 8 has its own cached item, so combination reads never share an
                            // object with the ordinary position reads handled in the last branch.
                            if (m_adiCombPosition == null)
                            {
                                m_adiCombPosition = GetPositionItem();
                            }
                            else
                            {
                                m_adiCombPosition.GetItemData("ClearAllData");
                            }
                            curPosition = m_adiCombPosition;
                        }
                        else
                        {
                            // Every non-sim type other than 8 (7, 14, the sim query type and any
                            // other) shares this single cached item.
                            if (m_adiPosition == null)
                            {
                                m_adiPosition = GetPositionItem();
                            }
                            else
                            {
                                m_adiPosition.GetItemData("ClearAllData");
                            }
                            curPosition = m_adiPosition;
                        }

                        // GetAccountData fills curPosition for index i. A zero return ends the
                        // whole loop, so later indexes are never read even if count promised more.
                        // Because the item is reused, every value needed later has to be copied
                        // out before the next iteration.
                        if (_tradeApi.GetAccountData(type, i, accountMask, curPosition) == 0)
                            break;
                        // Records whose symbol contains "unknow" are skipped completely: they are
                        // not logged, keyed, tracked in the update-ID dictionaries or sent on.
                        if (curPosition.Symbol.Contains("unknow"))
                            continue;

                        // Identity values are read once here and reused for the key, the show-name
                        // lookup and the Position fields below.
                        string exchange = curPosition.Exchange;
                        string symbol = curPosition.Symbol;
                        string brokerID = curPosition.BrokerID;
                        string accountID = curPosition.Account;

                        // The security type string drives IsMultiLegs and, on the account-data
                        // paths, GetSymbolType.
                        string securityType = curPosition.SecurityType;

                        // Raw quantities as reported, before any side adjustment. They feed the
                        // log line, and the type 7 branch stores the long and short sums
                        // unchanged. The type 8 branch rebuilds long and short from the total and
                        // the side instead.
                        int iTotalQty = curPosition.Quantity;
                        int iLongQty = curPosition.SumLongQty;
                        int iShortQty = curPosition.SumShortQty;
                        int iLongAvable = curPosition.LongAvailable;
                        int iShortAvable = curPosition.ShortAvailable;
                        // For type 8, only symbols containing "TC.F2", "TC.O2" or "TC.FO" are
                        // logged. These are the same markers the type 8 branch later uses to
                        // decide which records it keeps. Every other type logs each record that
                        // reaches this point.
                        if (type == 8)
                        {
                            if (curPosition.Symbol.Contains("TC.F2") || curPosition.Symbol.Contains("TC.O2") || curPosition.Symbol.Contains("TC.FO"))
                            {
                                strLog += "|" + symbol + ",L=" + iLongQty.ToString() + ",S=" + iShortQty.ToString() + ",Q=" + iTotalQty.ToString() + ",LA=" + iLongAvable.ToString() + ",SA=" + iShortAvable.ToString();
                            }

                        }
                        else
                        {
                            strLog += "|" + symbol + ",L=" + iLongQty.ToString() + ",S=" + iShortQty.ToString() + ",Q=" + iTotalQty.ToString() + ",LA=" + iLongAvable.ToString() + ",SA=" + iShortAvable.ToString();
                        }

                        string keyPositionAcct = "";
                        // IsMultiLegs decides two things: the key format used below, and whether
                        // the record survives outside type 8.
                        bool bMuiltLegs = IsMultiLegs(securityType);/*是否組合SecurityType：標準組合(STDCOMB)、交叉組合(CROSSCOMB)、組合(COMB)*/
                        if (bMuiltLegs)
                        {
                            var optCombInfoStr = curPosition.GetItemData("OptCombID"); /*OptCombCode*/
                            // Multi-leg records use KeyFormat2, which takes OptCombID as a fifth
                            // argument. Two combinations on the same symbol and account therefore
                            // get separate keys and separate entries in every update-ID
                            // dictionary.
                            keyPositionAcct = string.Format(Position.KeyFormat2, exchange, symbol, brokerID, accountID, curPosition.GetItemData("OptCombID"));
                        }
                        else
                        {
                            // Single-leg keys are built from exchange, symbol, broker and account
                            // only. The same key string is used by every non-sim type in
                            // _dctPosKeyToRtUpdID and _dctPosKeyToGreeksUpdID, so an ID stored
                            // under one type is what the next call of another type compares
                            // against.
                            keyPositionAcct = string.Format(Position.KeyFormat, exchange, symbol, brokerID, accountID); /*TC.F.FITX.201910,TAIFEX,8888,6465*/
                        }

                        // The show-name lookup key has the same "broker-account" shape as
                        // accountMask, but it is built from the record's own fields.
                        string showAcct_key = string.Format("{0}-{1}", brokerID, accountID);
                        string showAccount = "";
                        // Reads of _accountsShowName happen under the reader lock, with -1 passed
                        // as the timeout. An exception inside is logged and swallowed, so
                        // execution still reaches the release below, and showAccount keeps its
                        // initial value if the failure came before an assignment.
                        _AccountLock.AcquireReaderLock(-1);
                        try
                        {
                            if (_accountsShowName.ContainsKey(showAcct_key))
                            {
                                showAccount = _accountsShowName[showAcct_key];
                            }
                            else
                            {
                                // Without a configured show name, the raw account ID is what gets
                                // displayed.
                                showAccount = accountID;
                            }
                        }
                        catch (Exception ex) { _logManager.Error(this, ex); }
                        _AccountLock.ReleaseReaderLock();

                        #region 組合子腳資訊
                        // Multi-leg records are only processed under type 8. For every other type,
                        // including 14, they are dropped here, after their log segment was already
                        // appended but before any update-ID dictionary is touched.
                        if (bMuiltLegs)
                        {
                            if (type != 8)/*組合部位只處理類型8*/
                            {
                                continue;
                            }
                        }
                        #endregion

                        // A new Position is built for every record. Nothing carries over from
                        // earlier calls except through the update-ID dictionaries, the
                        // product-name caches and the cached ADIPosition items.
                        Position position = new Position();

                        #region gw

                        // Type 14 has its own branch with a smaller set of fields and no
                        // transaction time. Every other type goes through the else branch further
                        // down.
                        if (type == 14)
                        {
                            if (bMuiltLegs)
                            {
                                continue;
                            }
                            // Identity fields are set whether or not anything changed, so even a
                            // record that is only sent for a Greeks change carries its key,
                            // broker, account and symbol.
                            position.iUpdateType = type;
                            position.Key = keyPositionAcct;
                            position.BrokerID = brokerID;
                            position.AccountID = accountID;
                            position.Exchange = exchange;
                            position.Symbol = symbol;
                            // TradeSymbol comes from the "Instrument" item rather than being
                            // copied from Symbol; the two can differ.
                            position.TradeSymbol = curPosition.GetItemData("Instrument");

                            string acctPositionUpdID_old = "";
                            // Change detection: the RtUptID stored last time for this key is
                            // compared with the current one. The current ID is written into the
                            // dictionary before the comparison result is used, so the next call
                            // compares against this value whatever happens below.
                            string acctPositionUpdID_cur = curPosition.GetItemData("RtUptID");
                            if (_dctPosKeyToRtUpdID.ContainsKey(keyPositionAcct))
                            {
                                acctPositionUpdID_old = _dctPosKeyToRtUpdID[keyPositionAcct];
                            }
                            _dctPosKeyToRtUpdID[keyPositionAcct] = acctPositionUpdID_cur;

                            // Equal IDs mean the account block is skipped and bRtUpdate stays
                            // false. The record can still be sent if its GreeksUptID changed.
                            if (acctPositionUpdID_old == acctPositionUpdID_cur)
                            {
                                position.bRtUpdate = false;
                            }
                            else
                            {
                                position.bRtUpdate = true;

                                #region 帳戶資料

                                // The account block runs only on an RtUptID change. Fields it does
                                // not set keep whatever a new Position starts with.
                                position.LoginID = curPosition.LoginID;/*交易帳戶Id*/
                                position.ShowAccount = showAccount;	/*帐户显示名称*/
                                position.Security = curPosition.Security;
                                position.SymbolType = GetSymbolType(securityType);
                                // On this path Quantity, the long and short sums and the
                                // combination long/short quantities are all set to zero rather
                                // than read from the record, even though those values were read
                                // above.
                                position.Quantity = 0;
                                position.SumLongQty = 0;	/*总的多头持仓*/
                                position.SumShortQty = 0;	/*总的空头持仓*/
                                position.CombLongPosition = 0;
                                position.CombShortPosition = 0;
                                position.TodayBuyQty = curPosition.TdBuyQty;//BuyOpenVolume
                                position.TodaySellQty = curPosition.TdSellQty;//SellOpenVolume
                                position.TodayTotalQty = curPosition.TdTotalQty;
                                // Today's net quantity is buys minus sells, e.g. 7 bought and 3
                                // sold gives 4. TodayQty on the next lines is today's long count
                                // minus today's short count in the same way.
                                position.TodayNetQty = position.TodayBuyQty - position.TodaySellQty;
                                position.TodayLongQty = curPosition.TodayLongQty; /*今日多方数量*/
                                position.TodayShortQty = curPosition.TodayShortQty;/*今日空方数量*/
                                position.TodayQty = (position.TodayLongQty - position.TodayShortQty);

                                // Open and close volume and amount are copied as raw values on
                                // this path; the type 7 path converts the amounts to decimal
                                // instead.
                                position.OpenVolume = curPosition.OpenVolume;
                                position.CloseVolume = curPosition.CloseVolume;
                                position.OpenAmount = curPosition.OpenAmount;
                                position.CloseAmount = curPosition.CloseAmount;

                                // Exchange and Security are assigned a second time from the
                                // record. The values match what was already set, because they come
                                // from the same item.
                                position.Exchange = curPosition.Exchange;
                                position.Security = curPosition.Security;
                                position.Security2 = curPosition.Security2;

                                position.Month = curPosition.Month;
                                position.Month2 = curPosition.Month2;
                                position.CallPut = curPosition.CallPut;
                                position.CallPut2 = curPosition.CallPut2;

                                position.Strike = curPosition.StrikePrice;
                                // Both strikes are formatted with TCoreConvertToDisplay using -1,
                                // the same argument used for settlement prices elsewhere, and both
                                // conversions use the position's Symbol, including the one for the
                                // second leg.
                                position.StrikeString = TCoreConvertToDisplay(position.Symbol, curPosition.StrikePrice, -1);
                                position.Strike2 = curPosition.StrikePrice2;
                                position.Strike2String = TCoreConvertToDisplay(position.Symbol, curPosition.StrikePrice2, -1);

                                // Yesterday's original long and short quantities are fetched as
                                // long values and cast to int. YdOrgQty is their difference, e.g.
                                // 5 long and 2 short give 3.
                                position.YdOrgLongQty = ((int)curPosition.GetItemVal("YdOrgLongQty"));
                                position.YdOrgShortQty = ((int)curPosition.GetItemVal("YdOrgShortQty"));
                                position.YdOrgQty = position.YdOrgLongQty - position.YdOrgShortQty;
                                // Today's open and close quantities come from named items rather
                                // than typed properties.
                                position.TdOpenQty = ((int)curPosition.GetItemVal("TdOpenQty"));
                                position.TdCloseQty = ((int)curPosition.GetItemVal("TdCloseQty"));
                                #endregion
                            }

                            string posGreeksUpdID_old = "";
                            // A second, independent change check on GreeksUptID controls the PnL
                            // and Greeks block. Its dictionary is shared with the type 7 path; the
                            // sim path keeps its own.
                            string posGreeksUpdID_cur = curPosition.GetItemData("GreeksUptID");
                            if (_dctPosKeyToGreeksUpdID.ContainsKey(keyPositionAcct))
                            {
                                posGreeksUpdID_old = _dctPosKeyToGreeksUpdID[keyPositionAcct];
                            }
                            _dctPosKeyToGreeksUpdID[keyPositionAcct] = posGreeksUpdID_cur;
                            // When the Greeks ID is unchanged, none of the PnL, delta, theoretical
                            // or Greek values are filled for this record.
                            if (posGreeksUpdID_cur == posGreeksUpdID_old)
                            {
                                position.bGreeksUpdate = false;
                            }
                            else
                            {
                                position.bGreeksUpdate = true;

                                #region 期貨盈虧資料
                                // Each PnL figure is read raw once and then converted twice: to
                                // decimal with TCoreConvertToDecimal and to text with
                                // TCoreConvertToDisplay using -3. -3 is the argument this method
                                // passes for every PnL, profit, margin and commission string.
                                long pnl = curPosition.GetItemVal("PnL");/*初始(原始)盈亏*/
                                long pnl_Today_BS = curPosition.GetItemVal("TdBSPnL");/*当日多空*/
                                long pnl_Today_Buy = curPosition.GetItemVal("TdBuyPnL");/*当日多方*/
                                long pnl_Today_Sell = curPosition.GetItemVal("TdSellPnL");/*当日空方*/
                                long pnl_Yd_Org = curPosition.GetItemVal("YdOrgPnL");/*初始(原始)昨日多空*/
                                long pnl_Yd_Org_Long = curPosition.GetItemVal("YdOrgLongPnL");/*初始(原始)昨日多头*/
                                long pnl_Yd_Org_Short = curPosition.GetItemVal("YdOrgShortPnL");/*初始(原始)昨日空头*/

                                // All conversions take position.Symbol, which was set from the
                                // record above, so the Symbol assignment has to come before this
                                // block.
                                position.PnL = TCoreConvertToDecimal(position.Symbol, pnl);
                                position.TdBSPnL = TCoreConvertToDecimal(position.Symbol, pnl_Today_BS);
                                position.TdBuyPnL = TCoreConvertToDecimal(position.Symbol, pnl_Today_Buy);
                                position.TdSellPnL = TCoreConvertToDecimal(position.Symbol, pnl_Today_Sell);
                                position.YdOrgPnL = TCoreConvertToDecimal(position.Symbol, pnl_Yd_Org);
                                position.YdOrgLongPnL = TCoreConvertToDecimal(position.Symbol, pnl_Yd_Org_Long);
                                position.YdOrgShortPnL = TCoreConvertToDecimal(position.Symbol, pnl_Yd_Org_Short);

                                position.PnLString = TCoreConvertToDisplay(position.Symbol, pnl, -3);
                                position.TdBSPnLString = TCoreConvertToDisplay(position.Symbol, pnl_Today_BS, -3);
                                position.TdBuyPnLString = TCoreConvertToDisplay(position.Symbol, pnl_Today_Buy, -3);
                                position.TdSellPnLString = TCoreConvertToDisplay(position.Symbol, pnl_Today_Sell, -3);
                                position.YdOrgPnLString = TCoreConvertToDisplay(position.Symbol, pnl_Yd_Org, -3);
                                position.YdOrgLongPnLString = TCoreConvertToDisplay(position.Symbol, pnl_Yd_Org_Long, -3);
                                position.YdOrgShortPnLString = TCoreConvertToDisplay(position.Symbol, pnl_Yd_Org_Short, -3);

                                //仓位Delta
                                Int64 delta = curPosition.GetItemVal("PosDelta"); //PosDelta, Position-based Delta. 

                                // long.MinValue is treated as an absent delta and shown as 0.
                                // Otherwise the raw value is divided by 10^10 and rounded to 4
                                // places with halves away from zero, e.g. raw 12345678950000 gives
                                // 1234.567895, which becomes 1234.5679; the negative raw value
                                // gives -1234.5679.
                                if (delta != long.MinValue)
                                {
                                    position.PosDelta = Math.Round(((decimal)delta / 10000000000), 4, MidpointRounding.AwayFromZero);
                                }
                                else
                                {
                                    position.PosDelta = 0;
                                }

                                // Today's and yesterday's position deltas go through
                                // TCoreConvertToDecimal rather than the fixed 10^10 scaling
                                // applied to PosDelta, so the two kinds of delta are scaled by
                                // different rules.
                                long posDelta_Today = curPosition.GetItemVal("TdPosDelta"); //TdPosDelta, Delta of Today Positions
                                position.TdPosDelta = TCoreConvertToDecimal(position.Symbol, posDelta_Today);
                                long posDelta_Yd = curPosition.GetItemVal("YdOrgPosDelta"); //YdPosDelta, Delta of YesterDay Positions
                                position.YdPosDelta = TCoreConvertToDecimal(position.Symbol, posDelta_Yd);

                                // Theoretical PnL figures follow the same read-once, convert-twice
                                // pattern. The yesterday values come from items with an Org prefix
                                // but are stored in properties without it.
                                long theoPnL = curPosition.GetItemVal("TheoPnL"); //TheoPnL, Theoretical PnL
                                position.TheoPnL = TCoreConvertToDecimal(position.Symbol, theoPnL);
                                long theoPnL_Today_BS = curPosition.GetItemVal("TdBSTheoPnL"); //TdBSTheoPnL, Today positions w netting , Theoretical PnL
                                position.TdBSTheoPnL = TCoreConvertToDecimal(position.Symbol, theoPnL_Today_BS);
                                long theoPnL_Today_Buy = curPosition.GetItemVal("TdBuyTheoPnL"); //TdBuyTheoPnL, Today Buy positions, Theoretical PnL
                                position.TdBuyTheoPnL = TCoreConvertToDecimal(position.Symbol, theoPnL_Today_Buy);
                                long theoPnL_Today_Sell = curPosition.GetItemVal("TdSellTheoPnL"); //TdSellTheoPnL, Today Sell positions, Theoretical PnL
                                position.TdSellTheoPnL = TCoreConvertToDecimal(position.Symbol, theoPnL_Today_Sell);
                                long theoPnL_Yd = curPosition.GetItemVal("YdOrgTheoPnL"); //YdTheoPnL, YesterDay Positions, Theoretical PnL
                                position.YdTheoPnL = TCoreConvertToDecimal(position.Symbol, theoPnL_Yd);
                                long theoPnL_Yd_Long = curPosition.GetItemVal("YdOrgLongTheoPnL"); //YdLongTheoPnL, YesterDay Long Positions, Theoretical PnL
                                position.YdLongTheoPnL = TCoreConvertToDecimal(position.Symbol, theoPnL_Yd_Long);
                                long theoPnL_Yd_Short = curPosition.GetItemVal("YdOrgShortTheoPnL"); //YdShortTheoPnL, YesterDay Short Positions, Theoretical PnL
                                position.YdShortTheoPnL = TCoreConvertToDecimal(position.Symbol, theoPnL_Yd_Short);

                                // PosDeltaString is the decimal's own ToString of the rounded
                                // value, so it uses the current culture's separator instead of
                                // TCoreConvertToDisplay.
                                position.PosDeltaString = position.PosDelta.ToString();
                                position.TdPosDeltaString = TCoreConvertToDisplay(position.Symbol, posDelta_Today, -3);
                                position.YdPosDeltaString = TCoreConvertToDisplay(position.Symbol, posDelta_Yd, -3);
                                position.TheoPnLString = TCoreConvertToDisplay(position.Symbol, theoPnL, -3);
                                position.TdBSTheoPnLString = TCoreConvertToDisplay(position.Symbol, theoPnL_Today_BS, -3);
                                position.TdBuyTheoPnLString = TCoreConvertToDisplay(position.Symbol, theoPnL_Today_Buy, -3);
                                position.TdSellTheoPnLString = TCoreConvertToDisplay(position.Symbol, theoPnL_Today_Sell, -3);
                                position.YdTheoPnLString = TCoreConvertToDisplay(position.Symbol, theoPnL_Yd, -3);
                                position.YdLongTheoPnLString = TCoreConvertToDisplay(position.Symbol, theoPnL_Yd_Long, -3);
                                position.YdShortTheoPnLString = TCoreConvertToDisplay(position.Symbol, theoPnL_Yd_Short, -3);

                                // On this path TheoMktVal keeps the generic conversion results;
                                // the type 7 and sim paths overwrite them with a fixed 10^10
                                // scaling and a "-" placeholder.
                                long theoMktVal = curPosition.GetItemVal("TheoMktVal"); //TheoMktVal, Theoretical market value
                                position.TheoMktVal = TCoreConvertToDecimal(position.Symbol, theoMktVal);
                                position.TheoMktValString = TCoreConvertToDisplay(position.Symbol, theoMktVal, -3);

                                // TodayProfit is stored from the "TodayProfit" item under a local
                                // named for theoretical profit. On this path it is only refreshed
                                // on a Greeks change.
                                long theoProfit_Today = curPosition.GetItemVal("TodayProfit"); //TodayProfit, Today Profit (Realized))
                                position.TodayProfit = TCoreConvertToDecimal(position.Symbol, theoProfit_Today);
                                position.TodayProfitString = TCoreConvertToDisplay(position.Symbol, theoProfit_Today, -3);
                                // Commission uses the typed Commission property, while
                                // EstCommission further down comes from a named item.
                                position.Commission = TCoreConvertToDecimal(position.Symbol, curPosition.Commission);
                                #endregion
                                #region Greeks
                                // Dollar Greeks: each Ori_ field keeps the raw number. The decimal
                                // and string forms are recomputed only when the fetched raw value
                                // differs from what the Position already holds.
                                // ConvertToDollarGreeksString takes only the raw value, so unlike
                                // the decimal conversion it does not depend on the symbol.
                                long lastDDelta = curPosition.GetItemVal("$Delta");
                                long lastTdDDelta = curPosition.GetItemVal("Td$Delta");
                                long lastYdDDelta = curPosition.GetItemVal("YdOrg$Delta");

                                // Assigning Ori_DDelta before converting keeps the raw and
                                // converted forms in step. The conversion reads the stored field
                                // rather than the local variable.
                                if (position.Ori_DDelta != lastDDelta)
                                {
                                    position.Ori_DDelta = lastDDelta;
                                    position.DDelta = TCoreConvertToDecimal(position.Symbol, position.Ori_DDelta);
                                    position.DDeltaString = ConvertToDollarGreeksString(position.Ori_DDelta);
                                }
                                if (position.Ori_TdDDelta != lastTdDDelta)
                                {
                                    position.Ori_TdDDelta = lastTdDDelta;
                                    position.TdDDelta = TCoreConvertToDecimal(position.Symbol, position.Ori_TdDDelta);
                                    position.TdDDeltaString = ConvertToDollarGreeksString(position.Ori_TdDDelta);
                                }
                                if (position.Ori_YdDDelta != lastYdDDelta)
                                {
                                    position.Ori_YdDDelta = lastYdDDelta;
                                    position.YdDDelta = TCoreConvertToDecimal(position.Symbol, position.Ori_YdDDelta);
                                    position.YdDDeltaString = ConvertToDollarGreeksString(position.Ori_YdDDelta);
                                }

                                // Gamma is handled like delta: total, today and
                                // yesterday-original, each with its own Ori_ field.
                                long lastDGamma = curPosition.GetItemVal("$Gamma");
                                long lastTdDGamma = curPosition.GetItemVal("Td$Gamma");
                                long lastYdDGammaa = curPosition.GetItemVal("YdOrg$Gamma");
                                if (position.Ori_DGamma != lastDGamma)
                                {
                                    position.Ori_DGamma = lastDGamma;
                                    position.DGamma = TCoreConvertToDecimal(position.Symbol, position.Ori_DGamma);
                                    position.DGammaString = ConvertToDollarGreeksString(position.Ori_DGamma);
                                }
                                if (position.Ori_TdDGamma != lastTdDGamma)
                                {
                                    position.Ori_TdDGamma = lastTdDGamma;
                                    position.TdDGamma = TCoreConvertToDecimal(position.Symbol, position.Ori_TdDGamma);
                                    position.TdDGammaString = ConvertToDollarGreeksString(position.Ori_TdDGamma);
                                }
                                if (position.Ori_YdDGamma != lastYdDGammaa)
                                {
                                    position.Ori_YdDGamma = lastYdDGammaa;
                                    position.YdDGamma = TCoreConvertToDecimal(position.Symbol, position.Ori_YdDGamma);
                                    position.YdDGammaString = ConvertToDollarGreeksString(position.Ori_YdDGamma);
                                }

                                // The 1Pct variants are separate raw items with their own Ori_
                                // fields; they are read from the record, not derived from the
                                // plain $Gamma values above.
                                long lastPctDGamma = curPosition.GetItemVal("1Pct$Gamma");
                                long lastPctTdDGamma = curPosition.GetItemVal("1PctTd$Gamma");
                                long lastPctYdDGammaa = curPosition.GetItemVal("1PctYdOrg$Gamma");
                                if (position.Ori_PctDGamma != lastPctDGamma)
                                {
                                    position.Ori_PctDGamma = lastPctDGamma;
                                    position.PctDGamma = TCoreConvertToDecimal(position.Symbol, position.Ori_PctDGamma);
                                    position.PctDGammaString = ConvertToDollarGreeksString(position.Ori_PctDGamma);
                                }
                                if (position.Ori_PctTdDGamma != lastPctTdDGamma)
                                {
                                    position.Ori_PctTdDGamma = lastPctTdDGamma;
                                    position.PctTdDGamma = TCoreConvertToDecimal(position.Symbol, position.Ori_PctTdDGamma);
                                    position.PctTdDGammaString = ConvertToDollarGreeksString(position.Ori_PctTdDGamma);
                                }
                                if (position.Ori_PctYdDGamma != lastPctYdDGammaa)
                                {
                                    position.Ori_PctYdDGamma = lastPctYdDGammaa;
                                    position.PctYdDGamma = TCoreConvertToDecimal(position.Symbol, position.Ori_PctYdDGamma);
                                    position.PctYdDGammaString = ConvertToDollarGreeksString(position.Ori_PctYdDGamma);
                                }

                                // Vega has the same three-way split and is converted only when its
                                // raw value differs.
                                long lastDVega = curPosition.GetItemVal("$Vega");
                                long lastTdDVega = curPosition.GetItemVal("Td$Vega");
                                long lastYdDVega = curPosition.GetItemVal("YdOrg$Vega");
                                if (position.Ori_DVega != lastDVega)
                                {
                                    position.Ori_DVega = lastDVega;
                                    position.DVega = TCoreConvertToDecimal(position.Symbol, position.Ori_DVega);
                                    position.DVegaString = ConvertToDollarGreeksString(position.Ori_DVega);
                                }
                                if (position.Ori_TdDVega != lastTdDVega)
                                {
                                    position.Ori_TdDVega = lastTdDVega;
                                    position.TdDVega = TCoreConvertToDecimal(position.Symbol, position.Ori_TdDVega);
                                    position.TdDVegaString = ConvertToDollarGreeksString(position.Ori_TdDVega);
                                }
                                if (position.Ori_YdDVega != lastYdDVega)
                                {
                                    position.Ori_YdDVega = lastYdDVega;
                                    position.YdDVega = TCoreConvertToDecimal(position.Symbol, position.Ori_YdDVega);
                                    position.YdDVegaString = ConvertToDollarGreeksString(position.Ori_YdDVega);
                                }

                                // Theta has long and short splits in addition to total, today and
                                // yesterday, so five raw values are compared here instead of
                                // three.
                                long lastDTheta = curPosition.GetItemVal("$Theta");
                                long lastDLongTheta = curPosition.GetItemVal("$LongTheta");
                                long lastDShortTheta = curPosition.GetItemVal("$ShortTheta");
                                long lastTdDTheta = curPosition.GetItemVal("Td$Theta");
                                long lastYdDTheta = curPosition.GetItemVal("YdOrg$Theta");

                                if (position.Ori_DTheta != lastDTheta)
                                {
                                    position.Ori_DTheta = lastDTheta;
                                    position.DTheta = TCoreConvertToDecimal(position.Symbol, position.Ori_DTheta);
                                    position.DThetaString = ConvertToDollarGreeksString(position.Ori_DTheta);
                                }
                                if (position.Ori_DLongTheta != lastDLongTheta)
                                {
                                    position.Ori_DLongTheta = lastDLongTheta;
                                    position.DLongTheta = TCoreConvertToDecimal(position.Symbol, position.Ori_DLongTheta);
                                    position.DLongThetaString = ConvertToDollarGreeksString(position.Ori_DLongTheta);
                                }
                                if (position.Ori_DShortTheta != lastDShortTheta)
                                {
                                    position.Ori_DShortTheta = lastDShortTheta;
                                    position.DShortTheta = TCoreConvertToDecimal(position.Symbol, position.Ori_DShortTheta);
                                    position.DShortThetaString = ConvertToDollarGreeksString(position.Ori_DShortTheta);
                                }
                                if (position.Ori_TdDTheta != lastTdDTheta)
                                {
                                    position.Ori_TdDTheta = lastTdDTheta;
                                    position.TdDTheta = TCoreConvertToDecimal(position.Symbol, position.Ori_TdDTheta);
                                    position.TdDThetaString = ConvertToDollarGreeksString(position.Ori_TdDTheta);
                                }
                                if (position.Ori_YdDTheta != lastYdDTheta)
                                {
                                    position.Ori_YdDTheta = lastYdDTheta;
                                    position.YdDTheta = TCoreConvertToDecimal(position.Symbol, position.Ori_YdDTheta);
                                    position.YdDThetaString = ConvertToDollarGreeksString(position.Ori_YdDTheta);
                                }

                                // Rho follows the total, today and yesterday pattern.
                                long lastDRho = curPosition.GetItemVal("$Rho");
                                long lastTdDRho = curPosition.GetItemVal("Td$Rho");
                                long lastYdDRho = curPosition.GetItemVal("YdOrg$Rho");
                                if (position.Ori_DRho != lastDRho)
                                {
                                    position.Ori_DRho = lastDRho;
                                    position.DRho = TCoreConvertToDecimal(position.Symbol, position.Ori_DRho);
                                    position.DRhoString = ConvertToDollarGreeksString(position.Ori_DRho);
                                }
                                if (position.Ori_TdDRho != lastTdDRho)
                                {
                                    position.Ori_TdDRho = lastTdDRho;
                                    position.TdDRho = TCoreConvertToDecimal(position.Symbol, position.Ori_TdDRho);
                                    position.TdDRhoString = ConvertToDollarGreeksString(position.Ori_TdDRho);
                                }
                                if (position.Ori_YdDRho != lastYdDRho)
                                {
                                    position.Ori_YdDRho = lastYdDRho;
                                    position.YdDRho = TCoreConvertToDecimal(position.Symbol, position.Ori_YdDRho);
                                    position.YdDRhoString = ConvertToDollarGreeksString(position.Ori_YdDRho);
                                }


                                // The higher-order values have no today or yesterday split; only
                                // one combined raw value is read for each.
                                long lastDCharm = curPosition.GetItemVal("$Charm");
                                long lastDVanna = curPosition.GetItemVal("$Vanna");
                                long lastDPctVanna = curPosition.GetItemVal("1Pct$Vanna");
                                long lastDVomma = curPosition.GetItemVal("$Vomma");
                                long lastDSpeed = curPosition.GetItemVal("$Speed");
                                long lastDZomma = curPosition.GetItemVal("$Zomma");

                                if (position.Ori_DCharm != lastDCharm)
                                {
                                    position.Ori_DCharm = lastDCharm;
                                    position.DCharm = TCoreConvertToDecimal(position.Symbol, position.Ori_DCharm);
                                    position.DCharmString = ConvertToDollarGreeksString(position.Ori_DCharm);
                                }
                                if (position.Ori_DVanna != lastDVanna)
                                {
                                    position.Ori_DVanna = lastDVanna;
                                    position.DVanna = TCoreConvertToDecimal(position.Symbol, position.Ori_DVanna);
                                    position.DVannaString = ConvertToDollarGreeksString(position.Ori_DVanna);
                                }
                                if (position.Ori_PctDVanna != lastDPctVanna)
                                {
                                    position.Ori_PctDVanna = lastDPctVanna;
                                    position.PctDVanna = TCoreConvertToDecimal(position.Symbol, position.Ori_PctDVanna);
                                    position.PctDVannaString = ConvertToDollarGreeksString(position.Ori_PctDVanna);
                                }
                                if (position.Ori_DVomma != lastDVomma)
                                {
                                    position.Ori_DVomma = lastDVomma;
                                    position.DVomma = TCoreConvertToDecimal(position.Symbol, position.Ori_DVomma);
                                    position.DVommaString = ConvertToDollarGreeksString(position.Ori_DVomma);
                                }
                                // Speed is the only Greek rescaled before conversion: a raw value
                                // is divided by 100 with integer division, e.g. 12399 becomes 123
                                // and -12399 becomes -123. long.MinValue is passed through
                                // unchanged so the converters still receive that marker.
                                // Ori_DSpeed keeps the undivided value, so the next comparison is
                                // made against the raw number.
                                if (position.Ori_DSpeed != lastDSpeed)
                                {
                                    position.Ori_DSpeed = lastDSpeed;
                                    Int64 tempV = position.Ori_DSpeed;
                                    tempV = (tempV == long.MinValue) ? tempV : (tempV / 100);
                                    position.DSpeed = TCoreConvertToDecimal(position.Symbol, tempV);
                                    position.DSpeedString = ConvertToDollarGreeksString(tempV);
                                }
                                if (position.Ori_DZomma != lastDZomma)
                                {
                                    position.Ori_DZomma = lastDZomma;
                                    position.DZomma = TCoreConvertToDecimal(position.Symbol, position.Ori_DZomma);
                                    position.DZommaString = ConvertToDollarGreeksString(position.Ori_DZomma);
                                }

                                // Time values are read under item names without the $ prefix, but
                                // they are still formatted with ConvertToDollarGreeksString like
                                // the Greeks.
                                long lastDTimeValue = curPosition.GetItemVal("TimeValue");
                                long lastDLongTimeValue = curPosition.GetItemVal("LongTimeValue");
                                long lastDShortTimeValue = curPosition.GetItemVal("ShortTimeValue");
                                long lastDTdTimeValue = curPosition.GetItemVal("TdTimeValue");
                                long lastDYdTimeValue = curPosition.GetItemVal("YdOrgTimeValue");
                                if (position.Ori_TimeValue != lastDTimeValue)
                                {
                                    position.Ori_TimeValue = lastDTimeValue;
                                    position.TimeValue = TCoreConvertToDecimal(position.Symbol, position.Ori_TimeValue);
                                    position.TimeValueString = ConvertToDollarGreeksString(position.Ori_TimeValue);
                                }
                                if (position.Ori_LongTimeValue != lastDLongTimeValue)
                                {
                                    position.Ori_LongTimeValue = lastDLongTimeValue;
                                    position.LongTimeValue = TCoreConvertToDecimal(position.Symbol, position.Ori_LongTimeValue);
                                    position.LongTimeValueString = ConvertToDollarGreeksString(position.Ori_LongTimeValue);
                                }
                                if (position.Ori_ShortTimeValue != lastDShortTimeValue)
                                {
                                    position.Ori_ShortTimeValue = lastDShortTimeValue;
                                    position.ShortTimeValue = TCoreConvertToDecimal(position.Symbol, position.Ori_ShortTimeValue);
                                    position.ShortTimeValueString = ConvertToDollarGreeksString(position.Ori_ShortTimeValue);
                                }
                                if (position.Ori_TdTimeValue != lastDTdTimeValue)
                                {
                                    position.Ori_TdTimeValue = lastDTdTimeValue;
                                    position.TdTimeValue = TCoreConvertToDecimal(position.Symbol, position.Ori_TdTimeValue);
                                    position.TdTimeValueString = ConvertToDollarGreeksString(position.Ori_TdTimeValue);
                                }
                                if (position.Ori_YdTimeValue != lastDYdTimeValue)
                                {
                                    position.Ori_YdTimeValue = lastDYdTimeValue;
                                    position.YdTimeValue = TCoreConvertToDecimal(position.Symbol, position.Ori_YdTimeValue);
                                    position.YdTimeValueString = ConvertToDollarGreeksString(position.Ori_YdTimeValue);
                                }
                                #endregion
                            }

                            // GetWorkingQty runs for every type 14 record that reaches this point,
                            // whether or not either update ID changed.
                            GetWorkingQty(position);
                            #region 買賣每口金額費用, 當日平倉損益, 平倉損益
                            // Estimated commission and close profits are refreshed on every type
                            // 14 record, outside both change checks. The record is still only sent
                            // on when bRtUpdate or bGreeksUpdate is true.
                            long estCommission = curPosition.GetItemVal("EstCommission");
                            position.EstCommission = TCoreConvertToDecimal(position.Symbol, estCommission);
                            position.EstCommissionString = TCoreConvertToDisplay(position.Symbol, estCommission, -3);

                            // Close profit by trade and by date come from typed properties, and
                            // both get the -3 display form.
                            long closeProfitTrade = curPosition.CloseProfitByTrade;
                            long closeProfit = curPosition.CloseProfitByDate;
                            position.CloseProfitByTrade = TCoreConvertToDecimal(position.Symbol, closeProfitTrade);
                            position.CloseProfitByDate = TCoreConvertToDecimal(position.Symbol, closeProfit);

                            position.CloseProfitByTradeString = TCoreConvertToDisplay(position.Symbol, closeProfitTrade, -3);
                            position.CloseProfitByDateString = TCoreConvertToDisplay(position.Symbol, closeProfit, -3);
                            #endregion
                        }
                        #endregion
                        else
                        {
                            #region get account postion
                            // Every type other than 14 arrives here: 7, 8, the sim query type, and
                            // any other type with a non-zero count that was not filtered earlier.
                            position.iUpdateType = type;

                            // Transaction time is filled for every type except 8. It starts as
                            // local DateTime.Now and is replaced only when neither the date nor
                            // the time is int.MinValue.
                            if (type != 8)
                            {
                                DateTime transactionTime = DateTime.Now;
                                try
                                {
                                    int transactDate = curPosition.TransactDate;
                                    int transactTime = curPosition.TransactTime;
                                    if (transactDate != int.MinValue && transactTime != int.MinValue)
                                    {
                                        // The date is split as yyyyMMdd and the time as HHmmss
                                        // using integer division, e.g. time 93015 gives hour 9,
                                        // minute 30 and second 15, and the result is marked UTC.
                                        // Parts out of range make the constructor throw. The empty
                                        // catch swallows that, leaving DateTime.Now in place.
                                        transactionTime = new DateTime(
                                             transactDate / 10000,
                                            (transactDate % 10000) / 100,
                                             transactDate % 100,
                                             transactTime / 10000,
                                            (transactTime % 10000) / 100,
                                             transactTime % 100, DateTimeKind.Utc);
                                    }

                                }
                                catch (Exception) { }
                                position.TransactionTimeUTC = transactionTime;
                            }

                            // Identity fields are set unconditionally, so a record can be keyed
                            // and routed even when only its Greeks changed.
                            position.Key = keyPositionAcct;
                            position.BrokerID = brokerID;	//券商Id
                            position.AccountID = accountID;	//币种帐户Id
                            position.Exchange = exchange;	/*交易所*/
                            position.Symbol = symbol;		/*合约代码*/
                            //TradeSymbol 使用 Instrument 帶交易合約代碼
                            position.TradeSymbol = curPosition.GetItemData("Instrument");

                            string acctPositionUpdID_old = "";
                            // Same RtUptID check as on the type 14 path, but simulated queries use
                            // _dctSimKeyToRtUpdID. A sim record and a real record with the same
                            // key therefore never overwrite each other's last ID. Every other type
                            // here uses the shared _dctPosKeyToRtUpdID.
                            string acctPositionUpdID_cur = curPosition.GetItemData("RtUptID");
                            if (type != (int)I4Define.I4Request.QuerySimPosition)
                            {
                                if (_dctPosKeyToRtUpdID.ContainsKey(keyPositionAcct))
                                {
                                    acctPositionUpdID_old = _dctPosKeyToRtUpdID[keyPositionAcct];
                                }
                                _dctPosKeyToRtUpdID[keyPositionAcct] = acctPositionUpdID_cur;
                            }
                            else
                            {
                                if (_dctSimKeyToRtUpdID.ContainsKey(keyPositionAcct))
                                {
                                    acctPositionUpdID_old = _dctSimKeyToRtUpdID[keyPositionAcct];
                                }
                                _dctSimKeyToRtUpdID[keyPositionAcct] = acctPositionUpdID_cur;
                            }

                            // Equal IDs leave bRtUpdate false and skip the account block. For type
                            // 8 that flag is forced back to true further down.
                            if (acctPositionUpdID_old == acctPositionUpdID_cur)
                            {
                                position.bRtUpdate = false;
                            }
                            else
                            {
                                position.bRtUpdate = true;

                                #region 帳戶資料

                                // Names, legs, spread fields, expiry, strikes and sides are filled
                                // only when RtUptID changed; an unchanged record keeps the
                                // Position's initial values for them.
                                position.LoginID = curPosition.LoginID;/*交易帳戶Id*/
                                position.UserName = curPosition.UserName;
                                position.BrokerName = curPosition.BrokerName;
                                position.AccountName = curPosition.AccountName;
                                position.ShowAccount = showAccount;	/*帐户显示名称*/
                                position.SymbolType = GetSymbolType(securityType);
                                position.SymbolA = curPosition.SymbolA;
                                position.SymbolB = curPosition.SymbolB;
                                // SpreadType is stored here as read. The type 8 branch later
                                // replaces an empty value with "0".
                                position.SpreadType = curPosition.GetItemData("SpreadType");
                                position.SpreadTypeString = curPosition.GetItemData("SpreadTypeString");
                                position.Security = curPosition.Security;
                                position.Security2 = curPosition.Security2;

                                position.Month = curPosition.Month;
                                position.Month2 = curPosition.Month2;
                                position.CallPut = curPosition.CallPut;
                                position.CallPut2 = curPosition.CallPut2;

                                position.Strike = curPosition.StrikePrice;
                                // The strike display uses the value already stored in
                                // position.Strike, which was assigned from the record on the line
                                // above.
                                position.StrikeString = TCoreConvertToDisplay(position.Symbol, position.Strike, -1);
                                position.Strike2 = curPosition.StrikePrice2;
                                position.Strike2String = TCoreConvertToDisplay(position.Symbol, position.Strike2, -1);
                                // IsMultiLegs is set only when the ID changed; the type 8 branch
                                // sets it to true unconditionally.
                                position.IsMultiLegs = bMuiltLegs;

                                // GetBSType maps the record's side and both leg sides. BuySell is
                                // a localized resource with a Chinese buy or sell fallback, and
                                // stays empty for any other side.
                                position.BSType = GetBSType(curPosition.Side);
                                position.BSType1 = GetBSType(curPosition.Side1);
                                position.BSType2 = GetBSType(curPosition.Side2);
                                if (position.BSType == BSType.Buy)
                                {
                                    position.BuySell = I4Framework.Func.GetResource("TradeReport.k30", "买").ToString();
                                }
                                else if (position.BSType == BSType.Sell)
                                {
                                    position.BuySell = I4Framework.Func.GetResource("TradeReport.k31", "卖").ToString();
                                }
                                else
                                {
                                    position.BuySell = "";
                                }
                                #endregion
                            }
                            #endregion

                            // The type-specific part follows: type 8 fills combination data, type
                            // 7 fills full quantity, price and profit data, and the sim query type
                            // only refreshes values on a Greeks change.
                            if (type == 8)
                            {
                                // Type 8 records are dropped unless the symbol contains one of the
                                // three markers and at least one of long, short or total quantity
                                // is above zero. For a dropped record the RtUptID dictionary has
                                // already been updated above.
                                if (!(curPosition.Symbol.Contains("TC.F2") || curPosition.Symbol.Contains("TC.O2") || curPosition.Symbol.Contains("TC.FO"))
                                    || (curPosition.SumLongQty <= 0 && curPosition.SumShortQty <= 0 && curPosition.Quantity <= 0))/*跳過非組合部位*/
                                {
                                    continue;
                                }

                                #region 組合(組合腳)部位相關
                                // bRtUpdate is forced true, so every kept type 8 record goes
                                // through product naming and the underlying lookup and is always
                                // sent. The account block above still ran only if the ID had
                                // really changed.
                                position.bRtUpdate = true;
                                position.IsMultiLegs = true;

                                position.SymbolA = curPosition.SymbolA;
                                // SymbolA and SymbolB are copied again regardless of the earlier
                                // change check, so the fallback below always sees the record's
                                // current legs.
                                position.SymbolB = curPosition.SymbolB;
                                //fill SymbolA, SymbolB for compatible
                                if (string.IsNullOrEmpty(position.SymbolA) || string.IsNullOrEmpty(position.SymbolB))
                                {
                                    string SymbolA = position.SymbolA;
                                    string SymbolB = position.SymbolB;
                                    GetSymbolAB(position.Symbol, ref SymbolA, ref SymbolB);
                                    position.SymbolA = SymbolA;
                                    position.SymbolB = SymbolB;
                                }

                                // An empty SpreadType is stored as "0" on this path. The
                                // product-name cache key below includes this value, so it affects
                                // which cache entry the record hits.
                                string SpreadType = curPosition.GetItemData("SpreadType");
                                if (SpreadType == "")
                                    SpreadType = "0";

                                string SpreadTypeString = curPosition.GetItemData("SpreadTypeString");

                                position.SpreadType = SpreadType;
                                position.SpreadTypeString = SpreadTypeString;

                                // OptCombID is what KeyFormat2 used for multi-leg keys, so it ties
                                // this record to its update-ID entries.
                                string OptCombID = curPosition.GetItemData("OptCombID");   //組合編號
                                string OptCombCode = curPosition.GetItemData("OptCombCode");

                                // OptCombCode falls back to the "GroupCode" item when empty.
                                if (OptCombCode == "")
                                    OptCombCode = curPosition.GetItemData("GroupCode");


                                position.OptCombID = OptCombID;
                                position.OptCombCode = OptCombCode;
                                string OptCombCodeString = "";
                                // The combination label is looked up as the resource
                                // "OptCombCodeString.<code>.<third dot segment>", tried on Symbol
                                // first, then SymbolA, then SymbolB. For example, symbol "A.B.C.D"
                                // with code "X" looks up "OptCombCodeString.X.C". A symbol with
                                // fewer than three segments is skipped, and each later try runs
                                // only if the earlier ones produced nothing.
                                if (!string.IsNullOrEmpty(position.Symbol))
                                {
                                    string[] mySymbol = position.Symbol.Split('.');
                                    if (mySymbol.Length >= 3)
                                    {
                                        OptCombCodeString = I4Framework.Func.GetResource("OptCombCodeString." + OptCombCode + "." + mySymbol[2], "").ToString();
                                    }
                                }

                                if (string.IsNullOrEmpty(OptCombCodeString) && !string.IsNullOrEmpty(position.SymbolA))
                                {

                                    string[] mySymbol = position.SymbolA.Split('.');
                                    if (mySymbol.Length >= 3)
                                    {
                                        OptCombCodeString = I4Framework.Func.GetResource("OptCombCodeString." + OptCombCode + "." + mySymbol[2], "").ToString();
                                    }
                                }

                                if (string.IsNullOrEmpty(OptCombCodeString) && !string.IsNullOrEmpty(position.SymbolB))
                                {

                                    string[] mySymbol = position.SymbolB.Split('.');
                                    if (mySymbol.Length >= 3)
                                    {
                                        OptCombCodeString = I4Framework.Func.GetResource("OptCombCodeString." + OptCombCode + "." + mySymbol[2], "").ToString();
                                    }
                                }

                                if (string.IsNullOrEmpty(OptCombCodeString))
                                {
                                    // The last fallback drops the segment and passes the code
                                    // itself as the default value for the resource lookup.
                                    OptCombCodeString = I4Framework.Func.GetResource("OptCombCodeString." + OptCombCode, OptCombCode).ToString();
                                }


                                //組合可下單數
                                position.OptCombEnableAmount = (int)curPosition.GetItemVal("OptCombEnableAmount");

                                //多方標準組合自成平倉量
                                position.LongSelfCloseVolume = (int)curPosition.GetItemVal("LongSelfCloseVolume");
                                //空方標準組合自成平倉量
                                position.ShortSelfCloseVolume = (int)curPosition.GetItemVal("ShortSelfCloseVolume");

                                // The resolved label is stored only after all fallbacks have run,
                                // so it reflects whichever lookup succeeded first.
                                position.OptCombCodeString = OptCombCodeString;
                                Position p = position;
                                {
                                    p.HedgeFlag = curPosition.GetItemData("HedgeFlag");
                                    p.HedgeFlag2 = curPosition.GetItemData("HedgeFlag2");
                                }
                                // Split margin and used margin are converted with the symbol and
                                // displayed with -3, like the other amounts.
                                long splitMargin = curPosition.GetItemVal("SplitMargin");
                                position.SplitMargin = TCoreConvertToDecimal(position.Symbol, splitMargin);
                                position.SplitMarginString = TCoreConvertToDisplay(position.Symbol, splitMargin, -3);
                                long usedMargin = curPosition.UsedMargin;
                                position.UsedMargin = TCoreConvertToDecimal(position.Symbol, usedMargin);
                                position.UsedMarginString = TCoreConvertToDisplay(position.Symbol, usedMargin, -3);
                                // Quantity is signed by side: side 1 keeps the total and any other
                                // side negates it, e.g. a total of 3 on side 2 gives -3.
                                position.Quantity = (curPosition.Side == 1) ? iTotalQty : iTotalQty * (-1);

                                // The long and short sums are rebuilt from the total, so at most
                                // one of them is non-zero, and both are zero for a side other than
                                // 1 or 2. The raw sums read earlier are discarded on this path.
                                iLongQty = (curPosition.Side == 1) ? iTotalQty : 0;
                                iShortQty = (curPosition.Side == 2) ? iTotalQty : 0;
                                position.SumLongQty = iLongQty;
                                position.SumShortQty = iShortQty;
                                #endregion
                            }
                            else if (type == 7)
                            {
                                // Type 7 fills its quantity, cost, margin and price fields only
                                // when RtUptID changed.
                                if (position.bRtUpdate)
                                {
                                    // OpenDateUTC is copied as-is from the record's OpenDate
                                    // property.
                                    position.OpenDateUTC = curPosition.OpenDate;

                                    position.OpenVolume = curPosition.OpenVolume;
                                    position.CloseVolume = curPosition.CloseVolume;

                                    // Each amount is read raw, converted to decimal now, and kept
                                    // in a local so the display strings further down use the same
                                    // raw value.
                                    long openValue = curPosition.OpenAmount;
                                    position.OpenAmount = TCoreConvertToDecimal(position.Symbol, openValue);
                                    long closeValue = curPosition.CloseAmount;
                                    position.CloseAmount = TCoreConvertToDecimal(position.Symbol, closeValue);
                                    long estcommission = curPosition.Commission;
                                    position.Commission = TCoreConvertToDecimal(position.Symbol, estcommission);
                                    long usedMargin = curPosition.UsedMargin;
                                    position.UsedMargin = TCoreConvertToDecimal(position.Symbol, usedMargin);
                                    long preMargin = curPosition.PreMargin;
                                    position.PreMargin = TCoreConvertToDecimal(position.Symbol, preMargin);
                                    long frozenMargin = curPosition.FrozenMargin;
                                    position.FrozenMargin = TCoreConvertToDecimal(position.Symbol, frozenMargin);
                                    // Settlement and previous settlement prices are read into
                                    // locals with cost-style names. They are displayed with -1,
                                    // like strikes, while amounts use -3.
                                    long forzenCost = curPosition.SettlementPrice;
                                    position.SettlementPrice = TCoreConvertToDecimal(position.Symbol, forzenCost);
                                    long preClosePrice = curPosition.PrevSettlementPrice;
                                    position.PrevSettlementPrice = TCoreConvertToDecimal(position.Symbol, preClosePrice);
                                    long forzenLongCost = curPosition.LongFrozenAmount;
                                    position.LongFrozenAmount = TCoreConvertToDecimal(position.Symbol, forzenLongCost);
                                    long forzenShortCost = curPosition.ShortFrozenAmount;
                                    position.ShortFrozenAmount = TCoreConvertToDecimal(position.Symbol, forzenShortCost);
                                    // The client currency comes from a named item, while Currency
                                    // takes the typed CurrencyToSystem property.
                                    position.CurrencyToClient = curPosition.GetItemData("CurrencyToClient");
                                    position.Currency = curPosition.CurrencyToSystem;

                                    position.OpenAmountString = TCoreConvertToDisplay(position.Symbol, openValue, -3);
                                    position.CloseAmountString = TCoreConvertToDisplay(position.Symbol, closeValue, -3);
                                    position.CommissionString = TCoreConvertToDisplay(position.Symbol, estcommission, -3);
                                    position.UsedMarginString = TCoreConvertToDisplay(position.Symbol, usedMargin, -3);
                                    position.PreMarginString = TCoreConvertToDisplay(position.Symbol, preMargin, -3);
                                    position.FrozenMarginString = TCoreConvertToDisplay(position.Symbol, frozenMargin, -3);
                                    position.SettlementPriceString = TCoreConvertToDisplay(position.Symbol, forzenCost, -1);
                                    position.PrevSettlementPriceString = TCoreConvertToDisplay(position.Symbol, preClosePrice, -1);
                                    position.LongFrozenAmountString = TCoreConvertToDisplay(position.Symbol, forzenLongCost, -3);
                                    position.ShortFrozenAmountString = TCoreConvertToDisplay(position.Symbol, forzenShortCost, -3);

                                    position.HedgeFlag = curPosition.GetItemData("HedgeFlag");
                                    // Quantity is signed by side as on the type 8 path. SumLongQty
                                    // and SumShortQty, however, keep the raw sums read before the
                                    // branch.
                                    position.Quantity = (curPosition.Side == 1) ? iTotalQty : iTotalQty * (-1);
                                    position.Covered = curPosition.Covered;
                                    position.SumLongQty = iLongQty;		/*总的多头持仓*/
                                    position.SumShortQty = iShortQty;		/*总的空头持仓*/
                                    // Combination long and short quantities are read here because
                                    // the net-quantity rule below subtracts them for some
                                    // exchanges.
                                    position.CombLongPosition = ((int)curPosition.GetItemVal("CombLongPosition"));
                                    position.CombShortPosition = ((int)curPosition.GetItemVal("CombShortPosition"));
                                    position.TodayLongQty = curPosition.TodayLongQty; /*今日多方数量*/
                                    position.TodayShortQty = curPosition.TodayShortQty;/*今日空方数量*/
                                    position.YdLongQty = curPosition.YdLongQty; /*昨日多方数量（昨日持仓量 = 昨多 + 昨空）*/
                                    position.YdShortQty = curPosition.YdShortQty;/*昨日空方数量*/
                                    position.WorkingLong = curPosition.WorkingLong; /*挂单多方数量*/
                                    position.WorkingShort = curPosition.WorkingShort;/*挂单空方数量*/

                                    position.TodayBuyQty = curPosition.TdBuyQty;
                                    position.TodaySellQty = curPosition.TdSellQty;
                                    position.TodayTotalQty = curPosition.TdTotalQty;
                                    position.LongFrozen = curPosition.LongFrozen;/*多方冻结*/
                                    position.ShortFrozen = curPosition.ShortFrozen;/*空方冻结*/
                                    // Available quantities come from the values read before the
                                    // branch; they are written again later for every type 7
                                    // record.
                                    position.LongAvailable = iLongAvable; /*多方可下数量*/
                                    position.ShortAvailable = iShortAvable;/*空方可下数量*/
                                    // TodayNetQty, TodayQty and YQty are all simple differences.
                                    // YQty uses the typed Yd properties, while YdOrgQty uses the
                                    // YdOrg items, so the two yesterday figures can differ.
                                    position.TodayNetQty = position.TodayBuyQty - position.TodaySellQty;
                                    position.TodayQty = (position.TodayLongQty - position.TodayShortQty);
                                    position.YQty = (curPosition.YdLongQty - curPosition.YdShortQty);
                                    position.YdOrgLongQty = ((int)curPosition.GetItemVal("YdOrgLongQty"));
                                    position.YdOrgShortQty = ((int)curPosition.GetItemVal("YdOrgShortQty"));
                                    position.YdOrgQty = position.YdOrgLongQty - position.YdOrgShortQty;
                                    // For symbols starting with "TC.S", net quantity is available
                                    // long plus working short, and NetSide is always 1. Any other
                                    // symbol uses |long - short| with the side of the larger one.
                                    if (position.Symbol.StartsWith("TC.S"))
                                    {
                                        position.NetQty = position.LongAvailable + position.WorkingShort;
                                        position.NetSide = 1;
                                    }
                                    else
                                    {
                                        int longQty = position.SumLongQty;
                                        int shortQty = position.SumShortQty;
                                        // For symbols containing ".SSE." or ".SZSE.", positive
                                        // combination quantities are taken off each side first.
                                        // For example, long 10, short 4 and CombLongPosition 3
                                        // give a long of 7, NetQty 3 and NetSide 1. When both
                                        // sides are equal, NetSide is not assigned at all.
                                        if (position.Symbol.Contains(".SSE.") || position.Symbol.Contains(".SZSE."))
                                        {
                                            if (position.CombLongPosition > 0)
                                            {
                                                longQty = longQty - position.CombLongPosition;
                                            }
                                            if (position.CombShortPosition > 0)
                                            {
                                                shortQty = shortQty - position.CombShortPosition;
                                            }
                                        }

                                        position.NetQty = Math.Abs(longQty - shortQty);
                                        if (longQty > shortQty) position.NetSide = 1;
                                        else if (shortQty > longQty) position.NetSide = 2;
                                    }
                                    // Today's open and close quantities come from named items, as
                                    // on the type 14 path.
                                    position.TdOpenQty = ((int)curPosition.GetItemVal("TdOpenQty"));
                                    position.TdCloseQty = ((int)curPosition.GetItemVal("TdCloseQty"));
                                    // Average and open prices are displayed with -2. That is
                                    // distinct from the -3 used for amounts and the -1 used for
                                    // strikes and settlement prices.
                                    long averagePrice = curPosition.AvgPrice; /*平均成本*/
                                    position.AveragePrice = TCoreConvertToDecimal(position.Symbol, averagePrice);
                                    long openPrice = curPosition.OpenPrice;
                                    position.OpenPrice = TCoreConvertToDecimal(position.Symbol, openPrice);
                                    long longAveragePrice = curPosition.LongAvgPrice; /*多头平均成本*/
                                    position.LongAvgPrice = TCoreConvertToDecimal(position.Symbol, longAveragePrice);
                                    long shortAveragePrice = curPosition.ShortAvgPrice; /*空头平均成本*/
                                    position.ShortAvgPrice = TCoreConvertToDecimal(position.Symbol, shortAveragePrice);
                                    long longOpenPrice = curPosition.GetItemVal("LongOpenPrice"); /*多头开仓均价*/
                                    position.LongOpenPrice = TCoreConvertToDecimal(position.Symbol, longOpenPrice);
                                    long shortOpenPrice = curPosition.GetItemVal("ShortOpenPrice"); /*空头开仓均价*/
                                    position.ShortOpenPrice = TCoreConvertToDecimal(position.Symbol, shortOpenPrice);
                                    long todayBuyAveragePrice = curPosition.GetItemVal("TdBuyAvgPrice"); /*当日多头平均成本*/
                                    position.TodayBuyAvgPrice = TCoreConvertToDecimal(position.Symbol, todayBuyAveragePrice);
                                    long todaySellAveragePrice = curPosition.GetItemVal("TdSellAvgPrice");  /*当日空头平均成本*/
                                    position.TodaySellAvgPrice = TCoreConvertToDecimal(position.Symbol, todaySellAveragePrice);
                                    long todayNetAveragePrice = curPosition.GetItemVal("TdNetAvgPrice");  /*当日净订单平均成本*/
                                    position.TodayNetAvgPrice = TCoreConvertToDecimal(position.Symbol, todayNetAveragePrice);
                                    // OpenCost and PositionCost are also converted in the Greeks
                                    // block further down, so the percentages there work even when
                                    // this block was skipped.
                                    long openCost = curPosition.OpenCost;  /*持仓均价成本*/
                                    position.OpenCost = TCoreConvertToDecimal(position.Symbol, openCost);
                                    long positionCost = curPosition.PositionCost;  /*合约价值*/
                                    position.PositionCost = TCoreConvertToDecimal(position.Symbol, positionCost);
                                    // TdBuyAvgPrice and TdSellAvgPrice are read a second time into
                                    // separate fields, so the TodayXxx and TdXxx properties hold
                                    // the same raw items.
                                    long todayBuyAveragePrice2 = curPosition.GetItemVal("TdBuyAvgPrice");
                                    position.TdBuyAvgPrice = TCoreConvertToDecimal(position.Symbol, todayBuyAveragePrice2);
                                    long todaySellAveragePrice2 = curPosition.GetItemVal("TdSellAvgPrice");
                                    position.TdSellAvgPrice = TCoreConvertToDecimal(position.Symbol, todaySellAveragePrice2);

                                    position.AveragePriceString = TCoreConvertToDisplay(position.Symbol, averagePrice, -2);
                                    position.OpenPriceString = TCoreConvertToDisplay(position.Symbol, openPrice, -2);
                                    position.LongAvgPriceString = TCoreConvertToDisplay(position.Symbol, longAveragePrice, -2);
                                    position.ShortAvgPriceString = TCoreConvertToDisplay(position.Symbol, shortAveragePrice, -2);
                                    position.LongOpenPriceString = TCoreConvertToDisplay(position.Symbol, longOpenPrice, -2);
                                    position.ShortOpenPriceString = TCoreConvertToDisplay(position.Symbol, shortOpenPrice, -2);
                                    position.TodayBuyAvgPriceString = TCoreConvertToDisplay(position.Symbol, todayBuyAveragePrice, -2);
                                    position.TodaySellAvgPriceString = TCoreConvertToDisplay(position.Symbol, todaySellAveragePrice, -2);
                                    position.TodayNetAvgPriceString = TCoreConvertToDisplay(position.Symbol, todayNetAveragePrice, -2);
                                    position.OpenCostString = TCoreConvertToDisplay(position.Symbol, openCost, -3);
                                    position.PositionCostString = TCoreConvertToDisplay(position.Symbol, positionCost, -3);
                                    position.TdBuyAvgPriceString = TCoreConvertToDisplay(position.Symbol, todayBuyAveragePrice2, -2);
                                    position.TdSellAvgPriceString = TCoreConvertToDisplay(position.Symbol, todaySellAveragePrice2, -2);
                                }

                                // The type 7 Greeks/PnL change check uses the same GreeksUptID
                                // dictionary as type 14. A changed ID refreshes every profit, PnL
                                // and theoretical figure below, but not the dollar Greeks, which
                                // are handled after the branch.
                                string posGreeksUpdID_old = "";
                                string posGreeksUpdID_cur = curPosition.GetItemData("GreeksUptID");
                                if (_dctPosKeyToGreeksUpdID.ContainsKey(keyPositionAcct))
                                {
                                    posGreeksUpdID_old = _dctPosKeyToGreeksUpdID[keyPositionAcct];
                                }
                                _dctPosKeyToGreeksUpdID[keyPositionAcct] = posGreeksUpdID_cur;
                                if (posGreeksUpdID_cur == posGreeksUpdID_old)
                                {
                                    position.bGreeksUpdate = false;
                                }
                                else
                                {
                                    position.bGreeksUpdate = true;

                                    #region 損益資料
                                    // Float and close profits, by date and by trade, plus the long
                                    // and short splits, each go through decimal conversion and -3
                                    // display.
                                    long floatProfitByDate = curPosition.GetItemVal("FloatProfitByDate");
                                    long floatProfitByTrade = curPosition.GetItemVal("FloatProfitByTrade");
                                    long closeProfitTrade = curPosition.CloseProfitByTrade;
                                    long closeProfit = curPosition.CloseProfitByDate;
                                    long todayProfit = curPosition.GetItemVal("TodayProfit");
                                    long totalProfit = curPosition.GetItemVal("TotalProfit");
                                    long longFloatProfitByDate = curPosition.GetItemVal("LongFloatProfitByDate");
                                    long shortFloatProfitByDate = curPosition.GetItemVal("ShortFloatProfitByDate");
                                    long longFloatProfitByTrade = curPosition.GetItemVal("LongFloatProfitByTrade");
                                    long shortFloatProfitByTrade = curPosition.GetItemVal("ShortFloatProfitByTrade");
                                    // Used margin is refreshed here as well, so it updates on a
                                    // Greeks change even when the account block was skipped.
                                    long usedMargin = curPosition.UsedMargin;
                                    position.UsedMargin = TCoreConvertToDecimal(position.Symbol, usedMargin);
                                    position.UsedMarginString = TCoreConvertToDisplay(position.Symbol, usedMargin, -3);

                                    position.FloatProfitByDate = TCoreConvertToDecimal(position.Symbol, floatProfitByDate);
                                    position.FloatProfitByTrade = TCoreConvertToDecimal(position.Symbol, floatProfitByTrade);
                                    position.CloseProfitByTrade = TCoreConvertToDecimal(position.Symbol, closeProfitTrade);
                                    position.CloseProfitByDate = TCoreConvertToDecimal(position.Symbol, closeProfit);
                                    position.TodayProfit = TCoreConvertToDecimal(position.Symbol, todayProfit);
                                    position.TotalProfit = TCoreConvertToDecimal(position.Symbol, totalProfit);
                                    position.LongFloatProfitByDate = TCoreConvertToDecimal(position.Symbol, longFloatProfitByDate);
                                    position.ShortFloatProfitByDate = TCoreConvertToDecimal(position.Symbol, shortFloatProfitByDate);
                                    position.LongFloatProfitByTrade = TCoreConvertToDecimal(position.Symbol, longFloatProfitByTrade);
                                    position.ShortFloatProfitByTrade = TCoreConvertToDecimal(position.Symbol, shortFloatProfitByTrade);

                                    position.FloatProfitByDateString = TCoreConvertToDisplay(position.Symbol, floatProfitByDate, -3);
                                    position.FloatProfitByTradeString = TCoreConvertToDisplay(position.Symbol, floatProfitByTrade, -3);
                                    position.CloseProfitByTradeString = TCoreConvertToDisplay(position.Symbol, closeProfitTrade, -3);
                                    position.CloseProfitByDateString = TCoreConvertToDisplay(position.Symbol, closeProfit, -3);
                                    position.TodayProfitString = TCoreConvertToDisplay(position.Symbol, todayProfit, -3);
                                    position.TotalProfitString = TCoreConvertToDisplay(position.Symbol, totalProfit, -3);
                                    position.LongFloatProfitByDateString = TCoreConvertToDisplay(position.Symbol, longFloatProfitByDate, -3);
                                    position.ShortFloatProfitByDateString = TCoreConvertToDisplay(position.Symbol, shortFloatProfitByDate, -3);
                                    position.LongFloatProfitByTradeString = TCoreConvertToDisplay(position.Symbol, longFloatProfitByTrade, -3);
                                    position.ShortFloatProfitByTradeString = TCoreConvertToDisplay(position.Symbol, shortFloatProfitByTrade, -3);

                                    // The PnL figures use the same item names and conversions as
                                    // the type 14 path, so both types produce comparable fields.
                                    long pnl = curPosition.GetItemVal("PnL");
                                    long pnl_Today_BS = curPosition.GetItemVal("TdBSPnL");
                                    long pnl_Today_Buy = curPosition.GetItemVal("TdBuyPnL");
                                    long pnl_Today_Sell = curPosition.GetItemVal("TdSellPnL");
                                    long pnl_Yd_Org = curPosition.GetItemVal("YdOrgPnL");
                                    long pnl_Yd_Org_Long = curPosition.GetItemVal("YdOrgLongPnL");
                                    long pnl_Yd_Org_Short = curPosition.GetItemVal("YdOrgShortPnL");

                                    position.PnL = TCoreConvertToDecimal(position.Symbol, pnl);
                                    position.TdBSPnL = TCoreConvertToDecimal(position.Symbol, pnl_Today_BS);
                                    position.TdBuyPnL = TCoreConvertToDecimal(position.Symbol, pnl_Today_Buy);
                                    position.TdSellPnL = TCoreConvertToDecimal(position.Symbol, pnl_Today_Sell);
                                    position.YdOrgPnL = TCoreConvertToDecimal(position.Symbol, pnl_Yd_Org);
                                    position.YdOrgLongPnL = TCoreConvertToDecimal(position.Symbol, pnl_Yd_Org_Long);
                                    position.YdOrgShortPnL = TCoreConvertToDecimal(position.Symbol, pnl_Yd_Org_Short);

                                    position.PnLString = TCoreConvertToDisplay(position.Symbol, pnl, -3);
                                    position.TdBSPnLString = TCoreConvertToDisplay(position.Symbol, pnl_Today_BS, -3);
                                    position.TdBuyPnLString = TCoreConvertToDisplay(position.Symbol, pnl_Today_Buy, -3);
                                    position.TdSellPnLString = TCoreConvertToDisplay(position.Symbol, pnl_Today_Sell, -3);
                                    position.YdOrgPnLString = TCoreConvertToDisplay(position.Symbol, pnl_Yd_Org, -3);
                                    position.YdOrgLongPnLString = TCoreConvertToDisplay(position.Symbol, pnl_Yd_Org_Long, -3);
                                    position.YdOrgShortPnLString = TCoreConvertToDisplay(position.Symbol, pnl_Yd_Org_Short, -3);

                                    //仓位Delta
                                    Int64 delta = curPosition.GetItemVal("PosDelta");

                                    // Same PosDelta rule: long.MinValue becomes 0, otherwise raw /
                                    // 10^10 rounded to 4 places away from zero.
                                    if (delta != long.MinValue)
                                    {
                                        position.PosDelta = Math.Round(((decimal)delta / 10000000000), 4, MidpointRounding.AwayFromZero);
                                    }
                                    else
                                    {
                                        position.PosDelta = 0;
                                    }

                                    // Today's and yesterday's deltas use the symbol-based
                                    // conversion, not the 10^10 scaling.
                                    long posDelta_Today = curPosition.GetItemVal("TdPosDelta");
                                    position.TdPosDelta = TCoreConvertToDecimal(position.Symbol, posDelta_Today);
                                    long posDelta_Yd = curPosition.GetItemVal("YdOrgPosDelta");
                                    position.YdPosDelta = TCoreConvertToDecimal(position.Symbol, posDelta_Yd);

                                    // Theoretical PnL fields are converted with the symbol and
                                    // displayed with -3.
                                    long theoPnL = curPosition.GetItemVal("TheoPnL");
                                    position.TheoPnL = TCoreConvertToDecimal(position.Symbol, theoPnL);
                                    long theoPnL_Today_BS = curPosition.GetItemVal("TdBSTheoPnL");
                                    position.TdBSTheoPnL = TCoreConvertToDecimal(position.Symbol, theoPnL_Today_BS);
                                    long theoPnL_Today_Buy = curPosition.GetItemVal("TdBuyTheoPnL");
                                    position.TdBuyTheoPnL = TCoreConvertToDecimal(position.Symbol, theoPnL_Today_Buy);
                                    long theoPnL_Today_Sell = curPosition.GetItemVal("TdSellTheoPnL");
                                    position.TdSellTheoPnL = TCoreConvertToDecimal(position.Symbol, theoPnL_Today_Sell);
                                    long theoPnL_Yd = curPosition.GetItemVal("YdOrgTheoPnL");
                                    position.YdTheoPnL = TCoreConvertToDecimal(position.Symbol, theoPnL_Yd);
                                    long theoPnL_Yd_Long = curPosition.GetItemVal("YdOrgLongTheoPnL");
                                    position.YdLongTheoPnL = TCoreConvertToDecimal(position.Symbol, theoPnL_Yd_Long);
                                    long theoPnL_Yd_Short = curPosition.GetItemVal("YdOrgShortTheoPnL");
                                    position.YdShortTheoPnL = TCoreConvertToDecimal(position.Symbol, theoPnL_Yd_Short);

                                    // The delta string is the culture-formatted rounded decimal
                                    // rather than a TCoreConvertToDisplay result.
                                    position.PosDeltaString = position.PosDelta.ToString();
                                    position.TdPosDeltaString = TCoreConvertToDisplay(position.Symbol, posDelta_Today, -3);
                                    position.YdPosDeltaString = TCoreConvertToDisplay(position.Symbol, posDelta_Yd, -3);
                                    position.TheoPnLString = TCoreConvertToDisplay(position.Symbol, theoPnL, -3);
                                    position.TdBSTheoPnLString = TCoreConvertToDisplay(position.Symbol, theoPnL_Today_BS, -3);
                                    position.TdBuyTheoPnLString = TCoreConvertToDisplay(position.Symbol, theoPnL_Today_Buy, -3);
                                    position.TdSellTheoPnLString = TCoreConvertToDisplay(position.Symbol, theoPnL_Today_Sell, -3);
                                    position.YdTheoPnLString = TCoreConvertToDisplay(position.Symbol, theoPnL_Yd, -3);
                                    position.YdLongTheoPnLString = TCoreConvertToDisplay(position.Symbol, theoPnL_Yd_Long, -3);
                                    position.YdShortTheoPnLString = TCoreConvertToDisplay(position.Symbol, theoPnL_Yd_Short, -3);

                                    long theoMktVal = curPosition.GetItemVal("TheoMktVal");
                                    position.TheoMktVal = TCoreConvertToDecimal(position.Symbol, theoMktVal);
                                    position.TheoMktValString = TCoreConvertToDisplay(position.Symbol, theoMktVal, -3);
                                    // The values assigned just above are replaced. long.MinValue
                                    // shows "-" with 0; otherwise raw / 10^10 is shown with N0 or
                                    // N2 depending on MarginIsIntegerType. For example, raw
                                    // 12345670000000 is 1234.567, shown as "1,235" under Integer
                                    // or "1,234.57" otherwise, in a culture that groups with
                                    // commas.
                                    if (theoMktVal == long.MinValue)
                                    {
                                        position.TheoMktValString = "-";
                                        position.TheoMktVal = 0;
                                    }
                                    else
                                    {
                                        if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Integer)
                                            position.TheoMktValString = ((decimal)theoMktVal / 10000000000).ToString("N0");
                                        else
                                            position.TheoMktValString = ((decimal)theoMktVal / 10000000000).ToString("N2");
                                        position.TheoMktVal = (decimal)theoMktVal / 10000000000;
                                    }

                                    // The end theoretical value comes from the "EndTheory" item
                                    // and keeps the generic conversions, without the "-"
                                    // placeholder.
                                    long endTheoMktVal = curPosition.GetItemVal("EndTheory");
                                    position.EndTheoMktVal = TCoreConvertToDecimal(position.Symbol, endTheoMktVal);
                                    position.EndTheoMktValString = TCoreConvertToDisplay(position.Symbol, endTheoMktVal, -3);

                                    // Market price uses a 10^6 divisor instead of 10^10. Raw
                                    // 123456789 becomes 123.456789, shown as "123" with N0 or
                                    // "123.46" with N2; long.MinValue shows "-" and stores 0.
                                    long marketPrice = curPosition.GetItemVal("MarketPrice");
                                    if (marketPrice == long.MinValue)
                                    {
                                        position.MarketPriceString = "-";
                                        position.MarketPrice = 0;
                                    }
                                    else
                                    {
                                        if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Integer)
                                            position.MarketPriceString = ((decimal)marketPrice / 1000000).ToString("N0");
                                        else
                                            position.MarketPriceString = ((decimal)marketPrice / 1000000).ToString("N2");
                                        position.MarketPrice = (decimal)marketPrice / 1000000;
                                    }

                                    // Open cost and position cost are converted here so the
                                    // percentages below have them even when the account block did
                                    // not run.
                                    long openCost = curPosition.OpenCost;
                                    position.OpenCost = TCoreConvertToDecimal(position.Symbol, openCost);
                                    long positionCost = curPosition.PositionCost;
                                    position.PositionCost = TCoreConvertToDecimal(position.Symbol, positionCost);

                                    // Float profit by date as a percentage is profit /
                                    // |PositionCost| * 100 with two decimals, e.g. profit 250
                                    // against cost -5000 gives "5.00%". A zero profit or zero cost
                                    // shows "-" instead of dividing.
                                    if (position.FloatProfitByDate == 0 || position.FloatProfitByDate == long.MinValue)
                                    {
                                        position.FloatProfitByDatePercentString = "-";
                                    }
                                    else if (position.PositionCost == 0 || position.PositionCost == long.MinValue)
                                    {
                                        position.FloatProfitByDatePercentString = "-";
                                    }
                                    else
                                    {
                                        position.FloatProfitByDatePercentString = (position.FloatProfitByDate / Math.Abs(position.PositionCost) * 100).ToString("#0.00") + "%";
                                    }

                                    // The same rule applies by trade, against |OpenCost|: profit
                                    // -30 on cost 1200 gives "-2.50%".
                                    if (position.FloatProfitByTrade == 0 || position.FloatProfitByTrade == long.MinValue)
                                    {
                                        position.FloatProfitByTradePercentString = "-";
                                    }
                                    else if (position.OpenCost == 0 || position.OpenCost == long.MinValue)
                                    {
                                        position.FloatProfitByTradePercentString = "-";
                                    }
                                    else
                                    {
                                        position.FloatProfitByTradePercentString = (position.FloatProfitByTrade / Math.Abs(position.OpenCost) * 100).ToString("#0.00") + "%";
                                    }
                                    #endregion
                                }

                                // These fields are refreshed on every type 7 record that reaches
                                // this point, outside both change checks.
                                long estCommission = curPosition.GetItemVal("EstCommission");
                                position.EstCommission = TCoreConvertToDecimal(position.Symbol, estCommission);
                                position.EstCommissionString = TCoreConvertToDisplay(position.Symbol, estCommission, -3);
                                // The exec-frozen lock value and the order, deal and delete
                                // counters come straight from the record. The available quantities
                                // are written again from the values read before the branch, so
                                // they are set even when the account block was skipped.
                                position.LockExecFrozen = curPosition.Lock_ExecFrozen;
                                position.OrderNumbers = (int)curPosition.GetItemVal("OrderNumbers");
                                position.DealNumbers = (int)curPosition.GetItemVal("DealNumbers");
                                position.DeleteNumbers = (int)curPosition.GetItemVal("DeleteNumbers");
                                position.LongAvailable = iLongAvable;
                                position.ShortAvailable = iShortAvable;
                            }
                            else if (type == (int)I4Define.I4Request.QuerySimPosition) //sim position
                            {
                                string UpdID_old = "";
                                // Sim records track GreeksUptID in _dctSimKeyToGreeksUpdID, apart
                                // from real positions. Their bRtUpdate still came from
                                // _dctSimKeyToRtUpdID above.
                                string simositionUpdID_cur = curPosition.GetItemData("GreeksUptID");
                                if (_dctSimKeyToGreeksUpdID.ContainsKey(keyPositionAcct))
                                {
                                    UpdID_old = _dctSimKeyToGreeksUpdID[keyPositionAcct];
                                }
                                _dctSimKeyToGreeksUpdID[keyPositionAcct] = simositionUpdID_cur;
                                // When the sim Greeks ID is unchanged, nothing type-specific is
                                // filled; the record is sent only if its RtUptID changed.
                                if (simositionUpdID_cur == UpdID_old)
                                {
                                    position.bGreeksUpdate = false;
                                }
                                else
                                {
                                    position.bGreeksUpdate = true;

                                    // Quantity is set only on a Greeks change and is the unsigned
                                    // total, unlike types 7 and 8, which sign it by side.
                                    position.Quantity = iTotalQty;
                                    //仓位Delta
                                    Int64 delta = curPosition.GetItemVal("PosDelta"); //PosDelta 仓位delta

                                    // Same PosDelta scaling and absent-value rule as on the other
                                    // paths.
                                    if (delta != long.MinValue)
                                    {
                                        position.PosDelta = Math.Round(((decimal)delta / 10000000000), 4, MidpointRounding.AwayFromZero);
                                    }
                                    else
                                    {
                                        position.PosDelta = 0;
                                    }
                                    position.PosDeltaString = position.PosDelta.ToString();


                                    // As on the type 7 path, the generic conversions are
                                    // immediately replaced by the 10^10 scaling, with "-" and 0
                                    // for long.MinValue.
                                    long theoMktVal = curPosition.GetItemVal("TheoMktVal"); //TheoMktVal, Theoretical market value
                                    position.TheoMktVal = TCoreConvertToDecimal(position.Symbol, theoMktVal);
                                    position.TheoMktValString = TCoreConvertToDisplay(position.Symbol, theoMktVal, -3);
                                    if (theoMktVal == long.MinValue)
                                    {
                                        position.TheoMktValString = "-";
                                        position.TheoMktVal = 0;
                                    }
                                    else
                                    {
                                        if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Integer)
                                            position.TheoMktValString = ((decimal)theoMktVal / 10000000000).ToString("N0");
                                        else
                                            position.TheoMktValString = ((decimal)theoMktVal / 10000000000).ToString("N2");
                                        position.TheoMktVal = (decimal)theoMktVal / 10000000000;
                                    }

                                    // The end theoretical value keeps the generic conversions here
                                    // too.
                                    long endTheoMktVal = curPosition.GetItemVal("EndTheory");
                                    position.EndTheoMktVal = TCoreConvertToDecimal(position.Symbol, endTheoMktVal);
                                    position.EndTheoMktValString = TCoreConvertToDisplay(position.Symbol, endTheoMktVal, -3);

                                    #region Greeks
                                    // Sim Greeks use the compare-raw-then-convert pattern, but
                                    // only inside the GreeksUptID change branch. Types 7 and 8 run
                                    // theirs unconditionally after the branch.
                                    long lastDDelta = curPosition.GetItemVal("$Delta");
                                    long lastTdDDelta = curPosition.GetItemVal("Td$Delta");
                                    long lastYdDDelta = curPosition.GetItemVal("YdOrg$Delta");

                                    if (position.Ori_DDelta != lastDDelta)
                                    {
                                        position.Ori_DDelta = lastDDelta;
                                        position.DDelta = TCoreConvertToDecimal(position.Symbol, position.Ori_DDelta);
                                        position.DDeltaString = ConvertToDollarGreeksString(position.Ori_DDelta);
                                    }
                                    if (position.Ori_TdDDelta != lastTdDDelta)
                                    {
                                        position.Ori_TdDDelta = lastTdDDelta;
                                        position.TdDDelta = TCoreConvertToDecimal(position.Symbol, position.Ori_TdDDelta);
                                        position.TdDDeltaString = ConvertToDollarGreeksString(position.Ori_TdDDelta);
                                    }
                                    if (position.Ori_YdDDelta != lastYdDDelta)
                                    {
                                        position.Ori_YdDDelta = lastYdDDelta;
                                        position.YdDDelta = TCoreConvertToDecimal(position.Symbol, position.Ori_YdDDelta);
                                        position.YdDDeltaString = ConvertToDollarGreeksString(position.Ori_YdDDelta);
                                    }

                                    // Gamma for sim records: total, today and yesterday-original
                                    // values, each with its own Ori_ field.
                                    long lastDGamma = curPosition.GetItemVal("$Gamma");
                                    long lastTdDGamma = curPosition.GetItemVal("Td$Gamma");
                                    long lastYdDGammaa = curPosition.GetItemVal("YdOrg$Gamma");
                                    if (position.Ori_DGamma != lastDGamma)
                                    {
                                        position.Ori_DGamma = lastDGamma;
                                        position.DGamma = TCoreConvertToDecimal(position.Symbol, position.Ori_DGamma);
                                        position.DGammaString = ConvertToDollarGreeksString(position.Ori_DGamma);
                                    }
                                    if (position.Ori_TdDGamma != lastTdDGamma)
                                    {
                                        position.Ori_TdDGamma = lastTdDGamma;
                                        position.TdDGamma = TCoreConvertToDecimal(position.Symbol, position.Ori_TdDGamma);
                                        position.TdDGammaString = ConvertToDollarGreeksString(position.Ori_TdDGamma);
                                    }
                                    if (position.Ori_YdDGamma != lastYdDGammaa)
                                    {
                                        position.Ori_YdDGamma = lastYdDGammaa;
                                        position.YdDGamma = TCoreConvertToDecimal(position.Symbol, position.Ori_YdDGamma);
                                        position.YdDGammaString = ConvertToDollarGreeksString(position.Ori_YdDGamma);
                                    }

                                    // The 1Pct gamma items are read separately for sim records as
                                    // well.
                                    long lastPctDGamma = curPosition.GetItemVal("1Pct$Gamma");
                                    long lastPctTdDGamma = curPosition.GetItemVal("1PctTd$Gamma");
                                    long lastPctYdDGammaa = curPosition.GetItemVal("1PctYdOrg$Gamma");
                                    if (position.Ori_PctDGamma != lastPctDGamma)
                                    {
                                        position.Ori_PctDGamma = lastPctDGamma;
                                        position.PctDGamma = TCoreConvertToDecimal(position.Symbol, position.Ori_PctDGamma);
                                        position.PctDGammaString = ConvertToDollarGreeksString(position.Ori_PctDGamma);
                                    }
                                    if (position.Ori_PctTdDGamma != lastPctTdDGamma)
                                    {
                                        position.Ori_PctTdDGamma = lastPctTdDGamma;
                                        position.PctTdDGamma = TCoreConvertToDecimal(position.Symbol, position.Ori_PctTdDGamma);
                                        position.PctTdDGammaString = ConvertToDollarGreeksString(position.Ori_PctTdDGamma);
                                    }
                                    if (position.Ori_PctYdDGamma != lastPctYdDGammaa)
                                    {
                                        position.Ori_PctYdDGamma = lastPctYdDGammaa;
                                        position.PctYdDGamma = TCoreConvertToDecimal(position.Symbol, position.Ori_PctYdDGamma);
                                        position.PctYdDGammaString = ConvertToDollarGreeksString(position.Ori_PctYdDGamma);
                                    }

                                    // Vega for sim records, three values.
                                    long lastDVega = curPosition.GetItemVal("$Vega");
                                    long lastTdDVega = curPosition.GetItemVal("Td$Vega");
                                    long lastYdDVega = curPosition.GetItemVal("YdOrg$Vega");
                                    if (position.Ori_DVega != lastDVega)
                                    {
                                        position.Ori_DVega = lastDVega;
                                        position.DVega = TCoreConvertToDecimal(position.Symbol, position.Ori_DVega);
                                        position.DVegaString = ConvertToDollarGreeksString(position.Ori_DVega);
                                    }
                                    if (position.Ori_TdDVega != lastTdDVega)
                                    {
                                        position.Ori_TdDVega = lastTdDVega;
                                        position.TdDVega = TCoreConvertToDecimal(position.Symbol, position.Ori_TdDVega);
                                        position.TdDVegaString = ConvertToDollarGreeksString(position.Ori_TdDVega);
                                    }
                                    if (position.Ori_YdDVega != lastYdDVega)
                                    {
                                        position.Ori_YdDVega = lastYdDVega;
                                        position.YdDVega = TCoreConvertToDecimal(position.Symbol, position.Ori_YdDVega);
                                        position.YdDVegaString = ConvertToDollarGreeksString(position.Ori_YdDVega);
                                    }

                                    // Sim theta also carries the long and short splits, for five
                                    // values in all.
                                    long lastDTheta = curPosition.GetItemVal("$Theta");
                                    long lastDLongTheta = curPosition.GetItemVal("$LongTheta");
                                    long lastDShortTheta = curPosition.GetItemVal("$ShortTheta");
                                    long lastTdDTheta = curPosition.GetItemVal("Td$Theta");
                                    long lastYdDTheta = curPosition.GetItemVal("YdOrg$Theta");

                                    if (position.Ori_DTheta != lastDTheta)
                                    {
                                        position.Ori_DTheta = lastDTheta;
                                        position.DTheta = TCoreConvertToDecimal(position.Symbol, position.Ori_DTheta);
                                        position.DThetaString = ConvertToDollarGreeksString(position.Ori_DTheta);
                                    }
                                    if (position.Ori_DLongTheta != lastDLongTheta)
                                    {
                                        position.Ori_DLongTheta = lastDLongTheta;
                                        position.DLongTheta = TCoreConvertToDecimal(position.Symbol, position.Ori_DLongTheta);
                                        position.DLongThetaString = ConvertToDollarGreeksString(position.Ori_DLongTheta);
                                    }
                                    if (position.Ori_DShortTheta != lastDShortTheta)
                                    {
                                        position.Ori_DShortTheta = lastDShortTheta;
                                        position.DShortTheta = TCoreConvertToDecimal(position.Symbol, position.Ori_DShortTheta);
                                        position.DShortThetaString = ConvertToDollarGreeksString(position.Ori_DShortTheta);
                                    }
                                    if (position.Ori_TdDTheta != lastTdDTheta)
                                    {
                                        position.Ori_TdDTheta = lastTdDTheta;
                                        position.TdDTheta = TCoreConvertToDecimal(position.Symbol, position.Ori_TdDTheta);
                                        position.TdDThetaString = ConvertToDollarGreeksString(position.Ori_TdDTheta);
                                    }
                                    if (position.Ori_YdDTheta != lastYdDTheta)
                                    {
                                        position.Ori_YdDTheta = lastYdDTheta;
                                        position.YdDTheta = TCoreConvertToDecimal(position.Symbol, position.Ori_YdDTheta);
                                        position.YdDThetaString = ConvertToDollarGreeksString(position.Ori_YdDTheta);
                                    }

                                    // Rho for sim records follows the three-value split.
                                    long lastDRho = curPosition.GetItemVal("$Rho");
                                    long lastTdDRho = curPosition.GetItemVal("Td$Rho");
                                    long lastYdDRho = curPosition.GetItemVal("YdOrg$Rho");
                                    if (position.Ori_DRho != lastDRho)
                                    {
                                        position.Ori_DRho = lastDRho;
                                        position.DRho = TCoreConvertToDecimal(position.Symbol, position.Ori_DRho);
                                        position.DRhoString = ConvertToDollarGreeksString(position.Ori_DRho);
                                    }
                                    if (position.Ori_TdDRho != lastTdDRho)
                                    {
                                        position.Ori_TdDRho = lastTdDRho;
                                        position.TdDRho = TCoreConvertToDecimal(position.Symbol, position.Ori_TdDRho);
                                        position.TdDRhoString = ConvertToDollarGreeksString(position.Ori_TdDRho);
                                    }
                                    if (position.Ori_YdDRho != lastYdDRho)
                                    {
                                        position.Ori_YdDRho = lastYdDRho;
                                        position.YdDRho = TCoreConvertToDecimal(position.Symbol, position.Ori_YdDRho);
                                        position.YdDRhoString = ConvertToDollarGreeksString(position.Ori_YdDRho);
                                    }


                                    // Sim records get the same single combined higher-order values
                                    // as the other paths.
                                    long lastDCharm = curPosition.GetItemVal("$Charm");
                                    long lastDVanna = curPosition.GetItemVal("$Vanna");
                                    long lastDPctVanna = curPosition.GetItemVal("1Pct$Vanna");
                                    long lastDVomma = curPosition.GetItemVal("$Vomma");
                                    long lastDSpeed = curPosition.GetItemVal("$Speed");
                                    long lastDZomma = curPosition.GetItemVal("$Zomma");

                                    if (position.Ori_DCharm != lastDCharm)
                                    {
                                        position.Ori_DCharm = lastDCharm;
                                        position.DCharm = TCoreConvertToDecimal(position.Symbol, position.Ori_DCharm);
                                        position.DCharmString = ConvertToDollarGreeksString(position.Ori_DCharm);
                                    }
                                    if (position.Ori_DVanna != lastDVanna)
                                    {
                                        position.Ori_DVanna = lastDVanna;
                                        position.DVanna = TCoreConvertToDecimal(position.Symbol, position.Ori_DVanna);
                                        position.DVannaString = ConvertToDollarGreeksString(position.Ori_DVanna);
                                    }
                                    if (position.Ori_PctDVanna != lastDPctVanna)
                                    {
                                        position.Ori_PctDVanna = lastDPctVanna;
                                        position.PctDVanna = TCoreConvertToDecimal(position.Symbol, position.Ori_PctDVanna);
                                        position.PctDVannaString = ConvertToDollarGreeksString(position.Ori_PctDVanna);
                                    }
                                    if (position.Ori_DVomma != lastDVomma)
                                    {
                                        position.Ori_DVomma = lastDVomma;
                                        position.DVomma = TCoreConvertToDecimal(position.Symbol, position.Ori_DVomma);
                                        position.DVommaString = ConvertToDollarGreeksString(position.Ori_DVomma);
                                    }
                                    // Speed is divided by 100 with integer division before
                                    // conversion, except that long.MinValue passes through
                                    // unchanged. The Ori_ field stores the undivided raw value.
                                    if (position.Ori_DSpeed != lastDSpeed)
                                    {
                                        position.Ori_DSpeed = lastDSpeed;
                                        Int64 tempV = position.Ori_DSpeed;
                                        tempV = (tempV == long.MinValue) ? tempV : (tempV / 100);
                                        position.DSpeed = TCoreConvertToDecimal(position.Symbol, tempV);
                                        position.DSpeedString = ConvertToDollarGreeksString(tempV);
                                    }
                                    if (position.Ori_DZomma != lastDZomma)
                                    {
                                        position.Ori_DZomma = lastDZomma;
                                        position.DZomma = TCoreConvertToDecimal(position.Symbol, position.Ori_DZomma);
                                        position.DZommaString = ConvertToDollarGreeksString(position.Ori_DZomma);
                                    }

                                    // Time values for sim records are formatted with the
                                    // dollar-Greeks converter, as on the other paths.
                                    long lastDTimeValue = curPosition.GetItemVal("TimeValue");
                                    long lastDLongTimeValue = curPosition.GetItemVal("LongTimeValue");
                                    long lastDShortTimeValue = curPosition.GetItemVal("ShortTimeValue");
                                    long lastDTdTimeValue = curPosition.GetItemVal("TdTimeValue");
                                    long lastDYdTimeValue = curPosition.GetItemVal("YdOrgTimeValue");
                                    if (position.Ori_TimeValue != lastDTimeValue)
                                    {
                                        position.Ori_TimeValue = lastDTimeValue;
                                        position.TimeValue = TCoreConvertToDecimal(position.Symbol, position.Ori_TimeValue);
                                        position.TimeValueString = ConvertToDollarGreeksString(position.Ori_TimeValue);
                                    }
                                    if (position.Ori_LongTimeValue != lastDLongTimeValue)
                                    {
                                        position.Ori_LongTimeValue = lastDLongTimeValue;
                                        position.LongTimeValue = TCoreConvertToDecimal(position.Symbol, position.Ori_LongTimeValue);
                                        position.LongTimeValueString = ConvertToDollarGreeksString(position.Ori_LongTimeValue);
                                    }
                                    if (position.Ori_ShortTimeValue != lastDShortTimeValue)
                                    {
                                        position.Ori_ShortTimeValue = lastDShortTimeValue;
                                        position.ShortTimeValue = TCoreConvertToDecimal(position.Symbol, position.Ori_ShortTimeValue);
                                        position.ShortTimeValueString = ConvertToDollarGreeksString(position.Ori_ShortTimeValue);
                                    }
                                    if (position.Ori_TdTimeValue != lastDTdTimeValue)
                                    {
                                        position.Ori_TdTimeValue = lastDTdTimeValue;
                                        position.TdTimeValue = TCoreConvertToDecimal(position.Symbol, position.Ori_TdTimeValue);
                                        position.TdTimeValueString = ConvertToDollarGreeksString(position.Ori_TdTimeValue);
                                    }
                                    if (position.Ori_YdTimeValue != lastDYdTimeValue)
                                    {
                                        position.Ori_YdTimeValue = lastDYdTimeValue;
                                        position.YdTimeValue = TCoreConvertToDecimal(position.Symbol, position.Ori_YdTimeValue);
                                        position.YdTimeValueString = ConvertToDollarGreeksString(position.Ori_YdTimeValue);
                                    }
                                    #endregion

                                }
                            }


                            // Types 7 and 8 refresh all dollar Greeks on every kept record, with
                            // no GreeksUptID check. For type 8 this is the only Greeks refresh,
                            // because its branch has none.
                            if (type == 8 || type == 7)//組合類型7或8要用的資訊
                            {
                                #region Greeks
                                // The pattern matches the other Greeks blocks: the Ori_ raw value
                                // is stored, then the decimal and dollar-string forms, only when
                                // the raw value differs.
                                long lastDDelta = curPosition.GetItemVal("$Delta");
                                long lastTdDDelta = curPosition.GetItemVal("Td$Delta");
                                long lastYdDDelta = curPosition.GetItemVal("YdOrg$Delta");

                                if (position.Ori_DDelta != lastDDelta)
                                {
                                    position.Ori_DDelta = lastDDelta;
                                    position.DDelta = TCoreConvertToDecimal(position.Symbol, position.Ori_DDelta);
                                    position.DDeltaString = ConvertToDollarGreeksString(position.Ori_DDelta);
                                }
                                if (position.Ori_TdDDelta != lastTdDDelta)
                                {
                                    position.Ori_TdDDelta = lastTdDDelta;
                                    position.TdDDelta = TCoreConvertToDecimal(position.Symbol, position.Ori_TdDDelta);
                                    position.TdDDeltaString = ConvertToDollarGreeksString(position.Ori_TdDDelta);
                                }
                                if (position.Ori_YdDDelta != lastYdDDelta)
                                {
                                    position.Ori_YdDDelta = lastYdDDelta;
                                    position.YdDDelta = TCoreConvertToDecimal(position.Symbol, position.Ori_YdDDelta);
                                    position.YdDDeltaString = ConvertToDollarGreeksString(position.Ori_YdDDelta);
                                }

                                // Gamma values for types 7 and 8, three of them.
                                long lastDGamma = curPosition.GetItemVal("$Gamma");
                                long lastTdDGamma = curPosition.GetItemVal("Td$Gamma");
                                long lastYdDGammaa = curPosition.GetItemVal("YdOrg$Gamma");
                                if (position.Ori_DGamma != lastDGamma)
                                {
                                    position.Ori_DGamma = lastDGamma;
                                    position.DGamma = TCoreConvertToDecimal(position.Symbol, position.Ori_DGamma);
                                    position.DGammaString = ConvertToDollarGreeksString(position.Ori_DGamma);
                                }
                                if (position.Ori_TdDGamma != lastTdDGamma)
                                {
                                    position.Ori_TdDGamma = lastTdDGamma;
                                    position.TdDGamma = TCoreConvertToDecimal(position.Symbol, position.Ori_TdDGamma);
                                    position.TdDGammaString = ConvertToDollarGreeksString(position.Ori_TdDGamma);
                                }
                                if (position.Ori_YdDGamma != lastYdDGammaa)
                                {
                                    position.Ori_YdDGamma = lastYdDGammaa;
                                    position.YdDGamma = TCoreConvertToDecimal(position.Symbol, position.Ori_YdDGamma);
                                    position.YdDGammaString = ConvertToDollarGreeksString(position.Ori_YdDGamma);
                                }

                                // The 1Pct gamma items for types 7 and 8, each with its own stored
                                // raw value.
                                long lastPctDGamma = curPosition.GetItemVal("1Pct$Gamma");
                                long lastPctTdDGamma = curPosition.GetItemVal("1PctTd$Gamma");
                                long lastPctYdDGammaa = curPosition.GetItemVal("1PctYdOrg$Gamma");
                                if (position.Ori_PctDGamma != lastPctDGamma)
                                {
                                    position.Ori_PctDGamma = lastPctDGamma;
                                    position.PctDGamma = TCoreConvertToDecimal(position.Symbol, position.Ori_PctDGamma);
                                    position.PctDGammaString = ConvertToDollarGreeksString(position.Ori_PctDGamma);
                                }
                                if (position.Ori_PctTdDGamma != lastPctTdDGamma)
                                {
                                    position.Ori_PctTdDGamma = lastPctTdDGamma;
                                    position.PctTdDGamma = TCoreConvertToDecimal(position.Symbol, position.Ori_PctTdDGamma);
                                    position.PctTdDGammaString = ConvertToDollarGreeksString(position.Ori_PctTdDGamma);
                                }
                                if (position.Ori_PctYdDGamma != lastPctYdDGammaa)
                                {
                                    position.Ori_PctYdDGamma = lastPctYdDGammaa;
                                    position.PctYdDGamma = TCoreConvertToDecimal(position.Symbol, position.Ori_PctYdDGamma);
                                    position.PctYdDGammaString = ConvertToDollarGreeksString(position.Ori_PctYdDGamma);
                                }

                                // Vega for types 7 and 8.
                                long lastDVega = curPosition.GetItemVal("$Vega");
                                long lastTdDVega = curPosition.GetItemVal("Td$Vega");
                                long lastYdDVega = curPosition.GetItemVal("YdOrg$Vega");
                                if (position.Ori_DVega != lastDVega)
                                {
                                    position.Ori_DVega = lastDVega;
                                    position.DVega = TCoreConvertToDecimal(position.Symbol, position.Ori_DVega);
                                    position.DVegaString = ConvertToDollarGreeksString(position.Ori_DVega);
                                }
                                if (position.Ori_TdDVega != lastTdDVega)
                                {
                                    position.Ori_TdDVega = lastTdDVega;
                                    position.TdDVega = TCoreConvertToDecimal(position.Symbol, position.Ori_TdDVega);
                                    position.TdDVegaString = ConvertToDollarGreeksString(position.Ori_TdDVega);
                                }
                                if (position.Ori_YdDVega != lastYdDVega)
                                {
                                    position.Ori_YdDVega = lastYdDVega;
                                    position.YdDVega = TCoreConvertToDecimal(position.Symbol, position.Ori_YdDVega);
                                    position.YdDVegaString = ConvertToDollarGreeksString(position.Ori_YdDVega);
                                }

                                // Theta for types 7 and 8, including the long and short splits.
                                long lastDTheta = curPosition.GetItemVal("$Theta");
                                long lastDLongTheta = curPosition.GetItemVal("$LongTheta");
                                long lastDShortTheta = curPosition.GetItemVal("$ShortTheta");
                                long lastTdDTheta = curPosition.GetItemVal("Td$Theta");
                                long lastYdDTheta = curPosition.GetItemVal("YdOrg$Theta");

                                if (position.Ori_DTheta != lastDTheta)
                                {
                                    position.Ori_DTheta = lastDTheta;
                                    position.DTheta = TCoreConvertToDecimal(position.Symbol, position.Ori_DTheta);
                                    position.DThetaString = ConvertToDollarGreeksString(position.Ori_DTheta);
                                }
                                if (position.Ori_DLongTheta != lastDLongTheta)
                                {
                                    position.Ori_DLongTheta = lastDLongTheta;
                                    position.DLongTheta = TCoreConvertToDecimal(position.Symbol, position.Ori_DLongTheta);
                                    position.DLongThetaString = ConvertToDollarGreeksString(position.Ori_DLongTheta);
                                }
                                if (position.Ori_DShortTheta != lastDShortTheta)
                                {
                                    position.Ori_DShortTheta = lastDShortTheta;
                                    position.DShortTheta = TCoreConvertToDecimal(position.Symbol, position.Ori_DShortTheta);
                                    position.DShortThetaString = ConvertToDollarGreeksString(position.Ori_DShortTheta);
                                }
                                if (position.Ori_TdDTheta != lastTdDTheta)
                                {
                                    position.Ori_TdDTheta = lastTdDTheta;
                                    position.TdDTheta = TCoreConvertToDecimal(position.Symbol, position.Ori_TdDTheta);
                                    position.TdDThetaString = ConvertToDollarGreeksString(position.Ori_TdDTheta);
                                }
                                if (position.Ori_YdDTheta != lastYdDTheta)
                                {
                                    position.Ori_YdDTheta = lastYdDTheta;
                                    position.YdDTheta = TCoreConvertToDecimal(position.Symbol, position.Ori_YdDTheta);
                                    position.YdDThetaString = ConvertToDollarGreeksString(position.Ori_YdDTheta);
                                }

                                // Rho for types 7 and 8.
                                long lastDRho = curPosition.GetItemVal("$Rho");
                                long lastTdDRho = curPosition.GetItemVal("Td$Rho");
                                long lastYdDRho = curPosition.GetItemVal("YdOrg$Rho");
                                if (position.Ori_DRho != lastDRho)
                                {
                                    position.Ori_DRho = lastDRho;
                                    position.DRho = TCoreConvertToDecimal(position.Symbol, position.Ori_DRho);
                                    position.DRhoString = ConvertToDollarGreeksString(position.Ori_DRho);
                                }
                                if (position.Ori_TdDRho != lastTdDRho)
                                {
                                    position.Ori_TdDRho = lastTdDRho;
                                    position.TdDRho = TCoreConvertToDecimal(position.Symbol, position.Ori_TdDRho);
                                    position.TdDRhoString = ConvertToDollarGreeksString(position.Ori_TdDRho);
                                }
                                if (position.Ori_YdDRho != lastYdDRho)
                                {
                                    position.Ori_YdDRho = lastYdDRho;
                                    position.YdDRho = TCoreConvertToDecimal(position.Symbol, position.Ori_YdDRho);
                                    position.YdDRhoString = ConvertToDollarGreeksString(position.Ori_YdDRho);
                                }


                                // Charm, vanna, 1Pct vanna, vomma, speed and zomma each have a
                                // single combined value.
                                long lastDCharm = curPosition.GetItemVal("$Charm");
                                long lastDVanna = curPosition.GetItemVal("$Vanna");
                                long lastDPctVanna = curPosition.GetItemVal("1Pct$Vanna");
                                long lastDVomma = curPosition.GetItemVal("$Vomma");
                                long lastDSpeed = curPosition.GetItemVal("$Speed");
                                long lastDZomma = curPosition.GetItemVal("$Zomma");

                                if (position.Ori_DCharm != lastDCharm)
                                {
                                    position.Ori_DCharm = lastDCharm;
                                    position.DCharm = TCoreConvertToDecimal(position.Symbol, position.Ori_DCharm);
                                    position.DCharmString = ConvertToDollarGreeksString(position.Ori_DCharm);
                                }
                                if (position.Ori_DVanna != lastDVanna)
                                {
                                    position.Ori_DVanna = lastDVanna;
                                    position.DVanna = TCoreConvertToDecimal(position.Symbol, position.Ori_DVanna);
                                    position.DVannaString = ConvertToDollarGreeksString(position.Ori_DVanna);
                                }
                                if (position.Ori_PctDVanna != lastDPctVanna)
                                {
                                    position.Ori_PctDVanna = lastDPctVanna;
                                    position.PctDVanna = TCoreConvertToDecimal(position.Symbol, position.Ori_PctDVanna);
                                    position.PctDVannaString = ConvertToDollarGreeksString(position.Ori_PctDVanna);
                                }
                                if (position.Ori_DVomma != lastDVomma)
                                {
                                    position.Ori_DVomma = lastDVomma;
                                    position.DVomma = TCoreConvertToDecimal(position.Symbol, position.Ori_DVomma);
                                    position.DVommaString = ConvertToDollarGreeksString(position.Ori_DVomma);
                                }
                                // Speed again uses the divide-by-100 rule with long.MinValue kept
                                // intact, e.g. raw 12399 gives 123, while the stored Ori_DSpeed
                                // stays 12399.
                                if (position.Ori_DSpeed != lastDSpeed)
                                {
                                    position.Ori_DSpeed = lastDSpeed;
                                    Int64 tempV = position.Ori_DSpeed;
                                    tempV = (tempV == long.MinValue) ? tempV : (tempV / 100);
                                    position.DSpeed = TCoreConvertToDecimal(position.Symbol, tempV);
                                    position.DSpeedString = ConvertToDollarGreeksString(tempV);
                                }
                                if (position.Ori_DZomma != lastDZomma)
                                {
                                    position.Ori_DZomma = lastDZomma;
                                    position.DZomma = TCoreConvertToDecimal(position.Symbol, position.Ori_DZomma);
                                    position.DZommaString = ConvertToDollarGreeksString(position.Ori_DZomma);
                                }


                                // Time values for types 7 and 8 close the Greeks refresh.
                                long lastDTimeValue = curPosition.GetItemVal("TimeValue");
                                long lastDLongTimeValue = curPosition.GetItemVal("LongTimeValue");
                                long lastDShortTimeValue = curPosition.GetItemVal("ShortTimeValue");
                                long lastDTdTimeValue = curPosition.GetItemVal("TdTimeValue");
                                long lastDYdTimeValue = curPosition.GetItemVal("YdOrgTimeValue");
                                if (position.Ori_TimeValue != lastDTimeValue)
                                {
                                    position.Ori_TimeValue = lastDTimeValue;
                                    position.TimeValue = TCoreConvertToDecimal(position.Symbol, position.Ori_TimeValue);
                                    position.TimeValueString = ConvertToDollarGreeksString(position.Ori_TimeValue);
                                }
                                if (position.Ori_LongTimeValue != lastDLongTimeValue)
                                {
                                    position.Ori_LongTimeValue = lastDLongTimeValue;
                                    position.LongTimeValue = TCoreConvertToDecimal(position.Symbol, position.Ori_LongTimeValue);
                                    position.LongTimeValueString = ConvertToDollarGreeksString(position.Ori_LongTimeValue);
                                }
                                if (position.Ori_ShortTimeValue != lastDShortTimeValue)
                                {
                                    position.Ori_ShortTimeValue = lastDShortTimeValue;
                                    position.ShortTimeValue = TCoreConvertToDecimal(position.Symbol, position.Ori_ShortTimeValue);
                                    position.ShortTimeValueString = ConvertToDollarGreeksString(position.Ori_ShortTimeValue);
                                }
                                if (position.Ori_TdTimeValue != lastDTdTimeValue)
                                {
                                    position.Ori_TdTimeValue = lastDTdTimeValue;
                                    position.TdTimeValue = TCoreConvertToDecimal(position.Symbol, position.Ori_TdTimeValue);
                                    position.TdTimeValueString = ConvertToDollarGreeksString(position.Ori_TdTimeValue);
                                }
                                if (position.Ori_YdTimeValue != lastDYdTimeValue)
                                {
                                    position.Ori_YdTimeValue = lastDYdTimeValue;
                                    position.YdTimeValue = TCoreConvertToDecimal(position.Symbol, position.Ori_YdTimeValue);
                                    position.YdTimeValueString = ConvertToDollarGreeksString(position.Ori_YdTimeValue);
                                }
                                #endregion
                            }
                        }


                        #region Add position

                        // Product naming runs only for records with an account change, which
                        // always includes kept type 8 records. Results are cached under a key
                        // built from symbol, both legs and both spread fields joined by
                        // underscores, e.g. "S_A_B_1_T".
                        if (position.bRtUpdate)
                        {
                            //產品代碼相關邏輯(現貨,期貨,組合部位)
                            string prodKeyString = string.Format("{0}_{1}_{2}_{3}_{4}", position.Symbol, position.SymbolA, position.SymbolB, position.SpreadType, position.SpreadTypeString);
                            // Hits are decided by the name cache. Within this method the product
                            // entry is always written before the name entry, so a name hit also
                            // finds its product entry in _productDict_.
                            if (!_productNameDict_.ContainsKey(prodKeyString))
                            {
                                string tempShowName = "";
                                string tempProduct = "";
                                // GetProductAndProductName returns both values through ref
                                // parameters.
                                GetProductAndProductName(position.Symbol, position.SymbolA, position.SymbolB, position.SpreadType, position.SpreadTypeString, ref tempProduct, ref tempShowName);
                                _productDict_[prodKeyString] = tempProduct;
                                // If the helper returns the code itself as the name and the symbol
                                // contains no "^", the name is replaced with
                                // TCoreAPI.Util.GetSymbolName.
                                if (tempProduct == tempShowName && position.Symbol.IndexOf("^") == -1)
                                {
                                    //商品代碼與商品名稱一樣就拿NAME 
                                    tempShowName = TCoreAPI.Util.GetSymbolName(position.Symbol);
                                }
                                // The name is cached only when it differs from the product, so a
                                // key whose name equals its product misses the cache and is
                                // recomputed on every changed update.
                                if (tempProduct != tempShowName)
                                {

                                    _productNameDict_[prodKeyString] = tempShowName;
                                }
                                position.Product = tempProduct;
                                position.ProductShowName = tempShowName;
                            }
                            else
                            {
                                position.Product = _productDict_[prodKeyString];
                                position.ProductShowName = _productNameDict_[prodKeyString];
                            }
                        }

                        // Records missing exchange, broker or account are never added to the list,
                        // even when changed.
                        if (!string.IsNullOrEmpty(exchange)
                        && !string.IsNullOrEmpty(brokerID)
                        && !string.IsNullOrEmpty(accountID))
                        {
                            #region Underlying

                            // Underlying is set only on account changes, and not for symbols
                            // containing ".F2." or ".O2.". For symbols starting with "TC.S." or
                            // "TC.F." that report no underlying, the symbol itself is used.
                            if (position.bRtUpdate && !position.Symbol.Contains(".F2.") && !position.Symbol.Contains(".O2."))//現貨期貨直接查Underlying
                            {
                                string curUnderlying = TCoreAPI.Util.GetInstrumentInfo(position.Symbol).Underlying;
                                if (Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(curUnderlying))
                                {
                                    if (position.Symbol.StartsWith("TC.S.") || position.Symbol.StartsWith("TC.F."))
                                    {
                                        curUnderlying = position.Symbol;
                                    }
                                }
                                position.Underlying = curUnderlying;
                            }
                            #endregion

                            // A record is kept if either flag is set; one where neither ID changed
                            // is dropped here and does not count toward the published totals.
                            if (position.bRtUpdate || position.bGreeksUpdate)
                            {
                                ToClearPosition_.Add(position);
                            }
                        }
                        #endregion

                    }

                    // Each of types 7, 14 and 8 keeps its own last log line per account. A debug
                    // entry is written only when the new line differs, so repeated identical
                    // snapshots produce a single log entry. Other types are never logged.
                    if (type == 7)
                    {
                        if (dict_rt_position_log_string.ContainsKey(accountMask) == false || dict_rt_position_log_string[accountMask] != strLog)
                        {
                            _logManager.Debug(this, "[OnPositionUpdate] 7strLog=" + strLog);
                            dict_rt_position_log_string[accountMask] = strLog;
                        }
                    }
                    else if (type == 14)
                    {
                        if (dict_z_position_log_string.ContainsKey(accountMask) == false || dict_z_position_log_string[accountMask] != strLog)
                        {
                            _logManager.Debug(this, "[OnPositionUpdate] 14strLog=" + strLog);
                            dict_z_position_log_string[accountMask] = strLog;
                        }
                    }
                    else if (type == 8)
                    {
                        if (dict_q_position_log_string.ContainsKey(accountMask) == false || dict_q_position_log_string[accountMask] != strLog)
                        {
                            _logManager.Debug(this, "[OnPositionUpdate] 8strLog=" + strLog);
                            dict_q_position_log_string[accountMask] = strLog;
                        }
                    }

                    // The type 7 count is the number of records kept in this call, not the number
                    // read from the API. It is stored in dict_position_count and published through
                    // OnPositionCount.
                    if (type == 7)
                    {
                        dict_position_count[accountMask] = ToClearPosition_.Count;
                        if (OnPositionCount != null)
                        {
                            OnPositionCount(accountMask, ToClearPosition_.Count);
                        }
                    }

                    if (type == 8)//現需要組合部位數量來判斷頁籤要不要顯示
                    {
                        // The type 8 count is stored and published the same way, through
                        // dict_combPosition_count and OnCombPositionCount.
                        dict_combPosition_count[accountMask] = ToClearPosition_.Count;
                        if (OnCombPositionCount != null)
                        {
                            OnCombPositionCount(accountMask, ToClearPosition_.Count);
                        }
                    }

                    if (ToClearPosition_.Count > 0)
                    {
                        // Sorted by a single "account-symbol" string with the default string
                        // comparer. The order of commands, and which one is last, follows that
                        // sort rather than the API's index order.
                        ToClearPosition_ = ToClearPosition_.OrderBy(x => x.AccountID + "-" + x.Symbol).ToList();
                    }
                    for (int i = 0; i < ToClearPosition_.Count; i++)
                    {
                        var position = ToClearPosition_[i];

                        if (type == 8)
                        {
                            // isLast is true only for the final element in sorted order. An empty
                            // list feeds nothing, so no command with isLast is sent.
                            bool isLast = (i == ToClearPosition_.Count - 1) ? true : false;
                            // Type 8 positions go out as the combination command, routed by the
                            // position's channel key.
                            _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = position.ToChannelKey(), Value = new AddAccountCombPositionCommand { Position = position, isLast = isLast } });
                        }

                        else
                        {
                            // Every other type uses the plain position command, with the same
                            // channel routing and isLast rule.
                            _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = position.ToChannelKey(), Value = new AddAccountPositionCommand { Position = position, isLast = (i == ToClearPosition_.Count - 1) } });
                        }
                    }
                    // The list is cleared after feeding; the commands still hold their own
                    // references to the Position objects.
                    ToClearPosition_.Clear();
                }
            }
            catch (Exception ex)
            {
                // Logged with the service's short ID and the full exception text. Nothing is
                // rethrown, so the caller sees a normal return.
                _logManager.Error(string.Format("[{0}] TCoreOrderService OnPositionUpdate exception {1}", _shortID, ex.ToString()));
            }
        }

        #endregion
    }
}
