using TCoreAPI;
using TCoreAPI.Define;
using Xunit;

namespace Tests.TWFlashOrderStop
{
    /// <summary>041/040: the ladder files own orders under their display price, which must be the text of the ladder row at that price.</summary>
    public class FlashOrderTests
    {
        const string Call = "TC.O.TWF.TXO.202703.C.23000";   // ticks 0.1 under 10, 0.5 under 50, 1 under 500

        [Fact]
        public void ReportPriceKeysAreTheRowTextOfTheirTickTier()
        {
            foreach (var row in new[] { ("5.3", 5.3m, 1), ("12.5", 12.5m, 1), ("320", 320m, 0) })
            {
                long price = Util.ConvertToTrade(Call, row.Item2);
                // The row: its tick's decimals (TakeTickSize); the reports: 041's DISPLAY, 040's 0 on the symbol.
                Assert.Equal(row.Item1, Util.ConvertToDisplay2(Call, price, true, row.Item3));
                Assert.Equal(row.Item1, Util.ConvertToDisplay2(Call, price, true, (int)PRICE_TYPE.DISPLAY));
                Assert.Equal(row.Item1, Call.ConvertToDisplay2(price, true, 0));
            }
        }
    }
}
