// Stand-in for Emgu CV's Emgu.CV.CvEnum enumerations: only the members the code calls, with OpenCV's values
// (the stand-in hands them on to OpenCvSharp).
namespace Emgu.CV.CvEnum
{
    public enum AccessType
    {
        Fast = 1 << 26,
    }

    public enum BorderType
    {
        Constant = 0,
        Reflect101 = 4,
        Default = 4,
    }

    public enum ChainApproxMethod
    {
        ChainApproxSimple = 2,
    }

    public enum ColorConversion
    {
        Bgr2Gray = 6,
    }

    public enum DepthType
    {
        Default = -1,
        Cv32F = 5,
    }

    public enum ElementShape
    {
        Rectangle = 0,
    }

    public enum Inter
    {
        Linear = 1,
        Cubic = 2,
    }

    public enum MorphOp
    {
        Close = 3,
    }

    public enum RetrType
    {
        External = 0,
        List = 1,
        Ccomp = 2,
    }

    public enum ThresholdType
    {
        Binary = 0,
    }

    public enum Warp
    {
        Default = 0,
    }
}
