/*
 * Holds one exercise request as plain strings. The constructor copies every field into its
 * property in one fixed order, and Index2 joins the insert date and time into a single sort key.
 * Nothing is parsed or checked, so an argument passed in the wrong position ends up in the wrong
 * column without any error.
 */
namespace Order
{
    /// <summary>
    /// One exercise request of an account as the core reports it (its exercise status records),
    /// with the insert date and time and the update and cancel times as local display text.
    /// </summary>
    public class ExerciseData
    {
        /// <summary>
        /// All twenty-eight parameters are positional strings, so two swapped arguments still
        /// compile. Keep this list in the same order as the assignments below, and update every
        /// caller whenever a field is added. A null argument is stored as null.
        /// </summary>
        public ExerciseData(string loginID, string userName, string brokerID, string brokerName, string account, string accountName,
            string symbol, string volume, string offsetFlag, string hedgeFlag, string actionType, string posiDirection,
            string reservePositionFlag, string closeFlag, string requestID, string exchangeID, string exchangeInstID,
            string tradingDay, string settlementID, string insertDate, string insertTime, string cancelTime, string execResult,
            string statusMsg, string execOrderSysID, string execStatus, string transactTime, string setPRIADJ)
        {
            // Each parameter goes to the property of the same name, following the parameter list's
            // order line by line.
            LoginID = loginID; UserName = userName; BrokerID = brokerID; BrokerName = brokerName; Account = account; AccountName = accountName;
            Symbol = symbol; Volume = volume; OffsetFlag = offsetFlag; HedgeFlag = hedgeFlag; ActionType = actionType; PosiDirection = posiDirection;
            ReservePositionFlag = reservePositionFlag; CloseFlag = closeFlag; RequestID = requestID; ExchangeID = exchangeID; ExchangeInstID = exchangeInstID;
            TradingDay = tradingDay; SettlementID = settlementID; InsertDate = insertDate; InsertTime = insertTime; CancelTime = cancelTime; ExecResult = execResult;
            StatusMsg = statusMsg; ExecOrderSysID = execOrderSysID; ExecStatus = execStatus; TransactTime = transactTime; SetPRIADJ = setPRIADJ;
        }

        /// <summary>
        /// Every property has a public setter, so a row can be changed after it is built. The class
        /// raises no change notification, so a WPF binding will not show such a change until the
        /// row is replaced.
        /// </summary>
        public string LoginID { get; set; }
        public string UserName { get; set; }
        public string BrokerID { get; set; }
        public string BrokerName { get; set; }
        public string Account { get; set; }
        public string AccountName { get; set; }
        public string Symbol { get; set; }
        public string Volume { get; set; }
        public string OffsetFlag { get; set; }
        public string HedgeFlag { get; set; }
        public string ActionType { get; set; }
        public string PosiDirection { get; set; }
        public string ReservePositionFlag { get; set; }
        public string CloseFlag { get; set; }
        public string RequestID { get; set; }
        public string ExchangeID { get; set; }
        public string ExchangeInstID { get; set; }
        public string TradingDay { get; set; }
        public string SettlementID { get; set; }
        /// <summary>
        /// These two fields build Index2. A null one counts as empty in the join, so a null date
        /// with time "T" gives the key " T".
        /// </summary>
        public string InsertDate { get; set; }
        public string InsertTime { get; set; }
        public string CancelTime { get; set; }
        public string ExecResult { get; set; }
        public string StatusMsg { get; set; }
        public string ExecOrderSysID { get; set; }
        public string ExecStatus { get; set; }
        public string TransactTime { get; set; }
        public string SetPRIADJ { get; set; }

        /// <summary>Sort key: the insert date and time, so the latest request sorts first descending.</summary>
        public string Index2 { get { return InsertDate + " " + InsertTime; } }
    }
}
