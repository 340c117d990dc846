using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// Base of every instrument record: the symbol code, its kind and the text shown for it.
    /// </summary>
    public class SymbolInfoBase
    {
        /// <summary>The catalogue the records ask for option adjustments; the quote service sets itself here.</summary>
        public static ISymbolInfoService SymbolInfoService { get; set; }

        public string Symbol { get; set; } = string.Empty;

        public SymbolType SymbolType { get; set; }

        /// <summary>Symbol code as sent to trading.</summary>
        public string TradeSymbol { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string SymbolName { get; set; } = string.Empty;

        public string ShortName { get; set; } = string.Empty;

        public ExchangeInfo ExchangeInfo { get; set; }

        public ClassTypeInfo ClassTypeInfo { get; set; }

        /// <summary>Shown name; falls back to the symbol code while no name is set.</summary>
        public virtual string DisplayContract
        {
            get { return string.IsNullOrEmpty(displayContract) ? Symbol : displayContract; }
            set { displayContract = value; }
        }
        private string displayContract = string.Empty;

        /// <summary>
        /// A new record of the class for the kind: stock, future or option; null for any other kind.
        /// </summary>
        public static SymbolInfoBase CreateSymbolInfo(SymbolType symbolType)
        {
            switch (symbolType)
            {
                case SymbolType.Stock:
                    return new StockSymbolInfo();
                case SymbolType.Future:
                    return new FutureSymbolInfo();
                case SymbolType.Option:
                    return new OptionSymbolInfo();
                default:
                    return null;
            }
        }

        public override string ToString()
        {
            return Symbol;
        }
    }

    /// <summary>
    /// An instrument that settles in a month (futures and options).
    /// </summary>
    public class SettlementSymbolInfo : SymbolInfoBase
    {
        public string Month { get; set; } = string.Empty;

        /// <summary>
        /// The virtual twin of this contract for a virtual class such as "HOT": its symbol is this
        /// symbol's first four parts and the virtual string, e.g. "TC.F.TWF.FITX.202401" with "HOT"
        /// gives "TC.F.TWF.FITX.HOT".
        /// </summary>
        public VirtualSettlementSymbolInfo CreateVirtualSettlementSymbolInfo(string virtualString)
        {
            string[] parts = Symbol.Split('.');
            string prefix = parts.Length > 4 ? string.Join(".", parts, 0, 4) : Symbol;
            return new VirtualSettlementSymbolInfo(this)
            {
                Symbol = prefix + "." + virtualString,
                TradeSymbol = TradeSymbol,
                Name = Name,
                SymbolName = SymbolName,
                ShortName = ShortName,
                ExchangeInfo = ExchangeInfo,
                ClassTypeInfo = ClassTypeInfo,
            };
        }
    }
}
