/*
 * Keeps the service's symbol catalogue: it builds SymbolInfoBase objects from TCore symbol codes,
 * links them to shared ExchangeInfo and ClassTypeInfo objects, and answers lookups from the maps
 * this builds. CreateSymbolInfoBase is the loading path. It calls MakeSymbolInfo to parse a code,
 * fills allSymbolMap, symbolClassInfoMap, dict_symbolKey_symbol, the hot-product dictionaries and
 * hotMonthHashSet, and updates the exchange and class objects it is given. Public getters read
 * those maps under readerWriterLockSlim through UseReadLock. SymbolLookup also stores the symbols
 * it builds, briefly taking the write lock. Instrument details such as point value, tick size,
 * underlying and adjustment code come from TCoreAPI.Util, and adjustment codes are cached per
 * four-part product key.
 */
namespace TCoreQuoteService
{
    using CommonServiceLocator;
    using Puzzle.Interfaces.Infrastructure;
    using Puzzle.Predefine.Domains;
    using Puzzle.Predefine.Domains.Services.Quote;
    using Puzzle.Predefine.Interfaces;
    using Puzzle.Predefine.Interfaces.Services.Quote;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using TCoreAPI;
    
    public partial class TCoreQuoteService : ISymbolInfoService, IQuoteService
    {
        /// <summary>
        /// Builds the key for exchangeCodeClassInfosMap by joining the parts with '#', so exchange
        /// "A", class "B" and type "C" give "A#B#C". The three-argument GetClassTypeInfo uses this
        /// form.
        /// </summary>
        private string GetClassTypeInfoKey(string exchangeCode, string classTypeInfoCode, string symbolType)
        {
            return exchangeCode + "#" + classTypeInfoCode + "#" + symbolType;
        }

        /// <summary>
        /// Same key with the classify name first, so "K", "A", "B", "C" give "K#A#B#C". It never
        /// matches a key of the three-part form.
        /// </summary>
        private string GetClassTypeInfoKey(string clissifyName, string exchangeCode, string classTypeInfoCode, string symbolType)
        {
            return clissifyName + "#" + exchangeCode + "#" + classTypeInfoCode + "#" + symbolType;
        }

        /// <summary>
        /// Both flags are sticky. Once IsVirtual or IsIndex is true, later strings cannot clear it,
        /// and VirtualString keeps the first keyword that made the class virtual. Calling this with
        /// several strings therefore marks the class if any one of them is a keyword.
        /// </summary>
        private void CheckVirtualAndIndex(ClassTypeInfo classInfo, string checkString)
        {
            if (!classInfo.IsVirtual)
            {
                classInfo.IsVirtual = virtualKeywords.Contains(checkString);

                if (classInfo.IsVirtual)
                {
                    classInfo.VirtualString = checkString;
                }
            }

            if (!classInfo.IsIndex)
            {
                classInfo.IsIndex = indexKeywords.Contains(checkString);
            }
        }

