/*
 * Builds an option chain for the chosen class: one strike list shared by every row, then a call
 * row and a put row per month, each cell holding the contract for that month, strike and side, or
 * nothing. Each month's underlying futures symbol is subscribed, and its first usable trade price
 * shades the strikes around it through ShadeATM, once per month per load. Each reload unsubscribes
 * the old underlyings and clears the shading record first. SetService and UnSetService attach and
 * detach the quote handler.
 */
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using SymbolPicker.DataStruct;
using SymbolPicker.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using TCoreAPI;

namespace SymbolPicker.ViewModels
{
    /// <summary>Shading of a strike cell near the money: none, light (at or below the price) or dark (above).</summary>
    public enum ATMTypes
    {
        None = 0,
        Ligtht = 1,
        Dark = 2,
    }

    /// <summary>
    /// The option chain of one class: a call and a put row per month, a cell per strike. The
    /// strikes nearest each month's underlying futures price are shaded once, from its first quote.
    /// </summary>
    class OptionsSymbolInfoPickerViewModel : SymbolInfoPickerBaseViewModel
    {
        /// <summary>
        /// Set from outside; QuoteService_OnQuoteData scrolls through it when the first month is
        /// shaded.
        /// </summary>
        public OptionsSymbolInfoPickerView view;

        public ObservableCollection<Month2DArrayViewItemModel> CallItemsSource { get; } = new ObservableCollection<Month2DArrayViewItemModel>();

        public ObservableCollection<Month2DArrayViewItemModel> PutItemsSource { get; } = new ObservableCollection<Month2DArrayViewItemModel>();

        public ObservableCollection<StrikeItem> StrikeItemsSource { get; } = new ObservableCollection<StrikeItem>();

        /// <summary>Each month's underlying futures symbol.</summary>
        private readonly Dictionary<string, string> dict_month_underlyingF = new Dictionary<string, string>();

        /// <summary>Months already shaded.</summary>
        private readonly HashSet<string> shadedMonths = new HashSet<string>();

        private readonly object uiThreadLockObject = new object();

        public OptionsSymbolInfoPickerViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {
            BindingOperations.EnableCollectionSynchronization(CallItemsSource, uiThreadLockObject);
            BindingOperations.EnableCollectionSynchronization(PutItemsSource, uiThreadLockObject);
            BindingOperations.EnableCollectionSynchronization(StrikeItemsSource, uiThreadLockObject);
        }

        protected override void InitializeItemsSource()
        {
            // Must run before the dictionary is cleared, since the dictionary is the only record
            // of which underlyings were subscribed.
            UnSubUnderlyingF();
            dict_month_underlyingF.Clear();
            // Clearing the record lets the new chain be shaded again from the next quote of its
            // underlyings.
            shadedMonths.Clear();
            lock (uiThreadLockObject)
            {
                CallItemsSource.Clear();
                PutItemsSource.Clear();
                StrikeItemsSource.Clear();
            }
            // IsReady drops first; with no class the chain stays empty and IsReady stays false.
            IsReady = false;
            if (ClassInfo == null)
                return;

            IsLoading = true;
            List<OptionSymbolInfo> options = ClassInfo.SymbolInfoDictionary.Values.OfType<OptionSymbolInfo>().Where(o => !string.IsNullOrEmpty(o.Strike)).ToList();
            // Each distinct strike gives one StrikeItem, ordered by Strike; ShadeATM relies on
            // this ascending order when it walks a row.
            List<StrikeItem> strikes = options.Select(o => o.Strike).Distinct().Select(s => new StrikeItem(s) { DisplayStrike = s }).OrderBy(s => s.Strike).ToList();
            lock (uiThreadLockObject)
                StrikeItemsSource.AddRange(strikes);
            // Keys join month, strike and side so each lookup below finds one cell's contract; a
            // missing one gives FirstOrDefault null and the cell stays empty.
            ILookup<string, OptionSymbolInfo> byCell = options.ToLookup(o => o.Month + "|" + o.Strike + "|" + o.CallPutType);
            foreach (string month in options.Select(o => o.Month).Distinct().OrderBy(m => m))
            {
                var callRow = new Month2DArrayViewItemModel { Month = month };
                var putRow = new Month2DArrayViewItemModel { Month = month };
                // Every row gets one cell per strike, so cell index i is the same strike in each
                // call and put row and in StrikeItemsSource.
                foreach (StrikeItem strike in strikes)
                {
                    callRow.ItemsSource.Add(new SymbolInfo2DArrayViewItemModel(byCell[month + "|" + strike.StrikeString + "|" + CallPutTypeEnum.Call].FirstOrDefault()) { Strike = strike.Strike });
                    putRow.ItemsSource.Add(new SymbolInfo2DArrayViewItemModel(byCell[month + "|" + strike.StrikeString + "|" + CallPutTypeEnum.Put].FirstOrDefault()) { Strike = strike.Strike });
                }
                lock (uiThreadLockObject)
                {
                    // Call and put rows are added in pairs, so index m in both lists is the same
                    // month, which QuoteService_OnQuoteData relies on.
                    CallItemsSource.Add(callRow);
                    PutItemsSource.Add(putRow);
                }

                // The underlying comes from the month's first contract; a month with none found is
                // neither subscribed nor shaded.
                string underlyingF = Util.GetUnderlying_F(options.First(o => o.Month == month).Symbol);
                if (!string.IsNullOrEmpty(underlyingF))
                {
                    dict_month_underlyingF[month] = underlyingF;
                    SymbolPickerModule.QuoteService.SubSymbol(underlyingF);
                }
            }
            // Runs once all cells exist, so default picks apply to this chain.
            ApplyDefaultSelect();
            IsLoading = false;
            IsReady = true;
        }

