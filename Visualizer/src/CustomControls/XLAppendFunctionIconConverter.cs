/*
 * Maps a function icon type to the pack URI of its PNG in the Impaired asset folder, for use as an
 * image source in bindings. A base folder string is extended with one file name for each supported
 * type. Any other type returns null, so the bound element gets no image from this converter.
 * ConvertBack is not supported.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using com.dormetro.windows.CustomControlKit;
namespace com.dormetro.windows.Visualizer.CustomControls
{
    public class XLAppendFunctionIconConverter : IValueConverter
    {
        #region IValueConverter Members
        /// <summary>
        /// Parses the bound value by name, ignoring case. An undefined name throws
        /// ArgumentException, and a null value throws before the switch is reached.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Pack URI prefix for resources compiled into the Visualizer assembly; each case
            // appends only the file name.
            var folderPath = "/Visualizer;component/Assets/Impaired/";
            switch ((ICFunctionIconMode.FunctionIconType)Enum.Parse(typeof(ICFunctionIconMode.FunctionIconType), value.ToString(), true))
            {
                case ICFunctionIconMode.FunctionIconType.CUSTOM_VIEW:
                    // For CUSTOM_VIEW the result is
                    // "/Visualizer;component/Assets/Impaired/record_snapshot.png".
                    folderPath += string.Format("{0}.png", "record_snapshot");
                    break;
                // Unlike the tooltip converter, the plain and on states here each get their own
                // image, so a toggle changes the icon as well as the text.
                case ICFunctionIconMode.FunctionIconType.CLOSE_PAUSE:
                    folderPath += string.Format("{0}.png", "record_pause");
                    break;
                case ICFunctionIconMode.FunctionIconType.CLOSE_PAUSE_ON:
                    folderPath += string.Format("{0}.png", "record_pause_on");
                    break;
                case ICFunctionIconMode.FunctionIconType.BROADCAST_LINK:
                    folderPath += string.Format("{0}.png", "link");
                    break;
                case ICFunctionIconMode.FunctionIconType.TTS_LANGUAGE:
                    folderPath += string.Format("{0}.png", "tts_language");
                    break;
                case ICFunctionIconMode.FunctionIconType.ASPECTRATIO:
                    folderPath += string.Format("{0}.png", "ratio");
                    break;
                case ICFunctionIconMode.FunctionIconType.AUTO_CROP_ON:
                    folderPath += string.Format("{0}.png", "catch_off");
                    break;
                case ICFunctionIconMode.FunctionIconType.AUTO_CROP_OFF:
                    folderPath += string.Format("{0}.png", "catch");
                    break;
                case ICFunctionIconMode.FunctionIconType.RECORD_PDF_ON:
                    folderPath += string.Format("{0}.png", "pdf");
                    break;
                case ICFunctionIconMode.FunctionIconType.RECORD_PDF_ACTIVE:
                    folderPath += string.Format("{0}.png", "pdf_active");
                    break;
                case ICFunctionIconMode.FunctionIconType.stop_export:
                    folderPath += string.Format("{0}.png", "fps");
                    break;
                case ICFunctionIconMode.FunctionIconType.AUDIO_ON:
                    folderPath += string.Format("{0}.png", "microphone_on");
                    break;
                case ICFunctionIconMode.FunctionIconType.AUDIO_OFF:
                    folderPath += string.Format("{0}.png", "microphone_off");
                    break;
                // Annotation, pen and eraser each have a plain image and an image with the _on
                // suffix, chosen by the toggled state.
                case ICFunctionIconMode.FunctionIconType.ANNOTATION:
                    folderPath += string.Format("{0}.png", "drawing");
                    break;
                case ICFunctionIconMode.FunctionIconType.ANNOTATION_ON:
                    folderPath += string.Format("{0}.png", "drawing_on");
                    break;
                case ICFunctionIconMode.FunctionIconType.PEN:
                    folderPath += string.Format("{0}.png", "pen");
                    break;
                case ICFunctionIconMode.FunctionIconType.PEN_ON:
                    folderPath += string.Format("{0}.png", "pen_on");
                    break;
                case ICFunctionIconMode.FunctionIconType.ERASER:
                    folderPath += string.Format("{0}.png", "eraser");
                    break;
                case ICFunctionIconMode.FunctionIconType.ERASER_ON:
                    folderPath += string.Format("{0}.png", "eraser_on");
                    break;
                case ICFunctionIconMode.FunctionIconType.QRCODE:
                    folderPath += string.Format("{0}.png", "btn_qr_code");
                    break;
                case ICFunctionIconMode.FunctionIconType.BARCODE:
                    folderPath += string.Format("{0}.png", "btn_bar_code");
                    break;
                // Types not listed return null instead of a path, which leaves the image source
                // empty rather than pointing at a file that is not in the folder.
                default:
                    return null;
            }
            // Reached only through a matching case, so the path always ends in a known file name
            // plus ".png".
            return folderPath;
        }
        /// <summary>
        /// Always throws, so the binding must be one-way.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Two way conversion is not supported.");
        }
        #endregion IValueConverter Members
    }
}
