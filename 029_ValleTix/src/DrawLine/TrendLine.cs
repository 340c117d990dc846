/*
 * Draws one horizontal line at startPoint.Y from X − length to X + length, passing through
 * startPoint. Only length is recorded, in m_length.
 */
using System.Windows;
using System.Windows.Media;

namespace ValleTix.DrawLine
{
    class TrendLine : BaseDrawLine
    {
        public override PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length)
        {
            m_length = length;

            PathFigureCollection CollListPath = new PathFigureCollection();

            PathFigure p1 = new PathFigure();
            p1.StartPoint = startPoint;
            // With X 200 and length 50, the pen goes 200 → 150 → 250.
            p1.Segments.Add(new LineSegment(new Point(startPoint.X - length, startPoint.Y), true));
            p1.Segments.Add(new LineSegment(new Point(startPoint.X + length, startPoint.Y), true));
            CollListPath.Add(p1);


            return CollListPath;
        }
    }
}
