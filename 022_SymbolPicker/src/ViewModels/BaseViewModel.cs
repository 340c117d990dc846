using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using System.Collections.Generic;
using System.Windows;

namespace SymbolPicker.ViewModels
{
    /// <summary>
    /// What every picker's view model holds: its selection, the product selector window mode the
    /// host window (062) sets with its selection type, the merge options of the MDI host (063),
    /// and which parts of the picker show.
    /// </summary>
    public abstract class BaseViewModel : BindableBase
    {
        /// <summary>
        /// The product selector window's selection types (0 picks a product): one contract, a call
        /// and a put of one month, or a call and a put of one month and strike.
        /// </summary>
        public enum EnumSelectionType
        {
            All = 1,
            OpenInterest = 2,
            Exercise = 3,
        }

        /// <summary>Everything the picker lists.</summary>
        public abstract object GetAllSymbol();

        /// <summary>What the user picked, or null for nothing.</summary>
        public abstract object GetSelected();

        public virtual void ResetState()
        {
        }

        /// <summary>Leaves the services the view model listens to.</summary>
        public virtual void Release()
        {
        }

        public bool ProductSelectorWindowMode { get; set; }

        public int SelectionType { get; set; }

        public ExchangeInfo OpenExchangeInfo { get; set; }

        public ClassTypeInfo OpenClassTypeInfo { get; set; }

        public bool MergeUseProtfolio { get; set; }

        public bool FilterByTradableTime { get; set; }

        private List<string> defaultSelectSymbolList = new List<string>();

        /// <summary>Symbols the product selector window opens with picked.</summary>
        public List<string> DefaultSelectSymbolList
        {
            get { return defaultSelectSymbolList; }
            set
            {
                defaultSelectSymbolList = value;
                ApplyDefaultSelect();
            }
        }

        /// <summary>Picks the symbols of DefaultSelectSymbolList that the picker lists.</summary>
        protected virtual void ApplyDefaultSelect()
        {
        }

        private bool isMerge;
        public bool IsMerge
        {
            get { return isMerge; }
            set { SetProperty(ref isMerge, value); }
        }

        private Visibility visibilityMerge = Visibility.Collapsed;
        public Visibility VisibilityMerge
        {
            get { return visibilityMerge; }
            set { SetProperty(ref visibilityMerge, value); }
        }

        private Visibility visibilitySelectAll = Visibility.Visible;
        public Visibility VisibilitySelectAll
        {
            get { return visibilitySelectAll; }
            set { SetProperty(ref visibilitySelectAll, value); }
        }

        /// <summary>The same as VisibilitySelectAll, under the name the product selector window's message sets.</summary>
        public Visibility SelectAllVisibility
        {
            get { return VisibilitySelectAll; }
            set { VisibilitySelectAll = value; }
        }

        private Visibility visibilityExchange = Visibility.Visible;
        public Visibility VisibilityExchange
        {
            get { return visibilityExchange; }
            set { SetProperty(ref visibilityExchange, value); }
        }

        private bool isEnableExchange = true;
        public bool IsEnableExchange
        {
            get { return isEnableExchange; }
            set { SetProperty(ref isEnableExchange, value); }
        }

        private Visibility visibilityClassType = Visibility.Visible;
        public Visibility VisibilityClassType
        {
            get { return visibilityClassType; }
            set { SetProperty(ref visibilityClassType, value); }
        }

        private bool isEnableClassType = true;
        public bool IsEnableClassType
        {
            get { return isEnableClassType; }
            set { SetProperty(ref isEnableClassType, value); }
        }

        private Visibility optionVisibility = Visibility.Collapsed;
        public Visibility OptionVisibility
        {
            get { return optionVisibility; }
            set { SetProperty(ref optionVisibility, value); }
        }

        private Visibility stockFutureVisibility = Visibility.Collapsed;
        public Visibility StockFutureVisibility
        {
            get { return stockFutureVisibility; }
            set { SetProperty(ref stockFutureVisibility, value); }
        }
    }
}
