/*
 * Writes a reply file of '&'-joined key=value lines, reads it with FundRecords.Read, and maps each
 * record to a FundQueryData row. The file must be deleted once it has been read.
 */
using System;
using System.IO;
using System.Linq;
using TWFundQuery;
using Xunit;

namespace Tests.TWFundQuery
{
    /// <summary>042's fund query reply: its result file read into grid rows, then removed.</summary>
    public class FundQueryTests
    {
        [Fact]
        public void ReplyFileBecomesFundRowsAndIsRemoved()
        {
            // A unique name keeps separate runs from sharing a file.
            string file = Path.Combine(Path.GetTempPath(), "fq_" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(file, new[]
            {
                "ACCOUNT=1234567&CDTYPE=O&CURRENCY=USD&ORGINAMT=2500000000&APPLYDATE=20270315&APPLYTIME=093005&STATUS=1&SEQNO= 0012&WEBCODE=W1&REMARK=a=b",
                "",
                "CDTYPE=I&CURRENCY=TWD",
            });

            FundQueryData[] rows = FundRecords.Read(file).Select(r => new FundQueryData(r)).ToArray();

            Assert.False(File.Exists(file));
            // The blank line gives no row, so three lines make two rows.
            Assert.Equal(2, rows.Length);
            // The leading space in SEQNO is trimmed, and REMARK keeps everything after the first
            // '=', so "a=b" comes back intact.
            Assert.Equal(new[] { "1234567", "O", "USD", "2500000000", "20270315", "093005", "1", "0012", "W1", "a=b" },
                new[] { rows[0].Account, rows[0].CDTYPE, rows[0].CURRENCY, rows[0].ORGINAMT, rows[0].ApplyDate, rows[0].ApplyTime, rows[0].STATUS, rows[0].SEQNO, rows[0].WEBCODE, rows[0].REMARK });
            // A key that is missing from a line comes back as an empty string, not null.
            Assert.Equal("", rows[1].Account);
            // Reading a file that has already been removed gives no records.
            Assert.Empty(FundRecords.Read(file));
        }
    }
}
