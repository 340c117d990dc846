/*
 * Edits up to nine hotkey rows and three behaviour checkboxes for the order window. The
 * constructor applies the font-size setting and sets the checkboxes from stored properties and
 * from the parent OrderBox. It then fills the shared static colDatas, which is bound to
 * myDataGrid, either from the stored "key,method,check|" string or with F1 to F9. While the hotkey
 * tab is active, win_PreviewKeyDown writes the pressed key into the selected row, after rejecting
 * IME input and keys that another row already holds. OK serialises the rows, broadcasts and stores
 * them, saves the checkboxes and updates the parent; Cancel and the title-bar close only clear
 * colDatas. ColumnData rows raise PropertyChanged only on real changes, which keeps the grid
 * current as rows are edited in place.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using I4Framework;

namespace TWFlashOrderStop
{
    /// <summary>
    ///     設定視窗的類別
    /// </summary>
    public partial class SettingWindow : Window
    {
        #region Constructor, Override OnApplyTemplate Method

        /// <summary>
        ///     設定視窗的產生類別
        /// </summary>
        /// <returns> 類別</returns>
        public SettingWindow(OrderBox p = null)
        {
            // All setup sits inside one try, so an exception skips the remaining steps, such as
            // building the hotkey rows, and is only logged; the constructor still returns.
            try
            {
                InitializeComponent();
                parent = p;
                Icon = Application.Current.MainWindow.Icon;
                btn_ok.Click += btn_ok_Click;
                btn_no.Click += btn_no_Click;
                colDatas.Clear();
                myDataGrid.ItemsSource = colDatas;
                #region //FontSize DockTrader.FontSize.Small  DockTrader.FontSize.Medium  DockTrader.FontSize.Large
                try
                {
                    #region 設定字型大小變數讀取，為了畫面設定介面 dcok EnableFontSize choise FontSize

                    // Here the feature defaults to off and FontSize to Small. When the feature is
                    // off, no size is assigned and the controls keep whatever size they already
                    // have.
                    EnableFontSize = Func.GetAppGlobalPermanentData("EnableFontSize", "0");
                    DockTraderFontsizeString = "11";
                    if (EnableFontSize == "1")
                    {
                        string sIsFontSize = Func.GetAppGlobalPermanentData("FontSize", "1");
                        if (sIsFontSize == "1")
                        {
                            DockTraderFontsizeString = (string)Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11");

                        }
                        else if (sIsFontSize == "2")
                        {
                            DockTraderFontsizeString = (string)Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13");
                        }
                        else if (sIsFontSize == "3")
                        {
                            DockTraderFontsizeString = (string)Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15");
                        }
                        //隨意輸入DB的值，防止誤報
                        else
                        {
                            // An unrecognised FontSize value reads the Large property but with
                            // default "11", so a missing Large entry gives 11 rather than 15.
                            DockTraderFontsizeString = (string)Func.GetAppCommonProperty("DockTrader.FontSize.Large", "11");
                        }


                        // int.TryParse yields 0 on failure, so a value such as "13.5", or a
                        // missing one, becomes 0 and the check below turns it into 11; a positive
                        // integer such as "13" is used as it is.
                        int.TryParse(DockTraderFontsizeString, out DockTraderFontsizeInt);
                        if (DockTraderFontsizeInt <= 0)
                            DockTraderFontsizeInt = 11;

                        this.FontSize = DockTraderFontsizeInt;

                        btn_ok.FontSize = DockTraderFontsizeInt;
                        btn_no.FontSize = DockTraderFontsizeInt;
                        myDataGrid.FontSize = DockTraderFontsizeInt;
                        QtySetlabel.FontSize = DockTraderFontsizeInt;
                        ResetSettingBtn.FontSize = DockTraderFontsizeInt;
                        maintab.FontSize = DockTraderFontsizeInt;
                        cbMouseInLock.FontSize = DockTraderFontsizeInt;
                        cbHideStop.FontSize = DockTraderFontsizeInt;
                        cbEnableDoubleClickOrder.FontSize = DockTraderFontsizeInt;
                    }


                    #endregion
                }
                catch (Exception ex)
                {
                    Func.SystemLogger(Define.LogStatus.Exception, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
                }
                #endregion

                #region 游標移到功能設定畫面、停損單隱藏畫面變數控制SettingWindow介面顯示


                if ((string)Func.GetAppCommonProperty("TWFlashOrderStop_MouseInLock", "") == "1")
                    cbMouseInLock.IsChecked = true;
                else
                    cbMouseInLock.IsChecked = false;                

                // With no parent, null != false is true, so the box starts unchecked; it starts
                // checked only when a parent exists and its BoolStopGridVisibility is false.
                if (parent?.BoolStopGridVisibility != false)
                    cbHideStop.IsChecked = false;
                else
                    cbHideStop.IsChecked = true;

                if ((string)Func.GetAppCommonProperty("TWFlashOrder_EnableDoubleClickOrder", "") == "1")
                    cbEnableDoubleClickOrder.IsChecked = true;
                else
                    cbEnableDoubleClickOrder.IsChecked = false;

                #endregion
                #region 標籤文字

                // Read here but parsed further down; an empty or null value falls through to the
                // F1 to F9 defaults.
                string strHotKey = (string)Func.GetAppCommonProperty("TWFlashOrderStop_HotKeySetting", "");
                // A Preview handler on the window sees keys before child controls such as the grid
                // handle them.
                PreviewKeyDown += win_PreviewKeyDown;
                // The nine resource strings name the rows. A row's Name and Method both come from
                // position i, so this order fixes what each stored entry means.
                s[0] = Func.GetResource(@"TWFlashOrderStop.HotKeyWindow.k005");
                s[1] = Func.GetResource(@"TWFlashOrderStop.HotKeyWindow.k006");
                s[2] = Func.GetResource(@"TWFlashOrderStop.HotKeyWindow.k007");
                s[3] = Func.GetResource(@"TWFlashOrderStop.HotKeyWindow.k008");
                s[4] = Func.GetResource(@"TWFlashOrderStop.HotKeyWindow.k009");
                s[5] = Func.GetResource(@"TWFlashOrderStop.HotKeyWindow.k010");
                s[6] = Func.GetResource(@"TWFlashOrderStop.HotKeyWindow.k011");
                s[7] = Func.GetResource(@"TWFlashOrderStop.HotKeyWindow.k012");
                s[8] = Func.GetResource(@"TWFlashOrderStop.HotKeyWindow.k013");
                #endregion
                #region 讀取熱鍵設定
                if (strHotKey != null && strHotKey != "")
                {
                    // For "F1,0,False|F2,1,True|" the split gives "F1,0,False", "F2,1,True" and a
                    // trailing empty entry, which is skipped. Each kept entry becomes a row with
                    // field 0 as its key and field 2 parsed as Check ("True" gives true). Field 1
                    // is ignored because Method is taken from i. An entry with fewer than three
                    // fields throws at sTemps[2]; the outer catch logs it, and no further rows are
                    // added.
                    string[] s1 = strHotKey.Split('|');
                    for (int i = 0; i < s1.Length; i++)
                    {
                        if (s1[i] != null && s1[i] != "")//null error
                        {
                            // s holds nine names, so entries past the ninth are ignored.
                            if (i >= 9) // out of range.
                                break;
                            string[] sTemps = s1[i].Split(',');
                            bool bState = false;
                            bool.TryParse(sTemps[2], out bState);
                            ColumnData c1 = new ColumnData(s[i], sTemps[0], bState, i);
                            colDatas.Add(c1);
                        }
                    }
                }
                else //if no HotKey set ,read default.
                {
                    hot[0] = "F1";
                    hot[1] = "F2";
                    hot[2] = "F3";
                    hot[3] = "F4";
                    hot[4] = "F5";
                    hot[5] = "F6";
                    hot[6] = "F7";
                    hot[7] = "F8";
                    hot[8] = "F9";
                    // Only rows whose resource name is non-empty are added, so a missing resource
                    // leaves that action out of the grid.
                    for (int i = 0; i < s.Length; i++)
                    {
                        if (s[i] != null && s[i] != "")//null error
                        {
                            ColumnData c1 = new ColumnData(s[i], hot[i], false, i);
                            colDatas.Add(c1);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }
        /// <summary>
        /// Static, so every SettingWindow shares one list. The constructor empties it before
        /// appending, and OK, Cancel and the title-bar close also clear it, so no window shows a
        /// row twice.
        /// </summary>
        public static ObservableCollection<ColumnData> colDatas = new ObservableCollection<ColumnData>();
        private OrderBox parent;
        /// <summary>
        /// Row names by position, filled in the constructor and again by ResetSettingBtn_Click.
        /// </summary>
        private string[] s = new string[9];
        /// <summary>
        /// Default keys F1 to F9, filled only when the hotkey string is empty or null.
        /// </summary>
        private string[] hot = new string[9];
        #region 設定字型大小變數 dcok EnableFontSize choise FontSize
        /// <summary>
        /// Font-size state that only the constructor reads and writes.
        /// </summary>
        string DockTraderFontsizeString = "11";
        int DockTraderFontsizeInt = 11;
        string EnableFontSize = "0";
        #endregion
        /// <summary>
        ///     註冊視窗事件
        /// </summary>
        /// <param name="e"> 事件引數</param>
        private void win_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Keys are captured only on the hotkey tab with a row selected, so typing
                // elsewhere never becomes a hotkey; auto-repeat is ignored, so holding a key
                // assigns it once.
                if (maintab.SelectedItem != HotKeyTab)
                    return;
                if (myDataGrid.SelectedIndex < 0) //If no row selected ==-1
                    return;
                if (e.IsRepeat) // Repeated key
                    return;
                #region Convert
                // OrderBox's shared converter turns the Key into text such as "F5", the same form
                // that HotKey holds and OK saves.
                string _key = OrderBox.keyConverter.ConvertToString(e.Key);
                #endregion
                // While an IME is active, WPF reports Key.ImeProcessed instead of the real key.
                // The user is asked to switch input, and the selection is cleared so that no
                // further key is captured.
                if (_key == "ImeProcessed")
                {
                    new DialogWindow(false)
                    {
                        Owner = GetWindow(this),
                        txtBlock1 = { Text = Func.GetResource(@"TWFlashOrderStop.HotKeyWindow.k014", "中文輸入法無法設定熱鍵，請調整為英文輸入法重新設定") },
                        checkBox = { Visibility = Visibility.Collapsed },
                        btn_no = { Visibility = Visibility.Collapsed },
                        btn_ok = { Margin = new Thickness { Bottom = 0, Left = 0, Right = 0, Top = -15 }, HorizontalAlignment = HorizontalAlignment.Center }
                    }.ShowDialog();
                    myDataGrid.SelectedIndex = -1;
                    return;
                }
                // A key held by a different row is refused; the selected row's own key passes, so
                // reassigning it changes nothing. Example: with row 2 selected, pressing F1 while
                // row 0 holds F1 shows the duplicate message and leaves row 2 as it was.
                for (int i = 0; i < colDatas.Count; i++)
                {
                    if (myDataGrid.SelectedIndex != i && colDatas[i].HotKey == _key) //重複按鍵
                    {
                        new DialogWindow(false)
                        {
                            Owner = GetWindow(this),
                            txtBlock1 = { Text = Func.GetResource(@"TWFlashOrderStop.k026","熱鍵設定重複")},
                            checkBox = { Visibility = Visibility.Collapsed },
                            btn_no = { Visibility = Visibility.Collapsed },
                            btn_ok = { Margin = new Thickness { Bottom = 0, Left = 0, Right = 0, Top = -15 }, HorizontalAlignment = HorizontalAlignment.Center }
                        }.ShowDialog();
                        return;
                    }
                }
                // Setting HotKey raises PropertyChanged, so the grid shows the new key; nothing is
                // stored until OK.
                colDatas[myDataGrid.SelectedIndex].HotKey = _key;
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
        }
        #endregion
        #region 按鈕與標題列事件
        /// <summary>
        ///     取消按鈕的事件
        /// </summary>
        /// <param name="sender"> 控制項</param>
        /// <param name="e"> 事件引數</param>
        private void btn_no_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the shared in-memory rows are discarded; stored settings stay untouched, so
                // the next window rebuilds its rows from them.
                colDatas.Clear();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            Close();
        }
        /// <summary>
        ///     確定按鈕事件
        /// </summary>
        /// <param name="sender"> 控制項</param>
        /// <param name="e"> 事件引數</param>
        private void btn_ok_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Each row appends "HotKey,Method,Check|"; for example, rows F1/0/false and
                // F2/1/true give "F1,0,False|F2,1,True|", which is the format the constructor
                // parses.
                string strHotKey = "";
                for (int i = 0; i < colDatas.Count; i++)//Save to DB
                {
                    if (colDatas[i] != null)
                    {
                        strHotKey += colDatas[i].HotKey + "," + colDatas[i].Method + "," + colDatas[i].Check + "|";
                    }
                }

                // The whole string goes out as a message so that receivers get the new hotkeys at
                // once; the property write below stores it for later windows.
                Func.SendMessage(this, Define.MessageType.Space, strHotKey, "TWFlashOrderStop.HotKey.Changed");//update hotkey on the runtime
                Func.SetAppCommonProperty("TWFlashOrderStop_HotKeySetting", strHotKey, false);
                if (cbMouseInLock.IsChecked == true)
                    Func.SetAppCommonProperty("TWFlashOrderStop_MouseInLock", "1", false);//Save to DB
                else
                    Func.SetAppCommonProperty("TWFlashOrderStop_MouseInLock", "0", false);//Save to DB
                // A checked box hides the parent's stop grid. With no parent, the ?. calls are
                // skipped and only the property is stored.
                if (cbHideStop.IsChecked == true)
                {
                    parent?.StopGridVisibility(false);
                    Func.SetAppCommonProperty("TWFlashOrderStop_HideStop", "1", false);//Save to DB
                }
                else
                {
                    parent?.StopGridVisibility(true);
                    Func.SetAppCommonProperty("TWFlashOrderStop_HideStop", "0", false);//Save to DB
                }
                if (cbEnableDoubleClickOrder.IsChecked == true)
                    Func.SetAppCommonProperty("TWFlashOrder_EnableDoubleClickOrder", "1", false);
                else
                    Func.SetAppCommonProperty("TWFlashOrder_EnableDoubleClickOrder", "0", false);

                parent?.WriteUserSetting();
                // Clearing before Close leaves the shared list empty for the next window. Close
                // sits outside the try, so the window closes even if saving throws.
                colDatas.Clear();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
            Close();
        }
        /// <summary>
        ///     修改範本的方法
        /// </summary>
        public override void OnApplyTemplate()
        {
            // Template parts may be absent, so each lookup is null-checked before its handler is
            // attached. The close part runs btn_no_Click, so closing from the title bar discards
            // edits just as Cancel does.
            var close = GetTemplateChild("PART_Close") as Button;
            if (close != null)
                {
                close.Click += btn_no_Click;
            }
            var bdr = GetTemplateChild("PART_TITLEBAR") as Border;
            if (bdr != null)
            {
                bdr.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
        }
        /// <summary>
        ///     標題列的事件，將滑鼠移到標題列按住左鍵的事件方法
        /// </summary>
        /// <param name="sender"> 控制項</param>
        /// <param name="e"> 事件引數</param>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be down, which is guaranteed inside this
            // MouseLeftButtonDown handler.
            DragMove();
        }
        #endregion

        /// <summary>
        /// Reset updates the existing rows in place instead of rebuilding colDatas, so the grid
        /// refreshes through PropertyChanged; nothing is saved until OK.
        /// </summary>
        private void ResetSettingBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                s[0] = Func.GetResource(@"TWFlashOrderStop.HotKeyWindow.k005");
                s[1] = Func.GetResource(@"TWFlashOrderStop.HotKeyWindow.k006");
                s[2] = Func.GetResource(@"TWFlashOrderStop.HotKeyWindow.k007");
                s[3] = Func.GetResource(@"TWFlashOrderStop.HotKeyWindow.k008");
                s[4] = Func.GetResource(@"TWFlashOrderStop.HotKeyWindow.k009");
                s[5] = Func.GetResource(@"TWFlashOrderStop.HotKeyWindow.k010");
                s[6] = Func.GetResource(@"TWFlashOrderStop.HotKeyWindow.k011");
                s[7] = Func.GetResource(@"TWFlashOrderStop.HotKeyWindow.k012");
                s[8] = Func.GetResource(@"TWFlashOrderStop.HotKeyWindow.k013");
                // Reads the default value of the hotkey property, not the user's stored value.
                string strHotKey = (string)Func.GetAppCommonDefaultProperty("TWFlashOrderStop_HotKeySetting", "");
                #region 設定顯示
                if (strHotKey != null && strHotKey != "")
                {
                    string[] s1 = strHotKey.Split('|');
                    for (int i = 0; i < s1.Length; i++)
                    {
                        if (s1[i] != null && s1[i] != "")
                        {
                            // Entries are matched to rows by position, so entry i overwrites
                            // colDatas[i] and the list must already hold that many rows. If it
                            // does not, the index throws and the catch logs it, and the rows
                            // changed before that stay changed.
                            if (i == 9) // out of range 
                                break;
                            string[] sTemps = s1[i].Split(',');
                            bool bState = false;
                            bool.TryParse(sTemps[2], out bState);
                            colDatas[i].HotKey = sTemps[0];
                            colDatas[i].Check = bState;
                        }
                    }
                }
                else
                {
                    hot[0] = "F1";
                    hot[1] = "F2";
                    hot[2] = "F3";
                    hot[3] = "F4";
                    hot[4] = "F5";
                    hot[5] = "F6";
                    hot[6] = "F7";
                    hot[7] = "F8";
                    hot[8] = "F9";
                    // Loops over existing rows only; hot's nine slots match the nine rows at most.
                    for (int i = 0; i < colDatas.Count; i++)
                    {
                        colDatas[i].HotKey = hot[i];
                        colDatas[i].Check = false;
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Exception, this, new[] { ex.Message + Environment.NewLine + ex.StackTrace });
            }
        }

    }
    #region 類別
    /// <summary>
    ///     熱鍵設定的類別
    /// </summary>
    public class ColumnData : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields. Each setter raises PropertyChanged only when the value differs, so
        /// assigning the same key again causes no grid update.
        /// </summary>
        private bool _Check;
        private string _Name;
        private string _HotKey;
        private int _Method;
        
        #region INotifyPropertyChanged的宣告
        /// <summary>
        ///     屬性改變的宣告
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        ///     通知屬性的更新
        /// </summary>
        /// <param name="propName"> 要通知的屬性名稱</param>
        protected void Notify(string propName)
        {
            // PropertyChanged is null while nothing subscribes; the check skips raising it then.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
            }
        }
        #endregion
        /// <summary>
        ///     熱鍵設定的產生類別
        /// </summary>
        /// <param name="name"> 名稱字串</param>
        /// <param name="hotkey"> 熱鍵字串</param>
        /// <param name="check"> CheckBox</param>
        /// <param name="method"> 啟用方式</param>
        public ColumnData(string name, string hotkey, bool check, int method)
        {
            // Set through the setters, but no handler can be attached yet, so no listener sees
            // these events.
            Name = name;
            HotKey = hotkey;
            Check = check;
            Method = method;
        }
        /// <summary>
        ///     checkbox Checked的propertychanged
        /// </summary>
        public bool Check
        {
            // get方法：返回屬性中儲存的值
            get { return _Check; }

            // set方法：set訪問器的內建引數value表示要設定的值
            set
            {
                if (_Check != value)
                {
                    _Check = value;
                    Notify("Check");
                }
            }
        }
        /// <summary>
        ///     交易按鍵
        /// </summary>
        public string HotKey
        {
            // get方法：返回屬性中儲存的值
            get { return _HotKey; }

            // set方法：set訪問器的內建引數value表示要設定的值
            set
            {
                if (_HotKey != value)
                {
                    _HotKey = value;
                    Notify("HotKey");
                }
            }
        }

        /// <summary>
        ///     交易按鍵名稱
        /// </summary>
        public string Name
        {
            // get方法：返回屬性中儲存的值
            get { return _Name; }

            // set方法：set訪問器的內建引數value表示要設定的值
            set
            {
                if (_Name != value)
                {
                    _Name = value;
                    Notify("Name");
                }
            }
        }

        /// <summary>
        /// The row's position when it was created (0 to 8), written as the middle field of the
        /// saved string.
        /// </summary>
        public int Method
        {
            // get方法：返回屬性中儲存的值
            get { return _Method; }

            // set方法：set訪問器的內建引數value表示要設定的值
            set
            {
                if (_Method != value)
                {
                    _Method = value;
                    Notify("Method");
                }
            }
        }
    }
    #endregion
}
