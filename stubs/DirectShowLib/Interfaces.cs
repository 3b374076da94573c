// Stand-in for DirectShowLib (DirectShow.NET): the DirectShow interfaces, enums and structures the callers use,
// with only the members they call.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public interface IBaseFilter { }

    public interface IPin { }

    public interface IGraphBuilder
    {
        int AddFilter(IBaseFilter pFilter, string pName);
    }

    public interface IFilterGraph2 : IGraphBuilder
    {
        int AddSourceFilterForMoniker(IMoniker pMoniker, IBindCtx pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter);
    }

    public interface IMediaControl
    {
        int Run();
        int Stop();
    }

    public interface ICaptureGraphBuilder2
    {
        int SetFiltergraph(IGraphBuilder pfg);
        int RenderStream(Guid PinCategory, Guid MediaType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer);
    }

    public interface IMediaSample
    {
        int GetPointer(out IntPtr ppBuffer);
        int GetActualDataLength();
    }

    public interface ISampleGrabberCB
    {
        int SampleCB(double SampleTime, IMediaSample pSample);
        int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }

    public interface ISampleGrabber
    {
        int SetMediaType(AMMediaType pType);
        int GetConnectedMediaType(AMMediaType pType);
        int SetBufferSamples(bool BufferThem);
        int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
    }

    public interface IAMStreamConfig
    {
        int SetFormat(AMMediaType pmt);
        int GetNumberOfCapabilities(out int piCount, out int piSize);
        int GetStreamCaps(int iIndex, out AMMediaType ppmt, IntPtr pSCC);
    }

    public interface IAMVideoProcAmp
    {
        int GetRange(VideoProcAmpProperty Property, out int pMin, out int pMax, out int pSteppingDelta, out int pDefault, out VideoProcAmpFlags pCapsFlags);
        int Set(VideoProcAmpProperty Property, int lValue, VideoProcAmpFlags Flags);
        int Get(VideoProcAmpProperty Property, out int lValue, out VideoProcAmpFlags Flags);
    }

    public interface IAMCameraControl
    {
        int GetRange(CameraControlProperty Property, out int pMin, out int pMax, out int pSteppingDelta, out int pDefault, out CameraControlFlags pCapsFlags);
        int Set(CameraControlProperty Property, int lValue, CameraControlFlags Flags);
        int Get(CameraControlProperty Property, out int lValue, out CameraControlFlags Flags);
    }

    public enum VideoProcAmpProperty
    {
        Brightness,
        Contrast,
        Hue,
        Saturation,
        Sharpness,
        Gamma,
        ColorEnable,
        WhiteBalance,
        BacklightCompensation,
        Gain
    }

    [Flags]
    public enum VideoProcAmpFlags
    {
        None = 0,
        Auto = 0x0001,
        Manual = 0x0002
    }

    public enum CameraControlProperty
    {
        Pan = 0,
        Tilt,
        Roll,
        Zoom,
        Exposure,
        Iris,
        Focus
    }

    [Flags]
    public enum CameraControlFlags
    {
        None = 0x0,
        Auto = 0x0001,
        Manual = 0x0002
    }

    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        [MarshalAs(UnmanagedType.Bool)] public bool fixedSizeSamples;
        [MarshalAs(UnmanagedType.Bool)] public bool temporalCompression;
        public int sampleSize;
        public Guid formatType;
        public IntPtr unkPtr;
        public int formatSize;
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DsRect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public DsRect SrcRect;
        public DsRect TargetRect;
        public int BitRate;
        public int BitErrorRate;
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader;
    }

    public static class DsUtils
    {
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType != null && mediaType.formatPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
                mediaType.formatPtr = IntPtr.Zero;
                mediaType.formatSize = 0;
            }
        }
    }

    public static class DsFindPin
    {
        public static IPin ByCategory(IBaseFilter vSource, Guid PinCategory, int iIndex)
        {
            if (vSource is CaptureFilter filter && PinCategory == DirectShowLib.PinCategory.Capture && iIndex == 0)
            {
                return filter.Pin;
            }
            return null;
        }
    }
}
