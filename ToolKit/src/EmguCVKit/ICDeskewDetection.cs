/*
 * Estimates how far a scanned page is rotated and returns it in whole degrees. DeskewDetection
 * converts the bitmap to gray, and CalculateDegree averages the angles of Hough lines found on its
 * Canny edges. CheckReverse rotates the gray image by that angle and looks at detected text-like
 * regions in a centred square. It groups them into lines and checks whether their top edges or
 * bottom edges line up more closely. When most lines have steadier tops than bottoms, 180 is added
 * to the angle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Features2D;

using Emgu.CV.Structure;
using Emgu.CV.Util;

namespace com.dormetro.windows.EmguCVKit
{
    public class ICDeskewDetection
    {
        /// <summary>
        /// degree stays 0 for a null bitmap. The bitmap is always disposed when it is not null, so
        /// callers pass a copy they no longer need.
        /// </summary>
        public static void DeskewDetection(Bitmap sourceBitmap, out int degree)
        {
            degree = 0;

            if (sourceBitmap != null)
            {
                // Converting to an Emgu image lets the bitmap be released right away.
                Image<Emgu.CV.Structure.Bgr, byte> tmpImage = sourceBitmap.ToImage<Bgr, byte>();
                sourceBitmap?.Dispose();
                sourceBitmap = null;

                Mat sourceMat = tmpImage.Mat;
                Mat cannyMat = new Mat();
                // cannyMat here holds the plain gray image. Both CalculateDegree and CheckReverse
                // work on it.
                CvInvoke.CvtColor(sourceMat, cannyMat, ColorConversion.Bgr2Gray);
                CalculateDegree(cannyMat, out double degree1);
                CheckReverse(cannyMat, degree1, out bool isReverse);
                // The fractional angle is truncated toward zero after any flip. For example, 2.7
                // with isReverse gives 182.7, then 182.
                degree = (int)(degree1 + (isReverse ? 180 : 0));

                tmpImage?.Dispose();
                sourceMat?.Dispose();
                sourceMat = null;
                cannyMat?.Dispose();
                cannyMat = null;
            }
        }


        /// <summary>
        /// 計算偏移角度
        /// </summary>
        private static void CalculateDegree(Mat sourceMat, out double degree)
        {
            // degree stays 0 for a null input or when no line is found.
            degree = 0;
            //-----------------------------------------------------------------------------------------
            if (sourceMat != null)
            {
                Mat cannyMat = new Mat();
                // Canny with hysteresis thresholds 50 and 200 and a 3x3 Sobel aperture gives the
                // edge map for the line search.
                CvInvoke.Canny(sourceMat, cannyMat, 50, 200, 3);
                VectorOfPointF vectorOfPointF = new VectorOfPointF();
                //-------------------------------------------
                CvInvoke.HoughLines(cannyMat, vectorOfPointF, 1,
                    Math.PI / 180, 300, 0, 0);
                //-------------------------------------------
                if (vectorOfPointF.Size <= 0)
                {
                    // When no line reaches 300 votes, the search is repeated with 200 and then
                    // 150, so fainter pages still give lines.
                    CvInvoke.HoughLines(cannyMat, vectorOfPointF, 1,
                    Math.PI / 180, 200, 0, 0);
                }

                if (vectorOfPointF.Size <= 0)
                {
                    CvInvoke.HoughLines(cannyMat, vectorOfPointF, 1,
                    Math.PI / 180, 150, 0, 0);
                }

                //-----------------------------------------------------------------------------------------
                if (vectorOfPointF.Size > 0)
                {
                    float sum = 0;

                    for (int i = 0; i < vectorOfPointF.Size; i++)
                    {
                        // Each Hough line is (rho, theta): X is the distance and Y the angle of
                        // the line's normal in radians. Only the angles are averaged.
                        sum += vectorOfPointF[i].Y;
                    }

                    float avg = sum / vectorOfPointF.Size;

                    // A horizontal text line has a normal angle of about 90 degrees, so
                    // subtracting 90 leaves the tilt. An average theta of 1.6 rad, about 91.67
                    // degrees, gives about 1.67. Vertical lines, with theta near 0 or pi, also
                    // enter the average and pull it away from 90.
                    degree = DegreeTrans(avg) - 90;
                }

                cannyMat?.Dispose();
                cannyMat = null;
            }
          
        }


        /// <summary>
        /// 將弧度轉為角度
        /// </summary>
        private static double DegreeTrans(double theta)
        {
            // Radians to degrees; for example pi/2 gives 90.
            double res = theta / Math.PI * 180;
            return res;
        }



        /// <summary>
        /// Leaves isReverse false for a null input, for any exception, or when no usable text
        /// regions are found. Otherwise it decides by a majority vote over the text lines.
        /// </summary>
        private static void CheckReverse(
            Mat sourceMat, double angle,
            out
            bool isReverse)
        {
            isReverse = false;

            if (sourceMat != null)
            {              
                try
                {
                    //获取旋转中心  
                    PointF center = new PointF((float)sourceMat.Cols / 2, (float)sourceMat.Rows / 2);
                    //获取旋转矩阵  
                    Mat rotaionMatrix = new Mat();
                    // Positive angles turn counter-clockwise around the centre. The output keeps
                    // the input size, so corners may be cut off.
                    CvInvoke.GetRotationMatrix2D(center, angle, 1, rotaionMatrix);
                    Mat rotatedImage = new Mat();
                    CvInvoke.WarpAffine(sourceMat, rotatedImage, rotaionMatrix, sourceMat.Size);
                    rotaionMatrix?.Dispose();
                    rotaionMatrix = null;

                    //  转成黑色背景白色表达式 
                    ICImageAdjust.BlackHat(rotatedImage);
                    // Subtracting the gray image from 255 in its single channel inverts it, so
                    // dark text becomes bright.
                    rotatedImage = new Rgb(255, 0, 0).MCvScalar - rotatedImage;

                    //--------------------------------------------------------------
                    double width = rotatedImage.Cols > rotatedImage.Rows ? rotatedImage.Rows : rotatedImage.Cols;

                    // The region is a centred square with a side of half the shorter dimension. An
                    // 800x600 image gives side 300 at x 250, y 150.
                    int x = (int)(rotatedImage.Cols / 2 - width / 4);
                    int y = (int)(rotatedImage.Rows / 2 - width / 4);
                    int width_1 = (int)(width / 2);
                    int height_1 = (int)(width / 2);

                    //---
                    Mat roiSourceMat = new Mat(rotatedImage, new Rectangle(x, y, width_1, height_1));
                    Mat roiMat = new Mat();
                    roiSourceMat.CopyTo(roiMat);

                    // Same blend as the automatic barcode threshold: the average of the Otsu value
                    // and the mean brightness of the square.
                    double threshold =
                        (ICImageAdjust.GetOtsuThreshValue(roiSourceMat)
                        + CvInvoke.Mean(roiMat).V0) / 2;

                    roiSourceMat?.Dispose();

                    //将roiMat进行二值化，趋势黑白分明利于进一步检测  
                    CvInvoke.Threshold(roiMat, roiMat, threshold, 255, ThresholdType.Binary);
                    //MSER  
                    MSER mser = new MSER(50, 10, 14400, 0.25, 0.2, 200, 1.01, 0.003, 5);
                    VectorOfVectorOfPoint regions = new VectorOfVectorOfPoint();
                    VectorOfRect bboxs = new VectorOfRect();

                    // If MSER throws, both images are released and rotatedImage becomes null, so
                    // the analysis below is skipped and isReverse stays false.
                    try
                    {
                        mser.DetectRegions(roiMat, regions, bboxs);
                    }
                    catch(Exception e)
                    {
                        rotatedImage?.Dispose();
                        rotatedImage = null;

                        roiMat?.Dispose();
                        roiMat = null;
                    }

                    //---
                    if (bboxs.Size > 0
                        && rotatedImage != null)
                    {
                        //---
                        var tmpRects = bboxs.ToArray();

                        // Boxes are sorted top to bottom so that the line grouping below can walk
                        // them in reading order.
                        Array.Sort(tmpRects,
                            (Rectangle a, Rectangle b) =>
                            {
                                return a.Y.CompareTo(b.Y);
                            });

                        bboxs = new VectorOfRect(tmpRects);
                        //----
                        VectorOfInt wHList = new VectorOfInt();
                        double areaAvg = 0;

                        for (int i = 0; i < bboxs.Size; i++)
                        {
                            // Only boxes narrower than a fifth of the rotated image's width and
                            // shorter than a quarter of its height count as characters. Their area
                            // is summed and their height recorded.
                            if (bboxs[i].Width < rotatedImage.Cols / 5d
                                && bboxs[i].Height < rotatedImage.Rows / 4d)
                            {

                                areaAvg += bboxs[i].Width * bboxs[i].Height;
                                wHList.Push(new int[] { bboxs[i].Height });
                                continue;
                            }

                            // An oversized box is dropped by rebuilding the vector without every
                            // box equal to it. i is decremented because the next box shifts into
                            // the same slot.
                            bboxs = new VectorOfRect(
                                bboxs.ToArray()
                                .Where(value =>
                                {
                                    return value != bboxs[i];
                                }
                                ).ToArray()
                                );

                            i--;
                        }

                        rotatedImage?.Dispose();
                        rotatedImage = null;
                        //----
                        if (bboxs.Size > 0)
                        {
                            // Mean area of the kept boxes; the per-line filter below compares each
                            // box against it.
                            areaAvg /= bboxs.Size;

                            var tmpHs = wHList.ToArray();

                            Array.Sort(tmpHs,
                                (int a, int b) =>
                                {
                                    return b.CompareTo(a);
                                });

                            wHList = new VectorOfInt(tmpHs);

                            int maxHight = 0;

                            // Median of the heights sorted in descending order. For example, 30,
                            // 20, 12 and 10 give (20+12)/2 = 16, and an odd count takes the middle
                            // value.
                            if (wHList.Size % 2 == 0)
                            {
                                maxHight = (
                                    wHList[wHList.Size / 2 - 1] + wHList[wHList.Size / 2]
                                    ) / 2;
                            }
                            else
                            {
                                maxHight = wHList[wHList.Size / 2];
                            }

                            // Groups boxes into text lines. hMax starts at the first box's bottom
                            // edge and afterwards tracks the lowest vertical centre in the current
                            // line.
                            VectorOfVectorOfRect lineVectorRect = new VectorOfVectorOfRect();

                            int hMax = 0;
                            int N = 0, M = 0;

                            for (int i = 0; i < bboxs.Size; i++)
                            {
                                tmpRects = new Rectangle[] { bboxs[i] };

                                if (i == 0)
                                {
                                    hMax = bboxs[i].Y + bboxs[i].Height;
                                    lineVectorRect.Push(new VectorOfRect(tmpRects));
                                    M++;
                                }
                                else
                                {
                                    // A box joins the current line when it starts more than a
                                    // fifth of the median height above hMax. With median 16, hMax
                                    // 28 and top 20, 8 > 3.2, so it joins; with top 40 it starts a
                                    // new line.
                                    if (hMax - bboxs[i].Y > 0.2 * maxHight)
                                    {
                                        lineVectorRect[N].Push(tmpRects);
                                        hMax = (int)Math.Max(hMax, bboxs[i].Y + bboxs[i].Height / 2d);
                                    }
                                    else
                                    {
                                        lineVectorRect.Push(new VectorOfRect(tmpRects));
                                        N++;
                                        M = 1;
                                        hMax = (int)(bboxs[i].Y + bboxs[i].Height / 2d);
                                    }
                                }
                            }

                            int iFirst = 0;
                            var size = lineVectorRect.Size;


                            // With more than three lines, the first and last are left out of the
                            // vote, since the square may have cut through them.
                            if (lineVectorRect.Size > 3)
                            {
                                iFirst = 1;
                                size = lineVectorRect.Size - 1;
                            }

                            List<bool> byRowList = new List<bool>();

                            //判断波峰波谷均值
                            for (int i = iFirst; i < size; i++)
                            {
                                VectorOfInt vectorRectBToP = new VectorOfInt();
                                VectorOfInt vectorRectTToP = new VectorOfInt();

                                double sumTop = 0;
                                double sumBot = 0;

                                tmpRects = lineVectorRect[i].ToArray();

                                Array.Sort(tmpRects,
                                    (Rectangle a, Rectangle b) =>
                                    {
                                        return a.X.CompareTo(b.X);
                                    });

                                bboxs = new VectorOfRect(tmpRects);

                                for (int j = 0; j < lineVectorRect[i].Size; j++)
                                {
                                    Rectangle rect = lineVectorRect[i][j];

                                    // Only boxes larger than the average area are measured. Each
                                    // one is outlined in roiMat, and its top goes to
                                    // vectorRectBToP and its bottom to vectorRectTToP.
                                    if (rect.Width * rect.Height > areaAvg)
                                    {
                                        CvInvoke.Rectangle(
                                            roiMat,
                                            rect, new 
                                            Rgb(255, 0, 0).MCvScalar, 1);

                                        vectorRectBToP.Push(new int[] { rect.Y });
                                        vectorRectTToP.Push(new int[] { rect.Y + rect.Height });

                                        sumTop += rect.Y;
                                        sumBot += rect.Y + rect.Height;

                                        continue;
                                    }
                                }

                                if (vectorRectBToP.Size == 0)
                                {
                                    continue;
                                }

                                sumTop /= vectorRectBToP.Size;
                                sumBot /= vectorRectTToP.Size;

                                double tDivideB = 0;
                                double bDivideT = 0;

                                for (int k = 0; k < vectorRectBToP.Size; k++)
                                {
                                    tDivideB += Math.Pow(vectorRectBToP[k] - sumTop, 2);
                                    bDivideT += Math.Pow(vectorRectTToP[k] - sumBot, 2);
                                }

                                // After division these are the variances of the tops and of the
                                // bottoms in one line. The line votes true when its tops line up
                                // more tightly than its bottoms.
                                tDivideB /= vectorRectBToP.Size;
                                bDivideT /= vectorRectTToP.Size;

                                //---
                                byRowList.Add(tDivideB < bDivideT);

                            }

                            //分析byRow和byLie来判断文本是否是颠倒的  
                            isReverse =
                                byRowList.Where(value =>
                                {
                                    // isReverse needs more true votes than half the vote count,
                                    // using integer division. For example, 3 of 5 gives 3 > 2,
                                    // which is true, while 2 of 4 gives 2 > 2, which is false.
                                    return value == true;
                                })
                                .ToList().Count
                                > byRowList.Count / 2;

                            byRowList.Clear();
                            byRowList = null;
                        }

                        tmpRects = null;
                    }

                    roiMat?.Dispose();
                    roiMat = null;
                }
                catch (Exception e)
                {
                    // Any failure forces a full garbage collection and leaves isReverse false.
                    GC.Collect();
                    GC.WaitForFullGCComplete();
                }
            }
            return;

        }
    }
}
