/*
 * Has the same copy and key contract as the exercise and margin templates, but with ToPoolKey, and
 * with Symbol and Exchange exposed as settable properties.
 */
namespace Puzzle.Predefine.Interfaces.Services.Order
{
    public interface IHedgePoolTemplate
    {
        /// <summary>
        /// update takes another IHedgePoolTemplate, so records of the other template types do not
        /// fit.
        /// </summary>
        void update(IHedgePoolTemplate hedgePool);

        IHedgePoolTemplate clone();

        /// <summary>
        ///  brokerID|AccountID
        /// </summary>
        string ToAccountKey();

        /// <summary>
        /// brokerID|AccountID|Exchange|SecurityType|Symbol|PutOrCall|StrikePrice
        /// </summary>
        string ToChannelKey();

        /// <summary>
        /// brokerID|AccountID|Symbol
        /// </summary>
        string ToPoolKey();

        string Key { get; set; }

        string Symbol { get; set; }

        string Exchange { get; set; }

        string BrokerID { get; set; }

        string AccountID { get; set; }
    }
}
