using System.ComponentModel;

namespace APPManager
{
    /// <summary>An app tile's install progress (0 to 100), bound to its progress bar.</summary>
    public class AppListItemData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private double ratio;
        public double Ratio
        {
            get { return ratio; }
            set
            {
                if (ratio == value) return;
                ratio = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Ratio"));
            }
        }
    }
}
