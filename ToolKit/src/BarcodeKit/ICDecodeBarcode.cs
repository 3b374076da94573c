namespace com.dormetro.windows.BarcodeKit
{
    using System.Drawing;
    using ZXing;

    /// <summary>
    /// ICDecodeBarcode: reads the barcode or QR code in a picture with ZXing.Net.
    /// </summary>
    public class ICDecodeBarcode
    {
        /// <summary>
        /// Decodes the code in the picture, of any format ZXing reads.
        /// </summary>
        /// <param name="sourceBitmap">The picture.</param>
        /// <param name="tryHarder">true to spend more time looking for the code.</param>
        /// <param name="result">The text read, or an empty string.</param>
        public static void BarcodeDecode(Bitmap sourceBitmap, bool tryHarder, out string result)
        {
            BarcodeReader reader = new BarcodeReader();
            reader.Options.TryHarder = tryHarder;

            Result decoded = reader.Decode(sourceBitmap);
            // Decode returns null when no code is found, so the result is never null.
            result = decoded == null ? string.Empty : decoded.Text;
        }
    }
}
