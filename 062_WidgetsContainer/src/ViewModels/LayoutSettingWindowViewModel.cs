/*
 * View model for a layout-setting window that holds a new layout name, a selected layout item and
 * the visibility of a watermark, raising change notifications through Prism's BindableBase so
 * bound controls update.
 */
using Prism.Mvvm;
using System.Windows;

namespace WidgetsContainer.ViewModels
{
    public class LayoutSettingWindowViewModel : BindableBase
    {
        private string _NewLayoutName;
        public string NewLayoutName
        {
            get { return _NewLayoutName; }
            set
            {
                // The early return skips the watermark recomputation when the name has not
                // changed.
                if (_NewLayoutName == value) return;
                SetProperty(ref _NewLayoutName, value);
                // The watermark follows the stored name: clearing the text to "" (or setting null)
                // makes it Visible, and any non-empty text such as "Trading" collapses it.
                if (string.IsNullOrEmpty(_NewLayoutName))
                {
                    WaterMarkVisibility = Visibility.Visible;
                }
                else
                {
                    WaterMarkVisibility = Visibility.Collapsed;
                }
            }
        }

        private LayoutItem _SelectLayout;
        public LayoutItem SelectLayout
        {
            get { return _SelectLayout; }
            set
            {
                if (_SelectLayout == value)
                    return;
                SetProperty(ref _SelectLayout, value);
            }
        }

        private Visibility _WaterMarkVisibility;
        public Visibility WaterMarkVisibility
        {
            get { return _WaterMarkVisibility; }
            set
            {
                if (_WaterMarkVisibility == value)
                    return;
                SetProperty(ref _WaterMarkVisibility, value);
            }
        }
    }
}
