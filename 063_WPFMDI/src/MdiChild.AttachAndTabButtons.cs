/*
 * Docks a detached MDI child back into its original container and handles the menu items and
 * buttons for detaching, attaching, picking tabs and adding tabs. AttachWindow moves the child
 * from the detach window's container back into ori_mdiContainer and restores its resize thumbs. A
 * ContextIdle callback then restores buttons, menu items, size and position, and queues the detach
 * window to close. Win_Closed runs when that window closes some other way; it disposes the tab
 * contents and reactivates the owner. The add and send-tab code reads this.Tag as a
 * List<MenuContext> indexed by the selected tab index, so that list must line up with the tabs.
 */
using Xceed.Wpf.Toolkit;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using System.Runtime.InteropServices;
using I4Framework;
using System.Threading;
using System.Windows.Threading;
using static I4Framework.Define;
using TCoreAPI;
using Puzzle.Interfaces.Infrastructure;

namespace WPF.MDI
{
    public partial class MdiChild : Control, IMdiWindow
    {
        /// <summary>
        /// Reverses a detach. win.contentControl.Content must be the MdiContainer that currently
        /// holds this child; any exception in the synchronous part is logged instead of thrown.
        /// </summary>
        private void AttachWindow(DetachWindow win)
        {
            try
            {
                // Closing is queued, and Win_Closed is unhooked first so this close does not
                // dispose the tab contents that are being reattached.
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)(() =>
                {
                    win.Closed -= Win_Closed;
                    win.Close();
                }));

                this.SizeChanged += MdiChild_SizeChanged;

                // Detach state is cleared before the move so later handlers see the child as
                // attached.
                isDetach = false;
                IsFitScreenHeight = false;
                detach_win = null;
                MdiContainer largest_mdiContainer = win.contentControl.Content as MdiContainer;
                // The child leaves the detach window's container before joining ori_mdiContainer
                // so it never sits in both at once. Opacity 0 hides it until the idle callback has
                // set its final size and position, so no intermediate layout is visible.
                largest_mdiContainer.Children.Remove(this);
                this.Opacity = 0;

                ori_mdiContainer.Children.Add(this);
                ori_mdiContainer.ActiveMdiChild = null;

                LockWindowSizeOnce = true;

                this.WindowState = System.Windows.WindowState.Normal;
                // Tells subscribers that this child's opened-widget entry changed now that it is
                // docked again.
                updateOpenedWidgetItemByMdiPlatform.Publish(this);

                // Template parts are looked up by name, and missing ones come back null and are
                // skipped. Each thumb found gets ori_drag_enable, so resizing is enabled or
                // disabled as that field says.
                Thumb continue_resizeLeft = (Thumb)this.Template.FindName("ResizeLeft", this);
                Thumb continue_resizeTopLeft = (Thumb)this.Template.FindName("ResizeTopLeft", this);
                Thumb continue_resizeTop = (Thumb)this.Template.FindName("ResizeTop", this);
                Thumb continue_resizeTopRight = (Thumb)this.Template.FindName("ResizeTopRight", this);
                Thumb continue_resizeRight = (Thumb)this.Template.FindName("ResizeRight", this);
                Thumb continue_resizeBottomRight = (Thumb)this.Template.FindName("ResizeBottomRight", this);
                Thumb continue_resizeBottom = (Thumb)this.Template.FindName("ResizeBottom", this);
                Thumb continue_resizeBottomLeft = (Thumb)this.Template.FindName("ResizeBottomLeft", this);

                if (continue_resizeLeft != null)
                {
                    continue_resizeLeft.IsEnabled = ori_drag_enable;
                }
                if (continue_resizeTopLeft != null)
                {
                    continue_resizeTopLeft.IsEnabled = ori_drag_enable;
                }
                if (continue_resizeTop != null)
                {
                    continue_resizeTop.IsEnabled = ori_drag_enable;
                }
                if (continue_resizeTopRight != null)
                {
                    continue_resizeTopRight.IsEnabled = ori_drag_enable;
                }
                if (continue_resizeRight != null)
                {
                    continue_resizeRight.IsEnabled = ori_drag_enable;
                }
                if (continue_resizeBottomRight != null)
                {
                    continue_resizeBottomRight.IsEnabled = ori_drag_enable;
                }
                if (continue_resizeBottom != null)
                {
                    continue_resizeBottom.IsEnabled = ori_drag_enable;
                }
                if (continue_resizeBottomLeft != null)
                {
                    continue_resizeBottomLeft.IsEnabled = ori_drag_enable;
                }

