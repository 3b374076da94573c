using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using com.dormetro.windows.EmguCVKit;
using com.dormetro.windows.ImageKit;
using Xunit;

namespace Visualizer.Tests.ToolKit
{
    public class ImageKitTests
    {
        /// <summary>A white picture with a red 40x40 mark in its top-left corner.</summary>
        private static Bitmap MarkedPicture(int width, int height)
        {
            Bitmap bitmap = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.White);
                g.FillRectangle(Brushes.Red, 0, 0, 40, 40);
            }
            return bitmap;
        }

        [Fact]
        public void ScalerBitmapScalesAndReleasesTheSource()
        {
            Bitmap source = MarkedPicture(400, 300);
            Bitmap result = ICImageScaler.ScalerBitmap(source, 200, 100);

            Assert.Equal(new Size(200, 100), result.Size);
            Assert.Equal(Color.Red.ToArgb(), result.GetPixel(5, 5).ToArgb());
            // The source is disposed by ScalerBitmap; a disposed GDI+ Bitmap throws
            // ArgumentException on Width.
            Assert.Throws<ArgumentException>(() => source.Width);
            // A zero width gives null.
            Assert.Null(ICImageScaler.ScalerBitmap(MarkedPicture(10, 10), 0, 100));
        }

        [Fact]
        public void GetConvertImageRatioFitsThePaperRatio()
        {
            Bitmap result;
            ICImageScaler.GetConvertImageRatio(MarkedPicture(800, 600), ICImageScaler.RatioType.A4, ICCropImage.ExportFormat.JPG, out result);
            // A4 is 210:297; fitted to the height of 600 that gives 600 * 210 / 297 ≈ 424.2, so
            // 424.
            Assert.Equal(new Size(424, 600), result.Size);

            // A3 is A4's shape (ISO 216), twice its area
            ICImageScaler.GetConvertImageRatio(MarkedPicture(800, 600), ICImageScaler.RatioType.A3, ICCropImage.ExportFormat.JPG, out result);
            Assert.Equal(new Size(424, 600), result.Size);

            // 3:2 on a 300-wide picture gives 300 * 2 / 3 = 200 high.
            ICImageScaler.GetConvertImageRatio(MarkedPicture(300, 500), ICImageScaler.RatioType.CustomRatio, ICCropImage.ExportFormat.JPG, out result, 3, 2);
            Assert.Equal(new Size(300, 200), result.Size);

            ICImageScaler.GetConvertImageRatio(MarkedPicture(2000, 4000), ICImageScaler.RatioType.Auto, ICCropImage.ExportFormat.PDF, out result);
            // The 1:2 shape is kept, scaled by 0.4.
            Assert.Equal(new Size(800, 1600), result.Size);
        }

        [Fact]
        public void GetViewRectangleIsTheLargestUprightRectangleInsideTheTurnedPicture()
        {
            RectangleF original = new RectangleF(100, 50, 400, 300);
            // A rectangle turned by 200 degrees has the same outline as one turned by 20, which is
            // the angle the check uses.
            RectangleF view = ICImageRotate.GetViewRectangle(original, 200);

            // The view is centred on the original's centre, (300, 200).
            Assert.InRange(view.X + view.Width / 2, 299.5, 300.5);
            Assert.InRange(view.Y + view.Height / 2, 199.5, 200.5);

            // Turn each corner of the view back by the 20 degrees: it must lie within the original picture, one on its edge.
            double farthest = 0;
            double angle = 20 * Math.PI / 180;
            foreach (PointF corner in new[] { view.Location, new PointF(view.Right, view.Top), new PointF(view.Left, view.Bottom), new PointF(view.Right, view.Bottom) })
            {
                double dx = corner.X - 300;
                double dy = corner.Y - 200;
                // Divided by the half-width 200 and half-height 150, so a value of 1 or less means
                // inside.
                double x = Math.Abs(dx * Math.Cos(angle) + dy * Math.Sin(angle)) / 200;
                double y = Math.Abs(-dx * Math.Sin(angle) + dy * Math.Cos(angle)) / 150;
                Assert.InRange(Math.Max(x, y), 0, 1.001);
                farthest = Math.Max(farthest, Math.Max(x, y));
            }
            // At least one corner on the edge shows the view cannot grow any larger.
            Assert.InRange(farthest, 0.999, 1.001);
        }

        [Fact]
        public void BitmapRotateTurnsCounterClockwiseIntoTheBoundingSize()
        {
            Bitmap quarter = ICImageRotate.BitmapRotate(MarkedPicture(400, 300), 90);
            Assert.Equal(new Size(300, 400), quarter.Size);
            // Counter-clockwise by 90, the top-left mark moves to the bottom-left of the 300 x 400
            // result.
            Assert.Equal(Color.Red.ToArgb(), quarter.GetPixel(10, 390).ToArgb());

            Bitmap threeQuarters = ICImageRotate.BitmapRotate(MarkedPicture(400, 300), 270);
            Assert.Equal(new Size(300, 400), threeQuarters.Size);
            // By 270, the mark moves to the top-right.
            Assert.Equal(Color.Red.ToArgb(), threeQuarters.GetPixel(290, 10).ToArgb());
        }

        [Fact]
        public void GetEncoderInfoGivesOnlyCodecsThatCanEncode()
        {
            ImageCodecInfo jpeg = ICImageEncoder.GetEncoderInfo(ImageFormat.Jpeg);
            using (MemoryStream stream = new MemoryStream())
            {
                MarkedPicture(64, 48).Save(stream, jpeg, ICImageEncoder.EncoderParameterFormat());
                stream.Position = 0;
                Assert.Equal(ImageFormat.Jpeg.Guid, Image.FromStream(stream).RawFormat.Guid);
            }

            // GDI+ decodes icons but has no icon encoder.
            Assert.Null(ICImageEncoder.GetEncoderInfo(ImageFormat.Icon));
        }

        [Fact]
        public void ResizeBitmapDrawsTheGivenPartIntoTheNewSize()
        {
            Bitmap result = ICImageConversion.resizeBitmap(MarkedPicture(400, 300), 40, 40, 100, 50);
            Assert.Equal(new Size(100, 50), result.Size);
            // (90, 45) lies near the far corner, so the red 40 x 40 part is stretched over the
            // whole 100 x 50 result.
            Assert.Equal(Color.Red.ToArgb(), result.GetPixel(90, 45).ToArgb());
        }
    }
}
