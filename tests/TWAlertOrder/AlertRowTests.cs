/*
 * Checks how an alert row built from a report splits its UserKey2 into an order summary, a
 * contingent symbol and a touch condition, and how SetBtnEnable sets the row's button states from
 * its filled and remaining quantities. The shared Row helper varies only the fields these tests
 * care about.
 */
using global::TWAlertOrder;
using Xunit;

namespace Tests.TWAlertOrder
{
    /// <summary>Rows of the alert lists as the widget builds them from a touch order's report.</summary>
    public class AlertRowTests
    {
        /// <summary>
        /// Only UserKey2, cumQty and leavesQty change between rows; every other constructor
        /// argument is fixed, including the "2" that serves as the report's own touch condition.
        /// </summary>
        private static AlertReportData Row(string userKey2, int cumQty, int leavesQty) =>
            new AlertReportData("2027/03/01", "09:00:00", "SIM", "1000001", "R00000001", 1, 4, 2, cumQty, "23000", "23010", "", "", 8, 1, "O1", "",
                0, leavesQty, "TC.F.TWF.TXF.202703", "2", 2, 0, userKey2, "TC.F.TWF.TXF.202703", 0, 1, 2, "", "");

        [Fact]
        public void OrderSummaryAndConditionComeBackFromUserKey2AsTheSavedOrderResendsThem()
        {
            // The key holds a fixed prefix, then the order summary, the symbol and the condition,
            // the last three separated by '@'.
            string userKey2 = "TWAlertOrder PlaceOrder 買 TXF 自動ROD 價格23010(2口) 下到帳號 1000001@TC.F.TWF.TXF.202703@成交價 大於等於 23000";
            var row = Row(userKey2, 0, 2);
            Assert.Equal("買 TXF 自動ROD 價格23010(2口) 下到帳號 1000001", row.OrderData);
            Assert.Equal("成交價 大於等於 23000", row.TouchConditionData);
            // CheckBox_Click sends a saved order again with this UserKey2.
            Assert.Equal(userKey2, "TWAlertOrder PlaceOrder " + row.OrderData + "@" + row.ContingentSymbol + "@" + row.TouchConditionData);
            // Another strategy's report carries no summary; the condition falls back to the report's own.
            Assert.Equal("", Row("Other", 0, 2).OrderData);
            // A key without the prefix gives an empty summary and the condition "2" passed among
            // Row's fixed arguments.
            Assert.Equal("2", Row("Other", 0, 2).TouchConditionData);
        }

        [Fact]
        public void OnlyAnUntouchedWorkingOrderCanBeModifiedTurnedOffOrCancelledAsAWhole()
        {
            var waiting = Row("", 0, 2);
            waiting.SetBtnEnable();
            Assert.True(waiting.AlertActiveBtnEnable && waiting.AlertActiveBtnChecked);
            Assert.Equal(0, waiting.Triggered);

            // With cumQty 2 and leavesQty 0 the row counts as triggered, and every button state is
            // off.
            var filled = Row("", 2, 0);
            filled.SetBtnEnable();
            Assert.Equal(1, filled.Triggered);
            Assert.False(filled.AlertActiveBtnEnable || filled.AlertActiveCkbEnable || filled.AlertActiveBtnChecked);

            // With nothing filled and nothing left the row is not triggered and cannot be turned
            // on, yet its cancel button stays visible.
            var cancelled = Row("", 0, 0);
            cancelled.SetBtnEnable();
            Assert.Equal(0, cancelled.Triggered);
            Assert.False(cancelled.AlertActiveBtnEnable);
            Assert.True(cancelled.CancelBtnVisible);
        }
    }
}