                // ContextIdle runs after pending layout and input work, so the reattached template
                // and layout exist before visibility and size are changed. Exceptions here are
                // swallowed.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (ThreadStart)(() =>
                {
                    try
                    {
                        if (minimizeButton != null)
                        {
                            minimizeButton.Visibility = ori_visibility_minimizeButton;
                        }
                        // In a single-widget app the maximize buttons keep their current
                        // visibility.
                        if (maximizeButton != null && !bSingleWidgetApp)
                        {
                            maximizeButton.Visibility = ori_visibility_maximizeButton;
                        }
                        if (maximizeButton_for_detachWindow != null && !bSingleWidgetApp)
                        {
                            maximizeButton_for_detachWindow.Visibility = Visibility.Hidden;
                        }
                        if (closeButton != null)
                        {
                            closeButton.Visibility = ori_visibility_closeButton;
                        }

                        if (attachButton != null)
                        {
                            attachButton.Visibility = Visibility.Hidden;
                        }

                        if (detachButton != null)
                        {
                            detachButton.Visibility = Visibility.Visible;
                        }

                        if (menuItem_detach != null)
                        {
                            menuItem_detach.Visibility = Visibility.Visible;
                        }
                        if (menuItem_detachTopmost != null)
                        {
                            menuItem_detachTopmost.Visibility = Visibility.Visible;
                        }

                        // attachButton was hidden just above, so the attach menu item ends up
                        // Hidden unless this is a single-widget app, in which case it is left as
                        // is.
                        if (menuItem_attach != null)
                        {
                            if(attachButton != null && !bSingleWidgetApp)
                            {
                                menuItem_attach.Visibility = attachButton.Visibility;
                            }                            
                        }

                        if (menuItem_topmost != null)
                        {
                            menuItem_topmost.Visibility = Visibility.Hidden;
                        }

                        if (menuitem_autoHideTitle != null)
                        {
                            menuitem_autoHideTitle.Visibility = Visibility.Visible;
                        }

                        if (settingButton != null)
                        {
                            settingButton.Visibility = Visibility.Visible;
                        }

                        // A zero or negative stored size is skipped, which keeps the child's
                        // current dimension.
                        if (win.AttachHeight > 0)
                        {
                            this.Height = win.AttachHeight;
                        }
                        if (win.AttachWidth > 0)
                        {
                            this.Width = win.AttachWidth;
                        }
                        // Puts the child back at the position held in ori_mdichild_position and
                        // only then makes it visible and focused.
                        this.Position = new Point(ori_mdichild_position.X, ori_mdichild_position.Y);
                        this.Opacity = 1;
                        this.Focus();

                        this.UpdateAllGroupButton();
                    }
                    catch (Exception)
                    {

                    }
                }));

                // These run right away, before the queued idle callback.
                this.SetCustomHeader();
                this.SetTabItemColor();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Error, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Ignored when already detached. Unlike the topmost variant below, this handler also
        /// refreshes the group buttons.
        /// </summary>
        private void MenuItem_detach_Click(object sender, RoutedEventArgs e)
        {
            if (IsDetach)
            {
                return;
            }
            AddDetachWindow(true, false);
            UpdateAllGroupButton();
        }

        private void MenuItem_detachTopmost_Click(object sender, RoutedEventArgs e)
        {
            if (IsDetach)
            {
                return;
            }
            AddDetachWindow(true, true);
        }

        /// <summary>
        /// The clicked menu item's Tag carries the DetachWindow to reattach. If the sender is not a
        /// MenuItem, nothing is attached, but the group buttons are still refreshed.
        /// </summary>
        private void MenuItem_attach_Click(object sender, RoutedEventArgs e)
        {
            DetachWindow detachWin = null;
            MenuItem menuItem = sender as MenuItem;
            if (menuItem != null)
            {
                detachWin = menuItem.Tag as DetachWindow;
                this.AttachWindow(detachWin);
            }
            UpdateAllGroupButton();
        }

        /// <summary>
        /// AttachWindow unhooks this handler, so it runs only when the detach window is closed some
        /// other way. Every tab item that implements IDisposable is disposed and logged, and then
        /// the owner window is activated if it is still loaded.
        /// </summary>
        private void Win_Closed(object sender, EventArgs e)
        {
            try
            {
                detach_win = null;
                DetachWindow win = sender as DetachWindow;
                foreach (FrameworkElement element in this.PART_TabControl.Items)
                {
                    IDisposable disposeElement = element as IDisposable;
                    if (disposeElement != null)
                    {
                        disposeElement.Dispose();
                        Func.SystemLogger(LogStatus.Debug, this, "[Win_Closed] Dispose " + disposeElement.ToString() + " " + disposeElement.GetHashCode());
                    }
                }

                if(win.Owner != null)
                {
                    Window owner = win.Owner;
                    if (owner != null && owner.IsLoaded)
                    {
                        owner.Activate();
                    }
                }                
            }
            catch (Exception ex)
            {
                Logger.Exception(this, ex);
            }
        }

        /// <summary>
        /// The menu is rebuilt on every click so it matches the current ItemsSource. Right after
        /// each Add, Count - 1 is the new item's index; for example, SelectedIndex 2 checks the
        /// third entry.
        /// </summary>
        private void Btn_tab_select_Click(object sender, RoutedEventArgs e)
        {
            Button btn_tab_select = sender as Button;
            if (btn_tab_select.ContextMenu != null)
            {
                btn_tab_select.ContextMenu.Items.Clear();
                foreach (FrameworkElement element in this.ItemsSource)
                {
                    MenuItem mi = new MenuItem();
                    mi.Header = element.Tag.ToString();
                    mi.Tag = element;
                    mi.IsCheckable = true;
                    mi.Click += MenuItem_Click;
                    btn_tab_select.ContextMenu.Items.Add(mi);
                    if (PART_TabControl.SelectedIndex == btn_tab_select.ContextMenu.Items.Count - 1)
                    {
                        mi.IsChecked = true;
                    }
                }
                btn_tab_select.ContextMenu.IsOpen = true;
            }

            // Marking the event handled stops the click from bubbling to parent elements.
            e.Handled = true;
        }

        /// <summary>
        /// Selection changes only if the item is still among the tabs and is not already selected.
        /// </summary>
        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement item = (sender as MenuItem).Tag as FrameworkElement;
            if (this.ItemsSource.Contains(item) && this.PART_TabControl.SelectedItem != item)
            {
                this.PART_TabControl.SelectedItem = item;
            }
        }

        /// <summary>
        /// When the selected tab's MenuContext has no MdiChildMaskRegionType, the add request is
        /// published directly. Otherwise the mask is shown and its content is reset to add a new
        /// tab. Exceptions, such as SelectedIndex being -1, are swallowed.
        /// </summary>
        private void Btn_add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                List<MenuContext> menuContexts = this.Tag as List<MenuContext>;
                int selectItemIndex = this.PART_TabControl.SelectedIndex;
                if (string.IsNullOrEmpty(menuContexts[selectItemIndex].MdiChildMaskRegionType))
                {
                    SendAddNewTab(null, null, true, 0);
                }
                else
                {
                    // The call is synchronous, so the mask state is set before the click handler
                    // returns. is_from_btn_add records that the mask was opened by this button.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            this.IsMask = true;
                            this.is_from_btn_add = true;

                            IMdiChildAppendContent mask_content = this.MaskContent as IMdiChildAppendContent;
                            if (mask_content != null)
                            {
                                mask_content.IsAddNewTab = true;
                                mask_content.ResetState();
                                mask_content.SetFocus();
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }));
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Packs the selected tab's MenuContext together with this child's guid, detach, topmost
        /// and start-up state into ResolveWidgetData. It then wraps that in EventPlatformArgs and
        /// publishes it on the add-widget event; Btn_add_Click passes null arguments, select true
        /// and addType 0. Failures are swallowed.
        /// </summary>
        private void SendAddNewTab(object args, string tabTitle, bool isSelect, int addType)
        {
            try
            {
                List<MenuContext> menuContexts = this.Tag as List<MenuContext>;
                int selectItemIndex = this.PART_TabControl.SelectedIndex;


                ResolveWidgetData resolveWidgetData = new ResolveWidgetData
                {
                    MenuContext = menuContexts[selectItemIndex],
                    Guid = this.guid,
                    WidgetArgs = args,
                    TabTitle = tabTitle,
                    IsSelect = isSelect,
                    AddType = addType,
                    IsDetach = this.IsDetach,
                    Topmost = this.Topmost,
                    StartUpParam = this.StartUpParam,
                };
                EventPlatformArgs eventPlatformArg = new EventPlatformArgs(this, this.guid)
                {
                    Args = resolveWidgetData
                };
                this.addWidgetToMdiEventPlatform.Publish(eventPlatformArg);
            }
            catch (Exception)
            {

            }
        }

        private void MdiChild_Unloaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Focuses every other child of the group first and this child last, so this one keeps
        /// focus. The drag-over flag is cleared on all of them.
        /// </summary>
        private void MdiChild_GotFocus(object sender, RoutedEventArgs e)
        {
            foreach (MdiChild mdiChild in this.GetGroupOtherChildren(false))
            {
                mdiChild.Focus();
                mdiChild.IsDragOver = false;
            }

            this.Focus();
            this.IsDragOver = false;
        }

        private void MdiChild_LostFocus(object sender, RoutedEventArgs e)
        {
        }

    }
}
