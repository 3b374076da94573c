/*
 * Image and UI helpers for the visualizer. applyFilter recolours a GDI+ bitmap pixel by pixel
 * according to a filter name, and convertFilterType_to_string produces exactly those names from
 * camera filter flags. RotateFreeAndCropFill rotates a WPF bitmap by inverse mapping with bilinear
 * sampling. It writes into one cached output bitmap that every call reuses and returns. The other
 * types put radio buttons into one group, add a bindable visibility property to a button, and play
 * short sounds while dropping overlapping requests.
 */
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.Visualizer.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ookii.Dialogs.Wpf;
using System.Windows.Interop;
using System.Threading;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Drawing;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.IO;
using static com.dormetro.windows.Visualizer.MainCenterControl;

namespace com.dormetro.windows.Visualizer
{
    public static class MISC
    {
        /// <summary>
        /// Output buffer shared by every RotateFreeAndCropFill call. It is recreated only when the
        /// requested size changes, so a bitmap returned earlier is overwritten by the next call.
        /// </summary>
        static private System.Windows.Media.Imaging.WriteableBitmap bmBilinearInterpolation;
        /// <summary>
        /// Locks both bitmaps and walks the source bytes four at a time as blue, green, red, alpha.
        /// It writes the recoloured bytes into a new bitmap of the same size, then unlocks both and
        /// returns the new one. A filter name that matches no branch leaves the new bitmap
        /// unwritten.
        /// </summary>
        public static unsafe Bitmap applyFilter(Bitmap bmp, string currFilter)
        {
            var rect = new Rectangle(0, 0, bmp.Width, bmp.Height);
            // Lock original bitmap data
            BitmapData bmpData = bmp.LockBits(
                rect, ImageLockMode.ReadWrite, bmp.PixelFormat);

            IntPtr src = bmpData.Scan0;

            // Each loop indexes source and destination with the same offset, so this relies on the
            // source rows having the same four-bytes-per-pixel layout as the new bitmap.
            int length = bmpData.Stride * bmp.Height;
            Bitmap result = new Bitmap(bmp.Width, bmp.Height);

            BitmapData destBmp = result.LockBits(rect, ImageLockMode.ReadWrite, result.PixelFormat);
            IntPtr dest = destBmp.Scan0;

            byte* p;
            byte* tp;

            p = (byte*)(void*)src;
            tp = (byte*)(void*)dest;

            byte newPC;

            int length2 = length;
            if (currFilter == "bw")
            {
                // Luma uses weights .114, .587 and .299, which sum to 1, so the result fits a
                // byte. Grays above 127 become white and the rest black. Example: bytes 0, 200,
                // 100 give 0 + 117.4 + 29.9 = 147, which becomes white.
                for (int k = 0; k < length2; k += 4)
                {
                    newPC = (byte)((p[k] * 0.114) + (p[k + 1] * 0.587) + (p[k + 2] * 0.299));
                    newPC = (newPC > 127 ? (byte)255 : (byte)0);
                    tp[k] = newPC;
                    tp[k + 1] = newPC;
                    tp[k + 2] = newPC;
                    tp[k + 3] = 255;
                }
            }
            else if (currFilter == "invert_bw")
            {
                // Same luma with the test reversed: grays below 127 become white, so dark strokes
                // on light paper come out light on black.
                for (int k = 0; k < length2; k += 4)
                {
                    newPC = (byte)((p[k] * 0.114) + (p[k + 1] * 0.587) + (p[k + 2] * 0.299));
                    newPC = (newPC < 127 ? (byte)255 : (byte)0);
                    tp[k] = newPC;
                    tp[k + 1] = newPC;
                    tp[k + 2] = newPC;
                    tp[k + 3] = 255;
                }
            }
            else if (currFilter == "invert")
            {
                // Works byte by byte: colour bytes become 255 minus their value (30 becomes 225),
                // and every fourth byte, the alpha, is set to 255.
                for (int i = 0; i < length2; i++)
                {
                    if (i % 4 != 3)
                    {
                        tp[i] = (byte)(255 - p[i]);
                    }
                    else
                    {
                        tp[i] = 255;
                    }
                }
            }
            else if (currFilter == "grayScale")
            {
                for (int k = 0; k < length2; k += 4)
                {
                    newPC = (byte)((p[k] * 0.114) + (p[k + 1] * 0.587) + (p[k + 2] * 0.299));
                    tp[k] = newPC;
                    tp[k + 1] = newPC;
                    tp[k + 2] = newPC;
                    tp[k + 3] = 255;
                }
            }
            else if (currFilter == "whiteOnBlue")
            {
                for (int k = 0; k < length2; k += 4)
                {
                    newPC = (byte)((p[k] * 0.114) + (p[k + 1] * 0.587) + (p[k + 2] * 0.299));

                    // Min(255, …) leaves the byte unchanged, and ~ on a byte gives 255 minus it.
                    // Gray 200 becomes 55, so the pixel is blue 255, green 55, red 55, a dark
                    // blue, while gray 0 turns white.
                    newPC = (byte)(~(byte)(Math.Min(255, (int)newPC)));
                    tp[k] = (byte)255;
                    tp[k + 1] = newPC;
                    tp[k + 2] = newPC;
                    tp[k + 3] = 255;
                }
            }
            else if (currFilter == "yellowOnBlue")
            {
                for (int k = 0; k < length2; k += 4)
                {
                    newPC = (byte)((p[k] * 0.114) + (p[k + 1] * 0.587) + (p[k + 2] * 0.299));

                    // Brightens by 30, capped at 255, then inverts. Gray 200 goes to 230 and then
                    // 25, a dark pixel over blue 90. Gray 20 goes to 50 and then 205, giving green
                    // and red of 205, a yellow.
                    newPC = (byte)(~(byte)(Math.Min(255, newPC + 30)));
                    tp[k] = (byte)(255 - 165);
                    tp[k + 1] = newPC;
                    tp[k + 2] = newPC;
                    tp[k + 3] = 255;
                }
            }
            else if (currFilter == "yellowOnBlack")
            {
                for (int k = 0; k < length2; k += 4)
                {
                    newPC = (byte)((p[k] * 0.114) + (p[k + 1] * 0.587) + (p[k + 2] * 0.299));

                    newPC = (byte)(~(byte)(Math.Min(255, newPC + 30)));
                    tp[k] = 0;
                    tp[k + 1] = newPC;
                    tp[k + 2] = newPC;
                    tp[k + 3] = 255;
                }
            }
            else if (currFilter == "redOnBlack")
            {
                for (int k = 0; k < length2; k += 4)
                {
                    newPC = (byte)((p[k] * 0.114) + (p[k + 1] * 0.587) + (p[k + 2] * 0.299));

                    // Adding 90 before capping means any gray of 165 or more inverts to 0 (black),
                    // while gray 20 gives 255 − 110 = 145 in the red byte alone.
                    newPC = (byte)(~(byte)(Math.Min(255, newPC + 200 - 110)));
                    tp[k] = 0;
                    tp[k + 1] = 0;
                    tp[k + 2] = newPC;
                    tp[k + 3] = 255;
                }
            }
            else if (currFilter == "sepia")
            {
                for (int k = 0; k < length2; k += 4)
                {
                    // Each output byte is a weighted sum of the three input bytes, capped at 255
                    // because these weights add to more than 1. Example: input bytes all 100 give
                    // 93, 120 and 135.
                    float R = p[k];
                    float G = p[k + 1];
                    float B = p[k + 2];
                    tp[k] = (byte)(Math.Min((R * .131) + (G * .534) + (B * .272), 255));
                    tp[k + 1] = (byte)(Math.Min((R * .168) + (G * .686) + (B * .349), 255));
                    tp[k + 2] = (byte)(Math.Min((R * .189) + (G * .769) + (B * .393), 255));
                    tp[k + 3] = 255;
                }
            }

            bmp.UnlockBits(bmpData);
            result.UnlockBits(destBmp);
            return result;
        }