        /// <summary>
        /// Registers one symbol code under a class and an exchange. It creates the SymbolInfoBase
        /// at most once per code in allSymbolMap, then always updates the class's type, months,
        /// strikes, trading time and symbol sets from it. Codes that match neither symbolCodeRegex
        /// nor the "TC.F2." prefix only go through the hot-product bookkeeping above that test.
        /// </summary>
        private void CreateSymbolInfoBase(string code, string month, string name, ExchangeInfo exchangeInfo, ClassTypeInfo classInfo)
        {
            string symbolName = name;
            // The short name is read before any branching, so codes that are later skipped still
            // cost this call.
            string shortName = TCoreAPI.Util.GetProductShowName3(code);
            if (code.StartsWith("TC.F"))
            {
                string[] codes = code.Split('.');
                // For a futures code split on '.' into parts P0..P4, a HOT or HOT2 class records
                // P4 under the key "P2.P3", which is the product. Other classes of the same
                // product read that value back below. A class only picks up HOT or HOT2 if that
                // product's hot entry was registered before it.
                if (classInfo.Code == "HOT")
                {
                    if (codes.Length > 4) 
                        dict_fut_product_hot[codes[2] + "." + codes[3]] = codes[4];
                }
                else if (classInfo.Code == "HOT2")
                {
                    if (codes.Length > 4) 
                        dict_fut_product_hot2[codes[2] + "." + codes[3]] = codes[4];
                }
                else
                {
                    if (codes.Length > 3)
                    {
                        string hot;
                        // Only an empty HOT or HOT2 is filled, so the first value found for a
                        // class stays even if the dictionaries change later.
                        if (string.IsNullOrEmpty(classInfo.HOT) && dict_fut_product_hot.TryGetValue(codes[2] + "." + codes[3], out hot))
                            classInfo.HOT = hot;
                        string hot2;
                        if (string.IsNullOrEmpty(classInfo.HOT2) && dict_fut_product_hot2.TryGetValue(codes[2] + "." + codes[3], out hot2))
                            classInfo.HOT2 = hot2;
                    }
                }
            }
            if (symbolCodeRegex.IsMatch(code) || code.StartsWith("TC.F2."))
            {
                string[] arr = code.Split('.');
                // The four-part prefix "P0.P1.P2.P3" maps back to this class.
                // GetClassTypeInfoBySymbol builds the same key, and a later code with the same
                // prefix replaces the entry.
                if (arr.Length >= 4)
                {
                    string symbolKey = string.Format("{0}.{1}.{2}.{3}", arr[0], arr[1], arr[2], arr[3]);
                    symbolClassInfoMap[symbolKey] = classInfo;
                }
                // Option codes are grouped by "P0.P1.P2.subType.P4", where subType is P3 with any
                // adjustment suffix from GetADJ removed. Adjusted and unadjusted series of one
                // expiry therefore share a list, which GetSymbolListBySymbolKey returns.
                // Duplicates within a list are skipped.
                if (code.StartsWith("TC.O") && arr.Length >= 5)
                {
                    string adj = GetADJ(code);
                    string subType = arr[3];
                    if (!string.IsNullOrEmpty(adj) && arr[3].EndsWith(adj))
                    {
                        subType = subType.Substring(0, subType.Length - adj.Length);
                    }

                    string symbolKey = string.Format("{0}.{1}.{2}.{3}.{4}", arr[0], arr[1], arr[2], subType, arr[4]);
                    if (!dict_symbolKey_symbol.ContainsKey(symbolKey))
                    {
                        dict_symbolKey_symbol[symbolKey] = new List<string>();
                    }
                    if (!dict_symbolKey_symbol[symbolKey].Contains(code))
                    {
                        dict_symbolKey_symbol[symbolKey].Add(code);
                    }
                }


                SymbolInfoBase symbolInfo = null;
                // An already known code reuses its object. The whole block below, which creates
                // the object, handles virtual symbols, sets the class code and settles the
                // exchange, runs only the first time a code is seen.
                if (allSymbolMap.ContainsKey(code))
                {
                    symbolInfo = allSymbolMap[code];
                }
                else
                {
                    string exchangeCode, classTypeInfoCode;
                    // MakeSymbolInfo also returns the exchange and class codes parsed from the
                    // symbol itself. The code below uses them in place of those of the passed
                    // exchange and class objects.
                    allSymbolMap.Add(code, this.MakeSymbolInfo(code, month, out exchangeCode, out classTypeInfoCode));

                    symbolInfo = allSymbolMap[code];
                    symbolInfo.Name = name;
                    // For a virtual class, a settlement symbol gets a virtual twin built from the
                    // class's VirtualString. The twin is stored under its own Symbol, and from
                    // here on symbolInfo refers to the twin. The plain object stays in
                    // allSymbolMap under the original code.
                    if (classInfo.IsVirtual)
                    {
                        var settlementSymbolInfo = symbolInfo as SettlementSymbolInfo;
                        if (settlementSymbolInfo != null)
                        {
                            symbolInfo = settlementSymbolInfo.CreateVirtualSettlementSymbolInfo(classInfo.VirtualString);
                            allSymbolMap.Add(symbolInfo.Symbol, symbolInfo);
                        }
                    }

                    var virtualSettlementSymbolInfo = symbolInfo as VirtualSettlementSymbolInfo;
                    if (virtualSettlementSymbolInfo != null)
                    {
                        // When the virtual keyword contains "HOT", the underlying real symbol is
                        // recorded so IsHot can report it. The Contains check keeps the set free
                        // of repeats.
                        if (classInfo.VirtualString.Contains("HOT") && !hotMonthHashSet.Contains(virtualSettlementSymbolInfo.SymbolInfo.Symbol))
                        {
                            hotMonthHashSet.Add(virtualSettlementSymbolInfo.SymbolInfo.Symbol);
                        }
                    }
                    // Only ordinary classes take their code from the parsed symbol. Index and
                    // virtual classes keep the code they were created with.
                    if (!classInfo.IsIndex && !classInfo.IsVirtual)
                    {
                        classInfo.Code = classTypeInfoCode;
                    }
                    // Spread exchanges, and stock symbols listed under the other Shanghai/Shenzhen
                    // exchange, get a copy of the exchange object carrying the symbol's own
                    // exchange code. The shared exchangeInfo keeps its code for the other symbols
                    // attached to it. The copy copies the class dictionary and hash set entry by
                    // entry, but their items are the same objects.
                    if (exchangeInfo.Code.Contains("_SPREAD") || (exchangeInfo.ClissifyName == Stock_Symbol_Source &&
                        ((exchangeInfo.Code == "SSE" && exchangeCode == "SZSE") 
                        || (exchangeInfo.Code == "SZSE" && exchangeCode == "SSE"))))
                    {
                        var spreadExchangeInfo = new ExchangeInfo();
                        spreadExchangeInfo.Code = exchangeInfo.Code;
                        spreadExchangeInfo.ClissifyName = exchangeInfo.ClissifyName;
                        spreadExchangeInfo.Name = exchangeInfo.Name;
                        spreadExchangeInfo.SymbolType = exchangeInfo.SymbolType;
                        spreadExchangeInfo.OriCode = exchangeInfo.OriCode;
                        foreach (var item in exchangeInfo.ClassTypeDictionary.Keys)
                        {
                            spreadExchangeInfo.ClassTypeDictionary[item] = exchangeInfo.ClassTypeDictionary[item];
                        }
                        foreach (var item in exchangeInfo.ClassTypeInfoHashSet)
                        {
                            spreadExchangeInfo.ClassTypeInfoHashSet.Add(item);
                        }
                        spreadExchangeInfo.Code = exchangeCode;

                        if (symbolInfo.ExchangeInfo == null)
                        {
                            symbolInfo.ExchangeInfo = spreadExchangeInfo;
                        }
                    }
                    else
                    {
                        // For every other exchange, the shared exchange object's Code is
                        // overwritten with the code parsed from this symbol.
                        exchangeInfo.Code = exchangeCode;
                    }
                }
                // Class and exchange take the type of the most recently registered symbol, so
                // mixed types under one object end with the last one seen.
                classInfo.SymbolType = symbolInfo.SymbolType;
                exchangeInfo.SymbolType = symbolInfo.SymbolType;

                // The trading time is fetched once per class, from the first symbol that has a
                // Symbol, and reused for all later symbols of that class.
                if (string.IsNullOrEmpty(classInfo.TradableTime) && !string.IsNullOrEmpty(symbolInfo.Symbol))
                {
                    classInfo.TradableTime = TCoreAPI.Util.GetSingleInstrumentInfo("3", symbolInfo.Symbol);
                }

                if (symbolInfo.ExchangeInfo == null)
                {
                    symbolInfo.ExchangeInfo = exchangeInfo;
                }                
                // A symbol keeps the first class it was attached to, except when that class's code
                // starts with "HOT". A symbol first reached through a hot class is then re-pointed
                // at the next class that registers it.
                if (symbolInfo.ClassTypeInfo == null || symbolInfo.ClassTypeInfo.Code.StartsWith("HOT"))
                {
                    symbolInfo.ClassTypeInfo = classInfo;

                }
                classInfo.SymbolInfoHashSet.Add(symbolInfo);
                classInfo.SymbolInfoDictionary[code] = symbolInfo;

                var settlementSymbol = symbolInfo as SettlementSymbolInfo;
                if (settlementSymbol != null)
                {
                    // Weekly futures carry a week tag in their name, and the month label is
                    // rebuilt from the name's last eight characters. For example, a tail
                    // "1234W1ab" loses "W1" and becomes "1234ab" + "W1" = "1234abW1". Names of
                    // eight characters or fewer, and names without a W1 to W5 tag, keep the parsed
                    // Month. Tags are checked from W1 upwards, so only the first one found is
                    // used.
                    string month2 = settlementSymbol.Month;
                    if (code.StartsWith("TC.F"))
                    {
                        if (name.Contains("W1") || name.Contains("W2") || name.Contains("W3") || name.Contains("W4") || name.Contains("W5"))
                        {
                            if (name.Length > 8)
                            {
                                string nameDate = name.Substring(name.Length - 8, 8);
                                if (name.Contains("W1"))
                                {
                                    nameDate = nameDate.Replace("W1", "");
                                    month2 = nameDate + "W1";
                                }
                                else if (name.Contains("W2"))
                                {
                                    nameDate = nameDate.Replace("W2", "");
                                    month2 = nameDate + "W2";
                                }
                                else if (name.Contains("W3"))
                                {
                                    nameDate = nameDate.Replace("W3", "");
                                    month2 = nameDate + "W3";
                                }
                                else if (name.Contains("W4"))
                                {
                                    nameDate = nameDate.Replace("W4", "");
                                    month2 = nameDate + "W4";
                                }
                                else if (name.Contains("W5"))
                                {
                                    nameDate = nameDate.Replace("W5", "");
                                    month2 = nameDate + "W5";
                                }
                            }
                        }
                    }
                    // MonthList and StrikeList (below) hold each value once, in the order symbols
                    // were registered.
                    if (!string.IsNullOrEmpty(month2) && !classInfo.MonthList.Contains(month2))
                        classInfo.MonthList.Add(month2);
                }
                var futureSymbolInfo = symbolInfo as FutureSymbolInfo;
                if (futureSymbolInfo != null && classInfo.IsIndex)
                {
                    futureSymbolInfo.IsIndex = true;
                }

                var optionalSymbolInfo = symbolInfo as OptionSymbolInfo;
                if (optionalSymbolInfo != null && !classInfo.StrikeList.Contains(optionalSymbolInfo.Strike))
                {
                    classInfo.StrikeList.Add(optionalSymbolInfo.Strike);
                }
                symbolInfo.SymbolName = symbolName;
                symbolInfo.ShortName = shortName;

                // TradeSymbol is looked up for every registered code. The non-cached paths in
                // GetSymbolInfo and SymbolLookup look it up only for SSE and SZSE symbols.
                string tradeSymbol = TCoreAPI.Util.GetSingleInstrumentInfo("Instrument", code);
                symbolInfo.TradeSymbol = tradeSymbol;
            }
        }

