// The one margin row type of the part (UserControl1 keeps these rows in m_mapAcc2MarginData).
global using MarginData = TWFundQuery.FundExchangeWindow.MarginData;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using I4Framework;
using TCoreAPI;
using System.Threading;

namespace TWFundQuery
{
    public partial class FundExchangeWindow : Window
    {
        /// <summary>
        /// Base font size, 11 unless the constructor replaces it from the small, medium or large
        /// setting. The constructor applies it to the window and its controls only when the
        /// EnableFontSize setting is "1".
        /// </summary>
        double dbFontsize = 11;

        /// <summary>
        /// This is the middle segment of the margin keys "account-segment-currency" that both
        /// currency handlers look up. Its fallback text is the same literal that
        /// comboAccount_SelectionChanged uses when it builds the base-currency keys.
        /// </summary>
        string strForeign = Func.GetResource("TWFundQuery.k02", "國外").ToString();
        string strTCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();

        /// <summary>
        /// ButtonEnter_Click fills this from the selected account item's Tag. If it stays empty,
        /// validation shows the no-account prompt.
        /// </summary>
        public string strAccount = "";
        /// <summary>
        /// ButtonEnter_Click fills this from the out-currency item's Tag. In original-currency
        /// mode, validation rejects it when it equals strCurrencyIn.
        /// </summary>
        public string strCurrencyOut = "";
        /// <summary>
        /// ButtonEnter_Click fills this from the in-currency item's Tag. If it or strCurrencyOut is
        /// empty, validation shows the no-currency prompt.
        /// </summary>
        public string strCurrencyIn = "";
        /// <summary>
        /// "1" means the request is based on the original currency (MoneyOut is the amount). "2"
        /// means it is based on the converted currency (MoneyIn is the amount).
        /// </summary>
        public string strTransferType = "";
        /// <summary>
        /// This is copied from PwdBox on Apply, before the box is cleared.
        /// </summary>
        public string strPassword = "";
        /// <summary>
        /// This is the exchange-order setting, read again on every Apply. An empty value together
        /// with transfer type "2" blocks the request.
        /// </summary>
        public string strCurrencySeq = "";
        /// <summary>
        /// UpdateBankAccData rebuilds this on every currency or mode change. An empty BankCode or
        /// BrokerBankCode makes Apply show the no-bank-account prompt before any other check runs.
        /// </summary>
        public BankAccountData bankAccountData = new BankAccountData();
        public bool isLocked = false;

        /// <summary>
        /// The owning control supplies the margin, account and bank-account maps, and the MainGrid
        /// that is re-enabled whenever this window hides. It is assigned only after
        /// InitializeComponent and the font setup, so handlers that run earlier see null and
        /// return.
        /// </summary>
        UserControl1 parent;

        /// <summary>
        /// Bindable margin row. Each setter ignores an unchanged value and otherwise raises
        /// PropertyChanged. So when a parent row is set as ValueMargin's DataContext, later
        /// in-place updates to that row show on screen without reselecting anything.
        /// </summary>
        public class MarginData: System.ComponentModel.INotifyPropertyChanged
        {
            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
            /// <summary>
            /// This raises the event only when at least one listener is attached, so a row that was
            /// never bound costs nothing to update.
            /// </summary>
            protected void Notify(string propName)
            {
                if (this.PropertyChanged != null)
                {
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
                }
            }

            string _Account = "";
            public string Account
            {
                get { return _Account; }
                set
                {
                    if (_Account == value)
                        return;
                    _Account = value;
                    Notify("Account");
                }
            }

            string _BrokerID = "";
            public string BrokerID
            {
                get { return _BrokerID; }
                set
                {
                    if (_BrokerID == value)
                        return;
                    _BrokerID = value;
                    Notify("BrokerID");
                }
            }

            string _OB = "";
            public string OB
            {
                get { return _OB; }
                set
                {
                    if (_OB == value)
                        return;
                    _OB = value;
                    Notify("OB");
                }
            }

            string _CurrencyToSystem = "";
            public string CurrencyToSystem
            {
                get { return _CurrencyToSystem; }
                set
                {
                    if (_CurrencyToSystem == value)
                        return;
                    _CurrencyToSystem = value;
                    Notify("CurrencyToSystem");
                }
            }

            string _CurrencyToClient = "";
            public string CurrencyToClient
            {
                get { return _CurrencyToClient; }
                set
                {
                    if (_CurrencyToClient == value)
                        return;
                    _CurrencyToClient = value;
                    Notify("CurrencyToClient");
                    // Listeners on the name DisPlayCurrency are also notified on every change of
                    // the client currency.
                    Notify("DisPlayCurrency");
                }
            }

            /// <summary>
            /// ExcessEquity is kept as text. comboAccount_SelectionChanged parses it as a double
            /// for base-currency rows, and the placeholder rows built in the currency handlers set
            /// it to "--".
            /// </summary>
            string _ExcessEquity = "";
            public string ExcessEquity
            {
                get { return _ExcessEquity; }
                set
                {
                    if (_ExcessEquity == value)
                        return;
                    _ExcessEquity = value;
                    Notify("ExcessEquity");
                }
            }
            string _OBCHT = "";
            public string OBCHT
            {
                get { return _OBCHT; }
                set
                {
                    if (_OBCHT == value)
                        return;
                    _OBCHT = value;
                    Notify("OBCHT");
                }
            }
        }

