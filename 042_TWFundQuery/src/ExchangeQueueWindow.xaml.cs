/*
 * Edits the ordered list of currencies used for exchange, with up to eight rows, each holding a
 * currency combo box. The saved list is read as comma-separated currency tags and opens with one
 * empty row per stored tag. As each row's combo loads, it is filled from paired display and tag
 * resource lists and given the next stored tag, so the stored order is restored. Closing through
 * the template's close image checks that every row has a selection and no tag repeats. Only then
 * is the joined tag list written back and the window closed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using I4Framework;
using TCoreAPI;
using static I4Framework.Define;

namespace TWFundQuery
{
    /// <summary>
    /// ExchangeQueueWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ExchangeQueueWindow : Window
    {
        /// <summary>
        /// Upper bound on the number of rows the add button allows.
        /// </summary>
        private const int nMaxQueue = 8;//最大換匯幣別數目
        /// <summary>
        /// Static, but the constructor assigns a fresh collection, so each new window starts from
        /// its own empty list.
        /// </summary>
        public static ObservableCollection<ExchangeColumnData> colDatas = new ObservableCollection<ExchangeColumnData>();

        private double dbFontsize = 11;
        /// <summary>
        /// Display names and tags are separate comma lists matched by position. The n-th display
        /// entry pairs with the n-th tag, so both resources must list currencies in the same order.
        /// </summary>
        private string _strContentCur = Func.GetResource("TWFundQuery.FundExchangeWindow.Currency.Content", "台幣TWD,美金USD,日圓JPY,港幣HKD,歐元EUR,英鎊GBP,澳幣AUD,新幣SGD").ToString();
        private string _strTagCur = Func.GetResource("TWFundQuery.FundExchangeWindow.Currency.Tag", "TWD,USD,JPY,HKD,EUR,GBP,AUD,SGD").ToString();
        private string _strExchangeQueue = "";
        /// <summary>
        /// Stored tags in saved order. Combos consume them one at a time as they load.
        /// </summary>
        private string[] _arrExchangeQueue;
        bool isComboSeleted = false;
        /// <summary>
        /// _nExchangeQueueCount is the number of stored tags, and _nSeletedComboCount is how many
        /// have been restored so far. isComboSeleted turns true once all stored tags are used, so
        /// later combos default instead.
        /// </summary>
        int _nExchangeQueueCount = 0;
        int _nSeletedComboCount = 0;
        public ExchangeQueueWindow()
        {
            InitializeComponent();
            try{
                colDatas = new ObservableCollection<ExchangeColumnData>();
                Owner = Application.Current.MainWindow;
                this.Icon = Application.Current.MainWindow.Icon;
                #region 2017/6/15 加入字型大小設定切換功能
                if (Func.GetAppGlobalPermanentData("EnableFontSize", "1", true).ToString() == "1")
                {
                    string strSize = Func.GetAppGlobalPermanentData("FontSize", "2", false).ToString();
                    switch (strSize)
                    {
                        case "1":
                            double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Small", "11").ToString(), out dbFontsize);
                            break;
                        case "2":
                            double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Medium", "13").ToString(), out dbFontsize);
                            break;
                        case "3":
                            double.TryParse(Func.GetAppCommonProperty("DockTrader.FontSize.Large", "15").ToString(), out dbFontsize);
                            break;
                    }
                    this.FontSize = dbFontsize;
                }
                #endregion
                myDataGrid.ItemsSource = colDatas;
                // Split on an empty stored value yields a single empty element. That case is
                // detected on the next check and creates no rows.
                _strExchangeQueue = Func.GetAppCommonProperty("TWFundQuery_ExchangeQueue", "").ToString();
                Func.SystemLogger(Define.LogStatus.Info, this, "TWFundQuery_ExchangeQueue GetData:" + _strExchangeQueue);
                _arrExchangeQueue = _strExchangeQueue.Split(',');
                // Example: a stored value of "USD,JPY" gives a count of 2 and two blank rows,
                // which cbCurrency_Loaded later fills in.
                if (_arrExchangeQueue[0] != "")
                {
                    _nExchangeQueueCount = _arrExchangeQueue.Length;
                    for (int i = 0; i < _arrExchangeQueue.Length; i++)
                    {
                        colDatas.Add(new ExchangeColumnData());
                    }
                }
            }catch(Exception ex)
            {
                Func.SystemLogger(Define.LogStatus.Fail, this, ex.Message + System.Environment.NewLine + ex.StackTrace);
            }
            
        }
        public override void OnApplyTemplate()
        {
            // The close and add controls are template images, so they respond to mouse-down rather
            // than Click. Parts missing from the template are not hooked.
            Image btn_close = GetTemplateChild("PART_Close") as Image;

            if (btn_close != null)
            {
                btn_close.MouseLeftButtonDown += btn_close_MouseLeftButtonDown;
            }
            Border brd_title = GetTemplateChild("PART_TITLEBAR") as Border;
            if (brd_title != null)
            {
                brd_title.MouseLeftButtonDown += bdr_MouseLeftButtonDown;
            }
            Image btn_add = GetTemplateChild("PART_Add") as Image;

            if (btn_add != null)
            {
                btn_add.MouseLeftButtonDown += btn_add_MouseLeftButtonDown;
            }
        }
        private void bdr_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
        /// <summary>
        /// Checks every row and builds the comma-joined tag string in row order. The event is
        /// marked handled on every exit, and the window closes only when all rows are selected and
        /// no tag repeats.
        /// </summary>
        private void btn_close_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bool boIsRepeat = false;
            string strExchangeQueue = "";

            for (int i = 0; i < colDatas.Count(); i++)
            {
                // A row without a ComboBoxItem selection leaves the window open without saving.
                if (!(colDatas[i].SelectedItem is ComboBoxItem))
                {
                    e.Handled = true;
                    return;
                }
                for (int j = i + 1; j < colDatas.Count(); j++)
                {
                    if (boIsRepeat)
                    {
                        break;
                    }
                    // This check sits inside the inner loop, so with only one row it never runs;
                    // the check at the top of the outer loop covers that case.
                    if (!(colDatas[j].SelectedItem is ComboBoxItem) || !(colDatas[i].SelectedItem is ComboBoxItem))
                    {
                        e.Handled = true;
                        return;
                    }
                    // Duplicates are compared by tag, not by display text. The first duplicate
                    // pair shows a warning dialog, and boIsRepeat then breaks the inner loops for
                    // the remaining rows, so only one warning appears.
                    if ((colDatas[j].SelectedItem as ComboBoxItem).Tag.ToString() == (colDatas[i].SelectedItem as ComboBoxItem).Tag.ToString())
                    {
                        Func.SystemLogger(Define.LogStatus.Info, this, "Currency Repeate " + (colDatas[j].SelectedItem as ComboBoxItem).Tag.ToString() + "," + (colDatas[i].SelectedItem as ComboBoxItem).Tag.ToString());
                        new TCoreAPI.DialogWindow { Owner = Window.GetWindow(this),
                            SizeToContent = SizeToContent.Manual,
                            Height = 150,
                            Width = 300,
                            btn_no = { Visibility = System.Windows.Visibility.Collapsed },
                            checkBox = { Visibility = System.Windows.Visibility.Collapsed },
                            txtBlock1 = { Text = Func.GetResource("TWFundQuery.WarningWindow.Title.k03", "幣別不得重複,請重新選擇").ToString() },
                            Topmost = true }.ShowDialog();
                        boIsRepeat = true;
                        break;
                    }
                }
                // Example: rows set to USD, then JPY, build "USD,JPY". The same format is read
                // back by the constructor.
                if (strExchangeQueue.Length == 0)
                {
                    strExchangeQueue = (colDatas[i].SelectedItem as ComboBoxItem).Tag.ToString();
                }
                else
                {
                    strExchangeQueue = strExchangeQueue + "," + (colDatas[i].SelectedItem as ComboBoxItem).Tag.ToString();
                }
             
            }
            e.Handled = true;
            // Zero rows pass the checks, so an empty string is saved and the window closes.
            if (!boIsRepeat)
            {
                Func.SystemLogger(Define.LogStatus.Info, this, "TWFundQuery_ExchangeQueue Record:" + strExchangeQueue);
                Func.SetAppCommonProperty("TWFundQuery_ExchangeQueue", strExchangeQueue, false);
                this.Close();
            }
        }
        private void btn_add_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Extra clicks past eight rows are ignored.
            if (colDatas.Count >= nMaxQueue)
                return;
            colDatas.Add(new ExchangeColumnData());
            Func.SystemLogger(Define.LogStatus.Info, this, "Add Currency");
        }
        private void btnDelete_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Removes whichever grid row is selected, which is not necessarily the row whose
            // delete control was clicked.
            int index = myDataGrid.SelectedIndex;
            colDatas.RemoveAt(index);
            Func.SystemLogger(Define.LogStatus.Info, this, "Delete Currency index = " + index.ToString());
        }
        private void cbCurrency_Loaded(object sender, RoutedEventArgs e)
        {
            ComboBox cb_Currency = (ComboBox)sender;
            string[] arrContent = _strContentCur.Split(',');
            string[] arrTag = _strTagCur.Split(',');
            List<string> lsContent = new List<string>();
            List<string> lsTag = new List<string>();
            for (int i = 0; i < arrContent.Length; i++)
            {
                lsContent.Add(arrContent[i]);
            }
            for (int i = 0; i < arrTag.Length; i++)
            {
                lsTag.Add(arrTag[i]);
            }
            // The loop runs over the display list and indexes the tag list in step, so the tag
            // resource needs at least as many entries as the display resource.
            for (int i = 0; i < lsContent.Count; i++)
            {
                ComboBoxItem OwnerCombobox = new ComboBoxItem();
                OwnerCombobox.Tag = lsTag[i];
                OwnerCombobox.Content = lsContent[i];
                cb_Currency.Items.Add(OwnerCombobox);
            }
         
            //修改後才能設定舊值
            if (isComboSeleted == true || _nExchangeQueueCount == 0)
            {
                cb_Currency.SelectedIndex = 0; //預設為台幣
            }
            else
            { 
                for (int i = 0; i < lsContent.Count; i++)
                {
                    // Restoration depends on combos loading in row order. If a stored tag matches
                    // no entry, the counter does not advance, and the next combo tries the same
                    // tag.
                    if (lsTag[i] == _arrExchangeQueue[_nSeletedComboCount])
                    {
                        cb_Currency.SelectedIndex = i;
                        _nSeletedComboCount++;
                        break;
                    }
                }
                // Example: with "USD,JPY" stored, the first combo selects index 1 and the second
                // selects index 2. The counter then reaches 2, which switches later combos to the
                // default.
                if(_nSeletedComboCount == _nExchangeQueueCount)
                {
                    isComboSeleted = true;
                }
            }
            // Combo height follows the font size. For example, a size of 13 gives a height of 33.
            cb_Currency.Height = dbFontsize + 20;
        }
    }
}
