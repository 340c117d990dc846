/*
 * Loads the symbols of the chosen class into a bindable list for stock and futures pickers, and
 * hands back either the whole list or the single selected symbol. InitializeItemsSource rebuilds
 * the list on a worker thread but blocks until it finishes; it runs on symbol-info updates and on
 * ResetState. For class codes containing "HOT" it asks the quote service for an ordered symbol
 * list. Otherwise it lists every symbol of the class, sorted by SymbolComparer. All writes to
 * ItemsSource take uiThreadLockObject, the same lock registered with WPF for the collection.
 */
using Puzzle.Predefine.Domains;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using TCoreAPI;

namespace SymbolPicker.ViewModels
{
    class StockAndFuturesSymbolInfoPickerViewModel : SymbolInfoPickerBaseViewModel
    {
        private SymbolInfoBase selectionSymbolInfo;
        public SymbolInfoBase SelectionSymbolInfo
        {
            get
            {
                return selectionSymbolInfo;
            }
            set
            {
                selectionSymbolInfo = value;
                RaisePropertyChanged(() => SelectionSymbolInfo);
            }
        }

        public ObservableCollection<SymbolInfoBase> ItemsSource { get; } = new ObservableCollection<SymbolInfoBase>();

        private readonly object uiThreadLockObject = new object();

        public StockAndFuturesSymbolInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
            // Registering the lock lets WPF bindings read ItemsSource while a background thread
            // changes it, provided every writer holds the same lock.
            BindingOperations.EnableCollectionSynchronization(ItemsSource, uiThreadLockObject);
        }

        public override object GetAllSymbol()
        {
            List<SymbolInfoBase> OutList = new List<SymbolInfoBase>();
            // Returns a copy, so callers can't change ItemsSource through it. The result is an
            // empty list, never null, when nothing is loaded.
            if (ItemsSource != null && ItemsSource.Count > 0)
            {
                OutList = ItemsSource.ToList();
            }
            return OutList;
        }

        public override object GetSelected()
        {
            if (null == SelectionSymbolInfo)
            {
                return null;
            }
            return SelectionSymbolInfo;
        }

        protected override void InitializeItemsSource()
        {
            // The work runs on the thread pool, and Wait blocks the caller until it ends.
            // Exceptions are caught and logged inside, so Wait does not rethrow them, and
            // IsLoading and IsReady keep whatever values they had when the error occurred.
            Task.Run(() =>
            {
                try
                {
                    IsReady = false;
                    lock (uiThreadLockObject)
                        ItemsSource.Clear();
                    // With no class chosen, the list stays empty and IsReady stays false.
                    if (null == ClassInfo)
                    {
                        return;
                    }

                    IsLoading = true;
                    bool needAppendItems = false;
                    string _ClissifyName = ClassInfo.ClissifyName;
                    string _ExchangeCode = ClassInfo.ExchangeInfo.OriCode;
                    string _ClassCode = ClassInfo.Code;

                    // The quote-service path is taken only when the classify name, exchange code
                    // and class code are all non-empty and the class code contains HOT.
                    if (!string.IsNullOrEmpty(_ClissifyName) && !string.IsNullOrEmpty(_ExchangeCode) && !string.IsNullOrEmpty(_ClassCode) && _ClassCode.Contains("HOT"))
                    {
                        var dt = SymbolPickerModule.QuoteService.GetSymbolClassifications(_ClissifyName, _ExchangeCode, _ClassCode,"","");
                        if (!string.IsNullOrEmpty(dt))
                        {
                            List<string> list = new List<string>();
                            // The reply is read as rows separated by '|', with the symbol as the
                            // first comma field of each row. For example, "A,1|B,2" gives A and B.
                            string[] rows = dt.Split('|');
                            foreach(var row in rows)
                            {
                                var name = row.Split(',')[0];
                                list.Add(name);
                            }
                            var infos = ClassInfo.SymbolInfoDictionary.Values.ToList();
                            List<SymbolInfoBase> InfoList = new List<SymbolInfoBase>();
                            foreach (string sINFO in list)
                            {
                                // Symbols the service can't resolve are logged and skipped, so the
                                // list may be shorter than the reply.
                                SymbolInfoBase sObj = symbolInfoService.GetSymbolInfo(sINFO);
                                if (null != sObj)
                                {
                                    InfoList.Add(sObj);
                                }
                                else
                                {
                                    Logger.Debug(this, $"[InitializeItemsSource] get SymbolInfoBase failed!!! symbol={sINFO}");
                                }
                            }

                            infos = InfoList.ToList();
                            // The reply's order is kept. The fallback below is skipped only if at
                            // least one symbol resolved.
                            if (infos.Count > 0)
                            {
                                needAppendItems = true;
                                lock (uiThreadLockObject)
                                    ItemsSource.AddRange(infos);
                            }
                        }
                    }
                    if (false == needAppendItems)
                    {
                        var SymbolInfo = ClassInfo.SymbolInfoDictionary.Values.ToList();
                        // Fallback: every symbol of the class, ordered by SymbolComparer.
                        SymbolInfo.Sort(new SymbolComparer());
                        lock (uiThreadLockObject)
                            ItemsSource.AddRange(SymbolInfo);
                    }

                    IsLoading = false;
                    IsReady = true;
                }
                catch (System.Exception ex)
                {
                    Logger.Exception(this, ex);
                }
            }).Wait();
        }

        protected override void OnSymbolInfoUpdate()
        {
            InitializeItemsSource();
        }

        public override void ResetState()
        {
            InitializeItemsSource();
        }
    }

    public class SymbolComparer : IComparer<SymbolInfoBase>
    {
        /// <summary>
        /// Orders by Symbol using string.Compare, which is culture-sensitive. If either symbol is
        /// null or empty, or the comparison throws, the pair counts as equal.
        /// </summary>
        public int Compare(SymbolInfoBase x, SymbolInfoBase y)
        {
            try
            {
                if (string.IsNullOrEmpty(x.Symbol) || string.IsNullOrEmpty(y.Symbol))
                {
                    return 0;
                }
                return string.Compare(x.Symbol, y.Symbol);
            }
            catch
            {
                return 0;
            }
        }
    }
}
