/*
 * Backing store for TWStockSpreadViewModel: the font size, the rows of the quote grid, and the
 * symbol combo box items with the selected item and index.
 */
using System.Collections.ObjectModel;
using TWStockSpread.ViewModels;

namespace TWStockSpread.Models
{
    class TWStockSpreadData
    {
        public int SystemFontSize;
        public ObservableCollection<QuoteDataViewModel> listQuoteDataGrid = new ObservableCollection<QuoteDataViewModel>();
        public ComboBoxViewModel SymbolComboBoxItem;
        public int SymbolComboBoxIndex;
        public ObservableCollection<ComboBoxViewModel> listSymbolComboBox = new ObservableCollection<ComboBoxViewModel>();
    }
}
