using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using TWOrderReportHistory;

namespace TWDealReportHistory
{
    /// <summary>
    /// Column chooser of the panel's grid: one row per column with a header, checked when the
    /// column is shown; OK hands the choice to the panel's ModifyColumnSetting.
    /// </summary>
    public partial class ColumnSettingWindow : Window
    {
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        private UserControl1 parent;

        public ColumnSettingWindow(UserControl1 userControl1)
        {
            InitializeComponent();
            parent = userControl1;
            colDatas.Clear();
            foreach (DataGridColumn col in parent.myDataGrid.Columns)
            {
                if (col.Header != null && (col is DataGridTextColumn || col is DataGridTemplateColumn))
                {
                    colDatas.Add(new ColumnData(col.Header.ToString(), col.Visibility == Visibility.Visible));
                }
            }
            myDataGrid.ItemsSource = colDatas;
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            parent.ModifyColumnSetting();
            DialogResult = true;
        }
    }
}
