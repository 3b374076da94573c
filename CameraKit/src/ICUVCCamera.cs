/*
 * Wraps one DirectShow video capture device so it can be listed, configured and watched through
 * the shared camera interface. The constructor builds a filter graph around the device's source
 * filter and keeps its capture pin. supportedFormats reads the pin's stream capabilities into
 * format dictionaries, and setFormat stores one and asks ICCameraStreamProxy to restart the
 * stream. Image settings are read and written through the source filter's IAMVideoProcAmp and
 * IAMCameraControl interfaces, and changes are broadcast through NSNotificationCenter.
 * UpdateSelfInfoSlow is meant to be called repeatedly to post frame rate and any settings changed
 * on the device. PrepareToDetach drops the COM references, after which getters return zero or
 * default values.
 */
using DirectShowLib;
using Emgu.CV;
using com.dormetro.windows.ToolKit;
using System;
using System.Windows.Controls;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using com.dormetro.windows.USBLibrary;

namespace com.dormetro.windows.CameraKit
{
    /// <summary>
    /// This class implements the UVC Camera functionality to control the UVC Camera.
    /// </summary>
    public class ICUVCCamera : ICCamera
    {
        /// <summary>
        /// Set only in the constructor, and only when the object passed in is a DsDevice; otherwise
        /// it stays null and the model and path properties fall back to the base class.
        /// </summary>
        public DsDevice Device { get; }

        /// <summary>
        /// The usb HID port.
        /// </summary>
        protected USBHidPort USB;

        /// <summary>
        /// Changed by setAutoWhiteBalance before it touches the device, and reported in its
        /// AutoWhitebalanceChanged notification.
        /// </summary>
        public bool IsAutoWhiteBalance { get; set; } = true;
        /// <summary>
        /// One reusable payload per notification kind. UpdateSelfInfoSlow clears and refills the
        /// same instance for each post, so a listener that keeps the Hashtable sees its contents
        /// replaced on the next change of that kind.
        /// </summary>
        readonly Hashtable _postFPSData = new Hashtable();
        readonly Hashtable _postPowerlineFrequencyChangedData = new Hashtable();
        readonly Hashtable _postBrightnessChangedData = new Hashtable();
        readonly Hashtable _postContrastChangedData = new Hashtable();
        readonly Hashtable _postGammaChangedData = new Hashtable();
        readonly Hashtable _postHueChangedData = new Hashtable();
        readonly Hashtable _postSaturationChangedData = new Hashtable();
        readonly Hashtable _postSharpnessChangedData = new Hashtable();
        readonly Hashtable _postWhitebalanceChangedData = new Hashtable();
        readonly Hashtable _postAutoWhitebalanceChangedData = new Hashtable();
        readonly Hashtable _postFocusChangedData = new Hashtable();
        readonly Hashtable _postAutoFocusChangedData = new Hashtable();
        /// <summary>
        /// Source filter added to _filterGraph for Device. Every property getter and setter reaches
        /// the hardware by casting this to IAMVideoProcAmp or IAMCameraControl, so while it is null
        /// they do nothing and getters report zero.
        /// </summary>
        private IBaseFilter _baseFilter;
        private IFilterGraph2 _filterGraph;
        /// <summary>
        /// Capture-category pin of the source filter; supportedFormats casts it to IAMStreamConfig
        /// to enumerate formats.
        /// </summary>
        private IPin _pRaw;
        /// <summary>
        /// Counts failed AddSourceFilterForMoniker attempts in the constructor; the loop stops
        /// after five.
        /// </summary>
        public int retryTime_ToGetSource;
        /// <summary>
        /// Time of the last FPS post. CameraFrames is divided by the seconds since this moment,
        /// then both are reset together.
        /// </summary>
        private DateTime _lastDateTime;
        /// <summary>
        /// Last polled powerline frequency. It starts at the enum's default value, so the first
        /// poll posts a change whenever the device reports anything else.
        /// </summary>
        private PowerlineFrequency _powerlineFrequency;

        /// <summary>
        /// Last values seen by UpdateSelfInfoSlow. They start at 0 or false, so the first poll
        /// posts a notification for every setting that is not zero. The set methods do not update
        /// them, so after a set the next poll posts the same change again, this time with
        /// AutoImageAdjust.
        /// </summary>
        private short _previousBrightness;
        private short _previousContrast;
        private short _previousGamma;
        private short _previousHue;
        private short _previousSaturation;
        private short _previousSharpness;
        private short _previousWhitebalanceValue;
        private bool _previousAutoWhitebalanceStatus;
        private short _previousFocusDistance;
        private bool _previousAutoFocusStatus;
        /// <summary>
        /// Makes a call to UpdateSelfInfoSlow return at once while an earlier call is still
        /// running.
        /// </summary>
        private bool isDoingUpdateSelfInfoSlow;

        /// <summary>
        /// Format last accepted by setFormat; getFormat returns it, and it is null until the first
        /// setFormat.
        /// </summary>
        Dictionary<FormatKey, object> _videoFormat;

        /// <summary>
        /// Set by setFocus just before it calls setAutoFocus(false), so that call skips writing the
        /// focus value again; setAutoFocus clears it. _isWhitebalanceChanged works the same way for
        /// setWhiteBalance and setAutoWhiteBalance.
        /// </summary>
        bool _isFocusChanged;
        bool _isWhitebalanceChanged;
        /// <summary>
        /// Only stored and reported by setFilter and getFilter; nothing in this class applies it to
        /// the video.
        /// </summary>
        private FilterType _filterType;

