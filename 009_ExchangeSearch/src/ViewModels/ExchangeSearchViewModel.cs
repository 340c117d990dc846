using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Collections.Generic;
using System.Linq;

namespace ExchangeSearch.ViewModels
{
    /// <summary>
    /// Lists the markets of the symbol info service, only those of the filtered symbol types
    /// when a filter is set.
    /// </summary>
    class ExchangeSearchViewModel : BaseViewModel
    {
        public ExchangeSearchViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
        }

        protected override IList<object> GetItemsSource(ISymbolInfoService symbolInfoService)
        {
            return symbolInfoService.GetAllExchangeInfos()
                .Where(e => SymbolTypeFilterList.Count == 0 || SymbolTypeFilterList.Contains(e.SymbolType))
                .Cast<object>().ToList();
        }
    }
}
