/*
 * Maintains a combo box used as a drop-down menu of open windows for one region type. A collapsed
 * header item at index 0 shows the region's display name, and each further WidgetListItem stands
 * for one open widget. The constructor builds the header from static lookup tables on
 * WidgetsContainerControl. UpdateItem then prunes entries whose widget is no longer registered in
 * dict_RegionTypeView, adds the given widget, refreshes the header, and removes this control from
 * its parent StackPanel once only the header is left. Opening the list relabels entries and marks
 * the one shown in the active MDI child's selected tab; picking an entry brings its window to the
 * front.
 */
using I4Framework;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using WidgetsContainer.Views;

namespace WidgetsContainer
{

    /// <summary>
    /// OpenedWidgetItem.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class OpenedWidgetItem : UserControl, IDisposable
    {
        /// <summary>
        /// Display name of the region, used as the header text and as the fallback label for
        /// entries; it ends up null when no lookup matched and no title was given.
        /// </summary>
        string widget_name = "";
        /// <summary>
        /// The title passed to the constructor, with null turned into an empty string.
        /// </summary>
        public string widget_title = "";
        /// <summary>
        /// Start-up parameter of this item's MDI child, appended to RegionType to form lookup keys:
        /// region "A" with parameter "1" is looked up under "A1".
        /// </summary>
        public string StartUpParam = "";
        public string RegionType;
        public OpenedWidgetItem(string regionType, string WidgetTitle, string mdiChildTitle)
        {
            InitializeComponent();
            this.RegionType = regionType;
            this.widget_title = WidgetTitle == null ? "" : WidgetTitle;
            this.MdiChildTitle = mdiChildTitle;
            StartUpParam = "";
            // With no MDI child title, or no stored entry for it, the parameter stays empty and
            // the keys are just the region type.
            if (this.MdiChildTitle != null && WidgetsContainerControl.dict_StartUpParam.ContainsKey(this.MdiChildTitle))
            {
                StartUpParam = WidgetsContainerControl.dict_StartUpParam[this.MdiChildTitle];
            }
            {
                widget_name = "";
                // The name is looked up in this order: dict_regionType_title2 by region type, then
                // dict_regionType_title by region type plus start-up parameter, then by region
                // type alone, then the given title. Each failed TryGetValue sets widget_name to
                // null, so when the title is used, widget_name is set to that title.
                if (WidgetsContainerControl.dict_regionType_title2.TryGetValue(regionType, out widget_name))
                {
                    // The header is added collapsed so it never shows in the open list, while
                    // selecting index 0 keeps its content as the text of the closed box.
                    var item = new ComboBoxItem();
                    item.Content = widget_name;
                    comboBox.Items.Add(item);
                    item.Visibility = Visibility.Collapsed;
                    comboBox.SelectedIndex = 0;
                }
                else if (WidgetsContainerControl.dict_regionType_title.TryGetValue(regionType + StartUpParam, out widget_name))
                {
                    var item = new ComboBoxItem();
                    item.Content = widget_name;
                    comboBox.Items.Add(item);
                    item.Visibility = Visibility.Collapsed;
                    comboBox.SelectedIndex = 0;
                }
                else if (WidgetsContainerControl.dict_regionType_title.TryGetValue(regionType, out widget_name))
                {
                    var item = new ComboBoxItem();
                    item.Content = widget_name;
                    comboBox.Items.Add(item);
                    item.Visibility = Visibility.Collapsed;
                    comboBox.SelectedIndex = 0;
                }
                else if (!string.IsNullOrEmpty(WidgetTitle))
                {
                    var item = new ComboBoxItem();
                    widget_name = WidgetTitle;
                    item.Content = WidgetTitle;
                    comboBox.Items.Add(item);
                    item.Visibility = Visibility.Collapsed;
                    comboBox.SelectedIndex = 0;
                }
            }

            // When the stored app setting Master2_MenuStyle equals "1", the highlight border is
            // set to 21 units high; any other value, including the default "0", keeps the XAML
            // height.
            if (Func.GetAppGlobalPermanentData("Master2_MenuStyle", "0", false) == "1")
            {
                this.border_highlight.Height = 21;
            }
        }

        /// <summary>
        /// Syncs the list with the windows registered for this region, then adds widget if it is
        /// not yet listed. mdiChildTitle picks the start-up parameter used in the registry key. Any
        /// exception, such as from a key lookup, is logged and ends the update early.
        /// </summary>
        public void UpdateItem(FrameworkElement widget, string mdiChildTitle, int count = 0)
        {
            try
            {
                // This local shadows the field, so the key comes from mdiChildTitle, not from the
                // title given to the constructor.
                string StartUpParam = "";
                if (mdiChildTitle != null && WidgetsContainerControl.dict_StartUpParam.ContainsKey(mdiChildTitle))
                {
                    StartUpParam = WidgetsContainerControl.dict_StartUpParam[mdiChildTitle];
                }
                {
                    // The items are copied to a list first because entries are removed from
                    // comboBox.Items inside the loop, and removing from a collection while
                    // enumerating it would throw.
                    var item_list1 = comboBox.Items.Cast<object>().ToList();
                    foreach (object _item in item_list1)
                    { 
                        var cur_item = _item as object;
                        if (cur_item is WidgetListItem)
                        { 
                            var item = cur_item as WidgetListItem;
                            if (item.Tag != null)
                            {
                                // TempWidget is tested before FrameworkElement because a
                                // TempWidget is itself a FrameworkElement; this branch also keeps
                                // the entry when only its RealContent is registered.
                                if (item.Tag is TempWidget)
                                {
                                    var tempwidget = item.Tag as TempWidget;
                                    if (WidgetsContainerControl.dict_RegionTypeView[RegionType + StartUpParam].Contains(tempwidget) ||
                                        WidgetsContainerControl.dict_RegionTypeView[RegionType + StartUpParam].Contains(tempwidget.RealContent))
                                    {
                                        continue;
                                    }
                                    else
                                    {
                                        // An entry whose widget is gone from the registry is
                                        // removed and disposed.
                                        comboBox.Items.Remove(item);
                                        item.Dispose();
                                        continue;
                                    }
                                }
                                else if (item.Tag is FrameworkElement)
                                {
                                    // Tags are replaced by the real content after a selection in
                                    // comboBox_SelectionChanged, so those entries are matched
                                    // directly.
                                    var tempwidget = item.Tag as FrameworkElement;
                                    if (!WidgetsContainerControl.dict_RegionTypeView[RegionType + StartUpParam].Contains(tempwidget))
                                    {
                                        comboBox.Items.Remove(item);
                                        item.Dispose();
                                        continue;
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                    }

                }
                if (widget != null)
                {
                    // Duplicates are found by reference, so a widget is listed at most once
                    // however often UpdateItem is called with it.
                    bool exist = false;
                    foreach (object _item in comboBox.Items)
                    {
                        var item = _item as WidgetListItem;
                        if (item != null && item.Tag != null)
                        {
                            var fe = item.Tag as FrameworkElement;
                            if (fe != null)
                            {
                                if (widget == fe)
                                {
                                    exist = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (!exist)
                    {
                        WidgetListItem item = new WidgetListItem(RegionType, widget, this);

                        // The label is the widget's Tag text when it has one, otherwise the region
                        // name: a widget tagged "Chart 2" is listed as "Chart 2", and an untagged
                        // one under widget_name.
                        if (widget.Tag != null)
                        {
                            item.text_Name.Text = widget.Tag.ToString();
                        }
                        if (string.IsNullOrEmpty(item.text_Name.Text))
                        {
                            item.text_Name.Text = widget_name;
                        }
                        item.Tag = widget;


                        comboBox.Items.Add(item);

                    }
                }
                UpdateFirstItemHeader();

                // When only the header is left, no open widgets remain, so the whole item leaves
                // its parent panel; otherwise the header is reselected.
                if (comboBox.Items.Count == 1)
                {
                    var parent_panel = this.Parent as StackPanel;
                    if (parent_panel != null)
                    {
                        parent_panel.Children.Remove(this);
                    }
                }
                else
                {
                    comboBox.SelectedIndex = 0;
                }
            }
            catch (Exception e)
            {
                WidgetsContainerModule.CommonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
            }
            
        }

        /// <summary>
        /// Rebuilds the header's content as a horizontal panel holding widget_name. It expects the
        /// header from the constructor at index 0; with an empty list the index access throws.
        /// </summary>
        private void UpdateFirstItemHeader()
        {
            var mini_count = 0;
            foreach (var widget in comboBox.Items)
            {
                if (widget is WidgetListItem)
                {
                    var _item = widget as WidgetListItem;
                    if (_item.MdiChild != null && _item.MdiChild.WindowState == WindowState.Minimized)
                    {
                        mini_count++;
                    }
                }
            }
            var header_item = comboBox.Items[0] as ComboBoxItem;
            StackPanel sp = new StackPanel();
            sp.Orientation = Orientation.Horizontal;

            TextBlock text = new TextBlock();
            text.Text = this.widget_name;
            sp.Children.Add(text);

            header_item.Content = sp;
        }
        public string MdiChildTitle;
        /// <summary>
        /// Takes a window's old and new state and rebuilds the header only when the window enters
        /// or leaves Minimized; a change from Normal to Maximized does nothing.
        /// </summary>
        public void WindowStateChanged(WindowState from, WindowState to)
        {
            if (to == WindowState.Minimized || from == WindowState.Minimized)
            {
                UpdateFirstItemHeader();
            }
        }
        /// <summary>
        /// Builds a white icon from two layered paths, plus a third for type 2; any other type
        /// gives only the first two. Uniform stretch scales each geometry into its Width and Height
        /// box without distortion.
        /// </summary>
        private UIElement CreateEyesIcon(int type)
        {
            Grid grid = new Grid();
            grid.Margin = new Thickness(6, 0, 2, 0);

            Path eyes = new System.Windows.Shapes.Path();
            eyes.Data = Geometry.Parse("M510.096,249.937c-4.032-5.867-100.928-143.275-254.101-143.275C124.56,106.662,7.44,243.281,2.512,249.105 c-3.349,3.968-3.349,9.792,0,13.781C7.44,268.71,124.56,405.329,255.995,405.329S504.549,268.71,509.477,262.886 C512.571,259.217,512.848,253.905,510.096,249.937z M255.995,383.996c-105.365,0-205.547-100.48-230.997-128 c25.408-27.541,125.483-128,230.997-128c123.285,0,210.304,100.331,231.552,127.424C463.013,282.065,362.256,383.996,255.995,383.996z");
            eyes.Width = 12;
            eyes.Height = 18;
            eyes.Stretch = System.Windows.Media.Stretch.Uniform;
            eyes.StrokeThickness = 1;
            eyes.Fill = new System.Windows.Media.SolidColorBrush(Colors.White);
            eyes.Stroke = new System.Windows.Media.SolidColorBrush(Colors.White);
            grid.Children.Add(eyes);

            Path bl = new System.Windows.Shapes.Path();
            bl.Data = Geometry.Parse("M255.995,170.662c-47.061,0-85.333,38.272-85.333,85.333s38.272,85.333,85.333,85.333s85.333-38.272,85.333-85.333 S303.056,170.662,255.995,170.662z M255.995,319.996c-35.285,0-64-28.715-64-64s28.715-64,64-64s64,28.715,64,64 S291.28,319.996,255.995,319.996z");
            bl.Width = 4;
            bl.Height = 4;
            bl.Stretch = System.Windows.Media.Stretch.Uniform;
            bl.StrokeThickness = 1;
            bl.Fill = new System.Windows.Media.SolidColorBrush(Colors.White);
            bl.Stroke = new System.Windows.Media.SolidColorBrush(Colors.White);
            grid.Children.Add(bl);


            if (type == 2)
            {
                Path line = new System.Windows.Shapes.Path();
                line.Data = Geometry.Parse("M444.865,67.128c-4.16-4.16-10.923-4.16-15.083,0L67.116,429.795c-4.16,4.16-4.16,10.923,0,15.083 c2.091,2.069,4.821,3.115,7.552,3.115c2.731,0,5.461-1.045,7.531-3.115L444.865,82.211 C449.025,78.051,449.025,71.288,444.865,67.128z");
                line.Width = 12;
                line.Height = 12;
                line.Stretch = System.Windows.Media.Stretch.Uniform;
                line.StrokeThickness = 1;
                line.Fill = new System.Windows.Media.SolidColorBrush(Colors.White);
                line.Stroke = new System.Windows.Media.SolidColorBrush(Colors.White);
                grid.Children.Add(line);
            }
            return grid;
        }

        /// <summary>
        /// Refreshes each entry's label from its widget's current Tag. A widget whose Tag has
        /// become null keeps its previous label, since the region name is used only when the label
        /// is empty.
        /// </summary>
        private void UpdateMenuItemHeader()
        {
            try
            {
                foreach (var _item in comboBox.Items)
                {
                    var item = _item as WidgetListItem;
                    if (item != null && item.Tag != null)
                    {
                        var widget = item.Tag as FrameworkElement;
                        if (widget.Tag != null)
                        {
                            item.text_Name.Text = widget.Tag.ToString();
                        }
                        if (string.IsNullOrEmpty(item.text_Name.Text))
                        {
                            item.text_Name.Text = widget_name;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                WidgetsContainerModule.CommonLogs.Error(e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Runs as the list opens: relabels entries, then reads the selected tab of the active MDI
        /// child's tab control and colours matching entries DarkOrange and the rest with the
        /// DataGridFG resource.
        /// </summary>
        private void comboBox_DropDownOpened(object sender, EventArgs e)
        {
            try
            {
                UpdateMenuItemHeader();
                object select_obj = null;
                // With no active child, or a child without a tab control, nothing counts as
                // selected and every entry gets the default colour below.
                if(WidgetsContainerControl.self.PART_MdiContainer.ActiveMdiChild != null
                    && WidgetsContainerControl.self.PART_MdiContainer.ActiveMdiChild.PART_TabControl != null)
                {
                    select_obj = WidgetsContainerControl.self.PART_MdiContainer.ActiveMdiChild.PART_TabControl.SelectedItem;
                    if(select_obj is FrameworkElement)
                    { 
                        var _temp = select_obj as FrameworkElement;
                        Trace.WriteLine("[comboBox_DropDownOpened] select_obj=" + _temp.Tag);
                    }
                }
                else
                {
                    Trace.WriteLine("[comboBox_DropDownOpened] ActiveMdiChild is null");
                }
                
                if (select_obj != null)
                {
                    foreach (var _item in comboBox.Items)
                    {
                        var item = _item as WidgetListItem;
                        if (item != null)
                        {
                            // Entries still tagged with a TempWidget are matched through
                            // RealContent; a TempWidget that has no content yet is never
                            // highlighted.
                            var tempwidget = item.Tag as TempWidget;
                            if(tempwidget !=null)
                            { 
                                if (tempwidget.RealContent != null)
                                {
                                    var t = tempwidget.RealContent as FrameworkElement;
                                    if (t != null && t == select_obj)
                                    {
                                        item.text_Name.Foreground = Brushes.DarkOrange;
                                    }
                                    else
                                    {
                                        item.text_Name.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                                    }
                                }
                                else
                                {
                                    item.text_Name.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                                }
                            }
                            else if (item.Tag != null && item.Tag == select_obj)
                            {
                                item.text_Name.Foreground = Brushes.DarkOrange;
                            }
                            else
                            {
                                item.text_Name.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                            }
                        }
                    }
                }
                else
                {
                    foreach (var _item in comboBox.Items)
                    {
                        var item = _item as WidgetListItem;
                        if (item != null)
                        {
                            item.text_Name.Foreground = Func.GetResource("DataGridFG", null) as SolidColorBrush;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WidgetsContainerModule.CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Handles a pick from the list: brings the chosen window to the front through
        /// ShowTopMdiChild, then resets the selection so the header is shown again.
        /// </summary>
        private void comboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var selectedItem = comboBox.SelectedItem as WidgetListItem;
                if (selectedItem != null)
                {
                    if (selectedItem.Tag != null)
                    {
                        var widget = selectedItem.Tag as FrameworkElement;
                        WidgetsContainerControl.self.ShowTopMdiChild(widget, this);

                        // Once the TempWidget has real content, the entry is retagged with it, so
                        // later registry checks in UpdateItem and the highlighting compare against
                        // the content directly.
                        if(selectedItem.Tag is TempWidget)
                        { 
                            var temp = selectedItem.Tag as TempWidget;
                            if(temp.RealContent!=null)
                            { 
                                selectedItem.Tag = temp.RealContent;
                            }
                        }
                    }
                }

                // When the pick was not the header, setting index 0 raises this handler once more;
                // in that pass the selected item is the plain header ComboBoxItem, not a
                // WidgetListItem, so only this count check runs again.
                if (comboBox.Items.Count == 1)
                {
                    var parent_panel = this.Parent as StackPanel;
                    if(parent_panel!=null)
                    { 
                        parent_panel.Children.Remove(this);
                    }
                }
                else
                {
                    comboBox.SelectedIndex = 0;
                }

                
            }
            catch(Exception ex)
            {
                WidgetsContainerModule.CommonLogs.Error(ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Disposes each entry that implements IDisposable; the plain header ComboBoxItem does not
        /// and is left as is. The entries stay in the combo box.
        /// </summary>
        public void Dispose()
        {
            foreach (var item in comboBox.Items)
            {
                var item2 = item as IDisposable;
                if (item2 != null)
                {
                    item2.Dispose();
                }
            }
        }
    }
}
