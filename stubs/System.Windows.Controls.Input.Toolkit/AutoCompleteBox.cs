// Stand-in for the WPF Toolkit's AutoCompleteBox: a text box whose typing raises Populating and
// filters ItemsSource (FilterMode, ValueMemberPath) into a drop-down list; picking an item sets
// SelectedItem and Text, and closing raises DropDownClosing.
using System.Collections;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace System.Windows.Controls
{
    /// <summary>
    /// Only two modes exist here; the WPF Toolkit enum also has case-sensitive, ordinal, Contains,
    /// Equals and Custom modes.
    /// </summary>
    public enum AutoCompleteFilterMode
    {
        None,
        StartsWith
    }

    /// <summary>
    /// These args carry neither the typed text nor Cancel, so a Populating handler cannot stop the
    /// filtering. In the WPF Toolkit, cancelling Populating leaves the list to the application,
    /// which then calls PopulateComplete.
    /// </summary>
    public class PopulatingEventArgs : RoutedEventArgs
    {
        public PopulatingEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {
        }
    }

    public delegate void PopulatingEventHandler(object sender, PopulatingEventArgs e);

    /// <summary>
    /// These args carry no OldValue, NewValue or Cancel, unlike the WPF Toolkit's, so a
    /// DropDownClosing handler here cannot keep the drop-down open.
    /// </summary>
    public class RoutedPropertyChangingEventArgs<T> : RoutedEventArgs
    {
        public RoutedPropertyChangingEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {
        }
    }

    public delegate void RoutedPropertyChangingEventHandler<T>(object sender, RoutedPropertyChangingEventArgs<T> e);

    [TemplatePart(Name = "Text", Type = typeof(TextBox))]
    [TemplatePart(Name = "Selector", Type = typeof(Selector))]
    public class AutoCompleteBox : Control
    {
        private TextBox textBox;
        private Selector selector;
        private ICollectionView view;
        private bool ignoreTextBoxChange;

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(
            "ItemsSource", typeof(IEnumerable), typeof(AutoCompleteBox), new PropertyMetadata(null, OnItemsSourceChanged));

        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register(
            "ItemTemplate", typeof(DataTemplate), typeof(AutoCompleteBox), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            "SelectedItem", typeof(object), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register(
            "IsDropDownOpen", typeof(bool), typeof(AutoCompleteBox),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsDropDownOpenChanged));

        public static readonly DependencyProperty FilterModeProperty = DependencyProperty.Register(
            "FilterMode", typeof(AutoCompleteFilterMode), typeof(AutoCompleteBox),
            new PropertyMetadata(AutoCompleteFilterMode.StartsWith, (d, e) => ((AutoCompleteBox)d).view?.Refresh()));

        public static readonly DependencyProperty ValueMemberPathProperty = DependencyProperty.Register(
            "ValueMemberPath", typeof(string), typeof(AutoCompleteBox), new PropertyMetadata(null));

        public static readonly RoutedEvent TextChangedEvent = EventManager.RegisterRoutedEvent(
            "TextChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AutoCompleteBox));

        public static readonly RoutedEvent PopulatingEvent = EventManager.RegisterRoutedEvent(
            "Populating", RoutingStrategy.Bubble, typeof(PopulatingEventHandler), typeof(AutoCompleteBox));

        public static readonly RoutedEvent DropDownClosingEvent = EventManager.RegisterRoutedEvent(
            "DropDownClosing", RoutingStrategy.Bubble, typeof(RoutedPropertyChangingEventHandler<bool>), typeof(AutoCompleteBox));

        static AutoCompleteBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(AutoCompleteBox), new FrameworkPropertyMetadata(typeof(AutoCompleteBox)));
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            set { SetValue(IsDropDownOpenProperty, value); }
        }

        public AutoCompleteFilterMode FilterMode
        {
            get { return (AutoCompleteFilterMode)GetValue(FilterModeProperty); }
            set { SetValue(FilterModeProperty, value); }
        }

        /// <summary>The item property whose value is matched against the text and becomes the text when the item is picked; items themselves (ToString) when empty.</summary>
        public string ValueMemberPath
        {
            get { return (string)GetValue(ValueMemberPathProperty); }
            set { SetValue(ValueMemberPathProperty, value); }
        }

        public event RoutedEventHandler TextChanged
        {
            add { AddHandler(TextChangedEvent, value); }
            remove { RemoveHandler(TextChangedEvent, value); }
        }

        public event PopulatingEventHandler Populating
        {
            add { AddHandler(PopulatingEvent, value); }
            remove { RemoveHandler(PopulatingEvent, value); }
        }

        public event RoutedPropertyChangingEventHandler<bool> DropDownClosing
        {
            add { AddHandler(DropDownClosingEvent, value); }
            remove { RemoveHandler(DropDownClosingEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (textBox != null)
            {
                textBox.TextChanged -= TextBox_TextChanged;
                textBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
            }
            if (selector != null) selector.PreviewMouseLeftButtonUp -= Selector_PreviewMouseLeftButtonUp;
            textBox = GetTemplateChild("Text") as TextBox;
            selector = GetTemplateChild("Selector") as Selector;
            if (textBox != null)
            {
                ShowText(Text);
                textBox.TextChanged += TextBox_TextChanged;
                textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
            }
            if (selector != null)
            {
                selector.ItemsSource = view;
                selector.PreviewMouseLeftButtonUp += Selector_PreviewMouseLeftButtonUp;
            }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this && textBox != null) textBox.Focus();
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (AutoCompleteBox)d;
            box.ShowText((string)e.NewValue);
            box.RaiseEvent(new RoutedEventArgs(TextChangedEvent, box));
        }

        /// <summary>Puts text set in code into the text box without treating it as typing.</summary>
        private void ShowText(string text)
        {
            if (textBox == null || textBox.Text == (text ?? string.Empty)) return;
            ignoreTextBoxChange = true;
            try
            {
                textBox.Text = text ?? string.Empty;
            }
            finally
            {
                ignoreTextBoxChange = false;
            }
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (AutoCompleteBox)d;
            var source = e.NewValue as IEnumerable;
            box.view = source == null ? null : source is IList list ? new ListCollectionView(list) : new CollectionView(source);
            if (box.view != null) box.view.Filter = box.Matches;
            if (box.selector != null) box.selector.ItemsSource = box.view;
        }

        private static void OnIsDropDownOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // DropDownClosing is raised only after IsDropDownOpen is already false, and no
            // DropDownClosed follows. The WPF Toolkit raises DropDownClosing beforehand, where
            // cancelling keeps the drop-down open, and then raises DropDownClosed.
            if (!(bool)e.NewValue) ((AutoCompleteBox)d).RaiseEvent(new RoutedPropertyChangingEventArgs<bool>(DropDownClosingEvent));
        }

        private string TextOf(object item)
        {
            if (item == null) return string.Empty;
            string path = ValueMemberPath;
            // Only a single public property name is read: a dotted path finds no property, so the
            // text is empty. The WPF Toolkit evaluates ValueMemberPath as a binding path.
            object value = string.IsNullOrEmpty(path) ? item : item.GetType().GetProperty(path)?.GetValue(item);
            return Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty;
        }

        private bool Matches(object item)
        {
            return FilterMode == AutoCompleteFilterMode.None || TextOf(item).StartsWith(Text ?? string.Empty, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>Typing clears the selection and, from the first character on, raises Populating and shows the matching items.</summary>
        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (ignoreTextBoxChange) return;
            SetCurrentValue(TextProperty, textBox.Text);
            // SelectedItem is cleared even when the typed text equals an item's value; the WPF
            // Toolkit selects such an item.
            SetCurrentValue(SelectedItemProperty, null);
            if (string.IsNullOrEmpty(textBox.Text))
            {
                SetCurrentValue(IsDropDownOpenProperty, false);
                return;
            }
            RaiseEvent(new PopulatingEventArgs(PopulatingEvent));
            if (view == null) return;
            view.Refresh();
            if (!view.IsEmpty) SetCurrentValue(IsDropDownOpenProperty, true);
        }

        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (selector == null) return;
            switch (e.Key)
            {
                case Key.Down:
                case Key.Up:
                    if (!IsDropDownOpen)
                    {
                        if (view != null && !view.IsEmpty) SetCurrentValue(IsDropDownOpenProperty, true);
                    }
                    else
                    {
                        int count = selector.Items.Count;
                        int index = selector.SelectedIndex + (e.Key == Key.Down ? 1 : -1);
                        if (count > 0) selector.SelectedIndex = Math.Max(-1, Math.Min(count - 1, index));
                        SetCurrentValue(SelectedItemProperty, selector.SelectedItem);
                    }
                    e.Handled = true;
                    break;
                case Key.Enter:
                    if (IsDropDownOpen && selector.SelectedItem != null)
                    {
                        Commit(selector.SelectedItem);
                        e.Handled = true;
                    }
                    break;
                case Key.Escape:
                    if (IsDropDownOpen)
                    {
                        SetCurrentValue(IsDropDownOpenProperty, false);
                        e.Handled = true;
                    }
                    break;
            }
        }

        private void Selector_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var container = ItemsControl.ContainerFromElement(selector, e.OriginalSource as DependencyObject);
            if (container != null) Commit(selector.ItemContainerGenerator.ItemFromContainer(container));
        }

        private void Commit(object item)
        {
            SetCurrentValue(SelectedItemProperty, item);
            SetCurrentValue(TextProperty, TextOf(item));
            if (textBox != null) textBox.CaretIndex = textBox.Text.Length;
            SetCurrentValue(IsDropDownOpenProperty, false);
        }
    }
}
