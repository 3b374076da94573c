/*
 * Reads a barcode from a bitmap and returns its text in result, or an empty string when nothing is
 * found. ScanBarcode resizes the image through ICToolKit, measures the skew with
 * ICDeskewDetection, and rotates the image back by that angle. It then calls BarcodeDetection up
 * to nine times, trying blur sizes 9, 3 and 1, each with thresholds 100, 50 and an automatic
 * value. It stops at the first decoded text or the first exception. Each attempt builds a gradient
 * map, turns it into a binary mask of candidate regions, and passes each region that lies fully
 * inside the image to ICDecodeBarcode.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Text;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;

namespace com.dormetro.windows.EmguCVKit
{
    public class ICBarcodeDetection
    {
        /// <summary>
        /// Anchor (-1,-1) is the OpenCV convention for the kernel centre. It is shared by both
        /// structuring elements and every morphology call below.
        /// </summary>
        private static Point _anchor = new Point(-1, -1);
        /// <summary>
        /// A large 21x21 rectangular kernel used by the closing step, so that neighbouring bar
        /// strokes merge into one solid blob.
        /// </summary>
        private static Mat _structElement = CvInvoke.GetStructuringElement(
            ElementShape.Rectangle,
            new Size(21, 21),
            _anchor);

        /// <summary>
        /// A small 5x5 kernel used by the erode and dilate passes that clean up and then grow the
        /// closed blobs.
        /// </summary>
        private static Mat _structElement1 = CvInvoke.GetStructuringElement(
            ElementShape.Rectangle,
            new Size(5, 5),
            _anchor);

        /// <summary>
        /// Border value for the morphology calls, and black fill for the corners uncovered by the
        /// rotation. Both are static and only read, so every call shares them.
        /// </summary>
        private static MCvScalar _mCvScalar = new MCvScalar(0, 0, 0);
        private static Bgr _bgr = new Bgr(0, 0, 0);

        //-----------------------------------------------------------------------------------------
        public static void ScanBarcode(
            Bitmap sourceBitmap, 
            out string result)
        {
            result = string.Empty;
            // The helper replaces sourceBitmap with a resized bitmap; if that comes back null the
            // method returns with result still empty.
            ICToolKit.BastSizeBitmap(sourceBitmap, 
                out sourceBitmap);

            if (sourceBitmap !=null)
            {
                int degree = 0;

                // A copy is passed because DeskewDetection disposes the bitmap it receives, and
                // sourceBitmap is still needed below.
                ICDeskewDetection.DeskewDetection(
                    new Bitmap(sourceBitmap),
                    out degree);

                // After the conversion the bitmap is released, so only the Emgu image holds the
                // pixels from here on.
                Image<Bgr, byte> tmpImage = sourceBitmap?.ToImage<Bgr, byte>();
                sourceBitmap?.Dispose();
                sourceBitmap = null;

                // Rotates by the negated skew around the image centre, undoing the measured tilt.
                // Cubic interpolation is used, and the corners uncovered by the turn are filled
                // black.
                var srcCvInvokeImage = tmpImage.Rotate(degree * -1,
                  new PointF(tmpImage.Width / 2, tmpImage.Height / 2),
                  Inter.Cubic, _bgr);

                tmpImage?.Dispose();
                tmpImage = null;

                // Each later attempt runs only if every earlier one found no text and raised no
                // exception. The order is blur 9, then 3, then 1, each with threshold 100, then
                // 50, then 0, where 0 asks for an automatic threshold.
                bool isException = false;
                BarcodeDetection(srcCvInvokeImage, 9, 100, 
                    out result, out isException);

                if (string.IsNullOrEmpty(result) && !isException)
                {
                    BarcodeDetection(srcCvInvokeImage, 9, 50,
                     out result, out isException);
                }

                if (string.IsNullOrEmpty(result) && !isException)
                {
                    BarcodeDetection(srcCvInvokeImage, 9, 0,
                    out result, out isException);
                }

                if (string.IsNullOrEmpty(result) && !isException)
                {
                    BarcodeDetection(srcCvInvokeImage, 3, 100,
                        out result, out isException);
                }

                if (string.IsNullOrEmpty(result) && !isException)
                {
                    BarcodeDetection(srcCvInvokeImage, 3, 50,
                     out result, out isException);
                }

                if (string.IsNullOrEmpty(result) && !isException)
                {
                    BarcodeDetection(srcCvInvokeImage, 3, 0,
                    out result, out isException);
                }

                if (string.IsNullOrEmpty(result) && !isException)
                {
                    BarcodeDetection(srcCvInvokeImage, 1, 100,
                        out result, out isException);
                }

                if (string.IsNullOrEmpty(result) && !isException)
                {
                    BarcodeDetection(srcCvInvokeImage, 1, 50,
                     out result, out isException);
                }

                if (string.IsNullOrEmpty(result) && !isException)
                {
                    BarcodeDetection(srcCvInvokeImage, 1, 0,
                    out result, out isException);
                }

                // The rotated image is released whether or not any attempt succeeded.
                srcCvInvokeImage?.Dispose();
                //-----------------------------------------------------------------------------------------
                srcCvInvokeImage = null;
            }
        }

        /// <summary>
        /// Runs one detection pass with the given box-blur size (0 skips the blur) and binary
        /// threshold (0 computes one). It sets result to the first non-empty decode. It sets
        /// isGetException when any step throws, which makes ScanBarcode stop retrying.
        /// </summary>
        private static void BarcodeDetection(
            Image<Bgr, byte> sourceImage,
            int smoothSize,
            double threshold, 
            out string result,
            out bool isGetException)
        {
            result = string.Empty;
            isGetException = false;

            try
            {
                Image<Gray, float> gradX;
                Image<Gray, float> gradY;
                Image<Gray, float> gray;
                // Edges are found on a single-channel 8-bit copy. The gradients go into float
                // images so that negative Sobel responses are kept.
                Image<Gray, byte> tmpGray = sourceImage.Convert<Gray, byte>();

                gradX = new Image<Gray, float>(tmpGray.Size);

                gradY = new Image<Gray, float>(tmpGray.Size);

                gray = new Image<Gray, float>(tmpGray.Size);

                // First-order x derivative with a 3x3 Sobel kernel. Barcode bars give a strong
                // horizontal gradient here.
                CvInvoke.Sobel(tmpGray, gradX, DepthType.Default,
                    1, 0, 3,
                    1,
                    0,
                    BorderType.Reflect101);

                // First-order y derivative with the same settings. The signed x and y responses
                // are then added into gray.
                CvInvoke.Sobel(tmpGray, gradY, DepthType.Default,
                    0, 1, 3,
                     1,
                     0,
                     BorderType.Reflect101);
                //-----------------------------------------------------------------------------------------
                CvInvoke.Add(gradX, gradY, gray);
                //-----------------------------------------------------------------------------------------
                tmpGray?.Dispose();
                //-----------------------------------------------------------------------------------------
                if (smoothSize != 0)
                {
                    // Box blur over smoothSize x smoothSize pixels spreads the bar responses into
                    // a solid area; size 1 leaves the values unchanged.
                    gray = gray.SmoothBlur(smoothSize, smoothSize);
                }
                //-----------------------------------------------------------------------------------------
                if(threshold == 0)
                {
                    // Automatic threshold is the mean of the Otsu value of the gradient map and
                    // the average of the source image's first (blue) channel. For example, Otsu 80
                    // and mean 120 give 100.
                    threshold =
                        (ICImageAdjust.GetOtsuThreshValue(gray.Mat)
                        + CvInvoke.Mean(sourceImage).V0) / 2;
                }

                // Pixels whose gradient sum is above threshold become 255, all others 0.
                Mat imageBinary = new Mat();
                //-----------------------------------------------------------------------------------------
                CvInvoke.Threshold(
                    gray,
                    imageBinary,
                    1.0 * threshold,
                    255,
                    ThresholdType.Binary);
                //-----------------------------------------------------------------------------------------
                gray?.Dispose();
                gray = null;
                //-----------------------------------------------------------------------------------------
                CvInvoke.ConvertScaleAbs(imageBinary,
                    imageBinary,
                    1, 0);

                // ConvertScaleAbs has turned the float mask into 8-bit, which FindContours
                // requires. Closing with the 21x21 kernel then fills the gaps between bars.
                CvInvoke.MorphologyEx(
                    imageBinary,
                    imageBinary, MorphOp.Close,
                    _structElement, _anchor, 1,
                    BorderType.Reflect101, _mCvScalar);

                // Five erosions with the 5x5 kernel remove small specks and thin links left after
                // closing.
                CvInvoke.Erode(
                    imageBinary,
                    imageBinary, _structElement1,
                    _anchor, 5,
                    BorderType.Reflect101, _mCvScalar);

                // Nine dilations outgrow the five erosions, so each surviving blob ends up larger
                // than its eroded core, adding a margin around the code.
                CvInvoke.Dilate(imageBinary,
                    imageBinary, _structElement1,
                    _anchor, 9,
                    BorderType.Reflect101, _mCvScalar);
                //-----------------------------------------------------------------------------------------
                using (VectorOfVectorOfPoint contours = new VectorOfVectorOfPoint())
                {
                    if (sourceImage != null)
                    {
                        // Only outer contours are taken, so each blob yields one candidate no
                        // matter what holes it has.
                        CvInvoke.FindContours(imageBinary, contours, null,
                            RetrType.External, ChainApproxMethod.ChainApproxSimple);

                        //-----------------------------------------------------------------------------------------
                        for (int i = 0; i < contours.Size; i++)
                        {
                            //-----------------------------------------------------------------------------------------
                            using (VectorOfPoint contour = contours[i])
                            {
                                // The minimum-area rotated rectangle of the contour is reduced
                                // below to its upright bounding rectangle for cropping.
                                RotatedRect boundingBox  =
                                    CvInvoke.MinAreaRect(contour);
                                //-----------------------------------------------------------------------------------------
                                try
                                {
                                    // Upright Rectangle that encloses the rotated box, used as the
                                    // crop area.
                                    Rectangle rect = boundingBox.MinAreaRect();

                                    // Candidates touching or crossing the image border are
                                    // skipped, because each bound is strict. This also keeps
                                    // GetSubRect within the image.
                                    if (rect.X > 0 && rect.Y > 0 &&
                                     rect.X + rect.Width < sourceImage.Width &&
                                    rect.Y + rect.Height < sourceImage.Height)
                                    {
                                        //-----------------------------------------------------------------------------------------
                                        Image<Bgr, byte> image = sourceImage.GetSubRect(rect);
                                        //-----------------------------------------------------------------------------------------
                                        Bitmap tmpImage = new Bitmap(image.ToBitmap());
                                        //-----------------------------------------------------------------------------------------
                                        com.dormetro.windows.BarcodeKit.ICDecodeBarcode.BarcodeDecode(
                                            tmpImage,
                                            false,
                                            out result);
                                        //-----------------------------------------------------------------------------------------
                                        image?.Dispose();
                                        tmpImage?.Dispose();
                                        tmpImage = null;

                                        // result is overwritten for every candidate, so after the
                                        // loop it holds only the last decode. The first non-empty
                                        // one ends the pass at once.
                                        if (!string.IsNullOrEmpty(result))
                                        {
                                            //-----------------------------------------------------------------------------------------
                                            imageBinary?.Dispose();
                                            imageBinary = null;
                                            //-----------------------------------------------------------------------------------------
                                            sourceImage?.Dispose();
                                            sourceImage = null;
                                            //-----------------------------------------------------------------------------------------
                                            return;
                                        }
                                    }
                                }
                                catch (Exception e)
                                {
                                    // An exception while cropping or decoding one candidate ends
                                    // the whole pass, and through the flag it also ends
                                    // ScanBarcode's retries.
                                    isGetException = true;
                                    imageBinary?.Dispose();
                                    imageBinary = null;
                                    return;
                                }
                            }
                        }
                    }
                }
                //-----------------------------------------------------------------------------------------                  
                imageBinary?.Dispose();
                imageBinary = null;
            }
            catch (Exception e)
            {
                // Any other failure forces a full garbage collection and sets the flag, so no
                // further attempts run.
                GC.Collect();
                GC.WaitForFullGCComplete();
                isGetException = true;
 
            }
        }
    }
}
