/*
 * Drives one wireless camera over HTTP, turning the generic camera property calls into requests
 * against its fcgi endpoints and turning its polled status into notifications. Static device facts
 * such as ranges, firmware and resolution lists come from a synchronous public info request cached
 * in _deviceInfo. Live state comes from an asynchronous key_status request whose
 * semicolon-separated fields are stored in _deviceKeyStatus. UpdateSelfInfoSlow is the polling
 * heartbeat: it starts the next status request, decodes the previous reply, posts change
 * notifications through NSNotificationCenter, re-sends the button lock every 5 seconds and fetches
 * router info. Setters build a key/value dictionary for sendHttpRequest, which authenticates with
 * Basic credentials and flips the login state on rejection, while getters prefer the latest status
 * string and fall back to the fields polling keeps.
 */
using System;
using System.IO;
using System.Net;
using System.Linq;
using System.Text;
using System.Threading;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Collections;
using System.Collections.Generic;
using com.dormetro.windows.DShowLib;
using com.dormetro.windows.ToolKit;
using Newtonsoft.Json.Linq;
using ELSALIN.CameraKit;
using com.dormetro.windows.CameraKit;

namespace com.dormetro.windows.CameraKit
{
    /// <summary>
    /// Uses deviceIPAddress, NetDeviceAccount, NetDevicePassword and isLoginStatus, which are not
    /// declared here. Each of the five request paths (ReadDeviceInfo, GetDeviceKeyStatus,
    /// sendHttpRequest, SwitchCodec and getRouterInfo) does nothing when the address or either
    /// credential is empty.
    /// </summary>
    public class ICCameraWirelessVZX : ICCameraWireless
    {
        /// <summary>
        /// Member names are turned into JSON keys with ToString(), both in GetDeviceInfo and in
        /// supportedFormats. Renaming a member therefore changes which key is looked up in the info
        /// reply, while reordering members has no effect.
        /// </summary>
        private enum DeviceInfoType
        {
            bitrate_range,
            ev_range,
            wb_range,
            focus_range,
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

        /// <summary>
        /// sendHttpRequest writes each member name verbatim as a quoted key in the private.fcgi
        /// query, so a name must match the device's parameter exactly. Values always travel as
        /// integers.
        /// </summary>
        private enum SetDeviceValueType
        {
            led,
            ev_lock,
            ev,
            do_focus,
            focus_auto,
            focus_continue,
            focus,
            bitrate,
            filter,
            rotate,
            wb_auto,
            wb,
            zoom,
            codec,
            key_lock
        }


        /// <summary>
        /// The constructor replaces this initial value with routerName, and ShortModel returns
        /// whatever it holds.
        /// </summary>
        private string m_shortModelName = "VZX";
        /// <summary>
        /// Time of the last LockDeviceButton call. It starts at DateTime.MinValue, so the first
        /// polling pass that reaches the lock region sends the lock at once.
        /// </summary>
        private DateTime _lastDateTime;
        /// <summary>
        /// True between DeviceFocusBegin and DeviceFocusEnd, following bit 13 of status field 1.
        /// While it is set, startFocus returns Failed and a hardware focus press is not announced.
        /// </summary>
        private bool _isFocusAction;
        /// <summary>
        /// Latch for the hardware focus button (bit 8 of field 0), so DeviceFocusButtonPress is
        /// posted once per press and not on every poll while the button is held.
        /// </summary>
        private bool _isDeviceFocusButtonPress;
        /// <summary>
        /// Rotate-key bit from the previous poll; comparing against it turns the level into a press
        /// edge.
        /// </summary>
        private bool isRotateKeyPress;
        /// <summary>
        /// The _post...Data tables are reused as notification payloads for the life of the object.
        /// Tables that carry only the camera are filled once, and tables that also carry a value
        /// are cleared and refilled before each post.
        /// </summary>
        private Hashtable _postDeviceSwitchFilterData = new Hashtable();
        private Hashtable _postZoomInData = new Hashtable();
        private Hashtable _postZoomOutData = new Hashtable();
        private Hashtable _postPowerlineFrequencyData = new Hashtable();
        private Hashtable _postDeviceFocusButtonPressData = new Hashtable();
        private Hashtable _postDeviceSnapshotData = new Hashtable();
        private Hashtable _postFocusChangedData = new Hashtable();
        private Hashtable _postFocusBeginData = new Hashtable();
        private Hashtable _postFocusEndData = new Hashtable();
        private Hashtable _postSingleFocusData = new Hashtable();
        private Hashtable _postContinuousFocusData = new Hashtable();
        private Hashtable _postAutoFocusChangedData = new Hashtable();
        private Hashtable _postLightStatusChangedData = new Hashtable();
        private Hashtable _postExposureChangedData = new Hashtable();
        private Hashtable _postAutoExposureChangedData = new Hashtable();
        private Hashtable _postResolutionChangedData = new Hashtable();
        private Hashtable _postFilterChangedData = new Hashtable();
        private Hashtable _postDeviceRotateData = new Hashtable();
        private Hashtable _postWhitebalanceChangedData = new Hashtable();
        private Hashtable _postAutoWhitebalanceChangedData = new Hashtable();
        private Hashtable _postDeviceZoomLevelData = new Hashtable();
        private DateTime lastSetFormatTime;
        /// <summary>
        /// Last format accepted by setFormat. getFormat returns it whenever it is non-empty, so
        /// after the first successful setFormat the resolution reported by the device is no longer
        /// consulted there.
        /// </summary>
        private Dictionary<ICCamera.FormatKey, object> _videoFormat = new Dictionary<ICCamera.FormatKey, object>();
        private bool _isAutoExposure = true;
        private short _whitebalanceValue;
        private bool _isFocusButtonPress;
        private short _focusDistance;
        /// <summary>
        /// Starts at 8, the same number getExposure reports as Default; polling replaces it with
        /// the low nibble of field 3.
        /// </summary>
        private short _exposureValue = 8;
        private ICCamera.FilterType _filterType;
        /// <summary>
        /// Polls to let pass before a device exposure change is reported. setExposure resets it to
        /// 3. Each poll whose exposure nibble is in 1..15 but is unchanged, or still inside the
        /// delay, decrements it, so starting from 3 the fourth such poll can post ExposureChanged.
        /// It keeps going below zero while the value stays the same, which still passes the &lt;= 0
        /// test.
        /// </summary>
        private int waitPolling_delay = 3;
        private bool _isLightAction;
        private bool _isDeviceRotated;
        private bool _isAutoWhitebalance = true;
        private bool _isAutoFocus = true;
        private short _deviceZoomLevel;
        /// <summary>
        /// Assigned only in getFirmwareVersion. Until that has run it stays 0, so
        /// supportedDeviceFilters, getRotate and the filter region of polling all take their
        /// below-2000 branch.
        /// </summary>
        private int _firmwareVersion;
        /// <summary>
        /// Like _powerlineFrequency, this starts at -1, a value the decoded bit can never take. The
        /// first decoded status therefore always posts the current focus mode and powerline state.
        /// </summary>
        private int _focusModeIndex = -1;
        private int _powerlineFrequency = -1;
        /// <summary>
        /// Bitmask sent as key_lock. LockDeviceButton builds it from the proxy's lock rule only
        /// while it is 0 and reuses it afterwards.
        /// </summary>
        private int _lockButtonValue;
        /// <summary>
        /// Static, so it is shared by every instance; supportedFormats calls on all cameras of this
        /// class run one at a time.
        /// </summary>
        private static readonly object _lockObject = new object();
        /// <summary>
        /// Parsed reply of the public info request, stored only when its Status is 0. GetDeviceInfo
        /// reads from it and re-requests it while it is still null.
        /// </summary>
        private JObject _deviceInfo;
        private readonly Dictionary<SetDeviceValueType, int> _waitSettingData = new Dictionary<SetDeviceValueType, int>();
        private Hashtable setWifiLoginInformation = new Hashtable();
        private bool _isReadDeviceInfoRequest;
        /// <summary>
        /// Raw key_status text from the latest successful asynchronous reply. It is written on the
        /// callback thread and read by polling and by the getters. Fields are separated by ';' and
        /// most are hex digits without a prefix.
        /// </summary>
        private string _deviceKeyStatus;
        /// <summary>
        /// True while a key_status request is outstanding, so an overlapping poll does not start a
        /// second request. The callback clears it at its end on both success and failure.
        /// </summary>
        private bool _isKeyStatusRequest;
        /// <summary>
        /// Counts failed key_status replies. It is reset only when a good reply arrives within 3 s
        /// of the previous good one.
        /// </summary>
        private int exceptionCount = 0;
        /// <summary>
        /// DateTime ticks of the last key_status reply that did not throw; it is 0 before the first
        /// one.
        /// </summary>
        private long lastTimeStampNoException = 0;
        private bool _isSetDeviceValeuRequest;
        private int response_error_count = 0;
        private bool _isAutoCheckAuthentication;
        private bool _isSwitchCodecRequest;
        private Dictionary<ICCamera.FormatKey, object> _switchCodecFormat;
        /// <summary>
        /// Throttle for getRouterInfo. It is set before each attempt, so failed attempts also wait
        /// 5 seconds before the next try.
        /// </summary>
        private DateTime _lastGetRouterInfoDateTime;
        /// <summary>
        /// Settings reply from configure.fcgi. It is fetched at most once, because getRouterInfo
        /// only requests while it is null, and it supplies ssid and mac to CameraInstanceName.
        /// </summary>
        private JObject _routerInfo;

