using Microsoft.MixedReality.WebRTC;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace com.dormetro.windows.CameraKit
{

    /// <summary>
    /// Every field named with an Array suffix holds one entry per camera, indexed by camera
    /// position minus one, so nowUsingCamNumber 1 reads index 0 and camera 2 reads index 1.
    /// </summary>
    public class ICCameraWirelessIDocCamWebRTC : ICCameraWireless
    {
        /// <summary>
        /// Returns the sw_version string from the last accepted info message, or an empty string
        /// before one arrives.
        /// </summary>
        public string getSW_Version()
        {
            return m_sw_version;
        }

        /// <summary>
        /// From software 3.3.0 on, answers from the SwitchCamera flag of the given camera's
        /// remote-capability map; cam_pos is 1-based, so cam_pos 2 reads index 1. An empty or
        /// unparsable version, a null array or an out-of-range position throws inside the try, and
        /// the method then answers true, as it does for older software. The SwitchCamera key is
        /// always present because parseCapabilities writes it whether its bit is set or clear.
        /// </summary>
        public bool isCameraCanBeUse(int cam_pos)
        {
            try
            {
                Version checkVersion = new Version("3.3.0");
                if (new Version(m_sw_version) >= checkVersion)
                    return m_remoteControllableArray[cam_pos - 1][Capability.SwitchCamera];

            }
            catch (Exception e)
            {

            }
            // Reached for software below 3.3.0 and after any exception above.
            return true;
        }

        /// <summary>
        /// From software 3.3.0 on, returns the cam_type reported for this position, which stays
        /// null if the info lacked that key. Older software reports no type, so position 1 is
        /// treated as Normal and every other position as Front. If the version parse or array
        /// access throws, positions 1 and 2 still get those names and any other position gets an
        /// empty string.
        /// </summary>
        public string getCameraType(int cam_pos)
        {
            try
            {
                Version checkVersion = new Version("3.3.0");
                if (new Version(m_sw_version) >= checkVersion)
                    return device_cam_typeArray[cam_pos - 1];
                else
                {
                    if (cam_pos == 1)
                        return "Normal";
                    else
                        return "Front";
                }
            }
            catch (Exception e)
            {
                if (cam_pos == 1)
                    return "Normal";
                else if (cam_pos == 2)
                    return "Front";
            }
            // Only reached when the catch handles a position other than 1 or 2.
            return "";
        }

        /// <summary>
        /// HTTP port used by getHighResolutionImage and getDeviceInfo; the constructor replaces
        /// this default with its servicePort argument.
        /// </summary>
        int m_servicePort = 80;
        public int m_h264_port = 554;
        public string m_h264_path = "/";
        /// <summary>
        /// Set from outside this class; prepareDataChannelReceiving searches its DataChannels for
        /// the channel to use.
        /// </summary>
        public PeerConnection peerConnection;
        /// <summary>
        /// When true, the next key-status message past the camera-switch hold-off posts
        /// change_iDocCam_cam_num even if the reported position matches; cleared once that
        /// notification is posted.
        /// </summary>
        private bool forceBroadcastStatus;
        private string device_fw_version = "";
        /// <summary>
        /// Camera count from the last accepted info message; it sizes all the per-camera arrays and
        /// is the upper bound useCamNum accepts.
        /// </summary>
        public Int32 camCount = 1;
        /// <summary>
        /// supportCapabilityArray lists what each camera has and m_remoteControllableArray what can
        /// be driven remotely; hasCapability reads only the second.
        /// </summary>
        private Dictionary<Capability, bool>[] supportCapabilityArray;
        private Dictionary<Capability, bool>[] m_remoteControllableArray;
        /// <summary>
        /// Raw per-camera strings copied from the info object. Range strings are read as
        /// "min;...;max" by splitting on ';' and taking the first and last parts, and the
        /// resolution list as comma-separated WxH entries after brackets and quotes are stripped.
        /// </summary>
        private string[] device_resolutionArray;
        private string[] device_light_rangeArray;
        private string[] device_focus_rangeArray;
        private string[] device_ev_rangeArray;
        private string[] device_wb_rangeArray;
        private string[] device_zoom_rangeArray;
        private string[] device_filter_rangeArray;
        private string[] device_cam_typeArray;
        public bool connectIsSuccess = true;
        /// <summary>
        /// Parsed with System.Version by isCameraCanBeUse and getCameraType, so it must be in a
        /// form such as "3.3.0" for the version checks to succeed.
        /// </summary>
        private string m_sw_version = "";
        public string callerID = "";
        /// <summary>
        /// Number of key-status messages to skip before the reported camera position is compared
        /// again. useCamNum raises it to 10 when it sends a switch request with a resolution.
        /// </summary>
        int waitPollingUsingCam_delay = 3;

        /// <summary>
        /// Stores the service port and model name and sets the instance name twice; the final value
        /// wraps the device name, so a device named "X" becomes "iDocCam_X (Global)".
        /// </summary>
        public ICCameraWirelessIDocCamWebRTC(string deviceName, IPAddress ipAddress, WirelessDeviceMode deviceMode, APIFormatType apiType,
                                            double apiVersion = 1.0f, object deviceInfoTxt = null, ushort servicePort = 80)
                                                : base(deviceName, ipAddress, deviceMode, apiType, apiVersion)
        {
            m_servicePort = servicePort;
            m_shortModelName = deviceName;
            CameraInstanceName = deviceName;
            GetDeviceKeyStatus();
            CameraInstanceName = "iDocCam_" + deviceName + " (Global)";
        }

        /// <summary>
        /// Unhooks the message handler from the data channel when the object is finalized.
        /// </summary>
        ~ICCameraWirelessIDocCamWebRTC()
        {
            clearDataChannel();
        }

        /// <summary>
        /// Switches to a 1-based camera number. A number above camCount or equal to the current one
        /// is ignored; otherwise the chosen camera's maps replace SupportCapability and
        /// m_remoteControllable. A message goes to the device only when a video format is known,
        /// carrying the camera position and that format as expect_resolution. Exceptions, including
        /// a lookup in arrays not yet built by an info message, are swallowed.
        /// </summary>
        public void useCamNum(int camNumber)
        {
            try
            {
                if (camNumber <= camCount && camNumber != nowUsingCamNumber)
                {
                    nowUsingCamNumber = camNumber;
                    forceBroadcastStatus = true;
                    SupportCapability = supportCapabilityArray[nowUsingCamNumber - 1];
                    m_remoteControllable = m_remoteControllableArray[nowUsingCamNumber - 1];
                    Dictionary<string, Object> data;
                    if (_videoFormat.Count != 0)
                    {
                        // Builds "WxH" from the stored width and height, the same form the device
                        // reports in key-status field 4; width 1920 and height 1080 give
                        // 1920x1080.
                        string nowSetResolution = _videoFormat[FormatKey.Width].ToString() + "x" + _videoFormat[FormatKey.Height].ToString();
                        // The added quote characters become part of the value, so after JSON
                        // serialization expect_resolution carries escaped quotes around the
                        // resolution, whereas setFormat sends the bare string.
                        data = new Dictionary<string, Object>
                        {
                             { "cam_position", camNumber },
                             { "expect_resolution", "\""+nowSetResolution+"\"" }
                        };
                        // The next ten key-status messages are skipped before the reported
                        // position is compared, instead of the default three.
                        waitPollingUsingCam_delay = 10;
                        sendHttpRequest(data);
                    }
                    else
                    {
                        data = new Dictionary<string, Object>
                        {
                             { "cam_position", camNumber }
                        };
                    }
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Decodes a capability bit mask into a map that holds true for each set bit: bit 0
        /// Resolution, 1 Focus, 2 ManualAutoFocusMode, 3 ManualFocus, 4 Exposure, 5 WhiteBalance, 8
        /// Light, 9 LightIntensity, 10 HardwareZoom, 11 HighResolution, 12 SwitchCamera. Bits 6 and
        /// 7 and bits above 12 are ignored. A clear bit leaves no key, except SwitchCamera, which
        /// is always written; for example 0x1011 sets bits 0, 4 and 12 and yields Resolution,
        /// Exposure and SwitchCamera true.
        /// </summary>
        Dictionary<Capability, bool> parseCapabilities(int camCapbility)
        {
            Dictionary<Capability, bool> tmpDictionary = new Dictionary<Capability, bool>();

            if ((camCapbility & 0x1) == 0x1)
                tmpDictionary[Capability.Resolution] = true;
            if (((camCapbility >> 1) & 0x1) == 0x1)
                tmpDictionary[Capability.Focus] = true;
            if (((camCapbility >> 2) & 0x1) == 0x1)
                tmpDictionary[Capability.ManualAutoFocusMode] = true;
            if (((camCapbility >> 3) & 0x1) == 0x1)
                tmpDictionary[Capability.ManualFocus] = true;
            if (((camCapbility >> 4) & 0x1) == 0x1)
                tmpDictionary[Capability.Exposure] = true;
            if (((camCapbility >> 5) & 0x1) == 0x1)
                tmpDictionary[Capability.WhiteBalance] = true;
            if (((camCapbility >> 8) & 0x1) == 0x1)
                tmpDictionary[Capability.Light] = true;
            if (((camCapbility >> 9) & 0x1) == 0x1)
                tmpDictionary[Capability.LightIntensity] = true;
            if (((camCapbility >> 10) & 0x1) == 0x1)
                tmpDictionary[Capability.HardwareZoom] = true;
            if (((camCapbility >> 11) & 0x1) == 0x1)
                tmpDictionary[Capability.HighResolution] = true;
            if (((camCapbility >> 12) & 0x1) == 0x1)
                tmpDictionary[Capability.SwitchCamera] = true;
            else
                tmpDictionary[Capability.SwitchCamera] = false;

            return tmpDictionary;
        }

        /// <summary>
        /// Remote-control map of the current camera, replaced by useCamNum and by the info handler;
        /// it starts empty, so every lookup answers false before the first info message.
        /// </summary>
        protected Dictionary<Capability, bool> m_remoteControllable = new Dictionary<Capability, bool>();

        /// <summary>
        /// Treats a missing key as false. Unlike hasCapability, it reads the map copied at the last
        /// camera switch rather than indexing the array by nowUsingCamNumber.
        /// </summary>
        public bool isRemoteControllable(Capability capability)
        {
            return m_remoteControllable.ContainsKey(capability) && m_remoteControllable[capability];
        }

        /// <summary>
        /// Answers from the current camera's remote-controllable map, not the supported-capability
        /// map, so a feature the camera has but cannot control remotely reports false. Before any
        /// info message the array is null and every capability is false; an out-of-range camera
        /// number or a null entry also ends in false through the catch.
        /// </summary>
        public override bool hasCapability(Capability capability)
        {
            try
            {
                if (m_remoteControllableArray == null)
                    return false;
                if (m_remoteControllableArray[nowUsingCamNumber - 1].ContainsKey(capability) && m_remoteControllableArray[nowUsingCamNumber - 1][capability])
                {
                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// Returned by ShortModel; the constructor overwrites it with the device name.
        /// </summary>
        String m_shortModelName = "iDocCam";

        public override string ShortModel
        {
            get { return m_shortModelName; }
        }

        /// <summary>
        /// Notification payload tables, one per event, reused across posts. Tables that only ever
        /// hold the camera are filled on first use; tables with changing values are cleared and
        /// refilled before each post, because Hashtable.Add throws on a duplicate key.
        /// </summary>
        readonly Hashtable _postPowerlineFrequencyData = new Hashtable();
        readonly Hashtable _postDeviceFocusButtonPressData = new Hashtable();
        readonly Hashtable _postDeviceSnapshotData = new Hashtable();
        readonly Hashtable _postFocusChangedData = new Hashtable();
        readonly Hashtable _postFocusBeginData = new Hashtable();
        readonly Hashtable _postFocusEndData = new Hashtable();
        readonly Hashtable _postSingleFocusData = new Hashtable();
        readonly Hashtable _postContinuousFocusData = new Hashtable();
        readonly Hashtable _postAutoFocusChangedData = new Hashtable();
        readonly Hashtable _postLightStatusChangedData = new Hashtable();
        readonly Hashtable _postExposureChangedData = new Hashtable();
        readonly Hashtable _postAutoExposureChangedData = new Hashtable();
        readonly Hashtable _postResolutionChangedData = new Hashtable();
        readonly Hashtable _postWhitebalanceChangedData = new Hashtable();
        readonly Hashtable _postAutoWhitebalanceChangedData = new Hashtable();
        /// <summary>
        /// Last known video format. setFormat replaces it with the caller's dictionary, polling
        /// with one parsed from key status, and a reported camera change with an empty dictionary,
        /// which useCamNum and tryVerifyAccountPassword read as no format.
        /// </summary>
        Dictionary<FormatKey, object> _videoFormat = new Dictionary<FormatKey, object>();

        bool _isAutoExposure = true;
        short _exposureValue = 8;  //default ev=0
        /// <summary>
        /// Number of polls to hold back exposure-change reports; setExposure resets it to 3, and
        /// each poll that reports no exposure change lowers it by one, so it can go below zero.
        /// </summary>
        int waitPolling_delay = 3;
        //pro1 don't return change back to 1 immediately, so delay 3s to polling;
        bool _isAutoWhitebalance = true;
        bool _isAutoFocus = true;
        /// <summary>
        /// Starts at -1 so the first decoded focus mode always differs and gets posted;
        /// getAutoFocusMode casts it straight to AutoFocusMode.
        /// </summary>
        int _focusModeIndex = -1;
        /// <summary>
        /// Set by getFrequency to 1 for 50 Hz and 2 for 60 Hz.
        /// </summary>
        int _powerlineFrequency = -1;
        bool _isFocusAction = false;
        bool _isDeviceFocusButtonPress;
        /// <summary>
        /// Bit sum sent as key_lock: 1 filter, 2 zoom, 4 rotate, 8 focus. 0 doubles as not yet
        /// built, so LockDeviceButton rebuilds it whenever it is 0.
        /// </summary>
        int _lockButtonValue = 0;

        private const int lazy_change_resolution_count_sure = 5;
        /// <summary>
        /// Time of the last setFormat; polling ignores the reported resolution until 2 seconds have
        /// passed since then.
        /// </summary>
        DateTime lastSetFormatTime;
        short _whitebalanceValue;


        /// <summary>
        /// Static, so supportedFormats calls on all instances run one at a time.
        /// </summary>
        private static readonly object _lockObject = new object();

        enum DeviceInfoType
        {
            bitrate_range,
            ev_range,
            wb_range,
            focus_range,
            focus_range_2,
            zoom_range,
            filter_range,
            fw_version,
            mjpeg_resolution_list,
            h264_resolution_list,
            model,
            revision,
            h264_path,
            h264_port,
            mjpeg_path,
            mjpeg_port,
            custom_filter
        }

        bool _isFocusButtonPress = false;
        short _focusDistance = 0;
        bool _isLightAction = false;
        bool currLightOnStatus;
        /// <summary>
        /// Last nonzero LED level: polling updates it from the device, setLedLevel sets it, and
        /// setLight sends it when intensity can be controlled remotely.
        /// </summary>
        int currLightOnLevel = 10;
        bool _isDeviceRotated;
        short _deviceZoomLevel;
        int _firmwareVersion;
        string _deviceKeyStatus;
        DateTime _lastDateTime;
        bool _isKeyStatusRequest;
        /// <summary>
        /// Polls to wait before reporting LED changes; setLedLevel resets it to 3.
        /// </summary>
        int waitPollingLed_delay = 3;
        /// <summary>
        /// The data channel in use. It is null until prepareDataChannelReceiving finds one and
        /// after clearDataChannel; while it is null, sendHttpRequest sends nothing and
        /// checkConnectionAlive does nothing.
        /// </summary>
        private DataChannel useDataCh;
        int preKeyStatus_CamNumber = 0;
        int exceptionCount = 0;
        /// <summary>
        /// Tick count that checkConnectionAlive measures from; 0 means it has not been set yet.
        /// </summary>
        public long lastTimeStampNoException = 0;
        /// <summary>
        /// Guards the data-channel lookup in prepareDataChannelReceiving.
        /// </summary>
        object lockobj = new object();
        private bool _isSetDeviceValeuRequest = false;
        private int response_error_count = 0;
        /// <summary>
        /// 1-based number of the current camera; every per-camera array read subtracts one from it.
        /// </summary>
        private int nowUsingCamNumber = 1;

        public override void UpdateSelfInfoFast()
        {
        }
        /// <summary>
        /// Decodes the last key-status string received on the data channel and posts a notification
        /// for each value that changed. Fields are split on ';': field 0 holds hex key bits, 1
        /// focus, 2 the hex LED level, 3 exposure, 4 the resolution as WxH and 6 white balance,
        /// each handled by one block below. An empty status skips decoding but still runs
        /// checkConnectionAlive; without polling support only the base update runs.
        /// </summary>
        public override void UpdateSelfInfoSlow()
        {
            if (ICCameraManager.IsSupportPolling)
            {
                GetDeviceKeyStatus();
                if (!string.IsNullOrEmpty(_deviceKeyStatus))
                {
                    // Fields 0 to 6 are read below, and none of these parses is inside a try, so a
                    // shorter or non-hex status throws out of this method before the base update.
                    var keyStatus = _deviceKeyStatus.Split(';');

                    /* 3.4.3 */
                    if ((Convert.ToUInt32(string.Format("0x{0}", keyStatus[0]), 16) >> 8 & 0x1) == 1)
                    {
                        // Posts only on the press edge: the flag stays true until a poll sees bit
                        // 8 clear, and no press is reported while a focus run is in progress.
                        if (!_isDeviceFocusButtonPress && !_isFocusAction)
                        {
                            // Setting _isFocusButtonPress lets later polls report DeviceFocusBegin
                            // and DeviceFocusEnd from bit 13 of field 1.
                            _isDeviceFocusButtonPress = true;
                            _isAutoFocus = true;
                            _isFocusButtonPress = true;

                            if (_postDeviceFocusButtonPressData.Count == 0)
                                _postDeviceFocusButtonPressData.Add("Camera", this);

                            com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("DeviceFocusButtonPress", this, _postDeviceFocusButtonPressData);
                        }
                    }

                    // Bit 8 clear re-arms the press detection above.
                    if ((Convert.ToUInt32(string.Format("0x{0}", keyStatus[0]), 16) >> 8 & 0x1) == 0) //Focus button up
                        _isDeviceFocusButtonPress = false;

                    // Bit 9 marks a snapshot request; a notification is posted on every poll that
                    // sees it set, not only on the first.
                    if ((Convert.ToUInt32(string.Format("0x{0}", keyStatus[0]), 16) >> 9 & 0x1) == 1)
                    {
                        if (_postDeviceSnapshotData.Count == 0)
                            _postDeviceSnapshotData.Add("Camera", this);

                        com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("DeviceSnapshot", this, _postDeviceSnapshotData);
                    }

                    /* 2.8.7.5 */

                    var keyStatus2 = Convert.ToUInt32(string.Format("0x{0}", keyStatus[1]), 16);

                    // The low 12 bits of field 1 are the focus distance; for example hex 8123
                    // gives 0x123, that is 291, and its bit 15 also marks auto focus.
                    if (_focusDistance != (keyStatus2 & 0xFFF))
                    {
                        _focusDistance = (short)Convert.ToInt32(keyStatus2 & 0xFFF);


                        if (_postFocusChangedData.Count > 0)
                            _postFocusChangedData.Clear();

                        _postFocusChangedData.Add("Camera", this);
                        _postFocusChangedData.Add("FocusValue", _focusDistance);

                        com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("FocusChanged", this, _postFocusChangedData);
                    }

                    // Begin and end are tracked only after a focus was started by the device
                    // button or startFocus. The end notification also clears the press flag,
                    // closing the cycle.
                    if (_isFocusButtonPress)
                    {
                        if (((keyStatus2 >> 13) & 0x1) == 1)
                        {
                            if (!_isFocusAction)
                            {
                                if (_postFocusBeginData.Count == 0)
                                    _postFocusBeginData.Add("Camera", this);

                                com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("DeviceFocusBegin", this, _postFocusBeginData);

                                _isFocusAction = true;
                            }
                        }
                        else
                        {
                            if (_isFocusAction)
                            {
                                if (_postFocusEndData.Count == 0)
                                    _postFocusEndData.Add("Camera", this);

                                com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("DeviceFocusEnd", this, _postFocusEndData);

                                _isFocusAction = false;
                                _isFocusButtonPress = false;
                            }
                        }
                    }

                    // Bit 14 of field 1 gives the mode index, which is cast to AutoFocusMode; only
                    // the Single and Continuous cases post a notification.
                    int focusModeIndex = ((keyStatus2 >> 14) & 0x1) == 1 ? 1 : 0;

                    if (_focusModeIndex != focusModeIndex)
                    {
                        _focusModeIndex = focusModeIndex;

                        switch ((AutoFocusMode)_focusModeIndex)
                        {
                            case AutoFocusMode.Single:

                                if (_postSingleFocusData.Count == 0)
                                    _postSingleFocusData.Add("Camera", this);

                                com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("DeviceSingleFocus", this, _postSingleFocusData);

                                break;

                            case AutoFocusMode.Continuous:

                                if (_postContinuousFocusData.Count == 0)
                                    _postContinuousFocusData.Add("Camera", this);

                                com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("DeviceContinuousFocus", this, _postContinuousFocusData);

                                break;
                        }
                    }

                    // Bit 15 of field 1 set means auto focus.
                    bool isAutoFocus = ((keyStatus2 >> 15) & 0x1) == 1;

                    if (_isAutoFocus != isAutoFocus)
                    {
                        _isAutoFocus = isAutoFocus;

                        if (_postAutoFocusChangedData.Count > 0)
                            _postAutoFocusChangedData.Clear();

                        _postAutoFocusChangedData.Add("Camera", this);
                        _postAutoFocusChangedData.Add("AutoFocusStatus", _isAutoFocus);

                        com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("AutoFocusChanged", this, _postAutoFocusChangedData);
                    }

                    /* 2.8.7.6 */

                    bool isLightAction = Convert.ToInt32(keyStatus[2], 16) == 0 ? false : true;

                    // Field 2 is a hex level: "A" is level 10 and "0" means off. An off reading
                    // leaves currLightOnLevel at its last nonzero value, which setLight sends when
                    // the light is turned back on.
                    int ledVal = Convert.ToInt32(keyStatus[2], 16);

                    // Changes are reported only once the LED hold-off has run out, and each poll
                    // that reports nothing lowers it by one; after setLedLevel sets 3, the next
                    // three polls stay quiet and the fourth can report.
                    if ((_isLightAction != isLightAction || ledVal != currLightOnLevel) && waitPollingLed_delay <= 0)
                    {
                        _isLightAction = isLightAction;

                        if (ledVal != 0)
                            currLightOnLevel = ledVal;

                        if (_postLightStatusChangedData.Count > 0)
                            _postLightStatusChangedData.Clear();

                        _postLightStatusChangedData.Add("Camera", this);
                        _postLightStatusChangedData.Add("LightStatus", _isLightAction);
                        _postLightStatusChangedData.Add("LedLevel", ledVal);

                        com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("LightStatusChanged", this, _postLightStatusChangedData);
                    }
                    else
                        waitPollingLed_delay--;

                    /* 2.8.7.7 */

                    var keyStatus3 = Convert.ToUInt32(string.Format("0x{0}", keyStatus[3]), 16);

                    // Only exposure values 1 to 15 in the low 4 bits are considered; 0 skips the
                    // exposure update entirely, including the hold-off countdown.
                    if (Convert.ToInt32(keyStatus3 & 0xF) >= 1 && Convert.ToInt32(keyStatus3 & 0xF) <= 15)
                    {
                        // A changed value is taken only after the hold-off from setExposure has
                        // elapsed; with waitPolling_delay 3, three polls count it down to 0 and
                        // the fourth takes the new value.
                        if (_exposureValue != (keyStatus3 & 0xF) && waitPolling_delay <= 0)
                        {
                            // A value change while exposure is locked turns auto exposure back on
                            // at the device through setAutoExposure, which sends ev_lock 0.
                            if (_isAutoExposure == false)
                                setAutoExposure(!_isAutoExposure);

                            _exposureValue = (short)Convert.ToInt32(keyStatus3 & 0xF);


                            if (_postExposureChangedData.Count > 0)
                                _postExposureChangedData.Clear();

                            _postExposureChangedData.Add("Camera", this);
                            _postExposureChangedData.Add("ExposureValue", _exposureValue);

                            com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("ExposureChanged", this, _postExposureChangedData);
                        }
                        else
                        {
                            waitPolling_delay--;
                        }
                    }
                    // Bit 7 of field 3 clear means auto exposure, matching getAutoExposure and the
                    // inverted ev_lock value that setAutoExposure sends.
                    bool _isAutoExposureTmp = ((keyStatus3 >> 7) & 0x1) == 0 ? true : false;

                    if (_isAutoExposure != _isAutoExposureTmp)
                    {
                        _isAutoExposure = _isAutoExposureTmp;

                        if (_postAutoExposureChangedData.Count > 0)
                            _postAutoExposureChangedData.Clear();

                        _postAutoExposureChangedData.Add("Camera", this);
                        _postAutoExposureChangedData.Add("AutoExposureStatus", _isAutoExposure);

                        com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("AutoExposureChanged", this, _postAutoExposureChangedData);
                    }

                    /* 2.8.7.10 */
                    lock (this)
                    {
                        // Takes the instance lock that setFormat and tryVerifyAccountPassword also
                        // use, and skips the reported resolution while a format set by setFormat
                        // is less than 2 seconds old.
                        TimeSpan span = new TimeSpan(0, 0, 2);
                        var seeOldResolution = lastSetFormatTime;
                        if (DateTime.Now.Subtract(lastSetFormatTime) >= span)
                        {
                            if (_videoFormat.Count == 0 || _videoFormat.Count > 0)
                            {
                                Dictionary<FormatKey, object> usingFormat = _videoFormat;
                                // Builds a fresh H264, 30 fps format from field 4; for example
                                // "1280x720" gives width "1280" and height "720" as strings and
                                // FormatInfo "1280x720 H264, 30". ResolutionChanged is posted on
                                // every poll outside the 2-second window, whether or not the
                                // resolution changed.
                                usingFormat = new Dictionary<FormatKey, object>
                                {
                                    { FormatKey.Width, keyStatus[4].Split('x').First() },
                                    { FormatKey.Height, keyStatus[4].Split('x').Last() },
                                    { FormatKey.MediaType, MediaType.H264 },
                                    {FormatKey.FPS, 30},
                                    { FormatKey.Resolution, keyStatus[4] },
                                    { FormatKey.FormatInfo, string.Format("{0} {1}, {2}", keyStatus[4], MediaType.H264.ToString(), 30) }
                                };

                                _videoFormat = usingFormat;

                                if (_postResolutionChangedData.Count > 0)
                                    _postResolutionChangedData.Clear();

                                _postResolutionChangedData.Add("Camera", this);
                                _postResolutionChangedData.Add("Format", _videoFormat);

                                com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("ResolutionChanged", this, _postResolutionChangedData);
                            }
                        }

                    }
                    /* 2.8.7.11 */

                    var keyStatus6 = Convert.ToUInt32(string.Format("0x{0}", keyStatus[6]), 16);

                    // The low 15 bits of field 6 are the white-balance value; unlike the other
                    // fields, it is posted on every poll whether or not it changed.
                    _whitebalanceValue = (short)(keyStatus6 & 0x7FFF);

                    if (_postWhitebalanceChangedData.Count > 0)
                        _postWhitebalanceChangedData.Clear();

                    _postWhitebalanceChangedData.Add("Camera", this);
                    _postWhitebalanceChangedData.Add("WhitebalanceValue", _whitebalanceValue);

                    com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("WhitebalanceChanged", this, _postWhitebalanceChangedData);

                    // Bit 15 of field 6 set means auto white balance; hex 9388, for example, is
                    // auto with value 0x1388, that is 5000.
                    bool isAutoWhitebalance = ((keyStatus6 >> 15) & 0x1) == 1 ? true : false;
                    if (_isAutoWhitebalance != isAutoWhitebalance)
                    {
                        _isAutoWhitebalance = isAutoWhitebalance;


                        if (_postAutoWhitebalanceChangedData.Count > 0)
                            _postAutoWhitebalanceChangedData.Clear();

                        _postAutoWhitebalanceChangedData.Add("Camera", this);
                        _postAutoWhitebalanceChangedData.Add("AutoWhitebalanceStatus", _isAutoWhitebalance);

                        com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("AutoWhitebalanceChanged", this, _postAutoWhitebalanceChangedData);
                    }
                }

                var duration = DateTime.Now - _lastDateTime;
                var durationInSec = duration.TotalSeconds;
                // Runs after each decoded status and also when no status has arrived yet.
                checkConnectionAlive();
            }

            base.UpdateSelfInfoSlow();
        }

        /// <summary>
        /// Detaches the handler before dropping the reference, so a later
        /// prepareDataChannelReceiving on the same channel does not leave two subscriptions.
        /// Exceptions are swallowed.
        /// </summary>
        public void clearDataChannel()
        {
            try
            {
                if (useDataCh != null)
                    useDataCh.MessageReceived -= UseDataCh_MessageReceived;
                useDataCh = null;
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Picks the data channel used for all messages from peerConnection and subscribes to it,
        /// under lockobj. Without a match, useDataCh keeps its previous value. It does not detach
        /// an earlier subscription, so clearDataChannel should run before it is called again.
        /// </summary>
        public void prepareDataChannelReceiving()
        {
            try
            {
                lock (lockobj)
                {
                    if (peerConnection != null)
                    {
                        List<DataChannel> tmpDataChs = peerConnection.DataChannels;
                        for (int i = 0; i < tmpDataChs.Count; i++)
                        {
                            // Only the channel labelled "test" is used, and the first match wins.
                            if (tmpDataChs[i].Label == "test")
                            {
                                useDataCh = tmpDataChs[i];
                                useDataCh.MessageReceived += UseDataCh_MessageReceived;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        bool _isAutoCheckAuthentication;
        bool _isSwitchCodecRequest;
        Dictionary<FormatKey, object> _switchCodecFormat;

        private void GetDeviceKeyStatus()
        {

        }

        /// <summary>
        /// Once a data channel exists, the first call records the current tick count. After that,
        /// every call posts SELECT_NEXT_CAMERA while more than 150,000,000 ticks, that is 15
        /// seconds, separate now from lastTimeStampNoException.
        /// </summary>
        private void checkConnectionAlive()
        {
            if (useDataCh != null)
            {
                if (lastTimeStampNoException == 0)
                    lastTimeStampNoException = DateTime.Now.Ticks;

                if (DateTime.Now.Ticks - lastTimeStampNoException > 150000000)
                {
                    //drop connection
                    com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("SELECT_NEXT_CAMERA", this, null);
                }
            }
        }

        /// <summary>
        /// Handles each UTF-8 JSON message from the channel. The payload sits under "response", and
        /// nothing is done unless its Status is 0. A key_status string is stored for polling and
        /// its field 10 checked for the active camera; an info object rebuilds every per-camera
        /// array, selects camera 1 and posts refreshMenu. Parse errors outside the inner try blocks
        /// propagate out of the handler.
        /// </summary>
        private void UseDataCh_MessageReceived(byte[] obj)
        {
            JObject tmpObject = JObject.Parse(Encoding.UTF8.GetString(obj))["response"].ToObject<JObject>();
            if (int.Parse(tmpObject["Status"].ToString()) == 0)
            {
                if (tmpObject.ContainsKey("key_status"))
                {
                    _deviceKeyStatus = tmpObject["key_status"].ToString();
                    try
                    {
                        // Field 10 is the 1-based camera the device is streaming from.
                        int usingCamPosition = Convert.ToInt32(_deviceKeyStatus.Split(';')[10]);
                        // During the hold-off, each message only counts it down; comparisons
                        // resume once it reaches 0.
                        if (waitPollingUsingCam_delay > 0)
                        {
                            waitPollingUsingCam_delay--;
                        }
                        else
                        {
                            // On a different position, or when a broadcast is forced, posts the
                            // number as a string and empties _videoFormat, so the next useCamNum
                            // sends its request without a resolution. nowUsingCamNumber itself is
                            // not changed here, so a differing position is posted again with every
                            // later message.
                            if (usingCamPosition != nowUsingCamNumber || forceBroadcastStatus == true)
                            {
                                forceBroadcastStatus = false;
                                Hashtable camNumberInfo = new Hashtable();
                                camNumberInfo.Add("Camera", this);
                                camNumberInfo.Add("camNumber", usingCamPosition.ToString());
                                com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("change_iDocCam_cam_num", this, camNumberInfo);
                                _videoFormat = new Dictionary<FormatKey, object>();
                            }
                        }

                    }
                    catch (Exception e)
                    {

                    }


                }

                if (tmpObject.ContainsKey("info"))
                {
                    JObject infoObject = tmpObject["info"].ToObject<JObject>();
                    int reportedCamCount;
                    // The info is accepted only if camera_count parses to at least 1 and no more
                    // than the number of properties in the info object; for example camera_count 2
                    // in a 30-key object passes, while 0 or a non-number causes the whole info to
                    // be ignored.
                    if (!int.TryParse(infoObject["camera_count"]?.ToString(), out reportedCamCount) || reportedCamCount < 1 || reportedCamCount > infoObject.Count)
                        return;
                    try
                    {
                        // All arrays are replaced before any entry is filled, so a camera whose
                        // keys fail to parse keeps null or partly filled entries while the other
                        // cameras are still filled.
                        camCount = reportedCamCount;
                        supportCapabilityArray = new Dictionary<Capability, bool>[camCount];
                        m_remoteControllableArray = new Dictionary<Capability, bool>[camCount];
                        device_resolutionArray = new string[camCount];
                        device_light_rangeArray = new string[camCount];
                        device_focus_rangeArray = new string[camCount];
                        device_ev_rangeArray = new string[camCount];
                        device_wb_rangeArray = new string[camCount];
                        device_zoom_rangeArray = new string[camCount];
                        device_filter_rangeArray = new string[camCount];
                        device_cam_typeArray = new string[camCount];
                        // A missing fw_version or sw_version key throws here, after the arrays
                        // exist; the catch keeps the version strings not yet overwritten, and the
                        // loop below still runs.
                        device_fw_version = infoObject["fw_version"].ToString();
                        m_sw_version = infoObject["sw_version"].ToString();

                    }
                    catch (Exception e)
                    {
                    }
                    for (int i = 0; i < camCount; i++)
                    {
                        try
                        {
                            // Camera 1 uses unsuffixed keys; the others use keys ending in an
                            // underscore and their 1-based number.
                            if (i == 0)
                            {
                                supportCapabilityArray[0] = parseCapabilities(int.Parse(infoObject["capabilities"].ToString()));
                                // Filter, Rotate and Zoom are set to true for every camera
                                // regardless of the bit mask.
                                supportCapabilityArray[0][Capability.Filter] = true;
                                supportCapabilityArray[0][Capability.Rotate] = true;
                                supportCapabilityArray[0][Capability.Zoom] = true;
                                m_remoteControllableArray[0] = parseCapabilities(int.Parse(infoObject["remote_capabilities"].ToString()));
                                m_remoteControllableArray[0][Capability.Filter] = true;
                                m_remoteControllableArray[0][Capability.Rotate] = true;
                                m_remoteControllableArray[0][Capability.Zoom] = true;
                                if (infoObject.ContainsKey("h264_resolution_list"))
                                    device_resolutionArray[0] = infoObject["h264_resolution_list"].ToString();
                                if (infoObject.ContainsKey("light_range"))
                                    device_light_rangeArray[0] = infoObject["light_range"].ToString();
                                if (infoObject.ContainsKey("focus_range"))
                                    device_focus_rangeArray[0] = infoObject["focus_range"].ToString();
                                if (infoObject.ContainsKey("ev_range"))
                                    device_ev_rangeArray[0] = infoObject["ev_range"].ToString();
                                if (infoObject.ContainsKey("wb_range"))
                                    device_wb_rangeArray[0] = infoObject["wb_range"].ToString();
                                if (infoObject.ContainsKey("zoom_range"))
                                    device_zoom_rangeArray[0] = infoObject["zoom_range"].ToString();
                                if (infoObject.ContainsKey("filter_range"))
                                    device_filter_rangeArray[0] = infoObject["filter_range"].ToString();
                                if (infoObject.ContainsKey("cam_type"))
                                    device_cam_typeArray[0] = infoObject["cam_type"].ToString();
                            }
                            else
                            {
                                string tmpKey = "capabilities_" + (i + 1).ToString();   //like:capabilities_2
                                supportCapabilityArray[i] = parseCapabilities(int.Parse(infoObject[tmpKey].ToString()));
                                supportCapabilityArray[i][Capability.Filter] = true;
                                supportCapabilityArray[i][Capability.Rotate] = true;
                                supportCapabilityArray[i][Capability.Zoom] = true;
                                tmpKey = "remote_capabilities_" + (i + 1).ToString();   //like:remote_capabilities_2
                                m_remoteControllableArray[i] = parseCapabilities(int.Parse(infoObject[tmpKey].ToString()));
                                m_remoteControllableArray[i][Capability.Filter] = true;
                                m_remoteControllableArray[i][Capability.Rotate] = true;
                                m_remoteControllableArray[i][Capability.Zoom] = true;
                                tmpKey = "h264_resolution_list_" + (i + 1).ToString();    //like:h264_resolution_list_2
                                if (infoObject.ContainsKey(tmpKey))
                                    device_resolutionArray[i] = infoObject[tmpKey].ToString();
                                tmpKey = "light_range_" + (i + 1).ToString();    //like:light_range_2
                                if (infoObject.ContainsKey(tmpKey))
                                    device_light_rangeArray[i] = infoObject[tmpKey].ToString();
                                tmpKey = "focus_range_" + (i + 1).ToString();    //like:focus_range_2
                                if (infoObject.ContainsKey(tmpKey))
                                    device_focus_rangeArray[i] = infoObject[tmpKey].ToString();
                                tmpKey = "ev_range_" + (i + 1).ToString();    //like:ev_range_2
                                if (infoObject.ContainsKey(tmpKey))
                                    device_ev_rangeArray[i] = infoObject[tmpKey].ToString();
                                tmpKey = "wb_range_" + (i + 1).ToString();    //like:wb_range_2
                                if (infoObject.ContainsKey(tmpKey))
                                    device_wb_rangeArray[i] = infoObject[tmpKey].ToString();
                                tmpKey = "zoom_range_" + (i + 1).ToString();    //like:zoom_range_2
                                if (infoObject.ContainsKey(tmpKey))
                                    device_zoom_rangeArray[i] = infoObject[tmpKey].ToString();
                                tmpKey = "filter_range_" + (i + 1).ToString();    //like:filter_range_2
                                if (infoObject.ContainsKey(tmpKey))
                                    device_filter_rangeArray[i] = infoObject[tmpKey].ToString();
                                tmpKey = "cam_type_" + (i + 1).ToString();    //like:cam_type_2
                                if (infoObject.ContainsKey(tmpKey))
                                    device_cam_typeArray[i] = infoObject[tmpKey].ToString();
                            }

                        }
                        catch (Exception e)
                        {
                        }
                    }
                    // Makes camera 1 current before useCamNum(1), which returns early when
                    // nowUsingCamNumber is already 1 and would then skip this copy.
                    SupportCapability = supportCapabilityArray[0];
                    m_remoteControllable = m_remoteControllableArray[0];

                    useCamNum(1);

                    Hashtable reloadMenuData = new Hashtable();
                    reloadMenuData.Add("Camera", this);
                    // Posted after every accepted info message, carrying this camera.
                    com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("refreshMenu", this, reloadMenuData);
                }


            }
        }

        /// <summary>
        /// Serializes the pairs as a JSON object and sends it as ASCII bytes on the data channel,
        /// for example {"ev":5}; with no channel nothing is sent. isLoginStatus is set only after a
        /// send that did not throw, send errors are swallowed, and the return value is always an
        /// empty string.
        /// </summary>
        private string sendHttpRequest(Dictionary<string, Object> data)
        {
            try
            {
                if (useDataCh != null)
                {
                    // Encoding.ASCII replaces any non-ASCII character with '?', so only ASCII keys
                    // and values reach the device unchanged.
                    useDataCh.SendMessage(Encoding.ASCII.GetBytes(JsonConvert.SerializeObject(data).ToString()));
                    isLoginStatus = true;
                }
            }
            catch (Exception e)
            {
            }

            return "";
        }

        /// <summary>
        /// Reads the current camera's light_range as "min;...;max"; for example "1;10" gives
        /// minimum 1 and maximum 10, and a null range leaves both at 0. Default is always 0 and
        /// Delta 1. Current is 0 while setLight last turned the light off, and otherwise the last
        /// nonzero level. A null array throws to the caller.
        /// </summary>
        public void getLedRange(out short value, PropertyValueType type)
        {
            value = 0;

            string resolutions = string.Empty;
            resolutions = device_light_rangeArray[nowUsingCamNumber - 1]?.ToString();

            switch (type)
            {
                case PropertyValueType.Minimum:
                    if (!string.IsNullOrEmpty(resolutions))
                        value = Convert.ToInt16(resolutions.Split(';').First());
                    break;

                case PropertyValueType.Maximum:
                    if (!string.IsNullOrEmpty(resolutions))
                        value = Convert.ToInt16(resolutions.Split(';').Last());
                    break;

                case PropertyValueType.Default:
                    value = Convert.ToInt16(0);
                    break;
                case PropertyValueType.Delta:
                    value = Convert.ToInt16(1);
                    break;

                case PropertyValueType.Current:
                    if (!currLightOnStatus)
                        value = 0;
                    else
                        value = Convert.ToInt16(currLightOnLevel);
                    break;
            }
        }

        /// <summary>
        /// Joins int and short entries as "key":value pairs separated by commas and drops entries
        /// of any other type; for example do_capture 1 gives "do_capture":1, which callers wrap in
        /// braces. An empty dictionary gives an empty string.
        /// </summary>
        private string composeSettingStr(Dictionary<string, Object> keyValuePairs)
        {
            string res = "";
            foreach (var tmpKeyValuePair in keyValuePairs)
            {
                string tmpStr = "";
                if (tmpKeyValuePair.Value is int || tmpKeyValuePair.Value is short)
                    tmpStr = ",\"" + tmpKeyValuePair.Key + "\":" + tmpKeyValuePair.Value;

                res += tmpStr;
            }
            if (keyValuePairs.Count > 0)
                return res.Substring(1);
            return "";
        }

        /// <summary>
        /// Captures a still over HTTP when the firmware version parses to 20 or more and an address
        /// is known. It sends do_capture as URL-encoded JSON to private.fcgi with Basic
        /// authorization from NetDeviceAccount and NetDevicePassword, then decodes the body as an
        /// image. A non-OK status, a network error, or a missing or non-numeric firmware version
        /// gives null.
        /// </summary>
        public Bitmap getHighResolutionImage()
        {
            try
            {
                string fwVersion;
                getFirmwareVersion(out fwVersion);
                if (int.Parse(fwVersion) >= 20 && deviceIPAddress != null)
                {
                    Dictionary<string, Object> data = new Dictionary<string, Object>();
                    data.Add("do_capture", 1);

                    string tmpUrlEncode = HttpUtility.UrlEncode("{" + composeSettingStr(data) + "}");
                    string url = "http://" + deviceIPAddress + ":" + m_servicePort.ToString() + "/private.fcgi?" + tmpUrlEncode;
                    HttpWebResponse response = null;
                    try
                    {
                        HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                        httpWebRequest.Method = "GET";
                        httpWebRequest.ContinueTimeout = 15000;
                        if (url.Contains("private.fcgi"))
                        {
                            string tmps = NetDeviceAccount + ":" + NetDevicePassword;
                            // The Basic credential is the base64 of "account:password", with the
                            // bytes taken from Encoding.Default.
                            tmps = Convert.ToBase64String(Encoding.Default.GetBytes(tmps));
                            httpWebRequest.Headers["Authorization"] = "Basic " + tmps;
                        }
                        response = httpWebRequest.GetResponse() as HttpWebResponse;
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            BinaryReader br = new BinaryReader(response.GetResponseStream());
                            // Reads exactly ContentLength bytes, so the response must carry a
                            // Content-Length header; without one the read throws and the outer
                            // catch returns null.
                            byte[] buffer = br.ReadBytes((int)response.ContentLength);
                            response.Close();

                            return Image.FromStream(new MemoryStream(buffer)) as Bitmap;
                        }
                    }
                    catch (WebException e)
                    {
                        e.Response?.Close();
                    }
                }
            }
            catch (Exception e)
            {
            }
            return null;
        }

        /// <summary>
        /// Resets to camera 1 without touching the capability maps, and forces the next key status
        /// past the hold-off to broadcast the camera number.
        /// </summary>
        public void initUsingCamNumber()
        {
            nowUsingCamNumber = 1;
            forceBroadcastStatus = true;
        }

        /// <summary>
        /// Sends cam_position and expect_resolution for the current camera and keeps the caller's
        /// dictionary as _videoFormat, which starts the 2-second window in which polling leaves it
        /// alone. The send is skipped only when the very same dictionary instance is passed again,
        /// so equal contents in a new dictionary are still sent. A non-empty format must contain
        /// FormatKey.Resolution; an empty one does nothing. Every path returns Successed.
        /// </summary>
        public override CommandReturnValue setFormat(Dictionary<FormatKey, Object> format)
        {
            isLoginStatus = true;
            lock (this)
            {
                if (format.Count > 0)
                {
                    var jsonResolution = ResolutionToIndex(format[FormatKey.Resolution].ToString());

                    if (!ReferenceEquals(_videoFormat, format))
                    {
                        Dictionary<string, Object> data = new Dictionary<string, Object>
                        {
                             { "cam_position", nowUsingCamNumber }, { "expect_resolution", format[FormatKey.Resolution].ToString() }
                        };

                        sendHttpRequest(data);
                        _videoFormat = format;
                        lastSetFormatTime = DateTime.Now;
                    }
                }
            }
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Runs one polling update, then, if a format is known, sends a codec index with
        /// isLoginStatus cleared beforehand. The result is therefore true only when that codec
        /// message went out on a data channel without throwing. If it is false, WIFILOGIN_MANAGER
        /// is posted with this camera. With no known format, it returns the current flag without
        /// sending anything.
        /// </summary>
        public bool tryVerifyAccountPassword()
        {
            UpdateSelfInfoSlow();
            if (_videoFormat == null || _videoFormat.Count == 0) return isLoginStatus;
            // Because _videoFormat is passed as itself, setFormat finds the same instance and
            // sends nothing; only its isLoginStatus assignment takes effect.
            setFormat(_videoFormat);
            isLoginStatus = false; //use to check login status ,must be after setFormat
            lock (this)
            {
                if (_videoFormat.Count > 0)
                {
                    // The codec value is the 1-based position of the current resolution in
                    // supportedFormats, or 1 when that resolution is not listed.
                    var codec = ResolutionToIndex(_videoFormat[FormatKey.Resolution].ToString());

                    Dictionary<string, Object> data = new Dictionary<string, Object>
                    {
                         { "codec", codec }
                    };
                    sendHttpRequest(data);
                }
            }


            if (!isLoginStatus)
            {
                setWifiLoginInformation.Clear();
                setWifiLoginInformation.Add("Camera", this);
                com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("WIFILOGIN_MANAGER", this, setWifiLoginInformation);
            }
            return isLoginStatus;
        }

        Hashtable setWifiLoginInformation = new Hashtable();

        /// <summary>
        /// Returns the 1-based index of an exact resolution string in supportedFormats; for example
        /// "1280x720" in the list 1920x1080,1280x720 gives 2. An empty string, an empty list or no
        /// match gives 1.
        /// </summary>
        private int ResolutionToIndex(string resolution)
        {
            int index = 1;
            var resolutionLists = supportedFormats(false);
            if (!string.IsNullOrEmpty(resolution) && resolutionLists.Count > 0)
            {
                for (int i = 0; i < resolutionLists.Count; i++)
                {
                    if (resolutionLists[i][FormatKey.Resolution].ToString() == resolution)
                    {
                        index = i + 1;
                        break;
                    };
                }
            }
            return index;
        }

        /// <summary>
        /// Builds one H264, 30 fps format per entry of the current camera's h264_resolution_list,
        /// in device order, using the same field layout as the polling loop. A missing array
        /// returns an empty list at once, and a null entry for this camera or an out-of-range
        /// camera number ends in the catch with an empty list.
        /// </summary>
        public override List<Dictionary<FormatKey, Object>> supportedFormats(Boolean isSupportFullFormats = false)
        {
            List<Dictionary<FormatKey, Object>> formatList = new List<Dictionary<FormatKey, Object>>();
            if (device_resolutionArray == null)
                return formatList;
            try
            {
                lock (_lockObject)
                {
                    string resolutions = string.Empty;
                    resolutions = device_resolutionArray[nowUsingCamNumber - 1];
                    // Strips JSON array syntax and whitespace, so a list sent as ["1920x1080",
                    // "1280x720"] becomes 1920x1080,1280x720 before the comma split.
                    resolutions = resolutions.Replace("\"", string.Empty).Replace("[", string.Empty).Replace("]", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
                    resolutions = resolutions.Replace(" ", string.Empty);

                    if (!string.IsNullOrEmpty(resolutions))
                    {
                        var strResolutions = resolutions.Split(',');

                        for (int i = 0; i < strResolutions.Length; i++)
                        {
                            var format = new Dictionary<FormatKey, Object>
                            {
                                { FormatKey.Width, strResolutions[i].ToString().Split('x').First() },
                                { FormatKey.Height, strResolutions[i].ToString().Split('x').Last() },
                                { FormatKey.MediaType, MediaType.H264 },
                                {FormatKey.FPS, 30},
                                { FormatKey.Resolution, strResolutions[i].ToString() },
                                { FormatKey.FormatInfo, string.Format("{0} {1}, {2}", strResolutions[i].ToString(), MediaType.H264.ToString(), 30) }
                            };
                            formatList.Add(format);
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }


            return formatList;
        }

        /// <summary>
        /// Without polling, returns _videoFormat as it stands. With polling and a key status, a
        /// nonzero field 8 makes it parse the format from field 4 as the polling loop does;
        /// otherwise _videoFormat is returned, which may be empty or the caller's own dictionary
        /// from setFormat. It always returns Successed.
        /// </summary>
        public override CommandReturnValue getFormat(out Dictionary<FormatKey, Object> format)
        {
            if (!ICCameraManager.IsSupportPolling) format = _videoFormat;
            else if (!string.IsNullOrEmpty(_deviceKeyStatus))
            {
                var tmpKeyStatus = _deviceKeyStatus.Split(';');
                // A non-numeric or missing field 8 throws to the caller; nothing here catches it.
                if (Convert.ToInt32(tmpKeyStatus[8]) != 0)
                {

                    format = new Dictionary<FormatKey, object>
                        {
                            { FormatKey.Width, _deviceKeyStatus.ToString().Split(';')[4].Split('x').First() },
                            { FormatKey.Height, _deviceKeyStatus.ToString().Split(';')[4].Split('x').Last() },
                            { FormatKey.MediaType, MediaType.H264 },
                            {FormatKey.FPS, 30},
                            { FormatKey.Resolution, _deviceKeyStatus.ToString().Split(';')[4] },
                            { FormatKey.FormatInfo, string.Format("{0} {1}, {2}", _deviceKeyStatus.ToString().Split(';')[4], MediaType.H264.ToString(), 30) }
                        };
                }
                else
                {
                    format = _videoFormat;
                }
            }
            else
            {
                format = _videoFormat;
            }

            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Prefers the live key status, where bit 7 of field 3 clear means auto; for example hex 85
        /// gives false and 05 gives true. The cached flag is used only before any status arrives.
        /// </summary>
        public override CommandReturnValue getAutoExposure(out bool value)
        {
            value = _isAutoExposure;
            string autoExposure = string.Empty;

            if (!string.IsNullOrEmpty(_deviceKeyStatus))
                value = (Convert.ToUInt32(string.Format("0x{0}", _deviceKeyStatus.Split(';')[3]), 16) >> 7 & 0x1) == 0 ? true : false;

            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Auto exposure is sent inverted as ev_lock: true sends 0 and false sends 1.
        /// </summary>
        public override CommandReturnValue setAutoExposure(bool value)
        {
            Dictionary<string, Object> data = new Dictionary<string, Object>();
            int newValue = value ? 0 : 1;
            data.Add("ev_lock", newValue);
            sendHttpRequest(data);
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Minimum and maximum come from the current camera's ev_range, "min;...;max", and Delta is
        /// always 1. Current reads the low 4 bits of key-status field 3, or the cached value before
        /// any status exists. Any parse or index error is swallowed and leaves the value set so
        /// far.
        /// </summary>
        public override CommandReturnValue getExposure(out short value, PropertyValueType type)
        {
            value = 0;
            try
            {
                string exposures = string.Empty;
                exposures = device_ev_rangeArray[nowUsingCamNumber - 1];
                switch (type)
                {
                    case PropertyValueType.Minimum:
                        if (!string.IsNullOrEmpty(exposures))
                            value = Convert.ToInt16(exposures.Split(';').First());
                        break;

                    case PropertyValueType.Maximum:
                        if (!string.IsNullOrEmpty(exposures))
                            value = Convert.ToInt16(exposures.Split(';').Last());
                        break;

                    case PropertyValueType.Default:
                        int minVal = Convert.ToInt16(exposures.Split(';').First());
                        int maxVal = Convert.ToInt16(exposures.Split(';').Last());
                        // Integer midpoint of the range; "1;15" gives 1 + 14 / 2 = 8. An empty
                        // range throws here, and the catch leaves 0.
                        value = Convert.ToInt16(minVal + (maxVal - minVal) / 2);
                        break;
                    case PropertyValueType.Delta:
                        value = 1;
                        break;

                    case PropertyValueType.Current:
                        if (!string.IsNullOrEmpty(_deviceKeyStatus))
                            value = (short)(Convert.ToInt32(string.Format("0x{0}", _deviceKeyStatus.ToString().Split(';')[3]), 16) & 0xF);
                        else
                            value = _exposureValue;
                        break;
                }
            }
            catch (Exception e)
            {

            }
            return CommandReturnValue.Successed;
        }
        /// <summary>
        /// If exposure is locked, the same message also carries ev_lock 0 to unlock it.
        /// </summary>
        public override CommandReturnValue setExposure(short value)
        {
            Dictionary<string, Object> data = new Dictionary<string, Object>();
            bool tmpIsAutoEv;
            getAutoExposure(out tmpIsAutoEv);
            if (!tmpIsAutoEv)
                data.Add("ev_lock", 0);
            data.Add("ev", (int)value);
            // Resets the polling hold-off, so the next three polls report no exposure change.
            waitPolling_delay = 3;
            sendHttpRequest(data);
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Bit 15 of key-status field 6 set means auto; the cached flag is used only before any
        /// status arrives.
        /// </summary>
        public override CommandReturnValue getAutoWhiteBalance(out bool value)
        {
            value = _isAutoWhitebalance;
            if (!string.IsNullOrEmpty(_deviceKeyStatus))
                value = (Convert.ToUInt32(string.Format("0x{0}", _deviceKeyStatus.Split(';')[6]), 16) >> 15 & 0x1) == 1;

            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Turning auto off first reads the current value and sends it as wb together with wb_auto
        /// 0, so manual mode starts from the value auto had reached.
        /// </summary>
        public override CommandReturnValue setAutoWhiteBalance(bool value)
        {
            Dictionary<string, Object> data = new Dictionary<string, Object>();
            if (!value)
            {
                short tmptValue;
                getWhiteBalance(out tmptValue, PropertyValueType.Current);
                data.Add("wb", Convert.ToInt32(tmptValue));
            }
            int newValue = value ? 1 : 0;
            data.Add("wb_auto", newValue);
            sendHttpRequest(data);
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Default and Current both return the live value from the low 15 bits of field 6, or the
        /// cached one before any status. A null range array gives 0 for every type, and parse or
        /// index errors are swallowed.
        /// </summary>
        public override CommandReturnValue getWhiteBalance(out short value, PropertyValueType type)
        {
            value = 0;

            string whitebalances = string.Empty;
            if (device_wb_rangeArray != null)
            {
                try
                {
                    whitebalances = device_wb_rangeArray[nowUsingCamNumber - 1];
                    switch (type)
                    {
                        case PropertyValueType.Minimum:
                            if (!string.IsNullOrEmpty(whitebalances))
                                value = Convert.ToInt16(whitebalances.Split(';').First());
                            break;

                        case PropertyValueType.Maximum:
                            if (!string.IsNullOrEmpty(whitebalances))
                                value = Convert.ToInt16(whitebalances.Split(';').Last());
                            break;
                        case PropertyValueType.Delta:
                            value = Convert.ToInt16(1);
                            break;

                        case PropertyValueType.Default:
                        case PropertyValueType.Current:
                            if (!string.IsNullOrEmpty(_deviceKeyStatus))
                                value = (Int16)(Convert.ToUInt32(string.Format("0x{0}", _deviceKeyStatus.Split(';')[6]), 16) & 0x7FFF);
                            else
                                value = _whitebalanceValue;
                            break;
                    }
                }
                catch (Exception e)
                {
                }
            }

            return CommandReturnValue.Successed;
        }
        /// <summary>
        /// When auto is on, sends wb_auto 0 alongside the value, so setting a manual value also
        /// leaves auto mode.
        /// </summary>
        public override CommandReturnValue setWhiteBalance(short value)
        {
            Dictionary<string, Object> data = new Dictionary<string, Object>();
            bool tmpIsAutoWhiteBalance;
            getAutoWhiteBalance(out tmpIsAutoWhiteBalance);
            if (tmpIsAutoWhiteBalance)
                data.Add("wb_auto", 0);
            data.Add("wb", (int)value);
            sendHttpRequest(data);
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Fails while polling reports a focus run in progress. Otherwise it marks the press, so
        /// later polls post DeviceFocusBegin and DeviceFocusEnd, and sends do_focus and focus_auto
        /// as 1.
        /// </summary>
        public override CommandReturnValue startFocus()
        {
            if (_isFocusAction == false)
            {
                _isFocusButtonPress = true;

                Dictionary<string, Object> data = new Dictionary<string, Object>
                {
                    { "do_focus", 1 }, { "focus_auto", 1 }
                };
                sendHttpRequest(data);
                return CommandReturnValue.Successed;
            }
            else
                return CommandReturnValue.Failed;
        }
        /// <summary>
        /// Returns only the cached flag, which polling updates from bit 15 of field 1 and a device
        /// focus-button press sets to true.
        /// </summary>
        public override CommandReturnValue getAutoFocus(out bool value)
        {
            value = _isAutoFocus;

            return CommandReturnValue.Successed;
        }
        /// <summary>
        /// Sends focus_auto as 1 or 0; the cached flag changes only when a later poll sees the new
        /// state.
        /// </summary>
        public override CommandReturnValue setAutoFocus(bool value)
        {
            int tmpValue = value ? 1 : 0;
            Dictionary<string, Object> data = new Dictionary<string, Object>
            {
                { "focus_auto", tmpValue }
            };
            sendHttpRequest(data);
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Minimum and maximum come from the current camera's focus_range, and Default and Current
        /// both read the low 12 bits of key-status field 1. There is no try here, so a null range
        /// array or a bad status field throws to the caller.
        /// </summary>
        public override CommandReturnValue getFocus(out short value, PropertyValueType type)
        {
            value = 0;

            string focus = string.Empty;
            focus = device_focus_rangeArray[nowUsingCamNumber - 1];
            switch (type)
            {
                case PropertyValueType.Minimum:
                    if (!string.IsNullOrEmpty(focus))
                        value = Convert.ToInt16(focus.Split(';').First());
                    break;

                case PropertyValueType.Maximum:
                    if (!string.IsNullOrEmpty(focus))
                        value = Convert.ToInt16(focus.Split(';').Last());
                    break;
                case PropertyValueType.Delta:
                    value = 1;
                    break;

                case PropertyValueType.Default:
                case PropertyValueType.Current:
                    if (!string.IsNullOrEmpty(_deviceKeyStatus))
                        value = (short)(Convert.ToUInt32(string.Format("0x{0}", _deviceKeyStatus.Split(';')[1]), 16) & 0xFFF);
                    else
                        value = _focusDistance;
                    break;
            }

            return CommandReturnValue.Successed;
        }
        /// <summary>
        /// A manual focus value always goes out with focus_auto 0, which turns auto focus off
        /// whatever its current state.
        /// </summary>
        public override CommandReturnValue setFocus(short value)
        {
            Dictionary<string, Object> data = new Dictionary<string, Object>();
            bool tmpAutoFocus;
            getAutoFocus(out tmpAutoFocus);
            data.Add("focus_auto", 0);
            data.Add("focus", (int)value);
            sendHttpRequest(data);
            return CommandReturnValue.Successed;
        }

        public override CommandReturnValue getAutoFocusMode(out AutoFocusMode value)
        {
            value = (AutoFocusMode)_focusModeIndex;
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Single maps to focus_continue 0 and Continuous to 1; any other mode sends 0.
        /// </summary>
        public override CommandReturnValue setAutoFocusMode(AutoFocusMode value)
        {
            int tmpValue = 0;
            switch (value)
            {
                case AutoFocusMode.Single:
                    tmpValue = 0;
                    break;

                case AutoFocusMode.Continuous:
                    tmpValue = 1;
                    break;
            }

            Dictionary<string, Object> data = new Dictionary<string, Object>
            {
                { "focus_continue", tmpValue }
            };
            sendHttpRequest(data);
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Bit 6 of key-status field 0 gives the mains frequency, clear for 50 Hz and set for 60
        /// Hz. Without a key status, the result stays None and _powerlineFrequency is left
        /// unchanged.
        /// </summary>
        public override CommandReturnValue getFrequency(out PowerlineFrequency value, PropertyValueType type)
        {
            value = PowerlineFrequency.None;
            int tmpValue = -1;
            if (!string.IsNullOrEmpty(_deviceKeyStatus))
                tmpValue = Convert.ToInt32((Convert.ToUInt32(string.Format("0x{0}", _deviceKeyStatus.Split(';')[0]), 16) >> 6 & 0x1));

            switch (tmpValue)
            {
                case 0:
                    value = PowerlineFrequency._50Hz;
                    _powerlineFrequency = 1;
                    break;

                case 1:
                    value = PowerlineFrequency._60Hz;
                    _powerlineFrequency = 2;
                    break;
            }
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Any nonzero hex LED level in field 2 means on; the cached flag is used only before any
        /// status arrives.
        /// </summary>
        public override CommandReturnValue getLight(out Boolean value)
        {
            value = _isLightAction;

            if (!string.IsNullOrEmpty(_deviceKeyStatus))
                value = Convert.ToInt32(_deviceKeyStatus.Split(';')[2], 16) != 0;


            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Records the requested state for getLedRange. On sends the stored level when light
        /// intensity can be controlled remotely, and 1 otherwise; off always sends 0.
        /// </summary>
        public override CommandReturnValue setLight(Boolean value)
        {
            currLightOnStatus = value;

            int newValue = 0;

            if (hasCapability(Capability.LightIntensity))
            {
                newValue = value ? currLightOnLevel : 0;
            }
            else
            {
                newValue = value ? 1 : 0;
            }
            Dictionary<string, Object> data = new Dictionary<string, Object>
            {
                { "led", newValue }
            };
            sendHttpRequest(data);
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Stores the level even when it is 0 or less and turns the light off for such values; then
        /// holds back LED reports for the next three polls.
        /// </summary>
        public void setLedLevel(int ledLevel)
        {
            currLightOnLevel = ledLevel;
            if (currLightOnLevel > 0)
                setLight(true);
            else
                setLight(false);
            waitPollingLed_delay = 3;
        }
        /// <summary>
        /// The rotation bit in field 5 depends on the firmware number cached by getFirmwareVersion:
        /// bit 6 from 2000 up and bit 3 below. For example, hex 40 reads as rotated only for
        /// firmware 2000 or later. _firmwareVersion stays 0, which selects bit 3, until
        /// getFirmwareVersion has run.
        /// </summary>
        public override CommandReturnValue getRotate(out Boolean isRotated)
        {
            isRotated = false;

            if (!string.IsNullOrEmpty(_deviceKeyStatus))
                isRotated = _isDeviceRotated = _firmwareVersion >=

                    2000 ?

                    (Convert.ToUInt32(string.Format("0x{0}", _deviceKeyStatus.Split(';')[5]), 16) >> 6 & 0x1) == 1 ? true : false :
                    (Convert.ToUInt32(string.Format("0x{0}", _deviceKeyStatus.Split(';')[5]), 16) >> 3 & 0x1) == 1 ? true : false;

            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// After sending rotate, the stream observer for this camera is stopped and started again.
        /// </summary>
        public override CommandReturnValue setRotate(Boolean isRotate)
        {
            int value = isRotate ? 1 : 0;

            Dictionary<string, Object> data = new Dictionary<string, Object>
            {
                { "rotate", value }
            };
            sendHttpRequest(data);
            // The observer is restarted even when the data channel is missing and nothing was
            // sent.
            ICCameraStreamProxy.sharedProxy.stopStreamObserver(this, false);
            ICCameraStreamProxy.sharedProxy.startStreamObserver(this, false);
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Returns fw_version from the last info message and caches it as an integer for getRotate;
        /// a non-numeric version throws from Convert.ToInt32 to the caller.
        /// </summary>
        public override CommandReturnValue getFirmwareVersion(out string version)
        {
            version = string.Empty;
            string firmwareVersion = string.Empty;
            firmwareVersion = device_fw_version;

            if (!string.IsNullOrEmpty(firmwareVersion))
            {
                version = firmwareVersion;
                _firmwareVersion = Convert.ToInt32(version);
            }

            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// When getDeviceButtonLock reports true, builds the key_lock bit sum from the proxy's
        /// custom lock settings and sends it. Those settings are fetched through reflection from
        /// the proxy's non-public GetCustomLockDeviceButton method, which is expected to fill the
        /// second slot of the argument array with a Hashtable. A sum already built is reused, while
        /// a sum of 0 is rebuilt on every call.
        /// </summary>
        void LockDeviceButton()
        {
            bool isAvailable;
            getDeviceButtonLock(out isAvailable);
            if (isAvailable)
            {
                /* Get custom lock device button */
                {
                    if (_lockButtonValue == 0)
                    {
                        // GetMethod returns null if no non-public instance method of that name
                        // exists, and the Invoke below then throws to the caller.
                        var method = ICCameraProxy.SharedProxy.GetType().GetMethod("GetCustomLockDeviceButton", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                        object[] param = new object[] { this, null };
                        method.Invoke(ICCameraProxy.SharedProxy, param);
                        if (param.Length != 0)
                        {
                            Hashtable customLockFilter = (Hashtable)param[1];
                            _lockButtonValue = 0;
                            // Each enabled lock adds its own bit; for example LockFilter and
                            // LockFocus give 1 + 8 = 9.
                            if (customLockFilter.ContainsKey("LockFilter") && Convert.ToBoolean(customLockFilter["LockFilter"]))
                                _lockButtonValue += 1;
                            if (customLockFilter.ContainsKey("LockZoom") && Convert.ToBoolean(customLockFilter["LockZoom"]))
                                _lockButtonValue += 2;
                            if (customLockFilter.ContainsKey("LockRotate") && Convert.ToBoolean(customLockFilter["LockRotate"]))
                                _lockButtonValue += 4;
                            if (customLockFilter.ContainsKey("LockFocus") && Convert.ToBoolean(customLockFilter["LockFocus"]))
                                _lockButtonValue += 8;
                        }
                    }
                }
                Dictionary<string, Object> data = new Dictionary<string, Object>
                {
                    { "key_lock", _lockButtonValue }
                };
                sendHttpRequest(data);
            }
        }

        /// <summary>
        /// Fetches device info over HTTP from public.fcgi and returns each top-level JSON property
        /// as "key=value". Status 0 gives that list; status 1 counts an error and may post
        /// WIFILOGIN_MANAGER. Every other outcome, including an empty body, a non-OK status or a
        /// network error, gives null.
        /// </summary>
        public List<string> getDeviceInfo()
        {
            try
            {
                Dictionary<string, Object> option = new Dictionary<string, Object>();
                option.Add("info", 1);

                string tmpUrlEncode = HttpUtility.UrlEncode("{" + composeSettingStr(option) + "}");
                string url = "http://" + deviceIPAddress + ":" + m_servicePort.ToString() + "/public.fcgi?" + tmpUrlEncode;

                var httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = "GET";
                // Timeout covers the whole request and is in milliseconds, so this allows 15
                // seconds.
                httpWebRequest.Timeout = 15000;

                var response = httpWebRequest.GetResponse() as HttpWebResponse;

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var streamReader = new System.IO.StreamReader(response.GetResponseStream());
                    string result = streamReader.ReadToEnd();
                    response.Close();

                    if (result != "")
                    {
                        JObject tmpObject = JObject.Parse(result);
                        if (int.Parse(tmpObject["Status"].ToString()) == 0)
                        {
                            if (url.Contains("private.fcgi"))
                            {
                                response_error_count = 0;
                                isLoginStatus = true;
                            }
                            List<string> tmpList = new List<string>();
                            foreach (var i in tmpObject)
                            {
                                tmpList.Add(i.Key.ToString() + "=" + i.Value.ToString());
                            }
                            return tmpList;
                        }
                        else if (int.Parse(tmpObject["Status"].ToString()) == 1)
                        {
                            // Posts WIFILOGIN_MANAGER only when the camera was marked logged in,
                            // and clears that flag, so repeated status-1 replies post it once
                            // until the flag is set again.
                            response_error_count++;
                            if (isLoginStatus)
                            {
                                isLoginStatus = false;
                                setWifiLoginInformation.Clear();
                                setWifiLoginInformation.Add("Camera", this);
                                com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("WIFILOGIN_MANAGER", this, setWifiLoginInformation);
                            }

                            return null;
                        }
                    }

                    return null;
                }

            }
            catch (Exception e)
            {
            }

            return null;
        }

    }
}
