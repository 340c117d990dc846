/*
 * Drives a withdrawal request form whose inputs fill in as a cascade: choosing an account asks the
 * parent control to query margin and rebuilds the currency list, and choosing a currency binds the
 * withdrawable-margin text and rebuilds the bank account list. The data comes from maps held by
 * the UserControl1 passed to the constructor, and that control's MainGrid is re-enabled whenever
 * this window hides. ButtonEnter_Click validates the inputs and copies the choices into the public
 * fields and isResult before hiding. Cancel and the close button clear isResult instead. The
 * window is hidden, never closed, here, so those fields keep their values after it disappears.
 */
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

namespace TWFundQuery
{
    /// <summary>
    /// FundApplyWindow.xaml 的互動邏輯
    /// </summary>
    public partial class FundApplyWindow : Window
    {
        /// <summary>
        /// Every setup step runs inside one try block. An exception is logged, and the remaining
        /// steps are skipped, so later labels may keep their XAML text and parent may stay null.
        /// </summary>
        public FundApplyWindow(UserControl1 userControl1)
        {
            InitializeComponent();
            try
            {
                // The font override runs only when EnableFontSize is "1", which is also the
                // default passed here. A FontSize setting of "1", "2" or "3" picks the small,
                // medium or large common property, with fallbacks 11, 13 and 15. Any other value
                // leaves dbFontsize at its field initializer of 11. For example, FontSize "3" with
                // no Large property set gives 15.
                if (Func.GetAppGlobalPermanentData("EnableFontSize", "1", true).ToString() == "1")
                {
                    string strFont = Func.GetAppGlobalPermanentData("FontSize", "2", false).ToString();
                    if (strFont == "1")
                    {
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString(), out dbFontsize);
                    }
                    else if (strFont == "2")
                    {
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString(), out dbFontsize);
                    }
                    else if (strFont == "3")
                    {
                        double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString(), out dbFontsize);
                    }
                    // The window and each title text block receive the same size, so every label
                    // follows the chosen setting.
                    this.FontSize = dbFontsize;
                    TitleApplyDate.FontSize = dbFontsize;
                    TitleAccount.FontSize = dbFontsize;
                    TitleCurrency.FontSize = dbFontsize;
                    TitleExcessEquity.FontSize = dbFontsize;
                    TitleMoney.FontSize = dbFontsize;
                    EndMoney.FontSize = dbFontsize;
                    TitleBankAccount.FontSize = dbFontsize;
                    TitlePwd.FontSize = dbFontsize;
                    TitleMoney.FontSize = dbFontsize;
                    EndMoney.FontSize = dbFontsize;
                    Money.FontSize = dbFontsize;
                    textblockDateTime.FontSize = dbFontsize;
                }
                // The selection handlers and ButtonEnter_Click return early while parent is null.
                // The cancel and close handlers use it directly to re-enable its MainGrid.
                parent = userControl1;

                // Each label is read from the resource dictionary under its key, and the Chinese
                // text is the fallback when the key is absent.
                TitleApplyDate.Text = Func.GetResource("TWFundQuery.FundApplyWindow.Title.k01", "申請日").ToString();
                TitleAccount.Text = Func.GetResource("TWFundQuery.FundApplyWindow.Title.k02", "帳號").ToString();
                TitleCurrency.Text = Func.GetResource("TWFundQuery.FundApplyWindow.Title.k03", "幣別").ToString();
                TitleExcessEquity.Text = Func.GetResource("TWFundQuery.FundApplyWindow.Title.k04", "可出金保證金").ToString();
                TitleMoney.Text = Func.GetResource("TWFundQuery.FundApplyWindow.Title.k05", "提領金額").ToString();
                EndMoney.Text = Func.GetResource("TWFundQuery.FundApplyWindow.Title.k051", "元").ToString();
                TitleBankAccount.Text = Func.GetResource("TWFundQuery.FundApplyWindow.Title.k06", "轉入銀行帳號").ToString();
                TitlePwd.Text = Func.GetResource("TWFundQuery.FundApplyWindow.Title.k07", "密碼").ToString();
                ButtonEnter.Content = Func.GetResource("TWFundQuery.FundApplyWindow.Button.k01", "申請").ToString();
                ButtonCancel.Content = Func.GetResource("TWFundQuery.FundApplyWindow.Button.k02", "取消").ToString();
                Loading.Text = Func.GetResource("TWFundQuery.FundApplyWindow.Loading.k01", "銀行帳號查詢中，無法點擊出金按鍵").ToString();
                // Shows today's local date in the current culture's short date format. It is set
                // once and is not refreshed while the window stays open.
                textblockDateTime.Text = DateTime.Today.ToShortDateString();

