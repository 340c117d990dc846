/*
 * Builds a three-level tree of product classifications fetched from MainWindow.QuoteAPI and lets
 * the user tick leaf products, keeping their keys in list_select. GetSymbolClassifications fills
 * the tree recursively. Each level's items are created in queued dispatcher callbacks, and those
 * callbacks then request the next level. Leaves start ticked when their key is in
 * MainWindow.list_param. The click handlers push a parent's tick down to its children, then route
 * every leaf through CheckBox_Click, which edits list_select and calls UpdateCheckBoxStatus to
 * recompute the parent boxes, including the indeterminate state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace ReplayController
{
    /// <summary>
    /// SelectProductWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectProductWindow : Window
    {
        /// <summary>
        /// Selected leaf keys in the form "level-1 code,level-2 code,level-3 code". Keys are added
        /// without duplicates and removed when a leaf is unticked. It is public, so code outside
        /// this window can read it.
        /// </summary>
        public List<string> list_select = new List<string>();

        public SelectProductWindow()
        {
            InitializeComponent();
            // All-empty arguments select the root branch below, which adds items directly to
            // treeView and then recurses for each one.
            GetSymbolClassifications(null, "", "", "", "");
        }

        /// <summary>
        /// Which parameters are filled decides the level being built. None set builds root items,
        /// only param2 set builds level-2 nodes under parentItem, and param2 plus param3 set builds
        /// leaf checkboxes. Each reply entry is split into a code at index 0 and a display name at
        /// index 1.
        /// </summary>
        private void GetSymbolClassifications(TreeViewItem parentItem = null, string param2 = "", string param3 = "", string param4 = "", string param5 = "")
        {
            string symbolClassifications = MainWindow.QuoteAPI.GetSymbolClassifications("PORTFOLIO", param2, param3, param4, param5);
            // An empty or null reply ends this branch, so the node is left without children.
            if (string.IsNullOrEmpty(symbolClassifications))
            {
                return;
            }
            // A reply such as "A,Name A|B,Name B" yields two entries, each later split on ',' into
            // code and name.
            string[] array = symbolClassifications.Split(new char[]
            {
                '|'
            });

            //獲取參數5
            if (!string.IsNullOrEmpty(param5))
            {

            }
            //獲取參數4
            else if (string.IsNullOrEmpty(param4))
            {
                //獲取參數3
                if (!string.IsNullOrEmpty(param3))
                {
                    foreach (string str in array)
                    {
                        string[] array2 = str.Split(new char[] { ',' });
                        if (parentItem != null)
                        {
                            // Work is queued at ContextIdle on the UI dispatcher, so the checkbox
                            // is created after the current call returns. array2 is declared inside
                            // the loop, so each queued delegate keeps its own entry.
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
                            {

                                //建立CHECKBOX 裝載商品
                                var cb = new CheckBox();
                                cb.Content = array2[1];
                                // The tag records the level-1 code, the level-2 code (the parent's
                                // Tag) and this leaf's code. CheckBox_Click rebuilds the
                                // list_select key from it.
                                Tuple<string, string, string> tp = Tuple.Create(param2, parentItem.Tag.ToString(), array2[0]);
                                cb.Tag = tp;
                                cb.Click += CheckBox_Click;
                                parentItem.Items.Add(cb);
                                parentItem.IsExpanded = true;

                                string item = param2 + "," + parentItem.Tag.ToString() + "," + array2[0];
                                // The initial tick comes from MainWindow.list_param. A matching
                                // key is ticked and added to list_select; otherwise the box is
                                // unticked and any copy of the key is removed.
                                if (MainWindow.list_param.Contains(item))
                                {
                                    if (!list_select.Contains(item)) list_select.Add(item);
                                    cb.IsChecked = true;
                                }
                                else
                                {
                                    list_select.Remove(item);
                                    cb.IsChecked = false;
                                }

                                // Runs once for each leaf added, so parent boxes reflect the
                                // leaves loaded so far.
                                UpdateCheckBoxStatus();
                            }));
                        }
                    }
                }
                //獲取參數2
                else if (!string.IsNullOrEmpty(param2))
                {
                    foreach (string str in array)
                    {
                        string[] array2 = str.Split(new char[] { ',' });
                        if (parentItem != null)
                        {
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
                            {
                                //建立Treeitem 裝載商品群組名稱
                                TreeViewItem tmpItem = new TreeViewItem();
                                CheckBox cb = new CheckBox();
                                cb.Content = array2[1];

                                cb.Click += CheckBox_lv2_Click;
                                // The checkbox's Tag points back to its TreeViewItem so
                                // CheckBox_lv2_Click can reach the leaves.
                                cb.Tag = tmpItem;
                                tmpItem.Header = cb;
                                tmpItem.Tag = array2[0];
                                parentItem.Items.Add(tmpItem);
                                parentItem.IsExpanded = true;

                                // Recursing with param3 set makes the next call build leaves.
                                // Because this runs inside the queued delegate, the child request
                                // is made only after this node exists.
                                GetSymbolClassifications(tmpItem, param2, array2[0], "", "");
                            }));
                        }
                    }
                }
                else
                {
                    foreach (string str in array)
                    {
                        string[] array2 = str.Split(new char[] { ',' });
                        {
                            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Threading.ThreadStart(delegate
                            {
                                //建立Treeitem 裝載商品類別名稱
                                TreeViewItem tmpItem = new TreeViewItem();
                                CheckBox cb = new CheckBox();
                                cb.Content = array2[1];

                                cb.Click += CheckBox_lv1_Click;
                                cb.Tag = tmpItem;

                                tmpItem.Header = cb;
                                tmpItem.Tag = array2[0];
                                treeView.Items.Add(tmpItem);
                                // Passes this root's code as param2, so the next call builds its
                                // level-2 children.
                                GetSymbolClassifications(tmpItem, array2[0], "", "", "");
                            }));
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Applies the root box's new state to every level-2 box, then each level-2 state to its
        /// leaves. It then runs CheckBox_Click on each leaf so list_select and the parent states
        /// are refreshed. Any state other than true is treated as unticked.
        /// </summary>
        private void CheckBox_lv1_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb_lv1 = sender as CheckBox;
            TreeViewItem item = cb_lv1.Tag as TreeViewItem;

            foreach (var current in item.Items)
            {
                TreeViewItem item1 = current as TreeViewItem;
                CheckBox cb_lv2 = item1.Header as CheckBox;
                if (cb_lv2 != null)
                {
                    if (cb_lv1.IsChecked == true) cb_lv2.IsChecked = true; else cb_lv2.IsChecked = false;
                }
            }

            // This pass reads the level-2 boxes just set by the first loop, so the leaves end up
            // following the root's state.
            foreach (var current in item.Items)
            {
                TreeViewItem items1 = current as TreeViewItem;
                CheckBox cb_lv2s = items1.Header as CheckBox;
                if (cb_lv2s != null)
                {
                    foreach (var current2 in items1.Items)
                    {
                        CheckBox cb_lv3 = current2 as CheckBox;
                        if (cb_lv2s.IsChecked == true) cb_lv3.IsChecked = true; else cb_lv3.IsChecked = false;
                    }
                }
            }


            foreach (var current in item.Items)
            {
                TreeViewItem item1 = current as TreeViewItem;
                CheckBox cb_lv2 = item1.Header as CheckBox;
                if (cb_lv2 != null)
                {
                    foreach (var current2 in item1.Items)
                    {
                        CheckBox cb_lv3 = current2 as CheckBox;
                        // Null event args are enough, as CheckBox_Click only reads the sender;
                        // UpdateCheckBoxStatus therefore runs once per leaf here.
                        CheckBox_Click(cb_lv3, null);
                    }
                }
            }


        }

        private void CheckBox_lv2_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb_lv2 = sender as CheckBox;
            TreeViewItem items = cb_lv2.Tag as TreeViewItem;

            // The items of a level-2 node are leaf CheckBoxes, so they are cast directly.
            foreach (CheckBox cb_lv3 in items.Items)
            {
                if (cb_lv2.IsChecked == true) cb_lv3.IsChecked = true; else cb_lv3.IsChecked = false;
            }

            foreach (CheckBox cb_lv3 in items.Items)
            {
                CheckBox_Click(cb_lv3, null);
            }
        }


        /// <summary>
        /// Handles a leaf click: a ticked box adds its key once, and an unticked box removes it. A
        /// sender without a tuple tag skips the list update but still refreshes the parent states.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb_lv3 = sender as CheckBox;

            Tuple<string, string, string> tuple = cb_lv3.Tag as Tuple<string, string, string>;
            if (tuple != null)
            {
                string item1 = tuple.Item1;
                string item2 = tuple.Item2;
                string item3 = tuple.Item3;
                string item = item1 + "," + item2 + "," + item3;

                if (cb_lv3.IsChecked == true)
                {
                    if (!list_select.Contains(item)) list_select.Add(item);
                }
                else list_select.Remove(item);
            }

            UpdateCheckBoxStatus();
        }


        /// <summary>
        /// Recomputes every level-2 and root box from the leaves. Leaves contribute "1" or "0". A
        /// level-2 box becomes null (indeterminate) on a mix, true on only 1s, false on only 0s,
        /// and keeps its state when it has no leaves. Roots use "2" for an indeterminate child, so
        /// "2", "12" and "10" all give null. Example: a ticked and an unticked leaf give "10", so
        /// the level-2 box becomes null, its root gets "2" and also becomes null.
        /// </summary>
        private void UpdateCheckBoxStatus()
        {
            foreach (var current in treeView.Items)
            {
                string status_lv1 = "";
                TreeViewItem item = current as TreeViewItem;
                foreach (var current2 in item.Items)
                {
                    string status_lv2 = "";
                    TreeViewItem items = current2 as TreeViewItem;
                    foreach (var current3 in items.Items)
                    {
                        CheckBox cb_lv3 = current3 as CheckBox;
                        if (cb_lv3.IsChecked == true) status_lv2 += "1";
                        else if (cb_lv3.IsChecked == false) status_lv2 += "0";
                    }

                    CheckBox cb_lv2 = items.Header as CheckBox;
                    if (cb_lv2 != null)
                    {
                        if (status_lv2.Contains("1") && status_lv2.Contains("0"))
                        {
                            cb_lv2.IsChecked = null;
                        }
                        else if (status_lv2.Contains("1") && !status_lv2.Contains("0")) cb_lv2.IsChecked = true;
                        else if (!status_lv2.Contains("1") && status_lv2.Contains("0")) cb_lv2.IsChecked = false;

                        if (cb_lv2.IsChecked == null)
                        {
                            status_lv1 += "2";
                        }
                        else if (cb_lv2.IsChecked == true) status_lv1 += "1";
                        else if (cb_lv2.IsChecked == false) status_lv1 += "0";

                    }
                }

                CheckBox cb_lv1 = item.Header as CheckBox;
                if (cb_lv1 != null)
                {
                    if (status_lv1.Contains("2"))
                    {
                        cb_lv1.IsChecked = null;
                    }
                    else if (status_lv1.Contains("1") && status_lv1.Contains("0"))
                    {
                        cb_lv1.IsChecked = null;
                    }
                    else if (status_lv1.Contains("1") && !status_lv1.Contains("0")) cb_lv1.IsChecked = true;
                    else if (!status_lv1.Contains("1") && status_lv1.Contains("0")) cb_lv1.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Cancelling the close and hiding keeps this instance, its tree and list_select available
        /// to be shown again.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            e.Cancel = true;
        }
        private void grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Lets the window be dragged by its grid; any exception from DragMove is caught
                // and ignored.
                DragMove();
            }
            catch (Exception)
            {

            }
        }
        private void grid_close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The close area hides the window instead of closing it, the same as Window_Closing.
            this.Hide();
        }
    }
}
