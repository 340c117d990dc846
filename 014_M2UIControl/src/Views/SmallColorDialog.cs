/*
 * Shows a color-and-thickness picker window built around an embedded color control, seeding it
 * with a starting color and thickness. The caller reads SelectedColor and SelectedThickness after
 * the dialog closes. The buttons report confirm or cancel through DialogResult. When the template
 * is applied, it swaps in a borderless style whose title bar drags the window and whose close
 * button closes it.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace M2UIControl.Views
{
    public partial class SmallColorDialog : Window
    {
        public SmallColorDialog(Color initialColor, int thickness = 1)
        {
            InitializeComponent();
            // Both brushes start at the same color, so the initial and selected swatches match
            // until the user picks.
            colorControl.InitialColorBrush.Color = initialColor;
            colorControl.SelectedColorBrush.Color = initialColor;
            colorControl.SetThickness(thickness);
        }

        /// <summary>
        /// Read these after ShowDialog returns true; they pass through the control's current
        /// values.
        /// </summary>
        public Color SelectedColor => colorControl.SelectedColor;
        public int SelectedThickness => colorControl.SelectedThickness;

        private void Determine_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult works only when the window was opened with ShowDialog, which
            // then returns this value.
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        public override void OnApplyTemplate()
        {
            Style objStyle = FindResource("BlackWindow") as Style;
            Button objBtnClose = GetTemplateChild("PART_Close") as Button;
            Border objBorder = GetTemplateChild("PART_TITLEBAR") as Border;

            // The close and drag handlers are attached only when the BlackWindow style resolves;
            // WindowStyle None removes the system title bar, so PART_TITLEBAR provides dragging.
            if (objStyle != null)
            {
                Style = objStyle;
                WindowStyle = WindowStyle.None;

                if (objBtnClose != null)
                {
                    objBtnClose.Click += new RoutedEventHandler(objBtnClose_Click);
                }

                if (objBorder != null)
                {
                    objBorder.MouseLeftButtonDown += new MouseButtonEventHandler(objBorder_MouseLeftButtonDown);
                }
            }
        }

        private void objBtnClose_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult stays unset here, so ShowDialog returns false, as with Cancel.
            Close();
        }

        private void objBorder_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }
    }
}
