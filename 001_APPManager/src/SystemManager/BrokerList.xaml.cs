using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace APPManager.SystemManager
{
    /// <summary>
    /// The brokers of BrokerListWindow, from ReadINI's broker list (BrokerList2.ini: broker group,
    /// name and session type): one button a broker, chosen by category (the session type) and a
    /// search text. A broker's button opens the trade-account login on that broker.
    /// </summary>
    public partial class BrokerList : UserControl
    {
        /// <summary>Category (session type) → shown name.</summary>
        public static Dictionary<string, string> dict_category = new Dictionary<string, string>();
        /// <summary>Broker group → broker name.</summary>
        public static Dictionary<string, string> dict_broker = new Dictionary<string, string>();
        /// <summary>Category → its broker groups.</summary>
        public static Dictionary<string, List<string>> dict_cate_broker = new Dictionary<string, List<string>>();
        /// <summary>Broker group → the permission it needs; the broker list carries none, so it stays empty.</summary>
        public static Dictionary<string, string> dict_permission = new Dictionary<string, string>();

        public Window parent_win;

        public BrokerList()
        {
            InitializeComponent();
            IsVisibleChanged += (s, e) => { if (IsVisible && dict_broker.Count == 0) Load(); };
        }

        private void Load()
        {
            new ReadINI.BrokerList2();
            foreach (var broker in ReadINI.BrokerList2.dict_BrokerList)
            {
                string category;
                if (!ReadINI.BrokerList2.dict_BrokerSessionType.TryGetValue(broker.Key, out category))
                    category = "";
                dict_broker[broker.Key] = broker.Value;
                dict_category[category] = category;
                if (!dict_cate_broker.ContainsKey(category))
                    dict_cate_broker[category] = new List<string>();
                dict_cate_broker[category].Add(broker.Key);
            }
            comboBox_type.Items.Clear();
            foreach (var category in dict_category)
                comboBox_type.Items.Add(new ComboBoxItem { Content = category.Value, Tag = category.Key });
            if (comboBox_type.Items.Count > 0)
                comboBox_type.SelectedIndex = 0;
        }

        /// <summary>Shows the brokers of the chosen category whose name holds the search text.</summary>
        private void ShowBrokers()
        {
            wrapPanel.Children.Clear();
            ComboBoxItem type = comboBox_type.SelectedItem as ComboBoxItem;
            List<string> brokers;
            if (type == null || !dict_cate_broker.TryGetValue(type.Tag.ToString(), out brokers))
                return;
            string search = textBox_search.Text.Trim().ToLower();
            foreach (string broker in brokers.Where(b => dict_broker[b].ToLower().Contains(search)))
            {
                Button button = new Button { Content = dict_broker[broker], Tag = broker, Margin = new Thickness(4), MinWidth = 120 };
                button.Click += broker_Click;
                wrapPanel.Children.Add(button);
            }
        }

        private void comboBox_type_SelectionChanged(object sender, SelectionChangedEventArgs e) => ShowBrokers();

        private void textBox_search_TextChanged(object sender, TextChangedEventArgs e) => ShowBrokers();

        /// <summary>Opens the trade-account login with the broker's group chosen.</summary>
        private void broker_Click(object sender, RoutedEventArgs e)
        {
            string group = ((Button)sender).Tag.ToString();
            TradeAccountLoginWindow2 win = new TradeAccountLoginWindow2 { Owner = parent_win };
            win.Loaded += (s, a) =>
            {
                foreach (ComboBoxItem item in win.combobox_group.Items)
                    if (item.Tag.ToString() == group)
                        win.combobox_group.SelectedItem = item;
            };
            win.ShowDialog();
        }
    }
}
