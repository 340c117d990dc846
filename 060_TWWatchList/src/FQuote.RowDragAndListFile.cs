/*
 * Lets the user reorder watch-list rows by dragging them, act on a row from its price cells or
 * chart icon, and maintain the group sections of the UTF-8 list file. A left-button press records
 * the row index and this instance's hash code in static fields. The drop handler reads those
 * fields back, moves the item in quoteDatas, and rewrites the group's symbol keys. The group
 * dialog, remove-settled and reset handlers rewrite the same file. Each change then calls
 * StoreWatchList and SetUserConfig, and the file is read through TCoreAPI.Util section/key calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace TWWatchList
{
    public partial class FQuote : UserControl
    {
        /// <summary>
        /// Matches both MouseButtonEventArgs.GetPosition and DragEventArgs.GetPosition, so the
        /// press and drop handlers can pass their method group to GetCurrentRowIndex and reuse one
        /// hit-test.
        /// </summary>
        public delegate System.Windows.Point GetPosition(IInputElement element);

        /// <summary>
        /// Static, so the value is shared by every FQuote instance; the drop handler compares it
        /// with its own hash code and ignores rows dragged in from another instance.
        /// </summary>
        private static int m_nDragHashCode = -1;
        /// <summary>
        /// Grid row index captured on mouse press; -1 means no drag source, and the drop handler
        /// then does nothing.
        /// </summary>
        private static int m_nDragRowIndex = -1;
        private void myDataGrid_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TCoreAPI.DataObject mydataobject = new TCoreAPI.DataObject();
            try
            {
                // Presses whose original source is a Border return before any selection, drag or
                // symbol broadcast happens.
                if (e != null)
                    if (e.OriginalSource != null)
                        if (e.OriginalSource is System.Windows.Controls.Border)
                        {
                            return;
                        }

                Guard.NotNull(e, nameof(e));
                // A null OriginalSource casts to null, so dep stays null and the cell check below
                // is skipped.
                DependencyObject dep = (DependencyObject)e.OriginalSource;
                if (dep != null)
                {
                    // Only a press whose original source is the cell itself is tested here;
                    // presses on elements inside a cell reach the header comparison after the tree
                    // walk below.
                    DataGridCell datagridcell = dep as DataGridCell;
                    if (datagridcell != null &&
                        datagridcell.Column != null &&
                        datagridcell.Column.Header.ToString() == I4Framework.Func.GetResource("TWWatchList.k60", "功能").ToString())
                    {
                        return;
                    }
                }
                //排除點選到Image
                if (dep is System.Windows.Controls.Image)
                    return;

                // 记录初次选中的行索引
                m_nDragHashCode = this.GetHashCode();
                // Returns -1 when the pointer is over no realized row, e.g. empty space below the
                // last row.
                m_nDragRowIndex = GetCurrentRowIndex(e.GetPosition);
                if (m_nDragRowIndex < 0)
                {
                    return;
                }
                // 设置当前行为选择行
                myDataGrid.SelectedIndex = m_nDragRowIndex;
                // 获取选中的行的数据
                QuoteData movingRow = myDataGrid.Items[m_nDragRowIndex] as QuoteData;
                if (movingRow == null)
                {
                    return;
                }
                DragDropEffects dde = DragDropEffects.Move;
                // DoDragDrop blocks until the drag ends, so every following step, including the
                // order box and the symbol broadcast, runs only after the drop or cancel has
                // finished.
                if (DragDrop.DoDragDrop(myDataGrid, movingRow, dde)
                    != DragDropEffects.None)
                {
                    // 拖拽后，重新设置当前选择行
                    myDataGrid.SelectedItem = movingRow;
                }

                // The data object is filled here but is only sent at the end of the method, after
                // the try block, when nothing returned early and no exception was thrown.
                mydataobject.Symbol = CheckMXFHotSymbol(movingRow.Symbol, movingRow.Month);
                mydataobject.SecurityName = movingRow.C1;
                mydataobject.StrParam = m_sMyLayoutName;

                //找到DataGridCell
                while (dep != null && !(dep is DataGridCell) && !(dep is System.Windows.Controls.Primitives.DataGridColumnHeader))
                    dep = VisualTreeHelper.GetParent(dep);

                if (dep == null)
                    return;

                if (dep is DataGridCell)
                {
                    DataGridCell cell = dep as DataGridCell;
                    //找到DataGridRow
                    while (dep != null && !(dep is System.Windows.Controls.DataGridRow))
                        dep = VisualTreeHelper.GetParent(dep);

                    if (dep == null)
                        return;


                    // Only bound columns are handled; a press in any other column type returns and
                    // no symbol is broadcast.
                    DataGridBoundColumn column = cell.Column as DataGridBoundColumn;
                    if (column == null)
                        return;

                    myDataGrid.CurrentColumn = myDataGrid.ColumnFromDisplayIndex(column.DisplayIndex);
                    // Sort arrows are stripped so a sorted header such as "買價▲" still equals the
                    // resource text.
                    string display = myDataGrid.CurrentColumn.Header.ToString().Replace("▲", "").Replace("▼", "");
                    // The cell's column decides the action: the last-price column opens the order
                    // box with no price, and the bid and ask columns pass that row's price.
                    if (display == I4Framework.Func.GetResource("TWWatchList.k05", "成交價").ToString())//成交價
                    {
                        //這邊顯示成交價的買賣
                        ShowOrderBox(2, movingRow.Symbol, movingRow.C1, 1, 1, "", "", this);
                    }
                    else if (display == I4Framework.Func.GetResource("TWWatchList.k03", "買價").ToString())//買價
                    {
                        // A "-" placeholder price is sent as an empty string in the data object,
                        // but the raw C2 value is still passed to ShowOrderBox.
                        mydataobject.Price = (movingRow.C2.Equals("-")) ? "" : movingRow.C2;
                        ShowOrderBox(2, movingRow.Symbol, movingRow.C1, 1, 2, movingRow.C2, "", this);
                    }
                    else if (display == I4Framework.Func.GetResource("TWWatchList.k04", "賣價").ToString())//賣價
                    {
                        mydataobject.Price = (movingRow.C3.Equals("-")) ? "" : movingRow.C3;
                        ShowOrderBox(2, movingRow.Symbol, movingRow.C1, 1, 1, movingRow.C3, "", this);
                    }
                    else if (display == I4Framework.Func.GetResource("TWWatchList.k60", "功能").ToString())//功能
                    {
                        // Opens a chart component for the row's symbol by message; unlike the
                        // image handler, this message does not include the layout name.
                        I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.SendUniversalData
                            , $"{strTVChart},https://charts.example/tvc/ {movingRow.Symbol}", "DockTrader_NewComponent");
                    }
                }
            }
            catch (Exception ex)
            {
                // On any exception the method logs and returns, so no I4_ChangeSymbol message is
                // sent.
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
                return;
            }

            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.SendUniversalData, mydataobject, "I4_ChangeSymbol");
            TCoreAPI.Logger.Debug(this, "1 send I4_ChangeSymbol " + mydataobject.Symbol);
        }

        /// <summary>
        /// Linear scan of all rows; the first row whose bounds contain the pointer wins.
        /// </summary>
        private int GetCurrentRowIndex(GetPosition pos)
        {
            int curIndex = -1;
            for (int i = 0; i < myDataGrid.Items.Count; i++)
            {
                DataGridRow itm = GetRowItem(i);
                if (itm != null)
                {
                    if (GetMouseTargetRow(itm, pos))
                    {
                        curIndex = i;
                        break;
                    }
                }
            }
            return curIndex;
        }
        /// <summary>
        /// Returns null while containers are still being generated, and ContainerFromIndex returns
        /// null for rows that are virtualized off screen, so GetCurrentRowIndex skips both cases.
        /// </summary>
        private DataGridRow GetRowItem(int index)
        {
            if (myDataGrid.ItemContainerGenerator.Status
                != System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                return null;
            }
            return myDataGrid.ItemContainerGenerator.ContainerFromIndex(index)
            as DataGridRow;
        }

        /// <summary>
        /// Bounds and pointer are both taken relative to the row, so the test works no matter where
        /// the row sits in the grid.
        /// </summary>
        private bool GetMouseTargetRow(Visual theTarget, GetPosition position)
        {
            Rect rect = VisualTreeHelper.GetDescendantBounds(theTarget);
            System.Windows.Point point = position((IInputElement)theTarget);
            return rect.Contains(point);
        }

        private void myDataGrid_Drop(object sender, DragEventArgs e)
        {
            // Rejects drops unless this same instance recorded the press; the static field could
            // hold another instance's value.
            if (m_nDragHashCode != this.GetHashCode())
            {
                return;
            }
            if (m_nDragRowIndex < 0)
            {
                return;
            }
            // The drop position is hit-tested the same way as the press position; dropping on
            // empty space or on the source row changes nothing.
            int dropIndex = GetCurrentRowIndex(e.GetPosition);
            if (dropIndex < 0)
            {
                return;
            }
            if (dropIndex == m_nDragRowIndex)
            {
                return;
            }

            // sort data list
            QuoteData moveitem = quoteDatas[m_nDragRowIndex];
            // Grid row indices are used directly on quoteDatas, so the grid's item order must
            // match the list. Example: [A,B,C,D,E] with drag 1 and drop 3 gives [A,C,D,E] after
            // RemoveAt, then [A,C,D,B,E] after Insert, so B lands on row 3.
            quoteDatas.RemoveAt(m_nDragRowIndex);
            quoteDatas.Insert(dropIndex, moveitem);

            // clear old sink
            for (int i = 0; i < quoteDatas.Count; i++)
            {
                // First pass writes a null value for every symbol key of the selected group, which
                // the code labels clearing the old entries.
                QuoteData data = quoteDatas[i];
                string grpName = Group_combo.SelectedItem.ToString();
                // Group sections in the file carry a trailing dot, so the combo text is normalised
                // to that form before each write.
                if (!grpName.EndsWith("."))
                    grpName += ".";
                TCoreAPI.Util.WriteString(grpName, data.Symbol, null, ListFilePath_utf8, "utf-8");
            }

            // add to sink
            for (int i = 0; i < quoteDatas.Count; i++)
            {
                // Second pass writes each symbol back with value "1", walking the list in its new
                // order.
                QuoteData data = quoteDatas[i];
                string grpName = Group_combo.SelectedItem.ToString();
                if (!grpName.EndsWith("."))
                    grpName += ".";
                TCoreAPI.Util.WriteString(grpName, data.Symbol, "1", ListFilePath_utf8, "utf-8");
            }

            // store
            StoreWatchList();

            // set to app config
            SetUserConfig();
        }

        private void btnGroupSetting_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                List<string> nameList = new List<string>();
                Dictionary<string, string> nameDict = new Dictionary<string, string>();
                // Sections whose names differ only by their dots collapse to one group name; e.g.
                // "Tech" and "Tech." both become "Tech", and only the first one's keys are kept.
                var sec_names = TCoreAPI.Util.ReadSections(ListFilePath_utf8);
                if (sec_names != null)
                {
                    foreach (String name in sec_names)
                    {
                        String gn = name.Trim(new char[] { '.' });
                        String[] keys = TCoreAPI.Util.ReadKeys(name, ListFilePath_utf8);
                        String key_con = "";
                        if (keys != null)
                        {
                            // Each group's symbol keys are joined with commas, e.g. keys 2330 and
                            // 2317 become "2330,2317".
                            key_con = string.Join(",", keys);
                        }
                        if (!nameDict.ContainsKey(gn))
                        {
                            nameList.Add(gn);
                            nameDict.Add(gn, key_con);
                        }

                    }
                }

                GroupSettingWindow groupsetwindow = new GroupSettingWindow(this, nameList, nameDict);
                var result = groupsetwindow.ShowDialog();
                // A null or true dialog result rebuilds the combo; a false result skips the
                // rebuild, but the store and config calls below still run.
                if (result == null || result == true)
                {
                    int sIdx = Group_combo.SelectedIndex;
                    Group_combo.Items.Clear();
                    // Index 0 of the combo is always this resource entry, and the groups follow
                    // from index 1.
                    Group_combo.Items.Add(I4Framework.Func.GetResource("TWWatchList.w01", null).ToString());
                    for (int j = 0; j < nameList.Count; j++)
                    {
                        string n = nameList[j];
                        string tempgrpName = n;
                        if (!tempgrpName.EndsWith("."))
                            tempgrpName += ".";
                        // Writes each group name read from the file before the dialog, with null
                        // key and value.
                        TCoreAPI.Util.WriteString(tempgrpName, null, null, ListFilePath_utf8, "utf-8");   //先新增群組
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_SYSTEM, this, "[btnGroupSetting_Click] write to ini grpName=" + n);
                    }
                    // The combo is refilled from the dialog's group rows, and each group's section
                    // is written with its recorded key and value "1", or with an empty key when it
                    // has none.
                    for (int n = 0; n < groupsetwindow.colDatas.Count; n++)
                    {
                        string tempgrpName = groupsetwindow.colDatas[n].GroupName;
                        Group_combo.Items.Add(tempgrpName);
                        string k = "";
                        if (groupsetwindow._dict_RecordGroup.ContainsKey(tempgrpName))
                        {
                            k = groupsetwindow._dict_RecordGroup[tempgrpName];
                        }
                        string grpName = tempgrpName;

                        if (!grpName.EndsWith("."))
                            grpName += ".";
                        if (!string.IsNullOrEmpty(k))
                        {
                            TCoreAPI.Util.WriteString(grpName, k, "1", ListFilePath_utf8, "utf-8");
                        }
                        else
                        {
                            TCoreAPI.Util.WriteString(grpName, "", "", ListFilePath_utf8, "utf-8");
                            TCoreAPI.Util.WriteString(grpName, "", null, ListFilePath_utf8, "utf-8");
                        }
                        I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_SYSTEM, this, "[btnGroupSetting_Click] Add Group:" + tempgrpName);
                    }

                    // Restores the previous selection only if that index still exists after the
                    // rebuild, otherwise selects the first entry.
                    if (sIdx < 0 || sIdx > Group_combo.Items.Count - 1)
                    {
                        Group_combo.SelectedIndex = 0;
                    }
                    else
                    {
                        Group_combo.SelectedIndex = sIdx;
                    }
                    TCoreAPI.DataObject dataobj = new TCoreAPI.DataObject();
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.SendUniversalData, dataobj, "DockTrader_ChangeWatchListGroup");

                }
                //儲存watchlist
                StoreWatchList();


                SetUserConfig();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_EXCEPTION,
                    this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Walking backwards keeps the indices of items not yet visited valid if
        /// removeSymbolFromList removes entries from quoteDatas.
        /// </summary>
        private void BtnRemoveSettle_Click(object sender, RoutedEventArgs e)
        {
            //這個方法只會用在已過期的watchlist移除功能
            for (int i = quoteDatas.Count - 1; i >= 0; i--)
            {
                QuoteData quote = quoteDatas[i];
                // A symbol whose name lookup returns null or empty is treated as settled and
                // removed.
                if (string.IsNullOrEmpty(QuoteAPI.GetSymbolName(quote.Symbol)))
                {
                    removeSymbolFromList(quote.Symbol);
                }
            }

            // store
            StoreWatchList();

            // set to app config
            SetUserConfig();
        }

        private void MyDataGrid_ColumnHeaderDragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {

        }

        private void MyDataGrid_ColumnHeaderDragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {

        }

        private void btnResetListOrder_Click(object sender, RoutedEventArgs e)
        {
            // Calls the selection handler with null arguments to reload the group, then strips the
            // sort arrow from the last sorted column header.
            Group_combo_SelectionChanged(null, null);
            if (oldcolumn != null)
            {
                oldcolumn.Header = oldcolumn.Header.ToString().Replace("▲", "").Replace("▼", "");

            }
        }
        private void Bid_Btn_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            try
            {
                // EnableOrderBox set to "0" turns off order boxes opened from these price cells.
                if (EnableOrderBox.Equals("0"))
                {
                    return;
                }
                // A sender that is not a TextBlock, or a Tag that is not QuoteData, throws here
                // and is only logged.
                QuoteData qd1 = (((TextBlock)sender).Tag as QuoteData);

                // When the cell text equals the column's header text, the order box opens with an
                // empty price instead of that text.
                if (qd1.C2 == I4Framework.Func.GetResource("TWWatchList.k03", "買價").ToString())//買價
                {
                    ShowOrderBox(2, qd1.Symbol, qd1.C1, 1, 2, "", "", this);
                }
                else
                {
                    ShowOrderBox(2, qd1.Symbol, qd1.C1, 1, 2, qd1.C2, "", this);
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_EXCEPTION,
                    this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Ask_Btn_Click(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

            try
            {
                if (EnableOrderBox.Equals("0"))
                {
                    return;
                }
                QuoteData qd1 = (((TextBlock)sender).Tag as QuoteData);

                // Same rule as the bid handler, applied to the ask text in C3.
                if (qd1.C3 == I4Framework.Func.GetResource("TWWatchList.k04", "賣價").ToString())//賣價
                {
                    ShowOrderBox(2, qd1.Symbol, qd1.C1, 1, 1, "", "", this);
                }
                else
                {
                    ShowOrderBox(2, qd1.Symbol, qd1.C1, 1, 1, qd1.C3, "", this); //賣價
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_EXCEPTION,
                    this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        private void Image_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // 檢查 sender 是否為 Image 並且該 Image 的 DataContext 為 QuoteData
                var image = sender as System.Windows.Controls.Image;
                // Clicks on an image not bound to a QuoteData do nothing.
                if (image?.DataContext is QuoteData movingRow)
                {
                    string symbol = movingRow.Symbol;
                    I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.SendUniversalData
                            , $"{strTVChart},https://charts.example/tvc/ {symbol},{m_sMyLayoutName}", "DockTrader_NewComponent");
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_EXCEPTION, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            // Set even after an exception, so the press never reaches the bubbling
            // MouseLeftButtonDown handlers.
            e.Handled = true;
        }

        /// <summary>
        /// Splits any key that holds several comma-separated symbols into one key per symbol with
        /// value "1" in the dot-suffixed section, then writes the combined key with a null value.
        /// Example: key "2330,2317" yields keys "2330" and "2317". Keys without a comma are left
        /// unchanged.
        /// </summary>
        private void CheckFile()
        {
            try {

                if (File.Exists(ListFilePath_utf8))
                {
                    String[] names = TCoreAPI.Util.ReadSections(ListFilePath_utf8);
                    if (names != null)
                    {
                        foreach (string s in names)
                        {
                            string[] keys = TCoreAPI.Util.ReadKeys(s, ListFilePath_utf8);                            
                            if (keys != null)
                            {
                                foreach (string skey in keys)
                                {
                                    string[] Symarray = skey.Split(',');
                                    if (Symarray.Length > 1)
                                    {
                                        foreach (string sym in Symarray)
                                        {
                                            string grpName = s;
                                            if (!grpName.EndsWith("."))
                                                grpName += ".";
                                            TCoreAPI.Util.WriteString(grpName, sym, "1", ListFilePath_utf8, "utf-8");
                                        }
                                        // Uses the section name as read, without the added dot, so
                                        // the null write targets the section the combined key was
                                        // found in.
                                        TCoreAPI.Util.WriteString(s, skey, null, ListFilePath_utf8, "utf-8");
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(I4Framework.Define.LogStatus.LOG_EXCEPTION,
                    this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Converts the Big5 list file to UTF-8 only once: if the UTF-8 file already exists, the
        /// method returns without reading the source.
        /// </summary>
        private void ConvertFileToUtf8()
        {
            string inputFile = ListFilePath;       // Big5 格式原始檔
            string outputFile = ListFilePath_utf8; // UTF-8 格式目標檔
            try
            {
                if (File.Exists(ListFilePath_utf8))
                {
                    return;
                }
                // 讀取 Big5 編碼文字檔
                string content;
                // A missing or unreadable source file throws here, and the catch only prints to
                // the console, so no UTF-8 file is created.
                using (var reader = new StreamReader(inputFile, System.Text.Encoding.GetEncoding("Big5")))
                {
                    content = reader.ReadToEnd();
                }

                // 寫入 UTF-8 編碼檔案
                using (var writer = new StreamWriter(outputFile, false, new System.Text.UTF8Encoding(false))) // false 表示不使用 BOM
                {
                    writer.Write(content);
                }

                Console.WriteLine("轉換完成！");
            }
            catch (Exception e)
            {
                Console.WriteLine("轉換時發生錯誤：" + e.Message);
            }
        }

        /// <summary>
        /// Sends the update-watch-list message with a null payload; every handler above that
        /// changes the list calls it after StoreWatchList.
        /// </summary>
        private void SetUserConfig()
        {
            I4Framework.Func.SendMessage(this, I4Framework.Define.MessageType.SendUniversalData, null, "DockTrader_UpdateWatchList");
        }

        /// <summary>
        /// Reloads the current group like the reset button, but leaves any sort arrow in the column
        /// header.
        /// </summary>
        private void btn_test_Click(object sender, RoutedEventArgs e)
        {
            Group_combo_SelectionChanged(null, null);
        }
    }
}
