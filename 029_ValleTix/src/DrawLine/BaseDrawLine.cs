/*
 * Abstract base for shapes that turn a start point and size values into WPF path figures.
 * Subclasses may record the sizes they use in the shared public fields.
 */
using System.Windows;
using System.Windows.Media;

namespace ValleTix.DrawLine
{
    public abstract class BaseDrawLine
    {
        public double m_width = 0;
        public double m_height = 0;
        public double m_length = 0;

        public abstract PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length);

        public Brush m_Stroke = System.Windows.Media.Brushes.Aqua;
        public double m_StrokeThickness = 1;
    }
}