        /// <summary>
        /// Declares the capabilities this model supports, then blocks on ReadDeviceInfo for up to
        /// its 15 s timeout. It then starts the first asynchronous key status request, so the first
        /// polling pass may still find _deviceKeyStatus empty.
        /// </summary>
        public ICCameraWirelessVZX(string routerName, IPAddress ipAddress, ICCamera.WirelessDeviceMode deviceMode, APIFormatType apiType, double apiVersion = 1.0) : 
            base(routerName, ipAddress, deviceMode, apiType, apiVersion)
        {
            m_shortModelName = routerName;
            CameraInstanceName = routerName;
            SupportCapability[ICCamera.Capability.ManualFocus] = true;
            SupportCapability[ICCamera.Capability.ManualAutoFocusMode] = true;
            SupportCapability[ICCamera.Capability.WhiteBalance] = true;
            SupportCapability[ICCamera.Capability.Filter] = true;
            SupportCapability[ICCamera.Capability.DeviceFilter] = true;
            SupportCapability[ICCamera.Capability.Light] = true;
            SupportCapability[ICCamera.Capability.DeviceRotation] = true;
            SupportCapability[ICCamera.Capability.DeviceZoomLevel] = true;
            SupportCapability[ICCamera.Capability.LockDeviceButton] = true;
            ReadDeviceInfo();
            GetDeviceKeyStatus();
        }

        public override string ShortModel
        {
            get { return m_shortModelName; }
        }

        /// <summary>
        /// This model gathers all of its state in UpdateSelfInfoSlow, so the fast pass does
        /// nothing.
        /// </summary>
        public override void UpdateSelfInfoFast()
        {
        }

