/*
 * Base class for view models that raises PropertyChanged either by property name or with
 * ready-made event arguments.
 */
using System.ComponentModel;

namespace ProductSelector2.ViewModel
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        // 獲取 PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The default empty name is passed through unchanged, and an empty name signals that all
        /// properties changed.
        /// </summary>
        protected virtual void OnPropertyChanged(string strPropertyName = "")
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(strPropertyName));
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            PropertyChanged?.Invoke(this, args);
        }
    }
}
