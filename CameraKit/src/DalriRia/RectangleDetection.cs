/*
 * Finds the largest roughly rectangular four-point outline in a BGRA image and straightens that
 * region with a perspective warp. PerformRectangleDetection turns the image into gray, smooths it,
 * finds edges, closes gaps and pulls out contours, then keeps four-vertex polygons with near-right
 * angles and returns the one with the biggest area. fourVectorOfPoint puts those four corners in
 * order: top-left, top-right, bottom-right, bottom-left. warpEX uses that order to map the
 * quadrilateral onto an upright rectangle, under a static lock. A static contour count carries
 * state from one detection call to the next.
 */
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System;
using System.Collections.Generic;
using System.Drawing;
namespace DalriRia
{
    class RectangleDetection
    {
        /// <summary>
        /// Contour count from the previous detection call, shared by all callers; while it is zero,
        /// the first call that sees contours seeds it.
        /// </summary>
        static int lastCount = 0;
        /// <summary>
        /// Shared lock object; it lets only one warpEX call run at a time.
        /// </summary>
        static Object lck_obj = new Object();
        /// <summary>
        /// OpenCV 标准矩形检测算法 ，未做优化在32位程序上会有内存崩溃问题
        /// </summary>
        /// <param name="img">带检测的图像</param>
        public static Emgu.CV.Util.VectorOfPoint PerformRectangleDetection(Emgu.CV.Image<Bgra, Byte> img, out Boolean isUpdate)
        {
            int checkW = img.Width;
            int checkH = img.Height;
            isUpdate = false;
            List<Emgu.CV.Util.VectorOfPoint> squares = new List<Emgu.CV.Util.VectorOfPoint>();
            try
            {
                Emgu.CV.UMat filterMat = new Emgu.CV.UMat();
                Emgu.CV.Image<Gray, Byte> gray = img.Convert<Gray, Byte>();
                // Bilateral filter with diameter 1, sigma color 10 and sigma space 120, with
                // reflected borders, to smooth the gray image before edge detection.
                Emgu.CV.CvInvoke.BilateralFilter(gray, filterMat, 1, 10, 120, Emgu.CV.CvEnum.BorderType.Reflect101);

                Emgu.CV.UMat cannyEdges = new Emgu.CV.UMat();
                // Low Canny thresholds (5 and 50, 3x3 Sobel aperture) so that faint outlines still
                // give edges.
                Emgu.CV.CvInvoke.Canny(filterMat, cannyEdges, 5, 50, 3);
                int val = 3;
                // Builds a 7x7 rectangular kernel (2*3+1) anchored at its centre (3,3).
                Emgu.CV.Mat _k = Emgu.CV.CvInvoke.GetStructuringElement(ElementShape.Rectangle, new Size(2 * val + 1, 2 * val + 1), new Point(val, val));
                Emgu.CV.UMat _target = new Emgu.CV.UMat();
                // Closing (dilate, then erode) joins small breaks in the Canny edges so that a
                // rectangle's outline forms one closed contour.
                Emgu.CV.CvInvoke.MorphologyEx(cannyEdges, _target, MorphOp.Close, _k, new Point(-1, -1), 1, BorderType.Constant, new MCvScalar());
                using (Emgu.CV.Util.VectorOfVectorOfPoint contours = new Emgu.CV.Util.VectorOfVectorOfPoint())
                {
                    Emgu.CV.CvInvoke.FindContours(_target, contours, null, RetrType.List, ChainApproxMethod.ChainApproxSimple);
                    int count = contours.Size;
                    // Once the count is seeded, the branch below runs whenever lastCount is
                    // non-zero; it is skipped only while both the stored and the current count are
                    // zero.
                    if (lastCount == 0)
                    {
                        lastCount = count;
                    }
                    if (lastCount > 0)
                    {
                        //识别到张边4个面或以上
                        if (count >= 4)
                        {
                            isUpdate = true;
                            // Candidates are gathered only when at least four contours were found;
                            // isUpdate turns true here even if none of them passes the tests.
                            for (int i = 0; i < count; i++)
                            {
                                using (Emgu.CV.Util.VectorOfPoint contour = contours[i])
                                {
                                    Emgu.CV.Util.VectorOfPoint approxContour = new Emgu.CV.Util.VectorOfPoint();
                                    // Simplifies the contour with a tolerance of 1% of its closed
                                    // perimeter; for example, a perimeter of 1200 px gives a 12 px
                                    // tolerance.
                                    Emgu.CV.CvInvoke.ApproxPolyDP(contour, approxContour, Emgu.CV.CvInvoke.ArcLength(contour, true) * 0.01, true);
                                    // Keeps quadrilaterals larger than 1% of the image, computed
                                    // with integer division; a 640x480 image needs an area above
                                    // 307200/100 = 3072.
                                    if (Emgu.CV.CvInvoke.ContourArea(approxContour, false) > ((checkW * checkH) / 100) && approxContour.Size == 4)
                                    {
                                        bool isRectangle = true;
                                        LineSegment2D[] edges = PointCollection.PolyLine(approxContour.ToArray(), true);
                                        for (int j = 0; j < edges.Length; j++)
                                        {
                                            // Measures the exterior angle between each edge and
                                            // the next one, wrapping from the last edge back to
                                            // the first; a corner outside 60–120 degrees rejects
                                            // the shape.
                                            double angle = Math.Abs(edges[(j + 1) % edges.Length].GetExteriorAngleDegree(edges[j]));
                                            if (angle < 60 || angle > 120)
                                            {
                                                isRectangle = false;
                                                break;
                                            }
                                        }
                                        if (isRectangle)
                                        {
                                            squares.Add(approxContour);
                                        }
                                    }
                                }
                            }
                        }
                        // Saves this call's count for the next call's check.
                        lastCount = count;
                    }
                }

                gray.Dispose();

                cannyEdges = null;
                filterMat = null;
                gray = null;
                // Forces a collection and waits for finalizers, so the native memory behind the
                // intermediate images is released before returning.
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception) { }

            // An exception above is swallowed; if isUpdate was already set, the squares gathered
            // so far are still searched.
            if (isUpdate)
            {
                Emgu.CV.Util.VectorOfPoint result = null;
                try
                {
                    double maxArea = 0;
                    // Picks the candidate with the largest area; on equal areas the first one
                    // wins, and null comes back when the list is empty.
                    foreach (var s in squares)
                    {
                        double area = Emgu.CV.CvInvoke.ContourArea(s, false);
                        if (area > maxArea)
                        {
                            maxArea = area;
                            result = s;
                        }
                    }
                }
                catch (Exception) { }
                return result;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Orders exactly four points as top-left, top-right, bottom-right, bottom-left in image
        /// coordinates (Y grows down). If an exception occurs, points not yet set stay (0,0).
        /// </summary>
        public static PointF[] fourVectorOfPoint(Emgu.CV.Util.VectorOfPoint square4points, Boolean isAuto)
        {
            PointF[] pfs = new PointF[4];
            try
            {
                int p0 = -1, p1 = -1, p2 = -1, p3 = -1;
                double avgX = 0, avgY = 0;
                // Mean X of the four points; at least one point always lies at or left of it, so a
                // is always found.
                for (int i = 0; i < 4; i++)
                {
                    avgX += square4points[i].X;
                    avgY += square4points[i].Y;
                }
                double Xm = avgX / 4, Ym = avgY / 4;
                int a = -1;
                for (int i = 0; i < square4points.Size; i++)
                {
                    if (square4points[i].X <= Xm)
                    {
                        a = i;
                        break;
                    }
                }
                int b = -1;
                for (int i = 0; i < square4points.Size; i++)
                {
                    if (square4points[i].X <= Xm && i != a)
                    {
                        b = i;
                        break;
                    }
                }
                // With two left-side points, the smaller Y is top-left (p0) and the other is
                // bottom-left (p1); with one, only p0 is set and p1 is filled in later.
                if (b != -1)
                {
                    if (square4points[a].Y < square4points[b].Y)
                    {
                        p0 = a;
                        p1 = b;
                    }
                    else
                    {
                        p0 = b;
                        p1 = a;
                    }
                }
                else
                {
                    p0 = a;
                }
                // c becomes the first remaining index whose X is greater than p0's X.
                int c = p0;
                for (int i = 0; i < square4points.Size; i++)
                {
                    if (i != p0 && i != p1)
                    {
                        if (square4points[c].X < square4points[i].X)
                        {
                            c = i;
                            break;
                        }
                    }
                }
                // Because d starts at p0, the first test passes at once, so d is the first index
                // that is not p0, p1 or c.
                int d = p0;
                for (int i = 0; i < square4points.Size; i++)
                {
                    if (i != p0 && i != p1 && i != c)
                    {
                        if (d == p0 || square4points[d].X < square4points[i].X)
                        {
                            d = i;
                            break;
                        }
                    }
                }
                // Of the two right-side points, the smaller Y becomes top-right (p2) and the other
                // bottom-right (p3).
                if (square4points[c].Y < square4points[d].Y)
                {
                    p2 = c; p3 = d;
                }
                else
                {
                    p2 = d; p3 = c;
                }
                // With only one left point found, the last unused index becomes bottom-left.
                if (p1 == -1)
                {
                    for (int i = 0; i < square4points.Size; i++)
                    {
                        if (i != p0 && i != p2 && i != p3)
                        {
                            p1 = i;
                            break;
                        }
                    }
                }

                // Example: (10,10),(100,12),(98,90),(8,88) gives Xm=54, p0=0, p1=3, c=1, d=2, so
                // the output order is (10,10),(100,12),(98,90),(8,88).
                pfs[0] = (PointF)square4points[p0]; pfs[1] = (PointF)square4points[p2]; pfs[2] = (PointF)square4points[p3]; pfs[3] = (PointF)square4points[p1];
            }
            catch (Exception) { }
            return pfs;
        }

        /// <summary>
        /// Z component of the 2D cross product of a and b; its sign shows whether b turns
        /// counterclockwise or clockwise from a.
        /// </summary>
        static double cross(Point a, Point b)
        {
            return a.X * b.Y - b.X * a.Y;
        }

        /// <summary>
        /// 透视变换
        /// </summary>
        /// <param name="src">需要透视变换的图像</param>
        /// <param name="square4points">图像中的4个点</param>
        /// <param name="shorterSide">宽度比</param>
        /// <param name="longerSide">高度比</param>
        public static Emgu.CV.Mat warpEX(Emgu.CV.UMat src, Emgu.CV.Util.VectorOfPoint square4points, double shorterSide = 0, double longerSide = 0)
        {
            lock (lck_obj)
            {
                Emgu.CV.Mat wrap_mat = new Emgu.CV.Mat(2, 4, DepthType.Cv32F, 4);
                PointF[] pf1 = fourVectorOfPoint(square4points, false);
                // Output width is the length of the top edge and output height the length of the
                // right edge, both truncated to int.
                int newW = (int)Math.Sqrt(Math.Pow(pf1[0].X - pf1[1].X, 2) + Math.Pow(pf1[0].Y - pf1[1].Y, 2));
                int newH = (int)Math.Sqrt(Math.Pow(pf1[1].X - pf1[2].X, 2) + Math.Pow(pf1[1].Y - pf1[2].Y, 2));
                // When both ratio sides are given, the longer measured side stays and the other is
                // scaled by shorterSide/longerSide; for example, 210/297 with newW=594 and
                // newH=400 gives newH = 210/297*594 = 420.
                if (shorterSide != 0 && longerSide != 0)
                {
                    double srcShort = 0, srcLonger = 0;
                    if (newW > newH)
                    {
                        srcShort = longerSide;
                        srcLonger = shorterSide;
                        newH = (int)(srcLonger / srcShort * newW);
                    }
                    else
                    {
                        srcShort = shorterSide;
                        srcLonger = longerSide;
                        newW = (int)(srcShort / srcLonger * newH);
                    }
                }
                Emgu.CV.Mat dst = new Emgu.CV.Mat();
                PointF[] pfOut = new PointF[4];
                // Target corners use the same clockwise order as pf1, so each source corner maps
                // onto the matching corner of the upright rectangle.
                pfOut[0] = new PointF(0, 0); pfOut[1] = new PointF(newW, 0); pfOut[2] = new PointF(newW, newH); pfOut[3] = new PointF(0, newH);
                wrap_mat = Emgu.CV.CvInvoke.GetPerspectiveTransform(pf1, pfOut);
                // Warps the source into a newW x newH image that holds only the straightened
                // region.
                Emgu.CV.CvInvoke.WarpPerspective(src, dst, wrap_mat, new Size(newW, newH));
                pfOut = null;
                return dst;
            }
        }
    }
}
