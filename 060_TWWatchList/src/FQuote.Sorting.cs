/*
 * Sorts the quote grid when a column header is clicked, replacing the DataGrid's built-in sort
 * with its own. The handler keeps three pieces of state across calls: the sorted column's
 * SortMemberPath in sortcolum, the direction to use next in bAscendingSort, and the last sorted
 * column in oldcolumn so its arrow mark can be removed. It reorders background_data by the chosen
 * QuoteData property through a SemiNumericComparer. It then copies that order into quoteDatas,
 * which is bound to myDataGrid, and rebuilds the symbol and name lists in the same order.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using I4Framework;


namespace TWWatchList
{
    /// <summary>
    /// FQuote.xaml 的互動邏輯
    /// </summary>
    public partial class FQuote : UserControl
    {
        /// <summary>
        /// Runs for a header click on myDataGrid. The direction is shown only as a ▲ or ▼ appended
        /// to the header text, and the rows are reordered by hand. Example trace: the first click
        /// on HighPrice sorts descending with ▼ and leaves bAscendingSort true. A second click on
        /// HighPrice sorts ascending with ▲ and sets the flag back to false. A click on LowPrice
        /// then resets the flag and sorts descending again.
        /// </summary>
        private void DataGrid_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // The lists are emptied before sorting. m_allSymbolList and m_allNameList are refilled
            // in the new row order at the end, while m_subSymbolList is left empty by this method.
            m_subSymbolList.Clear();
            m_allSymbolList.Clear();
            m_allNameList.Clear();

            // A newly clicked column always starts in descending order: the flag is forced to
            // false here and only flips after the sort, so repeated clicks on the same column
            // alternate.
            if (sortcolum != e.Column.SortMemberPath)
            {
                bAscendingSort = false;
            }
            // Stored after the comparison above so the next call can tell whether the same column
            // was clicked again.
            sortcolum = e.Column.SortMemberPath;
            // Created once per click and shared by every case in both switches below.
            var vSemiNumericComparer = new SemiNumericComparer();
            // columnaHeaders is the clicked column itself, not a collection of headers; its Header
            // text receives the arrow.
            var columnaHeaders = e.Column;
            // Marking the event handled stops the DataGrid from running its default sort after
            // this handler, which would otherwise reorder the rows a second time.
            e.Handled = true;
            // oldcolumn is null on the first sort. When the same column is clicked again,
            // oldcolumn is that column, so its old arrow is stripped here before a new one is
            // appended below; this keeps a header from collecting several arrows.
            if (oldcolumn != null)
            {
                oldcolumn.Header.ToString();
                oldcolumn.Header = oldcolumn.Header.ToString().Replace("▲", "").Replace("▼", "");
            }

            //上箭頭
            if (bAscendingSort)
            {
                // Ascending branch. The arrow is appended to the current header text, and removal
                // relies on oldcolumn being set after every sort so the next call can clean it up.
                columnaHeaders.Header = columnaHeaders.Header + "▲";
                // Each case picks one QuoteData property by the column's SortMemberPath and builds
                // a new ObservableCollection from the ordered result. A path that matches no case
                // leaves background_data in its previous order, although the header still gets an
                // arrow and the flag still flips. OrderBy is a stable sort, so rows with equal
                // keys keep the order they had from the previous sort.
                switch (sortcolum)
                {
                    case "C0":
                        // Every property, including the symbol code and date columns, is compared
                        // with the same SemiNumericComparer instance, so how values order against
                        // each other is decided entirely by that comparer.
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.C0, vSemiNumericComparer));
                        break;
                    case "C1":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.C1, vSemiNumericComparer));
                        break;
                    case "C2":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.C2, vSemiNumericComparer));
                        break;
                    case "C3":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.C3, vSemiNumericComparer));
                        break;
                    case "C4":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.C4, vSemiNumericComparer));
                        break;
                    case "C5":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.C5, vSemiNumericComparer));
                        break;
                    case "C6":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.C6, vSemiNumericComparer));
                        break;
                    case "C7":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.C7, vSemiNumericComparer));
                        break;
                    case "C8":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.C8, vSemiNumericComparer));
                        break;
                    case "C9":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.C9, vSemiNumericComparer));
                        break;
                    case "BidVolume":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.BidVolume, vSemiNumericComparer));
                        break;
                    case "AskVolume":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.AskVolume, vSemiNumericComparer));
                        break;
                    case "OpeningPrice":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.OpeningPrice, vSemiNumericComparer));
                        break;
                    case "ReferencePrice":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.ReferencePrice, vSemiNumericComparer));
                        break;
                    case "HighPrice":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.HighPrice, vSemiNumericComparer));
                        break;
                    case "LowPrice":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.LowPrice, vSemiNumericComparer));
                        break;
                    case "UpperLimitPrice":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.UpperLimitPrice, vSemiNumericComparer));
                        break;
                    case "LowerLimitPrice":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.LowerLimitPrice, vSemiNumericComparer));
                        break;
                    case "SettlementPrice":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.SettlementPrice, vSemiNumericComparer));
                        break;
                    case "YClosedPrice":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.YClosedPrice, vSemiNumericComparer));
                        break;
                    case "YTradeVolume":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.YTradeVolume, vSemiNumericComparer));
                        break;
                    case "OpenInterest":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.OpenInterest, vSemiNumericComparer));
                        break;
                    case "YOpenInterest":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.YOpenInterest, vSemiNumericComparer));
                        break;
                    case "SymbolCode":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.SymbolCode, vSemiNumericComparer));
                        break;
                    case "BeginDate":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.BeginDate, vSemiNumericComparer));
                        break;
                    case "EndDate":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.EndDate, vSemiNumericComparer));
                        break;
                    case "SimPrice":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.SimPrice, vSemiNumericComparer));
                        break;
                    case "SimVolume":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.SimVolume, vSemiNumericComparer));
                        break;
                    case "SimChange":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.SimChange, vSemiNumericComparer));
                        break;
                    case "BuyCount":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.BuyCount, vSemiNumericComparer));
                        break;
                    case "SellCount":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.SellCount, vSemiNumericComparer));
                        break;
                    case "WrkBuys":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.WrkBuys, vSemiNumericComparer));
                        break;
                    case "WrkSells":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderBy(x => x.WrkSells, vSemiNumericComparer));
                        break;
                }
            }//下箭頭
            else
            {
                // Descending branch, reached on the first click of any column and on every second
                // click of the same one.
                columnaHeaders.Header = columnaHeaders.Header + "▼";
                // Mirrors the ascending switch case for case, using OrderByDescending. A column
                // added to one switch but not the other would sort in only one of the two
                // directions.
                switch (sortcolum)
                {
                    case "C0":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.C0, vSemiNumericComparer));
                        break;
                    case "C1":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.C1, vSemiNumericComparer));
                        break;
                    case "C2":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.C2, vSemiNumericComparer));
                        break;
                    case "C3":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.C3, vSemiNumericComparer));
                        break;
                    case "C4":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.C4, vSemiNumericComparer));
                        break;
                    case "C5":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.C5, vSemiNumericComparer));
                        break;
                    case "C6":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.C6, vSemiNumericComparer));
                        break;
                    case "C7":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.C7, vSemiNumericComparer));
                        break;
                    case "C8":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.C8, vSemiNumericComparer));
                        break;
                    case "C9":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.C9, vSemiNumericComparer));
                        break;
                    case "BidVolume":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.BidVolume, vSemiNumericComparer));
                        break;
                    case "AskVolume":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.AskVolume, vSemiNumericComparer));
                        break;
                    case "OpeningPrice":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.OpeningPrice, vSemiNumericComparer));
                        break;
                    case "ReferencePrice":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.ReferencePrice, vSemiNumericComparer));
                        break;
                    case "HighPrice":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.HighPrice, vSemiNumericComparer));
                        break;
                    case "LowPrice":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.LowPrice, vSemiNumericComparer));
                        break;
                    case "UpperLimitPrice":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.UpperLimitPrice, vSemiNumericComparer));
                        break;
                    case "LowerLimitPrice":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.LowerLimitPrice, vSemiNumericComparer));
                        break;
                    case "SettlementPrice":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.SettlementPrice, vSemiNumericComparer));
                        break;
                    case "YClosedPrice":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.YClosedPrice, vSemiNumericComparer));
                        break;
                    case "YTradeVolume":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.YTradeVolume, vSemiNumericComparer));
                        break;
                    case "OpenInterest":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.OpenInterest, vSemiNumericComparer));
                        break;
                    case "YOpenInterest":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.YOpenInterest, vSemiNumericComparer));
                        break;
                    case "SymbolCode":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.SymbolCode, vSemiNumericComparer));
                        break;
                    case "BeginDate":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.BeginDate, vSemiNumericComparer));
                        break;
                    case "EndDate":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.EndDate, vSemiNumericComparer));
                        break;
                    case "SimPrice":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.SimPrice, vSemiNumericComparer));
                        break;
                    case "SimVolume":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.SimVolume, vSemiNumericComparer));
                        break;
                    case "SimChange":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.SimChange, vSemiNumericComparer));
                        break;
                    case "BuyCount":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.BuyCount, vSemiNumericComparer));
                        break;
                    case "SellCount":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.SellCount, vSemiNumericComparer));
                        break;
                    case "WrkBuys":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.WrkBuys, vSemiNumericComparer));
                        break;
                    case "WrkSells":
                        background_data = new ObservableCollection<QuoteData>(background_data.OrderByDescending(x => x.WrkSells, vSemiNumericComparer));
                        break;
                }
            }
            // Remembered so the next call can strip this column's arrow, whether the next click is
            // on it or on another column.
            oldcolumn = columnaHeaders;
            // The flag now holds the direction for the next click on this column; a click on
            // another column overrides it at the top.
            bAscendingSort = !bAscendingSort;

            // background_data now holds the sorted rows. The loop walks it once and keeps index i
            // aligned across quoteDatas and the two lists, so entry i of m_allSymbolList and
            // m_allNameList belongs to row i of the grid. With no rows nothing is copied and the
            // lists stay empty.
            for (int i = 0; i < background_data.Count; i++)
            {
                // Rows are written by index into the existing quoteDatas instead of replacing it,
                // so this relies on quoteDatas already having a slot for every position of
                // background_data.
                quoteDatas[i] = background_data[i];
                m_allSymbolList.Add(background_data[i].Symbol);
                // m_allNameList takes C1 of each row, kept parallel to the Symbol values in
                // m_allSymbolList.
                m_allNameList.Add(background_data[i].C1);
            }
            // ItemsSource is assigned quoteDatas after the copy. UpdateLayout then forces a
            // synchronous layout pass so the grid shows the new order before the handler returns.
            myDataGrid.ItemsSource = quoteDatas;
            myDataGrid.UpdateLayout();

            // Writes an informational log entry tagged [sort1] after each completed sort.
            Func.SystemLogger(Define.LogStatus.Info, this, new string[] { "[sort1]" });
        }
    }
}
