/*
 * Sets the process-wide Prop.AppGlobalRootPath to a fresh temporary folder for each test, which is
 * why it joins the "Prop" collection. The test checks DoesPropertyExist and the error line it
 * writes to Func.LogFilePath.
 */
using System;
using System.IO;
using I4Framework;
using Newtonsoft.Json.Linq;
using TWQueryMargin;
using Xunit;

namespace Tests.TWQueryMargin
{
    /// <summary>055's lookup of a night-session field: found with a value, else false; a failed lookup is logged as an error.</summary>
    [Collection("Prop")]
    public class QueryMarginTests : IDisposable
    {
        /// <summary>
        /// The folder name ends with a separator, matching how the root path is used elsewhere.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "qm_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;

        public QueryMarginTests()
        {
            Directory.CreateDirectory(dir);
            Prop.AppGlobalRootPath = dir;
        }

        /// <summary>
        /// Deletes the folder and any log written into it.
        /// </summary>
        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void FieldIsFoundOnlyWithAValueAndAFailedLookupIsLoggedAsAnError()
        {
            // The JObject is used as dynamic, so the module looks its fields up at run time.
            dynamic row = JObject.Parse("{\"S46\":\"1,000.00\",\"S47\":\"\"}");
            string value;
            Assert.True(TWQueryMarginModule.DoesPropertyExist(row, "S46", out value));
            Assert.Equal("1,000.00", value);
            // A field that is present but empty counts as not found, just like a field that is
            // missing.
            Assert.False(TWQueryMarginModule.DoesPropertyExist(row, "S47", out value));
            Assert.False(TWQueryMarginModule.DoesPropertyExist(row, "S48", out value));

            // A null row fails, sets the out value to null and writes an [ERROR] line tagged with
            // the module's name.
            Assert.False(TWQueryMarginModule.DoesPropertyExist(null, "S46", out value));
            Assert.Null(value);
            Assert.Contains(File.ReadAllLines(Func.LogFilePath), line => line.Contains("[ERROR]") && line.Contains("[TWQueryMarginModule]"));
        }
    }
}
