/*
 * Matches IExerciseTmplate member for member, with IMarginTemplate as the type that update takes
 * and clone returns.
 */
namespace Puzzle.Predefine.Interfaces.Services.Order
{
    public interface IMarginTemplate
    {
        void update(IMarginTemplate position);

        IMarginTemplate clone();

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
        string ToMarginKey();

        /// <summary>
        /// Key, BrokerID and AccountID are settable strings; BrokerID and AccountID are the parts
        /// that ToAccountKey names.
        /// </summary>
        string Key { get; set; }

        string BrokerID { get; set; }

        string AccountID { get; set; }
    }
}
