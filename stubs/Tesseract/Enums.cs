// Stand-in for the Tesseract .NET wrapper (not served): the enums TextToSpeechWindow names, with the values of the
// Tesseract and Leptonica C API they stand for.
namespace Tesseract
{
    public enum EngineMode
    {
        Default = 3
    }

    public enum PageSegMode
    {
        AutoOsd = 1
    }

    public enum Orientation
    {
        PageUp,
        PageRight,
        PageDown,
        PageLeft
    }

    public enum RotationMethod
    {
        AreaMap = 1
    }

    public enum RotationFill
    {
        White = 1
    }
}
