using Puzzle.Predefine.Domains.Services.Quote;

namespace Puzzle.Predefine.Domains
{
    /// <summary>
    /// Base of every instrument record: the symbol code, its kind and the text shown for it.
    /// </summary>
    public class SymbolInfoBase
    {
        public string Symbol { get; set; } = string.Empty;

        public SymbolType SymbolType { get; set; }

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
    }
}
