/*
 * Hedge-pool request command that names one account by exchange, broker and account ID and builds
 * lookup keys from them. The three IDs default to empty strings, so key formatting never receives
 * null for them, while Symbols and TxID start as null until a caller sets them. The type is always
 * HedgePoolRequest.
 */
using Newtonsoft.Json;
using Puzzle.Predefine.Constants;
using System.Collections.Generic;

namespace TCoreOrderService.Command
{
    public class HedgePoolRequestCommand : HedgePoolCommand
    {
        public HedgePoolCommandType CommandType
        {
            get { return HedgePoolCommandType.HedgePoolRequest; }
        }

        public string AccountID { get; set; } = string.Empty;
        public string BrokerID { get; set; } = string.Empty;
        public string Exchange { get; set; } = string.Empty;

        public HashSet<string> Symbols { get; set; }
        public string TxID { get; set; }

        /// <summary>
        /// Fills the shared channel-key format with Exchange, an empty string in the second slot,
        /// then BrokerID and AccountID, so the format's argument order must match.
        /// </summary>
        public string ToChannelKey()
        {
            return string.Format(PuzzleConstant.ChannelKeyFormat, Exchange, "", BrokerID, AccountID);
        }

        /// <summary>
        /// Uses the account-key format with three arguments in the order Exchange, BrokerID,
        /// AccountID.
        /// </summary>
        public string ToAccountKey()
        {
            return string.Format(PuzzleConstant.AccountKeyFormat, Exchange, BrokerID, AccountID);
        }

        /// <summary>
        /// Returns true for null, empty, or a key equal to PuzzleConstant.EmptyAccountKey, and
        /// false otherwise.
        /// </summary>
        public static bool IsEmptyAccountAccountKey(string accountKey)
        {
            if (string.IsNullOrEmpty(accountKey))
            {
                return true;
            }
            if (accountKey.Equals(PuzzleConstant.EmptyAccountKey))
            {
                return true;
            }
            return false;
        }
    }
}
