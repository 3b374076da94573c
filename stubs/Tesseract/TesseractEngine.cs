// Stand-in for Tesseract.TesseractEngine of the Tesseract .NET wrapper (not served): one libtesseract instance.
using System;

namespace Tesseract
{
    public class TesseractEngine : IDisposable
    {
        internal IntPtr Handle { get; private set; }
        private readonly string datapath;
        private IntPtr osdHandle;

        public PageSegMode DefaultPageSegMode { get; set; }

        // datapath: the folder holding <language>.traineddata; language: "eng", "chi_tra+eng", ...
        public TesseractEngine(string datapath, string language, EngineMode engineMode)
        {
            DefaultPageSegMode = PageSegMode.AutoOsd;
            this.datapath = datapath;
            Handle = Native.TessBaseAPICreate();
            if (Native.TessBaseAPIInit2(Handle, Native.Utf8(datapath), Native.Utf8(language), (int)engineMode) != 0)
            {
                Dispose();
                throw new InvalidOperationException("Failed to initialise tesseract engine for " + language + " in " + datapath + ".");
            }
        }

        /// <summary>
        /// Unlike the Tesseract wrapper, which throws while an earlier page is still undisposed,
        /// this stub processes a new image regardless.
        /// </summary>
        public Page Process(Pix image)
        {
            Native.TessBaseAPISetPageSegMode(Handle, (int)DefaultPageSegMode);
            Native.TessBaseAPISetImage2(Handle, image.Handle);
            return new Page(this, image);
        }

        // Orientation and script detection runs on the osd data of the same folder, as Tesseract's own --psm 0 does
        // (the language data cannot tell); false when there is none or the picture has too little text to tell.
        internal bool DetectOrientation(Pix image, out int degrees, out float confidence)
        {
            degrees = 0;
            confidence = 0;
            if (osdHandle == IntPtr.Zero)
            {
                osdHandle = Native.TessBaseAPICreate();
                if (Native.TessBaseAPIInit2(osdHandle, Native.Utf8(datapath), Native.Utf8("osd"), 0) != 0)
                {
                    Native.TessBaseAPIDelete(osdHandle);
                    osdHandle = IntPtr.Zero;
                    return false;
                }
            }
            Native.TessBaseAPISetImage2(osdHandle, image.Handle);
            bool isDetected = Native.TessBaseAPIDetectOrientationScript(osdHandle, out degrees, out confidence, out _, out _) != 0;
            Native.TessBaseAPIClear(osdHandle);
            return isDetected;
        }

        public void Dispose()
        {
            if (osdHandle != IntPtr.Zero)
            {
                Native.TessBaseAPIEnd(osdHandle);
                Native.TessBaseAPIDelete(osdHandle);
                osdHandle = IntPtr.Zero;
            }
            if (Handle != IntPtr.Zero)
            {
                Native.TessBaseAPIEnd(Handle);
                Native.TessBaseAPIDelete(Handle);
                Handle = IntPtr.Zero;
            }
        }
    }
}
