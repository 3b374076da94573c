// The document scan (MainWindow.ScanDocTimer_Tick, once a second): the visible picture as an Image<Bgra, byte>, the
// internal DalriRia.RectangleDetection finds the document, whose corners result[0..3] place the overlay's four thumbs
// (refreshScanDocRegion draws the polygon through them in that order); null hides the overlay. fourVectorOfPoint orders
// the corners left-top, right-top, right-bottom, left-bottom, as warpEX straightens them.
using System;
using System.Drawing;
using System.Linq;
using com.dormetro.windows.Visualizer;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Xunit;

namespace Visualizer.Tests
{
    public class DocumentScanTests
    {
        /// <summary>
        /// The type is internal, so it is found by name; after a rename this field is null.
        /// </summary>
        private static readonly Type Detection = typeof(AppSettings).Assembly.GetType("DalriRia.RectangleDetection");

        // a slightly turned and tilted page: left-top, right-top, right-bottom, left-bottom
        private static readonly Point[] Corners = { new Point(150, 90), new Point(470, 70), new Point(500, 390), new Point(130, 410) };

        [Fact]
        public void TiltedPageIsFoundAndItsCornersOrdered()
        {
            // as the timer ticks (the detection keeps the last contour count): an empty desk, the page, empty, the page
            Assert.Null(Tick(false));
            VectorOfPoint result = Tick(true);
            Assert.Null(Tick(false));
            // The page seen again after an empty frame must give the same corners.
            Assert.Equal(result.ToArray(), Tick(true).ToArray());

            // the thumbs follow the page's outline: each corner near a drawn one, going round the page in one direction
            Assert.Equal(4, result.Size);
            int[] corner = result.ToArray().Select(p => Array.FindIndex(Corners, c => Near(p, c))).ToArray();
            Assert.DoesNotContain(-1, corner);
            // step is the corner index difference mod 4: 1 goes round the page in Corners' order,
            // 3 goes the other way. For example, {2,3,0,1} gives 1 for every pair.
            int step = (corner[1] - corner[0] + 4) % 4;
            for (int i = 0; i < 4; i++)
            {
                Assert.Equal(step, (corner[(i + 1) % 4] - corner[i] + 4) % 4);
            }
            Assert.True(step == 1 || step == 3);

            // Whatever the corner the detection starts from and its direction, this puts the
            // corners back in Corners' order.
            PointF[] ordered = (PointF[])Detection.GetMethod("fourVectorOfPoint").Invoke(null, new object[] { result, true });
            for (int i = 0; i < 4; i++)
            {
                Assert.True(Near(ordered[i], Corners[i]), "corner " + i + ": " + ordered[i]);
            }
        }

        private static VectorOfPoint Tick(bool withPage)
        {
            using (Bitmap bmp = new Bitmap(640, 480))
            {
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.Clear(Color.FromArgb(40, 40, 45));
                    if (withPage)
                    {
                        // a page with lines of text (a bare shape on a bare desk gives too few contours to count as a scene)
                        g.FillPolygon(Brushes.WhiteSmoke, Corners);
                        for (int i = 0; i < 5; i++)
                        {
                            g.FillRectangle(Brushes.DimGray, 200, 140 + i * 45, 220, 12);
                        }
                    }
                }
                using (Image<Bgra, byte> image = bmp.ToImage<Bgra, byte>())
                {
                    object[] args = { image, null };
                    return (VectorOfPoint)Detection.GetMethod("PerformRectangleDetection").Invoke(null, args);
                }
            }
        }

        private static bool Near(PointF p, Point corner)
        {
            // Allows 4 px on each axis, so (153, 87) counts as near (150, 90) but (155, 90) does
            // not.
            return Math.Abs(p.X - corner.X) <= 4 && Math.Abs(p.Y - corner.Y) <= 4;
        }
    }
}
