using System;
using System.Collections.Generic;
using System.Linq;
using GarviRex;

namespace TCoreAPI
{
    public delegate void de_OnCommandMsg(int MsgType, int MsgCode, string MsgString);
    public delegate void de_OnQuoteData(int SecurityType, int DataType, object QuoteData);
    public delegate void de_OnSymbolLookupUpdate();
    public delegate void de_OnSymbolClassificationsUpdate();

    /// <summary>The quote calls the parts make through their own LormeLinAPIEx client.</summary>
    public static class Quote
    {
        static LormeLinAPIEx core;

        /// <summary>The library's own client, for the symbol master lookups of Util.</summary>
        internal static LormeLinAPIEx Core
        {
            get
            {
                if (core == null)
                {
                    var api = new LormeLinAPIEx();
                    // Util reads its names from this client's table: once the core has handed it over,
                    // the parts refill the names they got empty (016's views).
                    api.OnSymbolLookupUpdate += () => I4Framework.Func.SendMessage(api, I4Framework.Define.MessageType.Normal, null, "TCoreAPI_OnSymbolLookupUpdate");
                    api.Login();
                    core = api;
                }
                return core;
            }
        }

        /// <summary>Connects the client to the trading core; 0 when connected.</summary>
        public static int Connect(LormeLinAPIEx api, int type = 0)
        {
            if (api == null) return -1;
            return api.Login();
        }

        /// <summary>Creates the client if needed, wires the two handlers and connects.</summary>
        public static LormeLinAPIEx Init(LormeLinAPIEx api, de_OnCommandMsg onCommandMsg, de_OnQuoteData onQuoteData)
        {
            api = api ?? new LormeLinAPIEx();
            api.OnCommandMsg += new _ILormeLinAPIExEvents_OnCommandMsgEventHandler(onCommandMsg);
            api.OnQuoteData += new _ILormeLinAPIExEvents_OnQuoteDataEventHandler(onQuoteData);
            Connect(api);
            return api;
        }

        /// <summary>Init that also wires the lookup-table and classification notices.</summary>
        public static LormeLinAPIEx Init(LormeLinAPIEx api, de_OnCommandMsg onCommandMsg, de_OnQuoteData onQuoteData, de_OnSymbolLookupUpdate onSymbolLookupUpdate, de_OnSymbolClassificationsUpdate onSymbolClassificationsUpdate)
        {
            api = api ?? new LormeLinAPIEx();
            api.OnSymbolLookupUpdate += new _ILormeLinAPIExEvents_OnSymbolLookupUpdateEventHandler(onSymbolLookupUpdate);
            api.OnSymbolClassificationsUpdate += new _ILormeLinAPIExEvents_OnSymbolClassificationsUpdateEventHandler(onSymbolClassificationsUpdate);
            return Init(api, onCommandMsg, onQuoteData);
        }

        public static LormeLinAPIEx UnInit(LormeLinAPIEx api, de_OnCommandMsg onCommandMsg, de_OnQuoteData onQuoteData, de_OnSymbolLookupUpdate onSymbolLookupUpdate, de_OnSymbolClassificationsUpdate onSymbolClassificationsUpdate)
        {
            if (api == null) return null;
            api.OnSymbolLookupUpdate -= new _ILormeLinAPIExEvents_OnSymbolLookupUpdateEventHandler(onSymbolLookupUpdate);
            api.OnSymbolClassificationsUpdate -= new _ILormeLinAPIExEvents_OnSymbolClassificationsUpdateEventHandler(onSymbolClassificationsUpdate);
            return UnInit(api, onCommandMsg, onQuoteData);
        }

        /// <summary>Unwires the handlers and disconnects; answers null, the client being done.</summary>
        public static LormeLinAPIEx UnInit(LormeLinAPIEx api, de_OnCommandMsg onCommandMsg, de_OnQuoteData onQuoteData)
        {
            if (api == null) return null;
            api.OnCommandMsg -= new _ILormeLinAPIExEvents_OnCommandMsgEventHandler(onCommandMsg);
            api.OnQuoteData -= new _ILormeLinAPIExEvents_OnQuoteDataEventHandler(onQuoteData);
            api.LoginOut();
            return null;
        }

        /// <summary>Subscribes the quote of a symbol (the type is passed on as its security type); answers the core's reply.</summary>
        public static string SubSymbol(LormeLinAPIEx api, int type, string symbol)
        {
            if (api == null || string.IsNullOrEmpty(symbol)) return "-1";
            return api.SubQuote((int)EQuoteType.emQuote, new DataParameters { Symbol = symbol, SecurityType = type });
        }

        public static string UnSubSymbol(LormeLinAPIEx api, int type, string symbol)
        {
            if (api == null || string.IsNullOrEmpty(symbol)) return "-1";
            return api.UnsubQuote((int)EQuoteType.emQuote, new DataParameters { Symbol = symbol, SecurityType = type });
        }

        /// <summary>Subscribes the Greeks of an option; the type is the Greeks kind ("" the default one).</summary>
        public static string SubGreeks(LormeLinAPIEx api, string symbol, string greeksType = "")
        {
            if (api == null || string.IsNullOrEmpty(symbol)) return "-1";
            return api.SubGreeks(new DataParameters { Symbol = symbol, GreeksType = greeksType ?? "" });
        }

        public static string SubGreeks(LormeLinAPIEx api, string symbol, int greeksType) { return SubGreeks(api, symbol, greeksType.ToString()); }

        public static string UnSubGreeks(LormeLinAPIEx api, string symbol, string greeksType = "")
        {
            if (api == null || string.IsNullOrEmpty(symbol)) return "-1";
            return api.UnsubQuote((int)EQuoteType.emGreeks, new DataParameters { Symbol = symbol });
        }

        public static string UnSubGreeks(LormeLinAPIEx api, string symbol, int greeksType) { return UnSubGreeks(api, symbol, greeksType.ToString()); }

        /// <summary>
        /// Symbols found by code or name, each "symbol,name"; for a "page||count||text" request
        /// the first entry is the total count. No match is a list of one "(null)", or no entry for a symbol code the core does not list.
        /// </summary>
        public static List<string> SymbolLookup(LormeLinAPIEx api, int type, string text)
        {
            if (api == null) return new List<string>();
            return api.SymbolLookup(type, text).Split('|').Where(s => s.Length > 0).ToList();
        }

        /// <summary>Reads the top classification levels named in the comma list, so the tree is in the core's cache; answers the levels found.</summary>
        public static int ClassificationInit(LormeLinAPIEx api, string classify)
        {
            if (api == null) return 0;
            return (classify ?? "").Split(',').Count(c => api.GetSymbolClassifications(c, "", "", "", "") != "");
        }
    }
}
