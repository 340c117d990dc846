/*
 * Lists the trade accounts sorted by shown name when the window loads, optionally filtered by an
 * account type that AccountTypes reads from the sub-account lines. OK stores the chosen key and
 * shown name and closes the dialog.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// Picks one of the trade accounts (TradeAccount.dict_showName, "brokerGroup-account" → shown
    /// name) for a settings page's account list; the "+" entry of the pages opens it. With
    /// accountTypes set, only accounts of those types (S, F, O) are listed.
    /// </summary>
    public partial class SelectTradeAlertAccountWindow : Window
    {
        public string select_broker_acc = "";
        public string select_account_name = "";
        public List<string> accountTypes = new List<string>();

        public SelectTradeAlertAccountWindow()
        {
            InitializeComponent();
            // The list is filled at Loaded rather than in the constructor, so an accountTypes list
            // the caller sets after construction is still applied.
            Loaded += (s, e) =>
            {
                Dictionary<string, string> types = AccountTypes();
                foreach (var account in TradeAccount.dict_showName.OrderBy(a => a.Value))
                {
                    string type;
                    // When a filter is set, an account with no entry in the types map is left out.
                    // Otherwise it passes if its type string contains any wanted type; for
                    // example, type "F" passes the filter {"F", "O"}.
                    if (accountTypes.Count == 0 || (types.TryGetValue(account.Key, out type) && accountTypes.Any(type.Contains)))
                        listBox_account.Items.Add(new ListBoxItem { Content = account.Value, Tag = account.Key });
                }
            };
        }

        /// <summary>"brokerGroup-account" → account type, from the sub-account lists ("account,name,type,status,broker").</summary>
        private static Dictionary<string, string> AccountTypes()
        {
            Dictionary<string, string> types = new Dictionary<string, string>();
            foreach (DictionaryEntry entry in TradeAccount.hash_trade_account.Cast<DictionaryEntry>().ToList())
            {
                foreach (string line in (List<string>)entry.Value)
                {
                    string[] fields = line.Split(',');
                    // Field 4 (the broker) is read below, so shorter lines are skipped.
                    if (fields.Length < 5)
                        continue;
                    string group;
                    // A broker with no group, or an empty one, keys by itself. For example,
                    // "123,Ann,F,1,B1" with B1 → "G1" gives "G1-123" → "F", and a later line with
                    // the same key overwrites it.
                    if (!TradeAccount.dict_broker_group.TryGetValue(fields[4], out group) || string.IsNullOrEmpty(group))
                        group = fields[4];
                    types[group + "-" + fields[0]] = fields[2];
                }
            }
            return types;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            ListBoxItem item = listBox_account.SelectedItem as ListBoxItem;
            // With nothing selected the dialog stays open.
            if (item == null)
                return;
            select_broker_acc = item.Tag.ToString();
            select_account_name = item.Content.ToString();
            DialogResult = true;
        }
    }
}
