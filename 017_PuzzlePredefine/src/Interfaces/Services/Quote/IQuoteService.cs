using Puzzle.Predefine.Domains;

namespace Puzzle.Predefine.Interfaces.Services.Quote
{
    /// <summary>Quotes of the trading core.</summary>
    public interface IQuoteService
    {
    }

    /// <summary>Hands out the program's one quote service.</summary>
    public interface IQuoteServiceFactory
    {
        IQuoteService FetchQuoteService();
    }

    /// <summary>The instrument catalogue: exchanges, classes and symbols.</summary>
    public interface ISymbolInfoService
    {
        string GetADJ(string symbol);
    }
}
