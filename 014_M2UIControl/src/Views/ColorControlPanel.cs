/*
 * Builds in code a picker made of fourteen colour swatches in a wrapping row, two preview borders
 * painted with InitialColorBrush and SelectedColorBrush, and a combo box offering thicknesses 1 to
 * 5. A swatch click writes its colour into SelectedColorBrush itself, so the second preview
 * follows with no further wiring, and SelectedColor and SelectedThickness read the choices back.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace M2UIControl.Views
{
    /// <summary>
    /// Colour and thickness picker of SmallColorDialog: a row of colour swatches beside the initial
    /// and selected colours, and a thickness choice from 1 to 5.
    /// </summary>
    public class ColorControlPanel : UserControl
    {
        private static readonly Color[] s_arrColors = { Colors.White, Colors.Silver, Colors.Gray, Colors.Red, Colors.Orange, Colors.Gold,
            Colors.Yellow, Colors.Lime, Colors.Green, Colors.Cyan, Colors.DodgerBlue, Colors.Blue, Colors.Violet, Colors.Magenta };
        private readonly ComboBox m_objThickness = new ComboBox { ItemsSource = Enumerable.Range(1, 5), SelectedIndex = 0, Margin = new Thickness(0, 5, 0, 0) };

        public ColorControlPanel()
        {
            // Each swatch takes 24 pixels (20 wide plus 2 margin on each side), so 7 * 24 fits
            // seven per row and the fourteen colours wrap into two rows.
            var objSwatches = new WrapPanel { Width = 7 * 24 };
            foreach (var objColor in s_arrColors)
            {
                var objButton = new Button { Width = 20, Height = 20, Margin = new Thickness(2), Background = new SolidColorBrush(objColor) };
                // Changing the brush's Color, rather than replacing the brush, keeps the preview
                // border that was given this brush in step.
                objButton.Click += (s, e) => SelectedColorBrush.Color = objColor;
                objSwatches.Children.Add(objButton);
            }
            var objPreview = new StackPanel { Orientation = Orientation.Horizontal };
            objPreview.Children.Add(new Border { Width = 40, Height = 20, Margin = new Thickness(2), Background = InitialColorBrush });
            objPreview.Children.Add(new Border { Width = 40, Height = 20, Margin = new Thickness(2), Background = SelectedColorBrush });
            var objPanel = new StackPanel();
            objPanel.Children.Add(objSwatches);
            objPanel.Children.Add(objPreview);
            objPanel.Children.Add(m_objThickness);
            Content = objPanel;
        }

        public SolidColorBrush InitialColorBrush { get; } = new SolidColorBrush();

        public SolidColorBrush SelectedColorBrush { get; } = new SolidColorBrush();

        public Color SelectedColor => SelectedColorBrush.Color;

        /// <summary>
        /// The cast works because the items are the ints from Enumerable.Range and one is selected
        /// from the start.
        /// </summary>
        public int SelectedThickness => (int)m_objThickness.SelectedItem;

        public void SetThickness(int iThickness)
        {
            // Any value outside 1..5, such as 0 or 7, selects 1 instead.
            m_objThickness.SelectedItem = Enumerable.Range(1, 5).Contains(iThickness) ? iThickness : 1;
        }
    }
}
