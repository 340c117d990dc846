/*
 * Holds the text of one combo box item in its single string field.
 */
namespace TWStockSpread.Models
{
    class ComboBoxData
    {
        public string ComboBoxItem;
    }
}
