/*
 * Checks that JsonParser reads a JSON object into a string-keyed dictionary. It also checks that
 * text which is not JSON makes it throw.
 */
using System.Collections.Generic;
using System.Text.Json;
using Xunit;

namespace Tests.DockWebCef
{
    // The chart page answers through the URL fragment, which the chart reads with JsonParser.
    public class JsonParserTests
    {
        [Fact]
        public void PageFragmentReadsAsKeysAndTexts()
        {
            var hash = new JsonParser().Parse("{\"to\":\"AP\",\"act\":\"lock\",\"s\":\"I.F.TWF.TXF.202703\",\"r\":60}") as Dictionary<string, object>;
            Assert.Equal("AP", hash["to"] as string);
            Assert.Equal("lock", hash["act"] as string);
            Assert.Equal("I.F.TWF.TXF.202703", hash["s"] as string);
            // The number 60 is compared through ToString, so the test holds whatever object type
            // the parser gives numbers.
            Assert.Equal("60", hash["r"].ToString());
        }

        [Fact]
        public void NotJsonThrows()
        {
            // ThrowsAny accepts JsonException or any type derived from it.
            Assert.ThrowsAny<JsonException>(() => new JsonParser().Parse("to=AP&act=search"));
        }
    }
}
