/*
 * Returns seven identical horizontal figures, each running from X = -width to X = 2·width at
 * startPoint.Y. startPoint.X is not used.
 */
using System.Windows;
using System.Windows.Media;

namespace ValleTix.DrawLine
{
    class Golden : BaseDrawLine
    {
        public override PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length)
        {
            m_width = width;
            m_length = length;

            PathFigureCollection CollListPath = new PathFigureCollection();

            PathFigure p1 = new PathFigure();
            p1.StartPoint = new Point(m_width * -1, startPoint.Y);
            p1.Segments.Add(new LineSegment(new Point(m_width * 2, startPoint.Y), true));

            // Each pass creates a new figure instead of reusing p1, so the seven entries are
            // separate objects that can be changed on their own.
            for (int i = 0; i < 6; i++)
            {
                PathFigure p2 = new PathFigure();
                p2.StartPoint = new Point(m_width * -1, startPoint.Y);
                p2.Segments.Add(new LineSegment(new Point(m_width * 2, startPoint.Y), true));
                CollListPath.Add(p2);
            }

            CollListPath.Add(p1);

            return CollListPath;
        }
    }
}