        private IEnumerable<SymbolInfo2DArrayViewItemModel> Cells()
        {
            // Empty cells are skipped, so listings and picks never hold null.
            return CallItemsSource.Concat(PutItemsSource).SelectMany(row => row.ItemsSource).Where(cell => cell.SymbolInfoBase != null);
        }

        protected override void ApplyDefaultSelect()
        {
            foreach (SymbolInfo2DArrayViewItemModel cell in Cells())
            {
                if (DefaultSelectSymbolList.Contains(cell.SymbolInfoBase.Symbol))
                    cell.IsChecked = true;
            }
        }

        public override object GetAllSymbol()
        {
            return Cells().Select(cell => (SymbolInfoBase)cell.SymbolInfoBase).ToList();
        }

        /// <summary>The checked contracts, or null when none is.</summary>
        public override object GetSelected()
        {
            List<SymbolInfoBase> selected = Cells().Where(cell => cell.IsChecked).Select(cell => (SymbolInfoBase)cell.SymbolInfoBase).ToList();
            return selected.Count > 0 ? selected : null;
        }

        protected override void OnSymbolInfoUpdate()
        {
            // Rebuilds the whole chain for the current class, including subscriptions and shading.
            InitializeItemsSource();
        }

        public void SetService()
        {
            SymbolPickerModule.QuoteService.OnQuoteData += QuoteService_OnQuoteData;
        }

        public void UnSetService()
        {
            SymbolPickerModule.QuoteService.OnQuoteData -= QuoteService_OnQuoteData;
        }

        /// <summary>Unsubscribes each month's underlying once, though months may share one.</summary>
        public void UnSubUnderlyingF()
        {
            foreach (string underlyingF in dict_month_underlyingF.Values.Distinct())
                SymbolPickerModule.QuoteService.UnSubSymbol(underlyingF);
        }

        /// <summary>
        /// Shades the months whose underlying the quote is for, once each, and scrolls the first
        /// month's shaded strike into view.
        /// </summary>
        private void QuoteService_OnQuoteData(string symbol, QuoteData quote)
        {
            try
            {
                // Quotes for other symbols, unparsable prices and prices at or below zero are
                // dropped before any row is touched.
                if (!dict_month_underlyingF.ContainsValue(symbol) || !decimal.TryParse(quote.TradingPriceString, out decimal price) || price <= 0)
                    return;
                for (int m = 0; m < CallItemsSource.Count; m++)
                {
                    string month = CallItemsSource[m].Month;
                    // shadedMonths.Add returns false for a month already shaded, so later quotes
                    // leave the first shading as it is.
                    if (dict_month_underlyingF.TryGetValue(month, out string underlyingF) && underlyingF == symbol && shadedMonths.Add(month))
                    {
                        ShadeATM(CallItemsSource[m], price);
                        int index = ShadeATM(PutItemsSource[m], price);
                        // Only the first month scrolls; index 0 needs no scroll and -1 means the
                        // price is off the strikes.
                        if (m == 0 && index > 0)
                            view.ScrollContent(index);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged here instead of propagating into the quote service's event
                // call.
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// Shades the strike at the price light, or, with the price between two strikes, the lower
        /// light and the upper dark. Returns the light cell's index, or -1 when the price is off the
        /// strikes.
        /// </summary>
        public static int ShadeATM(Month2DArrayViewItemModel row, decimal price)
        {
            // Example with strikes 100, 105, 110: price 105 shades index 1 light and returns 1;
            // price 107 shades 105 light and 110 dark and returns 1; price 95 or 120 returns -1.
            for (int i = 0; i < row.ItemsSource.Count; i++)
            {
                if (row.ItemsSource[i].Strike == price)
                {
                    row.ItemsSource[i].ATMType = (int)ATMTypes.Ligtht;
                    return i;
                }
                if (i + 1 < row.ItemsSource.Count && row.ItemsSource[i].Strike < price && price < row.ItemsSource[i + 1].Strike)
                {
                    row.ItemsSource[i].ATMType = (int)ATMTypes.Ligtht;
                    row.ItemsSource[i + 1].ATMType = (int)ATMTypes.Dark;
                    return i;
                }
            }
            return -1;
        }
    }
}
