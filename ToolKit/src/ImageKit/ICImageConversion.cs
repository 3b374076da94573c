/*
 * Converts images between GDI+ bitmaps, WPF BitmapSource and WriteableBitmap objects, and Emgu CV
 * Mat objects, and resizes GDI+ bitmaps. The static methods share no state and do not call one
 * another. Most of them copy raw pixel bytes through locked buffers or native pointers, so the
 * declared pixel format must match the real byte layout. Some paths return null on null input or
 * on failure instead of throwing.
 */
namespace com.dormetro.windows.ImageKit
{
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media.Imaging;
    using ICImage = System.Drawing.Image;

    /// <summary>
    /// Specifies the type of image decoding to perform.
    /// </summary>
#pragma warning disable SA1649 // File name should match first type name
    public class ICImageConversion
#pragma warning restore SA1649 // File name should match first type name
    {
        /// <summary>
        /// DecodePixelFormats 所使用的解碼作業類型。
        /// </summary>
        public enum DecodePixelFormats
        {
            /// <summary>
            /// A format that has a 24 bits per pixel.
            /// </summary>
            Bgr24 = 0,

            /// <summary>
            /// A format that has a 32 bits per pixel.
            /// </summary>
            Bgr32,
        }

        /// <summary>
        /// Frees the GDI bitmap handle that GetHbitmap creates in BitmapToBitmapSource.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Copies bytes between unmanaged pointers, one Mat row at a time, in
        /// emguMatToWriteableBitmap.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, int Length);

        #region Bitmap&BitmapSource
        /// <summary>
        /// The bitmap source to bitmap.
        /// </summary>
        /// <param name="bitmapSource">The bitmap source.</param>
        /// <returns>System.Drawing.Bitmap.</returns>
        public static Bitmap BitmapSourceToBitmap(BitmapSource bitmapSource)
        {
            Bitmap bmp = null;

            if (bitmapSource != null)
            {
                BitmapData bmpData = null;
                try
                {
                    bmp = new Bitmap(bitmapSource.PixelWidth, bitmapSource.PixelHeight);
                    // The buffer is locked as 32 bits per pixel, so a 100-pixel-wide image has a
                    // stride of 400 bytes. CopyPixels copies the whole source (Int32Rect.Empty)
                    // into it without converting formats, and it throws if the buffer is too
                    // small.
                    bmpData = bmp.LockBits(new Rectangle(System.Drawing.Point.Empty, bmp.Size), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
                    bitmapSource.CopyPixels(System.Windows.Int32Rect.Empty, bmpData.Scan0, bmpData.Height * bmpData.Stride, bmpData.Stride);
                    bmp.UnlockBits(bmpData);
                    // Clearing the reference keeps the catch block from unlocking the bits a
                    // second time.
                    bmpData = null;

                    bitmapSource = null;
                }
                catch (Exception ex)
                {
                    // On any failure the exception is swallowed, the partly built bitmap is
                    // unlocked and disposed, and null is returned.
                    if (bmp != null)
                    {
                        if (bmpData != null)
                        {
                            bmp.UnlockBits(bmpData);
                        }

                        bmp.Dispose();
                        bmp = null;
                    }
                }
            }

            return bmp;
        }

        /// <summary>
        /// The bitmap source to bitmap memory.
        /// </summary>
        /// <param name="bitmapSource">The bitmap source.</param>
        /// <returns>System.Drawing.Bitmap.</returns>
        public static Bitmap BitmapSourceToBitmapMemory(BitmapSource bitmapSource)
        {
            Bitmap bmp;
            // The stream is not disposed here, because a GDI+ Bitmap built from a stream reads
            // from that stream for the bitmap's whole lifetime.
            MemoryStream outStream = new MemoryStream();
            {
                // Round-tripping through BMP encoding lets GDI+ decode the data and pick its own
                // pixel format, unlike the raw pixel copy in BitmapSourceToBitmap.
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapSource));
                enc.Save(outStream);
                bmp = new Bitmap(outStream);
            }

            return bmp;
        }

        /// <summary>
        /// The bitmap to bitmap source.
        /// </summary>
        /// <param name="bitmap">The bitmap.</param>
        /// <returns>System.Windows.Media.Imaging.BitmapSource.</returns>
        public static BitmapSource BitmapToBitmapSource(Bitmap bitmap)
        {
            // Every exception is caught below, including the ArgumentNullException thrown for a
            // null bitmap, so callers get null instead of an error.
            try
            {
                if (bitmap == null)
                {
                    throw new ArgumentNullException("bitmap");
                }

                // GetHbitmap creates a new GDI handle that the caller must free. The finally block
                // deletes it whether or not the BitmapSource is created.
                var hBitmap = bitmap.GetHbitmap();

                try
                {
                    return Imaging.CreateBitmapSourceFromHBitmap(
                        hBitmap,
                        IntPtr.Zero,
                        System.Windows.Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());
                }
                finally
                {
                    DeleteObject(hBitmap);
                }
            }
            catch (Exception e)
            {
            }

            return null;
        }
        #endregion

