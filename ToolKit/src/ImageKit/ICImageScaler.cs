/*
 * Resizes GDI+ bitmaps, either to an exact size or to a target aspect ratio taken from paper
 * sizes, common photo ratios or a caller-supplied ratio. For a ratio, ConvertImageRatio keeps the
 * source's width or height and derives the other side from the ratio; for PDF export only, it then
 * caps the longer side at maxPixel. Both resize paths stretch the whole source rather than
 * cropping it, and both dispose the source after drawing, so callers must not use it afterwards.
 */
namespace com.dormetro.windows.ImageKit
{
    using System.Drawing;
    using System.Windows.Interop;
    using com.dormetro.windows.EmguCVKit;

    /// <summary>
    /// 提供Image縮放功能.
    /// </summary>
    /// <seealso cref="https://convert-units.appspot.com/conversion/size/iso-216/from/a3/to/inch-dots"/>
    public class ICImageScaler
    {
        /// <summary>
        /// 使用者想要轉換的比例
        /// </summary>
        public enum RatioType
        {
            /// <summary>
            /// 原始長寬比
            /// </summary>
            Auto,

            /// <summary>
            /// B5
            /// </summary>
            B5,

            /// <summary>
            /// A5
            /// </summary>
            A5,

            /// <summary>
            /// A4
            /// </summary>
            A4,

            /// <summary>
            /// A3
            /// </summary>
            A3,

            /// <summary>
            /// US Letter
            /// </summary>
            USLetter,

            /// <summary>
            /// US Business Card
            /// </summary>
            USBusinessCard,

            /// <summary>
            /// Square
            /// </summary>
            Square,

            /// <summary>
            /// 3:2
            /// </summary>
            ThreeToTwo,

            /// <summary>
            /// 4:3
            /// </summary>
            FourToThree,

            /// <summary>
            /// customs ratio
            /// </summary>
            CustomRatio
        }

        /// <summary>
        /// 最大邊界
        /// </summary>
        private const double maxPixel = 1600;

        /// <summary>
        /// B5 Ratio
        /// </summary>
        private const double B5Ratio = 0.7061611374407583;

        /// <summary>
        /// A5 Ratio
        /// </summary>
        private const double A5Ratio = 0.7047619047619048;

        /// <summary>
        /// A4 Ratio
        /// </summary>
        private const double A4Ratio = 0.7070707070707071;

        /// <summary>
        /// A3 Ratio
        /// </summary>
        private const double A3Ratio = 0.7071428571428572;

        /// <summary>
        /// US Letter Ratio
        /// </summary>
        private const double LetterRatio = 0.7714285714285715;

        /// <summary>
        /// US Business Card Ratio
        /// </summary>
        private const double BusinessCardRatio = (double)(3.5 / 2);

        /// <summary>
        /// 3:2 Ratio
        /// </summary>
        private const double ThreeToTwoRatio = (double)3 / 2;

        /// <summary>
        /// 4:3 Ratio
        /// </summary>
        private const double FourToThreeRatio = (double)4 / 3;

        /// <summary>
        /// 進行縮放
        /// </summary>
        /// <param name="sourceBitmap">資源影像</param>
        /// <param name="targetWidth">目標寬度</param>
        /// <param name="targetHeight">目標高度</param>
        /// <returns>縮放後的影像</returns>
        public static Bitmap ScalerBitmap(Bitmap sourceBitmap, int targetWidth, int targetHeight)
        {
            // Returns null without touching the source when the source is null or either target
            // side is zero; otherwise the source is disposed once it has been drawn.
            if (sourceBitmap != null && targetWidth != 0 && targetHeight != 0)
            {
                // The new Bitmap uses the default 32-bit ARGB format, whatever the source format
                // is.
                Bitmap scalerBitmap = new Bitmap(targetWidth, targetHeight);
                using (Graphics g = Graphics.FromImage(scalerBitmap))
                {
                    // The full source rectangle is mapped onto the target, so the image is
                    // stretched, not cropped, when the aspect ratios differ.
                    g.DrawImage(
                        sourceBitmap,
                        new Rectangle(0, 0, targetWidth, targetHeight),
                        new Rectangle(0, 0, sourceBitmap.Width, sourceBitmap.Height),
                        GraphicsUnit.Pixel);
                    g.Flush();

                    if (sourceBitmap != null)
                    {
                        sourceBitmap.Dispose();
                        sourceBitmap = null;
                    }
                }

                // The caller owns the returned bitmap and must dispose it.
                return scalerBitmap;
            }

            return null;
        }

