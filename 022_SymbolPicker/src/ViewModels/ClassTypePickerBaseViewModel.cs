/*
 * Builds a check-box tree of markets and their classes for one kind of symbol, taken from the
 * symbol info service. The tree is rebuilt from scratch when the service becomes ready and on each
 * update, so earlier checks are not carried over. Subclasses choose the kind through SymbolType or
 * by overriding Lists. Check changes come back through UpdateSelectAllStatus and
 * UpdateOKButtonStatus, which keep the select-all box and the OK button in step with the nodes.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

namespace SymbolPicker.ViewModels
{
    /// <summary>
    /// A tree of markets and their classes of one kind (SymbolType), each with a check box; what
    /// is checked is picked. Filled once the symbol info service is ready and again on each update.
    /// </summary>
    abstract class ClassTypePickerBaseViewModel : BaseViewModel
    {
        protected readonly ISymbolInfoService symbolInfoService;

        /// <summary>
        /// Guards ItemsSource, which is enabled for cross-thread changes, so the tree can be
        /// rebuilt off the UI thread.
        /// </summary>
        private readonly object uiThreadLockObject = new object();

        /// <summary>Set while the select-all box checks or clears every market.</summary>
        private bool isSelectingAll;

        public ObservableCollection<SymbolInfoTreeViewItemModel> ItemsSource { get; } = new ObservableCollection<SymbolInfoTreeViewItemModel>();

        public abstract SymbolType SymbolType { get; }

        protected ClassTypePickerBaseViewModel(ISymbolInfoService symbolInfoService)
        {
            BindingOperations.EnableCollectionSynchronization(ItemsSource, uiThreadLockObject);
            this.symbolInfoService = symbolInfoService;
            // Updates always rebuild, while ServiceReady is hooked only when the service isn't
            // ready yet, so the first fill comes either now or on ServiceReady.
            this.symbolInfoService.SymbolInfoUpdate += InitializeItemsSource;
            if (this.symbolInfoService.IsSymbolInfoServiceReady)
                InitializeItemsSource();
            else
                this.symbolInfoService.ServiceReady += InitializeItemsSource;
        }

        /// <summary>Whether the picker lists markets and classes of this kind.</summary>
        protected virtual bool Lists(SymbolType symbolType)
        {
            return symbolType == SymbolType;
        }

        private void InitializeItemsSource()
        {
            lock (uiThreadLockObject)
                ItemsSource.Clear();
            foreach (ExchangeInfo exchangeInfo in symbolInfoService.GetAllExchangeInfos().Where(e => Lists(e.SymbolType)))
            {
                var exchangeNode = new SymbolInfoTreeViewItemModel(exchangeInfo.Name, NodeTypeEnum.Exchange, exchangeInfo) { ParentViewModel = this };
                foreach (ClassTypeInfo classTypeInfo in exchangeInfo.ClassTypeDictionary.Values.Where(c => Lists(c.SymbolType)).OrderBy(c => c.Code))
                    exchangeNode.Items.Add(new SymbolInfoTreeViewItemModel(classTypeInfo.Name, NodeTypeEnum.Class, classTypeInfo) { ParentViewModel = this });
                // The exchange node joins ItemsSource only after its class nodes are in place, so
                // its own Items are filled without the lock; only ItemsSource, which the UI reads,
                // changes under it.
                lock (uiThreadLockObject)
                    ItemsSource.Add(exchangeNode);
            }
            UpdateSelectAllStatus();
            UpdateOKButtonStatus();
        }

        /// <summary>The class nodes of the tree, at any depth.</summary>
        private IEnumerable<SymbolInfoTreeViewItemModel> ClassNodes(IEnumerable<SymbolInfoTreeViewItemModel> nodes)
        {
            foreach (SymbolInfoTreeViewItemModel node in nodes)
            {
                // Every node is searched, class nodes included, but only class nodes whose Info is
                // a ClassTypeInfo are yielded, so the casts in GetAllSymbol and GetSelected hold.
                if (node.NodeType == NodeTypeEnum.Class && node.Info is ClassTypeInfo)
                    yield return node;
                foreach (SymbolInfoTreeViewItemModel child in ClassNodes(node.Items))
                    yield return child;
            }
        }

        public override object GetAllSymbol()
        {
            return ClassNodes(ItemsSource).Select(n => (ClassTypeInfo)n.Info).ToList();
        }

        /// <summary>The checked classes, or null when none is.</summary>
        public override object GetSelected()
        {
            List<ClassTypeInfo> selected = ClassNodes(ItemsSource).Where(n => n.IsChecked == true).Select(n => (ClassTypeInfo)n.Info).ToList();
            return selected.Count > 0 ? selected : null;
        }

        private bool? isSelectAll = false;

        /// <summary>All markets checked (true), none (false) or some (null); setting it checks or clears all.</summary>
        public bool? IsSelectAll
        {
            get { return isSelectAll; }
            set
            {
                // Stops when the value is unchanged, as SetProperty then returns false, and when
                // null is set, since the mixed state has nothing to apply.
                if (!SetProperty(ref isSelectAll, value) || !value.HasValue)
                    return;
                // While set, any UpdateSelectAllStatus call made as markets change returns at
                // once, so IsSelectAll isn't recomputed mid-loop.
                isSelectingAll = true;
                foreach (SymbolInfoTreeViewItemModel node in ItemsSource)
                {
                    // Disabled markets keep their state: with three markets, one disabled and
                    // unchecked, checking all leaves two checked, and the status update below
                    // makes IsSelectAll null.
                    if (node.IsEnabled)
                        node.IsChecked = value;
                }
                isSelectingAll = false;
                UpdateSelectAllStatus();
            }
        }

        private bool isOKEnabled;
        public bool IsOKEnabled
        {
            get { return isOKEnabled; }
            set { SetProperty(ref isOKEnabled, value); }
        }

        public void UpdateSelectAllStatus()
        {
            if (isSelectingAll)
                return;
            bool? status = null;
            // All is true on an empty list; Count > 0 turns an empty tree into false rather than
            // true.
            if (ItemsSource.All(n => n.IsChecked == true))
                status = ItemsSource.Count > 0;
            else if (ItemsSource.All(n => n.IsChecked == false))
                status = false;
            // Sets the field through SetProperty, not the IsSelectAll setter, so the recomputed
            // state reaches the UI without checking or clearing any market.
            SetProperty(ref isSelectAll, status, nameof(IsSelectAll));
        }

        public void UpdateOKButtonStatus()
        {
            // Only class nodes count, so the OK button follows checked classes, not market boxes.
            IsOKEnabled = ClassNodes(ItemsSource).Any(n => n.IsChecked == true);
        }

        public override void Release()
        {
            symbolInfoService.ServiceReady -= InitializeItemsSource;
            symbolInfoService.SymbolInfoUpdate -= InitializeItemsSource;
        }
    }
}