        /// <summary>
        /// Returns a copy of the option codes grouped under a five-part key built in
        /// CreateSymbolInfoBase, so callers can change the list freely. An unknown key gives an
        /// empty list, never null. This uses its own lock on the dictionary, not
        /// readerWriterLockSlim.
        /// </summary>
        public List<string> GetSymbolListBySymbolKey(string symbolKey)
        {
            lock (dict_symbolKey_symbol)
            {
                if (dict_symbolKey_symbol.ContainsKey(symbolKey))
                {
                    return dict_symbolKey_symbol[symbolKey].ToList();
                }
                return new List<string>();
            }
        }

        /// <summary>
        /// A response without the row separator is treated as one row. An empty response therefore
        /// gives one empty row, which GetRowData then skips.
        /// </summary>
        private string[] GetRows(string response)
        {
            if (response.Contains(TCORE_ROWS_SPLIT_CHAR))
            {
                return response.Split(TCoreRowsSplitCharArray, StringSplitOptions.None);
            }
            else
            {
                return new string[] { response };
            }
        }

        /// <summary>
        /// This is lazy because it uses yield: rows are split only when the result is enumerated.
        /// Rows without the column separator are dropped, and only the first two columns are kept.
        /// For example, "a,b,c" gives ("a","b") if the separator is a comma.
        /// </summary>
        private IEnumerable<Tuple<string, string>> GetRowData(string[] rows)
        {
            for (int i = 0; i < rows.Length; i++)
            {
                string row = rows[i];
                if (row.Contains(TCORE_COLUMNS_SPLIT_CHAR))
                {
                    string[] columns = row.Split(TCoreColumnsSplitCharArray, StringSplitOptions.None);

                    yield return Tuple.Create(columns[0], columns[1]);
                }
            }
        }

