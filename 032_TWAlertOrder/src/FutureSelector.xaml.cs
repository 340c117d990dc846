/*
 * Lets the user pick one symbol through up to seven combo boxes that walk a SymbolGroup tree, from
 * the owning control's BaseGroup down to a single symbol string. ResetCombo fills the root box on
 * the UI thread. Each SelectionChanged handler detaches and clears every box below its own, fills
 * the next box from the chosen node's children, reattaches that box's handler and sets
 * SelectedIndex to 0, so one selection ripples down to a leaf. A leaf stores its symbol in
 * SelectSymbol and calls SetFutureData, which shows the non-empty boxes and notifies the owner.
 * ChangeSymbol runs the same chain from a known symbol by selecting items whose labels match its
 * group path.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TCoreAPI;
using static I4Framework.Define;
using I4Framework;
using System.Collections.Generic;
using System.Linq;
using GarviRex;
using System.Threading;

namespace TWAlertOrder
{
    /// <summary>
    /// FutureSelector.xaml 的互動邏輯
    /// </summary>
    public partial class FutureSelector : System.Windows.Controls.UserControl
    {
        public GarviRex.LormeLinAPIEx QuoteAPI;
        /// <summary>
        /// Static, so every instance shares one map, and each constructor writes the same entries
        /// into it again. It maps the fourth dotted part of a spot symbol to a suffix that group1's
        /// handler appends to that symbol's label in group2.
        /// </summary>
        public static Dictionary<string, string> dict_SpotId = new Dictionary<string, string>();
        /// <summary>
        /// This field hides the inherited FrameworkElement.Parent inside this class, so Parent here
        /// is the owning control given to SetMainControl, not the visual parent. It supplies
        /// BaseGroup, dict_GroupToSymbol, dict_SymbolToGroup and the two change callbacks. While it
        /// is null, ResetCombo lists nothing.
        /// </summary>
        private TWAlertOrderControl Parent = null;
        /// <summary>
        /// Full dotted symbol of the last leaf reached, taken from the chosen item's Tag or from
        /// ChangeSymbol's argument; empty until the first leaf.
        /// </summary>
        public string SelectSymbol = "";
        private const int nFutNormalSymbolCount = 3;//不含到期日 MX/TX/UDF
        /// <summary>
        /// Threshold on a group's nPointCount in group2's handler: above it the group gets one more
        /// level in group3, equal to it the children go straight to group4, below it the group's
        /// symbols are listed in group3 as leaves.
        /// </summary>
        private const int nOptNormalSymbolCount = 5;//不含到期日 TEO/OTC等
        /// <summary>
        /// Picks which owner callback SetFutureData fires, and lets group1's handler list four-part
        /// spot symbols under a resource label.
        /// </summary>
        public bool bTouch = false;

        /// <summary>
        /// Loads the spot suffixes, hides every box and wires the handlers; nothing is listed until
        /// SetMainControl and then ResetCombo run.
        /// </summary>
        public FutureSelector()
        {
            InitializeComponent();

            //取得現貨代入緩衝
            int nCount = 0;
            // The count comes from resource TWAlertOrder.SpotSize; if it is missing or not a
            // number, TryParse leaves nCount at 0 and the loop is skipped.
            int.TryParse(Func.GetResource("TWAlertOrder.SpotSize", "0") as string, out nCount);
            string[] strs = null;
            for (int i = 1; i <= nCount; i++)
            {
                // Entry TWAlertOrder.SpotId1, SpotId2 and so on is split on '=' into key and
                // value, so 'K=V' stores dict_SpotId['K'] = 'V' and a repeated key overwrites the
                // earlier value. A null entry or one without '=' throws here, and the constructor
                // has no catch.
                strs = (Func.GetResource("TWAlertOrder.SpotId" + i.ToString(), null) as string).Split('=');
                dict_SpotId[strs[0]] = strs[1];
            }

            // All boxes start hidden; SetFutureData shows the ones that have items once a leaf is
            // chosen.
            combobox_root.Visibility = Visibility.Hidden;
            combobox_exchange.Visibility = Visibility.Hidden;
            combobox_group1.Visibility = Visibility.Hidden;
            combobox_group2.Visibility = Visibility.Hidden;
            combobox_group3.Visibility = Visibility.Hidden;
            combobox_group4.Visibility = Visibility.Hidden;
            combobox_group5.Visibility = Visibility.Hidden;

            // The handlers are wired once here. Later they are detached and reattached by method
            // group, so each box has at most this one handler attached at a time.
            combobox_root.SelectionChanged += new SelectionChangedEventHandler(combobox_root_SelectionChanged);
            combobox_exchange.SelectionChanged += new SelectionChangedEventHandler(combobox_exchange_SelectionChanged);
            combobox_group1.SelectionChanged += new SelectionChangedEventHandler(combobox_group1_SelectionChanged);
            combobox_group2.SelectionChanged += new SelectionChangedEventHandler(combobox_group2_SelectionChanged);
            combobox_group3.SelectionChanged += new SelectionChangedEventHandler(combobox_group3_SelectionChanged);
            combobox_group4.SelectionChanged += new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
            combobox_group5.SelectionChanged += new SelectionChangedEventHandler(combobox_group5_SelectionChanged);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Must run before ResetCombo can list anything. Copies the owner's font size onto this
        /// control, every box and btn_Height.
        /// </summary>
        public void SetMainControl(TWAlertOrderControl ctrl)
        {
            Parent = ctrl;

            this.FontSize = Parent.FontSize;
            combobox_root.FontSize = this.FontSize;
            combobox_exchange.FontSize = this.FontSize;
            combobox_group1.FontSize = this.FontSize;
            combobox_group2.FontSize = this.FontSize;
            combobox_group3.FontSize = this.FontSize;
            combobox_group4.FontSize = this.FontSize;
            combobox_group5.FontSize = this.FontSize;
            btn_Height.FontSize = this.FontSize;
        }

        #region Event

        /// <summary>
        /// Only logs the exchange-clear connection message at debug level; other message types and
        /// codes are ignored, and the boxes are left as they are.
        /// </summary>
        public void QuoteAPI_OnCommandMsg(int MsgType, int MsgCode, string MsgString)
        {
            try
            {
                if (MsgType == (int)ECommandMsg.CONNECTION_COMMAND_MSG)
                {
                    if (MsgCode == (int)EConnectionStatus.CONNECTION_STATUS_EXCHANGE_CLEAR)
                    {
                        Func.SystemLogger(LogStatus.DEBUG, this, "CONNECTION_STATUS_EXCHANGE_CLEAR " + MsgString);
                    }
                }
            }
            catch (Exception ex) { Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }

        /// <summary>
        /// Rebuilds everything from the exchange box down. Each lower box loses its handler before
        /// Items.Clear, so the selection change caused by clearing does not start a cascade from
        /// stale items. The exchange handler is reattached only when the new node has children;
        /// otherwise the lower boxes stay empty and unwired.
        /// </summary>
        private void combobox_root_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                combobox_exchange.SelectionChanged -= combobox_exchange_SelectionChanged;
                combobox_exchange.Items.Clear();
                combobox_group1.SelectionChanged -= combobox_group1_SelectionChanged;
                combobox_group1.Items.Clear();
                combobox_group2.SelectionChanged -= combobox_group2_SelectionChanged;
                combobox_group2.Items.Clear();
                combobox_group3.SelectionChanged -= combobox_group3_SelectionChanged;
                combobox_group3.Items.Clear();
                combobox_group4.SelectionChanged -= combobox_group4_SelectionChanged;
                combobox_group4.Items.Clear();
                combobox_group5.SelectionChanged -= combobox_group5_SelectionChanged;
                combobox_group5.Items.Clear();
                // With no selected item the 'as' cast gives null and the Tag access throws, which
                // the catch only logs.
                SymbolGroup sg_group = (combobox_root.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag as SymbolGroup;
                if (sg_group != null && sg_group.dict_NextLevel.Count > 0)
                {
                    // list_NextLevel gives the display order and each key is looked up in
                    // dict_NextLevel, so every listed key must also be a dictionary key.
                    foreach (string key in sg_group.list_NextLevel)
                    {
                        SymbolGroup sub_group = sg_group.dict_NextLevel[key];
                        var sub_item = new ComboBoxItem();
                        sub_item.Tag = sub_group;
                        sub_item.Content = key;
                        combobox_exchange.Items.Add(sub_item);
                    }

                    // The handler is attached before SelectedIndex is set, so the assignment fires
                    // it at once and the next level is built before this method returns.
                    combobox_exchange.SelectionChanged += combobox_exchange_SelectionChanged;
                    combobox_exchange.SelectedIndex = 0;
                }
            }
            catch (Exception ex) { Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }

        /// <summary>
        /// Same pattern one level down: clears group1 to group5 and fills group1 from the chosen
        /// exchange node.
        /// </summary>
        private void combobox_exchange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                combobox_group1.SelectionChanged -= combobox_group1_SelectionChanged;
                combobox_group1.Items.Clear();
                combobox_group2.SelectionChanged -= combobox_group2_SelectionChanged;
                combobox_group2.Items.Clear();
                combobox_group3.SelectionChanged -= combobox_group3_SelectionChanged;
                combobox_group3.Items.Clear();
                combobox_group4.SelectionChanged -= combobox_group4_SelectionChanged;
                combobox_group4.Items.Clear();
                combobox_group5.SelectionChanged -= combobox_group5_SelectionChanged;
                combobox_group5.Items.Clear();
                SymbolGroup sg_group = (combobox_exchange.SelectedItem as System.Windows.Controls.ComboBoxItem).Tag as SymbolGroup;

                if (sg_group != null && sg_group.dict_NextLevel.Count > 0)
                {
                    foreach (string key in sg_group.list_NextLevel)
                    {
                        SymbolGroup sub_group = sg_group.dict_NextLevel[key];
                        var sub_item = new ComboBoxItem();
                        sub_item.Tag = sub_group;
                        sub_item.Content = key;
                        combobox_group1.Items.Add(sub_item);
                    }

                    combobox_group1.SelectionChanged += combobox_group1_SelectionChanged;
                    combobox_group1.SelectedIndex = 0;
                }
            }
            catch (Exception ex) { Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }

        /// <summary>
        /// Two outcomes. A node with children fills group2 with SymbolGroup tags. A childless node
        /// is a spot group: its symbol strings from dict_GroupToSymbol go into group2 as string
        /// tags, which group2's handler treats as leaves.
        /// </summary>
        private void combobox_group1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                combobox_group2.SelectionChanged -= combobox_group2_SelectionChanged;
                combobox_group2.Items.Clear();
                combobox_group3.SelectionChanged -= combobox_group3_SelectionChanged;
                combobox_group3.Items.Clear();
                combobox_group4.SelectionChanged -= combobox_group4_SelectionChanged;
                combobox_group4.Items.Clear();
                combobox_group5.SelectionChanged -= combobox_group5_SelectionChanged;
                combobox_group5.Items.Clear();
                ComboBoxItem item = combobox_group1.SelectedItem as ComboBoxItem;
                SymbolGroup sg_group = item.Tag as SymbolGroup;

                if (sg_group != null)
                {
                    if (sg_group.dict_NextLevel.Count > 0)
                    {
                        foreach (string key in sg_group.list_NextLevel)
                        {
                            SymbolGroup sub_group = sg_group.dict_NextLevel[key];
                            var sub_item = new ComboBoxItem();
                            sub_item.Tag = sub_group;
                            sub_item.Content = key;
                            combobox_group2.Items.Add(sub_item);
                        }

                        combobox_group2.SelectionChanged += combobox_group2_SelectionChanged;
                        combobox_group2.SelectedIndex = 0;
                    }
                    else
                    {
                        //現貨的部分, 顯示Symbol
                        foreach (string s in Parent.dict_GroupToSymbol[sg_group.strGroupName])
                        {
                            // For 'P0.P1.P2.P3.P4' the label is 'P4' followed by dict_SpotId['P3']
                            // if that key exists, else just 'P4'. Any parts after the fifth are
                            // not shown, but the whole string stays in Tag.
                            var tmps = s.Split('.');

                            //EX: 原本為TC.S.TSE.TSMC
                            if (tmps.Length > 4)
                            {
                                var sub_item = new ComboBoxItem();
                                sub_item.Tag = s;

                                //本機版與SMART Touch版, 需依照合約=緩衝ID區隔
                                string key = tmps[3];

                                sub_item.Content = dict_SpotId.ContainsKey(key) ? tmps[4] + dict_SpotId[key] : tmps[4];

                                combobox_group2.Items.Add(sub_item);
                            }
                            //SMART Touch會去掉現貨這一層, 故需手動自行顯示
                            else if (tmps.Length == 4 && bTouch)
                            {
                                // Four-part symbols get an item only when bTouch is set, labelled
                                // by resource TWAlertOrder.k43 with the literal as fallback.
                                // Symbols of three or fewer parts, and four-part ones without
                                // bTouch, get no item.
                                var sub_item = new ComboBoxItem();
                                sub_item.Tag = s;
                                sub_item.Content = Func.GetResource("TWAlertOrder.k43", "現貨").ToString();
                                combobox_group2.Items.Add(sub_item);
                            }
                        }

                        combobox_group2.SelectionChanged += combobox_group2_SelectionChanged;
                        combobox_group2.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex) { Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }

        /// <summary>
        /// group2 items hold either a SymbolGroup, listed by group1 from child nodes, or a symbol
        /// string, listed from a spot group; the 'as' cast tells them apart.
        /// </summary>
        private void combobox_group2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                combobox_group3.SelectionChanged -= combobox_group3_SelectionChanged;
                combobox_group3.Items.Clear();
                combobox_group4.SelectionChanged -= combobox_group4_SelectionChanged;
                combobox_group4.Items.Clear();
                combobox_group5.SelectionChanged -= combobox_group5_SelectionChanged;
                combobox_group5.Items.Clear();
                ComboBoxItem item = combobox_group2.SelectedItem as ComboBoxItem;
                SymbolGroup sg_group = item.Tag as SymbolGroup;

                //表示為Symbol 用現貨才會有
                if (sg_group == null)
                {
                    // A string Tag is a leaf, so it is published directly.
                    SelectSymbol = item.Tag.ToString();
                    SetFutureData();
                }
                else if (sg_group.dict_NextLevel.Count > 0)
                {
                    // With a threshold of 5: nPointCount 6 adds a level in group3, 5 sends the
                    // children to group4 and leaves group3 empty, and 4 lists the group's own
                    // symbols in group3.
                    if (sg_group.nPointCount > nOptNormalSymbolCount)
                    {
                        foreach (var key in sg_group.list_NextLevel)
                        {
                            SymbolGroup sub_group = sg_group.dict_NextLevel[key];
                            var sub_item = new ComboBoxItem();
                            sub_item.Tag = sub_group;
                            sub_item.Content = key;
                            combobox_group3.Items.Add(sub_item);
                        }

                        combobox_group3.SelectionChanged += combobox_group3_SelectionChanged;
                        combobox_group3.SelectedIndex = 0;
                    }
                    else if (sg_group.nPointCount == nOptNormalSymbolCount)
                    {
                        //選擇權到期日, 與其他選法不同, 因月選為.來分 , 週選為-1 , -2
                        foreach (var key in sg_group.list_NextLevel)
                        {
                            var sub_group = sg_group.dict_NextLevel[key];
                            var sub_item = new ComboBoxItem();
                            // Tag holds the child's group name rather than the node, because
                            // group4's handler looks up that name in dict_GroupToSymbol.
                            sub_item.Tag = sub_group.strGroupName;
                            sub_item.Content = key;
                            combobox_group4.Items.Add(sub_item);
                        }

                        combobox_group4.SelectionChanged += combobox_group4_SelectionChanged;
                        combobox_group4.SelectedIndex = 0;
                    }
                    //EX: TC.F.TAIFEX.FTX.HEAD 商品有2種 FTXC4 FTXC4.FITM5
                    else
                    {
                        //現貨的部分, 顯示Symbol
                        foreach (string s in Parent.dict_GroupToSymbol[sg_group.strGroupName])
                        {
                            // For 'P0.P1.P2.P3.P4.P5' the label is 'P4' and the full string is the
                            // Tag; strings of four or fewer parts are left out.
                            var tmps = s.Split('.');

                            //EX: 原本為TC.F.TAIFEX.FTX.HEAD.FTXC4
                            if (tmps.Length > 4)
                            {
                                var sub_item = new ComboBoxItem();
                                sub_item.Tag = s;
                                sub_item.Content = tmps[4];

                                combobox_group3.Items.Add(sub_item);
                            }
                        }

                        combobox_group3.SelectionChanged += combobox_group3_SelectionChanged;
                        combobox_group3.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex) { Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }

        /// <summary>
        /// group3 holds either leaf strings from group2's below-threshold branch or SymbolGroup
        /// nodes from its above-threshold branch; for a node, its children go to group4 tagged by
        /// group name.
        /// </summary>
        private void combobox_group3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                combobox_group4.SelectionChanged -= combobox_group4_SelectionChanged;
                combobox_group4.Items.Clear();
                combobox_group5.SelectionChanged -= combobox_group5_SelectionChanged;
                combobox_group5.Items.Clear();
                ComboBoxItem item = combobox_group3.SelectedItem as ComboBoxItem;
                SymbolGroup sg_group = item.Tag as SymbolGroup;

                //表示為Symbol
                if (sg_group == null)
                {
                    SelectSymbol = item.Tag.ToString();
                    SetFutureData();
                }
                else if (sg_group.dict_NextLevel.Count > 0)
                {
                    foreach (var key in sg_group.list_NextLevel)
                    {
                        SymbolGroup sub_group = sg_group.dict_NextLevel[key];
                        var sub_item = new ComboBoxItem();
                        sub_item.Tag = sub_group.strGroupName;
                        sub_item.Content = key;
                        combobox_group4.Items.Add(sub_item);
                    }

                    combobox_group4.SelectionChanged += combobox_group4_SelectionChanged;
                    combobox_group4.SelectedIndex = 0;
                }
            }
            catch (Exception ex) { Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }

        /// <summary>
        /// Lists a group's option symbols in group5, one per strike, sorted by OPTSymbolCompare,
        /// then selects the first one, which publishes it.
        /// </summary>
        private void combobox_group4_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                combobox_group5.SelectionChanged -= combobox_group5_SelectionChanged;
                combobox_group5.Items.Clear();
                string strGroup = (combobox_group4.SelectedItem as ComboBoxItem).Tag.ToString();

                if (!string.IsNullOrEmpty(strGroup))
                {
                    var list_Symbol = Parent.dict_GroupToSymbol[strGroup];
                    string strPC = "";

                    // The group name must contain '.Call' or '.Put'. Any other name returns here,
                    // leaving group5 empty and unwired, and no symbol is published.
                    if (strGroup.Contains(".Call"))
                    {
                        strPC = ".C.";
                    }
                    else if (strGroup.Contains(".Put"))
                    {
                        strPC = ".P.";
                    }
                    else
                    {
                        return;
                    }

                    // OPTSymbolCompare orders symbols by their five-part prefix, then put before
                    // call, then by numeric strike, so group5 lists strikes from low to high.
                    OPTSymbolCompare comparer = new OPTSymbolCompare();
                    list_Symbol.Sort(comparer);

                    foreach (var symbol in list_Symbol)
                    {
                        // The strike label is the text after the first '.C.' or '.P.'. For
                        // 'X1.X2.X3.X4.X5.C.100' the marker starts at index 14, so Substring(17,
                        // 3) gives '100'. Because the first match is used, no earlier part may
                        // equal the marker letter.
                        int index = symbol.IndexOf(strPC);
                        string strStrikePrice = symbol.Substring(index + 3, symbol.Length - index - 3);
                        var item = new ComboBoxItem();
                        item.Tag = symbol;
                        item.Content = strStrikePrice;
                        combobox_group5.Items.Add(item);
                    }

                    // Attaching the handler and then selecting index 0 publishes the lowest-sorted
                    // strike straight away.
                    combobox_group5.SelectionChanged += combobox_group5_SelectionChanged;
                    combobox_group5.SelectedIndex = 0;
                }
            }
            catch (Exception ex) { Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }

        /// <summary>
        /// Always a leaf: the chosen strike's Tag is the full option symbol.
        /// </summary>
        private void combobox_group5_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem item = combobox_group5.SelectedItem as ComboBoxItem;
            SelectSymbol = item.Tag.ToString();
            SetFutureData();
        }

        /// <summary>
        /// 判斷combo的資料
        /// </summary>
        private void SetFutureData()
        {
            // The root box is shown only with two or more items, so a single top-level group stays
            // hidden. Every other box is shown as soon as it has one item.
            if (combobox_root.Items.Count > 1)
            {
                combobox_root.Visibility = Visibility.Visible;
            }
            else
            {
                combobox_root.Visibility = Visibility.Hidden;
            }

            if (combobox_exchange.Items.Count > 0)
            {
                combobox_exchange.Visibility = Visibility.Visible;
            }
            else
            {
                combobox_exchange.Visibility = Visibility.Hidden;
            }

            if (combobox_group1.Items.Count > 0)
            {
                combobox_group1.Visibility = Visibility.Visible;
            }
            else
            {
                combobox_group1.Visibility = Visibility.Hidden;
            }

            if (combobox_group2.Items.Count > 0)
            {
                combobox_group2.Visibility = Visibility.Visible;
            }
            else
            {
                combobox_group2.Visibility = Visibility.Hidden;
            }

            if (combobox_group3.Items.Count > 0)
            {
                combobox_group3.Visibility = Visibility.Visible;
            }
            else
            {
                combobox_group3.Visibility = Visibility.Hidden;
            }

            if (combobox_group4.Items.Count > 0)
            {
                combobox_group4.Visibility = Visibility.Visible;
            }
            else
            {
                combobox_group4.Visibility = Visibility.Hidden;
            }

            if (combobox_group5.Items.Count > 0)
            {
                combobox_group5.Visibility = Visibility.Visible;
            }
            else
            {
                combobox_group5.Visibility = Visibility.Hidden;
            }

            // The owner is notified after visibility is updated, through the touch or the order
            // callback depending on bTouch.
            if (bTouch)
            {
                Parent.OnTouchSymbolChanged();
            }
            else
            {
                Parent.OnOrderSymbolChanged();
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Runs later at ContextIdle priority rather than during Unloaded itself. The boxes are
            // torn down only if there is no owner, or the owner itself has no Parent, so a
            // selector unloaded and reloaded under an owner that is still attached keeps its items
            // and handlers.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new ThreadStart(delegate
            {
                try
                {
                    if (Parent == null || Parent.Parent == null)
                    {
                        // Removing with a new delegate instance still detaches the handler,
                        // because delegates compare equal by target and method; removing a handler
                        // that is not attached does nothing.
                        combobox_root.SelectionChanged -= new SelectionChangedEventHandler(combobox_root_SelectionChanged);
                        combobox_exchange.SelectionChanged -= new SelectionChangedEventHandler(combobox_exchange_SelectionChanged);
                        combobox_group1.SelectionChanged -= new SelectionChangedEventHandler(combobox_group1_SelectionChanged);
                        combobox_group2.SelectionChanged -= new SelectionChangedEventHandler(combobox_group2_SelectionChanged);
                        combobox_group3.SelectionChanged -= new SelectionChangedEventHandler(combobox_group3_SelectionChanged);
                        combobox_group4.SelectionChanged -= new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
                        combobox_group5.SelectionChanged -= new SelectionChangedEventHandler(combobox_group5_SelectionChanged);
                        combobox_root.Items.Clear();
                        combobox_exchange.Items.Clear();
                        combobox_group1.Items.Clear();
                        combobox_group2.Items.Clear();
                        combobox_group3.Items.Clear();
                        combobox_group4.Items.Clear();
                        combobox_group5.Items.Clear();
                        // Clearing the grid's children takes the boxes out of the visual tree;
                        // nothing in this class adds them back.
                        MainGrid.Children.Clear();
                    }
                }
                catch (Exception ex) { Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
            }));
        }
        #endregion

        /// <summary>
        /// Enables or disables all seven boxes together; btn_Height is not changed.
        /// </summary>
        public void SetActive(bool bActive)
        {
            combobox_root.IsEnabled = bActive;
            combobox_exchange.IsEnabled = bActive;
            combobox_group1.IsEnabled = bActive;
            combobox_group2.IsEnabled = bActive;
            combobox_group3.IsEnabled = bActive;
            combobox_group4.IsEnabled = bActive;
            combobox_group5.IsEnabled = bActive;
        }

        /// <summary>
        /// Queued at Background priority, so the call returns before the boxes are rebuilt, and the
        /// rebuild runs on the UI thread after higher-priority work. Callers must not expect items
        /// or SelectSymbol to be updated when it returns.
        /// </summary>
        public void ResetCombo()
        {
            //需於UI執行緒完成
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new ThreadStart(delegate
            {
                try
                {

                    // Every handler is detached first so that clearing the items fires no cascade.
                    // If Parent is null, or BaseGroup has no children, all handlers stay detached
                    // and every box stays empty until a later ResetCombo succeeds.
                    combobox_root.SelectionChanged -= new SelectionChangedEventHandler(combobox_root_SelectionChanged);
                    combobox_exchange.SelectionChanged -= new SelectionChangedEventHandler(combobox_exchange_SelectionChanged);
                    combobox_group1.SelectionChanged -= new SelectionChangedEventHandler(combobox_group1_SelectionChanged);
                    combobox_group2.SelectionChanged -= new SelectionChangedEventHandler(combobox_group2_SelectionChanged);
                    combobox_group3.SelectionChanged -= new SelectionChangedEventHandler(combobox_group3_SelectionChanged);
                    combobox_group4.SelectionChanged -= new SelectionChangedEventHandler(combobox_group4_SelectionChanged);
                    combobox_group5.SelectionChanged -= new SelectionChangedEventHandler(combobox_group5_SelectionChanged);
                    combobox_root.Items.Clear();
                    combobox_exchange.Items.Clear();
                    combobox_group1.Items.Clear();
                    combobox_group2.Items.Clear();
                    combobox_group3.Items.Clear();
                    combobox_group4.Items.Clear();
                    combobox_group5.Items.Clear();

                    if (Parent != null)
                    {
                        SymbolGroup sg_allgroup = Parent.BaseGroup;
                        if (sg_allgroup != null && sg_allgroup.dict_NextLevel.Count > 0)
                        {
                            SymbolGroup sg_group = null;
                            combobox_root.SelectionChanged -= new SelectionChangedEventHandler(combobox_root_SelectionChanged);

                            // Items go into a temporary list first so that the root box can be
                            // filled in the order given by FutureSort instead of the
                            // list_NextLevel order.
                            var list_tmp = new List<ComboBoxItem>();
                            foreach (string key in sg_allgroup.list_NextLevel)
                            {
                                sg_group = sg_allgroup.dict_NextLevel[key];
                                var sub_item = new ComboBoxItem();
                                sub_item.Tag = sg_group;
                                sub_item.Content = key;
                                list_tmp.Add(sub_item);
                            }

                            // FutureSort is a comma-separated list of top-level names. Only names
                            // found there are added, in that order: 'B,A' with children A, B and C
                            // puts B and then A in the root box and leaves C out.
                            var str = Func.GetAppCommonProperty("FutureSort", "").ToString().Split(',');

                            for (int i = 0; i < str.Length; i++)
                            {
                                for (int j = 0; j < list_tmp.Count; j++)
                                {
                                    if (list_tmp[j].Content.ToString() == str[i])
                                    {
                                        // break stops after the first item whose label matches, so
                                        // each name in FutureSort adds at most one item.
                                        combobox_root.Items.Add(list_tmp[j]);
                                        break;
                                    }
                                }
                            }

                            combobox_root.SelectionChanged += new SelectionChangedEventHandler(combobox_root_SelectionChanged);
                            // Selecting the first sorted group starts the whole cascade, so
                            // SelectSymbol ends at that group's first leaf and the owner is
                            // notified. If no name matched, the root box stays empty and nothing
                            // fires.
                            combobox_root.SelectedIndex = 0;
                        }
                    }
                }
                catch (Exception ex) { Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
            }));
        }

        //若動態變更報價行情, 則依傳入之Symbol來決定Label要代入的值為何
        public void ChangeSymbol(string symbol)
        {
            try
            {
                // Symbols not in dict_SymbolToGroup are ignored: no box changes and SelectSymbol
                // keeps its old value.
                if (Parent.dict_SymbolToGroup.ContainsKey(symbol))
                {
                    string strComboGroupText = Parent.dict_SymbolToGroup[symbol];
                    // The group path names each box's label in order: part 0 the root, part 1 the
                    // exchange, part 2 group1, and later parts the lower boxes depending on the
                    // symbol kind. Each SelectedItem assignment fires that box's handler, which
                    // refills the next box, so every lookup searches items that were just built.
                    string[] strComboGroupText_S = strComboGroupText.Split('.');
                    // The symbol's own dotted parts: the last one gives the month label for
                    // symbols containing 'TC.F.', and the first six give the prefix that is
                    // stripped to find an option strike.
                    string[] strComboGroupText_S2 = symbol.Split('.');

                    ComboBoxItem item = null;

                    // Matching is on Content text, so labels, not Tags, must equal the path parts;
                    // if none matches, item is null and the box loses its selection.
                    item = combobox_root.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText_S[0]);
                    combobox_root.SelectedItem = item;

                    item = combobox_exchange.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText_S[1]);
                    combobox_exchange.SelectedItem = item;

                    item = combobox_group1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText_S[2]);
                    combobox_group1.SelectedItem = item;

                    if (symbol.Contains("TC.F."))
                    {
                        // A three-part path picks the month in group2. Its label is the last
                        // symbol part, plus a W suffix when the symbol contains one of the listed
                        // codes, checked in order with the first match winning: a symbol ending
                        // '.M' that contains 'MX2' looks for 'MW2'.
                        if (strComboGroupText_S.Length == 3)//HEAD
                        {
                            //處理週選
                            string strMonth = strComboGroupText_S2[strComboGroupText_S2.Length - 1];

                            if (symbol.Contains("FIMT1") || symbol.Contains("MX1"))
                            {
                                strMonth += "W1";
                            }
                            else if (symbol.Contains("FIMT2") || symbol.Contains("MX2"))
                            {
                                strMonth += "W2";
                            }
                            else if (symbol.Contains("FIMT4") || symbol.Contains("MX4"))
                            {
                                strMonth += "W4";
                            }
                            else if (symbol.Contains("FIMT5") || symbol.Contains("MX5"))
                            {
                                strMonth += "W5";
                            }

                            item = combobox_group2.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strMonth);

                            // Assigned only when found, so an unmatched month leaves group2 on the
                            // first item that group1's handler selected.
                            if (item != null)
                            {
                                combobox_group2.SelectedItem = item;
                            }
                        }
                        else if (strComboGroupText_S.Length > 3)
                        {
                            // Longer paths have one more level: part 3 picks group2, then the last
                            // symbol part picks the leaf in group3.
                            item = combobox_group2.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText_S[3]);
                            combobox_group2.SelectedItem = item;

                            //處理週選
                            string strMonth = strComboGroupText_S2[strComboGroupText_S2.Length - 1];

                            item = combobox_group3.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strMonth);

                            if (item != null)
                            {
                                combobox_group3.SelectedItem = item;
                            }
                        }
                    }
                    else if (symbol.Contains("TC.O."))
                    {
                        // Part 3 of the path picks group2 for symbols containing 'TC.O.', which
                        // fills group3 or group4 according to that group's layout.
                        item = combobox_group2.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText_S[3]);
                        combobox_group2.SelectedItem = item;

                        //美股需判斷週選
                        if (strComboGroupText_S.Length == 5)
                        {
                            // A five-part path selects part 4 directly in group4. Six or more
                            // parts select part 4 in group3, which refills group4, and then part 5
                            // in group4.
                            item = combobox_group4.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText_S[4]);
                            combobox_group4.SelectedItem = item;
                        }
                        else if (strComboGroupText_S.Length > 5)
                        {
                            item = combobox_group3.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText_S[4]);
                            combobox_group3.SelectedItem = item;

                            item = combobox_group4.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText_S[5]);
                            combobox_group4.SelectedItem = item;
                        }

                        // Rebuilds the first six symbol parts with a trailing dot and removes them
                        // to get the strike label, the same text group4's handler shows:
                        // 'X1.X2.X3.X4.X5.C.100' gives 'X1.X2.X3.X4.X5.C.' and then '100'. A
                        // symbol with fewer than six parts throws into the catch.
                        string strTemp = string.Format("{0}.{1}.{2}.{3}.{4}.{5}.",
                            strComboGroupText_S2[0], strComboGroupText_S2[1],strComboGroupText_S2[2], strComboGroupText_S2[3], strComboGroupText_S2[4], strComboGroupText_S2[5]);

                        string strStrikePrice = symbol.Replace(strTemp, "");

                        item = combobox_group5.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strStrikePrice);
                        
                        // The group5 handler is detached around this assignment so that choosing
                        // the strike does not publish it; the method publishes once below.
                        combobox_group5.SelectionChanged -= combobox_group5_SelectionChanged;
                        if (item != null)
                        {
                            combobox_group5.SelectedItem = item;
                        }
                        combobox_group5.SelectionChanged += combobox_group5_SelectionChanged;
                    }

                    // Earlier SelectedItem changes may already have published intermediate leaves
                    // through the handlers. This last assignment and notification make the
                    // requested symbol the final one, even if some label lookups failed.
                    SelectSymbol = symbol;
                    SetFutureData();
                }
            }
            catch (Exception ex) { Func.SystemLogger(LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace); }
        }
    }
}
