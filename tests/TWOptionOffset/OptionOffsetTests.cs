/*
 * Checks how a comma-separated reply record fills a netting row, and how SmartSorter orders rows
 * by a named property, comparing numbers as numbers.
 */
using System.ComponentModel;
using TWOptionOffset.ViewModels;
using TWOptionOffset.Views;
using Xunit;

namespace Tests.TWOptionOffset
{
    /// <summary>048's netting rows: a reply record fills a row, and the grid's numeric-aware sort.</summary>
    public class OptionOffsetTests
    {
        [Fact]
        public void ReplyRecordFillsTheRowFromTheOptionSymbol()
        {
            var row = new GridDataViewModel();
            // The fields are the two account parts, the symbol and the quantity. The account is
            // shown as the first two joined by '-', and the symbol's dot-separated parts give the
            // month, call or put, and the strike.
            row.Update("F020000,1234567,TC.O.TWF.TXO.202703.C.23000,5");
            Assert.Equal("F020000-1234567", row.Account);
            Assert.Equal("TXO 2027/03 Call 23000", row.ShowSymbol);
            Assert.Equal(new[] { "202703", "C", "23000", "5" }, new[] { row.ShowMonth, row.ShowCallPut, row.ShowPrice, row.ShowQty });

            // A symbol with too few parts is logged; the row keeps what was read before it.
            var shortRow = new GridDataViewModel();
            // "TXF" has no dot parts, so the quantity is still read but the month stays unset.
            shortRow.Update("F020000,1234567,TXF,2");
            Assert.Equal("2", shortRow.Qty);
            Assert.Null(shortRow.ShowMonth);
        }

        [Fact]
        public void SorterComparesNumbersAsNumbersAndPutsNullFirst()
        {
            GridDataViewModel Row(string qty) => new GridDataViewModel { ShowQty = qty };
            var up = new SmartSorter(ListSortDirection.Ascending, "ShowQty");
            // 9 sorts before 10 as numbers, although it would come after as text.
            Assert.True(up.Compare(Row("9"), Row("10")) < 0);
            // Text that is not a number sorts before a number.
            Assert.True(up.Compare(Row("ABC"), Row("5")) < 0);
            Assert.True(up.Compare(Row("b"), Row("a")) > 0);
            // Descending order flips the sign of every comparison.
            Assert.True(new SmartSorter(ListSortDirection.Descending, "ShowQty").Compare(Row("9"), Row("10")) > 0);
            // A null value compares as exactly -1 or 1.
            Assert.Equal(-1, up.Compare(Row(null), Row("1")));
            Assert.Equal(1, up.Compare(Row("1"), Row(null)));
        }
    }
}
