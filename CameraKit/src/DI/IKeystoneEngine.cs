using System;

namespace com.dormetro.windows.CameraKit.DI
{
    /// <summary>
    /// Hands a keystone-corrected BGRA frame (size = 4 * w * h) back to ICCameraStreamProxy.
    /// </summary>
    public delegate void ProcessCallback(IntPtr pBitmap, int size, int frameWidth, int frameHeight);

    /// <summary>
    /// A keystone engine the program supplies (ICCameraStreamProxy.m_NewKeystoneEngineCallback): it corrects the frames
    /// of a camera whose vertical/horizontal tilt is set and hands them on through its ProcessCallback.
    /// </summary>
    public interface IKeystoneEngine
    {
        void Start();

        void Stop();

        void Process(IntPtr pbitmap, int frameWidth, int frameHeight, int cameraVerticalTilt, int cameraHorizontalTilt);

        /// <summary>
        /// Corrected frames come back through the callback registered here; its buffer holds 4 *
        /// width * height BGRA bytes, e.g. 1920 * 1080 * 4 = 8294400.
        /// </summary>
        void SetProcessCallback(ProcessCallback callback);
    }
}
