/*
 * Exposes the ComboBoxItem text of a private ComboBoxData model for binding, calling
 * OnPropertyChanged only when the assigned string differs from the stored one.
 */
using ProductSelector2.ViewModel;
using TWStockSpread.Models;

namespace TWStockSpread.ViewModels
{
    public class ComboBoxViewModel : ViewModelBase
    {
        public string ComboBoxItem
        {
            get { return m_objModel.ComboBoxItem; }
            set
            {
                if (m_objModel.ComboBoxItem == value)
                    return;
                m_objModel.ComboBoxItem = value;
                OnPropertyChanged("ComboBoxItem");
            }
        }

        private ComboBoxData m_objModel = new ComboBoxData();

        public ComboBoxViewModel() { }
    }
}
