/*
 * Wraps a ComboBoxData model so a bound view can read and set its ComboBoxItem, with a change
 * notification for each new value.
 */
using TWStockHeatmap.Models;
using ProductSelector2.ViewModel;

namespace TWStockHeatmap.ViewModels
{
    public class ComboBoxViewModel : ViewModelBase
    {
        private ComboBoxData m_objModel = new ComboBoxData();

        public string ComboBoxItem
        {
            get
            {
                return m_objModel.ComboBoxItem;
            }
            set
            {
                // An equal value returns here, so no PropertyChanged is raised and bound controls
                // do not refresh.
                if (m_objModel.ComboBoxItem == value)
                    return;
                m_objModel.ComboBoxItem = value;
                OnPropertyChanged("ComboBoxItem");
            }
        }
    }
}
