/*
 * Runs a withdrawal-request form that collects an account, a currency, a bank account, an amount
 * and a password, checks them, and leaves the chosen values in public fields for the owning
 * control to read after the window hides. Choosing an account rebuilds the currency list. Choosing
 * a currency looks up the parent's margin data and registered bank accounts and fills the bank
 * list. Close, Cancel and a successful Apply all re-enable parent.MainGrid and hide the window
 * rather than closing it, so the same instance can be shown again. isResult tells the caller which
 * of these happened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Documents;
using System.Windows.Controls;
using TCoreAPI;
using I4Framework;
using static I4Framework.Define;

namespace TWFundQuery
{
    /// <summary>
    /// FundPreApplyWindow.xaml 的互動邏輯
    /// </summary>
    public partial class FundPreApplyWindow : System.Windows.Window
    {
        /// <summary>
        /// Read by the caller after the window hides: true means the fields below hold an accepted
        /// request; close, cancel and an exception during Apply leave it false.
        /// </summary>
        public bool isResult = false;
        /// <summary>
        /// Tracks the lock icon; it starts false to match the unlocked image loaded in the
        /// constructor, and only the icon click changes it.
        /// </summary>
        public bool isLocked = false;

        /// <summary>
        /// These output fields are written only by ButtonEnter_Click; when a combo has no selection
        /// its field keeps whatever value it held before.
        /// </summary>
        public string strAccount = "";
        public string strCurrency = "";
        public string strBankAccount = "";
        public decimal dMoney = 0;
        public string strPassword = "";

        /// <summary>
        /// Owning control: it supplies MainGrid, which is re-enabled on every exit, and the margin
        /// and bank-account maps read when the currency changes.
        /// </summary>
        private UserControl1 parent;

        /// <summary>
        /// Stays 11 when font scaling is enabled but the FontSize setting is not "1", "2" or "3".
        /// </summary>
        private double dbFontsize = 11;

        /// <summary>
        /// This prefix starts every currency Tag ("prefix-CODE"), which in turn becomes part of the
        /// margin-map key and is compared with bank records' OBCHT-Currency text.
        /// </summary>
        string strDomestic = Func.GetResource("TWFundQuery.k01", "國內").ToString();
        string strForeign = Func.GetResource("TWFundQuery.k02", "國外").ToString();

        public FundPreApplyWindow(UserControl1 userControl1)
        {
            // Must run first, since every named control used below is created by it.
            this.InitializeComponent();

            try
            {
                // Scaling is on when EnableFontSize is "1", which is also its default; FontSize
                // "1", "2" and "3" pick the small, medium and large sizes, whose defaults are 11,
                // 13 and 15.
                if (Func.GetAppGlobalPermanentData("EnableFontSize", "1", true).ToString() == "1")
                {
                    string strFontsize = Func.GetAppGlobalPermanentData("FontSize", "2", false).ToString();
                    if (strFontsize == "1")
                    {
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString(), out dbFontsize);
                    }
                    else if (strFontsize == "2")
                    {
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString(), out dbFontsize);
                    }
                    else if (strFontsize == "3")
                    {
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString(), out dbFontsize);
                    }
                    this.FontSize = dbFontsize;
                    this.TitleApplyDate.FontSize = dbFontsize;
                    this.TitleAccount.FontSize = dbFontsize;
                    this.TitleCurrency.FontSize = dbFontsize;
                    this.TitleExcessEquity.FontSize = dbFontsize;
                    this.TitleMoney.FontSize = dbFontsize;
                    this.EndMoney.FontSize = dbFontsize;
                    this.TitleBankAccount.FontSize = dbFontsize;
                    this.TitlePwd.FontSize = dbFontsize;
                    this.ButtonEnter.FontSize = dbFontsize;
                    this.ButtonCancel.FontSize = dbFontsize;
                    this.TitleMoney.FontSize = dbFontsize;
                    this.EndMoney.FontSize = dbFontsize;
                    this.Money.FontSize = dbFontsize;
                    this.textblockDateTime.FontSize = dbFontsize;
                }

                // If anything above throws, the catch skips this assignment, and the handlers that
                // test parent for null then do nothing.
                this.parent = userControl1;

                this.TitleApplyDate.Text = Func.GetResource("TWFundQuery.FundPreApplyWindow.Title.k01", "申請日").ToString();
                this.TitleAccount.Text = Func.GetResource("TWFundQuery.FundPreApplyWindow.Title.k02", "帳號").ToString();
                this.TitleCurrency.Text = Func.GetResource("TWFundQuery.FundPreApplyWindow.Title.k03", "幣別").ToString();
                this.TitleExcessEquity.Text = Func.GetResource("TWFundQuery.FundPreApplyWindow.Title.k04", "可出金保證金").ToString();
                this.TitleMoney.Text = Func.GetResource("TWFundQuery.FundPreApplyWindow.Title.k05", "提領金額").ToString();
                this.EndMoney.Text = Func.GetResource("TWFundQuery.FundPreApplyWindow.Title.k051", "元").ToString();
                this.TitleBankAccount.Text = Func.GetResource("TWFundQuery.FundPreApplyWindow.Title.k06", "轉入銀行帳號").ToString();
                this.TitlePwd.Text = Func.GetResource("TWFundQuery.FundPreApplyWindow.Title.k07", "密碼").ToString();
                this.ButtonEnter.Content = Func.GetResource("TWFundQuery.FundPreApplyWindow.Button.k01", "申請").ToString();
                this.ButtonCancel.Content = Func.GetResource("TWFundQuery.FundPreApplyWindow.Button.k02", "取消").ToString();

                // Text for the loading overlay; while border_loading is visible, ButtonEnter_Click
                // ignores clicks.
                this.Loading.Text = Func.GetResource("TWFundQuery.FundPreApplyWindow.Loading.k01", "銀行帳號查詢中，無法點擊預約按鍵").ToString();

                // The apply date is always today, formatted as the current culture's short date.
                textblockDateTime.Text = DateTime.Today.ToShortDateString();

                // The unlocked image matches isLocked starting as false.
                acclockimage.Source = Func.GetImageFromFile(this,
                                Prop.AppRootPath + Prop.AppCulture + "/Dictionaries/Images/unlock_blue.png",
                                System.Drawing.Imaging.ImageFormat.Png, true);

                // The buttons take ButtonFontSize (default 24) and override the scaled size set
                // above; the loading text is 4 smaller, so 24 gives 20.
                double dbFontsize2 = 24;
                double.TryParse(Func.GetAppCommonProperty("ButtonFontSize", "24").ToString(), out dbFontsize2);
                this.ButtonEnter.FontSize = dbFontsize2;
                this.ButtonCancel.FontSize = dbFontsize2;
                this.Loading.FontSize = dbFontsize2 - 4;


                // Inputs start disabled; comboAccount_SelectionChanged enables them once a valid
                // account is selected.
                Money.IsEnabled = false;
                Money.Text = "";
                comboCurrency.IsEnabled = false;
                comboBankAccount.IsEnabled = false;
                comboAccount.IsEnabled = false;

                // When the main window is minimized or hidden there is nothing useful to centre
                // on, so the screen is used instead.
                if (System.Windows.Application.Current.MainWindow.WindowState == WindowState.Minimized)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                else if (System.Windows.Application.Current.MainWindow.Visibility == Visibility.Hidden)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                else
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }
            }
            catch (Exception oException)
            {
                // Errors are only logged; the window still exists with whatever setup finished
                // before the failure.
                Func.SystemLogger(LogStatus.ERROR, this, new string[]
                {
                    oException.Message + Environment.NewLine + oException.StackTrace
                });
            }
        }

        /// <summary>
        /// Wires the custom template's close button and title bar; if a part is missing from the
        /// template, that hook is skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button btn = this.GetTemplateChild("PART_Close") as Button;
                if (btn != null)
                {
                    btn.Click += new RoutedEventHandler(btn_close_Click);
                }

                Border bdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (bdr != null)
                {
                    bdr.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
                }
            }
            catch (Exception oException)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[]
                {
                    oException.Message + Environment.NewLine + oException.StackTrace
                });
            }
        }

        void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the custom title bar drag the window; WPF requires the left button to be down,
            // which this handler guarantees.
            this.DragMove();
        }
        void btn_close_Click(object sender, RoutedEventArgs e)
        {
            // Closing from the title bar counts as a cancel.
            this.isResult = false;
            parent.MainGrid.IsEnabled = true;
            // Hide keeps the instance and its fields readable by the caller; a closed WPF window
            // cannot be shown again.
            this.Hide();
        }

        private void ButtonEnter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Apply is ignored while the bank-account lookup overlay is showing.
                if (border_loading.Visibility == Visibility.Visible)
                {
                    return;
                }

                if (parent == null)
                {
                    return;
                }

                int iErrorCode = 0;
                // Set before the checks: if validation fails, the window stays open with this
                // still true until Cancel or a later Apply changes it.
                this.isResult = true;
                // Tag holds the value to submit and Content the display text; a null Tag throws
                // here, which the catch turns into isResult false and a hidden window.
                ComboBoxItem cbi = this.comboAccount.SelectedItem as ComboBoxItem;
                if (cbi != null)
                {
                    this.strAccount = cbi.Tag.ToString();
                }

                cbi = this.comboCurrency.SelectedItem as ComboBoxItem;
                if (cbi != null)
                {
                    this.strCurrency = cbi.Tag.ToString();
                }

                cbi = this.comboBankAccount.SelectedItem as ComboBoxItem;
                if (cbi != null)
                {
                    this.strBankAccount = cbi.Tag.ToString();
                }

                // A failed parse leaves dMoney at 0, so "abc" and "" both give error 4, as does
                // "-5".
                Decimal.TryParse(this.Money.Text, out this.dMoney);
                // The password is copied out and the box emptied, so the box is blank the next
                // time the window is shown.
                this.strPassword = this.PwdBox.Password;
                this.PwdBox.Password = "PWD";
                this.PwdBox.Password = "";

                // Only the first failing check is reported: with no bank account and a zero amount
                // the code is 3. An empty bank account also comes from the "no registered account"
                // placeholder, whose Tag is "".
                if (strAccount == "")
                {
                    iErrorCode = 1;
                }
                else if (strCurrency == "")
                {
                    iErrorCode = 2;
                }
                else if (strBankAccount == "")
                {
                    iErrorCode = 3;
                }
                else if (dMoney <= 0)
                {
                    iErrorCode = 4;
                }
                else if (strPassword == "")
                {
                    iErrorCode = 5;
                }

                if (iErrorCode != 0)
                {
                    // A fixed 300x150 message box owned by this window, with only the OK button
                    // showing; ShowDialog blocks until it is dismissed, then the return keeps this
                    // form open for correction.
                    TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                    dialog.SizeToContent = SizeToContent.Manual;
                    dialog.Height = 150;
                    dialog.Width = 300;
                    dialog.checkBox.Visibility = Visibility.Hidden;
                    dialog.Owner = Window.GetWindow(this);
                    dialog.btn_no.Visibility = Visibility.Hidden;
                    switch (iErrorCode)
                    {
                        case 1:
                            dialog.txtBlock1.Text = Func.GetResource("TWFundQuery.FundPreApplyWindow.Error.k01", "沒有選擇帳號").ToString();
                            break;
                        case 2:
                            dialog.txtBlock1.Text = Func.GetResource("TWFundQuery.FundPreApplyWindow.Error.k02", "沒有選擇幣別").ToString();
                            break;
                        case 3:
                            dialog.txtBlock1.Text = Func.GetResource("TWFundQuery.FundPreApplyWindow.Error.k03", "沒有選擇銀行帳號").ToString();
                            break;
                        case 4:
                            dialog.txtBlock1.Text = Func.GetResource("TWFundQuery.FundPreApplyWindow.Error.k04", "輸入金額錯誤").ToString();
                            break;
                        case 5:
                            dialog.txtBlock1.Text = Func.GetResource("TWFundQuery.FundPreApplyWindow.Error.k05", "沒有輸入密碼").ToString();
                            break;
                    }
                    dialog.Topmost = true;
                    dialog.ShowDialog();
                    return;
                }
            }
            catch (Exception oException)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[]
                {
                    oException.Message + Environment.NewLine + oException.StackTrace
                });
                // After an exception the request is treated as not accepted, and control falls
                // through to re-enable the parent and hide.
                this.isResult = false;
            }

            // Reached only with valid input or after a caught exception.
            parent.MainGrid.IsEnabled = true;
            this.Hide();
        }

        public void acclockimage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (isLocked == true)
                {
                    // The image is picked from the state before the flip: a locked icon becomes
                    // unlocked and isLocked turns false.
                    acclockimage.Source = Func.GetImageFromFile(this,
                                Prop.AppRootPath + Prop.AppCulture + "/Dictionaries/Images/unlock_blue.png",
                                System.Drawing.Imaging.ImageFormat.Png, true);
                }
                else
                {
                    acclockimage.Source = Func.GetImageFromFile(this,
                                Prop.AppRootPath + Prop.AppCulture + "/Dictionaries/Images/lock_red.png",
                                System.Drawing.Imaging.ImageFormat.Png, true);
                }
                isLocked = !isLocked;
            }
            catch (Exception oException)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[]
                {
                    oException.Message + Environment.NewLine + oException.StackTrace
                });
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Same as the title-bar close: no result, parent re-enabled, window hidden for reuse.
            this.isResult = false;
            parent.MainGrid.IsEnabled = true;
            this.Hide();
        }

        public void comboAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (parent == null)
                {
                    return;
                }

                // Clearing drops any selection, which raises comboCurrency_SelectionChanged with
                // no item and shows "--"; SelectedIndex then reads -1, so the clamp below yields
                // 0.
                comboCurrency.Items.Clear();
                Money.IsEnabled = true;
                comboCurrency.IsEnabled = true;
                comboBankAccount.IsEnabled = true;
                // Re-enables the account combo too, because the no-account branch below disables
                // it.
                comboAccount.IsEnabled = true;

                int iIndex = comboCurrency.SelectedIndex;
                iIndex = iIndex < 0 ? 0 : iIndex;

                ComboBoxItem cbi = this.comboAccount.SelectedItem as ComboBoxItem;

                if (cbi != null && cbi.Tag != null)
                {
                    string strAccount = cbi.Tag.ToString();

                    //初始化幣別comboCurrency
                    string strChineseCurrency = Func.GetResource("TWFundQuery.Currency.Content", "台幣TWD,美金USD,人民幣CNY,日圓JPY").ToString();
                    // Display names and codes are separate comma lists paired by position; the
                    // loop below runs over the display list, so the code list needs at least as
                    // many entries.
                    string strEnglishCurrency = Func.GetResource("TWFundQuery.Currency.Tag", "TWD,USD,CNY,JPY").ToString();

                    string[] strChineseCurrencys = strChineseCurrency.Split(',');
                    string[] strEnglishCurrencys = strEnglishCurrency.Split(',');

                    List<string> clsChineseCurrency = new List<string>(); ;
                    List<string> clsEnglishCurrency = new List<string>();

                    for (int i = 0; i < strChineseCurrencys.Length; i++)
                    {
                        clsChineseCurrency.Add(strChineseCurrencys[i]);
                    }
                    for (int i = 0; i < strEnglishCurrencys.Length; i++)
                    {
                        clsEnglishCurrency.Add(strEnglishCurrencys[i]);
                    }

                    for (int i = 0; i < clsChineseCurrency.Count; i++)
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        // Only the domestic prefix is used: with the default lists the USD entry
                        // gets Tag strDomestic + "-USD" and Content strDomestic + "-" plus its
                        // display name.
                        item.Tag = strDomestic + "-" + clsEnglishCurrency[i];
                        item.Content = strDomestic + "-" + clsChineseCurrency[i];
                        comboCurrency.Items.Add(item);
                    }


                    // Selecting a currency raises comboCurrency_SelectionChanged, which loads the
                    // margin figure and the bank accounts.
                    comboCurrency.SelectedIndex = iIndex;
                }
                else
                {
                    // With no usable account, all inputs are disabled and the first account is
                    // selected if one exists. That re-enters this handler unless index 0 is
                    // already selected, in which case the inputs stay disabled.
                    Money.IsEnabled = false;
                    Money.Text = "";
                    comboCurrency.IsEnabled = false;
                    comboBankAccount.IsEnabled = false;
                    comboAccount.IsEnabled = false;
                    if (comboAccount.Items.Count > 0)
                    {
                        comboAccount.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception oException)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[]
                {
                    oException.Message + Environment.NewLine + oException.StackTrace
                });
            }
        }

        public void comboCurrency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (parent == null)
                {
                    return;
                }

                ComboBoxItem cbi = this.comboCurrency.SelectedItem as ComboBoxItem;

                // Any change of currency rebuilds the bank list and clears the typed amount.
                comboBankAccount.Items.Clear();
                comboBankAccount.IsEnabled = true;
                Money.IsEnabled = true;
                Money.Text = "";

                if (cbi != null && cbi.Tag != null)
                {
                    ComboBoxItem cbiAcc = this.comboAccount.SelectedItem as ComboBoxItem;
                    if (cbiAcc != null && cbiAcc.Tag != null)
                    {
                        string strAccount = cbiAcc.Tag.ToString();
                        string strCurrency = cbi.Tag.ToString();


                        //可出金保證金
                        if (parent.m_mapAcc2MarginData.ContainsKey(strAccount + "-" + strCurrency))
                        {
                            // The margin map key is account Tag + "-" + currency Tag; for account
                            // "123" and USD this is "123-" + strDomestic + "-USD". The TextBlock
                            // binds to that MarginData, and a missing key shows "--".
                            this.Textblk_ExcessEquity.DataContext = parent.m_mapAcc2MarginData[strAccount + "-" + strCurrency];
                        }
                        else
                        {
                            MarginData marginData1 = new MarginData();
                            marginData1.ExcessEquity = "--";
                            this.Textblk_ExcessEquity.DataContext = marginData1;
                        }

                        //初始化银行账号
                        bool IsBankAccountFound = false;
                        // Bank records are keyed by account alone and then filtered: a record is
                        // kept only when OBCHT + "-" + Currency equals the currency Tag, so its
                        // OBCHT must equal the domestic prefix.
                        if (parent != null && parent.m_mapAcc2ListBankAccountQueryData.ContainsKey(strAccount))
                        {
                            List<string> lbank = new List<string>();
                            foreach (BankAccountQueryData bankaccountquerydata in parent.m_mapAcc2ListBankAccountQueryData[strAccount])
                            {
                                if (bankaccountquerydata.OBCHT + "-" + bankaccountquerydata.Currency == strCurrency)
                                {
                                    //如果銀行帳號有東西才填入
                                    if (!string.IsNullOrWhiteSpace(bankaccountquerydata.BankCode) || !string.IsNullOrWhiteSpace(bankaccountquerydata.BankAccount))
                                    {
                                        // An entry reads "BankCode-BankAccount". Records where
                                        // both parts are blank were skipped above, and lbank keeps
                                        // a code and account repeated across records, such as
                                        // "012-3456", to one item.
                                        string bankaccount = bankaccountquerydata.BankCode + "-" + bankaccountquerydata.BankAccount;
                                        if (!lbank.Contains(bankaccount))
                                        {
                                            lbank.Add(bankaccount);
                                            ComboBoxItem item = new ComboBoxItem();
                                            item.Content = bankaccount;
                                            item.Tag = bankaccount;
                                            comboBankAccount.Items.Add(item);
                                            IsBankAccountFound = true;
                                        }
                                    }
                                }
                            }
                        }

                        //如果沒有搜到資料 就填上 沒有約定銀行帳號
                        if (IsBankAccountFound == false)
                        {
                            // The placeholder has an empty Tag and the combo is locked, so Apply
                            // reports error 3 for this currency.
                            ComboBoxItem item = new ComboBoxItem();
                            item.Content = Func.GetResource("TWFundQuery.FundPreApplyWindow.NoBankAccount", "無約定帳號").ToString(); ;
                            item.Tag = "";
                            comboBankAccount.Items.Add(item);
                            comboBankAccount.IsEnabled = false;
                        }

                        // Picks the first real account or the placeholder.
                        comboBankAccount.SelectedIndex = 0;
                    }
                    else
                    {
                        // With no valid account the margin shows "--" and the bank list stays
                        // empty and disabled.
                        MarginData marginData1 = new MarginData();
                        marginData1.ExcessEquity = "--";
                        this.Textblk_ExcessEquity.DataContext = marginData1;
                        comboBankAccount.IsEnabled = false;
                    }
                }
                else
                {
                    MarginData marginData1 = new MarginData();
                    marginData1.ExcessEquity = "--";
                    this.Textblk_ExcessEquity.DataContext = marginData1;
                }

                // This is a plain string comparison. Amount entry is disabled when there is no
                // margin data or ExcessEquity is exactly "0"; "0.00" or the "--" placeholder leave
                // it enabled.
                MarginData dataContextMarginData = this.Textblk_ExcessEquity.DataContext as MarginData;
                if (dataContextMarginData == null || dataContextMarginData.ExcessEquity == "0")
                {
                    Money.IsEnabled = false;
                }
            }
            catch (Exception oException)
            {
                Func.SystemLogger(LogStatus.ERROR, this, new string[]
                {
                    oException.Message + Environment.NewLine + oException.StackTrace
                });
            }
        }
    }
}
