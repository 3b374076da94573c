using com.dormetro.windows.CameraKit.DI;
using System;
using System.Timers;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using System.Runtime.InteropServices;

namespace DalriRia
{
    /// <summary>
    /// Process keeps only the latest frame. A 30 ms timer warps that frame and passes it to the
    /// callback, and frames between ticks are overwritten.
    /// </summary>
    public sealed class DORMETROKeystoneEngine : IKeystoneEngine
    {
        private int g_topPercent;
        private int g_leftPercent;
        private int g_frameWidth;
        private int g_frameHeight;
        byte[] imgByteArray;
        Timer keystoneApplyTimer;
        Emgu.CV.Mat resized_scanDocResult_img = null;
        bool isRunningApplyKeystone = false;
        Image<Bgra, Byte> img2 = null;
        byte[] afterKeystoneImg_byteArray = null;
        IntPtr afterKeystoneImg_byteArray_ptr = IntPtr.Zero;

        public void Start()
        {
        }

        public void Stop()
        {
            if (keystoneApplyTimer != null)
            {
                keystoneApplyTimer.Stop();
                keystoneApplyTimer = null;
            }

            imgByteArray = null;
            afterKeystoneImg_byteArray = null;
        }

        /// <summary>
        /// pbitmap must hold 4 bytes per pixel. A 1920x1080 frame is 8,294,400 bytes. The buffer is
        /// reallocated only when that size changes.
        /// </summary>
        public void Process(IntPtr pbitmap, int frameWidth, int frameHeight, int cameraVerticalTilt, int cameraHorizontalTilt)
        {
            if (imgByteArray == null || imgByteArray.Length != 4 * frameWidth * frameHeight)
            {
                imgByteArray = null;
                imgByteArray = new byte[4 * frameWidth * frameHeight];
            }

            // 把 pbitmap address 開始的 4 * frameWidth * frameHeight 資料存到 imgByteArray 中
            Marshal.Copy(pbitmap, imgByteArray, 0, 4 * frameWidth * frameHeight);

            // Tilts are percentages of the frame size, applied on the next timer tick.
            g_topPercent = cameraVerticalTilt;
            g_leftPercent = cameraHorizontalTilt;
            g_frameWidth = frameWidth;
            g_frameHeight = frameHeight;

            // Created on the first frame only. Stop sets it to null, so the next Process starts a
            // new timer.
            if (keystoneApplyTimer == null)
            {
                keystoneApplyTimer = new Timer(30);
                keystoneApplyTimer.Elapsed += KeystoneApplyTimer_Elapsed;
                isRunningApplyKeystone = false;
                keystoneApplyTimer.AutoReset = true;
                keystoneApplyTimer.Enabled = true;
            }
        }

        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        static extern void CopyMemory(IntPtr Destination, IntPtr Source, int Length);


        private void KeystoneApplyTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                if (resized_scanDocResult_img == null)
                    resized_scanDocResult_img = new Emgu.CV.Mat();

                // Elapsed can fire while the previous tick is still running. A tick that finds the
                // flag set returns at once.
                if (isRunningApplyKeystone == false)
                    isRunningApplyKeystone = true;
                else
                    return;

                // Corners are in the order top-left, top-right, bottom-left, bottom-right. warpEX
                // sorts them again.
                System.Drawing.Point[] ffff = new System.Drawing.Point[4];
                ffff[0] = new System.Drawing.Point(0, 0);
                ffff[1] = new System.Drawing.Point(g_frameWidth, 0);
                ffff[2] = new System.Drawing.Point(0, g_frameHeight);
                ffff[3] = new System.Drawing.Point(g_frameWidth, g_frameHeight);

                // For a 1000x800 frame at +10, the top corners move in to x=100 and x=900, and the
                // bottom corners rise to y=720. At -10, the bottom corners move in and the top
                // corners drop to y=80.
                if (g_topPercent > 0)
                {
                    ffff[0].X += (int)(g_frameWidth * ((float)g_topPercent / 100));
                    ffff[1].X -= (int)(g_frameWidth * ((float)g_topPercent / 100));
                    ffff[2].Y -= (int)(g_frameHeight * ((float)g_topPercent / 100));
                    ffff[3].Y -= (int)(g_frameHeight * ((float)g_topPercent / 100));
                }
                else
                {
                    ffff[2].X -= (int)(g_frameWidth * ((float)g_topPercent / 100));
                    ffff[3].X += (int)(g_frameWidth * ((float)g_topPercent / 100));
                    ffff[0].Y -= (int)(g_frameHeight * ((float)g_topPercent / 100));
                    ffff[1].Y -= (int)(g_frameHeight * ((float)g_topPercent / 100));
                }

