/*
 * Connects a quote service to a grid of quote rows. SetServiceEvents registers the four callbacks
 * on a background thread. Futures quotes from QuoteAPI_OnQuoteData go into a concurrent queue. A
 * Worker_Update thread then loops over DataUpdate, which keeps only the latest quote per symbol
 * and applies each through StockDataUpdate to the parent view's dictionaries and rows. Symbol
 * lookup and classification updates rebuild the parent's combo box on a new thread, and
 * UnSetServiceEvents unregisters the callbacks and stops the worker.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using TCoreAPI;
using GarviRex;
using TWStockSpread.Models;
using TWStockSpread.Views;
using ProductSelector2.ViewModel;

namespace TWStockSpread.ViewModels
{
    public class TWStockSpreadViewModel : ViewModelBase
    {
        /// <summary>
        /// Must be set before callbacks arrive, because StockDataUpdate and both symbol callbacks
        /// dereference it directly.
        /// </summary>
        public TWStockSpreadView parent;
        /// <summary>
        /// Each property below forwards to m_objModel and raises PropertyChanged only when the new
        /// value differs by ==. Assigning the same value or object again raises nothing.
        /// </summary>
        public ObservableCollection<QuoteDataViewModel> listQuoteDataGrid
        {
            get { return this.m_objModel.listQuoteDataGrid; }
            set
            {
                if (this.m_objModel.listQuoteDataGrid == value) return;
                this.m_objModel.listQuoteDataGrid = value;
                this.OnPropertyChanged("listQuoteDataGrid");
            }
        }

        public int SystemFontSize
        {
            get { return this.m_objModel.SystemFontSize; }
            set
            {
                if (this.m_objModel.SystemFontSize == value) return;
                this.m_objModel.SystemFontSize = value;
                this.OnPropertyChanged("SystemFontSize");
            }
        }
        public ComboBoxViewModel SymbolComboBoxItem
        {
            get { return this.m_objModel.SymbolComboBoxItem; }
            set
            {
                if (this.m_objModel.SymbolComboBoxItem == value) return;
                this.m_objModel.SymbolComboBoxItem = value;
                this.OnPropertyChanged("SymbolComboBoxItem");
            }
        }

        public int SymbolComboBoxIndex
        {
            get { return this.m_objModel.SymbolComboBoxIndex; }
            set
            {
                if (this.m_objModel.SymbolComboBoxIndex == value) return;
                this.m_objModel.SymbolComboBoxIndex = value;
                this.OnPropertyChanged("SymbolComboBoxIndex");
            }
        }
        public ObservableCollection<ComboBoxViewModel> listSymbolComboBox
        {
            get { return this.m_objModel.listSymbolComboBox; }
            set
            {
                if (this.m_objModel.listSymbolComboBox == value) return;
                this.m_objModel.listSymbolComboBox = value;
                this.OnPropertyChanged("listSymbolComboBox");
            }
        }

        /// <summary>
        /// Stays null until the init thread in SetServiceEvents stores the result of Quote.Init;
        /// SubSymbol and UnSubSymbol return early while it is null.
        /// </summary>
        public LormeLinAPIEx QuoteAPI = null;
        private TWStockSpreadData m_objModel = new TWStockSpreadData();
        /// <summary>
        /// The quote callback fills this queue and the worker thread drains it, so the two sides
        /// need no shared lock.
        /// </summary>
        private ConcurrentQueue<QuoteDataFuture> UpdateDataQueue = new ConcurrentQueue<QuoteDataFuture>();
        /// <summary>
        /// Gathers the latest quote per symbol within one DataUpdate pass, and also serves as that
        /// pass's lock object.
        /// </summary>
        private Dictionary<string, QuoteDataFuture> m_dicSymbolData = new Dictionary<string, QuoteDataFuture>();
        /// <summary>
        /// Created lazily by the first futures quote and cleared by UnSetServiceEvents.
        /// </summary>
        private Worker_Update worker_Update = null;

        public TWStockSpreadViewModel()
        {

        }

        public void SetServiceEvents()
        {
            try
            {
                if (this.QuoteAPI == null)
                {
                    // The result of Quote.Init is assigned on the new thread, so QuoteAPI stays
                    // null until that call returns.
                    Thread t = new Thread(() => this.QuoteAPI = Quote.Init(this.QuoteAPI, new de_OnCommandMsg(QuoteAPI_OnCommandMsg), new de_OnQuoteData(QuoteAPI_OnQuoteData), new de_OnSymbolLookupUpdate(this.QuoteAPI_OnSymbolLookupUpdate), new de_OnSymbolClassificationsUpdate(QuoteAPI_OnSymbolClassificationsUpdate)));
                    t.Start();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        public void UnSetServiceEvents()
        {
            try
            {
                if (this.QuoteAPI != null)
                {
                    Thread t = new Thread(() =>
                    {
                        this.QuoteAPI = Quote.UnInit(this.QuoteAPI, new de_OnCommandMsg(QuoteAPI_OnCommandMsg), new de_OnQuoteData(QuoteAPI_OnQuoteData), new de_OnSymbolLookupUpdate(this.QuoteAPI_OnSymbolLookupUpdate), new de_OnSymbolClassificationsUpdate(QuoteAPI_OnSymbolClassificationsUpdate));

                        // The worker is copied and the field cleared before Stop. A quote that
                        // arrives afterwards then creates a fresh worker instead of resuming the
                        // stopped one.
                        Worker_Update worker = this.worker_Update;
                        this.worker_Update = null;
                        // Stop blocks until the worker thread ends, which happens here on the
                        // background thread rather than on the caller's thread.
                        if (worker != null)
                            worker.Stop();
                    });
                    t.Start();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            try
            {
                // The combo box rebuild runs on its own thread instead of the callback's thread.
                Thread t = new Thread(() => this.parent.SetSymbolComboBox());
                t.Start();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                // Only message type 2 is handled, and within it only codes 0 and 1 are logged;
                // every other message is ignored.
                switch (MsgType)
                {
                    case 2:
                        switch (MsgCode)
                        {
                            case 0:
                                WriteLog("TC Disconnected");
                                break;
                            case 1:
                                WriteLog("TC Connected");
                                break;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                // Only data type 1 for the futures kind is queued; any other combination is
                // dropped.
                switch (DataType)
                {
                    case 1:
                        switch (SecurityType)
                        {
                            case (int)TCSecKindConstants.TC_SEC_FUTURE: // Futures
                                {
                                    QuoteDataFuture quote = (QuoteDataFuture)QuoteData;
                                    // The symbol is the key used in DataUpdate, so a quote without
                                    // one is skipped.
                                    if (string.IsNullOrEmpty(quote.Symbol)) return;
                                    this.UpdateDataQueue.Enqueue(quote);
                                    // The first quote starts the worker. Later quotes call Resume,
                                    // which signals the worker to run one more pass.
                                    if (this.worker_Update == null)
                                    {
                                        this.worker_Update = new Worker_Update(this);
                                        this.worker_Update.Start();
                                    }
                                    else
                                    {
                                        this.worker_Update.Resume();
                                    }
                                }
                                break;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        public void DataUpdate(object state)
        {
            try
            {
                // The lock is held for the whole pass, including the sleep, so two passes never
                // interleave.
                lock (this.m_dicSymbolData)
                {
                    // A later quote for the same symbol overwrites an earlier one. For example, a
                    // queue of A1, B1, A2 leaves {A: A2, B: B1}, so only two updates are applied.
                    while (true)
                    {
                        QuoteDataFuture quote;
                        if (!this.UpdateDataQueue.TryDequeue(out quote))
                        {
                            break;
                        }
                        this.m_dicSymbolData[quote.Symbol] = quote;
                    }

                    // Quotes that arrive during this 100 ms wait stay in the queue for the next
                    // pass.
                    Thread.Sleep(100);

                    foreach (var quote in this.m_dicSymbolData.Values)
                    {
                        StockDataUpdate(quote);
                    }
                    // Clearing the dictionary means the next pass applies only quotes that arrived
                    // since this one.
                    this.m_dicSymbolData.Clear();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        private void StockDataUpdate(QuoteDataFuture quote)
        {
            try
            {
                lock (parent.m_dicQuoteData)
                {
                    // The status column is refreshed only for symbols already present in
                    // parent.m_dicSumbolStatus.
                    if (parent.m_dicSumbolStatus.ContainsKey(quote.Symbol))
                    {
                        string QuoteRuleFlags = quote.GetStringFromIndex(13);
                        // The integer at index 121 picks one character of the string at index 13.
                        // For example, flags "0004" with position 3 give '4', which goes to
                        // DisplayStatus(4).
                        int ClosePriceFlagIndex = (int)quote.GetValueFromIndex(121);
                        int temp = 0;
                        string showStatus = null;
                        // Empty flags or a position past the end give "". A non-digit character
                        // leaves temp at 0 after TryParse, which also gives "".
                        if (string.IsNullOrEmpty(QuoteRuleFlags) || QuoteRuleFlags.Length <= ClosePriceFlagIndex)
                        {
                            showStatus = "";
                        }
                        else
                        {
                            int.TryParse(QuoteRuleFlags.Substring(ClosePriceFlagIndex, 1), out temp);
                            showStatus = DisplayStatus(temp);
                        }
                        // Rows are touched only when the status changed. Every grid row whose
                        // Symbol contains quote.Symbol as a substring gets the new value.
                        if (parent.m_dicSumbolStatus[quote.Symbol] == null || !parent.m_dicSumbolStatus[quote.Symbol].Equals(showStatus))
                        {
                            parent.m_dicSumbolStatus[quote.Symbol] = showStatus;

                            foreach (var item in listQuoteDataGrid)
                            {
                                if (item.Symbol.Contains(quote.Symbol))
                                {
                                    item.ShowStatus = showStatus;
                                }
                            }
                        }
                    }

                    if (parent.m_dicQuoteData.ContainsKey(quote.Symbol))
                    {
                        // Rebuilds a status key from the dot-separated parts 0, 2 and 3, inserting
                        // "F" only when part 0 is "F2". "F2.a.b.c" becomes "F2.F.b.c" and
                        // "X.a.b.c" becomes "X..b.c". Fewer than four parts throw, and the catch
                        // below logs it.
                        string tempStr = string.Format("{0}.{1}.{2}.{3}", quote.Symbol.Split('.')[0], quote.Symbol.Split('.')[0].Equals("F2") ? "F" : "", quote.Symbol.Split('.')[2], quote.Symbol.Split('.')[3]);
                        // The row's status is copied only when the key has a non-null status that
                        // differs from the row's. Update(quote) runs in either case.
                        if (parent.m_dicSumbolStatus.ContainsKey(tempStr) && parent.m_dicSumbolStatus[tempStr] != null && !parent.m_dicQuoteData[quote.Symbol].ShowStatus.Equals(parent.m_dicSumbolStatus[tempStr]))
                        {
                            parent.m_dicQuoteData[quote.Symbol].ShowStatus = string.IsNullOrEmpty(parent.m_dicSumbolStatus[tempStr]) ? "" : parent.m_dicSumbolStatus[tempStr];
                        }
                        parent.m_dicQuoteData[quote.Symbol].Update(quote);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        public void SubSymbol(string symbol)
        {
            try
            {
                // Empty symbols are ignored, and so are calls made before QuoteAPI exists. The
                // subscription itself runs on a new thread with the futures kind.
                if (string.IsNullOrEmpty(symbol) || this.QuoteAPI == null) return;
                Thread t = new Thread(() => Quote.SubSymbol(this.QuoteAPI, (int)TCSecKindConstants.TC_SEC_FUTURE, symbol));
                t.Start();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        public void UnSubSymbol(string symbol)
        {
            try
            {
                if (string.IsNullOrEmpty(symbol) || this.QuoteAPI == null) return;
                Thread t = new Thread(() => Quote.UnSubSymbol(this.QuoteAPI, (int)TCSecKindConstants.TC_SEC_FUTURE, symbol));
                t.Start();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Maps 0 and any unknown value to "", and 1 through 4 to localized resource text with the
        /// shown fallback strings. If the lookup throws, it logs and returns null.
        /// </summary>
        private string DisplayStatus(int status)
        {
            try
            {
                switch (status)
                {
                    case 0:
                        return "";
                    case 1:
                        return I4Framework.Func.GetResource("FutureQuoteTW.k64", "試撮").ToString();
                    case 2:
                        return I4Framework.Func.GetResource("FutureQuoteTW.k65", "暫停").ToString();
                    case 3:
                        return I4Framework.Func.GetResource("FutureQuoteTW.k66", "禁刪").ToString();
                    case 4:
                        return I4Framework.Func.GetResource("FutureQuoteTW.k67", "收盤").ToString();
                    default:
                        return "";
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
            return default(string);
        }

        private void QuoteAPI_OnSymbolLookupUpdate()
        {
            try
            {
                Thread t = new Thread(() => this.parent.SetSymbolComboBox());
                t.Start();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// CallerMemberName fills strCaller, so each log line carries the class name and the
        /// calling method.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [System.Runtime.CompilerServices.CallerMemberName] string strCaller = null)
        {
            TWStockSpreadModule.WriteLog("[" + "TWStockSpreadViewModel" + "]" + "[" + strCaller + "]" + strMsg, this, bIsException);
        }
    }

    /// <summary>
    /// Runs DataUpdate in a loop on a background thread. Each pass waits for a Resume, and the loop
    /// ends after Stop.
    /// </summary>
    class Worker_Update
    {
        TWStockSpreadViewModel ViewModel = null;
        Thread _thread;
        ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Starts signaled, so the first pass runs at once. Being auto-reset, several Resume calls
        /// made before the next wait collapse into one extra pass.
        /// </summary>
        AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        public Worker_Update(TWStockSpreadViewModel ViewModel)
        {
            this.ViewModel = ViewModel;
        }
        /// <summary>
        /// Shutdown is checked only after a pass, so the thread always finishes the DataUpdate it
        /// started.
        /// </summary>
        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                this.ViewModel.DataUpdate(null);
            } while (!_shutdownEvent.WaitOne(0));
        }
        public void Start()
        {
            _thread = new Thread(Job);
            // As a background thread it does not keep the process alive.
            _thread.IsBackground = true;
            _thread.Start();
        }
        public void Resume()
        {
            _pauseEvent.Set();
        }
        /// <summary>
        /// Sets shutdown, then wakes a thread that is waiting on the pause event. The thread runs
        /// one last pass, sees shutdown and exits, and Join waits for that.
        /// </summary>
        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();//wait for the thread to join
        }
    }
}
