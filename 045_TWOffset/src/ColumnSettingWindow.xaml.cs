/*
 * Shows the parent control's trading-grid columns as a checklist in a dialog and returns the
 * user's choice to that control, together with a value converter that picks a foreground brush
 * from an integer. On each Loaded event the window rebuilds the public static colDatas from the
 * parent's TradingData columns, which its own grid is bound to. OK calls the parent's
 * ModifyColumnSetting and then sets DialogResult to true. Cancel and the title-bar close button
 * end the dialog without calling the parent.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using I4Framework;
using System.Collections.ObjectModel;

namespace TWOffset
{
    /// <summary>
    /// ColumnSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ColumnSettingWindow : Window
    {
        /// <summary>
        /// Set only by the constructor; btn_ok_Click still tests it for null.
        /// </summary>
        private UserControl1 parent = null;
        /// <summary>
        /// Static, so every instance of the window shares this one list. It outlives the dialog and
        /// is reachable from outside the class.
        /// </summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();

        /// 引入图标,用于窗口标题栏
        public ColumnSettingWindow(UserControl1 p)
        {
            this.InitializeComponent();
            this.parent = p;
            this.Icon = Application.Current.MainWindow.Icon;
            this.myDataGrid.ItemsSource = colDatas;

            this.btn_cancel.Click += btn_cancel_Click;
            this.btn_ok.Click += btn_ok_Click;

            // The list is rebuilt on Loaded rather than in the constructor, so each showing
            // reflects the grid's current column visibility.
            this.Loaded += ColumnSettingWindow_Loaded;
        }

        void ColumnSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.ReloadColumns();
        }

        private void ReloadColumns()
        {
            try
            {
                // Cleared first because the collection is static; without this, a second opening
                // would append duplicate rows.
                colDatas.Clear();

                foreach (var col in parent.TradingData.Columns)
                {
                    // Only text and template columns are listed; any other column type in
                    // TradingData is skipped.
                    if (col is DataGridTextColumn t)
                    {
                        // Columns with no header, or whose header text is literally "null", are
                        // left out of the list.
                        if (t.Header != null && t.Header.ToString() != "null")
                        {
                            // The resource text is looked up again for every column and compared
                            // as a string. Example: with system name "FBUAT" and a header equal to
                            // k0111's text, the column is skipped.
                            if ((!((parent.m_strTCSystemName == "FB" || parent.m_strTCSystemName == "FBUAT") && t.Header.ToString() == (I4Framework.Func.GetResource("TWOffset.k0111", null)).ToString()))) //FB无改单功能
                            {
                                // The k0119 column is listed only for FB, FBUAT, CATHAY or
                                // CATHAYUAT. For any other system name, a column whose header
                                // matches is dropped.
                                if ((!((parent.m_strTCSystemName != "FB" && parent.m_strTCSystemName != "FBUAT" && parent.m_strTCSystemName != "CATHAY" && parent.m_strTCSystemName != "CATHAYUAT") && t.Header.ToString() == (I4Framework.Func.GetResource("TWOffset.k0119", null)).ToString()))) //仅FB与CATHAY有Group功能
                                {

                                    // The row starts checked only when the column is Visible, so
                                    // Hidden and Collapsed both give an unchecked row. The third
                                    // argument is always true.
                                    if (t.Visibility == Visibility.Visible)
                                    {
                                        colDatas.Add(new ColumnData(t.Header.ToString(), true, true));
                                    }
                                    else
                                    {
                                        colDatas.Add(new ColumnData(t.Header.ToString(), false, true));
                                    }
                                }

                            }
                        }
                    }
                    else if (col is DataGridTemplateColumn tp)
                    {
                        // This repeats the text-column filter exactly, so any change to the rules
                        // must be made in both branches.
                        if (tp.Header != null && tp.Header.ToString() != "null")
                        {
                            if ((!((parent.m_strTCSystemName == "FB" || parent.m_strTCSystemName == "FBUAT") && tp.Header.ToString() == (I4Framework.Func.GetResource("TWOffset.k0111", null)).ToString())))//FB无改单功能
                            {
                                if ((!((parent.m_strTCSystemName != "FB" && parent.m_strTCSystemName != "FBUAT" && parent.m_strTCSystemName != "CATHAY" && parent.m_strTCSystemName != "CATHAYUAT") && tp.Header.ToString() == (I4Framework.Func.GetResource("TWOffset.k0119", null)).ToString())))//仅FB与CATHAY有Group功能
                                {
                                    if (tp.Visibility == Visibility.Visible)
                                    {
                                        colDatas.Add(new ColumnData(tp.Header.ToString(), true, true));
                                    }
                                    else
                                    {
                                        colDatas.Add(new ColumnData(tp.Header.ToString(), false, true));
                                    }
                                }

                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged but not rethrown, which can leave colDatas only partly
                // filled.
                UserControl1.WriteLog(Define.LogStatus.错误, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            if (parent != null)
            {
                // When parent is null, the dialog still closes with true without applying
                // anything.
                parent.ModifyColumnSetting();
            }
            // Setting DialogResult closes the window and is valid only when it was opened with
            // ShowDialog.
            this.DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Edits to the check boxes stay in the static list until the next Loaded clears it,
            // but they are not passed to the parent.
            this.DialogResult = false;
            return;
        }

        /// <summary>
        /// Template parts are found by name; if a part is missing or has a different type, no
        /// handler is attached.
        /// </summary>
        public override void OnApplyTemplate()
        {
            if (this.GetTemplateChild("PART_Close") is Button btnclose)
                btnclose.Click += new RoutedEventHandler(btn_close_Click);
            if (this.GetTemplateChild("PART_TITLEBAR") is Border bdrTitle)
                bdrTitle.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
        }

        void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Like Cancel, this closes the window without calling ModifyColumnSetting.
            this.Close();
        }

        /// <summary>
        /// 点击全选
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DataGridHeaderCheckBox_Click(object sender, RoutedEventArgs e)
        {
            // A null IsChecked from a three-state box is treated the same as unchecked.
            if ((sender as CheckBox).IsChecked == true)
            {
                foreach (ColumnData cd in colDatas)
                {
                    cd.Check = true;
                }
            }
            else
            {
                foreach (ColumnData cd in colDatas)
                {
                    cd.Check = false;
                }
            }
        }
    }

    /// <summary>
    /// Only parameter "1" selects a themed brush; any other parameter gives red.
    /// </summary>
    internal class ForegroundColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Unboxing cast, so the bound value must be a boxed int.
            int val = (int)value;
            // Example: with parameter "1", a value of 1 gives OM_FG_Up, 2 gives OM_FG_Down, and 0
            // or 7 gives OM_FG_Par.
            if ((string)parameter == "1")
            {
                if (val == 0) return I4Framework.Func.GetResource("TWOffset.OM_FG_Par", null) as SolidColorBrush;
                if (val == 1) return I4Framework.Func.GetResource("TWOffset.OM_FG_Up", null) as SolidColorBrush;
                if (val == 2) return I4Framework.Func.GetResource("TWOffset.OM_FG_Down", null) as SolidColorBrush;

                return I4Framework.Func.GetResource("TWOffset.OM_FG_Par", null) as SolidColorBrush;
            }

            var b = Brushes.Red;
            return b;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding is one-way only.
            throw new NotSupportedException();
        }
    }
}
