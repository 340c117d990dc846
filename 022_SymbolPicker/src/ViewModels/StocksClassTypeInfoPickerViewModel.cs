/*
 * Lists only markets and classes whose SymbolType is Stock, because the base Lists compares each
 * with this SymbolType; the checked classes are the pick.
 */
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace SymbolPicker.ViewModels
{
    /// <summary>
    /// Class picker of stocks (SymbolType.Stock).
    /// </summary>
    class StocksClassTypeInfoPickerViewModel : ClassTypePickerBaseViewModel
    {
        public override SymbolType SymbolType => SymbolType.Stock;

        public StocksClassTypeInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
        }
    }
}
