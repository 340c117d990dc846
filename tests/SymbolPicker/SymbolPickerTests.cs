/*
 * Checks the symbol picker's symbol comparer and the quantity rules of a strategy leg.
 */
using System.Collections.Generic;
using Puzzle.Predefine.Domains;
using SymbolPicker.DataStruct;
using SymbolPicker.ViewModels;
using Xunit;

namespace Tests.SymbolPicker
{
    public class SymbolPickerTests
    {
        [Fact]
        public void TheStockAndFuturesListIsSortedBySymbolAndAnEmptySymbolComparesEqual()
        {
            var list = new List<SymbolInfoBase> { new SymbolInfoBase { Symbol = "TC.F.TWF.TXF.202706" }, new SymbolInfoBase { Symbol = "TC.F.TWF.MXF.202703" } };
            list.Sort(new SymbolComparer());
            Assert.Equal("TC.F.TWF.MXF.202703", list[0].Symbol);
            // An empty symbol compares equal to any symbol instead of sorting first.
            Assert.Equal(0, new SymbolComparer().Compare(new SymbolInfoBase { Symbol = "" }, list[0]));
        }

        [Fact]
        public void AStockLegStepsByAHundredAndAZeroQuantityTakesTheStep()
        {
            // For a "TC.S." stock symbol the leg starts at 100 and steps by 100, and setting zero
            // replaces it with the step. A futures leg starts at 1 and takes its product from the
            // fourth dot part.
            var stock = new StrategyItem(new SymbolInfoBase { Symbol = "TC.S.TWSE.2330" });
            Assert.Equal(100, stock.Qty);
            Assert.Equal(100, stock.QtyIncrement);
            stock.Qty = 0;
            Assert.Equal(100, stock.Qty);
            var future = new StrategyItem(new SymbolInfoBase { Symbol = "TC.F.TWF.TXF.202703" });
            Assert.Equal(1, future.Qty);
            Assert.Equal("TXF", future.Product);
            // A negative quantity is kept as is; only zero is replaced.
            future.Qty = -2;
            Assert.Equal(-2, future.Qty);
        }
    }
}