        /// <summary>
        /// Parses a TCore symbol code into a typed object. Part 1 selects the type ("S" stock, "F"
        /// and "F2" future, "O" option), part 2 is the exchange and part 3 the class. Part 4 is the
        /// month, part 5 the call/put flag, and parts 6 onward form the strike. An unlisted type
        /// gives null with the exchange and class outputs left empty. The code must have at least
        /// three parts.
        /// </summary>
        private SymbolInfoBase MakeSymbolInfo(string symbolCode, string month, out string exchange, out string classType)
        {
            exchange = string.Empty;
            classType = string.Empty;
            string[] arr = symbolCode.Split(TCoreSymbolSplitCharArray, StringSplitOptions.None);

            SymbolInfoBase obj = null;
            switch (arr[1])
            {
                case "S":
                    obj = SymbolInfoBase.CreateSymbolInfo(SymbolType.Stock);
                    break;
                case "F":
                    obj = SymbolInfoBase.CreateSymbolInfo(SymbolType.Future);
                    break;
                case "O":
                    obj = SymbolInfoBase.CreateSymbolInfo(SymbolType.Option);
                    break;
                case "F2":
                    obj = SymbolInfoBase.CreateSymbolInfo(SymbolType.Future);
                    break;
            }
            if (obj == null)
            {
                return null;
            }

            obj.Symbol = symbolCode;
            exchange = arr[2];
            if (arr.Length > 3)
            {
                // For options, a trailing adjustment code is removed from the class so that
                // adjusted series map to the base class. If the class part is "XYZA" and GetADJ
                // returns "A", the class becomes "XYZ". A future's ContractID keeps the unstripped
                // part 3.
                classType = arr[3];
                if (symbolCode.StartsWith("TC.O"))
                {
                    string adj = GetADJ(symbolCode);
                    if (!string.IsNullOrEmpty(adj) && classType.EndsWith(adj))
                    {
                        classType = classType.Substring(0, classType.Length - adj.Length);
                    }
                }

                var futureSymbolInfo = obj as FutureSymbolInfo;
                if (futureSymbolInfo != null)
                {
                    futureSymbolInfo.ContractID = arr[3];
                }
            }
            var settlementSymbolInfo = obj as SettlementSymbolInfo;
            if (settlementSymbolInfo != null)
            {
                // The month is taken only if it parses as an int, either whole or before a '^'.
                // "1234" and "1234^2" both give "1234", and a non-numeric part leaves Month unset.
                if (arr.Length > 4)
                {
                    int tempInt = 0;
                    if (int.TryParse(arr[4], out tempInt))
                    {
                        settlementSymbolInfo.Month = arr[4];
                    }
                    else if (int.TryParse(arr[4].Split('^')[0], out tempInt))
                    {
                        settlementSymbolInfo.Month = arr[4].Split('^')[0];
                    }
                }
                var optSymbolInfo = obj as OptionSymbolInfo;
                if (optSymbolInfo != null)
                {
                    // A non-empty month argument overrides the month parsed from the code. The
                    // lookup paths pass "", so they keep the parsed one.
                    if (!string.IsNullOrEmpty(month))
                    {
                        optSymbolInfo.Month = month;
                    }
                    // The strike is rebuilt from part 6 onward, joined with '.', because a decimal
                    // strike was itself split on the separator. Parts "12" and "5" give "12.5".
                    // Codes with exactly six parts leave Strike untouched.
                    if (arr.Length > 6)
                    {
                        optSymbolInfo.Strike = string.Empty;
                        for (int i = 6; i < arr.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(optSymbolInfo.Strike))
                            {
                                optSymbolInfo.Strike += ".";
                            }
                            optSymbolInfo.Strike += arr[i];
                        }
                    }

                    if (arr.Length > 5)
                    {
                        // A code with five parts or fewer leaves CallPutType at its default. Any
                        // flag other than "C" or "P" gives None.
                        switch (arr[5])
                        {
                            case "C":
                                optSymbolInfo.CallPutType = CallPutTypeEnum.Call;
                                break;
                            case "P":
                                optSymbolInfo.CallPutType = CallPutTypeEnum.Put;
                                break;
                            default:
                                optSymbolInfo.CallPutType = CallPutTypeEnum.None;
                                break;
                        }
                    }
                }
            }

