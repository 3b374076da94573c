// Stand-in for Tesseract.Page of the Tesseract .NET wrapper (not served): the image an engine was given.
using System;

namespace Tesseract
{
    public class Page : IDisposable
    {
        private readonly TesseractEngine engine;
        private readonly Pix image;
        private bool isRecognized;

        internal Page(TesseractEngine engine, Pix image)
        {
            this.engine = engine;
            this.image = image;
        }

        // The page's orientation from Tesseract's orientation and script detection, which needs osd.traineddata
        // beside the language data; without it (or without enough text to tell) the page counts as upright.
        public void DetectBestOrientation(out Orientation orientation, out float confidence)
        {
            int degrees;
            if (!engine.DetectOrientation(image, out degrees, out confidence))
            {
                degrees = 0;
                confidence = 0;
            }
            degrees = ((degrees % 360) + 360) % 360;
            if (degrees > 315 || degrees <= 45)
            {
                orientation = Orientation.PageUp;
            }
            else if (degrees <= 135)
            {
                orientation = Orientation.PageRight;
            }
            else if (degrees <= 225)
            {
                orientation = Orientation.PageDown;
            }
            else
            {
                orientation = Orientation.PageLeft;
            }
        }

        public string GetText()
        {
            if (!isRecognized)
            {
                isRecognized = true;
                if (Native.TessBaseAPIRecognize(engine.Handle, IntPtr.Zero) != 0)
                {
                    throw new InvalidOperationException("Failed to recognise the image.");
                }
            }
            return Native.TakeUtf8(Native.TessBaseAPIGetUTF8Text(engine.Handle));
        }

        public void Dispose()
        {
            if (engine.Handle != IntPtr.Zero)
            {
                Native.TessBaseAPIClear(engine.Handle);
            }
        }
    }
}
