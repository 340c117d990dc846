using System.Windows.Input;

namespace M2UIControl.ViewModels
{
    /// <summary>
    /// One time-amount button: its number of days, whether it is the chosen one, and its command.
    /// </summary>
    public class TimeAmountViewModel : ViewModelBase
    {
        private bool m_bIsChecked;

        public int Amount { get; set; }

        public ICommand ClickCommand { get; set; }

        public bool IsChecked
        {
            get { return m_bIsChecked; }
            set
            {
                if (m_bIsChecked == value)
                {
                    return;
                }
                m_bIsChecked = value;
                RaisePropertyChanged();
            }
        }
    }
}
