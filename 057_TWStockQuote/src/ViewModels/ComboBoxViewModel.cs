/*
 * Wraps a ComboBoxData so that an item's display text and tag can be bound. Setters write through
 * to the model and call OnPropertyChanged only on a real change. Strings are compared by value.
 */
using ProductSelector2.ViewModel;
using TWStockQuote.Models;

namespace TWStockQuote.ViewModels
{
    public class ComboBoxViewModel : ViewModelBase
    {
        #region "Property"
        public string ComboBoxItem
        {
            get { return m_objModel.ComboBoxItem; }
            set
            {
                if (m_objModel.ComboBoxItem == value)
                {
                    return;
                }
                m_objModel.ComboBoxItem = value;
                OnPropertyChanged("ComboBoxItem");
            }
        }

        public string Tag
        {
            get { return m_objModel.Tag; }
            set
            {
                if (m_objModel.Tag == value)
                {
                    return;
                }
                m_objModel.Tag = value;
                OnPropertyChanged("Tag");
            }
        }

        #endregion "Property"

        /// <summary>
        /// The field initializer runs before the constructor body, so the properties above always
        /// find a model to read and write.
        /// </summary>
        private ComboBoxData m_objModel = new ComboBoxData();
        public ComboBoxViewModel()
        {

        }
    }
}
