/*
 * Checks that an issue row splits its timestamp into a date and a time to the second. It also
 * checks that the row builds its thread as (time, text, manager) tuples, with the question first.
 */
using System;
using APPManager;
using Xunit;

namespace Tests.APPManager
{
    /// <summary>The issue list's rows (ErrorReportData) from a helpdesk reply: date, time and the thread.</summary>
    public class IssueListTests
    {
        [Fact]
        public void AnIssueRowHoldsItsQuestionThenEachCommentWithItsTime()
        {
            var row = new ErrorReportData("7", "2020-10-01T02:35:58.912Z", "title", "question",
                "[{\"comment\":\"answer\",\"timestamp\":\"2020-10-02T08:00:01.000Z\",\"mngr\":\"1\"},{\"comment\":\"thanks\",\"timestamp\":\"2020-10-02T09:30:00.5Z\"}]");
            Assert.Equal("2020-10-01", row.Date);
            Assert.Equal("02:35:58", row.Time);
            // The question row carries no time or manager. Each comment's timestamp becomes
            // "yyyy-MM-dd HH:mm:ss" with its fraction dropped, and a comment without "mngr" gets
            // an empty manager.
            Assert.Equal(new[] { Tuple.Create("", "question", ""), Tuple.Create("2020-10-02 08:00:01", "answer", "1"), Tuple.Create("2020-10-02 09:30:00", "thanks", "") }, row.Description);
        }

        [Fact]
        public void ATimeWithoutDateSeparatorLeavesDateAndTimeEmpty()
        {
            var row = new ErrorReportData("7", "2020-10-01", "title", "question", "");
            Assert.Equal("", row.Date);
            Assert.Equal("", row.Time);
            // An empty comment text still leaves the question as the only row.
            Assert.Single(row.Description);
        }
    }
}
