using Order;
using Xunit;

namespace Tests.Order
{
    /// <summary>016's price colour codes and the input filters of its quantity and price boxes.</summary>
    public class OrderTests
    {
        [Fact]
        public void PriceColourFollowsReferenceAndLimitsOnlyWhenBothLimitsAreKnown()
        {
            Assert.Equal((int)PriceDataType.UpPrice, Common.getColorType(1, 105, 100, 110, 90));
            Assert.Equal((int)PriceDataType.DownPrice, Common.getColorType(1, 95, 100, 110, 90));
            Assert.Equal((int)PriceDataType.UpperLimitPrice, Common.getColorType(1, 110, 100, 110, 90));
            Assert.Equal((int)PriceDataType.LowerLimitPrice, Common.getColorType(1, 90, 100, 110, 90));
            // Plain type, or a limit not known, colours by the reference alone.
            Assert.Equal((int)PriceDataType.UpPrice, Common.getColorType(0, 110, 100, 110, 90));
            Assert.Equal((int)PriceDataType.UpPrice, Common.getColorType(1, 110, 100, 110, long.MinValue));
            Assert.Equal((int)PriceDataType.UpPrice, Common.getColorType(1, 110, 100, 0, 90));
            // No value, a zero price, the reference itself or type 2 stay neutral.
            Assert.Equal(0, Common.getColorType(1, long.MinValue, 100, 110, 90));
            Assert.Equal(0, Common.getColorType(1, 0, 100, 110, 90));
            Assert.Equal(0, Common.getColorType(1, 100, 100, 110, 90));
            Assert.Equal(0, Common.getColorType(2, 105, 100, 110, 90));
        }

        [Fact]
        public void InputFiltersLetThroughOnlyTheirCharacters()
        {
            Assert.True(Common.IsTextAllowed_Num("-12.5"));
            Assert.False(Common.IsTextAllowed_Num("1e3"));
            Assert.True(Common.IsTextAllowed_PosNum("12.5"));
            Assert.False(Common.IsTextAllowed_PosNum("-1"));
            Assert.True(Common.IsTextAllowed_PosInt("120"));
            Assert.False(Common.IsTextAllowed_PosInt("1.5"));
        }
    }
}
