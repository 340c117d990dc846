/*
 * A dialog that lists the parent control's columns as checkable rows so the user can choose which
 * ones are visible. When the window loads, it rebuilds its row collection from the parent's name
 * and visibility lists. OK hands the whole window to the parent's ModifyColumnSetting and then
 * closes the dialog with a true result. A header checkbox sets every row at once, and template
 * parts supply close and drag behaviour.
 */
using I4Framework;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TWQueryMargin
{
    /// <summary>
    /// ColumnSetting.xaml 的互動邏輯
    /// </summary>
    public partial class ColumnSettingWindow : Window
    {
        private UserControl parent;

        /// <summary>
        /// The data grid's ItemsSource in the constructor, so it is cleared and refilled rather
        /// than reassigned, which would leave the grid bound to the old instance.
        /// </summary>
        public ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();

        public ColumnSettingWindow(UserControl p)
        {
            InitializeComponent();

            this.parent = p;

            // Expects Application.Current.MainWindow to exist when this dialog is created.
            this.Icon = Application.Current.MainWindow.Icon;

            this.myDataGrid.ItemsSource = colDatas;

            this.btn_cancel.Click += this.btn_cancel_Click;
            this.btn_ok.Click += this.btn_ok_Click;

            // Rows are built on Loaded, so they reflect the parent's settings at the moment the
            // window is shown.
            this.Loaded += ColumnSettingWindow_Loaded;
        }

        private void ColumnSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.ReloadColumns();
        }

        private void ReloadColumns()
        {
            try
            {
                colDatas.Clear();

                // Only a UserControl1 parent fills the list; any other UserControl leaves it
                // empty.
                if (this.parent is UserControl1 form)
                {
                    // "OB" selects the OB name and visibility lists; any other value uses the
                    // default pair.
                    if (form.SelectMarginType == "OB")
                    {
                        for (int i = 0; i < form.col_nameOB.Count; i++)
                        {
                            string name = form.col_nameOB[i];
                            bool check = true;
                            // Only "0" means hidden, so "1" or "2" both give a checked row; the
                            // visibility list is read by the same index and must be at least as
                            // long as the name list.
                            if (form.col_visibleOB[i] == "0")
                            {
                                check = false;
                            }

                            colDatas.Add(new ColumnData(name, check, true));
                        }
                    }
                    else
                    {
                        for (int i = 0; i < form.col_name.Count; i++)
                        {
                            string name = form.col_name[i];
                            bool check = true;
                            if (form.col_visible[i] == "0")
                            {
                                check = false;
                            }

                            colDatas.Add(new ColumnData(name, check, true));
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                // A failure is only logged, and rows added before it stay in the grid.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            if (parent is UserControl1 form)
            {
                // The parent is called before DialogResult is set, because setting it closes the
                // dialog.
                form.ModifyColumnSetting(this);
            }

            this.DialogResult = true;
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Button Control Interface 초기화 함수 입니다
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Both template parts are optional; a template without them gives no close button or
            // title-bar drag.
            Button button = this.GetTemplateChild("PART_Close") as Button;
            if (button != null)
            {
                button.Click += new RoutedEventHandler(this.btn_close_Click);
            }
            Border border = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (border != null)
            {
                border.MouseLeftButtonDown += new MouseButtonEventHandler(this.bdr_MouseLeftButtonDown);
            }
        }

        /// <summary>
        /// Windows Title Bar를 이용하여 Windows 화면을 이동시킬 수 있습니다
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Windows 화면을 종료합니다
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// CheckBox 전체 선택/취소 처리를 위한 이벤트 메서드입니다.
        /// </summary>
        /// <param name="sender">생성하다 구성 요소로 이벤트를 전송한 개체에 대한 정보를 포함 하는 개체</param>
        /// <param name="e">클릭하다 라우팅된 이벤트에 대한 정보가 포함 되어 있는 개체</param>
        private void DataGridHeaderCheckBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A null (indeterminate) state falls to the else branch and unchecks every row.
            if ((sender as CheckBox).IsChecked == true)
            {
                foreach (var item in colDatas)
                {
                    item.Check = true;
                }
            }
            else
            {
                foreach (var item in colDatas)
                {
                    item.Check = false;
                }
            }
        }
    }
}
