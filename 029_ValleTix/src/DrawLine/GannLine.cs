/*
 * Builds a fan of rays from startPoint inside one path figure: a baseline, three ray pairs opening
 * to the right at widening slopes, three pairs opening up and down, a 45-degree pair and a
 * vertical tick. Segments with isStroked false move the pen between rays without drawing.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace ValleTix.DrawLine
{
    class GannLine : BaseDrawLine
    {
        public override PathFigureCollection TC_createCustLine(Point startPoint, double width, double height, double length)
        {
            m_width = width;


            PathFigureCollection CollListPath = new PathFigureCollection();

            PathFigure p1 = new PathFigure();
            p1.StartPoint = startPoint;
            // The end X is m_width * 2 as an absolute coordinate, not an offset from startPoint.X.
            p1.Segments.Add(new LineSegment(new Point(m_width * 2, startPoint.Y), true));

            for (int i = 0; i < 3; i++)
            {
                // tStart is width·7.5·2^i/45, which is width/6, width/3 and 2·width/3. With width
                // 90 this gives 15, 30 and 60.
                double tStart = m_width * ((7.5 * Math.Pow(2, i)) / 45);

                p1.Segments.Add(new LineSegment(new Point(startPoint.X + tStart, startPoint.Y + m_width), false));
                p1.Segments.Add(new LineSegment(new Point(startPoint.X, startPoint.Y), true));
                p1.Segments.Add(new LineSegment(new Point(startPoint.X + tStart, startPoint.Y - m_width), true));

                p1.Segments.Add(new LineSegment(new Point(startPoint.X + m_width, startPoint.Y + tStart), false));
                p1.Segments.Add(new LineSegment(new Point(startPoint.X, startPoint.Y), true));
                p1.Segments.Add(new LineSegment(new Point(startPoint.X + m_width, startPoint.Y - tStart), true));

            }

            // The offset equals width on both axes, so these rays form the 45-degree pair. The
            // vertical stroke that follows runs through startPoint and spans ±width.
            p1.Segments.Add(new LineSegment(new Point(startPoint.X + m_width, startPoint.Y + m_width), false));
            p1.Segments.Add(new LineSegment(new Point(startPoint.X, startPoint.Y), true));
            p1.Segments.Add(new LineSegment(new Point(startPoint.X + m_width, startPoint.Y - m_width), true));

            p1.Segments.Add(new LineSegment(new Point(startPoint.X, startPoint.Y + m_width), false));
            p1.Segments.Add(new LineSegment(new Point(startPoint.X, startPoint.Y - m_width), true));

            CollListPath.Add(p1);

            return CollListPath;
        }
    }
}
