/*
 * Image helpers built on Emgu CV. One closes an image in place with a kernel sized to the image.
 * The other searches for an Otsu threshold over a histogram counted from the raw pixel bytes, with
 * two range-sum helpers feeding the search.
 */
using System;
using System.Drawing;
using Emgu.CV;
using Emgu.CV.Structure;

namespace com.dormetro.windows.EmguCVKit
{
    public class ICImageAdjust
    {
        private static Point _anchor = new Point(-1, -1);
        private static MCvScalar _mCvScalar = new MCvScalar(0, 0, 0);
        public static void BlackHat(Mat sourceMat)
        {
            if (sourceMat != null)
            {
                // The kernel is a tenth of each dimension, e.g. 64x48 for a 640x480 image, and the
                // Mat is overwritten with the result.
                int width = (int)(sourceMat.Cols / 10.0);
                int height = (int)(sourceMat.Rows / 10.0);
                Size size = new Size(width, height);
                Mat element = CvInvoke.GetStructuringElement(Emgu.CV.CvEnum.ElementShape.Rectangle, size, _anchor);
                CvInvoke.MorphologyEx(sourceMat, sourceMat, Emgu.CV.CvEnum.MorphOp.Close, element, _anchor, 1, Emgu.CV.CvEnum.BorderType.Default, _mCvScalar);
            }
        }
        public static double GetOtsuThreshValue(Mat sourceMat)
        {
            int[] histogram = new int[256];
            histogram.Initialize();
            float[] v = new float[256];
            v.Initialize();
            double max = 0;
            double threshValue = 0;
            unsafe
            {
                // Reads Height*Width consecutive bytes, so the Mat must hold one byte per pixel
                // with its rows packed back to back.
                byte* pSource = (byte*)sourceMat.DataPointer.ToPointer();
                for (int i = 0; i < sourceMat.Height; i++)
                {
                    for (int j = 0; j < sourceMat.Width; j++)
                    {
                        histogram[*pSource++]++;
                    }
                }
            }

            for (int i = 1; i < 255; i++)
            {
                float m1 = Qvalue(0, i, histogram);
                float m2 = Qvalue(i + 1, 255, histogram);

                // (sum1*n2 - sum2*n1)^2/(n1*n2) is the between-class variance times the squared
                // pixel count, so its maximum gives the Otsu split. An empty side divides by 1
                // instead.
                v[i] = (float)(Math.Pow(Mu(0, i, histogram) * m2 - Mu(i + 1, 255, histogram) * m1, 2) / (m1 == 0 || m2 == 0 ? 1 : m1 * m2));
            }

            // The first index with the largest score wins; if no score is above zero, the result
            // is 0.
            for (int i = 0; i < 256; i++)
            {
                if (v[i] > max)
                {
                    max = v[i];
                    threshValue = i;
                }
            }

            histogram = null;
            v = null;

            return threshValue;
        }

        private static float Qvalue(int init, int end, int[] hist)
        {
            int up = 0;
            for (int i = init; i <= end; i++)
            {
                up += hist[i];
            }
            return up;
        }

        private static float Mu(int init, int end, int[] hist)
        {
            int up = 0;
            for (int i = init; i <= end; i++)
            {
                up += i * hist[i];
            }
            return up;
        }
    }
}
