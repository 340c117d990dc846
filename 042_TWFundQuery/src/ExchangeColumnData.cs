/*
 * Holds a currency ComboBox reference and a selected item, raising PropertyChanged whenever either
 * is set.
 */
namespace TWFundQuery
{
    public class ExchangeColumnData : System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void Notify(string propName)
        {
            // With no subscribers the event is null, so raising is skipped.
            if (this.PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propName));
        }
        private System.Windows.Controls.ComboBox _cbCurrencies;
        public System.Windows.Controls.ComboBox cbCurrencies
        {
            get { return _cbCurrencies; }
            set {
                // Reference comparison: assigning the same ComboBox again returns without
                // notifying.
                if (_cbCurrencies == value) return;
                _cbCurrencies = value;
                this.Notify("cbCurrencies");
            }
        }
        private object _selectedItem;
        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                // No equality check here, so every assignment notifies, even with an unchanged
                // value.
                _selectedItem = value;
                OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("SelectedItem"));
            }
        }

        /// <summary>
        /// SelectedItem raises its event through this virtual method, so subclasses can override
        /// it; Notify does not call it.
        /// </summary>
        public virtual void OnPropertyChanged(System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, e);
        }
    }
}
