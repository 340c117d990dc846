/*
 * Runs a modal-style dialog that collects a margin transfer between two trading accounts, one
 * domestic and one foreign, or the reverse. The constructor scales fonts, fills the
 * source-currency list from comma-separated resources, localises labels and shows or hides grid
 * rows by the value of strTCSystemName. Picking a source account goes through
 * comboAccountOut_SelectionChanged, which asks parent to query margin and rebuilds the destination
 * list; UpdateBankAccData then reads parent's maps to show the transferable amount and fill
 * bankAccountData. ButtonEnter_Click validates the inputs, leaves them in public fields with
 * isResult, re-enables parent.MainGrid and hides the window rather than closing it, so the same
 * instance can be shown again.
 */
using I4Framework;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json.Linq;
using TCoreAPI;
using System.Threading;

namespace TWFundQuery
{
    public partial class FundTransferWindow : Window
    {
        /// <summary>
        /// Takes the owning UserControl1, whose account, margin and bank maps feed every later
        /// lookup. The whole body sits in one try block, so a failure part way through is logged
        /// and leaves the window only partly set up instead of throwing to the caller.
        /// </summary>
        public FundTransferWindow(UserControl1 userControl1)
        {
            InitializeComponent();

            try
            {
                // Font scaling applies only when EnableFontSize reads "1", which is also the
                // default when the value is unset.
                String strFontSizeEnable = Func.GetAppGlobalPermanentData("EnableFontSize", "1", true).ToString();
                if (strFontSizeEnable == "1")
                {
                    // FontSize values "1", "2" and "3" choose the small, medium or large common
                    // property. Any other value leaves dbFontsize at its field default of 11. For
                    // example, "3" with no Large property set parses the default "15" and gives
                    // 15. double.TryParse writes 0 to dbFontsize when the text does not parse.
                    String strFontSize = Func.GetAppGlobalPermanentData("FontSize", "2", false).ToString();
                    if (strFontSize == "1")//小
                    {
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString(), out dbFontsize);
                    }
                    else if (strFontSize == "2")//中
                    {
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString(), out dbFontsize);
                    }
                    else if (strFontSize == "3")//大
                    {
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString(), out dbFontsize);
                    }

                    // Each named element is assigned one by one. ButtonEnter and ButtonCancel get
                    // the size here but are given ButtonFontSize again further down, so the later
                    // value is the one that shows.
                    this.FontSize = dbFontsize;
                    TitleApplyDate.FontSize = dbFontsize;
                    TitleAccountIn.FontSize = dbFontsize;
                    TitleAccountOut.FontSize = dbFontsize;
                    TitleMoney.FontSize = dbFontsize;
                    EndMoney.FontSize = dbFontsize;
                    TitleTransfer.FontSize = dbFontsize;
                    TitleMargin.FontSize = dbFontsize;
                    ValueMargin.FontSize = dbFontsize;
                    TitlePwd.FontSize = dbFontsize;
                    ButtonEnter.FontSize = dbFontsize;
                    ButtonCancel.FontSize = dbFontsize;
                    TitleMoney.FontSize = dbFontsize;
                    EndMoney.FontSize = dbFontsize;
                    Money.FontSize = dbFontsize;

                    textblockDateTime.FontSize = dbFontsize;
                }

                // Field initializers run before this constructor body, so strTCSystemName and the
                // default currency strings are already loaded here and may be replaced for
                // CATHAYUAT and CYVEMEX.
                if (strTCSystemName.Equals("CATHAYUAT") || strTCSystemName.Equals("CYVEMEX"))
                {
                    strShowTransferCurrency = Func.GetResource("TWFundQuery.CYVEMEX.Transfer.Currency.Content", "").ToString();
                    strShowTransferCurrencyTag = Func.GetResource("TWFundQuery.CYVEMEX.Transfer.Currency.Tag", "").ToString();
                }

                // Content and Tag are parallel lists: item i is labelled with Content[i] and
                // tagged with Tag[i]. The loop runs over the tag count, so Content must have at
                // least as many entries. For example, Content "A,B" with Tag "TWD,USD" gives two
                // items. An empty tag resource still splits to one empty tag, and that empty tag
                // makes ButtonEnter_Click report error 3.
                String[] arrStrShowTransferCurrency = strShowTransferCurrency.Split(',');
                String[] arrStrShowTransferCurrencyTag = strShowTransferCurrencyTag.Split(',');
                comboCurrency.Items.Clear();
                for (int i = 0; i < arrStrShowTransferCurrencyTag.Length; i++)
                {
                    // The "BaseCurrency" tag is left out of the initial list. RadioBtnIn2Out_Click
                    // leaves it out again, but RadioBtnOut2In_Click adds it back for CATHAYUAT and
                    // CYVEMEX.
                    if (!arrStrShowTransferCurrencyTag[i].Equals("BaseCurrency"))
                    {
                        ComboBoxItem comboBoxItem = new ComboBoxItem();
                        comboBoxItem.Content = arrStrShowTransferCurrency[i];
                        comboBoxItem.Tag = arrStrShowTransferCurrencyTag[i];
                        comboCurrency.Items.Add(comboBoxItem);
                    }
                }
                // The first remaining item becomes the default source currency.
                comboCurrency.SelectedIndex = 0;

