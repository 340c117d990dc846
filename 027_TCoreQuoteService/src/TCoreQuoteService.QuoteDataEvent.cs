/*
 * Receives each quote callback and files it by data kind into in-memory caches, then announces
 * what arrived. A market snapshot arrives as JSON text and is parsed into nested dictionaries
 * keyed by date and product. These hold symbol lists, months, underlying prices, hot months, and
 * per-symbol quote and Greeks entries, and a product-and-date notice is fed to _quoteWorkSet. Each
 * history kind is stored whole under a text key built from its symbol and time range. These are
 * per-second and tick trades, price-by-volume lists, minute and day bars, and the Greeks series. A
 * count summary of the batch is then fed to _quoteHistoryWorkSet. Where a batch is cached, the
 * write comes before the feed, so the batch is already in place when its summary goes out. History
 * caches are written under a lock on the dictionary itself, while the snapshot dictionaries are
 * written without one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using TCoreAPI;
using GarviRex;

using Puzzle.Predefine.Common;
using Puzzle.Predefine.Utilities;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;


using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;


namespace TCoreQuoteService
{
    public partial class TCoreQuoteService : IQuoteService, ISymbolInfoService	
    {
        /// <summary>
        /// Dispatches one callback by dataType and casts quoteData to the wrapper type of that
        /// branch. Each history branch first stores the batch in a dictionary keyed by symbol and
        /// time range, then feeds a count summary to _quoteHistoryWorkSet. Any exception, such as a
        /// bad cast, a failed parse or a short symbol, is logged by the catch at the end and ends
        /// the callback. Whatever was cached before the exception stays in place.
        /// </summary>
        protected void QuoteAPI_OnQuoteData(int symbolType, int dataType, object quoteData)
        {
            try
            {
                // The dataType values are tested as one else-if chain, so at most one branch runs
                // per call. A value that matches none of the DataContentType cases listed here
                // falls through the chain with nothing cached, fed or logged.
                if (dataType == (int)TCoreQuoteService.DataContentType.MarketSnapshot)
                {
                    // The snapshot arrives as JSON text in item (0,0), either as one object or as
                    // an array of objects.
                    object TestData = JsonConvert.DeserializeObject(((GarviRex.GeneralData)quoteData).GetItemString(0, 0));
                    // An object payload is not cached. It only announces a product and date to the
                    // quote work set.
                    if (TestData != null && TestData is JObject)
                    {
                        // The is check above has already proved the type, so this as cast returns
                        // the same object and cannot be null here.
                        JObject SnapshotData = TestData as JObject;
                        // Starting from an empty string lets a missing Date field pass through the
                        // trimming step. The empty value then fails the gate before the feed, so
                        // nothing is announced.
                        string QueryDate = "";
                        // JObject indexing returns null for an absent property instead of
                        // throwing. This branch reads the capitalised Date and Symbol names, while
                        // the array branch below reads lowercase date.
                        if (SnapshotData["Date"] != null)
                        {
                            QueryDate = SnapshotData["Date"].ToString();
                        }
                        // Only the first eight characters are kept, so a longer date value is
                        // trimmed to that length.
                        if (QueryDate.Length > 8)
                        {
                            QueryDate = QueryDate.Substring(0, 8);
                        }

                        // When Symbol is absent this stays empty. Splitting an empty string gives
                        // one empty element, so the length test below fails and ProductKey stays
                        // empty.
                        string SymbolKey = "";
                        if (SnapshotData["Symbol"] != null)
                        {
                            SymbolKey = SnapshotData["Symbol"].ToString();
                        }
                        string ProductKey = "";
                        // At least four dot-separated parts are needed: "A.B.C.D.E" gives "C.D".
                        // Shorter symbols leave ProductKey empty, and nothing is fed.
                        string[] SymbolKeyArr = SymbolKey.Split('.');
                        // A length above three means four or more parts, so a four-part "A.B.C.D"
                        // also gives "C.D". Any parts after the fourth are ignored.
                        if (SymbolKeyArr.Length > 3)
                        {
                            // The third and fourth pieces are joined with a dot. These are the
                            // same array positions the array branch uses to build Product from a
                            // symbol.
                            ProductKey = SymbolKeyArr[2] + "." + SymbolKeyArr[3];
                        }
                        // The event's subscriber list only gates the call. The notice itself goes
                        // through _quoteWorkSet.
                        if (!String.IsNullOrEmpty(QueryDate) && !String.IsNullOrEmpty(ProductKey) && OnSnapshotSymbolList != null)
                        {
                            // The context key is the fixed text "Option" for every product. The
                            // product goes in Item1 of the tuple and the date in Item2, the same
                            // layout the array branch sends.
                            SnapshotSymbolListWorkSetDataContext context = new SnapshotSymbolListWorkSetDataContext()
                            {
                                Key = "Option",
                                Value = Tuple.Create<string, string>(ProductKey, QueryDate),
                            };

                            _quoteWorkSet.Feed(context);
                        }
                    }
                    else if (TestData != null)
                    {
                        // A parsed value that is neither an object nor an array gives null from
                        // this as cast. The branch then ends without caching, notifying or
                        // reaching the catch.
                        JArray SnapshotDataList = TestData as JArray;
                        if (SnapshotDataList != null)
                        {
                            // Only the first array element is read. An empty array throws, and the
                            // outer catch logs it.
                            JObject Root = SnapshotDataList[0] as JObject;

                            //日期
                            string QueryDate = "";
                            // JObject property lookup is case-sensitive, so a capitalised Date
                            // field is not found here. The date then stays empty and the method
                            // returns below.
                            if (Root["date"] != null)
                            {
                                QueryDate = Root["date"].ToString();
                            }
                            // This is the same eight-character trim as in the object branch, so
                            // both branches build date keys of at most eight characters.
                            if (QueryDate.Length > 8)
                            {
                                QueryDate = QueryDate.Substring(0, 8);
                            }
                            // Without a date nothing is cached and no one is notified.
                            if (String.IsNullOrEmpty(QueryDate))
                            {
                                return;
                            }

                            //商品
                            string Product = "";
                            // Only this node decides which symbols and which product the snapshot
                            // belongs to. Every later cache write in this branch is filed under
                            // the Product found here.
                            if (Root["symbolList"] != null)
                            {
                                // A symbolList that exists but is not an array leaves this null.
                                // The loop is skipped and Product stays empty, so the method
                                // returns at the empty-Product check rather than at the else
                                // below.
                                JArray SymbolListArray = Root["symbolList"] as JArray;
                                if (SymbolListArray != null)
                                {
                                    foreach (JToken SymbolNode in SymbolListArray)
                                    {
                                        // A JSON string element gives its text without quotes. Any
                                        // other element gives its JSON text, which only matters if
                                        // that text starts with the prefix tested next.
                                        string Symbol = SymbolNode.ToString();
                                        // This is a plain prefix test on the whole text. Any
                                        // symbol whose text begins with those four characters
                                        // passes, even when its second dot-separated part is
                                        // longer than one letter, and symbols without the prefix
                                        // add nothing.
                                        if (Symbol.StartsWith("TC.O"))
                                        {
                                            // For a symbol such as "TC.O.X.Y.Z" the split gives
                                            // five parts, so Product becomes "X.Y" and the month
                                            // read further down becomes "Z".
                                            string[] SymbArr = Symbol.Split('.');
                                            // Product is reassigned for every TC.O symbol, so the
                                            // Product left after the loop belongs to the last
                                            // matching symbol. That Product is used for the sorts,
                                            // the underlying, hot and data caches, and the
                                            // notification. Indexes 2 to 4 need at least five
                                            // dot-separated parts. Fewer parts throw into the
                                            // outer catch, and the lists already filled stay.
                                            Product = SymbArr[2] + "." + SymbArr[3];

                                            //代號列表
                                            if (!snap_dict_date_product_symbol_list.ContainsKey(QueryDate))
                                            {
                                                // Each level of the date, product and list structure
                                                // is created on first use. A new date or product
                                                // starts with an empty list, and entries for other
                                                // dates are left untouched.
                                                snap_dict_date_product_symbol_list[QueryDate] = new Dictionary<string, List<string>>();
                                            }

                                            if (!snap_dict_date_product_symbol_list[QueryDate].ContainsKey(Product))
                                            {
                                                snap_dict_date_product_symbol_list[QueryDate][Product] = new List<string>();
                                            }

                                            // The Contains checks keep each list free of
                                            // duplicates when a symbol or month arrives again for
                                            // the same date and product.
                                            if (!snap_dict_date_product_symbol_list[QueryDate][Product].Contains(Symbol))
                                            {
                                                // Symbols are appended in arrival order. That order
                                                // only changes when the sort after the loop runs on
                                                // the final Product's list.
                                                snap_dict_date_product_symbol_list[QueryDate][Product].Add(Symbol);
                                            }

                                            //月份列表
                                            string Month = SymbArr[4];
                                            // The month cache mirrors the symbol cache with the
                                            // same date and product levels. For one date and
                                            // product it holds each distinct fifth part seen
                                            // across all matching symbols.
                                            if (!snap_dict_date_product_month_list.ContainsKey(QueryDate))
                                            {
                                                snap_dict_date_product_month_list[QueryDate] = new Dictionary<string, List<string>>();
                                            }

                                            if (!snap_dict_date_product_month_list[QueryDate].ContainsKey(Product))
                                            {
                                                snap_dict_date_product_month_list[QueryDate][Product] = new List<string>();
                                            }

                                            if (!snap_dict_date_product_month_list[QueryDate][Product].Contains(Month))
                                            {
                                                // For example, "TC.O.X.Y.Z.1" and "TC.O.X.Y.Z.2" add
                                                // two symbols but only one month "Z".
                                                snap_dict_date_product_month_list[QueryDate][Product].Add(Month);
                                            }
                                        }
                                    }
                                    // Only the lists of the final Product are sorted. List.Sort
                                    // with the default comparer orders months and symbols as
                                    // strings.
                                    if (snap_dict_date_product_month_list.ContainsKey(QueryDate) && snap_dict_date_product_month_list[QueryDate].ContainsKey(Product))
                                    {
                                        // The default string comparer works character by character
                                        // under the current culture. Month texts of different
                                        // widths can therefore sort out of numeric order, for
                                        // example "10" before "9".
                                        snap_dict_date_product_month_list[QueryDate][Product].Sort();
                                    }
                                    if (snap_dict_date_product_symbol_list.ContainsKey(QueryDate) && snap_dict_date_product_symbol_list[QueryDate].ContainsKey(Product))
                                    {
                                        // The lists persist across callbacks, so this sort also
                                        // reorders everything gathered for this date and product
                                        // by earlier snapshots, not only the symbols added now.
                                        snap_dict_date_product_symbol_list[QueryDate][Product].Sort();
                                    }
                                }
                            }
                            else
                            {
                                // A missing or non-array symbolList ends the snapshot without
                                // caching or notifying.
                                return;
                            }

                            // If no symbol starts with TC.O, nothing below runs and nothing is
                            // fed.
                            if (String.IsNullOrEmpty(Product))
                            {
                                return;
                            }

                            // Each of the underlying, underlying.f and hot nodes is required. If
                            // one is missing, the method returns before the data node and before
                            // the notification, and the parts already cached stay. A node that is
                            // present but is not a JSON object becomes null and throws into the
                            // outer catch.
                            if (Root["underlying"] != null)
                            {
                                JObject UnderlyingNode = Root["underlying"] as JObject;
                                // Each property name is an entry key whose value is read as a
                                // price. The names are collected into a list before the loop reads
                                // the node by each name.
                                List<string> SymbolKeyList = UnderlyingNode.Properties().Select(p => p.Name).ToList<string>();
                                // An empty underlying object passes this step with nothing cached.
                                // Only a missing node returns, so parsing continues with
                                // underlying.f.
                                if (SymbolKeyList.Count > 0)
                                {
                                    foreach (string SymbolKey in SymbolKeyList)
                                    {
                                        // The price stays as the text produced by the token's
                                        // ToString and is never parsed as a number, so it keeps
                                        // whatever format the JSON carried.
                                        string Price = UnderlyingNode[SymbolKey].ToString();
                                        // The month is the fifth dot-separated part of the key.
                                        // One price is kept per month, and a later value
                                        // overwrites an earlier one.
                                        string Month = SymbolKey.Split('.')[4];
                                        // Entries are filed under the Product chosen from
                                        // symbolList, not under the third and fourth parts of each
                                        // key here. Keys that name another product therefore all
                                        // land in that one product's month table.
                                        if (!snap_dict_date_product_underlying.ContainsKey(QueryDate))
                                        {
                                            snap_dict_date_product_underlying[QueryDate] = new Dictionary<string, Dictionary<string, string>>();
                                        }

                                        if (!snap_dict_date_product_underlying[QueryDate].ContainsKey(Product))
                                        {
                                            snap_dict_date_product_underlying[QueryDate][Product] = new Dictionary<string, string>();
                                        }

                                        // For a key "a.b.c.d.M" with value 100, this sets
                                        // underlying[QueryDate][Product]["M"] = "100". A key with
                                        // fewer than five parts throws at the split index and ends
                                        // the callback.
                                        snap_dict_date_product_underlying[QueryDate][Product][Month] = Price;
                                    }
                                }
                            }
                            else
                            {
                                return;
                            }

                            if (Root["underlying.f"] != null)
                            {
                                JObject UnderlyingFNode = Root["underlying.f"] as JObject;
                                List<string> SymbolKeyList = UnderlyingFNode.Properties().Select(p => p.Name).ToList<string>();
                                // As with underlying, an empty object stores nothing but does not
                                // stop the parse. Only a missing node returns before hot and data
                                // are read.
                                if (SymbolKeyList.Count > 0)
                                {
                                    foreach (string SymbolKey in SymbolKeyList)
                                    {
                                        string Price = UnderlyingFNode[SymbolKey].ToString();
                                        // This follows the same month rule as the underlying node,
                                        // stored in a separate dictionary.
                                        string Month = SymbolKey.Split('.')[4];
                                        if (!snap_dict_date_product_underlying_f.ContainsKey(QueryDate))
                                        {
                                            snap_dict_date_product_underlying_f[QueryDate] = new Dictionary<string, Dictionary<string, string>>();
                                        }

                                        if (!snap_dict_date_product_underlying_f[QueryDate].ContainsKey(Product))
                                        {
                                            snap_dict_date_product_underlying_f[QueryDate][Product] = new Dictionary<string, string>();
                                        }

                                        // Because the two underlying dictionaries are separate,
                                        // the same month can hold different texts in each. A later
                                        // snapshot for the same date and product overwrites month
                                        // by month and does not clear months it does not mention.
                                        snap_dict_date_product_underlying_f[QueryDate][Product][Month] = Price;
                                    }
                                }
                            }
                            else
                            {
                                return;
                            }

                            if (Root["hot"] != null)
                            {
                                // Hot values are read as symbol texts rather than prices. The
                                // property name picks the slot, and the fifth part of the value is
                                // stored as the month.
                                JObject HotNode = Root["hot"] as JObject;
                                List<string> SymbolKeyList = HotNode.Properties().Select(p => p.Name).ToList<string>();
                                if (SymbolKeyList.Count > 0)
                                {
                                    foreach (string SymbolKey in SymbolKeyList)
                                    {
                                        // For example, {"O":"TC.O.X.Y.Z"} stores
                                        // hot[QueryDate][Product]["HOT"] = "Z", and an "O2"
                                        // property fills "HOT2" the same way.
                                        string Value = HotNode[SymbolKey].ToString();
                                        // Values with fewer than five dot-separated parts are
                                        // skipped.
                                        if (Value.Split('.').Length >= 5)
                                        {
                                            string Month = Value.Split('.')[4];
                                            string DictKey = "";
                                            if (SymbolKey == "O")
                                            {
                                                DictKey = "HOT";
                                            }
                                            else if (SymbolKey == "O2")
                                            {
                                                DictKey = "HOT2";
                                            }
                                            // The date and product levels are created only when a
                                            // value has five or more parts. A hot node whose
                                            // values are all shorter creates no entry for this
                                            // date.
                                            if (!snap_dict_date_product_hot.ContainsKey(QueryDate))
                                            {
                                                snap_dict_date_product_hot[QueryDate] = new Dictionary<string, Dictionary<string, string>>();
                                            }

                                            if (!snap_dict_date_product_hot[QueryDate].ContainsKey(Product))
                                            {
                                                snap_dict_date_product_hot[QueryDate][Product] = new Dictionary<string, string>();
                                            }

                                            // A later snapshot for the same date and product
                                            // overwrites each slot it carries and keeps the slots
                                            // it omits.
                                            snap_dict_date_product_hot[QueryDate][Product][DictKey] = Month;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                return;
                            }

                            // Unlike the nodes above, a missing data node does not stop the
                            // notification below.
                            if (Root["data"] != null)
                            {
                                // If this node is present but is not an object, DataNode is null
                                // and Properties throws. The underlying and hot caches written
                                // above stay, and no notification is sent.
                                JObject DataNode = Root["data"] as JObject;
                                // Each property name under data is one entry key. Its value is
                                // expected to be an object that holds the fields of one symbol.
                                List<string> OptionTypeList = DataNode.Properties().Select(p => p.Name).ToList<string>();
                                if (OptionTypeList.Count > 0)
                                {
                                    foreach (string OptionType in OptionTypeList)
                                    {
                                        // An entry whose value is not an object gives null here.
                                        // The "s" lookup below then throws into the outer catch,
                                        // which ends the loop with the earlier entries already
                                        // cached.
                                        JObject OptionDataNode = DataNode[OptionType] as JObject;
                                        if (String.IsNullOrEmpty(QueryDate))
                                        {
                                            _logManager.Debug(this, "[QuoteAPI_OnQuoteData] Snapshot data no DATE");
                                            return;
                                        }

                                        // Option entries without an "s" field are skipped.
                                        if (OptionDataNode["s"] != null)
                                        {
                                            // The "s" text is used only for the existence checks.
                                            // The entries themselves are stored under the Symbol
                                            // of the parsed result.
                                            string Symbol = OptionDataNode["s"].ToString();
                                            // The existence check uses the "s" value. Once a
                                            // symbol is cached under this "Product,QueryDate" key,
                                            // later snapshots of it are not parsed, so the first
                                            // stored quote is kept. The Greeks check below follows
                                            // the same rule.
                                            if (!snap_dict_date_symbol_snap_quote.ContainsKey(Product + "," + QueryDate) || !snap_dict_date_symbol_snap_quote[Product + "," + QueryDate].ContainsKey(Symbol))
                                            {
                                                // A null result from ParseSnapshotQuoteData stores
                                                // nothing, so the same symbol goes to the parser
                                                // again on the next snapshot. The lookup above uses
                                                // the "s" text, while the entry is stored under
                                                // QuoteResult.Symbol, so the skip only takes effect
                                                // when the two texts match.
                                                QuoteData QuoteResult = ParseSnapshotQuoteData(OptionDataNode);
                                                if (QuoteResult != null)
                                                {
                                                    // The key puts the product before the date: product
                                                    // X.Y and date D give "X.Y,D". The nested caches
                                                    // above index date first and product second.
                                                    if (!snap_dict_date_symbol_snap_quote.ContainsKey(Product + "," + QueryDate))
                                                    {
                                                        snap_dict_date_symbol_snap_quote[Product + "," + QueryDate] = new Dictionary<string, QuoteData>();
                                                    }

                                                    snap_dict_date_symbol_snap_quote[Product + "," + QueryDate][QuoteResult.Symbol] = QuoteResult;
                                                }
                                            }
                                            // The Greeks check is independent of the quote check.
                                            // One of the two can be cached while the other is
                                            // still parsed again on later snapshots.
                                            if (!snap_dict_date_symbol_snap_greeks.ContainsKey(Product + "," + QueryDate) || !snap_dict_date_symbol_snap_greeks[Product + "," + QueryDate].ContainsKey(Symbol))
                                            {
                                                // As with quotes, a null parse result leaves no
                                                // entry, and the symbol is tried again on the next
                                                // snapshot.
                                                GreeksData GreeksResult = ParseSnapshotGreeksData(OptionDataNode);
                                                if (GreeksResult != null)
                                                {
                                                    if (!snap_dict_date_symbol_snap_greeks.ContainsKey(Product + "," + QueryDate))
                                                    {
                                                        snap_dict_date_symbol_snap_greeks[Product + "," + QueryDate] = new Dictionary<string, GreeksData>();
                                                    }

                                                    snap_dict_date_symbol_snap_greeks[Product + "," + QueryDate][GreeksResult.Symbol] = GreeksResult;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // This is sent only when the symbol, underlying and hot steps all
                            // passed. It is keyed "Option" and carries the product and date.
                            if (OnSnapshotSymbolList != null)
                            {
                                // The tuple layout matches the object-payload branch: Item1 is the
                                // product and Item2 is the date, both under the fixed key
                                // "Option".
                                SnapshotSymbolListWorkSetDataContext context = new SnapshotSymbolListWorkSetDataContext()
                                {
                                    Key = "Option",
                                    Value = Tuple.Create<string, string>(Product, QueryDate),
                                };

                                _quoteWorkSet.Feed(context);
                            }
                        }
                    }
                }
                else if (dataType == (int)TCoreQuoteService.DataContentType.SecData)
                {
                    // With no subscriber the batch is neither cached nor fed.
                    if (On1SecData != null)
                    {
                        // A payload that is not a TimeAndSales throws InvalidCastException here,
                        // before anything is cached, and the catch logs it.
                        TimeAndSales secTimeAndSales = (TimeAndSales)quoteData;
                        // Item (-1, 1) of the batch is read as the piecewise key. The minute-bar
                        // and all three Greeks branches read the same position.
                        string PiecewiseKey = secTimeAndSales.GetItemData(-1, 1);

                        // Each cache is written under a lock on the dictionary itself. Readers
                        // must lock the same object.
                        lock (dict_matchListData)
                        {
                            // Both key forms end with the end time, and only the middle part
                            // changes. A batch can be found again only under a key built in the
                            // same form it was stored with.
                            if (Utility.IsNullOrEmpty(PiecewiseKey))
                            {
                                // Without a piecewise key the cache key is symbol, start and end,
                                // for example "S,a,b". With one, the piecewise key takes the place
                                // of the start time, so pieces with the same symbol, piecewise key
                                // and end time overwrite each other.
                                dict_matchListData[secTimeAndSales.Symbol + "," + secTimeAndSales.StartTime.ToString() + "," + secTimeAndSales.EndTime.ToString()] = secTimeAndSales;
                            }
                            else
                            {
                                // For example, symbol S, piecewise key P and end time E give
                                // "S,P,E". The start time is left out of this key but is still
                                // carried in the summary below.
                                dict_matchListData[secTimeAndSales.Symbol + "," + PiecewiseKey + "," + secTimeAndSales.EndTime.ToString()] = secTimeAndSales;
                            }
                        }

                        // The summary holds only the symbol, item count and time range, copied
                        // from the same batch that was just cached.
                        SecDataCount result = new SecDataCount();
                        result.Symbol = secTimeAndSales.Symbol;
                        result.Count = secTimeAndSales.ItemCount;
                        result.StartTime = secTimeAndSales.StartTime;
                        result.EndTime = secTimeAndSales.EndTime;
                        // PiecewiseKey is left at its default when the batch has none, so the
                        // summary shows which of the two key forms the batch was stored under.
                        if (!Utility.IsNullOrEmpty(PiecewiseKey))
                        {
                            result.PiecewiseKey = PiecewiseKey;
                        }
                        // The cache was already written above, so a null work set loses only the
                        // notification.
                        if (_quoteHistoryWorkSet == null)
                        {
                            // The warning names the service's short ID and the symbol. The method
                            // then returns normally with the batch already in the cache.
                            _logManager.Warn(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnQuoteData[{1}] fail, _quoteHistoryWorkSet is null", _shortID, result.Symbol));
                        }
                        else
                        {
                            // The work-set context is keyed by symbol, and the count summary rides
                            // in Value.
                            SecWorkSetDataContext context = new SecWorkSetDataContext()
                            {
                                Key = result.Symbol,
                                Value = result,
                            };

                            // Only the count and time range go to the work set. The batch itself
                            // stays in dict_matchListData under the key built above.
                            _quoteHistoryWorkSet.Feed(context);
                        }
                    }
                }
                else if (dataType == (int)TCoreQuoteService.DataContentType.MatchList)
                {
                    // As in the per-second branch, with no subscriber the payload is not even
                    // cast, so nothing is cached or fed.
                    if (OnMatchListData != null)
                    {
                        TimeAndSales data = (TimeAndSales)quoteData;

                        // Locking the same dictionary object as the per-second branch keeps writes
                        // from the two branches from overlapping.
                        lock (dict_matchListData)
                        {
                            // This branch shares dict_matchListData with the per-second branch and
                            // uses the same symbol,start,end key form. A tick batch and a
                            // per-second batch with an equal symbol and equal times therefore
                            // replace each other.
                            dict_matchListData[data.Symbol + "," + data.StartTime.ToString() + "," + data.EndTime.ToString()] = data;
                        }

                        // Tick batches get no piecewise key, so this summary carries only the
                        // symbol, count and time range.
                        MatchListDataCount result = new MatchListDataCount();
                        result.Symbol = data.Symbol;
                        result.Count = data.ItemCount;
                        result.StartTime = data.StartTime;
                        result.EndTime = data.EndTime;
                        if (_quoteHistoryWorkSet == null)
                        {
                            _logManager.Warn(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnQuoteData[{1}] fail, _quoteHistoryWorkSet is null", _shortID, result.Symbol));
                        }
                        else
                        {
                            MatchListWorkSetDataContext context = new MatchListWorkSetDataContext()
                            {
                                Key = result.Symbol,
                                Value = result,
                            };

                            _quoteHistoryWorkSet.Feed(context);
                        }
                    }
                }
                else if (dataType == (int)TCoreQuoteService.DataContentType.PriceList)
                {
                    // Price-by-volume lists are cached and fed only when OnPriceListData has a
                    // subscriber.
                    if (OnPriceListData != null)
                    {
                        PriceByVolume PriceList = (PriceByVolume)quoteData;
                        //因為ConvertPriceList會convert 0, x(每筆檔數), PriceList.ItemCount, 故此為效能問題, 直接寫大項及小項
                        PriceByVolumeItem PriceListItem = new PriceByVolumeItemClass();
                        // Only item 0 is read. Its ItemCount, not the list's, becomes the count
                        // fed below, and the cache keeps the list together with that item.
                        PriceList.GetItem(0, PriceListItem);

                        // The price-list cache has its own lock object, separate from the trade
                        // cache.
                        lock (dict_priceListData)
                        {
                            // The cached value pairs the whole list with its item 0, so a reader
                            // gets the item without calling GetItem again.
                            dict_priceListData[PriceList.Symbol + "," + PriceList.StartTime.ToString() + "," + PriceList.EndTime.ToString()] = System.Tuple.Create<PriceByVolume, PriceByVolumeItem>(PriceList, PriceListItem);
                        }

                        PriceListDataCount result = new PriceListDataCount();
                        result.Symbol = PriceList.Symbol;
                        // Count comes from the item's ItemCount, not from PriceList.ItemCount,
                        // which matches the item stored in the tuple.
                        result.Count = PriceListItem.ItemCount;
                        result.StartTime = PriceList.StartTime;
                        result.EndTime = PriceList.EndTime;

                        if (_quoteHistoryWorkSet == null)
                        {
                            _logManager.Warn(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnQuoteData[{1}] fail, _quoteHistoryWorkSet is null", _shortID, result.Symbol));
                        }
                        else
                        {
                            PriceListWorkSetDataContext context = new PriceListWorkSetDataContext()
                            {
                                Key = result.Symbol,
                                Value = result,
                            };

                            _quoteHistoryWorkSet.Feed(context);
                        }
                    }
                }
                else if (dataType == (int)TCoreQuoteService.DataContentType.MinK)
                {
                    // Minute bars are cast, cached and fed only when OnMinKData has a subscriber.
                    if (OnMinKData != null)
                    {
                        TechanicalAnalysis MinKData = (TechanicalAnalysis)quoteData;
                        // The piecewise key rule is the same as for per-second data. When the key
                        // is present, it is also passed on in the summary so the piece can be
                        // found by that key.
                        string PiecewiseKey = MinKData.GetItemData(-1, 1);

                        // dict_minK is locked on itself, separately from the trade and day-bar
                        // caches.
                        lock (dict_minK)
                        {
                            if (Utility.IsNullOrEmpty(PiecewiseKey))
                            {
                                // Without a piecewise key this is symbol, start and end, the same
                                // form as dict_matchListData keys but in a separate dictionary.
                                dict_minK[MinKData.Symbol + "," + MinKData.StartTime.ToString() + "," + MinKData.EndTime.ToString()] = MinKData;
                            }
                            else
                            {
                                // For example, symbol S, piecewise key P and end E give "S,P,E" in
                                // dict_minK.
                                dict_minK[MinKData.Symbol + "," + PiecewiseKey + "," + MinKData.EndTime.ToString()] = MinKData;
                            }
                        }

                        MinKDataCount result = new MinKDataCount();
                        result.Symbol = MinKData.Symbol;
                        result.Count = MinKData.ItemCount;
                        result.StartTime = MinKData.StartTime;
                        result.EndTime = MinKData.EndTime;
                        if (!Utility.IsNullOrEmpty(PiecewiseKey))
                        {
                            result.PiecewiseKey = PiecewiseKey;
                        }

                        if (_quoteHistoryWorkSet == null)
                        {
                            _logManager.Warn(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnQuoteData[{1}] fail, _quoteHistoryWorkSet is null", _shortID, result.Symbol));
                        }
                        else
                        {
                            MinKWorkSetDataContext context = new MinKWorkSetDataContext()
                            {
                                Key = result.Symbol,
                                Value = result,
                            };

                            _quoteHistoryWorkSet.Feed(context);
                        }
                    }
                }
                else if (dataType == (int)TCoreQuoteService.DataContentType.DayK)
                {
                    // Day bars follow the same subscriber gate as the other trade and bar kinds.
                    if (OnDayKData != null)
                    {
                        TechanicalAnalysis DayKData = (TechanicalAnalysis)quoteData;

                        lock (dict_dayK)
                        {
                            // Day bars carry no piecewise key, so the key is always symbol, start
                            // and end.
                            dict_dayK[DayKData.Symbol + "," + DayKData.StartTime.ToString() + "," + DayKData.EndTime.ToString()] = DayKData;
                        }

                        // This summary mirrors the minute-bar one but never sets a piecewise key.
                        DayKDataCount result = new DayKDataCount();
                        result.Symbol = DayKData.Symbol;
                        result.Count = DayKData.ItemCount;
                        result.StartTime = DayKData.StartTime;
                        result.EndTime = DayKData.EndTime;
                        if (_quoteHistoryWorkSet == null)
                        {
                            _logManager.Warn(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnQuoteData[{1}] fail, _quoteHistoryWorkSet is null", _shortID, result.Symbol));
                        }
                        else
                        {
                            DayKWorkSetDataContext context = new DayKWorkSetDataContext()
                            {
                                Key = result.Symbol,
                                Value = result,
                            };

                            _quoteHistoryWorkSet.Feed(context);
                        }
                    }
                }

                else if (dataType == (int)TCoreQuoteService.DataContentType.MinGreeks)
                {
                    // The Greeks and tick-Greeks branches do not check for subscribers. They
                    // always cache and feed.
                    TechanicalAnalysis GreeksData = (TechanicalAnalysis)quoteData;
                    // Item (-1, 1) is the piecewise key, and item (-1, 2), read next, selects the
                    // series. Both are read before any cache write.
                    string PiecewiseKey = GreeksData.GetItemData(-1, 1);
                    string ExtendGreeksStr = GreeksData.GetItemData(-1, 2);
                    // Zero is the default, so a batch that has no series value is stored in
                    // dict_minGreeks.
                    int ExtendGreeks = 0;
                    if (!Utility.IsNullOrEmpty(ExtendGreeksStr))
                    {
                        // int.Parse throws on a non-numeric value. The outer catch then logs it,
                        // and nothing is cached or fed for this batch.
                        ExtendGreeks = int.Parse(ExtendGreeksStr);
                    }

                    // A value of 0 goes to dict_minGreeks, 1 to dict_minIv and 2 to
                    // dict_minPCRatio. Any other value caches nothing, yet the count below is
                    // still fed carrying that ExtendGreeks.
                    if (ExtendGreeks == 0)
                    {
                        // The three minute dictionaries each lock on themselves, and a batch is
                        // written to at most one of them.
                        lock (dict_minGreeks)
                        {
                            if (Utility.IsNullOrEmpty(PiecewiseKey))
                            {
                                dict_minGreeks[GreeksData.Symbol + "," + GreeksData.StartTime.ToString() + "," + GreeksData.EndTime.ToString()] = GreeksData;
                            }
                            else
                            {
                                dict_minGreeks[GreeksData.Symbol + "," + PiecewiseKey + "," + GreeksData.EndTime.ToString()] = GreeksData;
                            }
                        }
                    }
                    else if (ExtendGreeks == 1)
                    {
                        lock (dict_minIv)
                        {
                            if (Utility.IsNullOrEmpty(PiecewiseKey))
                            {
                                dict_minIv[GreeksData.Symbol + "," + GreeksData.StartTime.ToString() + "," + GreeksData.EndTime.ToString()] = GreeksData;
                            }
                            else
                            {
                                dict_minIv[GreeksData.Symbol + "," + PiecewiseKey + "," + GreeksData.EndTime.ToString()] = GreeksData;
                            }
                        }
                    }
                    else if (ExtendGreeks == 2)
                    {
                        lock (dict_minPCRatio)
                        {
                            if (Utility.IsNullOrEmpty(PiecewiseKey))
                            {
                                dict_minPCRatio[GreeksData.Symbol + "," + GreeksData.StartTime.ToString() + "," + GreeksData.EndTime.ToString()] = GreeksData;
                            }
                            else
                            {
                                dict_minPCRatio[GreeksData.Symbol + "," + PiecewiseKey + "," + GreeksData.EndTime.ToString()] = GreeksData;
                            }
                        }
                    }

                    // The summary is built and fed whatever the series value was, even when no
                    // dictionary took the batch.
                    VolDataCount result = new VolDataCount();
                    result.Symbol = GreeksData.Symbol;
                    result.Count = GreeksData.ItemCount;
                    result.StartTime = GreeksData.StartTime;
                    result.EndTime = GreeksData.EndTime;
                    // Carrying ExtendGreeks lets the fed summary name which of the three minute
                    // dictionaries received the batch, or none for other values.
                    result.ExtendGreeks = ExtendGreeks;
                    if (!Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        result.PiecewiseKey = PiecewiseKey;
                    }

                    if (_quoteHistoryWorkSet == null)
                    {
                        _logManager.Warn(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnQuoteData[{1}] fail, _quoteHistoryWorkSet is null", _shortID, result.Symbol));
                    }
                    else
                    {
                        // Minute Greeks summaries use VolWorkSetDataContext, keyed by symbol like
                        // the other kinds.
                        VolWorkSetDataContext context = new VolWorkSetDataContext()
                        {
                            Key = result.Symbol,
                            Value = result,
                        };

                        _quoteHistoryWorkSet.Feed(context);
                    }
                }
                else if (dataType == (int)TCoreQuoteService.DataContentType.TickGreeks)
                {
                    // This branch has no subscriber gate, so every tick-Greeks batch is cast,
                    // cached and fed. A payload that is not a TimeAndSales throws into the catch.
                    TimeAndSales iVolumeData = (TimeAndSales)quoteData;

                    lock (dict_HistoryTickData)
                    {
                        // Tick Greeks carry no piecewise key and no ExtendGreeks. Every batch goes
                        // to dict_HistoryTickData.
                        dict_HistoryTickData[iVolumeData.Symbol + "," + iVolumeData.StartTime.ToString() + "," + iVolumeData.EndTime.ToString()] = iVolumeData;
                    }

                    // The summary has no ExtendGreeks and no piecewise key, which matches the
                    // single key form used for this cache.
                    HistoryTickDataCount result = new HistoryTickDataCount();
                    result.Symbol = iVolumeData.Symbol;
                    result.Count = iVolumeData.ItemCount;
                    result.StartTime = iVolumeData.StartTime;
                    result.EndTime = iVolumeData.EndTime;

                    if (_quoteHistoryWorkSet == null)
                    {
                        _logManager.Warn(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnQuoteData[{1}] fail, _quoteHistoryWorkSet is null", _shortID, result.Symbol));
                    }
                    else
                    {
                        // Tick-Greeks summaries use VolTWorkSetDataContext, so they are fed as
                        // their own kind, separate from the minute series.
                        VolTWorkSetDataContext context = new VolTWorkSetDataContext()
                        {
                            Key = result.Symbol,
                            Value = result,
                        };
                        _quoteHistoryWorkSet.Feed(context);
                    }
                }
                else if (dataType == (int)TCoreQuoteService.DataContentType.DayGreeks)
                {
                    // Day Greeks are read from a TechanicalAnalysis batch using the same item
                    // positions as the minute Greeks.
                    TechanicalAnalysis DayGreeksData = (TechanicalAnalysis)quoteData;
                    string PiecewiseKey = DayGreeksData.GetItemData(-1, 1);
                    string ExtendGreeksStr = DayGreeksData.GetItemData(-1, 2);
                    int ExtendGreeks = 0;
                    if (!Utility.IsNullOrEmpty(ExtendGreeksStr))
                    {
                        // A non-numeric value throws here, before any day dictionary is written.
                        ExtendGreeks = int.Parse(ExtendGreeksStr);
                    }

                    // This uses the same 0, 1, 2 mapping as the minute branch, into the day
                    // dictionaries. Other values cache nothing but are still fed.
                    if (ExtendGreeks == 0)
                    {
                        // As in the minute branch, each day dictionary locks on itself, and a
                        // batch is written to at most one of the three.
                        lock (dict_dayGreeks)
                        {
                            if (Utility.IsNullOrEmpty(PiecewiseKey))
                            {
                                dict_dayGreeks[DayGreeksData.Symbol + "," + DayGreeksData.StartTime.ToString() + "," + DayGreeksData.EndTime.ToString()] = DayGreeksData;
                            }
                            else
                            {
                                dict_dayGreeks[DayGreeksData.Symbol + "," + PiecewiseKey + "," + DayGreeksData.EndTime.ToString()] = DayGreeksData;
                            }
                        }
                    }

                    else if (ExtendGreeks == 1)
                    {
                        lock (dict_dayIv)
                        {
                            if (Utility.IsNullOrEmpty(PiecewiseKey))
                            {
                                dict_dayIv[DayGreeksData.Symbol + "," + DayGreeksData.StartTime.ToString() + "," + DayGreeksData.EndTime.ToString()] = DayGreeksData;
                            }
                            else
                            {
                                dict_dayIv[DayGreeksData.Symbol + "," + PiecewiseKey + "," + DayGreeksData.EndTime.ToString()] = DayGreeksData;
                            }
                        }
                    }

                    else if (ExtendGreeks == 2)
                    {
                        lock (dict_dayPCRatio)
                        {
                            if (Utility.IsNullOrEmpty(PiecewiseKey))
                            {
                                dict_dayPCRatio[DayGreeksData.Symbol + "," + DayGreeksData.StartTime.ToString() + "," + DayGreeksData.EndTime.ToString()] = DayGreeksData;
                            }
                            else
                            {
                                dict_dayPCRatio[DayGreeksData.Symbol + "," + PiecewiseKey + "," + DayGreeksData.EndTime.ToString()] = DayGreeksData;
                            }
                        }
                    }



                    DayVolDataCount result = new DayVolDataCount();
                    result.Symbol = DayGreeksData.Symbol;
                    result.Count = DayGreeksData.ItemCount;
                    result.StartTime = DayGreeksData.StartTime;
                    result.EndTime = DayGreeksData.EndTime;
                    // ExtendGreeks goes into the day summary so the fed record names which of the
                    // day dictionaries, if any, holds the batch.
                    result.ExtendGreeks = ExtendGreeks;
                    if (!Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        result.PiecewiseKey = PiecewiseKey;
                    }

                    if (_quoteHistoryWorkSet == null)
                    {
                        _logManager.Warn(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnQuoteData[{1}] fail, _quoteHistoryWorkSet is null", _shortID, result.Symbol));
                    }
                    else
                    {
                        // Day Greeks summaries use DayVolWorkSetDataContext, keeping them apart
                        // from minute summaries with the same symbol.
                        DayVolWorkSetDataContext context = new DayVolWorkSetDataContext()
                        {
                            Key = result.Symbol,
                            Value = result,
                        };

                        _quoteHistoryWorkSet.Feed(context);
                    }
                }
                else if (dataType == (int)TCoreQuoteService.DataContentType.SecGreeks)
                {
                    // Per-second Greeks arrive as TimeAndSales, unlike the bar-based minute and
                    // day Greeks, and a payload of another type throws into the catch.
                    TimeAndSales secGreeksData = (TimeAndSales)quoteData;
                    string PiecewiseKey = secGreeksData.GetItemData(-1, 1);
                    string ExtendGreeksStr = secGreeksData.GetItemData(-1, 2);
                    int ExtendGreeks = 0;

                    if (!Utility.IsNullOrEmpty(ExtendGreeksStr))
                    {
                        // A non-numeric series value throws here, before either per-second
                        // dictionary is written.
                        ExtendGreeks = int.Parse(ExtendGreeksStr);
                    }

                    // Only 0 and 1 are cached here. Any other value, 2 included, caches nothing
                    // but is still fed below with its ExtendGreeks.
                    if (ExtendGreeks == 0)
                    {
                        // dict_SecGreeks and dict_SecIv each lock on themselves. There is no third
                        // per-second dictionary, so a value of 2, which the minute and day
                        // branches would cache, is only summarised here.
                        lock (dict_SecGreeks)
                        {
                            if (Utility.IsNullOrEmpty(PiecewiseKey))
                            {
                                dict_SecGreeks[secGreeksData.Symbol + "," + secGreeksData.StartTime.ToString() + "," + secGreeksData.EndTime.ToString()] = secGreeksData;
                            }
                            else
                            {
                                dict_SecGreeks[secGreeksData.Symbol + "," + PiecewiseKey + "," + secGreeksData.EndTime.ToString()] = secGreeksData;
                            }
                        }
                    }

                    else if (ExtendGreeks == 1)
                    {
                        lock (dict_SecIv)
                        {
                            if (Utility.IsNullOrEmpty(PiecewiseKey))
                            {
                                dict_SecIv[secGreeksData.Symbol + "," + secGreeksData.StartTime.ToString() + "," + secGreeksData.EndTime.ToString()] = secGreeksData;
                            }
                            else
                            {
                                dict_SecIv[secGreeksData.Symbol + "," + PiecewiseKey + "," + secGreeksData.EndTime.ToString()] = secGreeksData;
                            }
                        }
                    }

                    // The summary carries ExtendGreeks and the piecewise key as in the other
                    // Greeks branches, so a fed value of 2 here matches no cached batch.
                    SecGreeksDataCount result = new SecGreeksDataCount();
                    result.Symbol = secGreeksData.Symbol;
                    result.Count = secGreeksData.ItemCount;
                    result.StartTime = secGreeksData.StartTime;
                    result.EndTime = secGreeksData.EndTime;
                    result.ExtendGreeks = ExtendGreeks;
                    if (!Utility.IsNullOrEmpty(PiecewiseKey))
                    {
                        result.PiecewiseKey = PiecewiseKey;
                    }

                    if (_quoteHistoryWorkSet == null)
                    {
                        _logManager.Warn(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnQuoteData[{1}] fail, _quoteHistoryWorkSet is null", _shortID, result.Symbol));
                    }
                    else
                    {
                        // Per-second Greeks summaries use SecGreeksWorkSetDataContext, keyed by
                        // symbol like the rest.
                        SecGreeksWorkSetDataContext context = new SecGreeksWorkSetDataContext()
                        {
                            Key = result.Symbol,
                            Value = result,
                        };

                        _quoteHistoryWorkSet.Feed(context);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure is swallowed here after logging, so the callback always returns
                // normally.
                _logManager.Error(string.Format("[{0}] TCoreQuoteService QuoteAPI_OnQuoteData Exception[{1}]", this._shortID, ex.ToString()));
            }
        }
    }
}
