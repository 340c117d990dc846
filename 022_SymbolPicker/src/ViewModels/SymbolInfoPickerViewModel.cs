/*
 * Minimal symbol picker: both getters return null and InitializeItemsSource does nothing, so
 * symbol-info updates leave ItemsSource unchanged.
 */
using System.Collections.ObjectModel;
using System.Windows.Data;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services.Quote;
namespace SymbolPicker.ViewModels
{
    class SymbolInfoPickerViewModel : SymbolInfoPickerBaseViewModel
    {
        public override object GetAllSymbol()
        {
            return null;
        }

        public override object GetSelected()
        {
            return null;
        }

        protected override void InitializeItemsSource()
        {
        }

        protected override void OnSymbolInfoUpdate()
        {
            InitializeItemsSource();
        }

        public ObservableCollection<SymbolInfoBase> ItemsSource { get; } = new ObservableCollection<SymbolInfoBase>();

        private readonly object uiThreadLockObject = new object();

        public SymbolInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
            // ItemsSource is registered with WPF for cross-thread access under uiThreadLockObject,
            // so any code that fills it from another thread must lock that object.
            BindingOperations.EnableCollectionSynchronization(ItemsSource, uiThreadLockObject);
        }
    }
}
