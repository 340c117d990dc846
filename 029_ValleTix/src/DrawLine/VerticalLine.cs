/*
 * Draws one vertical line at startPoint.X from Y 0 to Y = height. The pen first goes from
 * startPoint to the top edge and then down to height. The height is kept in m_height.
 */
using System.Windows;
using System.Windows.Media;

namespace ValleTix.DrawLine
{
    class VerticalLine : BaseDrawLine
    {
        public override PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length)
        {
            m_height = height;

            PathFigureCollection CollListPath = new PathFigureCollection();

            PathFigure p1 = new PathFigure();
            p1.StartPoint = startPoint;
            p1.Segments.Add(new LineSegment(new Point(startPoint.X,0), true));
            p1.Segments.Add(new LineSegment(new Point(startPoint.X, height), true));
            CollListPath.Add(p1);


            return CollListPath;
        }
    }
}
