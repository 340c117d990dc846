/*
 * Declares SymbolData, a value type of two public string fields that is copied on assignment.
 */
using System.Windows;
using System.Windows.Threading;
using TWTradeController;
using TWAccountSelector;
using TCTradeWrapperAPILib;

namespace TWBatchOrderBox
{
    public struct SymbolData
    {
        public string strSymbolID;
        public string strStrikePrice;
    }
}
