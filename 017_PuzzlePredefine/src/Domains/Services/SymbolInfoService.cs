using CommonServiceLocator;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace Puzzle.Predefine.Domains.Services
{
    /// <summary>
    /// Static access to the program's ISymbolInfoService for the domain records.
    /// </summary>
    public static class SymbolInfoService
    {
        /// <summary>
        /// The price-adjustment suffix of an option symbol, from the registered symbol service;
        /// empty while none is registered.
        /// </summary>
        public static string GetADJ(string symbol)
        {
            if (!ServiceLocator.IsLocationProviderSet)
                return string.Empty;
            return ServiceLocator.Current.GetInstance<ISymbolInfoService>().GetADJ(symbol) ?? string.Empty;
        }
    }
}
