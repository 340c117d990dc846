/*
 * Models a node of a tri-state checkbox tree and keeps each parent's check state in step with its
 * children. Checking a node pushes a definite true or false down to all its children. Each child's
 * IsChecked change reaches the parent through PropertyChanged, which updates childSelectCount, and
 * that count sets the parent to checked, unchecked or partial. The flags _isDoCheck and
 * _updateType stop these two directions from feeding back into each other. Expanding an exchange
 * node also records its code in per-type lists on SymbolPickerModule.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using TCoreAPI;

namespace SymbolPicker.ViewModels
{
    enum NodeTypeEnum
    {
        None,
        Exchange,
        Class
    }
    class SymbolInfoTreeViewItemModel : BindableBase
    {
        /// <summary>
        /// Last seen check state of each child, keyed by Header. Only Exchange nodes use it, and
        /// children sharing a Header share one entry.
        /// </summary>
        private Dictionary<string, bool?> _mapCheckStatus = new Dictionary<string, bool?>();
        public NodeTypeEnum NodeType { get; set; }
        public SymbolInfoTreeViewItemModel Parent { get; private set; }
        private ClassTypePickerBaseViewModel _ParentViewModel = null;
        public ClassTypePickerBaseViewModel ParentViewModel
        {
            get { return _ParentViewModel; }
            set
            {
                _ParentViewModel = value;
                RaisePropertyChanged(() => ParentViewModel);
            }
        }
        public bool IsSymbolInfoNode => SymbolInfoBase != null;
        private bool _isDoCheck = false;
        /// <summary>
        /// _isDoCheck is true while this node's own IsChecked setter runs. _updateType is 1 while
        /// childSelectCount is writing IsChecked.
        /// </summary>
        private int _childSelectCount = 0;
        private int _updateType = 0;
        /// <summary>
        /// Number of children counted as checked. Each change recomputes this node's IsChecked from
        /// it, unless the node is itself pushing a check state down.
        /// </summary>
        private int childSelectCount
        {
            get { return _childSelectCount; }
            set
            {
                if (_childSelectCount != value)
                {
                    _childSelectCount = value;
                    // With _updateType at 1, the IsChecked setter below updates this node without
                    // pushing the derived state back down to its children.
                    _updateType = 1;
                    if (_isDoCheck == false)
                    {
                        // Example with three children: a count of 0 gives false, 3 gives true, and
                        // 1 or 2 give null for partial. With no children, a count of 0 gives
                        // false.
                        if (_childSelectCount == 0)
                        {
                            IsChecked = false;
                        }
                        else if (_childSelectCount == Items.Count)
                        {
                            IsChecked = true;
                        }
                        else
                        {
                            IsChecked = null;
                        }
                    }
                    _updateType = 0;
                }
            }
        }
        public SymbolInfoBase SymbolInfoBase { get; private set; }
        /// <summary>
        /// Nodes without a symbol report SymbolType.None.
        /// </summary>
        public SymbolType SymbolType
        {
            get
            {
                if (SymbolInfoBase != null)
                {
                    return SymbolInfoBase.SymbolType;
                }
                else
                {
                    return SymbolType.None;
                }
            }
        }
        private bool isExpanded;
        
        public bool IsExpanded
        {
            get
            {
                return isExpanded;
            }
            set
            {
                if (isExpanded == value)
                    return;

                isExpanded = value;
                RaisePropertyChanged(() => IsExpanded);

                // Only ExchangeInfo nodes are tracked. The exchange code is added once to the
                // module list for its Option, Future or Stock type when expanded, and removed when
                // collapsed. Other symbol types are not recorded.
                if (Info is ExchangeInfo)
                {
                    string code = ((ExchangeInfo)Info).Code;                 
                    if (((ExchangeInfo)Info).SymbolType == SymbolType.Option)
                    {
                        if (IsExpanded)
                        {
                            if (!SymbolPickerModule.ListExchandedExchangeCode_OPT.Contains(code))
                                SymbolPickerModule.ListExchandedExchangeCode_OPT.Add(code);
                        }
                        else
                        {
                            SymbolPickerModule.ListExchandedExchangeCode_OPT.Remove(code);
                        }
                    }
                    else if (((ExchangeInfo)Info).SymbolType == SymbolType.Future)
                    {
                        if (IsExpanded)
                        {
                            if (!SymbolPickerModule.ListExchandedExchangeCode_FUT.Contains(code))
                                SymbolPickerModule.ListExchandedExchangeCode_FUT.Add(code);
                        }
                        else
                        {
                            SymbolPickerModule.ListExchandedExchangeCode_FUT.Remove(code);
                        }
                    }
                    else if (((ExchangeInfo)Info).SymbolType == SymbolType.Stock)
                    {
                        if (IsExpanded)
                        {
                            if (!SymbolPickerModule.ListExchandedExchangeCode_STK.Contains(code))
                                SymbolPickerModule.ListExchandedExchangeCode_STK.Add(code);
                        }
                        else
                        {
                            SymbolPickerModule.ListExchandedExchangeCode_STK.Remove(code);
                        }
                    }
                }

            }
        }
        private string header = string.Empty;
        public string Header
        {
            get
            {
                return header;
            }
            set
            {
                if (header != value)
                {
                    header = value;
                    RaisePropertyChanged(() => Header);
                }
            }
        }
        public object Info { get; set; }
        /// <summary>
        /// null means partially checked.
        /// </summary>
        private bool? isChecked = false;
        public bool? IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                if (isChecked != value)
                {
                    // Set while children are updated, so their change events adjust
                    // childSelectCount without recomputing this node's state midway.
                    _isDoCheck = true;
                    isChecked = value;
                    // A null (partial) value is never pushed down, and neither is a value that
                    // childSelectCount derived from the children.
                    if ((value.HasValue) && (_updateType != 1))
                    {
                        Items.CollectionChanged -= Items_CollectionChanged;
                        for (int i = 0; i < Items.Count; i++)
                        {
                            Items[i].IsChecked = value;
                        }
                        Items.CollectionChanged += Items_CollectionChanged;
                    }
                    // Raised after the children are set, so the parent's handler sees this node's
                    // final state and updates its own count.
                    RaisePropertyChanged(() => IsChecked);
                    if (ParentViewModel != null)
                    {
                        // Runs for each node whose change has a ParentViewModel, so a push-down
                        // can trigger these refreshes once per child.
                        ParentViewModel.UpdateSelectAllStatus();
                        ParentViewModel.UpdateOKButtonStatus();
                    }
                    _isDoCheck = false;
                }
            }
        }

        private bool isEnabled = true;

        public bool IsEnabled
        {
            get
            {
                return isEnabled;
            }
            set
            {
                if (isEnabled != value)
                {
                    isEnabled = value;
                    RaisePropertyChanged(() => IsEnabled);
                }
            }
        }

        public ObservableCollection<SymbolInfoTreeViewItemModel> Items { get; } = new ObservableCollection<SymbolInfoTreeViewItemModel>();

        public SymbolInfoTreeViewItemModel(string header, NodeTypeEnum nodeType, object info)
        {
            Header = header;
            NodeType = nodeType;
            Info = info;
            // Hooks child additions and removals, so every added child gets this node as Parent
            // and reports its check changes here.
            Items.CollectionChanged += Items_CollectionChanged;
        }

        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            try
            {
                if (e.OldItems != null)
                {
                    foreach (object oldItem in e.OldItems)
                    {
                        if (oldItem is SymbolInfoTreeViewItemModel itemModel)
                        {
                            itemModel.PropertyChanged -= symbolInfoTreeViewItemModel_PropertyChanged;
                            itemModel.Parent = null;
                            // A removed child that was checked lowers the count. Partial or
                            // unchecked children leave it unchanged.
                            if (itemModel.IsChecked != null)
                            {
                                if (itemModel.IsChecked == true)
                                    childSelectCount--;
                            }
                        }
                    }
                }
                if (e.NewItems != null)
                {
                    foreach (object newItem in e.NewItems)
                    {
                        if (newItem is SymbolInfoTreeViewItemModel itemModel)
                        {
                            itemModel.Parent = this;
                            itemModel.PropertyChanged += symbolInfoTreeViewItemModel_PropertyChanged;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors are logged and not rethrown.
                Logger.Exception(this, ex);
            }
        }

        private void symbolInfoTreeViewItemModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            try
            {
                if (e.PropertyName == nameof(IsChecked))
                {
                    if (sender is SymbolInfoTreeViewItemModel itemModel)
                    {
                        // Exchange nodes recount from _mapCheckStatus instead of stepping the
                        // count, so repeated events for the same child don't count twice.
                        if (NodeType == NodeTypeEnum.Exchange)
                        {
                            _mapCheckStatus[itemModel.Header] = itemModel.IsChecked;
                            bool _hasHalfState = false;
                            int count = 0;
                            // Both true and null children are counted. For example, with two
                            // children, one true and one partial, the count reaches 2.
                            foreach (var entry in _mapCheckStatus)
                            {
                                if (entry.Value != null)
                                {
                                    if (entry.Value.Value == true)
                                    {
                                        count++;
                                    }
                                }
                                else if (entry.Value == null)
                                {
                                    count++;
                                    _hasHalfState = true;
                                }
                            }
                            // If the count covers every child but one is partial, it is lowered by
                            // one so the exchange shows partial rather than checked. The example
                            // above becomes 1, which gives null.
                            if ((Items.Count == count) && _hasHalfState == true)
                            {
                                count--;
                            }
                            childSelectCount = count;
                            return;
                        }

                        // Other nodes step the count: a child turning checked or partial adds one,
                        // and a child turning unchecked subtracts one.
                        if (itemModel.IsChecked == null)
                        {
                            childSelectCount++;
                            return;
                        }
                        else if (itemModel.IsChecked != null && itemModel.IsChecked == true)
                        {
                            childSelectCount++;
                            return;
                        }
                        
                        childSelectCount--;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }
    }
}
