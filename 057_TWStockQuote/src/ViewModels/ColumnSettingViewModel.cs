/*
 * Exposes one column-setting entry for binding: a name, a check flag and a font size, all held in
 * a ColumnSettingData. Each setter writes through to that model. It passes the property name to
 * OnPropertyChanged only when the new value differs from the stored one.
 */
using ProductSelector2.ViewModel;
using TWStockQuote.Models;

namespace TWStockQuote.ViewModels
{
    public class ColumnSettingViewModel : ViewModelBase
    {   
        private ColumnSettingData m_objModel = new ColumnSettingData();  

        /// <summary>
        /// Writes the model fields directly instead of using the setters, so building the object
        /// raises no change notices.
        /// </summary>
        public ColumnSettingViewModel(string name, bool check, int fontsize)
        {
            m_objModel.Name = name;
            m_objModel.Check = check;
            m_objModel.SystemFontSize = fontsize;
        }

        public string Name
        {
            get { return m_objModel.Name; }
            set
            {
                // String comparison here is by value, so assigning equal text gives no
                // notification.
                if (m_objModel.Name == value)
                {
                    return;
                }
                m_objModel.Name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool Check
        {
            get { return m_objModel.Check; }
            set
            {
                if (m_objModel.Check == value)
                {
                    return;
                }
                m_objModel.Check = value;
                OnPropertyChanged("Check");
            }
        }

        public int SystemFontSize
        {
            get { return m_objModel.SystemFontSize; }
            set
            {
                if (m_objModel.SystemFontSize == value)
                {
                    return;
                }
                m_objModel.SystemFontSize = value;
                OnPropertyChanged("SystemFontSize");
            }
        }

   }
}
