/*
 * Drives a symbol search box with a paged result popup. Each edit of two or more characters to
 * SearchSymbol starts or restarts a one-shot 200 ms timer. When the timer fires, DoSymbolSearch
 * posts DoSymbolLookup and CheckPageNum to the view's dispatcher; these fetch one 20-item page
 * from the symbol service and rebuild the page-number bar. Changing CurrentPageIndex slides a
 * window of up to seven numbers in PageList between previousStack and nextStack, then fetches the
 * new page. Choosing a result writes its display text straight into the search text field, so no
 * new search starts.
 */
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Command;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;

namespace SymbolSearch.ViewModels {
    public class SymbolSearchControlViewModel : BindableBase {

        /// <summary>
        /// Assigned from outside. IsOpen and DoSymbolSearch both dereference it, so it must be set
        /// before the popup state changes or a search fires.
        /// </summary>
        public Views.SymbolSearchControl view = null;

        #region 常量
        /// <summary>
        /// Page size sent to the symbol service and used by CheckPageNum to derive totalPageCount.
        /// </summary>
        private const int OnePageSymboCount = 20;

        /// <summary>
        /// Largest number of page numbers kept in PageList at once. The remaining pages wait in
        /// previousStack or nextStack.
        /// </summary>
        private const int ShowPageCount = 7;
        #endregion

        #region 变量

        /// <summary>
        /// Set by CheckPageNum from the last lookup. Zero disables both page commands and makes
        /// CurrentPageIndex wrap to 1.
        /// </summary>
        private int totalPageCount = 0;

        private ICommonLogs commonLogs;

        public ISymbolInfoService symbolInfoService;

        private SymbolLookupStruct symbolLookupStruct;

        private bool isLock;

        private bool lockBtnVisibility;

        private string displaySymbol;
        /// <summary>
        /// 进行搜索操作的定时器
        /// </summary>
        private Timer symbolSearchTimer = null;

        /// <summary>
        /// Index into SymbolItemsSource, moved one step at a time by the symbol commands.
        /// </summary>
        private int currentSymbolListIndex = 0;

        private SymbolInfoBase selectedSymbolInfo;

        /// <summary>
        /// Pending-search markers. Only whether the queue is empty matters, so several edits within
        /// 200 ms collapse into one lookup.
        /// </summary>
        private Queue<int> queue_symbolSearch = new Queue<int>();

        private bool isOpen;
        private string searchSymbol = string.Empty;
        /// <summary>
        /// One-based. DoSymbolLookup passes it to the service minus one.
        /// </summary>
        private int currentPageIndex = 1;
        #endregion

        #region 属性
        public ObservableCollection<SymbolInfoBase> SymbolItemsSource {
            get;
        } = new ObservableCollection<SymbolInfoBase> ();
        /// <summary>
        /// Raises change notifications for the three properties derived from the lock state, so
        /// bound colours and visibility update together.
        /// </summary>
        public bool IsLock {
            get { return this.isLock; }
            set {
                if(this.isLock == value) {
                    return;
                }
                this.isLock = value;
                this.RaisePropertyChanged ( "IsLock" );
                this.RaisePropertyChanged ( "PinColor" );
                this.RaisePropertyChanged ( "BorderColor" );
                this.RaisePropertyChanged ( "UnlockVisibility" );
            }
        }

        public SolidColorBrush PinColor {
            get { return this.IsLock ? Views.SymbolSearchControl.pin_color1 : Views.SymbolSearchControl.pin_color0; }
            set { }
        }

        public SolidColorBrush BorderColor {
            get { return this.IsLock ? Views.SymbolSearchControl.border_color1 : Views.SymbolSearchControl.border_color0; }
            set { }
        }

        public bool LockBtnVisibility {
            get { return this.lockBtnVisibility; }
            set {
                if(this.lockBtnVisibility == value) {
                    return;
                }
                this.lockBtnVisibility = value;
                this.RaisePropertyChanged ( "LockBtnVisibility" );
            }
        }

        public bool UnlockVisibility {
            get { return !this.IsLock; }
            set { }
        }

