/*
 * Implements the IMdiWindow members of an MDI child control that hosts widgets in tabs. It covers
 * opening a product selector, routing messages through per-channel event platforms, adding,
 * selecting and closing tabs, sizing the child and its detached window, filling the settings
 * button's context menu, and choosing a trading account for the current product. Channel ids come
 * from the selected tab's content and fall back to the child's own guid. Work that touches UI
 * elements is marshalled onto the control's Dispatcher, either synchronously with Invoke or
 * deferred at ContextIdle priority with BeginInvoke. Closing a tab keeps the Tag menu list,
 * RegionTypeList and ItemsSource aligned by index, and hands the removed element to ReleaseTabItem
 * for disposal.
 */
using I4Framework;
using static I4Framework.Define;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Menu;
using Puzzle.Predefine.Domains.Services.Order;
using Puzzle.Predefine.Interfaces;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using TCoreAPI;
using WPF.MDI;
using Application = System.Windows.Application;
using Color = System.Windows.Media.Color;
using ContextMenu = System.Windows.Controls.ContextMenu;
using DragEventArgs = System.Windows.DragEventArgs;
using IDataObject = System.Windows.IDataObject;
using MenuItem = System.Windows.Controls.MenuItem;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Panel = System.Windows.Controls.Panel;
using Point = System.Windows.Point;
using Rectangle = System.Drawing.Rectangle;
using TabControl = System.Windows.Controls.TabControl;
using ThreadState = System.Threading.ThreadState;
using Timer = System.Timers.Timer;

namespace WPF.MDI
{
    public partial class MdiChild : System.Windows.Controls.Control, IMdiWindow
    {
        /// <summary>
        /// 顯示商品選擇視窗
        /// </summary>
        public void ShowProductSelector(List<string> SymbolTypeList = null, string ExchangeInfoCode = "", string ClassTypeInfoCode = "", int type = 0, List<string> list_symbol = null, bool enableSelectAll = false)
        {
            // Bundles all six arguments into one Tuple so the whole request travels as the single
            // Args object. Receivers can tell the four overloads apart only by the tuple's type;
            // here it is a list of symbol types plus the enableSelectAll flag.
            var args = Tuple.Create(SymbolTypeList, ExchangeInfoCode, ClassTypeInfoCode, type, list_symbol, enableSelectAll);
            // GetCurrentContentChannel supplies the selected tab's channel id, or this child's own
            // guid when no usable tab content exists, and the event carries this child as its
            // source.
            EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, GetCurrentContentChannel())
            {
                Args = args
            };
            showProductSelectorWindowEventPlatform.Publish(eventPlatformArgs);
        }

