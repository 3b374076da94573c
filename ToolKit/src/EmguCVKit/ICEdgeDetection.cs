/*
 * Finds the largest four-cornered outline in a picture and returns its corners as WPF points.
 * EdgeDetection converts the bitmap and hands it to PerformEdgeDetection, which cleans a grayscale
 * copy, traces contours and keeps the one whose minimum-area rectangle is largest while lying
 * inside the frame. BestEdgePoint reduces that contour's simplified hull to one corner per
 * quadrant around its centroid. EdgeDetection then orders the corners, rejects quads that are too
 * small for the frame, and keeps the last result in static fields, so that empty detections can
 * reuse it until a counter reaches ten.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.Util;

namespace com.dormetro.windows.EmguCVKit
{
    public class ICEdgeDetection
    {
        /// <summary>
        /// Counts how often the stored corners have been handed back in place of an empty
        /// detection; at ten they are cleared and this restarts at zero.
        /// </summary>
        private static int _vectorCount = 0;
        /// <summary>
        /// Smallest allowed side as a fraction of an image dimension; for a 600x400 image the
        /// longer side must reach 72 pixels and the shorter 48.
        /// </summary>
        private static double minRatio = 0.12;
        private static Size _modelSize = new Size(5, 5);
        private static Point _anchor = new Point(-1, -1);
        /// <summary>
        /// Canny's low threshold; the high threshold is twice this value, 50.
        /// </summary>
        private static readonly int _thresh = 25;
        private static MCvScalar _mCvScalar = new MCvScalar(0, 0, 0);
        /// <summary>
        /// Output buffer for ApproxPolyDP, overwritten by each call.
        /// </summary>
        private static VectorOfPoint _approxCurve = new VectorOfPoint();

        /// <summary>
        /// Corners from an earlier call, returned again when a later call finds nothing; being
        /// static, it is shared by every caller of this class.
        /// </summary>
        private static List<System.Windows.Point> _lastVectorPoint;

        /// <summary>
        /// Disposes the caller's bitmap after converting it, so sourceBitmap must not be used
        /// afterwards. vectorPoints is null when no bitmap is given, or when four corners were not
        /// found and no stored result is handed back; an empty list means the quad failed the size
        /// check.
        /// </summary>
        public static void EdgeDetection(Bitmap sourceBitmap, out List<System.Windows.Point> vectorPoints)
        {
            vectorPoints = null;
            if (sourceBitmap != null)
            {
                // The size is read before the bitmap is disposed, because the size check below
                // needs it.
                double srcW = sourceBitmap.Width;
                double srcH = sourceBitmap.Height;

                //bitmap转Image<Bgr, Byte>，必须跟CamCapture的Bitmap2Image一致，才可以边缘检测到
                Image<Bgr, Byte> image = sourceBitmap.ToImage<Bgr, Byte>();
                sourceBitmap?.Dispose();
                sourceBitmap = null;

                //获取边缘点
                PointF[] points = PerformEdgeDetection(image);
                // Only an exact four-point result is ordered and checked; any other count leaves
                // vectorPoints null.
                if (points != null && points.Length == 4)
                {
                    vectorPoints = new List<System.Windows.Point>();

                    //确保顺序是左上，右上，右下，左下(1 2 3 4)
                    for (int i = 0; i < points.Length; i++)
                    {
                        vectorPoints.Add(new System.Windows.Point(points[i].X, points[i].Y));
                    }
                    // Sorting by Y makes entries 0-1 the upper pair and 2-3 the lower pair; the
                    // two swaps then put the left upper point first and the right lower point
                    // third.
                    vectorPoints.Sort((x, y) => x.Y.CompareTo(y.Y));
                    if (vectorPoints[0].X > vectorPoints[1].X)
                    {
                        var v = vectorPoints[1];
                        vectorPoints.RemoveAt(1);
                        vectorPoints.Insert(0, v);
                    }
                    if (vectorPoints[2].X < vectorPoints[3].X)
                    {
                        var v = vectorPoints[2];
                        vectorPoints.RemoveAt(2);
                        vectorPoints.Add(v);
                    }
                    // When the first point lies right of the third, as with a strongly sheared
                    // quad, the list is reshuffled to start from another corner. For example,
                    // (100,0),(150,10),(0,100),(50,110) arrives here as
                    // (100,0),(150,10),(50,110),(0,100) and leaves as
                    // (0,100),(100,0),(150,10),(50,110), still running round the shape in the same
                    // direction.
                    if (vectorPoints[0].X > vectorPoints[2].X)
                    {
                        var v = vectorPoints[2];
                        vectorPoints.RemoveAt(2);
                        vectorPoints.Insert(0, v);

                        if (vectorPoints[1].Y > vectorPoints[2].Y)
                        {
                            var v1 = vectorPoints[1];
                            vectorPoints.RemoveAt(1);
                            vectorPoints.Insert(2, v1);
                        }
                        if (vectorPoints[0].Y > vectorPoints[3].Y)
                        {
                            var v1 = vectorPoints[0];
                            vectorPoints.RemoveAt(0);
                            vectorPoints.Add(v1);

                            var v2 = vectorPoints[2];
                            vectorPoints.RemoveAt(2);
                            vectorPoints.Insert(0, v2);
                        }

                        if (vectorPoints[0].X > vectorPoints[1].X)
                        {
                            var v3 = vectorPoints[1];
                            vectorPoints.RemoveAt(1);
                            vectorPoints.Insert(0, v3);
                        }
                        if (vectorPoints[2].X < vectorPoints[3].X)
                        {
                            var v3 = vectorPoints[2];
                            vectorPoints.RemoveAt(2);
                            vectorPoints.Add(v3);
                        }
                    }

                    //避免误测
                    double side1 = Math.Min(
                        Math.Sqrt((vectorPoints[0].X - vectorPoints[1].X) * (vectorPoints[0].X - vectorPoints[1].X) + (vectorPoints[0].Y - vectorPoints[1].Y)*(vectorPoints[0].Y - vectorPoints[1].Y)),
                        Math.Sqrt((vectorPoints[2].X - vectorPoints[3].X) * (vectorPoints[2].X - vectorPoints[3].X) + (vectorPoints[2].Y - vectorPoints[3].Y) * (vectorPoints[2].Y - vectorPoints[3].Y)));
                    // side1 is the shorter of edges 0-1 and 2-3, and side2 is the shorter of edges
                    // 0-3 and 1-2.
                    double side2 = Math.Min(
                        Math.Sqrt((vectorPoints[0].X - vectorPoints[3].X) * (vectorPoints[0].X - vectorPoints[3].X) + (vectorPoints[0].Y - vectorPoints[3].Y) * (vectorPoints[0].Y - vectorPoints[3].Y)),
                        Math.Sqrt((vectorPoints[1].X - vectorPoints[2].X) * (vectorPoints[1].X - vectorPoints[2].X) + (vectorPoints[1].Y - vectorPoints[2].Y) * (vectorPoints[1].Y - vectorPoints[2].Y)));
                    
                    // The longer of the two is checked against the width and the shorter against
                    // the height, each scaled by minRatio. In a 600x400 image, sides of 100 and 40
                    // clear the list, because 40 is below 48.
                    if (side1 > side2)
                    {
                        if (side1 < srcW * minRatio || side2 < srcH * minRatio)
                        {
                            vectorPoints.Clear();
                        }
                    }
                    else
                    {
                        if (side1 < srcH * minRatio || side2 < srcW * minRatio)
                        {
                            vectorPoints.Clear();
                        }
                    }
                }

                // A stored non-empty result is replaced whenever detection returned any points,
                // even rejected ones. Only a fully empty detection reuses it, until the counter
                // reaches ten and the stored list is cleared.
                if (_lastVectorPoint != null && _lastVectorPoint.Count > 0)
                {
                    if (points.Length > 0)
                    {
                        _lastVectorPoint = vectorPoints;
                    }
                    else
                    {
                        if (_vectorCount < 10)
                        {
                            vectorPoints = _lastVectorPoint;
                            _vectorCount++;
                        }
                        else
                        {
                            _lastVectorPoint.Clear();
                            _vectorCount = 0;
                        }
                    }
                }
                else
                {
                    // With nothing stored, the current result, possibly null, becomes the stored
                    // one.
                    _lastVectorPoint = vectorPoints;
                }
                image?.Dispose();
                image = null;
            }
        }
        /*
         * Image processing
         */
        private static PointF[] PerformEdgeDetection(Image<Bgr, byte> image)
        {
            // Blurs the grayscale image and closes it with 5x5 kernels so that noise and small
            // gaps do not break edges, then runs Canny and traces contours. Returns an empty array
            // when no contour passes the checks.
            int width = image.Width;
            int height = image.Height;
            // Convert the image to grayscale and filter out the noise 
            Image<Gray, byte> gray = image.Convert<Gray, byte>();
            UMat uimage = new UMat();
            CvInvoke.GaussianBlur(gray, uimage, _modelSize, 0);
            UMat uimage2 = new UMat();
            Mat element = CvInvoke.GetStructuringElement(Emgu.CV.CvEnum.ElementShape.Rectangle, _modelSize, _anchor);
            // Closing fills dark specks smaller than the 5x5 kernel before edge detection.
            CvInvoke.MorphologyEx(uimage, uimage2, Emgu.CV.CvEnum.MorphOp.Close, element, _anchor, 1, Emgu.CV.CvEnum.BorderType.Default, _mCvScalar);
            UMat cannyEdges = new UMat();
            CvInvoke.Canny(uimage2, cannyEdges, _thresh, _thresh * 2, 3,false);
            UMat hierarchy = new UMat();
            PointF[] points = new PointF[0];
            // Area of the rectangle behind the current best contour; a later contour wins only if
            // its rectangle is strictly larger.
            float temArea = 0;

            using (VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint())
            {
                //获取轮廓
                CvInvoke.FindContours(cannyEdges, contours, hierarchy, Emgu.CV.CvEnum.RetrType.Ccomp, Emgu.CV.CvEnum.ChainApproxMethod.ChainApproxSimple);

                for (int i = 0; i < contours.Size; i++)
                {
                    using (VectorOfPoint c = contours[i])
                    {
                        // A contour with fewer than four points cannot yield four corners.
                        if (c.Size < 4)
                        {
                            continue;
                        }

                        RotatedRect minAreaRect = CvInvoke.MinAreaRect(c);
                        // The four vertices of the contour's minimum-area rectangle in hull order;
                        // they are the fallback corners.
                        PointF[] normalPoints = CvInvoke.ConvexHull(minAreaRect.GetVertices(), true);
                        bool isNormal = true;
                        for (int j = 0; j < normalPoints.Length; j++)
                        {
                            // A rectangle with any vertex on or beyond the image border (x <= 0, y
                            // <= 0, x >= width or y >= height) is skipped.
                            if (normalPoints[j].X <= 0 || normalPoints[j].Y <= 0 || normalPoints[j].X >= width || normalPoints[j].Y >= height)
                            {
                                isNormal = false;
                                break;
                            }
                        }
                        if (!isNormal)
                        {
                            continue;
                        }
                        //面积大小
                        float area = ICToolKit.AreaOfPolygon(normalPoints);
                        // The first contour that passes is taken outright, through the same steps
                        // as the branch below but with no area comparison. The area compared is
                        // that of the bounding rectangle, not of the simplified polygon.
                        if (points.Length == 0)
                        {
                            // The tolerance is 5% of the closed contour's length, e.g. 20 pixels
                            // for a 400-pixel outline; the convex hull of the simplified curve
                            // then goes to BestEdgePoint.
                            CvInvoke.ApproxPolyDP(c, _approxCurve, CvInvoke.ArcLength(c, true) * 0.05, true);
                            PointF[] tem = CvInvoke.ConvexHull(ICToolKit.PointToPointF(_approxCurve.ToArray()), true);
                            if (tem.Length >= 4)
                            {
                                PointF[] bestP = BestEdgePoint(tem);
                                // BestEdgePoint can return fewer than four points, and then the
                                // rectangle's corners are used instead.
                                points = bestP.Count() == 4 ? bestP : normalPoints;
                            }
                            else
                            {
                                points = normalPoints;
                            }
                            temArea = area;
                            continue;
                        }
                        // Later contours replace the choice only with a larger rectangle area, so
                        // the largest in-frame rectangle wins and an equal area keeps the earlier
                        // one.
                        if (area > temArea)
                        {
                            //轮廓多边形化
                            CvInvoke.ApproxPolyDP(c, _approxCurve, CvInvoke.ArcLength(c, true) * 0.05, true);
                            PointF[] tem = CvInvoke.ConvexHull(ICToolKit.PointToPointF(_approxCurve.ToArray()), true);
                            if (tem.Length >= 4)
                            {
                                PointF[] bestP = BestEdgePoint(tem);

                                points = bestP.Count() == 4 ? bestP : normalPoints;
                            }
                            else
                            {
                                points = normalPoints;
                            }
                            temArea = area;
                        }
                    }
                }
            }

            // Only the intermediate images are disposed here; image stays with the caller.
            gray?.Dispose();
            gray = null;
            uimage?.Dispose();
            uimage = null;
            uimage2?.Dispose();
            uimage2 = null;
            cannyEdges?.Dispose();
            cannyEdges = null;

            return points;
        }
        //获取符合条件最好切割矩阵
        private static PointF[] BestEdgePoint(PointF[] approxCurve)
        {
            // Finds the polygon's centroid from shoelace sums, then keeps, for each quadrant
            // around it, the outermost vertex by X. The square (0,0),(10,0),(10,10),(0,10) gives a
            // cross sum of 200 and an X sum of 3000, so the centroid is at (5,5).
            double sumOfCrossPx = 0;
            double sumOfCrossPy = 0;
            double sumOfCross = 0;
            // i trails j by one, starting at the last vertex, so every edge is visited, including
            // the closing one.
            for (int i = approxCurve.Length - 1, j = 0; j < approxCurve.Length; i = j++)
            {
                double cross = ICToolKit.CrossPoint(approxCurve[i], approxCurve[j]);
                sumOfCrossPx += (approxCurve[i].X + approxCurve[j].X) * cross;
                sumOfCrossPy += (approxCurve[i].Y + approxCurve[j].Y) * cross;
                sumOfCross += cross;
            }
            // Dividing by three times the cross sum equals dividing by six times the signed area,
            // as the centroid formula needs.
            double vx = sumOfCrossPx / 3 / sumOfCross;
            double vy = sumOfCrossPy / 3 / sumOfCross;

            // (-1,-1) marks a corner not yet found.
            PointF TopLeftP = new PointF(-1, -1);
            PointF TopRightP = new PointF(-1, -1);
            PointF BottomLeftP = new PointF(-1, -1);
            PointF BottomRightP = new PointF(-1, -1);

            for (int i = 0; i < approxCurve.Length; i++)
            {
                // Points left of the centroid keep the smallest X in each half, and points at or
                // right of it keep the largest. A point level with the centroid counts as lower.
                if (approxCurve[i].X < vx)
                {
                    if (approxCurve[i].Y < vy)
                    {
                        if (TopLeftP.X == -1 && TopLeftP.Y == -1)
                        {
                            TopLeftP = approxCurve[i];
                        }
                        else if (TopLeftP.X > approxCurve[i].X)
                        {
                            TopLeftP = approxCurve[i];
                        }
                    }
                    else
                    {
                        if (BottomLeftP.X == -1 && BottomLeftP.Y == -1)
                        {
                            BottomLeftP = approxCurve[i];
                        }
                        else if (BottomLeftP.X > approxCurve[i].X)
                        {
                            BottomLeftP = approxCurve[i];
                        }
                    }
                }
                else
                {
                    if (approxCurve[i].Y < vy)
                    {
                        if (TopRightP.X == -1 && TopRightP.Y == -1)
                        {
                            TopRightP = approxCurve[i];
                        }
                        else if (TopRightP.X < approxCurve[i].X)
                        {
                            TopRightP = approxCurve[i];
                        }
                    }
                    else
                    {
                        if (BottomRightP.X == -1 && BottomRightP.Y == -1)
                        {
                            BottomRightP = approxCurve[i];
                        }
                        else if (BottomRightP.X < approxCurve[i].X)
                        {
                            BottomRightP = approxCurve[i];
                        }
                    }
                }
            }

            // Found corners are packed in top-left, top-right, bottom-right, bottom-left order, so
            // each missing corner shortens the array.
            int count = 0;
            if (TopLeftP.X != -1 && TopLeftP.Y != -1)
                count++;
            if (TopRightP.X != -1 && TopRightP.Y != -1)
                count++;
            if (BottomRightP.X != -1 && BottomRightP.Y != -1)
                count++;
            if (BottomLeftP.X != -1 && BottomLeftP.Y != -1)
                count++;

            PointF[] bestPonits = new PointF[count];
            int startIndex = 0;
            if (TopLeftP.X != -1 && TopLeftP.Y != -1)
            {
                bestPonits[startIndex] = TopLeftP;
                startIndex++;
            }

            if (TopRightP.X != -1 && TopRightP.Y != -1)
            {
                bestPonits[startIndex] = TopRightP;
                startIndex++;
            }

            if (BottomRightP.X != -1 && BottomRightP.Y != -1)
            {
                bestPonits[startIndex] = BottomRightP;
                startIndex++;
            }

            if (BottomLeftP.X != -1 && BottomLeftP.Y != -1)
            {
                bestPonits[startIndex] = BottomLeftP;
                startIndex++;
            }

            // Each corner is tested against the line through its two neighbours, after rounding to
            // whole pixels. The first corner found on that line is removed, which leaves fewer
            // than four points and makes the caller fall back to the rectangle's corners.
            if (bestPonits.Length == 4)
            {
                if (ICToolKit.IsAvailablePoint(Point.Round(bestPonits[0]), Point.Round(bestPonits[2]), Point.Round(bestPonits[1])))
                {
                    if (ICToolKit.IsAvailablePoint(Point.Round(bestPonits[1]), Point.Round(bestPonits[3]), Point.Round(bestPonits[2])))
                    {
                        if (ICToolKit.IsAvailablePoint(Point.Round(bestPonits[2]), Point.Round(bestPonits[0]), Point.Round(bestPonits[3])))
                        {
                            if (!ICToolKit.IsAvailablePoint(Point.Round(bestPonits[3]), Point.Round(bestPonits[1]), Point.Round(bestPonits[0])))
                            {
                                bestPonits = bestPonits.Except(new PointF[] { bestPonits[0] }).ToArray();
                            }
                        }
                        else
                        {
                            bestPonits = bestPonits.Except(new PointF[] { bestPonits[3] }).ToArray();
                        }
                    }
                    else
                    {
                        bestPonits = bestPonits.Except(new PointF[] { bestPonits[2] }).ToArray();
                    }
                }
                else
                {
                    bestPonits = bestPonits.Except(new PointF[] { bestPonits[1] }).ToArray();
                }
            }
            return bestPonits;
        }
    }
}