        /// <summary>
        /// One polling step. It decodes the previous key status into change notifications,
        /// maintains the button lock, and then fetches router info and runs the base poll.
        /// </summary>
        public override void UpdateSelfInfoSlow()
        {
            if (ICCameraManager.IsSupportPolling)
            {
                // GetDeviceKeyStatus only starts an asynchronous request, so the string decoded
                // below is a reply from an earlier poll. It is split once into
                // deviceKeyStatusItems, so every field read below comes from the same reply.
                GetDeviceKeyStatus();
                if (!string.IsNullOrEmpty(_deviceKeyStatus))
                {
                    bool isSupportLockZoom = false;
                    // Calls the proxy's non-public GetCustomLockDeviceButton through reflection.
                    // Its second argument is an out parameter, which Invoke writes back into
                    // parameters1[1]. When that rule has LockZoom set to true, the zoom level
                    // field is not reported at the end of this method.
                    MethodInfo customMethod1 = ICCameraProxy.SharedProxy.GetType().GetMethod("GetCustomLockDeviceButton", BindingFlags.NonPublic | BindingFlags.Instance);
                    object[] parameters1 = new object[] { this, null };
                    customMethod1.Invoke(ICCameraProxy.SharedProxy, parameters1);
                    if (parameters1.Length > 0)
                    {
                        var lockRule = (Hashtable)parameters1[1];
                        if ((lockRule).ContainsKey("LockZoom"))
                        {
                            if (Convert.ToBoolean(lockRule["LockZoom"]))
                            {
                                isSupportLockZoom = true;
                            }
                        }
                    }
                    // Field layout as the code here and in the getters uses it: 0 flags (hex), 1
                    // focus (hex), 2 light (decimal), 3 exposure (hex), 4 resolution text, 5 flags
                    // (hex), 6 white balance (hex), 7 zoom level (decimal), 8 codec (decimal). The
                    // "0x" prefix is accepted by Convert.ToUInt32 with base 16, so adding it
                    // changes nothing about the parsed value.
                    string[] deviceKeyStatusItems = _deviceKeyStatus.Split(new char[] { ';' });
                    #region Key Button
                    //切換Filter通知
                    if ((((Convert.ToUInt32(string.Format("0x{0}", deviceKeyStatusItems[0]), 16) >> 0) & 1) == 1))
                    {
                        // Bit 0 of field 0 hands filter control to the device through the proxy's
                        // non-public SetFilterTool and then posts DeviceSwitchFilter. Both happen
                        // on every poll that sees the bit set, not just when it first appears.
                        MethodInfo customMethod = ICCameraProxy.SharedProxy.GetType().GetMethod("SetFilterTool", BindingFlags.NonPublic | BindingFlags.Instance);
                        object[] parameters = new object[] { this, ICCamera.FilterController.DeviceControl };
                        customMethod.Invoke(ICCameraProxy.SharedProxy, parameters);

                        if (_postDeviceSwitchFilterData.Count == 0)
                        {
                            _postDeviceSwitchFilterData.Add("Camera", this);
                        }

                        NSNotificationCenter.defaultCenter.postNotification("DeviceSwitchFilter", this,
                            _postDeviceSwitchFilterData);
                    }

                    //放大通知
                    if ((((Convert.ToUInt32(string.Format("0x{0}", deviceKeyStatusItems[0]), 16) >> 1) & 1) == 1))
                    {
                        // Bits 1 and 5 post DeviceZoomIn and DeviceZoomOut on every poll where
                        // they are set, without edge detection, so a bit still set on the next
                        // poll posts again.
                        if (_postZoomInData.Count == 0)
                        {
                            _postZoomInData.Add("Camera", this);
                        }
                        NSNotificationCenter.defaultCenter.postNotification("DeviceZoomIn", this, _postZoomInData);
                    }
                    if ((((Convert.ToUInt32(string.Format("0x{0}", deviceKeyStatusItems[0]), 16) >> 5) & 1) == 1))
                    {
                        if (_postZoomOutData.Count == 0)
                        {
                            _postZoomOutData.Add("Camera", this);
                        }
                        NSNotificationCenter.defaultCenter.postNotification("DeviceZoomOut", this, _postZoomOutData);
                    }
                    //旋轉按鈕通知
                    var isRotatePressed = false;
                    if ((((Convert.ToUInt32(string.Format("0x{0}", deviceKeyStatusItems[0]), 16) >> 7) & 1) == 1))
                    {
                        isRotatePressed = true;
                    }
                    // DeviceRotate is posted only on the poll where bit 7 goes from clear to set.
                    // Holding the key across several polls posts once, because isRotateKeyPress is
                    // updated after the check either way.
                    if (isRotateKeyPress != true)
                    {
                        if (isRotatePressed == true)
                        {
                            Hashtable hashtable = new Hashtable();
                            hashtable.Add("Camera", this);
                            NSNotificationCenter.defaultCenter.postNotification("DeviceRotate", this, hashtable);
                        }
                    }
                    isRotateKeyPress = isRotatePressed;
                    #endregion

                    #region powerline frequency
                    // Bit 6 of field 0 is compared with the cached _powerlineFrequency, so
                    // PowerlineFrequencyChanged fires only when the bit differs from the cache.
                    // Here 0 maps to None and 1 to _50Hz. getFrequency also writes
                    // _powerlineFrequency, storing 1 or 2.
                    var powerlineFrequency = Convert.ToInt32((Convert.ToUInt32(string.Format("0x{0}", deviceKeyStatusItems[0]), 16) >> 6) & 1);
                    if (_powerlineFrequency != powerlineFrequency)
                    {
                        _powerlineFrequency = powerlineFrequency;
                        var powerlineFrequencyMode = (int)ICCamera.PowerlineFrequency.None;
                        switch (powerlineFrequency)
                        {
                            case 0:
                                powerlineFrequencyMode = (int)ICCamera.PowerlineFrequency.None;
                                break;
                            case 1:
                                powerlineFrequencyMode = (int)ICCamera.PowerlineFrequency._50Hz;
                                break;
                            default:
                                break;
                        }
                        if (_postPowerlineFrequencyData.Count > 0)
                        {
                            _postPowerlineFrequencyData.Clear();
                        }
                        _postPowerlineFrequencyData.Add("Camera", this);
                        _postPowerlineFrequencyData.Add("PowerlineFrequencyMode", powerlineFrequencyMode);
                        NSNotificationCenter.defaultCenter.postNotification("PowerlineFrequencyChanged", this, _postPowerlineFrequencyData);
                    }
                    #endregion

                    #region Focus
                    //Focus Button Press
                    if ((((Convert.ToUInt32(string.Format("0x{0}", deviceKeyStatusItems[0]), 16) >> 8) & 1) == 1))
                    {
                        // Announces a hardware focus press once per press, and only while no focus
                        // action is running. It sets _isFocusButtonPress so the begin/end tracking
                        // below starts following bit 13. It also sets _isAutoFocus to true, so the
                        // AutoFocusChanged check later in this pass compares the new bit against
                        // true.
                        if (!_isDeviceFocusButtonPress && !_isFocusAction)
                        {
                            _isDeviceFocusButtonPress = true;
                            _isAutoFocus = true;
                            _isFocusButtonPress = true;
                            if (_postDeviceFocusButtonPressData.Count == 0)
                            {
                                _postDeviceFocusButtonPressData.Add("Camera", this);
                            }
                            NSNotificationCenter.defaultCenter.postNotification("DeviceFocusButtonPress", this,
                                _postDeviceFocusButtonPressData);
                        }
                    }

                    if ((((Convert.ToUInt32(string.Format("0x{0}", deviceKeyStatusItems[0]), 16) >> 8) & 1) == 0))
                    {
                        // Bit 8 clear means the button is released, which re-arms the latch for
                        // the next press.
                        _isDeviceFocusButtonPress = false;
                    }

                    //拍照按鈕通知
                    if ((((Convert.ToUInt32(string.Format("0x{0}", deviceKeyStatusItems[0]), 16) >> 9) & 1) == 1))
                    {
                        // Bit 9 posts DeviceSnapshot on every poll where it is set.
                        if (_postDeviceSnapshotData.Count == 0)
                        {
                            _postDeviceSnapshotData.Add("Camera", this);
                        }
                        NSNotificationCenter.defaultCenter.postNotification("DeviceSnapshot", this,
                            _postDeviceSnapshotData);
                    }

                    // Field 1 packs the focus distance in its low 12 bits (mask 4095, range
                    // 0..4095), a focus-running flag in bit 13, the continuous mode in bit 14 and
                    // auto focus in bit 15. Example: "A123" gives distance 0x123 = 291, bit 13
                    // set, bit 14 clear and bit 15 set.
                    var statusItem1 = Convert.ToUInt32(string.Format("0x{0}", deviceKeyStatusItems[1]), 16);
                    //focus value
                    if (_focusDistance != (statusItem1 & 4095))
                    {
                        _focusDistance = Convert.ToInt16((statusItem1 & 4095));
                        if (_postFocusChangedData.Count > 0)
                        {
                            _postFocusChangedData.Clear();
                        }
                        _postFocusChangedData.Add("Camera", this);
                        _postFocusChangedData.Add("FocusValue", _focusDistance);
                        NSNotificationCenter.defaultCenter.postNotification("FocusChanged", this, _postFocusChangedData);
                    }
                    // Begin and end are tracked only after startFocus or the hardware button has
                    // set _isFocusButtonPress. DeviceFocusBegin is posted once when bit 13 appears
                    // and DeviceFocusEnd once when it clears. The end also clears
                    // _isFocusButtonPress, so later changes of bit 13 are ignored until the next
                    // start.
                    if (_isFocusButtonPress)
                    {
                        //focus action
                        if ((((statusItem1 >> 13) & 1) == 1))
                        {
                            if (!_isFocusAction)
                            {
                                if (_postFocusBeginData.Count == 0)
                                {
                                    _postFocusBeginData.Add("Camera", this);
                                }
                                NSNotificationCenter.defaultCenter.postNotification("DeviceFocusBegin", this, _postFocusBeginData);
                                _isFocusAction = true;
                            }
                        }
                        else
                        {
                            if (_isFocusAction)
                            {
                                if (_postFocusEndData.Count == 0)
                                {
                                    _postFocusEndData.Add("Camera", this);
                                }
                                NSNotificationCenter.defaultCenter.postNotification("DeviceFocusEnd", this,
                                    _postFocusEndData);
                                _isFocusAction = false;
                                _isFocusButtonPress = false;
                            }
                        }
                    }
                    

                    // Bit 14 gives the mode index: 0 posts DeviceSingleFocus and 1 posts
                    // DeviceContinuousFocus. getAutoFocusMode casts this same index to
                    // AutoFocusMode.
                    var focusModeIndex = (((statusItem1 >> 14) & 1) == 1) ? 1 : 0;
                    if (_focusModeIndex != focusModeIndex)
                    {
                        _focusModeIndex = focusModeIndex;
                        switch (_focusModeIndex)
                        {
                            case 0:
                                //Single focus
                                if (_postSingleFocusData.Count == 0)
                                {
                                    _postSingleFocusData.Add("Camera", this);
                                }
                                NSNotificationCenter.defaultCenter.postNotification("DeviceSingleFocus", this, _postSingleFocusData);
                                break;
                            case 1:
                                //Continuous focus
                                if (_postContinuousFocusData.Count == 0)
                                {
                                    _postContinuousFocusData.Add("Camera", this);
                                }
                                NSNotificationCenter.defaultCenter.postNotification("DeviceContinuousFocus", this, _postContinuousFocusData);
                                break;
                        }
                    }

                    // Bit 15 set means auto focus on; AutoFocusChanged carries the new flag only
                    // when it differs from the cache.
                    var isAutoFocus = (((statusItem1 >> 15) & 1) == 1);
                    if (_isAutoFocus != isAutoFocus)
                    {
                        _isAutoFocus = isAutoFocus;
                        if (_postAutoFocusChangedData.Count > 0)
                        {
                            _postAutoFocusChangedData.Clear();
                        }
                        _postAutoFocusChangedData.Add("Camera", this);
                        _postAutoFocusChangedData.Add("AutoFocusStatus", _isAutoFocus);
                        NSNotificationCenter.defaultCenter.postNotification("AutoFocusChanged", this,
                            _postAutoFocusChangedData);
                    }

                    //led
                    var isLightAction = ((Convert.ToInt32(deviceKeyStatusItems[2]) & 1) == 0) ? false : true;
                    // The light state is bit 0 of field 2, parsed as decimal rather than hex.
                    // LightStatusChanged fires only when that bit differs from the cached
                    // _isLightAction.
                    if (_isLightAction != isLightAction)
                    {
                        _isLightAction = isLightAction;
                        if (_postLightStatusChangedData.Count > 0)
                        {
                            _postLightStatusChangedData.Clear();
                        }
                        _postLightStatusChangedData.Add("Camera", this);
                        _postLightStatusChangedData.Add("LightStatus", _isLightAction);
                        NSNotificationCenter.defaultCenter.postNotification("LightStatusChanged", this,
                            _postLightStatusChangedData);
                    }
                    #endregion

                    #region ExposureTimeAbsolute
                    // Field 3 holds the exposure in its low 4 bits, with auto exposure on when bit
                    // 7 is clear. Example: "87" is 0x87, which gives exposure 7 with bit 7 set, so
                    // auto exposure is off.
                    var statusItem3 = Convert.ToUInt32(string.Format("0x{0}", deviceKeyStatusItems[3]), 16);

                    // A zero exposure nibble skips this block entirely, including the countdown of
                    // waitPolling_delay.
                    if (Convert.ToInt32(statusItem3 & 0xF) >= 1 && Convert.ToInt32(statusItem3 & 0xF) <= 15)
                    {
                        if (_exposureValue != (statusItem3 & 15) && waitPolling_delay <= 0)
                        {
                            // When the device reports a new exposure while auto exposure is
                            // cleared, setAutoExposure(true) sends ev_lock 0. That is a blocking
                            // HTTP request made inside this poll.
                            if (!_isAutoExposure)
                                setAutoExposure(true);

                            _exposureValue = Convert.ToInt16((statusItem3 & 15));
                            if (_postExposureChangedData.Count > 0)
                            {
                                _postExposureChangedData.Clear();
                            }
                            _postExposureChangedData.Add("Camera", this);
                            _postExposureChangedData.Add("ExposureValue", _exposureValue);
                            NSNotificationCenter.defaultCenter.postNotification("ExposureChanged", this,
                                _postExposureChangedData);
                        }
                        else
                        {
                            waitPolling_delay--;
                        }
                    }

                    // Auto exposure is on when bit 7 of field 3 is 0, the same polarity
                    // getAutoExposure uses.
                    var isAutoExposure = (((statusItem3 >> 7) & 1) == 0) ? true : false;
                    if (_isAutoExposure != isAutoExposure)
                    {
                        _isAutoExposure = isAutoExposure;
                        if (_postAutoExposureChangedData.Count > 0)
                        {
                            _postAutoExposureChangedData.Clear();
                        }
                        _postAutoExposureChangedData.Add("Camera", this);
                        _postAutoExposureChangedData.Add("AutoExposureStatus", _isAutoExposure);
                        NSNotificationCenter.defaultCenter.postNotification("AutoExposureChanged", this,
                            _postAutoExposureChangedData);
                    }
                    #endregion

                    #region fitler
                    MethodInfo customMethod2 = ICCameraProxy.SharedProxy.GetType().GetMethod("GetFilterTool", BindingFlags.NonPublic | BindingFlags.Instance);
                    object[] parameters2 = new object[] { this, null };
                    customMethod2.Invoke(ICCameraProxy.SharedProxy, parameters2);

                    var isNone = false;
                    if (_firmwareVersion < 2000)
                    {
                        var statusItem5 = Convert.ToUInt32(string.Format("0x{0}", deviceKeyStatusItems[5]), 16);
                        if (((statusItem5 >> 3) & 1) == 1)
                        {
                            isNone = true;
                        }
                    }
                    else
                    {
                        var statusItem5 = Convert.ToUInt32(string.Format("0x{0}", deviceKeyStatusItems[5]), 16);
                        if (((statusItem5 >> 6) & 1) == 1)
                        {
                            isNone = true;
                        }
                    }
                    #endregion

                    #region  WhitebalanceTemperature
                    // Field 6 holds the white balance temperature in its low 15 bits (mask 32767)
                    // and auto white balance in bit 15. Example: "9388" gives auto on and a value
                    // of 0x1388 = 5000.
                    var statusItem6 = Convert.ToUInt32(string.Format("0x{0}", deviceKeyStatusItems[6]), 16);
                    if (_whitebalanceValue != (statusItem6 & 32767))
                    {
                        _whitebalanceValue = Convert.ToInt16((statusItem6 & 32767));
                        if (_postWhitebalanceChangedData.Count > 0)
                        {
                            _postWhitebalanceChangedData.Clear();
                        }
                        _postWhitebalanceChangedData.Add("Camera", this);
                        _postWhitebalanceChangedData.Add("WhitebalanceValue", _whitebalanceValue);
                        NSNotificationCenter.defaultCenter.postNotification("WhitebalanceChanged", this,
                            _postWhitebalanceChangedData);
                    }

                    var isAutoWhitebalance = (((statusItem6 >> 15) & 1) == 1) ? true : false;
                    if (_isAutoWhitebalance != isAutoWhitebalance)
                    {
                        _isAutoWhitebalance = isAutoWhitebalance;
                        if (_postAutoWhitebalanceChangedData.Count > 0)
                        {
                            _postAutoWhitebalanceChangedData.Clear();
                        }
                        _postAutoWhitebalanceChangedData.Add("Camera", this);
                        _postAutoWhitebalanceChangedData.Add("AutoWhitebalanceStatus", _isAutoWhitebalance);
                        NSNotificationCenter.defaultCenter.postNotification("AutoWhitebalanceChanged", this,
                            _postAutoWhitebalanceChangedData);
                    }
                    #endregion

                    #region Zoom
                    // The zoom level is field 7 parsed as a decimal integer. When the lock rule
                    // sets LockZoom, DeviceZoom is never posted and _deviceZoomLevel keeps its
                    // last value.
                    if (isSupportLockZoom == false)
                    {
                        var deviceZoomLevel = int.Parse(deviceKeyStatusItems[7]);
                        if (_deviceZoomLevel != deviceZoomLevel)
                        {
                            _deviceZoomLevel = (short)deviceZoomLevel;
                            if (_postDeviceZoomLevelData.Count > 0)
                            {
                                _postDeviceZoomLevelData.Clear();
                            }
                            _postDeviceZoomLevelData.Add("Camera", this);
                            _postDeviceZoomLevelData.Add("ZoomLevel", _deviceZoomLevel);
                            NSNotificationCenter.defaultCenter.postNotification("DeviceZoom", this,
                                _postDeviceZoomLevelData);
                        }
                    }
                    #endregion
                }

                #region LockDeviceButton

                // This lies outside the status check, so the lock is re-sent every 5 seconds even
                // before the first status reply has arrived. _lastDateTime advances on each call,
                // whether or not LockDeviceButton ends up sending.
                var now = DateTime.Now;
                if ((now - _lastDateTime).TotalSeconds >= 5)
                {
                    LockDeviceButton();
                    _lastDateTime = now;
                }
                #endregion
            }
            // Router info and the base poll run whether or not polling is supported; getRouterInfo
            // applies its own 5-second throttle.
            getRouterInfo();
            base.UpdateSelfInfoSlow();
        }

