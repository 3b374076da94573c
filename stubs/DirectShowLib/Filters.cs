// Stand-in for DirectShow's filter graph (FilterGraph, CaptureGraphBuilder2, SampleGrabber, NullRenderer) and for the
// capture device's source filter: the filter keeps the device's control values within their ranges, its capture pin
// lists and sets the device's formats, and a running graph streams the device's picture as RGB32 samples to the
// sample grabber's callback at the format's size and frame rate.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Threading;

namespace DirectShowLib
{
    internal class CaptureFilter : IBaseFilter, IAMVideoProcAmp, IAMCameraControl
    {
        internal readonly StandInDevice Device;
        internal readonly CapturePin Pin;

        internal CaptureFilter(StandInDevice device)
        {
            Device = device;
            Pin = new CapturePin(device);
        }

        private static string ControlName(VideoProcAmpProperty property)
        {
            return (int)property == 13 ? "PowerlineFrequency" : property.ToString();
        }

        public int GetRange(VideoProcAmpProperty Property, out int pMin, out int pMax, out int pSteppingDelta, out int pDefault, out VideoProcAmpFlags pCapsFlags)
        {
            int hr = Device.GetRange(ControlName(Property), out pMin, out pMax, out pSteppingDelta, out pDefault, out int flags);
            pCapsFlags = (VideoProcAmpFlags)flags;
            return hr;
        }

        public int Set(VideoProcAmpProperty Property, int lValue, VideoProcAmpFlags Flags)
        {
            return Device.Set(ControlName(Property), lValue, (int)Flags);
        }

        public int Get(VideoProcAmpProperty Property, out int lValue, out VideoProcAmpFlags Flags)
        {
            int hr = Device.Get(ControlName(Property), out lValue, out int flags);
            Flags = (VideoProcAmpFlags)flags;
            return hr;
        }

        public int GetRange(CameraControlProperty Property, out int pMin, out int pMax, out int pSteppingDelta, out int pDefault, out CameraControlFlags pCapsFlags)
        {
            int hr = Device.GetRange(Property.ToString(), out pMin, out pMax, out pSteppingDelta, out pDefault, out int flags);
            pCapsFlags = (CameraControlFlags)flags;
            return hr;
        }

        public int Set(CameraControlProperty Property, int lValue, CameraControlFlags Flags)
        {
            return Device.Set(Property.ToString(), lValue, (int)Flags);
        }

        public int Get(CameraControlProperty Property, out int lValue, out CameraControlFlags Flags)
        {
            int hr = Device.Get(Property.ToString(), out lValue, out int flags);
            Flags = (CameraControlFlags)flags;
            return hr;
        }
    }

    internal class CapturePin : IPin, IAMStreamConfig
    {
        internal readonly StandInDevice Device;
        internal StandInFormat CurrentFormat;

        internal CapturePin(StandInDevice device)
        {
            Device = device;
            CurrentFormat = device.Formats[0];
        }

        internal static AMMediaType CreateMediaType(Guid subType, int width, int height, int fps, short bitCount)
        {
            VideoInfoHeader header = new VideoInfoHeader();
            header.AvgTimePerFrame = 10000000L / Math.Max(fps, 1);
            header.BmiHeader.Size = Marshal.SizeOf(typeof(BitmapInfoHeader));
            header.BmiHeader.Width = width;
            header.BmiHeader.Height = height;
            header.BmiHeader.Planes = 1;
            header.BmiHeader.BitCount = bitCount;
            header.BmiHeader.ImageSize = width * height * bitCount / 8;
            AMMediaType mediaType = new AMMediaType
            {
                majorType = MediaType.Video,
                subType = subType,
                formatType = FormatType.VideoInfo,
                sampleSize = header.BmiHeader.ImageSize,
                formatSize = Marshal.SizeOf(typeof(VideoInfoHeader)),
                formatPtr = Marshal.AllocCoTaskMem(Marshal.SizeOf(typeof(VideoInfoHeader)))
            };
            Marshal.StructureToPtr(header, mediaType.formatPtr, false);
            return mediaType;
        }