        /// <summary>
        /// The order of steps matters. InitializeComponent creates the named controls, then the
        /// fonts and texts are set, and parent is assigned. RadioBtnCurrency_Click runs last, so
        /// the original-currency layout and margin are set once parent is known. Any exception is
        /// logged, and the window is left as far as it got.
        /// </summary>
        public FundExchangeWindow(UserControl1 userControl1)
        {
            InitializeComponent();
            try
            {
                // When EnableFontSize is "1", the FontSize choice "1", "2" or "3" picks the small,
                // medium or large size, with defaults 11, 13 and 15. Any other choice keeps 11.
                if (Func.GetAppGlobalPermanentData("EnableFontSize", "1", true).ToString() == "1")
                {
                    string dbFontSize;
                    dbFontSize = Func.GetAppGlobalPermanentData("FontSize", "2", false).ToString();
                    if (dbFontSize == "1")
                    {
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString(), out dbFontsize);
                    }
                    else if (dbFontSize == "2")
                    {
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString(), out dbFontsize);
                    }
                    else if (dbFontSize == "3")
                    {

                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString(), out dbFontsize);
                    }

                    // The size is also set on each named control, so these controls take the
                    // chosen size directly. ButtonEnter and ButtonCancel are overwritten again
                    // further down.
                    this.FontSize = dbFontsize;

                    this.PwdBox.FontSize = dbFontsize;

                    TitleApplyDate.FontSize = dbFontsize;
                    textblockDateTime.FontSize = dbFontsize;
                    btnExchangeQueue.FontSize = dbFontsize;
                    TitleAccount.FontSize = dbFontsize;
                    TitleCurrencyOut.FontSize = dbFontsize;
                    MoneyOut.FontSize = dbFontsize;
                    EndMoneyOut.FontSize = dbFontsize;
                    MoneyIn.FontSize = dbFontsize;
                    EndMoneyIn.FontSize = dbFontsize;
                    TitleCurrencyIn.FontSize = dbFontsize;
                    TitleExchangeBase.FontSize = dbFontsize;
                    RadioBtnCurrency.FontSize = dbFontsize;
                    RadioBtnExchangeCurrency.FontSize = dbFontsize;
                    TitleMargin.FontSize = dbFontsize;
                    ValueMargin.FontSize = dbFontsize;
                    TitlePwd.FontSize = dbFontsize;
                    ButtonEnter.FontSize = dbFontsize;
                    ButtonCancel.FontSize = dbFontsize;
                    btnSearch.FontSize = dbFontsize;
                }

                parent = userControl1;
                TitleApplyDate.Text = Func.GetResource("TWFundQuery.FundExchangeWindow.Title.k02", "申請日").ToString();
                // The apply date is always today's date, in the current culture's short date
                // format.
                textblockDateTime.Text = DateTime.Today.ToShortDateString();
                btnExchangeQueue.Content = Func.GetResource("TWFundQuery.FundExchangeWindow.Button.k01", "換匯順序").ToString();
                // The help icon path is built from the app root plus the culture folder, so each
                // culture can ship its own icon.
                imgHelp.Source = Func.GetImageFromFile(this, Prop.AppRootPath + Prop.AppCulture + "/Dictionaries/Images/MsgIcon.png", System.Drawing.Imaging.ImageFormat.Png, true);
                TitleAccount.Text = Func.GetResource("TWFundQuery.FundExchangeWindow.Title.k03", "期貨帳號").ToString();
                TitleCurrencyOut.Text = Func.GetResource("TWFundQuery.FundExchangeWindow.Title.k04", "轉出幣別").ToString();
                EndMoneyOut.Text = Func.GetResource("TWFundQuery.FundExchangeWindow.Title.k05", "元").ToString();
                EndMoneyIn.Text = Func.GetResource("TWFundQuery.FundExchangeWindow.Title.k05", "元").ToString();
                TitleCurrencyIn.Text = Func.GetResource("TWFundQuery.FundExchangeWindow.Title.k06", "轉入幣別").ToString();
                TitleExchangeBase.Text = Func.GetResource("TWFundQuery.FundExchangeWindow.Title.k07", "換匯基礎").ToString();
                RadioBtnCurrency.Content = Func.GetResource("TWFundQuery.FundExchangeWindow.Button.k02", "以原幣別").ToString();
                RadioBtnExchangeCurrency.Content = Func.GetResource("TWFundQuery.FundExchangeWindow.Button.k03", "以轉換後幣別").ToString();
                TitleMargin.Text = Func.GetResource("TWFundQuery.FundExchangeWindow.Title.k08", "可用保證金").ToString();
                TitleBaseCurrency.Text = Func.GetResource("TWFundQuery.FundExchangeWindow.Title.k09", "可用基幣").ToString();
                TitlePwd.Text = Func.GetResource("TWFundQuery.FundExchangeWindow.Title.k10", "出金密碼").ToString();
                ButtonEnter.Content = Func.GetResource("TWFundQuery.FundExchangeWindow.Button.k04", "申請").ToString();
                ButtonCancel.Content = Func.GetResource("TWFundQuery.FundExchangeWindow.Button.k05", "取消").ToString();
                Loading.Text = Func.GetResource("TWFundQuery.FundExchangeWindow.Loading.k01", "銀行帳號查詢中，無法點擊保證金換匯按鍵").ToString();
                btnSearch.Content = Func.GetResource("TWFundQuery.FundExchangeWindow.Button.k06", "查詢").ToString();

