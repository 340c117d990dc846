using WidgetsContainer;
using Xunit;

namespace Tests.WidgetsContainer
{
    /// <summary>062: the hash the container keys its saved settings by.</summary>
    public class CommonTests
    {
        [Fact]
        public void Md5HashIsLowercaseHexOfTheAsciiBytes()
        {
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Common.CreateMD5Hash("abc"));
            Assert.Equal("d41d8cd98f00b204e9800998ecf8427e", Common.CreateMD5Hash(""));
        }
    }
}
