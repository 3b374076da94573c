// Stand-in for WriteableBitmapEx's WriteableBitmapExtensions (WPF build): the extension members the Visualizer calls
// (GetBitmapContext, Resize, Flip, Rotate, Crop, Blit, Clear), working like the package on premultiplied BGRA pixels.
// New bitmaps are Pbgra32 at 96 dpi, as the package's BitmapFactory.New makes them.
namespace System.Windows.Media.Imaging
{
    public static unsafe class WriteableBitmapExtensions
    {
        /// <summary>
        /// The package also offers NearestNeighbor; this stub has only Bilinear.
        /// </summary>
        public enum Interpolation
        {
            Bilinear
        }

        // As the callers use it: Vertical turns the picture upside down (the screen's ScaleY -1, the bottom-up video frame),
        // Horizontal mirrors it left to right (ScaleX -1).
        public enum FlipMode
        {
            Vertical,
            Horizontal
        }

        public enum BlendMode
        {
            /// <summary>
            /// The package also offers Additive, Multiply and other modes. This stub has only
            /// Alpha, and its Blit never reads blendMode.
            /// </summary>
            Alpha
        }

        public static BitmapContext GetBitmapContext(this WriteableBitmap bmp)
        {
            return new BitmapContext(bmp, ReadWriteMode.ReadWrite);
        }

        public static BitmapContext GetBitmapContext(this WriteableBitmap bmp, ReadWriteMode mode)
        {
            return new BitmapContext(bmp, mode);
        }

        private static WriteableBitmap newBitmap(int width, int height)
        {
            return new WriteableBitmap(width, height, 96.0, 96.0, PixelFormats.Pbgra32, null);
        }

        public static WriteableBitmap Resize(this WriteableBitmap bmp, int width, int height, Interpolation interpolation)
        {
            using (BitmapContext src = bmp.GetBitmapContext(ReadWriteMode.ReadOnly))
            {
                WriteableBitmap result = newBitmap(width, height);
                using (BitmapContext dst = result.GetBitmapContext())
                {
                    int* ps = src.Pixels;
                    int* pd = dst.Pixels;
                    int ws = src.Width;
                    int hs = src.Height;
                    double xs = (double)ws / width;
                    double ys = (double)hs / height;
                    for (int y = 0; y < height; y++)
                    {
                        for (int x = 0; x < width; x++)
                        {
                            double fx = Math.Max(0, (x + 0.5) * xs - 0.5);
                            double fy = Math.Max(0, (y + 0.5) * ys - 0.5);
                            int x0 = Math.Min((int)fx, ws - 1);
                            int y0 = Math.Min((int)fy, hs - 1);
                            int x1 = Math.Min(x0 + 1, ws - 1);
                            int y1 = Math.Min(y0 + 1, hs - 1);
                            double wx = fx - x0;
                            double wy = fy - y0;
                            int c00 = ps[y0 * ws + x0];
                            int c10 = ps[y0 * ws + x1];
                            int c01 = ps[y1 * ws + x0];
                            int c11 = ps[y1 * ws + x1];
                            int pixel = 0;
                            for (int shift = 0; shift < 32; shift += 8)
                            {
                                double top = ((c00 >> shift) & 0xFF) * (1 - wx) + ((c10 >> shift) & 0xFF) * wx;
                                double bottom = ((c01 >> shift) & 0xFF) * (1 - wx) + ((c11 >> shift) & 0xFF) * wx;
                                int channel = (int)Math.Round(top * (1 - wy) + bottom * wy);
                                pixel |= Math.Min(255, Math.Max(0, channel)) << shift;
                            }
                            pd[y * width + x] = pixel;
                        }
                    }
                }
                return result;
            }
        }

        public static WriteableBitmap Flip(this WriteableBitmap bmp, FlipMode flipMode)
        {
            using (BitmapContext src = bmp.GetBitmapContext(ReadWriteMode.ReadOnly))
            {
                int w = src.Width;
                int h = src.Height;
                WriteableBitmap result = newBitmap(w, h);
                using (BitmapContext dst = result.GetBitmapContext())
                {
                    int* ps = src.Pixels;
                    int* pd = dst.Pixels;
                    for (int y = 0; y < h; y++)
                    {
                        for (int x = 0; x < w; x++)
                        {
                            if (flipMode == FlipMode.Vertical)
                            {
                                pd[y * w + x] = ps[(h - 1 - y) * w + x];
                            }
                            else
                            {
                                pd[y * w + x] = ps[y * w + (w - 1 - x)];
                            }
                        }
                    }
                }
                return result;
            }
        }

