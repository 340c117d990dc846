/*
 * Turns one snapshot JSON record into a GreeksData object. The record's short keys are first read
 * into local numbers. A fixed list of field names then drives a switch that stores each handled
 * field on the object, usually with a display string from the class's converters. Most numbers are
 * scaled by 10^10 to a long, but a value equal to long.MinValue is kept as is. The symbol is
 * resolved and stored before the loop because the theoretical-value and Speed cases look up
 * instrument data by it. Any exception during parsing makes the method return null instead of a
 * partly filled object.
 */
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace TCoreQuoteService
{
	public partial class TCoreQuoteService : Puzzle.Predefine.Interfaces.Services.Quote.ISymbolInfoService, Puzzle.Predefine.Interfaces.Services.Quote.IQuoteService
	{
		#region 事件處理

		#region 將 Json 的紀錄包裝成 GreeksData 結構
		/// <summary>
		/// 將 Json 的紀錄包裝成 GreeksData 結構
		/// </summary>
		private Puzzle.Predefine.Domains.Services.Quote.GreeksData ParseSnapshotGreeksData(Newtonsoft.Json.Linq.JObject jobj3)
		{
			// Every step sits in this try, so a missing key, a failed lookup or a scaled value too
			// large for a long ends in the catch below and the method returns null.
			try
			{
				List<string> lstSetting = null;
				// The order of this list is the order in which the switch below fills fields.
				// Names with no matching case, such as "CDTime" or "E0_Delta", pass through the
				// loop and do nothing. A new field needs both an entry here and a case below.
				lstSetting = new List<string>
				 {
				 "Ask",
				 "Bid",
				 "TDTime",
				 "CDTime",
				 "DTime",
				 "MIV",
				 "CTR",
				 "YCTR",
				 "PTR",
				 "YPTR",
				 "BIV",
				 "BIV2",
				 "BIV3",
				 "BIV4",
				 "BIV5",
				 "25FCIV",
				 "25FPIV",
				 "Delta",
				 "ExtVal",
				 "TV",
				 "ATV",
				 "YTV",
				 "YATV",
				 "TDate",
				 "Gamma",
				 "HV-w13",
				 "HV-w26",
				 "HV-w4",
				 "HV-w52",
				 "HV-w8",
				 "ImpVol",
				 "YCloseImpVol",
				 "PreImpVol",
				 "IntVal",
				 "Last",
				 "Margin",
				 "OI",
				 "TradingHours",
				 "PreOI",
				 "Rho",
				 "SIV",
				 "SIV2",
				 "SIV3",
				 "SIV4",
				 "SIV5",
				 "TheoVal",
				 "Theta",
				 "TradingDay",
				 "Putd",
				 "Calld",
				 "YPutd",
				 "YCalld",
				 "FIV",
				 "Volatility",
				 "Straddle",
				 "YStraddle",
				 "StraddleStrike",
				 "StraddleWeight",
				 "25DCIV",
				 "25DPIV",
				 "10DCIV",
				 "10DPIV",
				 "UndOI",
				 "UndVol",
				 "Vega",
				 "VIX",
				 "Vol",
				 "CPIV",
				 "CallOI",
				 "YCallOI",
				 "CallVol",
				 "YCallVol",
				 "PutOI",
				 "YPutOI",
				 "PutVol",
				 "YPutVol",
				 "VIX1",
				 "VIX2",
				 "KUpCnt",
				 "KUpVol",
				 "KDnCnt",
				 "KDnVol",
				 "CKUpCnt",
				 "CKUpVol",
				 "CKDnCnt",
				 "CKDnVol",
				 "PKUpCnt",
				 "PKUpVol",
				 "PKDnCnt",
				 "PKDnVol",
				 "LR",
				 "RealLR",
				 "OPR",
				 "ROI",
				 "BER",
				 "Charm",
				 "Vanna",
				 "Vomma",
				 "Speed",
				 "Zomma",
				 "EndDate",
				 "CalendarDays",
				 "RCTR",
				 "RPTR",
				 "YRCTR",
				 "YRPTR",
				 "10DYdCIV",
				 "10DYdPIV",
				 "25DYdCIV",
				 "25DYdPIV",
				 "25FYdCIV",
				 "25FYdPIV",
				 "YFIV",
				 "ATMCIV",
				 "ATMPIV",
				 "TradingDate",
				 "OpenDate",
				 "E0_ImpVol",
				 "E0_PreImpVol",
				 "E0_Delta",
				 "E0_Gamma",
				 "E0_Vega",
				 "E0_Theta",
				 "E0_Rho",
				 "E0_Charm",
				 "E0_Vanna",
				 "E0_Vomma",
				 "E0_Speed",
				 "E0_Zomma",
				 "E0_Calld",
				 "E0_Putd",
				 "E0_RCTR",
				 "E0_RPTR",
				 "E0_Volatility",
				 "E0_25DCIV",
				 "E0_25DPIV",
				 "E0_10DCIV",
				 "E0_10DPIV",
				 "E0_FIV",
				 "E0_25FCIV",
				 "E0_25FPIV",
				 "C0_ImpVol",
				 "C0_PreImpVol",
				 "C0_Delta",
				 "C0_Gamma",
				 "C0_Vega",
				 "C0_Theta",
				 "C0_Rho",
				 "C0_Charm",
				 "C0_Vanna",
				 "C0_Vomma",
				 "C0_Speed",
				 "C0_Zomma",
				 "C0_Calld",
				 "C0_Putd",
				 "C0_RCTR",
				 "C0_RPTR",
				 "C0_Volatility",
				 "C0_25DCIV",
				 "C0_25DPIV",
				 "C0_10DCIV",
				 "C0_10DPIV",
				 "C0_FIV",
				 "C0_25FCIV",
				 "C0_25FPIV",
				 "25DCStraddle",
				 "25DPStraddle",
				 "25DCTV",
				 "25DPTV",
				 "EvaVol",
				 "UserVol",
				 "CSkew",
				 "PSkew",
				 };

				// A record without an "s" key makes ToString throw, so the method returns null
				// before any field is read.
				var full_symbol = _quoteApi.SymbolLookup((int)GarviRex.SymType.STP_Snapshot, jobj3["s"].ToString());
				//解析傳來的結果
				decimal iv = GetDecimalFromJObject(jobj3, "iv");
				// Each value is read once up front, so the switch cases only scale and format the
				// locals. A local name does not always match its JSON key, so check the key string
				// when tracing a field.
				decimal miv = GetDecimalFromJObject(jobj3, "miv");
				decimal cpiv = GetDecimalFromJObject(jobj3, "cpiv");
				decimal piv = GetDecimalFromJObject(jobj3, "piv");
				decimal biv1 = GetDecimalFromJObject(jobj3, "biv");
				decimal biv2 = GetDecimalFromJObject(jobj3, "biv2");
				decimal biv3 = GetDecimalFromJObject(jobj3, "biv3");
				decimal biv4 = GetDecimalFromJObject(jobj3, "biv4");
				decimal biv5 = GetDecimalFromJObject(jobj3, "biv5");
				// The SIV values come from the "aiv" keys, not from keys named "siv".
				decimal siv1 = GetDecimalFromJObject(jobj3, "aiv");
				decimal siv2 = GetDecimalFromJObject(jobj3, "aiv2");
				decimal siv3 = GetDecimalFromJObject(jobj3, "aiv3");
				decimal siv4 = GetDecimalFromJObject(jobj3, "aiv4");
				decimal siv5 = GetDecimalFromJObject(jobj3, "aiv5");
				decimal de = GetDecimalFromJObject(jobj3, "de");
				decimal ga = GetDecimalFromJObject(jobj3, "ga");
				decimal ve = GetDecimalFromJObject(jobj3, "ve");
				decimal th = GetDecimalFromJObject(jobj3, "th");
				decimal rh = GetDecimalFromJObject(jobj3, "rh");
				decimal thp = GetDecimalFromJObject(jobj3, "thp");
				decimal tv = GetDecimalFromJObject(jobj3, "tv");
				decimal ev = GetDecimalFromJObject(jobj3, "ev");
				decimal otv = GetDecimalFromJObject(jobj3, "otv");
				// annv is read from "stv" and later becomes ATV, and yannv from "ystv" becomes
				// YATV.
				decimal annv = GetDecimalFromJObject(jobj3, "stv");
				decimal ytv = GetDecimalFromJObject(jobj3, "ytv");
				decimal yannv = GetDecimalFromJObject(jobj3, "ystv");
				decimal ch = GetDecimalFromJObject(jobj3, "ch");
				decimal va = GetDecimalFromJObject(jobj3, "va");
				decimal vo = GetDecimalFromJObject(jobj3, "vo");
				decimal spe = GetDecimalFromJObject(jobj3, "spe");
				decimal zo = GetDecimalFromJObject(jobj3, "zo");
				decimal ttd = GetDecimalFromJObject(jobj3, "tdtx");
				decimal vix = GetDecimalFromJObject(jobj3, "vix");
				decimal fiv = GetDecimalFromJObject(jobj3, "fiv");
				decimal yfiv = GetDecimalFromJObject(jobj3, "yfiv");
				decimal hv4 = GetDecimalFromJObject(jobj3, "hv4");
				decimal phv4 = GetDecimalFromJObject(jobj3, "phv4");
				decimal hv8 = GetDecimalFromJObject(jobj3, "hv8");
				decimal hv13 = GetDecimalFromJObject(jobj3, "hv13");
				decimal hv26 = GetDecimalFromJObject(jobj3, "hv26");
				decimal hv52 = GetDecimalFromJObject(jobj3, "hv52");
				// Volume and open-interest counts are read as longs and later copied without the
				// 10^10 scaling.
				long cv = GetLongFromJObject(jobj3, "cvol");
				long pv = GetLongFromJObject(jobj3, "pvol");
				long coi = GetLongFromJObject(jobj3, "coi");
				long poi = GetLongFromJObject(jobj3, "poi");
				long ycv = GetLongFromJObject(jobj3, "ycvol");
				long ypv = GetLongFromJObject(jobj3, "ypvol");
				long ycoi = GetLongFromJObject(jobj3, "ycoi");
				long ypoi = GetLongFromJObject(jobj3, "ypoi");
				// Key names differ here as well: LR reads "gr", RealLR "lv", OPR "pr", ROI "yn"
				// and BER "pbp".
				decimal lr = GetDecimalFromJObject(jobj3, "gr");
				decimal rlr = GetDecimalFromJObject(jobj3, "lv");
				decimal opr = GetDecimalFromJObject(jobj3, "pr");
				decimal roi = GetDecimalFromJObject(jobj3, "yn");
				decimal ber = GetDecimalFromJObject(jobj3, "pbp");
				decimal callskew = GetDecimalFromJObject(jobj3, "cskew");
				decimal putskew = GetDecimalFromJObject(jobj3, "pskew");
				decimal skew = GetDecimalFromJObject(jobj3, "skew");
				decimal straddle = GetDecimalFromJObject(jobj3, "stra");
				decimal straddleStrike = GetDecimalFromJObject(jobj3, "stras");
				// bot is read from "bp1" and becomes Bid, and sot from "sp1" becomes Ask.
				decimal bot = GetDecimalFromJObject(jobj3, "bp1");
				decimal sot = GetDecimalFromJObject(jobj3, "sp1");

				//建構一個GreeksData物件
				var tempGkdata = new GreeksData(full_symbol);
				//將轉換後的值放入物件中
				tempGkdata.Symbol = full_symbol;
				// Each pass checks one configured name, and at most one case runs per name.
				for (var i = 0; i < lstSetting.Count; i++)
				{
					// Each name is compared exactly and case-sensitively against the case labels,
					// so "Impvol" would match nothing.
					string str = lstSetting[i];
					switch (str)
					{
						case "ImpVol":
							// The scaling keeps ten decimal places in a long. For example, iv 0.25
							// becomes 0.25 × 10,000,000,000 = 2,500,000,000. The long.MinValue
							// check is done on the unscaled decimal, so that value is stored
							// without being multiplied. A decimal above about 922,337,203 does not
							// fit after scaling, and the cast throws.
							tempGkdata.ImpVol = (iv == long.MinValue) ? long.MinValue : (long)(iv * 10000000000);
							// With IVDisplayType 0, the converter gets the scaled value times 100.
							// For example, 2,500,000,000 becomes 250,000,000,000. Other settings
							// pass the stored value unchanged. The stored ImpVol is the same in
							// both branches.
							if (_gobalSetting.IVDisplayType == 0)
							{
								tempGkdata.ImpVolString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, (tempGkdata.ImpVol == long.MinValue) ? long.MinValue : tempGkdata.ImpVol * 100, frac_IV, 0);
							}
							else
							{
								tempGkdata.ImpVolString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, tempGkdata.ImpVol, frac_IV, 0);
							}
							break;
						case "MIV":
							tempGkdata.MIV = (miv == long.MinValue) ? long.MinValue : (long)(miv * 10000000000);
							if (_gobalSetting.IVDisplayType == 0)
							{
								tempGkdata.MIVString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, (tempGkdata.MIV == long.MinValue) ? long.MinValue : tempGkdata.MIV * 100, frac_IV, 0);
							}
							else
							{
								tempGkdata.MIVString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, tempGkdata.MIV, frac_IV, 0);
							}
							// The margin string is built from the scaled MIV passed as the fourth
							// argument, with a value and a fraction count of 0. It therefore has
							// to come after MIV is assigned above.
							tempGkdata.MarginString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.Margin, 0, 0, tempGkdata.MIV);
							break;
						case "CPIV":
							tempGkdata.CPIV = (cpiv == long.MinValue) ? long.MinValue : (long)(cpiv * 10000000000);
							// Unlike ImpVol and MIV, CPIV has no IVDisplayType branch and always
							// passes the stored value to the converter.
							tempGkdata.CPIVString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, tempGkdata.CPIV, frac_IV, 0);
							break;
						case "PreImpVol":
							tempGkdata.PreImpVol = (piv == long.MinValue) ? long.MinValue : (long)(piv * 10000000000);
							tempGkdata.PreImpVolString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, tempGkdata.PreImpVol, frac_IV, 0);
							// PreVolatility takes the same scaled value as PreImpVol. Only its
							// string differs, because it uses the Volatility conversion type.
							tempGkdata.PreVolatility = (piv == long.MinValue) ? long.MinValue : (long)(piv * 10000000000);
							tempGkdata.PreVolatilityString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.Volatility, tempGkdata.PreVolatility, frac_IV, 0);
							break;
						case "BIV":
							tempGkdata.BIV = (biv1 == long.MinValue) ? long.MinValue : (long)(biv1 * 10000000000);
							tempGkdata.BIVString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, tempGkdata.BIV, frac_IV, 0);
							break;
						case "SIV":
							tempGkdata.SIV = (siv1 == long.MinValue) ? long.MinValue : (long)(siv1 * 10000000000);
							tempGkdata.SIVString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, tempGkdata.SIV, frac_IV, 0);
							break;
						case "Delta":
							tempGkdata.Delta = (de == long.MinValue) ? long.MinValue : (long)(de * 10000000000);
							// Delta uses the Delta conversion type.
							tempGkdata.DeltaString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.Delta, tempGkdata.Delta, frac_Delta, 0);
							break;
						case "Gamma":
							tempGkdata.Gamma = (ga == long.MinValue) ? long.MinValue : (long)(ga * 10000000000);
							// Gamma, Vega, Theta and Rho all use the IV conversion type, each with
							// its own fraction count.
							tempGkdata.GammaString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, tempGkdata.Gamma, frac_Gamma, 0);
							break;
						case "Vega":
							tempGkdata.Vega = (ve == long.MinValue) ? long.MinValue : (long)(ve * 10000000000);
							tempGkdata.VegaString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, tempGkdata.Vega, frac_Vega, 0);
							break;
						case "Theta":
							tempGkdata.Theta = (th == long.MinValue) ? long.MinValue : (long)(th * 10000000000);
							tempGkdata.ThetaString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, tempGkdata.Theta, frac_Theta, 0);
							break;
						case "Rho":
							tempGkdata.Rho = (rh == long.MinValue) ? long.MinValue : (long)(rh * 10000000000);
							tempGkdata.RhoString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, tempGkdata.Rho, frac_Rho, 0);
							break;
						case "TheoVal":
							tempGkdata.TheoVal = (thp == long.MinValue) ? long.MinValue : (long)(thp * 10000000000);
							// The theoretical value goes in as the fourth argument, with a value
							// and a fraction count of 0, the same calling pattern as the margin
							// string.
							tempGkdata.TheoryString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.TheoryVal, 0, 0, tempGkdata.TheoVal);
							// Only a non-empty string is rounded again to the instrument's tick
							// precision. An empty string is left as the converter returned it.
							if (tempGkdata.TheoryString != "")
							{
								// The value -1 means the precision is unknown. It stays -1 if the
								// instrument lookup throws, and then the string is not
								// reformatted.
								int iDecimal = -1;
								try
								{
									TCoreAPI.Util.InstrumentInfo TCoreInstrumentInfo = TCoreAPI.Util.GetInstrumentInfo(tempGkdata.Symbol);
									double fSymbolTick = 0;

									// The number of decimal places is taken from the digits after
									// the point in the tick size, once parsed and printed again as
									// a double.
									if (double.TryParse(TCoreInstrumentInfo.TickSize, out fSymbolTick))
									{
										string Tick = fSymbolTick.ToString();
										if (Tick.IndexOf('.') > 0)
										{
											// For example, a tick of "0.05" prints as "0.05". The
											// point is at index 1 and the length is 4, so 4 − 1 −
											// 1 = 2 decimals. A tick such as "1" has no point and
											// gives 0 decimals.
											iDecimal = Tick.Length - Tick.IndexOf('.') - 1;
										}
										else
										{
											iDecimal = 0;
										}
									}
									else
									{
										// A tick size that is not a number falls back to two
										// decimals.
										iDecimal = 2;
									}
								}
								catch (Exception er)
								{
									// The error is only logged, and the converter's string is
									// kept.
									_logManager.Error(er.Message + Environment.NewLine + er.StackTrace);
								}

								if (iDecimal >= 0)
								{
									Decimal TempValue = default(Decimal);
                                    // If the string does not parse, TempValue stays 0, so the
                                    // result becomes zero at the chosen precision, such as "0.00".
                                    Decimal.TryParse(tempGkdata.TheoryString, out TempValue);
                                    // Midpoints round away from zero. For example, "12.345" with
                                    // two decimals gives 12.35, formatted as "12.35".
                                    tempGkdata.TheoryString = string.Format("{0:F" + iDecimal.ToString() + "}", Math.Round(TempValue, iDecimal, MidpointRounding.AwayFromZero));
								}
							}
							break;
						case "TDTime":
							tempGkdata.TDTime = (ttd == long.MinValue) ? long.MinValue : (long)(ttd * 10000000000);
							// Time to expiry is shown with the DayCounter conversion type and a
							// fixed four fractional digits.
							tempGkdata.TDTimeString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.DayCounter, tempGkdata.TDTime, 4, 0);
							break;
						case "TV":
							tempGkdata.TV = (tv == long.MinValue) ? long.MinValue : (long)(tv * 10000000000);
							// TV and ATV use the class's symbol-aware TCoreConvertToDisplay rather
							// than GreeksConvertToDisplay.
							tempGkdata.TVString = TCoreConvertToDisplay(tempGkdata.Symbol, tempGkdata.TV);
							break;
						case "ATV":
							tempGkdata.ATV = (annv == long.MinValue) ? long.MinValue : (long)(annv * 10000000000);
							tempGkdata.ATVString = TCoreConvertToDisplay(tempGkdata.Symbol, tempGkdata.ATV);
							break;
						case "YTV":
							tempGkdata.YTV = (ytv == long.MinValue) ? long.MinValue : (long)(ytv * 10000000000);
							// YTV and YATV call the API converter directly and set an empty string
							// when the stored value is long.MinValue.
							tempGkdata.YTVString = ((decimal)tempGkdata.YTV == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(tempGkdata.Symbol, tempGkdata.YTV);
							break;
						case "YATV":
							tempGkdata.YATV = (yannv == long.MinValue) ? long.MinValue : (long)(yannv * 10000000000);
							tempGkdata.YATVString = ((decimal)tempGkdata.YATV == long.MinValue) ? "" : TCoreAPI.Util.ConvertToDisplay(tempGkdata.Symbol, tempGkdata.YATV);
							break;
						case "Charm":
							tempGkdata.Charm = (ch == long.MinValue) ? long.MinValue : (long)(ch * 10000000000);
							tempGkdata.CharmString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, tempGkdata.Charm, frac_Greeks, 0);
							break;
						case "Vanna":
							tempGkdata.Vanna = (va == long.MinValue) ? long.MinValue : (long)(va * 10000000000);
							tempGkdata.VannaString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, tempGkdata.Vanna, frac_Greeks, 0);
							break;
						case "Vomma":
							tempGkdata.Vomma = (vo == long.MinValue) ? long.MinValue : (long)(vo * 10000000000);
							tempGkdata.VommaString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, tempGkdata.Vomma, frac_Greeks, 0);
							break;
						case "Speed":
							tempGkdata.Speed = (spe == long.MinValue) ? long.MinValue : (long)(spe * 10000000000);
							// Speed uses its own SpeedGreeks conversion type.
							tempGkdata.SpeedString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.SpeedGreeks, tempGkdata.Speed, frac_Greeks, 0);
							//取得Speed Greeks $ 值
							try
							{
								// The long.MinValue marker is passed through to DSpeed without
								// looking up instrument data.
								if (spe == long.MinValue)
								{
									tempGkdata.DSpeed = long.MinValue;
									tempGkdata.DSpeedString = ConvertToDollarGreeksString(tempGkdata.DSpeed);
								}
								else
								{
									// If the point value does not parse, this case leaves DSpeed
									// and its string unassigned. Any exception from the lookup is
									// swallowed, so the Speed fields set above are kept.
									decimal PointValue = 0;
									if (decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(tempGkdata.Symbol).PointValue, out PointValue))
									{
										// This uses the raw source value spe, not the scaled
										// field. It multiplies by the point value.
										tempGkdata.DSpeed = spe * PointValue;
										tempGkdata.DSpeedString = ConvertToDollarGreeksString(tempGkdata.DSpeed);
									}
								}
							}
							catch
							{
							}
							break;
						case "Zomma":
							tempGkdata.Zomma = (zo == long.MinValue) ? long.MinValue : (long)(zo * 10000000000);
							tempGkdata.ZommaString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, tempGkdata.Zomma, frac_Greeks, 0);
							break;
						case "VIX":
							// VIX is stored scaled but gets no display string here.
							tempGkdata.VIX = (vix == long.MinValue) ? long.MinValue : (long)(vix * 10000000000);
							break;
						case "FIV":
							tempGkdata.FIV = (fiv == long.MinValue) ? long.MinValue : (long)(fiv * 10000000000);
							// FIV and YFIV are displayed with the Volatility conversion type and
							// the IV fraction count.
							tempGkdata.FIVString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.Volatility, tempGkdata.FIV, frac_IV, 0);
							break;
						case "YFIV":
							tempGkdata.YFIV = (yfiv == long.MinValue) ? long.MinValue : (long)(yfiv * 10000000000);
							tempGkdata.YFIVString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.Volatility, tempGkdata.YFIV, frac_IV, 0);
							break;
						case "HV-w4":
							tempGkdata.HV_W4 = (hv4 == long.MinValue) ? long.MinValue : (long)(hv4 * 10000000000);
							// The historical volatilities use the IV conversion type. They do not
							// apply the IVDisplayType ×100 step used for ImpVol and MIV.
							tempGkdata.HV_W4String = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, tempGkdata.HV_W4, frac_IV, 0);
							break;
						case "HV-w8":
							tempGkdata.HV_W8 = (hv8 == long.MinValue) ? long.MinValue : (long)(hv8 * 10000000000);
							tempGkdata.HV_W8String = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, tempGkdata.HV_W8, frac_IV, 0);
							break;
						case "HV-w13":
							tempGkdata.HV_W13 = (hv13 == long.MinValue) ? long.MinValue : (long)(hv13 * 10000000000);
							tempGkdata.HV_W13String = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, tempGkdata.HV_W13, frac_IV, 0);
							break;
						case "HV-w26":
							tempGkdata.HV_W26 = (hv26 == long.MinValue) ? long.MinValue : (long)(hv26 * 10000000000);
							tempGkdata.HV_W26String = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, tempGkdata.HV_W26, frac_IV, 0);
							break;
						case "HV-w52":
							tempGkdata.HV_W52 = (hv52 == long.MinValue) ? long.MinValue : (long)(hv52 * 10000000000);
							tempGkdata.HV_W52String = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, tempGkdata.HV_W52, frac_IV, 0);
							break;
						case "CallOI":
							// Counts are copied as received, with no scaling or marker check.
							tempGkdata.CallOI = coi;
							break;
						case "YCallOI":
							tempGkdata.YCallOI = ycoi;
							break;
						case "CallVol":
							tempGkdata.CallVol = cv;
							break;
						case "YCallVol":
							tempGkdata.YCallVol = ycv;
							break;
						case "PutOI":
							tempGkdata.PutOI = poi;
							break;
						case "YPutOI":
							tempGkdata.YPutOI = ypoi;
							break;
						case "PutVol":
							tempGkdata.PutVol = pv;
							break;
						case "YPutVol":
							tempGkdata.YPutVol = ypv;
							break;
						case "LR":
							tempGkdata.LR = (lr == long.MinValue) ? long.MinValue : (long)(lr * 10000000000);
							// LR uses the IV conversion type, while RealLR below uses SpeedGreeks.
							tempGkdata.LRString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.IV, tempGkdata.LR, frac_IV, 0);
							break;
						case "RealLR":
							tempGkdata.RealLR = (rlr == long.MinValue) ? long.MinValue : (long)(rlr * 10000000000);
							tempGkdata.RealLRString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.SpeedGreeks, tempGkdata.RealLR, frac_IV, 0);
							break;
						case "OPR":
							tempGkdata.OPR = (opr == long.MinValue) ? long.MinValue : (long)(opr * 10000000000);
							// OPR, ROI and BER all use the Volatility conversion type with the IV
							// fraction count.
							tempGkdata.OPRString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.Volatility, tempGkdata.OPR, frac_IV, 0);
							break;
						case "ROI":
							tempGkdata.ROI = (roi == long.MinValue) ? long.MinValue : (long)(roi * 10000000000);
							tempGkdata.ROIString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.Volatility, tempGkdata.ROI, frac_IV, 0);
							break;
						case "BER":
							tempGkdata.BER = (ber == long.MinValue) ? long.MinValue : (long)(ber * 10000000000);
							tempGkdata.BERString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.Volatility, tempGkdata.BER, frac_IV, 0);
							break;
						case "CSkew":
							tempGkdata.CSkew = (callskew == long.MinValue) ? long.MinValue : (long)(callskew * 10000000000);
							// The skew strings come from the unscaled decimal with two decimals in
							// the current culture, for example 1.234 becomes "1.23". They do not
							// go through a display converter.
							tempGkdata.CSkewString = callskew.ToString("F2");
							break;
						case "PSkew":
							tempGkdata.PSkew = (putskew == long.MinValue) ? long.MinValue : (long)(putskew * 10000000000);
							tempGkdata.PSkewString = putskew.ToString("F2");
							break;
						case "Straddle":
							tempGkdata.Straddle = (straddle == long.MinValue) ? long.MinValue : (long)(straddle * 10000000000);
							// The straddle string uses TCoreConvertToDisplay2 with the symbol.
							tempGkdata.StraddleString = TCoreConvertToDisplay2(tempGkdata.Symbol, tempGkdata.Straddle);
							break;
						case "StraddleStrike":
							tempGkdata.StraddleStrike = (straddleStrike == long.MinValue) ? long.MinValue : (long)(straddleStrike * 10000000000);
							// The straddle strike is formatted like the theoretical value, with
							// the value in the fourth argument, but without the tick-size
							// rounding.
							tempGkdata.StraddleStrikeString = GreeksConvertToDisplay((int)RootToDisplay.ConvertType.TheoryVal, 0, 0, tempGkdata.StraddleStrike);
							break;
						case "Ask":
							// Ask and Bid are stored scaled but get no display strings here.
							tempGkdata.Ask = (sot == long.MinValue) ? long.MinValue : (long)(sot * 10000000000);
							break;
						case "Bid":
							tempGkdata.Bid = (bot == long.MinValue) ? long.MinValue : (long)(bot * 10000000000);
							break;
					}
				}
				// The object holds only the fields whose names appear in the list and have a case.
				return tempGkdata;
			}
			catch (Exception)
			{
			}
			// This is reached only after an exception, so callers receive null and must check for
			// it.
			return null;
		}
		#endregion

		#endregion
	}
}
