/*
 * Checks OPTSymbolCompare, which orders option symbols by month, then by strike as a number, with
 * a put before a call at the same strike and null before any symbol.
 */
using System.Collections.Generic;
using Xunit;

namespace Tests.TWBatchOrderBox
{
    /// <summary>The option box's strike list order (032's OPTSymbolCompare, built in 033).</summary>
    public class StrikeOrderTests
    {
        [Fact]
        public void StrikesOfAMonthSortUpwardPutsBeforeCalls()
        {
            // Compared as plain text, "C.9000" would sort after "C.23100", because '9' is greater
            // than '2'; the expected order needs a numeric strike comparison.
            var list = new List<string> { "TC.O.TWF.TXO.202703.C.23100", "TC.O.TWF.TXO.202703.C.9000", "TC.O.TWF.TXO.202703.C.23000" };
            list.Sort(new global::TWAlertOrder.OPTSymbolCompare());
            Assert.Equal(new[] { "TC.O.TWF.TXO.202703.C.9000", "TC.O.TWF.TXO.202703.C.23000", "TC.O.TWF.TXO.202703.C.23100" }, list);

            var cmp = new global::TWAlertOrder.OPTSymbolCompare();
            Assert.True(cmp.Compare("TC.O.TWF.TXO.202703.P.23000", "TC.O.TWF.TXO.202703.C.23000") < 0);
            // A null symbol sorts before any real one.
            Assert.True(cmp.Compare(null, "TC.O.TWF.TXO.202703.C.23000") < 0);
        }

        [Fact]
        public void SymbolsOfTwoMonthsOrderOneWayAndKeepEachMonthTogether()
        {
            var cmp = new global::TWAlertOrder.OPTSymbolCompare();
            // Comparing both ways checks that the month decides the result before the strike,
            // whichever side comes first.
            Assert.True(cmp.Compare("TC.O.TWF.TXO.202703.C.23000", "TC.O.TWF.TXO.202704.C.22000") < 0);
            Assert.True(cmp.Compare("TC.O.TWF.TXO.202704.C.22000", "TC.O.TWF.TXO.202703.C.23000") > 0);

            // If strike came first, 21000 from 202704 would sort before 22000 from 202703; the
            // expected order keeps each month together instead.
            var list = new List<string> { "TC.O.TWF.TXO.202704.C.22000", "TC.O.TWF.TXO.202703.C.23000", "TC.O.TWF.TXO.202704.C.21000", "TC.O.TWF.TXO.202703.C.22000" };
            list.Sort(cmp);
            Assert.Equal(new[] { "TC.O.TWF.TXO.202703.C.22000", "TC.O.TWF.TXO.202703.C.23000", "TC.O.TWF.TXO.202704.C.21000", "TC.O.TWF.TXO.202704.C.22000" }, list);
        }
    }
}
