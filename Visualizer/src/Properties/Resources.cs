using System.IO;

namespace com.dormetro.windows.Visualizer.Properties
{
    /// <summary>
    /// The program's resources (written by hand in place of a Resources.resx designer class):
    /// the tool-tip and message strings, and the three sounds embedded as WAV files.
    /// </summary>
    internal class Resources
    {
        /// <summary>
        /// Fixed English literals. Unlike the lang_ entries read from Application resources, they
        /// come from code and never vary at run time.
        /// </summary>
        internal static string Annotate => "Annotate";
        internal static string AspectRatio => "Aspect Ratio";
        internal static string AutoCrop => "Auto Crop";
        internal static string BlackWhite => "Black and White";
        internal static string BroadcastPage => "Broadcast Page";
        internal static string DisplayMagnifier => "Display Magnifier";
        internal static string EraserSettings => "Eraser Settings";
        internal static string Failed => "Failed";
        internal static string Grayscale => "Grayscale";
        internal static string HideMagnifier => "Hide Magnifier";
        internal static string InvertedBlackWhite => "Inverted Black and White";
        internal static string InvertedColor => "Inverted Color";
        internal static string Language => "Language";
        internal static string LiveBroadcast => "Live Broadcast";
        internal static string Magnify => "Magnify";
        internal static string ManualSelect => "Manual Select";
        internal static string Mute => "Mute";
        internal static string Pause => "Pause";
        internal static string PenSettings => "Pen Settings";
        internal static string Record => "Record";
        internal static string RedOnBlack => "Red on Black";
        internal static string Resume => "Resume";
        internal static string ScanAsPDF => "Scan as PDF";
        internal static string ScanBarcodeTip => "Place the barcode inside the frame";
        internal static string ScanDocument => "Scan Document";
        internal static string Sepia => "Sepia";
        internal static string SlowMotion => "Slow Motion";
        internal static string Snapshot => "Snapshot";
        internal static string StartScanning => "Start Scanning";
        internal static string Stop => "Stop";
        internal static string StopExport => "Stop Export";
        internal static string StopMotion => "Stop Motion";
        internal static string StopScanning => "Stop Scanning";
        internal static string SwitchToBarcodeMode => "Switch to Barcode Mode";
        internal static string SwitchToQRCodeMode => "Switch to QR Code Mode";
        internal static string TextToSpeech => "Text to Speech";
        internal static string Timelapse => "Time-lapse";
        internal static string TWAIN => "TWAIN";
        internal static string TWAINOff => "TWAIN Off";
        internal static string TWAINOn => "TWAIN On";
        internal static string Unmute => "Unmute";
        internal static string WhiteOnBlue => "White on Blue";
        internal static string YellowOnBlack => "Yellow on Black";
        internal static string YellowOnBlue => "Yellow on Blue";

        /// <summary>
        /// Each read opens a new stream at position 0, which the caller owns and disposes; a sound
        /// played twice needs two reads.
        /// </summary>
        internal static UnmanagedMemoryStream Camera_Shutter_shorter => getStream("Camera_Shutter_shorter.wav");
        internal static UnmanagedMemoryStream Focus_Beginning => getStream("Focus_Beginning.wav");
        internal static UnmanagedMemoryStream Focus_End => getStream("Focus_End.wav");

        private static UnmanagedMemoryStream getStream(string fileName)
        {
            // The name must match the embedded file's manifest name exactly, so renaming a WAV or
            // its folder breaks the lookup. The call then returns null, and the cast passes that
            // on as null. Any other Stream type would make the cast throw InvalidCastException.
            return (UnmanagedMemoryStream)typeof(Resources).Assembly.GetManifestResourceStream("com.dormetro.windows.Visualizer.Properties." + fileName);
        }
    }
}
