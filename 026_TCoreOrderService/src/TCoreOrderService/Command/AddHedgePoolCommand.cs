/*
 * Hedge-pool command that carries a HedgePool in a public field and always reports AddHedgePool as
 * its type.
 */
using Puzzle.Predefine.Domains.Services.Order;

namespace TCoreOrderService.Command
{
    public class AddHedgePoolCommand : HedgePoolCommand
    {
        public HedgePool HedgePool;
        public HedgePoolCommandType CommandType
        {
            get { return HedgePoolCommandType.AddHedgePool; }
        }
    }
}
