using WPF.MDI;
using Xunit;

namespace Tests.WPFMDI
{
    /// <summary>063: edges count as touching (sticky, snapped, grouped) within the tolerance.</summary>
    public class SnapTests
    {
        [Fact]
        public void EdgesTouchWithinTheToleranceOnly()
        {
            Assert.True(100.0.AlmostEqual(100.4));
            Assert.True(100.0.AlmostEqual(99.6));
            Assert.False(100.0.AlmostEqual(100.5));
            Assert.True(100.0.AlmostEqual(101.9, 2));
        }
    }
}
