/*
 * Backs the option picker view with call and put month rows, a strike list, and two maps keyed by
 * month: one to the underlying symbol and one to a flag that says whether shading is done.
 * SetService hooks the quote event and UnSetService unhooks it. UnUsbUnderlyingF unsubscribes each
 * distinct underlying once. For each positive price of a mapped underlying, the handler caches the
 * price, shades the at-the-money cells of the matching call and put months, and may ask the view
 * to scroll. The view and both maps must be filled before quotes arrive.
 */
using Puzzle.Predefine.Interfaces.Services.Quote;
using Prism.Mvvm;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SymbolPicker2.Views;
using System.Linq;
using Puzzle.Predefine.Domains.Services.Quote;
using TCoreAPI;
using System.Collections.Concurrent;
using SymbolPicker.ViewModels;

namespace SymbolPicker2.ViewModels
{
    public class SymbolPickerViewModel : BindableBase
    {
        /// <summary>
        /// Assigned from outside. The quote handler reads list_month and calls ScrollContent on it,
        /// so if it is unset the handler throws, and the exception is caught and logged.
        /// </summary>
        public SymbolPickerView view;
        public bool IsLoading {
            get { return _IsLoading; }
            set { SetProperty(ref _IsLoading, value); }
        }

        /// <summary>
        /// Both are read from static members of SymbolPicker2Module when an instance is built, so
        /// the module must set them before any view model is created.
        /// </summary>
        readonly IQuoteService QuoteService = SymbolPicker2Module.QuoteService;
        readonly ISymbolInfoService SymbolInfoService = SymbolPicker2Module.SymbolInfoService;

        public SymbolPickerViewModel()
        {

        }

        /// <summary>
        /// Maps month text to its underlying symbol. Several months may share one symbol, and the
        /// handler matches incoming symbols against the values.
        /// </summary>
        public Dictionary<string, string> dict_month_underlyingF = new Dictionary<string, string>();
        /// <summary>
        /// The handler reads this for every matched month, so each month in the underlying map
        /// needs a key here. Only the put pass sets a month's flag to true.
        /// </summary>
        public Dictionary<string, bool> dict_month_showATM = new Dictionary<string, bool>();
        public ObservableCollection<Month2DArrayViewItemModel> CallItemsSource { get; } = new ObservableCollection<Month2DArrayViewItemModel>();
        public ObservableCollection<Month2DArrayViewItemModel> PutItemsSource { get; } = new ObservableCollection<Month2DArrayViewItemModel>();
        public ObservableCollection<StrikeItem> StrikeItemsSource { get; } = new ObservableCollection<StrikeItem>();
        private bool _IsLoading = true;

        public virtual void ResetState()
        {

        }
        public void SetService()
        {
            // Each += adds another handler, so two calls without UnSetService would shade twice
            // per quote.
            QuoteService.OnQuoteData += QuoteService_OnQuoteData;
        }

        public void UnSetService()
        {
            QuoteService.OnQuoteData -= QuoteService_OnQuoteData;
        }

        /// <summary>
        /// Static, so one symbol-to-price cache is shared by every instance.
        /// </summary>
        public static ConcurrentDictionary<string, decimal> dict_underlying_price = new ConcurrentDictionary<string, decimal>();

