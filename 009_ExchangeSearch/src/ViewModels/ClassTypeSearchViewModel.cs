/*
 * Lists the classification types of one exchange for selection. Setting ExchangeInfo reloads the
 * list. GetItemsSource asks the shared quote service for that exchange's classifications and maps
 * each entry onto ExchangeInfo.ClassTypeDictionary.
 */
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces.Services.Quote;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ExchangeSearch.ViewModels
{
    class ClassTypeSearchViewModel : BaseViewModel
    {
        private Puzzle.Predefine.Domains.ExchangeInfo exchangeInfo;

        public Puzzle.Predefine.Domains.ExchangeInfo ExchangeInfo
        {
            get
            {
                return exchangeInfo;
            }
            set
            {
                exchangeInfo = value;
                InitializItemsSource();
                RaisePropertyChanged();
            }
        }


        public ClassTypeSearchViewModel(ISymbolInfoService symbolInfoService) : base(symbolInfoService)
        {

        }

        protected override IList<object> GetItemsSource(ISymbolInfoService symbolInfoService)
        {
            IList<object> results = new List<object>();
            try
            {
                if (ExchangeInfo == null)
                    return results;

                // The reply is a list separated by '|'. Each entry starts with a key before its
                // first comma, and keys missing from ClassTypeDictionary are skipped.
                var items = ExchangeSearchModule.QuoteService.GetSymbolClassifications(
                    ExchangeInfo.ClissifyName,
                    ExchangeInfo.OriCode
                    , "", "", "")
                    .Split('|');

                //清除重複的分類類型

                List<string> classCodes = new List<string>();



                foreach (var item in items)
                {
                    string key = item.Split(',')[0];

                    if (ExchangeInfo.ClassTypeDictionary.TryGetValue(key, out var classTypeInfo))
                    {
                        // Virtual index-futures classes are left out of the list.
                        if (classTypeInfo.SymbolType == SymbolType.IndexFutures
                            && classTypeInfo.IsVirtual)
                            continue;

                        // Duplicates are removed by Code, keeping the first occurrence: for
                        // entries with keys A, B, A where A and B both map to Code TX, only A's
                        // info is added.
                        if (!classCodes.Contains(classTypeInfo.Code))
                        {
                            classCodes.Add(classTypeInfo.Code);
                            results.Add(classTypeInfo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged, and the items collected up to that point are still returned.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return results;
        }
    }
}
