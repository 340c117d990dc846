/*
 * Represents one month row of a two-dimensional option grid: a month label, hot-month flags, and
 * the per-symbol cells shown in that row.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;
namespace SymbolPicker.ViewModels
{
    public class Month2DArrayViewItemModel : BindableBase
    {
        private string month;
        public string Month
        {
            get
            {
                return month;
            }
            set
            {
                if (month == value) return;
                month = value;
                RaisePropertyChanged(() => Month);
            }
        }

        public bool IsHot { get; set; }

        public bool IsHot2 { get; set; }

        public string Display
        {
            get
            {
                // Drops the first two characters of Month. Month must be set and at least two
                // characters long, or Substring throws.
                return Month.Substring(2);
            }
        }

        public string HOT
        {
            get
            {
                // IsHot wins over IsHot2 and gives one star. Neither flag raises a change
                // notification, so HOT is only re-read when the binding refreshes for another
                // reason.
                if (IsHot)
                {
                    return "*";
                }
                else if (IsHot2)
                {
                    return "**";
                }
                else
                {
                    return "";
                }
            }
        }
        public ObservableCollection<SymbolInfo2DArrayViewItemModel> ItemsSource { get; } = new ObservableCollection<SymbolInfo2DArrayViewItemModel>();
    }
}
