using System.Collections.Generic;
using System.IO;

namespace TWFundQuery
{
    /// <summary>
    /// One fund record (deposit, withdrawal, transfer or exchange) of a QryFundQuery reply; fields
    /// are named as the server names them in the requests (APPLYDATE, CURRENCY, SEQNO, WEBCODE ...).
    /// ORGINAMT is the amount in the core's money form (x1,000,000).
    /// </summary>
    public class FundQueryData
    {
        public FundQueryData(Dictionary<string, string> record)
        {
            CDTYPE = FundRecords.Field(record, "CDTYPE");
            CURRENCY = FundRecords.Field(record, "CURRENCY");
            ORGINAMT = FundRecords.Field(record, "ORGINAMT");
            ApplyDate = FundRecords.Field(record, "APPLYDATE");
            ApplyTime = FundRecords.Field(record, "APPLYTIME");
            STATUS = FundRecords.Field(record, "STATUS");
            SEQNO = FundRecords.Field(record, "SEQNO");
            WEBCODE = FundRecords.Field(record, "WEBCODE");
            REMARK = FundRecords.Field(record, "REMARK");
            SLIPNO = FundRecords.Field(record, "SLIPNO");
            OB = FundRecords.Field(record, "OB");
            Account = FundRecords.Field(record, "ACCOUNT");
        }

        public string CDTYPE { get; set; }
        public string CURRENCY { get; set; }
        public string ORGINAMT { get; set; }
        public string ApplyDate { get; set; }
        public string ApplyTime { get; set; }
        public string STATUS { get; set; }
        public string SEQNO { get; set; }
        public string WEBCODE { get; set; }
        public string REMARK { get; set; }
        public string SLIPNO { get; set; }
        public string OB { get; set; }
        public string Account { get; set; }
    }

    /// <summary>
    /// One bank account of an account (QryFundAccountAll: per currency and side, OB "1" foreign,
    /// "3" forward) or of an account pair (QryFundAccountTransfer: both sides, the *OB fields the
    /// foreign one): the investor's and the broker's bank code and account.
    /// </summary>
    public class BankAccountQueryData
    {
        public BankAccountQueryData() { }

        public BankAccountQueryData(Dictionary<string, string> record)
        {
            Currency = FundRecords.Field(record, "CURRENCY");
            OB = FundRecords.Field(record, "OB");
            BankCode = FundRecords.Field(record, "BANKCODE");
            BankAccount = FundRecords.Field(record, "BANKACCOUNT");
            BrokerBankCode = FundRecords.Field(record, "BROKER_BANKCODE");
            BrokerBankAccount = FundRecords.Field(record, "BROKER_BANKACCOUNT");
            BankCodeOB = FundRecords.Field(record, "BANKCODE_OB");
            BankAccountOB = FundRecords.Field(record, "BANKACCOUNT_OB");
            BrokerBankCodeOB = FundRecords.Field(record, "BROKER_BANKCODE_OB");
            BrokerBankAccountOB = FundRecords.Field(record, "BROKER_BANKACCOUNT_OB");
        }

        public string Currency { get; set; } = "";
        public string OB { get; set; } = "";
        /// <summary>The side's label (國內 / 國外), set by the panel.</summary>
        public string OBCHT { get; set; } = "";
        public string BankCode { get; set; } = "";
        public string BankAccount { get; set; } = "";
        public string BrokerBankCode { get; set; } = "";
        public string BrokerBankAccount { get; set; } = "";
        public string BankCodeOB { get; set; } = "";
        public string BankAccountOB { get; set; } = "";
        public string BrokerBankCodeOB { get; set; } = "";
        public string BrokerBankAccountOB { get; set; } = "";
    }

    /// <summary>The bank accounts a transfer or exchange window has picked (isEnd: the bank query has answered).</summary>
    public class BankAccountData : BankAccountQueryData
    {
        public bool isEnd;
    }

    /// <summary>
    /// Reads a fund query reply. The reply names its result file (as the other general queries'
    /// replies do); the file holds one record a line, "NAME=value&amp;NAME=value..." as the requests
    /// are written, and is deleted once read.
    /// </summary>
    public static class FundRecords
    {
        public static List<Dictionary<string, string>> Read(string strResult)
        {
            List<Dictionary<string, string>> records = new List<Dictionary<string, string>>();
            if (!File.Exists(strResult))
            {
                return records;
            }
            foreach (string line in File.ReadAllLines(strResult))
            {
                Dictionary<string, string> record = new Dictionary<string, string>();
                foreach (string pair in line.Split('&'))
                {
                    int n = pair.IndexOf('=');
                    if (n > 0)
                    {
                        record[pair.Substring(0, n).Trim()] = pair.Substring(n + 1).Trim();
                    }
                }
                if (record.Count > 0)
                {
                    records.Add(record);
                }
            }
            File.Delete(strResult);
            return records;
        }

        public static string Field(Dictionary<string, string> record, string name)
        {
            string value;
            return record.TryGetValue(name, out value) ? value : "";
        }
    }
}