            return obj;
        }

        /// <summary>
        /// Returns null for an empty symbol, when the quote API has no name for it, or for a type
        /// MakeSymbolInfo builds no object for. A cache miss builds a new object each call and never
        /// stores it. Its ExchangeInfo and ClassTypeInfo carry only the codes.
        /// </summary>
        public SymbolInfoBase GetSymbolInfo(string symbol)
        {
            return this.UseReadLock<SymbolInfoBase>(() =>
            {
                // A found symbol comes from allSymbolMap. The rest of this lambda builds an
                // uncached object, described in the summary above.
                if (string.IsNullOrEmpty(symbol))
                {
                    return null;
                }

                if (allSymbolMap.ContainsKey(symbol))
                {
                    return allSymbolMap[symbol];
                }

                SymbolInfoBase symbolInfo;
                if (allSymbolMap.TryGetValue(symbol, out symbolInfo))
                {
                    return symbolInfo;
                }

                // The quote API name decides whether the symbol exists, and an empty name ends
                // with null before any parsing.
                var symbolName = _quoteApi.GetSymbolName(symbol);
                if (string.IsNullOrEmpty(symbolName))
                {
                    return null;
                }

                var rValue = MakeSymbolInfo(symbol, "", out var exchangeCode, out var classTypeInfoCode);
                if (rValue == null)
                {
                    return null;
                }
                rValue.Name = symbolName;
                rValue.ShortName = TCoreAPI.Util.GetProductShowName3(symbol);
                rValue.ExchangeInfo = new ExchangeInfo();
                rValue.ExchangeInfo.Code = exchangeCode;
                rValue.ClassTypeInfo = new ClassTypeInfo();
                rValue.ClassTypeInfo.Code = classTypeInfoCode;
                rValue.SymbolName = symbolName;

                // Only symbols containing ".SSE" or ".SZSE" get a TradeSymbol here. Others keep it
                // unset.
                if (symbol.Contains(".SSE") || symbol.Contains(".SZSE"))
                {
                    string tradeSymbol = TCoreAPI.Util.GetSingleInstrumentInfo("Instrument", symbol);
                    rValue.TradeSymbol = tradeSymbol;
                }

                return rValue;
            });
        }

