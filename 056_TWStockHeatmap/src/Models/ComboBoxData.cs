/*
 * Plain holder for the text of one combo box entry.
 */
namespace TWStockHeatmap.Models
{
    public class ComboBoxData
    {
        public string ComboBoxItem;
    }
}
