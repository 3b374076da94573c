// Stand-in for the Tesseract .NET wrapper (not served): the C API of Debian's libtesseract5 (apt libtesseract5,
// libtesseract-dev) and liblept5 that the wrapper's classes hand on to.
using System;
using System.Runtime.InteropServices;

namespace Tesseract
{
    internal static class Native
    {
        /// <summary>
        /// Only these Linux sonames load, so elsewhere, such as on Windows, calls throw
        /// DllNotFoundException; the .NET wrapper loads native libraries it ships with.
        /// </summary>
        private const string TesseractLibrary = "libtesseract.so.5";
        private const string LeptonicaLibrary = "liblept.so.5";

        [DllImport(TesseractLibrary)]
        internal static extern IntPtr TessBaseAPICreate();

        [DllImport(TesseractLibrary)]
        internal static extern void TessBaseAPIDelete(IntPtr handle);

        [DllImport(TesseractLibrary)]
        internal static extern void TessBaseAPIEnd(IntPtr handle);

        [DllImport(TesseractLibrary)]
        internal static extern int TessBaseAPIInit2(IntPtr handle, byte[] datapath, byte[] language, int oem);

        [DllImport(TesseractLibrary)]
        internal static extern void TessBaseAPISetPageSegMode(IntPtr handle, int mode);

        [DllImport(TesseractLibrary)]
        internal static extern void TessBaseAPISetImage2(IntPtr handle, IntPtr pix);

        [DllImport(TesseractLibrary)]
        internal static extern int TessBaseAPIRecognize(IntPtr handle, IntPtr monitor);

        [DllImport(TesseractLibrary)]
        internal static extern IntPtr TessBaseAPIGetUTF8Text(IntPtr handle);

        [DllImport(TesseractLibrary)]
        internal static extern int TessBaseAPIDetectOrientationScript(IntPtr handle, out int orientDegrees, out float orientConfidence,
            out IntPtr scriptName, out float scriptConfidence);

        [DllImport(TesseractLibrary)]
        internal static extern void TessBaseAPIClear(IntPtr handle);

        [DllImport(TesseractLibrary)]
        internal static extern void TessDeleteText(IntPtr text);

        [DllImport(LeptonicaLibrary)]
        internal static extern IntPtr pixRead(byte[] filename);

        [DllImport(LeptonicaLibrary)]
        internal static extern IntPtr pixRotateOrth(IntPtr pix, int quads);

        [DllImport(LeptonicaLibrary)]
        internal static extern void pixDestroy(ref IntPtr pix);

        // a NUL-terminated UTF-8 string for a const char* parameter
        internal static byte[] Utf8(string text)
        {
            return text == null ? null : System.Text.Encoding.UTF8.GetBytes(text + "\0");
        }

        // takes a char* the library allocated, frees it with TessDeleteText
        internal static string TakeUtf8(IntPtr text)
        {
            if (text == IntPtr.Zero)
            {
                return null;
            }
            try
            {
                int length = 0;
                while (Marshal.ReadByte(text, length) != 0)
                {
                    length++;
                }
                byte[] bytes = new byte[length];
                Marshal.Copy(text, bytes, 0, length);
                return System.Text.Encoding.UTF8.GetString(bytes);
            }
            finally
            {
                TessDeleteText(text);
            }
        }
    }
}
