using System;
using System.Collections.Generic;
using System.Drawing;
using com.dormetro.windows.EmguCVKit;
using Emgu.CV;
using Emgu.CV.Structure;
using Xunit;
using ZXing;
using ZXing.Common;

namespace Visualizer.Tests.ToolKit
{
    public class EmguCVKitTests
    {
        /// <summary>
        /// Corners run top-left, top-right, bottom-right, bottom-left; AssertCorners expects them
        /// in this order.
        /// </summary>
        private static readonly Point[] Sheet = { new Point(100, 80), new Point(500, 60), new Point(520, 380), new Point(90, 400) };

        /// <summary>A 600x450 picture of the given colour with the polygon filled white.</summary>
        private static Bitmap Picture(Color background, Point[] polygon)
        {
            Bitmap bitmap = new Bitmap(600, 450);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(background);
                if (polygon != null)
                {
                    g.FillPolygon(Brushes.White, polygon);
                }
            }
            return bitmap;
        }

        /// <summary>A white page with nine lines of black "letters" (bottoms on the base line), turned clockwise by angle.</summary>
        private static Bitmap TextPage(float angle)
        {
            Bitmap bitmap = Picture(Color.White, null);
            // A fixed seed keeps the page the same on every run.
            Random random = new Random(7);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // Rotation about the picture's centre (300, 225); with y pointing down, a positive
                // angle turns clockwise on screen.
                g.TranslateTransform(300, 225);
                g.RotateTransform(angle);
                g.TranslateTransform(-300, -225);
                // Base lines at 60, 100, …, 380: nine lines.
                for (int baseLine = 60; baseLine < 420; baseLine += 40)
                {
                    for (int x = 60; x < 520;)
                    {
                        int width = random.Next(5, 12);
                        // One letter in three is 22 high, the rest 14. The bottoms all sit on the
                        // base line, so the line stays straight while the tops vary.
                        int height = random.Next(3) == 0 ? 22 : 14;
                        g.FillRectangle(Brushes.Black, x, baseLine - height, width, height);
                        // One gap in five is 14 wide, like a word gap; the others are 4.
                        x += width + (random.Next(5) == 0 ? 14 : 4);
                    }
                }
            }
            return bitmap;
        }

        /// <summary>A white sheet with a code rendered by ZXing in its middle, turned clockwise by angle.</summary>
        private static Bitmap CodeSheet(BarcodeFormat format, string text, int width, int height, float angle)
        {
            BarcodeWriter writer = new BarcodeWriter
            {
                Format = format,
                Options = new EncodingOptions { Width = width, Height = height, Margin = 2, PureBarcode = true },
            };
            Bitmap bitmap = Picture(Color.White, null);
            using (Bitmap code = writer.Write(text))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.TranslateTransform(300, 225);
                g.RotateTransform(angle);
                // Drawn centred on the turned origin, which is the picture's centre.
                g.DrawImage(code, -code.Width / 2, -code.Height / 2, code.Width, code.Height);
            }
            return bitmap;
        }

        [Fact]
        public void DeskewDetectionMeasuresTheTiltOfATextPage()
        {
            int degree;
            ICDeskewDetection.DeskewDetection(TextPage(6), out degree);
            // One degree of tolerance either way.
            Assert.InRange(degree, 5, 7);
        }

        [Fact]
        public void ScanBarcodeReadsATiltedBarcode()
        {
            string result;
            ICBarcodeDetection.ScanBarcode(CodeSheet(BarcodeFormat.CODE_128, "DORMETRO-42", 400, 120, 8), out result);
            Assert.Equal("DORMETRO-42", result);
        }

        [Fact]
        public void ScanBarcodeReadsATiltedQRCode()
        {
            string result;
            ICBarcodeDetection.ScanBarcode(CodeSheet(BarcodeFormat.QR_CODE, "https://dormetro.example/qr", 200, 200, 8), out result);
            Assert.Equal("https://dormetro.example/qr", result);
        }

        [Fact]
        public void ScanBarcodeGivesAnEmptyResultWhenThereIsNothingToRead()
        {
            string result;
            ICBarcodeDetection.ScanBarcode(Picture(Color.White, Sheet), out result);
            Assert.Equal(string.Empty, result);
            ICBarcodeDetection.ScanBarcode(null, out result);
            Assert.Equal(string.Empty, result);
        }

        [Fact]
        public void CropBitmapStraightensTheQuadrangle()
        {
            Bitmap source = Picture(Color.DimGray, Sheet);
            using (Graphics g = Graphics.FromImage(source))
            {
                g.FillRectangle(Brushes.Black, 120, 100, 40, 40);
            }

            Bitmap result;
            // The corners are given starting at bottom-right. The black square landing at (40, 40)
            // shows the result is still upright.
            ICCropImage.CropBitmap(source, new[] { Sheet[2], Sheet[3], Sheet[0], Sheet[1] }, out result);

            // The top edge (100, 80) to (500, 60) is about 400 long, and the left edge (100, 80)
            // to (90, 400) about 320.
            Assert.Equal(new Size(400, 320), result.Size);
            Assert.Equal(Color.Black.ToArgb(), result.GetPixel(40, 40).ToArgb());
            Assert.Equal(Color.White.ToArgb(), result.GetPixel(200, 160).ToArgb());
            // Still white 15 px from the far corner, so no background is pulled in.
            Assert.Equal(Color.White.ToArgb(), result.GetPixel(385, 305).ToArgb());
        }

        private static void AssertCorners(List<System.Windows.Point> corners)
        {
            Assert.Equal(4, corners.Count);
            for (int i = 0; i < 4; i++)
            {
                Assert.InRange(corners[i].X, Sheet[i].X - 2, Sheet[i].X + 2);
                Assert.InRange(corners[i].Y, Sheet[i].Y - 2, Sheet[i].Y + 2);
            }
        }

        [Fact]
        public void EdgeDetectionFindsTheCornersOfASheetInOrder()
        {
            List<System.Windows.Point> corners;
            ICEdgeDetection.EdgeDetection(Picture(Color.FromArgb(40, 40, 40), Sheet), out corners);
            AssertCorners(corners);
        }

        [Fact]
        public void EdgeDetectionKeepsTheLastSheetForTenMisses()
        {
            List<System.Windows.Point> corners;
            ICEdgeDetection.EdgeDetection(Picture(Color.FromArgb(40, 40, 40), Sheet), out corners);
            AssertCorners(corners);
            // ICEdgeDetection keeps state between calls: the last sheet is reported for ten
            // pictures without one, and null on the eleventh.
            for (int miss = 1; miss <= 10; miss++)
            {
                ICEdgeDetection.EdgeDetection(Picture(Color.FromArgb(40, 40, 40), null), out corners);
                AssertCorners(corners);
            }
            ICEdgeDetection.EdgeDetection(Picture(Color.FromArgb(40, 40, 40), null), out corners);
            Assert.Null(corners);
        }

        [Fact]
        public void GetOtsuThreshValueSplitsTheTwoGreyLevels()
        {
            Bitmap bitmap = new Bitmap(101, 60);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.FromArgb(60, 60, 60));
                // 40 columns at 180 and 61 at 60; any threshold from 60 to 179 splits the two
                // levels.
                g.FillRectangle(new SolidBrush(Color.FromArgb(180, 180, 180)), 0, 0, 40, 60);
            }
            using (Image<Gray, byte> image = bitmap.ToImage<Gray, byte>())
            {
                Assert.InRange(ICImageAdjust.GetOtsuThreshValue(image.Mat), 60, 179);
            }
        }

        [Fact]
        public void BlackHatClosesDarkMarksSmallerThanATenthOfThePicture()
        {
            Bitmap bitmap = new Bitmap(300, 200);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                // 12 px is under a tenth of either side (30 and 20), so the mark is closed and
                // every pixel ends at 255.
                g.FillRectangle(Brushes.Black, 100, 100, 12, 12);
            }
            using (Image<Gray, byte> image = bitmap.ToImage<Gray, byte>())
            {
                Mat mat = image.Mat;
                ICImageAdjust.BlackHat(mat);
                Assert.Equal(255, CvInvoke.Mean(mat).V0);
            }
        }
    }
}
