using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace com.dormetro.windows.CustomControlKit
{
    /// <summary>
    /// Cursors drawn at run time (the eraser's ellipse).
    /// </summary>
    public static class ICCustomCursor
    {
        /// <summary>
        /// An ellipse of radii rX, rY: filled with fill, outlined with stroke and, over it, with dashStroke in the
        /// dash pattern; the hot spot is the centre. Built as a 32-bit .cur image.
        /// </summary>
        public static Cursor EllipseCursor(double rX, double rY, Brush fill, Brush stroke, Brush dashStroke, double thickness, DashStyle dash)
        {
            int width = Math.Max(1, (int)Math.Ceiling(rX * 2 + thickness * 2));
            int height = Math.Max(1, (int)Math.Ceiling(rY * 2 + thickness * 2));
            Point center = new Point(width / 2.0, height / 2.0);

            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawEllipse(fill, new Pen(stroke, thickness), center, rX, rY);
                dc.DrawEllipse(null, new Pen(dashStroke, thickness) { DashStyle = dash }, center, rX, rY);
            }
            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(visual);

            // .cur wants straight (not premultiplied) alpha
            FormatConvertedBitmap bgra = new FormatConvertedBitmap(bitmap, PixelFormats.Bgra32, null, 0);
            int stride = width * 4;
            byte[] pixels = new byte[stride * height];
            bgra.CopyPixels(pixels, stride, 0);

            return new Cursor(new MemoryStream(cursorFile(pixels, width, height, width / 2, height / 2)));
        }

        // ICONDIR + one ICONDIRENTRY + BITMAPINFOHEADER, XOR image (bottom-up BGRA), AND mask (1 = transparent)
        private static byte[] cursorFile(byte[] pixels, int width, int height, int hotX, int hotY)
        {
            int maskStride = ((width + 31) / 32) * 4;
            int imageSize = width * height * 4 + maskStride * height;
            using (MemoryStream stream = new MemoryStream())
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write((ushort)0);
                writer.Write((ushort)2);
                writer.Write((ushort)1);

                writer.Write((byte)(width >= 256 ? 0 : width));
                writer.Write((byte)(height >= 256 ? 0 : height));
                writer.Write((byte)0);
                writer.Write((byte)0);
                writer.Write((ushort)hotX);
                writer.Write((ushort)hotY);
                writer.Write((uint)(40 + imageSize));
                writer.Write((uint)22);

                writer.Write(40);
                writer.Write(width);
                writer.Write(height * 2);
                writer.Write((ushort)1);
                writer.Write((ushort)32);
                writer.Write(0u);
                writer.Write((uint)imageSize);
                writer.Write(0);
                writer.Write(0);
                writer.Write(0u);
                writer.Write(0u);

                for (int y = height - 1; y >= 0; y--)
                {
                    writer.Write(pixels, y * width * 4, width * 4);
                }
                for (int y = height - 1; y >= 0; y--)
                {
                    byte[] row = new byte[maskStride];
                    for (int x = 0; x < width; x++)
                    {
                        if (pixels[(y * width + x) * 4 + 3] == 0)
                        {
                            row[x / 8] |= (byte)(0x80 >> (x % 8));
                        }
                    }
                    writer.Write(row);
                }
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}
