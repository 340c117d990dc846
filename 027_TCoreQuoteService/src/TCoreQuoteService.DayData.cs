/*
 * Turns cached day-level series into domain records for day K bars, implied volatility, put/call
 * ratios and greeks. Each Get method builds the key "Symbol,StartTime,EndTime" and locks its own
 * dictionary. It then reads one bar by Index into a borrowed GarviRex.TechanicalAnalysisItem,
 * converts the raw fixed-point values into numbers and display strings, sets IsLast on the final
 * bar and returns the item to the shared pool. Pooled items are reused first; otherwise one is
 * created through an API loaded from the TCore install directory found in the registry, or
 * constructed directly. A missing key or any exception yields null, and exceptions are logged.
 */
using I4Framework;
using Microsoft.Win32;
using Prism.Ioc;
using Prism.Modularity;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using GarviRex;
using I4Define = I4Framework.Define;

namespace TCoreQuoteService
{
    public partial class TCoreQuoteService : ISymbolInfoService, IQuoteService
    {
        /// <summary>
        /// Hands out a reusable item for reading one bar. It takes one from the pool when there is
        /// one, otherwise tries to create one through the TCore API. It falls back to a plain
        /// constructed item, so it never returns null.
        /// </summary>
        public GarviRex.TechanicalAnalysisItem GetTechanicalAnalysisItem()
        {
            GarviRex.TechanicalAnalysisItem quoteData = null;
            // ReleaseTechanicalAnalysisItem takes this same lock, so the emptiness check and the
            // dequeue happen together with respect to returns. TryDequeue can still fail, which
            // leaves quoteData null and leads to creation below.
            lock (queueTechanicalAnalysisItem)
            {
                if (!queueTechanicalAnalysisItem.IsEmpty)
                {
                    GarviRex.TechanicalAnalysisItem qd;
                    if (queueTechanicalAnalysisItem.TryDequeue(out qd))
                        quoteData = qd;
                }
            }

            if (quoteData == null)
            {
                // Creation runs on a new thread and the caller blocks on Join until it ends, so it
                // is synchronous. A thread made this way defaults to the MTA, whatever apartment
                // the caller is in. Any exception inside is logged and swallowed, leaving
                // quoteData null for the fallback below.
                Thread t = new Thread(new ThreadStart(() =>
                {

                    try
                    {
                        // The session type decides which registry key is read. In a "SIM" session,
                        // a system name without the SIM suffix gets "_SIM" appended, so the
                        // simulation install's key is used.
                        string KEY_SystemName_Current = Func.GetAppGlobalPermanentData("SessionType", "", false).ToString();

                        string systemNameKey = Func.GetAppGlobalPermanentData(GET_SYSTEMNAME, "", false);
                        // ex: PW_SIM
                        if (KEY_SystemName_Current == "SIM" && !systemNameKey.EndsWith("SIM"))
                            systemNameKey = Func.GetAppGlobalPermanentData(GET_SYSTEMNAME, "", false) + "_SIM";

                        // Registry.GetValue returns null only when the key itself is absent. When
                        // the key exists but has no "TCore" value, it returns the "" default, so
                        // tcorePath stays empty and the WOW6432Node view is not tried.
                        object val = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\JALRELOR\" + systemNameKey, "TCore", "");
                        string tcorePath = "";
                        if (val != null)
                            tcorePath = val.ToString();
                        else
                        {
                            val = Registry.GetValue(@"HKEY_LOCAL_MACHINE\Software\WOW6432Node\JALRELOR\" + systemNameKey, "TCore", "");
                            if (val != null)
                                tcorePath = val.ToString();
                        }

                        //取得64bit 後面再判斷檔案是否存在
                        if (!File.Exists(tcorePath))
                            tcorePath = tcorePath.Replace("TCore.exe", "TCore64.exe");

                        // Worked trace: if the registry gives a path to TCore.exe that is missing,
                        // the replace above turns it into TCore64.exe. If that is also missing,
                        // the path is not empty, so this step is skipped and the next one jumps
                        // straight to TCoreRelease\TCore64.exe under the app root. The
                        // TCoreRelease\TCore.exe fallback is used only when no path came from the
                        // registry at all.
                        if (string.IsNullOrEmpty(tcorePath))
                            tcorePath = Prop.AppGlobalRootPath + @"TCoreRelease\TCore.exe";
                        if (!File.Exists(tcorePath))
                            tcorePath = Prop.AppGlobalRootPath + @"TCoreRelease\TCore64.exe";

                        // Creation needs both the resolved executable and
                        // Components\ApiLoader64.dll beside it. If either is missing, quoteData
                        // stays null.
                        if (File.Exists(tcorePath))
                        {
                            FileInfo fi = new FileInfo(tcorePath);
                            if (File.Exists(fi.DirectoryName + @"\Components\ApiLoader64.dll"))
                            {
                                // SetDllDirectory changes the DLL search path for the whole
                                // process. This lets the loader's dependent DLLs in Components be
                                // found when LoadApi runs.
                                SetDllDirectory(fi.DirectoryName + @"\Components");
                                IDispatch C_Api = LoadApi(fi.DirectoryName, "TCore.QuoteDataTechanicalAnalysisItem.1");
                                quoteData = (GarviRex.TechanicalAnalysisItem)C_Api;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Creation failures are only logged under "Common". The caller still gets
                        // an item through the fallback that follows.
                        Func.SystemLogger(I4Define.LogStatus.status_ERROR, "Common", ex.Message + System.Environment.NewLine + ex.StackTrace);
                    }
                }));
                t.Start();
                t.Join();
            }

            // Reached when the pool was empty and creation failed or was skipped.
            if (quoteData == null)
                quoteData = new TechanicalAnalysisItem();
            return quoteData;
        }
        /// <summary>
        /// Returns a borrowed item to the pool unchanged, with no reset; the next GetItem call
        /// refills it. Each Get method below releases its item only after copying every value it
        /// needs into the returned record.
        /// </summary>
        public void ReleaseTechanicalAnalysisItem(TechanicalAnalysisItem item)
        {
            lock (queueTechanicalAnalysisItem)
            {
                queueTechanicalAnalysisItem.Enqueue(item);
            }
        }

        /// <summary>
        /// Returns one day K bar, or null when no series is cached under the key or an exception
        /// occurs. Example: Symbol "ABC", StartTime 100, EndTime 200 gives the key "ABC,100,200".
        /// The key must match exactly what the cache was filled with. Index is passed to GetItem
        /// without a range check.
        /// </summary>
        public Puzzle.Predefine.Domains.Services.Quote.DayKData GetDayKData(string Symbol, int StartTime, int EndTime, int Index)
        {
            try
            {
                lock (dict_dayK)
                {
                    // The lookup, the read and the conversion all run under the dict_dayK lock, so
                    // concurrent calls for day K data are serialized. Code that changes dict_dayK
                    // must take the same lock for this to hold.
                    if (dict_dayK.ContainsKey(Symbol + "," + StartTime.ToString() + "," + EndTime.ToString()))
                    {
                        GarviRex.TechanicalAnalysis ta = dict_dayK[(Symbol + "," + StartTime.ToString() + "," + EndTime.ToString())];
                        GarviRex.TechanicalAnalysisItem kitem = GetTechanicalAnalysisItem();

                        ta.GetItem(Index, kitem);
                        // The record takes its symbol from the cached series rather than from the
                        // Symbol argument. The same applies to the display strings below.
                        Puzzle.Predefine.Domains.Services.Quote.DayKData item = new Puzzle.Predefine.Domains.Services.Quote.DayKData(ta.Symbol, kitem.Close, kitem.Date,
                            kitem.DownTick, kitem.DownVolume, kitem.High, kitem.ItemIndex, kitem.Low, kitem.Open, kitem.Time, kitem.UnchVolume, kitem.UpTick,
                        kitem.UpVolume, kitem.Volume);

                        // Price display strings are formatted per symbol by TCoreConvertToDisplay.
                        // The numeric fields keep the raw values read from the bar.
                        item.CloseString = TCoreConvertToDisplay(ta.Symbol, kitem.Close);
                        item.HighString = TCoreConvertToDisplay(ta.Symbol, kitem.High);
                        item.LowString = TCoreConvertToDisplay(ta.Symbol, kitem.Low);
                        item.OpenString = TCoreConvertToDisplay(ta.Symbol, kitem.Open);

                        // Marks the final bar of the series. For example, with ItemCount 20, only
                        // Index 19 sets IsLast.
                        if (Index == ta.ItemCount - 1)
                            item.IsLast = true;

                        // Safe to pool here because every field of kitem has already been copied
                        // into item.
                        ReleaseTechanicalAnalysisItem(kitem);

                        return item;
                    }

                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Returns one bar of implied-volatility data from the series cached in dict_dayIv under
        /// the "Symbol,StartTime,EndTime" key. It returns null when the key is absent or on error.
        /// </summary>
        public Puzzle.Predefine.Domains.Services.Quote.VolData GetDayIvData(string Symbol, int StartTime, int EndTime, int Index)
        {
            try
            {
                string key = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                lock (dict_dayIv)
                {
                    if (dict_dayIv.ContainsKey(key))
                    {
                        GarviRex.TechanicalAnalysis ta = dict_dayIv[key];
                        GarviRex.TechanicalAnalysisItem kitem = GetTechanicalAnalysisItem();
                        ta.GetItem(Index, kitem);

                        // IV
                        long IV = kitem.GetOptValue("IV");

                        // The raw IV is a fixed-point long scaled by 10^10, and Int64.MinValue is
                        // treated as no value.
                        decimal IVD;
                        string IVString;

                        Puzzle.Predefine.Domains.Services.Quote.VolData item = new Puzzle.Predefine.Domains.Services.Quote.VolData();

                        IVD = new decimal();


                        // Worked example: raw IV 2,500,000,000 becomes 0.25. With IVDisplayType 0
                        // it becomes 25, and any other setting keeps 0.25. Int64.MinValue maps to
                        // 0 rather than to a marker.
                        IVD = IV == Int64.MinValue ? 0 : (decimal)IV / 10000000000;
                        if (_gobalSetting.IVDisplayType == 0) //20180814
                            IVD *= new decimal(100);

                        // IVConvertToDisplay receives the raw IV, not IVD, so the IVDisplayType
                        // scaling above does not feed into this string.
                        IVString = IVConvertToDisplay(1, IV, frac_IV);

                        // The record carries the bar's close price and timestamp fields alongside
                        // the volatility values.
                        item.CloseString = TCoreConvertToDisplay(ta.Symbol, kitem.Close);
                        item.Symbol = ta.Symbol;
                        item.Close = kitem.Close;
                        item.Date = kitem.Date;
                        item.Time = kitem.Time;
                        item.ItemIndex = kitem.ItemIndex;

                        // Only IV is stored as a converted decimal. All the other volatility
                        // fields below keep their raw scaled longs, including any Int64.MinValue
                        // value, and rely on their String counterparts for display.
                        item.IV = IVD;
                        item.IVString = IVString;

                        //IV-chart, 20201207
                        long CIV25D = kitem.GetOptValue("25DCIV");
                        long PIV25D = kitem.GetOptValue("25DPIV");
                        long CIV10D = kitem.GetOptValue("10DCIV");
                        long PIV10D = kitem.GetOptValue("10DPIV");

                        // Each of the four delta-point values gets its own display string,
                        // formatted with the same frac_IV precision as IV.
                        string CIV25DString = IVConvertToDisplay(1, CIV25D, frac_IV);
                        string PIV25DString = IVConvertToDisplay(1, PIV25D, frac_IV);
                        string CIV10DString = IVConvertToDisplay(1, CIV10D, frac_IV);
                        string PIV10DString = IVConvertToDisplay(1, PIV10D, frac_IV);

                        item.CIV25D = CIV25D;
                        item.PIV25D = PIV25D;
                        item.CIV10D = CIV10D;
                        item.PIV10D = PIV10D;

                        item.CIV25DString = CIV25DString;
                        item.PIV25DString = PIV25DString;
                        item.CIV10DString = CIV10DString;
                        item.PIV10DString = PIV10DString;

                        // Three more volatility readings go through the same
                        // raw-long-plus-display-string pattern. The same fields are filled again
                        // in GetDayGreeksData.
                        long MIV = kitem.GetOptValue("MIV");
                        long BIV = kitem.GetOptValue("BIV");
                        long SIV = kitem.GetOptValue("SIV");

                        item.MIV = MIV;
                        item.BIV = BIV;
                        item.SIV = SIV;
                        item.MIVString = IVConvertToDisplay(1, MIV, frac_IV);
                        item.BIVString = IVConvertToDisplay(1, BIV, frac_IV);
                        item.SIVString = IVConvertToDisplay(1, SIV, frac_IV);

                        // Ten further per-side volatility readings, identified by their
                        // option-value names, stored raw and formatted with frac_IV.
                        long CRIV1 = kitem.GetOptValue("CRIV1");
                        long CRIV2 = kitem.GetOptValue("CRIV2");
                        long CIIV1 = kitem.GetOptValue("CIIV1");
                        long CIIV2 = kitem.GetOptValue("CIIV2");
                        long CIIV3 = kitem.GetOptValue("CIIV3");
                        long PRIV1 = kitem.GetOptValue("PRIV1");
                        long PRIV2 = kitem.GetOptValue("PRIV2");
                        long PIIV1 = kitem.GetOptValue("PIIV1");
                        long PIIV2 = kitem.GetOptValue("PIIV2");
                        long PIIV3 = kitem.GetOptValue("PIIV3");

                        item.CRIV1 = CRIV1;
                        item.CRIV2 = CRIV2;
                        item.CIIV1 = CIIV1;
                        item.CIIV2 = CIIV2;
                        item.CIIV3 = CIIV3;
                        item.PRIV1 = PRIV1;
                        item.PRIV2 = PRIV2;
                        item.PIIV1 = PIIV1;
                        item.PIIV2 = PIIV2;
                        item.PIIV3 = PIIV3;
                        item.CRIV1String = IVConvertToDisplay(1, CRIV1, frac_IV);
                        item.CRIV2String = IVConvertToDisplay(1, CRIV2, frac_IV);
                        item.CIIV1String = IVConvertToDisplay(1, CIIV1, frac_IV);
                        item.CIIV2String = IVConvertToDisplay(1, CIIV2, frac_IV);
                        item.CIIV3String = IVConvertToDisplay(1, CIIV3, frac_IV);
                        item.PRIV1String = IVConvertToDisplay(1, PRIV1, frac_IV);
                        item.PRIV2String = IVConvertToDisplay(1, PRIV2, frac_IV);
                        item.PIIV1String = IVConvertToDisplay(1, PIIV1, frac_IV);
                        item.PIIV2String = IVConvertToDisplay(1, PIIV2, frac_IV);
                        item.PIIV3String = IVConvertToDisplay(1, PIIV3, frac_IV);

                        // Same final-bar rule as in GetDayKData.
                        if (Index == ta.ItemCount - 1)
                            item.IsLast = true;

                        // All values have been copied out, so the item can go back to the pool.
                        ReleaseTechanicalAnalysisItem(kitem);

                        return item;
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            return null;
        }

        /// <summary>
        /// Returns one bar of call/put volume and open interest, with their ratios, from
        /// dict_dayPCRatio. It returns null when the key is absent or on error.
        /// </summary>
        public Puzzle.Predefine.Domains.Services.Quote.VolData GetDayPCRatioData(string Symbol, int StartTime, int EndTime, int Index)
        {
            try
            {
                string key = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                lock (dict_dayPCRatio)
                {
                    if (dict_dayPCRatio.ContainsKey(key))
                    {
                        GarviRex.TechanicalAnalysis ta = dict_dayPCRatio[key];
                        GarviRex.TechanicalAnalysisItem kitem = GetTechanicalAnalysisItem();
                        ta.GetItem(Index, kitem);

                        // PC Ratio
                        long callVol = kitem.GetOptValue("CallVol");
                        long putVol = kitem.GetOptValue("PutVol");
                        long callOI = kitem.GetOptValue("CallOI");
                        long putOI = kitem.GetOptValue("PutOI");

                        // Int64.MinValue counts as zero here, so the stored totals and the ratios
                        // below never carry the marker value.
                        long callVolN = callVol == Int64.MinValue ? 0 : callVol;
                        long putVolN = putVol == Int64.MinValue ? 0 : putVol;
                        long callOIN = callOI == Int64.MinValue ? 0 : callOI;
                        long putOIN = putOI == Int64.MinValue ? 0 : putOI;
                        decimal vrp = new decimal();
                        // The ratio is puts over calls as a percentage, and it stays 0 when the
                        // call side is 0. Example: putVol 300 and callVol 200 give 150. Open
                        // interest below follows the same rule.
                        if (callVolN > 0)
                            vrp = (decimal)putVolN / (decimal)callVolN * (decimal)100;
                        decimal OIR = new decimal();
                        if (callOIN > 0)
                            OIR = (decimal)putOIN / (decimal)callOIN * (decimal)100;

                        Puzzle.Predefine.Domains.Services.Quote.VolData item = new Puzzle.Predefine.Domains.Services.Quote.VolData();

                        item.CloseString = TCoreConvertToDisplay(ta.Symbol, kitem.Close);
                        item.Symbol = ta.Symbol;
                        item.Close = kitem.Close;
                        item.Date = kitem.Date;
                        item.Time = kitem.Time;
                        item.ItemIndex = kitem.ItemIndex;

                        // The stored counts are the zero-substituted values, not the raw readings.
                        item.CallVol = callVolN;
                        item.PutVol = putVolN;
                        item.CallOI = callOIN;
                        item.PutOI = putOIN;
                        item.PCVolRatio = vrp;
                        item.PCOIRatio = OIR;

                        // Same final-bar rule as the other getters.
                        if (Index == ta.ItemCount - 1)
                            item.IsLast = true;

                        ReleaseTechanicalAnalysisItem(kitem);

                        return item;
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            return null;
        }
        /// <summary>
        /// Returns one bar of greeks, skew, straddle and volatility data from dict_dayGreeks. Most
        /// raw values are fixed-point longs scaled by 10^10, and Int64.MinValue is shown as "-". It
        /// returns null when the key is absent or on error.
        /// </summary>
        public Puzzle.Predefine.Domains.Services.Quote.VolData GetDayGreeksData(string Symbol, int StartTime, int EndTime, int Index)
        {
            try
            {
                string key = Symbol + "," + StartTime.ToString() + "," + EndTime.ToString();
                lock (dict_dayGreeks)
                {
                    if (dict_dayGreeks.ContainsKey(key))
                    {
                        GarviRex.TechanicalAnalysis ta = dict_dayGreeks[key];
                        GarviRex.TechanicalAnalysisItem kitem = GetTechanicalAnalysisItem();
                        ta.GetItem(Index, kitem);

                        long Calld = kitem.GetOptValue("Calld");
                        long Putd = kitem.GetOptValue("Putd");

                        long IV = kitem.GetOptValue("IV");

                        // R CP Ratio
                        long RCTR = kitem.GetOptValue("RCTR");
                        long RPTR = kitem.GetOptValue("RPTR");
                        // CP Ratio
                        long CTR = kitem.GetOptValue("CTR");
                        long PTR = kitem.GetOptValue("PTR");

                        long FIV = kitem.GetOptValue("FIV");

                        long D25FCIV = kitem.GetOptValue("25FCIV");
                        long D25FPIV = kitem.GetOptValue("25FPIV");
                        long D25CStraddle = kitem.GetOptValue("25DCStraddle");
                        long D25PStraddle = kitem.GetOptValue("25DPStraddle");
                        long D25CTV = kitem.GetOptValue("25DCTV");
                        long D25PTV = kitem.GetOptValue("25DPTV");
                        long Straddle = kitem.GetOptValue("Straddle");
                        long ATV = kitem.GetOptValue("ATV");
                        long StraddleWeight = kitem.GetOptValue("StraddleWeight");

                        decimal CallD = new decimal();
                        decimal PutD = new decimal();
                        decimal IVD = new decimal();

                        // Same IV conversion and IVDisplayType scaling as in GetDayIvData.
                        IVD = IV == Int64.MinValue ? 0 : (decimal)IV / 10000000000;
                        if (_gobalSetting.IVDisplayType == 0) //20180814
                            IVD *= new decimal(100);

                        // Guards the two divisions below. IVD is 0 when IV is 0 or Int64.MinValue,
                        // so dividing by the raw IV can never be a division by zero. In that case
                        // CallD and PutD stay 0.
                        if (IVD != 0)
                        {
                            // The ratio divides the raw value by the raw IV, so the 10^10 scales
                            // cancel. Example: Calld 3,000,000,000 and IV 2,500,000,000 give 1.2.
                            // A missing value yields new decimal(-1, -1, -1, true, 0), which is
                            // decimal.MinValue.
                            CallD = Calld == Int64.MinValue ? new decimal(-1, -1, -1, true, (Byte)0) : (decimal)Calld / IV;
                            PutD = Putd == Int64.MinValue ? new decimal(-1, -1, -1, true, (Byte)0) : (decimal)Putd / IV;
                        }
                        string IVString = IVConvertToDisplay(1, IV, frac_IV);
                        // This string shows Calld itself as a percentage, not the CallD ratio.
                        // Example: 3,000,000,000 with frac_IV 2 gives "30.00". The format "F" plus
                        // frac_IV keeps trailing zeros to the same precision as the rounding.
                        string CallDString = Calld == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round((decimal)Calld / 10000000000 * 100, frac_IV));//20181214
                        string PutDString = Putd == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}",Math.Round((decimal)Putd / 10000000000 * 100, frac_IV));

                        // The call/put values and their R variants use the same pattern: scale
                        // down by 10^10, multiply by 100, round to frac_IV and format.
                        string CTRString = CTR == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round(((decimal)CTR / 10000000000) * 100, frac_IV));
                        string PTRString = PTR == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round(((decimal)PTR / 10000000000) * 100, frac_IV));

                        string RCTRString = RCTR == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round(((decimal)RCTR / 10000000000) * 100, frac_IV));
                        string RPTRString = RPTR == Int64.MinValue ? "-" : string.Format("{0:F" + frac_IV.ToString() + "}", Math.Round(((decimal)RPTR / 10000000000) * 100, frac_IV));

                        // These volatility strings go through IVConvertToDisplay like IV. The
                        // straddle values instead use the price formatter for the requested
                        // Symbol.
                        string FIVString = IVConvertToDisplay(1, FIV, frac_IV);

                        string D25FCIVString = IVConvertToDisplay(1, D25FCIV, frac_IV);
                        string D25FPIVString = IVConvertToDisplay(1, D25FPIV, frac_IV);

                        int tickSizeDigit = GetTickSizeDigit(Symbol);
                        string D25CStraddleString = TCoreConvertToDisplay2(Symbol, D25CStraddle);
                        string D25PStraddleString = TCoreConvertToDisplay2(Symbol, D25PStraddle);

                        // These use frac_TV precision and are shown as percentages, the same
                        // scaling as the ratio strings above.
                        string D25CTVString = D25CTV == Int64.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round(((decimal)D25CTV / 10000000000) * 100, frac_TV));
                        string D25PTVString = D25PTV == Int64.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round(((decimal)D25PTV / 10000000000) * 100, frac_TV));

                        string StraddleString = TCoreConvertToDisplay2(Symbol, Straddle);
                        // ATV is scaled down by 10^10 but, unlike the TV values above, is not
                        // multiplied by 100. Example: 15,000,000,000 with frac_TV 2 gives "1.50".
                        string ATVString = ATV == Int64.MinValue ? "-" : string.Format("{0:F" + frac_TV.ToString() + "}", Math.Round((decimal)ATV / 10000000000, frac_TV));

                        // The numeric fields below keep the raw longs, except CallD, PutD and IV,
                        // which hold the converted decimals.
                        Puzzle.Predefine.Domains.Services.Quote.VolData item = new Puzzle.Predefine.Domains.Services.Quote.VolData();
                        item.CloseString = TCoreConvertToDisplay(ta.Symbol, kitem.Close);
                        item.Symbol = ta.Symbol;
                        item.Close = kitem.Close;
                        item.Date = kitem.Date;
                        item.Time = kitem.Time;
                        item.ItemIndex = kitem.ItemIndex;

                        item.CallD = CallD;
                        item.PutD = PutD;
                        item.IV = IVD;

                        item.CTR = CTR;
                        item.PTR = PTR;

                        item.RCTR = RCTR;
                        item.RPTR = RPTR;

                        item.FIV = FIV;

                        item.D25FCIV = D25FCIV;
                        item.D25FPIV = D25FPIV;

                        item.D25CStraddle = D25CStraddle;
                        item.D25PStraddle = D25PStraddle;
                        item.D25CTV = D25CTV;
                        item.D25PTV = D25PTV;
                        item.Straddle = Straddle;
                        item.ATV = ATV;

                        item.CallDString = CallDString;
                        item.PutDString = PutDString;
                        item.IVString = IVString;
                        item.CTRString = CTRString;
                        item.PTRString = PTRString;

                        item.RCTRString = RCTRString;
                        item.RPTRString = RPTRString;

                        item.FIVString = FIVString;

                        item.D25FCIVString = D25FCIVString;
                        item.D25FPIVString = D25FPIVString;

                        item.D25CStraddleString = D25CStraddleString;
                        item.D25PStraddleString = D25PStraddleString;
                        item.D25CTVString = D25CTVString;
                        item.D25PTVString = D25PTVString;
                        item.StraddleString = StraddleString;
                        item.ATVString = ATVString;

                        // The dollar amounts are the scaled value times StraddleWeight. Example:
                        // Straddle 12,000,000,000 with weight 50 gives 1.2 × 50 = 60, formatted by
                        // GreeksConvertToDisplay with the arguments 7, 0, 0.
                        item.StraddleDollarString = Straddle == Int64.MinValue ? "-" : GreeksConvertToDisplay(7, 0, 0, (decimal)Straddle / 10000000000 * (decimal)StraddleWeight);
                        item.ATVDollarString = ATV == Int64.MinValue ? "-" : GreeksConvertToDisplay(7, 0, 0, (decimal)ATV / 10000000000 * (decimal)StraddleWeight);

                        string CSkewString;
                        long CSkew;
                        // CPIVToCPSkew derives the call skew from the raw Calld and IV and returns
                        // both the number and its display string. The put skew below uses the same
                        // call.
                        CPIVToCPSkew(Calld, IV, out CSkewString, out CSkew);
                        item.CSkew = CSkew;
                        item.CSkewString = CSkewString;

                        string PSkewString;
                        long PSkew;
                        CPIVToCPSkew(Putd, IV, out PSkewString, out PSkew);
                        item.PSkew = PSkew;
                        item.PSkewString = PSkewString;

                        // These and the per-side values that follow are filled exactly as in
                        // GetDayIvData, so both records expose them the same way.
                        long MIV = kitem.GetOptValue("MIV");
                        long BIV = kitem.GetOptValue("BIV");
                        long SIV = kitem.GetOptValue("SIV");

                        item.MIV = MIV;
                        item.BIV = BIV;
                        item.SIV = SIV;
                        item.MIVString = IVConvertToDisplay(1, MIV, frac_IV);
                        item.BIVString = IVConvertToDisplay(1, BIV, frac_IV);
                        item.SIVString = IVConvertToDisplay(1, SIV, frac_IV);

                        long CRIV1 = kitem.GetOptValue("CRIV1");
                        long CRIV2 = kitem.GetOptValue("CRIV2");
                        long CIIV1 = kitem.GetOptValue("CIIV1");
                        long CIIV2 = kitem.GetOptValue("CIIV2");
                        long CIIV3 = kitem.GetOptValue("CIIV3");
                        long PRIV1 = kitem.GetOptValue("PRIV1");
                        long PRIV2 = kitem.GetOptValue("PRIV2");
                        long PIIV1 = kitem.GetOptValue("PIIV1");
                        long PIIV2 = kitem.GetOptValue("PIIV2");
                        long PIIV3 = kitem.GetOptValue("PIIV3");

                        item.CRIV1 = CRIV1;
                        item.CRIV2 = CRIV2;
                        item.CIIV1 = CIIV1;
                        item.CIIV2 = CIIV2;
                        item.CIIV3 = CIIV3;
                        item.PRIV1 = PRIV1;
                        item.PRIV2 = PRIV2;
                        item.PIIV1 = PIIV1;
                        item.PIIV2 = PIIV2;
                        item.PIIV3 = PIIV3;
                        item.CRIV1String = IVConvertToDisplay(1, CRIV1, frac_IV);
                        item.CRIV2String = IVConvertToDisplay(1, CRIV2, frac_IV);
                        item.CIIV1String = IVConvertToDisplay(1, CIIV1, frac_IV);
                        item.CIIV2String = IVConvertToDisplay(1, CIIV2, frac_IV);
                        item.CIIV3String = IVConvertToDisplay(1, CIIV3, frac_IV);
                        item.PRIV1String = IVConvertToDisplay(1, PRIV1, frac_IV);
                        item.PRIV2String = IVConvertToDisplay(1, PRIV2, frac_IV);
                        item.PIIV1String = IVConvertToDisplay(1, PIIV1, frac_IV);
                        item.PIIV2String = IVConvertToDisplay(1, PIIV2, frac_IV);
                        item.PIIV3String = IVConvertToDisplay(1, PIIV3, frac_IV);

                        // Same final-bar rule as the other getters.
                        if (Index == ta.ItemCount - 1)
                            item.IsLast = true;

                        // The item goes back to the pool only after every reading has been copied
                        // into the record.
                        ReleaseTechanicalAnalysisItem(kitem);

                        return item;
                    }
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            return null;
        }
    }
}
