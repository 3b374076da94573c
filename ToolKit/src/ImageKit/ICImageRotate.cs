/*
 * Computes rotation geometry and produces rotated bitmaps with GDI+. GetViewRectangle rotates a
 * rectangle's corners about its centre and takes their bounding box. It then intersects that box's
 * diagonals with the rotated edges to find an axis-aligned rectangle inside the rotated area,
 * using private helpers for rotation, intersection and distance. BitmapRotate sizes a new canvas
 * to hold the whole rotated image and draws the source into it, centred, on black.
 */
namespace com.dormetro.windows.ImageKit
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Windows;
    using Point = System.Windows.Point;

    /// <summary>
    /// Image旋轉.
    /// </summary>
    public class ICImageRotate
    {
        /// <summary>
        /// Tolerance below which a determinant counts as zero, so nearly parallel lines are treated
        /// as parallel.
        /// </summary>
        private const double EPS = 0.00001;

        /// <summary>
        /// 根据原始区域大小和图片的旋转角度计算可见的正矩形区域
        /// </summary>
        /// <param name="originalRect">原始区域大小,不考虑旋转</param>
        /// <param name="angle">图片的旋转角度</param>
        /// <returns>旋转后的正方形区域大小</returns>
        public static RectangleF GetViewRectangle(RectangleF originalRect, double angle)
        {
            // At 0 and 180 an axis-aligned rectangle keeps its extent, so the input is returned
            // unchanged.
            if (angle == 0 || angle == 180)
            {
                return originalRect;
            }

            // Folds the angle into 0–180 as its distance from 180: 30 becomes 150, 150 becomes 30,
            // 200 becomes 160 and 360 becomes 0.
            angle -= 180;
            if (angle < 0)
            {
                angle = Math.Abs(angle);
            }
            else if (angle > 0)
            {
                angle = 180 - angle;
            }

            Point center = new Point(originalRect.X + (originalRect.Width / 2), originalRect.Y + (originalRect.Height / 2));
            Point p1 = new Point(originalRect.X, originalRect.Y);
            Point p2 = new Point(originalRect.X + originalRect.Width, originalRect.Y);
            Point p3 = new Point(originalRect.X, originalRect.Y + originalRect.Height);
            Point p4 = new Point(originalRect.X + originalRect.Width, originalRect.Y + originalRect.Height);
            // Each corner is rotated about the centre, and the min/max of the four results form
            // the bounding box of the rotated rectangle.
            Point p11 = GetRotatedPoint(p1, center, angle);
            Point p22 = GetRotatedPoint(p2, center, angle);
            Point p33 = GetRotatedPoint(p3, center, angle);
            Point p44 = GetRotatedPoint(p4, center, angle);
            double minX = Math.Min(Math.Min(Math.Min(p11.X, p22.X), p33.X), p44.X);
            double minY = Math.Min(Math.Min(Math.Min(p11.Y, p22.Y), p33.Y), p44.Y);
            double maxX = Math.Max(Math.Max(Math.Max(p11.X, p22.X), p33.X), p44.X);
            double maxY = Math.Max(Math.Max(Math.Max(p11.Y, p22.Y), p33.Y), p44.Y);

            Point left_top = new Point(minX, minY);
            Point right_top = new Point(maxX, minY);
            Point left_bottom = new Point(minX, maxY);
            Point right_bottom = new Point(maxX, maxY);

            // At 90 the rotated rectangle is itself axis-aligned, so its bounding box is returned;
            // a 100×50 rectangle at the origin becomes (25, -25, 50, 100).
            if (angle == 90)
            {
                return new RectangleF((float)left_top.X, (float)left_top.Y, (float)(right_bottom.X - left_top.X), (float)(right_bottom.Y - left_top.Y));
            }

            Point LT_p, RB_p;
            Point LT_p0 = default(Point), RB_p0 = default(Point), LT_p1 = default(Point), RB_p1 = default(Point);
            // Each diagonal of the bounding box is cut against two edges of the rotated rectangle,
            // and which corners bound those edges depends on whether the folded angle is below or
            // above 90.
            if (angle < 90)
            {
                LT_p0 = GetLineIntersectionPoint(left_top, right_bottom, p11, p33);
                RB_p0 = GetLineIntersectionPoint(left_top, right_bottom, p22, p44);
                LT_p1 = GetLineIntersectionPoint(right_top, left_bottom, p11, p22);
                RB_p1 = GetLineIntersectionPoint(right_top, left_bottom, p33, p44);
            }
            else if (angle > 90)
            {
                LT_p0 = GetLineIntersectionPoint(left_top, right_bottom, p11, p22);
                RB_p0 = GetLineIntersectionPoint(left_top, right_bottom, p33, p44);
                LT_p1 = GetLineIntersectionPoint(right_top, left_bottom, p11, p33);
                RB_p1 = GetLineIntersectionPoint(right_top, left_bottom, p22, p44);
            }

            // The shorter diagonal segment is kept, so the result stays within the tighter of the
            // two cuts.
            if (GetTwoPointDistance(LT_p0, RB_p0) < GetTwoPointDistance(LT_p1, RB_p1))
            {
                LT_p = LT_p0;
                RB_p = RB_p0;
            }
            else
            {
                LT_p = LT_p1;
                RB_p = RB_p1;
            }

            // The two chosen points can come in either order, so min/max rebuild the corners;
            // width and height hold the maximum X and Y here, and the size is their difference.
            double x = Math.Min(LT_p.X, RB_p.X);
            double y = Math.Min(LT_p.Y, RB_p.Y);
            double width = Math.Max(LT_p.X, RB_p.X);
            double height = Math.Max(LT_p.Y, RB_p.Y);
            return new RectangleF((float)x, (float)y, (float)(width - x), (float)(height - y));
        }

        /// <summary>
        /// 單點旋轉
        /// </summary>
        /// <param name="originalPoint">原始座標點</param>
        /// <param name="sourcePoint">源點座標</param>
        /// <param name="rotateAngle">旋轉角度</param>
        /// <returns>單點旋轉後的座標.</returns>
        private static Point GetRotatedPoint(Point originalPoint, Point sourcePoint, double rotateAngle)
        {
            // Applies the standard 2D rotation about sourcePoint after converting degrees to
            // radians; with Y pointing down, rotating (1, 0) about the origin by 90 gives (0, 1),
            // a clockwise turn on screen.
            double resultAngle = rotateAngle * Math.PI / 180;
            double x = ((originalPoint.X - sourcePoint.X) * Math.Cos(resultAngle) - (originalPoint.Y - sourcePoint.Y) * Math.Sin(resultAngle)) + sourcePoint.X;
            double y = ((originalPoint.X - sourcePoint.X) * Math.Sin(resultAngle)) + ((originalPoint.Y - sourcePoint.Y) * Math.Cos(resultAngle)) + sourcePoint.Y;
            return new Point(x, y);
        }

        /// <summary>
        /// 計算兩線交點
        /// </summary>
        /// <param name="ps1">ps1</param>
        /// <param name="pe1">pe1</param>
        /// <param name="ps2">ps2</param>
        /// <param name="pe2">pe2</param>
        /// <returns>兩線的交點</returns>
        private static Point GetLineIntersectionPoint(Point ps1, Point pe1, Point ps2, Point pe2)
        {
            try
            {
                // Each line is written as a·x + b·y = r (m, n, r1 and j, k, r2) and solved by
                // Cramer's rule; (0,0)-(2,2) and (0,2)-(2,0) give determinant -8 and the point (1,
                // 1).
                double m = pe1.Y - ps1.Y;
                double n = ps1.X - pe1.X;
                double r1 = (m * ps1.X) + (n * ps1.Y);
                double j = pe2.Y - ps2.Y;
                double k = ps2.X - pe2.X;
                double r2 = (j * ps2.X) + (k * ps2.Y);
                Point ixP;
                ixP = default(Point);
                // Parallel or coincident lines, whose determinant is within EPS of zero, leave ixP
                // at its default of (0, 0).
                if (Math.Abs((m * k) - (n * j)) < EPS)
                {
                    if (Math.Abs(((m + n) * r2) - ((j + k) * r1)) < EPS)
                    {
                    }
                }
                else
                {
                    ixP.X = ((k * r1) - (n * r2)) / ((m * k) - (j * n));
                    ixP.Y = ((m * r2) - (j * r1)) / ((m * k) - (j * n));
                }

                return ixP;
            }
            catch
            {
                return new Point(0, 0);
            }
        }

        /// <summary>
        /// 計算兩點的距離
        /// </summary>
        /// <param name="point1">point1</param>
        /// <param name="point2">point2</param>
        /// <returns>兩點的距離</returns>
        private static double GetTwoPointDistance(Point point1, Point point2)
        {
            return Math.Sqrt(Math.Pow((point1.X - point2.X), 2) + Math.Pow((point1.Y - point2.Y), 2));
        }

        /// <summary>
        /// 旋轉影像資源
        /// </summary>
        /// <param name="bitmap">源影像</param>
        /// <param name="angle">旋轉值</param>
        /// <returns>旋轉完成後的影像</returns>
        public static Bitmap BitmapRotate(Bitmap bitmap, float angle)
        {
            // Converts to a GDI+ angle: below 180 the value is negated (30 becomes -30), otherwise
            // it becomes 360 - angle (270 becomes 90). RotateTransform turns clockwise for
            // positive values, so both branches turn the image counterclockwise by the input
            // angle.
            if (angle < 180)
            {
                angle *= -1;
            }
            else
            {
                angle = 360 - angle;
            }

            float width = bitmap.Width;
            float height = bitmap.Height;

            // r is half the diagonal and a is the angle in degrees from the centre to a corner;
            // the four list entries are the corner directions after rotation.
            double r = (Math.Sqrt(((bitmap.Width * bitmap.Width) + (bitmap.Height * bitmap.Height)) / 4d));
            double a = Math.Asin(bitmap.Height / 2d / r) / Math.PI * 180;
            // The extremes start at 0, and because opposite corners are mirrored through the
            // centre, the true minimum is never above 0 and the maximum never below it.
            double L = 0;
            double U = 0;
            double D = 0;
            double R = 0;

            var list = new double[4]
                       {
                           (-a + angle) * Math.PI / 180,
                           (a + angle) * Math.PI / 180,
                           ((180 - a) + angle) * Math.PI / 180,
                           ((180 + a) + angle) * Math.PI / 180
                       };
            foreach (double cc in list)
            {
                var c = cc;
                double x = r * Math.Cos(c);
                double y = r * Math.Sin(c);
                if (x < L)
                {
                    L = x;
                }

                if (x > R)
                {
                    R = x;
                }

                if (y < D)
                {
                    D = y;
                }

                if (y > U)
                {
                    U = y;
                }
            }

            // The canvas is the rotated bounding box. A 100×100 image at 45 has r ≈ 70.71 and a =
            // 45, its corners land at -90, 0, 90 and 180 degrees, and the canvas is 142×142 after
            // rounding up.
            SizeF dsize = new SizeF((float)R - (float)L, (float)U - (float)D);

            System.Drawing.Bitmap memory = new System.Drawing.Bitmap((int)Math.Ceiling(dsize.Width), (int)Math.Ceiling(dsize.Height), PixelFormat.Format32bppPArgb);

            using (var g = Graphics.FromImage(memory))
            {
                g.Clear(Color.Black);
                // Translating to the canvas centre, rotating and translating back turns the
                // drawing about the centre, and the image is drawn centred so its rotated corners
                // stay on the canvas.
                g.TranslateTransform(dsize.Width / 2, dsize.Height / 2);
                g.RotateTransform(angle);
                g.TranslateTransform(-dsize.Width / 2, -dsize.Height / 2);
                g.DrawImage(
                    bitmap,
                    (dsize.Width - width) / 2,
                    (dsize.Height - height) / 2,
                    width,
                    height);

                g.Flush();
            }

            return memory;
        }
    }
}