        /// <summary>
        /// 顯示商品選擇視窗
        /// </summary>
        public void ShowProductSelector(List<string> SymbolTypeList = null, string ExchangeInfoCode = "", string ClassTypeInfoCode = "", int type = 0, List<string> list_symbol = null)
        {
            // Same as the six-argument list overload but without enableSelectAll, so receivers get
            // a five-item tuple whose first item is a List<string>.
            var args = Tuple.Create(SymbolTypeList, ExchangeInfoCode, ClassTypeInfoCode, type, list_symbol);
            EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, GetCurrentContentChannel())
            {
                Args = args
            };
            showProductSelectorWindowEventPlatform.Publish(eventPlatformArgs);
        }

        /// <summary>
        /// 顯示商品選擇視窗
        /// </summary>
        public void ShowProductSelector(string SymbolType = "", string ExchangeInfoCode = "", string ClassTypeInfoCode = "", int type = 0, List<string> list_symbol = null, bool enableSelectAll = false)
        {
            // Takes a single symbol type as a string instead of a list, so the tuple's first item
            // is a string; that type is what separates this request from the list-based overloads.
            var args = Tuple.Create(SymbolType, ExchangeInfoCode, ClassTypeInfoCode, type, list_symbol, enableSelectAll);
            EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, GetCurrentContentChannel())
            {
                Args = args
            };
            showProductSelectorWindowEventPlatform.Publish(eventPlatformArgs);
        }

        /// <summary>
        /// 顯示商品選擇視窗
        /// </summary>
        public void ShowProductSelector(string SymbolType = "", string ExchangeInfoCode = "", string ClassTypeInfoCode = "", int type = 0, List<string> list_symbol = null)
        {
            // Five-item tuple with a string first item and no enableSelectAll flag, the fourth
            // shape of the same request.
            var args = Tuple.Create(SymbolType, ExchangeInfoCode, ClassTypeInfoCode, type, list_symbol);
            EventPlatformArgs eventPlatformArgs = new EventPlatformArgs(this, GetCurrentContentChannel())
            {
                Args = args
            };
            showProductSelectorWindowEventPlatform.Publish(eventPlatformArgs);
        }

        /// <summary>
        /// 關閉目前分頁
        /// </summary>
        public void CloseCurrentTab()
        {
            // Passes the selected tab's content, the same element stored in ItemsSource, so
            // CloseTab can find it by reference. When nothing is selected, SelectedContent is null
            // and CloseTab does nothing.
            this.CloseTab(this.PART_TabControl.SelectedContent);
        }

        /// <summary>
        /// 關閉指定分頁
        /// </summary>
        public void CloseTab(object obj)
        {
            // Exceptions are caught and discarded, so a failure part way through leaves whatever
            // removals had already happened.
            try
            {
                // Tag holds one MenuContext per tab. When Tag is anything else, the cast yields
                // null and no tab is closed through this method.
                List<MenuContext> listMenu = (Tag as List<MenuContext>);
                if (listMenu != null)//有設定最少的分頁數
                {
                    FrameworkElement fe = obj as FrameworkElement;
                    // Only framework elements actually present in ItemsSource are handled; other
                    // objects, including null, fall through silently.
                    if (fe != null && this.ItemsSource.Contains(fe))
                    {
                        int iIndex = ItemsSource.IndexOf(fe);
                        // listMenu and RegionTypeList are in step with ItemsSource, so the closed
                        // tab's own index picks its entries.
                        if (ItemsSource.Count - 1 < listMenu[iIndex].MinTabCount)
                        {    //執行MCDITABITEMSCOLLECTION關閉子視窗
                            // Closing this tab would leave fewer tabs than the MinTabCount of the
                            // tab being closed, so the whole child window is closed instead.
                            // Example: three tabs with MinTabCount 3 gives 3 - 1 = 2 < 3, so
                            // CloseMdiWindow runs; with MinTabCount 2, 2 < 2 is false and only the
                            // tab is removed.
                            CloseMdiWindow();
                        }
                        else
                        {
                            // Removes the per-tab entries at the same index before the element
                            // leaves ItemsSource, keeping the three lists aligned. The shortened
                            // list is then written back to Tag.
                            listMenu.RemoveAt(iIndex);
                            Tag = listMenu;
                            RegionTypeList.RemoveAt(iIndex);
                            // ReleaseTabItem is called while the element is still in ItemsSource.
                            // It schedules disposal of the element and its DataContext on the
                            // dispatcher.
                            ReleaseTabItem(fe);
                            ItemsSource.Remove(fe);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// This method will resize this Widget container to it's content size, you need to call this method when.
        /// your content's width or height has been modified.
        /// </summary>
        public void SizeToContent()
        {
            // Before the template supplies PART_TabControl, the request is only recorded in
            // doSizeToContent and the method returns. Once the part exists, the flag is cleared
            // and the resize runs.
            if (PART_TabControl == null)
            {
                doSizeToContent = true;
                return;
            }
            else
            {
                doSizeToContent = false;
            }

            // Invoke runs synchronously on the UI thread, so callers on other threads wait for the
            // new size. Width and Height are first set to NaN, which WPF treats as automatic size,
            // and are then fixed to the current ActualWidth and ActualHeight.
            this.Dispatcher.Invoke(new Action(() =>
            {
                Width = double.NaN;
                Height = double.NaN;
                Width = ActualWidth;
                Height = ActualHeight;
            }));
        }

        /// <summary>
        /// 取得標題
        /// </summary>
        public string GetTitle()
        {
            return Title;
        }

        #region minimize preview

        /// <summary>
        /// 畫出最小化時的預覽區塊
        /// </summary>
        public void ShowPreviewBox()
        {
            try
            {
                // Boxes already in previewBoxes mean a preview is on screen; returning here keeps
                // repeated calls from stacking duplicates.
                if (previewBoxes.Count > 0)
                {
                    return;
                }

                // Previews are drawn only while this child is minimized and the container has a
                // canvas to draw on.
                if (WindowState != WindowState.Minimized)
                {
                    return;
                }

                if (Container?.WindowCanvas == null)
                {
                    return;
                }

                List<Rect> listTarget = new List<Rect>();
                // Which rectangles are previewed depends on the state the window was in before it
                // was minimized. From Normal, the originalDimension rectangles of the other group
                // members plus this child are drawn. A zero-sized originalDimension on this child
                // stops the preview entirely.
                if (previousWindowState == WindowState.Normal)
                {
                    if (originalDimension.Width <= 0 || originalDimension.Height <= 0)
                    {
                        return;
                    }

                    //先判斷是否同群組
                    foreach (MdiChild item in GetGroupOtherChildren(false))
                    {
                        listTarget.Add(new Rect(item.originalDimension.Left, item.originalDimension.Top,
                            item.originalDimension.Width, item.originalDimension.Height));
                    }

                    listTarget.Add(new Rect(originalDimension.Left, originalDimension.Top, originalDimension.Width, originalDimension.Height));
                }
                else if (IsGroupMdiChild)
                {
                    // A grouped child whose previous state was not Normal uses maximizedDimension
                    // of itself and of the other group members instead. An empty rectangle on this
                    // child again stops the preview.
                    if (maximizedDimension.Width <= 0 || maximizedDimension.Height <= 0)
                    {
                        return;
                    }

                    foreach (MdiChild item in GetGroupOtherChildren(false))
                    {
                        listTarget.Add(new Rect(item.maximizedDimension.Left, item.maximizedDimension.Top,
                            item.maximizedDimension.Width, item.maximizedDimension.Height));
                    }

                    listTarget.Add(new Rect(maximizedDimension.Left, maximizedDimension.Top, maximizedDimension.Width, maximizedDimension.Height));
                }
                else
                {
                    //不是分組中的視窗，需要做最大化預覽
                    //取得目前視窗的高度 + 標題區塊的高度
                    Rect preview;
                    // Any other case outside a group gets one rectangle at the canvas origin
                    // covering the container below TopPanel. Example: a container 800 high with a
                    // 40-high top panel gives a 760-high preview; a container 100 high or less
                    // leaves Height at 0.
                    preview = new Rect();
                    if (Container.ActualHeight > 100)
                    {
                        if (!double.IsNaN(Container.ActualHeight) && Container.ActualHeight > 0)
                        {
                            preview.Height = Container.ActualHeight - Container.TopPanel.ActualHeight;
                        }
                        else if (!double.IsNaN(Container.Height) && Container.Height > 0)
                        {
                            preview.Height = Container.Height - Container.TopPanel.ActualHeight;
                        }
                        else if (!double.IsNaN(Container.MinHeight) && Container.MinHeight > 0)
                        {
                            preview.Height = Container.MinHeight - Container.TopPanel.ActualHeight;
                        }
                    }

                    //取得目前視窗的寬度，如果高度已經超出則扣掉 14
                    if (Container.WindowCanvas.ActualHeight > (Container.ActualHeight - Container.TopPanel.ActualHeight))
                    {
                        // When the canvas is taller than the area below TopPanel, 14 is taken off
                        // the width. Example: ActualWidth 1200, canvas 900 high and visible area
                        // 760 give a width of 1186; otherwise the full 1200 is used.
                        if ((Container.ActualWidth - 14) > 0)
                        {
                            preview.Width = (Container.ActualWidth - 14);
                        }
                    }
                    else if (Container.ActualWidth > 0)
                    {
                        preview.Width = Container.ActualWidth;
                    }

                    preview.X = 0;
                    preview.Y = 0;
                    listTarget.Add(preview);
                }

                // One animation object is shared by every box, and each box fades from transparent
                // to opaque over 200 ms.
                DoubleAnimation opacityAnim = new DoubleAnimation()
                {
                    From = 0,
                    To = 1,
                    Duration = TimeSpan.FromMilliseconds(200)
                };
                foreach (Rect item in listTarget)
                {
                    Border border = new Border
                    {
                        Width = item.Width,
                        Height = item.Height,
                        BorderThickness = new Thickness(1),
                        BorderBrush = new SolidColorBrush(Color.FromRgb((byte)MinimizedWidth, (byte)MinimizedWidth, 80)),
                        Background = new SolidColorBrush(Color.FromArgb(30, 221, 221, 100)),
                        Effect = new DropShadowEffect() { BlurRadius = 15, ShadowDepth = 10 }
                    };
                    // Each box is recorded in previewBoxes before it goes on the canvas, so
                    // ClearPreviewBox can later remove exactly these elements.
                    previewBoxes.Add(border);
                    // The very high ZIndex keeps the preview above canvas children that have a
                    // lower ZIndex.
                    Panel.SetZIndex(border, 99999);
                    Container.WindowCanvas.Children.Add(border);
                    // Canvas coordinates come straight from the stored rectangle, so each box sits
                    // where that rectangle places it.
                    Canvas.SetLeft(border, item.X);
                    Canvas.SetTop(border, item.Y);

                    border.BeginAnimation(Border.OpacityProperty, opacityAnim);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with message and stack trace rather than rethrown. Any boxes
                // already added stay on the canvas and in previewBoxes.
                Func.SystemLogger(LogStatus.ERROR, nameof(MdiChild), ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        ///  清除預覽方塊
        /// </summary>
        public void ClearPreviewBox()
        {
            try
            {
                // There is nothing to remove when no preview is shown. If the canvas is gone, the
                // boxes stay listed, so the next ShowPreviewBox call also returns early.
                if (previewBoxes.Count == 0)
                {
                    return;
                }

                if (Container?.WindowCanvas == null)
                {
                    return;
                }

                foreach (Border item in previewBoxes)
                {
                    Container.WindowCanvas.Children.Remove(item);
                }

                // Emptying the list after removal lets ShowPreviewBox draw again on its next call.
                previewBoxes.Clear();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
        #endregion minimize preview

        /// <summary>
        /// 設定 Width 及 Height
        /// </summary>
        public void ChangeSize(double width, double height)
        {
            try
            {
                // Uses SetWidth and SetHeight rather than assigning directly, so both values are
                // clamped to the minimums and mirrored to the detached window. The values are
                // logged as requested, before clamping.
                Func.SystemLogger(LogStatus.DEBUG, this, "[ChangeSize] width=" + width + " height=" + height);
                this.SetWidth(width);
                this.SetHeight(height);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 新增頁籤
        /// </summary>
        public void AddTab(object parameter, string tabTitle, bool isSelect)
        {
            // Invoke blocks the calling thread until SendAddNewTab has run on the UI thread. Here
            // the new tab is selected only when isSelect is true, and the last argument is 0.
            this.Dispatcher.Invoke(new Action(() =>
            {
                SendAddNewTab(parameter, tabTitle, isSelect, 0);
            }));
        }

        /// <summary>
        /// 新增子視窗
        /// </summary>
        public void AddMdiChild(object parameter, string tabTitle)
        {
            // Same path as AddTab, but the new content is always selected and the last argument is
            // 1 instead of 0.
            this.Dispatcher.Invoke(new Action(() =>
            {
                SendAddNewTab(parameter, tabTitle, true, 1);
            }));
        }

        /// <summary>
        /// 清除 Master Setting 右側按鈕項目
        /// </summary>
        public void ClearSettingItem()
        {
            // Deferred at ContextIdle, so the menu changes after pending higher-priority
            // dispatcher work. The method returns before anything is removed.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    if (settingButton != null)
                    {
                        if (settingButton.ContextMenu != null)
                        {
                            // The items are copied to a list first because removing from the
                            // ItemCollection while enumerating it would throw. An item survives
                            // only if it is a MenuItem whose Tag reads as mdichild_fixed_menuitem
                            // or is a DetachWindow; separators and every other object are removed.
                            foreach (object obj in settingButton.ContextMenu.Items.Cast<object>().ToList())
                            {
                                MenuItem menuitem = obj as MenuItem;
                                if (menuitem == null || menuitem.Tag == null ||
                                    (menuitem.Tag.ToString() != "mdichild_fixed_menuitem" && !(menuitem.Tag is DetachWindow)))
                                {
                                    settingButton.ContextMenu.Items.Remove(obj); //移除各個item
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }));
        }

        /// <summary>
        /// 設定 Master Setting 右側按鈕項目
        /// </summary>
        /// <param name="listMenuItem">要塞入的MenuItem 清單</param>
        public void SetSettingItem(List<MenuItem> listMenuItem)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    if (settingButton != null)
                    {
                        if (settingButton.ContextMenu != null)
                        {
                            #region initial miniMode
                            // Before rebuilding, calls GetAppGlobalPermanentData with default 0
                            // when the user setting INI holds no Master2_MiniMode value.
                            if (string.IsNullOrEmpty(Util.ReadString("WidgetsContainerControl", "Master2_MiniMode", "", UserSettingINI, "utf-8", 1024)))
                            {
                                Func.GetAppGlobalPermanentData("Master2_MiniMode", "0", true);
                            }
                            #endregion
                            // Same filter as ClearSettingItem: only the fixed items and
                            // DetachWindow items remain, so the supplied items always follow them.
                            foreach (object obj in settingButton.ContextMenu.Items.Cast<object>().ToList())
                            {
                                MenuItem menuitem = obj as MenuItem;
                                if (menuitem == null || menuitem.Tag == null ||
                                    (menuitem.Tag.ToString() != "mdichild_fixed_menuitem" && !(menuitem.Tag is DetachWindow)))
                                {
                                    settingButton.ContextMenu.Items.Remove(obj); //移除各個item
                                }
                            }

                            // A separator divides the kept items from the supplied ones, and it is
                            // added even when listMenuItem is empty.
                            settingButton.ContextMenu.Items.Add(new Separator());
                            foreach (MenuItem mi in listMenuItem)
                            {
                                // A WPF element can have only one logical parent, so a MenuItem
                                // still owned by another ContextMenu is taken out of it first;
                                // adding it while still owned would throw. Parents of other types
                                // are left as they are.
                                if (mi.Parent != null)
                                {
                                    if (mi.Parent is ContextMenu cm)
                                    {
                                        cm.Items.Remove(mi);
                                    }
                                }

                                // Every supplied item is set to font size 13, whatever the caller
                                // chose.
                                mi.FontSize = 13;
                                settingButton.ContextMenu.Items.Add(mi);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }));
        }

        /// <summary>
        /// 設定 Master Setting 右側按鈕項目
        /// </summary>
        /// <param name="listItem">要塞入的Object 清單</param>
        public void SetSettingItem2(List<object> listItem)
        {
            // Works like SetSettingItem but accepts a mixed list: MenuItems are moved in the same
            // way, Separators are added as given, and any other object is ignored.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
            {
                try
                {
                    if (settingButton != null)
                    {
                        if (settingButton.ContextMenu != null)
                        {
                            #region initial miniMode
                            if (string.IsNullOrEmpty(Util.ReadString("WidgetsContainerControl", "Master2_MiniMode", "", UserSettingINI, "utf-8", 1024)))
                            {
                                Func.GetAppGlobalPermanentData("Master2_MiniMode", "0", true);
                            }

                            #endregion
                            foreach (object obj in settingButton.ContextMenu.Items.Cast<object>().ToList())
                            {
                                MenuItem menuitem = obj as MenuItem;
                                if (menuitem == null || menuitem.Tag == null ||
                                    (menuitem.Tag.ToString() != "mdichild_fixed_menuitem" && !(menuitem.Tag is DetachWindow)))
                                {
                                    settingButton.ContextMenu.Items.Remove(obj); //移除各個item
                                }
                            }

                            settingButton.ContextMenu.Items.Add(new Separator());
                            foreach (Object mi in listItem)
                            {
                                MenuItem _menu_item = mi as MenuItem;
                                if (_menu_item != null)
                                {
                                    if (_menu_item.Parent != null)
                                    {
                                        if (_menu_item.Parent is ContextMenu cm)
                                        {
                                            cm.Items.Remove(_menu_item);
                                        }
                                    }

                                    _menu_item.FontSize = 13;
                                    settingButton.ContextMenu.Items.Add(_menu_item);
                                }
                                else
                                {
                                    // Separators are added without being detached from an earlier
                                    // parent, unlike MenuItems.
                                    System.Windows.Controls.Separator _x = mi as System.Windows.Controls.Separator;
                                    if (_x != null)
                                    {
                                        settingButton.ContextMenu.Items.Add(_x);
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }));
        }

        /// <summary>
        /// 將訊息透過Event Platform發送出去 (目前分頁)
        /// </summary>
        public void SendMessage(EventPlatformArgs eventPlatformArgs)
        {
            // Runs synchronously on the UI thread and gives up silently. With no selected tab, no
            // channel id, or any exception, nothing is published.
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    if (PART_TabControl.SelectedContent == null)
                    {
                        return;
                    }

                    Guid guid = Guid.Empty;
                    // The channel id comes from the selected content itself or, when that content
                    // is a ContentControl, from its Content. Content wrapped this way still
                    // receives messages.
                    IChannelObject channelObject = this.PART_TabControl.SelectedContent as IChannelObject;
                    if (channelObject != null)
                    {
                        guid = channelObject.GetChannelId();
                    }
                    else
                    {
                        ContentControl ctrl = this.PART_TabControl.SelectedContent as ContentControl;
                        if (ctrl != null)
                        {
                            IChannelObject channelObject1 = ctrl.Content as IChannelObject;
                            if (channelObject1 != null)
                            {
                                guid = channelObject1.GetChannelId();
                            }
                        }
                    }

                    if (guid == Guid.Empty)
                    {
                        return;
                    }

                    // The caller's args object is changed in place: its Guid is overwritten with
                    // the target channel before it is published on the platform fetched by that
                    // id's string form.
                    eventPlatformArgs.Guid = guid;
                    MdiContainer.EventPlatformFactory.FetchEventPlatform(guid.ToString()).Publish(eventPlatformArgs);
                }
                catch (Exception)
                {
                }
            }));
        }

        /// <summary>
        /// 將訊息透過Event Platform發送出去 (標題區塊)
        /// </summary>
        public void SendMessageToTitleContent(EventPlatformArgs eventPlatformArgs)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                try
                {
                    if (this.TitleContent == null)
                    {
                        return;
                    }

                    Guid guid = Guid.Empty;
                    // Only TitleContent itself is checked for IChannelObject; unlike SendMessage,
                    // a ContentControl around it is not unwrapped.
                    IChannelObject channelObject = this.TitleContent as IChannelObject;
                    if (channelObject != null)
                    {
                        guid = channelObject.GetChannelId();
                    }

                    if (guid == Guid.Empty)
                    {
                        return;
                    }

                    eventPlatformArgs.Guid = guid;
                    MdiContainer.EventPlatformFactory.FetchEventPlatform(guid.ToString()).Publish(eventPlatformArgs);
                }
                catch (Exception)
                {
                }
            }));
        }

        /// <summary>
        /// 取得目前分頁Content的Channel Id
        /// </summary>
        public Guid GetCurrentContentChannel()
        {
            // Falls back to this child's own guid field when the tab control is not built yet,
            // when nothing is selected, or when the selected content does not implement
            // IChannelObject. Content wrapped in a ContentControl is not unwrapped here, so it
            // gets the fallback id where SendMessage would find the inner channel.
            if (PART_TabControl == null || PART_TabControl.SelectedContent == null)
            {
                return guid;
            }
            IChannelObject channelObject = this.PART_TabControl.SelectedContent as IChannelObject;
            if (channelObject != null)
            {
                return channelObject.GetChannelId();
            }
            return guid;
        }

        /// <summary>
        /// 切換到選定的TAB
        /// </summary>
        public void SelectWidgetTab(FrameworkElement view)
        {
            // Matching is by reference, and a view not found in ItemsSource leaves the selection
            // unchanged. A match sets SelectedIndex to its position in ItemsSource.
            foreach (FrameworkElement item in ItemsSource)
            {
                if (view == item)
                {
                    int index = ItemsSource.IndexOf(item);

                    if (index < 0) break;

                    PART_TabControl.SelectedIndex = index;
                    break;
                }
            }
        }

        /// <summary>
        /// 取得目前分頁的Content
        /// </summary>
        public object GetCurrentTabContent()
        {
            // Returns null before the template has supplied PART_TabControl, and also when no tab
            // is selected.
            if (PART_TabControl != null)
            {
                return PART_TabControl.SelectedContent;
            }
            return null;
        }

        /// <summary>
        /// 釋放分頁
        /// </summary>
        public void ReleaseTabItem(FrameworkElement item)
        {
            try
            {
                // The element is dropped from list_select_view at once, and for an ITempWidget so
                // is the RealContent it wraps. Neither stays listed while disposal is pending.
                var tmp_list_select_view = list_select_view;
                tmp_list_select_view.Remove(item);

                ITempWidget temp_widget = item as ITempWidget;

                if (temp_widget != null)
                {
                    list_select_view.Remove(temp_widget.RealContent);
                }
                // Disposal is handed to a new thread that immediately invokes back onto the
                // dispatcher. This method returns first, and the Dispose calls run on the UI
                // thread when the dispatcher reaches them; the helper thread waits until then.
                Thread thread = new Thread(new ThreadStart(delegate ()
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        try
                        {
                            if (item is IDisposable d)
                            {
                                // A pair of 0 and the object's hash code is published on
                                // sendProfileDataPlatform before Dispose, so the hash code goes
                                // out while the object is still intact.
                                Tuple<int, int> sendcontent = new Tuple<int, int>(0, d.GetHashCode());
                                sendProfileDataPlatform.Publish(sendcontent);
                                d.Dispose();
                                I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, "[ReleaseTabItem] Dispose " + d.ToString() + " " + d.GetHashCode().ToString());
                            }
                            // The element and its DataContext are disposed independently, and
                            // either, both or neither may implement IDisposable. Because both
                            // share one catch, an exception in the first skips the second.
                            IDisposable content_idisposable = item.DataContext as IDisposable;
                            if (content_idisposable != null)
                            {
                                Tuple<int, int> sendcontent = new Tuple<int, int>(0, content_idisposable.GetHashCode());
                                sendProfileDataPlatform.Publish(sendcontent);
                                content_idisposable.Dispose();
                                I4Framework.Func.SystemLogger(LogStatus.DEBUG, this, "[ReleaseTabItem] Dispose " + content_idisposable.ToString() + " " + content_idisposable.GetHashCode().ToString());
                            }
                        }
                        catch (Exception ex)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                        }
                    }));
                }));
                thread.Start();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// 母畫面提供Widget Show Dialog
        /// </summary>
        public void ShowDialog(IDialogView view)
        {
            // Delegates to the container, so the dialog is shown by the MDI container rather than
            // by this child.
            Container.ShowDialog(view);
        }

        /// <summary>
        /// Used in keepSetting, set window style to ToolMdiChild
        /// </summary>
        public void SetToolWindowStyle()
        {
            // FindResource throws when no resource has this key, and a resource that is not a
            // Style becomes null here.
            Style = Application.Current.FindResource("ToolMdiChild") as Style;
        }

        /// <summary>
        /// change detach group window height fit to screen,when in the same Divsion
        /// </summary>
        public void ChangeDetachGroupFitScreenHeight()
        {
            // Only a detached window that belongs to a group is handled. With no sticky windows,
            // the group toggle is unchecked and nothing else changes.
            if (detach_win != null && (detach_win.IsGroupDetachWindow))
            {
                List<DetachWindow> _listStickyWindow = detach_win.GetAllStickyWindow();
                if (_listStickyWindow.Count == 0)
                {
                    detach_win.groupButton.IsChecked = false;
                    return;
                }

                foreach (DetachWindow _detach_win in _listStickyWindow)
                {
                    // Sticky windows grouped under the same DetachWindowGroupId take this window's
                    // IsFitScreenHeight flag. Their current size and position are then saved as
                    // the pre-fit values.
                    if (_detach_win.IsGroupDetachWindow && _detach_win.DetachWindowGroupId == detach_win.DetachWindowGroupId)
                    {
                        if (_detach_win.MdiChild != null && detach_win.MdiChild != null)
                        {
                            _detach_win.MdiChild.IsFitScreenHeight = detach_win.MdiChild.IsFitScreenHeight;

                            //當切換高基後，設定高基前的高寬及上左
                            _detach_win.BeforeFitScreenHeight = _detach_win.ActualHeight;
                            _detach_win.BeforeFitScreenWidth = _detach_win.ActualWidth;
                            _detach_win.BeforeFitScreenTop = _detach_win.Top;
                            _detach_win.BeforeFitScreenLeft = _detach_win.Left;
                        }

                        // Top and Height are aligned to this window for every matching window,
                        // even when one of the MdiChild references is null and nothing was saved.
                        // Example: this window at Top 0 with Height 1040 moves each group member
                        // to Top 0 and Height 1040, leaving widths unchanged.
                        _detach_win.Top = detach_win.Top;
                        _detach_win.Height = detach_win.Height;
                    }
                }
            }
        }

        /// <summary>
        /// add Grouping UserControl to MdiChild when ApplyTemplate.
        /// </summary>
        public void AddGroupingContainer(FrameworkElement frameworkElement)
        {
            // When a template exists, the element becomes the Child of the template part named
            // ContentBorder, replacing any previous child. With no template yet, it is stored in
            // AddGroupingContainerFrameworkElement instead.
            if (Template != null)
            {
                Border contentBorder = Template.FindName("ContentBorder", this) as Border;
                if (contentBorder != null)
                {
                    contentBorder.Child = frameworkElement;
                }
            }
            else
            {
                AddGroupingContainerFrameworkElement = frameworkElement;
            }
        }

        #region 設置超出Working Area的工具視窗導致使用者找不到問題

        private void GetAllWorkingArea()
        {
            try
            {
                Rectangle tempRectangle;
                // Each screen's working area adds its left and right edges to list_workingArea_h
                // and its top and bottom edges to list_workingArea_v, skipping values already
                // present, and widens the four workingArea bounds. Example: screens spanning
                // 0..1920 and 1920..3840, both 0..1040 tall, give h {0, 1920, 3840}, v {0, 1040},
                // left 0 and right 3840. Right and Bottom are exclusive edges (X plus Width). The
                // bounds only move outward from the values the fields already held.
                int allScreensLength = Screen.AllScreens.Length;
                for (int i = 0; i < allScreensLength; i++)
                {
                    //取得作業區(Working Area)，螢幕中扣除工作列佔用後的可顯示範圍
                    tempRectangle = Screen.AllScreens[i].WorkingArea;
                    //所有螢幕的水平可視範圍所對應到的座標
                    if (!list_workingArea_h.Contains(tempRectangle.Left))
                    {
                        list_workingArea_h.Add(tempRectangle.Left);
                    }

                    if (!list_workingArea_h.Contains(tempRectangle.Right))
                    {
                        list_workingArea_h.Add(tempRectangle.Right);
                    }

                    //所有螢幕的垂直可視範圍所對應到的座標
                    if (!list_workingArea_v.Contains(tempRectangle.Top))
                    {
                        list_workingArea_v.Add(tempRectangle.Top);
                    }

                    if (!list_workingArea_v.Contains(tempRectangle.Bottom))
                    {
                        list_workingArea_v.Add(tempRectangle.Bottom);
                    }

                    //紀錄所有螢幕的水平處於最左邊的匡
                    if (tempRectangle.Left < workingArea_left)
                    {
                        workingArea_left = tempRectangle.Left;
                    }

                    //紀錄所有螢幕的水平處於最右邊的匡
                    if (tempRectangle.Right > workingArea_right)
                    {
                        workingArea_right = tempRectangle.Right;
                    }

                    //紀錄所有螢幕的垂直處於最上邊的匡
                    if (tempRectangle.Top < workingArea_top)
                    {
                        workingArea_top = tempRectangle.Top;
                    }

                    //紀錄所有螢幕的垂直處於最下邊的匡
                    if (tempRectangle.Bottom > workingArea_bottom)
                    {
                        workingArea_bottom = tempRectangle.Bottom;
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        /// <summary>
        /// 設定預設帳號視窗商品
        /// </summary>
        public void SetProductForDefaultAccount(ClassTypeInfo classTypeInfo, FrameworkElement from = null)
        {
            // A null classTypeInfo does nothing. Otherwise the product and source widget are
            // stored in fields first, and the filtering and selection run later at ContextIdle,
            // reading those fields rather than the arguments.
            if (classTypeInfo != null)
            {
                m_classTypeInfo = classTypeInfo;
                m_fromWidget = from;
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(() =>
                {
                    //先淨化帳號可交易的顯示
                    foreach (ComboBoxItem item in comboBox_account.Items)
                    {
                        // An account item is shown only when its OrderExchange equals the
                        // product's exchange code, or lists it among colon-separated codes, and
                        // its SymbolTypeHashSet contains the product's symbol type. Example:
                        // OrderExchange A:B with code B splits to A and B and matches. Items with
                        // no Tag, or a Tag that is not a TradingAccount, keep their visibility.
                        if (item.Tag != null)
                        {
                            TradingAccount acc = item.Tag as TradingAccount;
                            if (acc != null)
                            {
                                //交易所改由List儲存，當有資料時要先轉換
                                if (acc.OrderExchange == ((ClassificationsGroupInfo)m_classTypeInfo.ExchangeInfo).Code ||
                                   acc.OrderExchange.Split(':').Contains(((ClassificationsGroupInfo)m_classTypeInfo.ExchangeInfo).Code))
                                {
                                    if (acc.SymbolTypeHashSet.Contains(m_classTypeInfo.SymbolType))
                                    {
                                        item.Visibility = Visibility.Visible;
                                        continue;
                                    }
                                }
                                item.Visibility = Visibility.Collapsed;
                            }
                        }
                    }

                    //只要OrderExchange不同就不給它下單，所以要重新比對
                    bool isSetAccount = false;
                    // Selection order depends on IsLockAccount. When it is set, this child's own
                    // earlier account from dict_mdi_account is tried before the source widget's
                    // account in dict_widget_account; otherwise the source widget's account comes
                    // first. Accounts are matched as BrokerId-AccountId among visible items only,
                    // and each success calls SendChangeAccountEvent.
                    if (IsLockAccount)
                    {
                        //如果including DefaultAcct 為true 但又設定為IsLockAccount 的話
                        //會先改抓自己以前的帳號，如果沒有找到，則試試看是不是繼承上層widget的帳號
                        //如果都沒有，就找第一個可用的帳號
                        string _defaultAcct;

                        // 1. 找自己以前選過的帳號
                        #region 如果自己有之前選過的帳號，先找自己以前選過的帳號，can trade過的帳號
                        if (isSetAccount == false && dict_mdi_account.TryGetValue(GetHashCode(), out _defaultAcct))
                        {
                            // dict_mdi_account is keyed by this child's hash code. A stored
                            // account that the filter above has hidden is not picked.
                            foreach (ComboBoxItem item in comboBox_account.Items)
                            {
                                if (item.Tag != null && item.Visibility == Visibility.Visible)
                                {
                                    TradingAccount myAcct = item.Tag as TradingAccount;
                                    if (myAcct != null && myAcct.BrokerId + "-" + myAcct.AccountId == _defaultAcct)
                                    {
                                        isSetAccount = true;
                                        comboBox_account.SelectedItem = item;

                                        //如果重新讀取視窗商品時可以下單帳號有變了，發送帳號選取改變訊號
                                        SendChangeAccountEvent();

                                        break;
                                    }
                                }
                            }
                        }
                        #endregion

                        #region 如果上層Widget有設那麼就用上層的選擇
                        string _parentAcct;
                        // The source widget's account is looked up by that widget's hash code, and
                        // only when a from element was given.
                        if (isSetAccount == false && m_fromWidget != null && dict_widget_account.TryGetValue(m_fromWidget.GetHashCode(), out _parentAcct))
                        {
                            foreach (ComboBoxItem item in comboBox_account.Items)
                            {
                                if (item.Tag != null && item.Visibility == Visibility.Visible)
                                {
                                    TradingAccount myAcct = item.Tag as TradingAccount;
                                    if (myAcct != null && myAcct.BrokerId + "-" + myAcct.AccountId == _parentAcct)
                                    {
                                        isSetAccount = true;
                                        comboBox_account.SelectedItem = item;

                                        //如果重新讀取視窗商品時可以下單帳號有變了，發送帳號選取改變訊號
                                        SendChangeAccountEvent();

                                        break;
                                    }
                                }
                            }
                        }
                        #endregion
                    }
                    else
                    {
                        //2. 繼承上層的帳號
                        string _parentAcct;
                        if (isSetAccount == false && m_fromWidget != null && dict_widget_account.TryGetValue(m_fromWidget.GetHashCode(), out _parentAcct))
                        {
                            foreach (ComboBoxItem item in comboBox_account.Items)
                            {
                                if (item.Tag != null && item.Visibility == Visibility.Visible)
                                {
                                    TradingAccount myAcct = item.Tag as TradingAccount;
                                    if (myAcct != null && myAcct.BrokerId + "-" + myAcct.AccountId == _parentAcct)
                                    {
                                        isSetAccount = true;
                                        comboBox_account.SelectedItem = item;

                                        //如果重新讀取視窗商品時可以下單帳號有變了，發送帳號選取改變訊號
                                        SendChangeAccountEvent();

                                        break;
                                    }
                                }
                            }
                        }

                        string _defaultAcct;
                        if (isSetAccount == false && dict_mdi_account.TryGetValue(GetHashCode(), out _defaultAcct))
                        {
                            foreach (ComboBoxItem item in comboBox_account.Items)
                            {
                                if (item.Tag != null && item.Visibility == Visibility.Visible)
                                {
                                    TradingAccount myAcct = item.Tag as TradingAccount;
                                    if (myAcct != null && myAcct.BrokerId + "-" + myAcct.AccountId == _defaultAcct)
                                    {
                                        isSetAccount = true;
                                        comboBox_account.SelectedItem = item;

                                        //如果重新讀取視窗商品時可以下單帳號有變了，發送帳號選取改變訊號
                                        SendChangeAccountEvent();

                                        break;
                                    }
                                }
                            }
                        }
                    }

                    //找第一個可用的帳號
                    if (isSetAccount == false)
                    {
                        // As a fallback, the first visible item with a Tag, in combo order, is
                        // selected.
                        foreach (ComboBoxItem item in comboBox_account.Items)
                        {
                            if (item.Tag != null && item.Visibility == Visibility.Visible)
                            {
                                isSetAccount = true;
                                comboBox_account.SelectedItem = item;

                                //如果重新讀取視窗商品時可以下單帳號有變了，發送帳號選取改變訊號
                                SendChangeAccountEvent();

                                break;
                            }
                        }
                        //如果自己的帳號是鎖定的，也沒有繼承上層的帳號，別的widget又不能繼承自己的帳號
                        //那就沒辦法下單設定這樣就好
                        if (isSetAccount == false)
                        {
                            // With no visible account at all, the selection is cleared to index -1
                            // and no change event is sent.
                            comboBox_account.SelectedIndex = -1;
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// 取得預設帳號視窗帳號
        /// </summary>
        public TradingAccount GetDefaultAccount()
        {
            // Returns the stored m_tradingAcc field; SetProductForDefaultAccount only changes the
            // combo selection and does not assign it.
            return m_tradingAcc;
        }

        #region IMdiWindow's StretchMode setting
        public void SetWidth(double width)
        {
            // Values below MinWidth are raised to it. Example: MinWidth 200 and a request of 150
            // give 200. When detached, detach_win gets the same clamped width.
            Width = width < MinWidth ? MinWidth : width;

            if (isDetach)
            {
                detach_win.Width = Width;
            }
        }

        public void SetHeight(double height)
        {
            // Clamped to MinHeight the same way as the width, and mirrored to detach_win when
            // detached.
            Height = height < MinHeight ? MinHeight : height;

            if (isDetach)
            {
                detach_win.Height = Height;
            }
        }

        public void AddSize(double widthValue, double heightValue)
        {
            // The change is relative to the rendered ActualWidth and ActualHeight, not to Width
            // and Height, and goes through ChangeSize so it is clamped and logged. Example: 400
            // wide plus -50 requests 350.
            ChangeSize(ActualWidth + widthValue, ActualHeight + heightValue);
        }

        public System.Windows.Size GetSize()
        {
            // Queues the read at Background priority and blocks on Result until the dispatcher has
            // run it, returning the rendered size.
            return this.Dispatcher.InvokeAsync<System.Windows.Size>(delegate ()
            {
                return new System.Windows.Size(this.ActualWidth, this.ActualHeight);
            }, System.Windows.Threading.DispatcherPriority.Background).Result;
        }
        #endregion

        public void SetNoAccount(bool hasAccount)
        {
            // The cast throws if the element is not a Border. When the template has no element of
            // that name, FindName returns null and setting Visibility throws. Passing true hides
            // the no-account border; passing false shows it.
            Border noAccount = (Border)Template.FindName("border_noAccount", this);
            if (hasAccount)
            {
                noAccount.Visibility = Visibility.Collapsed;
            }
            else
            {
                noAccount.Visibility = Visibility.Visible;
            }
        }

        public class TabItemColorStatus
        {
            /// <summary>
            /// 是否設置 Background 顏色（未選取或選取時）
            /// </summary>
            public bool IsSetBackground
            { get; set; }

            /// <summary>
            /// 是否設置 Foreground 顏色（未選取或選取時）
            /// </summary>
            public bool IsSetForeground
            { get; set; }

            /// <summary>
            /// 設置選取時的 TabItem Backgtound 顏色
            /// </summary>
            public Color SelectedBackground
            { get; set; }

            /// <summary>
            /// 設置選取時的 TabItem Foreground 顏色
            /// </summary>
            public Color SelectedForeground
            { get; set; }

            /// <summary>
            /// 設置未選取時的 TabItem Background 顏色
            /// </summary>
            public Color UnSelectedBackground
            { get; set; }

            /// <summary>
            /// 設置未選取時的 TabItem Foreground 顏色
            /// </summary>
            public Color UnselectedForeground
            { get; set; }

            /// <summary>
            /// Starts from the static default_tabItem_* colors. IsSetForeground keeps its default
            /// of false, and both foreground states share default_tabItem_fg.
            /// </summary>
            public TabItemColorStatus()
            {
                IsSetBackground = false;
                SelectedBackground = default_tabItem_bg;
                UnSelectedBackground = default_tabItem_unselected_bg;
                SelectedForeground = default_tabItem_fg;
                UnselectedForeground = default_tabItem_fg;
            }

            public override string ToString()
            {
                // Two format calls are joined so all six values appear in one string; the first
                // part ends with a comma to keep the separator between them.
                return string.Format("IsSetBackground:{0},IsSetForeground:{1},SelectedBackground:{2},", IsSetBackground, IsSetForeground, SelectedBackground) +
                    string.Format("SelectedForeground:{0},UnSelectedBackground:{1},UnselectedForeground:{2}", SelectedForeground, UnSelectedBackground, UnselectedForeground);
            }
        }

        #region ETC
        /// <summary>
        /// Sequential layout keeps the fields in declared order, so the struct can be marshalled to
        /// and from the native ICONINFO structure. Reordering or retyping fields would break that
        /// mapping.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct IconInfo
        {
            public bool fIcon; // Specifies whether this structure defines an icon or a cursor.
            public int xHotspot; // Specifies the x-coordinate of a cursor's hot spot.
            public int yHotspot; // Specifies the y-coordinate of the cursor's hot spot.
            public IntPtr hbmMask; // (HBITMAP) Specifies the icon bitmask bitmap.
            public IntPtr hbmColor; // (HBITMAP) Handle to the icon color bitmap.
        }
        #endregion
    }
}
