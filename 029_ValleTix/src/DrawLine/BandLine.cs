/*
 * Builds a band of two horizontal strokes, each spanning startPoint.X ± length; the first is at
 * startPoint.Y and the second is 50 units below it. Only length is recorded, in m_length.
 */
using System.Windows;
using System.Windows.Media;

namespace ValleTix.DrawLine
{
   class BandLine : BaseDrawLine
    {
       public override PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length)
       {
           m_length = length;

           PathFigureCollection CollListPath = new PathFigureCollection();

           PathFigure p1 = new PathFigure();
           p1.StartPoint = startPoint;
           p1.Segments.Add(new LineSegment(new Point(startPoint.X - length, startPoint.Y), true));
           p1.Segments.Add(new LineSegment(new Point(startPoint.X + length, startPoint.Y), true));

           // 구분선 
           p1.Segments.Add(new LineSegment(new Point(startPoint.X - length, startPoint.Y + 50), false));
           // The segment before this one has isStroked false, so the pen jumps to the lower-left
           // end without drawing, and only this stroke forms the lower line.
           p1.Segments.Add(new LineSegment(new Point(startPoint.X + length, startPoint.Y + 50), true));
           CollListPath.Add(p1);

           return CollListPath;
       }
    }
}
