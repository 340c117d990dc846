/*
 * Lists the technical indicators in one group, chosen by this control's Tag, and lets the user add
 * one to a chart by double-click or drag. On the first Loaded, items come from
 * MultiMainControl.TC_indexList, whose entries are ':'-separated: the first field is the group,
 * the third is the display text, and the whole string becomes the item Tag. A double-click finds a
 * TechControl, stores its hash code in the static Global field and broadcasts the pressed item on
 * "TopicForAddTechIndex". A drag starts once the mouse passes the system threshold and carries the
 * item with a custom cursor. On the first size change, DDJS items are removed unless the
 * permission allows them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Windows.Threading;
using ValleTix.Controller;
using ValleTix.Components;
using I4Framework;
using I4Framework.Utilities;


namespace TechTrader
{
    /// <summary>
    /// TechListBox.xaml 的互動邏輯
    /// </summary>
    public partial class TechListBox : UserControl
    {
        /// <summary>
        /// Static, so it is shared by every list box and TechControl; the last double-click decides
        /// which panel handles the message.
        /// </summary>
        public class Global
        {
            public static string techControlHashCode = "";
        }
        /// <summary>
        /// Press position relative to the window root, used to measure drag distance.
        /// </summary>
        Point startPoint;
        /// <summary>
        /// Item under the mouse at button-down. It is used by both double-click and drag, and
        /// cleared when the mouse moves with the button up.
        /// </summary>
        ListBoxItem obj;
        bool isDragging = false;
        bool isInitialize = false;
        /// <summary>
        /// Only 0 builds the custom cursor and "AddToCanvas" payload; any other value drags an
        /// empty DataObject.
        /// </summary>
        int m_type = 0;
        List<string> orderImgList = new List<string>();
        System.Windows.Input.Cursor cursor_self = null;
        System.Windows.Input.Cursor cursor_no = null;
        /// <summary>
        /// The 30x30 "no.png" cursor is shown while the drop target does not accept a copy.
        /// </summary>
        public TechListBox()
        {
            InitializeComponent();

            if (cursor_no == null)
            {
                Image image_self = new Image();
                image_self.Source = Func.GetBitmapImage(this, "no.png");
                image_self.Height = 30;
                image_self.Width = 30;
                cursor_no = CursorHelper.CreateCursor(image_self);
            }
        }


        private void listbox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Recorded even without a Tag, so drag distance always starts from the latest press.
            startPoint = e.GetPosition(null);
            ListBox listbox = sender as ListBox;
            if (listbox != null && this.Tag != null)
            {
                // An item is captured only when this control has a Tag; the hit test uses a point
                // relative to the list box.
                obj = TreeHelper.TryFindFromPoint<ListBoxItem>(sender as UIElement, e.GetPosition(listbox));
                Func.SystemLogger(Define.LogStatus.Info, this, "listbox_PreviewMouseLeftButtonDown");

            }
        }
        private void listbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Looks for a UserControl1 ancestor first and otherwise a myPopTechControl; the first
            // TechControl found below it becomes the target.
            UserControl1 parent = this.FindParent<UserControl1>(this);
            TechControl techControl = null;
            if (parent == null)
            {
                myPopTechControl pTechControl = this.FindParent<myPopTechControl>(this);
                techControl = this.FindChild<TechControl>(pTechControl);
            }
            else
            {
                techControl = this.FindChild<TechControl>(parent);
            }
            Global.techControlHashCode = techControl.GetHashCode().ToString();
            Func.SystemLogger(Define.LogStatus.Info, this, "listbox_MouseDoubleClick");
            // obj can be null if the press missed an item; TechControl skips a null item.
            Func.SendMessage(this, Define.MessageType.Command, obj, "TopicForAddTechIndex");
        }

        /// <summary>
        /// Recurses up the visual tree and returns null at the root.
        /// </summary>
        private T FindParent<T>(DependencyObject child) where T : DependencyObject
        {

            DependencyObject parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null)
                return null;

            if (parentObject is T)
            {
                return parentObject as T;
            }
            return this.FindParent<T>(parentObject);
        }
        /// <summary>
        /// Depth-first: each child's subtree is searched before the next sibling, so the first
        /// match in tree order wins.
        /// </summary>
        private T FindChild<T>(DependencyObject parent) where T : DependencyObject
        {

            if (parent == null)
                return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                // If the child is not of the request child type child
                T childType = child as T;
                if (childType == null)
                {
                    // recursively drill down the tree
                    childType = this.FindChild<T>(child);
                }
                if (childType != null)
                {
                    return childType;
                }
            }
            return null;

        }
        private void listbox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Dropping the captured item on release means a later move cannot start a drag.
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                if (obj != null)
                    obj = null;

                return;
            }
            Point mousePos = e.GetPosition(null);
            Vector diff = startPoint - mousePos;
            if (!isDragging)
            {
                if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
                    Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                {
                    if (obj != null)
                    {
                        // DoDragDrop blocks until the drop, and the flag stops moves during that
                        // time from starting a second drag.
                        isDragging = true;
                        // Initialize the drag & drop operation

                        DataObject dragData = new DataObject();

                        GiveFeedbackEventHandler h = new GiveFeedbackEventHandler(DragSource_GiveFeedback);
                        if (this.m_type == 0)
                        {
                            dragData.SetData("AddToCanvas", obj);

                            Image image_self = new Image();

                            // The cursor image follows the list Tag, so Tag "1" loads "tag1.png".
                            // The text is the item tag's second field: "g:x:y" shows "x".
                            image_self.Source = Func.GetBitmapImage(this, "tag" + this.Tag.ToString() + ".png");
                            image_self.Width = 75;
                            image_self.Height = 25;
                            TextBlock t = new TextBlock();
                            String[] s = obj.Tag.ToString().Split(':');
                            t.Text = s[1];
                            t.VerticalAlignment = VerticalAlignment.Center;
                            t.HorizontalAlignment = HorizontalAlignment.Center;
                            Grid testg = new Grid();
                            testg.Children.Add(image_self);
                            testg.Children.Add(t);
                            cursor_self = CursorHelper.CreateCursor(testg);




                        }
                        this.GiveFeedback += h;
                        // Runs synchronously, so the feedback handler can be removed right after
                        // it returns.
                        DragDrop.DoDragDrop(this, dragData, DragDropEffects.Copy);

                        isDragging = false;

                        this.GiveFeedback -= h;
                        //set focus to set key Up DELETE
                        this.Focus();



                    }
                }
            }
        }
        /// <summary>
        /// A Copy effect shows the item cursor and anything else shows the "no" cursor.
        /// UseDefaultCursors is set to false so WPF does not replace them.
        /// </summary>
        void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            //This is required as we are doing a custom drag drop visual.
            //your application appears to be unresponsive if you don't do this.

            try
            {
                if (e.Effects == DragDropEffects.Copy)
                {
                    Mouse.SetCursor(cursor_self);
                }
                else
                {
                    Mouse.SetCursor(cursor_no);
                }

                e.UseDefaultCursors = false;
                e.Handled = true;
            }
            catch (Exception ee)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, ee.StackTrace);
            }

        }



        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

            // Loaded can fire again, and the flag keeps items from being added twice.
            if (isInitialize == false)
            {
                isInitialize = true;

                // The "Dark" theme gets a blue hover brush; every other value gets light blue.
                if ((Func.GetAppCommonProperty("AppExtendedResources", "")).ToString() == "Dark")
                {
                    Resources["ListBoxItemMouseOverBG"] = Brushes.Blue;
                }
                else
                {
                    Resources["ListBoxItemMouseOverBG"] = Brushes.LightBlue;
                }



                this.Padding = new Thickness(0);
                listbox.Padding = new Thickness(0);
                // Entry "1:a:b" goes only into the list tagged "1" and shows "b".
                foreach (string s in MultiMainControl.TC_indexList)
                {
                    string[] ss = s.Split(':');
                    if (ss[0] == this.Tag.ToString())//根據Tag分不同的index
                    {
                        ListBoxItem item = new ListBoxItem();
                        item.Content = ss[2];
                        item.Tag = s;
                        item.Padding = new Thickness(0);
                        item.BorderThickness = new Thickness(0);



                        // Colours are bound only if setMainControl ran before Loaded.
                        if (m_mainCtrl != null)
                        {
                            //listbox的設定
                            m_mainCtrl.TC_SetGlobalBinding(item, Control.BackgroundProperty, GlobalSettingKey.ChartBackground);
                            m_mainCtrl.TC_SetGlobalBinding(item, Control.ForegroundProperty, GlobalSettingKey.ChartFontColor);
                        }
                        listbox.Items.Add(item);


                    }
                }

            }
        }
        private bool m_bCheckDDJS = false;
        /// <summary>
        /// Checked once, on the first size change. The flag is set before the check so later
        /// changes skip it.
        /// </summary>
        private void Listbox_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            //只檢查一次
            if (m_bCheckDDJS == false)
            {
                m_bCheckDDJS = true;
                // Any permission value other than "1" removes the DDJS items. They are collected
                // first because removing items while enumerating Items would throw.
                if (MultiMainControl.GetPermission("TechApp_DDJS", "EnableTechAppDDJS") != "1")
                {

                    List<ListBoxItem> delete_tmp = new List<ListBoxItem>();
                    foreach (ListBoxItem item in this.listbox.Items)
                    {
                        if (item.Tag.ToString().Contains("ValleTix.Components.DDJS"))
                        {
                            delete_tmp.Add(item);
                        }
                    }
                    foreach (ListBoxItem item in delete_tmp)
                    {
                        this.listbox.Items.Remove(item);
                    }

                    delete_tmp.Clear();
                }
            }


        }

        /// <summary>
        /// An argument that is not a MultiMainControl gives null, and then no colour binding is
        /// done.
        /// </summary>
        public void setMainControl(object mainCtrl)
        {

            m_mainCtrl = mainCtrl as ValleTix.Controller.MultiMainControl;
        }

        ValleTix.Controller.MultiMainControl m_mainCtrl = null;

    }
}
