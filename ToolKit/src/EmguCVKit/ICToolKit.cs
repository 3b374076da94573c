/*
 * Static geometry and bitmap helpers shared by the edge-detection classes. Large bitmaps are
 * shrunk before processing, while polygon areas, cross products and collinearity tests support
 * choosing and checking corners. A contour's points can also be sorted into top-left, top-right,
 * bottom-right, bottom-left order around their centroid. Errors from that sorting are sent as text
 * through an optional static delegate rather than being thrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.Util;

namespace com.dormetro.windows.EmguCVKit
{
    public class ICToolKit
    {
        //native照片的最大边长
        private static int _maxSize = 600;

        //输出异常信息
        public delegate void PrintExceptionDelegate(string message);
        /// <summary>
        /// Receives the text passed to PrintException; while it is null, messages are dropped.
        /// </summary>
        public static PrintExceptionDelegate PrintExceptionDelegateFunction = null;
        
        /**
         * 压缩图片，防止传入的图片过大
         */
        public static void BastSizeBitmap(Bitmap sourceBitmap,out Bitmap result)
        {
            // Shrinks the bitmap so its longer side is exactly 600 and the ratio is kept: 1200x800
            // becomes 600x400 and 800x1200 becomes 400x600. A bitmap within 600 on both sides is
            // returned as the same object, and a null input gives null.
            result = null;
            if (sourceBitmap != null)
            {
                if (sourceBitmap.Width > _maxSize || sourceBitmap.Height > _maxSize)
                {
                    double bastWidth = 0;
                    double bastHeight = 0;
                    if (sourceBitmap.Width > sourceBitmap.Height)
                    {
                        bastWidth = _maxSize;
                        bastHeight = bastWidth * ((double)sourceBitmap.Height / (double)sourceBitmap.Width);
                    }
                    else
                    {
                        bastHeight = _maxSize;
                        bastWidth = bastHeight * ((double)sourceBitmap.Width / (double)sourceBitmap.Height);
                    }
                    // Fractional sizes are truncated to whole pixels; clearing to black gives
                    // transparent source pixels a black background.
                    result = new Bitmap((int)bastWidth, (int)bastHeight);
                    using (Graphics g = Graphics.FromImage(result))
                    {
                        g.Clear(Color.Black);
                        Rectangle srcRect = new Rectangle(0, 0, sourceBitmap.Width, sourceBitmap.Height);
                        g.DrawImage(sourceBitmap, new Rectangle(0, 0, result.Width, result.Height), srcRect, GraphicsUnit.Pixel);
                        g.Flush();
                    }

                    // When a copy is made, the caller's original bitmap is disposed, so only
                    // result may be used afterwards.
                    sourceBitmap?.Dispose();
                    sourceBitmap = null;
                    return;
                }
                result = sourceBitmap;
            }
        }

        /**
         * 假设一条线段（point1,point2）
         * 判断是否可通过这条线段将一个矩阵分割成对角（testPoint）
         */
        public static Boolean IsAvailablePoint(Point point1, Point point2, Point testPoint)
        {
            // True unless testPoint lies exactly on the line through point1 and point2; with
            // integer coordinates, the collinear case is exact.
            LineSegment2D line = new LineSegment2D(point1, point2);
            return line.Side(testPoint) != 0;
        }

        /**
         * 计算多边形面积大小
         */
        public static float  AreaOfPolygon(PointF[] points)
        {
            if (points.Length < 3)
            {
                return 0.0f;
            }
            // Shoelace sum of y[i]*(x[i-1]-x[i+1]), wrapping at both ends, with the absolute value
            // making vertex direction irrelevant. For the square (0,0),(10,0),(10,10),(0,10) the
            // terms are 0, 0, 100 and 100, giving 200/2 = 100.
            float s = points[0].Y * (points[points.Length - 1].X - points[1].X);
            for (int i = 1; i < points.Length; ++i)
            {
                s += points[i].Y * (points[i - 1].X - points[(i + 1) % points.Length].X);
            }
            return Math.Abs(s / 2);
        }

        /// <summary>
        /// The centroid uses only entries 0-3, so the vector needs at least four points. Any caught
        /// exception leaves all four results at (0,0), and corners the grouping cannot place stay
        /// at (-1,-1).
        /// </summary>
        public static PointF[] ConvertVectorPointToPointF(VectorOfPoint vectorPoints, bool isAuto = true)
        {
            PointF[] bestPoints = new PointF[4];
            try
            {
                //判断轮廓朝向，可按顺序分组（未遮挡情况）：左上，左下为一组 右上，右下为一组
                double vx = 0;
                double vy = 0;
                double sumOfCross = 0;
                int i, j;
                for (i = 3, j = 0; j < 4; i = j++)
                {
                    double cross = CrossPoint(vectorPoints[i], vectorPoints[j]);
                    vx += (vectorPoints[i].X + vectorPoints[j].X) * cross;
                    vy += (vectorPoints[i].Y + vectorPoints[j].Y) * cross;
                    sumOfCross += cross;
                }
                // The same centroid formula as the shoelace sums: divide by three times the cross
                // sum.
                vx = vx / 3d / sumOfCross;
                vy = vy / 3d / sumOfCross;

                List<Point> LeftGroup = new List<Point>();
                List<Point> RightGroup = new List<Point>();
                // All points, not just the first four, are split by X against the centroid; an
                // equal X counts as right.
                for (i = 0; i < vectorPoints.Size; i++)
                {
                    if (vectorPoints[i].X < vx)
                    {
                        LeftGroup.Add(vectorPoints[i]);
                    }
                    else
                    {
                        RightGroup.Add(vectorPoints[i]);
                    }
                }

                //左组中最靠左的为：top1
                Point top1 = new Point(-1, -1);
                // top1 is the leftmost point of the left group, the first one on ties; it stays
                // (-1,-1) if the group is empty.
                for (i = 0; i < LeftGroup.Count; i++)
                {
                    if (i == 0)
                    {
                        top1 = LeftGroup[i];
                    }
                    if (top1.X != -1 && top1.Y != -1)
                    {
                        if (LeftGroup[i].X < top1.X)
                        {
                            top1 = LeftGroup[i];
                        }
                    }
                }

                Point TopLeftP = new Point(-1, -1);
                Point BottomLeftP = new Point(-1, -1);
                Point TopRightP = new Point(-1, -1);
                Point BottomRightP = new Point(-1, -1);
                //将左组的点，按与top1的纵坐标大小，分为上左和下左两组
                List<Point> LeftTGroup = new List<Point>();
                List<Point> LeftDGroup = new List<Point>();
                // Points level with top1, top1 included, join neither sub-group.
                for (i = 0; i < LeftGroup.Count; i++)
                {
                    if (LeftGroup[i].Y < top1.Y)//比top1高的为LeftTGroup组
                    {
                        LeftTGroup.Add(LeftGroup[i]);
                    }
                    else if (LeftGroup[i].Y > top1.Y)
                    {
                        LeftDGroup.Add(LeftGroup[i]);
                    }
                }
                // With none above, top1 is top-left; one point below becomes bottom-left, and two
                // below are split into bottom-left and bottom-right by X. With one above, that
                // point is top-left and top1 is bottom-left. With two above, top1 is bottom-left
                // and the pair is split into top-left and top-right by X.
                if (LeftTGroup.Count == 0)
                {
                    TopLeftP = top1;
                    if (LeftDGroup.Count == 1)
                    {
                        BottomLeftP = LeftDGroup[0];
                    }
                    else if (LeftDGroup.Count == 2)
                    {
                        if (LeftDGroup[0].X < LeftDGroup[1].X)
                        {
                            BottomLeftP = LeftDGroup[0];
                            BottomRightP = LeftDGroup[1];
                        }
                        else
                        {
                            BottomRightP = LeftDGroup[0];
                            BottomLeftP = LeftDGroup[1];
                        }
                    }
                }
                else if (LeftTGroup.Count == 1)
                {
                    TopLeftP = LeftTGroup[0];
                    BottomLeftP = top1;
                }
                else if (LeftTGroup.Count == 2)
                {
                    BottomLeftP = top1;
                    if (LeftTGroup[0].X < LeftTGroup[1].X)
                    {
                        TopLeftP = LeftTGroup[0];
                        TopRightP = LeftTGroup[1];
                    }
                    else
                    {
                        TopRightP = LeftTGroup[0];
                        TopLeftP = LeftTGroup[1];
                    }
                }
                // A single right point fills whichever of top-right or bottom-right is still free,
                // swapping with the one already set so that the higher one is top-right; if
                // neither is set, the point is not used.
                if (RightGroup.Count == 1)
                {
                    if (TopRightP.X != -1 && TopRightP.Y != -1)
                    {
                        if (TopRightP.Y < RightGroup[0].Y)
                        {
                            BottomRightP = RightGroup[0];
                        }
                        else
                        {
                            BottomRightP = TopRightP;
                            TopRightP = RightGroup[0];
                        }
                    }
                    else if (BottomRightP.X != -1 && BottomRightP.Y != -1)
                    {
                        if (BottomRightP.Y < RightGroup[0].Y)
                        {
                            TopRightP = BottomRightP;
                            BottomRightP = RightGroup[0];
                        }
                        else
                        {
                            TopRightP = RightGroup[0];
                        }
                    }
                }
                else if (RightGroup.Count == 2)
                {
                    // With two right points, the higher is top-right; an equal Y puts the second
                    // one on top.
                    if (RightGroup[0].Y < RightGroup[1].Y)
                    {
                        TopRightP = RightGroup[0];
                        BottomRightP = RightGroup[1];
                    }
                    else
                    {
                        BottomRightP = RightGroup[0];
                        TopRightP = RightGroup[1];
                    }
                }
                //三个点可能存在判断问题
                else if (RightGroup.Count == 3)
                {
                    //右组中最靠右的为：top2
                    Point top2 = new Point(-1, -1);
                    for (i = 0; i < RightGroup.Count; i++)
                    {
                        if (i == 0)
                        {
                            top2 = RightGroup[i];
                        }
                        if (top2.X != -1 && top2.Y != -1)
                        {
                            if (RightGroup[i].X > top2.X)
                            {
                                top2 = RightGroup[i];
                            }
                        }
                    }
                    //将右组的点，按与top2的纵坐标大小，分为上右和下右两组
                    List<Point> RightTGroup = new List<Point>();
                    List<Point> RightDGroup = new List<Point>();
                    for (i = 0; i < RightGroup.Count; i++)
                    {
                        if (RightGroup[i].Y < top2.Y)//比top2高的为RightTGroup组
                        {
                            RightTGroup.Add(RightGroup[i]);
                        }
                        else if (RightGroup[i].Y > top2.Y)
                        {
                            RightDGroup.Add(RightGroup[i]);
                        }
                    }
                    // Mirrors the left-group rules around top2, the rightmost point, so three
                    // right points can also fill or overwrite the left corners.
                    if (RightTGroup.Count == 0)
                    {
                        TopRightP = top2;
                        if (RightDGroup.Count == 1)
                        {
                            BottomRightP = RightDGroup[0];
                        }
                        else if (RightDGroup.Count == 2)
                        {
                            if (RightDGroup[0].X < RightDGroup[1].X)
                            {
                                BottomLeftP = RightDGroup[0];
                                BottomRightP = RightDGroup[1];
                            }
                            else
                            {
                                BottomRightP = RightDGroup[0];
                                BottomLeftP = RightDGroup[1];
                            }
                        }
                    }
                    else if (RightTGroup.Count == 1)
                    {
                        TopRightP = RightTGroup[0];
                        BottomRightP = top2;
                    }
                    else if (RightTGroup.Count == 2)
                    {
                        BottomRightP = top2;
                        if (RightTGroup[0].X < RightTGroup[1].X)
                        {
                            TopLeftP = RightTGroup[0];
                            TopRightP = RightTGroup[1];
                        }
                        else
                        {
                            TopRightP = RightTGroup[0];
                            TopLeftP = RightTGroup[1];
                        }
                    }
                }
                // For example, the square (0,0),(10,0),(10,10),(0,10) has its centroid at (5,5).
                // The left group gives top-left (0,0) and bottom-left (0,10), and the right pair
                // gives top-right (10,0) and bottom-right (10,10).
                bestPoints[0] = TopLeftP;
                bestPoints[1] = TopRightP;
                bestPoints[2] = BottomRightP;
                bestPoints[3] = BottomLeftP;
            }
            catch (Exception ex)
            {
                PrintException(string.Format("convertVectorPointToPointF exception:\n{0}", ex.ToString()));
            }
            return bestPoints;
        }

        /// <summary>
        /// The z part of the cross product of two position vectors, which is twice the signed area
        /// of the triangle they form with the origin; (1,0) and (0,1) give 1.
        /// </summary>
        public static double CrossPoint(System.Drawing.Point a, System.Drawing.Point b)
        {
            return a.X * b.Y - b.X * a.Y;
        }
        public static double CrossPoint(System.Drawing.PointF a, System.Drawing.PointF b)
        {
            return a.X * b.Y - b.X * a.Y;
        }

        public static PointF[] PointToPointF(Point[] points)
        {
            PointF[] pointFs = new PointF[points.Length];
            int i = 0;
            foreach (var p in points)
            {
                pointFs[i].X = p.X;
                pointFs[i++].Y = p.Y;
            }
            return pointFs;
        }
        public static void ConvertPointFToPoint(PointF[] pointFs, out Point[] points)
        {
            points = new Point[pointFs.Length];
            for (int i = 0; i < pointFs.Length; i++)
            {
                // Casting truncates toward zero, so 3.7 becomes 3 and -1.5 becomes -1.
                points[i] = new Point((int)pointFs[i].X, (int)pointFs[i].Y);
            }
        }

        public static void PrintException(string message)
        {
            PrintExceptionDelegateFunction?.Invoke(message);
        }
    }
}