                // Clicking the help icon opens TipToolWindow modally.
                imgHelp.MouseLeftButtonUp += new MouseButtonEventHandler(imgHelp_MouseLeftButtonUp);

                comboAccount.IsEnabled = true;
                comboCurrencyOut.IsEnabled = true;
                MoneyOut.IsEnabled = true;

                // Button text size comes from ButtonFontSize (default 24) and replaces the size
                // set above. The loading text is 4 points smaller, for example 24 gives 20.
                double btnFont = 24;
                double.TryParse(Func.GetAppCommonProperty("ButtonFontSize", "24").ToString(), out btnFont);
                ButtonEnter.FontSize = btnFont;
                ButtonCancel.FontSize = btnFont;
                Loading.FontSize = btnFont - 4;

                // The window is centered on the screen when the main window is minimized or
                // hidden, and on its owner otherwise.
                if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                else if (Application.Current.MainWindow.Visibility == Visibility.Hidden)
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }
                else
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner;
                }

                // Setting IsChecked in code does not raise Click, so the handler is called
                // directly to apply the original-currency layout and margin.
                RadioBtnCurrency.IsChecked = true;
                RadioBtnCurrency_Click(null, null);
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
        /// <summary>
        /// This hooks the custom template's close button and title bar by part name. A part the
        /// template lacks is simply skipped.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button btn_close = GetTemplateChild("PART_Close") as Button;
                if (btn_close != null)
                {
                    btn_close.Click += new RoutedEventHandler(btn_close_Click);
                }
                Border bdr = GetTemplateChild("PART_TITLEBAR") as Border;
                if (bdr != null)
                {
                    bdr.MouseLeftButtonDown += new MouseButtonEventHandler(bdr_MouseLeftButtonDown);
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// Dragging the title bar moves the window. DragMove needs the left button to be down,
        /// which this event guarantees.
        /// </summary>
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        /// <summary>
        /// Closing acts like Cancel: there is no result, the parent grid is re-enabled, and the
        /// window is only hidden. Hiding keeps the instance and its public fields available to the
        /// caller.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.isResult = false;
            this.parent.MainGrid.IsEnabled = true;
            this.Hide();
        }

        /// <summary>
        /// This is set true as soon as Apply is pressed, and set back to false by close, Cancel or
        /// an exception during Apply.
        /// </summary>
        public bool isResult = false;

        /// <summary>
        /// Both amounts are filled with decimal.TryParse on Apply, so blank or non-numeric text
        /// gives 0. Validation then rejects the amount for the active mode.
        /// </summary>
        public decimal dMoneyOut;
        public decimal dMoneyIn;

        /// <summary>
        /// Opens the exchange-order window modally. The exchange-order setting is not cached here:
        /// RadioBtnExchangeCurrency_Click and ButtonEnter_Click read it again each time.
        /// </summary>
        private void btnExchangeQueue_Click(object sender, RoutedEventArgs e)
        {
            ExchangeQueueWindow exchangequeueWindow = new ExchangeQueueWindow();
            exchangequeueWindow.ShowDialog();
        }

        /// <summary>
        /// This runs on account changes and is public so the parent can call it. With a tagged
        /// account, it enables the inputs, fills both currency lists if either is empty, and
        /// refreshes the margin through the active mode's handler. It then shows the TWD and USD
        /// base-currency balances. Without a tagged account, it clears and disables the inputs and
        /// selects the first account. Doing so raises this handler again, unless index 0 was
        /// already selected.
        /// </summary>
        public void comboAccount_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (parent == null)
                    return;

                MoneyOut.IsEnabled = true;
                if (RadioBtnCurrency.IsChecked == true)
                {
                    // In converted-currency mode the out currency stays locked, matching
                    // RadioBtnExchangeCurrency_Click.
                    comboCurrencyOut.IsEnabled = true;
                }
                else if (RadioBtnExchangeCurrency.IsChecked == true)
                {
                    comboCurrencyOut.IsEnabled = false;
                }

                comboCurrencyIn.IsEnabled = true;

                comboAccount.IsEnabled = true;
                // Choosing an account re-enables search even while the 5-second lock from
                // btnSearch_Click is still running.
                btnSearch.IsEnabled = true;

                // The current selections are kept, with -1 (nothing selected) turned into 0. After
                // a fresh fill the first currency is therefore selected, and otherwise the
                // previous choice is restored.
                int nSelectedIndex_comboCurrencyOut = comboCurrencyOut.SelectedIndex;
                int nSelectedIndex_comboCurrencyIn = comboCurrencyIn.SelectedIndex;

                nSelectedIndex_comboCurrencyOut = nSelectedIndex_comboCurrencyOut < 0 ? 0 : nSelectedIndex_comboCurrencyOut;
                nSelectedIndex_comboCurrencyIn = nSelectedIndex_comboCurrencyIn < 0 ? 0 : nSelectedIndex_comboCurrencyIn;

                ComboBoxItem cmbAccountSelected = comboAccount.SelectedItem as ComboBoxItem;

                if (cmbAccountSelected != null && cmbAccountSelected.Tag != null)
                {
                    string strAccountTag = cmbAccountSelected.Tag.ToString();

                    // The currency lists are built only when one of them is empty. Later account
                    // changes therefore keep the currencies the user picked.
                    if (comboCurrencyOut.Items.Count < 1 || comboCurrencyIn.Items.Count < 1)
                    {
                        // Both lists are cleared together so their items stay index-aligned.
                        comboCurrencyOut.Items.Clear();
                        comboCurrencyIn.Items.Clear();

                        // Names and tags are parallel comma lists from the resources: the i-th
                        // name goes with the i-th tag, and each default list has 8 entries. The
                        // tag list needs at least as many entries as the name list, or the
                        // indexing below throws and the error is logged.
                        string strCurrencyNames = Func.GetResource("TWFundQuery.FundExchangeWindow.Currency.Content", "台幣TWD,美金USD,日圓JPY,港幣HKD,歐元EUR,英鎊GBP,澳幣AUD,新幣SGD").ToString();   // 幣別名稱 ,繼續加幣別
                        string strCurrencyTag = Func.GetResource("TWFundQuery.FundExchangeWindow.Currency.Tag", "TWD,USD,JPY,HKD,EUR,GBP,AUD,SGD").ToString();   //幣別Tag ,繼續加幣別

                        string[] listCurrencyNames = strCurrencyNames.Split(',');     //幣別名稱
                        string[] listCurrencyTags = strCurrencyTag.Split(',');       //幣別Tag

                        List<string> listCmbCurrencyNames = new List<string>();
                        for (int i = 0; i < listCurrencyNames.Length; i++)
                        {
                            listCmbCurrencyNames.Add(listCurrencyNames[i]);
                        }

                        List<string> listCmbCurrencyTags = new List<string>();
                        for (int i = 0; i < listCurrencyTags.Length; i++)
                        {
                            listCmbCurrencyTags.Add(listCurrencyTags[i]);
                        }

                        // A WPF element can belong to only one parent, so each combo gets its own
                        // item object carrying the same Tag and Content.
                        for (int i = 0; i < listCmbCurrencyNames.Count; i++)
                        {
                            ComboBoxItem cmbItemOut = new ComboBoxItem();
                            ComboBoxItem cmbItemIn = new ComboBoxItem();
                            cmbItemOut.Tag = listCmbCurrencyTags[i];
                            cmbItemIn.Tag = listCmbCurrencyTags[i];
                            cmbItemOut.Content = listCmbCurrencyNames[i];
                            cmbItemIn.Content = listCmbCurrencyNames[i];
                            comboCurrencyOut.Items.Add(cmbItemOut);
                            comboCurrencyIn.Items.Add(cmbItemIn);
                        }

                        // Setting SelectedIndex raises the two currency handlers. Each returns at
                        // once unless its own mode is active.
                        comboCurrencyOut.SelectedIndex = nSelectedIndex_comboCurrencyOut;
                        comboCurrencyIn.SelectedIndex = nSelectedIndex_comboCurrencyIn;
                    }
                   

                    // This refreshes the margin and bank data for whichever side is active. It
                    // runs on every account change, because the margin key contains the account.
                    if (RadioBtnCurrency.IsChecked == true)
                    {
                        comboCurrencyOut_SelectionChanged(null, null);
                    }
                    else
                    {
                        comboCurrencyIn_SelectionChanged(null, null);
                    }

                    // The base-currency rows use the key "<account>-國外-<currency>-BaseCurrency".
                    // For an account tag "A1" this gives "A1-國外-TWD-BaseCurrency". This literal,
                    // unlike strForeign, is not taken from the resources.
                    string strForeignWithBase = "";
                    //立刻更新可用餘額MODEL
                    strForeignWithBase = "國外" + "-" + "TWD";
                    if (parent.m_mapAcc2MarginData.ContainsKey(strAccountTag + "-" + strForeignWithBase + "-" + "BaseCurrency"))
                    {
                        // ExcessEquity is parsed as a double and shown with the "N" format: group
                        // separators and two decimals. For example, "1234567.5" shows as
                        // "NTD:1,234,567.50" under an en-US culture. Text that is not a number
                        // throws, and the outer catch logs it.
                        string strTWDBase = "NTD:" + double.Parse(parent.m_mapAcc2MarginData[strAccountTag + "-" + strForeignWithBase + "-" + "BaseCurrency"].ExcessEquity).ToString("N");
                        ValueTWDBaseCurrency.Text = strTWDBase;
                    }
                    else
                    {
                        // A missing row is shown as zero rather than "--".
                        ValueTWDBaseCurrency.Text = "NTD:0.00";
                    }

                    strForeignWithBase = "國外" + "-" + "USD";
                    if (parent.m_mapAcc2MarginData.ContainsKey(strAccountTag + "-" + strForeignWithBase + "-" + "BaseCurrency"))
                    {
                        string strUSDBase = "$:" + double.Parse(parent.m_mapAcc2MarginData[strAccountTag + "-" + strForeignWithBase + "-" + "BaseCurrency"].ExcessEquity).ToString("N");
                        ValueUSDBaseCurrency.Text = strUSDBase;
                    }
                    else
                    {
                        ValueUSDBaseCurrency.Text = "$:0.00";
                    }
                }
                else
                {
                    // Without a usable account, the amount is cleared and the inputs are locked so
                    // no request can be composed.
                    MoneyOut.IsEnabled = false;
                    MoneyOut.Text = "";

                    comboCurrencyOut.IsEnabled = false;
                    comboCurrencyIn.IsEnabled = false;

                    comboAccount.IsEnabled = false;

                    if (comboAccount.Items.Count > 0)
                    {
                        comboAccount.SelectedIndex = 0;   //當帳號沒有選擇,預設為0
                    }
                }
            }
            catch (Exception err)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }

        /// <summary>
        /// This works only in original-currency mode and is public for the parent. It looks up the
        /// margin row under "account-strForeign-outCurrency". If the row is missing, or no tagged
        /// account or currency is selected, a fresh "--" placeholder is bound instead. It always
        /// ends with UpdateBankAccData, which clears both amount boxes and reloads the bank data
        /// for the new currency.
        /// </summary>
        public void comboCurrencyOut_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (parent == null)
                return;

            // Leaving in the other mode keeps the margin of the converted currency on display.
            if (RadioBtnCurrency.IsChecked == false)
            {
                return;
            }

            ComboBoxItem cmbSelected = comboCurrencyOut.SelectedItem as ComboBoxItem;

            MoneyOut.Text = "";

            if (cmbSelected != null && cmbSelected.Tag != null)
            {
                ComboBoxItem cmbAccountSelected = comboAccount.SelectedItem as ComboBoxItem;

                if (cmbAccountSelected != null && cmbAccountSelected.Tag != null)
                {
                    string strAccountTag = cmbAccountSelected.Tag.ToString();
                    string strCurrencyOut = cmbSelected.Tag.ToString();

                    // With the default resource text, account "A1" and currency USD, the key is
                    // "A1-國外-USD".
                    if (parent.m_mapAcc2MarginData.ContainsKey(strAccountTag + "-" + strForeign + "-" + strCurrencyOut))
                    {
                        // The view binds to the parent's own row object, so its updates appear
                        // here through PropertyChanged.
                        ValueMargin.DataContext = parent.m_mapAcc2MarginData[strAccountTag + "-" + strForeign + "-" + strCurrencyOut];
                    }
                    else
                    {
                        // A placeholder is a new object unknown to the parent, so it keeps showing
                        // "--" until the selection changes.
                        MarginData marginData = new MarginData();
                        marginData.ExcessEquity = "--";
                        ValueMargin.DataContext = marginData;
                    }
                }
                else
                {
                    MarginData marginData = new MarginData();
                    marginData.ExcessEquity = "--";
                    ValueMargin.DataContext = marginData;
                }
            }
            else
            {
                MarginData marginData = new MarginData();
                marginData.ExcessEquity = "--";
                ValueMargin.DataContext = marginData;
            }

            UpdateBankAccData();
        }

        /// <summary>
        /// This mirrors comboCurrencyOut_SelectionChanged for converted-currency mode. The key uses
        /// the in-currency tag, so the margin shown is the target currency's, and the bank data is
        /// looked up for that currency as well.
        /// </summary>
        private void comboCurrencyIn_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (parent == null)
                return;

            if (RadioBtnExchangeCurrency.IsChecked == false)
            {
                return;
            }

            ComboBoxItem cmbSelected = comboCurrencyIn.SelectedItem as ComboBoxItem;

            MoneyIn.Text = "";

            if (cmbSelected != null && cmbSelected.Tag != null)
            {
                ComboBoxItem cmbAccountSelected = comboAccount.SelectedItem as ComboBoxItem;

                if (cmbAccountSelected != null && cmbAccountSelected.Tag != null)
                {
                    string strAccountTag = cmbAccountSelected.Tag.ToString();
                    string strCurrencyOut = cmbSelected.Tag.ToString();

                    // 這邊是算轉換後的幣別可用保證金
                    if (parent.m_mapAcc2MarginData.ContainsKey(strAccountTag + "-" + strForeign + "-" + strCurrencyOut))
                    {
                        ValueMargin.DataContext = parent.m_mapAcc2MarginData[strAccountTag + "-" + strForeign + "-" + strCurrencyOut];
                    }
                    else
                    {
                        MarginData marginData = new MarginData();
                        marginData.ExcessEquity = "--";
                        ValueMargin.DataContext = marginData;
                    }
                }
                else
                {
                    MarginData marginData = new MarginData();
                    marginData.ExcessEquity = "--";
                    ValueMargin.DataContext = marginData;
                }
            }
            else
            {
                MarginData marginData = new MarginData();
                marginData.ExcessEquity = "--";
                ValueMargin.DataContext = marginData;
            }

            UpdateBankAccData();
        }

        /// <summary>
        /// Original-currency mode: the out currency is editable and only the out-amount row is
        /// visible. Hidden rather than Collapsed keeps the layout space. The margin and bank data
        /// are then reloaded for the out currency.
        /// </summary>
        private void RadioBtnCurrency_Click(object sender, RoutedEventArgs e)
        {
            comboCurrencyOut.IsEnabled = true;
            MoneyOut.Visibility = Visibility.Visible;
            EndMoneyOut.Visibility = Visibility.Visible;
            MoneyIn.Visibility = Visibility.Hidden;
            EndMoneyIn.Visibility = Visibility.Hidden;

            comboCurrencyOut_SelectionChanged(null, null);
        }

        /// <summary>
        /// Converted-currency mode is refused while the exchange-order setting is empty. A
        /// one-button modal notice is shown, and the check mark goes back to the original-currency
        /// button.
        /// </summary>
        private void RadioBtnExchangeCurrency_Click(object sender, RoutedEventArgs e)
        {
            if(Func.GetAppCommonProperty("TWFundQuery_ExchangeQueue","").ToString().Length == 0)
            {
                TCoreAPI.DialogWindow dWin = new TCoreAPI.DialogWindow(false);
                dWin.SizeToContent = SizeToContent.Manual;
                dWin.Height = 150;
                dWin.Width = 300;
                dWin.checkBox.Visibility = Visibility.Collapsed;
                dWin.Owner = Window.GetWindow(this);
                dWin.btn_no.Visibility = Visibility.Collapsed;
                dWin.txtBlock1.Text = Func.GetResource("TWFundQuery.WarningWindow.Title.k04", "以轉換後幣別請先設定換匯順序,再進行申請!").ToString();

                dWin.Topmost = true;
                dWin.ShowDialog();

                // The early return comes before any layout change, so the original-currency layout
                // is still in place and only the check mark needs restoring. Setting IsChecked
                // does not raise Click.
                RadioBtnCurrency.IsChecked = true;
                return;
            }
            // The out currency is locked in this mode, and comboAccount_SelectionChanged keeps it
            // locked.
            comboCurrencyOut.IsEnabled = false;
            MoneyIn.Visibility = Visibility.Visible;
            EndMoneyIn.Visibility = Visibility.Visible;
            MoneyOut.Visibility = Visibility.Hidden;
            EndMoneyOut.Visibility = Visibility.Hidden;

            comboCurrencyIn_SelectionChanged(null, null);
        }

        /// <summary>
        /// Clicks are ignored while the loading overlay is visible. Otherwise the selections,
        /// amounts and password are copied into the public fields, and the checks run in a fixed
        /// order where the first failure wins. A failure shows a prompt and leaves the window open.
        /// On success, or on an exception, the parent grid is re-enabled and the window hides, and
        /// the caller reads isResult and the fields.
        /// </summary>
        private void ButtonEnter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if(border_loading.Visibility == Visibility.Visible)
                {
                    return;
                }

                if (parent == null)
                    return;

                int nPromptKind = 0;
                isResult = true;

                // The setting is read again here, so a change made in the exchange-order window
                // counts without reopening this window.
                strCurrencySeq = Func.GetAppCommonProperty("TWFundQuery_ExchangeQueue", "").ToString();

                //帳號
                ComboBoxItem cmbItemAccount = comboAccount.SelectedItem as ComboBoxItem;

                // These fields are not reset on Apply. With nothing selected, each keeps the value
                // from the previous Apply.
                if (cmbItemAccount != null)
                {
                    strAccount = cmbItemAccount.Tag.ToString();
                }

                //轉出幣別
                ComboBoxItem cmbItemOut = comboCurrencyOut.SelectedItem as ComboBoxItem;

                if (cmbItemOut != null)
                {
                    strCurrencyOut = cmbItemOut.Tag.ToString();
                }

                //轉入幣別
                ComboBoxItem cmbItemIn = comboCurrencyIn.SelectedItem as ComboBoxItem;

                if (cmbItemIn != null)
                {
                    strCurrencyIn = cmbItemIn.Tag.ToString();
                }

                //轉換類型
                if (RadioBtnCurrency.IsChecked == true)
                {
                    // The transfer type follows the checked radio button. If neither is checked,
                    // it keeps its previous value.
                    strTransferType = "1";
                }
                else if (RadioBtnExchangeCurrency.IsChecked == true)
                {
                    strTransferType = "2";
                }

                Decimal.TryParse(MoneyOut.Text, out dMoneyOut);
                Decimal.TryParse(MoneyIn.Text, out dMoneyIn);

                // The password is copied first and the box is cleared right after. A failed check
                // therefore requires typing the password again.
                strPassword = PwdBox.Password;

                PwdBox.Password = "PWD";
                PwdBox.Password = "";

                // The bank check comes first. If UpdateBankAccData found no bank row for the
                // chosen currency, the no-bank-account prompt appears even when nothing else has
                // been filled in.
                if (bankAccountData.BankCode == "" || bankAccountData.BrokerBankCode == "")
                {
                    nPromptKind = -1;	// 無約定帳號
                }
                else if (strAccount == "")
                {
                    nPromptKind = 1;	// 沒有選擇帳號
                }
                else if (strCurrencyOut == "" || strCurrencyIn == "")
                {
                    nPromptKind = 2;	// 沒有選擇幣別
                }
                else if ((RadioBtnCurrency.IsChecked == true && dMoneyOut <= 0) || (RadioBtnExchangeCurrency.IsChecked == true && dMoneyIn <= 0))
                {
                    // Only the active mode's amount is checked. For example, original-currency
                    // mode with MoneyOut "0" or "abc" fails here, whatever MoneyIn holds.
                    nPromptKind = 3;	// 輸入金額錯誤
                }
                else if (strPassword == "")
                {
                    nPromptKind = 4;	// 沒有輸入密碼
                }
                else if (strCurrencySeq == "" && strTransferType == "2")
                {
                    // This is checked again at Apply time, because the setting is read afresh
                    // here.
                    nPromptKind = 5;	//以轉換後幣別請先設定換匯順序,再進行申請!
                }
                else if (strCurrencyIn == strCurrencyOut)
                {
                    // Equal in and out currencies are rejected only in original-currency mode. In
                    // converted-currency mode, equal tags pass this check.
                    if (RadioBtnCurrency.IsChecked == true)
                    {
                        nPromptKind = 6;	//原幣別為基礎【原幣和換匯後幣別】不可相同!
                    }
                }

                // After a prompt the method returns without hiding, so the window stays open and
                // isResult remains true.
                if (nPromptKind != 0)
                {
                    TCoreAPI.DialogWindow dWin = new TCoreAPI.DialogWindow(false);
                    dWin.SizeToContent = SizeToContent.Manual;
                    dWin.Height = 150;
                    dWin.Width = 300;
                    dWin.checkBox.Visibility = Visibility.Collapsed;
                    dWin.Owner = Window.GetWindow(this);
                    dWin.btn_no.Visibility = Visibility.Collapsed;
                    switch (nPromptKind)
                    {
                        case -1:
                            {
                                dWin.txtBlock1.Text = Func.GetResource("TWFundQuery.FundExchangeWindow.NoBankAccount", "無約定帳號").ToString();
                                break;
                            }
                        case 1:
                            {
                                dWin.txtBlock1.Text = Func.GetResource("TWFundQuery.FundExchangeWindow.Error.k01", "沒有選擇帳號").ToString();
                                break;
                            }
                        case 2:
                            {
                                dWin.txtBlock1.Text = Func.GetResource("TWFundQuery.FundExchangeWindow.Error.k02", "沒有選擇幣別").ToString();
                                break;
                            }
                        case 3:
                            {
                                dWin.txtBlock1.Text = Func.GetResource("TWFundQuery.FundExchangeWindow.Error.k03", "輸入金額錯誤").ToString();
                                break;
                            }
                        case 4:
                            {
                                dWin.txtBlock1.Text = Func.GetResource("TWFundQuery.FundExchangeWindow.Error.k04", "沒有輸入密碼").ToString();
                                break;
                            }
                        case 5:
                            {
                                dWin.txtBlock1.Text = Func.GetResource("TWFundQuery.WarningWindow.Title.k04", "以轉換後幣別請先設定換匯順序,再進行申請!").ToString();
                                break;
                            }
                        case 6:
                            {
                                dWin.txtBlock1.Text = Func.GetResource("TWFundQuery.FundExchangeWindow.Error.k05", "原幣別為基礎【原幣和換匯後幣別】不可相同!").ToString();
                                break;
                            }
                    }
                    dWin.Topmost = true;
                    dWin.ShowDialog();

                    return;
                }
            }
            catch (Exception err)
            {
                // An exception marks the request as not made, but control still falls through to
                // re-enable the parent and hide.
                isResult = false;
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }

            parent.MainGrid.IsEnabled = true;
            this.Hide();
        }

        /// <summary>
        /// Cancel discards the request: isResult is false, the parent grid is re-enabled, and the
        /// window hides. The public fields keep whatever values they had.
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.isResult = false;

            parent.MainGrid.IsEnabled = true;
            this.Hide();
        }

        /// <summary>
        /// The timer that ends the search lock. Each search click creates a new one, and
        /// EnableBtnSearch disposes of it.
        /// </summary>
        Timer tm_EnableBtnSearch;

        /// <summary>
        /// This runs on a thread-pool thread, so the work is sent to the UI thread, which owns
        /// btnSearch. The first callback disposes of the timer and sets the field to null, so the
        /// 5000 ms repeating timer acts once. Any callback already queued finds null and does
        /// nothing.
        /// </summary>
        private void EnableBtnSearch(object state)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Threading.ThreadStart(
                 delegate
                 {
                     try
                     {
                         if (tm_EnableBtnSearch != null)
                         {
                             tm_EnableBtnSearch.Dispose();
                             tm_EnableBtnSearch = null;
                             btnSearch.IsEnabled = true;
                         }
                     }
                     catch (Exception e)
                     {
                         Func.SystemLogger(Define.LogStatus.ERROR, null, e.Message + Environment.NewLine + e.StackTrace);
                     }
                 }
                 )
                 );
        }


        private void btnSearch_Click(object sender, RoutedEventArgs e)
        {
            // Search is locked for 5 seconds: the timer is due after 5000 ms, and EnableBtnSearch
            // then unlocks the button.
            tm_EnableBtnSearch = new Timer(EnableBtnSearch, null, 5000, 5000);

            btnSearch.IsEnabled = false;

            // The broker for the selected account comes from the parent's account map. The parent
            // then queries the margin for that broker and account.
            if (comboAccount.SelectedItem != null && (comboAccount.SelectedItem as ComboBoxItem).Tag != null)
            {
                string strSelectedAccount = (comboAccount.SelectedItem as ComboBoxItem).Tag.ToString();
                string strBrokerID = parent.m_mapAcc2ADIAccount[strSelectedAccount].BrokerID;

                parent.QueryMargin(strBrokerID, strSelectedAccount);
            }
        }

        /// <summary>
        /// Shows the tip window modally.
        /// </summary>
        private void imgHelp_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            TipToolWindow win = new TipToolWindow();
            win.ShowDialog();
        }

        /// <summary>
        /// 獲取當前選擇銀行帳號資訊
        /// </summary>
        public void UpdateBankAccData()
        {
            // The currency side follows the active mode. Both amount boxes and the bank data are
            // cleared before the search. A currency with no usable bank row therefore leaves empty
            // codes, which ButtonEnter_Click reports as having no bank account.
            try
            {
                if (parent == null)
                    return;

                ComboBoxItem cmbSelected = null;

                if (RadioBtnCurrency.IsChecked == true)
                {
                    cmbSelected = comboCurrencyOut.SelectedItem as ComboBoxItem;
                }
                else if (RadioBtnExchangeCurrency.IsChecked == true)
                {
                    cmbSelected = comboCurrencyIn.SelectedItem as ComboBoxItem;
                }

                // Both boxes are cleared on every currency or mode change, so a typed amount never
                // carries over to another currency.
                MoneyOut.IsEnabled = true;
                MoneyOut.Text = "";

                MoneyIn.IsEnabled = true;
                MoneyIn.Text = "";

                bankAccountData.BankAccount = "";
                bankAccountData.BankCode = "";
                bankAccountData.BrokerBankAccount = "";
                bankAccountData.BrokerBankCode = "";

                if (cmbSelected != null && cmbSelected.Tag != null)
                {
                    ComboBoxItem cmbAccountSelected = comboAccount.SelectedItem as ComboBoxItem;

                    if (cmbAccountSelected != null && cmbAccountSelected.Tag != null)
                    {
                        string strAccountTag = cmbAccountSelected.Tag.ToString();
                        string strCurrencyOutTag = cmbSelected.Tag.ToString();

                        // The first entry for the currency with a non-empty bank code or bank
                        // account wins. When nothing matches, bankAccountData stays empty.
                        if (parent.m_mapAcc2ListBankAccountQueryData.ContainsKey(strAccountTag))
                        {
                            // The rows are checked in list order. The break keeps the first usable
                            // match for the selected currency.
                            foreach (BankAccountQueryData bankAcc in parent.m_mapAcc2ListBankAccountQueryData[strAccountTag])
                            {
                                if (bankAcc.Currency == strCurrencyOutTag)
                                {
                                    // Joining with "-" yields exactly "-" only when both parts are
                                    // empty. For example, BankCode "" with BankAccount "123" gives
                                    // "-123" and is accepted.
                                    if (bankAcc.BankCode + "-" + bankAcc.BankAccount != "-")
                                    {
                                        bankAccountData.BankAccount = bankAcc.BankAccount;
                                        bankAccountData.BankCode = bankAcc.BankCode;
                                        bankAccountData.BrokerBankAccount = bankAcc.BrokerBankAccount;
                                        bankAccountData.BrokerBankCode = bankAcc.BrokerBankCode;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // A failure is logged, and whatever bank fields were already cleared stay empty.
                Func.SystemLogger(Define.LogStatus.ERROR, this, err.Message + Environment.NewLine + err.StackTrace);
            }
        }
    }
}
