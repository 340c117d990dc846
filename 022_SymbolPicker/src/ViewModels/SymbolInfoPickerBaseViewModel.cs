/*
 * Base for pickers listing the symbols of one class: setting ClassInfo reloads through the
 * subclass's InitializeItemsSource, and service updates reach the subclass through
 * OnSymbolInfoUpdate until Release unhooks it.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace SymbolPicker.ViewModels
{
    /// <summary>
    /// A list of the symbols of one class (ClassInfo), loaded again when the class or the symbol
    /// info changes.
    /// </summary>
    public abstract class SymbolInfoPickerBaseViewModel : BaseViewModel
    {
        protected ISymbolInfoService symbolInfoService;

        protected SymbolInfoPickerBaseViewModel(ISymbolInfoService symbolInfoService)
        {
            this.symbolInfoService = symbolInfoService;
            // Hooked for the object's lifetime; Release is the only place it is removed.
            this.symbolInfoService.SymbolInfoUpdate += OnSymbolInfoUpdate;
        }

        private ClassTypeInfo classInfo;
        public ClassTypeInfo ClassInfo
        {
            get { return classInfo; }
            set
            {
                classInfo = value;
                RaisePropertyChanged();
                // With no equality check, setting the same class again still raises the change and
                // reloads; null is handed to the reload as no class.
                InitializeItemsSource();
            }
        }

        private bool isReady;
        public bool IsReady
        {
            get { return isReady; }
            set { SetProperty(ref isReady, value); }
        }

        private bool isLoading;
        public bool IsLoading
        {
            get { return isLoading; }
            set { SetProperty(ref isLoading, value); }
        }

        /// <summary>Lists the symbols of ClassInfo.</summary>
        protected abstract void InitializeItemsSource();

        protected abstract void OnSymbolInfoUpdate();

        public override void Release()
        {
            symbolInfoService.SymbolInfoUpdate -= OnSymbolInfoUpdate;
        }
    }
}