        /// <summary>
        /// 轉換bitmap到bitmapsoruce.
        /// </summary>
        /// <param name="bitmap">bitmap</param>
        /// <param name="pixelFormats">pixelFormats</param>
        /// <returns>System.Windows.Media.Imaging.BitmapSource.</returns>
        public static BitmapSource ConvertBitmapToBitmapSource(Bitmap bitmap, ICImageConversion.DecodePixelFormats pixelFormats)
        {
            if (bitmap != null)
            {
                // The bits are locked in the bitmap's own format, and BitmapSource.Create copies
                // them unchanged. A Format24bppRgb bitmap 10 pixels wide has a stride of 32 bytes
                // (30 rounded up to a multiple of 4), so the size passed is 32 × height.
                BitmapData bitmapData = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);

                BitmapSource bitmapSource = null;

                switch (pixelFormats)
                {
                    case ICImageConversion.DecodePixelFormats.Bgr24:
                        bitmapSource = BitmapSource.Create(
                            bitmapData.Width,
                            bitmapData.Height,
                            bitmap.HorizontalResolution,
                            bitmap.VerticalResolution,
                            System.Windows.Media.PixelFormats.Bgr24,
                            null,
                            bitmapData.Scan0,
                            bitmapData.Stride * bitmapData.Height,
                            bitmapData.Stride);
                        break;
                    case DecodePixelFormats.Bgr32:
                        bitmapSource = BitmapSource.Create(
                            bitmapData.Width,
                            bitmapData.Height,
                            bitmap.HorizontalResolution,
                            bitmap.VerticalResolution,
                            System.Windows.Media.PixelFormats.Bgr32,
                            null,
                            bitmapData.Scan0,
                            bitmapData.Stride * bitmapData.Height,
                            bitmapData.Stride);
                        break;
                    // An undefined enum value leaves the result null, but the bits are still
                    // unlocked below.
                    default:
                        break;
                }

                // Unlocking is safe at this point because BitmapSource.Create has already copied
                // the pixels out of the locked buffer.
                bitmap.UnlockBits(bitmapData);
                return bitmapSource;
            }

            return null;
        }

        /// <summary>
        /// 重新調整Bitmap的尺寸
        /// </summary>
        /// <param name="originImage">原始bitmap</param>
        /// <param name="oriwidth">原始寬度</param>
        /// <param name="oriheight">原始高度</param>
        /// <param name="width">指定尺寸 width</param>
        /// <param name="height">指定尺寸 height</param>
        /// <returns>System.Drawing.Bitmap.</returns>
        public static Bitmap resizeBitmap(Bitmap originImage, int oriwidth, int oriheight, int width, int height)
        {
            // The source rectangle starts at the origin and has the size oriwidth × oriheight, so
            // values smaller than the image crop it. With a 200×100 image, oriwidth 100, oriheight
            // 100, width 50 and height 50, the left half is scaled into a 50×50 result.
            Bitmap resizeImage = new Bitmap(width, height);
            Graphics grp = Graphics.FromImage(resizeImage);
            grp.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Default;
            grp.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            // The new bitmap uses the default 32-bit ARGB format, so clearing to Transparent
            // leaves uncovered areas fully transparent.
            grp.Clear(Color.Transparent);
            grp.DrawImage(originImage, new Rectangle(0, 0, width, height), new Rectangle(0, 0, oriwidth, oriheight), GraphicsUnit.Pixel);
            // Only the Graphics object is disposed. The caller owns the returned bitmap, and the
            // method does not dispose originImage.
            grp.Dispose();

            return resizeImage;
        }

        #region Emgu mat & BitmapSource
        /// <summary>
        /// EmguCV的mat轉為BitmapSource
        /// </summary>
        /// <param name="mat">Emgu CV的Mat</param>
        /// <returns>win mdeia的BitmapSource</returns>
        public static WriteableBitmap emguMatToWriteableBitmap(Emgu.CV.Mat mat)
        {
            // A three-channel Mat maps to Bgr24 (3 bytes per pixel). Any other channel count maps
            // to Pbgra32 (4 bytes per pixel). The resolution is fixed at 96 DPI.
            WriteableBitmap bitmap = new WriteableBitmap(
                    mat.Cols,
                    mat.Rows,
                    96,
                    96,
                    mat.NumberOfChannels == 3 ? System.Windows.Media.PixelFormats.Bgr24 : System.Windows.Media.PixelFormats.Pbgra32,
                    null);

            // The back buffer may only be written while the bitmap is locked, and AddDirtyRect
            // must also be called before Unlock.
            bitmap.Lock();
            // Only the pixel bytes of each row are copied: a 640-column Bgr24 Mat gives 1920
            // bytes. Mat.Step and BackBufferStride can include different padding, so each row is
            // addressed by its own stride.
            int rowBytes = mat.Cols * (bitmap.Format.BitsPerPixel / 8);
            for (int y = 0; y < mat.Rows; y++)
            {
                CopyMemory(bitmap.BackBuffer + (y * bitmap.BackBufferStride), mat.DataPointer + (y * mat.Step), rowBytes);
            }

            // Marks the whole image as changed so WPF redraws it after Unlock.
            bitmap.AddDirtyRect(new System.Windows.Int32Rect(0, 0, mat.Cols, mat.Rows));
            bitmap.Unlock();
            return bitmap;
        }
        #endregion
    }
}
