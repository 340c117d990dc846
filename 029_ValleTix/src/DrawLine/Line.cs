/*
 * Produces one figure whose only segment ends at its own start point, so the geometry has zero
 * length. None of width, height or length is read or stored.
 */
using System.Windows;
using System.Windows.Media;

namespace ValleTix.DrawLine
{
    class Line : BaseDrawLine
    {
        public override PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length)
        {
            PathFigureCollection CollListPath = new PathFigureCollection();

            PathFigure p1 = new PathFigure();
            p1.StartPoint = startPoint;
            p1.Segments.Add(new LineSegment(new Point(startPoint.X, startPoint.Y), true));
            CollListPath.Add(p1);

            return CollListPath;
        }
    }
}
