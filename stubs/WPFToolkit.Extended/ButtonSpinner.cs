// Stand-in for the Xceed Extended WPF Toolkit's spinner: ButtonSpinner with its Spin event.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit
{
    public enum SpinDirection
    {
        Increase,
        Decrease
    }

    [Flags]
    public enum ValidSpinDirections
    {
        None = 0,
        Increase = 1,
        Decrease = 2
    }

    public class SpinEventArgs : RoutedEventArgs
    {
        public SpinEventArgs(SpinDirection direction)
        {
            Direction = direction;
        }

        public SpinEventArgs(SpinDirection direction, bool usingMouseWheel) : this(direction)
        {
            UsingMouseWheel = usingMouseWheel;
        }

        public SpinDirection Direction { get; private set; }

        public bool UsingMouseWheel { get; private set; }
    }

    /// <summary>Raises Spin for the directions that ValidSpinDirection allows.</summary>
    public abstract class Spinner : ContentControl
    {
        public static readonly DependencyProperty ValidSpinDirectionProperty = DependencyProperty.Register(
            "ValidSpinDirection", typeof(ValidSpinDirections), typeof(Spinner),
            new PropertyMetadata(ValidSpinDirections.Increase | ValidSpinDirections.Decrease, (d, e) => ((Spinner)d).OnValidSpinDirectionChanged()));

        public ValidSpinDirections ValidSpinDirection
        {
            get { return (ValidSpinDirections)GetValue(ValidSpinDirectionProperty); }
            set { SetValue(ValidSpinDirectionProperty, value); }
        }

        public event EventHandler<SpinEventArgs> Spin;

        protected virtual void OnValidSpinDirectionChanged()
        {
        }

        protected void RaiseSpin(SpinDirection direction, bool usingMouseWheel)
        {
            ValidSpinDirections needed = direction == SpinDirection.Increase ? ValidSpinDirections.Increase : ValidSpinDirections.Decrease;
            if ((ValidSpinDirection & needed) == needed)
            {
                Spin?.Invoke(this, new SpinEventArgs(direction, usingMouseWheel));
            }
        }
    }

    /// <summary>Content with an up and a down button beside it; the buttons, the arrow keys and the mouse wheel spin.</summary>
    [TemplatePart(Name = "PART_IncreaseButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_DecreaseButton", Type = typeof(ButtonBase))]
    public class ButtonSpinner : Spinner
    {
        private ButtonBase increaseButton;
        private ButtonBase decreaseButton;

        static ButtonSpinner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonSpinner), new FrameworkPropertyMetadata(typeof(ButtonSpinner)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (increaseButton != null) increaseButton.Click -= IncreaseButton_Click;
            if (decreaseButton != null) decreaseButton.Click -= DecreaseButton_Click;
            increaseButton = GetTemplateChild("PART_IncreaseButton") as ButtonBase;
            decreaseButton = GetTemplateChild("PART_DecreaseButton") as ButtonBase;
            if (increaseButton != null) increaseButton.Click += IncreaseButton_Click;
            if (decreaseButton != null) decreaseButton.Click += DecreaseButton_Click;
            OnValidSpinDirectionChanged();
        }

        protected override void OnValidSpinDirectionChanged()
        {
            if (increaseButton != null) increaseButton.IsEnabled = (ValidSpinDirection & ValidSpinDirections.Increase) != 0;
            if (decreaseButton != null) decreaseButton.IsEnabled = (ValidSpinDirection & ValidSpinDirections.Decrease) != 0;
        }

        private void IncreaseButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseSpin(SpinDirection.Increase, false);
        }

        private void DecreaseButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseSpin(SpinDirection.Decrease, false);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Handled) return;
            if (e.Key == Key.Up)
            {
                RaiseSpin(SpinDirection.Increase, false);
                e.Handled = true;
            }
            else if (e.Key == Key.Down)
            {
                RaiseSpin(SpinDirection.Decrease, false);
                e.Handled = true;
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (!e.Handled && e.Delta != 0 && IsKeyboardFocusWithin)
            {
                RaiseSpin(e.Delta > 0 ? SpinDirection.Increase : SpinDirection.Decrease, true);
                e.Handled = true;
            }
        }
    }
}