                // Any UpdateBankAccData call that runs before this assignment returns at once,
                // because parent is still null.
                parent = userControl1;
                this.Title = Func.GetResource("TWFundQuery.FundTransferWindow.Title.k00", "保證金互轉").ToString();
                TitleApplyDate.Text = Func.GetResource("TWFundQuery.FundTransferWindow.Title.k01", "申請日").ToString();
                TitleAccountIn.Text = Func.GetResource("TWFundQuery.FundTransferWindow.Title.k02", "轉入帳號").ToString();
                TitleAccountOut.Text = Func.GetResource("TWFundQuery.FundTransferWindow.Title.k03", "轉出帳號").ToString();
                TitleMoney.Text = Func.GetResource("TWFundQuery.FundTransferWindow.Title.k05", "轉出").ToString();
                TitleMoneyIn.Text = Func.GetResource("TWFundQuery.FundTransferWindow.Title.k05", "轉入").ToString();
                EndMoney.Text = Func.GetResource("TWFundQuery.FundTransferWindow.Title.k051", "元").ToString();
                TitleTransfer.Text = Func.GetResource("TWFundQuery.FundTransferWindow.Title.k06", "移轉方式").ToString();
                TitlePwd.Text = Func.GetResource("TWFundQuery.FundTransferWindow.Title.k07", "密碼").ToString();
                ButtonEnter.Content = Func.GetResource("TWFundQuery.FundTransferWindow.Button.k01", "申請").ToString();
                ButtonCancel.Content = Func.GetResource("TWFundQuery.FundTransferWindow.Button.k02", "取消").ToString();
                BankAccount.Content = Func.GetResource("TWFundQuery.FundTransferWindow.Button.k03", "銀行帳號").ToString();
                RadioBtnIn2Out.Content = Func.GetResource("TWFundQuery.FundTransferWindow.Button.k04", "內轉外").ToString();
                RadioBtnOut2In.Content = Func.GetResource("TWFundQuery.FundTransferWindow.Button.k05", "外轉內").ToString();
                // The group name is built from this instance's hash code. That keeps the two radio
                // buttons in a group of their own, apart from radio buttons in other
                // FundTransferWindow instances.
                RadioBtnIn2Out.GroupName = RadioBtnOut2In.GroupName = this.GetHashCode().ToString() + "TransferWay";
                // While border_loading is visible, ButtonEnter_Click returns without doing
                // anything. This text is shown in that overlay.
                Loading.Text = Func.GetResource("TWFundQuery.FundTransferWindow.Loading.k01", "銀行帳號查詢中，無法點擊互轉按鍵").ToString();
                textblockDateTime.Text = DateTime.Today.ToShortDateString();
                String[] arrPrecautions = Func.GetResource("TWFundQuery.FundTransferWindow.Warning", "").ToString().Split('　');
                Precautions.Inlines.Add(arrPrecautions[0]);
                for (int i = 1; i < arrPrecautions.Length; i++)
                {
                    Precautions.Inlines.Add(new LineBreak());
                    if (arrPrecautions[i].StartsWith("/"))
                    {
                        Precautions.Inlines.Add("　　");
                        arrPrecautions[i] = arrPrecautions[i].Replace("/", "");
                    }
                    Precautions.Inlines.Add(arrPrecautions[i]);
                }

                // ButtonFontSize, default 24, overrides the scaled size for the two buttons.
                // Loading is drawn 4 points smaller, so 24 gives 20.
                double dFontSize = 24;
                double.TryParse(Func.GetAppCommonProperty("ButtonFontSize", "24").ToString(), out dFontSize);

                ButtonEnter.FontSize = dFontSize;
                ButtonCancel.FontSize = dFontSize;
                Loading.FontSize = (dFontSize - 4);

