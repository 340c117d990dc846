using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using I4Framework;

namespace Order
{
    public partial class ColumnSettingWindow : Window
    {
        System.Windows.Controls.UserControl parent = null;
        /// <summary>
        /// Static, so every open instance of this dialog shares one list, and a dialog that loads
        /// later replaces the rows of any earlier one.
        /// </summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();

        /// <summary>
        /// Parallel to list_column: the entries at the same index are a column header and whether
        /// that column was visible. Every branch below adds to both lists together, so the counts
        /// stay equal.
        /// </summary>
        public List<string> list_column_order = new List<string>();
        public List<bool> list_column = new List<bool>();

        /// <summary>
        /// Reads headers and visibility from the parent's grid now. The rows themselves are built
        /// on Loaded. If p is none of the handled types, both lists stay empty and the dialog shows
        /// no rows.
        /// </summary>
        public ColumnSettingWindow(System.Windows.Controls.UserControl p)
        {
            this.InitializeComponent();
            this.parent = p;
            // CenterOwner in the XAML needs an owner to center on.
            this.Owner = Application.Current.MainWindow;
            this.Icon = Application.Current.MainWindow.Icon;
            myDataGrid.ItemsSource = ColumnSettingWindow.colDatas;
            this.Loaded += new RoutedEventHandler(ColumnSettingWindow_Loaded);

            if (parent as UserControl1 != null)
            {
                foreach (var columns in (parent as UserControl1).myDataGrid.Columns)
                {
                    DataGridTextColumn column = columns as DataGridTextColumn;
                    if (column != null)
                    {
                        // Columns headed "NULLCOL", or with no header, are never offered for
                        // toggling.
                        if (column.Header != null && column.Header.ToString() != "NULLCOL")
                        {
                            this.list_column_order.Add(column.Header.ToString());
                            if (column.Visibility == Visibility.Visible)
                                this.list_column.Add(true);
                            else
                                this.list_column.Add(false);
                        }
                    }
                }
            }
            else if (parent as UserControl2 != null)
            {
                foreach (var columns in (parent as UserControl2).myDataGrid.Columns)
                {
                    DataGridTextColumn column = columns as DataGridTextColumn;
                    if (column != null)
                    {
                        if (column.Header != null && column.Header.ToString() != "NULLCOL")
                        {
                            this.list_column_order.Add(column.Header.ToString());
                            if (column.Visibility == Visibility.Visible)
                                this.list_column.Add(true);
                            else
                                this.list_column.Add(false);
                        }
                    }
                    else
                    {
                        DataGridTemplateColumn col = columns as DataGridTemplateColumn;

                        if (col != null)
                        {
                            if (col.Header != null && col.Header.ToString() != "NULLCOL")
                            {
                                // Of the template columns in this grid, only the two whose headers
                                // match these resource strings are listed. Both lookups fall back
                                // to an empty string.
                                if (col.Header.ToString() == Func.GetResource("TradeReport.k20", "").ToString() || col.Header.ToString() == Func.GetResource("TradeReport.k22", "").ToString())
                                {
                                    this.list_column_order.Add(col.Header.ToString());
                                    if (col.Visibility == Visibility.Visible)
                                        this.list_column.Add(true);
                                    else
                                        this.list_column.Add(false);
                                }
                            }
                        }
                    }
                }
            }
            else if (parent as UserControl4 != null)
            {
                foreach (var columns in (parent as UserControl4).myDataGrid.Columns)
                {
                    DataGridTextColumn column = columns as DataGridTextColumn;
                    if (column != null)
                    {
                        if (column.Header != null && column.Header.ToString() != "NULLCOL")
                        {
                            this.list_column_order.Add(column.Header.ToString());
                            if (column.Visibility == Visibility.Visible)
                                this.list_column.Add(true);
                            else
                                this.list_column.Add(false);
                        }
                    }
                    else
                    {
                        DataGridTemplateColumn col = columns as DataGridTemplateColumn;

                        if (col != null)
                        {
                            if (col.Header != null && col.Header.ToString() != "NULLCOL")
                            {
                                // Only the template column headed by this resource string, with
                                // fallback "Exercise", is listed. All other template columns are
                                // skipped.
                                if (col.Header.ToString() != Func.GetResource("PositionReport.k43", "Exercise").ToString())
                                    continue;
                                this.list_column_order.Add(col.Header.ToString());
                                if (col.Visibility == Visibility.Visible)
                                    this.list_column.Add(true);
                                else
                                    this.list_column.Add(false);

                            }
                        }
                    }
                }
            }
#if EXERCISE_STATUS_VIEW // the exercise status view is in no part
            else if (parent as ExerciseStatus != null)
            {
                foreach (var columns in (parent as ExerciseStatus).myDataGrid.Columns)
                {
                    DataGridTextColumn column = columns as DataGridTextColumn;
                    if (column != null)
                    {
                        if (column.Header != null && column.Header.ToString() != "NULLCOL")
                        {
                            this.list_column_order.Add(column.Header.ToString());
                            if (column.Visibility == Visibility.Visible)
                                this.list_column.Add(true);
                            else
                                this.list_column.Add(false);
                        }
                    }
                }
            }
#endif
            else if (parent as ClosedPosition != null)
            {
                foreach (var columns in (parent as ClosedPosition).myDataGrid.Columns)
                {
                    DataGridTextColumn column = columns as DataGridTextColumn;
                    if (column != null)
                    {
                        if (column.Header != null && column.Header.ToString() != "NULLCOL")
                        {
                            this.list_column_order.Add(column.Header.ToString());
                            if (column.Visibility == Visibility.Visible)
                                this.list_column.Add(true);
                            else
                                this.list_column.Add(false);
                        }
                    }
                    else
                    {
                        DataGridTemplateColumn col = columns as DataGridTemplateColumn;

                        if (col != null)
                        {
                            if (col.Header != null && col.Header.ToString() != "NULLCOL")
                            {
                                if (col.Header.ToString() != Func.GetResource("PositionReport.k43", "Exercise").ToString())
                                    continue;
                                this.list_column_order.Add(col.Header.ToString());
                                if (col.Visibility == Visibility.Visible)
                                    this.list_column.Add(true);
                                else
                                    this.list_column.Add(false);
                            }
                        }
                    }
                }
            }

            // The style is set after InitializeComponent. Its template parts are wired up in
            // OnApplyTemplate.
            if (Common.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow", null) as Style;
            }
        }

