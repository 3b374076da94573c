using com.dormetro.windows.CameraKit;
using DirectShowLib;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace com.dormetro.tools
{
    /// <summary>
    /// The stream of one camera: a DirectShow capture graph (the camera's source filter at its format, a sample grabber
    /// asking for RGB32, a null renderer) whose frames go to the receivers as DirectShow gives them: bottom-up BGRA32, 4 * width * height bytes.
    /// </summary>
    public partial class ICCaptureSession : ISampleGrabberCB
    {
        /// <summary>
        /// pBitmap points at the session's own frame buffer, which the next frame overwrites and
        /// which is freed on dispose or on a size change; copy the bytes during the call if they
        /// are needed later.
        /// </summary>
        public delegate void StreamReceiver(ICCaptureSession session, IntPtr pBitmap, int bufferLength, IMediaSample sample, int frameWidth = 0, int frameHeight = 0);

        /// <summary>
        /// _receivers is locked on itself and _lockObject guards only the graph, so adding or
        /// removing a receiver never waits for a start or a stop.
        /// </summary>
        private readonly List<StreamReceiver> _receivers = new List<StreamReceiver>();
        private readonly object _lockObject = new object();
        private IFilterGraph2 _filterGraph;
        private IMediaControl _mediaControl;
        private IBaseFilter _sourceFilter;
        private ISampleGrabber _sampleGrabber;
        private IBaseFilter _nullRenderer;
        private int _frameWidth;
        private int _frameHeight;
        private IntPtr _frameBuffer = IntPtr.Zero;
        private byte[] _rowBuffer;
        private bool _isCapturing;

        public ICCaptureSession(ICCamera camera)
        {
            ActionCamera = camera;
        }

        public ICCamera ActionCamera { get; }

        /// <summary>
        /// Set before StopCapture when the camera's format has changed: the session starts again at the new format.
        /// </summary>
        public bool restartStreaming { get; set; }

        /// <summary>
        /// A receiver already in the list is not added again, so each one is called once per frame.
        /// </summary>
        public void AddFrameReceiver(StreamReceiver receiver)
        {
            lock (_receivers)
            {
                if (!_receivers.Contains(receiver))
                {
                    _receivers.Add(receiver);
                }
            }
        }

        public void RemoveFrameReceiver(StreamReceiver receiver)
        {
            lock (_receivers)
            {
                _receivers.Remove(receiver);
            }
        }

        /// <param name="isRestart">true when the session starts again after a format change.</param>
        public void StartCapture(bool isRestart)
        {
            lock (_lockObject)
            {
                // A second start while capturing does nothing; StopCapture must run first.
                if (_isCapturing)
                {
                    return;
                }
                // When StartMjpegCapture succeeds, no DirectShow graph is built.
                if (StartMjpegCapture())
                {
                    _isCapturing = true;
                    return;
                }
                // The graph path needs an ICUVCCamera with a Device; otherwise the session stays
                // not capturing and nothing is reported.
                ICUVCCamera uvcCamera = ActionCamera as ICUVCCamera;
                if (uvcCamera == null || uvcCamera.Device == null)
                {
                    return;
                }
                ActionCamera.getFormat(out Dictionary<ICCamera.FormatKey, object> format);
                try
                {
                    // Run returns an HRESULT, and any non-negative value, including S_FALSE while
                    // the graph is still changing state, counts as started.
                    if (BuildGraph(uvcCamera.Device, format) && _mediaControl.Run() >= 0)
                    {
                        _isCapturing = true;
                        return;
                    }
                }
                catch (Exception)
                {
                }
                // Any failure or exception releases what BuildGraph made so far, so the next
                // StartCapture starts from an empty graph.
                ReleaseGraph();
            }
        }

        public void StopCapture()
        {
            StopMjpegCapture();
            lock (_lockObject)
            {
                // _mediaControl is null when no graph was built.
                if (_mediaControl != null)
                {
                    _mediaControl.Stop();
                }
                ReleaseGraph();
                _isCapturing = false;
            }
            // The flag is cleared before StartCapture, so one set of restartStreaming gives one
            // restart.
            if (restartStreaming)
            {
                restartStreaming = false;
                StartCapture(true);
            }
        }

        /// <summary>
        /// restartStreaming is cleared first so that StopCapture does not start the stream again;
        /// the frame buffer is freed only after the graph is stopped and released.
        /// </summary>
        public void dispose()
        {
            restartStreaming = false;
            StopCapture();
            lock (_receivers)
            {
                _receivers.Clear();
            }
            lock (_lockObject)
            {
                if (_frameBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(_frameBuffer);
                    _frameBuffer = IntPtr.Zero;
                }
            }
        }

        private bool BuildGraph(DsDevice device, Dictionary<ICCamera.FormatKey, object> format)
        {
            // On a false return the partly built graph is left in the fields for the caller to
            // release.
            _filterGraph = new FilterGraph() as IFilterGraph2;
            if (_filterGraph.AddSourceFilterForMoniker(device.Mon, null, device.Name, out _sourceFilter) < 0)
            {
                return false;
            }

            // The camera's format is applied only when the capture pin has IAMStreamConfig and the
            // format has a Width; otherwise the pin keeps its own default.
            IAMStreamConfig streamConfig = DsFindPin.ByCategory(_sourceFilter, PinCategory.Capture, 0) as IAMStreamConfig;
            if (streamConfig != null && format != null && format.ContainsKey(ICCamera.FormatKey.Width))
            {
                SetStreamFormat(streamConfig, format);
            }

            _sampleGrabber = new SampleGrabber() as ISampleGrabber;
            // Only major and sub type are given, so RenderStream may insert a converter between
            // the camera's format and RGB32.
            AMMediaType mediaType = new AMMediaType
            {
                majorType = MediaType.Video,
                subType = MediaSubType.RGB32,
                formatType = FormatType.VideoInfo
            };
            _sampleGrabber.SetMediaType(mediaType);
            DsUtils.FreeAMMediaType(mediaType);
            // Callback type 0 makes the grabber call SampleCB with the IMediaSample; BufferCB is
            // not used.
            _sampleGrabber.SetBufferSamples(false);
            _sampleGrabber.SetCallback(this, 0);
            _filterGraph.AddFilter((IBaseFilter)_sampleGrabber, "Sample Grabber");

            _nullRenderer = new NullRenderer() as IBaseFilter;
            _filterGraph.AddFilter(_nullRenderer, "Null Renderer");

            ICaptureGraphBuilder2 captureGraphBuilder = new CaptureGraphBuilder2() as ICaptureGraphBuilder2;
            captureGraphBuilder.SetFiltergraph(_filterGraph);
            int result = captureGraphBuilder.RenderStream(PinCategory.Capture, MediaType.Video, _sourceFilter, (IBaseFilter)_sampleGrabber, _nullRenderer);
            ReleaseComObject(captureGraphBuilder);
            if (result < 0)
            {
                return false;
            }

            AMMediaType connectedType = new AMMediaType();
            if (_sampleGrabber.GetConnectedMediaType(connectedType) < 0)
            {
                return false;
            }
            // The size comes from the connected type, which can differ from the requested format;
            // a negative height marks a top-down bitmap, so only its magnitude is kept.
            VideoInfoHeader header = (VideoInfoHeader)Marshal.PtrToStructure(connectedType.formatPtr, typeof(VideoInfoHeader));
            DsUtils.FreeAMMediaType(connectedType);

            // The buffers are reallocated only when the size changes; at 640 x 480 the frame
            // buffer is 4 * 640 * 480 = 1,228,800 bytes and the row buffer 2,560.
            if (_frameBuffer == IntPtr.Zero || _frameWidth != header.BmiHeader.Width || _frameHeight != Math.Abs(header.BmiHeader.Height))
            {
                if (_frameBuffer != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(_frameBuffer);
                }
                _frameWidth = header.BmiHeader.Width;
                _frameHeight = Math.Abs(header.BmiHeader.Height);
                _frameBuffer = Marshal.AllocHGlobal(4 * _frameWidth * _frameHeight);
                _rowBuffer = new byte[4 * _frameWidth];
            }

            _mediaControl = _filterGraph as IMediaControl;
            return _mediaControl != null;
        }

        /// <summary>
        /// Chooses the capture pin's media type of the camera's format (size, and sub type where the format names it).
        /// </summary>
        private static void SetStreamFormat(IAMStreamConfig streamConfig, Dictionary<ICCamera.FormatKey, object> format)
        {
            // Height must be present whenever Width is; MediaTypeGuid is optional but must hold a
            // Guid when present.
            int width = Convert.ToInt32(format[ICCamera.FormatKey.Width]);
            int height = Convert.ToInt32(format[ICCamera.FormatKey.Height]);
            object subType;
            format.TryGetValue(ICCamera.FormatKey.MediaTypeGuid, out subType);

            streamConfig.GetNumberOfCapabilities(out int count, out int size);
            // One block of the size GetNumberOfCapabilities reports is reused for every
            // capability.
            IntPtr capsPointer = Marshal.AllocCoTaskMem(size);
            try
            {
                for (int i = 0; i < count; i++)
                {
                    // The first capability matching width, height and sub type wins; when none
                    // matches, the pin keeps its format.
                    if (streamConfig.GetStreamCaps(i, out AMMediaType mediaType, capsPointer) < 0 || mediaType == null)
                    {
                        continue;
                    }
                    bool isMatched = false;
                    if (mediaType.formatType == FormatType.VideoInfo && mediaType.formatPtr != IntPtr.Zero)
                    {
                        VideoInfoHeader header = (VideoInfoHeader)Marshal.PtrToStructure(mediaType.formatPtr, typeof(VideoInfoHeader));
                        isMatched = header.BmiHeader.Width == width && Math.Abs(header.BmiHeader.Height) == height
                            && (subType == null || (Guid)subType == mediaType.subType);
                    }
                    if (isMatched)
                    {
                        streamConfig.SetFormat(mediaType);
                    }
                    DsUtils.FreeAMMediaType(mediaType);
                    if (isMatched)
                    {
                        break;
                    }
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(capsPointer);
            }
        }

        /// <summary>
        /// Any field may be null, so this can follow a partial BuildGraph; _mediaControl is the
        /// graph itself and is not released separately.
        /// </summary>
        private void ReleaseGraph()
        {
            ReleaseComObject(_nullRenderer);
            ReleaseComObject(_sampleGrabber);
            ReleaseComObject(_sourceFilter);
            ReleaseComObject(_filterGraph);
            _nullRenderer = null;
            _sampleGrabber = null;
            _sourceFilter = null;
            _filterGraph = null;
            _mediaControl = null;
        }

        /// <summary>
        /// Only runtime callable wrappers are released; null and plain objects are skipped.
        /// </summary>
        private static void ReleaseComObject(object comObject)
        {
            if (comObject != null && Marshal.IsComObject(comObject))
            {
                Marshal.ReleaseComObject(comObject);
            }
        }

        /// <summary>
        /// A frame from the sample grabber: RGB32 bottom-up, copied as it is into the session's frame buffer.
        /// </summary>
        public int SampleCB(double SampleTime, IMediaSample pSample)
        {
            if (pSample == null || pSample.GetPointer(out IntPtr pBuffer) < 0)
            {
                return 0;
            }
            // The buffer and size are read once into locals, so one frame is copied with one size.
            IntPtr frameBuffer = _frameBuffer;
            int width = _frameWidth;
            int height = _frameHeight;
            int length = 4 * width * height;
            // A frame shorter than the expected length, or one arriving before a buffer exists, is
            // dropped.
            if (frameBuffer == IntPtr.Zero || pSample.GetActualDataLength() < length)
            {
                return 0;
            }
            // RGB32 rows are always a multiple of 4 bytes, so the stride is exactly 4 * width;
            // rows are copied in order, keeping the frame bottom-up.
            int stride = 4 * width;
            for (int y = 0; y < height; y++)
            {
                Marshal.Copy(pBuffer + y * stride, _rowBuffer, 0, stride);
                Marshal.Copy(_rowBuffer, 0, frameBuffer + y * stride, stride);
            }

            StreamReceiver[] receivers;
            // The receivers are called on a copy taken under the lock, so a receiver may add or
            // remove receivers during its call.
            lock (_receivers)
            {
                receivers = _receivers.ToArray();
            }
            foreach (StreamReceiver receiver in receivers)
            {
                receiver(this, frameBuffer, length, pSample, width, height);
            }
            return 0;
        }

        public int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            return 0;
        }
    }
}
