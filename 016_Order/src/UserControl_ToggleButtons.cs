/*
 * A WPF user control that shows one toggle button per account and ties each button to the matching
 * row of UserControl1's grid. Clicking a toggle copies its checked state into that row's
 * ChkStatus, then passes the state and account to ToggleButtons.self for report and position data.
 * The view button sends a ChangeComponent message through Func.SendMessage. Controls reach each
 * other through static self fields, so the referenced controls must already be constructed before
 * a toggle is clicked.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Order
{
    public static class ControlExtensions
    {
        /// <summary>Empties a selector before its items are set again.</summary>
        public static void Clear(this ComboBox comboBox)
        {
            // ItemsSource is released first because WPF throws InvalidOperationException when
            // Items is modified while an ItemsSource is set.
            comboBox.ItemsSource = null;
            comboBox.Items.Clear();
        }

        /// <summary>
        /// Prefers the logical parent and falls back to the visual parent; returns null for null
        /// input or a root element.
        /// </summary>
        public static DependencyObject GetParentObject(this DependencyObject child)
        {
            if (child == null)
                return null;
            //handle content elements separately
            ContentElement contentElement = child as ContentElement;
            if (contentElement != null)
            {
                // Content elements return here even when no parent is found, so they never reach
                // VisualTreeHelper, which accepts only visuals.
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (parent != null) return parent;

                FrameworkContentElement fce = contentElement as FrameworkContentElement;
                return fce != null ? fce.Parent : null;
            }

            //also try searching for parent in framework elements (such as DockPanel, etc)
            FrameworkElement frameworkElement = child as FrameworkElement;
            if (frameworkElement != null)
            {
                // A null logical parent, as for template parts, falls through to the visual tree.
                DependencyObject parent = frameworkElement.Parent;
                if (parent != null) return parent;
            }

            //if it's not a ContentElement/FrameworkElement, rely on VisualTreeHelper
            return System.Windows.Media.VisualTreeHelper.GetParent(child);
        }
    }

    public class MyCustomGroup
    {
        public string Type { get; set; }
        public string DisplayText { get; set; }
    }

    /// <summary>
    /// UserControl3.xaml 的互動邏輯
    /// </summary>
    public partial class UserControl3 : UserControl
    {
        /// <summary>
        /// Holds the most recently constructed instance.
        /// </summary>
        static public UserControl3 self = null;
        public UserControl3()
        {
            InitializeComponent();
            self = this;
            btn_view.Click += btn_view_Click;
        }

        private void btn_view_Click(object sender, RoutedEventArgs e)
        {
            var param = new Dictionary<string, string>();
            param["CName"] = "OM_UC1";
            param["GName"] = "OM_MainGrid";
            param["GRowH"] = "5*";
            Func.SendMessage(this, Define.MessageType.Add, param, "ChangeComponent");
        }

        /// <summary>
        /// The account in Tag is what clicks match against grid rows; loginid "u1" with accountName
        /// "Main" shows "u1 (Main)". Buttons start checked, and repeated calls add duplicate
        /// buttons.
        /// </summary>
        public void AddBtn(string accountName, string loginid, string account)
        {
            ToggleButton tBtn = new ToggleButton();
            tBtn.Tag = account;
            tBtn.Content = string.Format("{0} ({1})", loginid, accountName);
            tBtn.Style = (Style)Func.GetResource("MyToggleButtonStyle", null);
            tBtn.Click += tBtn_Click;
            tBtn.IsChecked = true;
            wrapPanel.Children.Add(tBtn);
        }


        private void tBtn_Click(object sender, RoutedEventArgs e)
        {
            var btn = sender as ToggleButton;
            int cnt = UserControl1.self.myDataGrid.Items.Count;
            // Only the first row whose Account equals the button's Tag is updated; with no match
            // nothing happens.
            for (int i = 0; i < cnt; i++)
            {
                var m = UserControl1.self.myDataGrid.Items[i] as MarginData;
                if (m.Account == btn.Tag.ToString())
                {
                    // IsChecked is nullable, so an indeterminate state counts as false.
                    m.ChkStatus = btn.IsChecked == true ? true : false;
                    ToggleButtons.self.ShowReportData(m.ChkStatus, m.Account);
                    ToggleButtons.self.ShowPositionData(m.ChkStatus, m.Account);
                    break;
                }
            }
        }
    }
}