        private void ColumnSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.ReloadColumns();
        }

        /// <summary>
        /// Rebuilds the shared collection from the two parallel lists. Clearing first stops rows
        /// from piling up when the dialog is opened again.
        /// </summary>
        private void ReloadColumns()
        {
            try
            {
                colDatas.Clear();

                for (int i = 0; i < this.list_column_order.Count; i++)
                {
                    string columns = this.list_column_order[i];
                    bool is_show = this.list_column[i];
                    colDatas.Add(new ColumnData(columns, is_show));
                }


            }
            catch (Exception ex)
            {
                // Any failure is only logged, and the dialog stays open with whatever rows were
                // added before it.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// The parts are looked up by name and may be missing, for example under the default window
        /// style. In that case no handler is attached.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button btnClose = GetTemplateChild("PART_Close") as Button;
            if (btnClose != null)
                btnClose.Click += new RoutedEventHandler(btn_close_Click);

            Border bdrTitle = GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdrTitle != null)
                bdrTitle.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
        }

        /// <summary>
        /// DragMove requires the left button to be down, which holds inside this handler.
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// The TwoWay binding updates on PropertyChanged, so by the time Click fires the bound row
        /// already holds the new Check value.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox check = sender as CheckBox;

            bool is_check = false;
            foreach (var item in ColumnSettingWindow.colDatas)
            {
                if (item.Check == true)
                {
                    is_check = true;
                    break;
                }            
            }

            // The click cleared the last ticked row. Re-ticking the box also writes true back to
            // the row through the binding. Returning here leaves the grid untouched, so at least
            // one column stays visible.
            if(is_check == false)
            {
                check.IsChecked = true;
                return;
            }

            // Only the first matching parent type is notified, in the same order the constructor
            // checked them.
            if(parent as UserControl1 != null)
            {
                (parent as UserControl1).ModifyColumnSetting();
            }
            else if (parent as UserControl2 != null)
            {
                (parent as UserControl2).ModifyColumnSetting();
            }
            else if (parent as UserControl4 != null)
            {
                (parent as UserControl4).ModifyColumnSetting();
            }
#if EXERCISE_STATUS_VIEW // the exercise status view is in no part
            else if (parent as ExerciseStatus != null)
            {
                (parent as ExerciseStatus).ModifyColumnSetting();
            }
#endif
            else if (parent as ClosedPosition != null)
            {
                (parent as ClosedPosition).ModifyColumnSetting();
            }
        }
    }

    /// <summary>
    /// One row of the dialog: a column header and whether that column is shown.
    /// </summary>
    public class ColumnData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void Notify(string propName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        private bool _Check;
        private string _Name;

        public ColumnData(string name, bool call)
        {
            this._Name = name;
            this._Check = call;
        }

        public string RowTitle
        {
            get { return ""; }
            set
            {
            }
        }
        public bool Check
        {
            get { return this._Check; }
            set
            {
                // Unchanged values raise no PropertyChanged, so setting the same value again does
                // not refresh the bound CheckBox.
                if (this._Check == value) return;
                this._Check = value;
                this.Notify("Check");
            }
        }
        public string Name
        {
            get { return this._Name; }
            set
            {
                if (this._Name == value) return;
                this._Name = value;
                this.Notify("Name");
            }
        }
    }
}
