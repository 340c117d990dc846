using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace TWWatchList
{
    /// <summary>
    /// Edits the watch list's groups: add, rename (in the list), delete and reorder. On OK,
    /// colDatas holds the groups in their new order and _dict_RecordGroup the symbols of each
    /// (comma-joined, as btnGroupSetting_Click writes them back), taken from the group it was
    /// renamed from; a new group has none.
    /// </summary>
    public partial class GroupSettingWindow : Window
    {
        public class GroupData
        {
            public string GroupName { get; set; }
            public string Original;
        }

        public ObservableCollection<GroupData> colDatas = new ObservableCollection<GroupData>();
        public Dictionary<string, string> _dict_RecordGroup = new Dictionary<string, string>();
        private readonly Dictionary<string, string> nameDict;

        public GroupSettingWindow(FQuote fQuote, List<string> nameList, Dictionary<string, string> nameDict)
        {
            InitializeComponent();
            Owner = Window.GetWindow(fQuote);
            this.nameDict = nameDict;
            foreach (string name in nameList)
            {
                colDatas.Add(new GroupData { GroupName = name, Original = name });
            }
            myDataGrid.ItemsSource = colDatas;
        }

        private void btn_add_Click(object sender, RoutedEventArgs e)
        {
            string name = text_name.Text.Trim();
            if (name == "" || colDatas.Any(g => g.GroupName == name)) return;
            colDatas.Add(new GroupData { GroupName = name });
            text_name.Text = "";
        }

        private void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            if (myDataGrid.SelectedItem is GroupData group) colDatas.Remove(group);
        }

        private void btn_up_Click(object sender, RoutedEventArgs e) => MoveSelected(-1);

        private void btn_down_Click(object sender, RoutedEventArgs e) => MoveSelected(1);

        private void MoveSelected(int step)
        {
            int index = myDataGrid.SelectedIndex;
            if (index < 0 || index + step < 0 || index + step >= colDatas.Count) return;
            colDatas.Move(index, index + step);
        }

        /// <summary>Blank and repeated names are dropped; each group keeps the symbols of the group it came from.</summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            myDataGrid.CommitEdit();
            foreach (GroupData group in colDatas.ToList())
            {
                group.GroupName = (group.GroupName ?? "").Trim();
                if (group.GroupName == "" || _dict_RecordGroup.ContainsKey(group.GroupName))
                {
                    colDatas.Remove(group);
                    continue;
                }
                _dict_RecordGroup[group.GroupName] = group.Original != null && nameDict.TryGetValue(group.Original, out string keys) ? keys : "";
            }
            DialogResult = true;
        }
    }
}
