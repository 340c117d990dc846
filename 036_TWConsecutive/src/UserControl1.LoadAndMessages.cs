/*
 * Sets up a WPF trading panel when it loads, tears it down when it unloads, and routes framework
 * messages to it. On the first load it reads the host Tag and the parent Grid's DataContext, binds
 * both grids, builds the column context menu and registers for DockTrader and I4 messages. Symbol
 * requests go onto WidgetChangeSymbolOPT2Queue, and column resizes and reorders go onto
 * WidgetColumnSizeChangeQueue. Each queue's worker is created and started on first use and only
 * resumed after that. Much of the routing depends on m_sMyLayoutName, which is taken from the
 * visual tree or requested with DockTrader_GetLayoutName and set when a DockTrader_SetLayoutName
 * reply matches this control's hash code.
 */
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TWConsecutive
{
    /// <summary>
    /// UserControl1.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl1 : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Runs on every Loaded event, but the setup block runs only once per instance because of
        /// m_isInit. Later loads, such as those after a dock layout change, only reset the
        /// layout-change flags and try again to resolve the layout name.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // isLoaded2 is cleared again in UserControl_Unloaded; the Visible and Invisible
                // handlers log only while it is true.
                isLoaded2 = true;
                // Setting m_isInit first keeps a second Loaded event from binding the grids,
                // adding the cell style setters and registering the messages again.
                if (!m_isInit)
                {
                    m_isInit = true;

                    // With no Tag, m_classify keeps its current value.
                    if (this.Tag != null)
                    {
                        m_classify = this.Tag.ToString();
                    }

                    // Each comma-separated entry is one top-level classification that
                    // UpdateClassifyComboBox uses to fill cbSymbol.
                    classifyAry = m_classify.Split(new char[] { ',' });

                    UpdateClassifyComboBox();
                    dataGrid1.ItemsSource = ConditionList1;
                    dataGrid1.ContextMenu = CreateContentMenu();
                    dataGrid1.ContextMenuOpening += dataGrid1_ContextMenuOpening;

                    dataGrid2.ItemsSource = ConditionList2;
                    cbStrategy.SelectedIndex = 0;

                    // A host can pass a startup command through the parent Grid's DataContext as a
                    // plain string; other DataContext types are ignored here.
                    if (this.Parent != null && this.Parent is Grid)
                    {
                        string aCmd = (this.Parent as Grid).DataContext as string;
                        if (!string.IsNullOrWhiteSpace(aCmd))
                        {
                            // Seven comma fields select the symbol command path. Text without a
                            // comma is read as saved column settings: visible|order|width. Missing
                            // trailing parts leave the existing field values unchanged. The saved
                            // "lock,account[,legs]" setting is read by UserControl_DataContextChanged.
                            if (aCmd.Split(',').Length > 6)
                            {
                                TCoreAPI.DataObject x = new TCoreAPI.DataObject();
                                List<string> aS = aCmd.Split(',').ToList();
                                x.SecurityType = aS[0];
                                x.Symbol = aS[1];
                                x.CallPut = aS[2];
                                x.StrikePrice = aS[3];
                                x.Side = aS[4];
                                x.Qty = aS[5];
                                x.StrParam = aS[6];
                                // The queue is filled before the worker is started or resumed, so
                                // the worker finds the item waiting when it runs.
                                WidgetChangeSymbolOPT2Queue.Enqueue(x);
                                if (widget_ChangeSymbolOPT2 == null)
                                {
                                    widget_ChangeSymbolOPT2 = new Widget_ChangeSymbolOPT2(this);
                                    widget_ChangeSymbolOPT2.Start();
                                }
                                else
                                {
                                    widget_ChangeSymbolOPT2.Resume();
                                }
                            }
                            else if (!aCmd.Contains(','))
                            {
                                // For example, "a|b" sets the visible and order strings and leaves
                                // m_strColumnWidth unchanged.
                                List<string> aS = aCmd.Split('|').ToList();
                                if (aS.Count > 0)
                                {
                                    m_strColumnVisible = aS[0];
                                }
                                if (aS.Count > 1)
                                {
                                    m_strColumnOrder = aS[1];
                                }
                                if (aS.Count > 2)
                                {
                                    m_strColumnWidth = aS[2];
                                }
                            }
                        }
                    }

                    // Each column gets a new cell style based on its existing one. This keeps the
                    // column's current look and adds a SizeChanged handler to every cell, so any
                    // cell resize reaches dataGrid_Cell_SizeChanged.
                    foreach (var i in dataGrid1.Columns)
                    {
                        Style cellStyleNew = new Style(typeof(DataGridCell), i.CellStyle);
                        cellStyleNew.Setters.Add(new EventSetter(FrameworkElement.SizeChangedEvent, new SizeChangedEventHandler(dataGrid_Cell_SizeChanged)));
                        i.CellStyle = cellStyleNew;
                    }
                    // Runs after the DataContext column strings have been read, so those values
                    // are available when the saved layout is restored.
                    RestoreColumnSetting();

                    // Removing the handler before adding it keeps the subscription count at one.
                    dataGrid1.ColumnReordered -= OrderColumnReordered;
                    dataGrid1.ColumnReordered += OrderColumnReordered;

                    // Each of these subscriptions delivers messages to OnFrameworkMessageEx under
                    // the matching Group string.
                    Func.RegisterMessage(this, "I4_ChangeSymbol", false);
                    Func.RegisterMessage(this, "DockTrader_Visible", false);
                    Func.RegisterMessage(this, "DockTrader_Invisible", false);
                    Func.RegisterMessage(this, "DockTrader_PopupLayoutBegin", false);
                    // Comma-separated command: fields are SecurityType, Symbol, CallPut,
                    // StrikePrice, Side, Qty, StrParam in that order.
                    Func.RegisterMessage(this, "DockTrader_PopupLayoutEnd", false);
                    Func.RegisterMessage(this, "DockTrader_SetLayoutName", false);
                    Func.RegisterMessage(this, "DockTrader_ChangeAccount", false);
                    Func.RegisterMessage(this, "DockTrader_LayoutChanging", false);
                    Func.RegisterMessage(this, "DockTrader_ChangeSymbolOPT2", false);

                }
                // Both layout-change flags are reset on every load. UserControl_Unloaded sets
                // m_nDockLayoutChanging to 1 only when IsDockLayoutChanging was true at unload.
                m_nDockLayoutChanging = 0;
                IsDockLayoutChanging = false;
                // The layout name is looked for in this chain: parent Grid, then that Grid's
                // parent Control, then that Control's Tag as a Grid, then that Grid's Tag string.
                // A null anywhere along the chain leaves the name empty.
                if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
                {
                    var o = this.Parent as Grid;
                    if (o != null)
                    {
                        var c = (o.Parent as Control)?.Tag as Grid;
                        if (c != null)
                        {
                            var tag = c.Tag as string;
                            if (tag != null)
                            {
                                this.m_sMyLayoutName = tag;
                            }
                        }
                    }
                    // If the tree gives no name, the host is asked for it. The answer comes back
                    // as DockTrader_SetLayoutName and is accepted only when it carries this
                    // control's hash code.
                    if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
                    {
                        Func.SendMessage(this, MessageType.ExcuteCommand, null, "DockTrader_GetLayoutName");
                    }
                }

            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "UserControl_Loaded");
            }


        }

        /// <summary>
        /// Each cell size change adds one "change" entry to the queue that OrderColumnReordered
        /// also uses. The worker is created and started the first time and resumed after that. Many
        /// cell resizes therefore pile up as many queue entries for a single worker.
        /// </summary>
        private void dataGrid_Cell_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            try
            {
                WidgetColumnSizeChangeQueue.Enqueue("change");
                if (WiddgetColumnSizeChange == null)
                {
                    WiddgetColumnSizeChange = new Widget_ColumnSizeChange(this);
                    WiddgetColumnSizeChange.Start();
                }
                else
                {
                    WiddgetColumnSizeChange.Resume();
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, new string[]
                     {
                    ex.Message + Environment.NewLine + ex.StackTrace
                     });
            }
        }
        /// <summary>
        /// A column reorder queues the same "change" entry as a cell resize, so both kinds of
        /// column edit go through one worker.
        /// </summary>
        private void OrderColumnReordered(object sender, DataGridColumnEventArgs e)
        {
            try
            {
                // The handler is detached while it works and attached again at the end, so a
                // reorder caused during this work does not re-enter it.
                dataGrid1.ColumnReordered -= OrderColumnReordered;
                WidgetColumnSizeChangeQueue.Enqueue("change");
                if (WiddgetColumnSizeChange == null)
                {
                    WiddgetColumnSizeChange = new Widget_ColumnSizeChange(this);
                    WiddgetColumnSizeChange.Start();
                }
                else
                {
                    WiddgetColumnSizeChange.Resume();
                }
                dataGrid1.ColumnReordered += OrderColumnReordered;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Debug, this, new string[]
                     {
                    ex.Message + Environment.NewLine + ex.StackTrace
                     });
            }
        }

        private void dataGrid1_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "dataGrid1_ContextMenuOpening");
            }
        }

        /// <summary>
        /// Builds the grid's right-click menu. Each item's Tag is the case number that
        /// subitem_Click switches on: 1 for freezing columns and 2 for the column settings window.
        /// Headers come from resources, with the second string as the fallback text.
        /// </summary>
        public ContextMenu CreateContentMenu()
        {
            ContextMenu theContentMenu = new ContextMenu();
            try
            {
                // This item has its header, tag, font size, click handler and 18×18 icon set, but
                // it is not added to theContentMenu.Items.
                MenuItem theContentItem = new MenuItem();
                theContentItem.Header = Func.GetResource("TWConsecutive.FrozenColumn", "").ToString();
                theContentItem.Tag = 1;
                theContentItem.FontSize = dbFontsize;
                theContentItem.Click += subitem_Click;
                Image myImg = new Image();
                myImg.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/column_lock.png", System.Drawing.Imaging.ImageFormat.Png);
                myImg.Height = 18;
                myImg.Width = 18;
                theContentItem.Icon = myImg;


                // The item variable is reused for the second entry. This one, the column settings
                // entry, is added to the menu at the end of the block.
                theContentItem = new MenuItem();
                theContentItem.Header = Func.GetResource("TWConsecutive.ColumnSetting", "Column Setting").ToString();
                theContentItem.Tag = 2;
                theContentItem.FontSize = dbFontsize;
                theContentItem.Click += subitem_Click;
                myImg = new Image();
                myImg.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + "Images/tool.png", System.Drawing.Imaging.ImageFormat.Png);
                myImg.Height = 18;
                myImg.Width = 18;
                theContentItem.Icon = myImg;
                theContentMenu.Items.Add(theContentItem);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "CreateContentMenu");
            }

            // If loading an image or resource throws, the exception is logged and the menu is
            // still returned with whatever items were added before the failure.
            return theContentMenu;
        }

        /// <summary>
        /// Reads the clicked item's Tag as an int. A Tag that does not parse leaves nTag at 0,
        /// which falls to the default case and does nothing.
        /// </summary>
        private void subitem_Click(object sender, RoutedEventArgs e)//mnu right click
        {
            try
            {
                MenuItem mnu = (sender as MenuItem);
                int nTag = 0;
                int.TryParse(mnu.Tag.ToString(), out nTag);
                switch (nTag)
                {
                    case 1:  //凍結至該列
                        // Case 1 toggles. If any columns are frozen, frozenColumnIndex is forced
                        // to -1, so the count becomes -1 + 1 = 0 and freezing is turned off.
                        // Otherwise the count becomes frozenColumnIndex + 1; for example, an index
                        // of 2 freezes the first 3 columns.
                        if (dataGrid1.FrozenColumnCount > 0)
                        {
                            frozenColumnIndex = -1;
                        }
                        dataGrid1.FrozenColumnCount = frozenColumnIndex + 1;
                        // The resulting count is saved as an app-wide property under
                        // TWConsecutive_FrozenColumn.
                        Func.SetAppCommonProperty("TWConsecutive_FrozenColumn", dataGrid1.FrozenColumnCount.ToString());

                        break;
                    case 2:
                        // Gets the mouse position relative to the menu item and converts it to
                        // screen coordinates, so the settings window opens near the click.
                        Point posScreen1 = Mouse.GetPosition(mnu);
                        Point posScreen2 = mnu.PointToScreen(posScreen1);
                        ShowSettingWindow(posScreen2);
                        break;

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "subitem_Click");
            }


        }

        /// <summary>
        /// Places the window 70 to the left of and 100 above the given point. ShowDialog is modal
        /// and blocks this handler until the window closes.
        /// </summary>
        private void ShowSettingWindow(Point point)
        {
            try
            {
                ColumnSettingWindow window = new ColumnSettingWindow(this);
                window.Top = point.Y - 100;
                window.Left = point.X - 70;
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "ShowSettingWindow");
            }

        }


        /// <summary>
        /// Has two modes. With a parameter, it parses one saved leg string and sends it as a
        /// DockTrader_ChangeSymbolOPT2 command. Without one, it reads the saved string from the
        /// parent Grid's DataContext and calls itself with the legs part. Both modes run their work
        /// through Dispatcher.Invoke, which waits for the work to finish.
        /// </summary>
        private void ShowPositionSymbol(string strParamFromLayout = "")
        {
            if (!string.IsNullOrWhiteSpace(strParamFromLayout))
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        // The parameter needs at least six '^' parts, in the order leg1, leg2,
                        // side1, side2, qty, layout. Each leg is split on '.', and the first leg
                        // must have at least seven parts, because indexes 5 and 6 are read as
                        // call/put and strike.
                        var s1 = strParamFromLayout.Split('^');
                        if (s1.Length > 5)
                        {
                            var s1_ = s1[0].Split('.');
                            var s2_ = s1[1].Split('.');
                            if (s1_.Length > 6)
                            {

                                // Example: parts "a.b.c.d.e.C.100", "a.b.c.d.e.P.90", "B", "S",
                                // "1", "L1" give Symbol "a.b.c.d.e.C.100\na.b.c.d.e.P.90", CallPut
                                // "C\nP", StrikePrice "100\n90", Side "B\nS", Qty "1" and StrParam
                                // "L1".
                                TCoreAPI.DataObject x = new TCoreAPI.DataObject();
                                x.SecurityType = "102";
                                // The two legs are joined with "\n" because the
                                // DockTrader_ChangeSymbolOPT2 handler accepts only symbols that
                                // split into more than one part on '\n'.
                                x.Symbol = s1[0] + "\n" + s1[1];
                                x.CallPut = s1_[5] + "\n" + s2_[5];
                                x.Side = s1[2] + "\n" + s1[3];
                                x.StrikePrice = s1_[6] + "\n" + s2_[6];
                                x.Qty = s1[4];
                                // StrParam holds the saved layout name. The handler queues the
                                // object only if this matches m_sMyLayoutName.
                                x.StrParam = s1[5];

                                // Sends the object straight to this control's own handler rather
                                // than through the framework, so only this instance receives it.
                                this.OnFrameworkMessageEx(this, MessageType.ExcuteCommand, x, "DockTrader_ChangeSymbolOPT2");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        WriteLog(string.Format("{0}", ex), true, "ShowPositionSymbol");
                    }


                });
                return;
            }
            // When there is no parameter, only the part after the last '|' in the DataContext is
            // used, and only if that part contains a comma. Its third comma field is the legs
            // string.
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    if (this.Parent != null && this.Parent is Grid && (this.Parent as Grid).DataContext != null)
                    {
                        string aCmd = (this.Parent as Grid).DataContext as string;
                        if (aCmd != null)
                        {
                            var s = aCmd.Split('|');
                            if (s.Length > 0 && s.Last().Contains(","))
                            {
                                s = s.Last().Split(',');
                                if (s.Count() > 2 && !string.IsNullOrWhiteSpace(s[2]))
                                {
                                    // s[2] is the saved legs part, "leg1^leg2^side1^side2^qty^layout",
                                    // restored as UserControl_DataContextChanged restores it (an
                                    // empty part would come back to this path).
                                    ShowPositionSymbol(s[2]);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("{0}", ex), true, "ShowPositionSymbol");
                }
            });
        }

        /// <summary>
        /// Marks the control as unloaded and notes whether the unload happened during a dock layout
        /// change. Full teardown runs only when the control has no parent and QuoteAPI is set.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                isLoaded2 = false;
                if (this.IsDockLayoutChanging)
                {
                    this.m_nDockLayoutChanging = 1;
                }

                // Teardown warns about running rows, unregisters the messages, releases
                // connections on a separate thread and finally clears gridMain.
                if (this.Parent == null && QuoteAPI != null)
                {
                    // Shows at most one notice, for the first row whose StartStatus is true. The
                    // loop breaks after the dialog, and also breaks without showing it if the new
                    // dialog's checkbox is already checked.
                    foreach (var i in dataGrid1.Items)
                    {
                        if ((i as ConditionRowData).StartStatus)
                        {
                            var dlgInfo = new InfoDialog();
                            if (dlgInfo.ChkShowNextTime.IsChecked.Value)
                                break;
                            dlgInfo.Owner = Application.Current.MainWindow;
                            dlgInfo.tbMsg.Text = Func.GetResource("TWConsecutive.MsgBox.k17", "關閉視窗,洗價功能仍會在背景執行").ToString();
                            dlgInfo.ChkShowNextTime.Visibility = Visibility.Visible;
                            dlgInfo.txtShowNextTime.Visibility = Visibility.Visible;
                            dlgInfo.txtShowNextTime.Text = Func.GetResource("TWConsecutive.MsgBox.k18", "下次不再提示").ToString();
                            dlgInfo.btnOk.Margin = new Thickness(0);
                            dlgInfo.ShowDialog();
                            break;
                        }
                    }

                    // Unregistration must come before the child controls are cleared, so that no
                    // framework message reaches the control while it is being taken apart.
                    Func.UnRegisterMessage(this, "I4_ChangeSymbol");
                    Func.UnRegisterMessage(this, "DockTrader_LastSymbol");
                    Func.UnRegisterMessage(this, "DockTrader_Visible");
                    Func.UnRegisterMessage(this, "DockTrader_Invisible");
                    Func.UnRegisterMessage(this, "DockTrader_PopupLayoutBegin");
                    Func.UnRegisterMessage(this, "DockTrader_PopupLayoutEnd");
                    Func.UnRegisterMessage(this, "DockTrader_SetLayoutName");
                    Func.UnRegisterMessage(this, "DockTrader_LayoutChanging");
                    Func.UnRegisterMessage(this, "DockTrader_ChangeSymbolOPT2");
                    // ReleaseConnections runs on its own thread so that releasing connections does
                    // not block the UI thread during unload.
                    new Thread(ReleaseConnections).Start();

                    // Clearing gridMain is queued at ContextIdle priority, so it runs after the
                    // dispatcher has finished its higher-priority work for this unload.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                    {

                        try
                        {
                            gridMain.Children.Clear();
                        }
                        catch (Exception ex)
                        {
                            WriteLog(string.Format("{0}", ex), true, "UserControl_Unloaded");
                        }
                    }
                    ));
                }

            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "UserControl_Unloaded");
            }
        }

        /// <summary>
        /// Reloads the symbol combo box when the quote source reports that the classifications have
        /// changed. The work runs on a new thread, and each UI step is marshalled through the
        /// dispatcher.
        /// </summary>
        private void QuoteAPI_OnSymbolClassificationsUpdate()
        {
            new Thread(() =>
            {
                try
                {
                    SystemLogger(LogStatus.Info, this, new string[]
                     {
                    "[OnSymbolClassificationsUpdate]"
                     });
                    // The items are cleared first because UpdateClassifyComboBox only appends;
                    // without this step every update would add duplicate entries.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        cbSymbol.Items.Clear();
                    });

                    UpdateClassifyComboBox();

                    // Called with no parameter, so the saved legs from the DataContext are applied
                    // again once the classifications have been reloaded.
                    ShowPositionSymbol();

                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("{0}", ex), true, "QuoteAPI_OnSymbolClassificationsUpdate");
                }

            }).Start();
        }

        /// <summary>
        /// Fills cbSymbol by drilling through QuoteAPI.GetSymbolClassifications, passing one more
        /// key at each level. Every response is a '|'-separated list of "id,name" entries. The
        /// second-level entries become combo items, and option symbols found at the fifth level are
        /// mapped to their second-level name.
        /// </summary>
        private void UpdateClassifyComboBox()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    SystemLogger(LogStatus.Info, this, new string[]
                    {
                    "[UpdateClassifyComboBox]"
                    });
                    // If any classification in classifyAry returns an empty first-level result,
                    // the return exits the whole lambda, so the entries after it are skipped.
                    if (classifyAry != null)
                    {
                        for (int i = 0; i < classifyAry.Length; i++)
                        {
                            string text = this.classifyAry[i];
                            if (!string.IsNullOrEmpty(text))
                            {
                                string symbolClassifications = QuoteAPI.GetSymbolClassifications(text, "", "", "", "");
                                if (string.IsNullOrEmpty(symbolClassifications))
                                {
                                    return;
                                }
                                string[] array = symbolClassifications.Split(new char[]
                                {
                                    '|'
                                });
                                // The j < 1 limit means only the first first-level entry is
                                // followed. Its id, text3, is used as the second key.
                                for (int j = 0; j < array.Length && j < 1; j++)
                                {
                                    string text2 = array[j];
                                    if (!string.IsNullOrEmpty(text2))
                                    {
                                        string[] array2 = text2.Split(new char[]
                                        {
                                            ','
                                        });
                                        if (array2.Length > 1)
                                        {
                                            string text3 = array2[0];
                                            string symbolClassifications2 = QuoteAPI.GetSymbolClassifications(text, text3, "", "", "");
                                            string[] array3 = symbolClassifications2.Split(new char[]
                                            {
                                            '|'
                                            });
                                            foreach (string text4 in array3)
                                            {
                                                string[] array4 = text4.Split(new char[]
                                                {
                                                ','
                                                });
                                                if (array4.Length > 1)
                                                {
                                                    // Both dictionaries are updated with the indexer, so
                                                    // a repeated id overwrites the earlier name instead
                                                    // of throwing.
                                                    dict_Calssification[array4[0]] = array4[1];
                                                    string value = array4[0];
                                                    string content = array4[1];
                                                    ComboBoxItem comboBoxItem = new ComboBoxItem();
                                                    comboBoxItem.Content = content;
                                                    // The Tag records the path that leads to this item.
                                                    // For example, classification "X", first-level id
                                                    // "A" and item id "B" give the Tag "X,A,B".
                                                    comboBoxItem.Tag = text + "," + text3 + "," + value;
                                                    cbSymbol.Items.Add(comboBoxItem);
                                                    string symbolClassifications3 = QuoteAPI.GetSymbolClassifications(text, text3, array4[0], "", "");
                                                    string[] array5 = symbolClassifications3.Split(new char[]
                                                    {
                                                    '|'
                                                    });
                                                    foreach (string text5 in array5)
                                                    {
                                                        string[] array6 = text5.Split(new char[]
                                                        {
                                                        ','
                                                        });
                                                        // Entries whose ids start with "TC.F." or "TC.F2."
                                                        // are not drilled into, here and at the next level.
                                                        if (!(array6[0].StartsWith("TC.F.") || array6[0].StartsWith("TC.F2.")))
                                                        {
                                                            string symbolClassifications4 = QuoteAPI.GetSymbolClassifications(text, text3, array4[0], array6[0], "");
                                                            string[] array7 = symbolClassifications4.Split(new char[]
                                                            {
                                                            '|'
                                                            });
                                                            foreach (string text6 in array7)
                                                            {
                                                                string[] array8 = text6.Split(new char[]
                                                                {
                                                                ','
                                                                });
                                                                if (!(array8[0].StartsWith("TC.F.") || array8[0].StartsWith("TC.F2.")))
                                                                {
                                                                    string symbolClassifications5 = QuoteAPI.GetSymbolClassifications(text, text3, array4[0], array6[0], array8[0]);
                                                                    string[] array9 = symbolClassifications5.Split(new char[]
                                                                    {
                                                                    '|'
                                                                    });
                                                                    foreach (string text7 in array9)
                                                                    {
                                                                        string[] array10 = text7.Split(new char[]
                                                                        {
                                                                        ','
                                                                        });
                                                                        // Only fifth-level ids that start with "TC.O." are
                                                                        // recorded, each mapped to the name of the
                                                                        // second-level entry under which it was found.
                                                                        if (array10[0].StartsWith("TC.O."))
                                                                        {
                                                                            dict_SymbolToGroup[array10[0]] = array4[1];
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // After each classification is processed, the combo
                                            // box is set back to its first item when it has any
                                            // items.
                                            if (cbSymbol.Items.Count > 0)
                                            {
                                                cbSymbol.SelectedIndex = 0;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(string.Format("{0}", ex), true, "UpdateClassifyComboBox");
                }
            });
        }


        /// <summary>
        /// I4聊天室接收的指令，此處預留給DockTrader 可能要發指令過來
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="MsgType"></param>
        /// <param name="MsgData"></param>
        /// <param name="Group"></param>
        public void OnFrameworkMessageEx(object sender, MessageType MsgType, object MsgData, object Group)
        {
            try
            {
                // The Group string selects the action. Every case except the two account cases is
                // one of the messages registered in UserControl_Loaded. Messages for other layouts
                // are filtered by comparing them with m_sMyLayoutName.
                string sGroup = Group as string;
                switch (sGroup)
                {
                    case "I4_ChangeSymbol":
                        TCoreAPI.DataObject dataObj = (MsgData as TCoreAPI.DataObject);
                        // m_dataObj is overwritten even when the object is for another layout or
                        // is null. DockTrader_SetLayoutName later replays whatever value it holds.
                        m_dataObj = dataObj;
                        if (dataObj != null && dataObj.StrParam == m_sMyLayoutName)
                        {
                            // The I4 symbol message is passed on to the OPT2 case only when its
                            // StrParam matches this control's layout name.
                            this.OnFrameworkMessageEx(this, MessageType.ExcuteCommand, dataObj, "DockTrader_ChangeSymbolOPT2");
                        }
                        break;

                    // Resolves the layout name first, in the same way as UserControl_Loaded, so
                    // that the StrParam comparison below has a name to compare against.
                    case "DockTrader_ChangeSymbolOPT2":
                        try
                        {
                            if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
                            {
                                var o = this.Parent as Grid;
                                if (o != null)
                                {
                                    var c = (o.Parent as Control)?.Tag as Grid;
                                    if (c != null)
                                    {
                                        var tag = c.Tag as string;
                                        if (tag != null)
                                        {
                                            this.m_sMyLayoutName = tag;
                                        }
                                    }
                                }
                                if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
                                {
                                    Func.SendMessage(this, MessageType.ExcuteCommand, null, "DockTrader_GetLayoutName");
                                }

                            }


                            TCoreAPI.Logger.Debug(this, string.Format("[{0}] [OnFrameworkMessageEx] Group={1}", GetHashCode(), Group));
                            TCoreAPI.DataObject dataObjPosition = (MsgData as TCoreAPI.DataObject);
                            m_dataObj = dataObjPosition;
                            // The object is queued only if it targets this layout and its Symbol
                            // holds at least two '\n'-separated legs. Single-leg symbols are
                            // ignored.
                            if (dataObjPosition != null && dataObjPosition.StrParam == m_sMyLayoutName && dataObjPosition.Symbol.Split('\n').Length > 1)
                            {
                                TCoreAPI.Logger.Debug(this, string.Format("[{0}] [OnFrameworkMessageEx] Group={1} Symbol={2} StrikePrice={3} CallPut={4} Side={5}", GetHashCode(), Group, dataObjPosition.Symbol, dataObjPosition.StrikePrice, dataObjPosition.CallPut, dataObjPosition.Side));
                                // The queue and worker pattern is the same as in
                                // UserControl_Loaded: enqueue first, then start the worker on
                                // first use or resume it after that.
                                WidgetChangeSymbolOPT2Queue.Enqueue(dataObjPosition);
                                if (widget_ChangeSymbolOPT2 == null)
                                {
                                    widget_ChangeSymbolOPT2 = new Widget_ChangeSymbolOPT2(this);
                                    widget_ChangeSymbolOPT2.Start();
                                }
                                else
                                {
                                    widget_ChangeSymbolOPT2.Resume();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            SystemLogger(LogStatus.Debug, this, new string[]
                            {
                    ex.Message + Environment.NewLine + ex.StackTrace
                            });
                        }
                        break;
                    // Handles the reply to DockTrader_GetLayoutName, which has the form
                    // "name,hash". Each guard below exits without changes. The name is applied
                    // only once, and only while the control is attached to a parent.
                    case "DockTrader_SetLayoutName":
                        {
                            if (!string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
                            {
                                break;
                            }
                            if (this.Parent == null)
                            {
                                break;
                            }
                            if (MsgData == null)
                            {
                                break;
                            }
                            if (!(MsgData is string))
                            {
                                break;
                            }
                            string[] array = (MsgData as string).Split(new char[] { ',' });
                            if (array.Length <= 1)
                            {
                                break;
                            }
                            // The reply is broadcast, so an instance takes it only when the second
                            // field equals its own GetHashCode. For example, "Layout1,123" names
                            // only the instance whose hash is 123.
                            if (array[1] != this.GetHashCode().ToString())
                            {
                                break;
                            }
                            this.m_sMyLayoutName = array[0];
                            this.SystemLogger(LogStatus.Info, this, new string[]
                            {
                        "[OnFrameworkMessageEx] DockTrader_SetLayoutName " + MsgData.ToString()
                            });
                            // Once the name is known, the last stored symbol object is replayed
                            // through the OPT2 case. A symbol that arrived before the name was set
                            // is applied now.
                            if (m_dataObj == null)
                                break;
                            this.OnFrameworkMessageEx(this, MessageType.ExcuteCommand, m_dataObj, "DockTrader_ChangeSymbolOPT2");
                            break;
                        }
                    // Asks for the layout name if it is still missing, then records the named
                    // layout as visible in dictVisibleLayout.
                    case "DockTrader_Visible":
                        {
                            if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
                            {
                                Func.SendMessage(this, MessageType.ExcuteCommand, null, "DockTrader_GetLayoutName");
                            }

                            if (MsgData == null)
                            {
                                break;
                            }
                            if (!(MsgData is string))
                            {
                                break;
                            }
                            string aLayoutName = MsgData as string;
                            if (!string.IsNullOrWhiteSpace(aLayoutName))
                            {
                                if (!this.dictVisibleLayout.ContainsKey(aLayoutName))
                                {
                                    this.dictVisibleLayout[aLayoutName] = aLayoutName;
                                }
                            }
                            // Logging happens only when the message names this control's own
                            // layout while it is loaded and attached.
                            if (isLoaded2 && this.Parent != null && aLayoutName == this.m_sMyLayoutName)
                            {
                                this.SystemLogger(LogStatus.Info, this, new string[]
                                {
                            "[OnFrameworkMessageEx] DockTrader_Visible " + this.m_sMyLayoutName
                                });
                            }
                            break;
                        }

                    // The mirror of DockTrader_Visible: it asks for the name if needed and removes
                    // the layout from dictVisibleLayout.
                    case "DockTrader_Invisible":
                        {
                            if (string.IsNullOrWhiteSpace(this.m_sMyLayoutName))
                            {
                                Func.SendMessage(this, MessageType.ExcuteCommand, null, "DockTrader_GetLayoutName");
                            }
                            if (MsgData == null)
                            {
                                break;
                            }
                            if (!(MsgData is string))
                            {
                                break;
                            }
                            string aLayoutName = MsgData as string;
                            if (!string.IsNullOrWhiteSpace(aLayoutName))
                            {
                                this.dictVisibleLayout.Remove(aLayoutName);
                            }
                            if (isLoaded2 && this.Parent != null && aLayoutName == this.m_sMyLayoutName)
                            {
                                this.SystemLogger(LogStatus.Info, this, new string[]
                                {
                            "[OnFrameworkMessageEx] DockTrader_Invisible " + this.m_sMyLayoutName
                                });
                            }
                            break;
                        }

                    // IsPopup changes only when the message names this control's own layout.
                    // PopupLayoutEnd clears it in the same way.
                    case "DockTrader_PopupLayoutBegin":
                        {
                            if (MsgData == null)
                            {
                                break;
                            }
                            if (!(MsgData is string))
                            {
                                break;
                            }
                            string aLayoutName = MsgData as string;
                            if (string.IsNullOrWhiteSpace(aLayoutName) || aLayoutName != this.m_sMyLayoutName)
                            {
                                break;
                            }
                            this.IsPopup = true;
                            break;
                        }
                    case "DockTrader_PopupLayoutEnd":
                        {
                            if (MsgData == null)
                            {
                                break;
                            }
                            if (!(MsgData is string))
                            {
                                break;
                            }
                            string aLayoutName = MsgData as string;
                            if (string.IsNullOrWhiteSpace(aLayoutName) || aLayoutName != this.m_sMyLayoutName)
                            {
                                break;
                            }
                            this.IsPopup = false;
                            break;
                        }
                    // The flag is read in UserControl_Unloaded to set m_nDockLayoutChanging, and
                    // both values are reset on the next load.
                    case "DockTrader_LayoutChanging":
                        {
                            this.IsDockLayoutChanging = true;
                            break;
                        }
                    // This case is not registered in UserControl_Loaded. When it does arrive, it
                    // applies one account at Background priority.
                    case "DockTrader_SelectedAccount":
                        this.Dispatcher.BeginInvoke(
               System.Windows.Threading.DispatcherPriority.Background,
               (ThreadStart)delegate ()
               {
                   try
                   {

                       // The handler unregisters this group first, so later
                       // DockTrader_SelectedAccount messages are not handled.
                       Func.UnRegisterMessage(this, "DockTrader_SelectedAccount");

                       string account = MsgData.ToString();
                       if (string.IsNullOrEmpty(account))
                       {
                           return;
                       }
                       AccountSelector.SetAccount(account);

                   }
                   catch (Exception ex)
                   {
                       Func.SystemLogger(LogStatus.Debug, this, new string[]
                       {
                       ex.Message + Environment.NewLine + ex.StackTrace
                       });
                   }

               }
                );
                        break;
                    // Changes the account only while AccountSelector is enabled and the message
                    // holds a non-empty account. The early returns behave like break because
                    // nothing follows the switch.
                    case "DockTrader_ChangeAccount":
                        {
                            if (!this.AccountSelector.IsEnabled)
                            {
                                return;
                            }
                            string account2 = MsgData.ToString();
                            if (string.IsNullOrEmpty(account2))
                            {
                                return;
                            }
                            this.AccountSelector.SetAccount(account2);
                            break;
                        }
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Format("{0}", ex), true, "OnFrameworkMessageEx");
            }
        }

    }
}