        private static AMMediaType CreateMediaType(StandInFormat format)
        {
            short bitCount = (short)(format.SubType == MediaSubType.RGB24 ? 24 : format.SubType == MediaSubType.NV12 ? 12 : 16);
            return CreateMediaType(format.SubType, format.Width, format.Height, format.Fps, bitCount);
        }

        public int GetNumberOfCapabilities(out int piCount, out int piSize)
        {
            piCount = Device.Formats.Count;
            piSize = 128;
            return DsResults.Ok;
        }

        public int GetStreamCaps(int iIndex, out AMMediaType ppmt, IntPtr pSCC)
        {
            if (iIndex < 0 || iIndex >= Device.Formats.Count)
            {
                ppmt = null;
                return DsResults.E_InvalidArg;
            }
            ppmt = CreateMediaType(Device.Formats[iIndex]);
            return DsResults.Ok;
        }

        public int SetFormat(AMMediaType pmt)
        {
            if (pmt == null || pmt.formatPtr == IntPtr.Zero)
            {
                return DsResults.E_InvalidArg;
            }
            VideoInfoHeader header = (VideoInfoHeader)Marshal.PtrToStructure(pmt.formatPtr, typeof(VideoInfoHeader));
            StandInFormat format = Device.Formats.Find(f => f.SubType == pmt.subType && f.Width == header.BmiHeader.Width && f.Height == header.BmiHeader.Height);
            if (format == null)
            {
                return DsResults.E_InvalidMediaType;
            }
            CurrentFormat = format;
            return DsResults.Ok;
        }
    }

    public class SampleGrabber : IBaseFilter, ISampleGrabber
    {
        internal AMMediaType RequestedType;
        internal ISampleGrabberCB Callback;
        internal int WhichMethod;
        internal CapturePin Source;

        public int SetMediaType(AMMediaType pType)
        {
            RequestedType = new AMMediaType { majorType = pType.majorType, subType = pType.subType, formatType = pType.formatType };
            return DsResults.Ok;
        }

        public int GetConnectedMediaType(AMMediaType pType)
        {
            if (Source == null)
            {
                return DsResults.E_NotConnected;
            }
            AMMediaType connected = CapturePin.CreateMediaType(MediaSubType.RGB32, Source.CurrentFormat.Width, Source.CurrentFormat.Height, Source.CurrentFormat.Fps, 32);
            pType.majorType = connected.majorType;
            pType.subType = connected.subType;
            pType.formatType = connected.formatType;
            pType.sampleSize = connected.sampleSize;
            pType.formatSize = connected.formatSize;
            pType.formatPtr = connected.formatPtr;
            return DsResults.Ok;
        }

        public int SetBufferSamples(bool BufferThem)
        {
            return DsResults.Ok;
        }

