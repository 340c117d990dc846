using RenteTo;
using Xunit;

namespace Tests.RenteTo
{
    /// <summary>046/050 option T-quote: the pricing maths (PLCommon) and the price colour codes (Common).</summary>
    public class RenteToTests
    {
        [Fact]
        public void D1AndZOfTheBlackScholesModel()
        {
            // ln(S/X) = 0, (b + sigma^2/2) T = 0.07, sigma sqrt(T) = 0.2.
            Assert.Equal(0.35, PLCommon.D1(100, 100, 1, 0.05, 0.05, 0.2), 10);
            Assert.Equal(0.15, PLCommon.zt(100, 0, 1, 0.05, 0.2, 100), 10);
            // Half the time left: the same drift over sqrt(0.5).
            Assert.Equal(0.035 / (0.2 * System.Math.Sqrt(0.5)), PLCommon.D1(100, 100, 0.5, 0.05, 0.05, 0.2), 10);
        }

        [Fact]
        public void PayoffAtExpiryAndLognormalPrice()
        {
            Assert.Equal(20m, PLCommon.GBSOptionDue("c", 120m, 100m));
            Assert.Equal(0m, PLCommon.GBSOptionDue("p", 120m, 100m));
            Assert.Equal(15m, PLCommon.GBSOptionDue("p", 85m, 100m));
            Assert.Equal(0m, PLCommon.GBSOptionDue("C", 120m, 100m));
            Assert.Equal(124.6077, PLCommon.S(1, 0, 1, 0, 0.2, 100), 4);
            Assert.Equal(0.398942, PLCommon.NDF(0), 6);
        }

        [Fact]
        public void PriceColourByReferenceAndLimits()
        {
            Assert.Equal(1, Common.getColorType(1, 105m, 100m, 110m, 90m));
            Assert.Equal(2, Common.getColorType(1, 95m, 100m, 110m, 90m));
            Assert.Equal(3, Common.getColorType(1, 110m, 100m, 110m, 90m));
            Assert.Equal(4, Common.getColorType(1, 90m, 100m, 110m, 90m));
            Assert.Equal(0, Common.getColorType(1, 100m, 100m, 110m, 90m));
            // Unknown limits colour by the reference only; no value gets no colour.
            Assert.Equal(1, Common.getColorType(1, 120L, 100L, 0L, 90L));
            Assert.Equal(0, Common.getColorType(1, long.MinValue, 100L, 110L, 90L));
            Assert.Equal(0, Common.getColorType(1, 0m, 100m, 110m, 90m));
        }
    }
}
