/*
 * Holds a bindable item list for a selector and rebuilds it when the symbol info service becomes
 * ready, when it pushes an update, or when a caller changes the filter list or calls Init. Each
 * rebuild clears ItemsSource, takes fresh items from the derived GetItemsSource, adds them and
 * picks a selection with SelectDefault, where DefaultSelectedItem wins over the first item if it
 * is in the list. SelectedItem and SelectedIndex keep each other in step, and Release detaches the
 * service events.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;

namespace ExchangeSearch.ViewModels
{
    public abstract class BaseViewModel : BindableBase
    {
        protected abstract IList<object> GetItemsSource(ISymbolInfoService symbolInfoService);


        public ObservableCollection<object> ItemsSource { get; } = new ObservableCollection<object>();

        List<Puzzle.Predefine.Domains.Services.Quote.SymbolType> symbolTypeFilterList = new List<Puzzle.Predefine.Domains.Services.Quote.SymbolType>();

        public List<Puzzle.Predefine.Domains.Services.Quote.SymbolType> SymbolTypeFilterList
        {
            get
            {
                return symbolTypeFilterList;
            }
            set
            {
                // This is a reference comparison: assigning the same list instance skips the
                // reload, while a new list with equal contents still rebuilds ItemsSource.
                if (symbolTypeFilterList == value)
                    return;

                symbolTypeFilterList = value;
                InitializItemsSource();
                RaisePropertyChanged();
            }
        }


        /// <summary>
        /// Guards ItemsSource both here and for WPF bindings, because the constructor registers it
        /// with EnableCollectionSynchronization.
        /// </summary>
        private readonly object uiThreadLockObject = new object();

        object defaultSelectedItem = null;
        public object DefaultSelectedItem
        {
            get
            {
                return defaultSelectedItem;
            }
            set
            {
                // SetProperty returns false for an equal value, so the selection is reapplied only
                // when the default actually changes.
                if (SetProperty(ref defaultSelectedItem, value))
                    SelectDefault();
            }
        }


        object selectedItem = null;
        public object SelectedItem
        {
            get
            {
                return selectedItem;
            }
            set
            {
                selectedItem = value;

                RaisePropertyChanged();

                if (selectedItem != null)
                {
                    // Only the backing field is written, not the SelectedIndex property, so the
                    // two setters do not call each other in a loop; an item not in ItemsSource
                    // leaves the index as it was.
                    int index = ItemsSource.IndexOf(selectedItem);
                    if (index >= 0)
                    {
                        selectedIndex = index;
                        RaisePropertyChanged(nameof(SelectedIndex));
                    }
                }
            }
        }

        int selectedIndex = -1;
        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                selectedIndex = value;

                RaisePropertyChanged();

                // Out-of-range values such as -1 are stored and announced but leave SelectedItem
                // unchanged.
                if (selectedIndex >= 0 && selectedIndex < ItemsSource.Count)
                {
                    SelectedItem = ItemsSource[selectedIndex];
                    RaisePropertyChanged(nameof(SelectedItem));
                }
            }
        }

        ISymbolInfoService symbolInfoService;

        public BaseViewModel(ISymbolInfoService symbolInfoService)
        {
            //此行代碼將啟用不同執行緒對同一個Collection進行存取。
            BindingOperations.EnableCollectionSynchronization(ItemsSource, uiThreadLockObject);

            this.symbolInfoService = symbolInfoService;
            this.symbolInfoService.SymbolInfoUpdate += SymbolInfoService_SymbolInfoUpdate;

            //註冊ISymbolInfoService更細細部通知
            if (this.symbolInfoService.IsSymbolInfoServiceReady)
            {
                // This runs the derived GetItemsSource before the derived constructor body;
                // ClassTypeSearchViewModel returns an empty list here because its ExchangeInfo is
                // still null.
                InitializItemsSource();
                return;
            }

            //註冊事件通知
            this.symbolInfoService.ServiceReady += SymbolInfoService_ServiceReady;
        }

        private void SymbolInfoService_SymbolInfoUpdate()
        {
            //詳細資訊更新是推送LIST 清單全數更新
            InitializItemsSource();
        }

        private void SymbolInfoService_ServiceReady()
        {
            //解除不必要的連結
            symbolInfoService.ServiceReady -= SymbolInfoService_ServiceReady;

            //初始化資料
            InitializItemsSource();
        }

        public void Init()
        {
            InitializItemsSource();
        }

        protected void InitializItemsSource()
        {
            try
            {
                lock (uiThreadLockObject)
                {
                    ItemsSource.Clear();
                }

                // The fetch runs outside the lock, so bindings can read the cleared collection
                // while the service call runs.
                var results = GetItemsSource(symbolInfoService);
                // An empty result leaves the list empty and skips SelectDefault, so SelectedItem
                // keeps its previous value.
                if (results.Count > 0)
                {
                    lock (uiThreadLockObject)
                    {
                        ItemsSource.AddRange(results);
                    }
                    SelectDefault();
                }
            }
            catch (Exception)
            {

            }
        }

        public virtual void Release()
        {
            // Removing ServiceReady covers the case where the service never became ready, so the
            // self-removing handler never ran.
            symbolInfoService.ServiceReady -= SymbolInfoService_ServiceReady;
            symbolInfoService.SymbolInfoUpdate -= SymbolInfoService_SymbolInfoUpdate;
            ItemsSource.Clear();
        }

        #region 內部函式和虛擬函式
        /// <summary>
        /// 選定預設值內容
        /// </summary>
        public void SelectDefault()
        {
            if (ItemsSource == null)
                return;

            // Example: with items A, B and C, a default of B selects B; a default of D, or no
            // default, selects A; an empty list changes nothing.
            if (DefaultSelectedItem != null && ItemsSource.Contains(DefaultSelectedItem))
            {
                SelectedItem = DefaultSelectedItem;
            }
            else if (ItemsSource.Count > 0)
            {
                SelectedItem = ItemsSource[0];
            }
        }
        #endregion
    }
}