        public RelayCommand PreviousPageCommand {
            get; private set;
        }

        public RelayCommand NextPageCommand {
            get; private set;
        }

        public RelayCommand PreviousSymbolCommand {
            get; private set;
        }

        public RelayCommand NextSymbolCommand {
            get; private set;
        }

        public string DisPlaySymbol {
            get { return this.displaySymbol; }
            set {
                if(this.displaySymbol == value) {
                    return;
                }
                this.displaySymbol = value;
                this.RaisePropertyChanged ( "DisPlaySymbol" );
            }
        }

        #region 搜索框和搜索到的结果列表

        /// <summary>
        /// Every change resets to page 1. Empty text closes the popup and clears the results. Text
        /// of one character is stored and raised but starts no search. Two or more characters
        /// enqueue a marker and start or restart the timer, so typing "ab" then "abc" within 200 ms
        /// gives a single lookup for "abc".
        /// </summary>
        public string SearchSymbol {
            get { return this.searchSymbol; }
            set {
                if ( this.searchSymbol != value ) {
                    this.searchSymbol = value;
                    this.currentPageIndex = 1;
                    if ( string.IsNullOrEmpty ( this.searchSymbol ) ) {
                        this.IsOpen = false;
                        this.SymbolItemsSource.Clear ();
                        this.RaisePropertyChanged ( "SearchSymbol" );
                        this.RaisePropertyChanged ( "CurrentPageIndex" );
                    }
                    else {
                        this.RaisePropertyChanged ( "SearchSymbol" );
                        if(this.searchSymbol.Length < 2) {
                            return;
                        }
                        this.queue_symbolSearch.Enqueue ( 1 );
                        if ( this.symbolSearchTimer == null ) {
                            // A period of 0 makes the timer fire once. DoSymbolSearch then
                            // disposes it, so the next edit creates a new one.
                            symbolSearchTimer = new Timer ( new TimerCallback ( DoSymbolSearch ), null, 200, 0 );
                        }
                        else {
                            symbolSearchTimer.Change ( 200, 0 );
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread when the timer fires. The bound collections and the popup
        /// must change on the UI thread, so the lookup is posted to the view's dispatcher at
        /// ContextIdle priority. Exceptions, both here and in the posted work, are swallowed.
        /// </summary>
        private void DoSymbolSearch( object obj ) {
            try {
                if ( this.symbolSearchTimer != null ) {
                    this.symbolSearchTimer.Dispose ();
                    this.symbolSearchTimer = null;
                }
                // The condition is checked again after clearing, so a marker enqueued in the
                // meantime posts another lookup.
                while ( this.queue_symbolSearch.Count > 0 ) {
                    this.queue_symbolSearch.Clear ();
                    this.view.Dispatcher.BeginInvoke ( DispatcherPriority.ContextIdle, new ThreadStart ( delegate {
                        try {
                            // The lookup runs first so that CheckPageNum sees the new TotalCount.
                            this.DoSymbolLookup ();
                            this.CheckPageNum ();
                            this.RaisePropertyChanged ( "CurrentPageIndex" );
                        }
                        catch ( Exception ) {
                        }
                    } ) );
                }
            }
            catch ( Exception ) {
            }
        }
        #endregion

        /// <summary>
        /// Wraps rather than clamps. With 20 items, setting 20 gives 0 and setting -1 gives 19. The
        /// equality test compares the raw value, before any wrapping.
        /// </summary>
        public int CurrentSymbolListIndex {
            get { return this.currentSymbolListIndex; }
            set {
                if(this.currentSymbolListIndex != value) {
                    if(value >= this.SymbolItemsSource.Count) {
                        value = 0;
                    }
                    if(value < 0) {
                        value = this.SymbolItemsSource.Count - 1;
                    }
                    this.currentSymbolListIndex = value;
                    this.RaisePropertyChanged ( "CurrentSymbolListIndex" );
                }
            }
        }

        /// <summary>
        /// Wraps past either end: above totalPageCount goes to 1, below 1 goes to totalPageCount.
        /// It then slides the page-number window the same number of steps, and fetches the new
        /// page. Example with 10 pages, moving from page 7 to 8: NextPage(1) runs, PageList becomes
        /// 2..8, and the service is asked for page index 7.
        /// </summary>
        public int CurrentPageIndex {
            get { return this.currentPageIndex; }
            set {
                if ( this.currentPageIndex != value ) {
                    if ( value > totalPageCount ) {
                        value = 1;
                    }
                    if ( value < 1 ) {
                        value = totalPageCount;
                    }
                    // Direction and distance must be computed from the old index before it is
                    // overwritten on the next line.
                    var isPrevious = this.currentPageIndex > value;
                    var offSet = Math.Abs ( this.currentPageIndex - value );
                    this.currentPageIndex = value;
                    if ( isPrevious ) {
                        this.PreviousPage ( offSet );
                    }
                    else {
                        this.NextPage ( offSet );
                    }
                    this.RaisePropertyChanged ( "CurrentPageIndex" );
                    this.DoSymbolLookup ();
                }
            }
        }

        /// <summary>
        /// Ignores a value whose Symbol matches the current selection. It writes the searchSymbol
        /// backing field rather than the SearchSymbol property, so showing the chosen text neither
        /// resets the page nor starts a search. Null clears that text; any other value also closes
        /// the popup.
        /// </summary>
        public SymbolInfoBase SelectedSymbolInfo {
            get { return this.selectedSymbolInfo; }
            set {
                if(this.selectedSymbolInfo != null && value != null && this.selectedSymbolInfo.Symbol == value.Symbol) {
                    return;
                }
                this.selectedSymbolInfo = value;
                if(this.selectedSymbolInfo == null) {
                    this.searchSymbol = string.Empty;
                }
                else {
                    this.IsOpen = false;
                    // History symbols and symbols starting with "TC.S" show TradeSymbol and Name
                    // joined by a space. All others show Name only.
                    if ( this.selectedSymbolInfo.SymbolType == SymbolType.History || this.selectedSymbolInfo.Symbol.StartsWith ( "TC.S" ) ) {
                        this.searchSymbol = this.selectedSymbolInfo.TradeSymbol + " " + this.selectedSymbolInfo.Name;
                    } else {
                        this.searchSymbol = this.selectedSymbolInfo.Name;
                    }
                }
                this.RaisePropertyChanged ( "SearchSymbol" );
                this.RaisePropertyChanged ( "BtnExtendVisibility" );
                this.RaisePropertyChanged ( "SelectedSymbolInfo" );
            }
        }

        /// <summary>
        /// Collapsed when nothing is selected, or when the symbol starts with "TC.S" or "TC.F.U_".
        /// The SelectedSymbolInfo setter raises its change notification.
        /// </summary>
        public Visibility BtnExtendVisibility {
            get {
                if ( this.selectedSymbolInfo == null ) {
                    return Visibility.Collapsed;
                }
                if(this.selectedSymbolInfo.Symbol.StartsWith("TC.S") || this.selectedSymbolInfo.Symbol.StartsWith("TC.F.U_")) {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
            set { }
        }

        /// <summary>
        /// Closing the popup while view.isFocus is false puts the selected symbol's text back into
        /// the box, replacing any partial search text. This happens before the IsOpen change is
        /// raised.
        /// </summary>
        public bool IsOpen {
            get { return this.isOpen; }
            set {
                if(this.isOpen == value) {
                    return;
                }
                this.isOpen = value;
                if ( value == false && !this.view.isFocus ) {
                    this.ShowPreviousSymbol ();
                } 
                this.RaisePropertyChanged ( "IsOpen" );
            }
        }

        #region 专属“页码”属性
        /// <summary>
        /// Page numbers currently shown, in ascending order, never more than ShowPageCount.
        /// </summary>
        public ObservableCollection<int> PageList {
            get;
        } = new ObservableCollection<int> ();

        /// <summary>
        /// Pages to the left of the window, with the nearest one on top. nextStack holds the pages
        /// to the right in the same way.
        /// </summary>
        private Stack<int> previousStack = new Stack<int> ();
        private Stack<int> nextStack = new Stack<int> ();
        #endregion
        #endregion

        #region 构造函数
        /// <summary>
        /// Gets the logger from its factory and keeps the symbol service. All four commands exist
        /// once the constructor returns.
        /// </summary>
        public SymbolSearchControlViewModel( ICommonLogsFactory commonLogsFactory, IEventPlatformFactory eventPlatformFactory, ISymbolInfoService commodityPickerService ) {
            this.commonLogs = commonLogsFactory.GetInstance ();
            this.commonLogs.RunAt ( "" );
            symbolInfoService = commodityPickerService;
            this.InitializeCommand ();
        }

        /// <summary>
        /// Only the page commands have can-execute checks, which RefreshCommandState re-queries.
        /// The symbol commands are always enabled because the index wraps.
        /// </summary>
        private void InitializeCommand() {
            this.PreviousPageCommand = new RelayCommand ( this.PreviousPageCommandExecute, this.PreviousPageCommandCanExecute );
            this.NextPageCommand = new RelayCommand ( this.NextPageCommandExecute, this.NextPageCommandCanExecute );
            this.RaisePropertyChanged ( "PreviousPageCommand" );
            this.RaisePropertyChanged ( "NextPageCommand" );
            this.PreviousSymbolCommand = new RelayCommand ( this.PreviousSymbolCommandExecute );
            this.NextSymbolCommand = new RelayCommand ( this.NextSymbolCommandExecute );
            this.RaisePropertyChanged ( "PreviousSymbolCommand" );
            this.RaisePropertyChanged ( "NextSymbolCommand" );
        }

        /// <summary>
        /// Sets the selection without the SelectedSymbolInfo setter's side effects. Search text and
        /// popup state stay unchanged, and no BtnExtendVisibility notification is raised.
        /// </summary>
        public void ApplySymbolInfo( SymbolInfoBase symbolInfoBase ) {
            this.selectedSymbolInfo = symbolInfoBase;
            this.RaisePropertyChanged ( "SelectedSymbolInfo" );
        }
        #endregion

        #region 专属“页码”私有方法
        /// <summary>
        /// Rebuilds the window from the latest TotalCount. The page count is TotalCount divided by
        /// 20, rounded up, so 45 results give 3 pages. Pages 1 to 7 fill PageList and later pages
        /// go into temp in ascending order. Enumerating a Stack starts at the top, so nextStack
        /// ends with the smallest remaining page on top. With 10 pages, PageList is 1..7 and
        /// nextStack pops 8, 9, 10 in that order.
        /// </summary>
        private void CheckPageNum() {
            this.PageList.Clear();
            this.previousStack.Clear();
            this.nextStack.Clear();
            this.totalPageCount = this.symbolLookupStruct.TotalCount / SymbolSearchControlViewModel.OnePageSymboCount;
            if(this.symbolLookupStruct.TotalCount % SymbolSearchControlViewModel.OnePageSymboCount != 0) {
                this.totalPageCount++;
            }
            Stack<int> temp = new Stack<int>();
            for(int i = 1; i <= this.totalPageCount; i++) {
                if(i <= SymbolSearchControlViewModel.ShowPageCount) {
                    this.PageList.Add(i);
                }
                else {
                    temp.Push(i);
                }
            }
            if(temp.Count != 0) {
                foreach(int item in temp) {
                    this.nextStack.Push(item);
                }
            }
            this.RefreshCommandState();
        }
        #endregion

        #region 搜索与翻页
        /// <summary>
        /// Replaces SymbolItemsSource with one page from the service, using the zero-based page
        /// index and the current search text. It opens the popup only when that page has items;
        /// setting IsOpen to false may restore the selected symbol's text.
        /// </summary>
        private void DoSymbolLookup() {
            this.commonLogs.RunAt(this.SearchSymbol);
            this.symbolLookupStruct = this.symbolInfoService.SymbolLookup(this.currentPageIndex - 1, SymbolSearchControlViewModel.OnePageSymboCount, this.SearchSymbol);
            this.SymbolItemsSource.Clear();
            if ( this.symbolLookupStruct.SymbolList.Count > 0 ) {
                this.SymbolItemsSource.AddRange ( this.symbolLookupStruct.SymbolList );
                this.IsOpen = true;
            }
            else {
                this.IsOpen = false;
            }
        }

        /// <summary>
        /// Moves up to count pages from previousStack to the front of PageList. Any overflow at the
        /// end is pushed onto nextStack, which keeps both stacks ordered nearest-first. Stops early
        /// once previousStack is empty.
        /// </summary>
        private void PreviousPage( int count ) {
            for(int i = 0; i < count; i++) {
                if(this.previousStack.Count == 0) {
                    break;
                }
                this.PageList.Insert(0, this.previousStack.Pop());
                if(this.PageList.Count > SymbolSearchControlViewModel.ShowPageCount) {
                    this.nextStack.Push(this.PageList[this.PageList.Count - 1]);
                    this.PageList.RemoveAt(this.PageList.Count - 1);
                }
            }
            this.RefreshCommandState();
        }


        /// <summary>
        /// Mirrors PreviousPage toward the right. Wrapping from page 1 to the last page arrives
        /// here with a count of totalPageCount minus one, and stops once nextStack is empty.
        /// </summary>
        private void NextPage( int count ) {
            for(int i = 0; i < count; i++) {
                if(this.nextStack.Count == 0) {
                    break;
                }
                this.PageList.Add(this.nextStack.Pop());
                if(this.PageList.Count > SymbolSearchControlViewModel.ShowPageCount) {
                    this.previousStack.Push(this.PageList[0]);
                    this.PageList.RemoveAt(0);
                }
            }
            this.RefreshCommandState();
        }

        /// <summary>
        /// Makes the bound page buttons re-query their can-execute state after the page bookkeeping
        /// changes.
        /// </summary>
        private void RefreshCommandState() {
            this.PreviousPageCommand.RaiseCanExecuteChanged();
            this.NextPageCommand.RaiseCanExecuteChanged();
        }
        /// <summary>
        /// Restores the selected symbol's display text, using the same rule as the
        /// SelectedSymbolInfo setter. It writes the backing field so that no search starts, and
        /// does nothing when nothing is selected.
        /// </summary>
        public void ShowPreviousSymbol() {
            if ( this.selectedSymbolInfo != null ) {
                if ( this.selectedSymbolInfo.SymbolType == SymbolType.History || this.selectedSymbolInfo.Symbol.StartsWith ( "TC.S" ) ) {
                    this.searchSymbol = this.selectedSymbolInfo.TradeSymbol + " " + this.selectedSymbolInfo.Name;
                } else {
                    this.searchSymbol = this.selectedSymbolInfo.Name;
                }
                this.RaisePropertyChanged ( "SearchSymbol" );
            }
        }
        #endregion

        #region Command响应

        /// <summary>
        /// Goes through CurrentPageIndex, so the window slides and a lookup runs.
        /// </summary>
        private void PreviousPageCommandExecute() {
            this.CurrentPageIndex--;
        }

        /// <summary>
        /// False when there are no pages; otherwise enabled only above page 1.
        /// </summary>
        private bool PreviousPageCommandCanExecute() {
            if(this.totalPageCount == 0) {
                return false;
            }
            return this.currentPageIndex > 1;
        }

        private void NextPageCommandExecute() {
            this.CurrentPageIndex++;
        }

        /// <summary>
        /// Enabled only below the last page, and never when there are zero pages.
        /// </summary>
        private bool NextPageCommandCanExecute() {
            if(this.totalPageCount == 0) {
                return false;
            }
            return this.currentPageIndex < this.totalPageCount;
        }

        /// <summary>
        /// From index 0, CurrentSymbolListIndex wraps this move to the last item.
        /// </summary>
        private void PreviousSymbolCommandExecute() {
            this.CurrentSymbolListIndex--;
        }

        private void NextSymbolCommandExecute() {
            this.CurrentSymbolListIndex++;
        }
        #endregion
    }
}