                // The horizontal tilt moves the corners the same way, but on the left and right
                // edges. It is added on top of the vertical shift.
                if (g_leftPercent > 0)
                {
                    ffff[0].Y += (int)(g_frameHeight * ((float)g_leftPercent / 100));
                    ffff[2].Y -= (int)(g_frameHeight * ((float)g_leftPercent / 100));
                    ffff[1].X -= (int)(g_frameWidth * ((float)g_leftPercent / 100));
                    ffff[3].X -= (int)(g_frameWidth * ((float)g_leftPercent / 100));
                }
                else
                {
                    ffff[1].Y -= (int)(g_frameHeight * ((float)g_leftPercent / 100));
                    ffff[3].Y += (int)(g_frameHeight * ((float)g_leftPercent / 100));
                    ffff[0].X -= (int)(g_frameWidth * ((float)g_leftPercent / 100));
                    ffff[2].X -= (int)(g_frameWidth * ((float)g_leftPercent / 100));
                }

                VectorOfPoint rectbeforeAfter = new VectorOfPoint();
                rectbeforeAfter.Push(ffff);


                if (img2 == null || img2.Width != g_frameWidth || img2.Height != g_frameHeight)
                {
                    img2 = new Image<Bgra, byte>(g_frameWidth, g_frameHeight);
                }

                img2.Bytes = imgByteArray;

                UMat srcMat = img2.ToUMat();
                // The warp's size comes from the lengths of the quad's edges, so it can differ
                // from the frame; it is resized back below.
                Emgu.CV.Mat dstMat2 = RectangleDetection.warpEX(srcMat, rectbeforeAfter, 0, 0);

                srcMat.Dispose();

                try
                {
                    if (afterKeystoneImg_byteArray == null || afterKeystoneImg_byteArray.Length != 4 * g_frameWidth * g_frameHeight)
                    {
                        afterKeystoneImg_byteArray = null;
                        afterKeystoneImg_byteArray = new byte[4 * g_frameWidth * g_frameHeight];
                    }

                    // Reused across ticks and replaced only when the frame size changes. The
                    // callback gets this pointer, and the next tick overwrites it.
                    if (unmanagedPointer == IntPtr.Zero || unmanagedPointerLength != afterKeystoneImg_byteArray.Length)
                    {
                        if (unmanagedPointer != IntPtr.Zero)
                            Marshal.FreeHGlobal(unmanagedPointer);
                        unmanagedPointer = Marshal.AllocHGlobal(afterKeystoneImg_byteArray.Length);
                        unmanagedPointerLength = afterKeystoneImg_byteArray.Length;
                    }

                    // The copy is exactly 4 * width * height bytes, so the warp is resized to the
                    // frame size first.
                    if (dstMat2.Width != g_frameWidth || dstMat2.Height != g_frameHeight)
                    {
                        System.Drawing.Size resizeScanDocSize = new System.Drawing.Size(g_frameWidth, g_frameHeight);
                        Emgu.CV.CvInvoke.Resize(dstMat2, resized_scanDocResult_img, resizeScanDocSize);

                        afterKeystoneImg_byteArray_ptr = resized_scanDocResult_img.GetDataPointer();
                        CopyMemory(unmanagedPointer, afterKeystoneImg_byteArray_ptr, afterKeystoneImg_byteArray.Length);
                    }
                    else
                    {
                        afterKeystoneImg_byteArray_ptr = dstMat2.GetDataPointer();
                        CopyMemory(unmanagedPointer, afterKeystoneImg_byteArray_ptr, afterKeystoneImg_byteArray.Length);
                    }



                    // Runs on the timer's thread with the pointer, the byte length and the frame
                    // size.
                    m_ProcessCallback?.Invoke(unmanagedPointer, 4 * g_frameWidth * g_frameHeight, g_frameWidth, g_frameHeight);
                }
                catch (Exception ee)
                {
                }
                dstMat2.Dispose();
            }
            catch (Exception)
            {
            }
            // Reached even after an exception, because both catches fall through, so later ticks
            // are not blocked.
            isRunningApplyKeystone = false;
        }

        com.dormetro.windows.CameraKit.DI.ProcessCallback m_ProcessCallback;
        IntPtr unmanagedPointer;
        int unmanagedPointerLength;
        public void SetProcessCallback(com.dormetro.windows.CameraKit.DI.ProcessCallback callback)
        {
            m_ProcessCallback = callback;
        }

    }
}
