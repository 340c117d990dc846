/*
 * Lets the user choose which columns of an FQuote grid are shown, and switch its flash-on-update
 * setting. When the window loads, it rebuilds a shared list of ColumnData rows from the owner
 * grid's columns. Row check boxes and the header check box then write visibility back onto those
 * grid columns by matching header text. After each change, "False" is queued on the owner and its
 * Widget_ColumnSizeChange is started or resumed. Reset writes default column properties back, asks
 * the owner to restore its columns, and then closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using I4Framework;
using System.Collections.ObjectModel;

namespace TWFutureQuote {
    public partial class ColumnSettingWindow : Window {
        /// <summary>
        /// Static, so every instance of the window shares one list; ReloadColumns clears and
        /// refills it on each load, and the dialog grid binds to it as ItemsSource.
        /// </summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        /// <summary>
        /// Owner quote view whose grid columns this window reads and changes.
        /// </summary>
        private FQuote pFQuote;

        public ColumnSettingWindow(FQuote p) {
            InitializeComponent();

            this.pFQuote = p;
            Owner = Window.GetWindow(p);
            Icon = System.Windows.Application.Current.MainWindow.Icon;
            this.myDataGrid.ItemsSource = ColumnSettingWindow.colDatas;

            this.chk_Flash.Click += new RoutedEventHandler(Chk_Flash_Click);

            this.Loaded += new RoutedEventHandler(ColumnSettingWindow_Loaded);
            // Set after the Click handler is attached, but setting IsChecked in code does not
            // raise Click, so opening the window writes no property.
            this.chk_Flash.IsChecked = FQuote.isUpdateChangeColor;
        }

        private void Chk_Flash_Click(object sender, RoutedEventArgs e) {
            try
            {
                // The "1"/"0" setting is saved before the static flag is updated, so if saving
                // throws, the error is logged and the flag keeps its old value.
                I4Framework.Func.SetAppCommonProperty("TWFutureQuote_UpdateChangeColor", (this.chk_Flash.IsChecked == true) ? "1" : "0");
                FQuote.isUpdateChangeColor = (bool)this.chk_Flash.IsChecked;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        void ColumnSettingWindow_Loaded(object sender, RoutedEventArgs e) {
            this.ReloadColumns();
        }

        private void ReloadColumns() {
            try {
                FQuote pFQuote = new FQuote();
                ColumnSettingWindow.colDatas.Clear();
                // Each text column becomes one row holding its header text, whether it is
                // currently visible, and true as the third argument; the column sorted by "Pos" is
                // left out of the list.
                foreach (DataGridColumn column in this.pFQuote.myDataGrid.Columns)
                {
                    DataGridTextColumn temp = column as DataGridTextColumn;
                    if (temp != null)
                    {
                        if (temp.SortMemberPath == "Pos") continue;

                        if (temp.Visibility == Visibility.Visible)
                        {
                            ColumnSettingWindow.colDatas.Add(new ColumnData(temp.Header.ToString(), true, true));
                        }
                        else
                        {
                            ColumnSettingWindow.colDatas.Add(new ColumnData(temp.Header.ToString(), false, true));
                        }
                    }
                    else
                    {
                        // Template columns with a null header get no row; an empty header is
                        // listed under the localized "FutureQuoteTW.k19" text (fallback "K-Bar"),
                        // the same name CheckBox_Click computes, so the two still match.
                        DataGridTemplateColumn temp2 = column as DataGridTemplateColumn;
                        if (temp2 != null && temp2.Header != null)
                        {
                            if (temp2.Visibility == Visibility.Visible)
                            {
                                if (temp2.Header.ToString() == "")
                                    ColumnSettingWindow.colDatas.Add(new ColumnData(Func.GetResource("FutureQuoteTW.k19", "K-Bar").ToString(), true, true));
                                else
                                    ColumnSettingWindow.colDatas.Add(new ColumnData(temp2.Header.ToString(), true, true));
                            }
                            else
                            {
                                if (temp2.Header.ToString() == "")
                                    ColumnSettingWindow.colDatas.Add(new ColumnData(Func.GetResource("FutureQuoteTW.k19", "K-Bar").ToString(), false, true));
                                else
                                    ColumnSettingWindow.colDatas.Add(new ColumnData(temp2.Header.ToString(), false, true));
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        //按下 checkbox 後變更 table 上的顯示或隱藏
        private void CheckBox_Click(object sender, RoutedEventArgs e) {
            try {
                // Columns are matched to rows by header text, and the first row with that name
                // wins; a column with no matching row, such as the "Pos" column, keeps its
                // visibility. For example, unchecking the row named "Bid" collapses the column
                // headed "Bid".
                foreach (DataGridColumn c in pFQuote.myDataGrid.Columns) {
                    if (c.Header == null) continue;
                    string header = string.IsNullOrEmpty(c.Header.ToString()) ? Func.GetResource("FutureQuoteTW.k19", "K-Bar").ToString() : c.Header.ToString();
                    foreach (var colIndex in colDatas) {
                        if (header.Equals(colIndex.Name)) {
                            c.Visibility = colIndex.Check ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                            break;
                        }
                    }
                }

                // "False" is queued first; the owner's Widget_ColumnSizeChange is created and
                // started on the first change, and only resumed on later ones.
                pFQuote.WidgetColumnSizeChangeQueue.Enqueue("False");
                if (pFQuote.Widget_ColumnSizeChange == null)
                {
                    pFQuote.Widget_ColumnSizeChange = new Widget_ColumnSizeChange(pFQuote);
                    pFQuote.Widget_ColumnSizeChange.Start();
                }
                else
                {
                    pFQuote.Widget_ColumnSizeChange.Resume();
                }
            }
            catch (Exception ex) {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        public override void OnApplyTemplate() {
            // Both parts come from the window's template and are hooked only if present; without
            // PART_TITLEBAR the window has no drag handle here.
            Button btnClose = GetTemplateChild("PART_Close") as Button;
            if (btnClose != null) {
                btnClose.Click += new RoutedEventHandler(btn_close_Click);
            }

            Border TITLEBAR = GetTemplateChild("PART_TITLEBAR") as Border;
            if (TITLEBAR != null) {
                TITLEBAR.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(bdr_MouseLeftButtonDown);
            }

        }

        void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // DragMove needs the left mouse button to be down, which this MouseLeftButtonDown
            // handler ensures.
            this.DragMove();
        }

        void btn_close_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        private void DataGridHeaderCheckBox_Click(object sender, RoutedEventArgs e) {
            try {
                // Unlike CheckBox_Click, this sets every grid column, including the "Pos" column
                // and columns with a null header that have no row in the list.
                if ((sender as CheckBox).IsChecked == true) {
                    foreach (ColumnData item in colDatas) {
                        item.Check = true;
                    }

                    foreach (DataGridColumn c in pFQuote.myDataGrid.Columns) {
                        c.Visibility = Visibility.Visible;
                    }
                }
                else {
                    foreach (ColumnData item in colDatas) {
                        item.Check = false;
                    }

                    foreach (DataGridColumn c in pFQuote.myDataGrid.Columns) {
                        c.Visibility = Visibility.Collapsed;
                    }
                }
                // Same queue-then-start-or-resume step as CheckBox_Click, so both kinds of change
                // reach the owner the same way.
                pFQuote.WidgetColumnSizeChangeQueue.Enqueue("False");
                if (pFQuote.Widget_ColumnSizeChange == null)
                {
                    pFQuote.Widget_ColumnSizeChange = new Widget_ColumnSizeChange(pFQuote);
                    pFQuote.Widget_ColumnSizeChange.Start();
                }
                else
                {
                    pFQuote.Widget_ColumnSizeChange.Resume();
                }
            }
            catch (Exception ex) {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void myDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            
        }

        private void Button_Reset_Click(object sender, RoutedEventArgs e) {
            try {
                // Rows are checked first so the list shows all columns as visible before the
                // window closes.
                foreach (ColumnData item in colDatas) {
                    item.Check = true;
                }

                // Each default is read with an empty fallback and converted with ToString, so a
                // missing default is stored as an empty string.
                string def_ColumnVisible = Func.GetAppCommonDefaultProperty("TWFutureQuote_ColumnVisible", "").ToString();
                string def_ColumnOrder = Func.GetAppCommonDefaultProperty("TWFutureQuote_ColumnOrder", "").ToString();
                string def_ColumnWidth = Func.GetAppCommonDefaultProperty("TWFutureQuote_ColumnWidth", "").ToString();

                // All three properties are written, with false as the third argument, before the
                // owner's RestoreColumnSetting is called.
                Func.SetAppCommonProperty("TWFutureQuote_ColumnVisible", def_ColumnVisible, false);
                Func.SetAppCommonProperty("TWFutureQuote_ColumnOrder", def_ColumnOrder, false);
                Func.SetAppCommonProperty("TWFutureQuote_ColumnWidth", def_ColumnWidth, false);

                pFQuote.RestoreColumnSetting();

                // Close sits inside the try, so if any earlier step throws, the error is logged
                // and the window stays open.
                this.Close();
            }
            catch (Exception ex) {
                Func.SystemLogger(Define.LogStatus.ERROR, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
