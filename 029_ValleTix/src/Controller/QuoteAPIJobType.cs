/*
 * Subscribe and unsubscribe job kinds; the enum default, 0, names neither.
 */
namespace ValleTix.Controller {
    public enum QuoteAPIJobType
    {
        SubQuote = 3,
        UnsubQuote = 4,
    }
}
