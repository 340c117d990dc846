/*
 * Bindable list entry that holds a text and a selection flag. Both setters go through Prism's
 * SetProperty, which raises PropertyChanged only when the value actually changes. New items start
 * unselected.
 */
using Prism.Mvvm;

namespace Puzzle.Predefine.Common
{
    public class SimpleListItem : BindableBase
    {
        public SimpleListItem(string s)
        {
            this.Text = s;
            this.IsSelected = false;
        }

        private string _text;
        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                SetProperty(ref _text, value);
            }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                SetProperty(ref _isSelected, value);
            }
        }
    }
}
