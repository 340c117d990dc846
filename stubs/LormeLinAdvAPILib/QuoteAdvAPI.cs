// Stand-in for the trading core's advanced quote COM client class LormeLinAdvAPILib.QuoteAdvAPI:
// keeps the custom spreads in this process, for as long as it runs, and hands the custom Greeks
// requests to the quote core (GarviRex), which answers a position analysis through the Greeks
// subscriptions of its Greeks type.
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace LormeLinAdvAPILib
{
    public delegate void _IQuoteAdvAPIEvents_OnCommandMsgEventHandler([In] int MsgType, [In] int MsgCode, [In, MarshalAs(UnmanagedType.BStr)] string MsgString);
    public delegate void _IQuoteAdvAPIEvents_OnStatusInfoUpdateEventHandler([In, MarshalAs(UnmanagedType.BStr)] string bstrType, [In] int Status);

    /// <summary>A custom spread: its symbol, name, formula and up to five legs.</summary>
    public class Spread
    {
        public string Symbol { get; set; } = "";
        public string SymbolName { get; set; } = "";
        public string Formula { get; set; } = "";
        public string SymbolA { get; set; } = "";
        public string AccountA { get; set; } = "";
        public string ChasePriceA { get; set; } = "";
        public int SideA { get; set; }
        public int RatioA { get; set; }
        public double MultiplierA { get; set; }
        public int ActiveA { get; set; }
        public int LeanVolA { get; set; }
        public int TimeInForceA { get; set; }
        public string SymbolB { get; set; } = "";
        public string AccountB { get; set; } = "";
        public string ChasePriceB { get; set; } = "";
        public int SideB { get; set; }
        public int RatioB { get; set; }
        public double MultiplierB { get; set; }
        public int ActiveB { get; set; }
        public int LeanVolB { get; set; }
        public int TimeInForceB { get; set; }
        public string SymbolC { get; set; } = "";
        public string AccountC { get; set; } = "";
        public string ChasePriceC { get; set; } = "";
        public int SideC { get; set; }
        public int RatioC { get; set; }
        public double MultiplierC { get; set; }
        public int ActiveC { get; set; }
        public int LeanVolC { get; set; }
        public int TimeInForceC { get; set; }
        public string SymbolD { get; set; } = "";
        public string AccountD { get; set; } = "";
        public string ChasePriceD { get; set; } = "";
        public int SideD { get; set; }
        public int RatioD { get; set; }
        public double MultiplierD { get; set; }
        public int ActiveD { get; set; }
        public int LeanVolD { get; set; }
        public int TimeInForceD { get; set; }
        public string SymbolE { get; set; } = "";
        public string AccountE { get; set; } = "";
        public string ChasePriceE { get; set; } = "";
        public int SideE { get; set; }
        public int RatioE { get; set; }
        public double MultiplierE { get; set; }
        public int ActiveE { get; set; }
        public int LeanVolE { get; set; }
        public int TimeInForceE { get; set; }
        public int Storage { get; set; }
        public int CalBidAsk { get; set; }
        public int Order { get; set; }
        public double TicksSize { get; set; }
        public int InsideQuote { get; set; }
        public long QuoteLimit { get; set; }
        public int HedgeRound { get; set; }
    }

    public class QuoteAdvAPI
    {
        static readonly Dictionary<string, Spread> spreads = new Dictionary<string, Spread>();
        bool connected;

        public event _IQuoteAdvAPIEvents_OnCommandMsgEventHandler OnCommandMsg;
        /// <summary>The core's connection states by kind ("Trade", "Quote", "Message"): 1 up, -1 down, -2 no trade login.</summary>
        public event _IQuoteAdvAPIEvents_OnStatusInfoUpdateEventHandler OnStatusInfoUpdate;

        /// <summary>Connects to the core at the Host of TCoreSim.ini (the host the caller names is not used); 0 when connected, -1 unless that host is this machine.</summary>
        public int Connect(string host, string systemName)
        {
            if (!TCoreSim.TradeCore.HostIsLocal()) return -1;
            connected = true;
            OnCommandMsg?.Invoke(2, 1, systemName);
            OnStatusInfoUpdate?.Invoke("Trade", -2);
            OnStatusInfoUpdate?.Invoke("Quote", 1);
            OnStatusInfoUpdate?.Invoke("Message", 1);
            return 0;
        }

        public void Disconnect()
        {
            connected = false;
            OnCommandMsg?.Invoke(2, 0, "");
            OnStatusInfoUpdate?.Invoke("Quote", -1);
            OnStatusInfoUpdate?.Invoke("Message", -1);
        }

        /// <summary>Adds or replaces a custom spread; 0 when kept, -1 when not connected or without a symbol.</summary>
        public int EditSpread(string symbol, string symbolName, Spread spread)
        {
            if (!connected || string.IsNullOrEmpty(symbol) || spread == null) return -1;
            spread.Symbol = symbol;
            spread.SymbolName = symbolName ?? "";
            lock (spreads) spreads[symbol] = spread;
            return 0;
        }

        public int RemoveSpread(string symbol)
        {
            lock (spreads) return spreads.Remove(symbol ?? "") ? 0 : -1;
        }

        /// <summary>Hands the core a custom Greeks request (JSON with its GreeksType); 0 when connected.</summary>
        public int SetCustomGreeksSetting(string setting)
        {
            if (!connected) return -1;
            GarviRex.QuoteCore.SetCustomGreeks(setting ?? "");
            return 0;
        }
    }
}
