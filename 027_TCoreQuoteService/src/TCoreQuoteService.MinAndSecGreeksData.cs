/*
 * Reads one bar at a given index from cached per-minute and per-second option volatility series
 * and converts it into view-model objects that carry both raw values and display strings. Each of
 * the four public methods builds the same comma-joined cache key, locks the dictionary that holds
 * the series, borrows a reusable item, fills it with the bar at Index and copies named fields out
 * of it. Raw values are fixed-point longs scaled by 10,000,000,000 with long.MinValue meaning "no
 * value", which the formatting turns into "-" and the numeric fields keep as-is or replace with
 * zero. Every method returns null when the key is not cached or an exception is thrown, and sets
 * IsLast when Index is the final bar.
 */
using System;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using ConfigurationManager = System.Configuration.ConfigurationManager;
using Puzzle.Predefine.Interfaces.Services;
using Prism.Ioc;
using GarviRex;
using Puzzle.Predefine.Utilities;
using System.Collections.Concurrent;
using System.Diagnostics;
using Prism.Events;
using System.Windows;

namespace TCoreQuoteService
{
    public partial class TCoreQuoteService : ISymbolInfoService, IQuoteService
    {
        /// <summary>
        /// Returns the full per-minute Greeks and volatility bar at Index from dict_minGreeks, or
        /// null when no series is cached under the key built from Symbol and either the start/end
        /// times or PiecewiseKey.
        /// </summary>
        public VolData GetMinGreeksData(string Symbol, int StartTime, int EndTime, int Index, string PiecewiseKey = "")
        {
            try
            {
                // Key layout is "Symbol,StartTime,EndTime", for example "ABC,845,1345", or
                // "Symbol,PiecewiseKey,EndTime" when a piecewise key is supplied; it must match
                // the key used when the series was stored in the dictionary.
                string strKey = "";
                // An empty or null PiecewiseKey selects the time-range form; any other value
                // replaces StartTime in the key, so two requests differing only in StartTime hit
                // the same entry.
                if (Utility.IsNullOrEmpty(PiecewiseKey))
                {
                    strKey = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                }
                else
                {
                    strKey = Symbol + "," + PiecewiseKey + "," + EndTime.ToString();
                }
                // The dictionary itself is the lock object, so the lookup and the read of the bar
                // are excluded against any other code that locks dict_minGreeks.
                lock (dict_minGreeks)
                {
                    // A missing key skips everything inside and falls through to the final return
                    // null.
                    if (dict_minGreeks.ContainsKey(strKey))
                    {
                        TechanicalAnalysis tcorevol = dict_minGreeks[strKey];
                        // The item comes from GetTechanicalAnalysisItem and is handed back through
                        // ReleaseTechanicalAnalysisItem just before the return below, so it must
                        // not be kept after this method ends.
                        TechanicalAnalysisItem item = GetTechanicalAnalysisItem();
                        // GetItem fills the borrowed item in place with the bar at Index; the
                        // option values are then read from it by name.
                        tcorevol.GetItem(Index, item);

                        long lngIV, lngCallD, lngPutD, lngFIV, 
                            lngRCTR, lngRPTR, lngCTR, lngPTR, 
                            lng25FCIV, lng25FPIV, lng25dCStraddle, lng25dPStraddle,
                            lng25dCTV, lng25dPTV, lngStraddle, lngATV, lngStraddleWeight,
                            lng25dCIV, lng25dPIV, lng10dCIV, lng10dPIV; 
                        // Each GetOptValue result is a raw fixed-point long; long.MinValue marks a
                        // value that is absent, and each later conversion checks for that marker
                        // separately.
                        lngCallD = item.GetOptValue("Calld");
                        lngPutD = item.GetOptValue("Putd");
                        lngIV = item.GetOptValue("IV");
                        lngRCTR = item.GetOptValue("RCTR");
                        lngRPTR = item.GetOptValue("RPTR");
                        lngCTR = item.GetOptValue("CTR");
                        lngPTR = item.GetOptValue("PTR");
                        lngFIV = item.GetOptValue("FIV");
                        lng25FCIV = item.GetOptValue("25FCIV");
                        lng25FPIV = item.GetOptValue("25FPIV");
                        lng25dCStraddle = item.GetOptValue("25DCStraddle");
                        lng25dPStraddle = item.GetOptValue("25DPStraddle");
                        lng25dCTV = item.GetOptValue("25DCTV");
                        lng25dPTV = item.GetOptValue("25DPTV");
                        lngStraddle = item.GetOptValue("Straddle");
                        lngATV = item.GetOptValue("ATV");
                        lngStraddleWeight = item.GetOptValue("StraddleWeight");
                        lng25dCIV = item.GetOptValue("25DCIV");
                        lng25dPIV = item.GetOptValue("25DPIV");
                        lng10dCIV = item.GetOptValue("10DCIV");
                        lng10dPIV = item.GetOptValue("10DPIV");

                        // decCP and decPP stay zero unless a usable IV is present, so CallD and
                        // PutD on the result read zero when IV is missing.
                        decimal decIV = 0; decimal decCP = 0; decimal decPP = 0;
                        // Missing IV becomes zero; otherwise the raw value is divided by
                        // 10,000,000,000, so a raw 2,000,000,000 becomes 0.2.
                        decIV = lngIV == long.MinValue ? decimal.Zero : (decimal)lngIV / 10000000000M;
                        // When the IV display type is 0 the decimal IV is multiplied by 100, so
                        // the 0.2 from the example above becomes 20.
                        if (_gobalSetting.IVDisplayType == 0)
                            decIV *= 100;
                        // decIV is zero only when the raw IV is zero or missing, so this check
                        // keeps the divisions below from dividing by zero or by long.MinValue.
                        if (decIV != decimal.Zero)
                        {

                            // The ratio divides the two raw longs directly, so the shared scale
                            // cancels: CallD 2,500,000,000 over IV 2,000,000,000 gives 1.25. A
                            // missing CallD with a present IV yields decimal.MinValue rather than
                            // zero.
                            decCP = lngCallD == long.MinValue ? decimal.MinValue : (decimal)lngCallD / (decimal)lngIV;
                            decPP = lngPutD == long.MinValue ? decimal.MinValue : (decimal)lngPutD / (decimal)lngIV;
                        }



                        // The string form of IV comes from IVConvertToDisplay using the raw long,
                        // independent of the decimal IV and the display-type scaling above.
                        string strIV = IVConvertToDisplay(1, lngIV, frac_IV);
                        // Unscaled then multiplied by 100 and rounded to frac_IV places: raw
                        // 2,500,000,000 gives 0.25, then 25, and with frac_IV of 2 the text
                        // "25.00"; a missing value shows "-".
                        string strCallD = lngCallD == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)lngCallD / 10000000000M * 100, frac_IV));
                        string strPutD = lngPutD == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)lngPutD / 10000000000M * 100, frac_IV));

                        // The four CTR/PTR strings use the same scale-times-100 and frac_IV
                        // formatting as CallD and PutD above.
                        string strCTR = lngCTR == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)lngCTR / 10000000000M * 100, frac_IV));
                        string strPTR = lngPTR == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)lngPTR / 10000000000M * 100, frac_IV));
                        string strRCTR = lngRCTR == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)lngRCTR / 10000000000M * 100, frac_IV));
                        string strRPTR = lngRPTR == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)lngRPTR / 10000000000M * 100, frac_IV));

                        // These three IV-type values share the IVConvertToDisplay path used for IV
                        // itself.
                        string strFIV = IVConvertToDisplay(1, lngFIV, frac_IV);
                        string str25FCIV = IVConvertToDisplay(1, lng25FCIV, frac_IV);
                        string str25FPIV = IVConvertToDisplay(1, lng25FPIV, frac_IV);
                        int TickSizeDigit = GetTickSizeDigit(Symbol);

                        // Straddle-type values are formatted per symbol by TCoreConvertToDisplay2,
                        // unlike the percentage fields around them.
                        string str25CStraddle = TCoreConvertToDisplay2(Symbol, lng25dCStraddle);
                        string str25PStraddle = TCoreConvertToDisplay2(Symbol, lng25dPStraddle);
                        // The two TV strings are scaled by 100 like the fields above but rounded
                        // to frac_TV places instead of frac_IV.
                        string str25CTV = lng25dCTV == long.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round((decimal)lng25dCTV / 10000000000M * 100, frac_TV));
                        string str25PTV = lng25dPTV == long.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round((decimal)lng25dPTV / 10000000000M * 100, frac_TV));
                        string strStraddle = TCoreConvertToDisplay2(Symbol, lngStraddle);
                        // ATV is only unscaled, with no multiplication by 100: raw 1,234,500,000
                        // gives 0.12345, which with frac_TV of 2 shows "0.12".
                        string strATV = lngATV == long.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round((decimal)lngATV / (10000000000M), frac_TV));

                        string str25dCIV = IVConvertToDisplay(1, lng25dCIV, frac_IV);
                        string str25dPIV = IVConvertToDisplay(1, lng25dPIV, frac_IV);
                        string str10dCIV = IVConvertToDisplay(1, lng10dCIV, frac_IV);
                        string str10dPIV = IVConvertToDisplay(1, lng10dPIV, frac_IV);

                        // The result carries both raw longs and formatted strings for each field,
                        // so consumers can compute with one and display the other.
                        VolData volitem = new VolData();
                        // Symbol and close price come from the cached series and the bar, not from
                        // the Symbol argument.
                        volitem.CloseString = TCoreConvertToDisplay(tcorevol.Symbol, item.Close);
                        volitem.Symbol = tcorevol.Symbol;
                        volitem.Close = item.Close;
                        volitem.Date = item.Date;
                        volitem.Time = item.Time;
                        volitem.ItemIndex = item.ItemIndex;
                        // CallD, PutD and IV receive the decimals computed above; the fields that
                        // follow receive the raw fixed-point longs unchanged, including
                        // long.MinValue for missing values.
                        volitem.CallD = decCP;
                        volitem.PutD = decPP;
                        volitem.IV = decIV;
                        volitem.CTR = lngCTR;
                        volitem.PTR = lngPTR;
                        volitem.RCTR = lngRCTR;
                        volitem.RPTR = lngRPTR;
                        volitem.FIV = lngFIV;
                        volitem.D25FCIV = lng25FCIV;
                        volitem.D25FPIV = lng25FPIV;
                        volitem.D25CStraddle = lng25dCStraddle;
                        volitem.D25PStraddle = lng25dPStraddle;
                        volitem.D25CTV = lng25dCTV;
                        volitem.D25PTV = lng25dPTV;
                        volitem.Straddle = lngStraddle;
                        volitem.ATV = lngATV;
                        volitem.CIV25D = lng25dCIV;
                        volitem.PIV25D = lng25dPIV;
                        volitem.CIV10D = lng10dCIV;
                        volitem.PIV10D = lng10dPIV;

                        volitem.CallDString = strCallD;
                        volitem.PutDString = strPutD;
                        volitem.IVString = strIV;
                        volitem.CTRString = strCTR;
                        volitem.PTRString = strPTR;
                        volitem.RCTRString = strRCTR;
                        volitem.RPTRString = strRPTR;
                        volitem.FIVString = strFIV;
                        volitem.D25FCIVString = str25FCIV;
                        volitem.D25FPIVString = str25FPIV;
                        volitem.D25CStraddleString = str25CStraddle;
                        volitem.D25PStraddleString = str25PStraddle;
                        volitem.D25CTVString = str25CTV;
                        volitem.D25PTVString = str25PTV;
                        volitem.StraddleString = strStraddle;
                        volitem.ATVString = strATV;
                        // The dollar strings unscale the raw value and multiply it by the raw
                        // weight: a raw Straddle of 50,000,000,000 is 5, and with a weight of 50
                        // the amount passed to GreeksConvertToDisplay is 250.
                        volitem.StraddleDollarString = lngStraddle == long.MinValue ? "-" : GreeksConvertToDisplay(7, 0, 0, (decimal)lngStraddle / 10000000000M * lngStraddleWeight);
                        volitem.ATVDollarString = lngATV == long.MinValue ? "-" : GreeksConvertToDisplay(7, 0, 0, (decimal)lngATV / 10000000000M * lngStraddleWeight);

                        // strCallD and lngCTR are reused as out targets here; the result already
                        // holds their earlier values, so overwriting them changes only the locals.
                        CPIVToCPSkew(lngCallD, lngIV, out strCallD, out lngCTR);
                        volitem.CSkew = lngCTR;
                        volitem.CSkewString = strCallD;
                        // The same locals receive the put-side skew, which is read out immediately
                        // after the call-side values were stored.
                        CPIVToCPSkew(lngPutD, lngIV, out strCallD, out lngCTR);
                        volitem.PSkew = lngCTR;
                        volitem.PSkewString = strCallD;
                        volitem.CIV25DString = str25dCIV;
                        volitem.PIV25DString = str25dPIV;
                        volitem.CIV10DString = str10dCIV;
                        volitem.PIV10DString = str10dPIV;

                        // These three IV values are read later than the rest but follow the same
                        // raw-plus-IVConvertToDisplay pattern.
                        long lngMIV, lngBIV, lngSIV;
                        lngMIV = item.GetOptValue("MIV");
                        lngBIV = item.GetOptValue("BIV");
                        lngSIV = item.GetOptValue("SIV");
                        volitem.MIV = lngMIV;
                        volitem.BIV = lngBIV;
                        volitem.SIV = lngSIV;
                        volitem.MIVString = IVConvertToDisplay(1, lngMIV, frac_IV);
                        volitem.BIVString = IVConvertToDisplay(1, lngBIV, frac_IV);
                        volitem.SIVString = IVConvertToDisplay(1, lngSIV, frac_IV);

                        // The five call-side values are read by name in the same way; the put-side
                        // group below mirrors them.
                        long lngCRIV1, lngCRIV2, lngCIIV1, lngCIIV2, lngCIIV3;
                        lngCRIV1 = item.GetOptValue("CRIV1");
                        lngCRIV2 = item.GetOptValue("CRIV2");
                        lngCIIV1 = item.GetOptValue("CIIV1");
                        lngCIIV2 = item.GetOptValue("CIIV2");
                        lngCIIV3 = item.GetOptValue("CIIV3");

                        long lngPRIV1, lngPRIV2, lngPIIV1, lngPIIV2, lngPIIV3;
                        lngPRIV1 = item.GetOptValue("PRIV1");
                        lngPRIV2 = item.GetOptValue("PRIV2");
                        lngPIIV1 = item.GetOptValue("PIIV1");
                        lngPIIV2 = item.GetOptValue("PIIV2");
                        lngPIIV3 = item.GetOptValue("PIIV3");

                        // Raw values are stored unchanged, keeping long.MinValue for absent
                        // entries.
                        volitem.CRIV1=lngCRIV1 ;
                        volitem.CRIV2=lngCRIV2;
                        volitem.CIIV1=lngCIIV1;
                        volitem.CIIV2=lngCIIV2;
                        volitem.CIIV3=lngCIIV3;
                        volitem.PRIV1=lngPRIV1;
                        volitem.PRIV2=lngPRIV2;
                        volitem.PIIV1=lngPIIV1;
                        volitem.PIIV2=lngPIIV2;
                        volitem.PIIV3=lngPIIV3;

                        // Each of the ten values gets its string form through IVConvertToDisplay
                        // with frac_IV places.
                        volitem.CRIV1String = IVConvertToDisplay(1, lngCRIV1, frac_IV);
                        volitem.CRIV2String = IVConvertToDisplay(1, lngCRIV2, frac_IV);
                        volitem.CIIV1String = IVConvertToDisplay(1, lngCIIV1, frac_IV);
                        volitem.CIIV2String = IVConvertToDisplay(1, lngCIIV2, frac_IV);
                        volitem.CIIV3String = IVConvertToDisplay(1, lngCIIV3, frac_IV);
                        volitem.PRIV1String = IVConvertToDisplay(1, lngPRIV1, frac_IV);
                        volitem.PRIV2String = IVConvertToDisplay(1, lngPRIV2, frac_IV);
                        volitem.PIIV1String = IVConvertToDisplay(1, lngPIIV1, frac_IV);
                        volitem.PIIV2String = IVConvertToDisplay(1, lngPIIV2, frac_IV);
                        volitem.PIIV3String = IVConvertToDisplay(1, lngPIIV3, frac_IV);

                        // IsLast is set only when Index is the final bar of the cached series; for
                        // any other index it keeps the default of VolData.
                        if (Index == tcorevol.ItemCount - 1)
                        {
                            volitem.IsLast = true;
                        }
                        // The borrowed item is released only after every value has been copied
                        // out, because the result holds copies and not the item.
                        ReleaseTechanicalAnalysisItem(item);
                        return volitem;
                    }
                }

            }
            catch (Exception ex)
            {
                // Any exception is logged with message and stack trace and swallowed, so callers
                // see the same null as for a missing key.
                this._logManager.Error($"{ex.Message + Environment.NewLine + ex.StackTrace}");
            }
            // Reached when the key was not cached or an exception was caught.
            return null;
        }

        /// <summary>
        /// Returns a per-minute IV bar from dict_minIv, filling only the close, IV and IV-type
        /// fields of VolData; the key and lock handling match GetMinGreeksData.
        /// </summary>
        public VolData GetMinIvData(string Symbol, int StartTime, int EndTime, int Index, string PiecewiseKey = "")
        {
            try
            {
                string strKey = "";
                if (Utility.IsNullOrEmpty(PiecewiseKey))
                {
                    strKey = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                }
                else
                {
                    strKey = Symbol + "," + PiecewiseKey + "," + EndTime.ToString();
                }
                // Locking dict_minIv excludes other code that locks this dictionary during the
                // lookup and read.
                lock (dict_minIv)
                {
                    if (dict_minIv.ContainsKey(strKey))
                    {
                        TechanicalAnalysis tcorevol = dict_minIv[strKey];
                        TechanicalAnalysisItem item = GetTechanicalAnalysisItem();
                        tcorevol.GetItem(Index, item);

                        // The raw IV is kept for the string form, while dIV holds the unscaled
                        // decimal shown as a number.
                        long iv = item.GetOptValue("IV");
                        decimal dIV = 0;
                        // Missing IV becomes zero; otherwise divided by 10,000,000,000, so raw
                        // 3,000,000,000 becomes 0.3, and 30 after the display-type step below.
                        dIV = iv == long.MinValue ? decimal.Zero : (decimal)iv / 10000000000M;
                        if (_gobalSetting.IVDisplayType == 0)
                            dIV *= 100;
                        // IVConvertToDisplay works from the raw long, so a missing IV is handled
                        // there rather than by the zero used for dIV.
                        string sIV = IVConvertToDisplay(1, iv, frac_IV);

                        VolData volitem = new VolData();
                        volitem.CloseString = TCoreConvertToDisplay(tcorevol.Symbol, item.Close);
                        volitem.Symbol = tcorevol.Symbol;
                        volitem.Close = item.Close;
                        volitem.Date = item.Date;
                        volitem.Time = item.Time;
                        volitem.ItemIndex = item.ItemIndex;
                        volitem.IV = dIV;
                        volitem.IVString = sIV;

                        // The IV-type values each get a raw field and a string field, using the
                        // same conversion as in GetMinGreeksData.
                        long d25CIV, d25PIV ,d10CIV, d10PIV;
                        d25CIV = item.GetOptValue("25DCIV");
                        d25PIV = item.GetOptValue("25DPIV");
                        d10CIV = item.GetOptValue("10DCIV");
                        d10PIV = item.GetOptValue("10DPIV");
                        string strCIV25, strPIV25, strCIV10, strPIV10;

                        strCIV25 = IVConvertToDisplay(1, d25CIV, frac_IV);
                        strPIV25 = IVConvertToDisplay(1, d25PIV, frac_IV);
                        strCIV10 = IVConvertToDisplay(1, d10CIV, frac_IV);
                        strPIV10 = IVConvertToDisplay(1, d10PIV, frac_IV);
                        volitem.CIV25D = d25CIV;
                        volitem.PIV25D = d25PIV;
                        volitem.CIV10D = d10CIV;
                        volitem.PIV10D = d10PIV;
                        volitem.CIV25DString = strCIV25;
                        volitem.PIV25DString = strPIV25;
                        volitem.CIV10DString = strCIV10;
                        volitem.PIV10DString = strPIV10;
                        // sIV2 is named so because sIV already holds the IV string above.
                        long mIV, bIV, sIV2;
                        mIV = item.GetOptValue("MIV");
                        bIV = item.GetOptValue("BIV");
                        sIV2 = item.GetOptValue("SIV");
                        volitem.MIV = mIV;
                        volitem.BIV = bIV;
                        volitem.SIV = sIV2;
                        volitem.MIVString = IVConvertToDisplay(1, mIV, frac_IV);
                        volitem.BIVString = IVConvertToDisplay(1, bIV, frac_IV);
                        volitem.SIVString = IVConvertToDisplay(1, sIV2, frac_IV);

                        // The call and put groups repeat the reads and conversions from
                        // GetMinGreeksData, using the same names.
                        long lngCRIV1, lngCRIV2, lngCIIV1, lngCIIV2, lngCIIV3;
                        lngCRIV1 = item.GetOptValue("CRIV1");
                        lngCRIV2 = item.GetOptValue("CRIV2");
                        lngCIIV1 = item.GetOptValue("CIIV1");
                        lngCIIV2 = item.GetOptValue("CIIV2");
                        lngCIIV3 = item.GetOptValue("CIIV3");

                        long lngPRIV1, lngPRIV2, lngPIIV1, lngPIIV2, lngPIIV3;
                        lngPRIV1 = item.GetOptValue("PRIV1");
                        lngPRIV2 = item.GetOptValue("PRIV2");
                        lngPIIV1 = item.GetOptValue("PIIV1");
                        lngPIIV2 = item.GetOptValue("PIIV2");
                        lngPIIV3 = item.GetOptValue("PIIV3");

                        volitem.CRIV1=lngCRIV1 ;
                        volitem.CRIV2=lngCRIV2;
                        volitem.CIIV1=lngCIIV1;
                        volitem.CIIV2=lngCIIV2;
                        volitem.CIIV3=lngCIIV3;
                        volitem.PRIV1=lngPRIV1;
                        volitem.PRIV2=lngPRIV2;
                        volitem.PIIV1=lngPIIV1;
                        volitem.PIIV2=lngPIIV2;
                        volitem.PIIV3=lngPIIV3;

                        volitem.CRIV1String = IVConvertToDisplay(1, lngCRIV1, frac_IV);
                        volitem.CRIV2String = IVConvertToDisplay(1, lngCRIV2, frac_IV);
                        volitem.CIIV1String = IVConvertToDisplay(1, lngCIIV1, frac_IV);
                        volitem.CIIV2String = IVConvertToDisplay(1, lngCIIV2, frac_IV);
                        volitem.CIIV3String = IVConvertToDisplay(1, lngCIIV3, frac_IV);
                        volitem.PRIV1String = IVConvertToDisplay(1, lngPRIV1, frac_IV);
                        volitem.PRIV2String = IVConvertToDisplay(1, lngPRIV2, frac_IV);
                        volitem.PIIV1String = IVConvertToDisplay(1, lngPIIV1, frac_IV);
                        volitem.PIIV2String = IVConvertToDisplay(1, lngPIIV2, frac_IV);
                        volitem.PIIV3String = IVConvertToDisplay(1, lngPIIV3, frac_IV);
                        // A bar index equal to ItemCount minus one marks the final bar of the
                        // series.
                        if (Index == tcorevol.ItemCount - 1)
                        {
                            volitem.IsLast = true;
                        }
                        ReleaseTechanicalAnalysisItem(item);
                        return volitem;
                    }
                }
            }
            catch (Exception ex)
            {
                this._logManager.Error($"{ex.Message + Environment.NewLine + ex.StackTrace}");
            }
            return null;
        }

        /// <summary>
        /// Returns a per-minute put/call volume and open-interest bar from dict_minPCRatio, with
        /// both ratios as percentages; the key and lock handling match the other methods.
        /// </summary>
        public VolData GetMinPCRatioData(string Symbol, int StartTime, int EndTime, int Index, string PiecewiseKey = "")
        {
            try
            {
                string strKey = "";
                if (Utility.IsNullOrEmpty(PiecewiseKey))
                {
                    strKey = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                }
                else
                {
                    strKey = Symbol + "," + PiecewiseKey + "," + EndTime.ToString();
                }

                // Locking dict_minPCRatio excludes other code that locks it during the lookup and
                // read of the bar.
                lock (dict_minPCRatio)
                {
                    if (dict_minPCRatio.ContainsKey(strKey))
                    {
                        TechanicalAnalysis tcorevol = dict_minPCRatio[strKey];
                        TechanicalAnalysisItem item = GetTechanicalAnalysisItem();
                        tcorevol.GetItem(Index, item);
                        // These four values are read as plain counts and are never divided by the
                        // 10,000,000,000 scale used for the IV fields.
                        long lngCallVol = item.GetOptValue("CallVol");
                        long lngPutVol = item.GetOptValue("PutVol");
                        long lngCallOI = item.GetOptValue("CallOI");
                        long lngPutOI = item.GetOptValue("PutOI");
                        // A missing value becomes zero, so the result never carries long.MinValue
                        // for these counts.
                        long lCV, lPV, lCOI, lPOI;
                        lCV = lngCallVol == long.MinValue ? 0 : lngCallVol;
                        lPV = lngPutVol == long.MinValue ? 0 : lngPutVol;
                        lCOI = lngCallOI == long.MinValue ? 0 : lngCallOI;
                        lPOI = lngPutOI == long.MinValue ? 0 : lngPutOI;
                        decimal decCV = 0;
                        // Ratio is put over call times 100, and only when calls are positive: 300
                        // puts against 400 calls gives 75; zero or negative calls leave it at
                        // zero.
                        if (lCV > 0)
                            decCV = (decimal)lPV / (decimal)lCV * 100;

                        decimal decCOI = 0;
                        // Open interest uses the same rule: put OI 600 against call OI 500 gives
                        // 120, and a call OI of zero leaves the ratio at zero.
                        if (lCOI > 0)
                            decCOI = (decimal)lPOI / (decimal)lCOI * 100;

                        VolData volitem = new VolData();
                        volitem.CloseString = TCoreConvertToDisplay(tcorevol.Symbol, item.Close);
                        volitem.Symbol = tcorevol.Symbol;
                        volitem.Close = item.Close;
                        volitem.Date = item.Date;
                        volitem.Time = item.Time;
                        volitem.ItemIndex = item.ItemIndex;
                        volitem.CallVol = lCV;
                        volitem.PutVol = lPV;
                        volitem.CallOI = lCOI;
                        volitem.PutOI = lPOI;
                        // The ratios are stored as decimals without rounding; no display strings
                        // are produced for them here.
                        volitem.PCVolRatio = decCV;
                        volitem.PCOIRatio = decCOI;
                        if (Index == tcorevol.ItemCount - 1)
                        {
                            volitem.IsLast = true;
                        }
                        ReleaseTechanicalAnalysisItem(item);
                        return volitem;
                    }
                }
            }
            catch (Exception ex)
            {
                this._logManager.Error($"{ex.Message + Environment.NewLine + ex.StackTrace}");
            }
            return null;
        }

        /// <summary>
        /// Returns one per-second bar from the TimeAndSales series in dict_SecGreeks as a
        /// SecGreeksData, mirroring GetMinGreeksData but reading values with GetItemValue and using
        /// a Volatility field instead of IV.
        /// </summary>
        public SecGreeksData Get1SecGreeksData(string Symbol, int StartTime, int EndTime, int Index, string PiecewiseKey = "")
        {
            try
            {
                string strKey = "";
                if (Utility.IsNullOrEmpty(PiecewiseKey))
                {
                    strKey = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                }
                else
                {
                    strKey = Symbol + "," + PiecewiseKey + "," + EndTime.ToString();
                }
                // Locking dict_SecGreeks excludes other code that locks it while the bar is read.
                lock (dict_SecGreeks)
                {
                    if (dict_SecGreeks.ContainsKey(strKey))
                    {
                        // The borrowed item comes from GetTimeAndSalesItem and must go back
                        // through ReleaseTimeAndSalesItem, not the TechanicalAnalysis release used
                        // by the minute methods.
                        TimeAndSales vol = dict_SecGreeks[strKey];
                        TimeAndSalesItem item = GetTimeAndSalesItem();
                        vol.GetItem(Index, item);

                        long lngCallD, lngPutD, lngFIV,
                            lngVolatility,
                            lngRCTR, lngRPTR, lngCTR, lngPTR,
                            lng25FCIV, lng25FPIV, lng25dCStraddle, lng25dPStraddle,
                            lng25dCTV, lng25dPTV, lngStraddle, lngATV, lngStraddleWeight,
                            lng25dCIV, lng25dPIV, lng10dCIV, lng10dPIV;
                        // Values are read by name from the per-second item; long.MinValue marks a
                        // missing value as in the minute data.
                        lngCallD = item.GetItemValue("Calld");
                        lngPutD = item.GetItemValue("Putd");
                        // The volatility value is kept only as a raw long and a string; unlike the
                        // minute IV it is not turned into a decimal or scaled by the display type.
                        lngVolatility = item.GetItemValue("Volatility");
                        lngRCTR = item.GetItemValue("RCTR");
                        lngRPTR = item.GetItemValue("RPTR");
                        lngCTR = item.GetItemValue("CTR");
                        lngPTR = item.GetItemValue("PTR");
                        lngFIV = item.GetItemValue("FIV");
                        lng25FCIV = item.GetItemValue("25FCIV");
                        lng25FPIV = item.GetItemValue("25FPIV");
                        lng25dCStraddle = item.GetItemValue("25DCStraddle");
                        lng25dPStraddle = item.GetItemValue("25DPStraddle");
                        lng25dCTV = item.GetItemValue("25DCTV");
                        lng25dPTV = item.GetItemValue("25DPTV");
                        lngStraddle = item.GetItemValue("Straddle");
                        lngATV = item.GetItemValue("ATV");
                        lngStraddleWeight = item.GetItemValue("StraddleWeight");
                        lng25dCIV = item.GetItemValue("25DCIV");
                        lng25dPIV = item.GetItemValue("25DPIV");
                        lng10dCIV = item.GetItemValue("10DCIV");
                        lng10dPIV = item.GetItemValue("10DPIV");

                        // The string comes from the raw long through IVConvertToDisplay, the same
                        // path the minute method uses for IV.
                        string strVolatility = IVConvertToDisplay(1, lngVolatility, frac_IV);
                        // Same formatting as the minute method: unscale, times 100, round to
                        // frac_IV places, or "-" when missing.
                        string strCallD = lngCallD == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)lngCallD / 10000000000M * 100, frac_IV));
                        string strPutD = lngPutD == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)lngPutD / 10000000000M * 100, frac_IV));
                        string strCTR = lngCTR == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)lngCTR / 10000000000M * 100, frac_IV));
                        string strPTR = lngPTR == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)lngPTR / 10000000000M * 100, frac_IV));
                        string strRCTR = lngRCTR == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)lngRCTR / 10000000000M * 100, frac_IV));
                        string strRPTR = lngRPTR == long.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)lngRPTR / 10000000000M * 100, frac_IV));
                        string strFIV = IVConvertToDisplay(1, lngFIV, frac_IV);
                        string str25FCIV = IVConvertToDisplay(1, lng25FCIV, frac_IV);
                        string str25FPIV = IVConvertToDisplay(1, lng25FPIV, frac_IV);
                        int TickSizeDigit = GetTickSizeDigit(Symbol);

                        // Straddle-type values are formatted per symbol, while the TV strings use
                        // frac_TV rounding after scaling by 100.
                        string str25CStraddle = TCoreConvertToDisplay2(Symbol, lng25dCStraddle);
                        string str25PStraddle = TCoreConvertToDisplay2(Symbol, lng25dPStraddle);
                        string str25CTV = lng25dCTV == long.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round((decimal)lng25dCTV / 10000000000M * 100, frac_TV));
                        string str25PTV = lng25dPTV == long.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round((decimal)lng25dPTV / 10000000000M * 100, frac_TV));
                        string strStraddle = TCoreConvertToDisplay2(Symbol, lngStraddle);
                        // ATV is unscaled only, with no multiplication by 100, matching the minute
                        // method.
                        string strATV = lngATV == long.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round((decimal)lngATV / (10000000000M), frac_TV));

                        string str25dCIV = IVConvertToDisplay(1, lng25dCIV, frac_IV);
                        string str25dPIV = IVConvertToDisplay(1, lng25dPIV, frac_IV);
                        string str10dCIV = IVConvertToDisplay(1, lng10dCIV, frac_IV);
                        string str10dPIV = IVConvertToDisplay(1, lng10dPIV, frac_IV);
                        // Date and time come from the item's TradingDay and TradingHours values,
                        // cast from long to int; CallD and PutD are stored raw here instead of as
                        // ratios to the volatility.
                        SecGreeksData volitem = new SecGreeksData
                        {
                            Date = (int)item.GetItemValue("TradingDay"),
                            Time = (int)item.GetItemValue("TradingHours"),
                            Symbol = vol.Symbol,
                            CallD = lngCallD,
                            PutD = lngPutD,
                            Volatility = lngVolatility,
                            CTR = lngCTR,
                            PTR = lngPTR,
                            RCTR = lngRCTR,
                            RPTR = lngRPTR,
                            FIV = lngFIV,
                            D25FCIV = lng25FCIV,
                            D25FPIV = lng25FPIV,
                            D25CStraddle = lng25dCStraddle,
                            D25PStraddle = lng25dPStraddle,
                            D25CTV = lng25dCTV,
                            D25PTV = lng25dPTV,
                            Straddle = lngStraddle,
                            ATV = lngATV,
                            CIV25D = lng25dCIV,
                            PIV25D = lng25dPIV,
                            CIV10D = lng10dCIV,
                            PIV10D = lng10dPIV,

                            CallDString = strCallD,
                            PutDString = strPutD,
                            VolatilityString = strVolatility,
                            CTRString = strCTR,
                            PTRString = strPTR,
                            RCTRString = strRCTR,
                            RPTRString = strRPTR,
                            FIVString = strFIV,
                            D25FCIVString = str25FCIV,
                            D25FPIVString = str25FPIV,
                            D25CStraddleString = str25CStraddle,
                            D25PStraddleString = str25PStraddle,
                            D25CTVString = str25CTV,
                            D25PTVString = str25PTV,
                            StraddleString = strStraddle,
                            ATVString = strATV,
                            StraddleDollarString = lngStraddle == long.MinValue ? "-" : GreeksConvertToDisplay(7, 0, 0, (decimal)lngStraddle / 10000000000M * lngStraddleWeight),
                            ATVDollarString = lngATV == long.MinValue ? "-" : GreeksConvertToDisplay(7, 0, 0, (decimal)lngATV / 10000000000M * lngStraddleWeight),
                        };
                        // Call and put skews are derived from the raw CallD and PutD with the raw
                        // volatility, reusing strCallD and lngCTR as out targets after their
                        // values were copied into the result.
                        CPIVToCPSkew(lngCallD, lngVolatility, out strCallD, out lngCTR);
                        volitem.CSkew = lngCTR;
                        volitem.CSkewString = strCallD;
                        CPIVToCPSkew(lngPutD, lngVolatility, out strCallD, out lngCTR);
                        volitem.PSkew = lngCTR;
                        volitem.PSkewString = strCallD;
                        volitem.CIV25DString = str25dCIV;
                        volitem.PIV25DString = str25dPIV;
                        volitem.CIV10DString = str10dCIV;
                        volitem.PIV10DString = str10dPIV;

                        // The remaining groups repeat the minute method's reads and
                        // IVConvertToDisplay conversions using GetItemValue.
                        long lngMIV, lngBIV, lngSIV;
                        lngMIV = item.GetItemValue("MIV");
                        lngBIV = item.GetItemValue("BIV");
                        lngSIV = item.GetItemValue("SIV");
                        volitem.MIV = lngMIV;
                        volitem.BIV = lngBIV;
                        volitem.SIV = lngSIV;
                        volitem.MIVString = IVConvertToDisplay(1, lngMIV, frac_IV);
                        volitem.BIVString = IVConvertToDisplay(1, lngBIV, frac_IV);
                        volitem.SIVString = IVConvertToDisplay(1, lngSIV, frac_IV);

                        // Call-side and put-side values below are stored raw and formatted the
                        // same way as in GetMinGreeksData.
                        long lngCRIV1, lngCRIV2, lngCIIV1, lngCIIV2, lngCIIV3;
                        lngCRIV1 = item.GetItemValue("CRIV1");
                        lngCRIV2 = item.GetItemValue("CRIV2");
                        lngCIIV1 = item.GetItemValue("CIIV1");
                        lngCIIV2 = item.GetItemValue("CIIV2");
                        lngCIIV3 = item.GetItemValue("CIIV3");

                        long lngPRIV1, lngPRIV2, lngPIIV1, lngPIIV2, lngPIIV3;
                        lngPRIV1 = item.GetItemValue("PRIV1");
                        lngPRIV2 = item.GetItemValue("PRIV2");
                        lngPIIV1 = item.GetItemValue("PIIV1");
                        lngPIIV2 = item.GetItemValue("PIIV2");
                        lngPIIV3 = item.GetItemValue("PIIV3");

                        volitem.CRIV1 = lngCRIV1;
                        volitem.CRIV2 = lngCRIV2;
                        volitem.CIIV1 = lngCIIV1;
                        volitem.CIIV2 = lngCIIV2;
                        volitem.CIIV3 = lngCIIV3;
                        volitem.PRIV1 = lngPRIV1;
                        volitem.PRIV2 = lngPRIV2;
                        volitem.PIIV1 = lngPIIV1;
                        volitem.PIIV2 = lngPIIV2;
                        volitem.PIIV3 = lngPIIV3;

                        volitem.CRIV1String = IVConvertToDisplay(1, lngCRIV1, frac_IV);
                        volitem.CRIV2String = IVConvertToDisplay(1, lngCRIV2, frac_IV);
                        volitem.CIIV1String = IVConvertToDisplay(1, lngCIIV1, frac_IV);
                        volitem.CIIV2String = IVConvertToDisplay(1, lngCIIV2, frac_IV);
                        volitem.CIIV3String = IVConvertToDisplay(1, lngCIIV3, frac_IV);
                        volitem.PRIV1String = IVConvertToDisplay(1, lngPRIV1, frac_IV);
                        volitem.PRIV2String = IVConvertToDisplay(1, lngPRIV2, frac_IV);
                        volitem.PIIV1String = IVConvertToDisplay(1, lngPIIV1, frac_IV);
                        volitem.PIIV2String = IVConvertToDisplay(1, lngPIIV2, frac_IV);
                        volitem.PIIV3String = IVConvertToDisplay(1, lngPIIV3, frac_IV);
                        // IsLast uses the TimeAndSales item count, so it is set only on the final
                        // per-second entry.
                        if (Index == vol.ItemCount - 1)
                        {
                            volitem.IsLast = true;
                        }
                        // Released only after all values are copied; the returned SecGreeksData
                        // does not reference the item.
                        ReleaseTimeAndSalesItem(item);
                        return volitem;
                    }
                }

            }
            catch (Exception ex)
            {
                this._logManager.Error($"{ex.Message + Environment.NewLine + ex.StackTrace}");
            }
            // Null means either no series under the key or an exception that was logged above.
            return null;
        }
    }
}
