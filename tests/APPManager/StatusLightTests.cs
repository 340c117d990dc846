using System.Runtime.CompilerServices;
using APPManager;
using Xunit;

namespace Tests.APPManager
{
    /// <summary>
    /// The status bar's combined light (StatusLightData.StatusAll) from the trade, quote and
    /// message lights. The data is made without its constructor, which sets WPF brushes.
    /// </summary>
    public class StatusLightTests
    {
        [Theory]
        [InlineData(-2, 1, 1, 1)]
        [InlineData(-2, -1, -1, -1)]
        [InlineData(-2, -100, -100, -100)]
        [InlineData(-2, 1, -1, 0)]
        [InlineData(1, 1, 1, 1)]
        [InlineData(-1, -1, -1, -1)]
        [InlineData(-100, -100, -100, -100)]
        [InlineData(1, 1, -1, 0)]
        public void AllLightsAgreeElseOrange_TradeNotLoggedInLeavesQuoteAndMessage(int trade, int quote, int message, int all)
        {
            var lights = (StatusLightData)RuntimeHelpers.GetUninitializedObject(typeof(StatusLightData));
            lights.StatusTrade = trade;
            lights.StatusQuote = quote;
            lights.StatusMessage = message;
            Assert.Equal(all, lights.StatusAll);
        }
    }
}
