// Stand-in for the Xceed Extended WPF Toolkit's numeric up-downs: IntegerUpDown and DecimalUpDown
// (Value, Text, Minimum, Maximum, Increment, ValueChanged), parsing typed text and clamping.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit.Primitives
{
    /// <summary>A text box inside a ButtonSpinner holding a nullable number kept within Minimum..Maximum (a null bound is open).</summary>
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    [TemplatePart(Name = "PART_Spinner", Type = typeof(ButtonSpinner))]
    public abstract class UpDownBase<T> : Control where T : struct, IComparable<T>, IFormattable
    {
        private TextBox textBox;
        private ButtonSpinner spinner;
        private bool updatingFromText;
        private bool updatingText;

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(T?), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            "Text", typeof(string), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(T?), typeof(UpDownBase<T>), new PropertyMetadata(null, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(T?), typeof(UpDownBase<T>), new PropertyMetadata(null, OnRangeChanged));

        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            "Increment", typeof(T?), typeof(UpDownBase<T>), new PropertyMetadata(null));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        protected UpDownBase(T minimum, T maximum, T increment)
        {
            Minimum = minimum;
            Maximum = maximum;
            Increment = increment;
        }

        public T? Value
        {
            get { return (T?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>The typed text; text that parses sets Value, and a new Value rewrites it.</summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public T? Minimum
        {
            get { return (T?)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public T? Maximum
        {
            get { return (T?)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public T? Increment
        {
            get { return (T?)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        protected abstract T Add(T a, T b);

        protected abstract T Subtract(T a, T b);

        protected abstract bool TryParse(string text, out T value);

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (textBox != null)
            {
                textBox.LostKeyboardFocus -= TextBox_LostKeyboardFocus;
                textBox.KeyDown -= TextBox_KeyDown;
                textBox.PreviewKeyDown -= TextBox_PreviewKeyDown;
            }
            if (spinner != null) spinner.Spin -= Spinner_Spin;
            textBox = GetTemplateChild("PART_TextBox") as TextBox;
            spinner = GetTemplateChild("PART_Spinner") as ButtonSpinner;
            if (textBox != null)
            {
                textBox.LostKeyboardFocus += TextBox_LostKeyboardFocus;
                textBox.KeyDown += TextBox_KeyDown;
                textBox.PreviewKeyDown += TextBox_PreviewKeyDown;
            }
            if (spinner != null) spinner.Spin += Spinner_Spin;
            UpdateSpinDirections();
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var upDown = (UpDownBase<T>)d;
            if (baseValue == null) return null;
            T value = (T)baseValue;
            T? min = upDown.Minimum;
            T? max = upDown.Maximum;
            if (min.HasValue && value.CompareTo(min.Value) < 0) return min.Value;
            if (max.HasValue && value.CompareTo(max.Value) > 0) return max.Value;
            return value;
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
            ((UpDownBase<T>)d).UpdateSpinDirections();
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (UpDownBase<T>)d;
            if (!upDown.updatingFromText) upDown.SyncTextFromValue();
            upDown.UpdateSpinDirections();
            upDown.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        /// <summary>Text that parses (or is empty) becomes the value at once; other text waits for the commit that restores it.</summary>
        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var upDown = (UpDownBase<T>)d;
            if (upDown.updatingText) return;
            string text = ((string)e.NewValue ?? string.Empty).Trim();
            T parsed;
            T? newValue;
            if (text.Length == 0) newValue = null;
            else if (upDown.TryParse(text, out parsed)) newValue = parsed;
            else return;
            upDown.updatingFromText = true;
            try
            {
                upDown.Value = newValue;
            }
            finally
            {
                upDown.updatingFromText = false;
            }
        }

        private void SyncTextFromValue()
        {
            T? value = Value;
            // The text is always written in the current culture's general format. The toolkit's
            // up-downs also take FormatString and CultureInfo properties, which this stub lacks.
            string text = value.HasValue ? value.Value.ToString(null, CultureInfo.CurrentCulture) : string.Empty;
            if (Text == text) return;
            updatingText = true;
            try
            {
                SetCurrentValue(TextProperty, text);
            }
            finally
            {
                updatingText = false;
            }
        }

        private void UpdateSpinDirections()
        {
            if (spinner == null) return;
            ValidSpinDirections directions = ValidSpinDirections.None;
            T? value = Value;
            if (!value.HasValue || !Maximum.HasValue || value.Value.CompareTo(Maximum.Value) < 0) directions |= ValidSpinDirections.Increase;
            if (!value.HasValue || !Minimum.HasValue || value.Value.CompareTo(Minimum.Value) > 0) directions |= ValidSpinDirections.Decrease;
            spinner.ValidSpinDirection = directions;
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            SyncTextFromValue();
        }

        /// <summary>Enter commits the text; the arrow keys spin.</summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter) SyncTextFromValue();
        }

        /// <summary>
        /// Here only the Up and Down keys reach the spinner, whereas the toolkit's up-downs can
        /// also spin on the mouse wheel.
        /// </summary>
        private void TextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (spinner == null || (e.Key != Key.Up && e.Key != Key.Down)) return;
            spinner.RaiseSpin(e.Key == Key.Up ? SpinDirection.Increase : SpinDirection.Decrease);
            e.Handled = true;
        }

        /// <summary>Steps by Increment from the value (or from 0 when empty); an overflow lands on the bound it passed.</summary>
        private void Spinner_Spin(object sender, SpinEventArgs e)
        {
            if (!Increment.HasValue) return;
            T current = Value ?? default(T);
            T next;
            try
            {
                next = e.Direction == SpinDirection.Increase ? Add(current, Increment.Value) : Subtract(current, Increment.Value);
            }
            catch (OverflowException)
            {
                T? bound = e.Direction == SpinDirection.Increase ? Maximum : Minimum;
                if (!bound.HasValue) return;
                next = bound.Value;
            }
            Value = next;
            SyncTextFromValue();
            if (textBox != null) textBox.CaretIndex = textBox.Text.Length;
        }
    }
}

namespace Xceed.Wpf.Toolkit
{
    public class IntegerUpDown : UpDownBase<int>
    {
        static IntegerUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(IntegerUpDown), new FrameworkPropertyMetadata(typeof(IntegerUpDown)));
        }

        public IntegerUpDown() : base(int.MinValue, int.MaxValue, 1)
        {
        }

        protected override int Add(int a, int b)
        {
            return checked(a + b);
        }

        protected override int Subtract(int a, int b)
        {
            return checked(a - b);
        }

        protected override bool TryParse(string text, out int value)
        {
            return int.TryParse(text, NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.CurrentCulture, out value);
        }
    }

    public class DecimalUpDown : UpDownBase<decimal>
    {
        static DecimalUpDown()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DecimalUpDown), new FrameworkPropertyMetadata(typeof(DecimalUpDown)));
        }

        public DecimalUpDown() : base(decimal.MinValue, decimal.MaxValue, 1m)
        {
        }

        protected override decimal Add(decimal a, decimal b)
        {
            return a + b;
        }

        protected override decimal Subtract(decimal a, decimal b)
        {
            return a - b;
        }

        protected override bool TryParse(string text, out decimal value)
        {
            return decimal.TryParse(text, NumberStyles.Number, CultureInfo.CurrentCulture, out value);
        }
    }
}
