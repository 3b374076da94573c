/*
 * Cuts a four-cornered region out of a bitmap and straightens it with a perspective warp. The
 * output width is the distance from the first corner to the second, and the height is the distance
 * from the second corner to the third. The flattened image is then handed to
 * ICImageScaler.GetConvertImageRatio, which builds resultBitmap for the chosen ratio mode and
 * export format. Errors are printed and leave resultBitmap null.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using System;
using System.Drawing;
using Emgu.CV.CvEnum;
using com.dormetro.windows.ImageKit;
using static com.dormetro.windows.ImageKit.ICImageScaler;

namespace com.dormetro.windows.EmguCVKit
{
    public class ICCropImage
    {
        /// <summary>
        /// Shortcut overload using RatioType.Auto, JPG output and custom ratio values 210 and 297.
        /// </summary>
        public static void CropBitmap(Bitmap sourceBitmap, Point[] points, out Bitmap resultBitmap)
        {
            Crop(sourceBitmap, points, RatioType.Auto, ExportFormat.JPG,out resultBitmap,210, 297);
        }
           
        /// <summary>
        /// Full overload; it forwards every argument unchanged to Crop.
        /// </summary>
        public static void CropBitmap(Bitmap sourceBitmap, Point[] points,
            RatioType scanMode, ExportFormat exportFormat, out Bitmap resultBitmap,double customRatioWidth= 210,double customRatioHeight= 297)
        {
            Crop(sourceBitmap,points, scanMode,
                exportFormat, out resultBitmap, customRatioWidth, customRatioHeight);
        }
        //-----------------------------------------------------------------------------------------
        public enum ExportFormat
        {
            /// <summary>
            /// Export target passed on to the image scaler.
            /// </summary>
            JPG = 0,
            PDF = 1,
        }

        //-----------------------------------------------------------------------------------------
        private static void Crop(Bitmap sourceBitmap, Point[] points, 
            RatioType scanMode, ExportFormat exportFormat,
            out Bitmap resultBitmap, double customRatioWidth = 210, double customRatioHeight = 297)
        {
            // Stays null when sourceBitmap is null or when any step throws.
            resultBitmap = null;

            try
            {
                if (sourceBitmap != null)
                {
                    // The corners must be in order around the region, starting at the one that
                    // maps to the output's top-left. They must be exactly four for
                    // GetPerspectiveTransform; anything else throws and is caught below.
                    VectorOfPoint verctorPoint = new VectorOfPoint();
                    verctorPoint.Push(points);
                    // The Emgu image is released once its pixels are in srcMeta. The caller keeps
                    // ownership of sourceBitmap.
                    var image = sourceBitmap.ToImage<Bgra, byte>();
                    var srcMeta = image.ToUMat().GetMat(AccessType.Fast);
                    image?.Dispose();
                    //-----------------------------------------------------------------------------------------
                    var point = ICToolKit.ConvertVectorPointToPointF(verctorPoint);
                    //-----------------------------------------------------------------------------------------               
                    var imageWidth = (int)Math.Sqrt(
                                   Math.Pow((point[0].X - point[1].X), 2) + Math.Pow((point[0].Y - point[1].Y), 2));
                    // Edge lengths are truncated to int. For example, corners (10,10), (110,10),
                    // (110,60), (10,60) give width 100 and height 50.
                    var imageHight = (int)Math.Sqrt(
                        Math.Pow((point[1].X - point[2].X), 2) + Math.Pow((point[1].Y - point[2].Y), 2));

                    Mat croppedMeta = new Mat();
                    // Destination corners form an upright rectangle in the same order as the input
                    // points, so corner 0 maps to (0,0) and corner 2 to (width,height).
                    PointF[] points2 = new PointF[]
                    {
                        new Point(0, 0),
                        new Point(imageWidth, 0),
                        new Point(imageWidth , imageHight),
                        new Point(0 , imageHight)
                    };

                    Mat mat = new Mat(2, 4, DepthType.Cv32F, 4);

                    // 3x3 homography mapping the four source corners onto the destination
                    // rectangle.
                    mat = CvInvoke.GetPerspectiveTransform(point, points2);

                    CvInvoke.WarpPerspective(
                        srcMeta, 
                        croppedMeta, 
                        mat,
                        new Size(
                            imageWidth, 
                            imageHight), 
                            Inter.Linear, 
                            Warp.Default);
                    //-----------------------------------------------------------------------------------------
                    srcMeta?.Dispose();
                    //-----------------------------------------------------------------------------------------                   
                    if (croppedMeta != null
                        && mat != null)
                    {
                        // The warped image becomes a bitmap and is resized or converted by
                        // ICImageScaler according to scanMode, exportFormat and the custom ratio.
                        ICImageScaler.GetConvertImageRatio(croppedMeta.ToBitmap(),
                            scanMode, exportFormat, out resultBitmap,
                            customRatioWidth, customRatioHeight);
                        //-----------------------------------------------------------------------------------------
                        mat?.Dispose();
                        mat = null;
                        //----------------------------------------------                       
                        croppedMeta?.Dispose();
                    }
                    //-----------------------------------------------------------------------------------------
                    croppedMeta = null;
                    //-----------------------------------------------------------------------------------------   
                }
            }
            catch (Exception e)
            {
                // On failure only the exception text is printed; the caller sees a null
                // resultBitmap.
                ICToolKit.PrintException(e.ToString());
            }
        }
    }
}
