/*
 * Connects a quote service to a WPF view and keeps the view's quote rows up to date. Bindable
 * properties store their values in m_objModel and raise change notifications. SetServiceEvents
 * creates the API on its own thread, hooks its events and logs in. Quote notifications go into
 * UpdateDataQueue, and a Worker_Update thread drains them through DataUpdate, which applies the
 * latest quote per symbol with StockDataUpdate under a lock on parent.m_dicQuoteData. The event
 * handlers dereference parent, so it must be set before SetServiceEvents runs. UnSetServiceEvents
 * detaches the handlers, logs out and stops the worker.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Resources;

using ProductSelector2;
using I4Framework;
using TCoreAPI;
using GarviRex;
using Quotation = GarviRex.QuoteDataFuture;

namespace TWStockQuote.ViewModels
{
    /// <summary>
    /// Its state is split between m_objModel, which backs the bindable properties, and the
    /// dictionaries on parent, which StockDataUpdate and the spread helpers change in place.
    /// </summary>
    public class TWStockQuoteViewModel : ViewModelBase
    {
        #region Public Param
        /// <summary>
        /// The view whose dictionaries (m_dicQuoteData, m_dicSumbolStatus,
        /// m_dicHotSymbolTradePrice, m_dicCompareData, m_listHotSymbol) are read and changed here.
        /// Every quote and lookup handler dereferences it without a null check.
        /// </summary>
        public Views.TWStockQuoteView parent;

        /// <summary>
        /// Stays null until the thread started by SetServiceEvents assigns it. SubSymbol,
        /// UnSubSymbol and both Set/UnSet methods use null as the signal that the service has not
        /// been created.
        /// </summary>
        public LormeLinAPIEx QuoteAPI;
        /// <summary>
        /// Created lazily by the first accepted quote in QuoteAPI_OnQuoteData. UnSetServiceEvents
        /// resets it to null so that a later quote builds a fresh worker instead of resuming a
        /// stopped one.
        /// </summary>
        private Worker_Update worker_Update;
        #endregion Public Param

        #region Public Datas
        /// <summary>
        /// Every bindable property below follows one pattern. The getter reads the matching member
        /// of m_objModel. The setter returns early when the new value equals the stored one, so no
        /// notification fires for no-op assignments. Otherwise it stores the value and raises
        /// OnPropertyChanged with the literal property name, which must stay in step with the
        /// property name for bindings to refresh.
        /// </summary>
        public ObservableCollection<CompareDataViewModel> listCompareDataGrid
        {
            get
            {
                return m_objModel.listCompareDataGrid;
            }
            set
            {
                if (m_objModel.listCompareDataGrid == value)
                    return;
                m_objModel.listCompareDataGrid = value;
                OnPropertyChanged("listCompareDataGrid");
            }
        }
        /// <summary>
        /// The grid rows StockDataUpdate walks when a watched symbol's status text changes. It is
        /// replaced wholesale only through this setter.
        /// </summary>
        public ObservableCollection<QuoteDataViewModel> listQuoteDataGrid
        {
            get
            {
                return m_objModel.listQuoteDataGrid;
            }
            set
            {
                if (m_objModel.listQuoteDataGrid == value)
                    return;
                m_objModel.listQuoteDataGrid = value;
                OnPropertyChanged("listQuoteDataGrid");
            }
        }
        public int SystemFontSize
        {
            get
            {
                return m_objModel.SystemFontSize;
            }
            set
            {
                if (m_objModel.SystemFontSize == value)
                    return;
                m_objModel.SystemFontSize = value;
                OnPropertyChanged("SystemFontSize");
            }
        }
        public ComboBoxViewModel SymbolComboBoxItem
        {
            get
            {
                return m_objModel.SymbolComboBoxItem;
            }
            set
            {
                if (m_objModel.SymbolComboBoxItem == value)
                    return;
                m_objModel.SymbolComboBoxItem = value;
                OnPropertyChanged("SymbolComboBoxItem");
            }
        }
        public int SymbolComboBoxIndex
        {
            get
            {
                return m_objModel.SymbolComboBoxIndex;
            }
            set
            {
                if (m_objModel.SymbolComboBoxIndex == value)
                    return;
                m_objModel.SymbolComboBoxIndex = value;
                OnPropertyChanged("SymbolComboBoxIndex");
            }
        }
        public ObservableCollection<ComboBoxViewModel> listSymbolComboBox
        {
            get
            {
                return m_objModel.listSymbolComboBox;
            }
            set
            {
                if (m_objModel.listSymbolComboBox == value)
                    return;
                m_objModel.listSymbolComboBox = value;
                OnPropertyChanged("listSymbolComboBox");
            }
        }
        public ComboBoxViewModel SortComboBoxItem
        {
            get
            {
                return m_objModel.SortComboBoxItem;
            }
            set
            {
                if (m_objModel.SortComboBoxItem == value)
                    return;
                m_objModel.SortComboBoxItem = value;
                OnPropertyChanged("SortComboBoxItem");
            }
        }
        public int SortComboBoxIndex
        {
            get
            {
                return m_objModel.SortComboBoxIndex;
            }
            set
            {
                if (m_objModel.SortComboBoxIndex == value)
                    return;
                m_objModel.SortComboBoxIndex = value;
                OnPropertyChanged("SortComboBoxIndex");
            }
        }
        public ObservableCollection<ComboBoxViewModel> listSortComboBox
        {
            get
            {
                return m_objModel.listSortComboBox;
            }
            set
            {
                if (m_objModel.listSortComboBox == value)
                    return;
                m_objModel.listSortComboBox = value;
                OnPropertyChanged("listSortComboBox");
            }
        }
        public ComboBoxViewModel FilterComboBoxItem
        {
            get
            {
                return m_objModel.FilterComboBoxItem;
            }
            set
            {
                if (m_objModel.FilterComboBoxItem == value)
                    return;
                m_objModel.FilterComboBoxItem = value;
                OnPropertyChanged("FilterComboBoxItem");
            }
        }
        public int FilterComboBoxIndex
        {
            get
            {
                return m_objModel.FilterComboBoxIndex;
            }
            set
            {
                if (m_objModel.FilterComboBoxIndex == value)
                    return;
                m_objModel.FilterComboBoxIndex = value;
                OnPropertyChanged("FilterComboBoxIndex");
            }
        }
        public ObservableCollection<ComboBoxViewModel> listFilterComboBox
        {
            get
            {
                return m_objModel.listFilterComboBox;
            }
            set
            {
                if (m_objModel.listFilterComboBox == value)
                    return;
                m_objModel.listFilterComboBox = value;
                OnPropertyChanged("listFilterComboBox");
            }
        }
        public ComboBoxViewModel CompareComboBoxItem
        {
            get
            {
                return m_objModel.CompareComboBoxItem;
            }
            set
            {
                if (m_objModel.CompareComboBoxItem == value)
                    return;
                m_objModel.CompareComboBoxItem = value;
                OnPropertyChanged("CompareComboBoxItem");
            }
        }
        public int CompareComboBoxIndex
        {
            get
            {
                return m_objModel.CompareComboBoxIndex;
            }
            set
            {
                if (m_objModel.CompareComboBoxIndex == value)
                    return;
                m_objModel.CompareComboBoxIndex = value;
                OnPropertyChanged("CompareComboBoxIndex");
            }
        }
        public ObservableCollection<ComboBoxViewModel> listCompareComboBox
        {
            get
            {
                return m_objModel.listCompareComboBox;
            }
            set
            {
                if (m_objModel.listCompareComboBox == value)
                    return;
                m_objModel.listCompareComboBox = value;
                OnPropertyChanged("listCompareComboBox");
            }
        }
        /// <summary>
        /// Width and margin values are held as strings, so the early-return check compares text;
        /// "0" and "0.0" count as different and both raise a notification.
        /// </summary>
        public string FilterColumnWidth
        {
            get
            {
                return m_objModel.FilterColumnWidth;
            }
            set
            {
                if (m_objModel.FilterColumnWidth == value)
                    return;
                m_objModel.FilterColumnWidth = value;
                OnPropertyChanged("FilterColumnWidth");
            }
        }
        /// <summary>
        /// Visibility is an enum, so equality is by value and setting the same state twice raises
        /// nothing.
        /// </summary>
        public Visibility FilterColumnVisible
        {
            get
            {
                return m_objModel.FilterColumnVisible;
            }
            set
            {
                if (m_objModel.FilterColumnVisible == value)
                    return;
                m_objModel.FilterColumnVisible = value;
                OnPropertyChanged("FilterColumnVisible");
            }
        }
        public Visibility FilterNotSupportVisible
        {
            get
            {
                return m_objModel.FilterNotSupportVisible;
            }
            set
            {
                if (m_objModel.FilterNotSupportVisible == value)
                    return;
                m_objModel.FilterNotSupportVisible = value;
                OnPropertyChanged("FilterNotSupportVisible");
            }
        }
        public Visibility TextBlock_IsNoMoreThan_Visible
        {
            get
            {
                return m_objModel.TextBlock_IsNoMoreThan_Visible;
            }
            set
            {
                if (m_objModel.TextBlock_IsNoMoreThan_Visible == value)
                    return;
                m_objModel.TextBlock_IsNoMoreThan_Visible = value;
                OnPropertyChanged("TextBlock_IsNoMoreThan_Visible");
            }
        }
        public Visibility TextBlock_IsNoLessThan_Visible
        {
            get
            {
                return m_objModel.TextBlock_IsNoLessThan_Visible;
            }
            set
            {
                if (m_objModel.TextBlock_IsNoLessThan_Visible == value)
                    return;
                m_objModel.TextBlock_IsNoLessThan_Visible = value;
                OnPropertyChanged("TextBlock_IsNoLessThan_Visible");
            }
        }
        public Visibility ComboBox_Compare_Visible
        {
            get
            {
                return m_objModel.ComboBox_Compare_Visible;
            }
            set
            {
                if (m_objModel.ComboBox_Compare_Visible == value)
                    return;
                m_objModel.ComboBox_Compare_Visible = value;
                OnPropertyChanged("ComboBox_Compare_Visible");
            }
        }
        public int objectType_Filter
        {
            get
            {
                return m_objModel.objectType_Filter;
            }
            set
            {
                if (m_objModel.objectType_Filter == value)
                    return;
                m_objModel.objectType_Filter = value;
                OnPropertyChanged("objectType_Filter");
            }
        }
        public string TextBoxFilterName
        {
            get
            {
                return m_objModel.TextBoxFilterName;
            }
            set
            {
                if (m_objModel.TextBoxFilterName == value)
                    return;
                m_objModel.TextBoxFilterName = value;
                OnPropertyChanged("TextBoxFilterName");
            }
        }
        public string TextBoxFilterCount
        {
            get
            {
                return m_objModel.TextBoxFilterCount;
            }
            set
            {
                if (m_objModel.TextBoxFilterCount == value)
                    return;
                m_objModel.TextBoxFilterCount = value;
                OnPropertyChanged("TextBoxFilterCount");
            }
        }
        public string TextBoxFilterNumber
        {
            get
            {
                return m_objModel.TextBoxFilterNumber;
            }
            set
            {
                if (m_objModel.TextBoxFilterNumber == value)
                    return;
                m_objModel.TextBoxFilterNumber = value;
                OnPropertyChanged("TextBoxFilterNumber");
            }
        }
        public string TextBlockFilterNumberWaterMark
        {
            get
            {
                return m_objModel.TextBlockFilterNumberWaterMark;
            }
            set
            {
                if (m_objModel.TextBlockFilterNumberWaterMark == value)
                    return;
                m_objModel.TextBlockFilterNumberWaterMark = value;
                OnPropertyChanged("TextBlockFilterNumberWaterMark");
            }
        }
        public string SortTradeVolumeComment
        {
            get
            {
                return m_objModel.SortTradeVolumeComment;
            }
            set
            {
                if (m_objModel.SortTradeVolumeComment == value)
                    return;
                m_objModel.SortTradeVolumeComment = value;
                OnPropertyChanged("SortTradeVolumeComment");
            }
        }
        public Visibility SortTradeVolumeCommentVisible
        {
            get
            {
                return m_objModel.SortTradeVolumeCommentVisible;
            }
            set
            {
                if (m_objModel.SortTradeVolumeCommentVisible == value)
                    return;
                m_objModel.SortTradeVolumeCommentVisible = value;
                OnPropertyChanged("SortTradeVolumeCommentVisible");
            }
        }
        public string TextBlock_IsNoMoreThan_Margin
        {
            get
            {
                return m_objModel.TextBlock_IsNoMoreThan_Margin;
            }
            set
            {
                if (m_objModel.TextBlock_IsNoMoreThan_Margin == value)
                    return;
                m_objModel.TextBlock_IsNoMoreThan_Margin = value;
                OnPropertyChanged("TextBlock_IsNoMoreThan_Margin");
            }
        }
        public string TextBlock_IsNoLessThan_Margin
        {
            get
            {
                return m_objModel.TextBlock_IsNoLessThan_Margin;
            }
            set
            {
                if (m_objModel.TextBlock_IsNoLessThan_Margin == value)
                    return;
                m_objModel.TextBlock_IsNoLessThan_Margin = value;
                OnPropertyChanged("TextBlock_IsNoLessThan_Margin");
            }
        }
        public string ComboBox_Compare_Margin
        {
            get
            {
                return m_objModel.ComboBox_Compare_Margin;
            }
            set
            {
                if (m_objModel.ComboBox_Compare_Margin == value)
                    return;
                m_objModel.ComboBox_Compare_Margin = value;
                OnPropertyChanged("ComboBox_Compare_Margin");
            }
        }
        public string TextBox_FilterNumberWaterMark_Margin
        {
            get
            {
                return m_objModel.TextBox_FilterNumberWaterMark_Margin;
            }
            set
            {
                if (m_objModel.TextBox_FilterNumberWaterMark_Margin == value)
                    return;
                m_objModel.TextBox_FilterNumberWaterMark_Margin = value;
                OnPropertyChanged("TextBox_FilterNumberWaterMark_Margin");
            }
        }
        public string TextBlock_Filter_First_Margin
        {
            get
            {
                return m_objModel.TextBlock_Filter_First_Margin;
            }
            set
            {
                if (m_objModel.TextBlock_Filter_First_Margin == value)
                    return;
                m_objModel.TextBlock_Filter_First_Margin = value;
                OnPropertyChanged("TextBlock_Filter_First_Margin");
            }
        }
        public string TextBlock_Filter_Second_Margin
        {
            get
            {
                return m_objModel.TextBlock_Filter_Second_Margin;
            }
            set
            {
                if (m_objModel.TextBlock_Filter_Second_Margin == value)
                    return;
                m_objModel.TextBlock_Filter_Second_Margin = value;
                OnPropertyChanged("TextBlock_Filter_Second_Margin");
            }
        }
        public string TextBlock_Filter_Number_WaterMark_Margin
        {
            get
            {
                return m_objModel.TextBlock_Filter_Number_WaterMark_Margin;
            }
            set
            {
                if (m_objModel.TextBlock_Filter_Number_WaterMark_Margin == value)
                    return;
                m_objModel.TextBlock_Filter_Number_WaterMark_Margin = value;
                OnPropertyChanged("TextBlock_Filter_Number_WaterMark_Margin");
            }
        }
        public string TextBox_FilterCount_Width
        {
            get
            {
                return m_objModel.TextBox_FilterCount_Width;
            }
            set
            {
                if (m_objModel.TextBox_FilterCount_Width == value)
                    return;
                m_objModel.TextBox_FilterCount_Width = value;
                OnPropertyChanged("TextBox_FilterCount_Width");
            }
        }
        public string TextBox_FilterNumberWaterMark_Width
        {
            get
            {
                return m_objModel.TextBox_FilterNumberWaterMark_Width;
            }
            set
            {
                if (m_objModel.TextBox_FilterNumberWaterMark_Width == value)
                    return;
                m_objModel.TextBox_FilterNumberWaterMark_Width = value;
                OnPropertyChanged("TextBox_FilterNumberWaterMark_Width");
            }
        }
        public string ToggleButton_Path
        {
            get
            {
                return m_objModel.ToggleButton_Path;
            }
            set
            {
                if (m_objModel.ToggleButton_Path == value)
                    return;
                m_objModel.ToggleButton_Path = value;
                OnPropertyChanged("ToggleButton_Path");
            }
        }
        #endregion Public Datas

        #region Private Member
        /// <summary>
        /// Backing store for all bindable properties; created with the view model so the getters
        /// never see a null model.
        /// </summary>
        private TWStockQuote.Models.TWStockQuoteData m_objModel = new Models.TWStockQuoteData();

        /// <summary>
        /// Thread-safe hand-off between the API callback thread, which enqueues in
        /// QuoteAPI_OnQuoteData, and the worker thread, which dequeues in DataUpdate.
        /// </summary>
        private ConcurrentQueue<QuoteDataFuture> UpdateDataQueue = new ConcurrentQueue<QuoteDataFuture>();
        /// <summary>
        /// Scratch map for one DataUpdate pass, keyed by symbol so that only the newest queued
        /// quote per symbol survives. It is filled and cleared only inside the lock on itself.
        /// </summary>
        private Dictionary<string, QuoteDataFuture> m_dicSymbolData = new Dictionary<string, QuoteDataFuture>();
        #endregion Private Member

        /// <summary>
        /// Does no work; the quote API and worker are not created until SetServiceEvents and the
        /// first quote.
        /// </summary>
        public TWStockQuoteViewModel()
        {
        }

        #region Public Methods
        /// <summary>
        /// Starts the quote service without blocking the caller. It returns at once if QuoteAPI
        /// already exists.
        /// </summary>
        public void SetServiceEvents()
        {
            try
            {
                if (QuoteAPI != null)
                    return;

                // Construction, event wiring and Login all run on a new thread. The catch below
                // covers only creating and starting that thread; code inside the lambda runs later
                // on it.
                Thread thr = new Thread(() =>
                {
                    QuoteAPI = new LormeLinAPIEx();

                    // Handlers are attached before Login so that lookup, classification, link and
                    // quote events raised once the session is up reach this object.
                    QuoteAPI.OnSymbolLookupUpdate += QuoteAPI_OnSymbolLookupUpdate;
                    QuoteAPI.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
                    QuoteAPI.OnCommandMsg += QuoteAPI_OnCommandMsg;
                    QuoteAPI.OnQuoteData += QuoteAPI_OnQuoteData;

                    QuoteAPI.Login();
                });
                thr.Start();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Stops the service on a separate thread so the caller is not blocked by LoginOut or by
        /// the worker Join. It does nothing when QuoteAPI was never created.
        /// </summary>
        public void UnSetServiceEvents()
        {
            try
            {
                if (QuoteAPI == null)
                    return;

                Thread thr = new Thread(() =>
                {
                    // Detaching first means no new quotes are enqueued, and the worker is not
                    // resumed, while logout and shutdown proceed.
                    QuoteAPI.OnSymbolLookupUpdate -= QuoteAPI_OnSymbolLookupUpdate;
                    QuoteAPI.OnSymbolClassificationsUpdate -= QuoteAPI_OnSymbolClassificationsUpdate;
                    QuoteAPI.OnCommandMsg -= QuoteAPI_OnCommandMsg;
                    QuoteAPI.OnQuoteData -= QuoteAPI_OnQuoteData;

                    QuoteAPI.LoginOut();

                    // The field is copied to a local and cleared before Stop. Any quote callback
                    // that still slips through sees null and starts a new worker rather than
                    // resuming the one being joined.
                    Worker_Update worker = worker_Update;
                    worker_Update = null;
                    if (worker != null)
                        worker.Stop();
                });
                thr.Start();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        /// <summary>
        /// Rebuilding the symbol combo box runs on its own thread so the API's callback thread
        /// returns immediately.
        /// </summary>
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            try
            {
                Thread newthread = new Thread(() =>
                {
                    parent.SetSymbolComboBox();
                });
                newthread.Start();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Only link-status messages are acted on, and only by logging connection down or up. Every
        /// other message type or code is ignored.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == (int)CommObj.MSG_TYPE.TC_LINK_STATUS)
                {
                    if (MsgCode == (int)CommObj.TC_LINK_STATUS.CONNECTION_DOWN)
                    {
                        WriteLog("TC Disconnected");
                    }
                    else if (MsgCode == (int)CommObj.TC_LINK_STATUS.CONNECTION_UP)
                    {
                        WriteLog("TC Connected");
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Accepts only data notifications whose security type is 2; everything else is dropped.
        /// The cast to Quotation, an alias of QuoteDataFuture, throws for any other payload, and
        /// that exception is caught and logged below.
        /// </summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                if (DataType == (int)CommObj.RESPONSE_TYPE.RESP_DATA_NOTIFY && SecurityType == 2)
                {
                    Quotation Quote = (Quotation)QuoteData;
                    // A quote without a symbol cannot be keyed in DataUpdate's map, so it is
                    // discarded before queuing.
                    if (string.IsNullOrEmpty(Quote.Symbol))
                        return;
                    // The quote is enqueued before the worker is started or resumed, so the pass
                    // that wakes up is guaranteed to find it.
                    UpdateDataQueue.Enqueue(Quote);
                    if (worker_Update == null)
                    {
                        worker_Update = new Worker_Update(this);
                        worker_Update.Start();
                    }
                    else
                    {
                        // Resume sets an AutoResetEvent. Several quotes arriving while a pass is
                        // running collapse into a single extra pass, which still drains the whole
                        // queue.
                        worker_Update.Resume();
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        /// <summary>
        /// Runs on the Worker_Update thread, which calls it with null. It first empties the queue
        /// into m_dicSymbolData, so three queued quotes for symbol A and one for B lead to just two
        /// StockDataUpdate calls, each with the latest quote.
        /// </summary>
        public void DataUpdate(object state)
        {
            try
            {
                lock (m_dicSymbolData)
                {
                    QuoteDataFuture quote;
                    while (UpdateDataQueue.TryDequeue(out quote))
                    {
                        m_dicSymbolData[quote.Symbol] = quote;
                    }
                    // The sleep happens after draining, while the lock is still held. Quotes
                    // arriving during it stay in UpdateDataQueue for the next pass, and each pass
                    // takes at least 100 ms.
                    Thread.Sleep(100);

                    foreach (QuoteDataFuture quoteData in m_dicSymbolData.Values)
                    {
                        StockDataUpdate(quoteData);
                    }
                    // The map is emptied after applying, so a symbol is re-applied only when a new
                    // quote for it arrives.
                    m_dicSymbolData.Clear();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        /// <summary>
        /// Applies one quote in three independent steps: watched-symbol status and price, its own
        /// grid row, and its comparison row. All of this runs under the lock on
        /// parent.m_dicQuoteData, and an exception in any step skips the remaining steps for this
        /// quote.
        /// </summary>
        private void StockDataUpdate(Quotation quote)
        {
            try
            {
                lock (parent.m_dicQuoteData)
                {
                    // Symbols present in m_dicSumbolStatus are the ones whose status and trade
                    // price other rows depend on.
                    if (parent.m_dicSumbolStatus.ContainsKey(quote.Symbol))
                    {
                        // The status field is a string of digit characters. The value read at the
                        // position field chooses which single character is this product's status.
                        string statusString = quote.GetStringFromIndex((int)QUOTE.持價旗標);
                        Int32 symbolStatusIndex = (Int32)quote.GetValueFromIndex((int)QUOTE.商品狀態位置);

                        Int32 status = 0;
                        string showStatus = null;

                        // An empty string, a negative position or a position past the end yields
                        // an empty status rather than an out-of-range Substring. For example,
                        // "0120" with position 2 reads "2" and shows DisplayStatus(2), while
                        // position 4 shows empty.
                        if (string.IsNullOrEmpty(statusString) || symbolStatusIndex < 0 || statusString.Length <= symbolStatusIndex)
                        {
                            showStatus = string.Empty;
                        }
                        else
                        {
                            // A non-digit character leaves status at 0, which DisplayStatus maps
                            // to an empty string.
                            Int32.TryParse(statusString.Substring(symbolStatusIndex, 1), out status);

                            showStatus = DisplayStatus(status);
                        }
                        // Grid rows are touched only when the text actually changes; a null stored
                        // value always counts as a change.
                        if (parent.m_dicSumbolStatus[quote.Symbol] == null || !parent.m_dicSumbolStatus[quote.Symbol].Equals(showStatus))
                        {
                            parent.m_dicSumbolStatus[quote.Symbol] = showStatus;
                            // Matching uses Contains, so every row whose symbol has the watched
                            // symbol as a substring receives the same status text.
                            foreach (QuoteDataViewModel item in listQuoteDataGrid)
                            {
                                if (item.Symbol.Contains(quote.Symbol))
                                {
                                    item.ShowStatus = showStatus;
                                }
                            }
                        }
                        // The price is stored before UpdateSpotPriceAndSpread runs, because that
                        // method reads this entry back for the same symbol.
                        parent.m_dicHotSymbolTradePrice[quote.Symbol] = quote.TradingPrice;
                        UpdateSpotPriceAndSpread(quote);
                    }
                    if (parent.m_dicQuoteData.ContainsKey(quote.Symbol))
                    {
                        // Builds the status key from the first four dot-separated segments; for
                        // example "A.B.C.D.E" gives "A.B.C.D". A symbol with fewer than four
                        // segments throws here, and the catch below skips the rest of this quote.
                        string key = string.Format("{0}.{1}.{2}.{3}", quote.Symbol.Split('.')[0], quote.Symbol.Split('.')[1], quote.Symbol.Split('.')[2], quote.Symbol.Split('.')[3]);

                        // Copies the watched symbol's status onto this row only when a status is
                        // known and it differs from what the row shows.
                        if (parent.m_dicSumbolStatus[key] != null && !parent.m_dicQuoteData[quote.Symbol].ShowStatus.Equals(parent.m_dicSumbolStatus[key]))
                        {
                            parent.m_dicQuoteData[quote.Symbol].ShowStatus = string.IsNullOrEmpty(parent.m_dicSumbolStatus[key]) ? "" : parent.m_dicSumbolStatus[key];
                        }
                        // Rows for symbols listed in m_listHotSymbol get a " *" marker; all others
                        // have it cleared on every quote.
                        if (parent.m_listHotSymbol.Contains(quote.Symbol))
                        {
                            parent.m_dicQuoteData[quote.Symbol].ShowStar = " *";
                        }
                        else
                        {
                            parent.m_dicQuoteData[quote.Symbol].ShowStar = "";
                        }

                        // The row takes the new quote first, then SetSpotPriceAndSpread compares
                        // this quote's trade price with the stored watched-symbol price.
                        parent.m_dicQuoteData[quote.Symbol].Update(quote);
                        SetSpotPriceAndSpread(quote);
                    }
                    // Comparison rows are updated independently of the two steps above.
                    if (parent.m_dicCompareData.ContainsKey(quote.Symbol))
                    {
                        parent.m_dicCompareData[quote.Symbol].Update(quote);
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        /// <summary>
        /// Recomputes the spread for one row when its own quote arrives. The row is paired with the
        /// first watched symbol whose key is a different string contained in this quote's symbol,
        /// and the loop breaks after that first match. Int64.MinValue marks a missing price on
        /// either side, and in that case the spread shows "-".
        /// </summary>
        private void SetSpotPriceAndSpread(Quotation quote)
        {
            try
            {
                foreach (string key in parent.m_dicHotSymbolTradePrice.Keys)
                {
                    if (!key.Equals(quote.Symbol) && quote.Symbol.Contains(key))
                    {
                        Int64 hotTradePrice = parent.m_dicHotSymbolTradePrice[key];
                        Int64 tradePrice = quote.TradingPrice;
                        // Spread is this quote's trade price minus the watched symbol's price. For
                        // example, 10050 against 10000 gives 50, shown as "▲" plus the formatted
                        // 50 in the up colour. 9970 gives -30, stored as 30 and shown with "▼" in
                        // the down colour. Exactly 0 shows "-" in the par colour.
                        Int64 spotPrice = (quote.TradingPrice.Equals(Int64.MinValue) || parent.m_dicHotSymbolTradePrice[key].Equals(Int64.MinValue)) ? Int64.MinValue : tradePrice - hotTradePrice;
                        // The spot-price column shows the watched symbol's price, formatted with
                        // this row's digit size, or "-" when that price is missing.
                        parent.m_dicQuoteData[quote.Symbol].ShowSpotPrice = (hotTradePrice == Int64.MinValue) ? "-" : Util.ConvertToDisplay2(quote.Symbol, hotTradePrice, true, parent.m_dicQuoteData[quote.Symbol].DigitSize);

                        if (spotPrice != Int64.MinValue)
                        {
                            if (spotPrice > 0)
                            {
                                parent.m_dicQuoteData[quote.Symbol].LongSpread = spotPrice;
                                // Replace strips a leading "0 " from the formatted text right
                                // after the arrow, so that form never appears next to the sign.
                                parent.m_dicQuoteData[quote.Symbol].ShowSpread = string.Format("▲{0}", Util.ConvertToDisplay2(quote.Symbol, spotPrice, true, parent.m_dicQuoteData[quote.Symbol].DigitSize)).Replace("▲0 ", "▲");
                                parent.m_dicQuoteData[quote.Symbol].Spread_Foreground = TWStockQuoteModule.Foreground_Up;
                            }
                            else if (spotPrice < 0)
                            {
                                // LongSpread always holds the magnitude for a negative spread; the
                                // sign is carried by the arrow and the colour.
                                parent.m_dicQuoteData[quote.Symbol].LongSpread = 0 - spotPrice;
                                parent.m_dicQuoteData[quote.Symbol].ShowSpread = string.Format("▼{0}", Util.ConvertToDisplay2(quote.Symbol, Math.Abs(spotPrice), true, parent.m_dicQuoteData[quote.Symbol].DigitSize)).Replace("▼0 ", "▼");
                                parent.m_dicQuoteData[quote.Symbol].Spread_Foreground = TWStockQuoteModule.Foreground_Down;
                            }
                            else
                            {
                                parent.m_dicQuoteData[quote.Symbol].LongSpread = spotPrice;
                                parent.m_dicQuoteData[quote.Symbol].ShowSpread = "-";
                                parent.m_dicQuoteData[quote.Symbol].Spread_Foreground = TWStockQuoteModule.Foreground_Par;
                            }
                        }
                        else
                        {
                            // When either price is missing, LongSpread keeps the Int64.MinValue
                            // marker rather than 0, so values below can tell "no data" from "no
                            // difference".
                            parent.m_dicQuoteData[quote.Symbol].LongSpread = spotPrice;
                            parent.m_dicQuoteData[quote.Symbol].ShowSpread = "-";
                            parent.m_dicQuoteData[quote.Symbol].Spread_Foreground = TWStockQuoteModule.Foreground_Par;
                        }

                        long referencePrice = parent.m_dicQuoteData[quote.Symbol].LongReferencePrice;
                        long Ceiling = parent.m_dicQuoteData[quote.Symbol].LongUpperLimitPrice;
                        long Floor = parent.m_dicQuoteData[quote.Symbol].LongLowerLimitPrice;
                        // The spot-price colour judges the watched symbol's price against this
                        // row's reference and limit prices, not the watched symbol's own.
                        parent.m_dicQuoteData[quote.Symbol].SpotPrice_Foreground = TWStockQuoteModule.GetForegroundColor((int)Models.FutureQuoteConfigData.Column.Index.商品, hotTradePrice, referencePrice, Ceiling, Floor);
                        parent.m_dicQuoteData[quote.Symbol].SpotPrice_Background = TWStockQuoteModule.Background_Par;
                        parent.m_dicQuoteData[quote.Symbol].Spread_Background = TWStockQuoteModule.Background_Par;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike the other handlers here, this one logs without the exception flag.
                WriteLog(string.Format("{0}", ex), false);
            }
        }
        /// <summary>
        /// The reverse of SetSpotPriceAndSpread: when a watched symbol's quote arrives, every other
        /// row whose key contains that symbol is recomputed. These rows use their stored
        /// LongTradePrice, since no new quote for them is present. There is no break, so all
        /// matching rows are refreshed.
        /// </summary>
        private void UpdateSpotPriceAndSpread(Quotation quote)
        {
            try
            {
                foreach (string key in parent.m_dicQuoteData.Keys)
                {
                    if (!key.Equals(quote.Symbol) && key.Contains(quote.Symbol))
                    {
                        // Reads the entry written just before this call in StockDataUpdate, so it
                        // is present whenever this method is reached from there.
                        Int64 hotTradePrice = parent.m_dicHotSymbolTradePrice[quote.Symbol];
                        Int64 tradePrice = parent.m_dicQuoteData[key].LongTradePrice;
                        Int64 spotPrice = (parent.m_dicQuoteData[key].LongTradePrice.Equals(Int64.MinValue) || parent.m_dicHotSymbolTradePrice[quote.Symbol].Equals(Int64.MinValue)) ? Int64.MinValue : tradePrice - hotTradePrice;
                        parent.m_dicQuoteData[key].ShowSpotPrice = (hotTradePrice == Int64.MinValue ? "-" : Util.ConvertToDisplay2(key, hotTradePrice, true, parent.m_dicQuoteData[key].DigitSize));
                        if (spotPrice != Int64.MinValue)
                        {
                            if (spotPrice > 0)
                            {
                                parent.m_dicQuoteData[key].LongSpread = spotPrice;
                                parent.m_dicQuoteData[key].ShowSpread = string.Format("▲{0}", Util.ConvertToDisplay2(key, spotPrice, true, parent.m_dicQuoteData[key].DigitSize)).Replace("▲0 ", "▲");
                                parent.m_dicQuoteData[key].Spread_Foreground = TWStockQuoteModule.Foreground_Up;
                            }
                            else if (spotPrice < 0)
                            {
                                parent.m_dicQuoteData[key].LongSpread = 0 - spotPrice;
                                parent.m_dicQuoteData[key].ShowSpread = string.Format("▼{0}", Util.ConvertToDisplay2(key, Math.Abs(spotPrice), true, parent.m_dicQuoteData[key].DigitSize)).Replace("▼0 ", "▼");
                                parent.m_dicQuoteData[key].Spread_Foreground = TWStockQuoteModule.Foreground_Down;
                            }
                            else
                            {
                                parent.m_dicQuoteData[key].LongSpread = spotPrice;
                                parent.m_dicQuoteData[key].ShowSpread = "-";
                                parent.m_dicQuoteData[key].Spread_Foreground = TWStockQuoteModule.Foreground_Par;
                            }
                        }
                        else
                        {
                            parent.m_dicQuoteData[key].LongSpread = spotPrice;
                            parent.m_dicQuoteData[key].ShowSpread = "-";
                            parent.m_dicQuoteData[key].Spread_Foreground = TWStockQuoteModule.Foreground_Par;
                        }
                        // The colouring and par backgrounds follow the same rules as
                        // SetSpotPriceAndSpread, so both paths leave a row looking the same for
                        // the same prices.
                        long referencePrice = parent.m_dicQuoteData[key].LongReferencePrice;
                        long Ceiling = parent.m_dicQuoteData[key].LongUpperLimitPrice;
                        long Floor = parent.m_dicQuoteData[key].LongLowerLimitPrice;
                        parent.m_dicQuoteData[key].SpotPrice_Foreground = TWStockQuoteModule.GetForegroundColor((int)Models.FutureQuoteConfigData.Column.Index.商品, hotTradePrice, referencePrice, Ceiling, Floor);
                        parent.m_dicQuoteData[key].SpotPrice_Background = TWStockQuoteModule.Background_Par;
                        parent.m_dicQuoteData[key].Spread_Background = TWStockQuoteModule.Background_Par;
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Maps a status digit to display text. Codes 1 to 4 look up a localized resource and fall
        /// back to the given default text. Code 0 and any other value give an empty string. Null is
        /// returned only when a resource lookup throws.
        /// </summary>
        private string DisplayStatus(int status)
        {
            try
            {
                switch (status)
                {
                    case 0:
                        {
                            return string.Empty;
                        }
                    case 1:
                        {
                            return I4Framework.Func.GetResource("FutureQuoteTW.k64", "試撮").ToString();
                        }
                    case 2:
                        {
                            return I4Framework.Func.GetResource("FutureQuoteTW.k65", "暫停").ToString();
                        }
                    case 3:
                        {
                            return I4Framework.Func.GetResource("FutureQuoteTW.k66", "禁刪").ToString();
                        }
                    case 4:
                        {
                            return I4Framework.Func.GetResource("FutureQuoteTW.k67", "收盤").ToString();
                        }
                    default:
                        {
                            return string.Empty;
                        }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
            return null;
        }
        /// <summary>
        /// Subscribes on a background call so the caller does not wait on the API. A null or empty
        /// symbol is ignored, and so is a call made before SetServiceEvents has created QuoteAPI,
        /// so an early subscription is silently lost.
        /// </summary>
        public void SubSymbol(string symbol)
        {
            try
            {
                if (string.IsNullOrEmpty(symbol))
                    return;
                if (QuoteAPI == null)
                    return;

                Thread SubSymbol = new Thread(() =>
                {
                    // Subscriptions are always made with the Future security type.
                    TCoreAPI.Quote.SubSymbol(QuoteAPI, (int)CommObj.SECURITY_TYPE.Future, symbol);
                });
                SubSymbol.Start();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Mirror of SubSymbol with the same guards; the unsubscribe call also runs on its own
        /// thread.
        /// </summary>
        public void UnSubSymbol(string symbol)
        {
            try
            {
                if (string.IsNullOrEmpty(symbol))
                    return;
                if (QuoteAPI == null)
                    return;

                Thread SubSymbol = new Thread(() =>
                {
                    TCoreAPI.Quote.UnSubSymbol(QuoteAPI, (int)CommObj.SECURITY_TYPE.Future, symbol);
                });
                SubSymbol.Start();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Symbol lookup updates rebuild the same combo box as classification updates, also off the
        /// callback thread.
        /// </summary>
        private void QuoteAPI_OnSymbolLookupUpdate()
        {
            try
            {
                Thread newthread = new Thread(() =>
                {
                    parent.SetSymbolComboBox();
                });
                newthread.Start();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        /// <summary>
        /// Prefixes each log line with the class name and the calling member name, which the
        /// compiler supplies through CallerMemberName, before passing it to the module logger with
        /// the exception flag.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName]string strCaller = null)
        {
            TWStockQuoteModule.WriteLog("[TWStockQuoteViewModel][" + strCaller + "]" + strMsg, this, bIsException);
        }
        #endregion Private Methods
    }
    /// <summary>
    /// Runs DataUpdate on a dedicated background thread. Each pass is released by the pause event,
    /// and the loop ends once the shutdown event is set.
    /// </summary>
    class Worker_Update
    {
        private TWStockQuoteViewModel ViewModel;
        private Thread _thread;
        /// <summary>
        /// Manual-reset, so once Stop sets it, every later check in Job sees shutdown.
        /// </summary>
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        /// <summary>
        /// Auto-reset and initially signalled, so the first loop runs as soon as Start is called.
        /// After that, each pass waits for a Resume, and each Set releases exactly one pass.
        /// </summary>
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);
        public Worker_Update(TWStockQuoteViewModel ViewModel)
        {
            this.ViewModel = ViewModel;
        }
        /// <summary>
        /// Blocks until released, processes the queue, then polls shutdown without waiting. Because
        /// the check follows the work, one release after shutdown still produces a final DataUpdate
        /// before the loop exits.
        /// </summary>
        public void Job()
        {
            do
            {
                _pauseEvent.WaitOne(Timeout.Infinite);
                ViewModel.DataUpdate(null);
            } while (!_shutdownEvent.WaitOne(0));
        }
        /// <summary>
        /// A background thread does not keep the process alive if Stop is never called.
        /// </summary>
        public void Start()
        {
            _thread = new Thread(Job);
            _thread.IsBackground = true;
            _thread.Start();
        }
        public void Resume()
        {
            _pauseEvent.Set();
        }
        /// <summary>
        /// Shutdown must be set before the pause event is released. The woken loop then runs its
        /// last pass and sees shutdown on its check instead of blocking again. Join waits for that
        /// pass to finish. Start must have been called first, or _thread is null here.
        /// </summary>
        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
    }
}
