/*
 * Wraps a ColumnSettingData model for binding: the constructor fills its name, check flag and font
 * size, and each property reads and writes straight through to that model. Setters return early
 * when the new value equals the stored one, so OnPropertyChanged is called only on a real change.
 */
using ProductSelector2.ViewModel;
using TWStockSpread.Models;

namespace TWStockSpread.ViewModels
{
    public class ColumnSettingViewModel : ViewModelBase
    {
        /// <summary>
        /// Created with the view model and never replaced, so every property reads and writes this
        /// one instance.
        /// </summary>
        private ColumnSettingData m_objModel = new ColumnSettingData();

        public ColumnSettingViewModel(string name, bool check, int fontsize)
        {
            m_objModel.Name = name;
            m_objModel.Check = check;
            m_objModel.SystemFontSize = fontsize;
        }


        #region EntityProperty

        public string Name
        {
            get { return m_objModel.Name; }
            set
            {
                if (m_objModel.Name == value)
                    return;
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
                    return;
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
                    return;
                m_objModel.SystemFontSize = value;
                OnPropertyChanged("SystemFontSize");
            }
        }

        #endregion
    }
}