        public int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback)
        {
            Callback = pCallback;
            WhichMethod = WhichMethodToCallback;
            return DsResults.Ok;
        }
    }

    public class NullRenderer : IBaseFilter { }

    internal class MediaSample : IMediaSample
    {
        private readonly IntPtr _buffer;
        private readonly int _length;

        internal MediaSample(IntPtr buffer, int length)
        {
            _buffer = buffer;
            _length = length;
        }

        public int GetPointer(out IntPtr ppBuffer)
        {
            ppBuffer = _buffer;
            return DsResults.Ok;
        }

        public int GetActualDataLength()
        {
            return _length;
        }
    }

    public class FilterGraph : IFilterGraph2, IMediaControl
    {
        private readonly List<IBaseFilter> _filters = new List<IBaseFilter>();
        internal readonly List<SampleGrabber> Streams = new List<SampleGrabber>();
        private Thread _streamThread;
        private volatile bool _running;

        public int AddFilter(IBaseFilter pFilter, string pName)
        {
            _filters.Add(pFilter);
            return DsResults.Ok;
        }

        public int AddSourceFilterForMoniker(IMoniker pMoniker, IBindCtx pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter)
        {
            ppFilter = null;
            if (!(pMoniker is DeviceMoniker))
            {
                return DsResults.E_InvalidArg;
            }
            Guid iid = typeof(IBaseFilter).GUID;
            pMoniker.BindToObject(pCtx, null, ref iid, out object filter);
            ppFilter = (IBaseFilter)filter;
            return AddFilter(ppFilter, lpcwstrFilterName);
        }

        internal bool Contains(IBaseFilter filter)
        {
            return _filters.Contains(filter);
        }

        public int Run()
        {
            if (_running)
            {
                return DsResults.Ok;
            }
            _running = true;
            _streamThread = new Thread(StreamFrames) { IsBackground = true, Name = "DirectShow stand-in stream" };
            _streamThread.Start();
            return DsResults.Ok;
        }

        public int Stop()
        {
            _running = false;
            if (_streamThread != null && _streamThread != Thread.CurrentThread)
            {
                _streamThread.Join();
            }
            _streamThread = null;
            return DsResults.Ok;
        }

        private void StreamFrames()
        {
            Dictionary<SampleGrabber, IntPtr> buffers = new Dictionary<SampleGrabber, IntPtr>();
            long frameIndex = 0;
            try
            {
                while (_running)
                {
                    int fps = 30;
                    foreach (SampleGrabber grabber in Streams.ToArray())
                    {
                        StandInFormat format = grabber.Source.CurrentFormat;
                        fps = format.Fps;
                        byte[] frame = grabber.Source.Device.RenderFrame(format.Width, format.Height);
                        if (!buffers.TryGetValue(grabber, out IntPtr buffer))
                        {
                            buffer = Marshal.AllocHGlobal(frame.Length);
                            buffers[grabber] = buffer;
                        }
                        Marshal.Copy(frame, 0, buffer, frame.Length);
                        double sampleTime = (double)frameIndex / Math.Max(fps, 1);
                        if (grabber.Callback != null && _running)
                        {
                            if (grabber.WhichMethod == 0)
                                grabber.Callback.SampleCB(sampleTime, new MediaSample(buffer, frame.Length));
                            else
                                grabber.Callback.BufferCB(sampleTime, buffer, frame.Length);
                        }
                    }
                    frameIndex++;
                    Thread.Sleep(1000 / Math.Max(fps, 1));
                }
            }
            finally
            {
                foreach (IntPtr buffer in buffers.Values)
                {
                    Marshal.FreeHGlobal(buffer);
                }
            }
        }
    }

    public class CaptureGraphBuilder2 : ICaptureGraphBuilder2
    {
        private FilterGraph _graph;

        public int SetFiltergraph(IGraphBuilder pfg)
        {
            _graph = pfg as FilterGraph;
            return _graph != null ? DsResults.Ok : DsResults.E_InvalidArg;
        }

        public int RenderStream(Guid PinCategory, Guid MediaType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer)
        {
            CaptureFilter source = pSource as CaptureFilter;
            SampleGrabber grabber = pfCompressor as SampleGrabber;
            if (_graph == null || source == null || !_graph.Contains(source) || PinCategory != DirectShowLib.PinCategory.Capture)
            {
                return DsResults.E_NoCapture;
            }
            if (grabber == null || !_graph.Contains(grabber) || (pfRenderer != null && !_graph.Contains(pfRenderer)))
            {
                return DsResults.E_NotConnected;
            }
            if (grabber.RequestedType != null && grabber.RequestedType.subType != Guid.Empty && grabber.RequestedType.subType != MediaSubType.RGB32)
            {
                return DsResults.E_InvalidMediaType;
            }
            grabber.Source = source.Pin;
            _graph.Streams.Add(grabber);
            return DsResults.Ok;
        }
    }
}
