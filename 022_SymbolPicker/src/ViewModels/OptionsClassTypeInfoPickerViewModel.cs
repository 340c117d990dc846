/*
 * Lists only markets and classes whose SymbolType is Option, because the base Lists compares each
 * with this SymbolType; the checked classes are the pick.
 */
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace SymbolPicker.ViewModels
{
    /// <summary>
    /// Class picker of options (SymbolType.Option).
    /// </summary>
    class OptionsClassTypeInfoPickerViewModel : ClassTypePickerBaseViewModel
    {
        public override SymbolType SymbolType => SymbolType.Option;

        public OptionsClassTypeInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
        }
    }
}
