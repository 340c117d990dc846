/*
 * Runs a WPF box for a two-leg futures order. Cascading combo boxes walk MainControl's SymbolGroup
 * tree down to two month lists, and each chosen pair goes to SetData, which builds the combined
 * symbol, loads its instrument rules and fills the position-effect, order-type and time-in-force
 * menus. Every handler writes into the OrderBoxData that SetMainControl binds, so that call has to
 * come first. Order types come from the broker matrix that GetOrderTypeMatrix reads. ChangeSymbol
 * and SyncOrderData walk the cascade in reverse, and PrepareOrder converts quantity and price
 * before sending. SelectionChanged handlers are detached while a combo is refilled and reattached
 * before the selection that should cascade.
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Xceed.Wpf.Toolkit;
using TCoreAPI;
using static I4Framework.Define;
using System.Windows.Threading;

namespace TWBatchOrderBox
{
    /// <summary>
    /// FutureOrderboxF2.xaml 的互動邏輯
    /// </summary>
    public partial class FutureOrderBoxF2 : UserControl
    {
        /// <summary>
        /// This object is the DataContext. Most handlers read or write it without a null check, so
        /// it must be set first, by SetMainControl or by SetData with a non-zero type.
        /// </summary>
        public OrderBoxData orderData;
        /// <summary>
        /// Provides the SymbolGroup tree, the group and symbol dictionaries, the trade API, and the
        /// quote subscribe and unsubscribe calls. It is assigned only in SetMainControl.
        /// </summary>
        private MainControl MainCtrl;

        /// <summary>
        /// Holds the name of the single root-level group that ResetCombo keeps. It is read from
        /// MainCtrl.dict_Classification under MainCtrl.strFutureKey on every reset.
        /// </summary>
        private string strDefaultKey;

        /// <summary>
        /// Localized side captions, loaded once in the constructor. btnBuysell1_Click swaps them
        /// between the two leg buttons.
        /// </summary>
        private string strBuybtnText;
        private string strSellbtnText;

        private const int nNormalSymbolCount = 3;

        /// <summary>
        /// The instrument's allowed time-in-force codes, copied from Info.TradableTimeInForce in
        /// SetData. It is tested with Contains for "ROD", "IOC" and "FOK" whenever an order type
        /// narrows the visible flags.
        /// </summary>
        private string TimeInForceList = "";
        /// <summary>
        /// The price last passed to SetData. The limit branch of ComboOrderType_SelectionChanged
        /// puts it back into tbPrice when the user returns to a limit order.
        /// </summary>
        private string SelectedPrice = "";
        private string OrderType = "";
        /// <summary>
        /// Maps each upper-cased order-type key from the broker reply, such as "MARKET", "LIMIT" or
        /// "MWP", to that type's comma list of allowed time-in-force codes. GetOrderTypeMatrix
        /// rebuilds it, and the order-type handler reads it.
        /// </summary>
        private Dictionary<string, string> OrderTypeMatrix = new Dictionary<string, string>();

        /// <summary>
        /// Loads the side captions and the starting background, then attaches the cascade and
        /// order-field handlers exactly once.
        /// </summary>
        public FutureOrderBoxF2()
        {
            InitializeComponent();

            // The Chinese strings are fallbacks, used only when the resource key is missing.
            strBuybtnText = Func.GetResource("TWBatchOrderBox.Box.k05", "買").ToString();
            strSellbtnText = Func.GetResource("TWBatchOrderBox.Box.k06", "賣").ToString();

            // The buy-side background matches the Side = 1 / Side1 = 2 state that SetMainControl
            // sets later. btnBuysell1_Click uses the same brush for that state.
            CtrlGrid.Background = Func.GetResource("TWBatchOrderBox.ControlBuyForeground", null) as Brush;
            // The root combo stays hidden because ResetCombo fills it only with the default
            // classification. It exists to start the cascade.
            combobox_Root.Visibility = Visibility.Hidden;

            // These subscriptions are the baseline that every later detach/reattach pair returns
            // to. If a pair is left unbalanced, a handler is either lost or runs twice per change.
            this.combobox_Root.SelectionChanged += combobox_Root_SelectionChanged;
            this.combobox_Exchange.SelectionChanged += combobox_Exchange_SelectionChanged;
            this.combobox_Group1.SelectionChanged += combobox_Group1_SelectionChanged;
            this.combobox_Group2.SelectionChanged += combobox_Group2_SelectionChanged;
            this.combobox_Month1.SelectionChanged += combobox_Month1_SelectionChanged;
            this.combobox_Month2.SelectionChanged += combobox_Month2_SelectionChanged;

            this.ComboOrderType.SelectionChanged += ComboOrderType_SelectionChanged;
            this.ComboPositionEffect.SelectionChanged += ComboPositionEffect_SelectionChanged;
            this.ComboTimeInForce.SelectionChanged += ComboTimeInForce_SelectionChanged;
            this.Text_Qty.ValueChanged += Text_Qty_ValueChanged;
        }

        #region 設定繫結的資料物件

        /// <summary>
        /// 設定繫結的資料物件
        /// </summary>
        public void SetMainControl(MainControl ctrl, OrderBoxData data)
        {
            // Keeps the control reference for the dictionaries and APIs used by the cascade,
            // SetData and GetOrderTypeMatrix.
            MainCtrl = ctrl;

            orderData = data;
            this.DataContext = orderData;

            // This box offers no stop or stop-limit entry. SetData collapses both flags again on
            // each symbol change.
            orderData.StopFlagVisibility = Visibility.Collapsed;
            orderData.StopLimitFlagVisibility = Visibility.Collapsed;

            // Side is the spread direction, and the legs take opposite sides: Side1 is the reverse
            // of Side, and Side2 equals it. btnBuysell1_Click and SetData keep the same pairing.
            orderData.Side = 1;
            orderData.Side1 = 2;
            orderData.Side2 = 1;
            orderData.Qty = 1;
        }

        #endregion 設定繫結的資料物件

        /// <summary>  控件 Leaded 的時候觸發的事件
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #region 改變顯示字體與大小

        /// <summary>
        /// 改變按鍵的字體與大小
        /// </summary>
        public void SetFontsize(double dbFontsize)
        {
            // The size is set on the control and also on each combo, the quantity box, both side
            // buttons and the price box individually. GetOrderTypeMatrix copies this.FontSize onto
            // the order-type items it creates later.
            this.FontSize = dbFontsize;

            this.combobox_Root.FontSize = dbFontsize;
            this.combobox_Exchange.FontSize = dbFontsize;
            this.combobox_Group1.FontSize = dbFontsize;
            this.combobox_Group2.FontSize = dbFontsize;
            this.combobox_Month1.FontSize = dbFontsize;
            this.combobox_Month2.FontSize = dbFontsize;

            this.ComboPositionEffect.FontSize = dbFontsize;
            this.ComboTimeInForce.FontSize = dbFontsize;
            this.ComboOrderType.FontSize = dbFontsize;
            this.Text_Qty.FontSize = dbFontsize;
            this.btnBuysell1.FontSize = dbFontsize;
            this.btnBuysell2.FontSize = dbFontsize;
            this.tbPrice.FontSize = dbFontsize;
        }

        #endregion 改變顯示字體與大小

        #region 選單重設

        /// <summary>
        /// Rebuilds the cascade from MainCtrl.BaseGroup on the UI thread at background priority, so
        /// the call returns before the work is done. Selecting root index 0 at the end starts the
        /// chain Root → Exchange → Group1 (→ Group2) → month lists → CheckMonthcombo → SetData.
        /// </summary>
        public void ResetCombo()
        {
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (ThreadStart)delegate
            {
                try
                {
                    // Handlers are detached before the six combos are cleared. Clearing drops each
                    // selection, and without this the cascade would run against half-emptied
                    // lists.
                    combobox_Root.SelectionChanged -= combobox_Root_SelectionChanged;
                    combobox_Exchange.SelectionChanged -= combobox_Exchange_SelectionChanged;
                    combobox_Group1.SelectionChanged -= combobox_Group1_SelectionChanged;
                    combobox_Group2.SelectionChanged -= combobox_Group2_SelectionChanged;
                    combobox_Month1.SelectionChanged -= combobox_Month1_SelectionChanged;
                    combobox_Month2.SelectionChanged -= combobox_Month2_SelectionChanged;

                    combobox_Root.Items.Clear();
                    combobox_Exchange.Items.Clear();
                    combobox_Group1.Items.Clear();
                    combobox_Group2.Items.Clear();
                    combobox_Month1.Items.Clear();
                    combobox_Month2.Items.Clear();
                    // Reattached right away so that later user selections cascade again, even if
                    // the rebuild below finds nothing to add.
                    combobox_Root.SelectionChanged += combobox_Root_SelectionChanged;
                    combobox_Exchange.SelectionChanged += combobox_Exchange_SelectionChanged;
                    combobox_Group1.SelectionChanged += combobox_Group1_SelectionChanged;
                    combobox_Group2.SelectionChanged += combobox_Group2_SelectionChanged;
                    combobox_Month1.SelectionChanged += combobox_Month1_SelectionChanged;
                    combobox_Month2.SelectionChanged += combobox_Month2_SelectionChanged;

                    if (MainCtrl != null)
                    {
                        // If strFutureKey or its classification is missing, this line throws. The
                        // catch logs it, and every combo stays empty.
                        strDefaultKey = MainCtrl.dict_Classification[MainCtrl.strFutureKey];

                        //判斷有沒有base group
                        SymbolGroup sg = MainCtrl.BaseGroup;
                        // With no base group, or one without children, the combos are left empty
                        // and nothing is selected.
                        if (sg != null && sg.dict_NextLevel.Count > 0)
                        {
                            SymbolGroup next = null;
                            // The root handler is off while items are added, so adding does not
                            // cascade early.
                            combobox_Root.SelectionChanged -= combobox_Root_SelectionChanged;
                            //1st
                            foreach (string key in sg.list_NextLevel)
                            {
                                // Only children whose name equals strDefaultKey are added, so the
                                // root holds one entry for each matching name in list_NextLevel.
                                if (key == strDefaultKey)
                                {
                                    next = sg.dict_NextLevel[key];
                                    ComboBoxItem cb = new ComboBoxItem();
                                    cb.Tag = next;
                                    cb.Content = key;
                                    combobox_Root.Items.Add(cb);
                                }
                            }
                            // The handler is reattached before the selection that follows, so
                            // setting index 0 does run combobox_Root_SelectionChanged and opens
                            // the next level.
                            combobox_Root.SelectionChanged += combobox_Root_SelectionChanged;

                            //移除現有後，自動選擇第一個出來展開
                            combobox_Root.SelectedIndex = 0;
                        }
                    }
                }
                catch (Exception err)
                {
                    // Errors are logged and not rethrown, because this runs later on the
                    // dispatcher and no caller is left to receive them.
                    Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
                }
            });
        }

        #endregion 選單重設

        #region 期貨beg

        /// <summary>
        /// 第一個combobox 選擇後的事件
        /// </summary>
        private void combobox_Root_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Each item carries its SymbolGroup in Tag. That group's children, in
                // list_NextLevel order, become the next combo's items, with the name as content.
                ComboBoxItem cbBase = combobox_Root.SelectedItem as ComboBoxItem;
                if (cbBase != null)
                {
                    //如果有第二層的地方
                    SymbolGroup sg = cbBase.Tag as SymbolGroup;
                    // A group with no children leaves the Exchange combo as it was.
                    if (sg != null && sg.dict_NextLevel.Count > 0)
                    {
                        //2nd
                        combobox_Exchange.SelectionChanged -= combobox_Exchange_SelectionChanged;
                        // The Exchange handler stays off while items are refilled. Only the
                        // SelectedIndex = 0 set after reattaching cascades further down.
                        combobox_Exchange.Items.Clear();
                        foreach (string key in sg.list_NextLevel)
                        {
                            SymbolGroup next = sg.dict_NextLevel[key];
                            ComboBoxItem cb = new ComboBoxItem();
                            cb.Tag = next;
                            cb.Content = key;
                            combobox_Exchange.Items.Add(cb);
                        }
                        combobox_Exchange.SelectionChanged += combobox_Exchange_SelectionChanged;

                        //移除現有後，自動選擇第一個出來展開
                        combobox_Exchange.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Works like the root handler one level lower: it fills combobox_Group1 from the selected
        /// exchange's children and selects the first, which then cascades.
        /// </summary>
        private void combobox_Exchange_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem cbBase = combobox_Exchange.SelectedItem as ComboBoxItem;
                if (cbBase != null)
                {
                    //如果有第二層的地方
                    SymbolGroup sg = cbBase.Tag as SymbolGroup;
                    if (sg != null && sg.dict_NextLevel.Count > 0)
                    {
                        //2nd
                        combobox_Group1.SelectionChanged -= combobox_Group1_SelectionChanged;
                        combobox_Group1.Items.Clear();
                        foreach (string key in sg.list_NextLevel)
                        {
                            SymbolGroup next = sg.dict_NextLevel[key];
                            ComboBoxItem cb = new ComboBoxItem();
                            cb.Tag = next;
                            cb.Content = key;
                            combobox_Group1.Items.Add(cb);
                        }
                        combobox_Group1.SelectionChanged += combobox_Group1_SelectionChanged;

                        //移除現有後，自動選擇第一個出來展開
                        combobox_Group1.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Either opens a fourth level in combobox_Group2 when the selected group has children, or
        /// treats the group as a leaf and fills both month combos straight from
        /// MainCtrl.dict_GroupToSymbol.
        /// </summary>
        private void combobox_Group1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem cbBase = combobox_Group1.SelectedItem as ComboBoxItem;
                if (cbBase != null)
                {
                    //如果有第二層的地方
                    SymbolGroup sg = cbBase.Tag as SymbolGroup;
                    if (sg != null)
                    {
                        if (sg.dict_NextLevel.Count > 0)
                        {
                            // Group2 is shown only for groups with another level. ChangeSymbol and
                            // SyncOrderData choose between three and four levels the same way,
                            // from the length of the group path.
                            combobox_Group2.Visibility = Visibility.Visible;
                            combobox_Group2.SelectionChanged -= combobox_Group2_SelectionChanged;
                            combobox_Group2.Items.Clear();
                            foreach (string key in sg.list_NextLevel)
                            {
                                SymbolGroup next = sg.dict_NextLevel[key];
                                ComboBoxItem cb = new ComboBoxItem();
                                cb.Tag = next;
                                cb.Content = key;
                                combobox_Group2.Items.Add(cb);
                            }
                            combobox_Group2.SelectionChanged += combobox_Group2_SelectionChanged;

                            //移除現有後，自動選擇第一個出來展開
                            combobox_Group2.SelectedIndex = 0;
                        }
                        else
                        {
                            // In the leaf case the hidden Group2 keeps its old items. The month
                            // lists are filled here instead.
                            combobox_Group2.Visibility = Visibility.Hidden;

                            // The month handlers are detached here and reattached only inside
                            // CheckMonthcombo(0), so the two steps must stay paired.
                            combobox_Month1.SelectionChanged -= combobox_Month1_SelectionChanged;
                            combobox_Month1.Items.Clear();

                            combobox_Month2.SelectionChanged -= combobox_Month2_SelectionChanged;
                            combobox_Month2.Items.Clear();
                            // A group name with no symbol list throws KeyNotFoundException, which
                            // the catch below logs.
                            foreach (string key in MainCtrl.dict_GroupToSymbol[sg.strGroupName])
                            {
                                // The fifth dot-separated field of the symbol key becomes the
                                // month label, and keys with five fields or fewer are skipped. The
                                // full key stays in Tag, because SetData needs it.
                                string[] strTempKey = key.Split('.');
                                if (strTempKey.Length > 4)
                                {
                                    // Two separate items are built because a ComboBoxItem can
                                    // belong to only one ItemsControl at a time.
                                    ComboBoxItem cb1 = new ComboBoxItem() { Tag = key, Content = strTempKey[4] };
                                    ComboBoxItem cb2 = new ComboBoxItem() { Tag = key, Content = strTempKey[4] };

                                    // A key containing one of these fragments gets a "W" plus a
                                    // digit, so label "100" becomes "100W2" for a key containing
                                    // "MX2". CheckMonthcombo reads the suffix to order the
                                    // entries, and ChangeSymbol rebuilds the same labels to find
                                    // them again.
                                    if (key.Contains("FIMT1") || key.Contains("MX1"))
                                    {
                                        cb1.Content += "W1";
                                        cb2.Content += "W1";
                                    }
                                    else if (key.Contains("FIMT2") || key.Contains("MX2"))
                                    {
                                        cb1.Content += "W2";
                                        cb2.Content += "W2";
                                    }
                                    else if (key.Contains("FIMT4") || key.Contains("MX4"))
                                    {
                                        cb1.Content += "W4";
                                        cb2.Content += "W4";
                                    }
                                    else if (key.Contains("FIMT5") || key.Contains("MX5"))
                                    {
                                        cb1.Content += "W5";
                                        cb2.Content += "W5";
                                    }

                                    combobox_Month1.Items.Add(cb1);
                                    combobox_Month2.Items.Add(cb2);
                                }
                            }
                            //自動選擇第幾個
                            CheckMonthcombo(0);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// This is the leaf of the four-level path: it fills both month combos from the selected
        /// Group2 group. Unlike Group1's leaf branch it adds no W suffix, so ChangeSymbol's
        /// four-level branch matches on the bare month field.
        /// </summary>
        private void combobox_Group2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ComboBoxItem cbBase = combobox_Group2.SelectedItem as ComboBoxItem;
                if (cbBase != null)
                {
                    //最裡層的地方
                    SymbolGroup sg = cbBase.Tag as SymbolGroup;
                    // Both month lists are emptied with their handlers off. CheckMonthcombo(0)
                    // puts the handlers back once the new items are in.
                    combobox_Month1.SelectionChanged -= combobox_Month1_SelectionChanged;
                    combobox_Month1.Items.Clear();

                    combobox_Month2.SelectionChanged -= combobox_Month2_SelectionChanged;
                    combobox_Month2.Items.Clear();
                    if (sg != null)
                    {
                        foreach (string key in MainCtrl.dict_GroupToSymbol[sg.strGroupName])
                        {
                            string[] strTempKey = key.Split('.');
                            // Uses the same five-field rule and separate item per combo as in the
                            // Group1 leaf branch.
                            if (strTempKey.Length > 4)
                            {
                                ComboBoxItem cb1 = new ComboBoxItem();
                                cb1.Tag = key;
                                cb1.Content = strTempKey[4];
                                combobox_Month1.Items.Add(cb1);

                                ComboBoxItem cb2 = new ComboBoxItem();
                                cb2.Tag = key;
                                cb2.Content = strTempKey[4];
                                combobox_Month2.Items.Add(cb2);
                            }
                        }

                        //自動選擇第幾個
                        CheckMonthcombo(0);
                    }
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// A user change of the first leg's month reruns the ordering check in CheckMonthcombo(1).
        /// Failures there, such as a label Double.Parse cannot read, are logged here.
        /// </summary>
        private void combobox_Month1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                CheckMonthcombo(1);
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// A change of the second leg's month skips the ordering check and just resubmits the
        /// current pair to SetData.
        /// </summary>
        private void combobox_Month2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                CheckMonthcombo(2);
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// nType 0 sets up freshly filled month lists, 1 reacts to a first-leg change and 2 to a
        /// second-leg change. Cases 1 and 2 end in SetData(0, "key1,key2", ...), which rebuilds the
        /// order menus for the pair.
        /// </summary>
        private void CheckMonthcombo(int nType = 0)
        {
            switch (nType)
            {
                case 0:
                    // Hides the last Month1 entry and the first Month2 entry, so the first leg
                    // cannot be the final listed month and the second leg cannot be the first. An
                    // empty list makes this index throw, and the calling handler's catch logs it.
                    ComboBoxItem cbi = combobox_Month1.Items[combobox_Month1.Items.Count - 1] as ComboBoxItem;
                    if (cbi != null)
                    {
                        cbi.Visibility = Visibility.Hidden;
                    }

                    cbi = combobox_Month2.Items[0] as ComboBoxItem;
                    if (cbi != null)
                    {
                        cbi.Visibility = Visibility.Hidden;
                    }

                    //Month2 預設為簡一
                    combobox_Month2.SelectedIndex = 1;

                    // Month2's default is set while its handler is still off, so it does not fire.
                    // After both handlers are back, selecting Month1 index 0 fires
                    // combobox_Month1_SelectionChanged, which runs case 1 and reaches SetData.
                    combobox_Month2.SelectionChanged += combobox_Month2_SelectionChanged;
                    combobox_Month1.SelectionChanged += combobox_Month1_SelectionChanged;
                    //顯示
                    combobox_Month1.SelectedIndex = 0;
                    break;

                case 1:
                    ComboBoxItem cbi1 = combobox_Month1.SelectedItem as ComboBoxItem;
                    ComboBoxItem cbi2 = combobox_Month2.SelectedItem as ComboBoxItem;
                    if (cbi1 != null && cbi2 != null)
                    {
                        double dbMonth1, dbMonth2;
                        // Labels become sortable numbers: "W" turns into a decimal point, and a
                        // plain label gets +0.3. So "100W1" is 100.1, "100W2" is 100.2, "100" is
                        // 100.3 and "100W4" is 100.4, which puts a plain label between its W2 and
                        // W4 entries.
                        if (cbi1.Content.ToString().Contains("W"))
                        {
                            dbMonth1 = Double.Parse(cbi1.Content.ToString().Replace("W", "."));
                        }
                        else
                        {
                            dbMonth1 = Double.Parse(cbi1.Content.ToString()) + 0.3;
                        }

                        if (cbi2.Content.ToString().Contains("W"))
                        {
                            dbMonth2 = Double.Parse(cbi2.Content.ToString().Replace("W", "."));
                        }
                        else
                        {
                            dbMonth2 = Double.Parse(cbi2.Content.ToString()) + 0.3;
                        }

                        ComboBoxItem cbFirst = null;
                        // Every Month2 entry that is not later than the first leg is hidden, and
                        // cbFirst records the first later entry in list order. With a first leg of
                        // 100.2, entries 100.1 and 100.2 are hidden and 100.3 is shown.
                        foreach (ComboBoxItem item in combobox_Month2.Items)
                        {
                            double T;
                            if (item.Content.ToString().Contains("W"))
                            {
                                T = Double.Parse(item.Content.ToString().Replace("W", "."));
                            }
                            else
                            {
                                T = Double.Parse(item.Content.ToString()) + 0.3;
                            }

                            if (dbMonth1 >= T)
                            {
                                item.Visibility = Visibility.Hidden;
                            }
                            else
                            {
                                if (cbFirst == null)
                                {
                                    cbFirst = item;
                                }
                                item.Visibility = Visibility.Visible;
                            }
                        }

                        // If the chosen second leg is not later than the first, the selection
                        // moves to cbFirst with Month2's handler off, so case 2 does not also run.
                        // When no later entry exists, cbFirst is null, the selection clears and
                        // SetData below is skipped.
                        if (dbMonth1 >= dbMonth2)
                        {
                            combobox_Month2.SelectionChanged -= combobox_Month2_SelectionChanged;
                            combobox_Month2.SelectedItem = cbFirst;
                            combobox_Month2.SelectionChanged += combobox_Month2_SelectionChanged;
                        }

                        cbi2 = combobox_Month2.SelectedItem as ComboBoxItem;
                        if (cbi2 != null)
                        {
                            // Both legs are passed as full keys joined by a comma, the form
                            // SetData splits.
                            string strSymbol = cbi1.Tag.ToString() + "," + cbi2.Tag.ToString();
                            // Type 0 keeps the current side and quantity but resets the price and
                            // SelectedPrice to empty.
                            SetData(0, strSymbol, "", "", 1, 1, "", 1);// , TimeInforce = 1
                        }
                    }
                    break;

                case 2:
                    ComboBoxItem cbi3 = combobox_Month1.SelectedItem as ComboBoxItem;
                    ComboBoxItem cbi4 = combobox_Month2.SelectedItem as ComboBoxItem;
                    if (cbi3 != null && cbi4 != null)
                    {
                        // Same hand-off as case 1, without any ordering check on the legs.
                        string strSymbol = cbi3.Tag.ToString() + "," + cbi4.Tag.ToString();
                        SetData(0, strSymbol, "", "", 1, 1, "", 1);// , TimeInforce = 1
                    }
                    break;
            }
        }
        #endregion

        #region 委託方式 下拉式選單事件

        /// <summary>
        /// 委託類型
        /// </summary>
        private void ComboOrderType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Selections made before SetMainControl has bound orderData are ignored.
                if (orderData == null)
                {
                    return;
                }

                ComboBoxItem cbi = ComboOrderType.SelectedItem as ComboBoxItem;
                if (cbi != null)
                {
                    // The index is kept so the "-1" case below can step back from it.
                    int nOldIndex = ComboOrderType.SelectedIndex;

                    // The Tag holds the numeric order-type code ("1", "2" or "25" from
                    // GetOrderTypeMatrix), which becomes orderData.nOrderType for PrepareOrder. A
                    // non-numeric or missing Tag throws, and the outer catch logs it.
                    string strOrderType = cbi.Tag.ToString();

                    orderData.OrderType = cbi.Content.ToString();
                    orderData.nOrderType = int.Parse(strOrderType);

                    switch (cbi.Tag.ToString())
                    {
                        // A "-1" tag bounces the choice back. The selection moves to the item just
                        // above, which re-enters this handler for that item, and the drop-down
                        // opens again.
                        case "-1":
                            tbPrice.IsEnabled = true;
                            try
                            {
                                ComboOrderType.SelectedIndex = nOldIndex - 1;

                                ComboOrderType.IsDropDownOpen = true;
                            }
                            catch (Exception err)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
                            }
                            break;

                        //市價單
                        case "1":
                            // Market order: the price box is locked, and time in force moves to
                            // the second list entry.
                            tbPrice.IsEnabled = false;
                            ComboTimeInForce.SelectedIndex = 1;
                            // A flag stays visible only if both the broker matrix for this type
                            // and the instrument's TimeInForceList allow it. With no matrix entry,
                            // the flags keep the values SetData derived from TimeInForceList
                            // alone.
                            if (OrderTypeMatrix.ContainsKey("MARKET"))
                            {
                                string Order = OrderTypeMatrix["MARKET"];
                                if (Order.Contains("ROD") && TimeInForceList.Contains("ROD"))
                                    orderData.RODVisibility = Visibility.Visible;
                                else
                                    orderData.RODVisibility = Visibility.Collapsed;

                                if (Order.Contains("IOC") && TimeInForceList.Contains("IOC"))
                                    orderData.IOCVisibility = Visibility.Visible;
                                else
                                    orderData.IOCVisibility = Visibility.Collapsed;

                                if (Order.Contains("FOK") && TimeInForceList.Contains("FOK"))
                                    orderData.FOKVisibility = Visibility.Visible;
                                else
                                    orderData.FOKVisibility = Visibility.Collapsed;
                            }

                            try
                            {
                                tbPrice.Text = "";
                                // The price box shows a localized caption instead of a number.
                                // PrepareOrder ignores tbPrice for market orders and sends "0".
                                tbPrice.Text = Func.GetResource("TWBatchOrderBox.Box.k12", null).ToString(); // "市價";
                            }
                            catch (Exception err)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
                            }
                            break;

                        //限價單
                        case "2":
                            // Limit order: the price is editable, and time in force returns to the
                            // first list entry.
                            tbPrice.IsEnabled = true;
                            ComboTimeInForce.SelectedIndex = 0;
                            // SyncOrderData passes ShowPrice as the price, and PrepareOrder sets
                            // ShowPrice to this market caption for market orders. So SelectedPrice
                            // can hold the caption, and it is dropped here rather than restored as
                            // a limit price.
                            if (SelectedPrice == Func.GetResource("TWBatchOrderBox.Box.k12", null).ToString()) // "市價"
                                SelectedPrice = "";

                            if (OrderTypeMatrix.ContainsKey("LIMIT"))
                            {
                                string Order = OrderTypeMatrix["LIMIT"];
                                if (Order.Contains("ROD") && TimeInForceList.Contains("ROD"))
                                    orderData.RODVisibility = Visibility.Visible;
                                else
                                    orderData.RODVisibility = Visibility.Collapsed;

                                if (Order.Contains("IOC") && TimeInForceList.Contains("IOC"))
                                    orderData.IOCVisibility = Visibility.Visible;
                                else
                                    orderData.IOCVisibility = Visibility.Collapsed;


                                if (Order.Contains("FOK") && TimeInForceList.Contains("FOK"))
                                    orderData.FOKVisibility = Visibility.Visible;
                                else
                                    orderData.FOKVisibility = Visibility.Collapsed;
                            }

                            try
                            {
                                tbPrice.Text = "";

                                // Restores the price last passed to SetData. Otherwise the box
                                // stays empty for the user to fill in.
                                if (!string.IsNullOrEmpty(SelectedPrice))
                                {
                                    tbPrice.Text = SelectedPrice;
                                }
                                else
                                {
                                    tbPrice.Text = "";
                                }
                            }
                            catch (Exception err)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
                            }
                            break;

                        //最佳五檔
                        case "25":
                            // Code "25" behaves like a market order: the price box is locked, the
                            // second time-in-force entry is selected, the flags come from the
                            // "MWP" matrix entry, and a caption replaces the price.
                            tbPrice.IsEnabled = false;
                            ComboTimeInForce.SelectedIndex = 1;
                            if (OrderTypeMatrix.ContainsKey("MWP"))
                            {
                                string Order = OrderTypeMatrix["MWP"];
                                if (Order.Contains("ROD") && TimeInForceList.Contains("ROD"))
                                    orderData.RODVisibility = Visibility.Visible;
                                else
                                    orderData.RODVisibility = Visibility.Collapsed;

                                if (Order.Contains("IOC") && TimeInForceList.Contains("IOC"))
                                    orderData.IOCVisibility = Visibility.Visible;
                                else
                                    orderData.IOCVisibility = Visibility.Collapsed;

                                if (Order.Contains("FOK") && TimeInForceList.Contains("FOK"))
                                    orderData.FOKVisibility = Visibility.Visible;
                                else
                                    orderData.FOKVisibility = Visibility.Collapsed;
                            }

                            try
                            {
                                tbPrice.Text = "";
                                tbPrice.Text = Func.GetResource("TWBatchOrderBox.Box.k20", null).ToString(); //"五檔價外市價";
                            }
                            catch (Exception err)
                            {
                                Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
                            }
                            break;
                    }
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// 倉位類型
        /// </summary>
        private void ComboPositionEffect_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Clearing the items in SetData raises this event with no selection, and the null
                // check skips that case.
                ComboBoxItem cbi = ComboPositionEffect.SelectedItem as ComboBoxItem;
                if (cbi != null)
                {
                    // Stores both the display text and the numeric code. SetData's items carry
                    // codes "4", "0" and "1".
                    orderData.PositionEffect = cbi.Content.ToString();
                    orderData.nPositionEffect = int.Parse(cbi.Tag.ToString());
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// 委託效期
        /// </summary>
        private void ComboTimeInForce_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The order-type handler moves this selection by index, and SetData's final loop
                // moves it by tag. Each move lands here.
                ComboBoxItem cbi = ComboTimeInForce.SelectedItem as ComboBoxItem;
                if (cbi != null)
                {
                    orderData.TimeInForce = cbi.Content.ToString();
                    // The display text and numeric tag are stored separately. int.Parse fails on a
                    // non-numeric tag, and the error is logged.
                    orderData.nTimeInForce = int.Parse(cbi.Tag.ToString());
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        #endregion

        /// <summary> 委託行情資料發生時的事件
        /// </summary>
        /// <param name="SecurityType">標的類型</param>
        /// <param name="DataType">行情資料類型</param>
        /// <param name="QuoteData">行情資料物件，實際物件依據標的類型不同而有所差異</param>
        public void QuoteAPI_OnQuoteData(int SecurityType, int DataType, object QuoteData)
        {
            try
            {
                // Only one data type for one security type is handled, and only for the combined
                // symbol this box currently shows. Everything else returns at once.
                if (DataType == 1 && SecurityType == 2)
                {
                    // The direct cast throws for any other object type, and the catch logs it.
                    GarviRex.QuoteDataFuture quoteData = (GarviRex.QuoteDataFuture)QuoteData;
                    if (quoteData.Symbol != orderData.Symbol)
                    {
                        return;
                    }
                    int TradeDate = quoteData.TradeDate;
                    // The value is stored in MainCtrl.SymboltoQuoteStatus as "TradeDate;status"
                    // text, keyed by the combined symbol that SetData subscribes.
                    int MarketStatus = (int)quoteData.GetValueFromIndex(125);
                    MainCtrl.SymboltoQuoteStatus[quoteData.Symbol] = TradeDate.ToString() + ";" + MarketStatus.ToString();

                    orderData.Exchange = quoteData.Exchange;
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        #region 同步帳號資料 SyncAccount / 同步帳號資料但是不去要求委託方式 SyncAccountNotResetMatrix
        /// <summary>
        /// Copies the account fields, then rereads the order-type matrix, because
        /// GetOrderTypeMatrix queries by broker and account. Resetting the matrix rebuilds
        /// ComboOrderType and selects its second item again.
        /// </summary>
        public void SyncAccount(OrderBoxData data)
        {
            try
            {
                orderData.Account = data.Account;
                orderData.AccountID = data.AccountID;
                orderData.AccountName = data.AccountName;
                orderData.BrokerID = data.BrokerID;

                GetOrderTypeMatrix();
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        /// <summary>
        /// Makes the same account copy without refreshing the order-type menu, so the current order
        /// type and time-in-force flags stay as they are.
        /// </summary>
        public void SyncAccountNotResetMatrix(OrderBoxData data)
        {
            try
            {
                orderData.Account = data.Account;
                orderData.AccountID = data.AccountID;
                orderData.AccountName = data.AccountName;
                orderData.BrokerID = data.BrokerID;
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }
        #endregion

        /// <summary>
        /// 取得委託類型,效期矩陣
        /// </summary>
        private void GetOrderTypeMatrix()
        {
            try
            {
                // With no trade API, the order-type menu keeps whatever it held before.
                if (MainCtrl.TradeAPI == null) return;
                // The query uses the first leg (Symbol1), not the combined symbol. The reply is
                // upper-cased so its keys match the upper-case cases below.
                string Matrix = MainCtrl.TradeAPI.GetOrderTypeMatrix(orderData.BrokerID, orderData.AccountID, orderData.Symbol1, 0).ToUpper();

                //DebugLog
                Func.SystemLogger(LogStatus.INFO, this, new string[] { "[GetOrderTypeMatrix] brokerid=" + orderData.BrokerID +
                    " account=" + orderData.Account +
                    " symbol=" + orderData.Symbol +
                    " result=" + Matrix });
                //(例如 MARKET:IOC,FOK,ROD;LIMIT:IOC,FOK,ROD; MWP:FOK,IOC,ROD)
                string[] arry = Matrix.Split(';');
                // The map is emptied before parsing, so types not in the new reply disappear. An
                // entry without ':' makes str2[1] throw, the outer catch logs it, and the entries
                // parsed so far remain.
                OrderTypeMatrix.Clear();
                foreach (string str in arry)
                {
                    if (str != "")
                    {
                        string[] str2 = str.Split(':');
                        // For example, "MARKET:IOC,FOK,ROD;LIMIT:IOC,ROD;" gives MARKET →
                        // "IOC,FOK,ROD" and LIMIT → "IOC,ROD". The empty piece after the final ';'
                        // is skipped, and a repeated key keeps its last list.
                        OrderTypeMatrix[str2[0]] = str2[1];
                    }

                    // Dispatcher.Invoke blocks until the UI thread has rebuilt ComboOrderType, so
                    // the combo is updated on that thread whichever thread runs this method.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            // The combo is cleared with its handler off, so emptying it does not
                            // run ComboOrderType_SelectionChanged. The handler is back before
                            // SelectedIndex = 1, so that selection does run it and sets the price
                            // box and flags.
                            ComboOrderType.SelectionChanged -= ComboOrderType_SelectionChanged;
                            ComboOrderType.Items.Clear();
                            ComboOrderType.SelectionChanged += ComboOrderType_SelectionChanged;
                            foreach (string key in OrderTypeMatrix.Keys)
                            {
                                ComboBoxItem cbi = new ComboBoxItem();
                                // Known keys map to the codes the selection handler and
                                // PrepareOrder switch on: MARKET "1", LIMIT "2", MWP "25". Each
                                // item's font follows the control's current FontSize.
                                switch (key)
                                {
                                    case "MARKET":
                                        cbi.Tag = "1";
                                        cbi.Content = Func.GetResource("TWBatchOrderBox.Box.k12", key).ToString();//"市價";
                                        break;

                                    case "LIMIT":
                                        cbi.Tag = "2";
                                        cbi.Content = Func.GetResource("TWBatchOrderBox.Box.k13", key).ToString();//"限價";
                                        break;

                                    case "MWP":
                                        cbi.Tag = "25";
                                        cbi.Content = Func.GetResource("TWBatchOrderBox.Box.k20", key).ToString(); //"五檔價外市價";
                                        break;
                                }
                                cbi.FontSize = this.FontSize;
                                ComboOrderType.Items.Add(cbi);
                            }
                            // Selects the second item added. When MARKET and LIMIT are enumerated
                            // in that order, this is the limit order.
                            ComboOrderType.SelectedIndex = 1;
                        }
                        catch (Exception err)
                        {
                            Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
                        }
                    }
                    );
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        #region 設定資料關聯

        /// <summary> 設定下單Symbol及下單方向
        /// </summary>
        public void SetData(int type = 0, string symbol = "", string securityType = "", string symbolName = "", int qty = 1, int side = 1, string price = "", int Timeinforce = 1, int PositionEffect = 4)
        {
            // symbol must hold two full leg keys joined by a comma. With no comma, symbols[1]
            // throws, and because SetData has no catch, the exception reaches the caller.
            string[] symbols = symbol.Split(',');
            // Builds the combined symbol: the first leg with ".F." turned into ".F2.", then "^",
            // then the second leg's last two fields. "TC.F.EX.ABC.100,TC.F.EX.ABC.101" gives
            // "TC.F2.EX.ABC.100^ABC.101", which ChangeSymbol splits back apart.
            string symbol1 = symbols[0].Replace(".F.", ".F2.");
            string[] split2 = symbols[1].Split('.');
            string symbol2 = split2[split2.Length - 2] + "." + split2[split2.Length - 1];
            string realsymbol = symbol1 + "^" + symbol2;
            // These instrument rules for the combined symbol supply the position effects, trading
            // hours and allowed time-in-force codes used below.
            Util.InstrumentInfo Info = Util.GetInstrumentInfo(realsymbol);

            //下單類型
            string[] strPositionEffects = Info.PositionEffect.Split(';');
            ComboPositionEffect.Items.Clear();
            if (strPositionEffects.Contains("A"))
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = I4Framework.Func.GetResource("BraroVan.OrderBox.c03", "自動");
                cbi.Tag = "4";
                ComboPositionEffect.Items.Add(cbi);
            }
            if (strPositionEffects.Contains("O"))
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = I4Framework.Func.GetResource("BraroVan.OrderBox.c04", "新倉");
                cbi.Tag = "0";
                ComboPositionEffect.Items.Add(cbi);
            }
            if (strPositionEffects.Contains("C"))
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = I4Framework.Func.GetResource("BraroVan.OrderBox.c05", "平倉");
                cbi.Tag = "1";
                ComboPositionEffect.Items.Add(cbi);
            }
            if (ComboPositionEffect.Items.Count != 0)
            {
                ComboPositionEffect.SelectedIndex = 0;
            }

            //交易時段換算成台灣時間
            string[] TradTimes = Info.TradableTime.Split(';');
            string TradTime = "";
            // Each "HH:MM~HH:MM" range has its colons removed and 800 added, wrapping above 2400.
            // "01:00~05:30" becomes "0900~1330", and "17:00~23:00" becomes "0100~0700". A result
            // of exactly 2400 stays 2400, and an unparsable value counts as 0, giving "0800".
            foreach (string time in TradTimes)
            {
                // A range without '~' makes start2end[1] throw out of SetData.
                string[] start2end = time.Split('~');
                start2end[0] = start2end[0].Replace(":", "");
                start2end[1] = start2end[1].Replace(":", "");
                int nst = 0, end = 0;
                int.TryParse(start2end[0], out nst);
                int.TryParse(start2end[1], out end);
                nst += 800; if (nst > 2400) nst -= 2400;
                end += 800; if (end > 2400) end -= 2400;

                string tst = string.Format("{0:0000}", nst);
                string tend = string.Format("{0:0000}", end);
                TradTime += tst + "~" + tend + ";";
            }
            TradTime = TradTime.TrimEnd(';');
            // The ranges are rejoined with ';' and stored per combined symbol.
            MainCtrl.SymboltoTradeTime[realsymbol] = TradTime;

            // A non-zero type (2 from ChangeSymbol, the grid row's order type from SyncOrderData)
            // also applies quantity, side and price. Type 0, from the month combos, only swaps the
            // symbol.
            if (type != 0)
            {
                // Quantity 0 becomes 1, and a negative quantity becomes its absolute value, so -3
                // becomes 3.
                if (qty == 0) qty = 1;
                else qty = Math.Abs(qty);
                if (orderData == null)
                {
                    // Without bound data, a new OrderBoxData is created from the raw comma-joined
                    // symbol, not the combined one. The leg fields, side flags and unsubscribe
                    // step are skipped.
                    orderData = new OrderBoxData("", "", "", symbol, symbolName, side, qty);
                    this.DataContext = orderData;
                }
                else
                {
                    // The previous combined symbol is unsubscribed before it is replaced. The new
                    // one is subscribed further down.
                    if (MainCtrl != null && orderData.Symbol != null && orderData.Symbol != "")
                        MainCtrl.DoUnSubSymbol(orderData.Symbol);

                    orderData.Symbol = realsymbol;
                    orderData.Symbol1 = symbols[0];
                    orderData.Symbol2 = symbols[1];
                    orderData.Contract = symbolName;
                    orderData.Side = side;
                    // The legs take opposite sides: side 1 gives Side1 2 and Side2 1, and any
                    // other side gives Side1 1 and Side2 2.
                    if (side == 1)
                    {
                        orderData.Side1 = 2;
                        orderData.Side2 = 1;
                    }
                    else
                    {
                        orderData.Side1 = 1;
                        orderData.Side2 = 2;
                    }

                    orderData.Qty = qty;
                    // The two toggles leave Side, Side1 and Side2 as just set but redraw both
                    // buttons and the background to match them. With side 1, the first call flips
                    // to Side 2, and the second flips back with the first button showing the sell
                    // caption.
                    btnBuysell1_Click(null, null);
                    btnBuysell1_Click(null, null);
                }
                // Setting Value raises Text_Qty_ValueChanged, which caps the value at 9999 and
                // writes orderData.Qty again.
                Text_Qty.Value = qty;
                tbPrice.Text = price;
            }
            else
            {
                // This type-0 path dereferences orderData without a null check, so SetMainControl
                // must already have bound it.
                if (MainCtrl != null && orderData.Symbol != null && orderData.Symbol != "")
                    MainCtrl.DoUnSubSymbol(orderData.Symbol);

                orderData.Symbol = realsymbol;
                orderData.Symbol1 = symbols[0];
                orderData.Symbol2 = symbols[1];
                // The contract name is taken from the second comma field of the lookup result only
                // when exactly one match comes back. Otherwise the old Contract stays.
                var symbolinfo = Util.SymbolLookup(0, realsymbol);
                if (symbolinfo.Count == 1)
                {
                    string[] temp = symbolinfo[0].Split(',');
                    orderData.Contract = temp[1];
                }
            }
            orderData.Price = price;
            // SelectedPrice is what the limit branch of ComboOrderType_SelectionChanged restores
            // later.
            SelectedPrice = price;
            if (MainCtrl != null && orderData.Symbol != null && orderData.Symbol != "")
                MainCtrl.DoSubSymbol(orderData.Symbol);

            // The flags start from the instrument's list alone. Selecting an order type later
            // narrows them further with the broker matrix.
            TimeInForceList = Info.TradableTimeInForce;

            if (TimeInForceList.Contains("ROD"))
                orderData.RODVisibility = Visibility.Visible;
            else
                orderData.RODVisibility = Visibility.Collapsed;

            if (TimeInForceList.Contains("IOC"))
                orderData.IOCVisibility = Visibility.Visible;
            else
                orderData.IOCVisibility = Visibility.Collapsed;

            if (TimeInForceList.Contains("FOK"))
                orderData.FOKVisibility = Visibility.Visible;
            else
                orderData.FOKVisibility = Visibility.Collapsed;

            orderData.AdvanceItemVisibility = Visibility.Visible;
            orderData.StopFlagVisibility = Visibility.Collapsed;
            orderData.StopLimitFlagVisibility = Visibility.Collapsed;

            // This runs after Symbol1 has been updated, because the matrix query uses the first
            // leg.
            GetOrderTypeMatrix();
            // The selections run synchronously on the UI thread after GetOrderTypeMatrix has
            // rebuilt ComboOrderType, so the loops below see the new items.
            this.Dispatcher.Invoke(DispatcherPriority.Normal, (ThreadStart)delegate
            {
                try
                {
                    ComboPositionEffect.IsEnabled = true;
                    //選股區的部分
                    if (securityType.Equals("99"))
                    {
                        // For security type "99", the position effect tagged "1" and the order
                        // type tagged "2" are chosen regardless of the other arguments.
                        foreach (ComboBoxItem cbi in ComboPositionEffect.Items)
                        {
                            //委託類型有限價與市價，但是選股區的時候，只送限價
                            if (cbi.Tag.ToString() == "1")
                            {
                                ComboPositionEffect.SelectedIndex = ComboPositionEffect.Items.IndexOf(cbi);
                                break;
                            }
                        }

                        foreach (ComboBoxItem cbi in ComboOrderType.Items)
                        {
                            if ("2".Equals(cbi.Tag))
                                ComboOrderType.SelectedItem = cbi;
                        }
                    }
                    else
                    {
                        foreach (ComboBoxItem cbi in ComboPositionEffect.Items)
                        {
                            // Picks the position effect whose tag matches the argument. The
                            // default 4 matches the item added for "A".
                            if (cbi.Tag.ToString() == PositionEffect.ToString())
                            {
                                ComboPositionEffect.SelectedIndex = ComboPositionEffect.Items.IndexOf(cbi);
                                break;
                            }
                        }

                        foreach (ComboBoxItem cbi in ComboOrderType.Items)
                        {
                            // type doubles as the order-type code here, so type 2 from
                            // ChangeSymbol picks the limit item, and type 0 matches nothing and
                            // keeps GetOrderTypeMatrix's default selection. These loops have no
                            // break, so the last matching item wins.
                            if (type.ToString().Equals(cbi.Tag))
                                ComboOrderType.SelectedItem = cbi;
                        }

                        foreach (ComboBoxItem cbi in ComboTimeInForce.Items)
                        {
                            // Selecting an order type above already moved time in force by index.
                            // This loop overrides that choice whenever a tag matches Timeinforce.
                            if (cbi.Tag.ToString() == Timeinforce.ToString())
                                ComboTimeInForce.SelectedItem = cbi;
                        }
                    }
                }
                catch (Exception err)
                {
                    Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
                }
            });
        }

        #endregion 設定資料關聯

        #region 切換買賣類型

        /// <summary>
        /// 切換交易方向
        /// </summary>
        private void btnBuysell1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Flips the spread direction based on the first leg. Side1 1 leads to Side 1, and
                // Side1 2 leads to Side 2, so Side always ends equal to Side2 and opposite Side1.
                // Any other Side1 value leaves everything unchanged.
                if (orderData.Side1 == 1)
                {
                    orderData.Side = 1;
                    orderData.Side1 = 2;
                    orderData.Side2 = 1;
                    // Each button's caption and style follow its leg's new side, and the grid
                    // background follows Side.
                    btnBuysell1.Content = strSellbtnText;
                    btnBuysell1.Style = Func.GetResource("DockSellButton", null) as Style;
                    btnBuysell2.Content = strBuybtnText;
                    btnBuysell2.Style = Func.GetResource("DockBuyButton", null) as Style;
                    CtrlGrid.Background = Func.GetResource("TWBatchOrderBox.ControlBuyForeground", null) as Brush;
                }
                else if (orderData.Side1 == 2)
                {
                    orderData.Side = 2;
                    orderData.Side1 = 1;
                    orderData.Side2 = 2;
                    btnBuysell1.Content = strBuybtnText;
                    btnBuysell1.Style = Func.GetResource("DockBuyButton", null) as Style;
                    btnBuysell2.Content = strSellbtnText;
                    btnBuysell2.Style = Func.GetResource("DockSellButton", null) as Style;
                    CtrlGrid.Background = Func.GetResource("TWBatchOrderBox.ControlSellForeground", null) as Brush;
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }
        #endregion 切換買賣方向 FutureOrderBox

        /// <summary> 數量物件的關聯事件處理
        /// </summary>
        private void Text_Qty_ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            int maxOrderQty = 9999;
            // Values above 9999 are pulled back, which raises this event again with 9999. An empty
            // box gives Qty 0 through GetValueOrDefault.
            if (Text_Qty.Value > maxOrderQty)
            {
                Text_Qty.Value = maxOrderQty;
            }
            orderData.Qty = Text_Qty.Value.GetValueOrDefault();
        }

        #region 下單相關

        /// <summary> 準備送出下單的資料。 回傳 true : 資料都已經確認無誤。回傳 false : 資料有問題。
        /// </summary>
        public bool PrepareOrder()
        {
            // Reads Text rather than Value. Empty or non-integer text fails the preparation.
            int nQty;
            if (!int.TryParse(Text_Qty.Text, out nQty)) return false;
            orderData.Qty = nQty;

            bool b = true;

            // nOrderType comes from ComboOrderType_SelectionChanged. Codes other than 1, 2 and 25
            // change no price fields and still return true.
            switch (orderData.nOrderType)
            {
                //Market
                case 1:
                    // A market order sends price "0" and shows the localized caption, or "market"
                    // if the resource is missing.
                    orderData.ShowPrice = Func.GetResource("TWBatchOrderBox.Box.k12", "market").ToString(); //"市價";
                    orderData.Price = "0";
                    break;

                //Limit
                case 2:
                    string strPrice = "";
                    double temp;
                    // An unparsable limit price shows a topmost modal warning owned by the
                    // containing window and returns false. Nothing is converted in that case.
                    if (!Double.TryParse(tbPrice.Text, out temp))
                    {
                        DialogWindow win = new DialogWindow(false);
                        win.Owner = Window.GetWindow(this);
                        win.txtBlock1.Text = Func.GetResource("TWBatchOrderBox.Warning.k04", "價格錯誤").ToString();
                        win.btn_no.Visibility = Visibility.Hidden;
                        win.btn_ok.Margin = new Thickness(0);
                        win.Topmost = true;
                        win.ShowDialog();

                        b = false;
                    }
                    else
                    {
                        strPrice = tbPrice.Text;
                        orderData.ShowPrice = strPrice;
                        // The displayed price keeps the typed text, while Price holds the long
                        // value from Util.ConvertToTrade for the combined symbol, stored as a
                        // string.
                        long Price = Util.ConvertToTrade(orderData.Symbol, strPrice);
                        orderData.Price = Price.ToString();
                    }
                    break;

                //5檔市價
                case 25:
                    // Code 25 is handled like a market order: price "0" and a caption in place of
                    // the number.
                    orderData.ShowPrice = Func.GetResource("TWBatchOrderBox.Box.k20", "MWP").ToString();  //"五檔價外市價";
                    orderData.Price = "0";
                    break;
            }
            return b;
        }

        #endregion 下單相關

        /// <summary>
        /// 改變商品
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="securityType"></param>
        /// <param name="symbolname"></param>
        /// <param name="nQty"></param>
        /// <param name="nSide"></param>
        /// <param name="strPrice"></param>
        public void ChangeSymbol(string symbol, string securityType, string symbolname, int nQty, int nSide, string strPrice)
        {
            try
            {
                // Expects the combined "leg1^leg2" form that SetData builds and rebuilds both full
                // leg keys. "TC.F2.EX.ABC.100^ABC.101" gives symbol1 "TC.F.EX.ABC.100", and
                // reusing symbol1's fields except the last two as a prefix gives symbol2
                // "TC.F.EX.ABC.101".
                string[] symbols = symbol.Split('^');
                string symbol1 = symbols[0].Replace("TC.F2.","TC.F.");
                string[] split1 = symbol1.Split('.');
                string symbolprev = "";
                for (int i = 0; i < split1.Length - 2; i++)
                {
                    symbolprev += split1[i] + ".";
                }
                string symbol2 = symbolprev + symbols[1];
                // If the first leg has no group entry, this throws. The catch logs it, and neither
                // the combos nor SetData change.
                string strComboGroup = MainCtrl.dict_SymbolToGroup[symbol1];
                //根據商品查商品是屬於哪一個combo的
                string[] strComboGroupText = strComboGroup.Split('.');
                string[] split3 = symbol1.Split('.');
                string[] split4 = symbol2.Split('.');

                ComboBoxItem item = null;
                // The number of names in the group path picks the depth. Three names set Root,
                // Exchange and Group1 and match month labels with the W suffixes that Group1's
                // leaf branch adds. More than three also set Group2 and match bare month fields.
                // Fewer than three set no combo but still call SetData.
                if (strComboGroupText.Length == 3)
                {
                    //1層的反查
                    item = combobox_Root.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[0]);
                    if (item != null)
                    {
                        // Each assignment runs that combo's handler synchronously and refills the
                        // next combo. The levels must be set top-down so the next lookup finds its
                        // item.
                        combobox_Root.SelectedItem = item;
                    }

                    //2層的反查
                    item = combobox_Exchange.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[1]);
                    if (item != null)
                    {
                        combobox_Exchange.SelectedItem = item;
                    }

                    //3層的反查
                    item = combobox_Group1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[2]);
                    if (item != null)
                    {
                        combobox_Group1.SelectedItem = item;
                    }

                    //最後一層的反查
                    string strMonth = split3[split3.Length - 1];
                    // Rebuilds the label the same way combobox_Group1_SelectionChanged does, so a
                    // first leg ending ".100" whose key contains "MX2" looks up "100W2".
                    if (symbol1.Contains("FIMT1") || symbol1.Contains("MX1"))
                    {
                        strMonth += "W1";
                    }
                    else if (symbol1.Contains("FIMT2") || symbol1.Contains("MX2"))
                    {
                        strMonth += "W2";
                    }
                    else if (symbol1.Contains("FIMT4") || symbol1.Contains("MX4"))
                    {
                        strMonth += "W4";
                    }
                    else if (symbol1.Contains("FIMT5") || symbol1.Contains("MX5"))
                    {
                        strMonth += "W5";
                    }

                    item = combobox_Month1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strMonth);
                    if (item != null)
                    {
                        // Selecting Month1 runs CheckMonthcombo(1), which may move Month2 and
                        // calls SetData. The Month2 lookup below and the final SetData then take
                        // over.
                        combobox_Month1.SelectedItem = item;
                    }

                    //mn
                    strMonth = split4[split4.Length - 1];
                    if (symbol2.Contains("FIMT1") || symbol2.Contains("MX1"))
                    {
                        strMonth += "W1";
                    }
                    else if (symbol2.Contains("FIMT2") || symbol2.Contains("MX2"))
                    {
                        strMonth += "W2";
                    }
                    else if (symbol2.Contains("FIMT4") || symbol2.Contains("MX4"))
                    {
                        strMonth += "W4";
                    }
                    else if (symbol2.Contains("FIMT5") || symbol2.Contains("MX5"))
                    {
                        strMonth += "W5";
                    }
                    item = combobox_Month2.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strMonth);
                    if (item != null)
                    {
                        combobox_Month2.SelectedItem = item;
                    }
                }
                else if (strComboGroupText.Length > 3)
                {
                    //1層的反查
                    item = combobox_Root.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[0]);
                    if (item != null)
                    {
                        combobox_Root.SelectedItem = item;
                    }

                    //2層的反查
                    item = combobox_Exchange.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[1]);
                    if (item != null)
                    {
                        combobox_Exchange.SelectedItem = item;
                    }

                    //3層的反查
                    item = combobox_Group1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[2]);
                    if (item != null)
                    {
                        combobox_Group1.SelectedItem = item;
                    }

                    //4層的反查
                    item = combobox_Group2.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[3]);
                    if (item != null)
                    {
                        combobox_Group2.SelectedItem = item;
                    }

                    //最後一層的反查
                    string strMonth = split3[split3.Length - 1];

                    item = combobox_Month1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strMonth);
                    if (item != null)
                    {
                        combobox_Month1.SelectedItem = item;
                    }

                    //mn
                    strMonth = split4[split4.Length - 1];
                    item = combobox_Month2.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strMonth);
                    if (item != null)
                    {
                        combobox_Month2.SelectedItem = item;
                    }
                }

                // Ends with type 2, so the limit order type is selected and nQty, nSide and
                // strPrice are applied to the pair just found.
                SetData(2, symbol1 + "," + symbol2, securityType, symbolname, nQty, nSide, strPrice);
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new[] { err.Message + Environment.NewLine + err.StackTrace });
            }
        }

        #region 同步下單欄位 自動化下單使用 SyncOrderData

        /// <summary>
        /// 同步下單欄位 自動化下單使用
        /// </summary>
        public void SyncOrderData(GridOrderData gData)
        {
            // Does nothing unless both leg symbols are in dict_SymbolToGroup. Otherwise it walks
            // the combos like ChangeSymbol, starting from two full leg keys, and passes the grid
            // row's order fields to SetData.
            if (MainCtrl.dict_SymbolToGroup.ContainsKey(gData.Symbol1) && MainCtrl.dict_SymbolToGroup.ContainsKey(gData.Symbol2))
            {
                string strComboGroup = MainCtrl.dict_SymbolToGroup[gData.Symbol1];
                //根據商品查商品是屬於哪一個combo的
                string[] strComboGroupText = strComboGroup.Split('.');
                string[] split3 = gData.Symbol1.Split('.');
                string[] strComboGroup2 = MainCtrl.dict_SymbolToGroup[gData.Symbol2].Split('.');
                string[] split4 = gData.Symbol2.Split('.');

                ComboBoxItem item = null;
                // Only the first leg's group path sets the depth and the upper levels. The second
                // leg is used only for its month label.
                if (strComboGroupText.Length == 3)
                {
                    //1層的反查
                    item = combobox_Root.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[0]);
                    if (item != null)
                        combobox_Root.SelectedItem = item;

                    //2層的反查
                    item = combobox_Exchange.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[1]);
                    if (item != null)
                        combobox_Exchange.SelectedItem = item;

                    //3層的反查
                    item = combobox_Group1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[2]);
                    if (item != null)
                        combobox_Group1.SelectedItem = item;

                    //最後一層的反查
                    string strMonth = split3[split3.Length - 1];
                    // The W suffix comes from the second-to-last field: a field that starts with
                    // "MX" and is not "MXF" adds "W" plus what follows the X. A key ending
                    // ".MX4.100" therefore looks up "100W4".
                    if (split3[split3.Length - 2].StartsWith("MX") && !split3[split3.Length - 2].Equals("MXF"))
                        strMonth += "W" + split3[split3.Length - 2].Split('X')[1];

                    item = combobox_Month1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strMonth);
                    if (item != null)
                        combobox_Month1.SelectedItem = item;

                    //mn
                    string strMonth2 = split4[split4.Length - 1];
                    if (split4[split4.Length - 2].StartsWith("MX") && !split4[split4.Length - 2].Equals("MXF"))
                        strMonth2 += "W" + split4[split4.Length - 2].Split('X')[1];
                    item = combobox_Month2.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strMonth2);
                    if (item != null)
                        combobox_Month2.SelectedItem = item;
                }
                else if (strComboGroupText.Length > 3)
                {
                    //1層的反查
                    item = combobox_Root.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[0]);
                    if (item != null)
                        combobox_Root.SelectedItem = item;

                    //2層的反查
                    item = combobox_Exchange.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[1]);
                    if (item != null)
                        combobox_Exchange.SelectedItem = item;

                    //3層的反查
                    item = combobox_Group1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[2]);
                    if (item != null)
                        combobox_Group1.SelectedItem = item;

                    //4層的反查
                    item = combobox_Group2.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strComboGroupText[3]);
                    if (item != null)
                        combobox_Group2.SelectedItem = item;

                    //最後一層的反查
                    string strMonth = split3[split3.Length - 1];
                    if (split3[split3.Length - 2].StartsWith("MX") && !split3[split3.Length - 2].Equals("MXF"))
                        strMonth += "W" + split3[split3.Length - 2].Split('X')[1];

                    item = combobox_Month1.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strMonth);
                    if (item != null)
                        combobox_Month1.SelectedItem = item;

                    //mn
                    string strMonth2 = split4[split4.Length - 1];
                    if (split4[split4.Length - 2].StartsWith("MX") && !split4[split4.Length - 2].Equals("MXF"))
                        strMonth2 += "W" + split4[split4.Length - 2].Split('X')[1];
                    item = combobox_Month2.Items.OfType<ComboBoxItem>().FirstOrDefault(x => x.Content.ToString() == strMonth2);
                    if (item != null)
                        combobox_Month2.SelectedItem = item;
                }

                // The two leg keys are joined with a comma, the form SetData splits.
                string Symbol = gData.Symbol1 + "," + gData.Symbol2;
                // The grid row's order type becomes SetData's type, so its code also picks the
                // order-type item, and ShowPrice becomes both the price and SelectedPrice.
                SetData(gData.nOrderType, Symbol, "", gData.Contract, gData.Qty, gData.Side, gData.ShowPrice, gData.nTimeInForce, gData.nPositionEffect);
            }
        }
        #endregion

        #region 自定義委條件觸發條件元件

        /// <summary>
        /// 只接受輸入小數
        /// </summary>
        private void DecimalValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            try
            {
                // The pattern is tested only against the newly typed text. It allows digits, an
                // optional leading '-' and one '.', and any other typed character is rejected.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("^[-]?[0-9]*(?:\\.[0-9]*)?$");

                if (regex.IsMatch(e.Text))
                {
                    // A second '.' or '-' is blocked by checking what the box already contains.
                    if ((e.Text == ".") && ((TextBox)sender).Text.Contains(e.Text))
                    {
                        e.Handled = true;
                    }
                    else if (e.Text == "-" && ((TextBox)sender).Text.Contains(e.Text))
                    {
                        e.Handled = true;
                    }
                    else
                    {
                        e.Handled = false;
                    }
                }
                else
                {
                    e.Handled = true;
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new[] { err.StackTrace });
            }
        }

        //TextChanged
        private void Text_Price_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                TextBox txt = sender as TextBox;
                string st = txt.Text;
                string deciaml = null;
                // Each pass cuts one character from a decimal tail longer than six digits.
                // Assigning Text raises this handler again, so a longer tail shrinks one digit per
                // pass until six remain.
                if (st.Contains('.'))
                {
                    deciaml = st.Split('.')[1];
                    if (deciaml.Length > 6)
                    {
                        deciaml = deciaml.Remove(deciaml.Length - 1, 1);
                    }
                }
                // Text that fails to parse leaves result at 0 and falls through to the last
                // branch, which keeps the text apart from the decimal trimming.
                decimal result = 0;
                decimal.TryParse(st, out result);
                // Magnitudes beyond 999999 are clamped while the decimals are kept, so
                // "1234567.25" becomes "999999.25" and "-2000000" becomes "-999999".
                if (result > (decimal)999999)
                {
                    txt.Text = string.IsNullOrEmpty(deciaml) ? "999999" : "999999." + deciaml;
                }
                else if (result < (decimal)-999999)
                {
                    txt.Text = string.IsNullOrEmpty(deciaml) ? "-999999" : "-999999." + deciaml;
                }
                else
                {
                    // Within range, the integer part is kept and only the possibly trimmed decimal
                    // tail is reattached, so ".5" stays ".5".
                    txt.Text = string.IsNullOrEmpty(deciaml) ? st : st.Split('.')[0] + "." + deciaml;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new[] { ex.StackTrace });
            }
        }

        private void Text_Qty_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Only the digit keys from either row, Delete, Backspace, Tab, Enter and the
            // left/right arrows reach the quantity box. Every other key, including '-' and '.', is
            // swallowed.
            if ((e.Key >= Key.D0) && (e.Key <= Key.D9))
            {
                return;
            }
            if ((e.Key >= Key.NumPad0) && (e.Key <= Key.NumPad9))
            {
                return;
            }
            if ((e.Key == Key.Delete) || (e.Key == Key.Back) || e.Key == Key.Tab || e.Key == Key.Enter || e.Key == Key.Left || e.Key == Key.Right)
            {
                return;
            }
            e.Handled = true;
        }

        private void Text_Price_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Space is blocked at the key level, because the decimal text-input check above does
            // not handle it.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        #endregion 自定義委條件觸發條件元件
    }
}
