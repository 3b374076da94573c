using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace DalriRia
{
    /// <summary>
    /// lastCount is static, so every caller and image shares it.
    /// </summary>
    class RectangleDetection
    {
        static int lastCount = 0;

        // 取出四邊形
        public static VectorOfPoint PerformRectangleDetection(Image<Bgra, byte> img, out bool isUpdate)
        {
            // The area is the minimum-size basis: quads under 1% of the image are dropped. At
            // 1920x1080 that is 20,736 pixels (integer division).
            int area = img.Width * img.Height;
            isUpdate = false;

            List<VectorOfPoint> voplist = new List<VectorOfPoint>();

            try
            {
                //Convert the image to grayscale and filter out the noise
                UMat uimage1 = new UMat();
                Image<Gray, Byte> gray = img.Convert<Gray, Byte>();
                CvInvoke.BilateralFilter(gray, uimage1, 1, 10, 120, Emgu.CV.CvEnum.BorderType.Reflect101);

                //Use Canny to find edges
                UMat cannyEdges = new UMat();
                CvInvoke.Canny(uimage1, cannyEdges, 5, 50, 3, false);

                //Use MorphologyEx to Filled Closed Edges
                int morph_size = 3;
                // morph_size 3 gives a 7x7 rectangle, which closes small gaps in the Canny edges.
                Emgu.CV.Mat element = CvInvoke.GetStructuringElement(Emgu.CV.CvEnum.ElementShape.Rectangle, new System.Drawing.Size(2 * morph_size + 1, 2 * morph_size + 1), new Point(morph_size, morph_size));
                UMat cannyEdges2 = new UMat();
                CvInvoke.MorphologyEx(cannyEdges, cannyEdges2, Emgu.CV.CvEnum.MorphOp.Close, element, new Point(-1, -1), 1, Emgu.CV.CvEnum.BorderType.Constant, new MCvScalar(0));

                {
                    using (VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint())
                    {

                        CvInvoke.FindContours(cannyEdges2, contours, null, Emgu.CV.CvEnum.RetrType.List, Emgu.CV.CvEnum.ChainApproxMethod.ChainApproxSimple);

                        int count = contours.Size;


                        // lastCount stays 0 only when this image has no contours. Then nothing is
                        // tested and isUpdate stays false.
                        if (lastCount == 0)
                            lastCount = count;


                        if (lastCount > 0)
                        {
                            // With fewer than four contours, isUpdate stays false and the method
                            // returns null.
                            if (count >= 4)
                            {
                                isUpdate = true;

                                for (int i = 0; i < count; i++)
                                {
                                    using (VectorOfPoint contour = contours[i])
                                    {
                                        VectorOfPoint approxContour = new VectorOfPoint();
                                        // The tolerance is 1% of the perimeter: a 2000-pixel
                                        // outline may be off by 20 pixels.
                                        CvInvoke.ApproxPolyDP(contour, approxContour, CvInvoke.ArcLength(contour, true) * 0.01, true);

                                        if (CvInvoke.ContourArea(approxContour, false) > (area / 100) && approxContour.Size == 4)
                                        {
                                            Boolean isRectangle = true;

                                            LineSegment2D[] edges = PointCollection.PolyLine(approxContour.ToArray(), true);

                                            for (int j = 0; j < edges.Length; j++)
                                            {
                                                double angle = Math.Abs(edges[(j + 1) % edges.Length].GetExteriorAngleDegree(edges[j]));

                                                // Every corner's exterior angle must be between 60
                                                // and 120 degrees, or the quad is not kept.
                                                if (angle < 60 || angle > 120)
                                                {
                                                    isRectangle = false;
                                                    break;
                                                }
                                            }

                                            if (isRectangle)
                                            {
                                                voplist.Add(approxContour);
                                            }
                                        }

                                    }
                                }
                            }

                            lastCount = count;
                        }
                    }
                }

                gray.Dispose();
                cannyEdges = null;
                uimage1 = null;
                gray = null;

                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
            catch (Exception e)
            {
            }

            // isUpdate can be true with no quad passing the tests; pt is then null. Otherwise the
            // largest quad wins.
            if (isUpdate)
            {
                VectorOfPoint pt = null;

                try
                {
                    double maxArea = 0;

                    foreach (var v in voplist)
                    {
                        double area1 = CvInvoke.ContourArea(v, false);
                        if (area1 > maxArea)
                        {
                            maxArea = area1;
                            pt = v;
                        }
                    }
                }
                catch(Exception e)
                {
                }

                return pt;
            }
            else
            {
                return null;
            }
        }

        // 將取出來的四個點分別從左上、右上、右下、左下排序好
        public static PointF[] fourVectorOfPoint(VectorOfPoint square4points, bool isAuto)
        {
            // On an exception the array is returned with all four points at (0,0).
            PointF[] square4pointsF = new PointF[4];

            try
            {
                int bottom_left = -1; //底部 -> 左邊
                int bottom_right = -1; //底部 -> 右邊
                int top_left = -1; //上部 -> 左邊
                int top_right = -1; //上部 -> 右邊

                double pcX = 0;
                double pcY = 0;
                double Sum = 0;
                int Last = 3;
                // Shoelace centroid, where Sum is twice the signed area. For
                // (0,0),(10,0),(10,10),(0,10), pcX and pcY are 3000 and Sum is 200, giving (5,5).
                for (int i = 0; i < 4; i++)
                {
                    double c = cross(square4points[Last], square4points[i]);

                    pcX = pcX + (square4points[Last].X + square4points[i].X) * c;
                    pcY = pcY + (square4points[Last].Y + square4points[i].Y) * c;
                    Sum = Sum + c;
                    Last = i;
                }

                double cX = pcX / 3 / Sum;
                double cY = pcY / 3 / Sum; //重心座標
                //取出水平軸
                int p_first_bottom = -1;
                // The first two points with X at or left of the centroid; image Y grows downward.
                for (int j = 0; j < square4points.Size; j++)
                {
                    if (square4points[j].X <= cX)
                    {
                        p_first_bottom = j;
                        break;
                    }
                }
                int p_second_bottom = -1;
                for (int j = 0; j < square4points.Size; j++)
                {
                    if (square4points[j].X <= cX && j != p_first_bottom)
                    {
                        p_second_bottom = j;
                        break;
                    }
                }
                //找出水平軸後取出兩個Y最小的

                if (p_second_bottom != -1)
                {
                    // The smaller Y goes to top_left and the other to top_right. In the square
                    // example these are (0,0) and (0,10).
                    if (square4points[p_first_bottom].Y < square4points[p_second_bottom].Y)
                    {
                        top_left = p_first_bottom;
                        top_right = p_second_bottom;
                    }
                    else
                    {
                        top_left = p_second_bottom;
                        top_right = p_first_bottom;
                    }
                }
                else
                {
                    // Only one point lies left of the centroid; top_right is filled in last.
                    top_left = p_first_bottom;
                }
                //已經取出上面來的兩個點 分辨出 哪個是top_left;哪個是top_right
                //再從找出下面兩個點
                //從水平線上任意1點開始搜尋一個不是上面的點，並且在第一象限
                //這個是 x最小的點
                //任意和最上面的第一個點當作比較基底
                int p_first = top_left; //certain a point that is not _top_left_
                // p_first is the first remaining point with X greater than top_left's. If there is
                // none, it stays top_left.
                for (int j = 0; j < square4points.Size; j++)
                {
                    if (j != top_left && j != top_right)
                    {
                        if (square4points[p_first].X < square4points[j].X)
                        {
                            p_first = j;//find bottom_left
                            break;
                        }
                    }
                }
                int p_second = top_left; //certain a point that is not _top_left_
                for (int j = 0; j < square4points.Size; j++)
                {
                    if (j != top_left && j != top_right && j != p_first)
                    {
                        if (p_second == top_left || square4points[p_second].X < square4points[j].X)
                        {
                            p_second = j;//find bottom_left
                            break;
                        }
                    }
                }

                // Of the remaining two, the smaller Y becomes bottom_left. The square example
                // gives (10,0) and (10,10), and the result is (0,0),(10,0),(10,10),(0,10).
                if (square4points[p_first].Y < square4points[p_second].Y)
                {
                    bottom_left = p_first;
                    bottom_right = p_second;
                }
                else
                {
                    bottom_left = p_second;
                    bottom_right = p_first;
                }


                //find the remaining point, it is top_right
                if (top_right == -1)
                {
                    // Takes the one point not already used.
                    for (int j = 0; j < square4points.Size; j++)
                    {
                        if (j != top_left && j != bottom_left && j != bottom_right)
                        {
                            top_right = j; //chose point that is not one of the other three
                            break;
                        }
                    }
                }

                square4pointsF[0] = square4points[top_left];
                square4pointsF[1] = square4points[bottom_left];
                square4pointsF[2] = square4points[bottom_right];
                square4pointsF[3] = square4points[top_right];
            }
            catch (Exception e)
            {

            }

            return square4pointsF;
        }

        /// <summary>
        /// The z part of the 2D cross product: (10,0) with (10,10) gives 100.
        /// </summary>
        private static double cross(System.Drawing.Point a, System.Drawing.Point b)
        {
            return (a.X) * (b.Y) - (b.X) * (a.Y);
        }

        // 校正截取照片
        public static Emgu.CV.Mat warpEX(UMat src, VectorOfPoint square4points, double shorterSide = 0, double longerSide = 0)
        {
            Emgu.CV.Mat m_warp_mat = new Emgu.CV.Mat(2, 4, Emgu.CV.CvEnum.DepthType.Cv32F, 4);
            // Corners come back as [0], [1], [2], [3] to match dst below. Width is the length of
            // edge [0]-[1] and height of edge [1]-[2]; a 3-4-5 edge gives 5.
            PointF[] SceenPt = RectangleDetection.fourVectorOfPoint(square4points, false);

            //1.計算截取出來的面積 => 得到左上右下的點 width and height
            int width = (int)Math.Sqrt(Math.Pow((SceenPt[0].X - SceenPt[1].X), 2) + Math.Pow((SceenPt[0].Y - SceenPt[1].Y), 2));
            int height = (int)Math.Sqrt(Math.Pow((SceenPt[1].X - SceenPt[2].X), 2) + Math.Pow((SceenPt[1].Y - SceenPt[2].Y), 2));

            // Only when both sides are given. The smaller dimension is rescaled to shorter/longer
            // times the larger one: 500x300 with 3 and 4 becomes 500x375. The keystone engine
            // passes 0 and 0, so this is skipped.
            if(shorterSide != 0 && longerSide != 0)
            {
                double shorterSideResult = 0;
                double longerSideResult = 0;
                if (width > height)
                {
                    longerSideResult = longerSide;
                    shorterSideResult = shorterSide;
                    height = (int)((shorterSideResult / longerSideResult) * width);
                }
                else
                {
                    shorterSideResult = shorterSide;
                    longerSideResult = longerSide;
                    width = (int)((shorterSideResult / longerSideResult) * height);
                }
            }
            


            Emgu.CV.Mat Transformed = new Emgu.CV.Mat();
            //2.算出座標轉換矩陣
            PointF[] dst = new PointF[4];

            dst[0] = new PointF(0, 0);
            dst[1] = new PointF(width, 0);
            dst[2] = new PointF(width, height);
            dst[3] = new PointF(0, height);

            m_warp_mat = CvInvoke.GetPerspectiveTransform(SceenPt, dst);

            // The output is width x height, and areas outside the source are filled with zeros.
            CvInvoke.WarpPerspective(src, Transformed, m_warp_mat, new System.Drawing.Size(width, height), Emgu.CV.CvEnum.Inter.Linear, Emgu.CV.CvEnum.Warp.Default, Emgu.CV.CvEnum.BorderType.Constant, new MCvScalar());

            dst = null;

            return Transformed;
        }
    }

}
