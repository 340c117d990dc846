// Stand-in for the Xceed Extended WPF Toolkit's spinner: ButtonSpinner with its Spin event.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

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

        public SpinDirection Direction { get; private set; }
    }

    /// <summary>
    /// Content with an up and a down button beside it; the buttons raise Spin for the directions
    /// that ValidSpinDirection allows (keys and wheel are left to the content's owner).
    /// </summary>
    [TemplatePart(Name = "PART_IncreaseButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_DecreaseButton", Type = typeof(ButtonBase))]
    public class ButtonSpinner : ContentControl
    {
        private ButtonBase increaseButton;
        private ButtonBase decreaseButton;

        public static readonly DependencyProperty ValidSpinDirectionProperty = DependencyProperty.Register(
            "ValidSpinDirection", typeof(ValidSpinDirections), typeof(ButtonSpinner),
            new PropertyMetadata(ValidSpinDirections.Increase | ValidSpinDirections.Decrease, (d, e) => ((ButtonSpinner)d).OnValidSpinDirectionChanged()));

        static ButtonSpinner()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ButtonSpinner), new FrameworkPropertyMetadata(typeof(ButtonSpinner)));
        }

        public ValidSpinDirections ValidSpinDirection
        {
            get { return (ValidSpinDirections)GetValue(ValidSpinDirectionProperty); }
            set { SetValue(ValidSpinDirectionProperty, value); }
        }

        public event EventHandler<SpinEventArgs> Spin;

        internal void RaiseSpin(SpinDirection direction)
        {
            ValidSpinDirections needed = direction == SpinDirection.Increase ? ValidSpinDirections.Increase : ValidSpinDirections.Decrease;
            if ((ValidSpinDirection & needed) == needed)
            {
                Spin?.Invoke(this, new SpinEventArgs(direction));
            }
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

        private void OnValidSpinDirectionChanged()
        {
            // Buttons here are enabled from ValidSpinDirection alone; the toolkit's ButtonSpinner
            // also has an AllowSpin property that can turn both buttons off, and this stub has no
            // such property.
            if (increaseButton != null) increaseButton.IsEnabled = (ValidSpinDirection & ValidSpinDirections.Increase) != 0;
            if (decreaseButton != null) decreaseButton.IsEnabled = (ValidSpinDirection & ValidSpinDirections.Decrease) != 0;
        }

        private void IncreaseButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseSpin(SpinDirection.Increase);
        }

        private void DecreaseButton_Click(object sender, RoutedEventArgs e)
        {
            RaiseSpin(SpinDirection.Decrease);
        }
    }
}
