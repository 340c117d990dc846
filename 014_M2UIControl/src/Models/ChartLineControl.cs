using System.Windows.Media;

namespace M2UIControl.Models
{
    /// <summary>
    /// Values of one line's status item, kept for ChartLineControlViewModel.
    /// </summary>
    public class ChartLineControl
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public SolidColorBrush LineColor { get; set; }
        public int LineThickness { get; set; }
        public bool IsLineVisible { get; set; }
        public bool CanMoveLeftYAxis { get; set; }
        public bool CanMoveRightYAxis { get; set; }
    }
}