        /// <summary>
        /// Sets every direct RadioButton child's GroupName to the same new GUID, so they form one
        /// exclusive group that cannot share a name with any other panel's group. Other children
        /// and nested radio buttons are left alone.
        /// </summary>
        public static void unifyGroupChildName(Panel panel)
        {
            string groupName = Guid.NewGuid().ToString();
            foreach (object obj in panel.Children)
            {
                if (obj is RadioButton)
                {
                    (obj as RadioButton).GroupName = groupName;
                }
            }
        }

        /// <summary>
        /// Output order follows these checks, not the input order. Each name appears at most once,
        /// and a flag with no branch here is dropped.
        /// </summary>
        public static List<string> convertFilterType_to_string(List<ICCamera.FilterType> enabledFilters)
        {
            List<string> cvtFilter_List = new List<string>();
            if (enabledFilters.Contains(ICCamera.FilterType.BW))
            {
                cvtFilter_List.Add("bw");
            }
            if (enabledFilters.Contains(ICCamera.FilterType.INVERTED_BW))
            {
                cvtFilter_List.Add("invert_bw");
            }
            if (enabledFilters.Contains(ICCamera.FilterType.RED_ON_BLACK))
            {
                cvtFilter_List.Add("redOnBlack");
            }
            if (enabledFilters.Contains(ICCamera.FilterType.YELLOW_OVER_BLACK))
            {
                cvtFilter_List.Add("yellowOnBlack");
            }
            if (enabledFilters.Contains(ICCamera.FilterType.YELLOW_OVER_BLUE))
            {
                cvtFilter_List.Add("yellowOnBlue");
            }
            if (enabledFilters.Contains(ICCamera.FilterType.WHITE_OVER_BLUE))
            {
                cvtFilter_List.Add("whiteOnBlue");
            }
            if (enabledFilters.Contains(ICCamera.FilterType.INVERT))
            {
                cvtFilter_List.Add("invert");
            }
            if (enabledFilters.Contains(ICCamera.FilterType.GRAY_SCALE))
            {
                cvtFilter_List.Add("grayScale");
            }
            if (enabledFilters.Contains(ICCamera.FilterType.SEPIA))
            {
                cvtFilter_List.Add("sepia");
            }
            return cvtFilter_List;
        }
        /// <summary>
        /// Rotates bmp about its centre, counterclockwise on screen by angle1 degrees. For each
        /// destination pixel, the offset from the destination centre is rotated back into the
        /// source and the four nearest source pixels are sampled. With crop false, the output takes
        /// the size of the rectangle MathAPI returns for angle1 − 180; with crop true, it keeps the
        /// source size.
        /// </summary>
        public static unsafe WriteableBitmap RotateFreeAndCropFill(WriteableBitmap bmp, double angle1, bool crop)
        {
            var angle2 = 360 - angle1;
            var innerCropRect = MathAPI.BiggestInnerRectAfterRotate_method2_f(
                    new Rect(0d, 0d,
                        bmp.PixelWidth,
                        bmp.PixelHeight), angle1 - 180);

            // Equals (angle1 − 360) in radians, the same turn as angle1. Example: angle1 = 90
            // gives angle2 = 270 and theta = −3π/2, which is +π/2 modulo a full turn.
            var theta = -1.0 * Math.PI / 180 * angle2;

            using (var src = bmp.GetBitmapContext(ReadWriteMode.ReadOnly))
            {
                var w1 = src.Width;
                var h1 = src.Height;
                int w2, h2;
                if (!crop)
                {
                    w2 = (int)innerCropRect.Width;
                    h2 = (int)innerCropRect.Height;
                }
                else
                {
                    w2 = w1;
                    h2 = h1;
                }

                // Integer centres, so odd sizes round down: a width of 101 gives 50.
                var cx1 = w1 / 2;
                var cy1 = h1 / 2;
                var cx2 = w2 / 2;
                var cy2 = h2 / 2;

                // Width and Height are in device-independent units; they equal pixels here because
                // the cache is created at 96 dpi.
                if (bmBilinearInterpolation == null || bmBilinearInterpolation.Width != w2 || bmBilinearInterpolation.Height != h2)
                {
                    bmBilinearInterpolation = new WriteableBitmap(w2, h2, 96, 96, System.Windows.Media.PixelFormats.Pbgra32, null);
                }

                using (var dst = bmBilinearInterpolation.GetBitmapContext())
                {
                    var pdst = dst.Pixels;
                    var psrc = src.Pixels;
                    var stridesrc = src.Width;
                    double determination;

                    for (var yy = 0; yy < h2; ++yy)
                    {
                        for (var xx = 0; xx < w2; ++xx)
                        {
                            // y is flipped to point up, so angles run counterclockwise as seen on
                            // screen.
                            var xc = xx - cx2;
                            var yc = cy2 - yy;
                            var rr = Math.Sqrt(xc * xc + yc * yc);

                            // On the vertical axis the angle is set directly, 1.5π below the
                            // centre and 0.5π above it. The exact centre copies the source centre
                            // pixel because its radius is 0.
                            if (xc == 0)
                            {
                                if (yc == 0)
                                {
                                    pdst[yy * w2 + xx] = psrc[cy1 * stridesrc + cx1];
                                    continue;
                                }
                                else if (yc < 0)
                                {
                                    determination = 1.5 * Math.PI;
                                }
                                else
                                {
                                    determination = 0.5 * Math.PI;
                                }
                            }
                            else
                            {
                                determination = Math.Atan2(yc, xc);
                            }

                            // The source point has the same radius, with its angle reduced by
                            // theta.
                            determination = determination - theta;

                            var xx1 = rr * Math.Cos(determination);
                            var yy1 = rr * Math.Sin(determination);

                            xx1 = xx1 + cx1;
                            yy1 = cy1 - yy1;

                            var xx1f = (int)Math.Floor(xx1);
                            var yy1f = (int)Math.Floor(yy1);
                            var xx1c = (int)Math.Ceiling(xx1);
                            var yy1c = (int)Math.Ceiling(yy1);

                            // All four neighbours must lie inside the source. Otherwise the pixel
                            // becomes 0, transparent black, which fills the corners.
                            if (xx1f >= 0 && xx1c >= 0 && xx1f < w1 && xx1c < w1 && yy1f >= 0 && yy1c >= 0 && yy1f < h1 && yy1c < h1)
                            {
                                // Example: xx1 = 10.25 uses columns 10 and 11 with u = 0.25, so
                                // each row takes 75% of the left pixel and 25% of the right. The
                                // two rows are then blended by w. A whole coordinate has equal
                                // floor and ceiling and a weight of 0.
                                var u = xx1 - xx1f;
                                var w = yy1 - yy1f;
                                var pc1 = psrc[yy1f * stridesrc + xx1f];
                                var pc2 = psrc[yy1f * stridesrc + xx1c];
                                var pc3 = psrc[yy1c * stridesrc + xx1f];
                                var pc4 = psrc[yy1c * stridesrc + xx1c];

                                //blue
                                var t1b = (1 - u) * ((pc1 >> 0) & 0xFF) + u * ((pc2 >> 0) & 0xFF);
                                var t2b = (1 - u) * ((pc3 >> 0) & 0xFF) + u * ((pc4 >> 0) & 0xFF);

                                //green
                                var t1g = (1 - u) * ((pc1 >> 8) & 0xFF) + u * ((pc2 >> 8) & 0xFF);
                                var t2g = (1 - u) * ((pc3 >> 8) & 0xFF) + u * ((pc4 >> 8) & 0xFF);

                                //red
                                var t1r = (1 - u) * ((pc1 >> 16) & 0xFF) + u * ((pc2 >> 16) & 0xFF);
                                var t2r = (1 - u) * ((pc3 >> 16) & 0xFF) + u * ((pc4 >> 16) & 0xFF);

                                //alpha
                                var t1a = (1 - u) * ((pc1 >> 24) & 0xFF) + u * ((pc2 >> 24) & 0xFF);
                                var t2a = (1 - u) * ((pc3 >> 24) & 0xFF) + u * ((pc4 >> 24) & 0xFF);

                                var cb = (int)Math.Round((1 - w) * t1b + w * t2b);
                                var cg = (int)Math.Round((1 - w) * t1g + w * t2g);
                                var cr = (int)Math.Round((1 - w) * t1r + w * t2r);
                                var ca = (int)Math.Round((1 - w) * t1a + w * t2a);

                                if (cb < 0)
                                    cb = 0;

                                if (cb > 255)
                                    cb = 255;

                                if (cg < 0)
                                    cg = 0;

                                if (cg > 255)
                                    cg = 255;

                                if (cr < 0)
                                    cr = 0;

                                if (cr > 255)
                                    cr = 255;

                                if (ca < 0)
                                    ca = 0;

                                if (ca > 255)
                                    ca = 255;

                                // Packs channels as Pbgra32: red in bits 16–23, green in bits
                                // 8–15, blue in bits 0–7, with alpha forced to 255. Every
                                // in-bounds output pixel is therefore opaque.
                                pdst[yy * w2 + xx] = (255 << 24) | ((byte)cr << 16) | ((byte)cg << 8) | ((byte)cb);
                            }
                            else
                            {
                                pdst[yy * w2 + xx] = 0;
                            }
                        }
                    }
                    // The using blocks release both bitmap contexts as the method exits. The same
                    // object is returned on later calls.
                    return bmBilinearInterpolation;
                }
            }
        }

    }

