/*
 * Exports the rows shown in the owning control's data grid to a CSV file the user picks, from a
 * small custom-chrome dialog. The header row and every data row are built keyed by each column's
 * DisplayIndex, so the output follows the on-screen column order. The view model's
 * objectType_Export decides whether hidden columns are skipped, and the window applies a
 * configured font size to the view model. Closing is cancelled and the window is only hidden, so
 * one instance is shown again and again and its first-show work runs once.
 */
using Define = I4Framework.Define;
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace TWOrderReport
{
    /// <summary>
    /// Interaction logic for ExportExcelWindow.xaml
    /// </summary>
    public partial class ExportExcelWindow : Window
    {
        /// <summary>
        /// Owning control; the export reads its dataGrid columns and its reportDatas rows.
        /// </summary>
        UserControl1 Parent;
              
        public ExportExcelWindowViewModel ViewModel;

        /// <summary>
        /// Base name for the suggested file; ".csv" is appended when the save dialog opens.
        /// </summary>
        string m_strFileName = null;

        public ExportExcelWindow(UserControl1 userControl, string FileName)
        {
            try
            {
                this.Parent = userControl;
                m_strFileName = FileName;
                InitializeComponent();
                // The view model must exist before SetSystemFontSize runs, because that method
                // writes to ViewModel; the back reference lets the view model reach this window.
                this.DataContext = new ExportExcelWindowViewModel();
                this.ViewModel = this.DataContext as ExportExcelWindowViewModel;
                this.ViewModel.parent = this;

                SetSystemFontSize();
                this.IsVisibleChanged += ExportExcelWindow_IsVisibleChanged;
                this.Closing += ExportExcelWindow_Closing;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Because closing only hides the window, visibility toggles many times; this flag makes
        /// the title get composed on the first show only.
        /// </summary>
        bool m_bIsFirstLoaded = true;
        private void ExportExcelWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                if (this.Visibility == Visibility.Visible)
                {
                    if (m_bIsFirstLoaded)
                    {
                        m_bIsFirstLoaded = false;

                        // The title is three resource lookups joined with no separator.
                        string mainTitle = Func.GetResource("ExportExcelWindow.MainTitle.01", "將").ToString()
                                + Func.GetResource("ExportExcelWindow.MainTitle.TWOrderReport", "委託回報").ToString()
                                + Func.GetResource("ExportExcelWindow.MainTitle.02", "匯出至 Excel").ToString();

                        this.TextBlock_MainTitle.Text = mainTitle;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public void SetSystemFontSize() 
        {
            try
            {
                // Font size applies only when EnableFontSize is "1"; FontSize "1", "2" and "3"
                // pick the small, medium and large common properties, and any other choice falls
                // back to 13.
                if (Func.GetAppGlobalPermanentData("EnableFontSize", "0", false).ToString().Equals("1"))
                {
                    string fontSizeString = Func.GetAppGlobalPermanentData("FontSize", "1", false).ToString();

                    string fontSize = null;

                    if (fontSizeString.Equals("1"))
                    {
                        fontSize = Func.GetAppCommonProperty("DockTrader.FontSize.Small", "13").ToString(); ;
                    }
                    else if (fontSizeString.Equals("2"))
                    {
                        fontSize = Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString(); ;
                    }
                    else if (fontSizeString.Equals("3"))
                    {
                        fontSize = Func.GetAppCommonProperty("DockTrader.FontSize.Large", "13").ToString(); ;
                    }

                    if (!string.IsNullOrEmpty(fontSize))
                    {
                        // TryParse leaves 0 when the configured value is not numeric, and that 0
                        // is still assigned.
                        int iFontSize = 0;
                        int.TryParse(fontSize, out iFontSize);
                        ViewModel.SystemFontSize = iFontSize;
                    }
                    else
                    {
                        ViewModel.SystemFontSize = 13;
                    }
                }
                else
                {
                    ViewModel.SystemFontSize = 13;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Cancelling the close and hiding keeps this instance alive, so every Close() call in this
        /// class only hides the window.
        /// </summary>
        private void ExportExcelWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                this.Hide();
                e.Cancel = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        public override void OnApplyTemplate()
        {
            try
            {
                // The close button and title bar come from the window template, so their handlers
                // can only be attached once the template is applied; missing parts are skipped.
                Button ButtonClose = this.GetTemplateChild("PART_Close") as Button;
                if (ButtonClose != null)
                {
                    ButtonClose.Click += Button_Close_Click;
                }

                Border WindowTitle = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (WindowTitle != null)
                {
                    WindowTitle.MouseLeftButtonDown += Border_Move_MouseLeftButtonDown;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Button_Close_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Border_Move_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                DragMove();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Button_ExportExcel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string exportString = null;
                StringBuilder stringBuilder = new StringBuilder();

                // Header texts keyed by DisplayIndex, so output order matches what the user sees,
                // not the order of the Columns collection.
                Dictionary<int, string> exportColumn = new Dictionary<int, string>();
                foreach (DataGridColumn c in Parent.dataGrid.Columns)
                {
                    // objectType_Export 1 exports only visible columns; any other value includes
                    // hidden ones.
                    if(ViewModel.objectType_Export == 1 && c.Visibility != Visibility.Visible) continue;

                    string header = c.Header == null ? "" : c.Header.ToString();

                    // Columns with no header are left out here, and because rows emit only indices
                    // found in exportColumn, their cells are dropped too.
                    if (!string.IsNullOrEmpty(header))
                    {
                        exportColumn.Add(c.DisplayIndex, header);
                    }
                }

                // Walks display positions 0 to Count-1 in ascending order to emit headers left to
                // right.
                for (int i = 0; i < Parent.dataGrid.Columns.Count; i++)
                {
                    if (exportColumn.ContainsKey(i))
                    {
                        if (stringBuilder.Length == 0)
                        {
                            stringBuilder.Append(exportColumn[i]);
                        }
                        else
                        {
                            stringBuilder.Append("^" + exportColumn[i]);
                        }
                    }
                }

                exportString = stringBuilder.ToString();
                // Each "^" separator becomes a quote-comma-quote, so headers A and B give A^B and
                // then "A","B" with outer quotes.
                exportString = "\"" + exportString.Replace("^", "\",\"") + "\"";


                
                foreach (ReportData data in Parent.reportDatas)
                {
                    StringBuilder singlestringBuilder = new StringBuilder();
                    Dictionary<int, string> exportData = new Dictionary<int, string>();

                    bool isCombo = false;
                    // A row with both SymbolA and SymbolB set is a two-leg combo, whose product
                    // and side cells get both legs.
                    if (!string.IsNullOrEmpty(data.SymbolA) && !string.IsNullOrEmpty(data.SymbolB))
                    {
                        isCombo = true;
                    }

                    foreach (DataGridColumn c in Parent.dataGrid.Columns)
                    {
                        if (ViewModel.objectType_Export == 1 && c.Visibility != Visibility.Visible) continue;
                        string dataString = null;

                        DataGridTextColumn column1 = c as DataGridTextColumn;
                        if (column1 != null)
                        {
                            Binding b = column1.Binding as Binding;
                            if (b != null && b.Path != null)
                            {
                                string columnName = b.Path.Path;

                                // A text column bound with an empty path still takes its position,
                                // as a single-space cell.
                                if (string.IsNullOrEmpty(columnName))
                                {
                                    exportData.Add(c.DisplayIndex, " ");
                                    continue;
                                }

                                // The cell value is read by reflection using the binding path as a
                                // property name on ReportData; commas are removed, so 1,000
                                // becomes 1000.
                                object o = data.GetType().GetProperty(columnName).GetValue(data, null);
                                if (o != null)
                                {
                                    dataString = o.ToString().Replace(",", "");
                                }
                            }
                        }
                        else
                        {
                            DataGridTemplateColumn column2 = c as DataGridTemplateColumn;
                            if (column2 != null)
                            {
                                // Template columns have no binding to read, so SortMemberPath
                                // serves as the property name.
                                string columnName = column2.SortMemberPath;
                                if (string.IsNullOrEmpty(columnName))
                                {
                                    exportData.Add(c.DisplayIndex, " ");
                                    continue;
                                }
                                object o = data.GetType().GetProperty(columnName).GetValue(data, null);
                                if (o != null)
                                {
                                    dataString = o.ToString().Replace(",", "");
                                }
                            }
                        }


                        // The column is identified by comparing the cell value to the row's
                        // ProductName, Product and BuySell values; the first match is replaced
                        // with the two legs joined by "|".
                        if(isCombo && !string.IsNullOrEmpty(dataString))
                        {
                            if(dataString.Equals(data.ProductName))
                            {
                                dataString = data.ProductNameA + "|" + data.ProductNameB;
                            }
                            else if (dataString.Equals(data.Product))
                            {
                                dataString = data.ProductA + "|" + data.ProductB;
                            }
                            else if (dataString.Equals(data.BuySell))
                            {
                                // A leg that differs from the literal in the comparison gets three
                                // leading spaces before the legs are joined.
                                string str1 = data.BuySell1.Equals("買") ? data.BuySell1 : "   " + data.BuySell1;
                                string str2 = data.BuySell2.Equals("買") ? data.BuySell2 : "   " + data.BuySell2;
                                dataString = str1 + "|" + str2;
                            }

                        }

                        // Null or empty values become a single space.
                        if (string.IsNullOrEmpty(dataString))
                        {
                            dataString = " ";
                        }

                        exportData.Add(c.DisplayIndex, dataString);
                    }

                    for (int i = 0; i < Parent.dataGrid.Columns.Count; i++)
                    {

                        // A cell is written only when its position has both a header and a value,
                        // keeping data columns aligned with the header row.
                        if (exportColumn.ContainsKey(i) && exportData.ContainsKey(i))
                        {
                            if (singlestringBuilder.Length == 0)
                            {
                                singlestringBuilder.Append(exportData[i]);
                            }
                            else
                            {
                                singlestringBuilder.Append("^" + exportData[i]);
                            }
                        }
                    }

                    string dataString2 = singlestringBuilder.ToString();
                    dataString2 = "\"" + dataString2.Replace("^", "\",\"") + "\"";

                    // Inside the quoted cell, "|" becomes CRLF, so a combo cell X|Y becomes a
                    // two-line cell X then Y; rows themselves are separated by "\n".
                    dataString2 = dataString2.Replace("|", "\r\n");
                    exportString = exportString + "\n" + dataString2;
                }
                    
                
                // Cancelling the dialog skips the write, but the window still closes.
                System.Windows.Forms.SaveFileDialog saveDialog = new System.Windows.Forms.SaveFileDialog();
                saveDialog.Filter = "CSV File|*.csv";
                saveDialog.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                saveDialog.Title = Func.GetResource("TWDealReport.k03", "Export CSV").ToString();
                saveDialog.FileName = m_strFileName + ".csv";
                if (saveDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // The whole text is written in one call with UTF-8 encoding.
                    System.IO.File.WriteAllText(saveDialog.FileName, exportString, Encoding.UTF8);
                }

                Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void RadioButton_Export_View_Checked(object sender, RoutedEventArgs e)
        {
        }
        private void RadioButton_Export_All_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void TextBlock_RadioTitle_ExportView_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Pressing the label text checks the matching radio button.
                RadioButton_Export_View.IsChecked = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        private void TextBlock_RadioTitle_ExportAll_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                RadioButton_Export_All.IsChecked = true;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
