using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TWOrderReportHistory;

namespace TWWatchList
{
    /// <summary>
    /// The watch list's column chooser: one row per grid column, checked while the column is
    /// shown; columns without a header are listed once, under the K-Bar name, as
    /// ModifyColumnSetting matches them. OK hands the choice to ModifyColumnSetting, which shows, hides and saves.
    /// </summary>
    public partial class ColumnSettingWindow : Window
    {
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        private readonly FQuote parent;

        public ColumnSettingWindow(FQuote fQuote)
        {
            InitializeComponent();
            parent = fQuote;
            Owner = Window.GetWindow(fQuote);
            colDatas.Clear();
            foreach (DataGridColumn column in fQuote.myDataGrid.Columns)
            {
                string header = column.Header?.ToString();
                if (string.IsNullOrWhiteSpace(header))
                {
                    header = I4Framework.Func.GetResource("TWWatchList.k19", "K-Bar").ToString();
                }
                if (!colDatas.Any(c => c.Name == header))
                {
                    colDatas.Add(new ColumnData(header, column.Visibility == Visibility.Visible));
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
