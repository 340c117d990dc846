/*
 * Builds a deal row from an RPTExecutionReport and an optional RptFilledOrder, then checks the
 * date and time columns. The report's integer date and time are read as UTC and shown in local
 * time, and a fill's time and matched quantity replace the report's own.
 */
using System;
using TCTradeWrapperAPILib;
using TWDealReport;
using Xunit;

namespace Tests.TWDealReport
{
    /// <summary>038's deal rows: report and fill times shown in local time.</summary>
    public class DealReportTests
    {
        private static ReportData Row(int date, int time, RptFilledOrder fill = null)
        {
            var report = new RPTExecutionReport { ReportID = "R1", Symbol = "TC.F.TWF.TXF.202703", TransactDate = date, TransactTime = time, Side = 1, CumQty = 2 };
            // ReportData takes the report by ref, so it has to be a local variable.
            return new ReportData(ref report, fill);
        }

        [Fact]
        public void RowShowsTheUtcReportTimeInLocalTimeAndTheFillTimeForAFill()
        {
            // The expected strings also go through ToLocalTime, so the test holds in any time
            // zone.
            DateTime local = new DateTime(2027, 3, 15, 9, 30, 5, DateTimeKind.Utc).ToLocalTime();
            ReportData row = Row(20270315, 93005);
            Assert.Equal(local.ToString("yyyy/MM/dd"), row.Date);
            Assert.Equal(local.ToString("HH:mm:ss"), row.Time);

            // The fill carries only a time, 101500, which is 10:15:00 on the report's date; its
            // MatchedQty of 1 replaces the report's CumQty of 2.
            ReportData fillRow = Row(20270315, 93005, new RptFilledOrder { ReportID = "F1", Symbol = "TC.F.TWF.TXF.202703", TransactTime = 101500, MatchedQty = 1 });
            Assert.Equal(new DateTime(2027, 3, 15, 10, 15, 0, DateTimeKind.Utc).ToLocalTime().ToString("HH:mm:ss"), fillRow.Time);
            Assert.Equal(1, fillRow.CumQty);

            // Without a date only the time is shown.
            Assert.Equal("-", Row(0, 93005).Date);
        }
    }
}
