/*
 * Checks three helpers used by the order boxes and the funds row. Common.getColorType picks a
 * price colour from a value, a reference and the up and down limits, and Common.GetInterval picks
 * a spin step from a symbol's tick table. MarginData derives equity and available funds from its
 * formatted money strings.
 */
using System.Collections.Generic;
using BraroVan;
using TCoreAPI;
using Xunit;

namespace Tests.BraroVan
{
    /// <summary>051: the order boxes' price colours and spin steps, and the funds row's equity and available funds.</summary>
    public class BraroVanTests
    {
        [Fact]
        public void PriceColourFollowsReferenceAndLimitsOnlyWhenBothLimitsAreKnown()
        {
            // With type 1 and limits 110/90 around reference 100: a value above the reference
            // gives 1, below gives 2 and equal gives 0. Hitting the up limit gives 3 and hitting
            // the down limit gives 4.
            Assert.Equal(1, Common.getColorType(1, 105, 100, 110, 90));
            Assert.Equal(2, Common.getColorType(1, 95, 100, 110, 90));
            Assert.Equal(0, Common.getColorType(1, 100, 100, 110, 90));
            Assert.Equal(3, Common.getColorType(1, 110, 100, 110, 90));
            Assert.Equal(4, Common.getColorType(1, 90, 100, 110, 90));
            // Type 0, or a limit not known, colours by the reference alone.
            Assert.Equal(1, Common.getColorType(0, 110, 100, 110, 90));
            // long.MinValue stands for an unknown limit, so 110 is coloured only as "above 100".
            Assert.Equal(1, Common.getColorType(1, 110, 100, long.MinValue, 90));
            // No value, no reference or a zero price get no colour.
            Assert.Equal(0, Common.getColorType(1, long.MinValue, 100, 110, 90));
            Assert.Equal(0, Common.getColorType(1, 105, long.MinValue, 110, 90));
            Assert.Equal(0, Common.getColorType(1, 0, 100, 110, 90));
        }

        [Fact]
        public void SpinStepTakesTheTickOfThePriceTierAndTheFinerTickGoingDown()
        {
            // The expected steps show the tiers: 20 steps by 0.5 and 60 steps by 1. At the
            // boundary 10, going up takes the 0.5 of the tier above, while going down takes the
            // finer 0.1.
            Common.dict_SymbolToTicksizeList["TC.O.X.Y.202703.C.100"] = Util.ParseTickSize("10:0.1;50:0.5;1");
            // Prices reach GetInterval as longs scaled by Util.PriceScale, so 20 is passed as 20 ×
            // PriceScale.
            long P(decimal d) => (long)(d * Util.PriceScale);
            Assert.Equal(0.5m, Common.GetInterval("TC.O.X.Y.202703.C.100", P(20), 1, 0));
            Assert.Equal(0.1m, Common.GetInterval("TC.O.X.Y.202703.C.100", P(10), -1, 0));
            Assert.Equal(0.5m, Common.GetInterval("TC.O.X.Y.202703.C.100", P(10), 1, 0));
            Assert.Equal(1m, Common.GetInterval("TC.O.X.Y.202703.C.100", P(60), 1, 0));
            // Without a tick table the interval stays.
            Assert.Equal(0.25m, Common.GetInterval("TC.F.NONE", P(60), 1, 0.25m));
        }

        [Fact]
        public void FundsRowWorksOutEquityAndAvailableFunds()
        {
            // The amounts are formatted with "N" in the current culture, so the expected strings
            // match whatever culture the tests run in.
            var m = new MarginData("", "", "1000001", "SIM", "", "", "", "", "", "", (100000m).ToString("N"), (2000m).ToString("N"), "", "",
                (50m).ToString("N"), (40000m).ToString("N"), (5000m).ToString("N"), "", "", "", "", "", "");
            m.FutOpenTradeEquity = (500m).ToString("N");
            m.OptionPremium = "-";
            // The expected figures fit 100000 + 2000 + 500 − 50 = 102450. An option premium of "-"
            // adds nothing.
            Assert.Equal((102450m).ToString("N"), m.Dynamic);
            m.CalExcessEquity();
            // The expected figure fits 102450 − 40000 − 5000 = 57450.
            Assert.Equal((57450m).ToString("N"), m.ExcessEquity);
        }
    }
}