        // Clockwise by 90, 180 or 270 degrees as the package does (angle % 360 in (0, 90], (90, 180], (180, 270]);
        // any other angle gives an unrotated copy.
        public static WriteableBitmap Rotate(this WriteableBitmap bmp, int angle)
        {
            using (BitmapContext src = bmp.GetBitmapContext(ReadWriteMode.ReadOnly))
            {
                int w = src.Width;
                int h = src.Height;
                angle %= 360;
                bool quarter = (angle > 0 && angle <= 90) || (angle > 180 && angle <= 270);
                WriteableBitmap result = quarter ? newBitmap(h, w) : newBitmap(w, h);
                using (BitmapContext dst = result.GetBitmapContext())
                {
                    int* ps = src.Pixels;
                    int* pd = dst.Pixels;
                    for (int y = 0; y < h; y++)
                    {
                        for (int x = 0; x < w; x++)
                        {
                            int pixel = ps[y * w + x];
                            if (angle > 0 && angle <= 90)
                            {
                                pd[x * h + (h - 1 - y)] = pixel;
                            }
                            else if (angle > 90 && angle <= 180)
                            {
                                pd[(h - 1 - y) * w + (w - 1 - x)] = pixel;
                            }
                            else if (angle > 180 && angle <= 270)
                            {
                                pd[(w - 1 - x) * h + y] = pixel;
                            }
                            else
                            {
                                pd[y * w + x] = pixel;
                            }
                        }
                    }
                }
                return result;
            }
        }

        // The region is clamped to the bitmap, as in the package.
        public static WriteableBitmap Crop(this WriteableBitmap bmp, Rect region)
        {
            int x = (int)region.X;
            int y = (int)region.Y;
            int width = (int)region.Width;
            int height = (int)region.Height;
            using (BitmapContext src = bmp.GetBitmapContext(ReadWriteMode.ReadOnly))
            {
                int ws = src.Width;
                int hs = src.Height;
                if (x < 0)
                {
                    width += x;
                    x = 0;
                }
                if (y < 0)
                {
                    height += y;
                    y = 0;
                }
                width = Math.Min(width, ws - x);
                height = Math.Min(height, hs - y);
                WriteableBitmap result = newBitmap(width, height);
                using (BitmapContext dst = result.GetBitmapContext())
                {
                    for (int line = 0; line < height; line++)
                    {
                        Buffer.MemoryCopy(src.Pixels + (y + line) * ws + x, dst.Pixels + line * width, 4L * width, 4L * width);
                    }
                }
                return result;
            }
        }

        // Draws sourceRect of source into destRect (scaled, nearest pixel), "source over" on premultiplied alpha.
        public static void Blit(this WriteableBitmap bmp, Rect destRect, WriteableBitmap source, Rect sourceRect, BlendMode blendMode)
        {
            int dx = (int)destRect.X;
            int dy = (int)destRect.Y;
            int dw = (int)destRect.Width;
            int dh = (int)destRect.Height;
            if (dw <= 0 || dh <= 0)
            {
                return;
            }
            using (BitmapContext src = source.GetBitmapContext(ReadWriteMode.ReadOnly))
            using (BitmapContext dst = bmp.GetBitmapContext())
            {
                int* ps = src.Pixels;
                int* pd = dst.Pixels;
                double xs = sourceRect.Width / dw;
                double ys = sourceRect.Height / dh;
                for (int y = 0; y < dh; y++)
                {
                    int ty = dy + y;
                    int sy = (int)(sourceRect.Y + y * ys);
                    if (ty < 0 || ty >= dst.Height || sy < 0 || sy >= src.Height)
                    {
                        continue;
                    }
                    for (int x = 0; x < dw; x++)
                    {
                        int tx = dx + x;
                        int sx = (int)(sourceRect.X + x * xs);
                        if (tx < 0 || tx >= dst.Width || sx < 0 || sx >= src.Width)
                        {
                            continue;
                        }
                        int s = ps[sy * src.Width + sx];
                        int sa = (s >> 24) & 0xFF;
                        if (sa == 255)
                        {
                            pd[ty * dst.Width + tx] = s;
                        }
                        else if (sa != 0)
                        {
                            int d = pd[ty * dst.Width + tx];
                            int pixel = 0;
                            for (int shift = 0; shift < 32; shift += 8)
                            {
                                int channel = ((s >> shift) & 0xFF) + (((d >> shift) & 0xFF) * (255 - sa) + 127) / 255;
                                pixel |= Math.Min(255, channel) << shift;
                            }
                            pd[ty * dst.Width + tx] = pixel;
                        }
                    }
                }
            }
        }

        public static void Clear(this WriteableBitmap bmp, Color color)
        {
            int a = color.A;
            int pixel = (a << 24) | ((color.R * a / 255) << 16) | ((color.G * a / 255) << 8) | (color.B * a / 255);
            using (BitmapContext dst = bmp.GetBitmapContext())
            {
                int length = dst.Width * dst.Height;
                for (int i = 0; i < length; i++)
                {
                    dst.Pixels[i] = pixel;
                }
            }
        }
    }
}