        /// <summary>
        /// Sends "page||count||filter". Row 0 is the total count, and the rows after it are
        /// "symbol,name". An unparsable count throws into the outer catch, so the caller gets
        /// TotalCount 0 and an empty list. At most getCount symbols are returned. Rows without a
        /// comma, rows of a type MakeSymbolInfo builds no object for and entries with an empty Name
        /// are skipped.
        /// </summary>
        public SymbolLookupStruct SymbolLookup(int pageIndex, int getCount, string filterString)
        {
            return this.UseReadLock<SymbolLookupStruct>(() =>
            {
                // PageIndex is echoed back as given. TotalCount stays at its default when the API
                // returns no rows.
                SymbolLookupStruct returnValue = new SymbolLookupStruct();
                returnValue.PageIndex = pageIndex;

                var parameter = string.Format("{0}||{1}||{2}",
                    pageIndex.ToString(),
                    getCount.ToString(),
                    filterString);
                try
                {
                    TCoreAPI.Logger.Debug(this, "[SymbolLookup] start SymbolLookup " + parameter);
                    var result = TCoreAPI.Quote.SymbolLookup(_quoteApi, 0, parameter);
                    TCoreAPI.Logger.Debug(this, "[SymbolLookup] end SymbolLookup " + parameter);

                    if (result.Count == 0)
                    {
                        _logManager.Debug($"ISymbolInfoServiceSymbolLookup() count is 0, parameters = {parameter}");
                    }
                    else
                    {
                        int totalCount;
                        if (int.TryParse(result[0], out totalCount))
                        {
                            returnValue.TotalCount = totalCount;
                        }
                        else
                        {
                            throw new Exception("totalCount parse fail");
                        }
                    }

                    // Row 0 holds the count, so scanning starts at 1. It stops once getCount
                    // symbols are collected, even if more rows follow.
                    for (int i = 1; i < result.Count && returnValue.SymbolList.Count < getCount; i++)
                    {
                        var row = result[i];
                        if (row.Contains(","))
                        {
                            var splitArr = row.Split(',');
                            var symbol = splitArr[0];
                            _logManager.Debug("ISymbolInfoServiceSymbolLookup() symbol = " + splitArr[0] + ", name = " + splitArr[1]);
                            var virtualFlag = false;
                            SymbolInfoBase symbolInfo = null;
                            VirtualSettlementSymbolInfo virtualSymbolInfo = null;
                            var symbolName = string.Empty;
                            // A symbol containing any virtual keyword takes its name from the
                            // quote API rather than from the row's second column.
                            foreach (string tempString in virtualKeywords)
                            {
                                if (symbol.Contains(tempString))
                                {
                                    virtualFlag = true;
                                    break;
                                }
                            }
                            // Cached symbols are returned as stored, and are skipped rather than
                            // rebuilt when their Name is empty.
                            if (allSymbolMap.ContainsKey(symbol))
                            {
                                if (!string.IsNullOrEmpty(allSymbolMap[symbol].Name))
                                {
                                    returnValue.SymbolList.Add(allSymbolMap[symbol]);
                                }
                            }
                            else
                            {
                                symbolName = virtualFlag ? _quoteApi.GetSymbolName(symbol) : splitArr[1];

                                string exchangeCode, classTypeInfoCode;
                                symbolInfo = this.MakeSymbolInfo(symbol, "", out exchangeCode, out classTypeInfoCode);
                                if (symbolInfo == null)
                                {
                                    continue;
                                }
                                // Uncached symbols are added to the result before being cached. A
                                // symbol whose name came back empty is still cached below, but
                                // left out of this page.
                                symbolInfo.Name = splitArr.Length != 0 ? symbolName : symbol;
                                symbolInfo.ShortName = TCoreAPI.Util.GetProductShowName3(symbol);
                                symbolInfo.ExchangeInfo = new ExchangeInfo();
                                symbolInfo.ExchangeInfo.Code = exchangeCode;
                                symbolInfo.ClassTypeInfo = new ClassTypeInfo();
                                symbolInfo.ClassTypeInfo.Code = classTypeInfoCode;
                                symbolInfo.SymbolName = symbolName;

                                if (symbol.Contains(".SSE") || symbol.Contains(".SZSE"))
                                {
                                    string tradeSymbol = TCoreAPI.Util.GetSingleInstrumentInfo("Instrument", symbol);
                                    symbolInfo.TradeSymbol = tradeSymbol;
                                }

                                if (!string.IsNullOrEmpty(symbolInfo.Name))
                                {
                                    returnValue.SymbolList.Add(symbolInfo);
                                }

                                // A thread holding a read lock can never enter the write lock of a
                                // ReaderWriterLockSlim, so the read lock taken by UseReadLock is
                                // dropped first. It is taken again once the write lock is released,
                                // so later rows in this loop still run under the read lock.
                                bool readLockWasHeld = false;
                                try
                                {
                                    // 1.離開Lock狀態
                                    if (readerWriterLockSlim.IsReadLockHeld)
                                    {
                                        readLockWasHeld = true;
                                        readerWriterLockSlim.ExitReadLock();
                                    }

                                    // 2.進入寫鎖定狀態
                                    readerWriterLockSlim.EnterWriteLock();

                                    // The new object is stored so the next lookup of this symbol
                                    // takes the cached path. An exception here is logged and the
                                    // row counts as done, while the finally block still restores
                                    // the lock state.
                                    allSymbolMap.Add(symbolInfo.Symbol, symbolInfo);
                                    if (virtualSymbolInfo != null)
                                    {
                                        allSymbolMap.Add(virtualSymbolInfo.Symbol, virtualSymbolInfo);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _logManager.Error(this, ex);
                                }
                                finally
                                {
                                    // 3.離開寫鎖定狀態
                                    readerWriterLockSlim.ExitWriteLock();
                                    if (readLockWasHeld)
                                    {
                                        readerWriterLockSlim.EnterReadLock();
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logManager.Error($@"[{_shortID}] TCoreQuoteService SymbolLookup[0 {parameter}] Exception[{ex.ToString()}]");
                }
                return returnValue;
            });
        }

        /// <summary>
        /// Flattens every symbol type's exchange set into one new list. Order follows the
        /// dictionary and sets, and an exchange present under two types appears twice.
        /// </summary>
        public List<ExchangeInfo> GetAllExchangeInfos()
        {
            return this.UseReadLock<List<ExchangeInfo>>(() =>
            {
                var retList = new List<ExchangeInfo>();
                foreach (var hashSet in symbolTypeExchangeInfosMap.Values)
                {
                    foreach (var item in hashSet)
                    {
                        retList.Add(item);
                    }
                }

                return retList;
            });
        }

        /// <summary>
        /// SymbolType.None means all types. A type with no entry gives null, not an empty list, and
        /// a known type gives a copy of its set.
        /// </summary>
        public List<ExchangeInfo> GetExchangeInfos(SymbolType symbolType)
        {
            return this.UseReadLock<List<ExchangeInfo>>(() =>
            {
                if (symbolType == SymbolType.None)
                {
                    return this.GetAllExchangeInfos();
                }
                if (symbolTypeExchangeInfosMap.ContainsKey(symbolType))
                {
                    return symbolTypeExchangeInfosMap[symbolType].ToList();
                }

                return null;
            });
        }

        /// <summary>
        /// Same flattening as GetAllExchangeInfos, over class sets, with the same possibility of
        /// repeats across types.
        /// </summary>
        public List<ClassTypeInfo> GetAllClassInfos()
        {
            return this.UseReadLock<List<ClassTypeInfo>>(() =>
            {
                var retList = new List<ClassTypeInfo>();
                foreach (var hashSet in symbolTypeClassInfosMap.Values)
                {
                    foreach (var item in hashSet)
                    {
                        retList.Add(item);
                    }
                }

                return retList;
            });
        }

        /// <summary>
        /// Mirrors GetExchangeInfos: None gives all classes, an unknown type gives null, and a
        /// known type gives a copy.
        /// </summary>
        public List<ClassTypeInfo> GetClassInfos(SymbolType symbolType)
        {
            return this.UseReadLock<List<ClassTypeInfo>>(() =>
            {
                if (symbolType == SymbolType.None)
                {
                    return this.GetAllClassInfos();
                }
                if (symbolTypeClassInfosMap.ContainsKey(symbolType))
                {
                    return symbolTypeClassInfosMap[symbolType].ToList();
                }
                return null;
            });
        }

        /// <summary>
        /// Runs func under the read lock. The lock is entered only if this thread does not already
        /// hold it, so nested calls like GetExchangeInfos calling GetAllExchangeInfos do not enter
        /// it twice. The first finally to run releases that single hold, and any outer finally then
        /// finds none and skips. Exceptions are logged and rethrown unchanged.
        /// </summary>
        private T UseReadLock<T>(Func<T> func)
        {
            try
            {
                // 1.產生Lock狀態
                if (!readerWriterLockSlim.IsReadLockHeld)
                {
                    readerWriterLockSlim.EnterReadLock();
                }

                return func.Invoke();
            }
            catch (Exception ex)
            {
                _logManager.Error(this, ex);
                throw;
            }
            finally
            {
                // 2.離開Lock狀態
                if (readerWriterLockSlim.IsReadLockHeld)
                {
                    readerWriterLockSlim.ExitReadLock();
                }
            }
        }

        public ClassTypeInfo GetClassTypeInfo(string exchangeCode, string classTypeInfoCode, string symbolType)
        {
            return this.UseReadLock<ClassTypeInfo>(() =>
            {
                // The lookup uses the '#' key described at GetClassTypeInfoKey. A miss gives null.
                string key = GetClassTypeInfoKey(exchangeCode, classTypeInfoCode, symbolType);
                if (exchangeCodeClassInfosMap.ContainsKey(key))
                {
                    return exchangeCodeClassInfosMap[key];
                }
                return null;
            });
        }

        public ClassTypeInfo GetClassTypeInfo(string clissifyName, string exchangeCode, string classTypeInfoCode, string symbolType)
        {
            return this.UseReadLock<ClassTypeInfo>(() =>
            {
                string key = GetClassTypeInfoKey(clissifyName, exchangeCode, classTypeInfoCode, symbolType);
                if (exchangeCodeClassInfosMap.ContainsKey(key))
                {
                    return exchangeCodeClassInfosMap[key];
                }
                return null;
            });
        }

        /// <summary>
        /// Uses the same four-part key as CreateSymbolInfoBase, so any code sharing the first four
        /// dot parts finds that class. Fewer than four parts, or an unregistered prefix, gives
        /// null.
        /// </summary>
        public ClassTypeInfo GetClassTypeInfoBySymbol(string symbol)
        {
            string[] arr = symbol.Split('.');
            if (arr.Length >= 4)
            {
                string symbolKey = string.Format("{0}.{1}.{2}.{3}", arr[0], arr[1], arr[2], arr[3]);
                if (symbolClassInfoMap.ContainsKey(symbolKey))
                {
                    return symbolClassInfoMap[symbolKey];
                }
                return null;
            }
            return null;
        }

        public bool IsHot(SymbolInfoBase symbolInfoBase)
        {
            return this.UseReadLock<bool>(() =>
            {
                // The set holds the real symbols behind HOT virtual symbols, so the check needs
                // the underlying contract's code, not the virtual one.
                return hotMonthHashSet.Contains(symbolInfoBase.Symbol);
            });
        }

        public DateTime GetExpirationDateByDateTime(string symbol)
        {
            int time;
            // The API value is read as an integer of the form yyyyMMdd and split by division:
            // /10000 gives the year, (%10000)/100 the month and %100 the day. A non-numeric value
            // gives default(DateTime).
            if (int.TryParse(_quoteApi.GetExpirationDate(symbol), out time))
            {
                int expirationYear, expirationMonth, expirationDay;
                expirationYear = time / 10000;
                expirationMonth = (time % 10000) / 100;
                expirationDay = time % 100;
                return new DateTime(expirationYear, expirationMonth, expirationDay);
            }
            else
            {
                return new DateTime();
            }
        }

        public decimal GetFactor(string symbol)
        {
            var obj = this.GetInfo(symbol);

            decimal factor;
            // A PointValue that does not parse is logged and treated as a factor of 1.
            if (decimal.TryParse(obj.PointValue, out factor))
            {
                return factor;
            }
            else
            {
                _logManager.Warn("ISymbolInfoService Parse PointValue error. " + obj.PointValue);
                return decimal.One;
            }
        }

        public decimal GetTickSize(string symbol)
        {
            var obj = this.GetInfo(symbol);

            decimal result;
            // The tick size is scaled by Numerator, so a TickSize of "0.5" with Numerator 2 gives
            // 1.0. If TickSize does not parse, TryParse leaves result at 0, and 0 is returned
            // after the warning.
            if (decimal.TryParse(obj.TickSize, out result))
            {
                result *= Convert.ToInt32(obj.Numerator);
            }
            else
            {
                _logManager.Warn("ISymbolInfoService Parse TickSize error. " + obj.TickSize);
            }
            return result;
        }

        /// <summary>
        /// 取得商品調整價格的調整字碼(PRIADJ)
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        public string GetADJ(string symbol)
        {
            // Adjustment codes are cached by the first four dot parts, so every series of one
            // product shares one lookup, and an empty answer is cached too. Symbols with fewer
            // than four parts skip the cache and the API and get "".
            var rValue = "";
            string[] symbols = symbol.Split('.');
            if (symbols.Length >= 4)
            {
                var key = symbols[0] + "." + symbols[1] + "." + symbols[2] + "." + symbols[3];
                if(adjDictionary.ContainsKey(key))
                {
                    return adjDictionary[key];
                }
                else
                {
                    rValue = TCoreAPI.Util.GetSingleInstrumentInfo("SetPRIADJ", symbol);
                    adjDictionary[key] = rValue;
                }
            }

            return rValue;
        }

        private TCoreAPI.Util.InstrumentInfo GetInfo(string symbol)
        {

            try
            {
                // Any exception from the instrument lookup is logged as a warning and turned into
                // an empty InstrumentInfo, so the callers below receive its default fields rather
                // than an exception.
                return TCoreAPI.Util.GetInstrumentInfo(symbol);
            }
            catch (Exception ex)
            {
                _logManager.Warn("ISymbolInfoService" + ex.Message + Environment.NewLine
                    + ex.StackTrace);
            }

            return new TCoreAPI.Util.InstrumentInfo();
        }

        public string GetUnderlying(string symbol)
        {
            var obj = this.GetInfo(symbol);
            return obj.Underlying;
        }

        public string GetUnderlyingF(string symbol)
        {
            var obj = this.GetInfo(symbol);
            return obj.Underlying_F;
        }

        public IEnumerable<Tuple<string, string>> GetClassifications(string Classify, string Exchange, string Symbol, string Month, string CallPut)
        {
            // The returned sequence comes from GetRowData and is lazy, so rows are split each time
            // the caller enumerates it. The API call itself happens here.
            var response = _quoteApi.GetSymbolClassifications(Classify, Exchange, Symbol, Month, CallPut);
            string[] rows = GetRows(response);
            IEnumerable<Tuple<string, string>> rowDatas = GetRowData(rows);
            return rowDatas;
        }
        /// <summary>
        /// 快速方法-行情服务註冊次數
        /// </summary>
        public Dictionary<string, int> DctSubQuoteCount
        {
            // The getter hands out the live dictionary, so callers see and can change the counts
            // directly. The setter ignores any assigned value.
            get { return this._dctSubQuoteCount; }
            set
            {
                // do nothing
            }
        }
        private IEventPlatformFactory EventPlatformFactory
        {
            get
            {
                // The factory is resolved from the service locator on first use and cached. The
                // check-then-assign has no lock, so concurrent first calls may each resolve it.
                if (this._eventPlatformFactory == null)
                {
                    this._eventPlatformFactory = ServiceLocator.Current.GetInstance<IEventPlatformFactory>();
                }
                return this._eventPlatformFactory;
            }
        }

        public event Action<string, Puzzle.Predefine.Domains.Services.Quote.QuoteData> OnQuoteData;
        public event Action<string, Puzzle.Predefine.Domains.Services.Quote.GreeksData> OnGreeksData;
    }
}
