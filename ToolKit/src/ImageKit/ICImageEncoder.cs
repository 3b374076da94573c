/*
 * Supplies GDI+ encoder settings: it looks up the installed codec for an image format and builds a
 * fixed quality parameter set for saving.
 */
namespace com.dormetro.windows.ImageKit
{
    using System.Drawing.Imaging;

    /// <summary>
    /// 編碼.
    /// </summary>
    public class ICImageEncoder
    {
        #region static method
        /// <summary>
        /// 產生編碼器屬性.
        /// </summary>
        /// <param name="format">輸出格式.</param>
        /// <returns>編碼器屬性.</returns>
        public static ImageCodecInfo GetEncoderInfo(ImageFormat format)
        {
            // Searches the installed encoders one by one, comparing FormatID with format.Guid;
            // returns null when no encoder matches.
            ImageCodecInfo[] codecs = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo codec in codecs)
            {
                if (codec.FormatID == format.Guid)
                {
                    return codec;
                }
            }

            return null;
        }

        /// <summary>
        /// 格式化輸出設定.
        /// </summary>
        /// <returns>格式化.</returns>
        public static EncoderParameters EncoderParameterFormat()
        {
            Encoder encoder = Encoder.Quality;
            EncoderParameters encoderParamsTIFF = new EncoderParameters(1);
            // Holds a single Quality parameter of 98 on the 0–100 scale; only encoders that read
            // Quality, such as JPEG, make use of it.
            EncoderParameter encoderParam = new EncoderParameter(encoder, 98L);
            encoderParamsTIFF.Param[0] = encoderParam;
            return encoderParamsTIFF;
        }
        #endregion
    }
}
