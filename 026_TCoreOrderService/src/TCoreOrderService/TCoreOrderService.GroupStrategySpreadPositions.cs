/*
 * Turns position snapshots read from the trade API into Position objects and queues each one on
 * _orderWorkSet as an add-position command keyed by its channel key. The three update handlers
 * share one pattern. For each index they clear and refill an ADIPosition buffer held in a field, a
 * separate field per handler, and stop at the first index the API reports as empty. They convert
 * raw fixed-point fields into decimals and display strings, then feed the collected list in order,
 * flagging the final item and pausing every 50 items. The strategy and spread handlers begin at
 * index -1 to read a total row, whose figures are scaled by GreeksStringToDecimal instead of the
 * per-symbol converters. Product names are cached per symbol in two dictionaries that the group
 * and strategy handlers both fill, and the working-quantity helpers match leaves-quantity entries
 * against flat positions and requeue them.
 */
namespace TCoreOrderService
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Concurrent;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Linq;

    using System.Windows;

    using Puzzle.Predefine.Domains.Services.Order;
    using Puzzle.Predefine.Interfaces.Infrastructure;
    using Puzzle.Predefine.Interfaces.Services.Order;
    using Puzzle.Predefine.Utilities;

    using I4Framework;


    using TCTradeWrapperAPILib;
    using TCoreAPI;
    using BSType = Puzzle.Predefine.Domains.Services.Order.BSType;
    using Puzzle.Predefine;
    using Puzzle.Predefine.Interfaces;


    public partial class TCoreOrderService
    {

        /// <summary>
        /// Builds positions for account rows 0 to count-1 of the given update type. Count 0 returns
        /// at once. A negative count skips the read loop but still reaches the final 100 ms pause.
        /// A Position is built only when the security type is not multi-leg.
        /// </summary>
        public void OnGrpAcctPositionUpdate(int type, string accountMask, int count)
        {
            if (count == 0)
            {
                return;
            }

            try
            {
                // With no trade API connection nothing is read or queued.
                if (_tradeApi != null)
                {
                    List<Position> AcctPosList = new List<Position>();
                    List<Position> combPosList = new List<Position>();
                    for (int index = 0; index < count; index++)
                    {
                        ADIPosition item = null;
                        // The buffer lives in a field and survives between calls. It is created
                        // once, then cleared through the ClearAllData item before each row so no
                        // field from the previous row carries into this one. Every value needed
                        // from it is copied into the new Position before the next row overwrites
                        // it.
                        if (m_adiGroupPosition == null)
                        {
                            m_adiGroupPosition = this.GetPositionItem();
                        }
                        else
                        {
                            m_adiGroupPosition.GetItemData("ClearAllData");
                        }
                        item = m_adiGroupPosition;
                        // A zero return means the API has no row at this index. The loop ends
                        // there, and the rows already collected are still queued below.
                        if (this._tradeApi.GetAccountData(type, index, accountMask, item) == 0)
                        {
                            break;
                        }

                        string key = string.Empty;
                        string product = "";
                        string productShowName = "";

                        bool isMultiLegs = IsMultiLegs(item.SecurityType);
                        string spreadType = item.GetItemData("SpreadType");
                        // An empty spread type is passed to the product lookup as "0".
                        if (spreadType == "")
                        {
                            spreadType = "0";
                        }
                        string spreadTypeString = item.GetItemData("SpreadTypeString");
                        if (!isMultiLegs)
                        {
                            key = string.Format(Position.KeyFormat, item.Exchange, item.Symbol, item.BrokerID, item.Account);
                            // The hit test uses only the show-name dictionary, but the hit branch
                            // reads both dictionaries. The two must therefore always be written
                            // together under the same symbol key. A symbol missing from the
                            // product dictionary would throw here and end the whole batch in the
                            // catch below.
                            if (!_productShowNameDict_.ContainsKey(item.Symbol))
                            {
                                TCoreAPI.Util.GetProductAndProductName(item.Symbol, item.SymbolA, item.SymbolB,
                                                                spreadType, spreadTypeString, ref product,
                                                                ref productShowName);

                                // Results are cached even when empty, so a symbol whose lookup
                                // gave no names is never looked up again.
                                _productDict_[item.Symbol] = product;
                                _productShowNameDict_[item.Symbol] = productShowName;
                            }
                            else
                            {
                                product = _productDict_[item.Symbol];
                                productShowName = _productShowNameDict_[item.Symbol];
                            }

                            // Joins broker and account with a dash; for example, broker F01 and
                            // account 9001 give F01-9001.
                            string displayAccount = string.Format(@"{0}-{1}", item.BrokerID, item.Account);

                            // The Position is filled field by field from the buffer. Prices and
                            // profits use TCoreConvertToDecimal for the value and
                            // TCoreConvertToDisplay for the text, both keyed by the symbol.
                            Position account = new Position();
                            account.IsMultiLegs = isMultiLegs;
                            account.iUpdateType = type;
                            account.Key = key;
                            account.BrokerID = item.BrokerID;
                            account.AccountID = item.Account;
                            account.ShowAccount = displayAccount;
                            account.Exchange = item.Exchange;
                            account.Security = item.Security;
                            account.Symbol = item.Symbol;
                            account.TradeSymbol = item.GetItemData(@"Instrument");
                            account.Product = product;
                            account.ProductShowName = productShowName;
                            account.SymbolType = GetSymbolType(item.SecurityType);
                            account.Quantity = item.Quantity;
                            account.SumLongQty = item.SumLongQty;
                            account.SumShortQty = item.SumShortQty;
                            string longqty = item.GetItemData(@"CombLongPosition");
                            string shortqty = item.GetItemData(@"CombShortPosition");
                            int combLongPosition = 0;
                            int combShortPosition = 0;
                            // The comb quantities arrive as text; a blank or non-numeric value
                            // leaves the count at 0.
                            int.TryParse(longqty, out combLongPosition);
                            int.TryParse(shortqty, out combShortPosition);
                            account.CombLongPosition = combLongPosition;
                            account.CombShortPosition = combShortPosition;
                            account.TodayBuyQty = item.TdBuyQty;
                            account.TodaySellQty = item.TdSellQty;
                            account.Exchange = item.Exchange;
                            account.Security = item.Security;
                            account.Security2 = item.Security2;
                            account.Month = item.Month;
                            account.Month2 = item.Month2;
                            account.CallPut = item.CallPut;
                            account.CallPut2 = item.CallPut2;
                            // The digit argument picks the display style: -1 for strikes, -2
                            // for average prices, -3 for profit and loss figures.
                            account.StrikeString = TCoreConvertToDisplay(item.Symbol, item.StrikePrice, -1);
                            account.Strike2String = TCoreConvertToDisplay(item.Symbol, item.StrikePrice2, -1);
                            account.PnL = TCoreConvertToDecimal(item.Symbol, item.GetItemData(@"PnL"));
                            account.TdBSPnL = TCoreConvertToDecimal(item.Symbol, item.GetItemData(@"TdBSPnL"));
                            account.FloatProfitByDate = TCoreConvertToDecimal(item.Symbol, item.GetItemData(@"FloatProfitByDate"));
                            account.LongAvgPrice = TCoreConvertToDecimal(item.Symbol, item.LongAvgPrice);
                            account.ShortAvgPrice = TCoreConvertToDecimal(item.Symbol, item.ShortAvgPrice);
                            account.PnLString = TCoreConvertToDisplay(item.Symbol, item.GetItemData(@"PnL"), -3);
                            account.TdBSPnLString = TCoreConvertToDisplay(item.Symbol, item.GetItemData(@"TdBSPnL"), -3);
                            account.FloatProfitByDateString = TCoreConvertToDisplay(item.Symbol, item.GetItemData(@"FloatProfitByDate"), -3);
                            account.LongAvgPriceString = TCoreConvertToDisplay(item.Symbol, item.LongAvgPrice, -2);
                            account.ShortAvgPriceString = TCoreConvertToDisplay(item.Symbol, item.ShortAvgPrice, -2);
                            account.TodayProfit = TCoreConvertToDecimal(item.Symbol, item.GetItemData(@"TodayProfit"));
                            account.TodayProfitString = TCoreConvertToDisplay(account.Symbol, item.GetItemVal(@"TodayProfit"), -3);
                            long lPosDelta = 0;
                            // PosDelta arrives scaled by 10^10. For example, 12345678901 becomes
                            // 1.2345678901 and rounds to 1.2346, and a midpoint such as 1.23455
                            // rounds away from zero to 1.2346. Text that does not parse gives 0.
                            if (long.TryParse(item.GetItemData(@"PosDelta"), out lPosDelta))
                            {
                                account.PosDelta = Math.Round(decimal.Divide(lPosDelta, 10000000000m), 4, MidpointRounding.AwayFromZero);
                            }
                            else
                            {
                                account.PosDelta = decimal.Zero;
                            }

                            // The dollar Greeks take their decimal from the per-symbol converter,
                            // while their text comes from ConvertToDollarGreeksString applied to
                            // the raw item string.
                            account.DDelta = TCoreConvertToDecimal(item.Symbol, item.GetItemData(@"$Delta"));
                            account.DGamma = TCoreConvertToDecimal(item.Symbol, item.GetItemData(@"$Gamma"));
                            account.DVega = TCoreConvertToDecimal(item.Symbol, item.GetItemData(@"$Vega"));
                            account.DTheta = TCoreConvertToDecimal(item.Symbol, item.GetItemData(@"$Theta"));
                            account.DRho = TCoreConvertToDecimal(item.Symbol, item.GetItemData(@"$Rho"));
                            // PosDeltaString is the rounded decimal's own ToString, so it shows at
                            // most four fractional places rather than the dollar Greeks text
                            // format.
                            account.PosDeltaString = account.PosDelta.ToString();
                            account.DDeltaString = ConvertToDollarGreeksString(item.GetItemData(@"$Delta"));
                            account.DGammaString = ConvertToDollarGreeksString(item.GetItemData(@"$Gamma"));
                            account.DVegaString = ConvertToDollarGreeksString(item.GetItemData(@"$Vega"));
                            account.DThetaString = ConvertToDollarGreeksString(item.GetItemData(@"$Theta"));
                            account.DRhoString = ConvertToDollarGreeksString(item.GetItemData(@"$Rho"));

                            // A row missing exchange, broker or account ID is dropped without
                            // logging.
                            if (!string.IsNullOrEmpty(account.Exchange) && !string.IsNullOrEmpty(account.BrokerID) && !string.IsNullOrEmpty(account.AccountID))
                            {
                                if (account.IsMultiLegs)
                                {
                                    combPosList.Add(account);
                                }
                                else
                                {
                                    AcctPosList.Add(account);
                                }
                            }
                        }
                    }

                    // The 100 ms sleep runs whenever i is a multiple of 50, including the first
                    // item. For 120 positions it sleeps at i = 0, 50 and 100, 300 ms in all,
                    // before the final pause.
                    int pstime = 50;
                    for (int i = 0; i < AcctPosList.Count; i++)
                    {
                        var position = AcctPosList[i];
                        // isLast is true only for the final list entry, which marks where this
                        // batch ends. With a single position, that one entry carries it.
                        _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = position.ToChannelKey(), Value = new AddAccountPositionCommand() { Position = position, isLast = i == (AcctPosList.Count - 1) } });
                        if (i % pstime == 0)
                        {
                            Thread.Sleep(pstime * 2);
                        }
                    }
                    AcctPosList.Clear();

                    for (int i = 0; i < combPosList.Count; i++)
                    {
                        var position = combPosList[i];
                        _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = position.ToChannelKey(), Value = new AddAccountCombPositionCommand() { Position = position, isLast = i == (combPosList.Count - 1) } });
                        if (i % pstime == 0)
                        {
                            Thread.Sleep(pstime * 2);
                        }
                    }
                    combPosList.Clear();

                    // One more 100 ms pause follows the whole batch, even when nothing was queued.
                    Thread.Sleep(pstime * 2);
                }
            }
            catch (Exception ex)
            {
                // Any exception stops the handler. Positions already fed stay queued, the rest of
                // the batch is lost, and the error is only logged.
                _logManager.Error(string.Format(@"[{0}] TCoreOrderService OnGrpAcctPositionUpdate exception {1}", _shortID, ex.ToString()));
            }
        }

        /// <summary>
        /// Parses a raw integer string scaled by 10^10 into a decimal and sets strOut to its
        /// display text. For example, "25000000000" returns 2.5, with the text from
        /// ConvertToDollarGreeksString(25000000000). Unparseable input and the long.MinValue marker
        /// both return 0 with empty text. strOut is assigned on every path, which lets callers
        /// reuse one string variable across calls.
        /// </summary>
        public decimal GreeksStringToDecimal(string strIn, ref string strOut)
        {
            decimal ret = new decimal();
            long ldata;
            if (long.TryParse(strIn, out ldata))
            {
                // long.MinValue is treated as no value: the text is blank and ret keeps its
                // default of 0.
                if (ldata == long.MinValue)
                {
                    strOut = "";
                }
                else
                {
                    // No rounding is done here, unlike the PosDelta path in the handlers, so all
                    // ten fractional digits are kept.
                    ret = decimal.Divide(ldata, 10000000000m);
                    strOut = ConvertToDollarGreeksString(ldata);
                }
            }
            else
            {
                strOut = "";
            }
            return ret;
        }

        /// <summary>
        /// Reads strategy position rows, beginning at index -1 for a total row and continuing
        /// through count-1, and queues them as the group handler does. The total row is scaled with
        /// GreeksStringToDecimal, while account rows use the per-symbol converters.
        /// </summary>
        public void OnStrategyPositionUpdate(int type, string accountMask, int count)
        {
            if (count == 0)
            {
                return;
            }

            try
            {
                if (_tradeApi != null)
                {
                    List<Position> Positions = new List<Position>();
                    if (count > 0)
                    {
                        // Index -1 asks GetAccountData for the total row, so up to count+1 rows
                        // are read.
                        for (int index = -1; index < count; index++)
                        {
                            ADIPosition position = null;
                            if (m_adiStrategyPosition == null)
                            {
                                // Strategy rows use their own buffer field, so this handler leaves
                                // the group and spread buffers untouched.
                                m_adiStrategyPosition = this.GetPositionItem();
                            }
                            else
                            {
                                m_adiStrategyPosition.GetItemData(@"ClearAllData");
                            }
                            position = m_adiStrategyPosition;
                            if (this._tradeApi.GetAccountData(type, index, accountMask, position) == 0)
                            {
                                break;
                            }

                            string key = string.Empty;
                            string product = string.Empty;
                            string productShowName = string.Empty;

                            string spreadType = position.GetItemData("SpreadType");
                            if (spreadType == "")
                            {
                                spreadType = "0";
                            }
                            string spreadTypeString = position.GetItemData("SpreadTypeString");
                            // The total row's key is "Total-" plus the symbol; account rows join
                            // account and symbol.
                            if (index == -1)
                            {
                                key = string.Format(@"Total-{0}", position.Symbol);
                            }
                            else
                            {
                                key = string.Format(@"{0}-{1}", position.Account, position.Symbol);
                                // Product lookup runs only for account rows, so the total row's
                                // Product and ProductShowName stay unset.
                                if (!_productShowNameDict_.ContainsKey(position.Symbol))
                                {
                                    TCoreAPI.Util.GetProductAndProductName(position.Symbol, position.SymbolA,
                                                                    position.SymbolB, spreadType, spreadTypeString,
                                                                    ref product, ref productShowName);

                                    // When the combined lookup yields no show name, a symbol-only
                                    // lookup fills it, and that value is what gets cached.
                                    if (Puzzle.Predefine.Utilities.Utility.IsNullOrEmpty(productShowName))
                                    {
                                        productShowName = TCoreAPI.Util.GetProductShowName(position.Symbol);
                                    }

                                    _productDict_[position.Symbol] = product;
                                    _productShowNameDict_[position.Symbol] = productShowName;
                                }
                                else
                                {
                                    product = _productDict_[position.Symbol];
                                    productShowName = _productShowNameDict_[position.Symbol];
                                }
                            }
                            // One Position shape serves both total and account rows. The shared
                            // fields are set before the branch.
                            Position pos = new Position();
                            pos.iUpdateType = type;
                            pos.Key = key;
                            pos.Symbol = position.Symbol;
                            pos.Quantity = position.Quantity;
                            pos.Exchange = position.Exchange;
                            pos.Security = position.Security;
                            // TodayNetQty comes from the buffer's Covered field. The total row
                            // also sets the Position's own Covered from the Complete item below.
                            pos.TodayNetQty = position.Covered;

                            // All raw strings are read from the buffer up front, because both
                            // branches use them.
                            string pnl1 = position.GetItemData(@"PnL");
                            string pnl2 = position.GetItemData(@"FloatProfitByDate");
                            string theoMV = position.GetItemData(@"TheoMktVal");
                            string sPosDelta = position.GetItemData(@"PosDelta");
                            string sDollarDelta = position.GetItemData(@"$Delta");
                            string sDollarGamma = position.GetItemData(@"$Gamma");
                            string sDollarGamma1P = position.GetItemData(@"1Pct$Gamma");
                            string sDollarVega = position.GetItemData(@"$Vega");
                            string sDollarTheta = position.GetItemData(@"$Theta");
                            string sDollarRho = position.GetItemData(@"$Rho");
                            string sDollarCharm = position.GetItemData(@"$Charm");
                            string sDollarVanna = position.GetItemData(@"$Vanna");
                            string sDollarVanna1P = position.GetItemData(@"1Pct$Vanna");
                            string sDollarVomma = position.GetItemData(@"$Vomma");
                            string sDollarSpeed = position.GetItemData(@"$Speed");
                            string sDollarZomma = position.GetItemData(@"$Zomma");
                            string theoPnl = position.GetItemData(@"TheoPnL");
                            string timeValue = position.GetItemData(@"TimeValue");

                            string str = "";

                            if (index == -1)
                            {
                                pos.AccountID = position.Account;
                                pos.AccountName = @"Total";
                                pos.ShowAccount = @"Total";
                                // Complete arrives as text; a failed parse sets Covered to 0.
                                int.TryParse(position.GetItemData("Complete"), out var i);
                                pos.Covered = i;

                                // str is overwritten by each GreeksStringToDecimal call, so each
                                // string field must be set right after its own call, as done here.
                                pos.PnL = GreeksStringToDecimal(pnl1, ref str);
                                pos.PnLString = str;
                                pos.FloatProfitByDate = GreeksStringToDecimal(pnl2, ref str);
                                pos.FloatProfitByDateString = str;
                                pos.TheoMktVal = GreeksStringToDecimal(theoMV, ref str);
                                pos.TheoMktValString = str;
                                pos.PosDelta = GreeksStringToDecimal(sPosDelta, ref str);
                                pos.PosDeltaString = str;
                                pos.DDelta = GreeksStringToDecimal(sDollarDelta, ref str);
                                pos.DDeltaString = str;
                                pos.DGamma = GreeksStringToDecimal(sDollarGamma, ref str);
                                pos.DGammaString = str;
                                pos.PctDGamma = GreeksStringToDecimal(sDollarGamma1P, ref str);
                                pos.PctDGammaString = str;
                                pos.DVega = GreeksStringToDecimal(sDollarVega, ref str);
                                pos.DVegaString = str;
                                pos.DTheta = GreeksStringToDecimal(sDollarTheta, ref str);
                                pos.DThetaString = str;
                                pos.DRho = GreeksStringToDecimal(sDollarRho, ref str);
                                pos.DRhoString = str;
                                pos.DCharm = GreeksStringToDecimal(sDollarCharm, ref str);
                                pos.DCharmString = str;
                                pos.DVanna = GreeksStringToDecimal(sDollarVanna, ref str);
                                pos.DVannaString = str;
                                pos.PctDVanna = GreeksStringToDecimal(sDollarVanna1P, ref str);
                                pos.PctDVannaString = str;
                                pos.PctDVanna = GreeksStringToDecimal(sDollarVanna1P, ref str);
                                pos.PctDVannaString = str;
                                pos.DVomma = GreeksStringToDecimal(sDollarVomma, ref str);
                                pos.DVommaString = str;
                                long lTmp;
                                // $Speed is cut by 100 with integer division before scaling. For
                                // example, 12345678901234 becomes 123456789012, which
                                // GreeksStringToDecimal turns into 12.3456789012. The
                                // long.MinValue marker is left as is so it still yields a blank,
                                // and text that does not parse stays unchanged and also yields a
                                // blank.
                                if (long.TryParse(sDollarSpeed, out lTmp))
                                {
                                    if (lTmp != long.MinValue)
                                    {
                                        sDollarSpeed = (lTmp / 100).ToString();
                                    }
                                }

                                pos.DSpeed = GreeksStringToDecimal(sDollarSpeed, ref str);
                                pos.DSpeedString = str;
                                pos.DZomma = GreeksStringToDecimal(sDollarZomma, ref str);
                                pos.DZommaString = str;
                                pos.TheoPnL = GreeksStringToDecimal(theoPnl, ref str);
                                pos.TheoPnLString = str;
                                pos.TimeValue = GreeksStringToDecimal(timeValue, ref str);
                                pos.TimeValueString = str;
                            }
                            else
                            {
                                // Account rows show the account name, and strike and average price
                                // use the per-symbol display converters.
                                pos.AccountID = position.Account;
                                pos.AccountName = position.AccountName;
                                pos.ShowAccount = position.AccountName;
                                pos.Product = product;
                                pos.ProductShowName = productShowName;

                                pos.SymbolType = GetSymbolType(position.SecurityType);

                                pos.Month = position.Month;
                                pos.CallPut = position.CallPut;
                                pos.StrikeString = TCoreConvertToDisplay(pos.Symbol, position.StrikePrice, -1);

                                // AvgPrice is read once into a local and converted both to a
                                // decimal and to display text.
                                long avgPrice = position.AvgPrice;
                                pos.AveragePrice = TCoreConvertToDecimal(pos.Symbol, avgPrice);
                                pos.AveragePriceString = TCoreConvertToDisplay(pos.Symbol, avgPrice, -2);

                                pos.PnL = TCoreConvertToDecimal(position.Symbol, pnl1);
                                pos.PnLString = TCoreConvertToDisplay(position.Symbol, pnl1, -3);
                                pos.FloatProfitByDate = TCoreConvertToDecimal(position.Symbol, pnl2);
                                pos.FloatProfitByDateString = TCoreConvertToDisplay(position.Symbol, pnl2, -3);
                                pos.TheoMktVal = TCoreConvertToDecimal(position.Symbol, theoMV);
                                pos.TheoMktValString = TCoreConvertToDisplay(position.Symbol, theoMV, -3);

                                long lPosDelta = 0;
                                // Uses the same 10^10 scale and four-place rounding as the group
                                // handler, so both views show PosDelta alike.
                                if (long.TryParse(sPosDelta, out lPosDelta))
                                {
                                    pos.PosDelta = Math.Round(decimal.Divide(lPosDelta, 10000000000m), 4, MidpointRounding.AwayFromZero);
                                }
                                else
                                {
                                    pos.PosDelta = decimal.Zero;
                                }
                                pos.PosDeltaString = pos.PosDelta.ToString();


                                // These Greeks use the per-symbol converter, not the 10^10 scale
                                // applied to the total row.
                                pos.DDelta = TCoreConvertToDecimal(pos.Symbol, sDollarDelta);
                                pos.DGamma = TCoreConvertToDecimal(pos.Symbol, sDollarGamma);
                                pos.PctDGamma = TCoreConvertToDecimal(pos.Symbol, sDollarGamma1P);
                                pos.DVega = TCoreConvertToDecimal(pos.Symbol, sDollarVega);
                                pos.DTheta = TCoreConvertToDecimal(pos.Symbol, sDollarTheta);
                                pos.DRho = TCoreConvertToDecimal(pos.Symbol, sDollarRho);
                                pos.DCharm = TCoreConvertToDecimal(pos.Symbol, sDollarCharm);
                                pos.DVanna = TCoreConvertToDecimal(pos.Symbol, sDollarVanna);
                                pos.PctDVanna = TCoreConvertToDecimal(pos.Symbol, sDollarVanna1P);
                                pos.DVomma = TCoreConvertToDecimal(pos.Symbol, sDollarVomma);
                                pos.DSpeed = TCoreConvertToDecimal(pos.Symbol, sDollarSpeed);
                                pos.DZomma = TCoreConvertToDecimal(pos.Symbol, sDollarZomma);
                                pos.TheoPnL = TCoreConvertToDecimal(pos.Symbol, theoPnl);
                                pos.TimeValue = TCoreConvertToDecimal(pos.Symbol, timeValue);

                                pos.DDeltaString = ConvertToDollarGreeksString(sDollarDelta);
                                pos.DGammaString = ConvertToDollarGreeksString(sDollarGamma);
                                pos.PctDGammaString = ConvertToDollarGreeksString(sDollarGamma1P);
                                pos.DVegaString = ConvertToDollarGreeksString(sDollarVega);
                                pos.DThetaString = ConvertToDollarGreeksString(sDollarTheta);
                                pos.DRhoString = ConvertToDollarGreeksString(sDollarRho);
                                pos.DCharmString = ConvertToDollarGreeksString(sDollarCharm);
                                pos.DVannaString = ConvertToDollarGreeksString(sDollarVanna);
                                pos.PctDVannaString = ConvertToDollarGreeksString(sDollarVanna1P);
                                pos.DVommaString = ConvertToDollarGreeksString(sDollarVomma);
                                // Same divide-by-100 step for $Speed as on the total row. DSpeed
                                // is converted again after it, so the value and the text both use
                                // the reduced value.
                                long lTmp = 0;
                                if (long.TryParse(sDollarSpeed, out lTmp))
                                {
                                    if (lTmp != long.MinValue)
                                    {
                                        sDollarSpeed = (lTmp / 100).ToString();
                                    }
                                }

                                pos.DSpeed = TCoreConvertToDecimal(pos.Symbol, sDollarSpeed);
                                pos.DSpeedString = ConvertToDollarGreeksString(sDollarSpeed);
                                pos.DZommaString = ConvertToDollarGreeksString(sDollarZomma);
                                pos.TheoPnLString = TCoreConvertToDisplay(position.Symbol, theoPnl, -3);
                                pos.TimeValueString = ConvertToDollarGreeksString(timeValue);
                            }

                            

                            // The side code maps to a BSType. Buy and sell get a localized label
                            // from resources, falling back to the given default text, and any
                            // other side leaves the label empty.
                            pos.BSType = GetBSType(position.Side);
                            if (pos.BSType == BSType.BuyValue)
                            {
                                pos.BuySell = Func.GetResource("TradeReport.k30", "买").ToString();
                            }
                            else if (pos.BSType == BSType.SellValue)
                            {
                                pos.BuySell = Func.GetResource("TradeReport.k31", "卖").ToString();
                            }
                            else
                            {
                                pos.BuySell = "";
                            }

                            // Unless the account ID is the literal Total, a row lacking an
                            // exchange or account ID is skipped before it is added.
                            if (pos.AccountID != @"Total")
                            {
                                if (string.IsNullOrEmpty(pos.Exchange) || string.IsNullOrEmpty(pos.AccountID) )
                                {
                                    continue;
                                }
                            }

                            Positions.Add(pos);
                        }
                    }

                    // Same throttled dispatch as the group handler, with a 100 ms sleep at every
                    // 50th item.
                    int pstime = 50;//posUpdateTime
                    for (int i = 0; i < Positions.Count; i++)
                    {
                        var position = Positions[i];
                        _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = position.ToChannelKey(), Value = new AddAccountPositionCommand() { Position = position, isLast = i == (Positions.Count - 1) } });
                        if (i % pstime == 0)
                        {
                            Thread.Sleep(pstime * 2);
                        }
                    }
                    Positions.Clear();
                    // A 150 ms pause follows the batch, longer than the group handler's final
                    // pause.
                    Thread.Sleep(pstime * 3);
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format(@"[{0}] TCoreOrderService OnGrpAcctPositionUpdate exception {1}", _shortID, ex.ToString()));
            }
        }

        /// <summary>
        /// Reads spread position rows from index -1, the total row, to count-1, converting only the
        /// profit figures. It queues them through the same throttled dispatch as the other
        /// handlers.
        /// </summary>
        private void OnSpreadPositionUpdate(int type, string accountMask, int count)
        {

            if (count == 0)
            {
                return;
            }

            try
            {
                if (_tradeApi != null)
                {
                    List<Position> Positions = new List<Position>();
                    if (count > 0)
                    {
                        for (int index = -1; index < count; index++)
                        {
                            ADIPosition position = null;
                            // Spread rows have their own buffer field, cleared before each row
                            // like the others.
                            if (m_adiSpreadPosition == null)
                            {
                                m_adiSpreadPosition = this.GetPositionItem();
                            }
                            else
                            {
                                m_adiSpreadPosition.GetItemData(@"ClearAllData");
                            }
                            position = m_adiSpreadPosition;
                            if (this._tradeApi.GetAccountData(type, index, accountMask, position) == 0)
                            {
                                break;
                            }

                            Position pos = new Position();
                            // Unlike the strategy handler, the total row here also gets an
                            // account-symbol key.
                            pos.Key = string.Format(@"{0}-{1}", position.Account, position.Symbol);
                            pos.iUpdateType = type;
                            pos.Symbol = position.Symbol;
                            pos.Quantity = position.Quantity;
                            pos.SumLongQty = position.SumLongQty;
                            pos.SumShortQty = position.SumShortQty;
                            pos.Exchange = position.Exchange;
                            pos.Security = position.Security;

                            // The three profit strings are read once and used by whichever branch
                            // runs.
                            string pnl = position.GetItemData(@"FloatProfitByDate");
                            string pnlByTrade = position.GetItemData(@"FloatProfitByTrade");
                            string theoPnl = position.GetItemData(@"TheoPnL");
                            string str = "";
                            // The total row scales its profit figures by 10^10 through
                            // GreeksStringToDecimal and reads Complete into Covered, where a
                            // failed parse gives 0.
                            if (index == -1)
                            {
                                int.TryParse(position.GetItemData("Complete"), out int i);
                                pos.Covered = i;

                                pos.TheoPnL = GreeksStringToDecimal(theoPnl, ref str);
                                pos.TheoPnLString = str;
                                pos.FloatProfitByDate = GreeksStringToDecimal(pnl, ref str);
                                pos.FloatProfitByDateString = str;
                                pos.FloatProfitByTrade = GreeksStringToDecimal(pnlByTrade, ref str);
                                pos.FloatProfitByTradeString = str;
                            }
                            else
                            {
                                // Account rows convert each profit figure per symbol and set
                                // SymbolType, which the total row leaves unset.
                                pos.SymbolType = GetSymbolType(position.SecurityType);
                                pos.TheoPnL = TCoreConvertToDecimal(position.Symbol, theoPnl);
                                pos.TheoPnLString = TCoreConvertToDisplay(position.Symbol, theoPnl, -3);
                                pos.FloatProfitByDate = TCoreConvertToDecimal(position.Symbol, pnl);
                                pos.FloatProfitByDateString = TCoreConvertToDisplay(position.Symbol, pnl, -3);
                                pos.FloatProfitByTrade = TCoreConvertToDecimal(position.Symbol, pnlByTrade);
                                pos.FloatProfitByTradeString = TCoreConvertToDisplay(position.Symbol, pnlByTrade, -3);
                            }

                            pos.BSType = GetBSType(position.Side);
                            if (pos.BSType == BSType.BuyValue)
                            {
                                pos.BuySell = Func.GetResource("TradeReport.k30", "买").ToString();
                            }
                            else if (pos.BSType == BSType.SellValue)
                            {
                                pos.BuySell = Func.GetResource("TradeReport.k31", "卖").ToString();
                            }
                            else
                            {
                                pos.BuySell = "";
                            }

                            // Only rows with a symbol are kept; exchange and account are not
                            // checked here.
                            if (!string.IsNullOrEmpty(pos.Symbol))
                            {

                                Positions.Add(pos);
                            }
                        }
                    }

                    // Same dispatch as the strategy handler: a 100 ms sleep at every 50th item,
                    // then a 150 ms pause.
                    int pstime = 50;//posUpdateTime
                    for (int i = 0; i < Positions.Count; i++)
                    {
                        var position = Positions[i];
                        _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = position.ToChannelKey(), Value = new AddAccountPositionCommand() { Position = position, isLast = i == (Positions.Count - 1) } });
                        if (i % pstime == 0)
                        {
                            Thread.Sleep(pstime * 2);
                        }
                    }
                    Positions.Clear();
                    Thread.Sleep(pstime * 3);
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format(@"[{0}] TCoreOrderService OnGrpAcctPositionUpdate exception {1}", _shortID, ex.ToString()));
            }

        }

        /// <summary>
        /// Sums the quantities held in _dctLeavesQty for this position's broker, account and symbol
        /// into WorkingLong and WorkingShort. It returns true when at least one entry was added.
        /// Both sums are reset to 0 first, so a false result leaves them at 0.
        /// </summary>
        private bool GetWorkingQty(Position pos)
        {
            bool bGetVal = false;
            pos.WorkingLong = 0;
            pos.WorkingShort = 0;
            try
            {
                // An entry matches when its part before ':' equals broker-account, for example
                // F01-9001.
                string dctKey = string.Format(@"{0}-{1}", pos.BrokerID, pos.AccountID);
                string symkey = pos.Symbol;
                // Keys are copied to a list first, so the loop walks a snapshot. An entry removed
                // after the copy fails TryGetValue below and is skipped.
                foreach (string wk in _dctLeavesQty.Keys.ToList())
                {
                    // Keys are expected as broker-account, then ':', then dash-separated parts
                    // holding the symbol and an optional side. Keys without exactly one ':' are
                    // ignored.
                    string[] key = wk.Split(new char[] { ':' });
                    if (key.Count() == 2)
                    {
                        string key0 = key[0];
                        key = key[1].Split(new char[] { '-' });
                        int iSide = 0;
                        // The second dash part must equal the symbol. A part after ':' with no
                        // dash makes key[1] throw. The catch logs it, and the method returns what
                        // was summed so far.
                        string key11 = key[1];
                        // Side defaults to buy. Unless there are exactly three dash parts and the
                        // third equals SellValue's text, the entry counts as working long.
                        if (key.Count() == 3)
                        {
                            // 0买1卖
                            if (key[2] == Puzzle.Predefine.Domains.Services.Order.BSType.BuyValue.ToString())
                            {
                                iSide = 0;
                            }
                            else if (key[2] == Puzzle.Predefine.Domains.Services.Order.BSType.SellValue.ToString())
                            {
                                iSide = 1;
                            }
                        }

                        Dictionary<string, int> v;
                        if (dctKey == key0 && symkey == key11 && _dctLeavesQty.TryGetValue(wk, out v))
                        {
                            // Every inner value is added, so an entry whose values sum to 0 still
                            // makes the result true.
                            foreach (string k in v.Keys.ToList())
                            {
                                if (iSide == 0) // buy
                                {
                                    pos.WorkingLong += v[k];
                                    bGetVal = true;
                                }
                                else if (iSide == 1) // sell
                                {
                                    pos.WorkingShort += v[k];
                                    bGetVal = true;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(string.Format(@"[{0}] TCoreOrderService GetWorkingQty exception {1}", _shortID, ex.ToString()));
            }

            // The result is true when at least one entry was added, even if an exception was
            // logged after that.
            return bGetVal;
        }

        /// <summary>
        /// Finds flat positions, those with Quantity, SumLongQty and SumShortQty all 0, that still
        /// have working quantity. It queues them so their recomputed WorkingLong and WorkingShort
        /// are sent on.
        /// </summary>
        private void SetWorkingQty()
        {
            List<Position> Positions = new List<Position>();
            // Positions are only collected under the reader lock. Feeding happens after the lock
            // is released, so queueing never holds it.
            _PositionLock.AcquireReaderLock(Timeout.Infinite);
            try
            {
                Position pos = null;
                foreach (KeyValuePair<string, Dictionary<string, Position>> key in _positions)
                {
                    foreach (KeyValuePair<string, Position> value in key.Value)
                    {
                        pos = value.Value;
                        // GetWorkingQty comes last in the condition, so only flat positions have
                        // their working sums reset and recomputed.
                        if (pos != null && pos.Quantity == 0 && pos.SumLongQty == 0 && pos.SumShortQty == 0 && GetWorkingQty(pos))
                        {
                            Positions.Add(pos);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                _logManager.Error(this, e);
            }
            // The catch handles every exception, so this release is reached even when the scan
            // fails. Positions found before the failure are still queued.
            _PositionLock.ReleaseReaderLock();

            int count = Positions.Count;
            // Unlike the update handlers, this loop does not pause. isLast marks the final entry,
            // using the count taken above.
            for (int i = 0; i < Positions.Count; i++)
            {
                var position = Positions[i];
                _orderWorkSet.Feed(new PositionCommandWorkSetContext() { Key = position.ToChannelKey(), Value = new AddAccountPositionCommand() { Position = position, isLast = i == (count - 1) } });
            }
            Positions.Clear();
        }
    }
}