        /// <summary>
        /// 獲取轉換比例
        /// </summary>
        /// <param name="sourceBitmap">源bitmap</param>
        /// <param name="type">type</param>
        /// <param name="exportFormat">輸出檔案格式</param>
        /// <param name="resultBitmap">處理過後的bitmap</param>
        /// <param name="customRatioWidth">custom寬</param>
        /// <param name="customRatioHeight">custom高</param>
        public static void GetConvertImageRatio(Bitmap sourceBitmap, RatioType type, ICCropImage.ExportFormat exportFormat, out Bitmap resultBitmap, double customRatioWidth = 210, double customRatioHeight = 297)
        {
            // A thin out-parameter wrapper; the default custom size of 210 × 297 gives 210 / 297 ≈
            // 0.7071, the same value as A4Ratio.
            resultBitmap = ConvertImageRatio(sourceBitmap, type, exportFormat, customRatioWidth, customRatioHeight);
        }

        /// <summary>
        /// 轉換並獲取縮放影像
        /// </summary>
        /// <param name="sourceBitmap">源資料</param>
        /// <param name="type">想要轉換的圖片比例.</param>
        /// <param name="exportFormat">輸出影像的格式</param>
        /// <param name="customRatioWidth">custome長度</param>
        /// <param name="customRatioHeight">custome高度</param>
        /// <returns>轉換後的縮放影像</returns>
        private static Bitmap ConvertImageRatio(Bitmap sourceBitmap, RatioType type, ICCropImage.ExportFormat exportFormat, double customRatioWidth = 210, double customRatioHeight = 297)
        {
            if (sourceBitmap != null)
            {
                // tW and tH are the target size in pixels, and every ratio is width divided by
                // height.
                double tW = 0;
                double tH = 0;

                // Landscape sources (width greater than height) keep their height and take width =
                // height × ratio, while portrait or square sources keep their width and take
                // height = width / ratio; a 3000×2000 source at B5 becomes about 1412×2000.
                switch (type)
                {
                    // Auto keeps the source size, and only the PDF cap below can change it.
                    case RatioType.Auto:
                        tW = sourceBitmap.Width;
                        tH = sourceBitmap.Height;
                        break;
                    case RatioType.B5:
                        if (sourceBitmap.Width > sourceBitmap.Height)
                        {
                            tW = sourceBitmap.Height * B5Ratio;
                            tH = sourceBitmap.Height;
                        }
                        else
                        {
                            tW = sourceBitmap.Width;
                            // A portrait 2000×3000 source at B5 keeps its width of 2000 and gets a
                            // height of 2000 / 0.70616 ≈ 2832.
                            tH = sourceBitmap.Width / B5Ratio;
                        }

                        break;
                    case RatioType.A5:
                        if (sourceBitmap.Width > sourceBitmap.Height)
                        {
                            tW = sourceBitmap.Height * A5Ratio;
                            tH = sourceBitmap.Height;
                        }
                        else
                        {
                            tW = sourceBitmap.Width;
                            tH = sourceBitmap.Width / A5Ratio;
                        }

                        break;
                    case RatioType.A4:
                        if (sourceBitmap.Width > sourceBitmap.Height)
                        {
                            tW = sourceBitmap.Height * A4Ratio;
                            tH = sourceBitmap.Height;
                        }
                        else
                        {
                            tW = sourceBitmap.Width;
                            tH = sourceBitmap.Width / A4Ratio;
                        }

                        break;
                    case RatioType.A3:
                        if (sourceBitmap.Width > sourceBitmap.Height)
                        {
                            tW = sourceBitmap.Height * A3Ratio;
                            tH = sourceBitmap.Height;
                        }
                        else
                        {
                            tW = sourceBitmap.Width;
                            tH = sourceBitmap.Width / A3Ratio;
                        }

                        break;
                    case RatioType.USLetter:
                        if (sourceBitmap.Width > sourceBitmap.Height)
                        {
                            tW = sourceBitmap.Height * LetterRatio;
                            tH = sourceBitmap.Height;
                        }
                        else
                        {
                            tW = sourceBitmap.Width;
                            tH = sourceBitmap.Width / LetterRatio;
                        }

                        break;
                    case RatioType.USBusinessCard:
                        // The business-card ratio is 1.75, wider than tall, so a 2000×3000
                        // portrait source becomes 2000 × 1142.9, truncated to 1142 later.
                        if (sourceBitmap.Width > sourceBitmap.Height)
                        {
                            tW = sourceBitmap.Height * BusinessCardRatio;
                            tH = sourceBitmap.Height;
                        }
                        else
                        {
                            tW = sourceBitmap.Width;
                            tH = sourceBitmap.Width / BusinessCardRatio;
                        }

                        break;
                    case RatioType.Square:
                        // Square uses the shorter side for both dimensions, so 3000×2000 becomes
                        // 2000×2000.
                        if (sourceBitmap.Width > sourceBitmap.Height)
                        {
                            tW = sourceBitmap.Height;
                            tH = sourceBitmap.Height;
                        }
                        else
                        {
                            tW = sourceBitmap.Width;
                            tH = sourceBitmap.Width;
                        }

                        break;
                    case RatioType.ThreeToTwo:
                        // A portrait 2000×3000 source at 3:2 yields 2000 × 1333.3, while a
                        // landscape 3000×2000 source stays 3000×2000.
                        if (sourceBitmap.Width > sourceBitmap.Height)
                        {
                            tW = sourceBitmap.Height * ThreeToTwoRatio;
                            tH = sourceBitmap.Height;
                        }
                        else
                        {
                            tW = sourceBitmap.Width;
                            tH = sourceBitmap.Width / ThreeToTwoRatio;
                        }

                        break;
                    case RatioType.FourToThree:
                        if (sourceBitmap.Width > sourceBitmap.Height)
                        {
                            tW = sourceBitmap.Height * FourToThreeRatio;
                            tH = sourceBitmap.Height;
                        }
                        else
                        {
                            tW = sourceBitmap.Width;
                            tH = sourceBitmap.Width / FourToThreeRatio;
                        }

                        break;
                    case RatioType.CustomRatio:
                        // The custom ratio is width over height, so 16 and 9 give about 1.78, and
                        // swapping the arguments swaps the orientation.
                        double customRatio = customRatioWidth / customRatioHeight;
                        if (sourceBitmap.Width > sourceBitmap.Height)
                        {
                            tW = sourceBitmap.Height * customRatio;
                            tH = sourceBitmap.Height;
                        }
                        else
                        {
                            tW = sourceBitmap.Width;
                            tH = sourceBitmap.Width / customRatio;
                        }

                        break;
                    default:
                        // An unknown RatioType keeps the source size, the same as Auto.
                        tW = sourceBitmap.Width;
                        tH = sourceBitmap.Height;
                        break;
                }

                // Only PDF output is capped: if either side exceeds maxPixel, the longer side
                // becomes maxPixel and the other keeps the proportion, so a 1412×2000 target
                // becomes about 1129.9×1600.
                if (exportFormat == ICCropImage.ExportFormat.PDF)
                {
                    // 有大於1600(220dpi會大於A3就會大於4821)時縮到1600，避免Pdf Image Size 太極端大(目前猜高bpi的Image_.GetWidth())
                    // 長比較多就先將長壓到1600然後同比例壓縮寬並且無條件進位, 反之亦同，最後沒大於1600的就不變
                    // 要讓所有檔案為1600x的話, 大於1600的就強制設定大於就壓到小於1600
                    if (tW > maxPixel || tH > maxPixel)
                    {
                        if (tW > tH)
                        {
                            // W大於H
                            double wTemp = tW;
                            // wTemp keeps the old width because tW is overwritten before tH is
                            // scaled; using tW after the assignment would make tH equal maxPixel.
                            tW = maxPixel;
                            tH = maxPixel * (tH / wTemp);
                        }
                        else
                        {
                            // W小於H
                            double hTemp = tH;
                            // Height is the longer or equal side here, and hTemp keeps the old
                            // height for the same reason; 1000×2000 becomes 800×1600, and equal
                            // sides both become maxPixel.
                            tW = maxPixel * (tW / hTemp);
                            tH = maxPixel;
                        }
                    }
                }

                // The (int) casts truncate, so 1129.9 becomes 1129, and the whole source is then
                // stretched into this size.
                Bitmap scalerBitmap = new Bitmap((int)tW, (int)tH);
                using (Graphics g = Graphics.FromImage(scalerBitmap))
                {
                    g.DrawImage(
                        sourceBitmap,
                        new Rectangle(0, 0, scalerBitmap.Width, scalerBitmap.Height),
                        new Rectangle(0, 0, sourceBitmap.Width, sourceBitmap.Height),
                        GraphicsUnit.Pixel);
                    g.Flush();

                    // The source is disposed on every non-null path, so the caller's reference is
                    // unusable after the call.
                    if (sourceBitmap != null)
                    {
                        sourceBitmap.Dispose();
                        sourceBitmap = null;
                    }
                }

                return scalerBitmap;
            }

            return null;
        }
    }
}
