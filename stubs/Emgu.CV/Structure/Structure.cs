// Stand-in for Emgu CV's Emgu.CV.Structure types (MCvScalar, the colour types, RotatedRect, LineSegment2D):
// only the members the code calls; RotatedRect hands on to OpenCvSharp.
using System;
using System.Drawing;

namespace Emgu.CV.Structure
{
    public struct MCvScalar
    {
        public double V0;
        public double V1;
        public double V2;
        public double V3;

        public MCvScalar(double v0)
        {
            V0 = v0;
            V1 = 0;
            V2 = 0;
            V3 = 0;
        }

        public MCvScalar(double v0, double v1, double v2)
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;
            V3 = 0;
        }

        internal OpenCvSharp.Scalar ToScalar()
        {
            return new OpenCvSharp.Scalar(V0, V1, V2, V3);
        }

        internal static MCvScalar FromScalar(OpenCvSharp.Scalar s)
        {
            return new MCvScalar(s.Val0, s.Val1, s.Val2) { V3 = s.Val3 };
        }
    }

    public struct Bgr : IColor
    {
        private MCvScalar _scalar;

        public Bgr(double blue, double green, double red)
        {
            _scalar = new MCvScalar(blue, green, red);
        }

        public int Dimension
        {
            get { return 3; }
        }

        public MCvScalar MCvScalar
        {
            get { return _scalar; }
        }
    }

    public struct Bgra : IColor
    {
        private MCvScalar _scalar;

        public int Dimension
        {
            get { return 4; }
        }

        public MCvScalar MCvScalar
        {
            get { return _scalar; }
        }
    }

    public struct Gray : IColor
    {
        private MCvScalar _scalar;

        public int Dimension
        {
            get { return 1; }
        }

        public MCvScalar MCvScalar
        {
            get { return _scalar; }
        }
    }

    /// <summary>Red, green, blue: its MCvScalar holds (red, green, blue, 0) in that order.</summary>
    public struct Rgb : IColor
    {
        private MCvScalar _scalar;

        public Rgb(double red, double green, double blue)
        {
            _scalar = new MCvScalar(red, green, blue);
        }

        public int Dimension
        {
            get { return 3; }
        }

        public MCvScalar MCvScalar
        {
            get { return _scalar; }
        }
    }

    public struct RotatedRect
    {
        private OpenCvSharp.RotatedRect _rect;

        internal RotatedRect(OpenCvSharp.RotatedRect rect)
        {
            _rect = rect;
        }

        /// <summary>The four corners of the rectangle.</summary>
        public PointF[] GetVertices()
        {
            OpenCvSharp.Point2f[] points = _rect.Points();
            PointF[] result = new PointF[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                result[i] = new PointF(points[i].X, points[i].Y);
            }
            return result;
        }

        /// <summary>The upright rectangle bounding this rotated rectangle.</summary>
        public Rectangle MinAreaRect()
        {
            OpenCvSharp.Rect r = _rect.BoundingRect();
            return new Rectangle(r.X, r.Y, r.Width, r.Height);
        }
    }

    public struct LineSegment2D
    {
        private Point _p1;
        private Point _p2;

        public LineSegment2D(Point p1, Point p2)
        {
            _p1 = p1;
            _p2 = p2;
        }

        /// <summary>Which side of the line the point lies on: the sign of the cross product (0 on the line).</summary>
        public int Side(Point point)
        {
            long cross = (long)(_p2.X - _p1.X) * (point.Y - _p1.Y) - (long)(point.X - _p1.X) * (_p2.Y - _p1.Y);
            return Math.Sign(cross);
        }

        /// <summary>The angle in degrees, in (-180, 180], from this line's direction to the other line's.</summary>
        public double GetExteriorAngleDegree(LineSegment2D otherLine)
        {
            double angle1 = Math.Atan2(_p2.Y - _p1.Y, _p2.X - _p1.X);
            double angle2 = Math.Atan2(otherLine._p2.Y - otherLine._p1.Y, otherLine._p2.X - otherLine._p1.X);
            double degree = (angle2 - angle1) * 180.0 / Math.PI;
            if (degree <= -180.0)
            {
                degree += 360.0;
            }
            else if (degree > 180.0)
            {
                degree -= 360.0;
            }
            return degree;
        }
    }
}
