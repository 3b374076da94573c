// Stand-in for Emgu CV's Emgu.CV.PointCollection: the line segments of a polyline.
using System.Drawing;
using Emgu.CV.Structure;

namespace Emgu.CV
{
    public static class PointCollection
    {
        /// <summary>The segments joining consecutive points; with <paramref name="closed"/>, also the last to the first.</summary>
        public static LineSegment2D[] PolyLine(Point[] points, bool closed)
        {
            int count = closed ? points.Length : points.Length - 1;
            if (count < 0)
            {
                count = 0;
            }
            LineSegment2D[] lines = new LineSegment2D[count];
            for (int i = 0; i < count; i++)
            {
                lines[i] = new LineSegment2D(points[i], points[(i + 1) % points.Length]);
            }
            return lines;
        }
    }
}
