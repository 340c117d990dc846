/*
 * Turns pushed quote records into display values for an option chain. Option Greeks and real-time
 * option quotes are formatted into strings and written onto the OptionData row found by call/put
 * side and strike price. Real-time quotes of the current futures symbol set a group and contract
 * status and re-derive the product status of every kept row. Rows live in the shared mCommon call
 * and put tempkeep dictionaries and are changed only under lockerUpdateGrid, after which
 * bUpdateGrid is set. The real-time option path stores the reference price, Sim fields and
 * contract status on each row, and the futures path later reads them back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolraLia
{
    public partial class TQuote
    {
        /// <summary>
        /// Each record is routed by DataType (6 for Greeks, 1 for real-time) and then by
        /// SecurityType (3 for option, 2 for future). Any other pair falls through both checks and
        /// switches, so nothing happens. The whole body runs inside one try block, so any exception
        /// in these branches is logged at ERROR and the callback returns normally.
        /// </summary>
        public void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                // Only the option case is handled for Greeks records; a Greeks record with any
                // other SecurityType is ignored.
                if (DataType == 6) // DATA_OPTION_GREEKS
                {
                    switch (SecurityType)
                    {
                        case 3: // SECURITYTYPE_OPTION
                            {
                                GarviRex.OptionGreeks quote = QuoteData as GarviRex.OptionGreeks;

                                // Unlike the real-time option branch, the Greeks branch also
                                // passes the unlisted symbol to UnSubQuote. It then returns before
                                // any row or flag is touched.
                                if (!globalUserControl.mCommon.list_sub_symbols.Contains(quote.Symbol))
                                {
                                    // symbol已經不在list列表中，則直接返回。
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.WARN, this, new string[] { "[TQuote][QuoteAPI_OnQuoteData] DATA_OPTION_GREEKS Symbol not in list" });

                                    UnSubQuote(new List<string>() { quote.Symbol });

                                    return;
                                }

                                // Each Greek arrives as a long, and long.MinValue is treated as no
                                // value. That gives "0", or "" for IV, BIV and SIV so those cells
                                // stay blank. Other values are divided by 10000000000, rounded
                                // with Math.Round's default to-even rule to the Common.frac_*
                                // digit count, and printed with F and that count so trailing zeros
                                // stay. Example: HV_W4 = 253456000000 with frac_IV = 2 gives
                                // 25.3456, rounded to 25.35, shown "25.35".
                                string HV20 = quote.HV_W4 == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV.ToString() + "}", Math.Round(((decimal)quote.HV_W4 / (decimal)10000000000), Common.frac_IV));
                                string IV = quote.ImpVol == long.MinValue ? "" : string.Format("{0:F" + Common.frac_IV.ToString() + "}", Math.Round(((decimal)quote.ImpVol / (decimal)10000000000), Common.frac_IV));
                                string PreIV = quote.PreImpVol == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV.ToString() + "}", Math.Round(((decimal)quote.PreImpVol / (decimal)10000000000), Common.frac_IV));
                                // Delta is divided by a further 100 beyond the shared divisor.
                                // Example: 5500000000000 / 10000000000 / 100 = 5.5, which with
                                // frac_Delta = 2 prints "5.50".
                                string Delta = quote.Delta == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_Delta.ToString() + "}", Math.Round(((decimal)quote.Delta / (decimal)10000000000 / (decimal)100), Common.frac_Delta));
                                string Gamma = quote.Gamma == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_Gamma.ToString() + "}", Math.Round(((decimal)quote.Gamma / (decimal)10000000000), Common.frac_Gamma));
                                string Theta = quote.Theta == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_Theta.ToString() + "}", Math.Round(((decimal)quote.Theta / (decimal)10000000000), Common.frac_Theta));
                                string Vega = quote.Vega == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_Vega.ToString() + "}", Math.Round(((decimal)quote.Vega / (decimal)10000000000), Common.frac_Vega));
                                string Rho = quote.Rho == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_Rho.ToString() + "}", Math.Round(((decimal)quote.Rho / (decimal)10000000000), Common.frac_Rho));
                                string BIV = quote.BIV == long.MinValue ? "" : string.Format("{0:F" + Common.frac_IV.ToString() + "}", Math.Round(((decimal)quote.BIV / (decimal)10000000000), Common.frac_IV));
                                string SIV = quote.SIV == long.MinValue ? "" : string.Format("{0:F" + Common.frac_IV.ToString() + "}", Math.Round(((decimal)quote.SIV / (decimal)10000000000), Common.frac_IV));

                                // Margin uses the same divisor but is neither rounded nor given a
                                // fixed digit count, so the decimal prints with whatever scale the
                                // division leaves.
                                string Margin = quote.Margin == long.MinValue ? "0" : (((decimal)quote.Margin / (decimal)10000000000)).ToString();

                                // Both parsed values start at 0, so a blank IV, or a parse failure
                                // caught below, counts as 0 when IVChange is computed.
                                decimal decPreIV = 0;
                                decimal decIV = 0;
                                try
                                {
                                    // PreIV maps its missing case to "0", not "", so only IV can
                                    // skip parsing here and keep its 0.
                                    if (PreIV != "")
                                    {
                                        decPreIV = decimal.Parse(PreIV.Replace("%", ""));
                                    }
                                    if (IV != "")
                                    {
                                        decIV = decimal.Parse(IV.Replace("%", ""));
                                    }
                                }
                                catch (Exception e)
                                {
                                    // The raw PreImpVol is logged next to the formatted text so a
                                    // bad conversion can be traced. Processing continues with
                                    // whatever values were parsed before the failure.
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { e.Message + "preiv=" + PreIV + "quote.PreImpVol=" + quote.PreImpVol });
                                }

                                // Example: IV "25.35" and PreIV "24.10" give IVChange "1.25". A
                                // blank IV gives the negated PreIV, such as "-24.10".
                                string IVChange = ((decIV - decPreIV)).ToString();
                                // TheoVal is blank when missing. Otherwise it starts as the
                                // unrounded quotient, and the digit count below reformats it to
                                // the instrument's precision.
                                string TheoVal = quote.TheoVal == long.MinValue ? "" : (((decimal)quote.TheoVal / (decimal)10000000000)).ToString();
                                if (TheoVal != "")
                                {
                                    // A value of -1 means no digit count is known. It stays -1
                                    // only when the instrument lookup throws; TheoVal then keeps
                                    // its unrounded text.
                                    int intPointCnt = -1;
                                    try
                                    {
                                        TCoreAPI.Util.InstrumentInfo ins = TCoreAPI.Util.GetInstrumentInfo(quote.Symbol);
                                        double tickSize = 0;
                                        // The number of decimals in the tick size sets the
                                        // precision of the theoretical value. Example: TickSize
                                        // "0.05" has its dot at index 1 and length 4, so 4 - 1 - 1
                                        // = 2 digits. TickSize "1" has no dot and gives 0 digits,
                                        // and an unparsable TickSize falls back to 2.
                                        if (double.TryParse(ins.TickSize, out tickSize))
                                        {
                                            string strTickSize = tickSize.ToString();
                                            if (strTickSize.IndexOf('.') > 0)
                                            {
                                                intPointCnt = strTickSize.Length - strTickSize.IndexOf('.') - 1;
                                            }
                                            else
                                            {
                                                intPointCnt = 0;
                                            }
                                        }
                                        else
                                        {
                                            intPointCnt = 2;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                    }

                                    //如果找到小數點位數，則調整理論值的格式
                                    if (intPointCnt >= 0)
                                    {
                                        // Rounding here is AwayFromZero, unlike the to-even
                                        // rounding of the Greeks: 12.345 with 2 digits becomes
                                        // 12.35 and prints "12.35".
                                        TheoVal = string.Format("{0:F" + intPointCnt.ToString() + "}", Math.Round(decimal.Parse(TheoVal), intPointCnt, MidpointRounding.AwayFromZero));
                                    }
                                }


                                // Extrinsic and intrinsic values go through ConvertToDisplay for
                                // this symbol rather than the fixed divisor, and are blank when
                                // long.MinValue.
                                string ExtVal = quote.ExtVal == long.MinValue ? "" : (TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.ExtVal)).ToString();
                                string IntVal = quote.IntVal == long.MinValue ? "" : (TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.IntVal)).ToString();
                                // Color codes are 0 for zero, 1 for positive and 2 for negative,
                                // read from the already rounded strings. A raw Delta that rounds
                                // to "0.00" therefore gets 0 even though it was not zero.
                                int ColorDelta = (decimal.Parse(Delta) == (decimal)0) ? 0 : (decimal.Parse(Delta) > (decimal)0) ? 1 : 2;
                                int ColorGamma = (decimal.Parse(Gamma) == (decimal)0) ? 0 : (decimal.Parse(Gamma) > (decimal)0) ? 1 : 2;
                                int ColorTheta = (decimal.Parse(Theta) == (decimal)0) ? 0 : (decimal.Parse(Theta) > (decimal)0) ? 1 : 2;
                                int ColorVega = (decimal.Parse(Vega) == (decimal)0) ? 0 : (decimal.Parse(Vega) > (decimal)0) ? 1 : 2;
                                int ColorRho = (decimal.Parse(Rho) == (decimal)0) ? 0 : (decimal.Parse(Rho) > (decimal)0) ? 1 : 2;

                                // The row key is rebuilt from the dot-separated symbol. Part 5 is
                                // the call/put token and part 6 the month. When there are more
                                // than seven parts, a dot and part 7 are added and any later parts
                                // are left out. Example: p0.p1.p2.p3.p4.C.X.Y gives call_put "C"
                                // and month "X.Y".
                                string[] sp_symbol = quote.Symbol.Split('.');
                                string call_put = sp_symbol[5];
                                string month = sp_symbol[6];
                                if (sp_symbol.Length > 7)
                                {
                                    month = sp_symbol[6] + "." + sp_symbol[7];
                                }
                                string BinarySuffix = "";
                                // The SetPRIADJ suffix is added only when it is non-empty and part
                                // 3 ends with it.
                                if (globalUserControl.mCommon.SetPRIADJ != "" && sp_symbol[3].EndsWith(globalUserControl.mCommon.SetPRIADJ))
                                {
                                    BinarySuffix = globalUserControl.mCommon.SetPRIADJ;
                                }
                                string strMonthandBinarySuffix = month + BinarySuffix;

                                // GetStrikePrice maps month-plus-suffix text to the strike used as
                                // the dictionary key. The real-time branch builds its text from
                                // symbol parts 6 onward plus quote.SetPRIADJ, so a Greeks update
                                // reaches the same row as its quote only when both texts give the
                                // same strike.
                                decimal strikePrice = globalUserControl.mCommon.GetStrikePrice(strMonthandBinarySuffix);

                                OptionData optionData = null;

                                // The lookup and every row write happen under lockerUpdateGrid,
                                // the lock the real-time option and futures branches also take, so
                                // their writes to a row do not interleave.
                                lock (lockerUpdateGrid)
                                {
                                    // 委買 賣量 委賣 이하 바꾸면 안됨
                                    if (call_put.ToLower() == "c" || call_put.ToLower() == "call")
                                    {
                                        // The side token is compared lowercased against c/call and
                                        // p/put. Any other token, or a strike with no kept row,
                                        // leaves optionData null, so the writes are skipped while
                                        // bUpdateGrid is still set.
                                        if (globalUserControl.mCommon.dict_optionDatas_call_tempkeep.ContainsKey(strikePrice))
                                        {
                                            optionData = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[strikePrice];

                                        }
                                        
                                    }
                                    else if (call_put.ToLower() == "p" || call_put.ToLower() == "put")
                                    {
                                        if (globalUserControl.mCommon.dict_optionDatas_put_tempkeep.ContainsKey(strikePrice))
                                        {
                                            optionData = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[strikePrice];

                                        }
                                        
                                    }

                                    //説明可看 https://www.cnyes.com/search/fromOps
                                    if (optionData != null)
                                    {
                                        // Only Greek-derived cells are written here. Prices,
                                        // volumes and status come from the real-time branch and
                                        // stay as they were.
                                        optionData.HV20 = HV20;
                                        optionData.IV = IV; // 波動率(百分比)
                                        optionData.Delta = Delta; // Delta
                                        optionData.Gamma = Gamma; // Gamma
                                        optionData.Theta = Theta; // Theta
                                        optionData.Vega = Vega; // Vega
                                        optionData.Rho = Rho; // Rho
                                        optionData.Theory = TheoVal; // 理論價
                                        optionData.TimeValue = ExtVal; // 時間價值 
                                        optionData.InnerValue = IntVal; // 內含價值
                                        optionData.BIV = BIV; // 買隱含波動
                                        optionData.SIV = SIV;//賣隱含波動
                                        optionData.PreIV = PreIV; //昨隱波
                                        optionData.Margin = Margin; //保證金
                                        optionData.IVChange = IVChange;//隱波差

                                        // The colors are stored with their values so each cell and
                                        // its color always come from the same record.
                                        optionData.ColorDelta = ColorDelta;
                                        optionData.ColorGamma = ColorGamma;
                                        optionData.ColorTheta = ColorTheta;
                                        optionData.ColorVega = ColorVega;
                                        optionData.ColorRho = ColorRho;

                                        // When BarValueShowHide is "1", BarValuePropertyName names
                                        // the OptionData property, read by reflection, that drives
                                        // the bar. Its text has ▼, ▲ and % stripped before
                                        // parsing, and a ▼ makes the number negative: "▼1.5"
                                        // parses to 1.5 and becomes -1.5. A null value is read as
                                        // "0", and text that cannot be parsed gives a bar of 0.
                                        if (globalUserControl.mCommon.BarValueShowHide == "1")
                                        {
                                            object objPropertyValue = optionData.GetType().GetProperty(globalUserControl.mCommon.BarValuePropertyName).GetValue(optionData, null);
                                            if (objPropertyValue == null) objPropertyValue = "0";
                                            string strPropertyValue = objPropertyValue.ToString().Replace("▼", "").Replace("▲", "").Replace("%", "").Trim();
                                            double decValue = 0;
                                            if (double.TryParse(strPropertyValue, out decValue))
                                            {
                                                if(objPropertyValue.ToString().Contains("▼"))
                                                {
                                                    decValue = -decValue;
                                                }
                                                optionData.BarValue = decValue;
                                            }
                                            else
                                            {
                                                optionData.BarValue = 0;
                                            }

                                            // max_barValue only grows. When this row's absolute
                                            // value exceeds it, the new maximum is copied to every
                                            // row of dict_optionDatas_call and
                                            // dict_optionDatas_put, the dictionaries without
                                            // tempkeep. Example: a maximum of 3.0 and a value of
                                            // -4.2 raise it to 4.2. A failed parse leaves decValue
                                            // at 0 and changes nothing.
                                            if (globalUserControl.mCommon.max_barValue < Math.Abs(decValue))
                                            {
                                                globalUserControl.mCommon.max_barValue = Math.Abs(decValue);
                                                foreach (OptionData optionDataTemp in globalUserControl.mCommon.dict_optionDatas_call.Values)
                                                {
                                                    optionDataTemp.MaxBarValue = globalUserControl.mCommon.max_barValue;
                                                }
                                                foreach (OptionData optionDataTemp in globalUserControl.mCommon.dict_optionDatas_put.Values)
                                                {
                                                    optionDataTemp.MaxBarValue = globalUserControl.mCommon.max_barValue;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // With the bar hidden, the value is reset to 0 so a
                                            // later switch back does not show stale lengths.
                                            optionData.BarValue = 0;
                                        }


                                    }

                                    // The flag is set inside the lock whether or not a row was
                                    // found, so it changes together with the row data.
                                    bUpdateGrid = true;
                                }
                            }
                            break;
                    }
                }
                else if (DataType == 1) //DATA_TYPE_REALTIME
                {
                    // Real-time records are handled for futures, which feed status, and for
                    // options, which feed row values.
                    switch (SecurityType)
                    {
                        case 2: // SECURITYTYPE_FUTURE 
                            {
                                // 對於期貨，當作是看盤，所以只有報價大盤那個合約報到的才會收到期貨商品狀態


                                GarviRex.QuoteDataFuture quoteData = QuoteData as GarviRex.QuoteDataFuture;

                                // Only a futures record whose index-2 string is "TWF" and whose
                                // symbol equals currentSymbol is used. It supplies the group and
                                // contract status that the option rows' product status is derived
                                // from.
                                if ((quoteData.GetStringFromIndex(2) == "TWF") && (quoteData.Symbol == globalUserControl.mCommon.currentSymbol))
                                {
                                    int nProductStatus = 0;

                                    // The index-13 string holds one status digit per group, and
                                    // the target group is chosen below.
                                    string sGroupAllStatuss = quoteData.GetStringFromIndex(13);

                                    // An empty group string is logged and ends the call before
                                    // currentGroupStatus or currentContractStatus changes.
                                    if (sGroupAllStatuss == "")
                                    {
                                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.WARN, this, new string[] { "[TQuote][QuoteAPI_OnQuoteData][Future] tquote symbol=" + quoteData.Symbol + " sGroupAllStatuss=" + sGroupAllStatuss });
                                        return;
                                    }

                                    // The index-125 value is a 1-based group position, hence the
                                    // -1. A value of 3 reads character 2, and a '4' there gives
                                    // currentGroupStatus 4 through char.GetNumericValue.
                                    int index_target_group = ((int)quoteData.GetValueFromIndex(125)) - 1;

                                    globalUserControl.mCommon.currentGroupStatus = (int)char.GetNumericValue(sGroupAllStatuss[index_target_group]);
                                    // The contract status at index 121 is kept alongside the group
                                    // status for later product-status calculation.
                                    globalUserControl.mCommon.currentContractStatus = (int)quoteData.GetValueFromIndex(121);


                                    lock (lockerUpdateGrid)
                                    {
                                        // Each kept put row, then each call row, gets its status
                                        // recomputed from the IntProductStatus stored by the
                                        // real-time option branch. Rows holding -1 are skipped and
                                        // keep their current text.
                                        foreach (OptionData data in globalUserControl.mCommon.dict_optionDatas_put_tempkeep.Values)
                                        {
                                            if (data.IntProductStatus != -1)
                                            {
                                                nProductStatus = calculateProductStatus(data.IntProductStatus);
                                                data.ProductStatus = stringProductStatus(nProductStatus);
                                                // For status 1 or 3 the visible price, volume,
                                                // change and change percent are rebuilt from the
                                                // stored lSim fields. This is the same substitution
                                                // the option branch makes for "TWF" quotes. Other
                                                // statuses only update the status text.
                                                if (nProductStatus == 1 || nProductStatus == 3)
                                                {
                                                    string itemTradingPrice = (data.lSimPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(data.strSymbol, data.lSimPrice));
                                                    // A negative Sim volume is shown as blank rather
                                                    // than as a number.
                                                    string itemTradeVolume = (data.lSimVolume < 0) ? "" : data.lSimVolume.ToString();
                                                    string itemChange = "";
                                                    if (data.lSimChange != long.MinValue)
                                                    {
                                                        // Change shows an arrow plus the display form of its
                                                        // absolute value. -150 becomes "▼" followed by the
                                                        // converted 150, +150 becomes "▲" followed by the
                                                        // converted 150, and 0 becomes an empty string.
                                                        itemChange = data.lSimChange < 0 ? string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(data.strSymbol, System.Math.Abs(data.lSimChange))) :
                                                                    (data.lSimChange > 0) ? string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(data.strSymbol, data.lSimChange)) : "";
                                                    }
                                                    // The percent stays "0.00%" when change or reference
                                                    // is missing and shows "－" for a zero reference.
                                                    // Otherwise it is change / reference * 100 with two
                                                    // decimals: 150 over 3000 gives "5.00%".
                                                    string itemChangePercent = "0.00%";
                                                    if (data.lSimChange != long.MinValue && data.lReferencePrice != long.MinValue)
                                                    {
                                                        if (data.lReferencePrice == 0)
                                                        {
                                                            itemChangePercent = "－";
                                                        }
                                                        else
                                                        {
                                                            double TChange = (double)data.lSimChange;
                                                            double TReference = (double)data.lReferencePrice;
                                                            double percent = TChange / TReference * 100;
                                                            itemChangePercent = string.Format("{0:0.00}%", percent);
                                                        }
                                                    }

                                                    data.TradingPrice = itemTradingPrice;
                                                    data.TradeVolume = itemTradeVolume;
                                                    data.Change = itemChange;
                                                    data.ChangePercent = itemChangePercent;
                                                }

                                            }
                                        }

                                        // The call loop repeats the put loop step for step, so a
                                        // change to one must be made to the other.
                                        foreach (OptionData data in globalUserControl.mCommon.dict_optionDatas_call_tempkeep.Values)
                                        {
                                            if (data.IntProductStatus != -1)
                                            {
                                                nProductStatus = calculateProductStatus(data.IntProductStatus);
                                                data.ProductStatus = stringProductStatus(nProductStatus);
                                                if (nProductStatus == 1 || nProductStatus == 3)
                                                {
                                                    string itemTradingPrice = (data.lSimPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(data.strSymbol, data.lSimPrice));
                                                    string itemTradeVolume = (data.lSimVolume < 0) ? "" : data.lSimVolume.ToString();
                                                    string itemChange = "";
                                                    if (data.lSimChange != long.MinValue)
                                                    {
                                                        itemChange = data.lSimChange < 0 ? string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(data.strSymbol, System.Math.Abs(data.lSimChange))) :
                                                                    (data.lSimChange > 0) ? string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(data.strSymbol, data.lSimChange)) : "";
                                                    }
                                                    string itemChangePercent = "0.00%";
                                                    if (data.lSimChange != long.MinValue && data.lReferencePrice != long.MinValue)
                                                    {
                                                        if (data.lReferencePrice == 0)
                                                        {
                                                            itemChangePercent = "－";
                                                        }
                                                        else
                                                        {
                                                            double TChange = (double)data.lSimChange;
                                                            double TReference = (double)data.lReferencePrice;
                                                            double percent = TChange / TReference * 100;
                                                            itemChangePercent = string.Format("{0:0.00}%", percent);
                                                        }
                                                    }

                                                    data.TradingPrice = itemTradingPrice;
                                                    data.TradeVolume = itemTradeVolume;
                                                    data.Change = itemChange;
                                                    data.ChangePercent = itemChangePercent;
                                                }

                                            }
                                        }
                                    }



                                }
                            }
                            break;
                        case 3: // SECURITYTYPE_OPTION
                            {
                                GarviRex.QuoteDataOption quote = QuoteData as GarviRex.QuoteDataOption;

                                // An unlisted symbol is only logged here. Unlike the Greeks
                                // branch, UnSubQuote is not called.
                                if (!globalUserControl.mCommon.list_sub_symbols.Contains(quote.Symbol))
                                {
                                    // symbol已經不在list列表中，則直接返回。
                                    I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.WARN, this, new string[] { "[TQuote][QuoteAPI_OnQuoteData] DATA_TYPE_REALTIME Symbol not in list" });

                                    return;
                                }

                                // Both statuses start from the index-121 value. For "TWF" quotes,
                                // once the futures branch has set currentGroupStatus away from -1,
                                // the product status is recomputed by calculateProductStatus.
                                // nContractStatus keeps the raw value, which is stored on the row
                                // for the futures branch to reuse.
                                int nProductStatus = (int)quote.GetValueFromIndex(121);

                                int nContractStatus = (int)quote.GetValueFromIndex(121);

                                if (quote.GetStringFromIndex(2) == "TWF" && globalUserControl.mCommon.currentGroupStatus != -1)
                                {
                                    nProductStatus = calculateProductStatus(nContractStatus);
                                }

                                long QuotePrice = quote.TradingPrice;
                                long QuoteVolume = quote.TradeVolume;
                                long QuoteChange = quote.Change;
                                // The Sim price, volume and change at indexes 122 to 124 are both
                                // used for substitution below and stored on the row.
                                long QuoteSimPrice = quote.GetValueFromIndex(122);
                                long QuoteSimVolume = quote.GetValueFromIndex(123);
                                long QuoteSimChange = quote.GetValueFromIndex(124);

                                //取得夜盤報價
                                if (quote.GetStringFromIndex(2) == "TWF")
                                {
                                    // With status 1 or 3, the Sim values replace the trade price,
                                    // volume and change in every display string and color computed
                                    // below.
                                    if (nProductStatus == 1 || nProductStatus == 3)
                                    {
                                        QuotePrice = QuoteSimPrice;
                                        QuoteVolume = QuoteSimVolume;
                                        QuoteChange = QuoteSimChange;
                                    }
                                }

                                // TradeDate digits are split 4/2/2 with slashes. FilledTime is
                                // split into hour, minute and second by integer division, so
                                // 134512 gives 13, 45 and 12, and PreciseTime / 1000 % 1000 gives
                                // milliseconds, so 123456789 gives 456. The combined text is
                                // parsed, marked UTC and converted to the machine's local zone,
                                // which can also move the date.
                                string tradedate = quote.TradeDate.ToString();
                                string updatetime = "";
                                try
                                {
                                    if (tradedate.Length >= 8)
                                    {
                                        tradedate = tradedate.Substring(0, 4) + "/" + tradedate.Substring(4, 2) + "/" + tradedate.Substring(6, 2);
                                    }
                                    updatetime = string.Format("{0:00}:{1:00}:{2:00}.{3:000}", (quote.FilledTime / 10000) % 100, (quote.FilledTime / 100) % 100, (quote.FilledTime) % 100, ((quote.PreciseTime / 1000) % 1000));
                                    DateTime datetime = DateTime.SpecifyKind(DateTime.Parse(tradedate + " " + updatetime), DateTimeKind.Utc);
                                    DateTime UpdateTimeTW = datetime.ToLocalTime();
                                    tradedate = UpdateTimeTW.ToString("yyyy/MM/dd");
                                    updatetime = UpdateTimeTW.ToString("HH:mm:ss.fff");
                                }
                                catch (Exception ex)
                                {
                                    // A failed parse leaves updatetime blank, so the row's
                                    // UpdateTime is cleared rather than kept.
                                    updatetime = "";
                                }

                                // point_value is looked up only while it is 0. A failed TryParse
                                // leaves 0, so the lookup is tried again on the next quote.
                                if (globalUserControl.mCommon.point_value == 0)
                                {
                                    decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(quote.Symbol).PointValue, out globalUserControl.mCommon.point_value);
                                }


                                long QuoteUpperLimitPrice = quote.UpperLimitPrice;
                                long QuoteLowerLimitPrice = quote.LowerLimitPrice;
                                long QuoteOpeningPrice = quote.OpeningPrice;
                                long QuoteHighPrice = quote.HighPrice;
                                long QuoteLowPrice = quote.LowPrice;
                                long QuoteBid = quote.Bid;
                                long QuoteAsk = quote.Ask;
                                long QuoteYClosedPrice = quote.YClosedPrice;
                                long QuoteSettlementPrice = quote.SettlementPrice;
                                string QuoteCallPut = quote.CallPut;

                                string[] sp_symbol = quote.Symbol.Split('.');

                                // The strike key is every symbol part from index 6 onward, joined
                                // by dots. Eight parts give "p6.p7", seven give "p6", and six or
                                // fewer give "". quote.SetPRIADJ is appended before
                                // GetStrikePrice.
                                string BinarySuffix = "";
                                if (sp_symbol.Count() > 6)
                                {
                                    for (int i = 6; i < sp_symbol.Count() - 1; i++)
                                    {
                                        BinarySuffix = BinarySuffix + sp_symbol[i] + ".";
                                    }
                                    BinarySuffix = BinarySuffix + sp_symbol.Last();
                                }


                                // Bid and ask are shown only when that side has a positive volume.
                                // The last price needs a positive QuoteVolume, which may be the
                                // Sim volume. Open, high and low need the record's own TradeVolume
                                // to be positive, and yesterday's close needs a positive
                                // YTradeVolume. The other prices go blank only when long.MinValue.
                                string QuoteAsk_Display = quote.AskVolume > 0 ? TCoreAPI.Util.ConvertToDisplay(quote.Symbol, QuoteAsk) : "";
                                string QuoteBid_Display = quote.BidVolume > 0 ? TCoreAPI.Util.ConvertToDisplay(quote.Symbol, QuoteBid) : "";
                                string QuoteTradingPrice_Display = (QuoteVolume > 0) ? TCoreAPI.Util.ConvertToDisplay(quote.Symbol, QuotePrice) : "";
                                string QuoteReferencePrice_Display = quote.ReferencePrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.ReferencePrice);
                                string QuoteOpeningPrice_Display = quote.TradeVolume > 0 ? TCoreAPI.Util.ConvertToDisplay(quote.Symbol, QuoteOpeningPrice) : "";
                                string QuoteHighPrice_Display = quote.TradeVolume > 0 ? TCoreAPI.Util.ConvertToDisplay(quote.Symbol, QuoteHighPrice) : "";
                                string QuoteLowPrice_Display = quote.TradeVolume > 0 ? TCoreAPI.Util.ConvertToDisplay(quote.Symbol, QuoteLowPrice) : "";
                                string QuoteYClosedPrice_Display = quote.YTradeVolume > 0 ? TCoreAPI.Util.ConvertToDisplay(quote.Symbol, QuoteYClosedPrice) : "";
                                string QuoteSettlementPrice_Display = (QuoteSettlementPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, QuoteSettlementPrice);
                                string QuoteUpperLimitPrice_Display = (QuoteUpperLimitPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, QuoteUpperLimitPrice);
                                string QuoteLowerLimitPrice_Display = (QuoteLowerLimitPrice == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, QuoteLowerLimitPrice);
                                string QuoteTradeQuantity_Display = quote.TradeQuantity < 0 ? "" : quote.TradeQuantity.ToString();
                                string QuoteTradeVolume_Display = QuoteVolume < 0 ? "" : QuoteVolume.ToString();
                                string QuoteYTradeVolume_Display = quote.YTradeVolume < 0 ? "" : quote.YTradeVolume.ToString();

                                string QuoteTradeSymbol = quote.TradeSymbol;
                                string QuoteSetPRIADJ = quote.SetPRIADJ;
                                string QuoteProductStatus_Display = stringProductStatus(nProductStatus);

                                // An ask or bid equal to 999999999000 or -999999999000 is shown as
                                // strMarketPrice instead of a number.
                                if (QuoteAsk == 999999999000 || QuoteAsk == -999999999000)
                                {
                                    QuoteAsk_Display = strMarketPrice;
                                }
                                if (QuoteBid == 999999999000 || QuoteBid == -999999999000)
                                {
                                    QuoteBid_Display = strMarketPrice;
                                }

                                int QuoteOpenInterest = quote.OpenInterest;
                                int QuoteYOpenInterest = quote.YOpenInterest;

                                string QuoteFuture = quote.Future;
                                // A symbol containing .TXU., .TXV., .TXX., .TXY. or .TXZ. clears
                                // mCommon.Future and target.Symbol, only while Future is
                                // non-empty. A new thread then calls SubFuture with the cleared
                                // value and ClearData_Hot.
                                if (quote.Symbol.Contains(".TXU.") || quote.Symbol.Contains(".TXV.") || quote.Symbol.Contains(".TXX.") || quote.Symbol.Contains(".TXY.") || quote.Symbol.Contains(".TXZ."))
                                {
                                    if (globalUserControl.mCommon.Future != "")
                                    {
                                        globalUserControl.mCommon.Future = "";
                                        globalUserControl.mCommon.target.Symbol = globalUserControl.mCommon.Future;
                                        // The thread reads mCommon.Future when it runs, not when
                                        // it is started. It logs its own exceptions because the
                                        // outer try cannot catch exceptions from another thread.
                                        new System.Threading.Thread(() =>
                                        {
                                            try
                                            {
                                                globalUserControl.TargetQuoteControl.SubFuture(globalUserControl.mCommon.Future);
                                                globalUserControl.TargetQuoteControl.ClearData_Hot();
                                            }
                                            catch (Exception ex)
                                            {
                                                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                            }
                                        }).Start();
                                    }
                                }
                                else if (QuoteFuture != "" && globalUserControl.mCommon.Future != QuoteFuture)
                                {
                                    globalUserControl.mCommon.Future = QuoteFuture;
                                    globalUserControl.mCommon.target.Symbol = globalUserControl.mCommon.Future;
                                    new System.Threading.Thread(() =>
                                    {
                                        try
                                        {
                                            globalUserControl.TargetQuoteControl.SubFuture(globalUserControl.mCommon.Future);
                                        }
                                        catch (Exception ex)
                                        {
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                        }
                                    }).Start();
                                }

                                // Change is shown with an arrow and percent by the same rules as
                                // the futures branch, using QuoteChange, which may be the Sim
                                // change.
                                string QuoteChange_Display = "";
                                if (QuoteChange != long.MinValue)
                                {
                                    QuoteChange_Display = QuoteChange < 0 ? string.Format("▼{0}", TCoreAPI.Util.ConvertToDisplay(quote.Symbol, System.Math.Abs(QuoteChange))) :
                                                (QuoteChange > 0) ? string.Format("▲{0}", TCoreAPI.Util.ConvertToDisplay(quote.Symbol, QuoteChange)) : "";
                                }
                                string QuoteChangePercent_Display = "0.00%";
                                if (QuoteChange != long.MinValue && quote.ReferencePrice != long.MinValue)
                                {
                                    if (quote.ReferencePrice == 0)
                                    {
                                        QuoteChangePercent_Display = "－";
                                    }
                                    else
                                    {
                                        double TChange = (double)QuoteChange;
                                        double TReference = (double)quote.ReferencePrice;
                                        double percent = TChange / TReference * 100;
                                        QuoteChangePercent_Display = string.Format("{0:0.00}%", percent);
                                    }
                                }

                                // Change is colored against 0. Every other price is colored
                                // against ReferencePrice, or YClosedPrice when ReferencePrice is
                                // long.MinValue, with the limit prices passed along. The leading 0
                                // or 1 selects the comparison mode inside Common.getColorType.
                                int Color_Change = Common.getColorType(0, QuoteChange, 0, QuoteUpperLimitPrice, QuoteLowerLimitPrice);
                                int Color_SettlementPrice = Common.getColorType(1, QuoteSettlementPrice, (quote.ReferencePrice == long.MinValue ? QuoteYClosedPrice : quote.ReferencePrice), QuoteUpperLimitPrice, QuoteLowerLimitPrice);
                                int Color_OpeningPrice = Common.getColorType(1, QuoteOpeningPrice, (quote.ReferencePrice == long.MinValue ? QuoteYClosedPrice : quote.ReferencePrice), QuoteUpperLimitPrice, QuoteLowerLimitPrice);
                                int Color_HighPrice = Common.getColorType(1, QuoteHighPrice, (quote.ReferencePrice == long.MinValue ? QuoteYClosedPrice : quote.ReferencePrice), QuoteUpperLimitPrice, QuoteLowerLimitPrice);
                                int Color_LowPrice = Common.getColorType(1, QuoteLowPrice, (quote.ReferencePrice == long.MinValue ? QuoteYClosedPrice : quote.ReferencePrice), QuoteUpperLimitPrice, QuoteLowerLimitPrice);
                                int Color_YClosedPrice = Common.getColorType(1, QuoteYClosedPrice, (quote.ReferencePrice == long.MinValue ? QuoteYClosedPrice : quote.ReferencePrice), QuoteUpperLimitPrice, QuoteLowerLimitPrice);
                                int Color_UpperLimitPrice = Common.getColorType(1, QuoteUpperLimitPrice, (quote.ReferencePrice == long.MinValue ? QuoteYClosedPrice : quote.ReferencePrice), QuoteUpperLimitPrice, QuoteLowerLimitPrice);
                                int Color_LowerLimitPrice = Common.getColorType(1, QuoteLowerLimitPrice, (quote.ReferencePrice == long.MinValue ? QuoteYClosedPrice : quote.ReferencePrice), QuoteUpperLimitPrice, QuoteLowerLimitPrice);

                                //代表執行價
                                OptionData optionData = null;
                                string strMonthandBinarySuffix = BinarySuffix + QuoteSetPRIADJ;

                                decimal strikePrice = globalUserControl.mCommon.GetStrikePrice(strMonthandBinarySuffix);

                                lock (lockerUpdateGrid)
                                {

                                    // 委買 賣量 委賣 이하 바꾸면 안됨
                                    if (QuoteCallPut.ToLower() == "c" || QuoteCallPut.ToLower() == "call")
                                    {
                                        if (globalUserControl.mCommon.dict_optionDatas_call_tempkeep.ContainsKey(strikePrice))
                                        {
                                            optionData = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[strikePrice];

                                        }


                                    }
                                    else if (QuoteCallPut.ToLower() == "p" || QuoteCallPut.ToLower() == "put")
                                    {
                                        if (globalUserControl.mCommon.dict_optionDatas_put_tempkeep.ContainsKey(strikePrice))
                                        {
                                            optionData = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[strikePrice];

                                        }


                                    }
                                    // Besides the display strings, the row keeps the raw reference
                                    // price, symbol, Sim fields and contract status. The futures
                                    // branch needs these to rebuild the cells when the group
                                    // status changes.
                                    if(optionData != null)
                                    { 
                                        optionData.lReferencePrice = quote.ReferencePrice;
                                        optionData.strSymbol = quote.Symbol;
                                        optionData.lSimPrice = QuoteSimPrice;
                                        optionData.lSimVolume = QuoteSimVolume;
                                        optionData.lSimChange = QuoteSimChange;

                                        optionData.ProductStatus = QuoteProductStatus_Display;
                                        optionData.IntProductStatus = nContractStatus;
                                        optionData.Ask = QuoteAsk_Display;
                                        optionData.Bid = QuoteBid_Display;
                                        optionData.TradingPrice = QuoteTradingPrice_Display;
                                        optionData.ReferencePrice = QuoteReferencePrice_Display;
                                        optionData.OpeningPrice = QuoteOpeningPrice_Display;
                                        optionData.HighPrice = QuoteHighPrice_Display;
                                        optionData.LowPrice = QuoteLowPrice_Display;
                                        optionData.YClosedPrice = QuoteYClosedPrice_Display;
                                        optionData.UpperLimitPrice = QuoteUpperLimitPrice_Display;
                                        optionData.LowerLimitPrice = QuoteLowerLimitPrice_Display;
                                        optionData.TradeQuantity = QuoteTradeQuantity_Display;
                                        optionData.TradeVolume = QuoteTradeVolume_Display;
                                        optionData.YTradeVolume = QuoteYTradeVolume_Display;
                                        optionData.Change = QuoteChange_Display;
                                        optionData.ChangePercent = QuoteChangePercent_Display;
                                        optionData.OpenInterest = QuoteOpenInterest;
                                        optionData.YOpenInterest = QuoteYOpenInterest;
                                        optionData.SettlementPrice = QuoteSettlementPrice_Display;
                                        optionData.UpdateTime = updatetime;

                                        optionData.ColorChange = Color_Change;
                                        optionData.ColorSettlement = Color_SettlementPrice;
                                        optionData.ColorOpeningPrice = Color_OpeningPrice;
                                        optionData.ColorHighPrice = Color_HighPrice;
                                        optionData.ColorLowPrice = Color_LowPrice;
                                        optionData.ColorLowerLimitPrice = Color_LowerLimitPrice;
                                        optionData.ColorYClosedPrice = Color_YClosedPrice;
                                        optionData.ColorUpperLimitPrice = Color_UpperLimitPrice;
                                        optionData.ColorLowerLimitPrice = Color_LowerLimitPrice;

                                        string QuoteSecurityName;
                                        // Symbol names are cached in dict_symbolName, so
                                        // GetSymbolName is called once per symbol and later quotes
                                        // reuse the stored name.
                                        if (globalUserControl.mCommon.dict_symbolName.ContainsKey(quote.Symbol))
                                        {
                                            QuoteSecurityName = globalUserControl.mCommon.dict_symbolName[quote.Symbol];
                                        }
                                        else
                                        {
                                            QuoteSecurityName = TCoreAPI.Util.GetSymbolName(quote.Symbol);
                                            globalUserControl.mCommon.dict_symbolName[quote.Symbol] = QuoteSecurityName;
                                        }

                                        optionData.SecurityName = QuoteSecurityName;
                                        optionData.Month = quote.Month;
                                        optionData.CallPut = quote.CallPut;
                                        optionData.BidVolume = quote.BidVolume;
                                        optionData.AskVolume = quote.AskVolume;

                                        optionData.TradeSymbol = QuoteTradeSymbol;
                                        optionData.SetPRIADJ = QuoteSetPRIADJ;
                                        // The bar is computed as in the Greeks branch, after the
                                        // fields above are written, so a bar bound to a price or
                                        // change reflects this quote.
                                        if (globalUserControl.mCommon.BarValueShowHide == "1")
                                        {
                                            object objPropertyValue = optionData.GetType().GetProperty(globalUserControl.mCommon.BarValuePropertyName).GetValue(optionData, null);
                                            if (objPropertyValue == null) objPropertyValue = "0";
                                            string strPropertyValue = objPropertyValue.ToString().Replace("▼", "").Replace("▲", "").Replace("%","").Trim();
                                            double decValue = 0;
                                            if (double.TryParse(strPropertyValue, out decValue))
                                            {
                                                if (objPropertyValue.ToString().Contains("▼"))
                                                {
                                                    decValue = -decValue;
                                                }
                                                optionData.BarValue = decValue;
                                            }
                                            else
                                            {
                                                optionData.BarValue = 0;
                                            }

                                            if (globalUserControl.mCommon.max_barValue < Math.Abs(decValue))
                                            {
                                                globalUserControl.mCommon.max_barValue = Math.Abs(decValue);
                                                foreach (OptionData optionDataTemp in globalUserControl.mCommon.dict_optionDatas_call.Values)
                                                {
                                                    optionDataTemp.MaxBarValue = globalUserControl.mCommon.max_barValue;
                                                }
                                                foreach (OptionData optionDataTemp in globalUserControl.mCommon.dict_optionDatas_put.Values)
                                                {
                                                    optionDataTemp.MaxBarValue = globalUserControl.mCommon.max_barValue;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            optionData.BarValue = 0;
                                        }

                                        // The UpdateQuote dictionaries record, per strike, which
                                        // symbol last updated the call or put row. A later quote
                                        // for the same strike overwrites the entry.
                                        if (QuoteCallPut.ToLower() == "c" || QuoteCallPut.ToLower() == "call")
                                        {
                                            globalUserControl.mCommon.dict_optionDatas_call_UpdateQuote[strikePrice] = quote.Symbol;

                                        }
                                        else if (QuoteCallPut.ToLower() == "p" || QuoteCallPut.ToLower() == "put")
                                        {
                                            globalUserControl.mCommon.dict_optionDatas_put_UpdateQuote[strikePrice] = quote.Symbol;

                                        }
                                    }

                                    // The flag is set under the lock even when no row matched,
                                    // just as in the Greeks branch.
                                    bUpdateGrid = true;
                                }

                                // first_time_quote_coming makes the scrollbar setup run once,
                                // after the first real-time option quote. The flag is cleared
                                // before queueing, and BeginInvoke with ContextIdle runs
                                // SetScrollBarVisibility on the dispatcher thread without blocking
                                // this callback.
                                if (first_time_quote_coming)
                                {
                                    first_time_quote_coming = false;

                                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() =>
                                    {
                                        try
                                        {
                                            SetScrollBarVisibility();
                                        }
                                        catch (Exception ex)
                                        {
                                            I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                                        }

                                       
                                    })
                                  );
                                }



                            }
                            break;
                    }
                }

            }
            catch (Exception ex)
            {
                // Exceptions from any branch end up here and are logged with their stack trace, so
                // one bad record does not stop later callbacks. Row changes made before the
                // failure are kept.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }

        }
    }
}