                // The lock icon starts as the unlocked image, which matches isLocked starting
                // false.
                acclockimage.Source = Func.GetImageFromFile(this, Prop.AppDictionariesAPath + Prop.AppCulture + "/Dictionaries/Images/unlock_blue.png", System.Drawing.Imaging.ImageFormat.Png, true);

                // The button font defaults to 24. The loading text is kept 4 points smaller, so
                // the default 24 gives 20.
                double dbButtonFontSize = 24;
                double.TryParse(Func.GetAppCommonProperty("ButtonFontSize", "24").ToString(), out dbButtonFontSize);
                ButtonEnter.FontSize = dbButtonFontSize;
                ButtonCancel.FontSize = dbButtonFontSize;
                Loading.FontSize = dbButtonFontSize - 4;

                // All inputs start disabled with an empty amount. comboAccount_SelectionChanged
                // enables them once a valid account item is selected.
                Money.IsEnabled = false;
                Money.Text = "";
                comboCurrency.IsEnabled = false;
                comboBankAccount.IsEnabled = false;
                comboAccount.IsEnabled = false;
                // When the main window is minimized or hidden, the dialog opens centred on the
                // screen; otherwise it opens centred on its owner.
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
                    this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    
                }
                // Each broker shows different rows. gridRow5 is the registered bank account and
                // gridRow6 is the password. HN and HNUAT use no bank account row. The FB and
                // CYVEMEX groups use no password row, and comboAccount_SelectionChanged collapses
                // it again. For these systems the loading overlay is removed at once; for any
                // other system it stays over the buttons, and ButtonEnter_Click ignores clicks
                // until something else collapses it.
                if (strTCSystemName == "HN" || strTCSystemName == "HNUAT")
                {
                    border_loading.Visibility = Visibility.Collapsed;
                    gridRow5.Visibility = Visibility.Collapsed;
                }
                else if (strTCSystemName == "FB" || strTCSystemName == "FBUAT" || strTCSystemName == "CYVEMEX" || strTCSystemName == "CATHAYUAT")
                {
                    border_loading.Visibility = Visibility.Collapsed;
                    gridRow6.Visibility = Visibility.Collapsed;
                }
                // Only CYVEMEX and CATHAYUAT get the refresh button, whose handler reloads the
                // margin for the selected account.
                if (strTCSystemName == "CYVEMEX" || strTCSystemName == "CATHAYUAT")
                {
                    btn_query.Visibility = Visibility.Visible;
                }
            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <summary>
        /// Hooks the window template's parts by name: PART_Close runs the same close logic as
        /// cancel, and PART_TITLEBAR starts a drag on left button down. A template that lacks
        /// either part leaves that hook unattached, and any exception is logged.
        /// </summary>
        public override void OnApplyTemplate()
        {
            try
            {
                Button _btnMin = this.GetTemplateChild("PART_Close") as Button;
                if (_btnMin != null)
                {
                    _btnMin.Click += btn_close_Click;
                }

                Border _TitleBar = this.GetTemplateChild("PART_TITLEBAR") as Border;
                if (_TitleBar != null)
                {
                    _TitleBar.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
                }

            }
            catch (Exception e)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove moves the whole window while the left button stays down on the title bar
            // part.
            this.DragMove();
        }

        /// <summary>
        /// Closing through the template button counts as a cancel, so a caller checking isResult
        /// sees false.
        /// </summary>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            isResult = false;
            parent.MainGrid.IsEnabled = true;
            this.Hide();
        }

        /// <summary>
        /// This is the owning control. It holds the account, margin and bank account maps that the
        /// selection handlers read, and its MainGrid is re-enabled on every path that hides this
        /// window.
        /// </summary>
        private UserControl1 parent;
        /// <summary>
        /// These public result fields are written by the handlers below and read after the window
        /// hides. strAccount, strCurrency and strBankAccount hold the Tag of the chosen combo
        /// items, strOB comes from the margin record of the chosen currency, and dMoney is the
        /// parsed amount.
        /// </summary>
        public string strAccount = "";
        public string strCurrency = "";
        public string strBankAccount = "";
        public string strOB = "";
        public string strPassword = "";
        public bool isResult = false;
        /// <summary>
        /// isLocked is toggled only by the lock image handler and is not read elsewhere in this
        /// class.
        /// </summary>
        public bool isLocked = false;
        public decimal dMoney = 0;

        /// <summary>
        /// Stays 11 unless the constructor picks a configured small, medium or large size.
        /// </summary>
        double dbFontsize = 11;
        /// <summary>
        /// strDomestic and strForeign prefix the Tags and Contents of currency items built from the
        /// resource lists, giving values such as prefix plus "-" plus the currency code.
        /// </summary>
        private String strDomestic = ((String)Func.GetResource("TWFundQuery.k01", "國內")).ToString();
        private String strForeign = ((String)Func.GetResource("TWFundQuery.k02", "國外")).ToString();
        /// <summary>
        /// Field initializers run before the constructor body, so strTCSystemName is already read
        /// when the constructor chooses which rows to hide. It is not re-read later.
        /// </summary>
        private string strTCSystemName = Func.GetAppGlobalPermanentData("TCSystemName", "", false).ToString();
        /// <summary>
        /// Validates the form, stores the choices in the public fields and hides the window on
        /// success. The checks run in a fixed order, and only the first failure is reported, in an
        /// OK-only dialog, while the window stays open. For example, an amount of 1500 with the
        /// margin text showing 1,000 passes the first four checks and fails the last one, because
        /// decimal.TryParse accepts the thousands separator and reads 1000.
        /// </summary>
        private void ButtonEnter_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (border_loading.Visibility == Visibility.Visible)
                {
                    return;
                }
                if (parent == null)
                {
                    return;
                }

                int nErrorRecord = 0;
                // isResult is set before validation, so it stays true while a failed attempt keeps
                // the window open. Only cancel, close or an exception reset it.
                isResult = true;

                ComboBoxItem selectedItemAccount = this.comboAccount.SelectedItem as ComboBoxItem;
                if (selectedItemAccount != null)
                {
                    // When a combo has no selection, the matching field keeps whatever an earlier
                    // click stored.
                    strAccount = selectedItemAccount.Tag.ToString();
                }
                ComboBoxItem selectedItemCurrency = this.comboCurrency.SelectedItem as ComboBoxItem;
                if (selectedItemCurrency != null)
                {
                    strCurrency = selectedItemCurrency.Tag.ToString();
                }
                ComboBoxItem selectedItemBankAccount = this.comboBankAccount.SelectedItem as ComboBoxItem;
                if (selectedItemBankAccount != null)
                {
                    strBankAccount = selectedItemBankAccount.Tag.ToString();
                }
                // A failed parse leaves dMoney at 0, so text such as "abc" is reported by the
                // amount check.
                decimal.TryParse(Money.Text, out dMoney);
                decimal bMoney;
                // The limit comes from the displayed margin text. The "--" placeholder does not
                // parse, so bMoney becomes 0, and any positive amount then fails the final check.
                decimal.TryParse(Textblk_ExcessEquity.Text, out bMoney);
                // The password is copied into strPassword and then the box is emptied, so a failed
                // attempt needs the password typed again.
                strPassword = PwdBox.Password;
                PwdBox.Password = "PWD";
                PwdBox.Password = "";
                if (strAccount == "")
                {
                    nErrorRecord = 1;
                }
                else if (strCurrency == "")
                {
                    nErrorRecord = 2;
                }
                else if (gridRow5.Visibility == Visibility.Visible && strBankAccount == "")
                {
                    nErrorRecord = 3;
                }
                else if (dMoney <= 0)
                {
                    nErrorRecord = 4;
                }
                else if (gridRow6.Visibility == Visibility.Visible && strPassword == "")
                {
                    nErrorRecord = 5;
                }
                else if (dMoney > bMoney)
                {
                    nErrorRecord = 6;
                }
                if (nErrorRecord != 0)
                {
                    // The error dialog has a fixed 300 by 150 size, no check box and no No button.
                    // It is owned by this window and kept topmost, and ShowDialog blocks until the
                    // user dismisses it.
                    TCoreAPI.DialogWindow customDialog = new TCoreAPI.DialogWindow(false);
                    customDialog.SizeToContent = SizeToContent.Manual;
                    customDialog.Height = 150;
                    customDialog.Width = 300;
                    customDialog.checkBox.Visibility = Visibility.Collapsed;
                    customDialog.Owner = Window.GetWindow(this);
                    customDialog.btn_no.Visibility = Visibility.Collapsed;
                    if (nErrorRecord == 1)
                    {
                        customDialog.txtBlock1.Text = Func.GetResource("TWFundQuery.FundApplyWindow.Error.k01", "沒有選擇帳號").ToString();
                    }
                    else if (nErrorRecord == 2)
                    {
                        customDialog.txtBlock1.Text = Func.GetResource("TWFundQuery.FundApplyWindow.Error.k02", "沒有選擇幣別").ToString();
                    }
                    else if (nErrorRecord == 3)
                    {
                        customDialog.txtBlock1.Text = Func.GetResource("TWFundQuery.FundApplyWindow.Error.k03", "沒有選擇銀行帳號").ToString();
                    }
                    else if (nErrorRecord == 4)
                    {
                        customDialog.txtBlock1.Text = Func.GetResource("TWFundQuery.FundApplyWindow.Error.k04", "輸入金額錯誤").ToString();
                    }
                    else if (nErrorRecord == 5)
                    {
                        customDialog.txtBlock1.Text = Func.GetResource("TWFundQuery.FundApplyWindow.Error.k05", "沒有輸入密碼").ToString();
                    }
                    else if (nErrorRecord == 6)
                    {
                        customDialog.txtBlock1.Text = Func.GetResource("TWFundQuery.FundApplyWindow.Error.k06", "出金金額超過可出金金額上限").ToString();
                    }
                    customDialog.Topmost = true;
                    customDialog.ShowDialog();
                }
                else
                {
                    // On success, the parent grid is re-enabled before hiding, and the caller
                    // reads the stored fields.
                    parent.MainGrid.IsEnabled = true;
                    this.Hide();
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged and handled like a cancel: the result is cleared, the
                // parent grid is re-enabled and the window hides.
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
                isResult = false;
                parent.MainGrid.IsEnabled = true;
                this.Hide();
            }
            
        }

        /// <summary>
        /// Flips isLocked and shows the image for the new state: red lock when it becomes true,
        /// blue unlock when it becomes false. The images are loaded from the culture's
        /// Dictionaries/Images folder under Prop.AppRootPath.
        /// </summary>
        public void acclockimage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (isLocked)
            {
                acclockimage.Source = Func.GetImageFromFile(this, Prop.AppRootPath + Prop.AppCulture + "/Dictionaries/Images/unlock_blue.png", System.Drawing.Imaging.ImageFormat.Png, true); 
            }
            else
            {
                acclockimage.Source = Func.GetImageFromFile(this, Prop.AppRootPath + Prop.AppCulture + "/Dictionaries/Images/lock_red.png", System.Drawing.Imaging.ImageFormat.Png, true); 
            }
            this.isLocked = !isLocked;
        }

        /// <summary>
        /// Cancel clears the result, gives input back to the parent grid and hides the window.
        /// </summary>
        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            isResult = false;
            parent.MainGrid.IsEnabled = true;
            this.Hide();
        }

        /// <summary>
        /// Rebuilds the currency list for the selected account and asks the parent to query that
        /// account's margin. btn_query_Click also calls it with null arguments to refresh, and that
        /// call passes false as QueryMargin's second argument, while a real selection event passes
        /// true. Selecting the first currency at the end raises comboCurrency_SelectionChanged,
        /// which loads the margin and bank accounts.
        /// </summary>
        public void comboAccount_SelectionChanged(
            object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (parent == null)
                {
                    return;
                }
                this.Money.IsEnabled = true;
                comboCurrency.IsEnabled = true;
                // Clearing the items drops the current currency selection. That raises
                // comboCurrency_SelectionChanged with no selection, which shows the "--"
                // placeholder until a new currency is selected.
                comboCurrency.Items.Clear();
                comboBankAccount.IsEnabled = true;
                comboAccount.IsEnabled = true;

                ComboBoxItem selectedItem = this.comboAccount.SelectedItem as ComboBoxItem;
                if (selectedItem != null && selectedItem.Tag != null)
                {
                    string strKey = selectedItem.Tag.ToString();
                    parent.QueryMargin(strKey, e != null);


                    // This value filters the list. An empty value keeps everything, "1" drops the
                    // foreign resource entries, "2" drops the domestic resource entries, and
                    // margin-built entries are dropped when their OB equals it. The account's
                    // Region "2" maps to "1", "4" maps to "2", and any other Region, or an account
                    // missing from the map, maps to empty.
                    string strInsufficientCurrency = "";
                    if (parent.m_mapAcc2ADIAccount.ContainsKey(strKey))
                    {
                        if (parent.m_mapAcc2ADIAccount[strKey].GetStringItem("Region") == "2")
                            strInsufficientCurrency = "1";
                        else if (parent.m_mapAcc2ADIAccount[strKey].GetStringItem("Region") == "4")
                            strInsufficientCurrency = "2";
                        else
                            strInsufficientCurrency = "";
                    }
                    // Setting TWFundQuery_ShowApplyOBAccount to "0" forces "1" whatever the Region
                    // is.
                    if (Func.GetAppCommonProperty("TWFundQuery_ShowApplyOBAccount", "1").ToString() == "0")
                    {
                        strInsufficientCurrency = "1";
                    }

                    // The password row follows an account flag: s102 for HN and HNUAT, and s101
                    // for EVTAVIK and KGIUAT. It is always hidden for the FB and Cathay groups.
                    // Any other system keeps the visibility set in the constructor.
                    if (strTCSystemName == "HN" || strTCSystemName == "HNUAT")
                    {
                        if (parent.m_mapAcc2ADIAccount[strKey].GetStringItem("s102") == "Y")
                        {
                            gridRow6.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            gridRow6.Visibility = Visibility.Collapsed;
                        }
                    }
                    else if (strTCSystemName == "EVTAVIK" || strTCSystemName == "KGIUAT")
                    {
                        if (parent.m_mapAcc2ADIAccount[strKey].GetStringItem("s101") == "Y")
                        {
                            gridRow6.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            gridRow6.Visibility = Visibility.Collapsed;
                        }
                    }
                    else if (strTCSystemName == "FB" || strTCSystemName == "FBUAT" || strTCSystemName == "CYVEMEX" || strTCSystemName == "CATHAYUAT")
                    {
                        gridRow6.Visibility = Visibility.Collapsed;
                    }
                    string sForeignCurrency = null;
                    string sDomesticCurrency = null;
                    string sForeignTag = null;
                    string sDomesticTag = null;
                    // CYVEMEX and CATHAYUAT read their currency lists from their own resource
                    // keys; every other system shares the generic keys.
                    if (strTCSystemName.Equals("CATHAYUAT") || strTCSystemName.Equals("CYVEMEX"))
                    {
                        sForeignCurrency = Func.GetResource("TWFundQuery.CYVEMEX.Apply.ForeignCurrency.Content", "").ToString();   // 國外幣別內容
                        sDomesticCurrency = Func.GetResource("TWFundQuery.CYVEMEX.Apply.DomesticCurrency.Content", "").ToString(); // 國內幣別內容
                        sForeignTag = Func.GetResource("TWFundQuery.CYVEMEX.Apply.ForeignCurrency.Tag", "").ToString();   // 國外幣別tag
                        sDomesticTag = Func.GetResource("TWFundQuery.CYVEMEX.Apply.DomesticCurrency.Tag", "").ToString(); // 國內幣別tag
                    }
                    else
                    {
                        sForeignCurrency = Func.GetResource("TWFundQuery.Apply.ForeignCurrency.Content", "").ToString();   // 國外幣別內容
                        sDomesticCurrency = Func.GetResource("TWFundQuery.Apply.DomesticCurrency.Content", "").ToString(); // 國內幣別內容
                        sForeignTag = Func.GetResource("TWFundQuery.Apply.ForeignCurrency.Tag", "").ToString();   // 國外幣別tag
                        sDomesticTag = Func.GetResource("TWFundQuery.Apply.DomesticCurrency.Tag", "").ToString(); // 國內幣別tag
                    }
                    // Each resource holds a comma-separated list. The Content and Tag lists are
                    // paired by position, so the loops bounded by a Tag list index the matching
                    // Content list with the same i. Both lists need the same length. For example,
                    // Tags "USD,JPY" with Contents "美金,日圓" give items tagged 國外-USD and 國外-JPY.
                    List<String> result_OBName1 = new List<String>();
                    if (sForeignCurrency != null)
                    {
                        result_OBName1 = sForeignCurrency.Split(',').ToList();
                    }
                    List<String> result_OBName12 = new List<String>();
                    if (sForeignTag != null)
                    {
                        result_OBName12 = sForeignTag.Split(',').ToList();
                    }
                    List<String> result_OBName2 = new List<String>();
                    if (sDomesticCurrency != null)
                    {
                        result_OBName2 = sDomesticCurrency.Split(',').ToList(); //國內幣別內容
                    }
                    List<String> result_OBName22 = new List<String>();
                    if (sDomesticTag != null)
                    {
                        result_OBName22 = sDomesticTag.Split(',').ToList(); //國內幣別Tag
                    }

                    // 國內外幣別ComboItem-如：" 國內 USD - 美金"
                    if (sForeignCurrency != "" && sDomesticCurrency != "")
                    {
                        // 判斷是國內幣別還是國外幣別
                        if (strInsufficientCurrency != "2")
                        {
                            // When both lists are configured, the items come only from resources,
                            // domestic entries first, and the margin map is not consulted.
                            for (int i = 0; i < result_OBName22.Count; i++)
                            {
                                ComboBoxItem ACItem = new ComboBoxItem();
                                ACItem.Tag = strDomestic + "-" + result_OBName22[i];
                                ACItem.Content = strDomestic + "-" + result_OBName2[i];
                                comboCurrency.Items.Add(ACItem);
                            }
                        }
                        if (strInsufficientCurrency != "1")
                        {
                            for (int i = 0; i < result_OBName12.Count; i++)
                            {
                                ComboBoxItem ACItem = new ComboBoxItem();
                                ACItem.Tag = strForeign + "-" + result_OBName12[i];
                                ACItem.Content = strForeign + "-" + result_OBName1[i];
                                comboCurrency.Items.Add(ACItem);
                            }
                        }
                    }
                    // ComboItem-如：" 國外幣別 - 美金" 
                    else if (sForeignCurrency != "") // 國外幣別
                    {
                        if (strInsufficientCurrency != "2")
                        {
                            // Margin keys take the form account-tag, as
                            // comboCurrency_SelectionChanged looks them up, so keys containing the
                            // selected account are the ones this account owns.
                            Dictionary<string, string> mapCurrencyTypeCode2ADIAccount = new Dictionary<string, string>();
                            foreach (string strAC in parent.m_mapAcc2MarginData.Keys.ToList())
                            {
                                if (!strAC.Contains(strKey))
                                {
                                    continue;
                                }
                                MarginData marginData = parent.m_mapAcc2MarginData[strAC];
                                string strCurrency_ = marginData.CurrencyToClient;
                                // Base-currency rows are skipped, and each OBCHT-currency pair is
                                // added once. The pair is recorded before the OB filter, so a
                                // filtered pair is not considered again. The Tag equals the pair,
                                // so the later account-tag lookup finds the same margin record.
                                // For example, OBCHT 國外 with USD and a resource
                                // TWFundQuery.Currency.kUSD of 美金 gives Content 國外-美金USD; without
                                // the resource the code appears twice, as 國外-USDUSD.
                                if (!marginData.CurrencyToClient.ToUpper().Contains("BaseCurrency".ToUpper())
                                    && !mapCurrencyTypeCode2ADIAccount.ContainsKey(marginData.OBCHT + "-" + marginData.CurrencyToClient))
                                {
                                    mapCurrencyTypeCode2ADIAccount[marginData.OBCHT + "-" + marginData.CurrencyToClient] = marginData.OBCHT + "-" + marginData.CurrencyToClient;
                                    if (marginData.OB == strInsufficientCurrency)
                                        continue;

                                    ComboBoxItem ACItem = new ComboBoxItem();
                                    ACItem.Tag = marginData.OBCHT + "-" + marginData.CurrencyToClient;
                                    ACItem.Content = marginData.OBCHT + "-"
                                        + Func.GetResource("TWFundQuery.Currency.k" + marginData.CurrencyToClient, marginData.CurrencyToClient).ToString()
                                        + marginData.CurrencyToClient;
                                    this.comboCurrency.Items.Add(ACItem);
                                }
                            }
                        }
                        // After the margin-built entries, the configured foreign list is appended
                        // unless the filter value is "1".
                        if (strInsufficientCurrency != "1")
                        {
                            for (int i = 0; i < result_OBName12.Count; i++)
                            {
                                ComboBoxItem ACItem = new ComboBoxItem();
                                ACItem.Tag = strForeign + "-" + result_OBName12[i];
                                ACItem.Content = strForeign + "-" + result_OBName1[i];
                                comboCurrency.Items.Add(ACItem);
                            }
                        }
                    }
                    // ComboItem-如：" 國內幣別 - 台幣"
                    else if (sDomesticCurrency != "") // 國內幣別
                    {
                        if (strInsufficientCurrency != "2")
                        {
                            // When only the domestic list is configured, the resource entries come
                            // first and the margin-built entries are appended after them, unless
                            // the filter value is "1".
                            for (int i = 0; i < result_OBName22.Count; i++)
                            {
                                ComboBoxItem ACItem = new ComboBoxItem();
                                ACItem.Tag = strDomestic + "-" + result_OBName22[i];
                                ACItem.Content = strDomestic + "-" + result_OBName2[i];
                                comboCurrency.Items.Add(ACItem);
                            }
                        }
                        if (strInsufficientCurrency != "1")
                        {
                            Dictionary<string, string> mapCurrencyTypeCode2ADIAccount = new Dictionary<string, string>();
                            foreach (string strAC in parent.m_mapAcc2MarginData.Keys.ToList())
                            {
                                if (!strAC.Contains(strKey))
                                {
                                    continue;
                                }
                                MarginData marginData = parent.m_mapAcc2MarginData[strAC];
                                string strCurrency_ = marginData.CurrencyToClient;
                                if (!marginData.CurrencyToClient.ToUpper().Contains("BaseCurrency".ToUpper())
                                    && !mapCurrencyTypeCode2ADIAccount.ContainsKey(marginData.OBCHT + "-" + marginData.CurrencyToClient))
                                {
                                    mapCurrencyTypeCode2ADIAccount[marginData.OBCHT + "-" + marginData.CurrencyToClient] = marginData.OBCHT + "-" + marginData.CurrencyToClient;
                                    if (marginData.OB == strInsufficientCurrency)
                                        continue;

                                    ComboBoxItem ACItem = new ComboBoxItem();
                                    ACItem.Tag = marginData.OBCHT + "-" + marginData.CurrencyToClient;
                                    ACItem.Content = marginData.OBCHT + "-"
                                        + Func.GetResource("TWFundQuery.Currency.k" + marginData.CurrencyToClient, marginData.CurrencyToClient).ToString()
                                        + marginData.CurrencyToClient;
                                    this.comboCurrency.Items.Add(ACItem);
                                }
                            }
                        }
                    }
                    // ComboItem-如：" 國外 USD - 美金" 
                    else
                    {
                        // With no resource lists configured, every item comes from margin data,
                        // walked through a copy of the map taken in key order.
                        Dictionary<string, MarginData> temp =
                            parent.m_mapAcc2MarginData
                            .OrderBy(o => o.Key)
                            .ToDictionary(p => p.Key, p => p.Value);

                        Dictionary<string, string> mapCurrencyTypeCode2ADIAccount = new Dictionary<string, string>();
                        foreach (string strAC in temp.Keys.ToList())
                        {
                            if (!strAC.Contains(strKey))
                            {
                                continue;
                            }
                            MarginData marginData = parent.m_mapAcc2MarginData[strAC];
                            string strCurrency_ = marginData.CurrencyToClient;
                            // Here the OB filter is part of the condition, so a filtered pair is
                            // not recorded and is skipped on each of its occurrences.
                            if (!marginData.CurrencyToClient.ToUpper().Contains("BaseCurrency".ToUpper())
                                && !mapCurrencyTypeCode2ADIAccount.ContainsKey(marginData.OBCHT + "-" + marginData.CurrencyToClient)
                                && marginData.OB != strInsufficientCurrency)
                            {
                                mapCurrencyTypeCode2ADIAccount[marginData.OBCHT + "-" + marginData.CurrencyToClient] = marginData.OBCHT + "-" + marginData.CurrencyToClient;

                                ComboBoxItem ACItem = new ComboBoxItem();
                                ACItem.Tag = marginData.OBCHT + "-" + marginData.CurrencyToClient;
                                ACItem.Content = marginData.OBCHT + "-"
                                    + Func.GetResource("TWFundQuery.Currency.k" + marginData.CurrencyToClient, marginData.CurrencyToClient).ToString()
                                    + marginData.CurrencyToClient;
                                this.comboCurrency.Items.Add(ACItem);
                            }
                        }
                    }
                    // Selecting the first item raises comboCurrency_SelectionChanged, which loads
                    // the margin figure and bank accounts for it.
                    comboCurrency.SelectedIndex = 0;
                }
                else
                {
                    // With no valid account item, the inputs are disabled again. If the list has
                    // items, the first is selected, which re-enters this handler with a valid item
                    // and re-enables them.
                    this.Money.IsEnabled = false;
                    Money.Text = "";
                    comboCurrency.IsEnabled = false;
                    comboBankAccount.IsEnabled = false;
                    this.comboAccount.IsEnabled = false;
                    if (comboAccount.Items.Count > 0)
                    {
                        comboAccount.SelectedIndex = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }


        /// <summary>
        /// Binds the margin text to the record for the selected account and currency tag, stores
        /// that record's OB in strOB and rebuilds the bank account list. The amount is cleared on
        /// every currency change, so an amount typed for one currency is never carried over to
        /// another.
        /// </summary>
        public void comboCurrency_SelectionChanged(
                object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (parent == null)
                {
                    return;
                }
                ComboBoxItem selectedItemCurrency = this.comboCurrency.SelectedItem as ComboBoxItem;
                comboBankAccount.Items.Clear();
                comboBankAccount.IsEnabled = true;
                this.Money.IsEnabled = true;
                this.Money.Text = "";
                if (selectedItemCurrency != null && selectedItemCurrency.Tag != null)
                {
                    ComboBoxItem selectedItemAccount = this.comboAccount.SelectedItem as ComboBoxItem;
                    if (selectedItemAccount != null && selectedItemAccount.Tag != null)
                    {
                        string strKey = selectedItemAccount.Tag.ToString();
                        string strOBCHT_Currency = selectedItemCurrency.Tag.ToString();
                        // The lookup key is the account Tag plus "-" plus the currency Tag. A
                        // missing record shows the "--" placeholder, and strOB then keeps its
                        // earlier value.
                        if (parent.m_mapAcc2MarginData.ContainsKey(strKey + "-" + strOBCHT_Currency))
                        {
                            Textblk_ExcessEquity.DataContext = parent.m_mapAcc2MarginData[strKey + "-" + strOBCHT_Currency];
                            strOB = parent.m_mapAcc2MarginData[strKey + "-" + strOBCHT_Currency].OB;
                        }
                        else
                        {
                            MarginData marginData = new MarginData();
                            marginData.ExcessEquity = "--";
                            Textblk_ExcessEquity.DataContext = marginData;
                        }

                        // 約定帳號
                        bool boolHasData = false;
                        if (parent.m_mapAcc2ListBankAccountQueryData.ContainsKey(strKey))
                        {
                            List<string> list = new List<string>();
                            foreach (BankAccountQueryData data in parent.m_mapAcc2ListBankAccountQueryData[strKey])
                            {
                                // When the selected tag is exactly 國外-TWD-BaseCurrency, bank rows
                                // are compared against 國外-*** instead of the tag itself.
                                string strOBCHT_Currency_ = strOBCHT_Currency.Equals("國外-TWD-BaseCurrency") ? "國外-***" : strOBCHT_Currency;
                                if (data.OBCHT + "-" + data.Currency == strOBCHT_Currency_ && data.OB == strOB)// 內外幣別一致且為約定帳戶
                                {
                                    // Rows with either a bank code or an account number become a
                                    // "code-account" item, and repeated values are skipped. For
                                    // example, code 012 and account 345 give 012-345.
                                    if (!String.IsNullOrWhiteSpace(data.BankCode) || !String.IsNullOrWhiteSpace(data.BankAccount))
                                    {
                                        string strValue = data.BankCode + "-" + data.BankAccount;
                                        if (!list.Contains(strValue))
                                        {
                                            list.Add(strValue);

                                            ComboBoxItem itemBank = new ComboBoxItem();
                                            itemBank.Content = strValue;
                                            itemBank.Tag = strValue;
                                            comboBankAccount.Items.Add(itemBank);
                                            boolHasData = true;
                                        }
                                    }
                                }
                            }
                        }
                        // With no matching row, a single disabled placeholder with an empty Tag is
                        // shown. ButtonEnter_Click then stores an empty strBankAccount and reports
                        // the missing bank account while that row is visible.
                        if (!boolHasData)
                        {
                            ComboBoxItem itemBank = new ComboBoxItem();
                            itemBank.Content = Func.GetResource("TWFundQuery.FundApplyWindow.NoBankAccount", "無約定帳號").ToString();
                            itemBank.Tag = "";
                            comboBankAccount.Items.Add(itemBank);
                            comboBankAccount.IsEnabled = false;
                        }
                        // The first bank item, real or placeholder, is selected so
                        // ButtonEnter_Click always finds a selection.
                        comboBankAccount.SelectedIndex = 0;
                    }
                    else
                    {
                        // 出錯用
                        MarginData marginData = new MarginData();
                        marginData.ExcessEquity = "--";
                        Textblk_ExcessEquity.DataContext = marginData;
                        comboBankAccount.IsEnabled = false;
                    }
                }
                else
                {
                    // 出錯用
                    MarginData marginData = new MarginData();
                    marginData.ExcessEquity = "--";
                    Textblk_ExcessEquity.DataContext = marginData;
                }
                // The amount box is disabled only when there is no margin record or ExcessEquity
                // is exactly "0". With "--" it stays enabled, but ButtonEnter_Click reads the
                // limit as 0 and rejects any amount.
                MarginData marginDataTemp = Textblk_ExcessEquity.DataContext as MarginData;
                if (marginDataTemp == null || marginDataTemp.ExcessEquity == "0")
                {
                    Money.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.ERROR, this, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>
        /// Shows the "--" placeholder at once, then reruns comboAccount_SelectionChanged after a
        /// short wait on a worker thread. The rerun is marshalled through the Dispatcher because
        /// only the UI thread may touch the controls. The null event arguments make the handler
        /// pass false to QueryMargin.
        /// </summary>
        private void btn_query_Click(object sender, RoutedEventArgs e)
        {
            MarginData marginData = new MarginData();
            marginData.ExcessEquity = "--";
            Textblk_ExcessEquity.DataContext = marginData;
            (new System.Threading.Thread(new System.Threading.ThreadStart(delegate
            {
                System.Threading.Thread.Sleep(200); // 等候出金保證金畫面刷新NA，避免畫面仍是舊資料
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal,
                    new System.Threading.ThreadStart(delegate
                    {
                        comboAccount_SelectionChanged(null, null);
                    }));
            }))).Start();
        }


    }
}
