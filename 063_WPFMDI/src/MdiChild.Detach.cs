/*
 * Moves an MDI child out of its container into its own DetachWindow and keeps that window in step
 * with the child afterwards. AddDetachWindow takes the child out of its container and out of any
 * group. It builds the window, hosts the child in a fresh MdiContainer as the window's content,
 * sizes and places the window within the combined screen working area, and shows it. It then swaps
 * the header buttons and turns off the child's own resize thumbs. A deferred ContextIdle callback
 * finishes placement, maximizes the child inside the window and hides buttons for some region
 * types. The handlers it subscribes keep the border brush, the maximize-button style and, for two
 * region types, the window size tied to the child.
 */
using Xceed.Wpf.Toolkit;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Interfaces;
using I4Framework;
using static I4Framework.Define;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Data;
using System.Windows.Threading;

using Prism.Events;
using System.Windows.Markup;
using TCoreAPI;
namespace WPF.MDI
{
    public partial class MdiChild : Control, IMdiWindow
    {
        /// <summary>
        /// Width or height passed as NaN gives a window of fixed size whose other dimension tracks
        /// the child. Leaving both at 0 uses the child's current size. Leaving x and y at -1 lets
        /// the method choose the position. The return value is the window as far as it got: null
        /// only when a failure came before construction, otherwise the possibly half-configured
        /// window, since every failure inside the try is logged and not rethrown.
        /// </summary>
        public Window AddDetachWindow(bool fromDetachButton, bool topmost, double width = 0, double height = 0,
                                               double x = -1, double y = -1, Window ownerWin = null, bool openFromMenu = false, bool multiScreenVertical = false, bool showWindow = true)
        {
            // Tag must be a non-empty List<MenuContext>, because element 0 is read without a
            // check. This line and the log call sit outside the try, so a missing or empty list
            // throws straight to the caller.
            List<MenuContext> b = Tag as List<MenuContext>;
            Logger.Debug(this,
                "[AddDetachWindow]" +
                " RegionType=" + b[0].RegionType?.ToString() +
                " fromDetachButton=" + fromDetachButton.ToString() +
                " topmost=" + topmost.ToString() +
                " width=" + width.ToString() +
                " height=" + height.ToString() +
                " x=" + x.ToString() +
                " y=" + y.ToString() +
                " openFromMenu=" + openFromMenu.ToString() +
                " multiScreenVertical=" + multiScreenVertical.ToString());

            // Declared outside the try so that the final return hands back whatever window was
            // built before any failure.
            DetachWindow win = null;

            try
            {
                // Set before anything else because MdiChild_SizeChanged, Win_StateChanged and
                // Win_WindowStateChanged all do nothing unless IsDetach is true.
                IsDetach = true;
                MdiContainer mdiContainer = Container;
                // The source container is kept in a field. The deferred callback scans its
                // list_detach_window when cascading windows opened from the menu.
                ori_mdiContainer = mdiContainer;
                // The child leaves its old container here and is added to the window's own
                // container at mdiContainer2.Children.Add further down.
                mdiContainer.Children.Remove(this);

                TrySplitGroup();
                // A detached child no longer belongs to a group, so its group id is cleared and
                // the group toggle is unchecked before all group buttons are refreshed.
                if (IsGroupMdiChild)
                {
                    MdiChildGroupId = "";
                    if (groupButton != null)
                    {
                        groupButton.IsChecked = false;
                    }
                }
                UpdateAllGroupButton();
                // The window is built around this child. Its MdiChild property is checked for null
                // just below before the header text and tab colour are applied.
                win = new DetachWindow(this);

                // Focus changes of the window drive the child's border brush through Win_Activated
                // and Win_Deactivated.
                win.Activated += Win_Activated;
                win.Deactivated += Win_Deactivated;

                // The child's size at the moment of detaching is recorded on the window before any
                // of the sizing rules below change it.
                win.AttachWidth = this.ActualWidth;
                win.AttachHeight = this.ActualHeight;
                if (win.MdiChild != null)
                {
                    win.MdiChild.SetCustomHeader();
                    win.MdiChild.SetTabItemColor();
                }
                


                // This sets the child's own Topmost property, not the window's. The window's
                // stacking is decided from the setting read next.
                Topmost = topmost;
                // The Master2_MiniMode value comes from the user INI file first and falls back to
                // global permanent data with default "0". The same string later decides whether
                // the attach button is shown.
                string sIsMasterOneOpen = Util.ReadString("WidgetsContainerControl", "Master2_MiniMode", "", UserSettingINI, "utf-8", 1024);
                if (string.IsNullOrEmpty(sIsMasterOneOpen))
                {
                    sIsMasterOneOpen = Func.GetAppGlobalPermanentData("Master2_MiniMode", "0", true);
                }
                // With mode "0", a topmost request is met by making the main window the owner, so
                // the detached window stays above it. Any other mode sets the window's Topmost
                // flag directly.
                if (sIsMasterOneOpen == "0")
                {
                    if (Topmost)
                    {
                        win.Owner = System.Windows.Application.Current.MainWindow;
                    }
                }
                else
                {
                    win.Topmost = Topmost;
                }
                // An explicit owner replaces any owner assigned just above.
                if (ownerWin != null)
                {
                    win.Owner = ownerWin;
                }
                this.detach_win = win;
                // A prepared child registers with the source container now. A normal child
                // registers with it later, together with the new container, so either way the
                // source list gets the window once.
                if (IsPrepare)
                {
                    mdiContainer.list_detach_window.Add(win);
                }
                // The Contains check keeps list_all_detachWindow free of duplicates when the same
                // window passes through here again.
                if (!list_all_detachWindow.Contains(win))
                {
                    list_all_detachWindow.Add(win);
                }
                win.StateChanged += Win_StateChanged;
                win.Closed += Win_Closed;

                try
                {
                    // When the template has Header_selectedTitle, the window title is bound to
                    // "Title text". For example, Title "Chart" and header text "AAPL" give "Chart
                    // AAPL", and the title updates when either changes. Without that element, or
                    // on any error, the title is a one-time copy of Title.
                    TextBlock header_selectedTitle = (TextBlock)this.Template?.FindName("Header_selectedTitle", this);
                    if (header_selectedTitle != null)
                    {
                        Binding b1 = new Binding("Title");
                        b1.Source = this;

                        Binding b2 = new Binding("Text");
                        b2.Source = header_selectedTitle;

                        var mBinding = new MultiBinding();
                        mBinding.StringFormat = "{0} {1}";
                        mBinding.Bindings.Add(b1);
                        mBinding.Bindings.Add(b2);

                        win.SetBinding(Window.TitleProperty, mBinding);
                    }
                    else
                    {
                        win.Title = this.Title;
                    }
                }
                catch (Exception)
                {
                    win.Title = this.Title;
                }

                // The custom caption label gets the plain Title as a one-time copy, without the
                // header text and without a binding.
                win.I4F_MainWindowTitle.Content = this.Title;

                // Only non-negative coordinates are saved to ori_mdichild_position. A negative X
                // or Y leaves the previously stored value in place.
                if (this.Position.X >= 0)
                    this.ori_mdichild_position.X = this.Position.X;
                if (this.Position.Y >= 0)
                    this.ori_mdichild_position.Y = this.Position.Y;

                // Sizing rules, checked in order. NaN width gives a width of 400 with the given
                // height if positive. NaN height gives a height of 400 with the given width if
                // positive. Both of these get no drag resizing and a SizeChanged hook. Otherwise
                // positive width and height are used, then the child's actual size, then its
                // minimum size, and failing all of these the window keeps its own defaults.
                // Example: width NaN and height 300 gives a 400x300 window. Both NaN gives width
                // 400 and the default height.
                if (Double.IsNaN(width))
                {
                    win.Width = 400;
                    this.SizeChanged += MdiChild_SizeChanged;
                    if (height > 0)
                    {
                        win.Height = height;
                    }
                    win.DisableDragChangeSize();
                }
                else if (Double.IsNaN(height))
                {
                    win.Height = 400;
                    this.SizeChanged += MdiChild_SizeChanged;
                    if (width > 0)
                    {
                        win.Width = width;
                    }
                    win.DisableDragChangeSize();
                }
                else if (width > 0 && height > 0)
                {
                    win.Height = height;
                    win.Width = width;
                }
                else if (this.ActualHeight > 0 && this.ActualWidth > 0)
                {
                    win.Height = this.ActualHeight;
                    win.Width = this.ActualWidth;
                }
                else if (this.MinHeight > 0 && this.MinWidth > 0)
                {
                    win.Height = this.MinHeight;
                    win.Width = this.MinWidth;
                }
                // Minimum sizes are copied independently, so a child with only MinWidth set limits
                // only the window's width.
                if (this.MinHeight > 0)
                {
                    win.MinHeight = this.MinHeight;
                }
                if (this.MinWidth > 0)
                {
                    win.MinWidth = this.MinWidth;
                }

                // The new container marked with true hosts the child inside the window. It gets
                // the window in its own list, and a non-prepared child also adds the window to the
                // source container's list here.
                MdiContainer mdiContainer2 = new MdiContainer(true);
                if (!IsPrepare)
                {
                    mdiContainer2.list_detach_window.Add(win);
                    ori_mdiContainer.list_detach_window.Add(win);
                }
                mdiContainer2.IsDetach = true;
                mdiContainer2.Children.Add(this);

                // The fixed dark background is parsed from a hex colour string.
                mdiContainer2.Background = new System.Windows.Media.BrushConverter().ConvertFromString("#252526") as System.Windows.Media.Brush;
                if (mdiContainer2.sv != null)
                {
                    mdiContainer2.sv.HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled;
                    mdiContainer2.sv.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;
                }
                win.contentControl.Content = mdiContainer2;
                win.container = mdiContainer2;

                List<MenuContext> list_menuContext = Tag as List<MenuContext>;
                // When the region disallows maximize, the window's maximize button is hidden.
                // Resizing is also switched off unless the region type text contains
                // FlashOrderBox, SpreadTrade or CombatFlash, which stay resizable.
                if (!list_menuContext[0].EnableMaximize)
                {
                    win.I4F_MainWindowMaximize.Visibility = Visibility.Hidden;
                    if (!list_menuContext[0].RegionType.ToString().Contains("FlashOrderBox") &&
                        !list_menuContext[0].RegionType.ToString().Contains("SpreadTrade") &&
                        !list_menuContext[0].RegionType.ToString().Contains("CombatFlash"))
                    {
                        win.EnableResize = false;
                        win.DisableDragChangeSize();
                    }
                }

                // The child now sits at the origin of its new container. Its earlier position was
                // saved in ori_mdichild_position above.
                Position = new System.Windows.Point(0, 0);

                bool isToolWindow = false;
                // A region counts as a tool window when its type text contains any entry of
                // ToolWindowRegionTypes as a substring. Tool windows are not maximized inside the
                // window in the deferred step.
                foreach (string type in ToolWindowRegionTypes)
                {
                    if (list_menuContext[0].RegionType.ToString().Contains(type))
                    {
                        isToolWindow = true;
                        break;
                    }
                }

                // Screen working-area rectangles are multiplied by GetScreenScale2, while cursor
                // positions below are multiplied by GetScreenScale1.
                double scale1 = Common.GetScreenScale2();


                double scale = Common.GetScreenScale1();

                //right working area
                int num_screen = System.Windows.Forms.Screen.AllScreens.Length;
                // The bounds start at 0, so left can only move negative and right and bottom can
                // only grow, giving a bounding box over all screens. Example at scale 1: screens
                // spanning -1280..0 and 0..1920 give left -1280 and right 1920. No top bound is
                // kept; the top is clamped to 0 instead.
                double workingArea_left = 0;
                double workingArea_right = 0;
                double workingArea_bottom = 0;
                for (int i = 0; i < num_screen; i++)
                {
                    System.Drawing.Rectangle r = System.Windows.Forms.Screen.AllScreens[i].WorkingArea;
                    Logger.Debug(this,
                        "[AddDetachWindow] " + i.ToString() + " r.Bottom=" + r.Bottom);
                    Logger.Debug(this,
                        "[AddDetachWindow] " + i.ToString() + " r.Left=" + r.Left);
                    Logger.Debug(this,
                        "[AddDetachWindow] " + i.ToString() + " r.Right=" + r.Right);
                    if (r.Bottom * scale1 > workingArea_bottom)
                    {
                        workingArea_bottom = r.Bottom * scale1;
                    }
                    if (r.Left * scale1 < workingArea_left)
                    {
                        workingArea_left = r.Left * scale1;
                    }
                    if (r.Right * scale1 > workingArea_right)
                    {
                        workingArea_right = r.Right * scale1;
                    }
                }

                // With explicit coordinates, only the horizontal position is checked here, and an
                // x outside the combined span falls back to centring on screen. The coordinates
                // themselves are applied, and the window shown, in the deferred callback, because
                // this branch skips the show step below.
                if (x != -1 && y != -1)
                {
                    if (!(workingArea_left <= x && x <= workingArea_right))
                    {
                        win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                }
                else
                {
                    try
                    {
                        // New non-prepared FlashOrderBox windows cascade. The first one seeds
                        // lastPosition from the scaled cursor position, and each later one opens
                        // positionShift further right and down than the one before.
                        if (list_menuContext != null && list_menuContext[0].RegionType.ToString().Contains("FlashOrderBox") && !IsPrepare)
                        {
                            if (lastPosition.X == -1 && lastPosition.Y == -1)
                            {
                                double top = System.Windows.Forms.Cursor.Position.Y * scale;
                                double left = System.Windows.Forms.Cursor.Position.X * scale;

                                lastPosition.X = left;
                                lastPosition.Y = top;
                            }
                            x = lastPosition.X;
                            y = lastPosition.Y;

                            lastPosition.X += positionShift;
                            lastPosition.Y += positionShift;

                            win.Top = y;
                            win.Left = x;
                            Logger.Debug(this,
                                "[AddDetachWindow] FalshOrderBox win.Top=" + win.Top.ToString());
                            Logger.Debug(this,
                                "[AddDetachWindow] FalshOrderBox win.Left=" + win.Left.ToString());

                            // The cascaded position is pulled back onto the screens. A negative
                            // top becomes 0, the left and right edges are compared with the
                            // working-area bounds times scale, and a window running past the
                            // bottom restarts at the top rather than moving up.
                            if (win.Top < 0)
                            {
                                win.Top = 0;
                                Logger.Debug(this,
                                    "[AddDetachWindow] 3 win.Top=" + win.Top.ToString());
                            }
                            if (win.Left < workingArea_left * scale)
                            {
                                win.Left = workingArea_left;
                                Logger.Debug(this,
                                    "[AddDetachWindow] 4 win.Left=" + win.Left.ToString() +
                                                    " workingArea_left=" + workingArea_left.ToString());
                            }
                            if (win.Left + win.Width > workingArea_right * scale)
                            {
                                win.Left = workingArea_right - win.Width;
                                Logger.Debug(this,
                                    "[AddDetachWindow] 5 win.Left=" + win.Left.ToString() +
                                                    " workingArea_right=" + workingArea_right.ToString() +
                                                    " win.Width=" + win.Width.ToString());
                            }
                            if (win.Top + win.Height > workingArea_bottom * scale)
                            {
                                win.Top = 0;
                                Logger.Debug(this,
                                    "[AddDetachWindow] 6 win.Top=" + win.Top.ToString() +
                                                    " workingArea_bottom=" + workingArea_bottom.ToString() +
                                                    " win.Height=" + win.Height.ToString());
                            }
                        }
                        else if (openFromMenu)
                        {
                            // Windows opened from the menu start centred on screen. The deferred
                            // callback then moves them off any window already at the same spot.
                            win.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                        }
                        else
                        {
                            // Vertical multi-screen opening with an owner offsets the new window
                            // by positionShift from the owner. Otherwise it opens at the cursor,
                            // converted with scale.
                            if (multiScreenVertical && ownerWin != null)
                            {
                                win.Top = ownerWin.Top + positionShift;
                                win.Left = ownerWin.Left + positionShift;
                                Logger.Debug(this,
                                    "[AddDetachWindow] 1 win.Top=" + win.Top.ToString() +
                                                    " ownerWin.Top=" + ownerWin.Top.ToString());
                                Logger.Debug(this,
                                    "[AddDetachWindow] 1 win.Left=" + win.Left.ToString() +
                                                    " ownerWin.Left=" + ownerWin.Left.ToString());
                            }
                            else
                            {
                                win.Top = System.Windows.Forms.Cursor.Position.Y * scale;
                                win.Left = System.Windows.Forms.Cursor.Position.X * scale;
                                Logger.Debug(this, "[AddDetachWindow] 2 win.Top=" + win.Top.ToString()
                                                   + " Cursor.Position.Y=" + System.Windows.Forms.Cursor.Position.Y
                                                   + " scale1=" + scale.ToString());
                                Logger.Debug(this, "[AddDetachWindow] 2 win.Left=" + win.Left.ToString()
                                                   + " Cursor.Position.X=" + System.Windows.Forms.Cursor.Position.X
                                                   + " scale1=" + scale.ToString());
                            }

                            // The window is clamped into the bounding box: the top is at least 0,
                            // the left edge is at least the left bound, and the right and bottom
                            // edges are moved back inside. Example: right bound 1920, width 400
                            // and Left 1700 give Left 1520.
                            if (win.Top < 0)
                            {
                                win.Top = 0;
                                Logger.Debug(this,
                                    "[AddDetachWindow] 3 win.Top=" + win.Top.ToString());
                            }
                            if (win.Left < workingArea_left)
                            {
                                win.Left = workingArea_left;
                                Logger.Debug(this,
                                    "[AddDetachWindow] 3 win.Left=" + win.Left.ToString() +
                                                    " workingArea_left=" + workingArea_left.ToString());
                            }
                            if (win.Left + win.Width > workingArea_right)
                            {
                                win.Left = workingArea_right - win.Width;
                                Logger.Debug(this,
                                    "[AddDetachWindow] 4 win.Left=" + win.Left.ToString() +
                                                    " workingArea_right=" + workingArea_right.ToString() +
                                                    " win.Width=" + win.Width.ToString());
                            }
                            if (win.Top + win.Height > workingArea_bottom)
                            {
                                win.Top = workingArea_bottom - win.Height;
                                Logger.Debug(this,
                                    "[AddDetachWindow] 4 win.Top=" + win.Top.ToString() +
                                                    " workingArea_bottom=" + workingArea_bottom.ToString() +
                                                    " win.Height=" + win.Height.ToString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure during placement is logged and the window falls back to the
                        // top-left corner.
                        Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        win.Top = 0;
                        win.Left = 0;
                        Logger.Debug(this,
                            "[AddDetachWindow] exception!! win.Top=" + win.Top.ToString());
                        Logger.Debug(this,
                            "[AddDetachWindow] exception!! win.Left=" + win.Left.ToString());
                    }

                    if (showWindow)
                    {
                        // A prepared window is shown far off screen, with no activation and no
                        // taskbar entry. It then exists and loads without appearing to the user.
                        if (IsPrepare)
                        {
                            win.Top = -99999;
                            win.Left = -99999;

                            win.ShowActivated = false;
                            win.ShowInTaskbar = false;

                            win.Show();
                        }
                        else
                        {
                            win.Show();
                        }
                    }
                }
                
                // The opened-widget update event is published only when detaching came from the
                // detach button.
                if (fromDetachButton)
                {
                    updateOpenedWidgetItemByMdiPlatform.Publish(this);
                }

                // The header maximize button's visibility is saved before hiding it. Without that
                // button, the saved value comes from EnableMaximize: Collapsed when maximize is
                // disallowed, Visible when allowed.
                if (maximizeButton != null)
                {
                    ori_visibility_maximizeButton = maximizeButton.Visibility;
                    maximizeButton.Visibility = Visibility.Hidden;
                }
                else
                {
                    if (!list_menuContext[0].EnableMaximize)
                    {
                        ori_visibility_maximizeButton = Visibility.Collapsed;
                    }
                    else
                    {
                        ori_visibility_maximizeButton = Visibility.Visible;
                    }
                }
                // The window's own maximize button is turned on only when the saved header
                // visibility is Visible; otherwise it is left as it is.
                if (maximizeButton_for_detachWindow != null)
                {
                    if (ori_visibility_maximizeButton == Visibility.Visible)
                    {
                        maximizeButton_for_detachWindow.Visibility = Visibility.Visible;
                    }
                }

                // Attach is offered when the mode setting is "0" or the child is a child window,
                // and not in a single-widget app. If the condition holds but the app is
                // single-widget, the visibility is left untouched. Any other mode hides the
                // button.
                if (attachButton != null)
                {
                    if (sIsMasterOneOpen == "0" || IsChildWindow)
                    {
                        if (!bSingleWidgetApp)
                        {
                            attachButton.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        attachButton.Visibility = Visibility.Hidden;
                    }
                }
                if (detachButton != null)
                {
                    detachButton.Visibility = Visibility.Hidden;
                }
                if(menuItem_detach != null)
                {
                    menuItem_detach.Visibility = Visibility.Hidden;
                }
                if (menuItem_detachTopmost != null)
                {
                    menuItem_detachTopmost.Visibility = Visibility.Hidden;
                }
                // The attach menu item copies the attach button's visibility outside single-widget
                // apps, and it holds the detached window in its Tag.
                if (menuItem_attach != null)
                {
                    if (attachButton != null && !bSingleWidgetApp)
                    {
                        menuItem_attach.Visibility = attachButton.Visibility;
                    }
                    menuItem_attach.Tag = win;
                }
                if (menuItem_topmost != null)
                {
                    menuItem_topmost.Visibility = Visibility.Visible;
                }
                if (menuitem_autoHideTitle != null)
                {
                    menuitem_autoHideTitle.Visibility = Visibility.Hidden;
                }

                // The child's own resize thumbs are looked up by template name and each one found
                // is disabled. Only the left thumb's previous enabled state is kept in
                // ori_drag_enable.
                Thumb ResizeLeft = (Thumb)Template.FindName("ResizeLeft", this);
                Thumb ResizeTopLeft = (Thumb)Template.FindName("ResizeTopLeft", this);
                Thumb ResizeTop = (Thumb)Template.FindName("ResizeTop", this);
                Thumb ResizeTopRight = (Thumb)Template.FindName("ResizeTopRight", this);
                Thumb ResizeRight = (Thumb)Template.FindName("ResizeRight", this);
                Thumb ResizeBottomRight = (Thumb)Template.FindName("ResizeBottomRight", this);
                Thumb ResizeBottom = (Thumb)Template.FindName("ResizeBottom", this);
                Thumb ResizeBottomLeft = (Thumb)Template.FindName("ResizeBottomLeft", this);
                if (ResizeLeft != null)
                {
                    ori_drag_enable = ResizeLeft.IsEnabled;
                }
                if (ResizeLeft != null)
                {
                    ResizeLeft.IsEnabled = false;
                }
                if (ResizeTopLeft != null)
                {
                    ResizeTopLeft.IsEnabled = false;
                }
                if (ResizeTop != null)
                {
                    ResizeTop.IsEnabled = false;
                }
                if (ResizeTopRight != null)
                {
                    ResizeTopRight.IsEnabled = false;
                }
                if (ResizeRight != null)
                {
                    ResizeRight.IsEnabled = false;
                }
                if (ResizeBottomRight != null)
                {
                    ResizeBottomRight.IsEnabled = false;
                }
                if (ResizeBottom != null)
                {
                    ResizeBottom.IsEnabled = false;
                }
                if (ResizeBottomLeft != null)
                {
                    ResizeBottomLeft.IsEnabled = false;
                }

                // Queued at ContextIdle priority, this work runs only after the current dispatcher
                // work at higher priority has finished. By then the method has returned and the
                // window has had a chance to show and settle its Left and Top.
                this.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle,
                    new ThreadStart(() =>
                    {
                        try
                        {
                            // For menu-opened windows, the window is shown and its top clamped.
                            // The scan then shifts by positionShift until no other window in the
                            // source container's list sits at exactly the same Left and Top.
                            // Example: with windows at (100,100) and (100+s,100+s), the new one
                            // ends at (100+2s,100+2s).
                            if (openFromMenu)
                            {
                                if (showWindow)
                                {
                                    win.Show();
                                }
                                if (win.Top < 0)
                                {
                                    win.Top = 0;
                                    Logger.Debug(this,
                                        "[AddDetachWindow] 00 win.Top=" + win.Top.ToString());
                                }
                                x = win.Left;
                                y = win.Top;
                                bool bExistAlready = false;
                                do
                                {
                                    bExistAlready = false;
                                    foreach (DetachWindow w in mdiContainer.list_detach_window)
                                    {
                                        if (w != win && w.Left == x && w.Top == y)
                                        {
                                            bExistAlready = true;
                                            x += positionShift;
                                            y += positionShift;
                                            break;
                                        }
                                    }

                                } while (bExistAlready);

                                win.Left = x;
                                win.Top = y;
                                Logger.Debug(this,
                                    "[AddDetachWindow] 01 win.Left=" + win.Left.ToString());
                                Logger.Debug(this,
                                    "[AddDetachWindow] 01 win.Top=" + win.Top.ToString());
                            }
                            else if (x != -1 && y != -1)
                            {
                                // Explicit coordinates are applied only when x lies inside the
                                // combined horizontal span. Otherwise the centring chosen earlier
                                // stands. A negative top is still pulled to 0.
                                if (showWindow)
                                {
                                    win.Show();
                                }
                                if (workingArea_left <= x && x <= workingArea_right)
                                {
                                    win.Left = x;
                                    win.Top = y;
                                    Logger.Debug(this,
                                        "[AddDetachWindow] 02 win.Left=" + win.Left.ToString());
                                    Logger.Debug(this,
                                        "[AddDetachWindow] 02 win.Top=" + win.Top.ToString());
                                }
                                if (win.Top < 0)
                                {
                                    win.Top = 0;
                                    Logger.Debug(this,
                                        "[AddDetachWindow] 03 win.Top=" + win.Top.ToString());
                                }
                            }
                            
                            // Prepared windows are not activated, so the off-screen window does
                            // not take focus.
                            if (win.MdiChild == null || !win.MdiChild.IsPrepare)
                            {
                                win.Activate();
                            }

                            // Non-tool regions are maximized inside the detached container so the
                            // child fills the window, with LockWindowSizeOnce set just before the
                            // state change.
                            if (!isToolWindow)
                            {
                                LockWindowSizeOnce = true;
                                WindowState = WindowState.Maximized;
                            }
                            // The settings button stays visible only if its context menu has at
                            // least one visible MenuItem. Entries of other types are ignored.
                            if (settingButton != null)
                            {
                                settingButton.Visibility = Visibility.Hidden;

                                foreach (var context in settingButton.ContextMenu.Items)
                                {
                                    MenuItem menu = context as MenuItem;
                                    if (menu != null && menu.Visibility == Visibility.Visible)
                                    {
                                        settingButton.Visibility = Visibility.Visible;
                                        break;
                                    }
                                }
                            }

                            // When browserMode is "0", TVChart, IVRankList, OIList and
                            // WatchListView regions lose their attach, detach and group buttons.
                            // In other modes only IVRankList does. Region types are matched as
                            // substrings.
                            if (browserMode == "0")
                            {
                                if (list_menuContext[0].RegionType.ToString().Contains("TVChart") ||
                                    list_menuContext[0].RegionType.ToString().Contains("IVRankList") ||
                                    list_menuContext[0].RegionType.ToString().Contains("OIList") ||
                                    list_menuContext[0].RegionType.ToString().Contains("WatchListView")
                                    )
                                {
                                    if (menuItem_attach != null)
                                    {
                                        menuItem_attach.Visibility = Visibility.Hidden;
                                    }
                                    if (attachButton != null)
                                    {
                                        attachButton.Visibility = Visibility.Hidden;
                                    }
                                    if (detachButton != null)
                                    {
                                        detachButton.Visibility = Visibility.Hidden;
                                    }
                                    if(groupButton != null)
                                    {
                                        groupButton.Visibility = Visibility.Hidden;
                                    }


                                }
                            }
                            else if (list_menuContext[0].RegionType.ToString().Contains("IVRankList"))
                            {
                                if (menuItem_attach != null)
                                {
                                    menuItem_attach.Visibility = Visibility.Hidden;
                                }
                                if (attachButton != null)
                                {
                                    attachButton.Visibility = Visibility.Hidden;
                                }
                                if (detachButton != null)
                                {
                                    detachButton.Visibility = Visibility.Hidden;
                                }
                                if (groupButton != null)
                                {
                                    groupButton.Visibility = Visibility.Hidden;
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // Errors here are only logged, because the caller has already received
                            // the window.
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));

            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return win;
        }

        /// <summary>
        /// Swaps the detached window's maximize button between its restore and maximize styles to
        /// match the window state. For a group window, it copies the new state onto the other
        /// windows of the group. Any exception, including a missing DetachWindow, is swallowed.
        /// </summary>
        private void Win_StateChanged(object sender, EventArgs e)
        {
            try
            {
                var win = sender as Window;


                // Does nothing unless the child is detached and has a maximize button for the
                // detached window.
                if (!IsDetach || maximizeButton_for_detachWindow == null)
                    return;

                if (win.WindowState ==
                    WindowState.Maximized)
                {
                    maximizeButton_for_detachWindow.Style =
                        Func.GetResource("CommonRestoreRadialButton") as Style;
                }
                else
                {
                    maximizeButton_for_detachWindow.Style =
                        Func.GetResource("CommonMaximizeRadialButton") as Style;
                }

                //group widget
                var detachWindow = Window.GetWindow(this) as DetachWindow;
                // Group members follow the sender's state, so maximizing one window maximizes
                // every other window from GetGroupOtherWindow.
                if (detachWindow.IsGroupDetachWindow)
                {
                    foreach (var w in detachWindow.GetGroupOtherWindow())
                    {
                        w.WindowState = (sender as Window).WindowState;
                    }
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Same style choice as Win_StateChanged, but driven by an explicit target state. Without a
        /// sender window, it does not propagate anything to group members.
        /// </summary>
        private void Win_WindowStateChanged(WindowState from, WindowState to)
        {
            if (!IsDetach || maximizeButton_for_detachWindow == null)
                return;

            if (to ==
                WindowState.Maximized)
            {
                maximizeButton_for_detachWindow.Style =
                    Func.GetResource("CommonRestoreRadialButton") as Style;
            }
            else
            {
                maximizeButton_for_detachWindow.Style =
                    Func.GetResource("CommonMaximizeRadialButton") as Style;
            }
        }

        /// <summary>
        /// Losing window focus gives the child the unfocused border brush. In a single-widget app
        /// the border is never changed.
        /// </summary>
        private void Win_Deactivated(object sender, EventArgs e)
        {
            if (!bSingleWidgetApp)
                BorderBrush = brush_no_focus;
        }

        /// <summary>
        /// Gaining window focus gives the child the focused border brush, again except in a
        /// single-widget app.
        /// </summary>
        private void Win_Activated(object sender, EventArgs e)
        {
            if (!bSingleWidgetApp)
                BorderBrush = brush_focus;
        }

        /// <summary>
        /// Active only while detached. For SymbolPicker regions the hosting window's width follows
        /// the child's actual width, and for SpreadEditor regions its height follows the child's
        /// actual height. This matches the NaN-size cases in AddDetachWindow, which subscribe this
        /// handler and fix the other dimension. Other region types ignore size changes.
        /// </summary>
        private void MdiChild_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (IsDetach)
            {
                List<MenuContext> list_menuContext = Tag as List<MenuContext>;
                if (list_menuContext[0].RegionType.ToString().Contains("SymbolPicker"))
                {
                    Window.GetWindow(this).Width = this.ActualWidth;
                }
                else if (list_menuContext[0].RegionType.ToString().Contains("SpreadEditor"))
                {
                    Window.GetWindow(this).Height = this.ActualHeight;
                }
            }
        }
    }

}
