/*
 * Code-behind for a WPF watch-list control that shows quote rows in myDataGrid and turns user
 * actions into framework messages, clipboard text, printing and column layout changes. Row
 * selection stores SelectedSymbol and broadcasts a ChangeSymbol message; the context menu handlers
 * then read SelectedSymbol, GroupName and the row collections to build symbol strings or send
 * chart, flash, order and function-bar requests. Column visibility, display order and frozen count
 * are written to app common properties, and saving is held back until RestoreColumnSetting has run
 * once so that a stored layout is not overwritten first. Quote API callbacks refresh row names,
 * track the connection state and queue clearing work on the UI dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using TCoreAPI;
using GarviRex;
using Define = I4Framework.Define;
using DataObject = TCoreAPI.DataObject;

namespace TWWatchList
{
    /// <summary>
    /// FQuote.xaml 的互動邏輯
    /// </summary>
    public partial class FQuote : UserControl
    {
        /// <summary>
        /// Opens the order box with 2 as its first argument for the clicked row's symbol and name.
        /// The button's Tag must carry the row's QuoteData; any other Tag ends in the catch block
        /// and is only logged.
        /// </summary>
        private void Ask_Btn_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens while the EnableOrderBox setting is "0".
            try
            {
                //判斷是否可以啟用下單面板
                if (EnableOrderBox.Equals("0"))
                {
                    return;
                }

                QuoteData quoteData = ((Button)sender).Tag as QuoteData;

                // When C3 still holds the localized label text rather than a value, an empty
                // string goes in that argument slot; otherwise C3's own text is passed through.
                if (quoteData.C3 == I4Framework.Func.GetResource("TWWatchList.k04", "賣價").ToString())
                {
                    ShowOrderBox(2, quoteData.Symbol, quoteData.C1, 1, 1, "", "", this);
                }
                else
                {
                    ShowOrderBox(2, quoteData.Symbol, quoteData.C1, 1, 1, quoteData.C3, "", this); // 委賣的時候
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Resets the dock-layout-changing counter and flag on every load, then finds this
        /// control's layout name once; a name already held is kept across later reloads.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                m_nDockLayoutChanging = 0;
                IsDockLayoutChanging = false;
                // Looks for the name by walking from the parent Grid, to that grid's parent
                // Control, to the Grid stored in its Tag, whose own Tag must be a string. Any
                // missing link leaves the name empty.
                if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                {
                    var dock = this.Parent as Grid;
                    if (dock != null)
                    {
                        var main = (dock.Parent as Control)?.Tag as Grid;
                        if (main != null)
                        {
                            var layoutName = main.Tag as string;
                            if (layoutName != null)
                            {
                                m_sMyLayoutName = layoutName;
                            }
                        }
                    }
                    // If walking the tree gave no name, asks for it with a
                    // DockTrader_GetLayoutName background message instead.
                    if (string.IsNullOrWhiteSpace(m_sMyLayoutName))
                    {
                        I4Framework.Func.SendMessage(this, Define.MessageType.GetBackgroundData, null, "DockTrader_GetLayoutName");
                    }
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Refreshes the display name (C1) of every row from QuoteAPI.GetSymbolName, for example
        /// after the symbol lookup table has been reloaded.
        /// </summary>
        private void QuoteAPI_OnSymbolLookupUpdate()
        {
            foreach (var item in quoteDatas)
            {
                item.C1 = QuoteAPI.GetSymbolName(item.Symbol);
            }
        }

        /// <summary>
        /// Makes the selected row the control's current symbol and broadcasts it as a ChangeSymbol
        /// foreground message. With no selected QuoteData it returns early and SelectedSymbol keeps
        /// its old value.
        /// </summary>
        private void myDataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            try
            {
                QuoteData quoteData = myDataGrid.SelectedItem as QuoteData;
                if (quoteData == null) return;
                // SelectedSymbol is set before the message is sent; the context-menu handlers
                // below read it rather than the grid selection.
                SelectedSymbol = quoteData.Symbol;

                DataObject symbolData = new DataObject();
                symbolData.SecurityType = Convert.ToString(quoteData.Security_Type);
                symbolData.Exchange = quoteData.Exchange;
                symbolData.Security = quoteData.Security;
                symbolData.SecurityName = quoteData.C1;
                symbolData.Month = quoteData.Month;
                symbolData.CallPut = quoteData.CallPut;
                symbolData.StrikePrice = quoteData.StrikePrice;
                // Side is fixed to "None" and Price is taken from the row's C4 column.
                symbolData.Side = "None";
                symbolData.Price = quoteData.C4;
                // The outgoing symbol goes through CheckMXFHotSymbol together with the row's
                // month, so it can differ from SelectedSymbol; StrParam carries this control's
                // layout name with it.
                symbolData.Symbol = CheckMXFHotSymbol(quoteData.Symbol, quoteData.Month);
                symbolData.StrParam = m_sMyLayoutName;

                I4Framework.Func.SendMessage(this, Define.MessageType.ForegroundData, symbolData, "ChangeSymbol");
             }
            catch (Exception ex)
            { I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }
        /// <summary>
        /// 調整DataGrid
        /// </summary>
        /// <param name="dataGrid"></param>
        private void ResizeDataGridColumn(DataGrid dataGrid)
        {
            // First pass: each visible column, except indexes 0, 11 and 12, is switched to Auto
            // width and measured, and the measured widths are summed into all.
            double all = 0;
            for (int i = 0; i < dataGrid.Columns.Count; i++)
            {
                // 跳过这些列
                if (i == 0 || i == 11 || i == 12 || i == 12)
                {
                    continue;
                }
                if (dataGrid.Columns[i].Visibility != Visibility.Collapsed)
                {
                    dataGrid.Columns[i].Width = DataGridLength.Auto;                                        

                    // UpdateLayout makes ActualWidth reflect the new Auto width before it is read;
                    // it runs a layout pass once per column.
                    dataGrid.UpdateLayout();

                    all += dataGrid.Columns[i].ActualWidth;
                }
            }
            
            // Second pass turns each visible column, except indexes 0, 3, 4, 10, 11 and 12, into a
            // star width equal to its share of the first-pass total. Columns 3, 4 and 10 count in
            // that total but keep their Auto width.
            for (int i = 0; i < dataGrid.Columns.Count; i++)
            {
                // 跳过这些列
                if (i == 0 || i == 10 || i == 11 || i==3 ||i==4 || i==12 || dataGrid.Columns[i].Visibility == Visibility.Collapsed)
                {
                    continue;
                }
                double now = dataGrid.Columns[i].ActualWidth;
                // Example: measured widths 100, 50 and 50 give all = 200 and star factors 0.5,
                // 0.25 and 0.25, so the columns keep a 2:1:1 ratio when the grid resizes.
                dataGrid.Columns[i].Width = new DataGridLength(now / all, DataGridLengthUnitType.Star);
            }
        }

        /// <summary>
        /// Builds the grid's context menu.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            // The menu is created before the try block, so if a step throws, the items added so
            // far are still returned and the error is only logged.
            ContextMenu cm = new ContextMenu();
            try
            {
                // item7 toggles frozen columns; subitem_Click parses Tag.ToString(), so its int
                // Tag of 1 is what makes the toggle run.
                MenuItem item7 = new MenuItem();
                item7.Header = I4Framework.Func.GetResource("TWWatchList.ToolTip.k01", "").ToString();
                item7.Tag = 1;
                item7.FontSize = 14;
                item7.Click += subitem_Click;
                Image item7Image = new Image();
                // The lock icon is loaded from the Images folder under AppDictionariesAPath and
                // shown at 18 by 18.
                item7Image.Source = (ImageSource)I4Framework.Func.GetImageFromFile(this, I4Framework.Prop.AppDictionariesAPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png, true);
                item7Image.Height = 18;
                item7Image.Width = 18;
                item7.Icon = item7Image;

                MenuItem item1 = new MenuItem();
                item1.Header = I4Framework.Func.GetResource("TWWatchList.k18", "Column Setting").ToString();
                item1.Tag = "1";
                item1.FontSize = 14;
                item1.Click += item1_Click;

                MenuItem item6 = new MenuItem();                
                item6.Header = I4Framework.Func.GetResource("TWWatchList.k51", "CopyLineSymbol").ToString();
                item6.Tag = "1";
                item6.FontSize = 14;
                item6.Click += item6_Click;

                MenuItem item7_1 = new MenuItem();
                item7_1.Header = I4Framework.Func.GetResource("TWWatchList.k52", "CopyPageSymbol").ToString();
                item7_1.Tag = "1";
                item7_1.FontSize = 14;
                item7_1.Click += item7_Click;

                MenuItem item11 = new MenuItem();
                item11.Header = I4Framework.Func.GetResource("TWWatchList.k56", "复制本行商品RTD标签").ToString();
                item11.Tag = 1;
                item11.FontSize = 14;
                item11.Click += item11_Click;

                MenuItem item12 = new MenuItem();
                item12.Header = I4Framework.Func.GetResource("TWWatchList.k57", "复制分类全部商品RTD标签").ToString();
                item12.Tag = 1;
                item12.FontSize = 14;
                item12.Click += item12_Click;

                MenuItem item13 = new MenuItem();
                item13.Header = I4Framework.Func.GetResource("TWWatchList.k63", "移除自選").ToString();
                item13.Tag = 1;
                item13.FontSize = 14;
                item13.Click += item13_Click;

                MenuItem item14 = new MenuItem();
                item14.Header = I4Framework.Func.GetResource("TWWatchList.k69", "加入功能列").ToString();
                item14.Tag = 1;
                item14.FontSize = 14;
                item14.Click += item14_Click;

                // Final order: copy row, copy page, the optional RTD pair, remove (item13),
                // separator, freeze toggle, column settings, separator, add to function bar,
                // separator, then Print, chart, Flash and Order.
                cm.Items.Add(item6);
                cm.Items.Add(item7_1);
                // The RTD items appear only when the global permanent value EnableRTD is "1"; it
                // is read while the menu is built, so a change only shows in menus built later.
                if (I4Framework.Func.GetAppGlobalPermanentData("EnableRTD", "0", false).ToString().Equals("1"))
                {
                    cm.Items.Add(item11);
                    cm.Items.Add(item12);
                }
                cm.Items.Add(item13);
                cm.Items.Add(new Separator());
                cm.Items.Add(item7);
                cm.Items.Add(item1);
                cm.Items.Add(new Separator());
                cm.Items.Add(item14);
                // Print, chart (MCOPENCHART), Flash and order of the selected symbol.
                cm.Items.Add(new Separator());
                // Each tuple pairs a header with its click handler; the chart item's header comes
                // from the strTVChart field instead of a resource lookup.
                foreach (var entry in new (string Header, RoutedEventHandler Click)[] {
                    (I4Framework.Func.GetResource("TWWatchList.Print", "Print").ToString(), item3_Click), (strTVChart, item5_Click),
                    (I4Framework.Func.GetResource("TWWatchList.Flash", "Flash").ToString(), item8_Click), (I4Framework.Func.GetResource("TWWatchList.Order", "Order").ToString(), item10_Click) })
                {
                    MenuItem item = new MenuItem { Header = entry.Header, Tag = 1, FontSize = 14 };
                    item.Click += entry.Click;
                    cm.Items.Add(item);
                }
            }
            catch (Exception ex)
            { I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace); }
            return cm;
        }

        /// <summary>
        /// Toggles frozen columns for a menu item whose Tag is 1. If any columns are frozen,
        /// frozenColumnIndex is reset to -1 so the count becomes 0; otherwise the count becomes
        /// frozenColumnIndex + 1.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (int.Parse((sender as MenuItem).Tag.ToString()) == 1)
                {
                    if (myDataGrid.FrozenColumnCount > 0)
                    {
                        frozenColumnIndex = -1;
                    }
                    // Example: with nothing frozen and frozenColumnIndex 2, three columns freeze;
                    // a second click unfreezes them all.
                    myDataGrid.FrozenColumnCount = frozenColumnIndex + 1;
                    
                    // The new count is saved as TWWatchList_FrozenColumn.
                    I4Framework.Func.SetAppCommonProperty("TWWatchList_FrozenColumn", myDataGrid.FrozenColumnCount.ToString());
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends an OrderBox_PlaceOrder request for SelectedSymbol with quantity "1" and side "2";
        /// the symbol is not checked for empty here.
        /// </summary>
        private void item10_Click(object sender, RoutedEventArgs e)
        {
            DataObject td = new DataObject();
            td.Symbol = SelectedSymbol;
            td.Qty = "1";
            td.Side = "2";
            I4Framework.Func.SendMessage(this, Define.MessageType.GetFrontgroudDataResult, td, "OrderBox_PlaceOrder");
        }

        /// <summary>
        /// Registers the selected symbol with an I4_AddSymbol message when one is set, then always
        /// sends an I4_ExecApp request from the Application object.
        /// </summary>
        private void item8_Click(object sender, RoutedEventArgs e)
         {                          
             if (SelectedSymbol != "")
             {
                 DataObject td = new DataObject();
                 td.Symbol = SelectedSymbol;
                 I4Framework.Func.SendMessage(this, Define.MessageType.GetBackgroundData, td, "I4_AddSymbol");
             }
                                 
             // The request is the text "A00026", a "?" and the symbol, so with no selection it
             // ends right after the "?".
             I4Framework.Func.SendMessage(System.Windows.Application.Current, Define.MessageType.GetBackgroundData, "A00026" + "?" + SelectedSymbol, "I4_ExecApp");
                           
         }

        /// <summary>
        /// Publishes an MCOPENCHART topic for the selected symbol after GetRealSymbolString has
        /// rewritten its long segments; param is a by-ref output that nothing here reads.
        /// </summary>
        private void item5_Click(object sender, RoutedEventArgs e)
        {
            object param = null;
            QuoteAPI.TopicPublish("MCOPENCHART", 1, GetRealSymbolString(SelectedSymbol), ref param);
        }

        /// <summary>
        /// Re-runs the two-pass proportional column sizing on myDataGrid.
        /// </summary>
        private void item_Click(object sender, RoutedEventArgs e)
        {
            ResizeDataGridColumn(myDataGrid);
        }

        /// <summary>
        /// Opens the modal column settings window.
        /// </summary>
        private void item1_Click(object sender, RoutedEventArgs e)
        {
            ShowSettingWindow();
        }

        /// <summary>
        /// Sends the selected row's C0 value, not its Symbol, as a DockTrader_TitleBarQuote
        /// request; with no selected row nothing is sent.
        /// </summary>
        private void item14_Click(object sender, RoutedEventArgs e)
        {
            QuoteData quoteData = myDataGrid.SelectedItem as QuoteData;
            if (quoteData != null)
            {
                DataObject td = new DataObject();
                td.Symbol = quoteData.C0;
                I4Framework.Func.SendMessage(this, Define.MessageType.GetBackgroundData, td, "DockTrader_TitleBarQuote");
            }
        }
        private void item3_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Prints the grid only if the user confirms the print dialog.
                PrintDialog print = new PrintDialog();

                if (print.ShowDialog() == true)
                {
                    Size pageSize = new Size(print.PrintableAreaWidth, print.PrintableAreaHeight);

                    // The grid is measured and arranged to the printer's printable area, offset
                    // 5,5, so PrintVisual renders it at page size; the job title comes from
                    // resource TWWatchList.k15.
                    myDataGrid.Measure(pageSize);
                    myDataGrid.Arrange(new Rect(5, 5, pageSize.Width, pageSize.Height));

                    print.PrintVisual(myDataGrid, I4Framework.Func.GetResource("TWWatchList.k15").ToString());
                }  
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds a two-line tab-separated block for pasting one symbol as spreadsheet RTD
        /// formulas. The first line is a leading tab and the RTDHeader labels; the second is a
        /// System cell with the TCSystemName value, then one formula per RTDList entry.
        /// </summary>
        private string GetCopyToRTD(string symbol)
        {
            string result = "";

            string servername = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();            

            // The leading tab leaves the first header cell empty so the labels line up above the
            // formula columns after the System cell.
            result += "\t";
            // 複製Header名
            for (int i = 0; i < RTDHeader.Count; i++)
            {
                // 最後一項不加入tab
                if (i != RTDHeader.Count - 1)
                {
                    result += RTDHeader[i] + "\t";
                }
                else
                {
                    result += RTDHeader[i] + Environment.NewLine;
                }

            }

            string currentDirPath = I4Framework.Prop.AppManagerPath.Replace("\\", "\\\\");            
            result += "=RTD(\"IRTDQ\",,\"System\",\""+ servername +"\")" + "\t";

            // 複製商品名            
            for (int i = 0; i<RTDList.Count; i++)
            {
                // 最後一項不加入tab
                if (i!=RTDList.Count -1)
                {
                    // Each RTDList entry is appended directly after the symbol, so the entry text
                    // must complete the formula. Example: symbol X with entries a and b gives two
                    // cells that start =RTD("IRTDQ",,"Xa and =RTD("IRTDQ",,"Xb. With an empty
                    // RTDList the second line has no closing newline.
                    result += "=RTD(\"IRTDQ\",,\"" + symbol + RTDList[i] + "\t";
                } else
                {                    
                    result += "=RTD(\"IRTDQ\",,\"" + symbol + RTDList[i] + Environment.NewLine;
                }
                
            }            

            return result;
        }

        /// <summary>
        /// Copies the RTD block for SelectedSymbol as Unicode text; clipboard failures are logged.
        /// </summary>
        private void item11_Click(object sender, RoutedEventArgs e)
        {
            try
            {                               
            Clipboard.SetText(GetCopyToRTD(SelectedSymbol), TextDataFormat.UnicodeText);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 產生全部商品RTD標籤
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        private string GetCopyALLToRTD(string symbol)
        {
            // Same formula row as in GetCopyToRTD, but without the header line or System cell, so
            // that item12_Click can stack one row per symbol under a single header.
            string result = "";            
            // 複製商品名            
            for (int i = 0; i < RTDList.Count; i++)
            {
                // 最後一項不加入tab
                if (i != RTDList.Count - 1)
                {
                    result += "=RTD(\"IRTDQ\",,\"" + symbol + RTDList[i] + "\t";
                }
                else
                {
                    result += "=RTD(\"IRTDQ\",,\"" + symbol + RTDList[i] + Environment.NewLine;
                }

            }

            return result;
        }

        /// <summary>
        /// 產生Header字串
        /// </summary>
        /// <returns></returns>
        private string getcopyheader()
        {
            // Unlike GetCopyToRTD, the System cell here sits on its own line ending in a tab, and
            // the header line that follows has no leading tab.
            string result = "";
            string servername = I4Framework.Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();
            string currentDirPath = I4Framework.Prop.AppManagerPath.Replace("\\", "\\\\");

            result = "=RTD(\"IRTDQ\",,\"System\",\"" + servername + "\")" + "\t" + Environment.NewLine;
            for (int i = 0; i < RTDHeader.Count; i++)
            {
                // 最後一項不加入tab
                if (i != RTDHeader.Count - 1)
                {
                    result += RTDHeader[i] + "\t";
                }
                else
                {
                    result += RTDHeader[i] + Environment.NewLine;
                }

            }

            return result;
        }

        /// <summary>
        /// 複製全部商品RTD
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void item12_Click(object sender, RoutedEventArgs e)
        {
            // Collects the Symbol of every row in quoteDatas into listRTD; the list is replaced on
            // each click.
            try
            {
                // 複製全部RTD
                listRTD = new List<string>();
                foreach (QuoteData quoteData in quoteDatas)
                {
                    listRTD.Add(quoteData.Symbol);
                }

                if (listRTD == null)
                {
                    return;
                }
                string result = "";
                result = getcopyheader();
                              
                // Only the text before the first comma of each symbol goes into the formulas; the
                // header is followed by one formula row per row of the grid.
                foreach (string element in listRTD)
                {
                    string element1 = element.Split(',')[0];
                    result += GetCopyALLToRTD(element1);
                }

                Clipboard.SetText(result, TextDataFormat.UnicodeText);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Copies the display form of SelectedSymbol from GetCopyString; an unmatched symbol copies
        /// an empty string.
        /// </summary>
        private void item6_Click(object sender, RoutedEventArgs e)
        {           
            try
            {
                Clipboard.SetDataObject(GetCopyString(SelectedSymbol));
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Copies every row of background_data, not quoteDatas, one GetCopyString result per line;
        /// each line, the last one included, ends in "\n".
        /// </summary>
        private void item7_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string result = "";
                foreach (QuoteData quoteData in background_data)
                {
                    result += GetCopyString(quoteData.Symbol) + "\n";
                }
                Clipboard.SetDataObject(result);
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Rewrites each dot-separated segment longer than 5 characters, not only the last one: it
        /// becomes HOT when GroupName is exactly "HOT"; otherwise, for symbols not containing
        /// "TC.S", its first two characters are dropped.
        /// </summary>
        private string GetRealSymbolString(string symbol)
        {
            string result = "";
            string[] split = symbol.Split('.');
            for (int i = 0; i < split.Count(); i++)
            {
                if (split[i].Length > 5 && GroupName.Equals("HOT"))
                    split[i] = "HOT";
                else if (split[i].Length > 5 && !symbol.Contains("TC.S"))
                    split[i] = split[i].Substring(2);

                // Example: TC.F.TWF.TXF.ABCDEF gives TC.F.TWF.TXF.HOT in group HOT and
                // TC.F.TWF.TXF.CDEF elsewhere; a TC.S symbol keeps its segments.
                result += (i == 0) ? split[i] : "." + split[i];
            }

            return result;
        }

        /// <summary>
        /// Turns an internal dotted symbol into its display form; symbols with three or fewer
        /// dot-separated parts return an empty string, and any exception is logged and also returns
        /// an empty string.
        /// </summary>
        private string GetCopyString(string symbol)
        {
            try
            {

                string result = "";

                // 因為要判斷是否為大台到期
                string month_1 = "";

                // Check is true when GroupName contains "hot" in any letter case; month_1 then
                // takes the third comma-separated field of GroupName, or the whole GroupName when
                // it has fewer than three fields.
                bool Check = GroupName.IndexOf("hot", StringComparison.OrdinalIgnoreCase) >= 0 ? true : false;

                if (Check)
                {
                    string[] split = GroupName.Split(',');
                    if (split.Length >= 3)
                    {
                        month_1 = split[2];
                    }
                    else
                    {
                        month_1 = GroupName;
                    }                   
                }


                string[] split_1 = symbol.Split('.');
                if (split_1.Count() > 3)
                {
                    // 複製股票
                    if (symbol.IndexOf("TC.S") > -1)
                    {
                        // Stock example: TC.S.EX.ABCD becomes ABCD.EX, so only the third and
                        // fourth parts are used.
                        result = split_1[3] + "." + split_1[2];

                    }
                    else
                    {
                        // TC.F.TWF.TXF.HOT
                        for (int i = 2; i < split_1.Count(); i++)
                        {
                            // Other symbols start at the third part and join the middle parts with
                            // dots; the last part follows a space. Example: TC.F.TWF.TXF.HOT gives
                            // TWF.TXF HOT.
                            if (i == 2)
                                result += split_1[i];
                            else if (i == split_1.Count() - 1)
                            {
                                // A last part longer than 5 characters is replaced by month_1 in a
                                // hot group, or else loses its first two characters, matching
                                // GetRealSymbolString.
                                if (split_1[i].Length > 5 & Check)                                
                                    result += " " + month_1;
                                else if (split_1[i].Length > 5)
                                    result += " " + split_1[i].Substring(2);
                                else
                                    result += " " + split_1[i];
                            }
                            else
                            {
                                result += "." + split_1[i];
                            }
                        }
                    }
                }

                return result;
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return "";
        }

        private void ShowSettingWindow()
        {
            try
            {
                // The window receives this control and is shown modally, so the method returns
                // only after it closes.
                ColumnSettingWindow f = new ColumnSettingWindow(this);
                f.ShowDialog();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Stores two comma lists indexed by column position: visibility as 1 or 0, and
        /// DisplayIndex. Before RestoreColumnSetting has run it does nothing, so early events
        /// cannot overwrite the stored layout with defaults.
        /// </summary>
        private void SaveColumnSetting()
        {
            if (!this.IsRestoreColumnsDone)
            {
                return;
            }

            List<int> columnOrder = new List<int>();
            List<int> columnVisible = new List<int>();
            int max = myDataGrid.Columns.Count;
            for (int i = 0; i < myDataGrid.Columns.Count; i++)
            {
                var column = myDataGrid.Columns[i];
                if (column == null)
                {
                    columnVisible.Add(0);
                    // A null column is saved as hidden, with a placeholder order counting down
                    // from the column count.
                    columnOrder.Add(max--);
                }
                else
                {
                    columnVisible.Add((column.Visibility == Visibility.Visible) ? 1 : 0);
                    // Example: three visible columns shown in the order 0, 2, 1 save "1,1,1" and
                    // "0,2,1".
                    columnOrder.Add(myDataGrid.Columns[i].DisplayIndex);
                }
            }
            I4Framework.Func.SetAppCommonProperty("TWWatchList_ColumnVisible", string.Join(",", columnVisible.ToArray()));
            I4Framework.Func.SetAppCommonProperty("TWWatchList_ColumnOrder", string.Join(",", columnOrder.ToArray()));
        }

        private void RestoreColumnSetting()
        {
            // Empty visibility entries are dropped but the order list is split as stored, so the
            // two lists are matched by position.
            var columnVisible = I4Framework.Func.GetAppCommonProperty("TWWatchList_ColumnVisible", "").ToString().Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            var columnOrder = I4Framework.Func.GetAppCommonProperty("TWWatchList_ColumnOrder", "").ToString().Split(',');

            int max = columnVisible.Length;

            // Applies no more entries than there are stored values or grid columns; an empty
            // stored value changes no columns but still marks the restore as done.
            for (int i = 0; i < columnVisible.Length && i < myDataGrid.Columns.Count; i++)
            {
                var column = myDataGrid.Columns[i];
                if (column != null)
                {
                    column.Visibility = columnVisible[i].Equals("1") ? Visibility.Visible : Visibility.Collapsed;
                    int index = max--;
                    Int32.TryParse(columnOrder[i], out index);
                    column.DisplayIndex = index;
                }
            }
            // From here on SaveColumnSetting is allowed to persist changes.
            this.IsRestoreColumnsDone = true;
        }

        /// <summary>
        /// Reads ColumnSettingWindow.colDatas, makes exactly the columns whose header text is a
        /// checked, non-blank name visible, hides all others, then saves the layout.
        /// </summary>
        public void ModifyColumnSetting()
        {
            try
            {
                List<string> ColumnsCheckForDisplay = new List<string>();
                foreach (var colData in ColumnSettingWindow.colDatas)
                {
                    if (colData.Check && !string.IsNullOrWhiteSpace(colData.Name))
                    {
                        ColumnsCheckForDisplay.Add(colData.Name);
                    }
                }
                for (int i = 0; i < myDataGrid.Columns.Count; i++)
                {
                    var column = myDataGrid.Columns[i];
                    if (column != null)
                    {
                        string columnHeader = column.Header?.ToString();

                        // A column with no header text is matched under the localized K-Bar name,
                        // so the settings list can show it by that name.
                        if (string.IsNullOrWhiteSpace(columnHeader))
                        {
                            columnHeader = I4Framework.Func.GetResource("TWWatchList.k19", "K-Bar").ToString();
                        }

                        if (ColumnsCheckForDisplay.Contains(columnHeader))
                        {
                            column.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            column.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                // This save is skipped if RestoreColumnSetting has not run yet.
                this.SaveColumnSetting();
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends the clicked row's security fields as an AlertSetting request; CallPut and
        /// StrikePrice are sent empty, and the button's Tag must be the row's QuoteData.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            QuoteData quoteData = (sender as Button).Tag as QuoteData;

            DataObject dataObject = new DataObject();
            dataObject.SecurityType = Convert.ToString(quoteData.Security_Type);
            dataObject.Security = quoteData.Security;
            dataObject.SecurityName = quoteData.C1;
            dataObject.Month = quoteData.Month;
            dataObject.CallPut = string.Empty;
            dataObject.StrikePrice = string.Empty;

            dataObject.Exchange = quoteData.Exchange;
            dataObject.Symbol = quoteData.Symbol;

            I4Framework.Func.SendMessage(this, Define.MessageType.GetFrontgroudDataResult, dataObject, "AlertSetting");
        }

        /// <summary>
        /// Depth-first search of the visual tree: each child is tested before its own descendants,
        /// and earlier siblings' subtrees before later ones. It returns the first ScrollViewer
        /// found, or null if there is none.
        /// </summary>
        private ScrollViewer GetScrollbar(DependencyObject dep)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dep); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(dep, i);

                if (child != null && child is ScrollViewer)
                {
                    return child as ScrollViewer;
                }

                ScrollViewer sub = GetScrollbar(child);
                if (sub != null)
                {
                    return sub;
                }
            }

            return null;
        }

        /// <summary>
        /// Selection is queued on the control's Dispatcher, so this can be called from a thread
        /// other than the UI thread; the row changes only when the queued work runs.
        /// </summary>
        public void SelectSymbol(string targetSymbol)
        {
            try
            {
                if (targetSymbol != "")
                {
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
                    {
                        try
                        {
                            // Selects, scrolls to and focuses the first row whose Symbol matches
                            // exactly; with no match the selection is left unchanged.
                            foreach (QuoteData item in myDataGrid.Items)
                            {
                                if (item.Symbol.Equals(targetSymbol))
                                {
                                    myDataGrid.SelectedItem = item;
                                    myDataGrid.ScrollIntoView(myDataGrid.SelectedItem);
                                    myDataGrid.Focus();
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });
                }
                else
                {
                    // An empty target selects the first row, if there is one, without scrolling.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (ThreadStart)delegate ()
                    {
                        try
                        {
                            if (myDataGrid.Items.Count > 0)
                            {
                                myDataGrid.SelectedItem = myDataGrid.Items[0];
                                myDataGrid.Focus();
                            }
                        }
                        catch (Exception ex)
                        {
                            I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles quote API command callbacks: type 2 reports connection status codes and type 3
        /// carries a text message to log; other types are ignored.
        /// </summary>
        public void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            switch (MsgType)
            {
                case 2://Connected
                    switch (MsgCode)
                    {
                        case 1://CONNSTATUS_READY
                            // Refreshes position data and then the combo only on a change from
                            // disconnected to ready, so repeated ready notices do not reload.
                            if (bConnected == false)
                            {
                                bConnected = true;
                                DoPositionDataUpdate();
                                DoChangeCombo();
                            }
                            break;
                        case 0://CONNSTATUS_DISCONNECTED
                            // Clearing the flag lets the next ready notice run the reload again.
                            bConnected = false;
                            break;
                        case 5://與Server的連線被清掉
                            I4Framework.Func.SystemLogger(Define.LogStatus.Info, this, "我被清盤了 " + MsgString);//清盤訊息
                            // ExchangeClear is queued at ContextIdle priority with the server's
                            // message, and its errors are logged inside the queued work.
                            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, (ThreadStart)delegate ()
                            {
                                try
                                {
                                    ExchangeClear(MsgString);
                                }
                                catch (Exception ex)
                                {
                                    I4Framework.Func.SystemLogger(Define.LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
                                }
                            });
                            break;
                        default:
                            break;
                    }
                    break;
                case 3://Message                               
                    I4Framework.Func.SystemLogger(Define.LogStatus.Info, this, MsgString);

                    break;
                default:
                    break;
            }
        }
    }
}
