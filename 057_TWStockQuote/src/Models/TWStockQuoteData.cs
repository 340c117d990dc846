using System.Collections.ObjectModel;
using System.Windows;
using TWStockQuote.ViewModels;

namespace TWStockQuote.Models
{
    /// <summary>
    /// 台灣證券即時報價Data
    /// </summary>
    public class TWStockQuoteData
    {
        #region QuoteView

        /// <summary>
        /// QuoteDataGrid Collection
        /// </summary>
        public ObservableCollection<QuoteDataViewModel> listQuoteDataGrid = new ObservableCollection<QuoteDataViewModel>();

        /// <summary>
        /// 成交時間比較方式
        /// </summary>
        public string SortTradeVolumeComment;

        /// <summary>
        /// 成交時間比較方式
        /// </summary>
        public Visibility SortTradeVolumeCommentVisible = Visibility.Hidden;

        /// <summary>
        /// 字型大小
        /// </summary>
        public int SystemFontSize;

        #endregion

        #region ComboBox

        /// <summary>
        /// 商品群組SelectedItem
        /// </summary>
        public ComboBoxViewModel SymbolComboBoxItem;

        /// <summary>
        /// 商品群組SelectedIndex
        /// </summary>
        public int SymbolComboBoxIndex;

        /// <summary>
        /// 排序SelectedItem
        /// </summary>
        public ComboBoxViewModel SortComboBoxItem;

        /// <summary>
        /// 排序SelectedIndex
        /// </summary>
        public int SortComboBoxIndex;

        /// <summary>
        /// 條件過濾SelectedItem
        /// </summary>
        public ComboBoxViewModel FilterComboBoxItem;

        /// <summary>
        /// 條件過濾SelectedIndex
        /// </summary>
        public int FilterComboBoxIndex;

        /// <summary>
        /// 商品欄位ComboBox
        /// </summary>
        public ComboBoxViewModel CompareComboBoxItem;

        /// <summary>
        /// 商品欄位ComboBox索引
        /// </summary>
        public int CompareComboBoxIndex;

        #endregion

        #region DataGridColumn

        /// <summary>
        /// FilterColumnVisible
        /// </summary>
        public Visibility FilterColumnVisible;

        /// <summary>
        /// FilterColumnWidth
        /// </summary>
        public string FilterColumnWidth = "0";

        #endregion

        #region 條件過濾 & 條件過濾視窗

        /// <summary>
        /// 商品名稱
        /// </summary>
        public string TextBoxFilterName;

        /// <summary>
        /// 條件過濾啟用條件檔數
        /// </summary>
        public string TextBoxFilterCount;

        /// <summary>
        /// 條件過濾啟用條件數字
        /// </summary>
        public string TextBoxFilterNumber;

        /// <summary>
        /// 條件過濾啟用條件數字浮水印
        /// </summary>
        public string TextBlockFilterNumberWaterMark;

        /// <summary>
        /// 不支援
        /// </summary>
        public Visibility FilterNotSupportVisible = Visibility.Collapsed;

        /// <summary>
        /// 小於等於
        /// </summary>
        public Visibility TextBlock_IsNoMoreThan_Visible = Visibility.Collapsed;

        /// <summary>
        /// 大於等於
        /// </summary>
        public Visibility TextBlock_IsNoLessThan_Visible = Visibility.Collapsed;

        /// <summary>
        /// 商品欄位
        /// </summary>
        public Visibility ComboBox_Compare_Visible = Visibility.Collapsed;

        /// <summary>
        /// 小於等於&大於等於 寬度
        /// </summary>
        public string TextBlock_IsNoMoreThan_Margin;

        /// <summary>
        /// 小於等於&大於等於 寬度
        /// </summary>
        public string TextBlock_IsNoLessThan_Margin;

        /// <summary>
        /// 商品欄位 寬度
        /// </summary>
        public string ComboBox_Compare_Margin;

        /// <summary>
        /// 過濾浮水印的寬度
        /// </summary>
        public string TextBox_FilterNumberWaterMark_Margin;

        /// <summary>
        /// 條件過濾啟用條件第一段文字
        /// </summary>
        public string TextBlock_Filter_First_Margin;

        /// <summary>
        /// 條件過濾啟用條件第二段文字
        /// </summary>
        public string TextBlock_Filter_Second_Margin;

        /// <summary>
        /// 條件過濾啟用條件數字浮水印
        /// </summary>
        public string TextBlock_Filter_Number_WaterMark_Margin;

        /// <summary>
        /// 條件過濾啟用條件檔數
        /// </summary>
        public string TextBox_FilterCount_Width;

        /// <summary>
        /// 條件過濾啟用條件數字
        /// </summary>
        public string TextBox_FilterNumberWaterMark_Width;

        /// <summary>
        /// ToggleButton路徑
        /// </summary>
        public string ToggleButton_Path;

        /// <summary>
        /// 條件過濾物件類型
        /// </summary>
        public int objectType_Filter = 1;

        #endregion

        #region CompareView

        /// <summary>
        /// CompareDataGrid Collection
        /// </summary>
        public ObservableCollection<CompareDataViewModel> listCompareDataGrid = new ObservableCollection<CompareDataViewModel>();

        #endregion

        #region ComboBox Collection

        /// <summary>
        /// 商品群組ComBox
        /// </summary>
        public ObservableCollection<ComboBoxViewModel> listSymbolComboBox = new ObservableCollection<ComboBoxViewModel>();

        /// <summary>
        /// 排序ComBox
        /// </summary>
        public ObservableCollection<ComboBoxViewModel> listSortComboBox = new ObservableCollection<ComboBoxViewModel>();

        /// <summary>
        /// FilterComBox
        /// </summary>
        public ObservableCollection<ComboBoxViewModel> listFilterComboBox = new ObservableCollection<ComboBoxViewModel>();

        /// <summary>
        /// 商品欄位ComboBox
        /// </summary>
        public ObservableCollection<ComboBoxViewModel> listCompareComboBox = new ObservableCollection<ComboBoxViewModel>();

        #endregion
    }
}
