/*
 * Turns incoming quote callbacks into display text on the per-strike option rows that the
 * option-chain grid shows. There are three paths. Option Greeks ticks fill the analytics columns.
 * Real-time option ticks fill the price columns and also update shared settings such as Future,
 * Hot, HotMonth and option_style. Real-time futures ticks reset the shared group and contract
 * status, then rework the status and trade columns of every option row from raw values that
 * earlier option ticks stored. All row writes happen under lockerUpdateGrid and raise bUpdateGrid
 * so the grid can redraw. Any exception is logged and goes no further.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using I4Framework;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls.Primitives;
using SoftwareArchitects.Windows.Controls;

namespace RenteTo
{
    public partial class TQuote : UserControl
    {
      
        /// <summary>
        /// Only three (DataType, SecurityType) pairs do anything: (6,3) for option Greeks, (1,2)
        /// for futures real-time and (1,3) for option real-time. Any other pair falls through and
        /// changes nothing. QuoteData is cast to a concrete GarviRex type chosen by that pair.
        /// </summary>
        public void QuoteAPI_OnQuoteData(int SecurityType, int DataType, Object QuoteData)
        {
            // This outer try also catches bad casts, index errors on short symbol or status
            // strings, and decimal.Parse failures. Any of these ends the tick with a log entry and
            // no exception to the caller.
            try
            {
                // Greeks are applied only for SecurityType 3. Greeks for other security types are
                // ignored.
                if (DataType == 6)//DATA_TYPE_OPTION_GREEKS
                {
                    if (SecurityType == 3)
                    {
                        // A payload that is not OptionGreeks throws here, and the outer catch logs
                        // it.
                        GarviRex.OptionGreeks quote = (GarviRex.OptionGreeks)QuoteData;

                        // A Greeks tick for a symbol that is not in list_sub_symbols is logged,
                        // passed to UnSubQuote and dropped before any row is touched.
                        if (!globalUserControl.mCommon.list_sub_symbols.Contains(quote.Symbol))
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAPI_OnQuoteData] DATA_OPTION_GREEKS Symbol not in list");
                            UnSubQuote(new List<string>() { quote.Symbol });
                            return;
                        }

                        // Every numeric field uses long.MinValue to mean "no value". Present
                        // values are divided by 10000000000 and rounded to the precision set for
                        // that column. Example: HV_W4 253400000000 with frac_IV 2 gives 25.34,
                        // shown as "25.34". A missing HV20 shows "0".
                        string hV20 = (quote.HV_W4 == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)quote.HV_W4 / (decimal)10000000000, Common.frac_IV)));
                        // A missing ImpVol shows as an empty string, unlike HV20 and PreImpVol,
                        // which fall back to "0". BIV and SIV below behave the same way as ImpVol.
                        string ImpVol = (quote.ImpVol == long.MinValue ? "" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)quote.ImpVol / (decimal)10000000000, Common.frac_IV)));
                        string PreImpVol = (quote.PreImpVol == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)quote.PreImpVol / (decimal)10000000000, Common.frac_IV)));
                        // Delta gets an extra division by 100. Example: raw 5500000000000 /
                        // 10000000000 = 550, then / 100 = 5.5, which frac_Delta 4 formats as
                        // "5.5000".
                        string Delta = (quote.Delta == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_Delta + "}", Math.Round((decimal)quote.Delta / (decimal)10000000000 / 100, Common.frac_Delta)));//Delta要除100
                        string Gamma = (quote.Gamma == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_Gamma + "}", Math.Round((decimal)quote.Gamma / (decimal)10000000000, Common.frac_Gamma)));
                        string Theta = (quote.Theta == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_Theta + "}", Math.Round((decimal)quote.Theta / (decimal)10000000000, Common.frac_Theta)));
                        string Vega = (quote.Vega == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_Vega + "}", Math.Round((decimal)quote.Vega / (decimal)10000000000, Common.frac_Vega)));
                        string Rho = (quote.Rho == long.MinValue ? "0" : string.Format("{0:F" + Common.frac_Rho + "}", Math.Round((decimal)quote.Rho / (decimal)10000000000, Common.frac_Rho)));
                        string BIV = (quote.BIV == long.MinValue ? "" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)quote.BIV / (decimal)10000000000, Common.frac_IV)));
                        string SIV = (quote.SIV == long.MinValue ? "" : string.Format("{0:F" + Common.frac_IV + "}", Math.Round((decimal)quote.SIV / (decimal)10000000000, Common.frac_IV)));
                        // Margin is not rounded or formatted with a fixed precision, so its text
                        // keeps the scale of the decimal division. Example: 12345000000000 gives
                        // "1234.5".
                        string Margin = (quote.Margin ==long.MinValue ? "0" : ((decimal)quote.Margin / (decimal)10000000000).ToString());
                        // pre and last_value start at 0, so a side that is missing or fails to
                        // parse counts as zero in IVChange. Example: PreImpVol "20.10" and ImpVol
                        // "21.35" give a change of 1.25. An empty ImpVol gives -20.10.
                        decimal pre = 0;
                        decimal last_value = 0;
                        try
                        {
                            // Any "%" is stripped before parsing because these strings can be
                            // compared as display text.
                            if (PreImpVol != "")
                            {
                                pre = decimal.Parse(PreImpVol.Replace("%", ""));
                            }
                            if (ImpVol != "")
                            {
                                last_value = decimal.Parse(ImpVol.Replace("%", ""));
                            }                                                        
                        }
                        catch (Exception ex)
                        {
                            // A parse failure is logged with both the text and the raw value.
                            // Whatever parsed before the failure is still used for the change.
                            Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + "preiv=" + PreImpVol + "quote.PreImpVol=" + quote.PreImpVol);
                        }
                        var change = last_value - pre;
                        // IVChange is the plain decimal ToString, with no precision formatting.
                        // Its scale follows the operands, for example 21.35 - 20.10 gives "1.25".
                        string IVChange = (change).ToString();                                                    
                        // Theory stays empty when TheoVal is missing, and the rounding block below
                        // is then skipped.
                        string Theory = (quote.TheoVal !=long.MinValue ? ((decimal)quote.TheoVal / (decimal)10000000000).ToString() : "");
                        #region 精度轉顯示
                        // Theory's display precision comes from the instrument's tick size, not
                        // from a fixed column setting.
                        if (Theory != "")
                        {
                            // -1 means "precision unknown". If GetInstrumentInfo throws, the empty
                            // catch keeps -1 and Theory is shown unrounded. If the tick size text
                            // does not parse, 2 digits are used.
                            int digitlen = -1;
                            try
                            {
                                TCoreAPI.Util.InstrumentInfo instrumentInfo = TCoreAPI.Util.GetInstrumentInfo(quote.Symbol);
                                double tickSize = 0;
                                if (double.TryParse(instrumentInfo.TickSize, out tickSize))
                                {
                                    // Decimal places are counted from the tick size's text.
                                    // Example: 0.05 gives "0.05", length 4 minus dot index 1 minus
                                    // 1 = 2 digits. A tick size of 1 gives "1", which has no dot,
                                    // so 0 digits.
                                    var anystr = tickSize.ToString();
                                    if (anystr.IndexOf('.') > 0)
                                        digitlen = anystr.Length - anystr.IndexOf('.') - 1;
                                    else
                                        digitlen = 0;

                                    // digit_len lives in the shared mPLCommon and is overwritten
                                    // by every Greeks tick that has a theoretical value, so it
                                    // holds the precision of the last symbol processed.
                                    globalUserControl.mPLCommon.digit_len = digitlen;//存起來給委託書參考用，委託書走獨立程式也有獨立的精度顯示表
                                }
                                else
                                    digitlen = 2;
                            }
                            catch (Exception)
                            {
                            }

                            if (digitlen >= 0)
                            {
                                // Midpoints round away from zero, then the value is padded to the
                                // digit count. Example: "12.345" with 2 digits gives 12.35, shown
                                // as "12.35". "7" with 2 digits gives "7.00".
                                Theory = string.Format("{0:F" + digitlen + "}", Math.Round(decimal.Parse(Theory), digitlen, MidpointRounding.AwayFromZero));
                            }
                        }
                        #endregion
                        
                        //20180319 add 時間價值
                        string TimeValue = ((decimal)quote.ExtVal == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.ExtVal));
                        //20180319 add 內含價值
                        string InnerValue = ((decimal)quote.IntVal == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.IntVal));

                        //+ => 紅
                        //- => 綠
                        //0 => 白
                        int deltaValue = decimal.Parse(Delta) == 0 ? 0 : decimal.Parse(Delta) > 0 ? 1 : 2;
                        // Each Greek's color code comes from the sign of its already formatted
                        // text: 0 for zero, 1 for positive, 2 for negative. A value that rounds to
                        // zero, such as Gamma 0.00004 with frac_Gamma 4 giving "0.0000", gets 0. A
                        // missing Greek also gets 0.
                        int gammaValue = decimal.Parse(Gamma) == 0 ? 0 : decimal.Parse(Gamma) > 0 ? 1 : 2;
                        int thetaValue = decimal.Parse(Theta) == 0 ? 0 : decimal.Parse(Theta) > 0 ? 1 : 2;
                        int vegaValue = decimal.Parse(Vega) == 0 ? 0 : decimal.Parse(Vega) > 0 ? 1 : 2;                        
                        int rhoValue = decimal.Parse(Rho) == 0 ? 0 : decimal.Parse(Rho) > 0 ? 1 : 2;
                        
                        //TW.O.TXO.202007.S.9000.C.p1_00
                        string[] name = quote.Symbol.Split('.');
                        // The call/put flag is taken from dot-separated field 5 and the strike
                        // from field 6. A symbol with fewer than seven fields throws here, and the
                        // outer catch logs it.
                        string cp = name[5];
                        string strikePrice = name[6];             
                        // An eighth field is joined to field 6 as the fractional part of the
                        // strike. Example: fields "17" and "5" give "17.5". Fields after the
                        // eighth are ignored.
                        if (name.Length > 7)
                        {
                            strikePrice = name[6] + "." + name[7];
                        }
                        //加上調整用後綴
                        string SetPRIADJ = "";
                        // The price-adjustment suffix is appended only when the shared SetPRIADJ
                        // setting is non-empty and field 3 ends with it. Otherwise the plain
                        // strike text is used.
                        if (globalUserControl.mCommon.SetPRIADJ != "" && name[3].EndsWith(globalUserControl.mCommon.SetPRIADJ))
                            SetPRIADJ = globalUserControl.mCommon.SetPRIADJ;

                        string strikePrice_adj = strikePrice + SetPRIADJ;
                        // GetStrikePrice turns the suffixed strike text into the decimal key of
                        // the tempkeep dictionaries. The real-time option path builds its key the
                        // same way (strike text plus suffix), so Greeks and prices for one
                        // contract land on the same row.
                        decimal nStrike = globalUserControl.mCommon.GetStrikePrice(strikePrice_adj);
                        
                        // optionData stays null when the strike has no row or the flag is not
                        // recognized. In that case the lock block below only raises bUpdateGrid.
                        OptionData optionData = null;
                        
                        // lockerUpdateGrid is also taken by both real-time paths, so row fields,
                        // the tempkeep dictionaries and max_barValue are never written by two
                        // ticks at once.
                        lock (lockerUpdateGrid)
                        {
                            // The flag is compared case-insensitively and accepts "c"/"call" or
                            // "p"/"put". Each side has its own dictionary keyed by the decimal
                            // strike.
                            if (cp.ToLower() == "c" || cp.ToLower() == "call")
                            {
                                if (globalUserControl.mCommon.dict_optionDatas_call_tempkeep.ContainsKey(nStrike))
                                {
                                    optionData = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[nStrike];
                                }
                            }
                            else if (cp.ToLower() == "p" || cp.ToLower() == "put")
                            {
                                if (globalUserControl.mCommon.dict_optionDatas_put_tempkeep.ContainsKey(nStrike))
                                {
                                    optionData = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[nStrike];
                                }
                            }
                            
                            //今日波動  	HV20    否   Y   
                            //今日供需 	IV    否   Y   
                            //Delta  否 Y
                            //Gamma  否 Y
                            //Theta  否 Y
                            //Vega  否 Y
                            //Rho  否 Y
                            //理  論 價	TheoVal 否 Y
                            //時間價值 	ExtVal 否 Y
                            //內涵價值 	IntVal 否 Y

                            bUpdateGrid = true;

                            // bUpdateGrid was raised just above even when no row matched, so every
                            // Greeks tick that gets this far asks for a redraw.
                            if (optionData != null)
                            {
                                optionData.HV20 = hV20;
                                optionData.IV = ImpVol;
                                optionData.Delta = Delta;
                                optionData.Gamma = Gamma;
                                optionData.Theta = Theta;
                                optionData.Vega = Vega;
                                optionData.Rho = Rho;
                                optionData.Theory = Theory;
                                optionData.TimeValue = TimeValue;//20180319 add 時間價值
                                optionData.InnerValue = InnerValue;//20180319 add 內含價值
                                optionData.BIV = BIV;//20180319 add 最優買價價
                                optionData.SIV = SIV;//20180319 add 最優賣價價
                                optionData.PreIV = PreImpVol;
                                optionData.Margin = Margin;
                                optionData.IVChange = IVChange;                                
                                optionData.ColorDelta = deltaValue;
                                optionData.ColorGamma = gammaValue;
                                optionData.ColorTheta = thetaValue;
                                optionData.ColorVega = vegaValue;
                                optionData.ColorRho = rhoValue;

                                // When the bar column is on ("1"), the row property named by
                                // BarValuePropertyName is read through reflection. If no property
                                // has that name, GetProperty returns null, the call throws, and
                                // the outer catch logs it.
                                if (globalUserControl.mCommon.BarValueShowHide == "1")
                                {
                                    // A null property value is treated as "0", so the bar drops to
                                    // zero instead of failing.
                                    var barValue = optionData.GetType().GetProperty(globalUserControl.mCommon.BarValuePropertyName).GetValue(optionData, null);
                                    if (barValue == null)
                                        barValue = "0";
                                    // Arrows and "%" are removed before parsing, and a "▼" in the
                                    // original text makes the value negative. Example: "▼1.25"
                                    // gives -1.25 and "3.40%" gives 3.4. Text that cannot be
                                    // parsed gives a bar of 0.
                                    string barValue_str = barValue.ToString().Replace("▼", "").Replace("▲", "").Replace("%", "").Trim();
                                    double barValue_double = 0;
                                    if (double.TryParse(barValue_str, out barValue_double))
                                    {
                                        if (barValue.ToString().Contains("▼"))
                                        {
                                            barValue_double = -barValue_double;
                                        }
                                        optionData.BarValue = barValue_double;
                                    }
                                    else
                                    {
                                        optionData.BarValue = 0;
                                    }
                                    // max_barValue only ever grows. Example: with a maximum of 50,
                                    // a new bar of 80 raises it to 80. That value is then pushed
                                    // as MaxBarValue to every row in dict_optionDatas_call and
                                    // dict_optionDatas_put, the dictionaries without the tempkeep
                                    // suffix, so all bars share one scale.
                                    if (globalUserControl.mCommon.max_barValue < Math.Abs(barValue_double))
                                    {
                                        globalUserControl.mCommon.max_barValue = Math.Abs(barValue_double);

                                        foreach (OptionData item in globalUserControl.mCommon.dict_optionDatas_call.Values)
                                        {
                                            item.MaxBarValue = globalUserControl.mCommon.max_barValue;
                                        }
                                        foreach (OptionData item in globalUserControl.mCommon.dict_optionDatas_put.Values)
                                        {
                                            item.MaxBarValue = globalUserControl.mCommon.max_barValue;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (DataType == 1)//DATA_REALTIME
                {
                    // A futures real-time tick changes no futures row here. It only resets the
                    // shared market status and recomputes the status of the option rows.
                    if (SecurityType == 2)//期貨
                    {
                        GarviRex.QuoteDataFuture quote = (GarviRex.QuoteDataFuture)QuoteData;

                        // Only the futures symbol equal to currentSymbol is used, and only when
                        // its index-2 string is "TWF". Every other futures tick is ignored.
                        if (quote.GetStringFromIndex(2) != "TWF" || quote.Symbol != globalUserControl.mCommon.currentSymbol)
                        {
                            return;
                        }

                        //商品狀態 ProductStatus 	狀態為試撮中時照常換算為動盤中
                        //1（開盤）
                        int productstatus = (int)Define.TradingSessionStatus.OPEN;
                        // An empty group-status string is logged and ends the tick, so the
                        // previous currentGroupStatus and currentContractStatus stay in place.
                        string groupallstatuss = quote.GetStringFromIndex(13);
                        if(groupallstatuss == "")
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAPI_OnQuoteData][Future] tquote symbol=" + quote.Symbol + " sGroupAllStatuss=" + groupallstatuss);
                            return;
                        }

                        // The value at index 125 is a one-based position within the group-status
                        // string. Example: 3 selects groupallstatuss[2]. A position past the end
                        // of the string throws, and the outer catch logs it.
                        int group_index = (Int32)quote.GetValueFromIndex(125) - 1;//取得期貨這個標的是屬於sGroupAllStatuss中的哪個市場類別
                        // GetNumericValue turns the chosen character into its digit, for example
                        // '4' into 4. A non-digit character gives -1.
                        globalUserControl.mCommon.currentGroupStatus = (int)Char.GetNumericValue(groupallstatuss[group_index]);
                        // currentGroupStatus and currentContractStatus are set before the loops
                        // below because calculateProductStatus works out each row's status from
                        // them. The option real-time path also checks currentGroupStatus.
                        globalUserControl.mCommon.currentContractStatus = (int)quote.GetValueFromIndex(121);//可撮合狀態，已經是組合後的狀態了

                        // Both loops run under the same lock as the option paths, because they
                        // read the raw values that option ticks store on each row.
                        lock (lockerUpdateGrid)
                        {
                            //put
                            foreach (OptionData item in globalUserControl.mCommon.dict_optionDatas_put_tempkeep.Values)
                            {
                                // -1 in IntProductStatus (raw status stored by the option
                                // real-time path) means the row is outside a trading session. Such
                                // rows are left untouched.
                                if (item.IntProductStatus != -1)//商品狀態不是非交易時段才做改變
                                {
                                    productstatus = calculateProductStatus(item.IntProductStatus);
                                    item.ProductStatus = stringProductStatus(productstatus);
                                    
                                    // Only in OPEN or CALL_AUCTION are the trade columns rebuilt
                                    // from the simulated price, volume and change stored on the
                                    // row. Rows in any other status keep their trade columns and
                                    // only get the new status text.
                                    if (productstatus == (int)Define.TradingSessionStatus.OPEN || productstatus == (int)Define.TradingSessionStatus.CALL_AUCTION)//成交價、成交量、漲跌數、漲跌幅須等待有收到成交量以後才能更新(收到成交量一定會有成交價極漲跌數跟著一起來)
                                    {
                                        // The stored raw values are turned into text the same way
                                        // the option path does it, using the row's own symbol to
                                        // look up display precision.
                                        string TradingPrice = item.lSimPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(item.strSymbol, item.lSimPrice);
                                        // A negative simulated volume shows as empty. Zero shows
                                        // as "0".
                                        string TradeVolume = item.lSimVolume >= 0 ? item.lSimVolume.ToString() : "";
                                        string Change = "";
                                        if (item.lSimChange != long.MinValue)
                                        {
                                            // Negative change example: -150 gives "▼" followed by
                                            // the display text of 150. Positive values get "▲".
                                            // Zero gives an empty string.
                                            Change = item.lSimChange < 0 ? string.Format(@"▼{0}", TCoreAPI.Util.ConvertToDisplay(item.strSymbol, Math.Abs(item.lSimChange))) : (item.lSimChange > 0 ? string.Format(@"▲{0}", TCoreAPI.Util.ConvertToDisplay(item.strSymbol, item.lSimChange)) : "");
                                        }

                                        // "0.00%" is kept when either the change or the reference
                                        // price is missing. A zero reference shows "－". Otherwise,
                                        // example: change -150 over reference 3000 gives "-5.00%".
                                        string ChangePercent = "0.00%";
                                        if (item.lSimChange != long.MinValue && item.lReferencePrice != long.MinValue)
                                        {                                           
                                            if (item.lReferencePrice == 0)
                                            {
                                                ChangePercent = "－";
                                            }
                                            else
                                            {
                                                ChangePercent = string.Format("{0:0.00}%", ((double)item.lSimChange / (double)item.lReferencePrice * 100.0));
                                            }
                                        }
                                        item.TradingPrice = TradingPrice;
                                        item.TradeVolume = TradeVolume;
                                        item.Change = Change;
                                        item.ChangePercent = ChangePercent;
                                    }
                                }
                            }

                            //call
                            foreach (OptionData item in globalUserControl.mCommon.dict_optionDatas_call_tempkeep.Values)
                            {
                                // The call rows get exactly the same treatment as the put rows
                                // above.
                                if (item.IntProductStatus != -1)//商品狀態不是非交易時段才做改變
                                {
                                    productstatus = calculateProductStatus(item.IntProductStatus);
                                    item.ProductStatus = stringProductStatus(productstatus);
                                    
                                    // Same OPEN/CALL_AUCTION rule as the put loop. Other statuses
                                    // keep their last trade columns.
                                    if (productstatus == (int)Define.TradingSessionStatus.OPEN || productstatus == (int)Define.TradingSessionStatus.CALL_AUCTION)//成交價、成交量、漲跌數、漲跌幅須等待有收到成交量以後才能更新(收到成交量一定會有成交價極漲跌數跟著一起來)
                                    {
                                        string TradingPrice = item.lSimPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(item.strSymbol, item.lSimPrice);
                                        string TradeVolume = item.lSimVolume >= 0 ? item.lSimVolume.ToString() : "";
                                        string Change = "";
                                        if (item.lSimChange != long.MinValue)
                                        {
                                            Change = item.lSimChange < 0 ? string.Format(@"▼{0}", TCoreAPI.Util.ConvertToDisplay(item.strSymbol, Math.Abs(item.lSimChange))) : (item.lSimChange > 0 ? string.Format(@"▲{0}", TCoreAPI.Util.ConvertToDisplay(item.strSymbol, item.lSimChange)) : "");
                                        }

                                        string ChangePercent = "0.00%";
                                        if (item.lSimChange != long.MinValue && item.lReferencePrice != long.MinValue)
                                        {
                                            if (item.lReferencePrice == 0)
                                            {
                                                ChangePercent = "－";
                                            }
                                            else
                                            {
                                                ChangePercent = string.Format("{0:0.00}%", ((double)item.lSimChange / (double)item.lReferencePrice * 100.0));
                                            }
                                        }
                                        item.TradingPrice = TradingPrice;
                                        item.TradeVolume = TradeVolume;
                                        item.Change = Change;
                                        item.ChangePercent = ChangePercent;
                                    }
                                }
                            }
                        }//lock (lockerUpdateGrid)
                    }
                    else if (SecurityType == 3)//選擇權
                    {
                        // An option real-time tick fills the price columns of its row and may
                        // change the shared target Future, Hot, HotMonth and option_style.
                        GarviRex.QuoteDataOption quote = (GarviRex.QuoteDataOption)QuoteData;

                        // Unlike the Greeks path, a real-time tick for a symbol not in the list is
                        // only logged and dropped, with no UnSubQuote call.
                        if (!globalUserControl.mCommon.list_sub_symbols.Contains(quote.Symbol))
                        {
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, "[QuoteAPI_OnQuoteData] DATA_TYPE_REALTIME Symbol not in list");
                            return;
                        }

                        //商品狀態 ProductStatus 	狀態為試撮中時照常換算為動盤中
                        //1（開盤）
                        int intproductstatus = (int)quote.GetValueFromIndex(121);//可撮合狀態
                        // intsstatus keeps the raw value from index 121 and is stored on the row,
                        // so later futures ticks can recompute from it. intproductstatus is what
                        // this tick shows.
                        int intsstatus = (int)quote.GetValueFromIndex(121);
                        // The shown status is recomputed only for "TWF" quotes, and only once
                        // currentGroupStatus is no longer -1. Before that the raw index-121 value
                        // is shown.
                        if (quote.GetStringFromIndex(2) == "TWF" && globalUserControl.mCommon.currentGroupStatus != -1)
                        {
                            intproductstatus = calculateProductStatus(intsstatus);//用sstatus這個市場狀態，全部做或出1個可撮合狀態，再拿去發表
                        }

                        // These prices are copied into locals because the "TWF" branch below may
                        // replace the trade price, volume and change with the simulated values.
                        long UpperLimitPrice = quote.UpperLimitPrice;//漲停價
                        long LowerLimitPrice = quote.LowerLimitPrice;//跌停價
                        long Bid = quote.Bid;//委買價
                        long Ask = quote.Ask;//委賣價
                        long TradingPrice = quote.TradingPrice;//成交價
                        long TradeVolume = quote.TradeVolume;//成交量
                        long Change = quote.Change;//漲跌點數
                        
                        // The simulated price, volume and change are always stored on the row,
                        // even when they are not shown. The futures path needs them to refresh the
                        // row when the market status changes.
                        long SimPrice = quote.GetValueFromIndex(122);//虛擬價格
                        long SimVolume = quote.GetValueFromIndex(123);//虛擬成交量
                        long SimChange = quote.GetValueFromIndex(124);//虛擬漲跌數

                        // For "TWF" in OPEN or CALL_AUCTION, the shown trade price, volume and
                        // change (and the change percent and color below) come from the simulated
                        // values. Otherwise the actual trade fields are used.
                        if (quote.GetStringFromIndex(2) == "TWF")
                        {                            
                            if (intproductstatus == (int)Define.TradingSessionStatus.OPEN || intproductstatus == (int)Define.TradingSessionStatus.CALL_AUCTION)
                            {
                                TradingPrice = SimPrice;
                                TradeVolume = SimVolume;
                                Change = SimChange;
                            }
                        }
                        // TradeDate becomes text of the form yyyyMMdd, which is split into
                        // "yyyy/MM/dd". For example 20220630 becomes "2022/06/30".
                        string UpdateDate = quote.TradeDate.ToString();
                        string UpdateTime = "";
                        try
                        {
                            // Text shorter than 8 characters is passed on unchanged to the parse
                            // below.
                            if (UpdateDate.Length >= 8)//20220630，結算日有時候TradeDate會取到5，導致Parse到小時會變成00:00:00，不動結算的小時與秒會讀到5_15:49:15，之前結算日的時候沒有發生是因為TradeDate格式正常，直接略過
                            {
                                UpdateDate = UpdateDate.Substring(0, 4) + @"/" + UpdateDate.Substring(4, 2) + @"/" + UpdateDate.Substring(6, 2);
                            }
                            // FilledTime holds HHMMSS digits and PreciseTime is divided by 1000
                            // and reduced mod 1000 to get the milliseconds. Example: FilledTime
                            // 134512 and PreciseTime 123456789 give "13:45:12.456".
                            UpdateTime = string.Format("{0:00}:{1:00}:{2:00}.{3:000}", quote.FilledTime / 10000 % 100, (quote.FilledTime / 100) % 100, quote.FilledTime% 100, quote.PreciseTime / 1000 % 1000);

                            // The combined text is parsed as UTC and then converted to the
                            // machine's local time, so the date can move as well. Example: on a
                            // UTC+8 machine, 2022/06/30 20:00:00 becomes 2022/07/01 04:00:00.
                            DateTime oDate = DateTime.SpecifyKind(DateTime.Parse(UpdateDate + " " + UpdateTime), DateTimeKind.Utc);//報價的update time為UTC，要轉換為本機
                            DateTime loDate = oDate.ToLocalTime();
                            UpdateDate = loDate.ToString("yyyy/MM/dd");
                            UpdateTime = loDate.ToString("HH:mm:ss.fff");                            
                        }
                        catch (Exception e)
                        {
                            // If any step fails, the time column is blank, while UpdateDate keeps
                            // whatever text it had reached.
                            UpdateTime = "";
                        }

                        //精度國定看自己的global表格
                        if (globalUserControl.mCommon.point_value == 0)
                        {
                            // point_value is looked up only while it is still 0. A failed TryParse
                            // leaves it at 0, so the next tick tries again.
                            decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(quote.Symbol).PointValue, out globalUserControl.mCommon.point_value);
                        }
                        // CallPut is later used to pick the call or put dictionary, the same way
                        // the Greeks path does it.
                        string CallPut = quote.CallPut;//買權或賣權
                        // The display strike from ConvertToDisplay, plus the suffix, becomes the
                        // row key below. A missing strike gives an empty string.
                        string StrikePrice = (quote.StrikePrice ==long.MinValue? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.StrikePrice));
                        // Bid and ask are shown only when the price is present and at least one
                        // lot rests there. A zero volume blanks the price.
                        string Bid_str = (quote.BidVolume < 1 || Bid == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, Bid));
                        string Ask_str = (quote.AskVolume < 1 || Ask == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, Ask));
                        string TradingPrice_str = (TradingPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, TradingPrice));
                        string ReferencePrice = (quote.ReferencePrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.ReferencePrice));
                        string OpeningPrice = (quote.OpeningPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.OpeningPrice));
                        string HighPrice = (quote.HighPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.HighPrice));
                        string LowPrice = (quote.LowPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.LowPrice));                        
                        string YClosedPrice = (quote.YClosedPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.YClosedPrice));
                        string UpperLimitPrice_str = (UpperLimitPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, UpperLimitPrice));
                        string LowerLimitPrice_str = (LowerLimitPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, LowerLimitPrice));
                        // Negative quantities show as empty. Zero shows as "0".
                        string TradeQuantity = (quote.TradeQuantity < 0 ? "" : quote.TradeQuantity.ToString());
                        // The trade volume shows empty when below 1, while the previous day's
                        // volume shows "0".
                        string TradeVolume_str = (TradeVolume < 1 ? "" : TradeVolume.ToString());
                        // A negative previous-day volume shows as empty.
                        string YTradeVolume = (quote.YTradeVolume >= 0 ? quote.YTradeVolume.ToString() : "");                        
                        string TradeSymbol = quote.TradeSymbol;
                        string SetPRIADJ = quote.SetPRIADJ;//調整用後綴

                        // stringProductStatus turns the status code shown for this tick into the
                        // text of the status column.
                        string ProductStatus = stringProductStatus(intproductstatus);

                        // A bid of exactly +999999999000 or -999999999000 is shown as the
                        // strMarketPrice text instead of a number.
                        if (Bid == 999999999000 || Bid == -999999999000)
                        {
                            Bid_str = strMarketPrice;// "市價";
                        }
                        // The same replacement applies to the ask side.
                        if (Ask == 999999999000 || Ask == -999999999000)
                        {
                            Ask_str = strMarketPrice;// "市價";
                        }
                        //20170724 add 
                        //用於計算put call比
                        int OpenInterest = quote.OpenInterest;//未沖銷數量
                        // Open interest and the previous day's open interest are stored as plain
                        // integers, not text.
                        int YOpenInterest = quote.YOpenInterest;//昨未沖銷數量

                        // A missing settlement price shows as an empty string.
                        string SettlementPrice = (quote.SettlementPrice == long.MinValue ? "" : TCoreAPI.Util.ConvertToDisplay(quote.Symbol, quote.SettlementPrice));
                        string sFuture = quote.Future;

                        // Symbols containing one of these five contract codes clear the shared
                        // Future. The target then points at an empty symbol, and SubFuture and
                        // ClearData_Hot run.
                        if (quote.Symbol.Contains(".TXV.") ||
                            quote.Symbol.Contains(".TXW.") ||
                            quote.Symbol.Contains(".TXX.") ||
                            quote.Symbol.Contains(".TXY.") ||
                            quote.Symbol.Contains(".TXZ."))
                        {
                            // The Future != "" check makes the clearing happen once, on the first
                            // such tick after Future was set, not on every tick.
                            if (globalUserControl.mCommon.Future != "")
                            {
                                // Future is cleared before target.Symbol copies it, so the target
                                // also becomes empty.
                                globalUserControl.mCommon.Future = "";
                                globalUserControl.mCommon.target.Symbol = globalUserControl.mCommon.Future;

                                // The new thread reads mCommon.Future when it runs. Its exceptions
                                // are logged inside the thread because the outer catch cannot see
                                // them.
                                new Thread(() =>
                                {
                                    try
                                    {
                                        globalUserControl.TargetQuoteControl.SubFuture(globalUserControl.mCommon.Future);
                                        globalUserControl.TargetQuoteControl.ClearData_Hot();
                                    }
                                    catch (Exception exx)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, exx.Message + Environment.NewLine + exx.StackTrace);
                                    }
                                }).Start();
                            }
                        }
                        else if (!quote.Symbol.Contains(".SSE.") || globalUserControl.mCommon.is_ETF_Ver)//一般期選不要改target future
                        {
                            // For symbols without ".SSE.", or for any symbol when is_ETF_Ver is
                            // set, a non-empty Future from the quote that differs from the stored
                            // one replaces it and is subscribed.
                            if (sFuture != "" && globalUserControl.mCommon.Future != sFuture)
                            {
                                // target.Symbol follows Future, so the target quote control
                                // switches to the new futures contract.
                                globalUserControl.mCommon.Future = sFuture;//存起來Target與Source就知道要訂哪個期貨
                                globalUserControl.mCommon.target.Symbol = globalUserControl.mCommon.Future;

                                // SubFuture runs on its own thread, so this callback does not wait
                                // for it. Errors are logged inside the thread.
                                new Thread(() =>
                                {
                                    try
                                    {
                                        globalUserControl.TargetQuoteControl.SubFuture(globalUserControl.mCommon.Future);
                                    }
                                    catch (Exception exx)
                                    {
                                        Func.SystemLogger(Define.LogStatus.ERROR, this, exx.Message + Environment.NewLine + exx.StackTrace);
                                    }
                                }).Start();
                            }
                        }

                        //Hot:TC.F.TWF.FITX.HOT
                        //HotMonth:TC.F.TWF.FITX.202111
                        string Hot = quote.GetStringItem("HOT");
                        // HotMonth starts from the instrument's own HotMonth field and is rebuilt
                        // below.
                        string HotMonth = "";
                        // This is a second GetInstrumentInfo call for the same symbol on the same
                        // tick.
                        HotMonth = TCoreAPI.Util.GetInstrumentInfo(quote.Symbol).HotMonth;
                        string[] hot_t = Hot.Split('.');
                        string[] hotmonth_t = HotMonth.Split('.');
                        // The result keeps the first four fields of Hot and takes the fifth field
                        // of HotMonth. Example: Hot "TC.F.TWF.FITX.HOT" with a HotMonth whose
                        // fifth field is "202111" gives "TC.F.TWF.FITX.202111". If either has
                        // fewer than five fields, the result is empty.
                        if (hot_t.Length >= 5 && hotmonth_t.Length >= 5)
                        {
                            // Only the fifth field of the instrument HotMonth is kept, and it is
                            // put on Hot's first four fields.
                            string sMonth = hotmonth_t[4];
                            HotMonth = hot_t[0] + "." + hot_t[1] + "." + hot_t[2] + "." + hot_t[3] + "." + sMonth;
                        }
                        else
                        {
                            HotMonth = "";
                        }

                        // A non-empty Hot that differs from the stored one is saved.
                        if (Hot != "" && globalUserControl.mCommon.Hot != Hot)
                        {
                            globalUserControl.mCommon.Hot = Hot;//存起來TMarketHotCtrl認的是TC.F.TWF.FITX.HOT
                            // The target switches to Hot only when Underlying starts with "TC.F."
                            // but not with "TC.F.TWF.". For other underlyings the target stays
                            // where it is.
                            if (globalUserControl.mCommon.Underlying.StartsWith("TC.F.") && !globalUserControl.mCommon.Underlying.StartsWith("TC.F.TWF."))
                            {
                                globalUserControl.mCommon.target.Symbol = globalUserControl.mCommon.Hot;
                            }
                        }
                        //TC.F.TWF.FITX.202111
                        if (HotMonth != "" && globalUserControl.mCommon.HotMonth != HotMonth)
                        {
                            // HotMonth is written only when it changes and is non-empty. An empty
                            // rebuild never clears the stored value.
                            Func.SystemLogger(Define.LogStatus.DEBUG, this, quote.Symbol + " 取得HotMonth --> " + HotMonth);
                            globalUserControl.mCommon.HotMonth = HotMonth;//存起來給Global Source，以免改變現貨契約設定，導致期貨與現貨跟著變動
                        }
                        // option_style is set only once, from the first tick that arrives while it
                        // is empty. Later ticks never change it.
                        if (globalUserControl.mCommon.option_style == "")
                        {
                            // An empty OptionStyle on the quote stores "0", so option_style is
                            // non-empty from then on.
                            if (quote.OptionStyle == "")
                            {
                                globalUserControl.mCommon.option_style = "0";//20210120 開發便利性，如果沒有Option Style就填入0，以顯示現貨區的相關內容
                            }
                            else
                            {
                                // A non-empty OptionStyle from the quote is stored as it is.
                                globalUserControl.mCommon.option_style = quote.OptionStyle;//globalUserControl.mCommon.option_style=>CME契約月週核選顯示
                            }
                        }

                        // Uses the same arrow formatting as the futures path, applied to the
                        // change chosen above (possibly simulated).
                        string Change_str = "";
                        if (Change != long.MinValue)
                        {
                            Change_str = Change < 0 ? string.Format(@"▼{0}", TCoreAPI.Util.ConvertToDisplay(quote.Symbol, Math.Abs(Change))) : (Change > 0 ? string.Format(@"▲{0}", TCoreAPI.Util.ConvertToDisplay(quote.Symbol, Change)) : "");
                        }

                        // The percent is the change chosen above over the quote's reference price,
                        // with "－" for a zero reference. Example: change 150 over reference 3000
                        // gives "5.00%".
                        string ChangePercent = "0.00%";
                        if (Change != long.MinValue && quote.ReferencePrice != long.MinValue)
                        {
                            if (quote.ReferencePrice == 0)
                            {
                                ChangePercent = "－";
                            }
                            else
                            {
                                ChangePercent = string.Format("{0:0.00}%", ((double)Change / (double)quote.ReferencePrice * 100.0));
                            }
                        }

                        // When the reference price is missing, the previous close is the baseline
                        // for every color code below.
                        long qReference = (quote.ReferencePrice == long.MinValue ? quote.YClosedPrice : quote.ReferencePrice);
                        // The trade price uses mode 0 and the other prices use mode 1. Each is
                        // compared with the same baseline and the same limit prices.
                        int colorChange = Common.getColorType(0, TradingPrice, qReference, UpperLimitPrice, LowerLimitPrice);
                        int colorSettlement = Common.getColorType(1, quote.SettlementPrice, qReference, UpperLimitPrice, LowerLimitPrice);
                        int colorOpeningPrice = Common.getColorType(1, quote.OpeningPrice, qReference, UpperLimitPrice, LowerLimitPrice);
                        int colorHighPrice = Common.getColorType(1, quote.HighPrice, qReference, UpperLimitPrice, LowerLimitPrice);
                        int colorLowPrice = Common.getColorType(1, quote.LowPrice, qReference, UpperLimitPrice, LowerLimitPrice);
                        //20170414 add
                        int colorYClosedPrice = Common.getColorType(1, quote.YClosedPrice, qReference, UpperLimitPrice, LowerLimitPrice);
                        int colorUpperLimitPrice = Common.getColorType(1, UpperLimitPrice, qReference, UpperLimitPrice, LowerLimitPrice);
                        int colorLowerLimitPrice = Common.getColorType(1, LowerLimitPrice, qReference, UpperLimitPrice, LowerLimitPrice);
                        
                        // optionData stays null when no row matches. The fields below are then
                        // dropped, but bUpdateGrid is still raised.
                        OptionData optionData = null;
                        // The key is built from the display strike plus the quote's SetPRIADJ, the
                        // same way the Greeks path builds it, so both paths reach one row per
                        // contract.
                        string symbol_adj = StrikePrice + SetPRIADJ;
                        decimal nStrike = globalUserControl.mCommon.GetStrikePrice(symbol_adj);

                        // Same lock as the Greeks and futures paths.
                        lock (lockerUpdateGrid)
                        {
                            // The side is matched case-insensitively. Any other CallPut text
                            // leaves the row unset.
                            if (CallPut.ToLower() == "c" || CallPut.ToLower() == "call")
                            {
                                if (globalUserControl.mCommon.dict_optionDatas_call_tempkeep.ContainsKey(nStrike))
                                {
                                    optionData = globalUserControl.mCommon.dict_optionDatas_call_tempkeep[nStrike];
                                }
                            }
                            else if (CallPut.ToLower() == "p" || CallPut.ToLower() == "put")
                            {
                                if (globalUserControl.mCommon.dict_optionDatas_put_tempkeep.ContainsKey(nStrike))
                                {
                                    optionData = globalUserControl.mCommon.dict_optionDatas_put_tempkeep[nStrike];
                                }
                            }
                            
                            // The redraw is requested whether or not a row matched.
                            bUpdateGrid = true;

                            // From here on, all writes touch only the matched row.
                            if (optionData != null)
                            {
                                // These raw long values are what the futures path reads back when
                                // it rebuilds the trade columns on a market status change.
                                optionData.lReferencePrice = quote.ReferencePrice;
                                optionData.strSymbol = quote.Symbol;
                                optionData.lSimPrice = SimPrice;
                                optionData.lSimVolume = SimVolume;
                                optionData.lSimChange = SimChange;                                

                                // The shown status may be the recomputed one, while
                                // IntProductStatus keeps the raw index-121 value so the futures
                                // path can recompute from it again.
                                optionData.ProductStatus = ProductStatus;
                                // Storing the raw value lets the futures path skip rows whose raw
                                // value is -1.
                                optionData.IntProductStatus = intsstatus;
                                optionData.Ask = Ask_str;
                                optionData.Bid = Bid_str;
                                optionData.TradingPrice = TradingPrice_str;
                                optionData.ReferencePrice = ReferencePrice;
                                optionData.OpeningPrice = OpeningPrice;
                                optionData.HighPrice = HighPrice;
                                optionData.LowPrice = LowPrice;
                                optionData.YClosedPrice = YClosedPrice;
                                optionData.UpperLimitPrice = UpperLimitPrice_str;
                                optionData.LowerLimitPrice = LowerLimitPrice_str;
                                optionData.TradeQuantity = TradeQuantity;
                                optionData.TradeVolume = TradeVolume_str;
                                optionData.YTradeVolume = YTradeVolume;
                                optionData.Change = Change_str;
                                optionData.ChangePercent = ChangePercent;
                                optionData.OpenInterest = OpenInterest;
                                optionData.YOpenInterest = YOpenInterest;
                                optionData.SettlementPrice = SettlementPrice;
                                optionData.UpdateTime = UpdateTime;

                                optionData.ColorChange = colorChange;
                                optionData.ColorSettlement = colorSettlement;
                                optionData.ColorOpeningPrice = colorOpeningPrice;
                                optionData.ColorHighPrice = colorHighPrice;
                                optionData.ColorLowPrice = colorLowPrice;
                                optionData.ColorLowerLimitPrice = colorLowerLimitPrice;

                                optionData.ColorYClosedPrice = colorYClosedPrice;
                                optionData.ColorUpperLimitPrice = colorUpperLimitPrice;
                                optionData.ColorLowerLimitPrice = colorLowerLimitPrice;

                                //20210201 優化顯示SecurityName功能
                                string SecurityName;
                                // Symbol names are cached in dict_symbolName. GetSymbolName is
                                // called only the first time a symbol is seen, and the cache is
                                // never cleared here.
                                if (globalUserControl.mCommon.dict_symbolName.ContainsKey(quote.Symbol))
                                {
                                    SecurityName = globalUserControl.mCommon.dict_symbolName[quote.Symbol];
                                }
                                else
                                {
                                    // The looked-up name is cached even if it is empty, so it is
                                    // not looked up again.
                                    SecurityName = TCoreAPI.Util.GetSymbolName(quote.Symbol);
                                    globalUserControl.mCommon.dict_symbolName[quote.Symbol] = SecurityName;
                                }                                

                                // The cached name is copied onto the row on every tick.
                                optionData.SecurityName = SecurityName;
                                optionData.Month = quote.Month;
                                optionData.CallPut = quote.CallPut;

                                optionData.BidVolume = quote.BidVolume;
                                optionData.AskVolume = quote.AskVolume;

                                optionData.TradeSymbol = TradeSymbol;
                                optionData.SetPRIADJ = SetPRIADJ;

                                // The bar logic is the same as in the Greeks path. Here the named
                                // property can be one of the price columns just written, so the
                                // bar follows the latest prices.
                                if (globalUserControl.mCommon.BarValueShowHide == "1")
                                {
                                    var barValue = optionData.GetType().GetProperty(globalUserControl.mCommon.BarValuePropertyName).GetValue(optionData, null);
                                    if (barValue == null)
                                        barValue = "0";
                                    string barValue_str = barValue.ToString().Replace("▼", "").Replace("▲", "").Replace("%", "").Trim();
                                    double barValue_double = 0;
                                    // An arrow-prefixed change such as "▼2.5" gives -2.5.
                                    // Unparseable text leaves both the bar and the candidate
                                    // maximum at 0.
                                    if (double.TryParse(barValue_str, out barValue_double))
                                    {
                                        if (barValue.ToString().Contains("▼"))
                                        {
                                            barValue_double = -barValue_double;
                                        }
                                        optionData.BarValue = barValue_double;
                                    }
                                    else
                                    {
                                        optionData.BarValue = 0;
                                    }
                                    // A new largest magnitude is pushed to every call and put row,
                                    // so all bars keep one scale.
                                    if (globalUserControl.mCommon.max_barValue < Math.Abs(barValue_double))
                                    {
                                        globalUserControl.mCommon.max_barValue = Math.Abs(barValue_double);

                                        foreach (OptionData item in globalUserControl.mCommon.dict_optionDatas_call.Values)
                                        {
                                            item.MaxBarValue = globalUserControl.mCommon.max_barValue;
                                        }
                                        foreach (OptionData item in globalUserControl.mCommon.dict_optionDatas_put.Values)
                                        {
                                            item.MaxBarValue = globalUserControl.mCommon.max_barValue;
                                        }
                                    }
                                }
                            }
                        }

                        // The flag is cleared on the first real-time option tick that passes the
                        // list check, whether or not a row matched. SetScrollBarVisibility
                        // therefore runs only once.
                        if (first_time_quote_coming)
                        {
                            first_time_quote_coming = false;
                            // Queued at ContextIdle, so it runs on the UI thread after
                            // higher-priority dispatcher work. Its exceptions are logged inside
                            // the callback.
                            this.Dispatcher.BeginInvoke((ThreadStart)(() =>
                            {
                                try
                                {                                        
                                    SetScrollBarVisibility();
                                }
                                catch (Exception ex)
                                {
                                    Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            }), DispatcherPriority.ContextIdle, null);
                        }
                    }
                }
            }
            catch (Exception exx)
            {
                // A failure at any step leaves the rows as far as they had been updated before it,
                // and the grid may still redraw if bUpdateGrid was already raised.
                Func.SystemLogger(Define.LogStatus.ERROR, this, exx.Message + Environment.NewLine + exx.StackTrace);
            }
        }
    }
}
