/*
 * Turns the fixed-point long values of a quote feed into display strings, with long.MinValue
 * treated as "no value" and shown as "-". A symbol is first cut down to a product key made of
 * everything before its fourth dot. That key indexes several shared caches: the decimal count
 * taken from the instrument's tick size, a divisor per product, and a per-product map from each
 * raw long to its finished string. Products whose numerator or denominator is above one are
 * formatted by TCoreAPI.Util.ConvertToDisplay2; all others are divided by 10^10 and printed with
 * the tick-size decimals. GetUserDefineQuote reads a quote record by field index and fills raw
 * values and display strings, using these converters for prices and a fixed frac_IV decimal count
 * for every other series.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using System.Collections.Generic;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Collections.Concurrent;

using GarviRex;
using I4Framework;
using Puzzle.Predefine.Domains.Services.Quote;

namespace TCoreQuoteService
{
    public partial class TCoreQuoteService : ISymbolInfoService, IQuoteService
    {
        /// <summary>
        /// Picks the converter by the tick_size argument. A value of -1 means "use the instrument's
        /// own tick size" and takes the product-keyed path. Any other value is treated as the tick
        /// size for the spread path, which keys its caches by the full symbol instead of the
        /// product key.
        /// </summary>
        private string ConvertToDisplay(string symbolkey, long lng, decimal tick_size)
        {
            if (tick_size == -1)
                return TCoreConvertToDisplay(symbolkey, lng);
            else
                return TCoreConvertToDisplay_Spread(symbolkey, lng, tick_size);
        }

        /// <summary>
        /// 從Symbol商品代號取出前四段(algo_object, Expiration_date等), 作為TC中商品物件之唯一代號
        /// </summary>
        /// <param name="symbol"></param>
        private string ConvertSymbolToProduct(string symbol)
        {
            // A null or empty symbol maps to the empty key instead of throwing.
            if (string.IsNullOrEmpty(symbol))
            {
                return "";
            }
            string retString = "";
            try
            {

                #region Parsing Symbol, 切換為 Algo_Object.Expire.CP.Strike

                // Copies characters up to, but not including, the fourth '.'; a symbol with fewer
                // than four dots comes back whole. For example "A.B.C.D.E.F" gives "A.B.C.D", and
                // "A.B.C" gives "A.B.C" unchanged.
                List<char> compareString = new List<char>();
                int period_count = 0;
                foreach (char _char in symbol)
                {
                    if (_char.Equals('.'))
                        period_count++;
                    // This check runs after the dot has been counted, so the fourth dot itself is
                    // never added and the loop stops on it.
                    if (period_count == 4)
                    {
                        break;
                    }
                    compareString.Add(_char);
                }
                retString = new string(compareString.ToArray());

                #endregion
            }
            catch (Exception)
            {
            }

            return retString;
        }

        /// <summary>
        /// 回傳tick_size 是小數點及以下位數是多少?
        /// </summary>
        private int GetTickSizeDigit(string symbolkey)
        {
            // The cache is keyed by product while the tick size is read for the full symbol, so
            // the first symbol seen for a product decides the digit count for every symbol sharing
            // that product key.
            string retString = ConvertSymbolToProduct(symbolkey);
            if (dict_digit.TryGetValue(retString, out int _val))
                return _val;
            int fourDigit = -1;
            var ins_info = TCoreAPI.Util.GetInstrumentInfo(symbolkey);
            // The decimal count comes from the tick-size text: "0.25" gives 2 and "5" gives 0. A
            // null or empty tick size leaves the value at -1.
            if ((ins_info.TickSize != null) && (ins_info.TickSize != ""))
            {
                if (ins_info.TickSize.Contains("."))
                    fourDigit = ins_info.TickSize.Split('.')[1].Length;
                else
                    fourDigit = 0;
            }
            if (fourDigit < 0)
            {
                //如果讀不到Symbol的Tick_size值，表示商品太舊被移除Symbol了，故預設4位小數
                fourDigit = 4;
            }
            // The fallback of 4 is cached too, so later calls for the same product never query the
            // instrument info again.
            dict_digit[retString] = fourDigit;
            return fourDigit;
        }

        /// <summary>
        /// 行情值除以10的10次方轉換, 有quotation時改用TCoreAPI轉換
        /// </summary>
        /// <param name="symbolkey"></param>
        /// <param name="lng"></param>
        public string TCoreConvertToDisplay(string symbolkey, long lng)
        {
            // Any exception from the lookups, the locks or the API is logged and turned into "-",
            // so callers always receive a string.
            try
            {
                if (string.IsNullOrEmpty(symbolkey))
                {
                    return "-";
                }
                // long.MinValue is the feed's empty marker; it is answered before any cache is
                // touched and is never stored.
                if (lng == long.MinValue)
                    return "-";

                // Results are cached in two levels: _dctConvertToDsp maps the product key to an
                // inner map from raw long to finished string. A hit returns here, before any lock
                // or API call.
                string new_symbolkey = ConvertSymbolToProduct(symbolkey);
                // This cache is a plain Dictionary; concurrent callers on the same product write
                // to it under the converter writer lock or a lock on the dictionary itself.
                Dictionary<long, string> _dctTemp = null;//當下轉換到的商品類型, 故為區域變數
                if (_dctConvertToDsp.ContainsKey(new_symbolkey))
                {
                    _dctTemp = _dctConvertToDsp[new_symbolkey];
                    if (_dctTemp.ContainsKey(lng))
                        return _dctTemp[lng];
                }
                else
                {
                    // A new product gets an empty inner map at once, so whichever branch runs
                    // below can store its string into _dctTemp.
                    _dctTemp = new Dictionary<long, string>();
                    _dctConvertToDsp[new_symbolkey] = _dctTemp;
                }
                string retString;
                // The digit count is resolved before the converter lock is taken; GetTickSizeDigit
                // does not use that lock itself.
                int digitInt = GetTickSizeDigit(symbolkey);
                #region Convert Into Display String:lng=>retString
                try
                {
                    // Fast path under the reader lock: if a divisor is already registered for the
                    // product, the value is divided and formatted with digitInt decimals. With
                    // divisor 10^10, lng 12345000000000 and 2 digits, the quotient is 1234.5 and
                    // "f2" gives "1234.50".
                    _coverterLock_.AcquireReaderLock(-1);
                    if (_convertDict_.ContainsKey(new_symbolkey))
                    {
                        retString = (Normalize((decimal)lng / _convertDict_[new_symbolkey])).ToString("f" + digitInt.ToString()); ;
                        lock (_dctTemp)
                            _dctTemp[lng] = retString;
                        return retString;
                    }
                }
                finally
                {
                    // The reader lock is released before the writer lock is requested, because the
                    // writer path below may add an entry to _convertDict_.
                    _coverterLock_.ReleaseReaderLock();
                }
                try
                {
                    _coverterLock_.AcquireWriterLock(-1);

                    bool isConvert = false;
                    // Checks whether the instrument is quoted as a fraction: a numerator or
                    // denominator that parses to more than one selects the API conversion. Text
                    // that fails to parse leaves tempValue at 0 and does not count.
                    if (TCoreAPI.Util.GetInstrumentInfo(symbolkey).Numerator != null)
                    {
                        decimal tempValue = 0;
                        decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(symbolkey).Numerator, out tempValue);
                        if (tempValue > 1)
                            isConvert = true;
                    }
                    if (TCoreAPI.Util.GetInstrumentInfo(symbolkey).Denominator != null)
                    {
                        decimal tempValue = 0;
                        decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(symbolkey).Denominator, out tempValue);
                        if (tempValue > 1)
                            isConvert = true;
                    }

                    // Fraction-quoted products never get an entry in _convertDict_. Each new raw
                    // value for them therefore takes the writer lock and calls the API, and only
                    // the finished string is cached.
                    if (isConvert)//有Quotation時, 使用TCoreAPI的ConvertToDisplay2來轉換成display的字串
                    {
                        retString = TCoreAPI.Util.ConvertToDisplay2(symbolkey, lng, true, 0);//spreaded symbol
                        _dctTemp[lng] = retString;
                        return retString;
                    }
                    else
                    {
                        // Decimal products register the fixed 10^10 divisor, so later values for
                        // the same product use the reader-lock fast path above. Dictionary.Add
                        // throws if the key is already present; that exception reaches the outer
                        // catch, which logs it and returns "-".
                        _convertDict_.Add(new_symbolkey, (decimal)10000000000);
                        retString = (Normalize((decimal)lng / (decimal)10000000000)).ToString("f" + digitInt.ToString()); ;
                        _dctTemp[lng] = retString;
                        return retString;
                    }
                }
                finally
                {
                    _coverterLock_.ReleaseWriterLock();
                }
                #endregion
            }
            catch (Exception e)
            {
                _logManager.Error(this, e);
                // The "-" returned here is not cached, so the same value is tried again on the
                // next call.
                return "-";
            }

        }

        /// <summary>
        /// 不考慮quotation, 行情值(long)一律除以10000000000, 不限制小數位數
        /// </summary>
        /// <param name="lng"></param>
        private string TCoreConvertToDisplayAllDigit(long lng)
        {
            // Uses the same empty marker as the other converters; "-" is returned without caching.
            if (lng == long.MinValue)
                return "-";
            // This cache is keyed by the raw value alone, not by symbol, because the result does
            // not depend on any instrument setting.
            if (dict_longToPriceAllDigit.TryGetValue(lng, out string retString))
            {
                return retString;
            }
            // No digit count is applied; the parameterless ToString prints the scale left by
            // Normalize. For example 15000000000 / 10^10 = 1.5 prints as "1.5".
            retString = (Normalize((decimal)lng / (decimal)10000000000)).ToString();
            dict_longToPriceAllDigit[lng] = retString;
            return retString;
        }

        /// <summary>
        /// TC.F.U_ 開頭的商品改以其Underlying.O的商品規格轉換
        /// </summary>
        /// <param name="lng"></param>
        public string TCoreConvertToDisplay2(string symbolkey, long lng)
        {
            // A null symbolkey throws at StartsWith; the catch below logs it and returns "-".
            try
            {
                // Only symbols with the "TC.F.U_" prefix are redirected; every other symbol goes
                // straight to TCoreConvertToDisplay.
                if (!symbolkey.StartsWith("TC.F.U_"))
                {
                    return TCoreConvertToDisplay(symbolkey, lng);
                }
                string symbol_new = "";
                // The underlying lookup is cached per full symbol, and an empty answer is cached
                // too. A symbol without an "Underlying.O" value is therefore queried once and
                // afterwards always formatted with its own settings.
                if(!dict_underlying_o.TryGetValue(symbolkey, out symbol_new))
                {
                    symbol_new = TCoreAPI.Util.GetSingleInstrumentInfo("Underlying.O", symbolkey);
                    dict_underlying_o[symbolkey] = symbol_new;
                }
                
                if (string.IsNullOrEmpty(symbol_new))
                {
                    return TCoreConvertToDisplay(symbolkey, lng);
                }
                // Formatting through the underlying symbol applies that symbol's product key,
                // tick-size digits and quotation style. The string is cached under the
                // underlying's product, not under this symbol.
                return TCoreConvertToDisplay(symbol_new, lng);
            }
            catch (Exception e)
            {
                _logManager.Error(this, e);
                return "-";
            }
        }

        /// <summary>
        /// 快取exchange字典(不因不同商品價格計算而變), 快取結果字串字典
        /// </summary>
        private string TCoreConvertToDisplay_Spread(string symbolkey, long lng, decimal spread_tick_size)
        {
            try
            {
                // Same guards as TCoreConvertToDisplay: a null or empty symbol or the empty marker
                // gives "-" with nothing cached.
                if (string.IsNullOrEmpty(symbolkey))
                {
                    return "-";
                }
                if (lng == long.MinValue)
                    return "-";
                Dictionary<long, string> _dctTemp = null;//當下轉換到的商品類型, 故為區域變數

                // This path keys _dctConvertToDsp and _convertDict_ by the full symbolkey rather
                // than by ConvertSymbolToProduct's key, but it uses the same two dictionaries as
                // TCoreConvertToDisplay.
                if (_dctConvertToDsp.ContainsKey(symbolkey))
                {
                    _dctTemp = _dctConvertToDsp[symbolkey];
                    if (_dctTemp.ContainsKey(lng))
                        return _dctTemp[lng];
                }
                else
                {
                    _dctTemp = new Dictionary<long, string>();
                    _dctConvertToDsp[symbolkey] = _dctTemp;
                }
                string retString;
                int digitInt = -1;
                // With -1 the digit count is read from the instrument's tick size in the same way
                // as GetTickSizeDigit, but without its cache.
                if (spread_tick_size == -1)
                {
                    var ins_info = TCoreAPI.Util.GetInstrumentInfo(symbolkey);
                    if ((ins_info.TickSize != null) && (ins_info.TickSize != ""))
                    {
                        if (ins_info.TickSize.Contains("."))
                            digitInt = ins_info.TickSize.Split('.')[1].Length;
                        else
                            digitInt = 0;
                    }
                }
                else
                {
                    // Otherwise the digits come from the decimal's own text, which keeps its
                    // scale: 0.05m gives "0.05" and 2 digits, 0.050m gives 3 digits, and 5m gives
                    // 0.
                    string stringInput = spread_tick_size.ToString();
                    if (stringInput.Contains("."))
                        digitInt = stringInput.Split('.')[1].Length;
                    else
                        digitInt = 0;
                }
                // Reached only when -1 was passed and the instrument has no tick size; unlike
                // GetTickSizeDigit, the fallback is not cached here.
                if (digitInt < 0)
                {
                    //如果讀不到Symbol的Tick_size值，表示商品太舊被移除Symbol了，故預設4位小數
                    digitInt = 4;
                }
                #region Convert Into Display String:lng=>retString
                try
                {
                    // Same reader-then-writer sequence as TCoreConvertToDisplay, except the
                    // divisor and the result map are looked up by the full symbol.
                    _coverterLock_.AcquireReaderLock(-1);
                    if (_convertDict_.ContainsKey(symbolkey))
                    {
                        retString = (Normalize((decimal)lng / (decimal)_convertDict_[symbolkey])).ToString("f" + digitInt.ToString()); ;
                        lock (_dctTemp)
                            _dctTemp[lng] = retString;
                        return retString;
                    }
                }
                finally
                {
                    _coverterLock_.ReleaseReaderLock();
                }
                try
                {
                    _coverterLock_.AcquireWriterLock(-1);

                    bool isConvert = false;
                    if (TCoreAPI.Util.GetInstrumentInfo(symbolkey).Numerator != null)
                    {
                        decimal tempValue = 0;
                        decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(symbolkey).Numerator, out tempValue);
                        if (tempValue > 1)
                            isConvert = true;
                    }
                    if (TCoreAPI.Util.GetInstrumentInfo(symbolkey).Denominator != null)
                    {
                        decimal tempValue = 0;
                        decimal.TryParse(TCoreAPI.Util.GetInstrumentInfo(symbolkey).Denominator, out tempValue);
                        if (tempValue > 1)
                            isConvert = true;
                    }

                    // As in the product-keyed path, fraction-quoted symbols cache only the string
                    // and never register a divisor.
                    if (isConvert)//有Quotation時, 使用TCoreAPI的ConvertToDisplay2來轉換成display的字串
                    {
                        retString = TCoreAPI.Util.ConvertToDisplay2(symbolkey, lng, true, 0);//spreaded symbol
                        _dctTemp[lng] = retString;
                        return retString;
                    }
                    else
                    {
                        // The 10^10 divisor is registered under the full symbol; a duplicate key
                        // throws here and ends in the outer catch as "-".
                        _convertDict_.Add(symbolkey, (decimal)10000000000);
                        retString = (Normalize((decimal)lng / (decimal)10000000000)).ToString("f" + digitInt.ToString()); ;
                        _dctTemp[lng] = retString;
                        return retString;
                    }
                }
                finally
                {
                    _coverterLock_.ReleaseWriterLock();
                }
                #endregion
            }
            catch (Exception e)
            {
                _logManager.Error(this, e);
                return "-";
            }

        }

        #region [Normalize: decimal cutter]
        /// <summary>
        /// 去除decimal尾0後, 把精度設為2的時候, 程式會當為精度28，而以下程式碼行為會把數值回到正常狀態
        /// </summary>
        private decimal Normalize(decimal value)
        {
            // Dividing by a one written with many trailing zeros leaves the numeric value
            // unchanged and affects only the decimal's stored scale. The "f"-formatted callers set
            // their own digit count, so the scale matters mainly for the plain ToString in
            // TCoreConvertToDisplayAllDigit.
            return value / 1.000000000000000000000000000000000m;
        }
        #endregion

        /// <summary>
        /// Builds the result from a quote record read by fixed index: strings at 1 and 2, date and
        /// time at 8 and 9, then seven blocks of ten longs covering 10 through 79. Each block
        /// stores its raw values first and then derives the strings from the stored fields, so the
        /// assignments within a block must keep that order.
        /// </summary>
        protected UserDefineData GetUserDefineQuote(UsedefQuote quote)
        {

            #region [Long -> Display]
            string strProduct = quote.GetStringFromIndex(1);
            string strSymbol = quote.GetStringFromIndex(2);

            UserDefineData result = new UserDefineData(strProduct, strSymbol);


            // Date and Time are kept as raw longs and get no display conversion.
            result.Date = quote.GetValueFromIndex(8);
            result.Time = quote.GetValueFromIndex(9);


            #endregion
            #region IV part.

            // First block, indices 10 to 19; the same scaling pattern repeats in every block
            // except the prices.
            result.RTHV1 = quote.GetValueFromIndex(10);
            result.RTHV2 = quote.GetValueFromIndex(11);
            result.RTHV3 = quote.GetValueFromIndex(12);
            result.RTHV4 = quote.GetValueFromIndex(13);
            result.RTHV5 = quote.GetValueFromIndex(14);
            result.RTHV6 = quote.GetValueFromIndex(15);
            result.RTHV7 = quote.GetValueFromIndex(16);
            result.RTHV8 = quote.GetValueFromIndex(17);
            result.RTHV9 = quote.GetValueFromIndex(18);
            result.RTHV10 = quote.GetValueFromIndex(19);
            // Each non-price value is divided by 10^10, rounded to frac_IV decimals with
            // Math.Round (which rounds midpoints to even), and padded with the F format. With
            // frac_IV 4, 2534500000 gives 0.25345, which rounds to 0.2534 and shows as "0.2534".
            // long.MinValue shows as "-".
            result.RTHV1String = result.RTHV1 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.RTHV1 / (decimal)10000000000, frac_IV));
            result.RTHV2String = result.RTHV2 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.RTHV2 / (decimal)10000000000, frac_IV));
            result.RTHV3String = result.RTHV3 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.RTHV3 / (decimal)10000000000, frac_IV));
            result.RTHV4String = result.RTHV4 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.RTHV4 / (decimal)10000000000, frac_IV));
            result.RTHV5String = result.RTHV5 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.RTHV5 / (decimal)10000000000, frac_IV));
            result.RTHV6String = result.RTHV6 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.RTHV6 / (decimal)10000000000, frac_IV));
            result.RTHV7String = result.RTHV7 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.RTHV7 / (decimal)10000000000, frac_IV));
            result.RTHV8String = result.RTHV8 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.RTHV8 / (decimal)10000000000, frac_IV));
            result.RTHV9String = result.RTHV9 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.RTHV9 / (decimal)10000000000, frac_IV));
            result.RTHV10String = result.RTHV10 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.RTHV10 / (decimal)10000000000, frac_IV));



            // Price block, indices 20 to 29.
            result.Price1 = quote.GetValueFromIndex(20);
            result.Price2 = quote.GetValueFromIndex(21);
            result.Price3 = quote.GetValueFromIndex(22);
            result.Price4 = quote.GetValueFromIndex(23);
            result.Price5 = quote.GetValueFromIndex(24);
            result.Price6 = quote.GetValueFromIndex(25);
            result.Price7 = quote.GetValueFromIndex(26);
            result.Price8 = quote.GetValueFromIndex(27);
            result.Price9 = quote.GetValueFromIndex(28);
            result.Price10 = quote.GetValueFromIndex(29);
            // Unlike the other blocks, prices go through TCoreConvertToDisplay with the Symbol
            // held by the new result. They therefore use the instrument's tick-size digits or
            // fraction quotation and fill the shared per-product cache, and a failure there yields
            // "-" for that one price only.
            result.Price1String = TCoreConvertToDisplay(result.Symbol, result.Price1);
            result.Price2String = TCoreConvertToDisplay(result.Symbol, result.Price2);
            result.Price3String = TCoreConvertToDisplay(result.Symbol, result.Price3);
            result.Price4String = TCoreConvertToDisplay(result.Symbol, result.Price4);
            result.Price5String = TCoreConvertToDisplay(result.Symbol, result.Price5);
            result.Price6String = TCoreConvertToDisplay(result.Symbol, result.Price6);
            result.Price7String = TCoreConvertToDisplay(result.Symbol, result.Price7);
            result.Price8String = TCoreConvertToDisplay(result.Symbol, result.Price8);
            result.Price9String = TCoreConvertToDisplay(result.Symbol, result.Price9);
            result.Price10String = TCoreConvertToDisplay(result.Symbol, result.Price10);

            // Indices 30 to 39, with the same 10^10 scaling and frac_IV rounding as the first
            // block.
            result.HV1 = quote.GetValueFromIndex(30);
            result.HV2 = quote.GetValueFromIndex(31);
            result.HV3 = quote.GetValueFromIndex(32);
            result.HV4 = quote.GetValueFromIndex(33);
            result.HV5 = quote.GetValueFromIndex(34);
            result.HV6 = quote.GetValueFromIndex(35);
            result.HV7 = quote.GetValueFromIndex(36);
            result.HV8 = quote.GetValueFromIndex(37);
            result.HV9 = quote.GetValueFromIndex(38);
            result.HV10 = quote.GetValueFromIndex(39);
            result.HV1String = result.HV1 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV1 / (decimal)10000000000, frac_IV));
            result.HV2String = result.HV2 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV2 / (decimal)10000000000, frac_IV));
            result.HV3String = result.HV3 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV3 / (decimal)10000000000, frac_IV));
            result.HV4String = result.HV4 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV4 / (decimal)10000000000, frac_IV));
            result.HV5String = result.HV5 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV5 / (decimal)10000000000, frac_IV));
            result.HV6String = result.HV6 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV6 / (decimal)10000000000, frac_IV));
            result.HV7String = result.HV7 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV7 / (decimal)10000000000, frac_IV));
            result.HV8String = result.HV8 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV8 / (decimal)10000000000, frac_IV));
            result.HV9String = result.HV9 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV9 / (decimal)10000000000, frac_IV));
            result.HV10String = result.HV10 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV10 / (decimal)10000000000, frac_IV));



            // Indices 40 to 49, same scaling and rounding.
            result.GVX1 = quote.GetValueFromIndex(40);
            result.GVX2 = quote.GetValueFromIndex(41);
            result.GVX3 = quote.GetValueFromIndex(42);
            result.GVX4 = quote.GetValueFromIndex(43);
            result.GVX5 = quote.GetValueFromIndex(44);
            result.GVX6 = quote.GetValueFromIndex(45);
            result.GVX7 = quote.GetValueFromIndex(46);
            result.GVX8 = quote.GetValueFromIndex(47);
            result.GVX9 = quote.GetValueFromIndex(48);
            result.GVX10 = quote.GetValueFromIndex(49);
            result.GVX1String = result.GVX1 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.GVX1 / (decimal)10000000000, frac_IV));
            result.GVX2String = result.GVX2 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.GVX2 / (decimal)10000000000, frac_IV));
            result.GVX3String = result.GVX3 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.GVX3 / (decimal)10000000000, frac_IV));
            result.GVX4String = result.GVX4 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.GVX4 / (decimal)10000000000, frac_IV));
            result.GVX5String = result.GVX5 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.GVX5 / (decimal)10000000000, frac_IV));
            result.GVX6String = result.GVX6 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.GVX6 / (decimal)10000000000, frac_IV));
            result.GVX7String = result.GVX7 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.GVX7 / (decimal)10000000000, frac_IV));
            result.GVX8String = result.GVX8 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.GVX8 / (decimal)10000000000, frac_IV));
            result.GVX9String = result.GVX9 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.GVX9 / (decimal)10000000000, frac_IV));
            result.GVX10String = result.GVX10 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.GVX10 / (decimal)10000000000, frac_IV));



            // Indices 50 to 59, same scaling and rounding.
            result.HV_YZ1 = quote.GetValueFromIndex(50);
            result.HV_YZ2 = quote.GetValueFromIndex(51);
            result.HV_YZ3 = quote.GetValueFromIndex(52);
            result.HV_YZ4 = quote.GetValueFromIndex(53);
            result.HV_YZ5 = quote.GetValueFromIndex(54);
            result.HV_YZ6 = quote.GetValueFromIndex(55);
            result.HV_YZ7 = quote.GetValueFromIndex(56);
            result.HV_YZ8 = quote.GetValueFromIndex(57);
            result.HV_YZ9 = quote.GetValueFromIndex(58);
            result.HV_YZ10 = quote.GetValueFromIndex(59);
            result.HV_YZ1String = result.HV_YZ1 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV_YZ1 / (decimal)10000000000, frac_IV));
            result.HV_YZ2String = result.HV_YZ2 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV_YZ2 / (decimal)10000000000, frac_IV));
            result.HV_YZ3String = result.HV_YZ3 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV_YZ3 / (decimal)10000000000, frac_IV));
            result.HV_YZ4String = result.HV_YZ4 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV_YZ4 / (decimal)10000000000, frac_IV));
            result.HV_YZ5String = result.HV_YZ5 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV_YZ5 / (decimal)10000000000, frac_IV));
            result.HV_YZ6String = result.HV_YZ6 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV_YZ6 / (decimal)10000000000, frac_IV));
            result.HV_YZ7String = result.HV_YZ7 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV_YZ7 / (decimal)10000000000, frac_IV));
            result.HV_YZ8String = result.HV_YZ8 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV_YZ8 / (decimal)10000000000, frac_IV));
            result.HV_YZ9String = result.HV_YZ9 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV_YZ9 / (decimal)10000000000, frac_IV));
            result.HV_YZ10String = result.HV_YZ10 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV_YZ10 / (decimal)10000000000, frac_IV));



            // Indices 60 to 69, same scaling and rounding.
            result.HV_EWMA1 = quote.GetValueFromIndex(60);
            result.HV_EWMA2 = quote.GetValueFromIndex(61);
            result.HV_EWMA3 = quote.GetValueFromIndex(62);
            result.HV_EWMA4 = quote.GetValueFromIndex(63);
            result.HV_EWMA5 = quote.GetValueFromIndex(64);
            result.HV_EWMA6 = quote.GetValueFromIndex(65);
            result.HV_EWMA7 = quote.GetValueFromIndex(66);
            result.HV_EWMA8 = quote.GetValueFromIndex(67);
            result.HV_EWMA9 = quote.GetValueFromIndex(68);
            result.HV_EWMA10 = quote.GetValueFromIndex(69);
            result.HV_EWMA1String = result.HV_EWMA1 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV_EWMA1 / (decimal)10000000000, frac_IV));
            result.HV_EWMA2String = result.HV_EWMA2 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV_EWMA2 / (decimal)10000000000, frac_IV));
            result.HV_EWMA3String = result.HV_EWMA3 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV_EWMA3 / (decimal)10000000000, frac_IV));
            result.HV_EWMA4String = result.HV_EWMA4 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV_EWMA4 / (decimal)10000000000, frac_IV));
            result.HV_EWMA5String = result.HV_EWMA5 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV_EWMA5 / (decimal)10000000000, frac_IV));
            result.HV_EWMA6String = result.HV_EWMA6 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV_EWMA6 / (decimal)10000000000, frac_IV));
            result.HV_EWMA7String = result.HV_EWMA7 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV_EWMA7 / (decimal)10000000000, frac_IV));
            result.HV_EWMA8String = result.HV_EWMA8 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV_EWMA8 / (decimal)10000000000, frac_IV));
            result.HV_EWMA9String = result.HV_EWMA9 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV_EWMA9 / (decimal)10000000000, frac_IV));
            result.HV_EWMA10String = result.HV_EWMA10 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.HV_EWMA10 / (decimal)10000000000, frac_IV));

            // Last block, indices 70 to 79; index 79 is the highest field read from the record.
            result.RTRV1 = quote.GetValueFromIndex(70);
            result.RTRV2 = quote.GetValueFromIndex(71);
            result.RTRV3 = quote.GetValueFromIndex(72);
            result.RTRV4 = quote.GetValueFromIndex(73);
            result.RTRV5 = quote.GetValueFromIndex(74);
            result.RTRV6 = quote.GetValueFromIndex(75);
            result.RTRV7 = quote.GetValueFromIndex(76);
            result.RTRV8 = quote.GetValueFromIndex(77);
            result.RTRV9 = quote.GetValueFromIndex(78);
            result.RTRV10 = quote.GetValueFromIndex(79);
            result.RTRV1String = result.RTRV1 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.RTRV1 / (decimal)10000000000, frac_IV));
            result.RTRV2String = result.RTRV2 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.RTRV2 / (decimal)10000000000, frac_IV));
            result.RTRV3String = result.RTRV3 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.RTRV3 / (decimal)10000000000, frac_IV));
            result.RTRV4String = result.RTRV4 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.RTRV4 / (decimal)10000000000, frac_IV));
            result.RTRV5String = result.RTRV5 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.RTRV5 / (decimal)10000000000, frac_IV));
            result.RTRV6String = result.RTRV6 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.RTRV6 / (decimal)10000000000, frac_IV));
            result.RTRV7String = result.RTRV7 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.RTRV7 / (decimal)10000000000, frac_IV));
            result.RTRV8String = result.RTRV8 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.RTRV8 / (decimal)10000000000, frac_IV));
            result.RTRV9String = result.RTRV9 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.RTRV9 / (decimal)10000000000, frac_IV));
            result.RTRV10String = result.RTRV10 == long.MinValue ? "-" : string.Format($"{{0:F{frac_IV}}}", Math.Round(result.RTRV10 / (decimal)10000000000, frac_IV));

            #endregion
            // The result carries both raw longs and strings, so consumers can compare by value and
            // display by string.
            return result;
        }
    }
}
