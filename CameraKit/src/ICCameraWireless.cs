/*
 * Controls a network camera through HTTP GET requests that return JSON, behind the ICCamera
 * overrides. The constructor picks a stream format and capability flags from the device mode.
 * Getters such as getExposure and getAutoFocusMode return cached fields; when the cache is empty
 * they start an asynchronous request whose callback fills it for a later call. UpdateSelfInfoFast
 * reads the status JSON cached by GetDeviceStatus and posts NSNotificationCenter notifications
 * when exposure, focus or auto exposure change. Device writes pass through SetDeviceValueAction,
 * which sends one command at a time and queues the rest, while the resolution list comes from the
 * blocking WirelessAuthentication call.
 */
using com.dormetro.windows.ToolKit;
using DirectShowLib;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace com.dormetro.windows.CameraKit
{
    /// <summary>
    /// Each instance talks to one device at deviceIPAddress. The request builders that switch on
    /// APIFormat produce URLs only for apicgi and ipevoapicgi; for any other format the URL stays
    /// empty and nothing is sent. The two formats signal success differently in their replies:
    /// apicgi uses Status 1 or login 0, and ipevoapicgi uses Status 0.
    /// </summary>
    public class ICCameraWireless : ICCamera
    {
        /// <summary>
        /// Static, so one flag is shared by every ICCameraWireless instance. startFocus sets it,
        /// UpdateSelfInfoFast also sets it when the device reports focusing on its own, and it is
        /// cleared once the device reports focus status 0.
        /// </summary>
        static bool _isFocusButtonPress = false;
        /// <summary>
        /// Also static and shared. It holds 0 or the focus status latched while no press is
        /// tracked; a latched 1 marks a device-started focus and is reset to 0 right after
        /// DeviceFocusBegin is posted.
        /// </summary>
        static int _oldFocusStatus = 0;

        /// <summary>
        /// Start of the current frame-rate window in UpdateSelfInfoSlow. It holds DateTime's
        /// default value until the first call, so that call measures from it, posts a rate near
        /// zero and opens the first real window.
        /// </summary>
        DateTime _lastDateTime;
        /// <summary>
        /// Set once by the constructor. A value of 2 or more adds the snapshot status request to
        /// each IPCamera poll.
        /// </summary>
        public double APIVersion { get; } = 1;

        public override string CameraInstanceName
        {
            get { return m_cameraName; }
            set { m_cameraName = value; }
        }
        /// <summary>
        /// Default instance name; the constructor replaces it with the router name.
        /// </summary>
        string m_cameraName = "iZiggi Camera";

        bool m_isLoginStatus = true;

        /// <summary>
        /// Empty means not set: NetDeviceAccount and NetDevicePassword then substitute built-in
        /// defaults on read, so assigning an empty string brings the default back.
        /// </summary>
        string _wirelessDeviceAccount = string.Empty;
        string _wirelessDevicePassword = string.Empty;

        /// <summary>
        /// Reusable notification payloads. The exposure, auto exposure and FPS tables are cleared
        /// and refilled before each post; the focus tables receive their single Camera entry once
        /// and are posted unchanged afterwards.
        /// </summary>
        Hashtable _postFocusBeginData = new Hashtable();
        Hashtable _postFocusEndData = new Hashtable();
        Hashtable _postSingleFocusData = new Hashtable();
        Hashtable _postContinuousFocusData = new Hashtable();
        Hashtable _postAutoFocusChangedData = new Hashtable();
        Hashtable _postExposureChangedData = new Hashtable();
        Hashtable _postAutoExposureChangedData = new Hashtable();
        Hashtable _postFPSData = new Hashtable();

        /// <summary>
        /// True from setFormat until the device answers a resolution command. While it is set,
        /// CurrentResolutionRequest and CurrentResolutionResponesCallback leave _videoFormat alone,
        /// so a reply that still describes the old size cannot undo the requested one.
        /// </summary>
        bool _isSetFormat;
        /// <summary>
        /// Current format, either an entry of _allResolutionList or the dictionary handed to
        /// setFormat. It stays empty until getFormat, setFormat or a resolution reply fills it.
        /// </summary>
        Dictionary<FormatKey, object> _videoFormat = new Dictionary<FormatKey, object>();

        /// <summary>
        /// Auto exposure state: whether the request in flight came from polling, whether a request
        /// is in flight, the last raw reply body, and the cached on/off value.
        /// </summary>
        bool _isPollingAutoExposure;
        bool _isAutoExposureRequest;
        string _autoExposureInfo = string.Empty;
        bool _isAutoExposure;

        /// <summary>
        /// Exposure state: in-flight guard, last value in the device's scale (-1 means none seen
        /// yet), and the last raw exposure reply. The device scale is the public value plus 8.
        /// </summary>
        bool _isExposureValueRequest;
        int _exposureValue = -1;
        string _exposureValueInfo = string.Empty;

        /// <summary>
        /// Unknown until a focus mode reply or a poll sets it; getAutoFocusMode keeps starting
        /// requests while it stays Unknown.
        /// </summary>
        AutoFocusMode _autoFocusMode = AutoFocusMode.Unknown;
        bool _isAutoFocusModeRequest;

        /// <summary>
        /// Raw JSON of the last status reply whose Status field signalled success;
        /// UpdateSelfInfoFast parses it on each poll.
        /// </summary>
        string _deviceStatusInfo = string.Empty;
        bool _isDeviceStatusRequest;

        /// <summary>
        /// In-flight guard for the snapshot status request, cleared by its callback or when
        /// starting the request throws.
        /// </summary>
        bool _isSnapshotRequest;

        /// <summary>
        /// Formats reported by the device, filled by WirelessAuthentication. Each successful call
        /// appends without clearing, and supportedFormats and getFormat call it only while the list
        /// is empty.
        /// </summary>
        readonly List<Dictionary<FormatKey, object>> _allResolutionList = new List<Dictionary<FormatKey, object>>();

        /// <summary>
        /// When set, one write command is in flight and later ones wait in the queue below. The
        /// flag and the queue are read and changed only under _setDeviceValueLock.
        /// </summary>
        bool _isSetDeviceValeuAction;
        readonly object _setDeviceValueLock = new object();
        readonly Queue<string> _pendingDeviceValueCommands = new Queue<string>();

        /// <summary>
        /// Records the isAuto argument of the last WirelessAuthentication call.
        /// </summary>
        bool _isAutoCheckAuthentication;

        /// <summary>
        /// Result of the last WirelessAuthentication reply. It is set false before the reply is
        /// parsed, so a reply that fails to parse leaves it false.
        /// </summary>
        public bool isLogin = false;

        /// <summary>
        /// Firmware text from the last successful reply, or empty; the flag below keeps one
        /// firmware request in flight at a time.
        /// </summary>
        string _firmwareVersion = string.Empty;
        bool _isFirmwareVersionRequest;

        /// <summary>
        /// The router name becomes both the model name and the instance name. DeviceIPEndPoint is
        /// built with port 8080, while every request here builds its URL from deviceIPAddress
        /// alone. IPCamera starts the firmware request during construction, so getFirmwareVersion
        /// returns empty until that reply arrives.
        /// </summary>
        public ICCameraWireless(string routerName, IPAddress ipAddress, WirelessDeviceMode deviceMode, APIFormatType apiType, double apiVersion = 1)
        {
            try
            {
                _deviceName = routerName;
                CameraInstanceName = routerName;
                // A null address leaves deviceIPAddress empty, and each request builder then
                // returns without sending anything.
                if (ipAddress != null)
                {
                    this.deviceIPAddress = ipAddress.ToString();
                    DeviceIPEndPoint = new IPEndPoint(ipAddress, 8080);
                }
                WirelessDeviceMode = deviceMode;
                APIFormat = apiType;
                APIVersion = apiVersion;
                // IPCamera and VZX share one capability set and differ only in stream format; WS01
                // gets Zoom and Rotate; any other mode keeps StreamFormat at None and sets no
                // capability here.
                switch (deviceMode)
                {
                    case WirelessDeviceMode.IPCamera:
                    case WirelessDeviceMode.VZX:
                        switch (deviceMode)
                        {
                            case WirelessDeviceMode.IPCamera:
                                // Runs after the address and APIFormat are assigned above, because
                                // the request reads both, APIFormat through NetDeviceAccount. It
                                // returns at once and the reply arrives on a callback.
                                GetFirmwareVersionRequest();
                                StreamFormat = WirelessStreamFormat.MJPEG;
                                break;
                            case WirelessDeviceMode.VZX:
                                StreamFormat = WirelessStreamFormat.H264;
                                break;
                        }
                        this.SupportCapability[Capability.Zoom] = true;
                        this.SupportCapability[Capability.Mirror] = true;
                        this.SupportCapability[Capability.Rotate] = true;
                        this.SupportCapability[Capability.Resolution] = true;
                        this.SupportCapability[Capability.Exposure] = true;
                        this.SupportCapability[Capability.AutoExposure] = true;
                        this.SupportCapability[Capability.Focus] = true;
                        break;
                    case WirelessDeviceMode.WS01:
                        this.SupportCapability[Capability.Zoom] = true;
                        this.SupportCapability[Capability.Rotate] = true;
                        StreamFormat = WirelessStreamFormat.MJPEG;
                        break;
                }
            }
            catch (Exception e)
            {
                // A failure during setup marks the device as None, so setFormat, setAutoExposure,
                // setExposure and getAutoFocusMode return Unsupported for it.
                WirelessDeviceMode = WirelessDeviceMode.None;
                if (ICCameraManager.IsSupportLog)
                {
                    // Logger payload: key 0 holds the managed thread id and key 1 the exception
                    // text. It is posted only when ICCameraManager.IsSupportLog is on.
                    Hashtable ht = new Hashtable { { "0", Thread.CurrentThread.ManagedThreadId }, { "1", e.ToString() } };
                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, ht);
                }
            }
        }

        /// <summary>
        /// Chooses URL paths, parameter sets and success codes throughout the class; set once by
        /// the constructor.
        /// </summary>
        public APIFormatType APIFormat { get; }

        private readonly string _deviceName = string.Empty;

        public string deviceIPAddress = string.Empty;

        public IPEndPoint DeviceIPEndPoint;

        public WirelessDeviceMode WirelessDeviceMode { get; }

        public bool isLoginStatus
        {
            get { return m_isLoginStatus; }
            set { m_isLoginStatus = value; }
        }

        /// <summary>
        /// Fills an empty account with a default that depends on APIFormat: apicgi and ipevoapicgi
        /// share one, and ipevoipcam's differs only in letter case. For None and IDOCCAM_WEBRTC it
        /// stays empty, which makes every credential check in the request builders return early.
        /// </summary>
        public string NetDeviceAccount {
            get
            {
                if (string.IsNullOrEmpty(_wirelessDeviceAccount))
                {
                    switch (APIFormat)
                    {
                        case APIFormatType.apicgi:
                        case APIFormatType.ipevoapicgi:
                            _wirelessDeviceAccount = "Admin";
                            break;
                        case APIFormatType.ipevoipcam:
                            _wirelessDeviceAccount = "admin";
                            break;
                    }
                }
                return _wirelessDeviceAccount;
            }
            set { _wirelessDeviceAccount = value; }
        }
        /// <summary>
        /// An empty password is replaced by a single default for every APIFormat, so this getter
        /// never returns empty.
        /// </summary>
        public string NetDevicePassword {
            get
            {
                if (string.IsNullOrEmpty(_wirelessDevicePassword))
                {
                    _wirelessDevicePassword = "admin";
                }
                return _wirelessDevicePassword;
            }
            set { _wirelessDevicePassword = value; }
        }

        /// <summary>
        /// Root of the device's web page over plain http on the default port, without the 8080
        /// stored in DeviceIPEndPoint.
        /// </summary>
        public string SettingUrl
        {
            get
            {
                return "http://" + deviceIPAddress;
            }
        }

        /// <summary>
        /// Model and ShortModel return the constructor's routerName; renaming through
        /// CameraInstanceName does not change them.
        /// </summary>
        public override string Model { get { return _deviceName; } }

        public override string ShortModel { get { return _deviceName; } }


        #region Wireless

        /// <summary>
        /// Only apicgi and ipevoapicgi get URLs from the request builders; ipevoipcam is used here
        /// only to choose the default account name.
        /// </summary>
        public enum APIFormatType
        {
            None,
            apicgi,
            ipevoapicgi,
            ipevoipcam,
            IDOCCAM_WEBRTC
        }

        /// <summary>
        /// The integer values are sent verbatim as the command parameter by SetDeviceValue.
        /// SetDeviceValueResponesCallback looks for the ExposureLock value in the URL to recognise
        /// auto exposure writes.
        /// </summary>
        private enum DeviceSetItem
        {
            PowerlineFrequency = 1,
            ExposureLock = 2,
            Exposure = 3,
            Focus = 4
        }

        public enum WirelessStreamFormat
        {
            None,
            MJPEG,
            H264
        }

        /// <summary>
        /// Set by the constructor: MJPEG for IPCamera and WS01, H264 for VZX, None otherwise.
        /// </summary>
        public WirelessStreamFormat StreamFormat { get; }

        /// <summary>
        /// Polling step for IPCamera. It starts an asynchronous status request and then parses
        /// _deviceStatusInfo, which holds the reply to an earlier poll, so changes show up one poll
        /// late and the first call finds nothing to parse. Any exception, such as a missing JSON
        /// key, skips the rest of the update and is only logged.
        /// </summary>
        public override void UpdateSelfInfoFast()
        {
            if (ICCameraManager.IsSupportPolling)
            {
                try
                {
                    if (WirelessDeviceMode == WirelessDeviceMode.IPCamera)
                    {
                        if (!string.IsNullOrEmpty(deviceIPAddress))
                        {
                            // RequestDeviceSnapshotStatus checks the version again; below 2 no
                            // snapshot request is made.
                            if (APIVersion >= 2)
                            {
                                RequestDeviceSnapshotStatus();
                            }
                            GetDeviceStatus();
                            if (!string.IsNullOrEmpty(_deviceStatusInfo))
                            {
                                JObject joResponseFast = JObject.Parse(_deviceStatusInfo);

                                #region Exposure
                                // Copy of the auto exposure flag taken before this poll, so the
                                // ipevoapicgi branch below posts only on a real change.
                                // setAutoExposure in the next block can alter the field but not
                                // this copy.
                                bool IsAutoExposure = _isAutoExposure;
                                // The cache starts at -1, so the first parsed value counts as a
                                // change. The notification carries the device-scale value: a
                                // reported 10 is posted as 10, while getExposure would return 10 -
                                // 8 = 2.
                                if (_exposureValue != int.Parse(joResponseFast["Exposure"].ToString()))
                                {
                                    if (!IsAutoExposure)
                                    {
                                        // With the cached flag off, setAutoExposure queues an
                                        // ExposureLock command with value 0 and turns the cached
                                        // flag on.
                                        setAutoExposure(true);
                                    }
                                    _exposureValue = int.Parse(joResponseFast["Exposure"].ToString());
                                    if (_postExposureChangedData.Count > 0)
                                    {
                                        _postExposureChangedData.Clear();
                                    }
                                    _postExposureChangedData.Add("Camera", this);
                                    _postExposureChangedData.Add("ExposureValue", _exposureValue);
                                    NSNotificationCenter.defaultCenter.postNotification("ExposureChanged", this, _postExposureChangedData);
                                } 
                                #endregion

                                #region Auto Focus
                                // Focus Mode is cast to AutoFocusMode for the comparison, but the
                                // switch handles only raw 0 (Single) and 1 (Continuous). Other
                                // values change nothing and post nothing, so they compare unequal
                                // again on the next poll.
                                AutoFocusMode autoFocusMode = (AutoFocusMode)int.Parse(joResponseFast["Focus Mode"].ToString());
                                if (_autoFocusMode != autoFocusMode)
                                {
                                    switch (int.Parse(joResponseFast["Focus Mode"].ToString()))
                                    {
                                        case 0:
                                            _autoFocusMode = AutoFocusMode.Single;
                                            if (_postSingleFocusData.Count == 0)
                                            {
                                                _postSingleFocusData.Add("Camera", this);
                                            }
                                            NSNotificationCenter.defaultCenter.postNotification("DeviceSingleFocus", this, _postSingleFocusData);
                                            break;
                                        case 1:
                                            _autoFocusMode = AutoFocusMode.Continuous;
                                            if (_postContinuousFocusData.Count == 0)
                                            {
                                                _postContinuousFocusData.Add("Camera", this);
                                            }
                                            NSNotificationCenter.defaultCenter.postNotification("DeviceContinuousFocus", this, _postContinuousFocusData);
                                            break;
                                    }
                                }

                                // Focus tracking across polls through the shared statics.
                                // Device-started focus: with no press tracked, a reported 1 is
                                // latched, the press flag is set and DeviceFocusBegin is posted; a
                                // later 0 clears the flag and posts DeviceFocusEnd. After
                                // startFocus the flag is already set, nothing is latched, a
                                // reported 1 posts nothing, and the first 0 posts only
                                // DeviceFocusEnd.
                                if (!_isFocusButtonPress)
                                {
                                    if(_oldFocusStatus == 0)
                                        _oldFocusStatus = int.Parse(joResponseFast["Focus Status"].ToString());
                                }
                                if (_oldFocusStatus == 1)
                                {
                                    _isFocusButtonPress = true;
                                }
                                
                                if (_isFocusButtonPress)
                                { 
                                    switch (int.Parse(joResponseFast["Focus Status"].ToString()))
                                    {
                                        case 0:
                                            // Status 0 ends any tracked press, whether the device
                                            // started it or startFocus did.
                                            _isFocusButtonPress = false;
                                            if (_postFocusBeginData.Count == 0)
                                            {
                                                _postFocusBeginData.Add("Camera", this);
                                            }
                                            NSNotificationCenter.defaultCenter.postNotification("DeviceFocusEnd", this, _postFocusBeginData);
                                            break;
                                        case 1:
                                            if (_oldFocusStatus == 1)
                                            {
                                                _oldFocusStatus = 0;
                                                if (_postFocusEndData.Count == 0)
                                                {
                                                    _postFocusEndData.Add("Camera", this);
                                                }
                                                NSNotificationCenter.defaultCenter.postNotification("DeviceFocusBegin", this, _postFocusEndData);
                                            }
                                            break;
                                    }
                                }
                                #endregion

                                // For apicgi the status reply is not read for auto exposure; a
                                // separate polling request starts, and its callback posts
                                // AutoExposureChanged. ipevoapicgi reads the value from the same
                                // status JSON, where 0 means auto exposure on and 1 off; any other
                                // value keeps the cached flag.
                                switch (APIFormat)
                                {
                                    case APIFormatType.apicgi:
                                        GetAutoExposureRequest(true);
                                        break;
                                    case APIFormatType.ipevoapicgi:
                                        if (int.Parse(joResponseFast["Auto Exposure"].ToString()) == 0)
                                        {
                                            _isAutoExposure = true;
                                        }
                                        else if (int.Parse(joResponseFast["Auto Exposure"].ToString()) == 1)
                                        {
                                            _isAutoExposure = false;
                                        }

                                        // Posts only when the flag differs from the copy taken
                                        // before this poll, with the new value under
                                        // AutoExposureStatus.
                                        if (IsAutoExposure != _isAutoExposure)
                                        {
                                            if (_postAutoExposureChangedData.Count > 0)
                                            {
                                                _postAutoExposureChangedData.Clear();
                                            }
                                            _postAutoExposureChangedData.Add("Camera", this);
                                            _postAutoExposureChangedData.Add("AutoExposureStatus", _isAutoExposure);
                                            NSNotificationCenter.defaultCenter.postNotification("AutoExposureChanged", this, _postAutoExposureChangedData);
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    if (ICCameraManager.IsSupportLog)
                    {
                        Hashtable ht = new Hashtable { { "0", Thread.CurrentThread.ManagedThreadId }, { "1", e.ToString() } };
                        NSNotificationCenter.defaultCenter.postNotification("Logger", this, ht);
                    }
                }
            }
        }

        /// <summary>
        /// Computes frames per second over windows of at least one second. Calls that come sooner
        /// return without touching CameraFrames, so frames keep accumulating. The rate is truncated
        /// to one decimal: 47 frames over 1.6 s gives floor(470 / 1.6) / 10 = floor(293.75) / 10 =
        /// 29.3. CameraFrames goes back to 0 after each post.
        /// </summary>
        public override void UpdateSelfInfoSlow()
        {
            if (_lastDateTime != null)
            {
                var now = DateTime.Now;
                double diff = (now - _lastDateTime).TotalSeconds;
                if (diff >= 1)
                {
                    _lastDateTime = now;
                    double fps = Math.Floor(this.CameraFrames * 10 / diff) / 10;
                    if (_postFPSData.Count > 0)
                    {
                        _postFPSData.Clear();
                    }
                    _postFPSData.Add("Camera", this);
                    _postFPSData.Add("FPS", fps);
                    NSNotificationCenter.defaultCenter.postNotification("UpdateFPS", this, _postFPSData);
                    this.CameraFrames = 0;
                }
            }
        }

        /// <summary>
        /// An empty list triggers WirelessAuthentication, a blocking HTTP request with a 15 second
        /// timeout, on the caller's thread. IPCamera and VZX receive the cached list object itself,
        /// so changes the caller makes alter the cache; other modes get a new empty list.
        /// </summary>
        public override List<Dictionary<FormatKey, object>> supportedFormats(bool isSupportFullFormats = false)
        {
            if (_allResolutionList == null || _allResolutionList.Count == 0)
            {
                bool isVerified;
                WirelessAuthentication(true, out isVerified);
            }
            List<Dictionary<FormatKey, object>> supportedFormats = new List<Dictionary<FormatKey, object>>();
            switch (WirelessDeviceMode)
            {
                case WirelessDeviceMode.IPCamera:
                case WirelessDeviceMode.VZX:
                    if (_allResolutionList.Count > 0)
                    {
                        supportedFormats = _allResolutionList;
                    }
                    break;
            }
            return supportedFormats;
        }

        /// <summary>
        /// When no format is cached, it fills the resolution list if needed and then runs the
        /// blocking CurrentResolutionRequest. It returns Successed for every mode: IPCamera and VZX
        /// receive the cached dictionary itself, and other modes a new empty one.
        /// </summary>
        public override CommandReturnValue getFormat(out Dictionary<FormatKey, object> format)
        {
            if (_videoFormat == null || _videoFormat.Count == 0)
            {
                bool isVerified;
                if (_allResolutionList.Count == 0)
                {
                    WirelessAuthentication(true, out isVerified);
                }
                CurrentResolutionRequest();
            }
            switch (WirelessDeviceMode)
            {
                case WirelessDeviceMode.IPCamera:
                case WirelessDeviceMode.VZX:
                    format = _videoFormat;
                    break;
                default:
                    format = new Dictionary<FormatKey, object>();
                    break;
            }
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Sets _isSetFormat first so that resolution replies cannot overwrite the requested
        /// format. Width and Height must be present in format, or the lookup throws to the caller.
        /// For 1280x720, apicgi sends resolution=1280x720 and ipevoapicgi sends command 0x29 with
        /// value=1280x720. _videoFormat takes the new format as soon as the command is queued;
        /// ResolutionChanged and the stream restart come from SetDeviceValueResponesCallback after
        /// the device answers.
        /// </summary>
        public override CommandReturnValue setFormat(Dictionary<FormatKey, object> format)
        {
            _isSetFormat = true;
            switch (WirelessDeviceMode)
            {
                case WirelessDeviceMode.None:
                    return CommandReturnValue.Unsupported;
                case WirelessDeviceMode.IPCamera:
                case WirelessDeviceMode.VZX:
                    // supportedFormats may block on WirelessAuthentication; with no known formats
                    // nothing is sent and the method still returns Successed.
                    if (supportedFormats().Count > 0)
                    {
                        if (!string.IsNullOrEmpty(deviceIPAddress))
                        {
                            if (!string.IsNullOrEmpty(NetDeviceAccount))
                            {
                                if (!string.IsNullOrEmpty(NetDevicePassword))
                                {
                                    string url = string.Empty;
                                    switch (APIFormat)
                                    {
                                        case APIFormatType.apicgi:
                                            url = string.Format("http://{0}/api.cgi?id={1}&pwd={2}&resolution={3}x{4}",
                                                deviceIPAddress,
                                                NetDeviceAccount,
                                                NetDevicePassword,
                                                Convert.ToInt32(format[FormatKey.Width]),
                                                Convert.ToInt32(format[FormatKey.Height]));
                                            break;
                                        case APIFormatType.ipevoapicgi:
                                            url = string.Format("http://{0}/ipevoapi.cgi?id={1}&pwd={2}&command=0x29&value={3}x{4}",
                                                deviceIPAddress,
                                                NetDeviceAccount,
                                                NetDevicePassword,
                                                Convert.ToInt32(format[FormatKey.Width]),
                                                Convert.ToInt32(format[FormatKey.Height]));
                                            break;
                                    }

                                    if (!string.IsNullOrEmpty(url))
                                    {
                                        SetDeviceValueAction(url);
                                        _videoFormat = format;
                                    }
                                }
                            }
                        }
                    }
                    break;
            }
            return CommandReturnValue.Successed;
        }
        #endregion

        /// <summary>
        /// Blocking read of the device's current resolution, used by getFormat. If the request or
        /// parsing fails, width and height keep the fallback 1024x768, and the matching step below
        /// treats that as the reported size. The result reaches _videoFormat only when it matches
        /// an entry of _allResolutionList.
        /// </summary>
        private void CurrentResolutionRequest()
        {
            if (!string.IsNullOrEmpty(deviceIPAddress))
            {
                if (!string.IsNullOrEmpty(NetDeviceAccount))
                {
                    if (!string.IsNullOrEmpty(NetDevicePassword))
                    {
                        string url = string.Empty;
                        switch (APIFormat)
                        {
                            case APIFormatType.apicgi:
                                url = string.Format("http://{0}/api.cgi?id={1}&pwd={2}&get_resolution=1",
                                    deviceIPAddress,
                                    NetDeviceAccount,
                                    NetDevicePassword);
                                break;
                            case APIFormatType.ipevoapicgi:
                                url = string.Format("http://{0}/ipevoapi.cgi?id={1}&pwd={2}&command=0x2A",
                                    deviceIPAddress,
                                    NetDeviceAccount,
                                    NetDevicePassword);
                                break;
                        }
                        if (!string.IsNullOrEmpty(url))
                        {
                            HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                            req.Method = "GET";
                            req.Timeout = 15000;
                            try
                            {
                                int width = 1024, height = 768;
                                try
                                {
                                    HttpWebResponse wr = (HttpWebResponse)req.GetResponse();
                                    if (wr != null && wr.StatusCode == HttpStatusCode.OK)
                                    {
                                        String data = new StreamReader(wr.GetResponseStream()).ReadToEnd();
                                        JObject jsonResolution = JObject.Parse(data);
                                        wr.Close();
                                        switch (APIFormat)
                                        {
                                            case APIFormatType.apicgi:
                                                if (int.Parse(jsonResolution["login"].ToString()) == 0)
                                                {
                                                    // Takes the first GET_RESOLUTION element and splits
                                                    // its text at 'x': 1920x1080 gives width 1920 and
                                                    // height 1080.
                                                    var resolutionArray = ((jsonResolution["GET_RESOLUTION"] as JArray)[0]["resolution"]).ToString().Split('x');
                                                    width = Convert.ToInt32(resolutionArray[0]);
                                                    height = Convert.ToInt32(resolutionArray[1]);
                                                }
                                                break;
                                            case APIFormatType.ipevoapicgi:
                                                if (int.Parse(jsonResolution["Status"].ToString()) == 0)
                                                {
                                                    string strResolution = jsonResolution["Resolution"].ToString();
                                                    if (!string.IsNullOrEmpty(strResolution))
                                                    {
                                                        // A reported -1, like a non-zero Status below, keeps
                                                        // the current format's size, so the comparison
                                                        // further down finds no change. With _videoFormat
                                                        // still empty, that lookup throws, and the empty
                                                        // catch keeps the 1024x768 fallback.
                                                        if (strResolution == "-1")
                                                        {
                                                            width = Convert.ToInt32(_videoFormat[FormatKey.Width]);
                                                            height = Convert.ToInt32(_videoFormat[FormatKey.Height]);
                                                        }
                                                        else
                                                        {
                                                            var resolutionArray = strResolution.Split('x');
                                                            width = Convert.ToInt32(resolutionArray[0]);
                                                            height = Convert.ToInt32(resolutionArray[1]);
                                                        }
                                                    }
                                                }
                                                else
                                                {
                                                    width = Convert.ToInt32(_videoFormat[FormatKey.Width]);
                                                    height = Convert.ToInt32(_videoFormat[FormatKey.Height]);
                                                }
                                                break;
                                        }
                                    }
                                }
                                catch (Exception eResponses) { }
                                // With no format cached yet, the last list entry becomes the
                                // current format. An empty list makes the index -1, which throws
                                // into the outer catch, so _videoFormat stays empty.
                                if (_videoFormat == null || _videoFormat.Count == 0)
                                {
                                    _videoFormat = _allResolutionList[_allResolutionList.Count - 1];
                                }
                                // A size is applied only when it differs from the current format,
                                // exactly matches a list entry, and no setFormat is pending; a
                                // size absent from the list changes nothing.
                                if (width != Convert.ToInt32(_videoFormat[FormatKey.Width])
                                    || height != Convert.ToInt32(_videoFormat[FormatKey.Height]))
                                {
                                    for (int i = 0; i < _allResolutionList.Count; i++)
                                    {
                                        if (width == Convert.ToInt32(_allResolutionList[i][FormatKey.Width])
                                            && height == Convert.ToInt32(_allResolutionList[i][FormatKey.Height]))
                                        {
                                            if (!_isSetFormat)
                                            {
                                                _videoFormat = _allResolutionList[i];
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                            catch (Exception eResolution) { }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Asynchronous counterpart of CurrentResolutionRequest. It starts from the current
        /// format's size instead of 1024x768, so _videoFormat must already hold Width and Height;
        /// otherwise the first lookup throws into the outer catch and nothing happens. It also
        /// posts ResolutionChanged with the matching list entry, even while a pending setFormat
        /// keeps _videoFormat from being replaced.
        /// </summary>
        private void CurrentResolutionResponesCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest req = (HttpWebRequest)asynchronousResult.AsyncState;
                int width = Convert.ToInt32(_videoFormat[FormatKey.Width]), height = Convert.ToInt32(_videoFormat[FormatKey.Height]);
                try
                {
                    HttpWebResponse wr = (HttpWebResponse)req.EndGetResponse(asynchronousResult);
                    if (wr != null)
                    {
                        if (wr.StatusCode == HttpStatusCode.OK)
                        {
                            String data = new StreamReader(wr.GetResponseStream()).ReadToEnd();
                            JObject jsonResolution = JObject.Parse(data);
                            wr.Close();
                            switch (APIFormat)
                            {
                                case APIFormatType.apicgi:
                                    if (int.Parse(jsonResolution["login"].ToString()) == 0)
                                    {
                                        var resolutionArray = ((jsonResolution["GET_RESOLUTION"] as JArray)[0]["resolution"]).ToString().Split('x');
                                        width = Convert.ToInt32(resolutionArray[0]);
                                        height = Convert.ToInt32(resolutionArray[1]);
                                    }
                                    break;
                                case APIFormatType.ipevoapicgi:
                                    if (int.Parse(jsonResolution["Status"].ToString()) == 0)
                                    {
                                        string strResolution = jsonResolution["Resolution"].ToString();
                                        if (!string.IsNullOrEmpty(strResolution))
                                        {
                                            if (strResolution == "-1")
                                            {
                                                width = Convert.ToInt32(_videoFormat[FormatKey.Width]);
                                                height = Convert.ToInt32(_videoFormat[FormatKey.Height]);
                                            }
                                            else
                                            {
                                                var resolutionArray = strResolution.Split('x');
                                                width = Convert.ToInt32(resolutionArray[0]);
                                                height = Convert.ToInt32(resolutionArray[1]);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        width = Convert.ToInt32(_videoFormat[FormatKey.Width]);
                                        height = Convert.ToInt32(_videoFormat[FormatKey.Height]);
                                    }
                                    break;
                            }
                        }
                    }
                }
                catch (Exception eResponses) { }
                if (width != Convert.ToInt32(_videoFormat[FormatKey.Width])
                    || height != Convert.ToInt32(_videoFormat[FormatKey.Height]))
                {
                    for (int i = 0; i < _allResolutionList.Count; i++)
                    {
                        if (width == Convert.ToInt32(_allResolutionList[i][FormatKey.Width])
                            && height == Convert.ToInt32(_allResolutionList[i][FormatKey.Height]))
                        {
                            if (!_isSetFormat)
                            {
                                _videoFormat = _allResolutionList[i];
                            }
                            Hashtable htResolutionChanged = new Hashtable
                            {
                                {"Camera",this},
                                {"Format",_allResolutionList[i]}
                            };
                            NSNotificationCenter.defaultCenter.postNotification("ResolutionChanged", this, htResolutionChanged);
                            break;
                        }
                    }
                }
            }
            catch (Exception eResponses) { }
        }

        /// <summary>
        /// Returns the cached flag and, for IPCamera, refreshes it from the last stored auto
        /// exposure reply. The stored body stays until a later reply replaces it, so each call
        /// parses the same text again. With nothing stored, it starts a non-polling request and
        /// returns the current cached value.
        /// </summary>
        public override CommandReturnValue getAutoExposure(out bool value)
        {
            value = _isAutoExposure;
            switch (WirelessDeviceMode)
            {
                case WirelessDeviceMode.IPCamera:
                    if (!string.IsNullOrEmpty(_autoExposureInfo))
                    {
                        JObject jsonResponses = JObject.Parse(_autoExposureInfo);
                        switch (APIFormat)
                        {
                            case APIFormatType.apicgi:
                                // apicgi signals success with Status 1, and any other status
                                // returns Failed. In both formats Auto Exposure 0 means on and 1
                                // off; ipevoapicgi with a non-zero status falls through and
                                // returns Successed with the cached value.
                                if (int.Parse(jsonResponses["Status"].ToString()) == 1)
                                {
                                    if (int.Parse(jsonResponses["Auto Exposure"].ToString()) == 0)
                                    {
                                        value = _isAutoExposure = true;
                                    }
                                    else if (int.Parse(jsonResponses["Auto Exposure"].ToString()) == 1)
                                    {
                                        value = _isAutoExposure = false;
                                    }
                                }
                                else return CommandReturnValue.Failed;
                                break;
                            case APIFormatType.ipevoapicgi:
                                if (int.Parse(jsonResponses["Status"].ToString()) == 0)
                                {
                                    if (int.Parse(jsonResponses["Auto Exposure"].ToString()) == 0)
                                    {
                                        value = _isAutoExposure = true;
                                    }
                                    else if (int.Parse(jsonResponses["Auto Exposure"].ToString()) == 1)
                                    {
                                        value = _isAutoExposure = false;
                                    }
                                }
                                break;
                        }
                    }
                    else
                    {
                        GetAutoExposureRequest(false);
                    }
                    break;
            }
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Starts at most one auto exposure request at a time. isPolling is stored only when a new
        /// request starts, so it always describes the request actually in flight. The apicgi URL
        /// carries no credentials, yet the credential checks still apply to it.
        /// </summary>
        private void GetAutoExposureRequest(bool isPolling)
        {
            if (!_isAutoExposureRequest)
            {
                _isPollingAutoExposure = isPolling;
                if (!string.IsNullOrEmpty(deviceIPAddress))
                {
                    if (!string.IsNullOrEmpty(NetDeviceAccount))
                    {
                        if (!string.IsNullOrEmpty(NetDevicePassword))
                        {
                            string url = string.Empty;
                            switch (APIFormat)
                            {
                                case APIFormatType.apicgi:
                                    url = string.Format("http://{0}/set_hid.cgi?command=11",
                                        deviceIPAddress);
                                    break;
                                case APIFormatType.ipevoapicgi:
                                    url = string.Format("http://{0}/ipevoapi.cgi?id={1}&pwd={2}&command=0x0B",
                                        deviceIPAddress,
                                        NetDeviceAccount,
                                        NetDevicePassword);
                                    break;
                            }
                            if (!string.IsNullOrEmpty(url))
                            {
                                _isAutoExposureRequest = true;
                                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                                req.Method = "GET";
                                req.Timeout = 15000;
                                req.BeginGetResponse(new AsyncCallback(GetAutoExposureResponesCallback), req);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores every OK body for getAutoExposure. Only polling requests are parsed here, and
        /// only apicgi updates the flag; ipevoapicgi polling takes its value from the status reply
        /// instead. The in-flight flag is cleared after the catch, so a failed request does not
        /// block later ones.
        /// </summary>
        private void GetAutoExposureResponesCallback(IAsyncResult asynchronousResult)
        {
            HttpWebRequest req = (HttpWebRequest)asynchronousResult.AsyncState;
            try
            {
                HttpWebResponse wr = (HttpWebResponse)req.EndGetResponse(asynchronousResult);
                if (wr.StatusCode == HttpStatusCode.OK)
                {
                    StreamReader sr = new StreamReader(wr.GetResponseStream());
                    _autoExposureInfo = sr.ReadToEnd();
                    if (_isPollingAutoExposure)
                    {
                        bool IsAutoExposure = _isAutoExposure;
                        String data = _autoExposureInfo;
                        JObject jsonAutoExposureResponses = JObject.Parse(data);
                        wr.Close();
                        switch (APIFormat)
                        {
                            case APIFormatType.apicgi:
                                if (int.Parse(jsonAutoExposureResponses["Status"].ToString()) == 1)
                                {
                                    if (int.Parse(jsonAutoExposureResponses["Auto Exposure"].ToString()) == 0)
                                    {
                                        _isAutoExposure = true;
                                    }
                                    else if (int.Parse(jsonAutoExposureResponses["Auto Exposure"].ToString()) == 1)
                                    {
                                        _isAutoExposure = false;
                                    }
                                }
                                break;
                            case APIFormatType.ipevoapicgi:
                                break;
                        }
                        if (IsAutoExposure != _isAutoExposure)
                        {
                            Hashtable htAutoExposureChanged = new Hashtable
                            {
                                {"Camera",this},
                                {"AutoExposureStatus",_isAutoExposure}
                            };
                            NSNotificationCenter.defaultCenter.postNotification("AutoExposureChanged", this, htAutoExposureChanged);
                        }
                    }
                }
            }
            catch (Exception eResponses) { }
            _isAutoExposureRequest = false;
        }

        /// <summary>
        /// IPCamera only: the cached flag changes at once, and an ExposureLock command goes out
        /// with 0 for true and 1 for false. AutoExposureChanged is posted by
        /// SetDeviceValueResponesCallback once the device answers OK. VZX and WS01 do nothing but
        /// still get Successed.
        /// </summary>
        public override CommandReturnValue setAutoExposure(bool value)
        {
            switch (WirelessDeviceMode)
            {
                case WirelessDeviceMode.None:
                    return CommandReturnValue.Unsupported;
                case WirelessDeviceMode.IPCamera:
                    _isAutoExposure = value;
                    int powerlineFrequency = value ? 0 : 1;
                    SetDeviceValue(DeviceSetItem.ExposureLock, powerlineFrequency);
                    break;
            }
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Public exposure runs from -7 to 7 with default 0 and step 1; adding 8 maps it to the
        /// device scale, 1 to 15.
        /// </summary>
        public override CommandReturnValue getExposure(out short value, PropertyValueType type)
        {
            value = 0;
            switch (WirelessDeviceMode)
            {
                case WirelessDeviceMode.IPCamera:
                    switch (type)
                    {
                        case PropertyValueType.Minimum:
                            value = -7;
                            break;
                        case PropertyValueType.Maximum:
                            value = 7;
                            break;
                        case PropertyValueType.Default:
                            value = 0;
                            break;
                        case PropertyValueType.Delta:
                            value = 1;
                            break;
                        case PropertyValueType.Current:
                            // A value cached by polling takes priority: a cached 5 returns 5 - 8 =
                            // -3. Otherwise the stored exposure reply is parsed; with none stored,
                            // a request starts and 0 is returned for now.
                            if (_exposureValue == -1)
                            {
                                if (!string.IsNullOrEmpty(_exposureValueInfo))
                                {
                                    JObject jsonResponses = JObject.Parse(_exposureValueInfo);
                                    switch (APIFormat)
                                    {
                                        case APIFormatType.apicgi:
                                            if (int.Parse(jsonResponses["Status"].ToString()) == 1)
                                            {
                                                value = (short)(short.Parse(jsonResponses["Exposure"].ToString()) - 8);
                                            }
                                            break;
                                        case APIFormatType.ipevoapicgi:
                                            if (int.Parse(jsonResponses["Status"].ToString()) == 0)
                                            {
                                                value = (short)(short.Parse(jsonResponses["Exposure"].ToString()) - 8);
                                            }
                                            break;
                                    }
                                }
                                else
                                {
                                    GetExposureRequest();
                                }
                            }
                            else
                            {
                                value = (short)(_exposureValue - 8);
                            }
                            break;
                    }
                    break;
            }
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Same single-flight pattern as GetAutoExposureRequest; the reply is stored raw and parsed
        /// later by getExposure.
        /// </summary>
        private void GetExposureRequest()
        {
            if (!_isExposureValueRequest)
            {
                if (!string.IsNullOrEmpty(deviceIPAddress))
                {
                    if (!string.IsNullOrEmpty(NetDeviceAccount))
                    {
                        if (!string.IsNullOrEmpty(NetDevicePassword))
                        {
                            string url = string.Empty;
                            switch (APIFormat)
                            {
                                case APIFormatType.apicgi:
                                    url = string.Format("http://{0}/set_hid.cgi?command=6",
                                        deviceIPAddress);
                                    break;
                                case APIFormatType.ipevoapicgi:
                                    url = string.Format("http://{0}/ipevoapi.cgi?id={1}&pwd={2}&command=0x06",
                                        deviceIPAddress,
                                        NetDeviceAccount,
                                        NetDevicePassword);
                                    break;
                            }
                            if (!string.IsNullOrEmpty(url))
                            {
                                _isExposureValueRequest = true;
                                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                                req.Method = "GET";
                                req.Timeout = 15000;
                                req.BeginGetResponse(new AsyncCallback(GetExposureResponesCallback), req);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the OK body without checking its Status, which getExposure checks when parsing.
        /// Clearing the flag after the catch lets the next call retry after a failure.
        /// </summary>
        private void GetExposureResponesCallback(IAsyncResult asynchronousResult)
        {
            HttpWebRequest req = (HttpWebRequest)asynchronousResult.AsyncState;
            try
            {
                HttpWebResponse wr = (HttpWebResponse)req.EndGetResponse(asynchronousResult);
                if (wr.StatusCode == HttpStatusCode.OK)
                {
                    StreamReader sr = new StreamReader(wr.GetResponseStream());
                    _exposureValueInfo = sr.ReadToEnd();
                    wr.Close();
                }
            }
            catch (Exception eResponses) { }
            _isExposureValueRequest = false;
        }

        /// <summary>
        /// Converts to the device scale before queueing, so -3 becomes 5, and then
        /// setAutoExposure(true) queues an ExposureLock command with value 0. SetDeviceValueAction
        /// releases queued commands in order, so the exposure value goes out before the lock
        /// command.
        /// </summary>
        public override CommandReturnValue setExposure(short value)
        {
            switch (WirelessDeviceMode)
            {
                case WirelessDeviceMode.None:
                    return CommandReturnValue.Unsupported;
                case WirelessDeviceMode.IPCamera:
                    SetDeviceValue(DeviceSetItem.Exposure, value + 8);
                    setAutoExposure(true);
                    break;
            }
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// While no mode is cached, it returns Unknown and starts a request, so callers must ask
        /// again later; VZX and WS01 always get Unknown.
        /// </summary>
        public override CommandReturnValue getAutoFocusMode(out AutoFocusMode value)
        {
            value = AutoFocusMode.Unknown;
            switch (WirelessDeviceMode)
            {
                case WirelessDeviceMode.None:
                    return CommandReturnValue.Unsupported;
                case WirelessDeviceMode.IPCamera:
                    if (_autoFocusMode == AutoFocusMode.Unknown)
                    {
                        GetAutoFocusModeRequest();
                    }
                    else
                    {
                        value = _autoFocusMode;
                    }
                    break;
            }
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Single-flight request for the focus mode; its callback caches the mode without posting a
        /// notification.
        /// </summary>
        private void GetAutoFocusModeRequest()
        {
            if (!_isAutoFocusModeRequest)
            {
                if (!string.IsNullOrEmpty(deviceIPAddress))
                {
                    if (!string.IsNullOrEmpty(NetDeviceAccount))
                    {
                        if (!string.IsNullOrEmpty(NetDevicePassword))
                        {
                            string url = string.Empty;
                            switch (APIFormat)
                            {
                                case APIFormatType.apicgi:
                                    url = string.Format("http://{0}/set_hid.cgi?command=5",
                                        deviceIPAddress);
                                    break;
                                case APIFormatType.ipevoapicgi:
                                    url = string.Format("http://{0}/ipevoapi.cgi?id={1}&pwd={2}&command=0x05",
                                        deviceIPAddress,
                                        NetDeviceAccount,
                                        NetDevicePassword);
                                    break;
                            }
                            if (!string.IsNullOrEmpty(url))
                            {
                                _isAutoFocusModeRequest = true;
                                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                                req.Method = "GET";
                                req.Timeout = 15000;
                                req.BeginGetResponse(new AsyncCallback(GetAutoFocusModeResponesCallback), req);
                            }
                        }
                    }
                }
            }
        }

        private void GetAutoFocusModeResponesCallback(IAsyncResult asynchronousResult)
        {
            HttpWebRequest req = (HttpWebRequest)asynchronousResult.AsyncState;
            try
            {
                HttpWebResponse wr = (HttpWebResponse)req.EndGetResponse(asynchronousResult);
                if (wr.StatusCode == HttpStatusCode.OK)
                {
                    String data = new StreamReader(wr.GetResponseStream()).ReadToEnd();
                    JObject jsonResolution = JObject.Parse(data);
                    wr.Close();
                    switch (APIFormat)
                    {
                        case APIFormatType.apicgi:
                            if (int.Parse(jsonResolution["Status"].ToString()) == 1)
                            {
                                // The Focus Mode number is cast directly to AutoFocusMode, whereas
                                // polling maps 0 and 1 explicitly.
                                _autoFocusMode = (AutoFocusMode)Int16.Parse(jsonResolution["Focus Mode"].ToString());
                            }
                            break;
                        case APIFormatType.ipevoapicgi:
                            // A reply without Status leaves the mode unchanged instead of
                            // throwing.
                            if (jsonResolution["Status"] != null)
                            {
                                if (int.Parse(jsonResolution["Status"].ToString()) == 0)
                                {
                                    _autoFocusMode = (AutoFocusMode)Int16.Parse(jsonResolution["Focus Mode"].ToString());
                                }
                            }
                            break;
                    }
                }
            }
            catch (Exception eResponses) { }
            _isAutoFocusModeRequest = false;
        }

        /// <summary>
        /// Marks the shared press flag before sending, so the following polls report only
        /// DeviceFocusEnd for this focus. Passing -1 makes SetDeviceValue send the Focus command
        /// without a value parameter. It runs for every device mode, subject to SetDeviceValue's
        /// address and credential checks.
        /// </summary>
        public override CommandReturnValue startFocus()
        {
            _isFocusButtonPress = true;
            SetDeviceValue(DeviceSetItem.Focus, -1);
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Returns whatever the constructor's request stored: empty until the reply arrives, and
        /// always empty for modes other than IPCamera, which never start that request.
        /// </summary>
        public override CommandReturnValue getFirmwareVersion(out string version)
        {
            version = _firmwareVersion;
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Builds a set command from the DeviceSetItem value and appends value only when it is 0 or
        /// more: Exposure with 5 gives ...command=3&amp;value=5 on either path, and Focus with -1
        /// gives ...command=4 alone. apicgi sends to set_hid.cgi without credentials, ipevoapicgi
        /// to ipevoapi.cgi with them, and the URL then goes through SetDeviceValueAction.
        /// </summary>
        private void SetDeviceValue(DeviceSetItem item, int value)
        {
            if (!string.IsNullOrEmpty(deviceIPAddress))
            {
                if (!string.IsNullOrEmpty(NetDeviceAccount))
                {
                    if (!string.IsNullOrEmpty(NetDevicePassword))
                    {
                        string url = string.Empty;
                        switch (APIFormat)
                        {
                            case APIFormatType.apicgi:
                                url = string.Format("http://{0}/set_hid.cgi?command={1}",
                                    deviceIPAddress,
                                    ((int)item).ToString());
                                break;
                            case APIFormatType.ipevoapicgi:
                                url = string.Format("http://{0}/ipevoapi.cgi?id={1}&pwd={2}&command={3}",
                                    deviceIPAddress,
                                    NetDeviceAccount,
                                    NetDevicePassword,
                                    ((int)item).ToString());
                                break;
                        }
                        if (value >= 0 && !string.IsNullOrEmpty(url))
                        {
                            url += string.Format("&value={0}", value.ToString());
                        }
                        if (!string.IsNullOrEmpty(url))
                        {
                            SetDeviceValueAction(url);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts one status request at a time. A reply whose Status does not signal success is
        /// dropped, so UpdateSelfInfoFast keeps parsing the previous JSON.
        /// </summary>
        private void GetDeviceStatus()
        {
            if (!_isDeviceStatusRequest)
            {
                try
                {
                    if (!string.IsNullOrEmpty(deviceIPAddress))
                    {
                        if (!string.IsNullOrEmpty(NetDeviceAccount))
                        {
                            if (!string.IsNullOrEmpty(NetDevicePassword))
                            {
                                string url = string.Empty;
                                switch (APIFormat)
                                {
                                    case APIFormatType.apicgi:
                                        url = string.Format("http://{0}/set_hid.cgi?command=10",
                                            deviceIPAddress);
                                        break;
                                    case APIFormatType.ipevoapicgi:
                                        url = string.Format("http://{0}/ipevoapi.cgi?id={1}&pwd={2}&command=0x0A",
                                            deviceIPAddress,
                                            NetDeviceAccount,
                                            NetDevicePassword);
                                        break;
                                }
                                if (!string.IsNullOrEmpty(url))
                                {
                                    _isDeviceStatusRequest = true;
                                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                                    req.Method = "GET";
                                    req.Timeout = 15000;
                                    req.BeginGetResponse(new AsyncCallback(GetDeviceStatusResponesCallback), req);
                                }
                            }
                        }
                    }
                }
                catch (Exception e) { }
            }
        }

        /// <summary>
        /// Keeps the body only when Status is 1 for apicgi or 0 for ipevoapicgi. The flag is
        /// cleared after the catch so that the next poll can ask again.
        /// </summary>
        private void GetDeviceStatusResponesCallback(IAsyncResult asynchronousResult)
        {
            HttpWebRequest req = (HttpWebRequest)asynchronousResult.AsyncState;
            try
            {
                HttpWebResponse wr = (HttpWebResponse)req.EndGetResponse(asynchronousResult);
                if (wr.StatusCode == HttpStatusCode.OK)
                {
                    String data = new StreamReader(wr.GetResponseStream()).ReadToEnd();
                    JObject jsonResponses = JObject.Parse(data);
                    wr.Close();
                    switch (APIFormat)
                    {
                        case APIFormatType.apicgi:
                            if (int.Parse(jsonResponses["Status"].ToString()) == 1)
                            {
                                _deviceStatusInfo = data;
                            }
                            break;
                        case APIFormatType.ipevoapicgi:
                            if (int.Parse(jsonResponses["Status"].ToString()) == 0)
                            {
                                _deviceStatusInfo = data;
                            }
                            break;
                    }
                }
            }
            catch (Exception eResponses) { }
            _isDeviceStatusRequest = false;
        }

        /// <summary>
        /// Uses the ipevoapi.cgi path and credentials whatever APIFormat is. No Method is set, so
        /// the request uses HttpWebRequest's default GET.
        /// </summary>
        private void RequestDeviceSnapshotStatus()
        {
            if (!_isSnapshotRequest && APIVersion >= 2)
            {
                if (!string.IsNullOrEmpty(deviceIPAddress))
                {
                    if (!string.IsNullOrEmpty(NetDeviceAccount))
                    {
                        if (!string.IsNullOrEmpty(NetDevicePassword))
                        {
                            try
                            {
                                _isSnapshotRequest = true;
                                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(
                                    string.Format("http://{0}/ipevoapi.cgi?id={1}&pwd={2}&command=0x30", deviceIPAddress, NetDeviceAccount, NetDevicePassword));
                                req.Timeout = 15000;
                                req.BeginGetResponse(new AsyncCallback(DeviceSnapshotStatusResponesCallback), req);
                            }
                            catch (Exception e)
                            {
                                // Starting the request failed synchronously, so no callback will
                                // clear the flag; it is cleared here.
                                _isSnapshotRequest = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Posts DeviceSnapshot when the reply has login 0 and a non-empty status on its first
        /// snapshot element; the payload holds only Camera. Each such reply posts again, at most
        /// one per poll.
        /// </summary>
        private void DeviceSnapshotStatusResponesCallback(IAsyncResult asynchronousResult)
        {
            HttpWebRequest req = (HttpWebRequest)asynchronousResult.AsyncState;
            try
            {
                HttpWebResponse wr = (HttpWebResponse)req.EndGetResponse(asynchronousResult);
                if (wr != null)
                {
                    if (wr.StatusCode == HttpStatusCode.OK)
                    {
                        String data = new StreamReader(wr.GetResponseStream()).ReadToEnd();
                        JObject jsonResponses = JObject.Parse(data);
                        wr.Close();
                        if (int.Parse(jsonResponses["login"].ToString()) == 0)
                        {
                            if (!string.IsNullOrEmpty(jsonResponses["snapshot"][0]["status"].ToString()))
                            {
                                Hashtable htAutoExposureChanged = new Hashtable
                                {
                                    {"Camera",this}
                                };
                                NSNotificationCenter.defaultCenter.postNotification("DeviceSnapshot", this, htAutoExposureChanged);
                            }
                        }
                    }
                }
            }
            catch (Exception eResponses) { }
            _isSnapshotRequest = false;
        }

        /// <summary>
        /// Serializes device writes: under the lock the caller either takes the free slot or queues
        /// its URL behind the one in flight. The HTTP request starts outside the lock on a new
        /// thread, and the slot stays taken until SetDeviceValueResponesCallback releases it and
        /// resubmits the oldest queued URL. Duplicate URLs are queued and sent as separate
        /// commands.
        /// </summary>
        private void SetDeviceValueAction(string command)
        {
            if (!string.IsNullOrEmpty(command))
            {
                bool isBusy;
                lock (_setDeviceValueLock)
                {
                    isBusy = _isSetDeviceValeuAction;
                    if (isBusy)
                    {
                        _pendingDeviceValueCommands.Enqueue(command);
                    }
                    else
                    {
                        _isSetDeviceValeuAction = true;
                    }
                }
                if (!isBusy)
                {
                    new System.Threading.Thread(() =>
                    {
                        // A background thread does not keep the process alive; this one only
                        // starts the asynchronous request and ends.
                        System.Threading.Thread.CurrentThread.IsBackground = true;
                        HttpWebRequest req = (HttpWebRequest)WebRequest.Create(command);
                        req.Method = "GET";
                        req.Timeout = 15000;
                        req.BeginGetResponse(new AsyncCallback(SetDeviceValueResponesCallback), req);
                    }).Start();
                }
            }
        }

        /// <summary>
        /// Runs when a write completes, and only an OK reply posts anything. Resolution writes are
        /// recognised by URL text, resolution or command=0x29: they post ResolutionChanged with the
        /// format setFormat already stored, restart the stream and end the pending setFormat. An
        /// ExposureLock write posts AutoExposureChanged with the cached flag.
        /// </summary>
        private void SetDeviceValueResponesCallback(IAsyncResult asynchronousResult)
        {
            HttpWebRequest req = (HttpWebRequest)asynchronousResult.AsyncState;
            try
            {
                HttpWebResponse wr = (HttpWebResponse)req.EndGetResponse(asynchronousResult);
                if (wr.StatusCode == HttpStatusCode.OK)
                {
                    String data = new StreamReader(wr.GetResponseStream()).ReadToEnd();
                    JObject jsonResponses = JObject.Parse(data);
                    wr.Close();
                    if (req.Address.ToString().Contains("resolution") || req.Address.ToString().Contains("command=0x29"))
                    {
                        Hashtable htResolutionChanged = new Hashtable
                        {
                            {"Camera",this},
                            {"Format",_videoFormat}
                        };
                        NSNotificationCenter.defaultCenter.postNotification("ResolutionChanged", this, htResolutionChanged);
                        ICCameraStreamProxy.sharedProxy.restartStream(this);
                        if (_isSetFormat) _isSetFormat = false;
                    }
                    if (req.Address.ToString().Contains(string.Format("command={0}", ((int)DeviceSetItem.ExposureLock).ToString())))
                    {
                        Hashtable htAutoExposureChanged = new Hashtable
                        {
                            {"Camera",this},
                            {"AutoExposureStatus",_isAutoExposure}
                        };
                        NSNotificationCenter.defaultCenter.postNotification("AutoExposureChanged", this, htAutoExposureChanged);
                    }
                }
            }
            catch (Exception eResponses) { }
            // The slot is released after the catch, so a failed or non-OK write still lets the
            // queue continue. The dequeued URL is resubmitted outside the lock; it takes the freed
            // slot unless another caller got there first, in which case it is queued behind that
            // caller's URL.
            string pendingCommand = null;
            lock (_setDeviceValueLock)
            {
                _isSetDeviceValeuAction = false;
                if (_pendingDeviceValueCommands.Count > 0)
                {
                    pendingCommand = _pendingDeviceValueCommands.Dequeue();
                }
            }
            if (pendingCommand != null)
            {
                SetDeviceValueAction(pendingCommand);
            }
        }

        /// <summary>
        /// Blocking login that also loads the device's format list; supportedFormats and getFormat
        /// call it when the list is empty. A reply signalling login success adds one MJPEG entry
        /// per listed resolution to _allResolutionList. Every exception is swallowed, including the
        /// one GetResponse throws for a non-success HTTP status.
        /// </summary>
        public void WirelessAuthentication(bool isAuto, out bool isVerified)
        {
            isVerified = false;
            if (!string.IsNullOrEmpty(deviceIPAddress))
            {
                if (!string.IsNullOrEmpty(NetDeviceAccount))
                {
                    if (!string.IsNullOrEmpty(NetDevicePassword))
                    {
                        try
                        {
                            _isAutoCheckAuthentication = isAuto;
                            string url = string.Empty;
                            switch (APIFormat)
                            {
                                case APIFormatType.apicgi:
                                    url = string.Format("http://{0}/api.cgi?id={1}&pwd={2}&camlist=1",
                                        deviceIPAddress,
                                        NetDeviceAccount,
                                        NetDevicePassword);
                                    break;
                                case APIFormatType.ipevoapicgi:
                                    url = string.Format("http://{0}/ipevoapi.cgi?id={1}&pwd={2}&command=0x2B",
                                        deviceIPAddress,
                                        NetDeviceAccount,
                                        NetDevicePassword);
                                    break;
                            }
                            if (!string.IsNullOrEmpty(url))
                            {
                                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                                req.Method = "GET";
                                req.Timeout = 15000;

                                HttpWebResponse wr = req.GetResponse() as HttpWebResponse;
                                // Reset only after a response object arrives; when GetResponse
                                // throws, isLogin keeps its earlier value.
                                isLogin = false;
                                if (wr.StatusCode == HttpStatusCode.OK)
                                {
                                    String data = new StreamReader(wr.GetResponseStream()).ReadToEnd();
                                    JObject jsonResponses = JObject.Parse(data);
                                    wr.Close();
                                    switch (APIFormat)
                                    {
                                        case APIFormatType.apicgi:
                                            isLogin = int.Parse(jsonResponses["login"].ToString()) == 0;
                                            if (isLogin)
                                            {
                                                var resolutionJArray = jsonResponses["CAM"] as JArray;
                                                for (int i = 0; i < resolutionJArray.Count; i++)
                                                {
                                                    // The resolution text is split at 'x' and the fps
                                                    // text at '.', keeping the integer part: 1280x720 at
                                                    // 29.97 becomes width 1280, height 720 and FPS 29.
                                                    var resolution = resolutionJArray[i]["resolution"].ToString().Split('x');
                                                    var framespersecond = resolutionJArray[i]["fps"].ToString().Split('.');
                                                    Dictionary<FormatKey, object> resolutionDictionary = new Dictionary<FormatKey, object>
                                                    {
                                                        [FormatKey.Width] = int.Parse(resolution[0]),
                                                        [FormatKey.Height] = int.Parse(resolution[1]),
                                                        [FormatKey.MediaType] = MediaType.MJPEG,
                                                        [FormatKey.FPS] = int.Parse(framespersecond[0]),
                                                    };
                                                    // Resolution holds the WxH text, and FormatInfo a
                                                    // display line made of size, a media type label and
                                                    // the integer fps.
                                                    resolutionDictionary.Add(FormatKey.Resolution, string.Format("{0}x{1}", int.Parse(resolution[0]), int.Parse(resolution[1])));
                                                    resolutionDictionary.Add(FormatKey.FormatInfo, string.Format("{0}x{1} {2}, {3}",
                                                        int.Parse(resolution[0]), int.Parse(resolution[1]), MediaSubType.MJPG, int.Parse(framespersecond[0])));
                                                    _allResolutionList.Add(resolutionDictionary);
                                                }
                                            }
                                            break;
                                        case APIFormatType.ipevoapicgi:
                                            isLogin = int.Parse(jsonResponses["Status"].ToString()) == 0;
                                            if (isLogin)
                                            {
                                                var resolutionJArray = jsonResponses["resolutions"] as JArray;
                                                for (int i = 0; i < resolutionJArray.Count; i++)
                                                {
                                                    var resolution = resolutionJArray[i]["resolution"].ToString().Split('x');
                                                    var framespersecond = resolutionJArray[i]["fps"].ToString().Split('.');
                                                    Dictionary<FormatKey, object> resolutionDictionary = new Dictionary<FormatKey, object>
                                                    {
                                                        [FormatKey.Width] = int.Parse(resolution[0]),
                                                        [FormatKey.Height] = int.Parse(resolution[1]),
                                                        [FormatKey.MediaType] = MediaType.MJPEG
                                                    };
                                                    // An empty fps text, or one that starts with '.',
                                                    // yields FPS 0 and a 0 in FormatInfo.
                                                    if (string.IsNullOrEmpty(framespersecond[0]))
                                                    {
                                                        resolutionDictionary[FormatKey.FPS] = 0;
                                                    }
                                                    else
                                                    {
                                                        resolutionDictionary[FormatKey.FPS] = int.Parse(framespersecond[0]);
                                                    }
                                                    resolutionDictionary[FormatKey.Resolution] = string.Format("{0}x{1}", int.Parse(resolution[0]), int.Parse(resolution[1]));
                                                    if (string.IsNullOrEmpty(framespersecond[0]))
                                                    {
                                                        resolutionDictionary[FormatKey.FormatInfo] = string.Format("{0}x{1} {2}, {3}", int.Parse(resolution[0]), int.Parse(resolution[1]), MediaType.MJPEG.ToString(), 0);
                                                    }
                                                    else
                                                    {
                                                        resolutionDictionary[FormatKey.FormatInfo] = string.Format("{0}x{1} {2}, {3}", int.Parse(resolution[0]), int.Parse(resolution[1]), MediaType.MJPEG.ToString(), int.Parse(framespersecond[0]));
                                                    }
                                                   
                                                    _allResolutionList.Add(resolutionDictionary);
                                                }
                                            }
                                            else if (!isLogin)
                                            {
                                                // Only ipevoapicgi posts WIFILOGIN_MANAGER on a
                                                // failed login; a failed apicgi login posts nothing.
                                                Hashtable htAuthenticationFailed = new Hashtable();
                                                htAuthenticationFailed.Clear();
                                                htAuthenticationFailed.Add("Camera", this);
                                                NSNotificationCenter.defaultCenter.postNotification("WIFILOGIN_MANAGER", this, htAuthenticationFailed);
                                            }
                                            break;
                                    }
                                    // Moves only the first entry: it is reinserted before the
                                    // first later entry that is wider, or appended, and then the
                                    // whole list is reversed. Device order 640, 1280, 1920 becomes
                                    // 640, 1280, 1920 and then 1920, 1280, 640; order 1920, 640,
                                    // 1280 becomes 640, 1280, 1920 and then 1920, 1280, 640.
                                    // CurrentResolutionRequest's fallback takes the last entry.
                                    if (isLogin && _allResolutionList.Count > 0)
                                    {
                                        //resort by width
                                        Dictionary<FormatKey, object> and = _allResolutionList[0];
                                        _allResolutionList.RemoveAt(0);
                                        bool isInserted = false;
                                        for (int i = 0; i < _allResolutionList.Count; i++)
                                        {
                                            if (Convert.ToInt32(_allResolutionList[i][FormatKey.Width]) > Convert.ToInt32(and[FormatKey.Width]))
                                            {
                                                _allResolutionList.Insert(i, and);
                                                isInserted = true;
                                                break;
                                            }
                                        }
                                        if (!isInserted)
                                        {
                                            _allResolutionList.Add(and);
                                        }
                                        _allResolutionList.Reverse();
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Always uses the api.cgi version query, whatever APIFormat is; only the constructor
        /// starts it, for IPCamera.
        /// </summary>
        private void GetFirmwareVersionRequest()
        {
            if (!_isFirmwareVersionRequest)
            {
                try
                {
                    if (!string.IsNullOrEmpty(deviceIPAddress))
                    {
                        if (!string.IsNullOrEmpty(NetDeviceAccount))
                        {
                            if (!string.IsNullOrEmpty(NetDevicePassword))
                            {
                                _isFirmwareVersionRequest = true;
                                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(
                                    string.Format("http://{0}/api.cgi?id={1}&pwd={2}&version=1",
                                        deviceIPAddress,
                                        NetDeviceAccount,
                                        NetDevicePassword));
                                req.Method = "GET";
                                req.Timeout = 15000;
                                req.BeginGetResponse(new AsyncCallback(GetFirmwareVersionResponesCallback), req);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    _isFirmwareVersionRequest = false;
                }
            }
        }

        /// <summary>
        /// Keeps the text after the last underscore of FIRMWARE[0].version, so a_b_c gives c; a
        /// version without an underscore is kept whole.
        /// </summary>
        private void GetFirmwareVersionResponesCallback(IAsyncResult asynchronousResult)
        {
            HttpWebRequest req = (HttpWebRequest)asynchronousResult.AsyncState;
            try
            {
                HttpWebResponse wr = (HttpWebResponse)req.EndGetResponse(asynchronousResult);
                if (wr.StatusCode == HttpStatusCode.OK)
                {
                    String data = new StreamReader(wr.GetResponseStream()).ReadToEnd();
                    JObject jsonResponses = JObject.Parse(data);
                    wr.Close();
                    _firmwareVersion = jsonResponses["FIRMWARE"][0]["version"].ToString().Split('_').Last();
                }
            }
            catch (Exception eResponses) { }
            _isFirmwareVersionRequest = false;
        }

        /// <summary>
        /// Only stores the filter and announces it through FilterChanged; no request goes to the
        /// device.
        /// </summary>
        public override sealed CommandReturnValue setFilter(FilterType value)
        {
            _filterType = value;
            Hashtable htFilterChanged = new Hashtable
            {
                {"Camera",this},
                {"FilterType",value}
            };
            NSNotificationCenter.defaultCenter.postNotification("FilterChanged", this, htFilterChanged);
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Returns the value last passed to setFilter, or None before any call.
        /// </summary>
        public override sealed CommandReturnValue getFilter(out FilterType value)
        {
            value = _filterType;
            return CommandReturnValue.Successed;
        }
        private FilterType _filterType = FilterType.None;
    }
}
