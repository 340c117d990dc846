/*
 * Hedge-pool removal command that identifies an account and the symbols to remove, and always
 * reports RemoveHedgePool.
 */
using System.Collections.Generic;

namespace TCoreOrderService.Command
{
    public class RemoveHedgePoolCommand : HedgePoolCommand
    {
        public HedgePoolCommandType CommandType
        {
            get { return HedgePoolCommandType.RemoveHedgePool; }
        }

        public string AccountID { get; set; }
        public string BrokerID { get; set; }
        public string Exchange { get; set; }

        public List<string> Symbols { get; set; }

        /// <summary>
        /// Builds the key as "(Exchange)BrokerID-AccountID", for example "(X)B-A" for Exchange X,
        /// BrokerID B and AccountID A.
        /// </summary>
        public string ToAccountKey()
        {
            return string.Format("({0}){1}-{2}", Exchange, BrokerID, AccountID);
        }
    }
}
