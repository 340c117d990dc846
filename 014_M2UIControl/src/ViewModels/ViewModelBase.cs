/*
 * Base for view models that notify bindings of property changes; RaisePropertyChanged takes the
 * calling property's name when called with no argument.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace M2UIControl.ViewModels
{
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string strPropertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(strPropertyName));
        }
    }
}
