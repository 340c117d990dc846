/*
 * Holds one expiry month's row in the option grid: the month text, two flags that pick a marker,
 * and the cells for that month. Only Month raises a change notice, so the flags and the derived
 * Display and HOT values are read once when bound and do not refresh on their own.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;

namespace SymbolPicker2.ViewModels
{
    public class Month2DArrayViewItemModel : BindableBase
    {
        private string month;
        public string Month
        {
            get { return month; }
            set
            {
                if(month == value)
                {
                    return;
                }
                month = value;
                RaisePropertyChanged(nameof(Month));
            }
        }

        public bool IsHot
        {
            get;
            set;
        }

        public bool IsHot2
        {
            get;
            set;
        }

        public string Display
        {
            get
            {
                // Drops the first two characters of Month, so "202406" shows as "2406". Month must
                // be set and at least two characters long, or Substring throws.
                return this.Month.Substring(2);
            }
        }


        public string HOT
        {
            get
            {
                // IsHot wins over IsHot2, so both true gives "*"; neither true gives an empty
                // marker.
                if (IsHot)
                {
                    return "*";
                }
                else if (IsHot2)
                {
                    return "**";
                }

                return "";
            }
        }


        public ObservableCollection<SymbolInfo2DArrayViewItemModel> ItemsSource { get; } = new ObservableCollection<SymbolInfo2DArrayViewItemModel>();
    }
}
