// Stand-in for the Xceed Extended WPF Toolkit's colour controls: ColorCanvas (ARGB sliders and a
// hex box), ColorPicker (a drop-down of named colours) and ColorItem.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class ColorItem
    {
        public ColorItem(Color color, string name)
        {
            Color = color;
            Name = name;
        }

        public Color Color { get; set; }

        public string Name { get; set; }
    }

    /// <summary>Edits SelectedColor through A, R, G, B sliders and a hex text box.</summary>
    [TemplatePart(Name = "PART_A", Type = typeof(RangeBase))]
    [TemplatePart(Name = "PART_R", Type = typeof(RangeBase))]
    [TemplatePart(Name = "PART_G", Type = typeof(RangeBase))]
    [TemplatePart(Name = "PART_B", Type = typeof(RangeBase))]
    [TemplatePart(Name = "PART_Hex", Type = typeof(TextBox))]
    public class ColorCanvas : Control
    {
        private RangeBase[] sliders = new RangeBase[4];
        private TextBox hexBox;
        private bool syncing;

        /// <summary>
        /// The toolkit's ColorCanvas also has A, R, G, B and HexadecimalString properties and a
        /// shading area. In this stub the colour can be reached only through SelectedColor and the
        /// template's four sliders and hex box.
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color), typeof(ColorCanvas),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        static ColorCanvas()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorCanvas), new FrameworkPropertyMetadata(typeof(ColorCanvas)));
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            string[] names = { "PART_A", "PART_R", "PART_G", "PART_B" };
            for (int i = 0; i < 4; i++)
            {
                if (sliders[i] != null) sliders[i].ValueChanged -= Slider_ValueChanged;
                sliders[i] = GetTemplateChild(names[i]) as RangeBase;
                if (sliders[i] != null) sliders[i].ValueChanged += Slider_ValueChanged;
            }
            if (hexBox != null) hexBox.LostFocus -= HexBox_LostFocus;
            hexBox = GetTemplateChild("PART_Hex") as TextBox;
            if (hexBox != null) hexBox.LostFocus += HexBox_LostFocus;
            SyncParts();
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorCanvas)d).SyncParts();
        }

        private void SyncParts()
        {
            syncing = true;
            try
            {
                Color c = SelectedColor;
                byte[] values = { c.A, c.R, c.G, c.B };
                for (int i = 0; i < 4; i++)
                {
                    if (sliders[i] != null) sliders[i].Value = values[i];
                }
                if (hexBox != null) hexBox.Text = c.ToString();
            }
            finally
            {
                syncing = false;
            }
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (syncing || sliders.Any(s => s == null)) return;
            SelectedColor = Color.FromArgb((byte)Math.Round(sliders[0].Value), (byte)Math.Round(sliders[1].Value),
                (byte)Math.Round(sliders[2].Value), (byte)Math.Round(sliders[3].Value));
        }

        private void HexBox_LostFocus(object sender, RoutedEventArgs e)
        {
            try
            {
                SelectedColor = (Color)ColorConverter.ConvertFromString(hexBox.Text.Trim());
            }
            catch (FormatException)
            {
                SyncParts();
            }
        }
    }

    /// <summary>A drop-down of StandardColors then AvailableColors; a colour in neither list is shown as its own item.</summary>
    [TemplatePart(Name = "PART_ColorList", Type = typeof(Selector))]
    public class ColorPicker : Control
    {
        /// <summary>
        /// The toolkit's ColorPicker keeps available, standard and recent colours in separate lists
        /// inside a popup. This stub has no recent colours and merges the others into one Selector,
        /// headed by an item for a colour that is in neither list.
        /// </summary>
        private Selector colorList;
        private ColorItem customItem;
        private bool syncing;

        public static readonly DependencyProperty SelectedColorProperty = ColorCanvas.SelectedColorProperty.AddOwner(
            typeof(ColorPicker),
            new FrameworkPropertyMetadata(Colors.Black, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorPicker));

        public static readonly DependencyProperty AvailableColorsProperty = DependencyProperty.Register(
            "AvailableColors", typeof(ObservableCollection<ColorItem>), typeof(ColorPicker), new PropertyMetadata(null, OnColorListChanged));

        public static readonly DependencyProperty StandardColorsProperty = DependencyProperty.Register(
            "StandardColors", typeof(ObservableCollection<ColorItem>), typeof(ColorPicker), new PropertyMetadata(null, OnColorListChanged));

        public static readonly DependencyProperty DisplayColorAndNameProperty = DependencyProperty.Register(
            "DisplayColorAndName", typeof(bool), typeof(ColorPicker), new PropertyMetadata(false));

        static ColorPicker()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
        }

        public ColorPicker()
        {
            AvailableColors = new ObservableCollection<ColorItem>(typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Select(p => new ColorItem((Color)p.GetValue(null), p.Name)));
            StandardColors = new ObservableCollection<ColorItem>(new[] { "Transparent", "White", "Gray", "Black", "Red", "Green", "Blue", "Yellow", "Orange", "Purple" }
                .Select(n => new ColorItem((Color)ColorConverter.ConvertFromString(n), n)));
        }

        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        /// <summary>The name of the listed colour equal to SelectedColor, else its #AARRGGBB text.</summary>
        public string SelectedColorText
        {
            get
            {
                ColorItem item = FindItem(SelectedColor);
                return item != null ? item.Name : SelectedColor.ToString();
            }
        }

        public ObservableCollection<ColorItem> AvailableColors
        {
            get { return (ObservableCollection<ColorItem>)GetValue(AvailableColorsProperty); }
            set { SetValue(AvailableColorsProperty, value); }
        }

        public ObservableCollection<ColorItem> StandardColors
        {
            get { return (ObservableCollection<ColorItem>)GetValue(StandardColorsProperty); }
            set { SetValue(StandardColorsProperty, value); }
        }

        public bool DisplayColorAndName
        {
            get { return (bool)GetValue(DisplayColorAndNameProperty); }
            set { SetValue(DisplayColorAndNameProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (colorList != null) colorList.SelectionChanged -= ColorList_SelectionChanged;
            colorList = GetTemplateChild("PART_ColorList") as Selector;
            if (colorList != null) colorList.SelectionChanged += ColorList_SelectionChanged;
            SyncList();
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ColorPicker)d;
            picker.SyncList();
            picker.RaiseEvent(new RoutedPropertyChangedEventArgs<Color>((Color)e.OldValue, (Color)e.NewValue, SelectedColorChangedEvent));
        }

        private static void OnColorListChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).SyncList();
        }

        private ColorItem FindItem(Color color)
        {
            IEnumerable<ColorItem> all = (StandardColors ?? Enumerable.Empty<ColorItem>()).Concat(AvailableColors ?? Enumerable.Empty<ColorItem>());
            return all.FirstOrDefault(i => i.Color == color);
        }

        private void SyncList()
        {
            if (colorList == null) return;
            syncing = true;
            try
            {
                Color color = SelectedColor;
                ColorItem item = FindItem(color);
                customItem = item == null ? new ColorItem(color, color.ToString()) : null;
                var items = new List<ColorItem>();
                if (customItem != null) items.Add(customItem);
                if (StandardColors != null) items.AddRange(StandardColors);
                if (AvailableColors != null) items.AddRange(AvailableColors);
                colorList.ItemsSource = items;
                colorList.SelectedItem = item ?? customItem;
            }
            finally
            {
                syncing = false;
            }
        }

        private void ColorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!syncing && colorList.SelectedItem is ColorItem item) SelectedColor = item.Color;
        }
    }
}
