/*
 * Configures the shared class-type picker for futures only by fixing SymbolType to Future; loading
 * and selection all come from ClassTypePickerBaseViewModel.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
namespace SymbolPicker.ViewModels
{
    class FuturesClassTypeInfoPickerViewModel : ClassTypePickerBaseViewModel
    {
        public override SymbolType SymbolType => SymbolType.Future;

        public FuturesClassTypeInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
        }
    }
}