        /// <summary>
        /// Any exception here is caught and ignored, so a failed construction leaves a
        /// usable-looking object whose filter, pin or graph may be null. Passing null or a
        /// non-DsDevice object leaves all device fields unset.
        /// </summary>
        public ICUVCCamera(object device)
        {
            try
            {
                if (device != null)
                {
                    // A non-DsDevice argument gives null here, and the Device.DevicePath read
                    // below then throws into the empty catch.
                    Device = device as DsDevice;
                    USB = new USBHidPort();
                    // The device path serves as the camera's UUID and is also handed to the USB
                    // HID port.
                    UUID = USB.VideoDevPath = Device.DevicePath;

                    _filterGraph = new FilterGraph() as IFilterGraph2;
                    
                    retryTime_ToGetSource = 0;
                    // Adding the source filter can fail at first, so it is tried up to five times
                    // with 500 ms pauses, about 2.5 seconds in the worst case. An HRESULT of 0
                    // (S_OK) ends the loop early.
                    while(retryTime_ToGetSource < 5)
                    {
                        if (_filterGraph.AddSourceFilterForMoniker(Device.Mon, null, Device.Name, out _baseFilter) == 0)
                        {
                            break;
                        }

                        System.Threading.Thread.Sleep(500);
                        retryTime_ToGetSource++;
                    }
                    
                    // First pin of the capture category, index 0; preview or still pins are not
                    // used.
                    _pRaw = DsFindPin.ByCategory(_baseFilter, PinCategory.Capture, 0);

                    // Resolution, powerline frequency and filter are marked supported for every
                    // UVC camera built with a device. White balance and manual focus are not set
                    // here, so their polling in UpdateSelfInfoSlow depends on those capabilities
                    // being set somewhere else.
                    SupportCapability[Capability.Resolution] = true;
                    SupportCapability[Capability.PowerlineFrequency] = true;
                    SupportCapability[Capability.Filter] = true;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Uses the DirectShow friendly name, or the fixed text "UVC Camera" when that name is
        /// empty; ShortModel uses the same rule.
        /// </summary>
        public override string Model => Device != null ? (!string.IsNullOrEmpty(Device.Name) ? Device.Name : "UVC Camera") : base.Model;

        public override string ShortModel => Device != null ? (!string.IsNullOrEmpty(Device.Name) ? Device.Name : "UVC Camera") : base.ShortModel;

        public override string DevicePath => Device != null ? Device.DevicePath : base.DevicePath;

        #region Updating Self Info Function

        /// <summary>
        /// Updates the self information slow.
        /// </summary>
        public override void UpdateSelfInfoSlow()
        {
            if (isDoingUpdateSelfInfoSlow) return;

            isDoingUpdateSelfInfoSlow = true;

            // DateTime is a struct, so this test is always true. On the first call _lastDateTime
            // still holds its default value, so resultTime is very large and the posted FPS comes
            // out as 0.
            if (_lastDateTime != null)
            {
                DateTime now = DateTime.Now;
                double resultTime = (now - _lastDateTime).TotalSeconds;
                if (resultTime >= 1)
                {
                    _lastDateTime = now;

                    // Frames per second cut down to one decimal: 47 frames over 1.55 s gives
                    // 30.32, times 10 is 303.2, floored to 303, divided by 10 is 30.3.
                    double fps = Math.Floor(CameraFrames / resultTime * 10) / 10;

                    // FPS is posted at most once a second; between posts CameraFrames keeps
                    // counting.
                    if (_postFPSData.Count > 0) _postFPSData.Clear();
                    _postFPSData.Add("Camera", this);
                    _postFPSData.Add("FPS", fps);
                    NSNotificationCenter.defaultCenter.postNotification("UpdateFPS", this, _postFPSData);

                    CameraFrames = 0;
                }
            }

            // Reading settings back from the device happens only when the camera manager enables
            // polling. Each setting is compared with its _previous value and posted only when it
            // differs.
            if (ICCameraManager.IsSupportPolling)
            {
                // getFrequency maps the device's value to an enum; unknown device values come back
                // as 60 Hz.
                getFrequency(out PowerlineFrequency currentPowerlineFrequency, PropertyValueType.Current);
                if (_powerlineFrequency != currentPowerlineFrequency)
                {
                    if (_postPowerlineFrequencyChangedData.Count > 0) _postPowerlineFrequencyChangedData.Clear();
                    _postPowerlineFrequencyChangedData.Add("Camera", this);
                    // Mode 0 means 50 Hz and 1 means 60 Hz. For None no mode key is added, so
                    // listeners must allow it to be missing.
                    if (currentPowerlineFrequency == PowerlineFrequency._50Hz)
                    {
                        _postPowerlineFrequencyChangedData.Add("PowerlineFrequencyMode", 0);
                    }
                    else if (currentPowerlineFrequency == PowerlineFrequency._60Hz)
                    {
                        _postPowerlineFrequencyChangedData.Add("PowerlineFrequencyMode", 1);
                    }
                    // AutoImageAdjust = true marks a change found by polling; the notifications
                    // posted by the set methods do not carry this key.
                    _postPowerlineFrequencyChangedData.Add("AutoImageAdjust", true);
                    NSNotificationCenter.defaultCenter.postNotification("PowerlineFrequencyChanged", this,
                        _postPowerlineFrequencyChangedData);
                    _powerlineFrequency = currentPowerlineFrequency;
                }

                //Brightness

                getBrightness(out short curBrightness, PropertyValueType.Current);
                if (_previousBrightness != curBrightness)
                {
                    if (_postBrightnessChangedData.Count > 0) _postBrightnessChangedData.Clear();
                    _postBrightnessChangedData.Add("Camera", this);
                    _postBrightnessChangedData.Add("BrightnessValue", curBrightness);
                    _postBrightnessChangedData.Add("AutoImageAdjust", true);
                    NSNotificationCenter.defaultCenter.postNotification("BrightnessChanged", this,
                        _postBrightnessChangedData);
                    _previousBrightness = curBrightness;
                }

                //Contrast

                getContrast(out short curContrast, PropertyValueType.Current);
                if (_previousContrast != curContrast)
                {
                    if (_postContrastChangedData.Count > 0) _postContrastChangedData.Clear();
                    _postContrastChangedData.Add("Camera", this);
                    _postContrastChangedData.Add("ContrastValue", curContrast);
                    _postContrastChangedData.Add("AutoImageAdjust", true);
                    NSNotificationCenter.defaultCenter.postNotification("ContrastChanged", this,
                        _postContrastChangedData);
                    _previousContrast = curContrast;
                }

                //Gamma

                getGamma(out short curGamma, PropertyValueType.Current);
                if (_previousGamma != curGamma)
                {
                    if (_postGammaChangedData.Count > 0) _postGammaChangedData.Clear();
                    _postGammaChangedData.Add("Camera", this);
                    _postGammaChangedData.Add("GammaValue", curGamma);
                    _postGammaChangedData.Add("AutoImageAdjust", true);
                    NSNotificationCenter.defaultCenter.postNotification("GammaChanged", this, _postGammaChangedData);
                    _previousGamma = curGamma;
                }

                //Hue

                getHue(out short curHue, PropertyValueType.Current);
                if (_previousHue != curHue)
                {
                    if (_postHueChangedData.Count > 0) _postHueChangedData.Clear();
                    _postHueChangedData.Add("Camera", this);
                    _postHueChangedData.Add("HueValue", curHue);
                    _postHueChangedData.Add("AutoImageAdjust", true);
                    NSNotificationCenter.defaultCenter.postNotification("HueChanged", this, _postHueChangedData);
                    _previousHue = curHue;
                }

                //Saturation

                getSaturation(out short curSaturation, PropertyValueType.Current);
                if (_previousSaturation != curSaturation)
                {
                    if (_postSaturationChangedData.Count > 0) _postSaturationChangedData.Clear();
                    _postSaturationChangedData.Add("Camera", this);
                    _postSaturationChangedData.Add("SaturationValue", curSaturation);
                    _postSaturationChangedData.Add("AutoImageAdjust", true);
                    NSNotificationCenter.defaultCenter.postNotification("SaturationChanged", this,
                        _postSaturationChangedData);
                    _previousSaturation = curSaturation;
                }

                //Sharpness

                getSharpness(out short curSharpness, PropertyValueType.Current);
                if (_previousSharpness != curSharpness)
                {
                    if (_postSharpnessChangedData.Count > 0) _postSharpnessChangedData.Clear();
                    _postSharpnessChangedData.Add("Camera", this);
                    _postSharpnessChangedData.Add("SharpnessValue", curSharpness);
                    _postSharpnessChangedData.Add("AutoImageAdjust", true);
                    NSNotificationCenter.defaultCenter.postNotification("SharpnessChanged", this,
                        _postSharpnessChangedData);
                    _previousSharpness = curSharpness;
                }

                // White balance is read only when the capability is set. Its notifications carry
                // no AutoImageAdjust key.
                if (hasCapability(Capability.WhiteBalance))
                {
                    getWhiteBalance(out short currentWhitebalanceValue, PropertyValueType.Current);
                    if (_previousWhitebalanceValue != currentWhitebalanceValue)
                    {
                        if (_postWhitebalanceChangedData.Count > 0) _postWhitebalanceChangedData.Clear();
                        _postWhitebalanceChangedData.Add("Camera", this);
                        _postWhitebalanceChangedData.Add("WhitebalanceValue", currentWhitebalanceValue);
                        NSNotificationCenter.defaultCenter.postNotification("WhitebalanceChanged", this,
                            _postWhitebalanceChangedData);
                        _previousWhitebalanceValue = currentWhitebalanceValue;
                    }


                    // An unknown or failed flag read counts as auto here, so an unsupported
                    // control reads as auto white balance on.
                    getAutoWhiteBalance(out var currentAutoWhitebalanceStatus);
                    if (_previousAutoWhitebalanceStatus != currentAutoWhitebalanceStatus)
                    {
                        if (_postAutoWhitebalanceChangedData.Count > 0) _postAutoWhitebalanceChangedData.Clear();
                        _postAutoWhitebalanceChangedData.Add("Camera", this);
                        _postAutoWhitebalanceChangedData.Add("AutoWhitebalanceStatus",
                            currentAutoWhitebalanceStatus);
                        NSNotificationCenter.defaultCenter.postNotification("AutoWhitebalanceChanged", this,
                            _postAutoWhitebalanceChangedData);
                        _previousAutoWhitebalanceStatus = currentAutoWhitebalanceStatus;
                    }
                }


                // Focus is polled only for cameras marked with manual focus. Each getFocus and
                // getAutoFocus call here goes through Dispatcher.Invoke.
                if (hasCapability(Capability.ManualFocus))
                {
                    getFocus(out short curFocus, PropertyValueType.Current);
                    if (_previousFocusDistance != curFocus)
                    {
                        if (_postFocusChangedData.Count > 0) _postFocusChangedData.Clear();
                        _postFocusChangedData.Add("Camera", this);
                        _postFocusChangedData.Add("FocusValue", curFocus);
                        NSNotificationCenter.defaultCenter.postNotification("FocusChanged", this,
                            _postFocusChangedData);
                        _previousFocusDistance = curFocus;
                    }


                    getAutoFocus(out bool curAutoFocus);
                    if (_previousAutoFocusStatus != curAutoFocus)
                    {
                        if (_postAutoFocusChangedData.Count > 0) _postAutoFocusChangedData.Clear();
                        _postAutoFocusChangedData.Add("Camera", this);
                        _postAutoFocusChangedData.Add("AutoFocusStatus", curAutoFocus);
                        NSNotificationCenter.defaultCenter.postNotification("AutoFocusChanged", this,
                            _postAutoFocusChangedData);
                        _previousAutoFocusStatus = curAutoFocus;
                    }
                }
            }//if (ICCameraManager.IsSupportPolling)
            // Not reached if a getter above throws, and then every later call returns at the guard
            // at the top.
            isDoingUpdateSelfInfoSlow = false;
        }
        #endregion

        #region Camera Queries

        /// <summary>
        /// Lists MJPG, YUY2, NV12 and RGB24 formats with a VideoInfo header, largest pixel area
        /// first. Unless isSupportFullFormats is true, each resolution keeps one preferred entry.
        /// For devices whose path lacks vid_1778, the list is cut after the first format below
        /// 307200 pixels. Any exception is logged when logging is on, and the list built so far is
        /// returned.
        /// </summary>
        public override List<Dictionary<FormatKey, object>> supportedFormats(bool isSupportFullFormats = false)
        {
            List<Dictionary<FormatKey, object>> resultList = new List<Dictionary<FormatKey, object>>();
            try
            {
                // After PrepareToDetach, or when no capture pin was found, this cast gives null
                // and the next call throws into the catch, so an empty list is returned.
                IAMStreamConfig streamConfig = _pRaw as IAMStreamConfig;
                streamConfig.GetNumberOfCapabilities(out int count, out int size);
                // One buffer of the reported size is reused for every GetStreamCaps call. It must
                // hold a VIDEO_STREAM_CONFIG_CAPS record, and GetNumberOfCapabilities returns that
                // size.
                IntPtr taskMemPointer = Marshal.AllocCoTaskMem(size);
                AMMediaType mediaConfig = null;
                if (ICCameraManager.IsSupportLog)
                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, new Hashtable()
                { { "0", Thread.CurrentThread.ManagedThreadId }, {"1", this.CameraInstanceName + "   video Stream format Count " + count.ToString() }});
                for (int i = 0; i < count; i++)
                {
                    streamConfig.GetStreamCaps(i, out mediaConfig, taskMemPointer);
                    // Other format types, such as VideoInfo2, and other subtypes are skipped even
                    // when the device offers them; they are only written to the log.
                    if (mediaConfig.formatType == FormatType.VideoInfo
                        && (mediaConfig.subType == MediaSubType.MJPG || mediaConfig.subType == MediaSubType.YUY2
                            || mediaConfig.subType == MediaSubType.NV12 || mediaConfig.subType == MediaSubType.RGB24))
                    {
                        // Width and height come from the bitmap header inside the VideoInfoHeader
                        // at formatPtr.
                        VideoInfoHeader vih = (VideoInfoHeader)Marshal.PtrToStructure(mediaConfig.formatPtr, typeof(VideoInfoHeader));
                        if (ICCameraManager.IsSupportLog)
                            NSNotificationCenter.defaultCenter.postNotification("Logger", this, new Hashtable()
                        { { "0", Thread.CurrentThread.ManagedThreadId }, {"1", "video Stream format " + i.ToString() + "\r\n"
                        + "mediaConfig.formatType " + mediaConfig.formatType.ToString() + "\r\n"
                        + "mediaConfig.subType " + mediaConfig.subType.ToString()  + "\r\n"
                        + "videoInfoHeader w " + vih.BmiHeader.Width + "\r\n"
                        + "videoInfoHeader h " + vih.BmiHeader.Height + "\r\n"
                        + "videoInfoHeader avgT " + vih.AvgTimePerFrame + "\r\n"
                        }});

                        Dictionary<FormatKey, object> dictionary = new Dictionary<FormatKey, object>()
                    {
                        { FormatKey.Width, vih.BmiHeader.Width },
                        { FormatKey.Height, vih.BmiHeader.Height }
                    };

                        // MJPEG is the starting value, but the four subtypes allowed by the test
                        // above each set their own value here.
                        com.dormetro.windows.CameraKit.ICCamera.MediaType resultMediaType = MediaType.MJPEG;
                        if (mediaConfig.subType == MediaSubType.MJPG)
                        {
                            resultMediaType = MediaType.MJPEG;
                        }
                        else if (mediaConfig.subType == MediaSubType.YUY2)
                        {
                            resultMediaType = MediaType.YUY2;
                        }
                        else if (mediaConfig.subType == MediaSubType.NV12)
                        {
                            resultMediaType = MediaType.NV12;
                        }
                        else if (mediaConfig.subType == MediaSubType.RGB24)
                        {
                            resultMediaType = MediaType.RGB24;
                        }

                        dictionary.Add(FormatKey.MediaType, resultMediaType);
                        dictionary.Add(FormatKey.MediaTypeGuid, mediaConfig.subType);
                        // AvgTimePerFrame is in 100-nanosecond units, so 333333 gives 10000000 /
                        // 333333 = 30 fps, with the fraction cut off. A value of 0 throws
                        // DivideByZeroException, and the catch then returns the unsorted list
                        // built so far.
                        int formatFPS = (int)(10000000 / vih.AvgTimePerFrame);
                        dictionary.Add(FormatKey.FPS, formatFPS);
                        dictionary.Add(FormatKey.Resolution, string.Format("{0}x{1}", vih.BmiHeader.Width, vih.BmiHeader.Height));
                        dictionary.Add(FormatKey.FormatInfo, string.Format("{0}x{1} {2}, FPS {3}", vih.BmiHeader.Width, vih.BmiHeader.Height, resultMediaType.ToString(), formatFPS));

                        resultList.Add(dictionary);
                    }
                    else if (ICCameraManager.IsSupportLog)
                    {
                        // Only for logging: the header is read here even for format types that are
                        // not VideoInfo.
                        VideoInfoHeader vih = (VideoInfoHeader)Marshal.PtrToStructure(mediaConfig.formatPtr, typeof(VideoInfoHeader));
                        NSNotificationCenter.defaultCenter.postNotification("Logger", this, new Hashtable()
                    { { "0", Thread.CurrentThread.ManagedThreadId }, {"1", "NOT SUPPORT \r\n"
                        + "video Stream format " + i.ToString() + "\r\n"
                        + "mediaConfig.formatType " + mediaConfig.formatType.ToString() + "\r\n"
                        + "mediaConfig.subType " + mediaConfig.subType.ToString()  + "\r\n"
                        + "videoInfoHeader w " + vih.BmiHeader.Width + "\r\n"
                        + "videoInfoHeader h " + vih.BmiHeader.Height + "\r\n"
                        + "videoInfoHeader avgT " + vih.AvgTimePerFrame + "\r\n"
                    }});
                    }

                }

                // Sorts by width times height, largest first. List.Sort is not stable, so formats
                // with the same area, such as one resolution in several media types, can come out
                // in any relative order.
                resultList.Sort((x, y) => (Convert.ToInt32(y[FormatKey.Width]) * Convert.ToInt32(y[FormatKey.Height])).CompareTo
                             (Convert.ToInt32(x[FormatKey.Width]) * Convert.ToInt32(x[FormatKey.Height])));


                // By default only one entry per resolution stays; see getWanttedVideoFormats.
                if (!isSupportFullFormats)
                    resultList = getWanttedVideoFormats(resultList);

                // Formats are kept down to 640x480 (exactly 307200 pixels), plus the first one
                // below. Sorted areas 1920x1080, 1280x720, 640x480, 320x240, 160x120 give the
                // first four. Paths containing vid_1778 keep the whole list.
                if (!Equals(null, Device) && Device.DevicePath.IndexOf("vid_1778") < 0)
                {
                    List<Dictionary<FormatKey, object>> neoResult = new List<Dictionary<FormatKey, object>>();
                    for (int i = 0; i < resultList.Count; i++)
                    {
                        if (Convert.ToInt32(resultList[i][FormatKey.Width]) * Convert.ToInt32(resultList[i][FormatKey.Height]) >= 307200)
                        {
                            neoResult.Add(resultList[i]);
                        }
                        else
                        {
                            // The first format below the threshold is added before the loop stops,
                            // so the smallest entry returned may be under 307200 pixels.
                            neoResult.Add(resultList[i]);
                            break;
                        }
                    }
                    resultList = neoResult;
                }
            }
            catch (Exception e)
            {
                if (ICCameraManager.IsSupportLog)
                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, new Hashtable()
                    { { "0", Thread.CurrentThread.ManagedThreadId }, { "1", string.Format(e.ToString()) } });
            }

            // May be empty when the pin or stream config is missing or the first capability read
            // fails.
            return resultList;
        }


        /// <summary>
        /// Returns one format per Resolution string, in the order each resolution first appears in
        /// source. The first matching entry is the default pick. When a resolution has several
        /// formats, the first MJPEG entry whose FPS is at least that default's FPS wins. For
        /// 1920x1080 YUY2 at 5 fps followed by 1920x1080 MJPEG at 30 fps, the MJPEG one is kept.
        /// </summary>
        private List<Dictionary<FormatKey, object>> getWanttedVideoFormats(List<Dictionary<FormatKey, object>> source)
        {
            List<Dictionary<FormatKey, object>> result = new List<Dictionary<FormatKey, object>>();
            for (int i = 0; i < source.Count; i++)
            {
                // Skips a resolution already added, so later duplicates of a size are not
                // processed again.
                if (result.Where(dict =>
                {
                    return dict.ContainsKey(ICCamera.FormatKey.Resolution) && dict[ICCamera.FormatKey.Resolution].ToString() == source[i][ICCamera.FormatKey.Resolution].ToString();
                }).ToList().Count <= 0)
                {
                    // Collects every format with this resolution, the current one included, so the
                    // list is never empty here.
                    List<Dictionary<FormatKey, object>> allMatchedFormats = source.Where(dict =>
                    {
                        return dict.ContainsKey(ICCamera.FormatKey.Resolution) && dict[ICCamera.FormatKey.Resolution].ToString() == source[i][ICCamera.FormatKey.Resolution].ToString();
                    }).ToList();

                    if (allMatchedFormats.Count > 0)
                    {
                        Dictionary<FormatKey, object> preferedFormat = allMatchedFormats[0];
                        if (allMatchedFormats.Count > 1)
                        {
                            foreach (var matchedFormat in allMatchedFormats)
                            {
                                // The comparison stays against the first match until the loop
                                // breaks. The MediaType value is turned back into the enum by a
                                // case-insensitive parse of its name.
                                if (Convert.ToInt32(matchedFormat[ICCamera.FormatKey.FPS]) >= Convert.ToInt32(preferedFormat[ICCamera.FormatKey.FPS])
                                    && (MediaType)Enum.Parse(typeof(MediaType), matchedFormat[ICCamera.FormatKey.MediaType].ToString(), true) == MediaType.MJPEG)
                                {
                                    preferedFormat = matchedFormat;
                                    break;
                                }
                            }
                        }
                        // If no MJPEG entry qualifies, the first match for this resolution is
                        // kept, whatever its media type.
                        result.Add(preferedFormat);
                    }
                }
            }
            return result;
        }

        #endregion

        #region Camera Endpoints

        /// <summary>
        /// Locks the camera instance so two format changes can't interleave the store and the
        /// restart. The stream is restarted only when the Resolution text differs from the stored
        /// format. A format with the same resolution but a different media type or FPS is not
        /// stored and does not restart the stream, yet ResolutionChanged is still posted. format
        /// must contain a Resolution key.
        /// </summary>
        public override CommandReturnValue setFormat(Dictionary<FormatKey, object> format)
        {
            lock (this)
            {
                if (_videoFormat == null || _videoFormat[FormatKey.Resolution].ToString() != format[FormatKey.Resolution].ToString())
                {
                    // Stored before restartStream runs, so getFormat already returns the new
                    // format while the restart is under way.
                    _videoFormat = format;
                    ICCameraStreamProxy.sharedProxy.restartStream(this);
                }

                Hashtable data = new Hashtable()
                    {
                        { "Camera", this },
                        { "Format", format }
                    };
                NSNotificationCenter.defaultCenter.postNotification("ResolutionChanged", this, data);
            }
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Returns the stored dictionary itself, or null before any setFormat.
        /// </summary>
        public override CommandReturnValue getFormat(out Dictionary<FormatKey, object> format)
        {
            format = _videoFormat;
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Writes through SetVideoPropertyValue, which swallows errors, so Successed is returned
        /// even when the device rejects the value. The other image setters with notifications
        /// follow the same pattern, and none of them updates the _previous value used by polling.
        /// </summary>
        public override CommandReturnValue setBrightness(short value)
        {
            SetVideoPropertyValue(VideoProcAmpProperty.Brightness, value);
            Hashtable data = new Hashtable()
            {
                { "Camera", this },
                { "BrightnessValue", value }
            };
            NSNotificationCenter.defaultCenter.postNotification("BrightnessChanged", this, data);
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Passes the value type through to GetVideoPropertyValue: Current reads the live setting,
        /// while Minimum, Maximum, Delta and Default read the device's range.
        /// </summary>
        public override CommandReturnValue getBrightness(out short value, PropertyValueType type)
        {
            return GetVideoPropertyValue(VideoProcAmpProperty.Brightness, out value, type);
        }

        public override CommandReturnValue setContrast(short value)
        {
            SetVideoPropertyValue(VideoProcAmpProperty.Contrast, value);
            Hashtable data = new Hashtable()
            {
                { "Camera", this },
                { "ContrastValue", value }
            };
            NSNotificationCenter.defaultCenter.postNotification("ContrastChanged", this, data);
            return CommandReturnValue.Successed;
        }

        public override CommandReturnValue getContrast(out short value, PropertyValueType type)
        {
            return GetVideoPropertyValue(VideoProcAmpProperty.Contrast, out value, type);
        }

        public override CommandReturnValue setGamma(short value)
        {
            SetVideoPropertyValue(VideoProcAmpProperty.Gamma, value);
            Hashtable data = new Hashtable()
            {
                { "Camera", this },
                { "GammaValue", value }
            };
            NSNotificationCenter.defaultCenter.postNotification("GammaChanged", this, data);
            return CommandReturnValue.Successed;
        }

        public override CommandReturnValue getGamma(out short value, PropertyValueType type)
        {
            return GetVideoPropertyValue(VideoProcAmpProperty.Gamma, out value, type);
        }

        public override CommandReturnValue setHue(short value)
        {
            SetVideoPropertyValue(VideoProcAmpProperty.Hue, value);
            Hashtable data = new Hashtable()
            {
                { "Camera", this },
                { "HueValue", value }
            };
            NSNotificationCenter.defaultCenter.postNotification("HueChanged", this, data);
            return CommandReturnValue.Successed;
        }

        public override CommandReturnValue getHue(out short value, PropertyValueType type)
        {
            return GetVideoPropertyValue(VideoProcAmpProperty.Hue, out value, type);
        }

        public override CommandReturnValue setSaturation(short value)
        {
            SetVideoPropertyValue(VideoProcAmpProperty.Saturation, value);
            Hashtable data = new Hashtable()
            {
                { "Camera", this },
                { "SaturationValue", value }
            };
            NSNotificationCenter.defaultCenter.postNotification("SaturationChanged", this, data);
            return CommandReturnValue.Successed;
        }

        public override CommandReturnValue getSaturation(out short value, PropertyValueType type)
        {
            return GetVideoPropertyValue(VideoProcAmpProperty.Saturation, out value, type);
        }

        public override CommandReturnValue setSharpness(short value)
        {
            SetVideoPropertyValue(VideoProcAmpProperty.Sharpness, value);
            Hashtable data = new Hashtable()
            {
                { "Camera", this },
                { "SharpnessValue", value }
            };
            NSNotificationCenter.defaultCenter.postNotification("SharpnessChanged", this, data);
            return CommandReturnValue.Successed;
        }

        public override CommandReturnValue getSharpness(out short value, PropertyValueType type)
        {
            return GetVideoPropertyValue(VideoProcAmpProperty.Sharpness, out value, type);
        }

        /// <summary>
        /// Backlight compensation, color enable and gain are written without posting any
        /// notification.
        /// </summary>
        public override CommandReturnValue setBacklightCompensation(short value)
        {
            SetVideoPropertyValue(VideoProcAmpProperty.BacklightCompensation, value);
            return CommandReturnValue.Successed;
        }

        public override CommandReturnValue getBacklightCompensation(out short value, PropertyValueType type)
        {
            return GetVideoPropertyValue(VideoProcAmpProperty.BacklightCompensation, out value, type);
        }

        public override CommandReturnValue setColorEnable(short value)
        {
            SetVideoPropertyValue(VideoProcAmpProperty.ColorEnable, value);
            return CommandReturnValue.Successed;
        }

        public override CommandReturnValue getColorEnable(out short value, PropertyValueType type)
        {
            return GetVideoPropertyValue(VideoProcAmpProperty.ColorEnable, out value, type);
        }

        public override CommandReturnValue setGain(short value)
        {
            SetVideoPropertyValue(VideoProcAmpProperty.Gain, value);
            return CommandReturnValue.Successed;
        }

        public override CommandReturnValue getGain(out short value, PropertyValueType type)
        {
            return GetVideoPropertyValue(VideoProcAmpProperty.Gain, out value, type);
        }

        /// <summary>
        /// _isFocusChanged must be set before setAutoFocus(false) is called; it makes that call
        /// skip reading focus back and writing it again, so the value written here stays. Listeners
        /// get AutoFocusChanged (false) first, from setAutoFocus, and then FocusChanged.
        /// </summary>
        public override CommandReturnValue setFocus(short value)
        {
            _isFocusChanged = true;
            SetCameraControlFlag(CameraControlProperty.Focus, value, CameraControlFlags.Manual);
            setAutoFocus(false);

            Hashtable data = new Hashtable()
            {
                { "Camera", this },
                { "FocusValue", value }
            };
            NSNotificationCenter.defaultCenter.postNotification("FocusChanged", this, data);
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Runs the read synchronously on the object's dispatcher thread. The read's result is
        /// ignored and Successed is always returned; a failed read gives 0.
        /// </summary>
        public override CommandReturnValue getFocus(out short value, PropertyValueType type)
        {
            short tempValue = 0;
            // Invoke essential for getFocus without other getter functions
            this.Dispatcher.Invoke(() =>
            {
                GetCameraControlValue(CameraControlProperty.Focus, out tempValue, type);
            });
            value = tempValue;
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Without a preceding setFocus, reads the current focus and writes it back with the Auto
        /// or Manual flag, so only the mode changes. AutoFocusChanged carries the requested value
        /// even if the device write had no effect.
        /// </summary>
        public override CommandReturnValue setAutoFocus(bool value)
        {
            if (!_isFocusChanged)
            {
                getFocus(out short currentFocusValue, PropertyValueType.Current);
                if (value)
                {
                    SetCameraControlFlag(CameraControlProperty.Focus, currentFocusValue, CameraControlFlags.Auto);
                }
                else
                {
                    SetCameraControlFlag(CameraControlProperty.Focus, currentFocusValue, CameraControlFlags.Manual);
                }
            }
            // Cleared whichever branch ran, so the skip applies only to the single call made from
            // setFocus.
            _isFocusChanged = false;
            Hashtable data = new Hashtable()
                    {
                        { "Camera", this },
                        { "AutoFocusStatus", value }
                    };
            NSNotificationCenter.defaultCenter.postNotification("AutoFocusChanged", this, data);
            return CommandReturnValue.Successed;
        }
        // Invoke essential for getAutoFocus without other getter functions
        public override CommandReturnValue getAutoFocus(out bool value)
        {
            // Always overwritten inside the dispatcher call.
            bool tempValue = true;
            this.Dispatcher.Invoke(() =>
            {
                // Stays 0 when the filter lacks IAMCameraControl, which falls to the default case
                // and reports auto focus off.
                CameraControlFlags flag = 0;
                // The Get result is not checked; whatever flag comes back decides the value.
                if (_baseFilter is IAMCameraControl cameraControl)
                    cameraControl.Get(CameraControlProperty.Focus, out var _, out flag);
                switch (flag)
                {
                    case CameraControlFlags.Auto:
                        tempValue = true;
                        break;
                    case CameraControlFlags.Manual:
                    default:
                        tempValue = false;
                        break;
                }
            });
            value = tempValue;
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Writes the value in manual mode. It then calls setAutoWhiteBalance(false) with
        /// _isWhitebalanceChanged set, so that call only records the state and posts
        /// AutoWhitebalanceChanged. No WhitebalanceChanged notification is posted here; polling
        /// reports the new value later.
        /// </summary>
        public override CommandReturnValue setWhiteBalance(short value)
        {
            _isWhitebalanceChanged = true;
            SetVideoPropertyFlag(VideoProcAmpProperty.WhiteBalance, value, VideoProcAmpFlags.Manual);
            setAutoWhiteBalance(false);
            return CommandReturnValue.Successed;
        }

        public override CommandReturnValue getWhiteBalance(out short value, PropertyValueType type)
        {
            // The helper's result is ignored; a failed read leaves value at 0.
            GetVideoPropertyValue(VideoProcAmpProperty.WhiteBalance, out value, type);
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Outside the setWhiteBalance path, keeps the current temperature and rewrites it with the
        /// Auto or Manual flag. The value is first rounded down to the device's step.
        /// IsAutoWhiteBalance is updated even if the device write fails.
        /// </summary>
        public override CommandReturnValue setAutoWhiteBalance(bool value)
        {
            IsAutoWhiteBalance = value;
            if (!_isWhitebalanceChanged)
            {
                getWhiteBalance(out var getValue, PropertyValueType.Current);
                getWhiteBalance(out var deltaValue, PropertyValueType.Delta);
                // Rounds down to a multiple of the step: current 4650 with delta 100 gives 4650 /
                // 100 = 46, times 100 is 4600. A delta of 0 uses the raw value.
                var resultValue = deltaValue != 0 ? (Convert.ToInt32(getValue) / deltaValue) * deltaValue : Convert.ToInt32(getValue);

                if (value)
                {
                    SetVideoPropertyFlag(VideoProcAmpProperty.WhiteBalance, (int)resultValue, VideoProcAmpFlags.Auto);
                }
                else
                {
                    SetVideoPropertyFlag(VideoProcAmpProperty.WhiteBalance, (int)resultValue, VideoProcAmpFlags.Manual);
                }
            }
            _isWhitebalanceChanged = false;
            Hashtable data = new Hashtable()
            {
                { "Camera", this },
                { "AutoWhitebalanceStatus", IsAutoWhiteBalance}
            };
            NSNotificationCenter.defaultCenter.postNotification("AutoWhitebalanceChanged", this, data);
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Unlike getAutoFocus, an unknown flag here counts as auto. That includes None, which
        /// GetVideoPropertyFlag returns when the filter lacks IAMVideoProcAmp or Get fails.
        /// </summary>
        public override CommandReturnValue getAutoWhiteBalance(out bool value)
        {
            GetVideoPropertyFlag(VideoProcAmpProperty.WhiteBalance, out var flag);
            switch (flag)
            {
                case VideoProcAmpFlags.Auto:
                    value = true;
                    break;
                case VideoProcAmpFlags.Manual:
                    value = false;
                    break;
                default:
                    value = true;
                    break;
            }
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Writes VideoProcAmp property index 13 with device value 1 for 50 Hz, 2 for 60 Hz and 0
        /// otherwise. The notification's mode index is 0 for 50 Hz and 1 for 60 Hz, but stays 0 for
        /// every other value too, so None and 50 Hz post the same mode.
        /// </summary>
        public override CommandReturnValue setFrequency(PowerlineFrequency value)
        {
            // The VideoProcAmpProperty enum has no named member for this index, so the number is
            // cast; getFrequency reads the same index.
            var setProperty = 13;
            var convertedValue = 0;
            var convertedIndex = 0;
            if (value == PowerlineFrequency._50Hz)
            {
                convertedValue = 1;
                convertedIndex = 0;
            }
            else if (value == PowerlineFrequency._60Hz)
            {
                convertedValue = 2;
                convertedIndex = 1;
            }
            else
            {
                convertedValue = 0;
            }
            SetVideoPropertyValue((VideoProcAmpProperty)setProperty, convertedValue);
            Hashtable data = new Hashtable()
            {
                { "Camera", this },
                { "PowerlineFrequencyMode", convertedIndex}
            };
            NSNotificationCenter.defaultCenter.postNotification("PowerlineFrequencyChanged", this, data);
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Default is answered as 60 Hz without asking the device. Otherwise the device value is
        /// mapped: 1 is 50 Hz, 2 is 60 Hz, 0 and 3 are None, and anything else stays 60 Hz. For
        /// Minimum, Maximum or Delta, that range value goes through the same mapping.
        /// </summary>
        public override CommandReturnValue getFrequency(out PowerlineFrequency value, PropertyValueType type)
        {
            if (type == PropertyValueType.Default)
            {
                value = PowerlineFrequency._60Hz;
            }
            else
            {
                var setProperty = 13;
                value = PowerlineFrequency._60Hz;
                GetVideoPropertyValue((VideoProcAmpProperty)setProperty, out var length, type);
                switch (length)
                {
                    case 0:
                        value = PowerlineFrequency.None;
                        break;
                    case 1:
                        value = PowerlineFrequency._50Hz;
                        break;
                    case 2:
                        value = PowerlineFrequency._60Hz;
                        break;
                    case 3:
                        value = PowerlineFrequency.None;
                        break;
                    default:
                        break;
                }
            }
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Always passes the Manual flag, so writing any property through this helper also puts it
        /// under manual control. Exceptions from the COM call are caught, and the HRESULT is not
        /// checked.
        /// </summary>
        protected void SetVideoPropertyValue(VideoProcAmpProperty property, int value)
        {
            try
            {
                var flags = VideoProcAmpFlags.Manual;
                if (_baseFilter is IAMVideoProcAmp videoProcAmp)
                    videoProcAmp.Set(property, value, flags);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Like SetVideoPropertyValue, but the caller chooses the Auto or Manual flag; the white
        /// balance methods use it to switch modes.
        /// </summary>
        protected void SetVideoPropertyFlag(VideoProcAmpProperty property, int value, VideoProcAmpFlags flag)
        {
            IAMVideoProcAmp videoProcAmp = _baseFilter as IAMVideoProcAmp;
            try
            {
                if (videoProcAmp != null)
                {
                    videoProcAmp.Set(property, value, flag);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reports None when the filter lacks IAMVideoProcAmp or when Get does not return Ok.
        /// </summary>
        protected void GetVideoPropertyFlag(VideoProcAmpProperty property, out VideoProcAmpFlags flag)
        {
            flag = VideoProcAmpFlags.None;
            if (_baseFilter is IAMVideoProcAmp videoProcAmp)
                if (videoProcAmp.Get(property, out var value, out flag) != DsResults.Ok)
                    flag = VideoProcAmpFlags.None;
        }

        /// <summary>
        /// Always returns Successed, so a failed read looks the same as a real value of 0. Values
        /// are cut to short: 40000 becomes -25536. Any type other than the five handled ones gives
        /// 0.
        /// </summary>
        protected CommandReturnValue GetVideoPropertyValue(VideoProcAmpProperty property, out short value, PropertyValueType type)
        {
            value = 0;
            if (_baseFilter is IAMVideoProcAmp videoProcAmp)
            {
                VideoProcAmpFlags flags = VideoProcAmpFlags.None;
                // Current reads the live setting; every other type reads from GetRange.
                if (type == PropertyValueType.Current)
                {
                    if (videoProcAmp != null)
                    {
                        var getResult = videoProcAmp.Get(property, out var setValue, out flags);
                        if (getResult != DsResults.Ok)
                        {
                            value = 0;
                        }
                        else
                        {
                            value = (short)setValue;
                        }
                    }
                }
                else
                {
                    // Zero-initialized so that an unknown type in the switch below returns 0.
                    int minValue = 0, maxValue = 0, deltaValue = 0, defaultValue = 0;
                    if (videoProcAmp != null)
                    {
                        videoProcAmp.GetRange(property, out minValue, out maxValue, out deltaValue, out defaultValue, out flags);
                    }

                    switch (type)
                    {
                        case PropertyValueType.Minimum:
                            value = (short)minValue;
                            break;
                        case PropertyValueType.Maximum:
                            value = (short)maxValue;
                            break;
                        case PropertyValueType.Delta:
                            value = (short)deltaValue;
                            break;
                        case PropertyValueType.Default:
                            value = (short)defaultValue;
                            break;
                        default:
                            break;
                    }
                }
            }
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Unlike the VideoProcAmp setters, there is no try/catch: a COM exception from Set reaches
        /// the caller, and the returned HRESULT is ignored.
        /// </summary>
        public void SetCameraControlFlag(CameraControlProperty property, int value, CameraControlFlags flag)
        {
            if (_baseFilter is IAMCameraControl cameraControl)
                cameraControl.Set(property, value, flag);
        }

        /// <summary>
        /// Mirrors GetVideoPropertyValue for IAMCameraControl: Current reads the live value, other
        /// types read the range. The result is cut to short, and a missing interface or failed Get
        /// gives 0.
        /// </summary>
        private CommandReturnValue GetCameraControlValue(CameraControlProperty property, out short value, PropertyValueType type)
        {
            short length = 0;
            if (_baseFilter is IAMCameraControl cameraControl)
            {
                CameraControlFlags flags = CameraControlFlags.None;
                if (type == PropertyValueType.Current)
                {
                    var getResult = cameraControl.Get(property, out var setValue, out flags);
                    if (getResult != DsResults.Ok)
                    {
                        length = 0;
                    }
                    else
                    {
                        length = (short)setValue;
                    }
                }
                else
                {
                    int minValue = 0, maxValue = 0, deltaValue = 0, defaultValue = 0;
                    if (cameraControl != null)
                    {
                        cameraControl.GetRange(property, out minValue, out maxValue, out deltaValue, out defaultValue, out flags);
                    }

                    switch (type)
                    {
                        case PropertyValueType.Minimum:
                            length = (short)minValue;
                            break;
                        case PropertyValueType.Maximum:
                            length = (short)maxValue;
                            break;
                        case PropertyValueType.Delta:
                            length = (short)deltaValue;
                            break;
                        case PropertyValueType.Default:
                            length = (short)defaultValue;
                            break;
                        default:
                            break;
                    }
                }
            }
            value = length;
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Only remembers the filter and posts FilterChanged; any processing of frames is left to
        /// listeners.
        /// </summary>
        public override CommandReturnValue setFilter(FilterType value)
        {
            _filterType = value;
            Hashtable data = new Hashtable()
            {
                { "Camera", this },
                { "FilterType", value }
            };
            NSNotificationCenter.defaultCenter.postNotification("FilterChanged", this, data);
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Sealed, so classes derived from this one can't change how the stored filter is reported.
        /// </summary>
        public sealed override CommandReturnValue getFilter(out FilterType value)
        {
            value = _filterType;
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Prepare to detach.
        /// </summary>
        public override void PrepareToDetach()
        {
            // The pin and graph are released only when they really are COM objects, then set to
            // null. _baseFilter and USB are only set to null, with no release.
            if (_pRaw != null)
            {
                if (Marshal.IsComObject(_pRaw))
                Marshal.ReleaseComObject(_pRaw);
                _pRaw = null;
            }
            if (_baseFilter != null)
                _baseFilter = null;
            if (_filterGraph != null)
            {
                if (Marshal.IsComObject(_filterGraph))
                Marshal.ReleaseComObject(_filterGraph);
                _filterGraph = null;
            }
            if (USB != null)
                USB = null;
        }

        #endregion
    }
}
