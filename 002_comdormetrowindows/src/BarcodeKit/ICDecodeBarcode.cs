namespace com.dormetro.windows.BarcodeKit
{
    using System.Collections.Generic;
    using System.Drawing;
    using ZXing;

    /// <summary>
    /// ICDecodeBarcode: reads the code in a picture with ZXing.Net.
    /// </summary>
    public class ICDecodeBarcode
    {
        /// <summary>
        /// Decodes the barcode (isQRCode false: the one-dimensional formats) or the QR code (isQRCode true) in the picture.
        /// </summary>
        /// <param name="sourceBitmap">The picture.</param>
        /// <param name="isQRCode">true for a QR code, false for a barcode.</param>
        /// <param name="result">The text read, or an empty string.</param>
        public static void BarcodeDecode(Bitmap sourceBitmap, bool isQRCode, out string result)
        {
            BarcodeReader reader = new BarcodeReader();
            reader.Options.TryHarder = true;
            reader.Options.PossibleFormats = new List<BarcodeFormat>
            {
                isQRCode ? BarcodeFormat.QR_CODE : BarcodeFormat.All_1D
            };

            Result decoded = reader.Decode(sourceBitmap);
            result = decoded == null ? string.Empty : decoded.Text;
        }
    }
}
