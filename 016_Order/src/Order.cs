/*
 * Three WPF views for the order module. OrderReport, on its first load, picks a product type,
 * hosts a hidden ToggleButtons for its account and broadcasts the choice. SelfCloseWindow sends a
 * SELFCLOSE request for a position through ToggleButtons.TradeAPI. SetGroupWindow lets the user
 * choose up to three grouping fields. OrderReport and SelfCloseWindow both rely on static members
 * of ToggleButtons (productType and TradeAPI), so that state is shared by every instance.
 * SetGroupWindow is hidden rather than closed, reloads its groups from the owning view whenever it
 * becomes visible, and on submit maps the chosen captions to property names; FieldData is its
 * one-column grid row.
 */
namespace Order
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using I4Framework;
    using static I4Framework.Define;
    using I4Framework.Utilities;
    #region OrderReport

    /// <summary>
    /// Interaction logic for OrderReport.xaml
    /// </summary>
    public partial class OrderReport : UserControl
    {
        /// <summary>
        /// Account identifier handed to the hidden ToggleButtons created on first load.
        /// </summary>
        private string account = "";
        /// <summary>
        /// Loaded fires again each time the control is re-attached to a visual tree; this flag
        /// limits the setup in OrderReport_Loaded to the first time, so only one hidden
        /// ToggleButtons is ever added to the grid.
        /// </summary>
        private bool isFirstLoad = true;
        private int productType = 0;
        public OrderReport(String acc = "",int product_type=0)
        {
            Init(acc,product_type);
        }
        public OrderReport(String acc = "")
        {
            Init(acc, 0);
        }
        public OrderReport()
        {
            Init("", 0);
        }
        /// <summary>
        /// Shared by all three constructors. Because it assigns the static
        /// ToggleButtons.productType, the most recently constructed OrderReport sets that value
        /// until a Loaded handler overwrites it.
        /// </summary>
        void Init(String acc,int product_type)
        {
            this.InitializeComponent();
            this.account = acc;
            this.productType = product_type;
            this.Loaded += new System.Windows.RoutedEventHandler(OrderReport_Loaded);
            //設定BUTTON選取
            ToggleButtons.productType = product_type;
        }

        void OrderReport_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (this.isFirstLoad)
            {
                this.isFirstLoad = false;
                int product_type = this.productType;
                // Tag is read here rather than in the constructor because property values from
                // markup or an object initializer are applied after the constructor has run.
                if (this.Tag != null)
                {
                    int p = 0;
                    // For example, Tag "2" parses to 2 and becomes the product type, while Tag "A"
                    // fails TryParse and p is ignored.
                    if (int.TryParse(this.Tag.ToString(),out p))
                    {
                        product_type = p;
                    }
                }
                // The Tag value overrides the product type passed to the constructor. A null or
                // non-integer Tag keeps the constructor's value.
                ToggleButtons.productType = product_type;
                // The static productType has already been assigned, so anything ToggleButtons
                // reads from it during construction sees the final value. The instance is
                // collapsed, so it takes no layout space and is not shown, yet it stays in the
                // grid for as long as this control does.
                ToggleButtons tmp = new ToggleButtons(account);
                tmp.Visibility = System.Windows.Visibility.Collapsed;
                this.grid.Children.Add(tmp);

                // Broadcasts the chosen product type with status OK under the key
                // OrderManager_ChangeProductType, after the hidden ToggleButtons exists.
                Func.SendMessage(this, MessageType.OK, product_type, "OrderManager_ChangeProductType");
            }
        }
    }
    #endregion

    public partial class SelfCloseWindow : Window
    {
        /// <summary>
        /// The position to close. Every handler dereferences it, so a null pd makes each handler
        /// log an exception and do nothing else.
        /// </summary>
        public PositionData positionData = null;
        /// <summary>
        /// qty and closeFlag are public and keep the last values sent, so the caller can read them
        /// after the dialog closes.
        /// </summary>
        public int qty = 0;
        /// <summary>
        /// 1 means the long side and 3 the short side. If neither radio is checked, it keeps its
        /// previous value, which starts at 0.
        /// </summary>
        public int closeFlag = 0;
        /// <summary>
        /// Chooses the layout applied in SelfCloseWindow_Loaded.
        /// </summary>
        private int m_type = 0;

        /// <summary>
        /// type: 0:新增 1:編輯LONG 2:編輯SHORT
        /// </summary>
        /// <param name="type"></param>
        public SelfCloseWindow(PositionData pd, int type = 0)
        {
            this.InitializeComponent();
            this.positionData = pd;
            this.m_type = type;
            this.btn_ok.Click += btn_ok_Click;
            this.radioBtn_1.Click += radioBtn_1_Click;
            this.radioBtn_2.Click += radioBtn_2_Click;
            this.btn_delete.Click += btn_delete_Click;
            this.Loaded += new RoutedEventHandler(SelfCloseWindow_Loaded);

            #region VERSION ColorfulSlate
            // The Dark style swaps the window template, and OnApplyTemplate hooks close and drag
            // only if that template provides PART_Close and PART_TITLEBAR.
            if (Common.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
            }
            #endregion
        }

        /// <summary>
        /// 反向平倉
        /// </summary>
        void btn_delete_Click(object sender, RoutedEventArgs e)
        {
            // Sends the same SELFCLOSE request as btn_ok_Click, but with VOLUME fixed at 0, for
            // the checked side. Example: Symbol S1, short side checked, BrokerID B1 and Account 7
            // give the message SYMBOL=S1&VOLUME=0&CLOSEFLAG=3 for account B1-7.
            try
            {
                if (this.radioBtn_1.IsChecked == true) this.closeFlag = 1;
                else if (this.radioBtn_2.IsChecked == true) this.closeFlag = 3;
                string msg = "SYMBOL=" + this.positionData.Symbol + "&VOLUME=" + 0 + "&CLOSEFLAG=" + this.closeFlag;
                string account = this.positionData.BrokerID + "-" + this.positionData.Account;
                Order.ToggleButtons.TradeAPI.GeneralQuery(0, "SELFCLOSE", msg, 1, account);
                //紀錄
                Func.SystemLogger(LogStatus.Debug, this, new string[] { "TradeAPI.GeneralQuery SELFCLOSE " + msg + " " + account });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                return;
            }
            // Reached only when the request did not throw. Setting DialogResult only works when
            // the window was opened with ShowDialog; otherwise WPF throws.
            this.DialogResult = true;
        }

        /// <summary>
        /// Choosing the short side caps the quantity at ShortAvailable and resets it to 1, so a
        /// value entered for the long side is replaced.
        /// </summary>
        void radioBtn_2_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.intUpDown_qty.Maximum = this.positionData.ShortAvailable;
                this.intUpDown_qty.Value = 1;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Mirror of radioBtn_2_Click for the long side, capping the quantity at LongAvailable.
        /// </summary>
        void radioBtn_1_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.intUpDown_qty.Maximum = this.positionData.LongAvailable;
                this.intUpDown_qty.Value = 1;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        void SelfCloseWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each type branch below replaces Title entirely, so the appended product is kept
                // only when m_type is outside 0 to 2.
                this.Title = this.Title + " - " + positionData.Product;
                this.text_security.Text = positionData.ProductName;
                // New self-close: each side can be selected only if it has available quantity, and
                // the long side is preselected when both do. Example: LongAvailable 0 and
                // ShortAvailable 5 enable only the short radio, check it and cap the quantity at
                // 5. With neither side available, no radio is checked and Maximum stays as it was.
                if (m_type == 0)
                {
                    this.Title = Func.GetResource("SelfCloseWindow.k01", "Self Close").ToString();
                    this.stackPanel_button1.Visibility = System.Windows.Visibility.Visible;
                    this.stackPanel_button2.Visibility = System.Windows.Visibility.Collapsed;
                    this.intUpDown_qty.IsEnabled = true;
                    this.radioBtn_1.IsEnabled = (this.positionData.LongAvailable > 0);
                    this.radioBtn_2.IsEnabled = (this.positionData.ShortAvailable > 0);
                    if (this.positionData.LongAvailable > 0)
                    {
                        this.intUpDown_qty.Maximum = this.positionData.LongAvailable;
                        this.radioBtn_1.IsChecked = true;
                    }
                    else if (this.positionData.ShortAvailable > 0)
                    {
                        this.intUpDown_qty.Maximum = this.positionData.ShortAvailable;
                        this.radioBtn_2.IsChecked = true;
                    }
                }
                else if (m_type == 1)
                {
                    // Editing the long side: the quantity box is locked and shows the existing
                    // LongSelfCloseVolume, only the long radio is usable, and stackPanel_button2
                    // takes the place of stackPanel_button1.
                    this.Title = Func.GetResource("SelfCloseWindow.k06", "Edit Self Close").ToString();
                    this.stackPanel_button1.Visibility = System.Windows.Visibility.Collapsed;
                    this.stackPanel_button2.Visibility = System.Windows.Visibility.Visible;
                    this.intUpDown_qty.IsEnabled = false;
                    this.radioBtn_1.IsChecked = true;
                    this.radioBtn_1.IsEnabled = true;
                    this.radioBtn_2.IsEnabled = false;
                    this.intUpDown_qty.Value = this.positionData.LongSelfCloseVolume;
                    this.intUpDown_qty.Maximum = this.positionData.LongAvailable;
                }
                else if (m_type == 2)
                {
                    // Same as the long edit branch with the sides swapped: it shows
                    // ShortSelfCloseVolume, capped by ShortAvailable, and only the short radio is
                    // usable.
                    this.Title = Func.GetResource("SelfCloseWindow.k06", "Edit Self Close").ToString();
                    this.stackPanel_button1.Visibility = System.Windows.Visibility.Collapsed;
                    this.stackPanel_button2.Visibility = System.Windows.Visibility.Visible;
                    this.intUpDown_qty.IsEnabled = false;
                    this.radioBtn_2.IsChecked = true;
                    this.radioBtn_1.IsEnabled = false;
                    this.radioBtn_2.IsEnabled = true;
                    this.intUpDown_qty.Value = this.positionData.ShortSelfCloseVolume;
                    this.intUpDown_qty.Maximum = this.positionData.ShortAvailable;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// Builds a SELFCLOSE request from the quantity box and the checked side and sends it for
        /// the position's broker-account pair. Example: Symbol S1, quantity 2, long side checked,
        /// BrokerID B1 and Account 7 give SYMBOL=S1&amp;VOLUME=2&amp;CLOSEFLAG=1 for account B1-7.
        /// Any exception is logged and the dialog stays open.
        /// </summary>
        void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Value is nullable. If the box is empty, .Value throws, nothing is sent, and the
                // dialog stays open.
                this.qty = this.intUpDown_qty.Value.Value;
                if (this.radioBtn_1.IsChecked == true) this.closeFlag = 1;
                else if (this.radioBtn_2.IsChecked == true) this.closeFlag = 3;
                string msg = "SYMBOL=" + this.positionData.Symbol + "&VOLUME=" + this.qty + "&CLOSEFLAG=" + this.closeFlag;
                string account = this.positionData.BrokerID + "-" + this.positionData.Account;
                Order.ToggleButtons.TradeAPI.GeneralQuery(0, "SELFCLOSE", msg, 1, account);
                //紀錄
                Func.SystemLogger(LogStatus.Debug, this, new string[] { "TradeAPI.GeneralQuery SELFCLOSE " + msg + " " + account });
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
                return;
            }
            this.DialogResult = true;
        }

        #region 鍵盤上下鍵 視窗關閉
        void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Closing without setting DialogResult makes ShowDialog return false, so qty and
            // closeFlag should not be read as sent.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Close();
            }
        }
        private void intUpDown_qty_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
        }
        #endregion

        #region 換上新GUI, 自訂新的title
        /// <summary>
        ///  當對象套用樣板時會發生內部呼叫
        ///  -> 這邊使用在抓取介面上的元素 (抓取 title bar 和 按下關閉按鈕事件)
        /// </summary>
        public override void OnApplyTemplate()
        {
            // GetTemplateChild returns null when the current template lacks a part. Each hook is
            // therefore conditional, and a template without these parts leaves the window with no
            // close handler and no drag area.
            try
            {
                // 關閉按鈕
                Button closebtn = this.GetTemplateChild("PART_Close") as Button;
                if (closebtn != null) closebtn.Click += new RoutedEventHandler(this.btn_close_Click);

                // title bar 區塊
                Border title_bar = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (title_bar != null) title_bar.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(this.bdr_MouseLeftButtonDown);
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.Exception, this, new string[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        /// <summary>
        /// 移動title的監聽事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove requires the left mouse button to be down; running it from
            // MouseLeftButtonDown on the title bar meets that.
            this.DragMove();
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion
    }

    public partial class SetGroupWindow : Window
    {
        /// <summary>
        /// Grid rows. Their index order is the contract with the switch statements in
        /// btn_submit_Click, so reordering the Add calls changes which property name each caption
        /// maps to.
        /// </summary>
        ObservableCollection<FieldData> fData = null;
        /// <summary>
        /// Chosen captions in group order, one entry for each row of stackPanel.
        /// </summary>
        List<string> grouplist = new List<string>();
        /// <summary>
        /// Scratch list used only inside btn_del_Click and emptied at its end.
        /// </summary>
        List<string> dellist = new List<string>();
        public UserControl2 parent_report = null;
        public UserControl4 parent_position = null;
        public UserControl4_1 parent_position2 = null;
        private int m_type = 0;
        /// <summary>
        /// Static, so it refers to the most recently constructed window.
        /// </summary>
        public static SetGroupWindow self = null;

        public SetGroupWindow(int type)
        {
            this.InitializeComponent();
            self = this;
            this.m_type = type;
            try
            {
                // Any exception from setting Owner is swallowed, leaving the window without an
                // owner.
                this.Owner = Application.Current.MainWindow;
            }
            catch (Exception) { }
            
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(SetGroupWindow_IsVisibleChanged);
            this.btn_submit.Click += new RoutedEventHandler(btn_submit_Click);
            this.btn_cancel.Click += new RoutedEventHandler(btn_cancel_Click);
            this.btn_add.Click += new RoutedEventHandler(btn_add_Click);
            this.btn_del.Click += btn_del_Click;

            fData = new ObservableCollection<FieldData>();
            this.myDataGrid.ItemsSource = fData;
            // Type 1 lists ten trade report captions and any other type lists four position
            // captions, all taken from resources.
            if (type == 1)
            {
                fData.Add(new FieldData(Func.GetResource("TradeReport.k12").ToString()));
                fData.Add(new FieldData(Func.GetResource("TradeReport.k13").ToString()));
                fData.Add(new FieldData(Func.GetResource("TradeReport.k14").ToString()));
                fData.Add(new FieldData(Func.GetResource("TradeReport.k16").ToString()));
                fData.Add(new FieldData(Func.GetResource("TradeReport.k17").ToString()));
                fData.Add(new FieldData(Func.GetResource("TradeReport.k18").ToString()));
                fData.Add(new FieldData(Func.GetResource("TradeReport.k181").ToString()));
                fData.Add(new FieldData(Func.GetResource("TradeReport.k19").ToString()));
                fData.Add(new FieldData(Func.GetResource("TradeReport.k53").ToString()));
                fData.Add(new FieldData(Func.GetResource("TradeReport.k59").ToString()));
            }
            else
            {
                fData.Add(new FieldData(Func.GetResource("PositionReport.k03").ToString()));
                fData.Add(new FieldData(Func.GetResource("PositionReport.k04").ToString()));
                fData.Add(new FieldData(Func.GetResource("PositionReport.k45").ToString()));
                fData.Add(new FieldData(Func.GetResource("PositionReport.k42").ToString()));
            }
            this.grouplist.Clear();
            // Called directly here as well; GetTemplateChild finds the parts only once a template
            // has been applied.
            this.OnApplyTemplate();
            this.Closing += new System.ComponentModel.CancelEventHandler(SetGroupWindow_Closing);

            #region VERSION ColorfulSlate
            if (Common.AppExtendedResources == "Dark")
            {
                this.Style = Func.GetResource("BlackWindow") as Style;
                this.line.Visibility = System.Windows.Visibility.Visible;
            }
            #endregion
        }

        /// <summary>
        /// Cancelling the close and hiding instead keeps this instance reusable. Hide raises
        /// IsVisibleChanged, which clears the group panel.
        /// </summary>
        private void SetGroupWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Hide();
            Application.Current.MainWindow.Activate();
            e.Cancel = true;
        }

        public override void OnApplyTemplate()
        {
            // 關閉按鈕 (如果視窗換新介面style的話就按不到了)
            Button closebtn = this.GetTemplateChild("PART_Close") as Button;
            if (closebtn != null) closebtn.Click += new RoutedEventHandler(btn_close_Click);

            // title bar 區塊
            Border title_bar = this.GetTemplateChild("PART_TITLEBAR") as Border;
            if (title_bar != null) title_bar.MouseLeftButtonDown += new System.Windows.Input.MouseButtonEventHandler(bdr_MouseLeftButtonDown);
        }

        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            Application.Current.MainWindow.Activate();
        }

        private void bdr_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Runs on both show and hide. The panel and grouplist are cleared either way, and on show
        /// they are rebuilt from the parent's group_list in its order. parent_report is used when
        /// set, otherwise parent_position; with neither, the window opens empty. Edits that were
        /// not submitted are therefore lost each time the window reopens.
        /// </summary>
        void SetGroupWindow_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.stackPanel.Children.Clear();
            this.grouplist.Clear();
            if ((bool)e.NewValue)
            {
                if (this.parent_report != null)
                {
                    for (int i = 0; i < this.parent_report.group_list.Count; i++)
                    {
                        SetGroupList(this.parent_report.group_list[i]);
                        this.grouplist.Add(this.parent_report.group_list[i]);
                    }
                }
                else if (this.parent_position != null)
                {
                    for (int i = 0; i < this.parent_position.group_list.Count; i++)
                    {
                        SetGroupList(this.parent_position.group_list[i]);
                        this.grouplist.Add(this.parent_position.group_list[i]);
                    }
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Removes the captions whose toggle buttons are checked, then redraws the whole panel,
        /// because indentation depends on each row's position. Example: groups A, B and C with B
        /// checked leave A and C, and C is now drawn one level deep instead of two.
        /// </summary>
        void btn_del_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < this.grouplist.Count; i++)
            {
                // Buttons are found by the encoded name SetGroupList gave them; if no button is
                // found for a caption, that caption is kept.
                System.Windows.Controls.Primitives.ToggleButton tb = UIHelper.FindChild<System.Windows.Controls.Primitives.ToggleButton>(this, "toggleButton_" + ToNamePart(this.grouplist[i]));
                if (tb != null)
                {
                    if (tb.IsChecked == true) this.dellist.Add(this.grouplist[i]);
                }
            }
            for (int i = 0; i < this.dellist.Count; i++)
            {
                this.grouplist.Remove(this.dellist[i]);
            }
            this.dellist.Clear();
            this.stackPanel.Children.Clear();
            for (int i = 0; i < this.grouplist.Count; i++)
            {
                SetGroupList(this.grouplist[i]);
            }
        }

        void btn_add_Click(object sender, RoutedEventArgs e)
        {
            // Allows at most three group levels: adding needs a selected grid row and fewer than
            // three rows in the panel. A caption that is already grouped is ignored.
            if (this.myDataGrid.SelectedIndex >= 0 && this.stackPanel.Children.Count < 3)
            {
                FieldData fd = this.fData[this.myDataGrid.SelectedIndex];
                if (this.grouplist.Contains(fd.C1)) return;
                SetGroupList(fd.C1);
                this.grouplist.Add(fd.C1);
            }
        }

        /// <summary>
        /// Appends one row for fieldName, indented by the number of rows already in the panel. The
        /// first row gets a single full-width space; row n, counting from 1, gets n
        /// full-width-space spacers and then a corner mark. Example: with two rows present, the new
        /// row is two spacers, the corner, then the toggle button.
        /// </summary>
        private void SetGroupList(string fieldName)
        {
            Debug.WriteLine(fieldName);
            StackPanel sp1 = new StackPanel();
            sp1.Orientation = Orientation.Horizontal;
            for (int i = 0; i < this.stackPanel.Children.Count; i++)
            {
                TextBlock tmp_tb = new TextBlock();
                tmp_tb.Text = "　　";
                tmp_tb.Margin = new Thickness(0, 0, 0, 0);
                sp1.Children.Add(tmp_tb);
            }
            if (this.stackPanel.Children.Count > 0)
            {
                TextBlock tmp_tb = new TextBlock();
                tmp_tb.Text = "└";
                tmp_tb.FontSize = 15;
                tmp_tb.Margin = new Thickness(0, 0, 0, 0);
                sp1.Children.Add(tmp_tb);
            }
            else
            {
                TextBlock tmp_tb = new TextBlock();
                tmp_tb.Text = "　";
                tmp_tb.FontSize = 15;
                tmp_tb.Margin = new Thickness(0, 0, 0, 0);
                sp1.Children.Add(tmp_tb);
            }
            // Checking this button marks the row for btn_del_Click.
            System.Windows.Controls.Primitives.ToggleButton tb = new System.Windows.Controls.Primitives.ToggleButton();
            tb.Content = fieldName;
            tb.Style = (Style)Func.GetResource("MyToggleButtonStyle");
            tb.Width = 80;
            // FrameworkElement.Name only accepts valid identifiers, so spaces and punctuation in
            // the caption are encoded here.
            tb.Name = "toggleButton_" + ToNamePart(fieldName); ;
            sp1.Children.Add(tb);
            this.stackPanel.Children.Add(sp1);
        }

        /// <summary>
        /// Keeps letters and digits and replaces every other character with an underscore followed
        /// by its UTF-16 code as four uppercase hex digits. Example: "Buy/Sell" becomes
        /// "Buy_002FSell". The same caption always gives the same name, which btn_del_Click relies
        /// on to find the button again.
        /// </summary>
        private static string ToNamePart(string text)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (char c in text)
            {
                if (char.IsLetterOrDigit(c)) sb.Append(c);
                else sb.Append("_" + ((int)c).ToString("X4"));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Translates each grouped caption into the property name of the fData row it came from, by
        /// row index, keeping grouplist order. Example with a type other than 1: the k45 caption
        /// followed by the k03 caption gives ProductName, ShowAccount. The break stops at the first
        /// row with a matching caption, and a caption not found in fData adds nothing.
        /// </summary>
        void btn_submit_Click(object sender, RoutedEventArgs e)
        {
            List<string> newList = new List<string>();
            for (int i = 0; i < this.grouplist.Count; i++)
            {
                for (int j = 0; j < this.fData.Count; j++)
                {
                    FieldData fd = this.fData[j];
                    if (this.grouplist[i] == fd.C1)
                    {
                        if (m_type == 1)
                        {
                            // Cases 0 to 9 follow the order of the TradeReport captions added in
                            // the constructor.
                            switch (j)
                            {
                                case 0:
                                    newList.Add("Date");
                                    break;
                                case 1:
                                    newList.Add("Time");
                                    break;
                                case 2:
                                    newList.Add("Account");
                                    break;
                                case 3:
                                    newList.Add("Product");
                                    break;
                                case 4:
                                    newList.Add("BuySell");
                                    break;
                                case 5:
                                    newList.Add("PositionEffectString");
                                    break;
                                case 6:
                                    newList.Add("C14");
                                    break;
                                case 7:
                                    newList.Add("Status");
                                    break;
                                case 8:
                                    newList.Add("TimeInForceString");
                                    break;
                                case 9:
                                    newList.Add("OrderTypeString");
                                    break;
                            }
                        }
                        else
                        {
                            // Cases 0 to 3 follow the order of the PositionReport captions added
                            // in the constructor.
                            switch (j)
                            {
                                case 0:
                                    newList.Add("ShowAccount");
                                    break;
                                case 1:
                                    newList.Add("Product");
                                    break;
                                case 2:
                                    newList.Add("ProductName");
                                    break;
                                case 3:
                                    newList.Add("CurrencyToClient");
                                    break;
                            }
                        }
                        break;
                    }
                }
            }
            // Only parent_position receives the mapped names along with the caption list. When
            // only parent_report is set, submitting just hides the window.
            if (this.parent_position != null) this.parent_position.SetGroup(newList, this.grouplist);
            this.Hide();
        }

        void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            // Only hides the window; the next show reloads the groups from the parent, which drops
            // any changes.
            this.Hide();
        }
    }

    /// <summary>
    /// Grid row with one text column, C1, holding a caption. Setting C1 raises PropertyChanged so a
    /// bound cell refreshes, while the constructor writes the field directly and raises nothing.
    /// </summary>
    public class FieldData : INotifyPropertyChanged
    {
        private String _C1;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            // The check covers the case where no handler is attached yet, which would otherwise
            // throw on invocation.
            if (this.PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }

        public FieldData(String c1)
        {
            _C1 = c1;
        }

        public String C1
        {
            get { return _C1; }
            set
            {
                _C1 = value;
                Notify("C1");
            }
        }
    }
}
