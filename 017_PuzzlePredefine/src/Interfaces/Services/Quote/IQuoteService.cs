using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using System;
using System.Collections.Generic;

namespace Puzzle.Predefine.Interfaces.Services.Quote
{
    /// <summary>Quotes of the trading core.</summary>
    public interface IQuoteService
    {
        /// <summary>Raised once the service is connected and ready.</summary>
        event Action OnInitialized;

        /// <summary>A new quote: symbol and its data.</summary>
        event Action<string, QuoteData> OnQuoteData;

        /// <summary>A topic message: topic, lParam, strParam and its data.</summary>
        event Action<string, int, string, object> OnSetTopic;

        void SubSymbol(string Symbol);

        void UnSubSymbol(string Symbol);

        void TopicSub(string Topic);

        void TopicUnsub(string Topic);

        /// <summary>Publishes a topic on the core's topic bus (App_* requests, messages between windows).</summary>
        void TopicPublish(string Topic, int Param1, string Param2 = "");

        /// <summary>Keeps the quote symbols subscribed now, for the next start.</summary>
        void SaveQuoteSymbol();

        /// <summary>Resubscribes the symbols kept by SaveQuoteSymbol.</summary>
        void SubSavedQuoteSymbols();

        /// <summary>Stores a user setting on the core under a name and function code.</summary>
        void SetUserConfig(string Name, int FuncCode, string JsonDataString);

        /// <summary>The core's fixed-point price of a symbol as display text.</summary>
        string TCoreConvertToDisplay(string symbolkey, long lng);

        bool IsHoliday(string strDate, string strSymbol);

        string GetSymbolClassifications(string Classify, string Exchange, string Symbol, string Month, string CallPut);
    }

    /// <summary>Hands out the program's one quote service.</summary>
    public interface IQuoteServiceFactory
    {
        IQuoteService FetchQuoteService();
    }

    /// <summary>The instrument catalogue: exchanges, classes and symbols.</summary>
    public interface ISymbolInfoService
    {
        event Action ServiceReady;

        event Action SymbolInfoUpdate;

        bool IsSymbolInfoServiceReady { get; }

        string GetADJ(string symbol);

        SymbolInfoBase GetSymbolInfo(string symbol);

        List<ExchangeInfo> GetAllExchangeInfos();

        ClassTypeInfo GetClassTypeInfo(string exchangeCode, string classTypeInfoCode, string symbolType);

        SymbolLookupStruct SymbolLookup(int pageIndex, int getCount, string filterString);
    }
}
