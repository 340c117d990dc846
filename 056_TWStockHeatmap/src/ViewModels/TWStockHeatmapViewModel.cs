/*
 * Builds a stock-futures heat map from the quote API. SubSymbol turns the API's classification
 * into one QuoteDataViewModel per symbol in m_dicQuoteData and subscribes it; quotes from the API
 * callback wait in UpdateDataQueue until DataUpdate applies them on the Worker_Update thread and
 * queues a layout. TreemapUpdate, on the Worker_Treemapping thread, squarifies a snapshot and
 * writes the tile canvases on the view's dispatcher, and tile hovers queue marks for ShowToolTip
 * on Worker_ToolTip. m_dicQuoteData is shared across threads under its own lock; tiles are changed
 * only on the dispatcher. parent must be set before layouts run.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows;
using System.Runtime.CompilerServices;
using GarviRex;
using System.Timers;
using System.Threading;
using Point = System.Windows.Point;
using TWStockHeatmap.Models;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using ProductSelector2.ViewModel;
using TCoreAPI;
using TWStockHeatmap.Views;

namespace TWStockHeatmap.ViewModels
{
    /// <summary>
    /// View model of the stock-futures heat map: one tile per contract (the hot month of each
    /// underlying while HOT is checked, else every month), sized by trade volume and coloured by
    /// the change band. Quotes are queued and applied by Worker_Update; the tiles are laid out by
    /// Worker_Treemapping and the tooltip is shown by Worker_ToolTip, each woken through its queue.
    /// </summary>
    public class TWStockHeatmapViewModel : ViewModelBase
    {
        /// <summary>
        /// The host view: TreemapUpdate uses its dispatcher, sizes and pressed band buttons, and
        /// SetToolTipBlock its tooltip style; TreemapUpdate does nothing while it is null.
        /// </summary>
        public TWStockHeatmapView parent;
        /// <summary>
        /// Set inside the thread started by SetServiceEvents, so it can still be null just after
        /// that call; SubSymbol and UnSubSymbol return while it is null.
        /// </summary>
        public LormeLinAPIEx QuoteAPI;
        public Worker_Update worker_Update;
        public Worker_Treemapping worker_Treemapping;
        public Worker_ToolTip worker_ToolTip;
        /// <summary>
        /// Layout requests; the strings are only reasons, and TreemapUpdate empties the queue and
        /// runs one layout however many are waiting.
        /// </summary>
        public ConcurrentQueue<string> UpdateTreemapQueue = new ConcurrentQueue<string>();
        public ConcurrentQueue<string> ShowToolTipQueue = new ConcurrentQueue<string>();
        /// <summary>
        /// Filled on the quote API's callback thread and emptied by DataUpdate on the Worker_Update
        /// thread.
        /// </summary>
        private ConcurrentQueue<QuoteDataFuture> UpdateDataQueue = new ConcurrentQueue<QuoteDataFuture>();

        /// <summary>The tiles by symbol, filled from the classification by SubSymbol.</summary>
        public Dictionary<string, QuoteDataViewModel> m_dicQuoteData = new Dictionary<string, QuoteDataViewModel>();

        /// <summary>The view's size at the last layout; 0 until the first layout.</summary>
        public int m_intWidth;
        public int m_intHeight;

        /// <summary>Symbol of the tile under the mouse, null when none.</summary>
        public string m_strMouseEnterSymbol;

        /// <summary>
        /// Tile canvas of each symbol, kept so a symbol reuses its canvas across layouts; read and
        /// changed only inside TreemapUpdate's dispatcher call.
        /// </summary>
        private Dictionary<string, Canvas> m_dicTile = new Dictionary<string, Canvas>();
        private ToolTip m_toolTip;
        private TextBlock m_toolTipBlock;
        /// <summary>
        /// Classes tried in order by GetSymbolList: FUTURES is asked only when STF gives no entry,
        /// both with m_strExchange as the second argument.
        /// </summary>
        private string m_strClassifySTF = "STF";
        private string m_strClassifyFUTURES = "FUTURES";
        private string m_strExchange = "StockFutures";
        /// <summary>
        /// Backing store of the bound properties below; each setter writes it and raises
        /// PropertyChanged only when the value changes.
        /// </summary>
        private TWStockHeatmapData m_objModel = new TWStockHeatmapData();

        #region Binding
        /// <summary>
        /// The tile canvases; TreemapUpdate adds and removes them on the dispatcher, and the
        /// collection's own change events reach the binding.
        /// </summary>
        public ObservableCollection<Canvas> listCanvasItemsControl { get { return m_objModel.listCanvasItemsControl; } }
        public ObservableCollection<ComboBoxViewModel> listRangeComboBox { get { return m_objModel.listRangeComboBox; } }
        /// <summary>
        /// Setting it only stores and notifies; buttons and tiles take the new step when SetRange
        /// runs, and new tiles read it in SubSymbol.
        /// </summary>
        public ComboBoxViewModel RangeComboBoxItem { get { return m_objModel.RangeComboBoxItem; } set { if (m_objModel.RangeComboBoxItem == value) return; m_objModel.RangeComboBoxItem = value; OnPropertyChanged("RangeComboBoxItem"); } }
        /// <summary>HOT: only the hot month of each underlying; a change builds the tiles again.</summary>
        public bool CheckBoxHOTIsChecked
        {
            get { return m_objModel.CheckBoxHOTIsChecked; }
            set
            {
                if (m_objModel.CheckBoxHOTIsChecked == value) return;
                m_objModel.CheckBoxHOTIsChecked = value;
                OnPropertyChanged("CheckBoxHOTIsChecked");
                // ResetSymbol runs on its own thread so the setter returns at once; with no API
                // there is nothing to rebuild, and GetSymbolList reads the new value when it runs.
                if (QuoteAPI != null)
                    new Thread(() => ResetSymbol()).Start();
            }
        }
        public int SystemFontSize { get { return m_objModel.SystemFontSize; } set { if (m_objModel.SystemFontSize == value) return; m_objModel.SystemFontSize = value; OnPropertyChanged("SystemFontSize"); } }
        public string Content_ButtonUP1 { get { return m_objModel.Content_ButtonUP1; } set { if (m_objModel.Content_ButtonUP1 == value) return; m_objModel.Content_ButtonUP1 = value; OnPropertyChanged("Content_ButtonUP1"); } }
        public string Content_ButtonUP2 { get { return m_objModel.Content_ButtonUP2; } set { if (m_objModel.Content_ButtonUP2 == value) return; m_objModel.Content_ButtonUP2 = value; OnPropertyChanged("Content_ButtonUP2"); } }
        public string Content_ButtonUP3 { get { return m_objModel.Content_ButtonUP3; } set { if (m_objModel.Content_ButtonUP3 == value) return; m_objModel.Content_ButtonUP3 = value; OnPropertyChanged("Content_ButtonUP3"); } }
        /// <summary>
        /// No setter: SetRange leaves the middle button at "0" for any step.
        /// </summary>
        public string Content_ButtonPar { get { return m_objModel.Content_ButtonPar; } }
        public string Content_ButtonDown1 { get { return m_objModel.Content_ButtonDown1; } set { if (m_objModel.Content_ButtonDown1 == value) return; m_objModel.Content_ButtonDown1 = value; OnPropertyChanged("Content_ButtonDown1"); } }
        public string Content_ButtonDown2 { get { return m_objModel.Content_ButtonDown2; } set { if (m_objModel.Content_ButtonDown2 == value) return; m_objModel.Content_ButtonDown2 = value; OnPropertyChanged("Content_ButtonDown2"); } }
        public string Content_ButtonDown3 { get { return m_objModel.Content_ButtonDown3; } set { if (m_objModel.Content_ButtonDown3 == value) return; m_objModel.Content_ButtonDown3 = value; OnPropertyChanged("Content_ButtonDown3"); } }
        public Brush Background_ButtonUP1 { get { return m_objModel.Background_ButtonUP1; } set { if (m_objModel.Background_ButtonUP1 == value) return; m_objModel.Background_ButtonUP1 = value; OnPropertyChanged("Background_ButtonUP1"); } }
        public Brush Background_ButtonUP2 { get { return m_objModel.Background_ButtonUP2; } set { if (m_objModel.Background_ButtonUP2 == value) return; m_objModel.Background_ButtonUP2 = value; OnPropertyChanged("Background_ButtonUP2"); } }
        public Brush Background_ButtonUP3 { get { return m_objModel.Background_ButtonUP3; } set { if (m_objModel.Background_ButtonUP3 == value) return; m_objModel.Background_ButtonUP3 = value; OnPropertyChanged("Background_ButtonUP3"); } }
        public Brush Background_ButtonPar { get { return m_objModel.Background_ButtonPar; } set { if (m_objModel.Background_ButtonPar == value) return; m_objModel.Background_ButtonPar = value; OnPropertyChanged("Background_ButtonPar"); } }
        public Brush Background_ButtonDown1 { get { return m_objModel.Background_ButtonDown1; } set { if (m_objModel.Background_ButtonDown1 == value) return; m_objModel.Background_ButtonDown1 = value; OnPropertyChanged("Background_ButtonDown1"); } }
        public Brush Background_ButtonDown2 { get { return m_objModel.Background_ButtonDown2; } set { if (m_objModel.Background_ButtonDown2 == value) return; m_objModel.Background_ButtonDown2 = value; OnPropertyChanged("Background_ButtonDown2"); } }
        public Brush Background_ButtonDown3 { get { return m_objModel.Background_ButtonDown3; } set { if (m_objModel.Background_ButtonDown3 == value) return; m_objModel.Background_ButtonDown3 = value; OnPropertyChanged("Background_ButtonDown3"); } }
        #endregion

        /// <summary>The range choices: the band step in percent (bands at 1, 2 and 3 steps).</summary>
        public TWStockHeatmapViewModel()
        {
            // The first choice, "1", is picked, which matches the model's default button labels of
            // 1, 2, 3 and their negatives.
            foreach (string step in new[] { "1", "2", "3" })
                listRangeComboBox.Add(new ComboBoxViewModel() { ComboBoxItem = step });
            RangeComboBoxItem = listRangeComboBox[0];
        }

        #region Quote
        /// <summary>
        /// Creates the quote API on a new thread, hooks the classification event and passes the
        /// command and quote callbacks to Quote.Init; does nothing when an API is already set.
        /// </summary>
        public void SetServiceEvents()
        {
            try
            {
                if (QuoteAPI == null)
                {
                    Thread t = new Thread(() =>
                    {
                        QuoteAPI = new LormeLinAPIEx();
                        QuoteAPI.OnSymbolClassificationsUpdate += QuoteAPI_OnSymbolClassificationsUpdate;
                        Quote.Init(QuoteAPI, new de_OnCommandMsg(QuoteAPI_OnCommandMsg), new de_OnQuoteData(QuoteAPI_OnQuoteData));
                    });
                    t.Start();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Unhooks the classification event and hands the callbacks to Quote.UnInit on a new
        /// thread; QuoteAPI then holds what UnInit returns, which the null checks elsewhere go by.
        /// </summary>
        public void UnSetServiceEvents()
        {
            try
            {
                if (QuoteAPI != null)
                {
                    Thread t = new Thread(() =>
                    {
                        QuoteAPI.OnSymbolClassificationsUpdate -= QuoteAPI_OnSymbolClassificationsUpdate;
                        QuoteAPI = Quote.UnInit(QuoteAPI, new de_OnCommandMsg(QuoteAPI_OnCommandMsg), new de_OnQuoteData(QuoteAPI_OnQuoteData));
                    });
                    t.Start();
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>The classification is ready: the tiles are (re)built and subscribed.</summary>
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            // The rebuild runs on its own thread so the API's event handler returns at once.
            new Thread(() => ResetSymbol()).Start();
        }

        /// <summary>
        /// Only messages of type 2 are logged: code 1 as connected, every other code as
        /// disconnected.
        /// </summary>
        private void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            if (MsgType == 2)
                WriteLog(MsgCode == 1 ? "TC Connected" : "TC Disconnected");
        }

        /// <summary>Quotes (data type 1) of the tiles' symbols are queued for Worker_Update.</summary>
        private void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                // Anything other than data type 1 with a QuoteDataFuture and a symbol is dropped;
                // quotes of symbols without a tile are still queued and dropped later in
                // DataUpdate.
                QuoteDataFuture quote = QuoteData as QuoteDataFuture;
                if (DataType != 1 || quote == null || string.IsNullOrEmpty(quote.Symbol))
                    return;
                UpdateDataQueue.Enqueue(quote);
                // The first quote creates and starts the worker, which runs a pass at once; later
                // quotes only wake it, and several wakes before a pass merge into one pass that
                // drains everything queued.
                if (worker_Update == null)
                {
                    worker_Update = new Worker_Update(this);
                    worker_Update.Start();
                }
                else
                    worker_Update.Resume();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>Applies the queued quotes (the last one of each symbol) to the tiles, then queues a layout.</summary>
        public void DataUpdate(object state)
        {
            try
            {
                // Only the newest quote of each symbol is kept: three quotes of A and one of B
                // give two updates.
                Dictionary<string, QuoteDataFuture> dicQuote = new Dictionary<string, QuoteDataFuture>();
                while (UpdateDataQueue.TryDequeue(out QuoteDataFuture quote))
                    dicQuote[quote.Symbol] = quote;
                if (dicQuote.Count == 0)
                    return;
                // Locked because SubSymbol, ResetSymbol, SetRange, TreemapUpdate and ShowToolTip
                // use the dictionary from other threads.
                lock (m_dicQuoteData)
                {
                    foreach (QuoteDataFuture quote in dicQuote.Values)
                    {
                        // A symbol with no tile, as after ResetSymbol cleared the dictionary, is
                        // skipped.
                        if (m_dicQuoteData.TryGetValue(quote.Symbol, out QuoteDataViewModel item))
                        {
                            item.Update(quote);
                            // SetColor runs after Update, so the colour is worked out from the new
                            // quote.
                            item.SetColor();
                        }
                    }
                }
                UpdateTreemap("DataUpdate");
                // At most about ten passes a second; later quotes wait in the queue.
                Thread.Sleep(100);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>
        /// Builds the tiles when there are none (HOT: the hot month of each underlying, else every
        /// contract of each underlying) and subscribes their quotes.
        /// </summary>
        public void SubSymbol()
        {
            try
            {
                if (QuoteAPI == null)
                    return;
                List<string> listSymbol;
                // The whole build runs under the lock, so DataUpdate, SetRange and TreemapUpdate
                // wait for it instead of seeing a half-filled dictionary.
                lock (m_dicQuoteData)
                {
                    // Tiles are built only when there are none; a call with tiles present just
                    // subscribes them again and queues a layout, which is why ResetSymbol clears
                    // first.
                    if (m_dicQuoteData.Count == 0)
                    {
                        double step = GetRangeStep();
                        foreach (string strTmp in GetSymbolList())
                        {
                            string[] arr = strTmp.Split(',');
                            // Entries are "symbol,name": an empty symbol or a repeat is skipped,
                            // so the first entry of a symbol wins, and an entry with no comma uses
                            // the symbol as its name.
                            if (string.IsNullOrEmpty(arr[0]) || m_dicQuoteData.ContainsKey(arr[0]))
                                continue;
                            QuoteDataViewModel item = new QuoteDataViewModel() { Symbol = arr[0], ShowSymbolName = arr.Length > 1 ? arr[1] : arr[0] };
                            // Decimals of the tick size, as 058 takes them: "0.05" gives 2.
                            string tick = QuoteAPI.GetInstrumentInfo("TickSize", arr[0]).Split(';')[0];
                            // A tick with no dot, such as "1", gives 0; only the text before the
                            // first ';' is read.
                            item.DigitSize = tick.IndexOf('.') == -1 ? 0 : tick.Length - tick.IndexOf('.') - 1;
                            SetBand(item, step);
                            m_dicQuoteData[arr[0]] = item;
                        }
                    }
                    // Keys are copied under the lock so the subscribe calls run outside it, each
                    // as emTFuture.
                    listSymbol = m_dicQuoteData.Keys.ToList();
                }
                foreach (string symbol in listSymbol)
                    Quote.SubSymbol(QuoteAPI, (int)ESecurityType.emTFuture, symbol);
                UpdateTreemap("SubSymbol");
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        public void UnSubSymbol()
        {
            try
            {
                if (QuoteAPI == null)
                    return;
                List<string> listSymbol;
                lock (m_dicQuoteData)
                    listSymbol = m_dicQuoteData.Keys.ToList();
                foreach (string symbol in listSymbol)
                    Quote.UnSubSymbol(QuoteAPI, (int)ESecurityType.emTFuture, symbol);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>Drops the tiles and builds them again (the HOT choice or the classification changed).</summary>
        public void ResetSymbol()
        {
            // Unsubscribing must come before Clear, which would leave UnSubSymbol no keys to drop;
            // the emptied dictionary then makes SubSymbol build from the current list. Quotes
            // between Clear and the rebuild find no tile and are dropped.
            UnSubSymbol();
            lock (m_dicQuoteData)
                m_dicQuoteData.Clear();
            SubSymbol();
        }

        /// <summary>"symbol,name" entries of the stock futures (the STF class, else FUTURES).</summary>
        private List<string> GetSymbolList()
        {
            List<string> list = new List<string>();
            foreach (string classify in new[] { m_strClassifySTF, m_strClassifyFUTURES })
            {
                // HOT asks the class once for its "HOT" list; otherwise the first call lists the
                // underlyings, and each code, except empty and "HOT", is asked for its own
                // contracts.
                if (CheckBoxHOTIsChecked)
                    list.AddRange(QuoteAPI.GetSymbolClassifications(classify, m_strExchange, "HOT", "", "").Split('|'));
                else
                {
                    foreach (string underlying in QuoteAPI.GetSymbolClassifications(classify, m_strExchange, "", "", "").Split('|'))
                    {
                        string code = underlying.Split(',')[0];
                        if (code != "" && code != "HOT")
                            list.AddRange(QuoteAPI.GetSymbolClassifications(classify, m_strExchange, code, "", "").Split('|'));
                    }
                }
                // Split leaves empty pieces, as "A,a|" gives "A,a" and ""; removing them makes an
                // empty reply count as no entry, and the still-empty list lets the next class fill
                // it alone.
                list.RemoveAll(string.IsNullOrEmpty);
                if (list.Count > 0)
                    break;
            }
            if (list.Count == 0)
                WriteLog("StockSymbol is null");
            return list;
        }
        #endregion

        #region Range
        /// <summary>The chosen band step in percent (1 when none is chosen).</summary>
        private double GetRangeStep()
        {
            double step;
            // A choice that does not parse, or none, gives 1; "2" gives 2.
            return RangeComboBoxItem != null && double.TryParse(RangeComboBoxItem.ComboBoxItem, out step) ? step : 1;
        }

        /// <summary>
        /// Limits of the six bands at one, two and three steps each way: step 2 gives 2, 4, 6 and
        /// -2, -4, -6.
        /// </summary>
        private static void SetBand(QuoteDataViewModel item, double step)
        {
            item.Up1 = step;
            item.Up2 = step * 2;
            item.Up3 = step * 3;
            item.Down1 = -step;
            item.Down2 = -step * 2;
            item.Down3 = -step * 3;
        }

        /// <summary>A range was chosen: the bands of the buttons and of every tile follow its step.</summary>
        public void SetRange()
        {
            double step = GetRangeStep();
            // Labels use the current culture's number format: step 1 gives 1, 2, 3, -1, -2, -3,
            // and step 3 gives 3, 6, 9 and their negatives.
            Content_ButtonUP1 = step.ToString();
            Content_ButtonUP2 = (step * 2).ToString();
            Content_ButtonUP3 = (step * 3).ToString();
            Content_ButtonDown1 = (-step).ToString();
            Content_ButtonDown2 = (-step * 2).ToString();
            Content_ButtonDown3 = (-step * 3).ToString();
            // Every tile is rebanded and recoloured under the lock, then one layout follows; tiles
            // made later get the step in SubSymbol.
            lock (m_dicQuoteData)
            {
                foreach (QuoteDataViewModel item in m_dicQuoteData.Values)
                {
                    SetBand(item, step);
                    item.SetColor();
                }
            }
            UpdateTreemap("SetRange");
        }

        /// <summary>
        /// The band button of a change percent, by the rule of QuoteDataViewModel.SetColor (the
        /// percent rounded to two decimals; bands at 1, 2 and 3 steps).
        /// </summary>
        public static string GetBandButton(double percent, double step)
        {
            double value;
            // The percent is rounded by formatting to two decimals and parsing back, both in the
            // current culture: 0.996 becomes 1.00 and lands in ButtonUP1 at step 1; a parse that
            // fails leaves 0, ButtonPar.
            double.TryParse(string.Format("{0:0.00}", percent), out value);
            // Strongest bands are tested first and limits are inclusive: at step 1, 2.5 gives
            // ButtonUP2, exactly 1.00 gives ButtonUP1, -1.5 gives ButtonDown1 and 0.4 gives
            // ButtonPar.
            if (value >= step * 3) return "ButtonUP3";
            if (value >= step * 2) return "ButtonUP2";
            if (value >= step) return "ButtonUP1";
            if (value <= -step * 3) return "ButtonDown3";
            if (value <= -step * 2) return "ButtonDown2";
            if (value <= -step) return "ButtonDown1";
            return "ButtonPar";
        }
        #endregion

        #region Treemap
        private void UpdateTreemap(string strReason)
        {
            UpdateTreemapQueue.Enqueue(strReason);
            if (worker_Treemapping == null)
            {
                worker_Treemapping = new Worker_Treemapping(this);
                worker_Treemapping.Start();
            }
            else
                worker_Treemapping.Resume();
        }

        /// <summary>
        /// Lays the tiles out again: the tiles whose band button is pressed are hidden, the others
        /// share the map's area by trade volume (largest first).
        /// </summary>
        public void TreemapUpdate(object state)
        {
            try
            {
                string strReason;
                bool bIsQueued = false;
                // Draining every reason lets many requests end in one layout; with none waiting,
                // or no view, nothing happens.
                while (UpdateTreemapQueue.TryDequeue(out strReason))
                    bIsQueued = true;
                if (!bIsQueued || parent == null)
                    return;
                double step = GetRangeStep();
                List<QuoteDataViewModel> listItem;
                // The items are snapshotted under the lock so the dispatcher work runs without
                // holding it.
                lock (m_dicQuoteData)
                    listItem = m_dicQuoteData.Values.ToList();
                // Invoke runs on the UI thread, which WPF requires for the canvases and the bound
                // collection, and blocks this worker until the layout is done.
                parent.Dispatcher.Invoke(() =>
                {
                    // Tiles of symbols no longer listed go; each symbol keeps its tile otherwise.
                    foreach (string symbol in m_dicTile.Keys.Where(k => !listItem.Any(q => q.Symbol == k)).ToList())
                    {
                        listCanvasItemsControl.Remove(m_dicTile[symbol]);
                        m_dicTile.Remove(symbol);
                    }
                    // A tile is hidden while the m_dicButtonClick entry of its band button is
                    // true; the rest are sorted by volume, largest first, as Squarify takes them.
                    List<QuoteDataViewModel> listShow = listItem.Where(q => !parent.m_dicButtonClick[GetBandButton(q.douChangePercent, step)]).OrderByDescending(q => q.douTradeVolume).ToList();
                    // m_intWidth and m_intHeight record the view's size, while the rectangles are
                    // fitted to ItemsControl_Treemap's size.
                    m_intWidth = (int)parent.ActualWidth;
                    m_intHeight = (int)parent.ActualHeight;
                    // Weights are at least 1 so a contract with no volume still gets a small tile:
                    // volumes 300 and 0 give weights 300 and 1.
                    List<double[]> listRect = Squarify(listShow.Select(q => Math.Max(q.douTradeVolume, 1)).ToList(), parent.ItemsControl_Treemap.ActualWidth, parent.ItemsControl_Treemap.ActualHeight);
                    foreach (QuoteDataViewModel item in listItem)
                    {
                        // Every item gets a canvas, hidden ones too, so toggling a band button
                        // only changes visibility; a shown item's place in listShow picks its
                        // rectangle.
                        if (!m_dicTile.TryGetValue(item.Symbol, out Canvas tile))
                        {
                            tile = CreateTile(item.Symbol);
                            m_dicTile[item.Symbol] = tile;
                            listCanvasItemsControl.Add(tile);
                        }
                        int index = listShow.IndexOf(item);
                        tile.Visibility = index < 0 ? Visibility.Collapsed : Visibility.Visible;
                        if (index >= 0)
                            SetTile(tile, item, listRect[index], GetBandButton(item.douChangePercent, step) == "ButtonPar");
                    }
                });
                // At most about five layouts a second.
                Thread.Sleep(200);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }

        /// <summary>A tile: a canvas holding the name, the number and the change percent; hovering it shows its tooltip.</summary>
        private Canvas CreateTile(string symbol)
        {
            // The three TextBlocks hold name, number and change in the order SetTile reads them,
            // and ClipToBounds cuts text that outgrows a small tile.
            StackPanel panel = new StackPanel();
            for (int i = 0; i < 3; i++)
                panel.Children.Add(new TextBlock() { TextAlignment = TextAlignment.Center });
            Canvas tile = new Canvas() { ClipToBounds = true, Tag = symbol };
            tile.Children.Add(panel);
            // The handlers run on the UI thread and capture this tile's symbol; each queues its
            // mark and wakes Worker_ToolTip.
            tile.MouseEnter += (s, e) => { m_strMouseEnterSymbol = symbol; ShowToolTipQueue.Enqueue("Enter"); ResumeToolTip(); };
            tile.MouseLeave += (s, e) => { m_strMouseEnterSymbol = null; ShowToolTipQueue.Enqueue("Leave"); ResumeToolTip(); };
            return tile;
        }

        /// <summary>
        /// Places and fills a tile: rect is {x, y, width, height} from Squarify; a null background
        /// falls back to the Par brush.
        /// </summary>
        private void SetTile(Canvas tile, QuoteDataViewModel item, double[] rect, bool bIsPar)
        {
            Canvas.SetLeft(tile, rect[0]);
            Canvas.SetTop(tile, rect[1]);
            tile.Width = rect[2];
            tile.Height = rect[3];
            tile.Background = item.Change_Background ?? TWStockHeatmapModule.Background_Par;
            StackPanel panel = tile.Children[0] as StackPanel;
            panel.Width = rect[2];
            TextBlock name = panel.Children[0] as TextBlock, number = panel.Children[1] as TextBlock, change = panel.Children[2] as TextBlock;
            name.Text = item.ShowSymbolName;
            name.Foreground = bIsPar ? TWStockHeatmapModule.Foreground_StockName_Par : TWStockHeatmapModule.Foreground_StockName_UpAndDown;
            number.Text = item.ShowSymbolNumber;
            number.Foreground = bIsPar ? TWStockHeatmapModule.Foreground_StockNumber_Par : TWStockHeatmapModule.Foreground_StockNumber_UpAndDown;
            // The change line joins the up-or-down text, the percent text and a "%" sign.
            change.Text = item.ShowChangeUpOrDown + item.ShowChangePercent + "%";
            change.Foreground = bIsPar ? TWStockHeatmapModule.Foreground_Change_Par : TWStockHeatmapModule.Foreground_Change_UpAndDown;
        }

        /// <summary>
        /// Squarified treemap: the rectangles {x, y, width, height} of the weights (largest first)
        /// in a width x height area, each area in proportion to its weight, in the weights' order.
        /// </summary>
        public static List<double[]> Squarify(IList<double> weights, double width, double height)
        {
            // Degenerate input gives one all-zero rectangle per weight, so callers can still index
            // rectangles by the weights' positions.
            List<double[]> result = new List<double[]>();
            double total = weights.Sum();
            if (weights.Count == 0 || total <= 0 || width <= 0 || height <= 0)
            {
                foreach (double w in weights) result.Add(new double[4]);
                return result;
            }
            // scale turns a weight into area: weights 6 and 4 in a 10 x 5 area give scale 5 and
            // areas 30 and 20.
            double scale = width * height / total, x = 0, y = 0;
            int start = 0;
            while (start < weights.Count)
            {
                // Each row runs along the shorter side of the area still free.
                double side = Math.Min(width, height);
                // Grows the row while the worst aspect ratio of its rectangles improves.
                int end = start + 1;
                // In that example the first row holds weight 6 alone, since adding 4 raises the
                // worst ratio from 1.2 to 5.
                while (end < weights.Count && Worst(weights, start, end + 1, side, scale) <= Worst(weights, start, end, side, scale))
                    end++;
                double rowArea = 0;
                for (int i = start; i < end; i++) rowArea += weights[i] * scale;
                // The row's thickness is its area over the side, so its lengths add up to the
                // side: area 30 on side 5 is 6 thick, giving {0, 0, 6, 5}.
                double thick = rowArea / side, pos = 0;
                for (int i = start; i < end; i++)
                {
                    double len = weights[i] * scale / thick;
                    // A wide area takes the row as a column at its left edge stacked downward; a
                    // tall one takes it as a row along the top.
                    result.Add(width >= height ? new[] { x, y + pos, thick, len } : new[] { x + pos, y, len, thick });
                    pos += len;
                }
                // The row's strip is cut off the free area: in the example 4 x 5 remains and
                // weight 4 fills it as {6, 0, 4, 5}.
                if (width >= height) { x += thick; width -= thick; }
                else { y += thick; height -= thick; }
                start = end;
            }
            return result;
        }

        /// <summary>
        /// Worst aspect ratio of the rectangles start to end-1 laid in one row on the given side, 1
        /// being square: area 30 on side 5 gives max(25*30/900, 900/(25*30)) = 1.2.
        /// </summary>
        private static double Worst(IList<double> weights, int start, int end, double side, double scale)
        {
            double sum = 0, max = 0, min = double.MaxValue;
            for (int i = start; i < end; i++)
            {
                double a = weights[i] * scale;
                sum += a;
                max = Math.Max(max, a);
                min = Math.Min(min, a);
            }
            return Math.Max(side * side * max / (sum * sum), sum * sum / (side * side * min));
        }
        #endregion

        #region ToolTip
        /// <summary>Creates the tooltip that shows the tile under the mouse, in the host's tooltip style.</summary>
        public void SetToolTipBlock()
        {
            // parent must be set first, since it gives the placement target and GetToolTipStyle;
            // the tooltip is placed at the mouse when opened.
            m_toolTipBlock = new TextBlock();
            m_toolTip = new ToolTip() { Content = m_toolTipBlock, Placement = PlacementMode.Mouse, PlacementTarget = parent, Style = parent.GetToolTipStyle() };
        }

        private void ResumeToolTip()
        {
            if (worker_ToolTip == null)
            {
                worker_ToolTip = new Worker_ToolTip(this);
                worker_ToolTip.Start();
            }
            else
                worker_ToolTip.Resume();
        }

        /// <summary>Acts on the last queued mark: "Enter" shows the hovered tile's text, "Leave" hides the tooltip.</summary>
        public void ShowToolTip(object state)
        {
            try
            {
                string strMark = null, strTmp;
                // Only the last mark counts: Enter, Leave, Enter acts as Enter.
                while (ShowToolTipQueue.TryDequeue(out strTmp))
                    strMark = strTmp;
                if (strMark == null || m_toolTip == null)
                    return;
                parent.Dispatcher.Invoke(() =>
                {
                    QuoteDataViewModel item = null;
                    // The symbol is read when this runs, not when the mark was queued; a Leave, no
                    // symbol or a symbol without a tile closes the tooltip.
                    string symbol = m_strMouseEnterSymbol;
                    lock (m_dicQuoteData)
                        if (strMark == "Enter" && symbol != null)
                            m_dicQuoteData.TryGetValue(symbol, out item);
                    if (item == null)
                    {
                        m_toolTip.IsOpen = false;
                        return;
                    }
                    m_toolTipBlock.FontSize = SystemFontSize;
                    m_toolTipBlock.Text = item.ToolTip;
                    // Closing before opening makes a shown tooltip open again, placed at the mouse
                    // with the new text.
                    m_toolTip.IsOpen = false;
                    m_toolTip.IsOpen = true;
                });
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true);
            }
        }
        #endregion

        /// <summary>
        /// Prefixes the class and caller member name and passes the exception flag to the module's
        /// log.
        /// </summary>
        private void WriteLog(string strMsg, bool bIsException = false, [CallerMemberName] string strCaller = null)
        {
            TWStockHeatmapModule.WriteLog("[TWStockHeatmapViewModel][" + strCaller + "]" + strMsg, this, bIsException);
        }
    }

    #region - 執行工作 -
	/// <summary>
	/// Runs DataUpdate on its own thread, one pass per wake: the pause event starts set so the
	/// first pass follows Start, each Resume allows one more, and Resumes during a pass merge into
	/// one later pass.
	/// </summary>
	public class	Worker_Update
	{
        private TWStockHeatmapViewModel	ViewModel;
		private Thread				_thread;
		/// <summary>
		/// Checked after each pass; once set, the loop ends after the pass in progress.
		/// </summary>
		private ManualResetEvent	_shutdownEvent	= new ManualResetEvent(false);
		private AutoResetEvent		_pauseEvent		= new AutoResetEvent(true);

		public Worker_Update(TWStockHeatmapViewModel ViewModel)
		{
			this.ViewModel = ViewModel;
		}

		public void	Job()
		{
			do
			{
				//  Thread will pause here if signalled
				_pauseEvent.WaitOne(Timeout.Infinite);
				ViewModel.DataUpdate(null);
			}
			// If not signalled to shut down, do it all again...
			while (!_shutdownEvent.WaitOne(0));
		}

		public void	Start()
		{
			_thread = new Thread(Job);
			_thread.Start();
		}

		public void	Resume()
		{
			_pauseEvent.Set();
		}

		/// <summary>
		/// Sets shutdown before waking the loop so the woken pass is its last, then waits for the
		/// thread to end.
		/// </summary>
		public void	Stop()
		{
			_shutdownEvent.Set();
			_pauseEvent.Set();
			_thread.Join();
		}
	}

	/// <summary>
	/// Same wake and stop scheme as Worker_Update, running TreemapUpdate.
	/// </summary>
	public class	Worker_Treemapping
	{
        private TWStockHeatmapViewModel ViewModel;
		private Thread				_thread;
		private ManualResetEvent	_shutdownEvent	= new ManualResetEvent(false);
		private AutoResetEvent		_pauseEvent		= new AutoResetEvent(true);

		public Worker_Treemapping(TWStockHeatmapViewModel ViewModel)
		{
			this.ViewModel = ViewModel;
		}

        public void Job()
        {
            do
            {
                //  Thread will pause here if signalled
                _pauseEvent.WaitOne(Timeout.Infinite);
                ViewModel.TreemapUpdate(null);
            }
            // If not signalled to shut down, do it all again...
            while (!_shutdownEvent.WaitOne(0));
        }

        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
	}

	/// <summary>
	/// Same wake and stop scheme as Worker_Update, running ShowToolTip.
	/// </summary>
	public class Worker_ToolTip
	{
        private TWStockHeatmapViewModel ViewModel;
        private Thread _thread;
        private ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private AutoResetEvent _pauseEvent = new AutoResetEvent(true);

        public Worker_ToolTip(TWStockHeatmapViewModel ViewModel)
        {
            this.ViewModel = ViewModel;
        }

        public void Job()
        {
            do
            {
                //  Thread will pause here if signalled
                _pauseEvent.WaitOne(Timeout.Infinite);
                ViewModel.ShowToolTip(null);
            }
            // If not signalled to shut down, do it all again...
            while (!_shutdownEvent.WaitOne(0));
        }

        public void Start()
        {
            _thread = new Thread(Job);
            _thread.Start();
        }

        public void Resume()
        {
            _pauseEvent.Set();
        }

        public void Stop()
        {
            _shutdownEvent.Set();
            _pauseEvent.Set();
            _thread.Join();
        }
	}
    #endregion
}
