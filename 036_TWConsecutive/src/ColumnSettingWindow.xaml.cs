using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace TWConsecutive
{
    /// <summary>
    /// Column chooser of the strategy list: one row per titled column, checked when the column is
    /// shown; OK shows and hides the columns as checked and saves the column setting.
    /// </summary>
    public partial class ColumnSettingWindow : Window
    {
        private readonly UserControl1 parent;
        private readonly ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();

        public ColumnSettingWindow(UserControl1 p)
        {
            InitializeComponent();
            parent = p;
            Owner = GetWindow(p);
            foreach (DataGridColumn col in Titled(p))
            {
                colDatas.Add(new ColumnData(col.Header.ToString(), col.Visibility == Visibility.Visible));
            }
            myDataGrid.ItemsSource = colDatas;
        }

        private static System.Collections.Generic.IEnumerable<DataGridColumn> Titled(UserControl1 p) =>
            p.dataGrid1.Columns.Where(c => !string.IsNullOrEmpty(c.Header as string));

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            int i = 0;
            foreach (DataGridColumn col in Titled(parent))
            {
                col.Visibility = colDatas[i++].Check ? Visibility.Visible : Visibility.Collapsed;
            }
            parent.SaveColumnSetting();
            DialogResult = true;
        }
    }
}
