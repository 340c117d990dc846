/*
 * A contract for a record that copies itself through update and clone and builds pipe-separated
 * keys from its fields.
 */
namespace Puzzle.Predefine.Interfaces.Services.Order
{
    public interface IExerciseTmplate
    {
        /// <summary>
        /// update takes another instance of this interface, and clone returns a value typed as the
        /// interface.
        /// </summary>
        void update(IExerciseTmplate position);

        IExerciseTmplate clone();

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

        string Key { get; set; }

        string BrokerID { get; set; }

        string AccountID { get; set; }
    }
}
