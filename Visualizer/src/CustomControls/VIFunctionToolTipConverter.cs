/*
 * Turns a function icon type, bound as the enum or its name, into tooltip text from the project's
 * localized resource strings. Convert parses the value into the enum and picks one resource for
 * each case. It falls back to an empty string when no case matches. Several toggled states show
 * the action that leaves them, such as Stop, Resume or Mute. ConvertBack is not supported, so
 * bindings must be one-way.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using com.dormetro.windows.CustomControlKit;
using com.dormetro.windows.Visualizer.Properties;
namespace com.dormetro.windows.Visualizer.CustomControls
{
    public class VIFunctionToolTipConverter : IValueConverter
    {
        /// <summary>
        /// Accepts either the enum value itself or a string naming it, because both go through
        /// ToString before parsing.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Stays empty when no case below matches, so an unlisted icon type gets an empty
            // tooltip instead of an exception.
            string result = "";

            // Parsing ignores case, so "record" matches RECORD. A name the enum does not define
            // throws ArgumentException, and a null value throws when ToString is called, before
            // any parsing.
            switch ((ICFunctionIconMode.FunctionIconType)Enum.Parse(typeof(ICFunctionIconMode.FunctionIconType), value.ToString(), true))
            {
                // The plain and active custom-view states share the Snapshot text.
                case ICFunctionIconMode.FunctionIconType.CUSTOM_VIEW:
                case ICFunctionIconMode.FunctionIconType.CUSTOM_VIEW_ON:
					result = Resources.Snapshot;
                    break;
                case ICFunctionIconMode.FunctionIconType.RECORD:
					result = Resources.Record;
                    break;
                // Each active recording, time-lapse, slow-motion, broadcast or live state here
                // shares the Stop text, as does RECORD_PDF_ACTIVE further down.
                case ICFunctionIconMode.FunctionIconType.RECORD_ON:
                case ICFunctionIconMode.FunctionIconType.RECORD_TIMELAPSE_ON:
                case ICFunctionIconMode.FunctionIconType.BROADCAST_ON:
                case ICFunctionIconMode.FunctionIconType.LIVE_ON:
                case ICFunctionIconMode.FunctionIconType.RECORD_SLOWMOTION_ON:
                    result = Resources.Stop;
                    break;
                case ICFunctionIconMode.FunctionIconType.BROADCAST:
					result = Resources.LiveBroadcast;
                    break;
                case ICFunctionIconMode.FunctionIconType.RECORD_TIMELAPSE:
					result = Resources.Timelapse;
                    break;
                case ICFunctionIconMode.FunctionIconType.TWAIN:
					result = Resources.TWAIN;
                    break;
                case ICFunctionIconMode.FunctionIconType.TWAIN_ON:
					result = Resources.TWAINOn;
                    break;
                case ICFunctionIconMode.FunctionIconType.TWAIN_OFF:
					result = Resources.TWAINOff;
                    break;
                case ICFunctionIconMode.FunctionIconType.BARCODE_SCAN:
					result = Resources.ScanBarcodeTip;
                    break;
                case ICFunctionIconMode.FunctionIconType.start:
					result = Resources.StartScanning;
                    break;
                case ICFunctionIconMode.FunctionIconType.stop:
					result = Resources.StopScanning;
                    break;
                case ICFunctionIconMode.FunctionIconType.TTS:
					result = Resources.TextToSpeech;
                    break;
                case ICFunctionIconMode.FunctionIconType.RECORD_PDF:
					result = Resources.ScanDocument;
					break;
				case ICFunctionIconMode.FunctionIconType.RECORD_SLOWMOTION:
					result = Resources.SlowMotion;
					break;
				// The pause pair swaps meaning: the plain state reads Pause and the on state reads
				// Resume.
				case ICFunctionIconMode.FunctionIconType.CLOSE_PAUSE:
					result = Resources.Pause;
					break;
				case ICFunctionIconMode.FunctionIconType.CLOSE_PAUSE_ON:
					result = Resources.Resume;
					break;

				case ICFunctionIconMode.FunctionIconType.BROADCAST_LINK:
					result = Resources.BroadcastPage;
					break;
				case ICFunctionIconMode.FunctionIconType.TTS_LANGUAGE:
					result = Resources.Language;
					break;
				case ICFunctionIconMode.FunctionIconType.ASPECTRATIO:
					result = Resources.AspectRatio;
					break;
				case ICFunctionIconMode.FunctionIconType.AUTO_CROP_ON:
					result = Resources.AutoCrop;
					break;
				case ICFunctionIconMode.FunctionIconType.RECORD_PDF_ON:
					result = Resources.ScanAsPDF;
					break;
				case ICFunctionIconMode.FunctionIconType.RECORD_PDF_ACTIVE:
					result = Resources.Stop;
					break;

				case ICFunctionIconMode.FunctionIconType.AUTO_CROP_OFF:
					result = Resources.ManualSelect;
					break;

				case ICFunctionIconMode.FunctionIconType.magnification:
					result = Resources.Magnify;
					break;
				case ICFunctionIconMode.FunctionIconType.HidePIP_ON:
					result = Resources.HideMagnifier;
					break;
				case ICFunctionIconMode.FunctionIconType.HidePIP_OFF:
					result = Resources.DisplayMagnifier;
					break;
				case ICFunctionIconMode.FunctionIconType.SMART_IMAGE:
					result = Resources.StopMotion;
					break;
				case ICFunctionIconMode.FunctionIconType.stop_export:
					result = Resources.StopExport;
					break;
				// The audio states name the action offered, so AUDIO_ON reads Mute and AUDIO_OFF
				// reads Unmute.
				case ICFunctionIconMode.FunctionIconType.AUDIO_ON:
					result = Resources.Mute;
					break;
				case ICFunctionIconMode.FunctionIconType.AUDIO_OFF:
					result = Resources.Unmute;
					break;
				// Annotation, pen and eraser use the same text in both their plain and on states.
				case ICFunctionIconMode.FunctionIconType.ANNOTATION:
				case ICFunctionIconMode.FunctionIconType.ANNOTATION_ON:
					result = Resources.Annotate;
					break;
				case ICFunctionIconMode.FunctionIconType.PEN:
				case ICFunctionIconMode.FunctionIconType.PEN_ON:
					result = Resources.PenSettings;
					break;
				case ICFunctionIconMode.FunctionIconType.ERASER:
				case ICFunctionIconMode.FunctionIconType.ERASER_ON:
					result = Resources.EraserSettings;
					break;

				case ICFunctionIconMode.FunctionIconType.QRCODE:
					result = Resources.SwitchToQRCodeMode;
					break;
				case ICFunctionIconMode.FunctionIconType.BARCODE:
					result = Resources.SwitchToBarcodeMode;
					break;
			}

			return result;
        }

        /// <summary>
        /// Always throws, so the tooltip can only flow from source to target.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Two way conversion is not supported.");
        }
    }
}
