// Stand-in for Emgu CV's Emgu.CV.CvInvoke: the OpenCV functions the code calls, each handed on to OpenCvSharp's Cv2.
// Results go into the caller's output object (or in place when source and destination are the same).
using System;
using System.Drawing;
using System.Linq;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Cv2 = OpenCvSharp.Cv2;

namespace Emgu.CV
{
    public static class CvInvoke
    {
        /// <summary>The version of the OpenCV library doing the work.</summary>
        public static string EmguVersion
        {
            get { return Cv2.GetVersionString(); }
        }

        private static OpenCvSharp.Mat M(object array)
        {
            return ((ICvArray)array).CvMat;
        }

        private static OpenCvSharp.Point P(Point p)
        {
            return new OpenCvSharp.Point(p.X, p.Y);
        }

        private static OpenCvSharp.Size S(Size s)
        {
            return new OpenCvSharp.Size(s.Width, s.Height);
        }

        private static OpenCvSharp.Point2f[] P2f(PointF[] points)
        {
            return points.Select(p => new OpenCvSharp.Point2f(p.X, p.Y)).ToArray();
        }

        public static void Add(IInputArray src1, IInputArray src2, IOutputArray dst)
        {
            Cv2.Add(M(src1), M(src2), M(dst));
        }

        public static void ApproxPolyDP(VectorOfPoint curve, VectorOfPoint approxCurve, double epsilon, bool closed)
        {
            approxCurve.Set(Cv2.ApproxPolyDP(curve.ToCv(), epsilon, closed));
        }

        public static double ArcLength(VectorOfPoint curve, bool isClosed)
        {
            return Cv2.ArcLength(curve.ToCv(), isClosed);
        }

        public static void BilateralFilter(IInputArray src, IOutputArray dst, int d, double sigmaColor, double sigmaSpace,
            BorderType borderType = BorderType.Default)
        {
            Cv2.BilateralFilter(M(src), M(dst), d, sigmaColor, sigmaSpace, (OpenCvSharp.BorderTypes)borderType);
        }

        public static void Canny(IInputArray image, IOutputArray edges, double threshold1, double threshold2,
            int apertureSize = 3, bool l2Gradient = false)
        {
            Cv2.Canny(M(image), M(edges), threshold1, threshold2, apertureSize, l2Gradient);
        }

        public static double ContourArea(VectorOfPoint contour, bool oriented = false)
        {
            return Cv2.ContourArea(contour.ToCv(), oriented);
        }

        public static void ConvertScaleAbs(IInputArray src, IOutputArray dst, double scale, double shift)
        {
            Cv2.ConvertScaleAbs(M(src), M(dst), scale, shift);
        }

        public static PointF[] ConvexHull(PointF[] points, bool clockwise = false)
        {
            return Cv2.ConvexHull(P2f(points), clockwise).Select(p => new PointF(p.X, p.Y)).ToArray();
        }

        public static void CvtColor(IInputArray src, IOutputArray dst, ColorConversion code)
        {
            Cv2.CvtColor(M(src), M(dst), (OpenCvSharp.ColorConversionCodes)code);
        }

        public static void Dilate(IInputArray src, IOutputArray dst, IInputArray element, Point anchor, int iterations,
            BorderType borderType, MCvScalar borderValue)
        {
            Cv2.Dilate(M(src), M(dst), M(element), P(anchor), iterations, (OpenCvSharp.BorderTypes)borderType, borderValue.ToScalar());
        }

        public static void Erode(IInputArray src, IOutputArray dst, IInputArray element, Point anchor, int iterations,
            BorderType borderType, MCvScalar borderValue)
        {
            Cv2.Erode(M(src), M(dst), M(element), P(anchor), iterations, (OpenCvSharp.BorderTypes)borderType, borderValue.ToScalar());
        }

        /// <summary>
        /// The contours of the non-zero pixels replace <paramref name="contours"/>; the hierarchy, when asked for, is a
        /// 1xN matrix of (next, previous, first child, parent) indices.
        /// </summary>
        public static void FindContours(IInputOutputArray image, VectorOfVectorOfPoint contours, IOutputArray hierarchy,
            RetrType mode, ChainApproxMethod method = ChainApproxMethod.ChainApproxSimple)
        {
            OpenCvSharp.Point[][] points;
            OpenCvSharp.HierarchyIndex[] indices;
            Cv2.FindContours(M(image), out points, out indices, (OpenCvSharp.RetrievalModes)mode, (OpenCvSharp.ContourApproximationModes)method);
            contours.Set(points);
            if (hierarchy != null)
            {
                OpenCvSharp.Mat h = M(hierarchy);
                h.Create(1, indices.Length, OpenCvSharp.MatType.CV_32SC4);
                for (int i = 0; i < indices.Length; i++)
                {
                    h.Set(0, i, new OpenCvSharp.Vec4i(indices[i].Next, indices[i].Previous, indices[i].Child, indices[i].Parent));
                }
            }
        }

