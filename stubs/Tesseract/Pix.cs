// Stand-in for Tesseract.Pix of the Tesseract .NET wrapper (not served): a Leptonica image.
using System;
using System.IO;

namespace Tesseract
{
    public class Pix : IDisposable
    {
        private IntPtr handle;

        internal IntPtr Handle
        {
            get { return handle; }
        }

        private Pix(IntPtr handle)
        {
            this.handle = handle;
        }

        public static Pix LoadFromFile(string filename)
        {
            IntPtr handle = Native.pixRead(Native.Utf8(filename));
            if (handle == IntPtr.Zero)
            {
                throw new IOException("Failed to load image '" + filename + "'.");
            }
            return new Pix(handle);
        }

        // clockwise by angleInRadians, which the callers give in whole quarter turns (the picture's sides swap)
        public Pix Rotate(float angleInRadians, RotationMethod method, RotationFill fillColor)
        {
            int quarterTurns = (int)Math.Round(angleInRadians / (Math.PI / 2));
            IntPtr rotated = Native.pixRotateOrth(handle, ((quarterTurns % 4) + 4) % 4);
            if (rotated == IntPtr.Zero)
            {
                throw new InvalidOperationException("Failed to rotate the image.");
            }
            return new Pix(rotated);
        }

        public void Dispose()
        {
            if (handle != IntPtr.Zero)
            {
                Native.pixDestroy(ref handle);
                handle = IntPtr.Zero;
            }
        }
    }
}
