/*
 * Turns raw numeric quote values into display strings, and passes topic, lookup and subscription
 * requests through to the quote API. The formatting helpers divide incoming longs or decimals by
 * 10000000000 and round to the caller's fraction count. They also follow settings held in
 * _gobalSetting, and store the resulting strings in the shared _dctGreeksConvertToDsp dictionary,
 * keyed by the rounded value plus a suffix. IVConvertToDisplay handles two types itself and passes
 * the rest to GreeksConvertToDisplay. The short-unit modes depend on ShortDollarGreeks, which
 * QuoteAPI_OnSetTopic reloads from UserSetting.ini when the matching topic arrives. Subscription
 * and history requests go onto SubUnsubQueue, and the worker is resumed only while connected.
 */
using System;
using System.Collections.Concurrent;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Enum;
using I4Framework;
using static I4Framework.Define;
using GarviRex;

namespace TCoreQuoteService
{
    public partial class TCoreQuoteService : ISymbolInfoService, IQuoteService
    {
        /// <summary>
        /// 計算變動值
        /// </summary>
        /// <param name="dValue"></param>
        /// <param name="dYValue"></param>
        /// <param name="strChanged"></param>
        /// <param name="strChangedPercent"></param>
        /// <param name="frac"></param>
        private void CalculateChangedValue(decimal dValue, decimal dYValue, out string strChanged, out string strChangedPercent, int frac = -1)
        {
            // Any exception during formatting or division sets both outputs to "-", so the out
            // strings are always assigned when the method returns.
            try
            {
                // Signed difference: for example, dValue 98.5 against dYValue 100 gives -1.5.
                decimal dDiff = dValue - dYValue;
                // Stays empty for rises, so the percent text never carries a plus sign.
                string strPercentSign = "";

                //取得變動值顯示文字
                strChangedPercent = "-";

                // A falling value gets a down arrow followed by the absolute value of the
                // normalized difference, and the minus sign moves into strPercentSign for the
                // percent text.
                if (dValue < dYValue)
                {
                    strPercentSign = "-";

                    // A negative frac (the default -1) leaves the number in default formatting;
                    // otherwise a format string "F" plus frac is built, fixing that many decimals.
                    if (frac < 0)
                        strChanged = String.Format("▼{0}", Math.Abs(Normalize(dDiff)));
                    else
                        strChanged = String.Format("▼{0:F" + frac.ToString() + "}", Math.Abs(Normalize(dDiff)));
                }
                else
                {
                    // Equal values also take this branch, so an unchanged price shows an up arrow.
                    if (frac < 0)
                        strChanged = String.Format("▲{0}", (Normalize(dDiff)));
                    else
                        strChanged = String.Format("▲{0:F" + frac.ToString() + "}", Math.Abs(Normalize(dDiff)));
                }

                // A zero reference value leaves the percent as "-" instead of dividing by zero.
                if (dYValue != 0.0M)
                {
                    // Example: 98.5 against 100 gives -1.5 / 100 * 100 = -1.5, shown as "-1.50%".
                    // The sign comes from strPercentSign, because Math.Abs strips it from the
                    // number.
                    decimal dChangedPercent = dDiff / dYValue * 100;
                    strChangedPercent = String.Format("{0}{1:0.00}%", strPercentSign, Math.Abs(dChangedPercent));
                }
            }
            catch (Exception)
            {
                strChanged = "-";
                strChangedPercent = "-";
            }
        }

        /// <summary>
        /// 轉換金額字串
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public string ConvertAmountString(long val)
        {
            // long.MinValue is treated as an absent value and shown as an empty string.
            if (val == long.MinValue)
                return "";

            // Unlike the dollar-greek overloads, the amount is not divided by 10000000000 before
            // scaling.
            decimal original_val = val;

            // Short units apply only when ShortDollarGreeks, reloaded by QuoteAPI_OnSetTopic, is
            // exactly "1".
            if (ShortDollarGreeks == "1")
            {
                // Example: 250000000 divides to 2.5 and is shown as "2.5" plus a space and the
                // text from the DisplayUnitString.100000000 resource.
                if (Math.Abs(original_val) >= 100000000)
                {
                    return Math.Round(original_val / 100000000, 2).ToString() + " " + Func.GetResource("DisplayUnitString.100000000", "亿").ToString();
                }
                else if (Math.Abs(original_val) >= 100000)
                {
                    return Math.Round(original_val / 10000, 0).ToString() + " " + Func.GetResource("DisplayUnitString.10000", "万").ToString();
                }
            }

            // Below the thresholds, or with short units off, the full integer is printed with
            // group separators ("N0"), e.g. 99999 as "99,999" in a culture that groups with
            // commas.
            return original_val.ToString("N0");
        }