        /// <summary>
        /// Builds one H.264 entry per string in the device's h264_resolution_list array, in device
        /// order, with FPS fixed at 30. Each string is split on 'x': width is the first part and
        /// height the last. Example: "1280x720" gives Width "1280", Height "720" (as strings) and
        /// FormatInfo "1280x720 H264, 30". A missing list or any parse error ends in the empty
        /// catch, returning whatever was built so far. ResolutionToIndex depends on this order.
        /// </summary>
        public override List<Dictionary<ICCamera.FormatKey, object>> supportedFormats(bool isSupportFullFormats = false)
        {
            var formats = new List<Dictionary<ICCamera.FormatKey, Object>>();

            try
            {
                lock (_lockObject)
                {
                    string jH264 = string.Empty;
                    // For resolution-list types GetDeviceInfo returns the whole info JSON text,
                    // which is why it is parsed again here and indexed by key.
                    GetDeviceInfo(DeviceInfoType.h264_resolution_list, out jH264);
                    if (!string.IsNullOrEmpty(jH264))
                    {
                        var jh264 = JObject.Parse(jH264);
                        if ((jh264 != null) && ((JArray)jh264[DeviceInfoType.h264_resolution_list.ToString()]).Count > 0)
                        {
                            var h264Count = ((JArray)jh264[DeviceInfoType.h264_resolution_list.ToString()]).Count;
                            for (var i = 0; i < h264Count; i++)
                            {
                                var format = new Dictionary<ICCamera.FormatKey, Object>();
                                format[ICCamera.FormatKey.Width] = ((JArray)jh264[DeviceInfoType.h264_resolution_list.ToString()])[i].ToString().Split(new[] { 'x' }).First();
                                format[ICCamera.FormatKey.Height] = ((JArray)jh264[DeviceInfoType.h264_resolution_list.ToString()])[i].ToString().Split(new[] { 'x' }).Last();
                                format[ICCamera.FormatKey.MediaType] = ICCamera.MediaType.H264;
                                format[ICCamera.FormatKey.FPS] = 30;
                                format[ICCamera.FormatKey.Resolution] = ((JArray)jh264[DeviceInfoType.h264_resolution_list.ToString()])[i].ToString();
                                format[ICCamera.FormatKey.FormatInfo] = string.Format("{0} {1}, {2}", ((JArray)jh264[DeviceInfoType.h264_resolution_list.ToString()])[i].ToString(), ICCamera.MediaType.H264.ToString(), 30);
                                formats.Add(format);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }

            return formats;
        }

        /// <summary>
        /// Chooses its result in this order: the format cached by setFormat; with polling off, that
        /// same cache, which is then null or empty; the resolution in status field 4 when codec
        /// field 8 is non-zero; otherwise the cache. The format built from status is not stored, so
        /// each call re-reads the status string. The result is Successed even when the dictionary
        /// is empty.
        /// </summary>
        public override ICCamera.CommandReturnValue getFormat(out Dictionary<ICCamera.FormatKey, object> format)
        {
            if (_videoFormat != null && _videoFormat.Count > 0)
            {
                format = _videoFormat;
                return ICCamera.CommandReturnValue.Successed;
            }

            if (ICCameraManager.IsSupportPolling == false)
            {
                format = _videoFormat;
                return ICCamera.CommandReturnValue.Successed;
            }

            if (!string.IsNullOrEmpty(_deviceKeyStatus))
            {
                var videoCodec = Convert.ToInt32(_deviceKeyStatus.Split(new char[] { ';' })[8]);
                if (videoCodec != 0)
                {
                    var newFormat = new Dictionary<ICCamera.FormatKey, Object>();
                    newFormat[ICCamera.FormatKey.Width] = _deviceKeyStatus.ToString().Split(new char[] { ';' })[4].Split(new[] { 'x' }).First();
                    newFormat[ICCamera.FormatKey.Height] = _deviceKeyStatus.ToString().Split(new char[] { ';' })[4].Split(new[] { 'x' }).Last();
                    newFormat[ICCamera.FormatKey.MediaType] = ICCamera.MediaType.H264;
                    newFormat[ICCamera.FormatKey.FPS] = 30;
                    newFormat[ICCamera.FormatKey.Resolution] = _deviceKeyStatus.ToString().Split(new char[] { ';' })[4];
                    newFormat[ICCamera.FormatKey.FormatInfo] = string.Format("{0} {1}, {2}", _deviceKeyStatus.ToString().Split(new char[] { ';' })[4], ICCamera.MediaType.H264.ToString(), 30);
                    format = newFormat;
                }
                else {
                    format = _videoFormat;
                }
            }
            else
            {
                format = _videoFormat;
            }

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Sets isLoginStatus before sending, so a 401 or a Status 1 reply can flip it back and
        /// post WIFILOGIN_MANAGER. The format must contain a Resolution entry, which becomes a
        /// 1-based codec index. An empty reply from sendHttpRequest returns Failed without
        /// restarting the stream or caching the format. An empty dictionary succeeds without
        /// sending anything.
        /// </summary>
        public override ICCamera.CommandReturnValue setFormat(Dictionary<ICCamera.FormatKey, object> format)
        {
            isLoginStatus = true;
            if (format.Count > 0)
            {
                var codec = ResolutionToIndex(format[ICCamera.FormatKey.Resolution].ToString());
                var data = new Dictionary<SetDeviceValueType, int> { { SetDeviceValueType.codec, codec } };
                var result = sendHttpRequest(data);
                if (result == "")
                {
                    return ICCamera.CommandReturnValue.Failed;
                }

                // The stream is restarted before _videoFormat is replaced, so getFormat keeps
                // returning the old cache until the restart call returns.
                ICCameraStreamProxy.sharedProxy.restartStream(this);

                _videoFormat = format;
                lastSetFormatTime = DateTime.Now;
            }
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Returns the 1-based position of the resolution in supportedFormats, or 1 when the text
        /// is empty, the list is empty or nothing matches. Example: with the list ["1920x1080",
        /// "1280x720"], "1280x720" gives 2 and "640x480" gives 1.
        /// </summary>
        private int ResolutionToIndex(string resolution)
        {
            var codec = 1;

            var formats = supportedFormats();
            if ((!string.IsNullOrEmpty(resolution)) && (formats.Count > 0))
            {
                for (var i = 0; i < formats.Count; i++)
                {
                    if (formats[i][ICCamera.FormatKey.Resolution].ToString() == resolution)
                    {
                        codec = i + 1;
                        break;
                    }
                }
            }
            return codec;
        }

        /// <summary>
        /// Starts from the cached flag and, when a status string exists, replaces it with bit 7 of
        /// field 3 being clear.
        /// </summary>
        public override ICCamera.CommandReturnValue getAutoExposure(out bool value)
        {
            value = _isAutoExposure;

            if (!string.IsNullOrEmpty(_deviceKeyStatus))
            {
                value = (((Convert.ToUInt32(string.Format("0x{0}", _deviceKeyStatus.Split(new char[] { ';' })[3]), 16) >> 7) & 1) == 0);
            }
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// ev_lock is the inverse of auto: true sends 0 and false sends 1. The reply is not
        /// checked, so the result is always Successed.
        /// </summary>
        public override ICCamera.CommandReturnValue setAutoExposure(bool value)
        {
            var data = new Dictionary<SetDeviceValueType, int>();
            var enable = (value) ? 0 : 1;
            data.Add(SetDeviceValueType.ev_lock, enable);
            sendHttpRequest(data);

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Minimum and Maximum are the first and last ';'-separated parts of ev_range, so "1;15"
        /// gives 1 and 15. Default 8 and Delta 1 are fixed. Current is the low nibble of status
        /// field 3, or the polled cache when there is no status. Any other type leaves 0.
        /// </summary>
        public override ICCamera.CommandReturnValue getExposure(out short value, ICCamera.PropertyValueType type)
        {
            value = 0;
            var jEvRange = string.Empty;

            switch ((ICCamera.PropertyValueType)type)
            {
                case ICCamera.PropertyValueType.Minimum:
                    GetDeviceInfo(DeviceInfoType.ev_range, out jEvRange);
                    if (!string.IsNullOrEmpty(jEvRange))
                    {
                        value = Convert.ToInt16(Convert.ToInt32(jEvRange.Split(new char[] { ';' }).First()));
                    }
                    break;
                case ICCamera.PropertyValueType.Maximum:
                    GetDeviceInfo(DeviceInfoType.ev_range, out jEvRange);
                    if (!string.IsNullOrEmpty(jEvRange))
                    {
                        value = Convert.ToInt16(Convert.ToInt32(jEvRange.Split(new char[] { ';' }).Last()));
                    }
                    break;
                case ICCamera.PropertyValueType.Default:
                    value = 8;
                    break;
                case ICCamera.PropertyValueType.Delta:
                    value = 1;
                    break;
                case ICCamera.PropertyValueType.Current:
                    if (!string.IsNullOrEmpty(_deviceKeyStatus))
                    {
                        value = Convert.ToInt16(Convert.ToInt32(string.Format("0x{0}", _deviceKeyStatus.ToString().Split(new char[] { ';' })[3]), 16) & 15);
                    }
                    else {
                        value = _exposureValue;
                    }
                    break;
            }

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Sends ev_lock 0, the same value setAutoExposure(true) sends, together with the new
        /// value. waitPolling_delay is reset before the request, so the next three qualifying polls
        /// do not post ExposureChanged for the value the device reports back.
        /// </summary>
        public override ICCamera.CommandReturnValue setExposure(short value)
        {
            var data = new Dictionary<SetDeviceValueType, int>();

            getAutoExposure(out bool isAuto);

            data.Add(SetDeviceValueType.ev_lock, 0);
            data.Add(SetDeviceValueType.ev, value);

            waitPolling_delay = 3;
            sendHttpRequest(data);

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Auto white balance is on when bit 15 of field 6 is set, the opposite polarity from
        /// exposure's bit 7.
        /// </summary>
        public override ICCamera.CommandReturnValue getAutoWhiteBalance(out bool value)
        {
            value = _isAutoWhitebalance;
            if (!string.IsNullOrEmpty(_deviceKeyStatus))
            {
                value = (((Convert.ToUInt32(string.Format("0x{0}", _deviceKeyStatus.Split(new char[] { ';' })[6]), 16) >> 15) & 1) == 1);
            }

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// When turning auto off, it first reads the current temperature and sends it as wb in the
        /// same request as wb_auto 0, so the device is given an explicit value to hold. Turning
        /// auto on sends only wb_auto 1.
        /// </summary>
        public override ICCamera.CommandReturnValue setAutoWhiteBalance(bool value)
        {
            var data = new Dictionary<SetDeviceValueType, int>();
            if (value == false)
            {
                getWhiteBalance(out short whiteballanceValue, ICCamera.PropertyValueType.Current);
                data.Add(SetDeviceValueType.wb, Convert.ToInt32(whiteballanceValue));
            }
            var enable = value ? 1 : 0;
            data.Add(SetDeviceValueType.wb_auto, enable);
            sendHttpRequest(data);

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Range parsing works like getExposure, using wb_range. Default has no fixed value here
        /// and falls through to Current: the low 15 bits of field 6, or the polled cache when there
        /// is no status.
        /// </summary>
        public override ICCamera.CommandReturnValue getWhiteBalance(out short value, ICCamera.PropertyValueType type)
        {
            value = 0;
            var jWbRange = string.Empty;

            switch ((ICCamera.PropertyValueType)type)
            {
                case ICCamera.PropertyValueType.Minimum:
                    GetDeviceInfo(DeviceInfoType.wb_range, out jWbRange);
                    if (!string.IsNullOrEmpty(jWbRange))
                    {
                        value = Convert.ToInt16(Convert.ToInt32(jWbRange.Split(new char[] { ';' }).First()));
                    }
                    break;
                case ICCamera.PropertyValueType.Maximum:
                    GetDeviceInfo(DeviceInfoType.wb_range, out jWbRange);
                    if (!string.IsNullOrEmpty(jWbRange))
                    {
                        value = Convert.ToInt16(Convert.ToInt32(jWbRange.Split(new char[] { ';' }).Last()));
                    }
                    break;
                case ICCamera.PropertyValueType.Delta:
                    value = 1;
                    break;
                case ICCamera.PropertyValueType.Default:
                case ICCamera.PropertyValueType.Current:
                    if (!string.IsNullOrEmpty(_deviceKeyStatus))
                    {
                        value = Convert.ToInt16(Convert.ToUInt32(string.Format("0x{0}", _deviceKeyStatus.ToString().Split(new char[] { ';' })[6]), 16) & 32767);
                    }
                    else {
                        value = _whitebalanceValue;
                    }
                    break;
            }

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// When the status says auto is on, it adds wb_auto 0 so the manual value takes effect in
        /// the same request.
        /// </summary>
        public override ICCamera.CommandReturnValue setWhiteBalance(short value)
        {
            var data = new Dictionary<SetDeviceValueType, int>();
            getAutoWhiteBalance(out bool isAuto);
            if (isAuto)
            {
                data.Add(SetDeviceValueType.wb_auto, 0);
            }
            data.Add(SetDeviceValueType.wb, value);

            sendHttpRequest(data);

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Refuses with Failed while a focus action is running. Otherwise it sets
        /// _isFocusButtonPress so polling reports the begin and end from bit 13, and asks for a
        /// one-shot focus with auto focus on.
        /// </summary>
        public override ICCamera.CommandReturnValue startFocus()
        {
            if (!_isFocusAction)
            {
                _isFocusButtonPress = true;
                var data = new Dictionary<SetDeviceValueType, int> { { SetDeviceValueType.do_focus, 1 }, { SetDeviceValueType.focus_auto, 1 } };
                sendHttpRequest(data);
                return ICCamera.CommandReturnValue.Successed;
            }
            else
            {
                return ICCamera.CommandReturnValue.Failed;
            }
        }

        /// <summary>
        /// Returns only the cached flag, which polling updates from bit 15 and a hardware press
        /// sets to true. A value just sent by setAutoFocus shows up here only after the device
        /// reports it.
        /// </summary>
        public override ICCamera.CommandReturnValue getAutoFocus(out bool value)
        {
            value = _isAutoFocus;
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Sends focus_auto 1 or 0 without checking the reply.
        /// </summary>
        public override ICCamera.CommandReturnValue setAutoFocus(bool value)
        {
            var enable = value ? 1 : 0;
            var data = new Dictionary<SetDeviceValueType, int> { { SetDeviceValueType.focus_auto, enable } };
            sendHttpRequest(data);
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Range parsing works like getExposure, using focus_range. Default and Current both give
        /// the low 12 bits of status field 1, or the polled cache when there is no status.
        /// </summary>
        public override ICCamera.CommandReturnValue getFocus(out short value, ICCamera.PropertyValueType type)
        {
            value = 0;
            var jFocusDistanceRange = string.Empty;

            switch ((ICCamera.PropertyValueType)type)
            {
                case ICCamera.PropertyValueType.Minimum:
                    GetDeviceInfo(DeviceInfoType.focus_range, out jFocusDistanceRange);
                    if (!string.IsNullOrEmpty(jFocusDistanceRange))
                    {
                        value = Convert.ToInt16(Convert.ToInt32(jFocusDistanceRange.Split(new char[] { ';' }).First()));
                    }
                    break;
                case ICCamera.PropertyValueType.Maximum:
                    GetDeviceInfo(DeviceInfoType.focus_range, out jFocusDistanceRange);
                    if (!string.IsNullOrEmpty(jFocusDistanceRange))
                    {
                        value = Convert.ToInt16(Convert.ToInt32(jFocusDistanceRange.Split(new char[] { ';' }).Last()));
                    }
                    break;
                case ICCamera.PropertyValueType.Delta:
                    value = 1;
                    break;
                case ICCamera.PropertyValueType.Default:
                case ICCamera.PropertyValueType.Current:
                    if (!string.IsNullOrEmpty(_deviceKeyStatus))
                    {
                        value = Convert.ToInt16(Convert.ToUInt32(string.Format("0x{0}", _deviceKeyStatus.ToString().Split(new char[] { ';' })[1]), 16) & 4095);
                    }
                    else {
                        value = _focusDistance;
                    }
                    break;
            }

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Uses the cached auto flag from getAutoFocus. If it is on, focus_auto 0 goes in the same
        /// request, so the manual distance is applied with auto focus turned off.
        /// </summary>
        public override ICCamera.CommandReturnValue setFocus(short value)
        {
            var data = new Dictionary<SetDeviceValueType, int>();

            getAutoFocus(out bool isAuto);
            if (isAuto)
            {
                data.Add(SetDeviceValueType.focus_auto, 0);
            }
            data.Add(SetDeviceValueType.focus, value);
            sendHttpRequest(data);

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Casts the index decoded from bit 14. Before the first decoded status the index is -1,
        /// which yields the enum value -1.
        /// </summary>
        public override ICCamera.CommandReturnValue getAutoFocusMode(out ICCamera.AutoFocusMode value)
        {
            value = (ICCamera.AutoFocusMode)_focusModeIndex;
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Single and any unlisted mode send focus_continue 0; Continuous sends 1.
        /// </summary>
        public override ICCamera.CommandReturnValue setAutoFocusMode(ICCamera.AutoFocusMode value)
        {
            var focusMode = 0;
            switch (value)
            {
                case ICCamera.AutoFocusMode.Single:
                    focusMode = 0;
                    break;
                case ICCamera.AutoFocusMode.Continuous:
                    focusMode = 1;
                    break;
            }

            var data = new Dictionary<SetDeviceValueType, int> { {SetDeviceValueType.focus_continue, focusMode} };
            sendHttpRequest(data);

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Starts from the base list, always adds None, and then applies the device's filter set,
        /// which depends on _firmwareVersion.
        /// </summary>
        public override List<ICCamera.FilterType> supportedDeviceFilters
        {
            get
            {
                List<ICCamera.FilterType> filters = base.supportedDeviceFilters;
                if (!filters.Contains(ICCamera.FilterType.None))
                {
                    filters.Add(ICCamera.FilterType.None);
                }

                string jCustomFilter;
                GetDeviceInfo(DeviceInfoType.custom_filter, out jCustomFilter);

                // From firmware 2000 on, the custom_filter number is written as a 16-character
                // binary string and scanned from the rightmost character. j is the bit index: a
                // set bit 0..8 adds its filter and a clear bit removes it, while bits 9 and above
                // are ignored.
                if (_firmwareVersion >= 2000)
                {

                    // Example: custom_filter "5" becomes "0000000000000101". Bits 0 and 2 add
                    // BlackWhite and RedOnBlack, and bits 1 and 3..8 remove their filters if the
                    // base list had them.
                    var filter = (Convert.ToString(Convert.ToInt32(jCustomFilter), 2).PadLeft(16, '0'));
                    for (int i = filter.Length - 1, j = 0; i >= 0; i--, j++)
                    {
                        if (filter.Substring(i, 1) == "1")
                        {
                            switch (j)
                            {
                                case 0://BlackWhite
                                    if (!filters.Contains(ICCamera.FilterType.BlackWhite))
                                        filters.Add(ICCamera.FilterType.BlackWhite);
                                    break;
                                case 1://InvertedBlackWhite
                                    if (!filters.Contains(ICCamera.FilterType.InvertedBlackWhite))
                                        filters.Add(ICCamera.FilterType.InvertedBlackWhite);
                                    break;
                                case 2://RedOnBlack
                                    if (!filters.Contains(ICCamera.FilterType.RedOnBlack))
                                        filters.Add(ICCamera.FilterType.RedOnBlack);
                                    break;
                                case 3://YellowOnBlack
                                    if (!filters.Contains(ICCamera.FilterType.YellowOnBlack))
                                        filters.Add(ICCamera.FilterType.YellowOnBlack);
                                    break;
                                case 4://YellowOnBlue
                                    if (!filters.Contains(ICCamera.FilterType.YellowOnBlue))
                                        filters.Add(ICCamera.FilterType.YellowOnBlue);
                                    break;
                                case 5://WhiteOnBlue
                                    if (!filters.Contains(ICCamera.FilterType.WhiteOnBlue))
                                        filters.Add(ICCamera.FilterType.WhiteOnBlue);
                                    break;
                                case 6://Invert
                                    if (!filters.Contains(ICCamera.FilterType.Invert))
                                        filters.Add(ICCamera.FilterType.Invert);
                                    break;
                                case 7://Grayscale
                                    if (!filters.Contains(ICCamera.FilterType.Grayscale))
                                        filters.Add(ICCamera.FilterType.Grayscale);
                                    break;
                                case 8://Sepia
                                    if (!filters.Contains(ICCamera.FilterType.Sepia))
                                        filters.Add(ICCamera.FilterType.Sepia);
                                    break;
                                default:
                                    break;
                            }
                        }
                        else {
                            switch (j)
                            {
                                case 0:
                                    if (filters.Contains(ICCamera.FilterType.BlackWhite))
                                        filters.Remove(ICCamera.FilterType.BlackWhite);
                                    break;
                                case 1:
                                    if (filters.Contains(ICCamera.FilterType.InvertedBlackWhite))
                                        filters.Remove(ICCamera.FilterType.InvertedBlackWhite);
                                    break;
                                case 2:
                                    if (filters.Contains(ICCamera.FilterType.RedOnBlack))
                                        filters.Remove(ICCamera.FilterType.RedOnBlack);
                                    break;
                                case 3:
                                    if (filters.Contains(ICCamera.FilterType.YellowOnBlack))
                                        filters.Remove(ICCamera.FilterType.YellowOnBlack);
                                    break;
                                case 4:
                                    if (filters.Contains(ICCamera.FilterType.YellowOnBlue))
                                        filters.Remove(ICCamera.FilterType.YellowOnBlue);
                                    break;
                                case 5:
                                    if (filters.Contains(ICCamera.FilterType.WhiteOnBlue))
                                        filters.Remove(ICCamera.FilterType.WhiteOnBlue);
                                    break;
                                case 6:
                                    if (filters.Contains(ICCamera.FilterType.Invert))
                                        filters.Remove(ICCamera.FilterType.Invert);
                                    break;
                                case 7:
                                    if (filters.Contains(ICCamera.FilterType.Grayscale))
                                        filters.Remove(ICCamera.FilterType.Grayscale);
                                    break;
                                case 8:
                                    if (filters.Contains(ICCamera.FilterType.Sepia))
                                        filters.Remove(ICCamera.FilterType.Sepia);
                                    break;
                                default:
                                    break;
                            }
                        }
                    }
                }
                else
                {
                    // Below firmware 2000 the list always gains the same five filters, whatever
                    // the device reports.
                    if (!filters.Contains(ICCamera.FilterType.Invert))
                        filters.Add(ICCamera.FilterType.Invert);

                    if (!filters.Contains(ICCamera.FilterType.YellowOnBlack))
                        filters.Add(ICCamera.FilterType.YellowOnBlack);

                    if (!filters.Contains(ICCamera.FilterType.BlackWhite))
                        filters.Add(ICCamera.FilterType.BlackWhite);

                    if (!filters.Contains(ICCamera.FilterType.InvertedBlackWhite))
                        filters.Add(ICCamera.FilterType.InvertedBlackWhite);

                    if (!filters.Contains(ICCamera.FilterType.Sepia))
                        filters.Add(ICCamera.FilterType.Sepia);

                }

                return filters;
            }
        }

        /// <summary>
        /// Reads the same bit 6 of field 0 as polling, but maps 0 to _50Hz and 1 to _60Hz, and
        /// stores 1 or 2 in _powerlineFrequency. Without a status string it reports None and leaves
        /// the cache unchanged.
        /// </summary>
        public override ICCamera.CommandReturnValue getFrequency(out ICCamera.PowerlineFrequency value, ICCamera.PropertyValueType type)
        {
            value = ICCamera.PowerlineFrequency.None;

            if (!string.IsNullOrEmpty(_deviceKeyStatus))
            {
                var powerlineFrequency = Convert.ToInt32((Convert.ToUInt32(string.Format("0x{0}", _deviceKeyStatus.Split(new char[] { ';' })[0]), 16) >> 6) & 1);

                switch (powerlineFrequency)//0 = 50Hz, 1 = 60Hz
                {
                    case 0:
                        value = ICCamera.PowerlineFrequency._50Hz;
                        _powerlineFrequency = 1;
                        break;
                    case 1:
                        value = ICCamera.PowerlineFrequency._60Hz;
                        _powerlineFrequency = 2;
                        break;
                }
            }

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Falls back to the cached light flag. With a status string, it is true only when the
        /// whole decimal field 2 equals exactly 1.
        /// </summary>
        public override ICCamera.CommandReturnValue getLight(out bool value)
        {
            value = _isLightAction;
            if (!string.IsNullOrEmpty(_deviceKeyStatus))
            {
                value = Convert.ToInt32(_deviceKeyStatus.Split(new char[] { ';' })[2]) == 1 ? true : false;
            }
            return ICCamera.CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue setLight(bool value)
        {
            var enable = value ? 1 : 0;
            var data = new Dictionary<SetDeviceValueType, int> { { SetDeviceValueType.led, enable } };
            sendHttpRequest(data);
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Reads bit 6 of field 5 on firmware 2000 and later and bit 3 before that, caching the
        /// result in _isDeviceRotated. Without a status string it reports false.
        /// </summary>
        public override ICCamera.CommandReturnValue getRotate(out bool isRotated)
        {
            isRotated = false;

            if (!string.IsNullOrEmpty(_deviceKeyStatus))
            {
                _isDeviceRotated = _firmwareVersion >= 2000 ? 
                    ((Convert.ToUInt32(string.Format("0x{0}", _deviceKeyStatus.Split(new char[] { ';' })[5]), 16) >> 6) & 1) == 1 ? true : false : 
                    ((Convert.ToUInt32(string.Format("0x{0}", _deviceKeyStatus.Split(new char[] { ';' })[5]), 16) >> 3) & 1) == 1 ? true : false;

                isRotated = _isDeviceRotated;
            }
            return ICCamera.CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue setRotate(bool isRotate)
        {
            var enable = isRotate ? 1 : 0;
            var data = new Dictionary<SetDeviceValueType, int> { { SetDeviceValueType.rotate, enable } };
            sendHttpRequest(data);
            return ICCamera.CommandReturnValue.Successed;
        }
        
        /// <summary>
        /// The range is fixed at 0..4 with step 1. Current is field 7 parsed as decimal, or the
        /// polled cache. Default and any other type give 0.
        /// </summary>
        public override ICCamera.CommandReturnValue getZoomLevel(out short value, ICCamera.PropertyValueType type)
        {
            switch ((ICCamera.PropertyValueType)type)
            {
                case ICCamera.PropertyValueType.Minimum:
                    value = 0;
                    break;
                case ICCamera.PropertyValueType.Maximum:
                    value = 4;
                    break;
                case ICCamera.PropertyValueType.Delta:
                    value = 1;
                    break;
                case ICCamera.PropertyValueType.Current:
                    if (!string.IsNullOrEmpty(_deviceKeyStatus))
                    {
                        value = Int16.Parse(_deviceKeyStatus.ToString().Split(new char[] { ';' })[7]);
                    }else {
                        value = _deviceZoomLevel;
                    }
                    break;
                default:
                    value = 0;
                    break;
            }

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Sends the value as zoom without range checking it against getZoomLevel's 0..4.
        /// </summary>
        public override ICCamera.CommandReturnValue setZoomLevel(short value)
        {
            var data = new Dictionary<SetDeviceValueType, int> { { SetDeviceValueType.zoom, value } };
            sendHttpRequest(data);
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Besides returning the text, it parses it into _firmwareVersion, which selects the bit
        /// layouts in polling, supportedDeviceFilters and getRotate. Call it before relying on
        /// those.
        /// </summary>
        public override ICCamera.CommandReturnValue getFirmwareVersion(out string version)
        {
            version = string.Empty;
            string jFwVersion = string.Empty;
            GetDeviceInfo(DeviceInfoType.fw_version, out jFwVersion);
            if (!string.IsNullOrEmpty(jFwVersion))
            {
                version = jFwVersion;
                _firmwareVersion = Convert.ToInt32(version);
            }

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Sends key_lock only when getDeviceButtonLock reports locking as enabled. While the mask
        /// is 0 it is rebuilt from the proxy's rule: LockFilter adds 1, LockZoom 2, LockRotate 4
        /// and LockFocus 8. Example: LockFilter and LockFocus give 9. A rule with every flag false
        /// leaves 0, so it is rebuilt on the next call.
        /// </summary>
        private void LockDeviceButton()
        {
            bool enable;
            getDeviceButtonLock(out enable);
            if (enable)
            {
                if (_lockButtonValue == 0)
                {
                    MethodInfo customMethod1 = ICCameraProxy.SharedProxy.GetType().GetMethod("GetCustomLockDeviceButton", BindingFlags.NonPublic | BindingFlags.Instance);
                    object[] parameters1 = new object[] { this, null };
                    customMethod1.Invoke(ICCameraProxy.SharedProxy, parameters1);
                    if (parameters1.Length > 0)
                    {
                        var lockRule = (Hashtable)parameters1[1];
                        _lockButtonValue = 0;
                        if ((lockRule).ContainsKey("LockFilter"))
                        {
                            if (Convert.ToBoolean(lockRule["LockFilter"]))
                            {
                                _lockButtonValue += 1;
                            }
                        }
                        if ((lockRule).ContainsKey("LockZoom"))
                        {
                            if (Convert.ToBoolean(lockRule["LockZoom"]))
                            {
                                _lockButtonValue += 2;
                            }
                        }
                        if ((lockRule).ContainsKey("LockRotate"))
                        {
                            if (Convert.ToBoolean(lockRule["LockRotate"]))
                            {
                                _lockButtonValue += 4;
                            }
                        }
                        if ((lockRule).ContainsKey("LockFocus"))
                        {
                            if (Convert.ToBoolean(lockRule["LockFocus"]))
                            {
                                _lockButtonValue += 8;
                            }
                        }
                    }
                }

                // The mask is re-sent on every enabled call even when unchanged, which
                // UpdateSelfInfoSlow does every 5 seconds.
                var data = new Dictionary<SetDeviceValueType, int> { { SetDeviceValueType.key_lock, _lockButtonValue } };
                sendHttpRequest(data);
            }
        }

        /// <summary>
        /// Synchronous info fetch with a 15 s timeout, guarded by _isReadDeviceInfoRequest so a
        /// nested call does nothing. The request carries no credentials, although all three
        /// connection values must be set. The reply is kept only when its Status is 0. All errors
        /// are swallowed, leaving _deviceInfo as it was, and the flag is cleared afterwards.
        /// </summary>
        private void ReadDeviceInfo()
        {
            if (!_isReadDeviceInfoRequest)
            {
                try
                {
                    if (((!string.IsNullOrEmpty(deviceIPAddress))) && ((!string.IsNullOrEmpty(NetDeviceAccount))) && ((!string.IsNullOrEmpty(NetDevicePassword))))
                    {
                        _isReadDeviceInfoRequest = true;
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/public.fcgi?{{\"info\":1}}", deviceIPAddress));
                        request.Method = "GET";
                        request.Timeout = 15000;  //15s
                        try
                        {
                            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                            if (response.StatusCode == HttpStatusCode.OK)
                            {
                                StreamReader reader = new StreamReader(response.GetResponseStream());
                                var result = reader.ReadToEnd();
                                response.Close();

                                var info = JObject.Parse(result);
                                if (int.Parse(info["Status"].ToString()) == 0)
                                {
                                    _deviceInfo = info;
                                }
                            }

                        }
                        catch (Exception)
                        {
                        }

                        _isReadDeviceInfoRequest = false;
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Asynchronous counterpart of ReadDeviceInfo for BeginGetResponse. It applies the same
        /// Status 0 rule and clears _isReadDeviceInfoRequest on both success and failure.
        /// </summary>
        private void ReadDeviceInfoResponesCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebResponse response = (HttpWebResponse)((HttpWebRequest)asynchronousResult.AsyncState).EndGetResponse(asynchronousResult);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    StreamReader reader = new StreamReader(response.GetResponseStream());
                    var result = reader.ReadToEnd();
                    response.Close();

                    var info = JObject.Parse(result);
                    if (int.Parse(info["Status"].ToString()) == 0)
                    {
                        _deviceInfo = info;
                    }
                }
            }
            catch (Exception ex)
            {
            }

            _isReadDeviceInfoRequest = false;
        }

        /// <summary>
        /// Returns empty text on any failure. With a cached reply, the resolution-list types return
        /// the whole JSON text and every other type returns the text of its own key, or empty when
        /// the key is absent. Without a cache it first fetches synchronously and then indexes
        /// directly; a missing key then throws into the empty catch.
        /// </summary>
        private void GetDeviceInfo(DeviceInfoType type, out string info)
        {
            info = string.Empty;

            try
            {
                if ((_deviceInfo != null))
                {
                    if (type == DeviceInfoType.mjpeg_resolution_list || type == DeviceInfoType.h264_resolution_list)
                    {
                        info = _deviceInfo.ToString();
                    }
                    else {
                        if (_deviceInfo.ContainsKey(type.ToString()))
                        {
                            info = _deviceInfo[type.ToString()].ToString();
                        }
                    }

                }
                else {
                    ReadDeviceInfo();
                    if (_deviceInfo != null)
                    {
                        info = _deviceInfo[type.ToString()].ToString();
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Starts a non-blocking key_status request with a 15 s timeout. Its reply arrives in
        /// GetDeviceKeyStatusResponesCallback. A call made while a request is outstanding does
        /// nothing.
        /// </summary>
        private void GetDeviceKeyStatus()
        {
            if (!_isKeyStatusRequest)
            {
                try
                {
                    if (((!string.IsNullOrEmpty(deviceIPAddress))) && ((!string.IsNullOrEmpty(NetDeviceAccount))) && ((!string.IsNullOrEmpty(NetDevicePassword))))
                    {
                        _isKeyStatusRequest = true;
                        HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/public.fcgi?{{\"key_status\":1}}", deviceIPAddress));
                        request.Method = "GET";
                        request.Timeout = 15000;  //15s

                        var result = request.BeginGetResponse(new AsyncCallback(GetDeviceKeyStatusResponesCallback), request);
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Stores key_status when the reply's Status is 0, then judges connection health from the
        /// time between good replies. The reconnect and detach decisions below are the only place
        /// this class detaches itself.
        /// </summary>
        private void GetDeviceKeyStatusResponesCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebResponse response = (HttpWebResponse)((HttpWebRequest)asynchronousResult.AsyncState).EndGetResponse(asynchronousResult);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    StreamReader reader = new StreamReader(response.GetResponseStream());
                    var result = reader.ReadToEnd();
                    response.Close();

                    var info = JObject.Parse(result);
                    if (int.Parse(info["Status"].ToString()) == 0)
                    {
                        _deviceKeyStatus = info["key_status"].ToString();
                    }
                }
                
                //last time no exception
                if (lastTimeStampNoException == 0)
                {
                    lastTimeStampNoException = DateTime.Now.Ticks;
                }
                else {
                    // The difference is in DateTime ticks of 100 ns: 30,000,000 is 3 s and
                    // 150,000,000 is 15 s. Example: good replies 1 s apart reset exceptionCount. A
                    // 5 s gap posts reConnectNetCameraStream when logged in. A 20 s gap only
                    // restarts the clock, unless more than one failure has been counted.
                    var diffTimeMilliseconds = DateTime.Now.Ticks - lastTimeStampNoException;
                    if (diffTimeMilliseconds < 30000000)//under 3 seconds
                    {
                        lastTimeStampNoException = DateTime.Now.Ticks;
                        exceptionCount = 0;
                    }
                    else if (diffTimeMilliseconds < 150000000 && diffTimeMilliseconds > 30000000 || exceptionCount > 1)//3-15 seconds
                    {
                        // Reached for a gap between 3 and 15 s, or for any longer gap once
                        // exceptionCount exceeds 1. The reconnect is requested only while logged
                        // in, and the count is not reset here.
                        lastTimeStampNoException = DateTime.Now.Ticks;

                        // try to reconnect network camera stream again
                        if (isLoginStatus)
                        {
                            NSNotificationCenter.defaultCenter.postNotification("reConnectNetCameraStream", this, null);
                        }
                    }
                    else
                    {
                        // Gaps of 15 s or more with at most one failure counted only restart the
                        // clock.
                        lastTimeStampNoException = DateTime.Now.Ticks;
                    }
                }
            }
            catch (Exception)
            {
                // A failed reply is counted, and the device is detached once more than 15 s have
                // passed since the last good reply. Before any reply has succeeded the timestamp
                // is 0, so the first failure already exceeds 15 s and detaches the device.
                exceptionCount++;//no response + 1
                if ((DateTime.Now.Ticks - lastTimeStampNoException) > 150000000)
                {
                    ICCameraManager.sharedManager.DetachDevice(this);
                }
            }

            // Cleared on both paths so the next poll can start a new request.
            _isKeyStatusRequest = false;
        }

        /// <summary>
        /// Sends one set request and returns the raw reply text, or "" on failure, which setFormat
        /// treats as rejection. Empty data sends nothing. Status 0 resets the error count and sets
        /// isLoginStatus. Status 1 and HTTP 401 both mark the login lost and post WIFILOGIN_MANAGER
        /// only on the transition from logged in, so repeated failures post once until a success.
        /// Any other Status returns the text unchanged.
        /// </summary>
        private string sendHttpRequest(Dictionary<SetDeviceValueType, int> data)
        {
            try
            {
                string strData = string.Empty;
                for (var i = 0; i < data.Count; i++)
                {
                    if (i == 0)
                    {
                        // Entries are joined in dictionary enumeration order. Example: {ev_lock:
                        // 0, ev: 5} produces "ev_lock":0,"ev":5, sent as
                        // private.fcgi?{"ev_lock":0,"ev":5}.
                        strData += string.Format("\"{0}\":{1}", data.Keys.ToList()[i], data[data.Keys.ToList()[i]]);
                    }
                    else
                    {
                        strData += string.Format(",\"{0}\":{1}", data.Keys.ToList()[i], data[data.Keys.ToList()[i]]);
                    }
                }

                if ((!string.IsNullOrEmpty(strData)) && ((!string.IsNullOrEmpty(deviceIPAddress))) && ((!string.IsNullOrEmpty(NetDeviceAccount))) && ((!string.IsNullOrEmpty(NetDevicePassword))))
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/private.fcgi?{{{1}}}", deviceIPAddress, strData));
                    request.Method = "GET";
                    request.Timeout = 15000;  //15s

                    // Standard Basic authentication: "account:password" is Base64-encoded and sent
                    // with every set request.
                    var authHeader = NetDeviceAccount + ":" + NetDevicePassword;
                    authHeader = Convert.ToBase64String(UTF8Encoding.Default.GetBytes(authHeader));
                    request.Headers["Authorization"] = "Basic " + authHeader;

                    var url1 = request.Address.ToString();

                    HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        StreamReader reader = new StreamReader(response.GetResponseStream());
                        var result = reader.ReadToEnd();
                        response.Close();

                        // An empty body skips the Status check and is returned as "", the same as
                        // a failure.
                        if (result != "")
                        {
                            var rObject = JObject.Parse(result);
                            if (int.Parse(rObject["Status"].ToString()) == 0)  //success
                            {
                                if (url1.Contains("private.fcgi")) {
                                    response_error_count = 0;
                                    isLoginStatus = true;
                                }
                            }
                            else if (int.Parse(rObject["Status"].ToString()) == 1)
                            {
                                response_error_count++;
                                if (isLoginStatus)
                                {
                                    isLoginStatus = false;
                                    setWifiLoginInformation.Clear();
                                    setWifiLoginInformation.Add("Camera", this);
                                    NSNotificationCenter.defaultCenter.postNotification("WIFILOGIN_MANAGER", this, setWifiLoginInformation);
                                }

                                return "";
                            }
                        }

                        return result;
                    }
                }
            }
            catch (WebException e)
            {
                // Only a 401 reply changes the login state. Other web errors, including timeouts,
                // just return "" after closing any error response.
                if (e.Response != null)
                {
                    if ((e.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        response_error_count++;
                        if (isLoginStatus)
                        {
                            isLoginStatus = false;
                            setWifiLoginInformation.Clear();
                            setWifiLoginInformation.Add("Camera", this);
                            NSNotificationCenter.defaultCenter.postNotification("WIFILOGIN_MANAGER", this, setWifiLoginInformation);
                        }

                    }
                    e.Response.Close();
                }
            }
            catch (Exception ex)
            {

            }
            return "";
        }

        /// <summary>
        /// Snapshots the current format, checks that the device answers a synchronous key_status
        /// request, and then re-sends the codec index for the snapshot's resolution. The status
        /// text itself is not used. A missing Resolution entry or any request error ends silently
        /// in the empty catch.
        /// </summary>
        public void SwitchCodec(bool isAuto)
        {
            _switchCodecFormat = _videoFormat;

            try
            {
                if (((!string.IsNullOrEmpty(deviceIPAddress))) && ((!string.IsNullOrEmpty(NetDeviceAccount))) && ((!string.IsNullOrEmpty(NetDevicePassword))))
                {
                    _isSwitchCodecRequest = true;
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/public.fcgi?{{\"key_status\":1}}", deviceIPAddress));
                    request.Method = "GET";
                    request.Timeout = 15000;  //15s

                    HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        StreamReader reader = new StreamReader(response.GetResponseStream());
                        var result = reader.ReadToEnd();
                        response.Close();

                        var codec = ResolutionToIndex(_switchCodecFormat[ICCamera.FormatKey.Resolution].ToString());
                        var data = new Dictionary<SetDeviceValueType, int> { { SetDeviceValueType.codec, codec } };
                        sendHttpRequest(data);
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns the base name, with " (ssid)" appended when the router's SSID differs from the
        /// broadcast name built from its MAC. Without router info or an ssid it returns the base
        /// name unchanged.
        /// </summary>
        public override string CameraInstanceName
        {
            get
            {
                var instanceName = base.CameraInstanceName;
                var ssid = getSSID();
                if (string.IsNullOrEmpty(ssid)) {
                    return instanceName;
                }

                // Requires mac to have at least six ':'-separated parts. Example: parts 4..6 of
                // "1A", "2B" and "3C" give "VZX_1A2B3C". An SSID equal to it, ignoring case, keeps
                // the plain name, while any other SSID is shown in parentheses.
                var macAddress = ((JObject)_routerInfo)["mac"].ToString().Split(new char[] { ':' });
                var a1050V2BroadcastModelName = "VZX_" + macAddress[3] + macAddress[4] + macAddress[5];
                // 兼容多路由SSID情况
                if (string.Equals(ssid.ToUpper(), a1050V2BroadcastModelName.ToUpper())) {
                    return instanceName;

                }
                else {
                    return instanceName + " (" + ssid + ")";
                }
            }
            set
            {
                base.CameraInstanceName = value;
            }
        }

        /// <summary>
        /// Returns "" until router info has been fetched and contains an ssid key.
        /// </summary>
        private string getSSID() {
            if (this._routerInfo != null && _routerInfo.ContainsKey("ssid")) {
                return _routerInfo["ssid"].ToString();
            }
            return "";
        }

        /// <summary>
        /// Runs at most once every 5 seconds and requests only while no router info has been
        /// stored, so after one success it never fetches again. The reply is stored without a
        /// Status check, and DeviceInfoUpdated is posted with the camera itself as its payload.
        /// </summary>
        public void getRouterInfo()
        {
            try
            {
                if ((DateTime.Now - this._lastGetRouterInfoDateTime).TotalSeconds < 5) {

                    return;
                }

                this._lastGetRouterInfoDateTime = DateTime.Now; 

                if (_routerInfo == null && ((!string.IsNullOrEmpty(deviceIPAddress))) && ((!string.IsNullOrEmpty(NetDeviceAccount))) && ((!string.IsNullOrEmpty(NetDevicePassword))))
                {   
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(string.Format("http://{0}/configure.fcgi?{{\"getsetting\":1}}", deviceIPAddress));
                    request.Method = "GET";
                    request.Timeout = 15000;  //15s

                    var authHeader = NetDeviceAccount + ":" + NetDevicePassword;
                    authHeader = Convert.ToBase64String(UTF8Encoding.Default.GetBytes(authHeader));
                    request.Headers["Authorization"] = "Basic " + authHeader;

                    var url1 = request.Address.ToString();

                    HttpWebResponse response = request.GetResponse() as HttpWebResponse;
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        StreamReader reader = new StreamReader(response.GetResponseStream());
                        var result = reader.ReadToEnd();
                        response.Close();

                        if (result != "")
                        {
                            var rObject = JObject.Parse(result);
                            _routerInfo = rObject;

                            NSNotificationCenter.defaultCenter.postNotification("DeviceInfoUpdated", this, this);
                        }
                    }
                }
            }
            catch (WebException e)
            {
                if (e.Response != null)
                {
                    // A 401 posts WIFILOGIN_MANAGER with the key CameraForUpdateSSID instead of
                    // Camera, and it does so on every rejected attempt without touching
                    // isLoginStatus.
                    if ((e.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        setWifiLoginInformation.Clear();
                        setWifiLoginInformation.Add("CameraForUpdateSSID", this);
                        NSNotificationCenter.defaultCenter.postNotification("WIFILOGIN_MANAGER", this, setWifiLoginInformation);

                    }
                    e.Response.Close();
                }
            }
            catch (Exception ex)
            {

            }
            return;
        }
    }
}
