/*
 * Fills a combo box with the trading accounts of a trade connection and raises OnAccountChanged
 * with the chosen account's "BrokerID-Account" key. The connection is opened on a worker thread,
 * which subscribes to account updates and requests the list. Each update is read into key and
 * caption pairs off the UI thread and handed to FillAccounts through the Dispatcher. A wanted
 * account, set by SetAccount or by a user pick, is reselected after each refill. ReportAccount
 * raises the event only when the selected key differs from the last one reported.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Controls;
using TCTradeWrapperAPILib;

namespace TWAccountSelector
{
    /// <summary>
    /// 帳號選擇事件, AccMask = "BrokerID-Account"
    /// </summary>
    public delegate void AccountChangedEventHandler(string AccMask);

    /// <summary>
    /// 帳號選單: lists the trading accounts of the core and reports the chosen one as
    /// "BrokerID-Account", the key its users keep their accounts under.
    /// </summary>
    public partial class AccountSelector : UserControl
    {
        public event AccountChangedEventHandler OnAccountChanged;

        private CTCTradeAPIEx TradeAPI;

        // The account asked for by SetAccount; it is selected as soon as the list holds it.
        private string m_strWantedAccMask = "";

        // The account last reported through OnAccountChanged.
        private string m_strAccMask = "";

        /// <summary>
        /// True while FillAccounts clears and refills the list, so selection changes caused by the
        /// refill neither replace the wanted account nor report.
        /// </summary>
        private bool m_bFilling = false;

        public AccountSelector()
        {
            InitializeComponent();
            // The connection and the account request run off the UI thread. The list fills later,
            // when OnAccountUpdate arrives.
            new Thread(InitTradeAPI).Start();
        }

        private void InitTradeAPI()
        {
            try
            {
                TradeAPI = TCoreAPI.Trade.GetConnection(null);
                // Without a connection nothing is subscribed, and the list stays empty.
                if (TradeAPI == null)
                {
                    TWAccountSelectorModule.WriteLog("[InitTradeAPI] no trade connection", this, true);
                    return;
                }
                TradeAPI.OnAccountUpdate += TradeAPI_OnAccountUpdate;
                // The accounts come back through TradeAPI_OnAccountUpdate, not from this call.
                TradeAPI.UpdateAccount1((int)AdiGetData.ADI_GetAccount, 0, "");
            }
            catch (Exception ex)
            {
                TWAccountSelectorModule.WriteLog(ex.Message + Environment.NewLine + ex.StackTrace, this, true);
            }
        }

        private void TradeAPI_OnAccountUpdate(int dataType, string AccMask, int itemCount)
        {
            // Updates of other data kinds are ignored.
            if (dataType != (int)AdiGetData.ADI_GetAccount)
                return;
            try
            {
                List<string[]> accounts = new List<string[]>();
                for (int i = 0; i < itemCount; i++)
                {
                    ADIAccount account = new ADIAccount();
                    // Only items the core returns with result 1 are listed. Others are skipped, so
                    // the list may hold fewer than itemCount entries.
                    if (TradeAPI.GetAccountData(dataType, i, "", account) == 1)
                    {
                        // Index 0 is the key kept in the item's Tag. Index 1 is the caption,
                        // "Account(AccountName)".
                        accounts.Add(new string[] { account.BrokerID + "-" + account.Account, account.Account + "(" + account.AccountName + ")" });
                    }
                }
                // The combo box may only be touched on its UI thread, so the filled list is queued
                // there.
                Dispatcher.BeginInvoke(new Action(() => FillAccounts(accounts)));
                TWAccountSelectorModule.WriteLog("[TradeAPI_OnAccountUpdate] itemCount=" + itemCount, this);
            }
            catch (Exception ex)
            {
                TWAccountSelectorModule.WriteLog(ex.Message + Environment.NewLine + ex.StackTrace, this, true);
            }
        }

        private void FillAccounts(List<string[]> accounts)
        {
            m_bFilling = true;
            comboAccount.Items.Clear();
            foreach (string[] account in accounts)
            {
                comboAccount.Items.Add(new ComboBoxItem { Tag = account[0], Content = account[1] });
            }
            m_bFilling = false;
            // If the wanted key is not in the new list, the first account is chosen. An empty list
            // leaves nothing selected, and ReportAccount then reports "" once.
            if (!SelectAccount(m_strWantedAccMask) && comboAccount.Items.Count > 0)
            {
                comboAccount.SelectedIndex = 0;
            }
            ReportAccount();
        }

        /// <summary>
        /// 設定帳號 (AccMask = "BrokerID-Account"); OnAccountChanged follows when the choice changes.
        /// </summary>
        public void SetAccount(string AccMask)
        {
            // A key not yet listed is remembered, and FillAccounts selects it when it arrives.
            m_strWantedAccMask = AccMask ?? "";
            if (SelectAccount(m_strWantedAccMask))
            {
                ReportAccount();
            }
        }

        private bool SelectAccount(string AccMask)
        {
            foreach (ComboBoxItem item in comboAccount.Items)
            {
                // Plain string equality, so the key must match "BrokerID-Account" exactly. The
                // first match wins.
                if (item.Tag as string == AccMask)
                {
                    comboAccount.SelectedItem = item;
                    return true;
                }
            }
            return false;
        }

        private void comboAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (m_bFilling)
                return;
            // A choice made in the list is kept through later refreshes of the list.
            if (comboAccount.SelectedItem is ComboBoxItem item)
            {
                m_strWantedAccMask = item.Tag as string;
            }
            ReportAccount();
        }

        private void ReportAccount()
        {
            // With no selection the key is "".
            string strAccMask = (comboAccount.SelectedItem as ComboBoxItem)?.Tag as string ?? "";
            if (strAccMask == m_strAccMask)
                return;
            m_strAccMask = strAccMask;
            OnAccountChanged?.Invoke(strAccMask);
        }
    }
}