        public static void GaussianBlur(IInputArray src, IOutputArray dst, Size ksize, double sigmaX, double sigmaY = 0,
            BorderType borderType = BorderType.Default)
        {
            Cv2.GaussianBlur(M(src), M(dst), S(ksize), sigmaX, sigmaY, (OpenCvSharp.BorderTypes)borderType);
        }

        public static Mat GetPerspectiveTransform(PointF[] src, PointF[] dest)
        {
            return new Mat(Cv2.GetPerspectiveTransform(P2f(src), P2f(dest)));
        }

        public static void GetRotationMatrix2D(PointF center, double angle, double scale, IOutputArray mapMatrix)
        {
            using (OpenCvSharp.Mat m = Cv2.GetRotationMatrix2D(new OpenCvSharp.Point2f(center.X, center.Y), angle, scale))
            {
                m.CopyTo(M(mapMatrix));
            }
        }

        public static Mat GetStructuringElement(ElementShape shape, Size ksize, Point anchor)
        {
            return new Mat(Cv2.GetStructuringElement((OpenCvSharp.MorphShapes)shape, S(ksize), P(anchor)));
        }

        /// <summary>The lines found replace <paramref name="lines"/>, each as (X = rho, Y = theta).</summary>
        public static void HoughLines(IInputArray image, VectorOfPointF lines, double rho, double theta, int threshold,
            double srn = 0, double stn = 0)
        {
            OpenCvSharp.LineSegmentPolar[] found = Cv2.HoughLines(M(image), rho, theta, threshold, srn, stn);
            lines.Items.Clear();
            foreach (OpenCvSharp.LineSegmentPolar line in found)
            {
                lines.Items.Add(new PointF(line.Rho, line.Theta));
            }
        }

        public static MCvScalar Mean(IInputArray src)
        {
            return MCvScalar.FromScalar(Cv2.Mean(M(src)));
        }

        public static RotatedRect MinAreaRect(VectorOfPoint points)
        {
            return new RotatedRect(Cv2.MinAreaRect(points.ToCv()));
        }

        public static void MorphologyEx(IInputArray src, IOutputArray dst, MorphOp operation, IInputArray kernel, Point anchor,
            int iterations, BorderType borderType, MCvScalar borderValue)
        {
            Cv2.MorphologyEx(M(src), M(dst), (OpenCvSharp.MorphTypes)operation, M(kernel), P(anchor), iterations,
                (OpenCvSharp.BorderTypes)borderType, borderValue.ToScalar());
        }

        public static void Rectangle(IInputOutputArray img, Rectangle rect, MCvScalar color, int thickness = 1)
        {
            Cv2.Rectangle(M(img), new OpenCvSharp.Rect(rect.X, rect.Y, rect.Width, rect.Height), color.ToScalar(), thickness);
        }

        public static void Resize(IInputArray src, IOutputArray dst, Size dsize, double fx = 0, double fy = 0,
            Inter interpolation = Inter.Linear)
        {
            Cv2.Resize(M(src), M(dst), S(dsize), fx, fy, (OpenCvSharp.InterpolationFlags)interpolation);
        }

        /// <summary>DepthType.Default keeps the destination's depth when the destination is an Image (its depth is fixed).</summary>
        public static void Sobel(IInputArray src, IOutputArray dst, DepthType ddepth, int xorder, int yorder, int kSize = 3,
            double scale = 1, double delta = 0, BorderType borderType = BorderType.Default)
        {
            int depth = (int)ddepth;
            if (ddepth == DepthType.Default && ((ICvArray)dst).FixedDepth >= 0)
            {
                depth = ((ICvArray)dst).FixedDepth;
            }
            Cv2.Sobel(M(src), M(dst), depth, xorder, yorder, kSize, scale, delta, (OpenCvSharp.BorderTypes)borderType);
        }

        public static double Threshold(IInputArray src, IOutputArray dst, double threshold, double maxValue, ThresholdType thresholdType)
        {
            return Cv2.Threshold(M(src), M(dst), threshold, maxValue, (OpenCvSharp.ThresholdTypes)thresholdType);
        }

        public static void WarpAffine(IInputArray src, IOutputArray dst, IInputArray mapMatrix, Size dsize,
            Inter interpMethod = Inter.Linear, Warp warpMethod = Warp.Default, BorderType borderMode = BorderType.Constant,
            MCvScalar borderValue = default(MCvScalar))
        {
            Cv2.WarpAffine(M(src), M(dst), M(mapMatrix), S(dsize), (OpenCvSharp.InterpolationFlags)((int)interpMethod | (int)warpMethod),
                (OpenCvSharp.BorderTypes)borderMode, borderValue.ToScalar());
        }

        public static void WarpPerspective(IInputArray src, IOutputArray dst, IInputArray mapMatrix, Size dsize,
            Inter interpolationType = Inter.Linear, Warp warpType = Warp.Default, BorderType borderMode = BorderType.Constant,
            MCvScalar borderValue = default(MCvScalar))
        {
            Cv2.WarpPerspective(M(src), M(dst), M(mapMatrix), S(dsize), (OpenCvSharp.InterpolationFlags)((int)interpolationType | (int)warpType),
                (OpenCvSharp.BorderTypes)borderMode, borderValue.ToScalar());
        }
    }
}
