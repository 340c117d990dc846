/*
 * Runs a dialog that lists the header columns of a SciDayTrendControl in a DataGrid bound to the
 * static colDatas list. The list is rebuilt from the header TextBlocks each time the window loads.
 * OK asks the control to apply its column setting and sets DialogResult, while Cancel and the
 * templated close button dismiss the window. Exceptions in these handlers are logged rather than
 * propagated.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using I4Framework;
using TWConsecutive;

namespace TWDayTrend
{
    /// <summary>
    /// ColumnSettingWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ColumnSettingWindow : Window
    {
        private SciDayTrendControl dayTrendControl;
        /// <summary>
        /// Static, so one list is shared by every instance of this window and outlives it;
        /// ReloadColumns clears it before refilling, so entries do not pile up across openings.
        /// </summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();

        public ColumnSettingWindow(SciDayTrendControl p)
        {
            this.InitializeComponent();
            this.dayTrendControl = p;
            // The window hosting the control becomes the owner, so the dialog stays above it.
            this.Owner = Window.GetWindow(p);
            this.Icon = Application.Current.MainWindow.Icon;
            myDataGrid.ItemsSource = colDatas;
            this.btn_cancel.Click += new RoutedEventHandler(this.btn_cancel_Click);
            this.btn_ok.Click += new RoutedEventHandler(this.btn_ok_Click);
            this.Loaded += new RoutedEventHandler(this.ColumnSettingWindow_Loaded);
        }

        private void Chk_Flash_Click(object sender, RoutedEventArgs e) { }



        private void ColumnSettingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            this.ReloadColumns();
        }

        /// <summary>
        /// Adds one entry per TextBlock child of the header, in child order, and skips other
        /// element types; the first flag is true only for a Visible TextBlock, and the second is
        /// always true. For example, headers A (Visible) and B (Collapsed) yield (A, true, true)
        /// and (B, false, true).
        /// </summary>
        private void ReloadColumns()
        {
            try
            {
                colDatas.Clear();
                foreach (object o in this.dayTrendControl.HeaderBorder.Children)
                {
                    TextBlock textBlock = o as TextBlock;
                    if (textBlock != null)
                    {
                        if (textBlock.Visibility == Visibility.Visible)
                            colDatas.Add(new ColumnData(textBlock.Text.ToString(), true, true));
                        else
                            colDatas.Add(new ColumnData(textBlock.Text.ToString(), false, true));
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e) { }

        /// <summary>
        /// ModifyColumnSetting runs before DialogResult is set; if it throws, the exception is
        /// logged, DialogResult stays unset and the dialog remains open.
        /// </summary>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.dayTrendControl != null)
                {
                    this.dayTrendControl.ModifyColumnSetting();
                }

                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// Wires the custom template's close button and title bar only when those named parts
        /// exist; a template without them leaves those behaviours unattached.
        /// </summary>
        public override void OnApplyTemplate()
        {
            Button button = this.GetTemplateChild("PART_Close") as Button;
            if (button != null)
                button.Click += new RoutedEventHandler(this.btn_close_Click);
            
            Border border = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (border != null)
                border.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.bdr_MouseLeftButtonDown);
        }

        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove needs the left mouse button to be held down, which is the case inside this
            // handler.
            DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Copies the header checkbox state onto every entry; an indeterminate (null) state falls
        /// to the else branch and clears all of them. A sender that is not a CheckBox throws, and
        /// the catch logs it.
        /// </summary>
        private void DataGridHeaderCheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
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
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.EXCEPTION, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
    }
}
