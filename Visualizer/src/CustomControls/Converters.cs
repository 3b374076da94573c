/*
 * Turns a FunctionIconType value into a pack-URI string that names a PNG in the Visualizer
 * assembly's resources, for use from WPF bindings. Each of the four converters follows the same
 * steps. It parses the bound value's text into the enum, picks a file name in a switch, and
 * appends that name to a fixed folder prefix. The folders are Main for the primary function icons,
 * Main/Sub for the appended icons and the pen colour overlay, and Impaired for the alternate set.
 * An enum value that a converter does not list yields null, so the bound image stays empty; none
 * of the converters keeps state, and each refuses to convert back.
 */
using System;
using System.Windows.Data;
using com.dormetro.windows.CustomControlKit;

namespace com.dormetro.windows.Visualizer.CustomControls
{
    /// <summary>
    /// Maps the primary function states to files under Assets/Main. Several start/stop or on/off
    /// pairs share one file, so the icon changes only for the states that have their own case.
    /// </summary>
    public class VIFunctionIconConverter : IValueConverter
    {
        /// <summary>
        /// Returns a plain string, not an image object, so the binding target has to accept or
        /// convert a URI string. The parameter, target type and culture arguments are ignored.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The prefix is shared by every result of this converter, and the file name is
            // concatenated onto it. For example, SNAPSHOT gives
            // /Visualizer;component/Assets/Main/snapshot.png.
            string uri = "/Visualizer;component/Assets/Main/";
            // Going through ToString lets the bound value be the enum itself or its name as a
            // string, in any letter case, because ignoreCase is true. Enum.Parse also accepts a
            // numeric string as the underlying value. A name that matches no member makes
            // Enum.Parse throw ArgumentException, and a null value throws NullReferenceException
            // at ToString, so neither case reaches the default branch.
            ICFunctionIconMode.FunctionIconType type = (ICFunctionIconMode.FunctionIconType)Enum.Parse(typeof(ICFunctionIconMode.FunctionIconType), value.ToString(), true);

            switch (type)
            {
                case ICFunctionIconMode.FunctionIconType.SNAPSHOT:
                    uri += string.Format("{0}.png", "snapshot");
                    break;
                case ICFunctionIconMode.FunctionIconType.TIMER_START:
                    uri += string.Format("{0}.png", "snapshot_timer");
                    break;
                case ICFunctionIconMode.FunctionIconType.TIMER_STOP:
                    uri += string.Format("{0}.png", "snapshot_timer_stop");
                    break;
                case ICFunctionIconMode.FunctionIconType.RECORD_START:
                    uri += string.Format("{0}.png", "record");
                    break;
                // RECORD_STOP and STOP_MOTION_STOP both resolve to stop.png in this folder.
                case ICFunctionIconMode.FunctionIconType.RECORD_STOP:
                    uri += string.Format("{0}.png", "stop");
                    break;
                case ICFunctionIconMode.FunctionIconType.LIVE_START:
                    uri += string.Format("{0}.png", "live");
                    break;
                case ICFunctionIconMode.FunctionIconType.LIVE_STOP:
                    uri += string.Format("{0}.png", "live_stop");
                    break;
                case ICFunctionIconMode.FunctionIconType.TIMELAPSE_START:
                    uri += string.Format("{0}.png", "timelapse");
                    break;
                case ICFunctionIconMode.FunctionIconType.TIMELAPSE_STOP:
                    uri += string.Format("{0}.png", "timelapse_stop");
                    break;
                // TWAIN and TWAIN_STOP fall through to the same file, so the stopped state shows
                // the plain icon again, and only TWAIN_ON has its own file.
                case ICFunctionIconMode.FunctionIconType.TWAIN:
                case ICFunctionIconMode.FunctionIconType.TWAIN_STOP:
                    uri += string.Format("{0}.png", "twain");
                    break;
                case ICFunctionIconMode.FunctionIconType.TWAIN_ON:
                    uri += string.Format("{0}.png", "twain_on");
                    break;
                // The scan pair works the same way: SCAN_BAR and SCAN_BAR_STOP share
                // qr_bar_code.png, and SCAN_BAR_ON uses qr_bar_code_on.png.
                case ICFunctionIconMode.FunctionIconType.SCAN_BAR:
                case ICFunctionIconMode.FunctionIconType.SCAN_BAR_STOP:
                    uri += string.Format("{0}.png", "qr_bar_code");
                    break;
                case ICFunctionIconMode.FunctionIconType.SCAN_BAR_ON:
                    uri += string.Format("{0}.png", "qr_bar_code_on");
                    break;
                // CRITIAL_READER maps to tts.png here but to btn_tts.png in the Impaired set.
                case ICFunctionIconMode.FunctionIconType.CRITIAL_READER:
                    uri += string.Format("{0}.png", "tts");
                    break;
                case ICFunctionIconMode.FunctionIconType.AUTOCROP:
                    uri += string.Format("{0}.png", "autocrop");
                    break;
                case ICFunctionIconMode.FunctionIconType.SLOW_MOTION:
                    uri += string.Format("{0}.png", "slow_motion");
                    break;
                case ICFunctionIconMode.FunctionIconType.STOP_MOTION_STOP:
                    uri += string.Format("{0}.png", "stop");
                    break;
                // MAGNIFIER and MAGNIFIER_OFF share one file, and only MAGNIFIER_ON differs.
                case ICFunctionIconMode.FunctionIconType.MAGNIFIER:
                case ICFunctionIconMode.FunctionIconType.MAGNIFIER_OFF:
                    uri += string.Format("{0}.png", "magnifier");
                    break;
                case ICFunctionIconMode.FunctionIconType.MAGNIFIER_ON:
                    uri += string.Format("{0}.png", "magnifier_on");
                    break;
                case ICFunctionIconMode.FunctionIconType.STOP_MOTION_START:
                    uri += string.Format("{0}.png", "stopmotion");
                    break;

                // This branch catches values that parse but have no case here, for example PAUSE,
                // which only the appended-icon converter handles. They give null instead of a
                // path.
                default:
                    return null;
            }

