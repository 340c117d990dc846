using Puzzle.Predefine.Domains.Services.Quote;

namespace TCoreOrderService
{
    /// <summary>
    /// A trade core symbol ("TC.F.TWF.FITX.202401") read for its kind: the second part is S
    /// (stock), F or F2 (futures), O or O2 (options); anything else is None.
    /// </summary>
    public class SimpleTCSymbol
    {
        public SimpleTCSymbol(string symbol)
        {
            Symbol = symbol ?? "";
            string[] parts = Symbol.Split('.');
            switch (parts.Length > 1 ? parts[1] : "")
            {
                case "S": SymbolType = SymbolType.Stock; break;
                case "F": case "F2": SymbolType = SymbolType.Future; break;
                case "O": case "O2": SymbolType = SymbolType.Option; break;
                default: SymbolType = SymbolType.None; break;
            }
        }

        public string Symbol { get; }

        public SymbolType SymbolType { get; }
    }
}
