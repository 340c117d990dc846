// Stand-in for the Xceed Extended WPF Toolkit's RangeSlider: a lower and a higher value kept in
// order within Minimum..Maximum.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Xceed.Wpf.Toolkit
{
    public class RangeSlider : Control
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(double), typeof(RangeSlider), new PropertyMetadata(0.0, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(double), typeof(RangeSlider), new PropertyMetadata(10.0, OnRangeChanged));

        public static readonly DependencyProperty LowerValueProperty = DependencyProperty.Register(
            "LowerValue", typeof(double), typeof(RangeSlider),
            new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceLower));

        public static readonly DependencyProperty HigherValueProperty = DependencyProperty.Register(
            "HigherValue", typeof(double), typeof(RangeSlider),
            new FrameworkPropertyMetadata(10.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, CoerceHigher));

        public double Minimum { get => (double)GetValue(MinimumProperty); set => SetValue(MinimumProperty, value); }
        public double Maximum { get => (double)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }
        public double LowerValue { get => (double)GetValue(LowerValueProperty); set => SetValue(LowerValueProperty, value); }
        public double HigherValue { get => (double)GetValue(HigherValueProperty); set => SetValue(HigherValueProperty, value); }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(LowerValueProperty);
            d.CoerceValue(HigherValueProperty);
        }

        // The lower value stays within Minimum and the higher value, the higher one within the
        // lower value and Maximum.
        private static object CoerceLower(DependencyObject d, object value)
        {
            var slider = (RangeSlider)d;
            return Math.Max(slider.Minimum, Math.Min((double)value, Math.Min(slider.HigherValue, slider.Maximum)));
        }

        private static object CoerceHigher(DependencyObject d, object value)
        {
            var slider = (RangeSlider)d;
            return Math.Min(slider.Maximum, Math.Max((double)value, Math.Max(slider.LowerValue, slider.Minimum)));
        }
    }
}
