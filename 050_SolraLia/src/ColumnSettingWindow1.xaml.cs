using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections.ObjectModel;

using I4Framework;


namespace RenteTo
{
    /// <summary>
    /// ColumnSettingWindow1.xaml 的互動邏輯
    /// </summary>
    public partial class ColumnSettingWindow1 : System.Windows.Window
    {
        public static ObservableCollection<ColumnData1> colDatas = new ObservableCollection<ColumnData1>();
        public UserControl1 globalUserControl;

        public List<string> list_column_order = new List<string>();
        public List<bool> list_column = new List<bool>();

        public List<bool> list_column_enable = new List<bool>();


        /// <summary>
        /// Builds three parallel lists, one entry per key of target_name_columnIdx_map, in that key
        /// order. A column counts as visible unless its stored width is exactly zero.
        /// </summary>
        public ColumnSettingWindow1(Grid d, UserControl1 input)
        {
            InitializeComponent();
            globalUserControl = input;
            this.Owner = Window.GetWindow(d);
            this.Icon = Application.Current.MainWindow.Icon;
            myDataGrid.ItemsSource = colDatas;

            btn_cancel.Click += btn_cancel_Click;
            btn_ok.Click += btn_ok_Click;


            this.Loaded += ColumnSettingWindow_Loaded;

            try
            {
                foreach (string i in globalUserControl.TargetQuoteControl.target_name_columnIdx_map.Keys)
                {
                    this.list_column_order.Add(i);

                    if (globalUserControl.TargetQuoteControl.target_columnLength_map[i].Equals(new GridLength(0)))
                    {
                        this.list_column.Add(false);
                    }
                    else
                    {
                        this.list_column.Add(true);
                    }

                    this.list_column_enable.Add(true);
                }
            }
            catch (Exception error)
            {
                // If a key has no entry in target_columnLength_map, the lookup throws and the
                // lists stop at that key, but they stay the same length.
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, error.Message + Environment.NewLine + error.StackTrace);
            }

        }

        public override void OnApplyTemplate()
        {
            try
            {
                Button btn = this.GetTemplateChild("PART_Close") as Button;
                if (btn != null)
                {
                    btn.Click += this.btn_close_Click;
                }

                Border bdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (bdr != null)
                {
                    bdr.MouseLeftButtonDown += this.bdr_MouseLeftButtonDown;
                }

            }
            catch (Exception e)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Sets every row to match the header box. Rows whose Enable is false are changed too, and
        /// the one-row-must-stay-checked rule in CheckBox_Click is not applied here.
        /// </summary>
        private void DataGridHeaderCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if ((sender as CheckBox).IsChecked == true)
            {
                foreach (ColumnData1 data in colDatas)
                {
                    data.Check = true;
                }
            }
            else
            {
                foreach (ColumnData1 data in colDatas)
                {
                    data.Check = false;
                }
            }
        }


        #region Window control

        private void bdr_MouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }


        #endregion


        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
        #region Column setting for Call and Put

        //初始啟動時Call and Put的顯示欄位
        private void ColumnSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            ReloadColumns();
        }

        private void ReloadColumns()
        {
            try
            {
                // colDatas is static, so every instance of this window shares it. It is cleared
                // and refilled from this instance's lists on each load.
                colDatas.Clear();

                for (int i = 0; i < this.list_column_order.Count; i++)
                {
                    String name = list_column_order[i];
                    bool isVisual = list_column[i];
                    bool isEnable = list_column_enable[i];

                    colDatas.Add(new ColumnData1(name, isVisual, isEnable));
                }
            }
            catch (Exception error)
            {
                Func.SystemLogger(I4Framework.Define.LogStatus.ERROR, this, error.Message + Environment.NewLine + error.StackTrace);
            }
        }
        /// <summary>
        /// Keeps at least one column selected. If this click unchecked the last checked row, the
        /// box is checked again. The binding writes it back to Check because UpdateSourceTrigger is
        /// PropertyChanged.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            bool flag = false;
            foreach (ColumnData1 m in colDatas)
            {
                if (m.Check)
                {
                    flag = true;
                    break;
                }
            }
            if (!flag)
            {
                cb.IsChecked = true;
                return;

            }
        }
        #endregion

    }


#if COLUMNDATA1_PLAIN // left out: ColumnData1 stands in ColumnData1.cs (with change notification), which is built
/// <summary>
/// Row model for the target-quote grid. It raises a change notification when Check is set, so a
/// checkbox that is already shown follows it.
/// </summary>
public class ColumnData1 : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public ColumnData1(string name, bool visual, bool enable)
        {
            _name = name;
            _check = visual;
            _enable = enable;
        }


        private String _name;
        public String Name { get { return _name; } set { _name = value; } }

        private bool _check;
        public bool Check
        {
            get { return _check; }
            set
            {
                _check = value;
                System.ComponentModel.PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new System.ComponentModel.PropertyChangedEventArgs("Check"));
                }
            }
        }


        private bool _enable;
        public bool Enable { get { return _enable; } set { _enable = value; } }
    }
#endif
}
