/*
 * Draws one horizontal line at startPoint.Y from X − 2·width to X + 2·width. With X 100 and width
 * 30, that runs from 40 to 160.
 */
using System.Windows;
using System.Windows.Media;

namespace ValleTix.DrawLine
{
    class HorizontalLine : BaseDrawLine
    {
        public override PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length)
        {
            m_width = width;

            PathFigureCollection CollListPath = new PathFigureCollection();

            PathFigure p1 = new PathFigure();
            p1.StartPoint = startPoint;
            // The first segment goes from the start to the left end, so the stroke passes over
            // itself on its way to the right end.
            p1.Segments.Add(new LineSegment(new Point(startPoint.X + (m_width * -2), startPoint.Y), true));
            p1.Segments.Add(new LineSegment(new Point(startPoint.X + (m_width * 2), startPoint.Y), true));
            CollListPath.Add(p1);

            return CollListPath;
        }
    }
}
