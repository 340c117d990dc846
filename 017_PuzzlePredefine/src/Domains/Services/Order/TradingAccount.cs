/*
 * Describes a trading account with a lazily built display name and an update method that merges a
 * newer copy into an existing instance. DisplayName is composed once from AccountId, AccountName
 * and DisplayAccountType. That happens when all three are non-empty and no name was preset through
 * the string constructor, and the result then stays cached. update copies scalar fields one by
 * one, reports whether any differed, and replaces the sub-account list wholesale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Puzzle.Predefine.Domains.Services.Quote;

namespace Puzzle.Predefine.Domains.Services.Order
{
    public class TradingAccount
    {
        public string AccountId { get; set; }

        public string Password { get; set; }

        public string BrokerId { get; set; }

        public string AccountName { get; set; }

        public string BrokerName { get; set; }

        public string AccountType { get; set; }

        public string DisplayAccountType { get; set; }

        public string LoginId { get; set; }

        public string OrderExchange { get; set; }

        /// <summary>
        /// Empty means not yet built. A value passed to the string constructor counts as built, so
        /// the getter returns it unchanged.
        /// </summary>
        private string displayName = string.Empty;

        public string DisplayName
        {
            get
            {
                if (string.IsNullOrEmpty(displayName)
                    && !string.IsNullOrEmpty(this.DisplayAccountType)
                    && !string.IsNullOrEmpty(this.AccountId)
                    && !string.IsNullOrEmpty(this.AccountName))
                {
                    // Group accounts show the full id followed by the type, e.g. "G1(T)", with no
                    // space and no account name.
                    if (AccountGroupType == AccountGroupType.Group)
                    {
                        displayName = this.AccountId + "(" + this.DisplayAccountType + ")";
                    }
                    else
                    {
                        // The match ignores case. AccountName is split on '#' and only the last
                        // piece is used, so name "x#y" with type "T" gives "y) (T)".
                        if (this.AccountId.ToUpper() == "GUESTSIM")//模擬帳號
                        {
                            String[] split_zooney = this.AccountName.Split('#');
                            displayName = split_zooney.Last() + ") (" + this.DisplayAccountType + ")";
                        }
                        else if (this.AccountId.StartsWith("1999_") || this.AccountId.StartsWith("1998_")) //公司單特殊帳號
                        {
                            // Ids starting with 1999_ or 1998_ keep the whole id: "1999_7" with
                            // name "N" and type "T" gives "1999_7 (N) (T)".
                            displayName = this.AccountId + " (" + this.AccountName + ") (" + this.DisplayAccountType + ")";
                        }
                        else
                        {
                            // Other ids drop everything up to and including the first '-', so
                            // "F01-123" gives "123 (N) (T)". An id without '-' has IndexOf -1, so
                            // Substring(0) keeps it whole.
                            displayName = this.AccountId.Substring(this.AccountId.IndexOf("-") + 1) + " (" + this.AccountName + ") (" + this.DisplayAccountType + ")";
                        }
                    }
                }
                // While any of the three fields is empty, nothing is built and an empty string
                // comes back, so a later read tries again once the fields are filled.
                return displayName;
            }
        }

        public AccountGroupType AccountGroupType { get; set; }

        public HashSet<SymbolType> SymbolTypeHashSet { get; } = new HashSet<SymbolType>();

        public string MarginStyleType { get; set; } = "";

        public string Agreements { get; set; }

        public string AccNeedCheckSignDoc { get; set; }

        public string AccEnableTouchOrder { get; set; }

        public GrpAcctOrdTypeType GrpAcctOrdType { get; set; } = GrpAcctOrdTypeType.Multiplier;

        public List<SubAccount> SubAccounts { get; set; } = new List<SubAccount>();

        public TradingAccount() { }

        public TradingAccount(string dispname)
        {
            this.displayName = dispname;
        }

        public override string ToString()
        {
            return string.Format("{0}-{1}", this.BrokerId, this.AccountId);
        }

        /// <summary>
        /// Copies changed fields and returns true if any scalar changed. The first seven compare
        /// string values, with null allowed on either side.
        /// </summary>
        public bool update(TradingAccount newAccount)
        {
            // newAccount must not be null. Password, DisplayAccountType and SymbolTypeHashSet are
            // not copied, and the cached display name is left as it was.
            bool isChg = false;

            if (this.AccountId != newAccount.AccountId)
            {
                this.AccountId = newAccount.AccountId;
                isChg = true;
            }

            if (this.BrokerId != newAccount.BrokerId)
            {
                this.BrokerId = newAccount.BrokerId;
                isChg = true;
            }

            if (this.AccountName != newAccount.AccountName)
            {
                this.AccountName = newAccount.AccountName;
                isChg = true;
            }

            if (this.BrokerName != newAccount.BrokerName)
            {
                this.BrokerName = newAccount.BrokerName;
                isChg = true;
            }

            if (this.AccountType != newAccount.AccountType)
            {
                this.AccountType = newAccount.AccountType;
                isChg = true;
            }

            if (this.LoginId != newAccount.LoginId)
            {
                this.LoginId = newAccount.LoginId;
                isChg = true;
            }

            if (this.OrderExchange != newAccount.OrderExchange)
            {
                this.OrderExchange = newAccount.OrderExchange;
                isChg = true;
            }

            if (this.MarginStyleType != newAccount.MarginStyleType)
            {
                this.MarginStyleType = newAccount.MarginStyleType;
                isChg = true;
            }

            if (this.AccountGroupType != newAccount.AccountGroupType)
            {
                this.AccountGroupType = newAccount.AccountGroupType;
                isChg = true;
            }

            if (this.GrpAcctOrdType != newAccount.GrpAcctOrdType)
            {
                this.GrpAcctOrdType = newAccount.GrpAcctOrdType;
                isChg = true;
            }

            if (this.Agreements != newAccount.Agreements)
            {
                this.Agreements = newAccount.Agreements;
                isChg = true;
            }

            if (this.AccNeedCheckSignDoc != newAccount.AccNeedCheckSignDoc)
            {
                this.AccNeedCheckSignDoc = newAccount.AccNeedCheckSignDoc;
                isChg = true;
            }

            if (this.AccEnableTouchOrder != newAccount.AccEnableTouchOrder)
            {
                this.AccEnableTouchOrder = newAccount.AccEnableTouchOrder;
                isChg = true;
            }

            // SubAccounts are always replaced by newAccount's entries, but this never sets isChg,
            // so a change only in sub-accounts returns false.
            this.SubAccounts.Clear();
            foreach (var sa in newAccount.SubAccounts)
            {
                this.SubAccounts.Add(sa);
            }
            return isChg;
        }
    }
}