    /// <summary>
    /// Button with a dependency property, withCircleVisibility, that defaults to Collapsed and that
    /// styles and bindings can set or read.
    /// </summary>
    public class MyFuncImageBtn : Button
    {
        public static readonly DependencyProperty withCircleVisibilityProperty = DependencyProperty.Register("withCircleVisibility", typeof(Visibility), typeof(MyFuncImageBtn), new PropertyMetadata(System.Windows.Visibility.Collapsed));
        public Visibility withCircleVisibility
        {
            get { return (Visibility)GetValue(withCircleVisibilityProperty); }
            set { SetValue(withCircleVisibilityProperty, value); }
        }
    }

    public class PlaySound
    {
        /// <summary>
        /// Shared by all calls; while it is true, new requests are dropped rather than queued.
        /// </summary>
        private static bool isPlaying = false;
        /// <summary>
        /// async void, so callers cannot await it. The flag stays set for a fixed 500 ms after Play
        /// starts, not for the sound's real length, and the player is disposed after that delay.
        /// </summary>
        public static async void playSound(string type)
        {
            if (!isPlaying)
            {
                isPlaying = true;
                System.Media.SoundPlayer player = new System.Media.SoundPlayer();
                if (type == "shutter")
                {
                    player.Stream =Properties.Resources.Camera_Shutter_shorter;
                }
                else if (type == "focusBegin")
                {
                    player.Stream = Properties.Resources.Focus_Beginning;
                }
                else if (type == "focusEnd")
                {
                    player.Stream = Properties.Resources.Focus_End;
                }
                else if (type == "timerTick")
                {
                    // timerTick plays nothing: it releases the player and the flag at once.
                    player.Dispose();
                    isPlaying = false;
                    return;
                }
                player.Play();
                await Task.Delay(500);
                player.Dispose();
                isPlaying = false;
            }
        }
    }
}
