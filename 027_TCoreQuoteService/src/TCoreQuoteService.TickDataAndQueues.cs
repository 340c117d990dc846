/*
 * Turns cached tick series and queued quote traffic into display-ready data and callbacks for the
 * quote service. Two readers look up a TimeAndSales series by a comma-joined key and copy one
 * indexed entry into an item. They convert its fixed-point fields, longs scaled by 10,000,000,000
 * with long.MinValue meaning no value, into raw numbers plus formatted strings. DequeueSubUnsub
 * drains the subscribe/unsubscribe queue and reference-counts option short quotes and option
 * greeks, so the quote API sees only the first subscribe and the last unsubscribe, and it replays
 * cached data to repeat subscribers. DoQuoteUpdate snapshots pending quote or greeks updates under
 * their locks, then builds and raises OnQuoteData or OnGreeksData outside them, pausing between
 * batches.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using I4Framework;
using static I4Framework.Define;
using Puzzle.Predefine;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Utilities;
using Prism.Mvvm;
using GarviRex;
using TCoreAPI;
using System.Linq.Expressions;
#pragma warning disable 108
namespace TCoreQuoteService
{
    public partial class TCoreQuoteService : ISymbolInfoService, IQuoteService {
        #region Public Method
        /// <summary>
        /// Returns the entry at Index of a cached per-second IV series, or null when no series is
        /// stored under the key or reading throws. Each fixed-point field is copied raw and also as
        /// a display string. The lookup only hits a series stored under the identical key string,
        /// so the key scheme below must match how the series was filed.
        /// </summary>
        public SecGreeksData Get1SecIvData(String Symbol, int StartTime, int EndTime, int Index, String PiecewiseKey = "") {
            try {
                string sKey;
                if (Utility.IsNullOrEmpty(PiecewiseKey)) {
                    // Without a PiecewiseKey the key is Symbol, StartTime and EndTime joined by
                    // commas. Example: Symbol "S", StartTime 900, EndTime 1300 gives "S,900,1300".
                    sKey = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                } else {
                    // With a PiecewiseKey "P" the same call looks up "S,P,1300"; StartTime is
                    // ignored entirely in this form.
                    sKey = Symbol + "," + PiecewiseKey + "," + EndTime.ToString();
                }
                // The dictionary stays locked for the whole read, so the series cannot be replaced
                // or removed from it while the item is being filled, provided writers lock the
                // same dictionary.
                lock (dict_SecIv) {
                    if (dict_SecIv.ContainsKey(sKey)) {
                        TimeAndSales obj = dict_SecIv[sKey];
                        // The item is obtained here, filled by GetItem with the entry at Index,
                        // and handed back through ReleaseTimeAndSalesItem only after every field
                        // has been read from it.
                        TimeAndSalesItem item = GetTimeAndSalesItem();
                        obj.GetItem(Index, item);
                        long vol = item.GetItemValue("Volatility");
                        // Volatility is divided by 10,000,000,000 and multiplied by 100, in
                        // decimal to avoid floating error, then rounded to frac_IV places.
                        // Example: 2,500,000,000 becomes 0.25, then 25, shown as "25.00" when
                        // frac_IV is 2; long.MinValue shows "-".
                        String volStr = vol == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round(((decimal)vol) / 10000000000 * 100, frac_IV)); //non-annulized
                        SecGreeksData data = new SecGreeksData {
                            Date = (int)item.GetItemValue("TradingDay"),
                            Time = (int)item.GetItemValue("TradingHours"),
                            Symbol = obj.Symbol,
                            Volatility = vol,
                            VolatilityString = volStr,
                        };
                        long iCIV25D = item.GetItemValue("25DCIV");
                        long iPIV25D = item.GetItemValue("25DPIV");
                        long iCIV10D = item.GetItemValue("10DCIV");
                        long iPIV10D = item.GetItemValue("10DPIV");
                        // The remaining IV fields are stored raw and formatted through
                        // IVConvertToDisplay with mode 1 and frac_IV decimals, instead of the
                        // inline percentage formula used for Volatility above.
                        String civ25Dstr = IVConvertToDisplay(1, iCIV25D, frac_IV);
                        String piv25Dstr = IVConvertToDisplay(1, iPIV25D, frac_IV);
                        String civ10Dstr = IVConvertToDisplay(1, iCIV10D, frac_IV);
                        String piv10Dstr = IVConvertToDisplay(1, iPIV10D, frac_IV);

                        data.CIV25D = iCIV25D;
                        data.PIV25D = iPIV25D;
                        data.CIV10D = iCIV10D;
                        data.PIV10D = iPIV10D;
                        data.CIV25DString = civ25Dstr;
                        data.PIV25DString = piv25Dstr;
                        data.CIV10DString = civ10Dstr;
                        data.PIV10DString = piv10Dstr;

                        long iMIV = item.GetItemValue("MIV");
                        long iBIV = item.GetItemValue("BIV");
                        long iSIV = item.GetItemValue("SIV");
                        data.MIV = iMIV;
                        data.BIV = iBIV;
                        data.SIV = iSIV;
                        data.MIVString = IVConvertToDisplay(1, iMIV, frac_IV);
                        data.BIVString = IVConvertToDisplay(1, iBIV, frac_IV);
                        data.SIVString = IVConvertToDisplay(1, iSIV, frac_IV);

                        long CRIV1 = item.GetItemValue("CRIV1");
                        long CRIV2 = item.GetItemValue("CRIV2");
                        long CIIV1 = item.GetItemValue("CIIV1");
                        long CIIV2 = item.GetItemValue("CIIV2");
                        long CIIV3 = item.GetItemValue("CIIV3");
                        long PRIV1 = item.GetItemValue("PRIV1");
                        long PRIV2 = item.GetItemValue("PRIV2");
                        long PIIV1 = item.GetItemValue("PIIV1");
                        long PIIV2 = item.GetItemValue("PIIV2");
                        long PIIV3 = item.GetItemValue("PIIV3");
                        data.CRIV1 = CRIV1;
                        data.CRIV2 = CRIV2;
                        data.CIIV1 = CIIV1;
                        data.CIIV2 = CIIV2;
                        data.CIIV3 = CIIV3;
                        data.PRIV1 = PRIV1;
                        data.PRIV2 = PRIV2;
                        data.PIIV1 = PIIV1;
                        data.PIIV2 = PIIV2;
                        data.PIIV3 = PIIV3;
                        data.CRIV1String = IVConvertToDisplay(1, CRIV1, frac_IV);
                        data.CRIV2String = IVConvertToDisplay(1, CRIV2, frac_IV);
                        data.CIIV1String = IVConvertToDisplay(1, CIIV1, frac_IV);
                        data.CIIV2String = IVConvertToDisplay(1, CIIV2, frac_IV);
                        data.CIIV3String = IVConvertToDisplay(1, CIIV3, frac_IV);
                        data.PRIV1String = IVConvertToDisplay(1, PRIV1, frac_IV);
                        data.PRIV2String = IVConvertToDisplay(1, PRIV2, frac_IV);
                        data.PIIV1String = IVConvertToDisplay(1, PIIV1, frac_IV);
                        data.PIIV2String = IVConvertToDisplay(1, PIIV2, frac_IV);
                        data.PIIV3String = IVConvertToDisplay(1, PIIV3, frac_IV);
                        // Index equal to ItemCount - 1 marks the final entry, e.g. Index 59 of a
                        // 60-entry series; every other index leaves IsLast at its default.
                        if (Index == obj.ItemCount - 1) {
                            data.IsLast = true;
                        }
                        // Release comes after the last GetItemValue call because all values are
                        // read from the item; a key miss never obtains an item at all.
                        ReleaseTimeAndSalesItem(item);
                        return data;
                    }
                }
            } catch (Exception ex) {
                // Message and stack trace are logged and control falls through to return null, the
                // same result as a key miss.
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Null therefore covers both a missing series and a failure; callers cannot tell the
            // two apart from the return value.
            return null;
        }
        /// <summary>
        /// Returns one entry of a cached history tick series keyed only by Symbol, StartTime and
        /// EndTime (no piecewise form). Price, IV, delta, time-value and straddle-weighted fields
        /// are converted for display; the method returns null on a miss or a logged exception.
        /// </summary>
        public HistoryTickData GetHistoryTickData(string Symbol, int StartTime, int EndTime, int Index) {
            try {
                lock (dict_HistoryTickData) {
                    // The key string is built twice, for the check and for the read, in the same
                    // "Symbol,StartTime,EndTime" form, e.g. "S,900,1300".
                    if (dict_HistoryTickData.ContainsKey(Symbol + "," + StartTime.ToString() + "," + EndTime.ToString())) {
                        TimeAndSales obj = dict_HistoryTickData[Symbol + "," + StartTime.ToString() + "," + EndTime.ToString()];
                        TimeAndSalesItem item = GetTimeAndSalesItem();
                        obj.GetItem(Index, item);
                        long vol = item.GetItemValue("Volatility");
                        long calld, putd, cpiv;
                        long prevImpVol = item.GetItemValue("PreImpVol");
                        cpiv = item.GetItemValue("CPIV");
                        calld = item.GetItemValue("Calld");
                        putd = item.GetItemValue("Putd");

                        // Date and FilledTime are written back onto the item from its TradingDay
                        // and TradingHours fields so the object built below can take them from the
                        // item directly.
                        item.Date = (int)item.GetItemValue("TradingDay");
                        item.FilledTime = (int)item.GetItemValue("TradingHours");
                        // TradingPrice is formatted per symbol by TCoreConvertToDisplay, unlike
                        // the IV and time-value fields, which use fixed frac_IV or frac_TV
                        // decimals.
                        string tradingPriceStr = TCoreConvertToDisplay(Symbol, item.TradingPrice);
                        long tv, atv, ytv, yatv;
                        tv = item.GetItemValue("TV");
                        atv = item.GetItemValue("ATV");
                        ytv = item.GetItemValue("YTV");
                        yatv = item.GetItemValue("YATV");
                        long iDelta = item.GetItemValue("Delta");
                        long weight = item.GetItemValue("StraddleWeight");
                        // Integer division drops the 10,000,000,000 scale and any fraction:
                        // 30,000,000,000 becomes 3, 5,000,000,000 becomes 0, and a long.MinValue
                        // placeholder becomes negative. Both the zero and the missing case then
                        // fail the weight > 0 test below.
                        weight /= 10000000000;
                        // Delta is multiplied only when present so the long.MinValue placeholder
                        // survives for the "-" check; the Delta stored in the result is this ×100
                        // value.
                        if (iDelta != long.MinValue)
                            iDelta *= 100;
                        // The display divides by 10,000,000,000 and by 100, undoing the ×100.
                        // Example: raw 5,000,000,000 is stored as 500,000,000,000 and shown as
                        // "0.50" with frac_IV 2.
                        var deltaStr = iDelta == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round(((decimal)iDelta) / 10000000000 / 100, frac_IV));
                        String preImpVolStr, volStr, calldstr, putdstr, cpivstr, tvstr, atvstr, ytvstr, yatvstr;
                        // PreImpVol uses IVConvertToDisplay mode 1 for symbols starting with
                        // "TC.F.U_" and mode 3 for every other symbol; CPIV below always uses mode
                        // 3.
                        if (Symbol.StartsWith("TC.F.U_")) {
                            preImpVolStr = IVConvertToDisplay(1, prevImpVol, frac_IV);
                        } else {
                            preImpVolStr = IVConvertToDisplay(3, prevImpVol, frac_IV);
                        }
                        volStr = IVConvertToDisplay(1, vol, frac_IV);
                        // Calld and Putd use the same percentage conversion as Volatility in
                        // Get1SecIvData: raw / 10,000,000,000 × 100, rounded to frac_IV places.
                        calldstr = calld == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round(((decimal)calld) / 10000000000 * 100, frac_IV));
                        putdstr = putd == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round(((decimal)putd) / 10000000000 * 100, frac_IV));
                        cpivstr = IVConvertToDisplay(3, cpiv, frac_IV);
                        // The time-value fields are only divided by 10,000,000,000, not multiplied
                        // by 100. Example: raw 12,345,000,000 gives 1.2345, shown as "1.23" with
                        // frac_TV 2.
                        tvstr = tv == long.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round(((decimal)tv) / 10000000000, frac_TV));
                        atvstr = atv == long.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round(((decimal)atv) / 10000000000, frac_TV));
                        ytvstr = ytv == long.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round(((decimal)ytv) / 10000000000, frac_TV));
                        yatvstr = yatv == long.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round(((decimal)yatv) / 10000000000, frac_TV));
                        // The straddle-weighted ATV stays "-" unless the truncated weight is
                        // positive and ATV is present.
                        var atvDollarStr = "-";
                        if (weight > 0 && atv != long.MinValue) {
                            // The product uses the raw scaled ATV, not the divided value in
                            // atvstr. Example: 12,345,000,000 × weight 3 = 37,035,000,000, which
                            // is passed to GreeksConvertToDisplay with the ATVDollar type.
                            var atvDollar = ((decimal)atv) * ((decimal)weight);
                            atvDollarStr = GreeksConvertToDisplay((int)EnumTCoreGreeksType.ATVDollar, 0, 0, atvDollar);
                        }
                        HistoryTickData historyTickData = new HistoryTickData {
                            Symbol=obj.Symbol,
                            Date = item.Date,
                            ItemIndex=item.ItemIndex,
                            Time = item.FilledTime,
                            Volatility = vol,
                            VolatilityString = volStr,
                            PreImpVol = prevImpVol,
                            PreImpVolString = preImpVolStr,
                            CallD = calld,
                            PutD = putd,
                            CallDString = calldstr,
                            PutDString = putdstr,
                            TradingPrice = item.TradingPrice,
                            TradingPriceString=tradingPriceStr,
                            CPIV=cpiv,CPIVString=cpivstr,
                            ATV = atv, TV = tv, YTV = ytv, YATV = yatv,ATVString=atvstr,TVString=tvstr,YTVString=ytvstr,YATVString=yatvstr,
                            Delta = iDelta,
                            DeltaString=deltaStr,
                            ATVDollarString=atvDollarStr,
                        };
                        // The MIV/BIV/SIV and CRIV/CIIV/PRIV/PIIV blocks match Get1SecIvData field
                        // for field, so both readers show these values identically only while the
                        // two copies are kept in step.
                        long iMIV = item.GetItemValue("MIV");
                        long iBIV = item.GetItemValue("BIV");
                        long iSIV = item.GetItemValue("SIV");
                        historyTickData.MIV = iMIV;
                        historyTickData.BIV = iBIV;
                        historyTickData.SIV = iSIV;
                        historyTickData.MIVString = IVConvertToDisplay(1, iMIV, frac_IV);
                        historyTickData.BIVString = IVConvertToDisplay(1, iBIV, frac_IV);
                        historyTickData.SIVString = IVConvertToDisplay(1, iSIV, frac_IV);

                        long CRIV1 = item.GetItemValue("CRIV1");
                        long CRIV2 = item.GetItemValue("CRIV2");
                        long CIIV1 = item.GetItemValue("CIIV1");
                        long CIIV2 = item.GetItemValue("CIIV2");
                        long CIIV3 = item.GetItemValue("CIIV3");
                        long PRIV1 = item.GetItemValue("PRIV1");
                        long PRIV2 = item.GetItemValue("PRIV2");
                        long PIIV1 = item.GetItemValue("PIIV1");
                        long PIIV2 = item.GetItemValue("PIIV2");
                        long PIIV3 = item.GetItemValue("PIIV3");
                        historyTickData.CRIV1 = CRIV1;
                        historyTickData.CRIV2 = CRIV2;
                        historyTickData.CIIV1 = CIIV1;
                        historyTickData.CIIV2 = CIIV2;
                        historyTickData.CIIV3 = CIIV3;
                        historyTickData.PRIV1 = PRIV1;
                        historyTickData.PRIV2 = PRIV2;
                        historyTickData.PIIV1 = PIIV1;
                        historyTickData.PIIV2 = PIIV2;
                        historyTickData.PIIV3 = PIIV3;
                        historyTickData.CRIV1String = IVConvertToDisplay(1, CRIV1, frac_IV);
                        historyTickData.CRIV2String = IVConvertToDisplay(1, CRIV2, frac_IV);
                        historyTickData.CIIV1String = IVConvertToDisplay(1, CIIV1, frac_IV);
                        historyTickData.CIIV2String = IVConvertToDisplay(1, CIIV2, frac_IV);
                        historyTickData.CIIV3String = IVConvertToDisplay(1, CIIV3, frac_IV);
                        historyTickData.PRIV1String = IVConvertToDisplay(1, PRIV1, frac_IV);
                        historyTickData.PRIV2String = IVConvertToDisplay(1, PRIV2, frac_IV);
                        historyTickData.PIIV1String = IVConvertToDisplay(1, PIIV1, frac_IV);
                        historyTickData.PIIV2String = IVConvertToDisplay(1, PIIV2, frac_IV);
                        historyTickData.PIIV3String = IVConvertToDisplay(1, PIIV3, frac_IV);
                        // Same last-entry rule as Get1SecIvData: IsLast only when Index equals
                        // ItemCount - 1.
                        if (Index == obj.ItemCount - 1) {
                            historyTickData.IsLast = true;
                        }
                        ReleaseTimeAndSalesItem(item);
                        return historyTickData;
                    }
                }
            } catch (Exception ex) {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return null;
        }
        #endregion
        #region GroupingData
        /// <summary>
        /// Resets every field DequeueSubUnsub writes, so values from one queue object never carry
        /// into the next request. The defaults are a Future security type, zero numbers and empty
        /// strings, and a DataType the switch does not handle is sent with exactly these defaults.
        /// </summary>
        public static void ClearDataParam(DataParameters dataParam) {
            dataParam.SecurityType = (int)EnumQuoteDataSecurityType.Future;
            dataParam.StrikePrice = 0;
            dataParam.StrikePrice2 = 0;
            dataParam.StartTime = 0;
            dataParam.EndTime = 0;
            dataParam.OnlyCache = 0;
            dataParam.Symbol = "";
            dataParam.GreeksType = "";
            dataParam.Security = "";
            dataParam.Exchange = "";
            dataParam.Month = "";
            dataParam.Month2 = "";
            dataParam.CallPut = "";
            dataParam.CallPut2 = "";
            dataParam.ExtParam = "";
        }
        /// <summary>
        /// Drains SubUnsubQueue until it is empty, turning each QueueObject into the shared
        /// dataParam and calling SubQuote (SubUnsubType 1) or UnsubQuote (SubUnsubType 2) on
        /// _quoteApi. Callbacks and the cache removals after an unsubscribe go through p, while
        /// counts and the limit flag live on this instance.
        /// </summary>
        public void DequeueSubUnsub(TCoreQuoteService p) {
            QueueObject queueObject;
            while (SubUnsubQueue.TryDequeue(out queueObject)) {
                try {
                    // dataParam is a single reused object: it is created on first use, and a fresh
                    // one replaces it if clearing throws.
                    if (dataParam == null) {
                        dataParam = GetDataParameters();
                    }
                    try {
                        ClearDataParam(dataParam);
                    } catch (System.Exception) {
                        dataParam = GetDataParameters();
                    }
                    // Each case copies only the fields its data type needs onto the cleared
                    // parameters, and every handled case sets SecurityType to Info.
                    switch (queueObject.DataType) {
                        case (int)EnumTCoreQuoteUpdateDataType.Stock:
                            dataParam.SecurityType = (int)EnumQuoteDataSecurityType.Info;
                            dataParam.Symbol = queueObject.Symbol;
                            break;
                        // These types, including the bare values 700 and 900, all carry the
                        // symbol, time range and OnlyCache, and carry ExtParam only when it is
                        // non-empty, otherwise keeping the cleared empty string.
                        case (int)EnumTCoreQuoteUpdateDataType.News:
                        case (int)EnumTCoreQuoteUpdateDataType.Announcement:
                        case (int)EnumTCoreQuoteUpdateDataType.Volatility: // DataType 4
                        case (int)EnumTCoreQuoteUpdateDataType.SecVol:
                        case 700:
                        case 900: // Trade Notify
                        case (int)eTinkDataType.Sanp:
                            dataParam.SecurityType = (int)EnumQuoteDataSecurityType.Info;
                            dataParam.Symbol = queueObject.Symbol;
                            dataParam.StartTime = queueObject.StartTime;
                            dataParam.EndTime = queueObject.EndTime;
                            dataParam.OnlyCache = queueObject.OnlyCache;
                            if (!Utility.IsNullOrEmpty(queueObject.ExtParam)) {
                                dataParam.ExtParam = queueObject.ExtParam;
                            }
                            break;
                        case (int)EnumTCoreQuoteUpdateDataType.OptionGreeks:
                            dataParam.SecurityType = (int)EnumQuoteDataSecurityType.Info;
                            dataParam.Symbol = queueObject.Symbol;
                            string defGkType = "";
                            // An empty GreeksType resolves to the app common "GreeksType"
                            // property, then to the permanent global setting, which defaults to
                            // "REAL". Writing the result back onto queueObject makes the
                            // reference-count key below use the resolved type, so a subscribe and
                            // an unsubscribe that both left it empty share one count while the
                            // setting is unchanged.
                            if (queueObject.GreeksType == "") {
                                if (defGkType == "") {
                                    defGkType = Func.GetAppCommonProperty("GreeksType", "").ToString();
                                    if (defGkType == "") {
                                        defGkType = Func.GetAppGlobalPermanentData("GreeksType", @"REAL").ToString();
                                    }
                                }
                                queueObject.GreeksType = defGkType;
                                dataParam.GreeksType = defGkType;
                            } else {
                                dataParam.GreeksType = queueObject.GreeksType;
                            }
                            break;
                        case (int)EnumTCoreQuoteUpdateDataType.ImpAndStraddleWeight:
                            dataParam.SecurityType = (int)EnumQuoteDataSecurityType.Info;
                            dataParam.Symbol = queueObject.Symbol;
                            dataParam.ExtParam = queueObject.ExtParam;
                            break;
                        case (int)EnumTCoreQuoteUpdateDataType.ImpGkAndStraddleWeight:
                            dataParam.SecurityType = (int)EnumQuoteDataSecurityType.Info;
                            dataParam.Symbol = queueObject.Symbol;
                            dataParam.StartTime = queueObject.StartTime;
                            dataParam.EndTime = queueObject.EndTime;
                            // Symbols without ".O." get GreeksType "Volatility"; option symbols
                            // keep the cleared empty GreeksType because this case never copies it
                            // from the queue object.
                            if (!dataParam.Symbol.Contains(".O.")) {
                                dataParam.GreeksType = @"Volatility";
                            }
                            if (!Utility.IsNullOrEmpty(queueObject.ExtParam)) {
                                dataParam.ExtParam = queueObject.ExtParam;
                            }
                            break;
                        case (int)EnumTCoreQuoteUpdateDataType.GreeksPlusATV:
                            dataParam.SecurityType = (int)EnumQuoteDataSecurityType.Info;
                            dataParam.Symbol = queueObject.Symbol;
                            dataParam.StartTime = queueObject.StartTime;
                            dataParam.EndTime = queueObject.EndTime;
                            dataParam.GreeksType = queueObject.GreeksType;
                            break;
                        // TradeGreeks and TradeGreeksV2 build the same parameters as
                        // ImpGkAndStraddleWeight; only the DataType passed to the API differs.
                        case (int)EnumTCoreQuoteUpdateDataType.TradeGreeks:
                            dataParam.SecurityType = (int)EnumQuoteDataSecurityType.Info;
                            dataParam.Symbol = queueObject.Symbol;
                            dataParam.StartTime = queueObject.StartTime;
                            dataParam.EndTime = queueObject.EndTime;
                            if (!dataParam.Symbol.Contains(".O.")) {
                                dataParam.GreeksType = @"Volatility";
                            }
                            if (!Utility.IsNullOrEmpty(queueObject.ExtParam)) {
                                dataParam.ExtParam = queueObject.ExtParam;
                            }
                            break;
                        case (int)EnumTCoreQuoteUpdateDataType.TradeGreeksV2:
                            dataParam.SecurityType = (int)EnumQuoteDataSecurityType.Info;
                            dataParam.Symbol = queueObject.Symbol;
                            dataParam.StartTime = queueObject.StartTime;
                            dataParam.EndTime = queueObject.EndTime;
                            if (!dataParam.Symbol.Contains(".O.")) {
                                dataParam.GreeksType = @"Volatility";
                            }
                            if (!Utility.IsNullOrEmpty(queueObject.ExtParam)) {
                                dataParam.ExtParam = queueObject.ExtParam;
                            }
                            break;
                    }
                    // isValid decides whether _quoteApi is called at all. The counting below
                    // clears it for repeat subscribes and for unsubscribes that leave other
                    // subscribers, and a null Symbol clears it outright.
                    bool isValid = true;
                    if (queueObject.Symbol != null) {
                        // Option short quotes (DataType 1 with a "TC.O." prefix) are counted per
                        // symbol in _dctSubQuoteCount. Example: two subscribes give counts 1 then
                        // 2 with one SubQuote call. The first unsubscribe sees 2 and skips the
                        // API; the second sees 1, calls UnsubQuote and leaves 0.
                        if (queueObject.DataType == 1 && queueObject.Symbol.StartsWith("TC.O.")) {
                            if (queueObject.SubUnsubType == 1) {
                                int iCount = 0;
                                if (_dctSubQuoteCount.ContainsKey(queueObject.Symbol)) {
                                    iCount = _dctSubQuoteCount[queueObject.Symbol];
                                }
                                // A repeat subscriber causes no server call, so the last cached
                                // quote is raised at once through p.OnQuoteData; nothing is raised
                                // if no quote is cached yet.
                                if (iCount > 0) {
                                    isValid = false;
                                    QuoteData quoteData = null;
                                    lock (_dctQuoteData) {
                                        if (_dctQuoteData.ContainsKey(queueObject.Symbol)) {
                                            quoteData = _dctQuoteData[queueObject.Symbol];
                                        }
                                    }
                                    if (quoteData != null && p.OnQuoteData != null) {
                                        p.OnQuoteData(quoteData.Symbol, quoteData);
                                    }
                                } else {
                                    // For the first subscriber the symbol is recorded in
                                    // _dctSubcribeQuote and the count rises from 0 to 1.
                                    _dctSubcribeQuote[queueObject.Symbol] = queueObject.Symbol;
                                }
                                iCount++;
                                _dctSubQuoteCount[queueObject.Symbol] = iCount;
                            } else if (queueObject.SubUnsubType == 2) {
                                int iCount = 0;
                                if (_dctSubQuoteCount.ContainsKey(queueObject.Symbol)) {
                                    iCount = _dctSubQuoteCount[queueObject.Symbol];
                                }
                                if (iCount > 1) {
                                    isValid = false;
                                }
                                iCount--;
                                _dctSubQuoteCount[queueObject.Symbol] = iCount;
                            }
                        } else if (queueObject.DataType == 6) { //OptionGreeks
                            string key = queueObject.Symbol + "," + queueObject.GreeksType;
                            if (queueObject.SubUnsubType == 1) {
                                int iCount = 0;
                                if (_dctSubGreeksCount.ContainsKey(key)) {
                                    iCount = _dctSubGreeksCount[key];
                                }
                                // A repeat greeks subscriber gets the cached GreeksData through
                                // p.OnGreeksData instead of a new API call.
                                if (iCount > 0) {
                                    isValid = false;
                                    GreeksData greeksData = null;
                                    lock (_dctGreeksData) {
                                        if (_dctGreeksData.ContainsKey(key)) {
                                            greeksData = _dctGreeksData[key];
                                        }
                                    }
                                    if (greeksData != null && p.OnGreeksData != null) {
                                        p.OnGreeksData(greeksData.Symbol, greeksData);
                                    }
                                } else {
                                    _dctSubcribeGreeks[key] = key;
                                }
                                iCount++;
                                _dctSubGreeksCount[key] = iCount;
                            } else if (queueObject.SubUnsubType == 2) {
                                int iCount = 0;
                                if (_dctSubGreeksCount.ContainsKey(key)) {
                                    iCount = _dctSubGreeksCount[key];
                                }
                                if (iCount > 1) {
                                    isValid = false;
                                }
                                iCount--;
                                _dctSubGreeksCount[key] = iCount;
                            }
                        }
                    } else {
                        // A null Symbol is never sent to the API, for either subscribe or
                        // unsubscribe, and touches no count.
                        isValid = false;
                    }

                    if (isValid) {
                        if (queueObject.SubUnsubType == 1) {
                            // ret is logged as returned; for short quotes it also drives the limit
                            // handling below.
                            string ret = _quoteApi.SubQuote(queueObject.DataType, dataParam);
                            Func.SystemLogger(LogStatus.Log, @"TCoreQuoteSerivce", @"[DequeueSubUnsub] _quoteApi.SubQuote " + queueObject.DataType.ToString() + " " + dataParam.Symbol + " ret=" + ret);
                            if (queueObject.DataType == 1) { //SubShortQuote
                                // A "-1" return rolls back the count just taken for an option
                                // symbol: a refused first subscribe went 0 to 1 and returns to 0,
                                // so the next attempt calls the API again instead of being treated
                                // as a repeat.
                                if (ret == "-1") { //首次設定數量上限超過50,不再顯示錯誤訊息(呼叫Popup異常)
                                    if (queueObject.Symbol.StartsWith("TC.O.") && _dctSubQuoteCount.ContainsKey(queueObject.Symbol)) {
                                        _dctSubQuoteCount[queueObject.Symbol] = _dctSubQuoteCount[queueObject.Symbol] - 1;
                                    }
                                    // isReachMaxSubCount limits the dialog to one showing per run
                                    // of refusals: it is set after the first "-1" and cleared only
                                    // when a later SubQuote return contains "TC.".
                                    if (!isReachMaxSubCount) {
                                        // BeginInvoke queues the dialog on the application's
                                        // dispatcher, so this loop does not wait for the user to
                                        // close it; any exception while building or showing it is
                                        // swallowed.
                                        Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new ThreadStart(() => {
                                            try {
                                                DialogWindow frm = new DialogWindow(false);
                                                // The text comes from the "SubQuoteError.-1"
                                                // resource key with a built-in fallback message, and
                                                // btn_no is collapsed so a single button remains.
                                                String msg = Func.GetResource(@"SubQuoteError." + ret, @"超过订阅数量上限").ToString();
                                                frm.txtBlock1.Text = msg;
                                                frm.btn_no.Visibility = Visibility.Collapsed;
                                                frm.Owner = Application.Current.MainWindow;
                                                if (Application.Current.MainWindow.ActualHeight < 100) { //靠邊貼齊時本來就會設Left,Top
                                                    frm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                                }
                                                frm.ShowDialog();
                                            } catch (Exception) {
                                            }
                                        }));
                                    }
                                    isReachMaxSubCount = true;
                                } else if (ret.Contains("TC.")) {
                                    isReachMaxSubCount = false;
                                }
                            }
                        } else if (queueObject.SubUnsubType == 2) {
                            string ret = _quoteApi.UnsubQuote(queueObject.DataType, dataParam);
                            Func.SystemLogger(LogStatus.Log, @"TCoreQuoteSerivce", @"[DequeueSubUnsub] _quoteApi.UnsubQuote " + queueObject.DataType.ToString() + " " + dataParam.Symbol + " ret=" + ret);
                            // After an unsubscribe, the cached option quote or greeks is removed
                            // only when the return is non-empty and contains the symbol, and the
                            // symbol contains "TC.O.". The greeks key uses dataParam.GreeksType,
                            // which for DataType 6 is the same resolved type used for the count
                            // key.
                            if ((queueObject.DataType == 1 || queueObject.DataType == 6) && !Utility.IsNullOrEmpty(ret) && queueObject.Symbol.Contains("TC.O.") && ret.Contains(queueObject.Symbol)) {
                                if (queueObject.DataType == 1) { //ShortQuote
                                    lock (p._dctQuoteData) {
                                        if (p._dctQuoteData.ContainsKey(queueObject.Symbol)) {
                                            p._dctQuoteData.Remove(queueObject.Symbol);
                                        }
                                    }
                                } else if (queueObject.DataType == 6) { //OptionGreeks
                                    lock (p._dctGreeksData) {
                                        if (p._dctGreeksData.ContainsKey(queueObject.Symbol + "," + dataParam.GreeksType)) {
                                            p._dctGreeksData.Remove(queueObject.Symbol + "," + dataParam.GreeksType);
                                        }
                                    }
                                }
                            }
                        }
                    }
                } catch (Exception ex) {
                    // The failure is logged per object, and the while loop goes on to the next
                    // queued item.
                    TCoreAPI.Logger.Exception(this, ex);
                }
            }
        }
        /// <summary>
        /// DoQuoteUpdate
        /// </summary>
        /// <param name="p"></param>
        /// <param name="bGreeks"></param>
        public void DoQuoteUpdate(TCoreQuoteService p, bool bGreeks) {
            // Runs one delivery pass: bGreeks false handles pending quotes and true handles
            // pending greeks. Each branch moves the pending symbols and their latest objects into
            // snapshot collections and clears the pending ones while holding the locks. It then
            // builds and raises data without those locks and ends with a pause when
            // bSingleWidgetApp is false.
            if (!bGreeks) {
                // The snapshot dictionaries are cleared first so entries left from the previous
                // pass cannot pair with this pass's symbols.
                quoteObjU.Clear();
                qSymbolToTypeU.Clear();
                // Locks are taken with _QuoteUpdateDicct_ outside and quoteUptQueue inside; other
                // code that holds both needs the same order to avoid deadlock.
                lock (_QuoteUpdateDicct_) {
                    lock (quoteUptQueue) {
                        foreach (string qSym in quoteUptQueue) {
                            quoteQueueU.Enqueue(qSym);
                            object quoteObj;
                            // A symbol queued without a stored object or type still enters
                            // quoteQueueU but produces no quote when dequeued.
                            if (quoteUptToObj.TryGetValue(qSym, out quoteObj)) {
                                quoteObjU[qSym] = quoteObj;
                            }
                            int qType;
                            if (quoteSymbolToType.TryGetValue(qSym, out qType)) {
                                qSymbolToTypeU[qSym] = qType;
                            }
                        }
                        // The pending queue and its dictionaries are all cleared under the same
                        // lock, so the next batch starts empty and this pass handles only what it
                        // copied.
                        quoteUptQueue.Clear(); ;
                    }
                    _QuoteUpdateDicct_.Clear();
                    quoteUptToObj.Clear();
                    quoteSymbolToType.Clear();
                }
                // Pacing: after every 100 dequeued symbols the loop sleeps 100 ms and cuts the
                // final pause by 100, and the final pause never drops below 50 ms. Example: 250
                // symbols sleep twice mid-loop and reduce sleepTime from 250 to 50, giving a final
                // 50 ms; 0 symbols give a final 250 ms.
                int GreekCnt = 100;
                int loop = 0;
                int sleepTime = 250;
                while (quoteQueueU.TryDequeue(out string quoteSym)) {
                    QuoteData quote = null;
                    object quoteObj;
                    int qType;
                    // Type 1 is built as a stock quote, 2 as a futures quote and 3 as an options
                    // quote, matching the casts; any other type yields no quote.
                    if (quoteObjU.TryGetValue(quoteSym, out quoteObj) && qSymbolToTypeU.TryGetValue(quoteSym, out qType)) {
                        switch (qType) {
                            case 1:
                                quote = p.GetStockQuote((GarviRex.QuoteDataStock)quoteObj, qType);
                                break;
                            case 2:
                                quote = p.GetFuturesQuote((GarviRex.QuoteDataFuture)quoteObj, qType);
                                break;
                            case 3:
                                // Options need the changed-field list recorded in
                                // quoteUptModified. The list is copied with ToList and the entry
                                // removed under the lock, so each recorded set of changes is
                                // consumed once, and a symbol with no entry raises no options
                                // quote.
                                lock (quoteUptModified) {
                                    if (quoteUptModified.TryGetValue(quoteSym, out List<string> changedField)) {
                                        quote = GetOptionsQuote((GarviRex.QuoteDataOption)quoteObj, changedField.ToList());
                                        quoteUptModified.Remove(quoteSym);
                                    }
                                }
                                break;
                        }
                    }
                    if (quote != null && p.OnQuoteData != null) {
                        p.OnQuoteData(quote.Symbol, quote);
                    }
                    // Every dequeued symbol counts toward the pacing here, including ones that
                    // produced no quote.
                    if (!bSingleWidgetApp) {
                        loop++;
                        if (loop % GreekCnt == 0) {
                            Thread.Sleep(100);
                            sleepTime = sleepTime - 100;
                        }
                    }
                }
                if (!bSingleWidgetApp) {
                    if (sleepTime < 50) {
                        sleepTime = 50;
                    }
                    Thread.Sleep(sleepTime);
                }
            } else {
                // The greeks branch follows the same snapshot-then-deliver pattern with
                // grkUptQueue, grkUptToObj and _GreeksUpdateDicct_. It needs no type table because
                // every object is cast to OptionGreeks.
                grkObjU.Clear();
                lock (_GreeksUpdateDicct_) {
                    lock (grkUptQueue) {
                        foreach (string gSym in grkUptQueue) {
                            grkQueueU.Enqueue(gSym);
                            object gkObj;
                            if (grkUptToObj.TryGetValue(gSym, out gkObj)) {
                                grkObjU[gSym] = gkObj;
                            }
                        }
                        grkUptQueue.Clear();
                    }
                    _GreeksUpdateDicct_.Clear();
                    grkUptToObj.Clear();
                }
                int GreekCnt = 100;
                int loop = 0;
                // Greeks start from a 450 ms final pause. Example: 150 delivered greeks trigger
                // one mid-loop 100 ms sleep and a final 350 ms; the floor is still 50 ms.
                int sleepTime = 450;
                while (grkQueueU.TryDequeue(out string gkSym)) {
                    GreeksData greeksData = null;
                    lock (grkUptModified) {
                        // The changed-field entry is removed even when no snapshot object exists
                        // for the symbol, so those recorded changes are dropped rather than
                        // carried to a later pass.
                        if (grkUptModified.TryGetValue(gkSym, out List<string> changedField)) {
                            if (grkObjU.TryGetValue(gkSym, out object grkObj)) {
                                greeksData = GetGreeksQuote((GarviRex.OptionGreeks)grkObj, changedField.ToList());
                            }
                            grkUptModified.Remove(gkSym);
                        }
                    }
                    if (greeksData != null) {
                        if (p.OnGreeksData != null) {
                            p.OnGreeksData(greeksData.Symbol, greeksData);
                        }
                        // Unlike the quote branch, only greeks actually built and delivered count
                        // toward the pacing.
                        if (!bSingleWidgetApp) {
                            loop++;
                            if (loop % GreekCnt == 0) {
                                Thread.Sleep(100);
                                sleepTime = sleepTime - 100;
                            }
                        }
                    }
                }
                if (!bSingleWidgetApp) {
                    if (sleepTime < 50) {
                        sleepTime = 50;
                    }
                    Thread.Sleep(sleepTime);
                }
            }
        }
        #endregion
    }
}