            return uri;
        }

        /// <summary>
        /// Only one-way use is supported. A binding that pushes a value from the target back to the
        /// source reaches this method and throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("Two way conversion is not supported.");
        }
    }

    /// <summary>
    /// Maps the appended and secondary states to files under Assets/Main/Sub. SNAPSHOT is the only
    /// value it shares with the primary converter, and here it resolves to the separate
    /// snapshot_xs.png.
    /// </summary>
    public class VIAppendFunctionIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // For example, PDF_ON gives /Visualizer;component/Assets/Main/Sub/pdf_active.png.
            string uri = "/Visualizer;component/Assets/Main/Sub/";
            // Parsing matches the primary converter: case-insensitive, and an unknown name or a
            // null value throws instead of returning null.
            ICFunctionIconMode.FunctionIconType type = (ICFunctionIconMode.FunctionIconType)Enum.Parse(typeof(ICFunctionIconMode.FunctionIconType), value.ToString(), true);

            switch (type)
            {
                case ICFunctionIconMode.FunctionIconType.SNAPSHOT:
                    uri += string.Format("{0}.png", "snapshot_xs");
                    break;
                case ICFunctionIconMode.FunctionIconType.PAUSE:
                    uri += string.Format("{0}.png", "pause_xs");
                    break;
                case ICFunctionIconMode.FunctionIconType.PAUSE_ON:
                    uri += string.Format("{0}.png", "pause_on_xs");
                    break;
                case ICFunctionIconMode.FunctionIconType.CONNECTIVITY:
                    uri += string.Format("{0}.png", "link");
                    break;
                case ICFunctionIconMode.FunctionIconType.LANGUAGE:
                    uri += string.Format("{0}.png", "language");
                    break;
                case ICFunctionIconMode.FunctionIconType.RATIO:
                    uri += string.Format("{0}.png", "ratio");
                    break;
                // CATCH_ON maps to catch.png and CATCH_OFF to catch_off.png. The suffix marks the
                // off state here, while the other pairs mark the on state with _on or _active.
                case ICFunctionIconMode.FunctionIconType.CATCH_OFF:
                    uri += string.Format("{0}.png", "catch_off");
                    break;
                case ICFunctionIconMode.FunctionIconType.CATCH_ON:
                    uri += string.Format("{0}.png", "catch");
                    break;
                case ICFunctionIconMode.FunctionIconType.PDF:
                    uri += string.Format("{0}.png", "pdf");
                    break;
                case ICFunctionIconMode.FunctionIconType.PDF_ON:
                    uri += string.Format("{0}.png", "pdf_active");
                    break;
                case ICFunctionIconMode.FunctionIconType.FPS:
                    uri += string.Format("{0}.png", "fps");
                    break;
                case ICFunctionIconMode.FunctionIconType.MIC_ON:
                    uri += string.Format("{0}.png", "microphone_on");
                    break;
                case ICFunctionIconMode.FunctionIconType.MIC_OFF:
                    uri += string.Format("{0}.png", "microphone_off");
                    break;
                // Sketch, pen and eraser each have separate OFF and ON files, so the returned path
                // changes whenever the bound state flips.
                case ICFunctionIconMode.FunctionIconType.SKETCH_OFF:
                    uri += string.Format("{0}.png", "drawing");
                    break;
                case ICFunctionIconMode.FunctionIconType.SKETCH_ON:
                    uri += string.Format("{0}.png", "drawing_on");
                    break;
                case ICFunctionIconMode.FunctionIconType.SKETCH_OFF_SUB_PEN:
                    uri += string.Format("{0}.png", "pen");
                    break;
                case ICFunctionIconMode.FunctionIconType.SKETCH_ON_SUB_PEN:
                    uri += string.Format("{0}.png", "pen_on");
                    break;
                case ICFunctionIconMode.FunctionIconType.SKETCH_OFF_SUB_ERASER:
                    uri += string.Format("{0}.png", "eraser");
                    break;
                case ICFunctionIconMode.FunctionIconType.SKETCH_ON_SUB_ERASER:
                    uri += string.Format("{0}.png", "eraser_on");
                    break;
                // Only the OFF forms of the scanner sub-items are listed here.
                case ICFunctionIconMode.FunctionIconType.SCANNER_OFF_SUB_QRCODE:
                    uri += string.Format("{0}.png", "btn_qr_code");
                    break;
                case ICFunctionIconMode.FunctionIconType.SCANNER_OFF_SUB_BARCODE:
                    uri += string.Format("{0}.png", "btn_bar_code");
                    break;
                // Any parsed value without a case here, including every primary-only state such as
                // RECORD_START, yields null.
                default:
                    return null;
            }

            return uri;
        }

        /// <summary>
        /// One-way only; writing back through this converter throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("Two way conversion is not supported.");
        }
    }

    /// <summary>
    /// Produces only the pen colour overlay: both pen states give Main/Sub/pen_color.png, and every
    /// other value gives null.
    /// </summary>
    public class VIEffectIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string uri = "/Visualizer;component/Assets/Main/Sub/";
            // Values with no overlay must still be valid enum names, because parsing happens
            // before the switch and throws on any other text.
            ICFunctionIconMode.FunctionIconType type = (ICFunctionIconMode.FunctionIconType)Enum.Parse(typeof(ICFunctionIconMode.FunctionIconType), value.ToString(), true);

            switch (type)
            {
                case ICFunctionIconMode.FunctionIconType.SKETCH_OFF_SUB_PEN:
                case ICFunctionIconMode.FunctionIconType.SKETCH_ON_SUB_PEN:
                    uri += string.Format("{0}.png", "pen_color");
                    break;
                // Eraser, sketch and all other states land here and produce no overlay.
                default:
                    return null;
            }

            return uri;
        }

        /// <summary>
        /// One-way only; writing back through this converter throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("Two way conversion is not supported.");
        }
    }

    /// <summary>
    /// Has the same cases and the same fall-through pairs as VIFunctionIconConverter, but is rooted
    /// at Assets/Impaired. A few file names differ: btn_record, btn_stop and btn_tts. A case added
    /// to one switch needs the matching case and file in the other, or that state shows no image in
    /// one icon set.
    /// </summary>
    public class XLFunctionIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // For example, RECORD_START gives
            // /Visualizer;component/Assets/Impaired/btn_record.png.
            string uri = "/Visualizer;component/Assets/Impaired/";
            ICFunctionIconMode.FunctionIconType type = (ICFunctionIconMode.FunctionIconType)Enum.Parse(typeof(ICFunctionIconMode.FunctionIconType), value.ToString(), true);

            switch (type)
            {
                case ICFunctionIconMode.FunctionIconType.SNAPSHOT:
                    uri += string.Format("{0}.png", "snapshot");
                    break;
                case ICFunctionIconMode.FunctionIconType.TIMER_START:
                    uri += string.Format("{0}.png", "snapshot_timer");
                    break;
                case ICFunctionIconMode.FunctionIconType.TIMER_STOP:
                    uri += string.Format("{0}.png", "snapshot_timer_stop");
                    break;
                case ICFunctionIconMode.FunctionIconType.RECORD_START:
                    uri += string.Format("{0}.png", "btn_record");
                    break;
                // RECORD_STOP and STOP_MOTION_STOP share btn_stop.png in this set, where the Main
                // set uses stop.png.
                case ICFunctionIconMode.FunctionIconType.RECORD_STOP:
                    uri += string.Format("{0}.png", "btn_stop");
                    break;
                case ICFunctionIconMode.FunctionIconType.LIVE_START:
                    uri += string.Format("{0}.png", "live");
                    break;
                case ICFunctionIconMode.FunctionIconType.LIVE_STOP:
                    uri += string.Format("{0}.png", "live_stop");
                    break;
                case ICFunctionIconMode.FunctionIconType.TIMELAPSE_START:
                    uri += string.Format("{0}.png", "timelapse");
                    break;
                case ICFunctionIconMode.FunctionIconType.TIMELAPSE_STOP:
                    uri += string.Format("{0}.png", "timelapse_stop");
                    break;
                case ICFunctionIconMode.FunctionIconType.TWAIN:
                case ICFunctionIconMode.FunctionIconType.TWAIN_STOP:
                    uri += string.Format("{0}.png", "twain");
                    break;
                case ICFunctionIconMode.FunctionIconType.TWAIN_ON:
                    uri += string.Format("{0}.png", "twain_on");
                    break;
                case ICFunctionIconMode.FunctionIconType.SCAN_BAR:
                case ICFunctionIconMode.FunctionIconType.SCAN_BAR_STOP:
                    uri += string.Format("{0}.png", "qr_bar_code");
                    break;
                case ICFunctionIconMode.FunctionIconType.SCAN_BAR_ON:
                    uri += string.Format("{0}.png", "qr_bar_code_on");
                    break;
                // The Main set's tts.png corresponds to btn_tts.png in this folder.
                case ICFunctionIconMode.FunctionIconType.CRITIAL_READER:
                    uri += string.Format("{0}.png", "btn_tts");
                    break;
                case ICFunctionIconMode.FunctionIconType.AUTOCROP:
                    uri += string.Format("{0}.png", "autocrop");
                    break;
                case ICFunctionIconMode.FunctionIconType.SLOW_MOTION:
                    uri += string.Format("{0}.png", "slow_motion");
                    break;
                // This is the same file as RECORD_STOP above.
                case ICFunctionIconMode.FunctionIconType.STOP_MOTION_STOP:
                    uri += string.Format("{0}.png", "btn_stop");
                    break;
                case ICFunctionIconMode.FunctionIconType.MAGNIFIER:
                case ICFunctionIconMode.FunctionIconType.MAGNIFIER_OFF:
                    uri += string.Format("{0}.png", "magnifier");
                    break;
                case ICFunctionIconMode.FunctionIconType.MAGNIFIER_ON:
                    uri += string.Format("{0}.png", "magnifier_on");
                    break;
                case ICFunctionIconMode.FunctionIconType.STOP_MOTION_START:
                    uri += string.Format("{0}.png", "stopmotion");
                    break;

                // Values without a case, such as the Sub-only states, give null as in the other
                // converters.
                default:
                    return null;
            }

            return uri;
        }

        /// <summary>
        /// One-way only; writing back through this converter throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException("Two way conversion is not supported.");
        }
    }
}
