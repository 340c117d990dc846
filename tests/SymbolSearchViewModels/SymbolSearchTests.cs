using SymbolSearch.ViewModels;
using Xunit;

namespace Tests.SymbolSearchViewModels
{
    // The search box's view model keeps a field of its WPF view type, so building it needs WPF;
    // its paging and result moves can't run here.
    public class SymbolSearchTests
    {
        [Fact]
        public void AResultHeaderDropsTheFirstTwoDotParts()
        {
            Assert.Equal("C.D", new SymbolItemViewModel { Symbol = "A.B.C.D" }.Header);
            Assert.Equal("", new SymbolItemViewModel { Symbol = "A.B" }.Header);
            Assert.Equal("", new SymbolItemViewModel().Header);
        }
    }
}
