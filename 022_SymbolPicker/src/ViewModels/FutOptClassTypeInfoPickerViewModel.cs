using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace SymbolPicker.ViewModels
{
    /// <summary>
    /// Class picker of futures and options together, so it has no single SymbolType.
    /// </summary>
    class FutOptClassTypeInfoPickerViewModel : ClassTypePickerBaseViewModel
    {
        public override SymbolType SymbolType => SymbolType.None;

        public FutOptClassTypeInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
        }

        protected override bool Lists(SymbolType symbolType)
        {
            return symbolType == SymbolType.Future || symbolType == SymbolType.Option;
        }
    }
}
