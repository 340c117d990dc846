/*
 * A button that cycles its Content through an Items list, moving one step per click and wrapping
 * back to the first item. SelectedIndex drives it: the index's change callback copies the selected
 * item into Content. OnContentChanged maps any Content set directly back to an index, appends
 * unknown objects to Items and raises OnSelectionChanged. Because XAML children go into Items, the
 * items can be declared inline.
 */
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Markup;
using System;
using System.Runtime.CompilerServices;

namespace WidgetsContainer.Views
{
    [ContentProperty("Items")]
    public class ContentChangeButton : Button, INotifyPropertyChanged
    {
        public static DependencyProperty IsCheckedProperty = DependencyProperty.Register("IsChecked", typeof(bool), typeof(ContentChangeButton));
        public static DependencyProperty ItemsProperty = DependencyProperty.Register("Items", typeof(ObservableCollection<object>), typeof(ContentChangeButton));
        public static DependencyProperty SelectIndexProperty = DependencyProperty.Register(
            "SelectedIndex", typeof(int), typeof(ContentChangeButton), new PropertyMetadata(-1, SelectionChange));

        public event Action<ContentChangeButton, object> OnSelectionChanged;

        private static void SelectionChange(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var button = sender as ContentChangeButton;
            if (button != null)
            {
                if (e.OldValue.Equals(e.NewValue))
                    return;
                var index = (int)e.NewValue;
                if (index >= 0 && index < button.Items.Count)
                    button.SetContent();
                else
                    button.Content = null;
                // Index 0 counts as unchecked, so IsChecked becomes true only from the second item
                // onward, and -1 gives false.
                button.IsChecked = index > 0;
            }
        }
        static ContentChangeButton()
        { 
            // Reuses Button's default style instead of looking for a style keyed to this type.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ContentChangeButton),
                new FrameworkPropertyMetadata(typeof(Button)));
        }
        public ContentChangeButton()
        {
            this.Cursor = Cursors.Hand;
            // 若實作泛型的Items屬性會在XAML解析器無法解決
            Items = new ObservableCollection<object>();
            this.Loaded += ContentChangeToggleButton_Loaded;
            this.Click += ContentChangeToggleButton_Click;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectIndexProperty); }
            set { SetValue(SelectIndexProperty, value); }
        }
        public bool IsChecked
        {
            get { return (bool)GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }

        public ObservableCollection<object> Items
        {
            get { return GetValue(ItemsProperty) as ObservableCollection<object>; }
            private set
            {
                SetValue(ItemsProperty, value);
                FirePropertyChanged("Items");
            }
        }

        private void ContentChangeToggleButton_Loaded(object sender, RoutedEventArgs e)
        {
            // 若沒設定Index 選擇第一個項目
            if (SelectedIndex == -1 && Items.Count != 0)
                SelectedIndex = 0;

        }
        /// <summary>
        /// When SetContent sets Content, the item is already in Items, so SelectedIndex is set to
        /// its current value and nothing re-enters. If Items holds the same reference twice,
        /// IndexOf returns the first position, so the index moves to that earlier position.
        /// </summary>
        protected override void OnContentChanged(object oldContent, object newContent)
        {
            if (newContent == null)
            {
                // Clearing Content resets the selection to -1 without raising OnSelectionChanged.
                SelectedIndex = -1;
                return;
            }

            if (!Items.Contains(newContent))
                Items.Add(newContent);

            SelectedIndex = Items.IndexOf(newContent);

            if (OnSelectionChanged != null)
                OnSelectionChanged(this, newContent);
        }

        private void SetContent()
        {
            this.Content = Items[SelectedIndex];
        }
        private void ContentChangeToggleButton_Click(object sender, RoutedEventArgs e)
        {
            MoveNext();
        }

        /// <summary>
        /// With 3 items, index 2 steps to 3, fails the bound check and wraps to 0. With no items,
        /// the index becomes 0 and the change callback sets Content to null.
        /// </summary>
        private void MoveNext()
        {
            int newIndex = SelectedIndex + 1;
            if (newIndex < Items.Count)
            {
                ++SelectedIndex;
            }
            else if (newIndex < 0 || newIndex >= Items.Count)
            {
                SelectedIndex = 0;
            }
        }
        private void FirePropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