                // The dialog is centred on the screen when the main window is minimised or hidden,
                // and on its owner otherwise.
                if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                {
                    this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                else
                {
                    if (Application.Current.MainWindow.Visibility == Visibility.Hidden)
                    {
                        this.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                    }
                    else
                    {
                        this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    }
                }

                // Layout per system name. CATHAYUAT and CYVEMEX hide the loading overlay, the
                // bank-account button and rows 2, 4 and 7. HN and HNUAT hide only the overlay, the
                // button and row 2; UpdateBankAccData later decides whether row 7 shows. EVTAVIK
                // and KGIUAT also lock the currency combo and hide row 4. FB and FBUAT add an
                // agreement layout. Every other name hides only row 4 and keeps the overlay as it
                // is, so for those systems the check in ButtonEnter_Click can block submission.
                if (strTCSystemName.Equals("CATHAYUAT") || strTCSystemName.Equals("CYVEMEX"))
                {
                    border_loading.Visibility = Visibility.Collapsed;
                    BankAccount.Visibility = Visibility.Collapsed;
                    gridRow2.Visibility = Visibility.Collapsed;
                    gridRow4.Visibility = Visibility.Collapsed;
                    gridRow7.Visibility = Visibility.Collapsed;
                }
                else if (strTCSystemName == "HN" || strTCSystemName == "HNUAT")
                {
                    border_loading.Visibility = Visibility.Collapsed;
                    BankAccount.Visibility = Visibility.Collapsed;
                    gridRow2.Visibility = Visibility.Collapsed;
                }
                else if (strTCSystemName == "EVTAVIK" || strTCSystemName == "KGIUAT")
                {
                    border_loading.Visibility = Visibility.Collapsed;
                    BankAccount.Visibility = Visibility.Collapsed;
                    gridRow2.Visibility = Visibility.Collapsed;
                    comboCurrency.IsEnabled = false;
                    gridRow4.Visibility = Visibility.Collapsed;
                }
                else if (strTCSystemName == "FB" || strTCSystemName == "FBUAT")
                {
                    // FB layout widens the window to 730 and adds a 300-pixel column to each of
                    // rows 0 to 6. It then shows scrollViewer1 and checkBox1.
                    this.Width = 730;

                    ColumnDefinition columnDefinition = new ColumnDefinition();
                    columnDefinition.Width = new GridLength(300);
                    this.gridRow0.ColumnDefinitions.Add(columnDefinition);

                    columnDefinition = new ColumnDefinition();
                    columnDefinition.Width = new GridLength(300);
                    this.gridRow1.ColumnDefinitions.Add(columnDefinition);

                    columnDefinition = new ColumnDefinition();
                    columnDefinition.Width = new GridLength(300);
                    this.gridRow2.ColumnDefinitions.Add(columnDefinition);

                    columnDefinition = new ColumnDefinition();
                    columnDefinition.Width = new GridLength(300);
                    this.gridRow3.ColumnDefinitions.Add(columnDefinition);

                    columnDefinition = new ColumnDefinition();
                    columnDefinition.Width = new GridLength(300);
                    this.gridRow4.ColumnDefinitions.Add(columnDefinition);

                    columnDefinition = new ColumnDefinition();
                    columnDefinition.Width = new GridLength(300);
                    this.gridRow5.ColumnDefinitions.Add(columnDefinition);

                    columnDefinition = new ColumnDefinition();
                    columnDefinition.Width = new GridLength(300);
                    this.gridRow6.ColumnDefinitions.Add(columnDefinition);

                    scrollViewer1.Visibility = Visibility.Visible;
                    checkBox1.Visibility = Visibility.Visible;
                    // Apply is enabled only while checkBox1 is checked; checkBox1_Click keeps the
                    // two in step afterwards.
                    ButtonEnter.IsEnabled = checkBox1.IsChecked.Value;

                    border_loading.Visibility = Visibility.Collapsed;
                    BankAccount.Visibility = Visibility.Collapsed;
                    gridRow2.Visibility = Visibility.Collapsed;
                    comboCurrency.IsEnabled = false;
                    gridRow4.Visibility = Visibility.Collapsed;
                    gridRow7.Visibility = Visibility.Collapsed;
                }
                else
                {
                    gridRow4.Visibility = Visibility.Collapsed;
                }

                // Only CATHAYUAT and CYVEMEX get a manual refresh button for the transferable
                // amount.
                if (strTCSystemName == "CYVEMEX" || strTCSystemName == "CATHAYUAT")
                {
                    btn_query.Visibility = Visibility.Visible;
                }
            }
            catch (Exception exception)
            {
                // Constructor failures are logged at Info level with the stack trace and not
                // rethrown.
                Func.SystemLogger(Define.LogStatus.Info, this, exception.Message + Environment.NewLine + exception.StackTrace);
            }
        }

        /// <summary>
        /// isResult is false after close, cancel or an exception in ButtonEnter_Click, and true
        /// when ButtonEnter_Click hides the window normally.
        /// </summary>
        public bool isResult;
        /// <summary>
        /// The account and currency strings are copied from the selected items' Tag values in
        /// ButtonEnter_Click. strTransferType is "1" for foreign-to-domestic (RadioBtnOut2In) and
        /// "2" for domestic-to-foreign (RadioBtnIn2Out).
        /// </summary>
        public String strAccountIn = "";
        public String strAccountOut = "";
        public String strCurrency = "";
        public String strCurrencyIn = "";
        public String strTransferType = "";
        /// <summary>
        /// Parsed from Money. It stays 0 when the text doesn't parse, and ButtonEnter_Click rejects
        /// that with error 4.
        /// </summary>
        public Decimal dMoney;
        /// <summary>
        /// BankAccount_Click replaces this with a new dialog each time it runs.
        /// </summary>
        public DialogWindow BankAccountdialog = new DialogWindow(false);
        public String strPassword = "";
        /// <summary>
        /// Written only by UpdateBankAccData. BankAccount_Click shows it as the bank dialog's data,
        /// and ButtonEnter_Click checks its four bank codes for error -1.
        /// </summary>
        private BankAccountData bankAccountData = new BankAccountData();
        private UserControl1 parent;
        private double dbFontsize = 11;
        /// <summary>
        /// Inside UpdateBankAccData a local variable with the same name hides this field.
        /// </summary>
        private String strDomestic = Func.GetResource("TWFundQuery.k01", "國內").ToString();
        private String strForeign = Func.GetResource("TWFundQuery.k02", "國外").ToString();
        /// <summary>
        /// Passed to parent.ADIAccount2AccountContent to build the labels of destination-account
        /// items.
        /// </summary>
        private String strShowAccountType = Func.GetAppCommonDefaultProperty("TWFundQuery_ShowAccountType", "1").ToString();
        private String strShowRegion = Func.GetAppCommonDefaultProperty("TWFundQuery_ShowRegion", "1").ToString();
        private String strShowAccountName = Func.GetAppCommonDefaultProperty("TWFundQuery_ShowAccountName", "1").ToString();
        /// <summary>
        /// Default currency labels and tags. The constructor swaps in the CYVEMEX resources for
        /// CATHAYUAT and CYVEMEX before building the list.
        /// </summary>
        private String strShowTransferCurrency = Func.GetResource("TWFundQuery.Transfer.Currency.Content", "").ToString();
        private String strShowTransferCurrencyTag = Func.GetResource("TWFundQuery.Transfer.Currency.Tag", "").ToString();
        /// <summary>
        /// Chooses every per-system branch in this class. When the value is empty, every comparison
        /// fails and the general branches apply.
        /// </summary>
        private String strTCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();

        // 添加模板應用，取得Template內元件
        public override void OnApplyTemplate()
        {
            try
            {
                Button Obj = this.GetTemplateChild("PART_Close") as Button;
                if (Obj != null)
                {
                    Obj.Click += new RoutedEventHandler(btn_close_Click);
                }
                // 取得TITLE事件
                Border bdr = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (bdr != null)
                {
                    bdr.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
                }
            }
            catch (Exception exception)
            {
                Func.SystemLogger(Define.LogStatus.Info, this, exception.Message + Environment.NewLine + exception.StackTrace);
            }
        }

        /// <summary>
        /// Lets the user drag the window by its templated title bar. DragMove needs the left button
        /// held down, and this handler only runs on a left-button press.
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// The title-bar close button behaves like Cancel: it clears isResult, re-enables the
        /// parent's grid and hides the instance so it can be reused.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            isResult = false;
            parent.MainGrid.IsEnabled = true;
            this.Hide();
        }

        /// <summary>
        /// Gathers the form into the public result fields and runs the checks in order; only the
        /// first failing check is reported. On a failure it shows a message and leaves the window
        /// open. On success or an exception it hides the window.
        /// </summary>
        private void ButtonEnter_Click(object sender, RoutedEventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.Debug, this, "[ButtonEnter_Click] Begin");

            try
            {
                // Nothing happens while the bank-account loading overlay is showing.
                if (border_loading.Visibility == Visibility.Visible)
                {
                    return;
                }

                if (parent == null)
                {
                    return;
                }

                int nErrorCode = 0;
                // isResult is set before validation. A failed check returns with the window still
                // open and this value still true, until a later close or cancel clears it.
                isResult = true;
                // When nothing is selected, strAccountOut, strCurrency and strCurrencyIn keep the
                // values from the last click. strAccountIn alone is cleared first, so a missing
                // destination always shows up as empty.
                ComboBoxItem cbiAccountOut = comboAccountOut.SelectedItem as ComboBoxItem;
                if (cbiAccountOut != null)
                {
                    strAccountOut = cbiAccountOut.Tag.ToString();
                }
                ComboBoxItem cbiCurrency = comboCurrency.SelectedItem as ComboBoxItem;
                if (cbiCurrency != null)
                {
                    strCurrency = cbiCurrency.Tag.ToString();
                }
                ComboBoxItem cbiCurrencyIn = comboCurrencyIn.SelectedItem as ComboBoxItem;
                if (cbiCurrencyIn != null)
                {
                    strCurrencyIn = cbiCurrencyIn.Tag.ToString();
                }
                ComboBoxItem cbiAccountIn = comboAccountIn.SelectedItem as ComboBoxItem;
                strAccountIn = "";
                if (cbiAccountIn!=null)
                {
                    strAccountIn = cbiAccountIn.Tag.ToString();
                }
                // With neither radio button checked, strTransferType keeps its previous value.
                if (RadioBtnOut2In.IsChecked == true)
                {
                    strTransferType = "1";
                }
                else if (RadioBtnIn2Out.IsChecked == true)
                {
                    strTransferType = "2";
                }
                // Text that doesn't parse leaves the amount at 0. For example, a margin display of
                // "--" gives dMargin 0, so any positive amount then fails with error 7.
                Decimal.TryParse(Money.Text, out dMoney);
                Decimal dMargin;
                Decimal.TryParse(ValueMargin.Text, out dMargin);
                // The password is copied out and the box is then written twice, ending empty, so
                // the typed text is held only in strPassword.
                strPassword = PwdBox.Password;
                PwdBox.Password = "PWD";
                PwdBox.Password = "";

                // Error -1 applies only to system names outside the listed families, and only when
                // any of the four bank codes copied by UpdateBankAccData is empty.
                if ((!strTCSystemName.Equals("CYVEMEX") && !strTCSystemName.Equals("CATHAYUAT")
                    && !(strTCSystemName == "HN") && !(strTCSystemName == "HNUAT")
                    && !(strTCSystemName == "EVTAVIK") && !(strTCSystemName == "KGIUAT")
                    && !(strTCSystemName == "FB") && !(strTCSystemName == "FBUAT")) 
                    && (bankAccountData.BankCode == "" || bankAccountData.BankCodeOB == ""
                || bankAccountData.BrokerBankCodeOB == "" || bankAccountData.BrokerBankCode == ""))
                {
                    nErrorCode = -1;
                }
                else if (strAccountOut == "")
                {
                    nErrorCode = 1;
                }
                else if (strAccountIn == "" && !(strTCSystemName == "HN") && !(strTCSystemName == "HNUAT") && !(strTCSystemName == "EVTAVIK") && !(strTCSystemName == "KGIUAT"))
                {
                    nErrorCode = 2;
                }
                else if (strCurrency == "")
                {
                    nErrorCode = 3;
                }
                else if (dMoney <= 0)
                {
                    nErrorCode = 4;
                }
                else if (strPassword == "" && PwdBox.IsVisible == true)
                {
                    nErrorCode = 5;
                }
                else if (strCurrency == strCurrencyIn && strCurrency == "USD" && (strTCSystemName == "HN" || strTCSystemName == "HNUAT"))
                {
                    nErrorCode = 6;
                }
                else if (dMoney > dMargin)
                {
                    nErrorCode = 7;
                }

                // The message dialog is fixed at 300 by 150, has only a confirm button, is owned
                // by this window and blocks until it is dismissed. The return keeps the form open
                // so the user can correct the input.
                if (nErrorCode != 0)
                {
                    TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                    dialog.SizeToContent = SizeToContent.Manual;
                    dialog.Height = 150;
                    dialog.Width = 300;
                    dialog.checkBox.Visibility = Visibility.Collapsed;
                    dialog.Owner = Window.GetWindow(this);
                    dialog.btn_no.Visibility = Visibility.Collapsed;
                    switch (nErrorCode)
                    {
                        case -1:
                            dialog.txtBlock1.Text = Func.GetResource("TWFundQuery.FundTransferWindow.NoBankAccount", "無約定帳號").ToString();
                            break;
                        case 1:
                            dialog.txtBlock1.Text = Func.GetResource("TWFundQuery.FundTransferWindow.Error.k01", "沒有選擇轉出帳號").ToString();
                            break;
                        case 2:
                            dialog.txtBlock1.Text = Func.GetResource("TWFundQuery.FundTransferWindow.Error.k02", "沒有選擇轉入帳號").ToString();
                            break;
                        case 3:
                            dialog.txtBlock1.Text = Func.GetResource("TWFundQuery.FundTransferWindow.Error.k03", "沒有選擇幣別").ToString();
                            break;
                        case 4:
                            dialog.txtBlock1.Text = Func.GetResource("TWFundQuery.FundTransferWindow.Error.k04", "輸入金額錯誤").ToString();
                            break;
                        case 5:
                            dialog.txtBlock1.Text = Func.GetResource("TWFundQuery.FundTransferWindow.Error.k05", "沒有輸入密碼").ToString();
                            break;
                        case 6:
                            dialog.txtBlock1.Text = Func.GetResource("TWFundQuery.FundTransferWindow.Error.k06", "不支援國內美元轉國外美元").ToString();
                            break;
                        case 7:
                            dialog.txtBlock1.Text = Func.GetResource("TWFundQuery.FundTransferWindow.Error.k07", "互轉金額超過可轉金額上限").ToString();
                            break;
                    }
                    dialog.Topmost = true;
                    dialog.ShowDialog();
                    return;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Info, this, ex.Message + Environment.NewLine + ex.StackTrace);
                isResult = false;
            }
            // This is also reached after an exception in the block above, so an error hides the
            // window with isResult false.
            parent.MainGrid.IsEnabled = true;
            this.Hide();
        }

        /// <summary>
        /// Cancel discards the attempt: it clears isResult, re-enables the parent grid and hides
        /// the window.
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            isResult = false;
            parent.MainGrid.IsEnabled = true;
            this.Hide();
        }

        /// <summary>
        /// A change of destination account only needs a refresh, because the bank-account lookup
        /// key in UpdateBankAccData combines the source and destination ids.
        /// </summary>
        public void comboAccountIn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                UpdateBankAccData();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Info, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a real selection change and, with null arguments, from the radio handlers,
        /// Window_IsVisibleChanged and btn_query_Click. parent.QueryMargin gets true only for a
        /// real event. The local transferType uses 1 for domestic-to-foreign and 2 for
        /// foreign-to-domestic, the opposite of strTransferType's codes.
        /// </summary>
        public void comboAccountOut_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Both combos are enabled again here; they are disabled below only when no source
                // account with a Tag is selected.
                comboAccountIn.IsEnabled = true;
                comboAccountOut.IsEnabled = true;

                ComboBoxItem target = comboAccountOut.SelectedItem as ComboBoxItem;
                if (target != null && target.Tag != null)
                {
                    String strAccountID = target.Tag.ToString();
                    int transferType = 1;
                    // An unknown source id or a missing parent returns before the destination list
                    // is rebuilt and before UpdateBankAccData runs.
                    if (parent == null || !parent.m_mapAcc2ADIAccount.ContainsKey(strAccountID))
                    {
                        return;
                    }

                    // Region "2" forces domestic-to-foreign and region "4" forces
                    // foreign-to-domestic. Any other region keeps whichever radio button is
                    // already checked, and if neither is checked transferType stays 1.
                    if (parent.m_mapAcc2ADIAccount[strAccountID].GetStringItem("Region") == "2")//國內
                    {
                        RadioBtnIn2Out.IsChecked = true;
                        transferType = 1;
                    }
                    else if (parent.m_mapAcc2ADIAccount[strAccountID].GetStringItem("Region") == "4")//國外
                    {
                        RadioBtnOut2In.IsChecked = true;
                        transferType = 2;
                    }
                    else 
                    {
                        if (RadioBtnOut2In.IsChecked == true)
                        {
                            transferType = 2;
                        }
                        else if (RadioBtnIn2Out.IsChecked == true)
                        {
                            transferType = 1;
                        }
                    }

                    // The margin query for the new source account is started before the
                    // destination list is rebuilt.
                    parent.QueryMargin(strAccountID, e != null);

                    comboAccountIn.Items.Clear();
                    // Iterates over a copy of the keys. An account is offered when its id is
                    // blank, when arrIgnoreBranch is empty, or when the part of the id before the
                    // first '-' is not in that list. For example, "123-456" is checked as "123".
                    foreach (String strAccountIn in parent.m_mapAcc2ADIAccount.Keys.ToList())
                    {
                        if (string.IsNullOrWhiteSpace(strAccountIn) || parent.arrIgnoreBranch.Count() <= 0 || (!parent.arrIgnoreBranch.Contains(strAccountIn.Split('-')[0])))
                        {
                            ComboBoxItem comboBoxItem = new ComboBoxItem();

                            // Region "6" accounts are always offered. Otherwise only the opposite
                            // region is listed: region "4" for domestic-to-foreign and region "2"
                            // for foreign-to-domestic. Accounts in any other region never appear.
                            if (parent.m_mapAcc2ADIAccount[strAccountIn].GetStringItem("Region").ToString() == "6")
                            {
                                // 一般帳號不做切換
                                comboBoxItem.Content = parent.ADIAccount2AccountContent(parent.m_mapAcc2ADIAccount[strAccountIn], strShowRegion, strShowAccountType);
                                comboBoxItem.Tag = strAccountIn;
                                comboAccountIn.Items.Add(comboBoxItem);
                            }
                            else if (transferType == 1 && parent.m_mapAcc2ADIAccount[strAccountIn].GetStringItem("Region").ToString() == "4")
                            {
                                // 國內<=>國外帳號做切換
                                comboBoxItem.Content = parent.ADIAccount2AccountContent(parent.m_mapAcc2ADIAccount[strAccountIn], strShowRegion, strShowAccountType);
                                comboBoxItem.Tag = strAccountIn;
                                comboAccountIn.Items.Add(comboBoxItem);
                            }
                            else if (transferType == 2 && parent.m_mapAcc2ADIAccount[strAccountIn].GetStringItem("Region").ToString() == "2")
                            {
                                // 國內<=>國外帳號做切換
                                comboBoxItem.Content = parent.ADIAccount2AccountContent(parent.m_mapAcc2ADIAccount[strAccountIn], strShowRegion, strShowAccountType);
                                comboBoxItem.Tag = strAccountIn;
                                comboAccountIn.Items.Add(comboBoxItem);
                            }
                        }
                    }
                    // The first candidate, if any, becomes the default destination.
                    comboAccountIn.SelectedIndex = 0;
                }
                else
                {
                    // With no usable source selection, the destination list is emptied and both
                    // combos are locked until a valid selection arrives.
                    comboAccountIn.Items.Clear();
                    comboAccountIn.IsEnabled = false;
                    comboAccountOut.IsEnabled = false;
                }

                // Runs after the rebuild so that the margin, the currency lists and the bank data
                // match the new selection.
                UpdateBankAccData();
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Info, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Refreshes bankAccountData from the current selections, then shows it in a new modal
        /// dialog. The button stays disabled until ShowDialog returns.
        /// </summary>
        private void BankAccount_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UpdateBankAccData();
                this.BankAccount.IsEnabled = false;
                 BankAccountdialog = new DialogWindow(true);
                BankAccountdialog.SizeToContent = SizeToContent.Height;
                BankAccountdialog.Owner = Window.GetWindow(this);
                BankAccountdialog.DataContext = bankAccountData;
                BankAccountdialog.ShowDialog();
                this.BankAccount.IsEnabled = true;
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.Info, this, exp.Message + Environment.NewLine + exp.StackTrace);
            }
        }

        /// <summary>
        /// Works from the current selections to set four things: the password row for HN and
        /// EVTAVIK systems, the destination-currency list, the transferable amount bound to
        /// ValueMargin, and bankAccountData. Its locals share names with the public result fields,
        /// so those fields are left unchanged.
        /// </summary>
        public void UpdateBankAccData()
        {
            try
            {
                if (parent == null)
                {
                    return;
                }

                String strAccountOut = "";
                String strAccountIn = "";
                String strType = "";
                String strCurrency = "";

                ComboBoxItem target = comboAccountOut.SelectedItem as ComboBoxItem;
                if (target != null)
                {
                    strAccountOut = target.Tag.ToString();

                    if (strTCSystemName == "HN" || strTCSystemName == "HNUAT")
                    {
                        // The password row is shown only when the source account carries "Y" in
                        // the per-broker flag: s102 for HN and s101 for EVTAVIK. This indexing
                        // assumes the selected account exists in the map.
                        if (parent.m_mapAcc2ADIAccount[strAccountOut].GetStringItem("s102") == "Y")
                        {
                            gridRow7.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            gridRow7.Visibility = Visibility.Collapsed;
                        }
                    }
                    else if (strTCSystemName == "EVTAVIK" || strTCSystemName == "KGIUAT")
                    {
                        if (parent.m_mapAcc2ADIAccount[strAccountOut].GetStringItem("s101") == "Y")
                        {
                            gridRow7.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            gridRow7.Visibility = Visibility.Collapsed;
                        }
                    }
                }
                ComboBoxItem targetAccountIn = comboAccountIn.SelectedItem as ComboBoxItem;
                if (targetAccountIn != null)
                {
                    strAccountIn = targetAccountIn.Tag.ToString();
                }
                ComboBoxItem target1 = comboCurrency.SelectedItem as ComboBoxItem;
                if (target1 != null)
                {
                    strCurrency = target1.Tag.ToString();
                }
                // Foreign-to-domestic (strType "1"). For HN and CATHAY systems, the destination
                // currency becomes a single copy of the first TWD or NTD item in comboCurrency. If
                // there is none, the list stays empty.
                if (RadioBtnOut2In.IsChecked == true)
                {
                    strType = "1";
                    if (strTCSystemName == "HN" || strTCSystemName == "HNUAT")
                    {
                        comboCurrencyIn.Items.Clear();
                        for (int i = 0; i < comboCurrency.Items.Count; i++)
                        {
                            ComboBoxItem target2 = comboCurrency.Items[i] as ComboBoxItem;
                            if (target2 != null)
                            {
                                if (target2.Tag.ToString() == "TWD" || target2.Tag.ToString() == "NTD")
                                {
                                    ComboBoxItem comboBoxItem = new ComboBoxItem();
                                    comboBoxItem.Content = target2.Content;
                                    comboBoxItem.Tag = target2.Tag;
                                    comboCurrencyIn.Items.Add(comboBoxItem);
                                    comboCurrencyIn.SelectedIndex = 0;
                                    break;
                                }
                            }
                        }
                    }
                    else if (strTCSystemName.Equals("CATHAYUAT") || strTCSystemName.Equals("CYVEMEX"))
                    {
                        comboCurrencyIn.Items.Clear();
                        for (int i = 0; i < comboCurrency.Items.Count; i++)
                        {
                            ComboBoxItem target2 = comboCurrency.Items[i] as ComboBoxItem;
                            if (target2 != null)
                            {
                                if (target2.Tag.ToString() == "TWD" || target2.Tag.ToString() == "NTD")
                                {
                                    ComboBoxItem comboBoxItem = new ComboBoxItem();
                                    comboBoxItem.Content = target2.Content;
                                    comboBoxItem.Tag = target2.Tag;
                                    comboCurrencyIn.Items.Add(comboBoxItem);
                                    comboCurrencyIn.SelectedIndex = 0;
                                    break;
                                }
                            }
                        }
                    }
                }
                else if (RadioBtnIn2Out.IsChecked == true)
                {
                    strType = "2";
                    if (strTCSystemName == "HN" || strTCSystemName == "HNUAT")
                    {
                        comboCurrencyIn.Items.Clear();
                        for (int i = 0; i < comboCurrency.Items.Count; i++)
                        {
                            ComboBoxItem target2 = comboCurrency.Items[i] as ComboBoxItem;
                            if (target2 != null)
                            {
                                ComboBoxItem comboBoxItem = new ComboBoxItem();
                                comboBoxItem.Content = target2.Content;
                                comboBoxItem.Tag = target2.Tag;
                                comboCurrencyIn.Items.Add(comboBoxItem);
                            }
                        }
                        if (comboCurrencyIn.Items.Count>0)
                        {
                            comboCurrencyIn.SelectedIndex = 0;
                        }
                    }
                    else if (strTCSystemName.Equals("CATHAYUAT") || strTCSystemName.Equals("CYVEMEX"))
                    {
                        comboCurrencyIn.Items.Clear();
                        for (int i = 0; i < comboCurrency.Items.Count; i++)
                        {
                            ComboBoxItem target2 = comboCurrency.Items[i] as ComboBoxItem;
                            if (target2 != null)
                            {
                                ComboBoxItem comboBoxItem = new ComboBoxItem();
                                comboBoxItem.Content = target2.Content;
                                comboBoxItem.Tag = target2.Tag;
                                comboCurrencyIn.Items.Add(comboBoxItem);
                            }
                        }
                        if (comboCurrencyIn.Items.Count>0)
                        {
                            comboCurrencyIn.SelectedIndex = 0;
                        }
                    }
                }

                // bankAccountData.isEnd is set from parent's flag for the finished bank-account
                // query.
                bankAccountData.isEnd = parent.IsQueryFinishedBankAccountTransfer;

                // The "--" placeholder is bound first, so a key that isn't found never leaves the
                // previous account's figure on screen.
                MarginData pEmptyData = new MarginData();
                pEmptyData.ExcessEquity = "--";
                ValueMargin.DataContext = pEmptyData;
                // strType "2" uses the domestic region name; any other value, including empty,
                // uses the foreign one. The key is account-region-currency. For example, account
                // A1 going in→out in USD looks up "A1-<domestic name>-USD".
                String strDomestic = strType == "2" ? parent.CurrencyNameDomestic() : parent.CurrencyNameForeign();
                String strKey = strAccountOut + "-" + strDomestic + "-" + strCurrency;
                // When the region name is the literal "國外" and the currency tag is BaseCurrency,
                // "TWD-" is inserted, giving for example "A1-國外-TWD-BaseCurrency".
                // RadioBtnOut2In_Click is the only shown path that adds the BaseCurrency tag.
                if (strDomestic.Equals("國外") && strCurrency.Equals("BaseCurrency"))
                {
                    strKey = strAccountOut + "-" + strDomestic + "-TWD-" + strCurrency;
                }
                if (parent.m_mapAcc2MarginData.ContainsKey(strKey))
                {
                    MarginData marginData = parent.m_mapAcc2MarginData[strKey];
                    ValueMargin.DataContext = marginData;
                }
                else if (strType == "1" && strCurrency == "TWD")
                {
                    strCurrency = "NTD";
                    strKey = strAccountOut + "-" + strDomestic + "-" + strCurrency;
                    if (parent.m_mapAcc2MarginData.ContainsKey(strKey))
                    {
                        MarginData marginData = parent.m_mapAcc2MarginData[strKey];
                        ValueMargin.DataContext = marginData;
                    }
                }

                // Bank pairs are keyed by the two account ids joined with no separator: source
                // then destination for strType "1", destination then source otherwise. For
                // example, out "A" and in "B" give "AB" or "BA". The first entry with a matching
                // currency is copied. blNotFound becomes true when a match is found; when none is
                // found all eight fields are cleared.
                if (strType == "1")
                {
                    Boolean blNotFound = false;
                    if (parent.m_mapAccNAcc2ListBankAccountQueryData.ContainsKey(strAccountOut + strAccountIn))
                    {
                        foreach (BankAccountQueryData info in parent.m_mapAccNAcc2ListBankAccountQueryData[strAccountOut + strAccountIn])
                        {
                            if ((info.Currency == strCurrency))
                            {
                                bankAccountData.BankAccountOB = info.BankAccountOB;
                                bankAccountData.BankCodeOB = info.BankCodeOB;
                                bankAccountData.BrokerBankAccountOB = info.BrokerBankAccountOB;
                                bankAccountData.BrokerBankCodeOB = info.BrokerBankCodeOB;
                                bankAccountData.BankAccount = info.BankAccount;
                                bankAccountData.BankCode = info.BankCode;
                                bankAccountData.BrokerBankAccount = info.BrokerBankAccount;
                                bankAccountData.BrokerBankCode = info.BrokerBankCode;
                                blNotFound = true;
                                break;
                            }
                        }
                    }
                    if (!blNotFound)
                    {
                        bankAccountData.BankAccountOB = "";
                        bankAccountData.BankCodeOB = "";
                        bankAccountData.BrokerBankAccountOB = "";
                        bankAccountData.BrokerBankCodeOB = "";
                        bankAccountData.BankAccount = "";
                        bankAccountData.BankCode = "";
                        bankAccountData.BrokerBankAccount = "";
                        bankAccountData.BrokerBankCode = "";
                    }
                }
                else
                {
                    Boolean blNotFound = false;
                    if (parent.m_mapAccNAcc2ListBankAccountQueryData.ContainsKey(strAccountIn + strAccountOut))
                    {
                        foreach (BankAccountQueryData info in parent.m_mapAccNAcc2ListBankAccountQueryData[strAccountIn + strAccountOut])
                        {
                            if ((info.Currency == strCurrency))
                            {
                                bankAccountData.BankAccountOB = info.BankAccountOB;
                                bankAccountData.BankCodeOB = info.BankCodeOB;
                                bankAccountData.BrokerBankAccountOB = info.BrokerBankAccountOB;
                                bankAccountData.BrokerBankCodeOB = info.BrokerBankCodeOB;
                                bankAccountData.BankAccount = info.BankAccount;
                                bankAccountData.BankCode = info.BankCode;
                                bankAccountData.BrokerBankAccount = info.BrokerBankAccount;
                                bankAccountData.BrokerBankCode = info.BrokerBankCode;
                                blNotFound = true;
                                break;
                            }
                        }
                    }
                    if (!blNotFound)
                    {
                        bankAccountData.BankAccountOB = "";
                        bankAccountData.BankCodeOB = "";
                        bankAccountData.BrokerBankAccountOB = "";
                        bankAccountData.BrokerBankCodeOB = "";
                        bankAccountData.BankAccount = "";
                        bankAccountData.BankCode = "";
                        bankAccountData.BrokerBankAccount = "";
                        bankAccountData.BrokerBankCode = "";
                    }
                }
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.Info, this, exp.Message + Environment.NewLine + exp.StackTrace);
            }
        }

        /// <summary>
        /// Switching to domestic-to-foreign is refused when the source account's region is "4". In
        /// that case the other button is checked again and a message is shown. This indexes the
        /// account map without a key check.
        /// </summary>
        private void RadioBtnIn2Out_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (parent == null)
                {
                    return;
                }

                ComboBoxItem target = comboAccountOut.SelectedItem as ComboBoxItem;
                if (target != null && target.Tag != null)
                {
                    String strAccountID = target.Tag.ToString();
                    if (parent.m_mapAcc2ADIAccount[strAccountID].GetStringItem("Region") == "4")
                    {
                        RadioBtnOut2In.IsChecked = true;
                        TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                        dialog.SizeToContent = SizeToContent.Manual;
                        dialog.Height = 150;
                        dialog.Width = 300;
                        dialog.checkBox.Visibility = Visibility.Collapsed;
                        dialog.Owner = Window.GetWindow(this);
                        dialog.btn_no.Visibility = Visibility.Collapsed;
                        dialog.txtBlock1.Text = Func.GetResource("TWFundQuery.FundTransferWindow.Error.k06", "選擇轉移方式有誤，請重新選擇").ToString();
                        dialog.Topmost = true;
                        dialog.ShowDialog();
                        return;
                    }
                }

                // Rebuilds the destination list and starts a margin query as if the source had
                // just been picked. The radio button is then set again, because that handler can
                // change it from the account's region.
                comboAccountOut_SelectionChanged(null, null);
                RadioBtnIn2Out.IsChecked = true;

                UpdateBankAccData();

                // The currency list is rebuilt after the refresh above, and the BaseCurrency tag
                // is again filtered out.
                if (strTCSystemName.Equals("CATHAYUAT") || strTCSystemName.Equals("CYVEMEX"))
                {
                    strShowTransferCurrency = Func.GetResource("TWFundQuery.CYVEMEX.Transfer.Currency.Content", "").ToString();
                    strShowTransferCurrencyTag = Func.GetResource("TWFundQuery.CYVEMEX.Transfer.Currency.Tag", "").ToString();

                    String[] arrStrShowTransferCurrency = strShowTransferCurrency.Split(',');
                    String[] arrStrShowTransferCurrencyTag = strShowTransferCurrencyTag.Split(',');
                    comboCurrency.Items.Clear();
                    for (int i = 0; i < arrStrShowTransferCurrencyTag.Length; i++)
                    {
                        if (!arrStrShowTransferCurrencyTag[i].Equals("BaseCurrency"))
                        {
                            ComboBoxItem comboBoxItem = new ComboBoxItem();
                            comboBoxItem.Content = arrStrShowTransferCurrency[i];
                            comboBoxItem.Tag = arrStrShowTransferCurrencyTag[i];
                            comboCurrency.Items.Add(comboBoxItem);
                        }
                    }
                    comboCurrency.SelectedIndex = 0;
                }
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.Info, this, exp.Message + Environment.NewLine + exp.StackTrace);
            }
        }

        /// <summary>
        /// Mirror of RadioBtnIn2Out_Click. Switching to foreign-to-domestic is refused when the
        /// source account's region is "2".
        /// </summary>
        private void RadioBtnOut2In_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (parent == null)
                {
                    return;
                }

                ComboBoxItem target = comboAccountOut.SelectedItem as ComboBoxItem;
                if (target != null && target.Tag != null)
                {
                    String strAccountID = target.Tag.ToString();
                    if (parent.m_mapAcc2ADIAccount[strAccountID].GetStringItem("Region") == "2")
                    {
                        RadioBtnIn2Out.IsChecked = true;
                        TCoreAPI.DialogWindow dialog = new TCoreAPI.DialogWindow(false);
                        dialog.SizeToContent = SizeToContent.Manual;
                        dialog.Height = 150;
                        dialog.Width = 300;
                        dialog.checkBox.Visibility = Visibility.Collapsed;
                        dialog.Owner = Window.GetWindow(this);
                        dialog.btn_no.Visibility = Visibility.Collapsed;
                        dialog.txtBlock1.Text = Func.GetResource("TWFundQuery.FundTransferWindow.Error.k06", "選擇轉移方式有誤，請重新選擇").ToString();
                        dialog.Topmost = true;
                        dialog.ShowDialog();
                        return;
                    }
                }

                comboAccountOut_SelectionChanged(null, null);
                RadioBtnOut2In.IsChecked = true;
                UpdateBankAccData();

                if (strTCSystemName.Equals("CATHAYUAT") || strTCSystemName.Equals("CYVEMEX"))
                {
                    strShowTransferCurrency = Func.GetResource("TWFundQuery.CYVEMEX.Transfer.Currency.Content", "").ToString();
                    strShowTransferCurrencyTag = Func.GetResource("TWFundQuery.CYVEMEX.Transfer.Currency.Tag", "").ToString();

                    // This loop has no filter, so every tag becomes an item, BaseCurrency
                    // included. With the "國外" region name that tag maps to the "-TWD-BaseCurrency"
                    // margin key in UpdateBankAccData.
                    String[] arrStrShowTransferCurrency = strShowTransferCurrency.Split(',');
                    String[] arrStrShowTransferCurrencyTag = strShowTransferCurrencyTag.Split(',');
                    comboCurrency.Items.Clear();
                    for (int i = 0; i < arrStrShowTransferCurrencyTag.Length; i++)
                    {
                        ComboBoxItem comboBoxItem = new ComboBoxItem();
                        comboBoxItem.Content = arrStrShowTransferCurrency[i];
                        comboBoxItem.Tag = arrStrShowTransferCurrencyTag[i];
                        comboCurrency.Items.Add(comboBoxItem);
                    }
                    comboCurrency.SelectedIndex = 0;
                }
            }
            catch (Exception exp)
            {
                Func.SystemLogger(Define.LogStatus.Info, this, exp.Message + Environment.NewLine + exp.StackTrace);
            }
        }

        /// <summary>
        /// A currency change recomputes the margin key and the bank-account match.
        /// </summary>
        private void comboCurrency_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateBankAccData();
        }

        /// <summary>
        /// FB layout: apply is possible only while the agreement box is checked.
        /// </summary>
        private void checkBox1_Click(object sender, RoutedEventArgs e)
        {
            ButtonEnter.IsEnabled = checkBox1.IsChecked.Value;
        }

        /// <summary>
        /// For FB and CATHAY systems, each time the reused window becomes visible it reruns the
        /// source-account handler, so the margin and the lists are queried again. Other systems
        /// keep their earlier state when shown again.
        /// </summary>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (strTCSystemName.Equals("FB") || strTCSystemName.Equals("FBUAT")
                || strTCSystemName.Equals("CYVEMEX") || strTCSystemName.Equals("CATHAYUAT"))
            {
                if (this.IsVisible)
                {
                    this.comboAccountOut_SelectionChanged(null, null);
                }
            }
        }

        /// <summary>
        /// Manual refresh, shown only for CATHAYUAT and CYVEMEX. The placeholder is shown at once.
        /// A new thread waits 200 ms off the UI thread and then uses the Dispatcher to run the
        /// source-account handler back on the UI thread, because WPF controls may be touched only
        /// from their own dispatcher thread.
        /// </summary>
        private void btn_query_Click(object sender, RoutedEventArgs e)
        {
            MarginData pEmptyData = new MarginData();
            pEmptyData.ExcessEquity = "--";
            ValueMargin.DataContext = pEmptyData;

            Thread thread = new Thread(new ThreadStart(() =>
            {
                Thread.Sleep(200);
                this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() =>
                {
                    this.comboAccountOut_SelectionChanged(null, null);
                }));
            }));
            thread.Start();
        }
    }
}
