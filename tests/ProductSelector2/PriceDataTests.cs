/*
 * Checks option-chain price rows: turning a strike key that may end in a suffix into a number for
 * sorting, and setting month-column flags by month number.
 */
using System;
using System.Linq;
using ProductSelector2;
using Xunit;

namespace Tests.ProductSelector2
{
    /// <summary>018's option-chain rows: strike keys with the price-adjust suffix and the month columns they offer.</summary>
    public class PriceDataTests
    {
        [Fact]
        public void StrikeKeysWithTheAdjustSuffixSortByTheirNumber()
        {
            // The second argument is the suffix removed before parsing. "9750.5" with an empty
            // suffix parses as is, while "9500B" with suffix "A" keeps a letter and throws.
            var rows = new[] { new PriceData("10000A", "A"), new PriceData("9500A", "A"), new PriceData("9750.5", "") };
            Assert.Equal(new[] { "9500A", "9750.5", "10000A" }, rows.OrderBy(x => x.PriceDecimal).Select(x => x.Price));
            Assert.Throws<FormatException>(() => new PriceData("9500B", "A"));
        }

        [Fact]
        public void MonthOneToElevenEnablesItsColumnAndOthersAreIgnored()
        {
            var row = new PriceData("9500", "");
            row.SetPriceCheckBox(1);
            row.SetPriceCheckBox(11);
            // 12 and 0 fall outside 1 to 11 and change nothing. Passing false as the second
            // argument clears a flag.
            row.SetPriceCheckBox(12);
            row.SetPriceCheckBox(0);
            Assert.True(row.EnableNowMonth);
            Assert.True(row.EnableNext10Month);
            Assert.False(row.EnableNextMonth);
            row.SetPriceCheckBox(1, false);
            Assert.False(row.EnableNowMonth);
        }
    }
}