        /// <summary>
        /// 轉換美金值
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public string ConvertToDollarGreeksString(long val)
        {
            // long.MinValue marks a missing value and yields an empty string.
            if (val == long.MinValue)
                return "";

            decimal original_val;
            if (ShortDollarGreeks == "1")
            {
                // The raw long is divided by 10000000000 first, so the thresholds test the divided
                // value. For example, 1500000000000000 becomes 150000, which reaches 100000 and
                // shows as "15" plus the 10000-unit text.
                original_val = val / 10000000000M;

                if (Math.Abs(original_val) >= 100000000)
                {
                    var tempVal = Math.Round(original_val / 100000000, 2);
                    return tempVal.ToString() + " " + Func.GetResource("DisplayUnitString.100000000", "亿").ToString();
                }
                else if (Math.Abs(original_val) >= 100000)
                {
                    var tempVal = Math.Round(original_val / 10000, 0);
                    return tempVal.ToString() + " " + Func.GetResource("DisplayUnitString.10000", "万").ToString();
                }
                else
                {
                    // Smaller values follow the margin integer setting: whole numbers with "F0",
                    // otherwise two decimals with "F2". Neither adds group separators.
                    if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Show_In_Integer)
                        return original_val.ToString("F0");
                    else
                        return original_val.ToString("F2");
                }
            }
            else
            {
                // With short units off, the same division is done, but "N0" or "N2" adds group
                // separators and no unit suffix is appended.
                original_val = val / 10000000000M;

                if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Show_In_Integer)
                    return original_val.ToString("N0");
                else
                    return original_val.ToString("N2");
            }

        }

        /// <summary>
        /// 轉換美金值
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public string ConvertToDollarGreeksString(decimal val)
        {
            // A decimal equal to long.MinValue is still treated as absent, matching the long
            // overload.
            if (val == long.MinValue)
                return "";

            if (ShortDollarGreeks == "1")
            {
                // Unlike the long and string overloads, the decimal is used as given, with no
                // division by 10000000000 before the threshold tests.
                decimal original_val = val;

                if (Math.Abs(original_val) >= 100000000)
                {
                    return Math.Round(original_val / 100000000, 2).ToString() + " " + Func.GetResource("DisplayUnitString.100000000", "亿").ToString();
                }
                else if (Math.Abs(original_val) >= 100000)
                {
                    return Math.Round(original_val / 10000, 0).ToString() + " " + Func.GetResource("DisplayUnitString.10000", "万").ToString();
                }
                else
                {
                    if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Show_In_Integer)
                        return original_val.ToString("F0");
                    else
                        return original_val.ToString("F2");
                }
            }
            else
            {
                if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Show_In_Integer)
                    return val.ToString("N0");
                else
                    return val.ToString("N2");
            }
        }

        /// <summary>
        /// 轉換美金值
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        public string ConvertToDollarGreeksString(string val)
        {
            // Null or empty input gives an empty string.
            if (String.IsNullOrEmpty(val))
                return "";

            long temp_val = 0;
            // Text that is not a valid long, such as "12.5" or a number past the long range, falls
            // through to the final empty return.
            if (long.TryParse(val, out temp_val))
            {
                decimal original_val;
                // The parsed sentinel long.MinValue is treated as absent, as in the long overload.
                if (temp_val == long.MinValue)
                    return "";

                // From here the logic repeats the long overload: divide by 10000000000, then
                // choose unit scaling or plain formatting.
                if (ShortDollarGreeks == "1")
                {
                    original_val = temp_val / 10000000000M;

                    if (Math.Abs(original_val) >= 100000000)
                    {
                        var tempVal = Math.Round(original_val / 100000000, 2);
                        return tempVal.ToString() + " " + Func.GetResource("DisplayUnitString.100000000", "亿").ToString();
                    }
                    else if (Math.Abs(original_val) >= 100000)
                    {
                        var tempVal = Math.Round(original_val / 10000, 0);
                        return tempVal.ToString() + " " + Func.GetResource("DisplayUnitString.10000", "万").ToString();
                    }
                    else
                    {
                        if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Show_In_Integer)
                            return original_val.ToString("F0");
                        else
                            return original_val.ToString("F2");
                    }
                }
                else
                {
                    original_val = temp_val / 10000000000M;
                    if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Show_In_Integer)
                        return original_val.ToString("N0");
                    else
                        return original_val.ToString("N2");
                }
            }

            return "";
        }
        /// <summary>
        /// Maps an nType code to a scaling rule and returns a display string, storing it in
        /// _dctGreeksConvertToDsp. Types 1, 2, 3, 6 and 21 read lng, types 4, 5 and 7 read dec, and
        /// any other code returns "-". The dictionary is shared with IVConvertToDisplay and
        /// CPIVToCPSkew, so a key written on one path can be returned on another.
        /// </summary>
        public string GreeksConvertToDisplay(int nType, long lng, int frac, decimal dec = 0)
        {
            decimal dTempVal;
            dTempVal = 0;
            var strDisPlay = "-";

            // These types take their input from lng, where long.MinValue marks a missing value.
            if (nType == 1 || nType == 2 || nType == 3 || nType == 6 || nType == 21)
            {
                if (lng == long.MinValue)
                    return "-";

                // Type 1 divides by 10000000000, multiplies by 100 and rounds half away from zero
                // to frac places. For example, lng 12345000000 with frac 2 gives 1.2345 * 100 =
                // 123.45.
                if (nType == 1)
                {
                    //Theta
                    dTempVal = Math.Round(((Decimal)lng / 10000000000M) * 100, frac, MidpointRounding.AwayFromZero);

                    // The key is the rounded value plus frac, so lng values that round alike share
                    // one entry. frac is part of the key because the same value formats
                    // differently at another precision.
                    string tempDataKey = dTempVal.ToString() + "," + frac.ToString();
                    if (_dctGreeksConvertToDsp.ContainsKey(tempDataKey))
                    {
                        return (_dctGreeksConvertToDsp[tempDataKey]);
                    }
                    else
                    {
                        // "F" with frac pads trailing zeros, e.g. 123.4 at frac 2 shows as
                        // "123.40".
                        strDisPlay = string.Format("{0:F" + frac.ToString() + "}", dTempVal);
                        _dctGreeksConvertToDsp[tempDataKey] = strDisPlay;
                        return strDisPlay;
                    }

                }
                else if (nType == 2)
                {
                    //Vega
                    dTempVal = Math.Round(((Decimal)lng / 10000000000M) / 100, frac, MidpointRounding.AwayFromZero);

                    // For type 2 the value is divided by 10000000000 and then by 100, so lng
                    // 12345000000 with frac 4 gives 0.012345, which rounds to 0.0123.
                    string tempDataKey = dTempVal.ToString() + "," + frac.ToString();
                    if (_dctGreeksConvertToDsp.ContainsKey(tempDataKey))
                    {
                        return (_dctGreeksConvertToDsp[tempDataKey]);
                    }
                    else
                    {
                        strDisPlay = string.Format("{0:F" + frac.ToString() + "}", dTempVal);
                        _dctGreeksConvertToDsp[tempDataKey] = strDisPlay;
                        return strDisPlay;
                    }
                }
                else if (nType == 3)
                {
                    //IV
                    dTempVal = Math.Round(((Decimal)lng / 10000000000M), frac, MidpointRounding.AwayFromZero);

                    // Type 3 only divides by 10000000000 before rounding, e.g. lng 2500000000 at
                    // frac 2 gives 0.25, shown as "0.25".
                    string tempDataKey = dTempVal.ToString() + "," + frac.ToString();
                    if (_dctGreeksConvertToDsp.ContainsKey(tempDataKey))
                    {
                        return (_dctGreeksConvertToDsp[tempDataKey]);
                    }
                    else
                    {
                        strDisPlay = string.Format("{0:F" + frac.ToString() + "}", dTempVal);
                        _dctGreeksConvertToDsp[tempDataKey] = strDisPlay;
                        return strDisPlay;
                    }
                }
                else if (nType == 6)
                {
                    //Gamma
                    dTempVal = Math.Round(((Decimal)lng / 10000000000M), frac, MidpointRounding.AwayFromZero);

                    // Type 6 rounds to frac places but formats with four decimals, while the key
                    // still carries frac.
                    string tempDataKey = dTempVal.ToString() + "," + frac.ToString();
                    if (_dctGreeksConvertToDsp.ContainsKey(tempDataKey))
                    {
                        return (_dctGreeksConvertToDsp[tempDataKey]);
                    }
                    else
                    {
                        strDisPlay = string.Format("{0:F4}", dTempVal);
                        _dctGreeksConvertToDsp[tempDataKey] = strDisPlay;
                        return strDisPlay;
                    }
                }
                else if (nType == 21)
                {
                    // Type 21 picks its scaling from DeltaDisplayType. A value of 0 adds the extra
                    // division by 100; any other value keeps the plain divided value.
                    if (_gobalSetting.DeltaDisplayType == 0)
                    {
                        //Delta
                        dTempVal = Math.Round(((Decimal)lng / 10000000000M) / 100, frac, MidpointRounding.AwayFromZero);
                    }
                    else
                    {
                        //實值-Delta
                        dTempVal = Math.Round(((Decimal)lng / 10000000000M), frac, MidpointRounding.AwayFromZero);
                    }

                    string tempDataKey = dTempVal.ToString() + "," + frac.ToString();
                    if (_dctGreeksConvertToDsp.ContainsKey(tempDataKey))
                    {
                        return (_dctGreeksConvertToDsp[tempDataKey]);
                    }
                    else
                    {
                        strDisPlay = string.Format("{0:F" + frac.ToString() + "}", dTempVal);
                        _dctGreeksConvertToDsp[tempDataKey] = strDisPlay;
                        return strDisPlay;
                    }
                }
                else
                    return strDisPlay;
            }

            else if (nType == 4 || nType == 5)
            {
                // Types 4 and 5 read dec instead of lng. The long.MinValue sentinel is shown as
                // "0" for type 5 and as "-" for type 4.
                if (dec == long.MinValue)
                {
                    //美金值
                    if (nType == 5)
                        return "0";
                    else
                        return "-";
                }
                else
                {
                    //美金值
                    dTempVal = dec / 10000000000M;
                    // No rounding or frac is applied here. The key is the divided value with an
                    // empty suffix, and the display is its plain ToString; e.g. dec 25000000000
                    // gives "2.5".
                    if (_dctGreeksConvertToDsp.ContainsKey(dTempVal.ToString() + ","))
                    {
                        return (_dctGreeksConvertToDsp[dTempVal.ToString() + ","]);
                    }
                    else
                    {
                        strDisPlay = dTempVal.ToString();
                        _dctGreeksConvertToDsp[dTempVal.ToString() + ","] = strDisPlay;
                        return strDisPlay;
                    }
                }
            }
            else if (nType == 7)
            {
                // Type 7 shows a missing value as "0" rather than "-".
                if (dec == long.MinValue)
                {
                    //強平價
                    return "0";
                }
                else
                {
                    //強平價
                    dTempVal = dec / 10000000000M;
                    //強平價顯示判斷小數
                    string strTemp;
                    // The key includes the current margin integer setting, so after that setting
                    // changes, new entries are built instead of returning strings formatted under
                    // the old setting.
                    if (_dctGreeksConvertToDsp.TryGetValue(dTempVal + "," + _gobalSetting.MarginIsIntegerType, out strTemp))
                    {
                        return strTemp;
                    }
                    else
                    {
                        // Example: dec 12345600000000 divides to 1234.56, which shows as "1235" in
                        // integer mode and "1234.56" otherwise.
                        if (_gobalSetting.MarginIsIntegerType == MarginIsIntegerTypeEnum.Show_In_Integer)
                            strDisPlay = dTempVal.ToString("F0");
                        else
                            strDisPlay = dTempVal.ToString("F2");
                        _dctGreeksConvertToDsp[dTempVal + "," + _gobalSetting.MarginIsIntegerType] = strDisPlay;
                        return strDisPlay;
                    }
                }
            }
            // Unrecognised type codes end here.
            return "-";
        }
        /// <summary>
        /// Handles types 1 and 3 with scaling chosen by IVDisplayType, and hands every other type
        /// unchanged to GreeksConvertToDisplay.
        /// </summary>
        public string IVConvertToDisplay(int nType, long lng, int frac, decimal dec = 0)
        {
            if (nType == 1 || nType == 3)
            {
                if (lng == long.MinValue)
                    return "-";

                decimal dTempVal;
                dTempVal = 0;
                var strDisPlay = "-";

                if (nType == 1)
                {
                    // With IVDisplayType 0, type 1 multiplies the divided value by 100; with 1 it
                    // keeps the value as is. Any other setting leaves dTempVal at 0, which is then
                    // formatted and stored as zero.
                    if (_gobalSetting.IVDisplayType == 0)
                    {
                        dTempVal = Math.Round(((Decimal)lng / 10000000000M) * 100, frac, MidpointRounding.AwayFromZero);
                    }
                    else if (_gobalSetting.IVDisplayType == 1)
                    {
                        dTempVal = Math.Round(((Decimal)lng / 10000000000M), frac, MidpointRounding.AwayFromZero);
                    }
                    // Keys have the same form as in GreeksConvertToDisplay, so an entry stored
                    // there for the same rounded value and frac is reused here.
                    string tempDataKey = dTempVal.ToString() + "," + frac.ToString();
                    if (_dctGreeksConvertToDsp.ContainsKey(tempDataKey))
                    {
                        return (_dctGreeksConvertToDsp[tempDataKey]);
                    }
                    else
                    {
                        strDisPlay = string.Format("{0:F" + frac.ToString() + "}", dTempVal);
                        _dctGreeksConvertToDsp[tempDataKey] = strDisPlay;
                        return strDisPlay;
                    }
                }

                // Type 3 reverses type 1: IVDisplayType 0 keeps the divided value and 1 divides it
                // by 100. For example, lng 2500000000 at frac 4 shows "0.2500" or "0.0025".
                if (nType == 3)
                {
                    if (_gobalSetting.IVDisplayType == 0)
                    {
                        dTempVal = Math.Round(((Decimal)lng / 10000000000M), frac, MidpointRounding.AwayFromZero);
                    }
                    else if (_gobalSetting.IVDisplayType == 1)
                    {
                        dTempVal = Math.Round(((Decimal)lng / 10000000000M) / 100, frac, MidpointRounding.AwayFromZero);
                    }
                    string tempDataKey = dTempVal.ToString() + "," + frac.ToString();
                    if (_dctGreeksConvertToDsp.ContainsKey(tempDataKey))
                    {
                        return (_dctGreeksConvertToDsp[tempDataKey]);
                    }
                    else
                    {
                        strDisPlay = string.Format("{0:F" + frac.ToString() + "}", dTempVal);
                        _dctGreeksConvertToDsp[tempDataKey] = strDisPlay;
                        return strDisPlay;
                    }
                }
            }

            // Types 1 and 3 always return inside their branches, so only the other codes reach
            // this call.
            return GreeksConvertToDisplay(nType, lng, frac, dec);
        }
        /// <summary>
        /// CP/IV  -->Skew
        /// </summary>
        /// <param name="lCP"></param>
        /// <param name="lIV"></param>
        /// <param name="strSkewString"></param>
        /// <param name="lSkew"></param>
        private void CPIVToCPSkew(long lCP, long lIV, out string strSkewString, out long lSkew)
        {
            //Skew = CP/AddIV*100
            strSkewString = "-";
            // These defaults mean "no skew". The sentinel long.MinValue and "-" are kept when
            // either input is missing or lIV is zero.
            lSkew = long.MinValue;
            try
            {
                if (lCP != long.MinValue && lIV != long.MinValue && lIV != 0)
                {
                    // Example: lCP 30000000000 and lIV 25000000000 give 30000000000 / 25000000000
                    // * 100 = 120.
                    decimal _lSkew = (decimal)lCP / (decimal)lIV * 100;

                    // The ratio is multiplied by 10000000000 and truncated toward zero into a
                    // long, so 120 becomes 1200000000000. A result outside the long range throws
                    // before assignment, so lSkew keeps its default.
                    lSkew = (long)(_lSkew * 10000000000);
                    // The key uses the scaled long with an empty suffix, while the stored text is
                    // the unscaled ratio to two decimals, e.g. "120.00".
                    if (_dctGreeksConvertToDsp.ContainsKey(lSkew.ToString() + ","))
                    {
                        strSkewString = _dctGreeksConvertToDsp[lSkew.ToString() + ","];
                    }
                    else
                    {
                        strSkewString = _lSkew.ToString("F2");
                        _dctGreeksConvertToDsp[lSkew.ToString() + ","] = strSkewString;
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, and the out values keep whatever was
                // assigned before the failure.
                _logManager.Error(this, ex);
            }
        }

        #region QuoteAPI EVENT

        /// <summary>
        /// 商品搜尋結果
        /// </summary>
        protected void QuoteAPI_OnSymbolLookupUpdate()
        {
            // Only logs the callback with the service's short ID; no state is changed.
            this._logManager.Info(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnSymbolLookupUpdate", this._shortID));
        }

        /// <summary>
        /// 商品詳細資訊回補
        /// </summary>
        protected void QuoteAPI_OnInstrumentInfoUpdate()
        {
            // Logging only, like the symbol lookup callback.
            this._logManager.Info(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnInstrumentInfoUpdate", this._shortID));
        }

        /// <summary>
        /// 商品匯率資訊回補
        /// </summary>
        protected void QuoteAPI_OnProductCurrencyUpdate()
        {
            // Logging only; no rate data is stored here.
            this._logManager.Info(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnProductCurrencyUpdate", this._shortID));
        }

        #endregion

        #region ILormeLinService

        /// <summary>
        /// 發布主題
        /// </summary>
        /// <param name="Topic"></param>
        /// <param name="Param1"></param>
        /// <param name="Param2"></param>
        public void TopicPublish(string Topic, int Param1, string Param2)
        {
            // The API takes a ref object argument, so a local null is passed because this wrapper
            // has no object to send.
            object nullObj = null;
            _quoteApi.TopicPublish(Topic, Param1, Param2, ref nullObj);
        }

        /// <summary>
        /// 訂閱主題
        /// </summary>
        /// <param name="Topic"></param>
        public void TopicSub(string Topic)
        {
            // No connection or null check is made here; the call goes straight to _quoteApi.
            _quoteApi.TopicSub(Topic);
        }

        /// <summary>
        /// 退訂主題
        /// </summary>
        /// <param name="Topic"></param>
        public void TopicUnsub(string Topic)
        {
            // As with TopicSub, the call is passed through without a connection check.
            _quoteApi.TopicUnsub(Topic);
        }

        /// <summary>
        /// 主題事件
        /// </summary>
        /// <param name="strTopic"></param>
        /// <param name="lParam"></param>
        /// <param name="strParam"></param>
        /// <param name="pvParam"></param>
        protected void QuoteAPI_OnSetTopic(string strTopic, int lParam, String strParam, ref Object pvParam)
        {
            // Exceptions from setting reloads or from OnSetTopic handlers are logged with their
            // stack trace and not rethrown.
            try
            {
                // This topic only signals a change. The new ShortDollarGreeks value is read from
                // the Common section of UserSetting.ini with an empty default, and the display
                // helpers use it from their next call.
                if (strTopic == "App_ShortDollarGreeks")
                {
                    _logManager.Info(String.Format("[{0}] TCoreQuoteService QuoteAPI_OnTopic strTopic[{1}], lParam[{2}], strParam[{3}]]", _shortID, strTopic, lParam, strParam));
                    ShortDollarGreeks = TCoreAPI.Util.ReadString("Common", "ShortDollarGreeks", "", I4Framework.Prop.AppGlobalRootPath + "UserSetting.ini", "utf-8", 1024);
                }
                else if (strTopic == "App_UpdateGreeksSetting2")
                {
                    _logManager.Info(String.Format("[{0}] TCoreQuoteService QuoteAPI_OnTopic strTopic[{1}], lParam[{2}], strParam[{3}]]", _shortID, strTopic, lParam, strParam));
                    // Only the LeftDayType parameter triggers a reload. A missing or non-numeric
                    // entry leaves _gobalSetting.LeftDayType unchanged, because TryParse fails.
                    if (strParam == "LeftDayType")
                    {
                        int temNum;
                        if (int.TryParse(TCoreAPI.Util.ReadString("Common", "LeftDayType", null, I4Framework.Prop.AppGlobalRootPath + "UserSetting.ini", "utf-8", 1024), out temNum))
                            _gobalSetting.LeftDayType = temNum;
                    }
                }

                // Every topic, including the two handled above, is forwarded to subscribers after
                // the local settings are updated, so handlers already see the new values.
                if (OnSetTopic != null)
                {
                    OnSetTopic(strTopic, lParam, strParam, pvParam);
                }

                // This topic is also sent as a view command message carrying strParam and the
                // topic name.
                if (strTopic == "SpreadSetting_UpdateOrderSpread")
                {
                    I4Framework.Func.SendMessage(this, MessageType.ViewCommand, (object)strParam, (object)strTopic);
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 取得到期日
        /// </summary>
        /// <param name="Symbol"></param>
        /// <returns></returns>
        public string GetExpirationDate(string Symbol)
        {
            string strExpirationDate = "";
            try
            {
                // The not-connected check only logs; the API is still queried whenever _quoteApi
                // is set.
                if (_isConnected == false)
                {
                    _logManager.Info(String.Format("[{0}] TCoreQuoteService GetExpirationDate[{1}] fail, not conntected", _shortID, Symbol));
                }

                if (_quoteApi != null)
                {
                    strExpirationDate = _quoteApi.GetExpirationDate(Symbol);
                    _logManager.Info(String.Format("[{0}] TCoreQuoteService GetExpirationDate[{1}]={2}", _shortID, Symbol, strExpirationDate));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(String.Format("[{0}] TCoreQuoteService GetExpirationDate[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
            // Returns an empty string when _quoteApi is null or the call throws.
            return strExpirationDate;
        }


        /// <summary>
        /// 取得商品幣別
        /// </summary>
        /// <param name="Symbol"></param>
        /// <returns></returns>
        public string GetProductCurrency(string Symbol)
        {
            string strProductCurrency = "";
            try
            {
                // When disconnected, the API is not called and the empty default is returned.
                if (_isConnected == false)
                {
                    _logManager.Info(String.Format("[{0}] TCoreQuoteService GetProductCurrency[{1}] fail, not conntected", _shortID, Symbol));
                }
                else if (_quoteApi != null)
                {
                    strProductCurrency = _quoteApi.GetProductCurrency(Symbol);
                    _logManager.Info(String.Format("[{0}] TCoreQuoteService GetProductCurrency[{1}]", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(String.Format("[{0}] TCoreQuoteService GetProductCurrency[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
            return strProductCurrency;
        }

        /// <summary>
        /// 取得匯率
        /// </summary>
        /// <param name="Currency"></param>
        /// <returns></returns>
        public string GetCurrencyExchangeRate(string Currency)
        {
            string strCurrencyExchangeRate = "";
            try
            {
                // Same guard as GetProductCurrency: a disconnected service or null API returns an
                // empty string, and the rate comes back as unparsed text.
                if (_isConnected == false)
                {
                    _logManager.Info(String.Format("[{0}] TCoreQuoteService GetCurrencyExchangeRate[{1}] fail, not conntected", _shortID, Currency));
                }
                else if (_quoteApi != null)
                {
                    strCurrencyExchangeRate = _quoteApi.GetCurrencyExchangeRate(Currency);
                    _logManager.Info(String.Format("[{0}] TCoreQuoteService GetCurrencyExchangeRate[{1}]", _shortID, Currency));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(String.Format("[{0}] TCoreQuoteService GetCurrencyExchangeRate[{1}] Exception[{2}]", _shortID, Currency, ex.ToString()));
            }
            return strCurrencyExchangeRate;
        }

        /// <summary>
        /// 取得商品分類
        /// </summary>
        /// <param name="Classify"></param>
        /// <param name="Exchange"></param>
        /// <param name="Symbol"></param>
        /// <param name="Month"></param>
        /// <param name="CallPut"></param>
        /// <returns></returns>
        public string GetSymbolClassifications(string Classify, string Exchange, string Symbol, string Month, string CallPut)
        {
            string strSymbolClassifications = "";
            try
            {
                // As in GetExpirationDate, disconnection is only logged, and the API is queried
                // anyway when present.
                if (_isConnected == false)
                {
                    _logManager.Info(String.Format("[{0}] TCoreQuoteService GetSymbolClassifications[{1},{2},{3},{4},{5}] fail, not conntected", _shortID, Classify, Exchange, Symbol, Month, CallPut));
                }

                if (_quoteApi != null)
                {
                    strSymbolClassifications = _quoteApi.GetSymbolClassifications(Classify, Exchange, Symbol, Month, CallPut);
                    _logManager.Info(String.Format("[{0}] TCoreQuoteService GetSymbolClassifications[{1},{2},{3},{4},{5}]", _shortID, Classify, Exchange, Symbol, Month, CallPut));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(String.Format("[{0}] TCoreQuoteService GetSymbolClassifications[{1},{2},{3},{4},{5}] Exception[{6}]", _shortID, Classify, Exchange, Symbol, Month, CallPut, ex.ToString()));
            }
            return strSymbolClassifications;
        }


        /// <summary>
        /// 硬塞功能
        /// </summary>
        public void DoSomething(int FuncType, int Param1, string Param2, object Param3)
        {
            try
            {
                // When disconnected, the call is skipped and only a log line is written.
                if (_isConnected == false)
                {
                    _logManager.Info(String.Format("[{0}] TCoreQuoteService DoSomething[{1} {2} {3}] fail, not conntected", _shortID, FuncType, Param1, Param2));
                }
                else if (_quoteApi != null)
                {
                    // Param3 is passed by ref, but because it is this method's own parameter, any
                    // value the API assigns is not passed back to the caller.
                    _quoteApi.DoSomething(FuncType, Param1, Param2, ref Param3);
                    _logManager.Info(String.Format("[{0}] TCoreQuoteService DoSomething[{1} {2} {3}]", _shortID, FuncType, Param1, Param2));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(String.Format("[{0}] TCoreQuoteService DoSomething[{1} {2} {3}] Exception[{4}]", _shortID, FuncType, Param1, Param2, ex.ToString()));
            }
        }

        /// <summary>
        /// 取得obj toke
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string GetGeneralService(string key)
        {
            string otoken = "";
            try
            {
                // No null check is made, so a null _quoteApi throws; the catch logs it and the
                // empty result is returned.
                otoken = _quoteApi.GetGeneralService(key);
            }
            catch (Exception ex) 
            {
                _logManager.Error(String.Format("[{0}] TCoreQuoteService GetGeneralService[{1}] Exception[{2}]", _shortID, key, ex.ToString()));
            }

            return otoken;
        }

        /// <summary>
        /// 自訂義商品
        /// </summary>
        /// <param name="Symbol"></param>
        public void SubUserDefine(string Symbol, string ExtParam)
        {
            try
            {
                if (_quoteApi != null)
                {
                    // The request is not sent here. A QueueObject marked as a symbol-info
                    // subscription is placed on SubUnsubQueue instead.
                    QueueObject tempObj = new QueueObject();
                    tempObj.DataType = (int)DataTypeEnum.SubSymbolInfo;
                    tempObj.SubUnsubType = (int)SubUnsubTypeEnum.Sub;
                    tempObj.Symbol = Symbol;
                    tempObj.ExtParam = ExtParam;

                    SubUnsubQueue.Enqueue(tempObj);
                    // The worker is resumed only while connected; when disconnected, the item is
                    // left on the queue without resuming the worker.
                    if (_isConnected)
                    {
                        worker.Resume();
                    }

                    _logManager.Info(String.Format("[{0}] TCoreQuoteService SubUserDefine[{1} {2}]", _shortID, Symbol, ExtParam));
                }
                else
                {
                    _logManager.Info(String.Format("[{0}] TCoreQuoteService SubUserDefine[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(String.Format("[{0}] TCoreQuoteService SubUserDefine[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// 退訂自訂義商品
        /// </summary>
        /// <param name="Symbol"></param>
        public void UnSubUserDefine(string Symbol, string ExtParam)
        {
            try
            {
                if (_quoteApi != null)
                {
                    // Same as SubUserDefine, but marked Unsub; ExtParam is carried on the queued
                    // item even though only the symbol is logged.
                    QueueObject tempObj = new QueueObject();
                    tempObj.DataType = (int)DataTypeEnum.SubSymbolInfo;
                    tempObj.SubUnsubType = (int)SubUnsubTypeEnum.Unsub;
                    tempObj.Symbol = Symbol;
                    tempObj.ExtParam = ExtParam;

                    SubUnsubQueue.Enqueue(tempObj);
                    if (_isConnected)
                    {
                        worker.Resume();
                    }

                    _logManager.Info(String.Format("[{0}] TCoreQuoteService UnSubUserDefine[{1}]", _shortID, Symbol));
                }
                else
                {
                    _logManager.Info(String.Format("[{0}] TCoreQuoteService UnSubUserDefine[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(String.Format("[{0}] TCoreQuoteService UnSubUserDefine[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }

        /// <summary>
        /// 訂閱歷史量
        /// </summary>
        /// <param name="Symbol"></param>
        public void SubHistoryTick(string Symbol, int StartTime, int EndTime, string strGreeksType = "")
        {
            try
            {
                if (_quoteApi != null)
                {
                    // History requests share SubUnsubQueue with subscriptions and carry the time
                    // range and greeks type; strGreeksType defaults to an empty string.
                    QueueObject tempObj = new QueueObject();
                    tempObj.DataType = (int)DataTypeEnum.RequestHistoryTick;
                    tempObj.SubUnsubType = (int)SubUnsubTypeEnum.Sub;
                    tempObj.Symbol = Symbol;
                    tempObj.StartTime = StartTime;
                    tempObj.EndTime = EndTime;
                    tempObj.GreeksType = strGreeksType;

                    SubUnsubQueue.Enqueue(tempObj);
                    if (_isConnected)
                    {
                        // As with the subscription calls, the worker is resumed only while
                        // connected.
                        worker.Resume();
                    }

                    // The log lines for this request use the tag SubVolT rather than the method
                    // name.
                    _logManager.Info(String.Format("[{0}] TCoreQuoteService SubVolT[{1}]", _shortID, Symbol));
                }
                else
                {
                    _logManager.Info(String.Format("[{0}] TCoreQuoteService SubVolT[{1}] fail, QuoteAPI is null", _shortID, Symbol));
                }
            }
            catch (Exception ex)
            {
                _logManager.Error(String.Format("[{0}] TCoreQuoteService SubVolT[{1}] Exception[{2}]", _shortID, Symbol, ex.ToString()));
            }
        }
        #endregion
    }
}
