/*
 * Handles the commands of each tab's context menu in an MDI child's tab control: copying,
 * renaming, recoloring, closing and splitting a tab, and switching the tab strip between
 * single-line and multi-line styles. Each menu item carries a Tuple<TabItem, string> tag naming
 * its tab and command. Cm_Opened shows, hides or disables items for the current state each time
 * the menu opens, and Mi_Click carries out the chosen command. Per-tab colors and custom headers
 * are stored in dict_tabItemColorStatus and dict_customHeader, keyed by the tab's real content, so
 * that SelectionChanged_UpdateColor, SetTabItemColor and SetCustomHeader can apply them again
 * later. Most follow-up work is queued on the Dispatcher at ContextIdle, so that it runs after tab
 * containers and styles have been regenerated.
 */
namespace WPF.MDI
{
    using I4Framework;
    using static I4Framework.Define;
    using Puzzle.Predefine.Domains.Menu;
    using Puzzle.Predefine.Interfaces;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Threading;
    using Xceed.Wpf.Toolkit;

    public partial class MdiChild : System.Windows.Controls.Control, IMdiWindow
    {
        /// <summary>
        /// Runs the command in the clicked item's tag: Item1 is the tab the menu belongs to and
        /// Item2 is the command key. The sender is cast to MenuItem directly. If its Tag is not a
        /// Tuple&lt;TabItem, string&gt;, or the key matches no case below, nothing happens.
        /// </summary>
        private void Mi_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Tuple<TabItem, string> tag = (sender as MenuItem).Tag as System.Tuple<TabItem, string>;
            if (tag != null)
            {
                string item = tag.Item2;
                TabItem tab = tag.Item1;
                // controlContent is the tab's direct content and is used for Tag, CloseTab and
                // widget settings. selectedContent is the dictionary key: for an ITempWidget
                // wrapper it becomes RealContent, so color and header state stay with the real
                // content rather than with the wrapper.
                FrameworkElement controlContent = tab.Content as FrameworkElement;
                FrameworkElement selectedContent = tab.Content as FrameworkElement;
                if (controlContent is ITempWidget)
                {
                    selectedContent = (controlContent as ITempWidget).RealContent;
                }
                string key = item.ToString();
                if (key != null)
                {
                    switch (key)
                    {
                        // Acts only when a MaskContent exists. It turns the mask on and, when the
                        // mask supports IMdiChildAppendContent, resets it in a non-add-new-tab
                        // state and focuses it. Cm_Opened shows this item only for certain mask
                        // region types.
                        case "change":
                        {
                            if (this.MaskContent != null)
                            {
                                this.IsMask = true;
                                IMdiChildAppendContent maskContent = this.MaskContent as IMdiChildAppendContent;
                                if (maskContent != null)
                                {
                                    maskContent.IsAddNewTab = false;
                                    maskContent.ResetState();
                                    maskContent.SetFocus();
                                }
                            }
                            return;
                        }
                        case "copy":
                        {
                            // Opens a new tab for the same content Tag first. The current tab's
                            // settings are read afterwards, from an ITempWidget or else an
                            // IMasterWidget. If neither gives a non-empty string, the new tab
                            // keeps its default settings and nothing more is done.
                            this.SendAddNewTab(null, controlContent.Tag.ToString(), false, 0);
                            string settingString = "";
                            ITempWidget tempWidget = controlContent as ITempWidget;
                            if (tempWidget != null)
                            {
                                settingString = tempWidget.GetSettingString();
                            }
                            else
                            {
                                IMasterWidget masterWidget = controlContent as IMasterWidget;
                                if (masterWidget != null)
                                {
                                    settingString = masterWidget.GetSettingString();
                                }
                            }
                            if (string.IsNullOrEmpty(settingString))
                            {
                                return;
                            }
                            // Queued at ContextIdle so the new tab is already in ItemsSource and
                            // its container may have been generated. The last item of ItemsSource
                            // is taken to be the tab just added. If ItemsSource is empty, Last
                            // throws, and the outer catch logs it at Debug level.
                            ThreadStart method = delegate {
                                try
                                {
                                    FrameworkElement element = this.ItemsSource.Last<FrameworkElement>();
                                    if (element != null)
                                    {
                                        // The container can still be null if it has not been
                                        // generated yet. In that case the new tab gets no context
                                        // menu here, but its settings are still applied.
                                        TabItem newTab = this.PART_TabControl.ItemContainerGenerator.ContainerFromItem(element) as TabItem;
                                        if (newTab != null)
                                        {
                                            this.CreateTabItemContextMenu(newTab);
                                        }
                                        ITempWidget newWidget = element as ITempWidget;
                                        if (newWidget != null)
                                        {
                                            // A failure while applying the copied settings is
                                            // ignored, so the new tab remains open with whatever
                                            // state it had.
                                            try
                                            {
                                                newWidget.SetSettingString(settingString);
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                        else
                                        {
                                            IMasterWidget newMasterWidget = element as IMasterWidget;
                                            if (newMasterWidget != null)
                                            {
                                                try
                                                {
                                                    newMasterWidget.SetSettingString(settingString);
                                                }
                                                catch (Exception)
                                                {
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception exception)
                                {
                                    Func.SystemLogger(LogStatus.Debug, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                                }
                            };
                            base.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(method));
                            return;
                        }
                        case "background":
                        {
                            // Recoloring only works for content that already has an entry in
                            // dict_tabItemColorStatus. Removing the handler before adding it
                            // leaves exactly one subscription, however often this runs, so later
                            // selection changes apply the stored colors.
                            if ((selectedContent != null) && this.dict_tabItemColorStatus.ContainsKey(selectedContent))
                            {
                                if (this.PART_TabControl != null)
                                {
                                    this.PART_TabControl.SelectionChanged -= new SelectionChangedEventHandler(this.PART_TabControl_SelectionChanged_UpdateColor);
                                    this.PART_TabControl.SelectionChanged += new SelectionChangedEventHandler(this.PART_TabControl_SelectionChanged_UpdateColor);
                                }
                                // Frozen copies of the current brushes are kept so that Cancel can
                                // restore them. The live brushes may be changed by the picker
                                // binding while the dialog is open.
                                Brush oldBackground = tab.Background.Clone();
                                Brush oldForeground = tab.Foreground.Clone();
                                if (oldBackground.CanFreeze)
                                {
                                    oldBackground.Freeze();
                                }
                                if (oldForeground.CanFreeze)
                                {
                                    oldForeground.Freeze();
                                }
                                // A frozen brush cannot be changed. It is replaced with an
                                // unfrozen clone so the binding below has a brush whose Color it
                                // can read and update.
                                if (tab.Background.IsFrozen)
                                {
                                    tab.Background = tab.Background.Clone();
                                }
                                ColorPickerWindow backgroundWindow = new ColorPickerWindow {
                                    Owner = Window.GetWindow(this),
                                    Title = Func.GetResource("WidgetsContainer.Tab.TabBackground", "设置页签底色").ToString().Substring(2)
                                };
                                // Binds the picker's selected color to the Color of the tab's
                                // background brush, so the dialog opens on the current color. This
                                // assumes the background is a SolidColorBrush; otherwise the path
                                // does not resolve.
                                Binding backgroundBinding = new Binding("Color") {
                                    Source = tab.Background
                                };
                                backgroundWindow.colorPicker.SetBinding(ColorPicker.SelectedColorProperty, backgroundBinding);
                                // While the user has not picked a text color explicitly, the tab's
                                // foreground is bound one-way to the background color through
                                // BackgroundToForegroundConverter, so the text color is derived
                                // from the background during editing.
                                if (!this.dict_tabItemColorStatus[selectedContent].IsSetForeground)
                                {
                                    if (tab.Foreground.IsFrozen)
                                    {
                                        tab.Foreground = tab.Foreground.Clone();
                                    }
                                    Binding foregroundBinding = new Binding("Color") {
                                        Source = tab.Background,
                                        Converter = new BackgroundToForegroundConverter(),
                                        Mode = BindingMode.OneWay
                                    };
                                    tab.SetBinding(System.Windows.Controls.Control.ForegroundProperty, foregroundBinding);
                                }
                                backgroundWindow.ShowDialog();
                                // DialogResult is a nullable bool, so only an explicit true counts
                                // as accepting. Closing the window any other way takes the restore
                                // branch.
                                if (backgroundWindow.DialogResult == true)
                                {
                                    // A new frozen SolidColorBrush replaces the bound brush. This
                                    // ends the link to the picker and fixes the chosen color.
                                    tab.Background = new SolidColorBrush((System.Windows.Media.Color) backgroundWindow.colorPicker.SelectedColor);
                                    if (tab.Background.CanFreeze)
                                    {
                                        tab.Background.Freeze();
                                    }
                                    // When the text color is derived, the converted foreground is
                                    // cloned into a local value, which replaces the one-way
                                    // binding. Its color is then stored for both the selected and
                                    // unselected states.
                                    if (!this.dict_tabItemColorStatus[selectedContent].IsSetForeground)
                                    {
                                        tab.Foreground = tab.Foreground.Clone();
                                        if (tab.Foreground.CanFreeze)
                                        {
                                            tab.Foreground.Freeze();
                                        }
                                        this.dict_tabItemColorStatus[selectedContent].SelectedForeground = (tab.Foreground as SolidColorBrush).Color;
                                        this.dict_tabItemColorStatus[selectedContent].UnselectedForeground = (tab.Foreground as SolidColorBrush).Color;
                                    }
                                    // The same color is stored for the selected and unselected
                                    // background. A custom color therefore looks the same whether
                                    // or not the tab is selected, when
                                    // SelectionChanged_UpdateColor applies it again.
                                    this.dict_tabItemColorStatus[selectedContent].IsSetBackground = true;
                                    this.dict_tabItemColorStatus[selectedContent].SelectedBackground = (tab.Background as SolidColorBrush).Color;
                                    this.dict_tabItemColorStatus[selectedContent].UnSelectedBackground = (tab.Background as SolidColorBrush).Color;
                                }
                                else
                                {
                                    // On cancel, the frozen snapshots replace both brushes,
                                    // including any derived foreground that was bound during
                                    // editing.
                                    tab.Background = oldBackground;
                                    tab.Foreground = oldForeground;
                                }
                                // ClearBinding only clears a property whose local value is still a
                                // binding expression. The brushes assigned above survive, and any
                                // binding left over from the dialog is removed.
                                BindingOperations.ClearBinding(tab, System.Windows.Controls.Control.BackgroundProperty);
                                BindingOperations.ClearBinding(tab, System.Windows.Controls.Control.ForegroundProperty);
                            }
                            return;
                        }
                        case "foreground":
                        {
                            // Works like the background case, except that the foreground is never
                            // derived and the SelectionChanged handler is not resubscribed here.
                            if ((selectedContent != null) && this.dict_tabItemColorStatus.ContainsKey(selectedContent))
                            {
                                Brush oldForeground = tab.Foreground.Clone();
                                if (oldForeground.CanFreeze)
                                {
                                    oldForeground.Freeze();
                                }
                                // Unfreezes the brush by cloning it, so the picker binding below
                                // can use it as a live source.
                                if (tab.Foreground.IsFrozen)
                                {
                                    Brush newForeground = tab.Foreground.Clone();
                                    tab.Foreground = newForeground;
                                }
                                ColorPickerWindow foregroundWindow = new ColorPickerWindow {
                                    Owner = Window.GetWindow(this),
                                    Title = Func.GetResource("WidgetsContainer.Tab.TabForeground", "设置文字颜色").ToString().Substring(2)
                                };
                                Binding colorBinding = new Binding("Color") {
                                    Source = tab.Foreground
                                };
                                foregroundWindow.colorPicker.SetBinding(ColorPicker.SelectedColorProperty, colorBinding);
                                foregroundWindow.ShowDialog();
                                if (foregroundWindow.DialogResult == true)
                                {
                                    tab.Foreground = new SolidColorBrush((System.Windows.Media.Color) foregroundWindow.colorPicker.SelectedColor);
                                    if (tab.Foreground.CanFreeze)
                                    {
                                        tab.Foreground.Freeze();
                                    }
                                    // Marks the text color as user-set. After this, later
                                    // background edits skip the converter and no longer overwrite
                                    // the foreground.
                                    this.dict_tabItemColorStatus[selectedContent].IsSetForeground = true;
                                    this.dict_tabItemColorStatus[selectedContent].SelectedForeground = (tab.Foreground as SolidColorBrush).Color;
                                    this.dict_tabItemColorStatus[selectedContent].UnselectedForeground = (tab.Foreground as SolidColorBrush).Color;
                                }
                                else
                                {
                                    tab.Foreground = oldForeground;
                                }
                                BindingOperations.ClearBinding(tab, System.Windows.Controls.Control.BackgroundProperty);
                                BindingOperations.ClearBinding(tab, System.Windows.Controls.Control.ForegroundProperty);
                            }
                            return;
                        }
                        case "resetcolor":
                        {
                            // Restores the default colors and clears both "set" flags. After a
                            // reset, Cm_Opened disables the reset item again until a color is
                            // chosen.
                            if ((selectedContent != null) && this.dict_tabItemColorStatus.ContainsKey(selectedContent))
                            {
                                if (this.PART_TabControl != null)
                                {
                                    this.PART_TabControl.SelectionChanged -= new SelectionChangedEventHandler(this.PART_TabControl_SelectionChanged_UpdateColor);
                                    this.PART_TabControl.SelectionChanged += new SelectionChangedEventHandler(this.PART_TabControl_SelectionChanged_UpdateColor);
                                }
                                // The background depends on whether the tab is selected right now.
                                // The stored selected and unselected defaults differ, so later
                                // selection changes switch the tab between the two defaults.
                                if (tab.IsSelected)
                                {
                                    tab.Background = new SolidColorBrush(default_tabItem_bg);
                                }
                                else
                                {
                                    tab.Background = new SolidColorBrush(default_tabItem_unselected_bg);
                                }
                                tab.Foreground = new SolidColorBrush(default_tabItem_fg);
                                this.dict_tabItemColorStatus[selectedContent].IsSetBackground = false;
                                this.dict_tabItemColorStatus[selectedContent].IsSetForeground = false;
                                this.dict_tabItemColorStatus[selectedContent].SelectedBackground = default_tabItem_bg;
                                this.dict_tabItemColorStatus[selectedContent].UnSelectedBackground = default_tabItem_unselected_bg;
                                this.dict_tabItemColorStatus[selectedContent].SelectedForeground = default_tabItem_fg;
                                this.dict_tabItemColorStatus[selectedContent].UnselectedForeground = default_tabItem_fg;
                            }
                            return;
                        }
                        case "rename":
                        {
                            // The rename box is filled with the current header when it is
                            // non-empty. Otherwise it shows the content's Tag text.
                            RenameWindow renameWindow = new RenameWindow {
                                Owner = Window.GetWindow(this)
                            };
                            if ((tab.Header != null) && !string.IsNullOrEmpty(tab.Header.ToString()))
                            {
                                renameWindow.textBox.Text = tab.Header.ToString();
                            }
                            else
                            {
                                renameWindow.textBox.Text = controlContent.Tag.ToString();
                            }
                            renameWindow.ShowDialog();
                            if (renameWindow.DialogResult == true)
                            {
                                string text = renameWindow.textBox.Text;
                                // A non-empty name is written to the header and stored in
                                // dict_customHeader, so SetCustomHeader can apply it again. An
                                // empty name clears the header and removes the stored entry;
                                // removing a key that is not present does nothing.
                                if (!string.IsNullOrEmpty(text))
                                {
                                    tab.Header = text;
                                    this.dict_customHeader[selectedContent] = text;
                                }
                                else
                                {
                                    tab.Header = null;
                                    this.dict_customHeader.Remove(selectedContent);
                                }
                            }
                            return;
                        }
                        case "remove":
                        {
                            // Closes the tab by its direct content, not by the unwrapped real
                            // content. Cm_Opened hides this item when only one tab is left.
                            this.CloseTab(controlContent);
                            return;
                        }
                        case "restore":
                        {
                            // Same effect as renaming to an empty name: the header is cleared and
                            // the stored custom header is dropped.
                            tab.Header = null;
                            this.dict_customHeader.Remove(selectedContent);
                            return;
                        }
                        case "singleline":
                        {
                            // The flag is set before the style is swapped. Cm_Opened uses it to
                            // offer only the opposite layout, and SetTabMultiLine checks it before
                            // applying the multi-line style.
                            this.isTabSingleLine = true;
                            if (this.PART_TabControl != null)
                            {
                                this.PART_TabControl.Style = base.FindResource("MdiTabControlStyle") as Style;
                            }
                            this.SetItemHeaderVisibility();
                            // Queued at ContextIdle because the new style rebuilds the tab
                            // containers. Once that is done, each container gets a new context
                            // menu and the stored colors are applied again. Any exception here is
                            // ignored.
                            ThreadStart singleLineUpdate = delegate {
                                try
                                {
                                    foreach (FrameworkElement element in this.ItemsSource)
                                    {
                                        TabItem tabItem = this.PART_TabControl.ItemContainerGenerator.ContainerFromItem(element) as TabItem;
                                        if (tabItem != null)
                                        {
                                            this.CreateTabItemContextMenu(tabItem);
                                        }
                                    }
                                    // The color handler does not read its event args, so passing
                                    // null is enough to run it directly.
                                    this.PART_TabControl_SelectionChanged_UpdateColor(this.PART_TabControl, null);
                                    this.PART_TabControl.SelectionChanged -= new SelectionChangedEventHandler(this.PART_TabControl_SelectionChanged_UpdateColor);
                                    this.PART_TabControl.SelectionChanged += new SelectionChangedEventHandler(this.PART_TabControl_SelectionChanged_UpdateColor);
                                }
                                catch (Exception)
                                {
                                }
                            };
                            base.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(singleLineUpdate));
                            return;
                        }
                        case "split":
                        {
                            // Builds the same DataObject payload a tab drag would use, with keys
                            // for the tab, its title, its content, the first MenuContext in this
                            // control's Tag and the region settings. Null group and startup values
                            // are stored as empty strings. It stops early if the tab's content is
                            // not a UserControl.
                            this.obj_tabitem = tab;
                            if (this.obj_tabitem == null)
                            {
                                return;
                            }
                            this.dragData = new System.Windows.DataObject();
                            if ((this.obj_tabitem == null) || (this.obj_tabitem.Content == null))
                            {
                                return;
                            }
                            drag_content = this.obj_tabitem.Content as System.Windows.Controls.UserControl;
                            if (drag_content == null)
                            {
                                return;
                            }
                            this.dragData.SetData("TabItem", this.obj_tabitem);
                            this.dragData.SetData("TabItem_Title", drag_content.Tag.ToString());
                            this.dragData.SetData("TabItem_Content", this.obj_tabitem.Content);
                            List<MenuContext> list = base.Tag as List<MenuContext>;
                            // This assumes base.Tag is a List<MenuContext> with at least one
                            // entry; the first one travels with the split tab.
                            this.dragData.SetData("TabItem_MenuContext", list[0]);
                            this.dragData.SetData("TabItem_RegionType", this.SelectedRegionType);
                            this.dragData.SetData("TabItem_RegionTypeGroup", (this.RegionTypeGroup == null) ? "" : this.RegionTypeGroup);
                            this.dragData.SetData("TabItem_StartUpParam", (this.StartUpParam == null) ? "" : this.StartUpParam);
                            // The payload is placed in the container's ActiveMdiChildTab only
                            // while SplitTab runs, and is cleared right after. Nothing happens
                            // when there is no container.
                            if (this.Container != null)
                            {
                                this.Container.ActiveMdiChildTab = this.dragData;
                                MdiChild child = this.SplitTab(this.Container.ActiveMdiChildTab, false);
                                this.Container.ActiveMdiChildTab = null;
                                // In detach mode the new child gets its own window. The window has
                                // the same size as this child's window, keeps this child's Topmost
                                // setting and is offset by positionShift on both axes.
                                if (this.isDetach && (child != null))
                                {
                                    child.Container = this.Container;
                                    Window window = child.AddDetachWindow(true, false, 0.0, 0.0, -1.0, -1.0, null, false, false, true);
                                    window.Width = Window.GetWindow(this).Width;
                                    window.Height = Window.GetWindow(this).Height;
                                    child.Topmost = this.Topmost;
                                    window.Top = Window.GetWindow(this).Top + positionShift;
                                    window.Left = Window.GetWindow(this).Left + positionShift;
                                }
                            }
                            return;
                        }
                        case "multiline":
                        {
                            // Mirror image of the single-line case: the flag is cleared, the
                            // multi-line style is applied, and context menus and colors are
                            // rebuilt after the containers are regenerated.
                            this.isTabSingleLine = false;
                            if (this.PART_TabControl != null)
                            {
                                this.PART_TabControl.Style = base.FindResource("MdiTabControlStyle_MultiLine") as Style;
                            }
                            this.SetItemHeaderVisibility();
                            ThreadStart multiLineUpdate = delegate {
                                try
                                {
                                    foreach (FrameworkElement element in this.ItemsSource)
                                    {
                                        TabItem tabItem = this.PART_TabControl.ItemContainerGenerator.ContainerFromItem(element) as TabItem;
                                        if (tabItem != null)
                                        {
                                            this.CreateTabItemContextMenu(tabItem);
                                        }
                                    }
                                    this.PART_TabControl_SelectionChanged_UpdateColor(this.PART_TabControl, null);
                                    this.PART_TabControl.SelectionChanged -= new SelectionChangedEventHandler(this.PART_TabControl_SelectionChanged_UpdateColor);
                                    this.PART_TabControl.SelectionChanged += new SelectionChangedEventHandler(this.PART_TabControl_SelectionChanged_UpdateColor);
                                }
                                catch (Exception)
                                {
                                }
                            };
                            base.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(multiLineUpdate));
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the stored colors to every tab of the sending TabControl according to its
        /// selection state, using new brushes each time. Containers are always looked up through
        /// PART_TabControl. Disabled tabs, tabs without a container and content without a color
        /// entry are left unchanged.
        /// </summary>
        private void PART_TabControl_SelectionChanged_UpdateColor(object sender, SelectionChangedEventArgs e)
        {
            TabControl control = sender as TabControl;
            if (control != null)
            {
                foreach (FrameworkElement element in (IEnumerable) control.Items)
                {
                    TabItem tabItem;
                    FrameworkElement realContent = element;
                    tabItem = this.PART_TabControl.ItemContainerGenerator.ContainerFromItem(element) as TabItem;
                    // Wrapped content is unwrapped first so the lookup uses the same key Mi_Click
                    // stores under.
                    if (realContent is ITempWidget)
                    {
                        realContent = (realContent as ITempWidget).RealContent;
                    }
                    if (((realContent != null) && (tabItem != null)) && (tabItem.IsEnabled && this.dict_tabItemColorStatus.ContainsKey(realContent)))
                    {
                        if (tabItem.IsSelected)
                        {
                            tabItem.Background = new SolidColorBrush(this.dict_tabItemColorStatus[realContent].SelectedBackground);
                            tabItem.Foreground = new SolidColorBrush(this.dict_tabItemColorStatus[realContent].SelectedForeground);
                        }
                        else
                        {
                            tabItem.Background = new SolidColorBrush(this.dict_tabItemColorStatus[realContent].UnSelectedBackground);
                            tabItem.Foreground = new SolidColorBrush(this.dict_tabItemColorStatus[realContent].UnselectedForeground);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the TabItem generated for the sender. If there is none yet, nothing is wired.
        /// Otherwise it attaches the mouse, drag and drop handlers, removing each one before adding
        /// it so repeated loads keep one subscription each, and it builds the tab's context menu.
        /// </summary>
        private void Item_Loaded(object sender, RoutedEventArgs e)
        {
            TabItem item = this.PART_TabControl.ItemContainerGenerator.ContainerFromItem(sender) as TabItem;
            if (item != null)
            {
                item.Loaded -= new RoutedEventHandler(this.Item_Loaded);
                item.PreviewMouseLeftButtonDown -= new MouseButtonEventHandler(this.TabItem_PreviewMouseLeftButtonDown);
                item.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(this.TabItem_PreviewMouseLeftButtonDown);
                item.MouseMove -= new MouseEventHandler(this.TabItem_MouseMove);
                item.MouseMove += new MouseEventHandler(this.TabItem_MouseMove);
                item.MouseLeave -= new MouseEventHandler(this.TabItem_MouseLeave);
                item.MouseLeave += new MouseEventHandler(this.TabItem_MouseLeave);
                // Without AllowDrop the tab would not receive the Drop event attached just below.
                item.AllowDrop = true;
                item.Drop -= new DragEventHandler(this.TabItem_Drop);
                item.Drop += new DragEventHandler(this.TabItem_Drop);
                item.PreviewMouseMove -= new MouseEventHandler(this.TabItem_PreviewMouseMove);
                item.PreviewMouseMove += new MouseEventHandler(this.TabItem_PreviewMouseMove);
                this.CreateTabItemContextMenu(item);
            }
        }

        /// <summary>
        /// Runs each time a tab's menu opens, so item visibility reflects the current tab count,
        /// layout, mask and color state rather than the state when the menu was built. Items whose
        /// Tag is not a command tuple are skipped.
        /// </summary>
        private void Cm_Opened(object sender, RoutedEventArgs e)
        {
            foreach (object obj in (sender as System.Windows.Controls.ContextMenu).Items)
            {
                System.Tuple<TabItem, string> tag;
                System.Windows.Controls.MenuItem item = obj as System.Windows.Controls.MenuItem;
                if (item != null)
                {
                    tag = item.Tag as System.Tuple<TabItem, string>;
                    if (tag != null)
                    {
                        string command = tag.Item2;
                        if ((command == "remove") || (command == "split"))
                        {
                            // Remove and split are hidden when exactly one tab is open, so the
                            // last tab can be neither closed nor split from here. With two or more
                            // tabs they are shown.
                            if (this.ItemsSource.Count == 1)
                            {
                                item.Visibility = System.Windows.Visibility.Collapsed;
                                continue;
                            }
                            item.Visibility = System.Windows.Visibility.Visible;
                        }
                        else if (command == "singleline")
                        {
                            // Only the layout the strip is not currently using is offered. In
                            // single-line mode only "multiline" is visible, and the other way
                            // round.
                            if (this.isTabSingleLine)
                            {
                                item.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            else
                            {
                                item.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                        else if (command == "multiline")
                        {
                            if (this.isTabSingleLine)
                            {
                                item.Visibility = System.Windows.Visibility.Visible;
                            }
                            else
                            {
                                item.Visibility = System.Windows.Visibility.Collapsed;
                            }
                        }
                        else if (command == "change")
                        {
                            if (this.MaskContent == null)
                            {
                                item.Visibility = System.Windows.Visibility.Collapsed;
                            }
                            else
                            {
                                // The change item is shown only when a mask exists and the first
                                // MenuContext's mask region type contains one of two fixed
                                // substrings. This assumes base.Tag is a non-empty
                                // List<MenuContext>.
                                MenuContext context = (base.Tag as List<MenuContext>)[0];
                                if (context.MdiChildMaskRegionType.Contains("SymbolSearch") || context.MdiChildMaskRegionType.Contains("SpreadSelector"))
                                {
                                    item.Visibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    item.Visibility = System.Windows.Visibility.Collapsed;
                                }
                            }
                        }
                        else if (command == "color")
                        {
                            // Inside the color submenu, the reset entry is enabled only when that
                            // tab has a user-set background or foreground. The entry's state is
                            // left as it is when the content has no color entry.
                            foreach (System.Windows.Controls.MenuItem subItem in item.Items)
                            {
                                System.Tuple<TabItem, string> subTag = subItem.Tag as System.Tuple<TabItem, string>;
                                if ((subTag != null) && (subTag.Item2 == "resetcolor"))
                                {
                                    FrameworkElement content = subTag.Item1.Content as FrameworkElement;
                                    if (content is ITempWidget)
                                    {
                                        content = (content as ITempWidget).RealContent;
                                    }
                                    if (this.dict_tabItemColorStatus.ContainsKey(content))
                                    {
                                        subItem.IsEnabled = this.dict_tabItemColorStatus[content].IsSetBackground || this.dict_tabItemColorStatus[content].IsSetForeground;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the multi-line style again in two queued passes when single-line mode is off.
        /// The first pass checks the flag again, because it may have changed before the queued work
        /// runs, and swaps the style. The second pass runs after the containers are rebuilt, then
        /// recreates the context menus and applies the colors again.
        /// </summary>
        public void SetTabMultiLine()
        {
            if (!this.isTabSingleLine)
            {
                ThreadStart method = delegate {
                    try
                    {
                        if ((this.PART_TabControl != null) && !this.isTabSingleLine)
                        {
                            if (this.PART_TabControl != null)
                            {
                                this.PART_TabControl.Style = base.FindResource("MdiTabControlStyle_MultiLine") as Style;
                            }
                            this.SetItemHeaderVisibility();
                            ThreadStart refreshTabs = delegate {
                                try
                                {
                                    foreach (FrameworkElement element in this.ItemsSource)
                                    {
                                        TabItem item = this.PART_TabControl.ItemContainerGenerator.ContainerFromItem(element) as TabItem;
                                        if (item != null)
                                        {
                                            this.CreateTabItemContextMenu(item);
                                        }
                                    }
                                    this.PART_TabControl_SelectionChanged_UpdateColor(this.PART_TabControl, null);
                                    this.PART_TabControl.SelectionChanged -= new SelectionChangedEventHandler(this.PART_TabControl_SelectionChanged_UpdateColor);
                                    this.PART_TabControl.SelectionChanged += new SelectionChangedEventHandler(this.PART_TabControl_SelectionChanged_UpdateColor);
                                }
                                catch (Exception)
                                {
                                }
                            };
                            base.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(refreshTabs));
                        }
                    }
                    catch (Exception exception)
                    {
                        Func.SystemLogger(LogStatus.Debug, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                    }
                };
                base.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(method));
            }
        }

        /// <summary>
        /// Applies stored custom headers to the current tabs once pending layout work has finished.
        /// For ITempWidget wrappers the key is RealContent; for other items it is the element
        /// itself. Tabs without a stored header or without a generated container keep their current
        /// header.
        /// </summary>
        public void SetCustomHeader()
        {
            ThreadStart method = delegate {
                try
                {
                    if (this.PART_TabControl != null)
                    {
                        foreach (FrameworkElement element in this.ItemsSource)
                        {
                            ITempWidget widget = element as ITempWidget;
                            if (widget != null)
                            {
                                if (this.dict_customHeader.ContainsKey(widget.RealContent))
                                {
                                    TabItem item = this.PART_TabControl.ItemContainerGenerator.ContainerFromItem(element) as TabItem;
                                    if (item != null)
                                    {
                                        item.Header = this.dict_customHeader[widget.RealContent];
                                    }
                                }
                                // A wrapper is never looked up by the wrapper object itself, so it
                                // cannot pick up a header stored under the wrapper.
                                continue;
                            }
                            if (this.dict_customHeader.ContainsKey(element))
                            {
                                TabItem tabItem = this.PART_TabControl.ItemContainerGenerator.ContainerFromItem(element) as TabItem;
                                if (tabItem != null)
                                {
                                    tabItem.Header = this.dict_customHeader[element];
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    Func.SystemLogger(LogStatus.Debug, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                }
            };
            base.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(method));
        }

        /// <summary>
        /// Applies the stored colors to the current tabs after pending layout work, keyed the same
        /// way as SetCustomHeader. Unlike the selection handler, it sets the background only when a
        /// custom background was chosen, so tabs without one keep their styled background. It
        /// always sets the foreground and also covers disabled tabs.
        /// </summary>
        public void SetTabItemColor()
        {
            ThreadStart method = delegate {
                try
                {
                    if (this.PART_TabControl != null)
                    {
                        foreach (FrameworkElement element in this.ItemsSource)
                        {
                            ITempWidget widget = element as ITempWidget;
                            if (widget != null)
                            {
                                TabItem item = this.PART_TabControl.ItemContainerGenerator.ContainerFromItem(element) as TabItem;
                                if ((item != null) && this.dict_tabItemColorStatus.ContainsKey(widget.RealContent))
                                {
                                    // Selected tabs use the stored selected colors and other tabs
                                    // use the unselected colors. After a reset these differ, but
                                    // after a color has been picked they are the same.
                                    if (item.IsSelected)
                                    {
                                        if (this.dict_tabItemColorStatus[widget.RealContent].IsSetBackground)
                                        {
                                            item.Background = new SolidColorBrush(this.dict_tabItemColorStatus[widget.RealContent].SelectedBackground);
                                        }
                                        item.Foreground = new SolidColorBrush(this.dict_tabItemColorStatus[widget.RealContent].SelectedForeground);
                                    }
                                    else
                                    {
                                        if (this.dict_tabItemColorStatus[widget.RealContent].IsSetBackground)
                                        {
                                            item.Background = new SolidColorBrush(this.dict_tabItemColorStatus[widget.RealContent].UnSelectedBackground);
                                        }
                                        item.Foreground = new SolidColorBrush(this.dict_tabItemColorStatus[widget.RealContent].UnselectedForeground);
                                    }
                                }
                                continue;
                            }
                            TabItem tabItem = this.PART_TabControl.ItemContainerGenerator.ContainerFromItem(element) as TabItem;
                            if ((tabItem != null) && this.dict_tabItemColorStatus.ContainsKey(element))
                            {
                                if (tabItem.IsSelected)
                                {
                                    if (this.dict_tabItemColorStatus[element].IsSetBackground)
                                    {
                                        tabItem.Background = new SolidColorBrush(this.dict_tabItemColorStatus[element].SelectedBackground);
                                    }
                                    tabItem.Foreground = new SolidColorBrush(this.dict_tabItemColorStatus[element].SelectedForeground);
                                }
                                else
                                {
                                    if (this.dict_tabItemColorStatus[element].IsSetBackground)
                                    {
                                        tabItem.Background = new SolidColorBrush(this.dict_tabItemColorStatus[element].UnSelectedBackground);
                                    }
                                    tabItem.Foreground = new SolidColorBrush(this.dict_tabItemColorStatus[element].UnselectedForeground);
                                }
                            }
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Any failure while applying colors stops the loop for the remaining tabs and
                    // is only logged at Debug level.
                    Func.SystemLogger(LogStatus.Debug, this, new string[] { exception.Message + Environment.NewLine + exception.StackTrace });
                }
            };
            base.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new ThreadStart(method));
        }
    }
}