        private void QuoteService_OnQuoteData(string symbol, QuoteData quote)
        {
            try
            {
                // Quotes for symbols that no month maps to are ignored. Checking the values is a
                // linear scan over the months.
                if (dict_month_underlyingF.Values.Contains(symbol))
                {
                    // A price that fails to parse or is zero or negative stops the handler here.
                    if (decimal.TryParse(quote.TradingPriceString, out decimal parseStrike) && parseStrike > 0)
                    {
                        // -1 means no scroll target yet. month ends as the last month matched by
                        // either pass, and that month decides below whether to scroll.
                        int scrollcount = -1;
                        string month = "";
                        // Only positive prices reach this point, so only they are cached and
                        // drive the shading below.
                        if(parseStrike > 0)
                        {
                            dict_underlying_price[symbol] = parseStrike;
                        }
                        // Call pass: for each month on this underlying, it walks adjacent pairs of
                        // strikes to find where the price falls.
                        foreach (Month2DArrayViewItemModel month2DArrayViewItemModel in CallItemsSource)
                        {
                            if (dict_month_underlyingF.ContainsKey(month2DArrayViewItemModel.Month) && dict_month_underlyingF[month2DArrayViewItemModel.Month] == symbol)
                            {
                                month = month2DArrayViewItemModel.Month;
                                // A month already shaded ends the whole call pass, so months after
                                // it in the list are skipped for this quote.
                                if (dict_month_showATM[month2DArrayViewItemModel.Month])
                                {
                                    break;
                                }

                                // Pairs run only while i ≤ Count-2, so nextItem always exists. A
                                // month with fewer than two cells gets no shading.
                                for (int i = 0; i < month2DArrayViewItemModel.ItemsSource.Count; i++)
                                {
                                    if (i <= month2DArrayViewItemModel.ItemsSource.Count - 2)
                                    {
                                        SymbolInfo2DArrayViewItemModel curItem = month2DArrayViewItemModel.ItemsSource[i];
                                        SymbolInfo2DArrayViewItemModel nextItem = month2DArrayViewItemModel.ItemsSource[i + 1];

                                        // On an exact hit, the strike itself turns Ligtht, or the
                                        // cell below it when this slot has no symbol.
                                        if (curItem.Strike == parseStrike)
                                        {
                                            if (curItem.SymbolInfoBase != null)
                                            {
                                                curItem.ATMType = (int)ATMTypes.Ligtht;
                                            }
                                            else if (i > 0)
                                            {
                                                month2DArrayViewItemModel.ItemsSource[i - 1].ATMType = (int)ATMTypes.Ligtht;
                                            }
                                            break;
                                        }
                                        else if (curItem.Strike < parseStrike && parseStrike < nextItem.Strike)
                                        {
                                            // The price lies strictly between two strikes, for
                                            // example 17450 between 17400 and 17500. The lower
                                            // strike turns Ligtht and the upper turns Dark, and
                                            // each moves one step outward (i-1 or i+2) when its
                                            // own slot has no symbol.
                                            if (curItem.SymbolInfoBase != null)
                                                curItem.ATMType = (int)ATMTypes.Ligtht;
                                            else if (i > 0)
                                                month2DArrayViewItemModel.ItemsSource[i - 1].ATMType = (int)ATMTypes.Ligtht;

                                            // i+2 is a valid index only while i < Count-2, which
                                            // is what the guard checks.
                                            if (nextItem.SymbolInfoBase != null)
                                                nextItem.ATMType = (int)ATMTypes.Dark;
                                            else if (i < month2DArrayViewItemModel.ItemsSource.Count - 2)
                                                month2DArrayViewItemModel.ItemsSource[i + 2].ATMType = (int)ATMTypes.Dark;


                                            break;
                                        }
                                        else if (nextItem.Strike == parseStrike)
                                        {
                                            // The strike at the price, or the one below when its slot is empty.
                                            (nextItem.SymbolInfoBase != null ? nextItem : curItem).ATMType = (int)ATMTypes.Ligtht;
                                            break;
                                        }
                                    }
                                }
                            }
                        }


                        // Put pass: repeats the call logic on the put rows and also records a row
                        // to scroll to.
                        foreach (Month2DArrayViewItemModel month2DArrayViewItemModel in PutItemsSource)
                        {
                            if (dict_month_underlyingF.ContainsKey(month2DArrayViewItemModel.Month) && dict_month_underlyingF[month2DArrayViewItemModel.Month] == symbol)
                            {
                                month = month2DArrayViewItemModel.Month;
                                if (dict_month_showATM[month2DArrayViewItemModel.Month])
                                {
                                    break;
                                }

                                // The flag is set before the strike search, so it marks the month
                                // done even when no strike matches. Later quotes then skip this
                                // month in both the call and put passes.
                                dict_month_showATM[month2DArrayViewItemModel.Month] = true;
                                for (int i = 0; i < month2DArrayViewItemModel.ItemsSource.Count; i++)
                                {
                                    if (i <= month2DArrayViewItemModel.ItemsSource.Count - 2)
                                    {
                                        SymbolInfo2DArrayViewItemModel curItem = month2DArrayViewItemModel.ItemsSource[i];
                                        SymbolInfo2DArrayViewItemModel nextItem = month2DArrayViewItemModel.ItemsSource[i + 1];

                                        if (curItem.Strike == parseStrike)
                                        {
                                            if (curItem.SymbolInfoBase != null)
                                            {
                                                curItem.ATMType = (int)ATMTypes.Ligtht;
                                                // A scroll target comes only from the first put
                                                // month, and only the first match per quote is kept.
                                                if (scrollcount < 0 && PutItemsSource.IndexOf(month2DArrayViewItemModel) == 0)
                                                {
                                                    scrollcount = i;
                                                }
                                            }
                                            else if (i > 0)
                                            {
                                                month2DArrayViewItemModel.ItemsSource[i - 1].ATMType = (int)ATMTypes.Ligtht;
                                            }
                                            break;
                                        }
                                        else if (curItem.Strike < parseStrike && parseStrike < nextItem.Strike)
                                        {
                                            if (curItem.SymbolInfoBase != null)
                                            {
                                                curItem.ATMType = (int)ATMTypes.Ligtht;
                                                if (scrollcount < 0 && PutItemsSource.IndexOf(month2DArrayViewItemModel) == 0)
                                                {
                                                    scrollcount = i;
                                                }
                                            }
                                            else if (i > 0)
                                                month2DArrayViewItemModel.ItemsSource[i - 1].ATMType = (int)ATMTypes.Ligtht;

                                            if (nextItem.SymbolInfoBase != null)
                                            {
                                                nextItem.ATMType = (int)ATMTypes.Dark;
                                            }
                                            else if (i < month2DArrayViewItemModel.ItemsSource.Count - 2)
                                                month2DArrayViewItemModel.ItemsSource[i + 2].ATMType = (int)ATMTypes.Dark;


                                            break;
                                        }
                                        else if (nextItem.Strike == parseStrike)
                                        {
                                            // k is the row at the price, or the one below when
                                            // that slot has no symbol. For example, a price of
                                            // 17500 with cells 17400 and 17500 gives k = i+1.
                                            int k = nextItem.SymbolInfoBase != null ? i + 1 : i;
                                            month2DArrayViewItemModel.ItemsSource[k].ATMType = (int)ATMTypes.Ligtht;
                                            if(scrollcount < 0 && PutItemsSource.IndexOf(month2DArrayViewItemModel) == 0)
                                            {
                                                scrollcount = k;
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // The view scrolls only when the last matched month is first in its month
                        // list and the target row is above 0. A target of 0 or -1 leaves the
                        // scroll position unchanged.
                        if (view.list_month.IndexOf(month) == 0 && scrollcount > 0) { view.ScrollContent(scrollcount); }

                    }
                }
            }
            catch (System.Exception e)
            {
                // Logging here keeps any failure from propagating back into the quote service's
                // event call.
                Logger.Exception(this, e);
            }
        }


        /// <summary>
        /// Gathers the distinct underlying symbols from the month map, so a symbol shared by
        /// several months is unsubscribed once.
        /// </summary>
        public void UnUsbUnderlyingF()
        {
            var dict_underlying = new List<string>();
            foreach (var underlyingF in dict_month_underlyingF.Values)
            {
                if (!dict_underlying.Contains(underlyingF))
                {
                    dict_underlying.Add(underlyingF);
                }
            }
            foreach (var underlying in dict_underlying)
            {
                QuoteService.UnSubSymbol(underlying);
            }
        }
    }
}
