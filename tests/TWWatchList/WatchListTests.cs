/*
 * Checks the order in which a watch-list column sorts its display texts.
 */
using System.Linq;
using global::TWWatchList;
using Xunit;

namespace Tests.TWWatchList
{
    /// <summary>The order a watch-list column sorts its display texts in (DataGrid_Sorting).</summary>
    public class WatchListTests
    {
        [Fact]
        public void NumbersSortByValueBeforeTextWithChangeMarksAsSigns()
        {
            // Numbers with commas, percent signs or change marks sort by value, ▼3 as -3 first;
            // blank, dash and other text follow.
            string[] shown = { "-", "▲25", "1,250", "▼3", "2.50%", "", "99.5", "abc" };
            var sorted = shown.OrderBy(x => x, new SemiNumericComparer()).ToArray();
            Assert.Equal(new[] { "▼3", "2.50%", "▲25", "99.5", "1,250", "", "-", "abc" }, sorted);
        }
    }
}
