/*
 * Drives a Wi-Fi document camera over HTTP. The constructor fetches a key=value description of the
 * device from public.fcgi and splits it into per-camera capability and range tables. Later queries
 * and settings read those tables or the latest polled status string. UpdateSelfInfoSlow starts an
 * asynchronous key_status request whose callback stores a semicolon-separated hex status string in
 * _deviceKeyStatus; it then decodes the string stored by an earlier callback into focus, light,
 * exposure, format and white-balance state, posting an NSNotificationCenter notification for each
 * change. Setters send JSON commands to private.fcgi with Basic authentication, while login
 * failures clear isLoginStatus and post WIFILOGIN_MANAGER.
 */
using com.dormetro.windows.ToolKit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.Web;

namespace com.dormetro.windows.CameraKit
{
    /// <summary>
    /// Every per-camera lookup indexes its array with nowUsingCamNumber - 1, so camera numbers are
    /// 1-based and only 1 through camCount address an entry. Most getters prefer the live
    /// _deviceKeyStatus fields and fall back to the cached fields updated by polling.
    /// </summary>
    public class ICCameraWirelessIDocCam : ICCameraWireless
    {
        /// <summary>
        /// Static, so the lock in supportedFormats serializes callers across every instance of this
        /// class, not just within one camera.
        /// </summary>
        private static readonly object _lockObject = new object();

        /// <summary>
        /// Port used for every public.fcgi and private.fcgi request; the constructor overwrites it
        /// with its servicePort argument before any request is sent.
        /// </summary>
        private int m_servicePort = 80;
        public int m_h264_port = 554;
        public string m_h264_path = "/";
        /// <summary>
        /// Stays 1 when the device info has no camera_count line; connectIsSuccess below turns
        /// false only when the constructor's getDeviceInfo call returns null.
        /// </summary>
        public int camCount = 1;
        public bool connectIsSuccess = true;
        private string m_sw_version = "";
        private string device_fw_version = "";
        /// <summary>
        /// Number of successful key_status callbacks to skip before comparing the device's reported
        /// camera number. It counts down once per callback, so the first three polls after
        /// construction, or ten after useCamNum asks for an expected resolution, never post
        /// change_iDocCam_cam_num.
        /// </summary>
        private int waitPollingUsingCam_delay = 3;
        protected Dictionary<ICCamera.Capability, bool> m_remoteControllable = new Dictionary<ICCamera.Capability, bool>();
        /// <summary>
        /// Per-camera tables filled by the constructor: index 0 holds the unsuffixed keys, index i
        /// the keys ending in "_" plus (i + 1). All stay null when the device info lacks a
        /// camera_count line.
        /// </summary>
        private Dictionary<ICCamera.Capability, bool>[] supportCapabilityArray;
        private Dictionary<ICCamera.Capability, bool>[] m_remoteControllableArray;
        /// <summary>
        /// Raw per-camera values as the device sent them. The range getters split them as "min;max"
        /// text, and the resolution list is cleaned of JSON punctuation in supportedFormats.
        /// </summary>
        private string[] device_resolutionArray;
        private string[] device_light_rangeArray;
        private string[] device_focus_rangeArray;
        private string[] device_ev_rangeArray;
        private string[] device_wb_rangeArray;
        private string[] device_zoom_rangeArray;
        private string[] device_filter_rangeArray;
        private string[] device_cam_typeArray;

        private string m_shortModelName = "iDocCam";

        private enum DeviceInfoType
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

        /// <summary>
        /// Defaults to DateTime.MinValue, so the first polling run already passes the five-second
        /// check and calls LockDeviceButton.
        /// </summary>
        private DateTime _lastDateTime;
        private bool _isFocusAction = false;
        /// <summary>
        /// Latch for the device's focus button bit: set on the first poll that sees it pressed and
        /// cleared when the bit drops, so one physical press posts DeviceFocusButtonPress once.
        /// </summary>
        private bool _isDeviceFocusButtonPress;
        /// <summary>
        /// Notification payloads reused across polls. Tables that carry only the camera are filled
        /// once and posted again; tables that also carry a value are cleared and refilled before
        /// each post so the keys never collide.
        /// </summary>
        private readonly Hashtable _postPowerlineFrequencyData = new Hashtable();
        private readonly Hashtable _postDeviceFocusButtonPressData = new Hashtable();
        private readonly Hashtable _postDeviceSnapshotData = new Hashtable();
        private readonly Hashtable _postFocusChangedData = new Hashtable();
        private readonly Hashtable _postFocusBeginData = new Hashtable();
        private readonly Hashtable _postFocusEndData = new Hashtable();
        private readonly Hashtable _postSingleFocusData = new Hashtable();
        private readonly Hashtable _postContinuousFocusData = new Hashtable();
        private readonly Hashtable _postAutoFocusChangedData = new Hashtable();
        private readonly Hashtable _postLightStatusChangedData = new Hashtable();
        private readonly Hashtable _postExposureChangedData = new Hashtable();
        private readonly Hashtable _postAutoExposureChangedData = new Hashtable();
        private readonly Hashtable _postResolutionChangedData = new Hashtable();
        private readonly Hashtable _postWhitebalanceChangedData = new Hashtable();
        private readonly Hashtable _postAutoWhitebalanceChangedData = new Hashtable();
        private const int lazy_change_resolution_count_sure = 5;
        /// <summary>
        /// Stamped by a successful setFormat. Until then it is DateTime.MinValue, so the two-second
        /// guard in UpdateSelfInfoSlow is open from the first poll.
        /// </summary>
        private DateTime lastSetFormatTime;
        /// <summary>
        /// Current stream format. setFormat and polling replace it, the camera-number callback
        /// empties it, and useCamNum, tryVerifyAccountPassword and getFormat read it.
        /// </summary>
        private Dictionary<ICCamera.FormatKey, object> _videoFormat = new Dictionary<ICCamera.FormatKey, object>();
        private Hashtable setWifiLoginInformation = new Hashtable();

        /// <summary>
        /// Makes the next eligible key_status callback post change_iDocCam_cam_num even when the
        /// device reports the camera already in use; set by useCamNum and initUsingCamNumber,
        /// cleared once posted.
        /// </summary>
        private bool forceBroadcastStatus = false;
        public ICCameraWirelessIDocCam(string deviceName, IPAddress ipAddress, ICCamera.WirelessDeviceMode deviceMode, APIFormatType apiType, double apiVersion = 1.0, object deviceInfoTxt = null, ushort servicePort = 80)
            : base(deviceName, ipAddress, deviceMode, apiType, apiVersion)
        {
            m_servicePort = servicePort;
            m_shortModelName = deviceName;
            CameraInstanceName = deviceName;
            // Only starts an asynchronous request, and only when address, account and password are
            // all non-empty; its result lands in _deviceKeyStatus later, so nothing below depends
            // on it.
            GetDeviceKeyStatus();
            // A null list means the request failed, the body was empty, or Status was not 0. The
            // instance is then renamed with " (Blocked)", keeps its default tables, which are all
            // null, and skips all parsing.
            List<string> returnJson = getDeviceInfo();
            if (returnJson == null)
            {
                CameraInstanceName = deviceName + " (Blocked)";
                connectIsSuccess = false;
                return;
            }
            else
            {
                // Whenever the fetch succeeds, its lines replace any deviceInfoTxt passed in, so
                // that argument never reaches the parsing below.
                deviceInfoTxt = returnJson;
            }
            if (deviceInfoTxt != null)
            {
                // First pass reads device-wide keys. Each line is split on '=', so only the text
                // between the first and second '=' is kept as the value; a line that throws while
                // parsing is skipped by the empty catch.
                foreach (string line in (List<string>)deviceInfoTxt)
                {
                    try
                    {
                        string[] lineSplit = line.Split('=');
                        if (lineSplit[0] == "camera_count")
                        {
                            // Sizes every per-camera table from the count; a second camera_count
                            // line would reallocate them and drop nothing yet filled, because the
                            // per-camera pass runs afterwards.
                            camCount = int.Parse(lineSplit[1]);
                            supportCapabilityArray = new Dictionary<ICCamera.Capability, bool>[camCount];
                            m_remoteControllableArray = new Dictionary<ICCamera.Capability, bool>[camCount];
                            device_resolutionArray = new string[camCount];
                            device_light_rangeArray = new string[camCount];
                            device_focus_rangeArray = new string[camCount];
                            device_ev_rangeArray = new string[camCount];
                            device_wb_rangeArray = new string[camCount];
                            device_zoom_rangeArray = new string[camCount];
                            device_filter_rangeArray = new string[camCount];
                            device_cam_typeArray = new string[camCount];
                        }
                        else if (lineSplit[0] == "fw_version")
                            device_fw_version = lineSplit[1];
                        else if (lineSplit[0] == "h264_port")
                            m_h264_port = int.Parse(lineSplit[1]);
                        else if (lineSplit[0] == "h264_path")
                            m_h264_path = lineSplit[1].ToString();
                        else if (lineSplit[0] == "sw_version")
                            m_sw_version= lineSplit[1].ToString();
                        else if (lineSplit[0] == "uuid")
                            UUID = lineSplit[1].ToString();
                    }
                    catch (Exception) { }
                }
                // Second pass rescans the whole list once per camera, so a device reporting three
                // cameras walks the lines three times, each time matching only that camera's key
                // names.
                for (int i = 0; i < camCount; i++)
                {
                    foreach (string line in (List<string>)deviceInfoTxt)
                    {
                        try
                        {
                            string[] lineSplit = line.Split('=');
                            string key = lineSplit[0];
                            string value = lineSplit[1];
                            if (i == 0)
                            {
                                // The capability bits come from the device, but Filter, Rotate and
                                // Zoom are then forced true for every camera regardless of what
                                // the bits say.
                                if (key == "capabilities")
                                {
                                    supportCapabilityArray[0] = parseCapabilities(int.Parse(value));
                                    supportCapabilityArray[0][ICCamera.Capability.Filter] = true;
                                    supportCapabilityArray[0][ICCamera.Capability.Rotate] = true;
                                    supportCapabilityArray[0][ICCamera.Capability.Zoom] = true;
                                }
                                else if (key == "remote_capabilities")
                                {
                                    m_remoteControllableArray[0] = parseCapabilities(int.Parse(value));
                                    m_remoteControllableArray[0][ICCamera.Capability.Filter] = true;
                                    m_remoteControllableArray[0][ICCamera.Capability.Rotate] = true;
                                    m_remoteControllableArray[0][ICCamera.Capability.Zoom] = true;
                                }
                                if (key == "h264_resolution_list")
                                    device_resolutionArray[0] = value;
                                else if (key == "light_range")
                                    device_light_rangeArray[0] = value;
                                else if (key == "focus_range")
                                    device_focus_rangeArray[0] = value;
                                else if (key == "ev_range")
                                    device_ev_rangeArray[0] = value;
                                else if (key == "wb_range")
                                    device_wb_rangeArray[0] = value;
                                else if (key == "zoom_range")
                                    device_zoom_rangeArray[0] = value;
                                else if (key == "filter_range")
                                    device_filter_rangeArray[0] = value;
                                else if (key == "cam_type")
                                    device_cam_typeArray[0] = value;
                            }
                            else
                            {
                                // Cameras after the first use suffixed keys: for i = 1 the loop
                                // matches "capabilities_2", "h264_resolution_list_2" and so on.
                                if (key == "capabilities_" + (i + 1).ToString())
                                {
                                    supportCapabilityArray[i] = parseCapabilities(int.Parse(value));
                                    supportCapabilityArray[i][ICCamera.Capability.Filter] = true;
                                    supportCapabilityArray[i][ICCamera.Capability.Rotate] = true;
                                    supportCapabilityArray[i][ICCamera.Capability.Zoom] = true;
                                }
                                else if (key == "remote_capabilities_" + (i + 1).ToString())
                                {
                                    m_remoteControllableArray[i] = parseCapabilities(int.Parse(value));
                                    m_remoteControllableArray[i][ICCamera.Capability.Filter] = true;
                                    m_remoteControllableArray[i][ICCamera.Capability.Rotate] = true;
                                    m_remoteControllableArray[i][ICCamera.Capability.Zoom] = true;
                                }
                                if (key == "h264_resolution_list_" + (i + 1).ToString())
                                    device_resolutionArray[i] = value;
                                else if (key == "light_range_" + (i + 1).ToString())
                                    device_light_rangeArray[i] = value;
                                else if (key == "focus_range_" + (i + 1).ToString())
                                    device_focus_rangeArray[i] = value;
                                else if (key == "ev_range_" + (i + 1).ToString())
                                    device_ev_rangeArray[i] = value;
                                else if (key == "wb_range_" + (i + 1).ToString())
                                    device_wb_rangeArray[i] = value;
                                else if (key == "zoom_range_" + (i + 1).ToString())
                                    device_zoom_rangeArray[i] = value;
                                else if (key == "filter_range_" + (i + 1).ToString())
                                    device_filter_rangeArray[i] = value;
                                else if (key == "cam_type_" + (i + 1).ToString())
                                    device_cam_typeArray[i] = value;
                            }
                        }
                        catch (Exception) { }
                    }
                }
                // Without camera_count the arrays stay null, every assignment in the second pass
                // throws and is swallowed, and this block is skipped. Otherwise camera 1 becomes
                // active; useCamNum(1) changes nothing because nowUsingCamNumber already holds 1.
                if (supportCapabilityArray != null && supportCapabilityArray.Length > 0)
                {
                    SupportCapability = supportCapabilityArray[0];
                    m_remoteControllable = m_remoteControllableArray[0];
                    useCamNum(1);
                }
            }
        }

        /// <summary>
        /// 1-based number of the camera whose tables the getters read; starts at 1 to match the
        /// constructor.
        /// </summary>
        private int nowUsingCamNumber = 1;
        /// <summary>
        /// Switches the active camera. Numbers above camCount and the number already in use are
        /// ignored. A real switch repoints SupportCapability and m_remoteControllable and arms
        /// forceBroadcastStatus for the next poll.
        /// </summary>
        public void useCamNum(int camNumber)
        {
            try
            {
                if (camNumber <= camCount)
                {
                    if (camNumber != nowUsingCamNumber)
                    {
                        nowUsingCamNumber = camNumber;
                        this.forceBroadcastStatus = true;
                        SupportCapability = supportCapabilityArray[nowUsingCamNumber - 1];
                        m_remoteControllable = m_remoteControllableArray[nowUsingCamNumber - 1];
                        Dictionary<string, object> settingInfo;
                        // With no known format the switch stays local: the method returns before
                        // any request is sent to the device.
                        if (_videoFormat.Count == 0)
                        {
                            settingInfo = new Dictionary<string, object>(){ {"cam_position",camNumber}};
                            return;
                        }
                        else
                        {
                            // With Width "1920" and Height "1080" the value becomes
                            // "\"1920x1080\"", quoted here because composeSettingStr inserts
                            // strings raw; the request reads
                            // {"cam_position":2,"expect_resolution":"1920x1080"}.
                            string resolution = _videoFormat[ICCamera.FormatKey.Width].ToString() + "x" + _videoFormat[ICCamera.FormatKey.Height].ToString();
                            settingInfo = new Dictionary<string, object>(){ {"cam_position",camNumber},{"expect_resolution",  "\"" + resolution + "\"" }};
                            // Gives the device ten key_status polls to report the new camera
                            // before the callback compares numbers again.
                            waitPollingUsingCam_delay = 10;
                        }
                        sendHttpRequest(settingInfo);
                    }
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Invoked by request_pair_ack with the responding side's uuid and device_name once both
        /// echoed pairs match.
        /// </summary>
        public delegate void delePairSuccess(string uuid2,string name2);
        public delePairSuccess pairSuccess;
        /// <summary>
        /// Decodes the capability bitmask: bits 0–5 and 8–12 map to capabilities, and bits 6 and 7
        /// are ignored. For 0x1013 (bits 0, 1, 4, 12) the result holds Resolution, Focus, Exposure
        /// and SwitchCamera. Only SwitchCamera is always present as a key; the others appear only
        /// when their bit is set.
        /// </summary>
        private Dictionary<ICCamera.Capability, bool> parseCapabilities(int camCapbility)
        {
            Dictionary<ICCamera.Capability, bool> dicCapability = new Dictionary<ICCamera.Capability, bool>();
            if ((camCapbility & (int)0x1) == 0x1) dicCapability[ICCamera.Capability.Resolution] = true;
            if ((camCapbility >> 1 & (int)0x1) == 0x1) dicCapability[ICCamera.Capability.Focus] = true;
            if ((camCapbility >> 2 & (int)0x1) == 0x1) dicCapability[ICCamera.Capability.ManualAutoFocusMode] = true;
            if ((camCapbility >> 3 & (int)0x1) == 0x1) dicCapability[ICCamera.Capability.ManualFocus] = true;
            if ((camCapbility >> 4 & (int)0x1) == 0x1) dicCapability[ICCamera.Capability.Exposure] = true;
            if ((camCapbility >> 5 & (int)0x1) == 0x1) dicCapability[ICCamera.Capability.WhiteBalance] = true;
            if ((camCapbility >> 8 & (int)0x1) == 0x1) dicCapability[ICCamera.Capability.Light] = true;
            if ((camCapbility >> 9 & (int)0x1) == 0x1) dicCapability[ICCamera.Capability.LightIntensity] = true;
            if ((camCapbility >> 10 & (int)0x1) == 0x1) dicCapability[ICCamera.Capability.HardwareZoom] = true;
            if ((camCapbility >> 11 & (int)0x1) == 0x1) dicCapability[ICCamera.Capability.HighResolution] = true;
            if ((camCapbility >> 12 & (int)0x1) == 0x1) dicCapability[ICCamera.Capability.SwitchCamera] = true;
            else dicCapability[ICCamera.Capability.SwitchCamera] = false; //switch camera not support
            return dicCapability;
        }

        /// <summary>
        /// Reads m_remoteControllable, which follows the active camera only through useCamNum; a
        /// missing key counts as not controllable.
        /// </summary>
        public bool isRemoteControllable(ICCamera.Capability capability)
        {
            return m_remoteControllable.ContainsKey(capability) && m_remoteControllable[capability];
        }
        /// <summary>
        /// Unlike isRemoteControllable, indexes the remote-capability table for the active camera
        /// directly. A null table, a missing key or any exception yields false.
        /// </summary>
        public override bool hasCapability(ICCamera.Capability capability)
        {
            try
            {
                if (m_remoteControllableArray != null)
                {
                    if (m_remoteControllableArray[nowUsingCamNumber - 1].ContainsKey(capability) && m_remoteControllableArray[nowUsingCamNumber - 1][capability])
                    {
                        return true;
                    }
                    return false;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        public string getSW_Version()
        {
            return m_sw_version;
        }
        /// <summary>
        /// For software version 3.3.0 and later, returns the SwitchCamera flag of that camera's
        /// remote capabilities; earlier versions report every camera usable.
        /// </summary>
        public bool isCameraCanBeUse(int cam_pos)
        {
            try
            {
                //CameraKit.SdkVersion: 3.3.0 is first version to support switch camera
                Version owerVersion = new Version("3.3.0");
                // An empty or malformed m_sw_version throws here, and the catch below then answers
                // true, as for old software.
                Version localVersion = new Version(m_sw_version);
                if (localVersion >= owerVersion)
                {
                    return m_remoteControllableArray[cam_pos - 1][ICCamera.Capability.SwitchCamera];
                }
                else
                    return true;
            }
            catch (Exception) { return true; }
        }
        /// <summary>
        /// For software 3.3.0 and later, returns the device's cam_type text, which is null when
        /// that camera had no cam_type key. Older software gets "Normal" for camera 1 and "Front"
        /// for any other.
        /// </summary>
        public string getCameraType(int cam_pos)
        {
            try
            {
                //CameraKit.SdkVersion: 3.3.0 is first version to support switch camera
                Version owerVersion = new Version("3.3.0");
                Version localVersion = new Version(m_sw_version);
                if (localVersion >= owerVersion)
                {
                    return device_cam_typeArray[cam_pos - 1];
                }
                else
                {
                    if (cam_pos == 1)
                        return "Normal";
                    else return "Front";
                }
            }
            catch (Exception)
            {
                // On any exception only cameras 1 and 2 get a name; other numbers fall through to
                // the empty string.
                if (cam_pos == 1)
                    return "Normal";
                else if(cam_pos == 2)
                    return "Front";
            }
            return "";
        }

        public override string ShortModel
        {
            get
            {
                return m_shortModelName;
            }
        }

        /// <summary>
        /// Intentionally empty: all status work for this device runs in UpdateSelfInfoSlow.
        /// </summary>
        public override void UpdateSelfInfoFast()
        {
        }

        /// <summary>
        /// Polling step. Without manager polling support it defers to the base. Otherwise it
        /// requests new status and decodes the current _deviceKeyStatus, rate-limits button
        /// locking, then calls the base.
        /// </summary>
        public override void UpdateSelfInfoSlow()
        {
            if (!ICCameraManager.IsSupportPolling)
            {
                base.UpdateSelfInfoSlow();
                return;
            }
            // Asynchronous, so the decoding below normally works on the string stored by an
            // earlier callback, one poll behind the device.
            GetDeviceKeyStatus();

            #region status update

            if (!string.IsNullOrEmpty(_deviceKeyStatus))
            {
                // Status fields are hex unless noted. 0 holds button bits. 1 holds focus. 2 holds
                // the LED level. 3 holds exposure. 4 holds the resolution as "WxH". 5 holds
                // rotation. 6 holds white balance. 7 holds zoom (decimal). 8 holds the format flag
                // (decimal). 10 holds the camera number (decimal).
                string[] deviceStatusTmp = _deviceKeyStatus.Split(';');
                // Bit 8 of field 0 is the device focus button. Unless a focus run is already in
                // progress, the rising edge turns on auto focus and _isFocusButtonPress so the
                // begin/end tracking below follows this press.
                if (((Convert.ToUInt32(string.Format("0x{0}", deviceStatusTmp[0]), 16) >> 8) & 1) == 1)
                {
                    if (!_isDeviceFocusButtonPress && !_isFocusAction)
                    {
                        _isDeviceFocusButtonPress = true;
                        _isAutoFocus = true;
                        _isFocusButtonPress = true;
                        if (_postDeviceFocusButtonPressData.Count == 0)
                        {
                            _postDeviceFocusButtonPressData.Add("Camera", this);
                        }
                        NSNotificationCenter.defaultCenter.postNotification("DeviceFocusButtonPress", this, _postDeviceFocusButtonPressData);
                    }
                }
                if (((Convert.ToUInt32(string.Format("0x{0}", deviceStatusTmp[0]), 16) >> 8) & 1) == 0)
                {
                    _isDeviceFocusButtonPress = false;
                }
                // Bit 9 of field 0 has no latch, so DeviceSnapshot is posted on every poll for as
                // long as the device keeps the bit set.
                if (((Convert.ToUInt32(string.Format("0x{0}", deviceStatusTmp[0]), 16) >> 9) & 1) == 1)
                {
                    if (_postDeviceSnapshotData.Count == 0)
                    {
                        _postDeviceSnapshotData.Add("Camera", this);
                    }
                    NSNotificationCenter.defaultCenter.postNotification("DeviceSnapshot", this, _postDeviceSnapshotData);
                }
                //check focus change
                if (_focusDistance != (Convert.ToUInt32(string.Format("0x{0}", deviceStatusTmp[1]), 16) & 0xFFF))
                {
                    _focusDistance = (short)Convert.ToInt32(Convert.ToUInt32(string.Format("0x{0}", deviceStatusTmp[1]), 16) & 0xFFF);
                    if (_postFocusChangedData.Count > 0)
                    {
                        _postFocusChangedData.Clear();
                    }
                    _postFocusChangedData.Add("Camera", this);
                    _postFocusChangedData.Add("FocusValue", _focusDistance);
                    NSNotificationCenter.defaultCenter.postNotification("FocusChanged", this, _postFocusChangedData);
                }
                //check focus start/stop
                if (_isFocusButtonPress)
                {
                    if (((Convert.ToUInt32(string.Format("0x{0}", deviceStatusTmp[1]), 16) >> 13) & 1) == 1)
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
                            NSNotificationCenter.defaultCenter.postNotification("DeviceFocusEnd", this, _postFocusEndData);
                            _isFocusAction = false;
                            _isFocusButtonPress = false;
                        }
                    }
                }
                //check focus mode change
                int tmpFocusModeIndex = ((Convert.ToUInt32(string.Format("0x{0}", deviceStatusTmp[1]), 16) >> 14) & 1) == 1 ? 1 : 0;
                if (_focusModeIndex != tmpFocusModeIndex)
                {
                    _focusModeIndex = tmpFocusModeIndex;
                    switch (_focusModeIndex)
                    {
                        case 0:
                            if (_postSingleFocusData.Count == 0)
                            {
                                _postSingleFocusData.Add("Camera", this);
                            }
                            NSNotificationCenter.defaultCenter.postNotification("DeviceSingleFocus", this, _postSingleFocusData);
                            break;
                        case 1:
                            if (_postContinuousFocusData.Count == 0)
                            {
                                _postContinuousFocusData.Add("Camera", this);
                            }
                            NSNotificationCenter.defaultCenter.postNotification("DeviceContinuousFocus", this, _postContinuousFocusData);
                            break;
                    }
                }
                //check autofocus enable/disable
                bool tmpIsAutoFocus = ((Convert.ToUInt32(string.Format("0x{0}", deviceStatusTmp[1]), 16) >> 15) & 1) == 1 ? true : false;
                if (_isAutoFocus != tmpIsAutoFocus)
                {
                    _isAutoFocus = tmpIsAutoFocus;
                    if (_postAutoFocusChangedData.Count > 0)
                    {
                        _postAutoFocusChangedData.Clear();
                    }
                    _postAutoFocusChangedData.Add("Camera", this);
                    _postAutoFocusChangedData.Add("AutoFocusStatus", _isAutoFocus);
                    NSNotificationCenter.defaultCenter.postNotification("AutoFocusChanged", this, _postAutoFocusChangedData);
                }
                //check light onoff 
                int tmpLightOnLevel = Convert.ToInt32(deviceStatusTmp[2], 16);
                bool tmpIsLightOn = (tmpLightOnLevel == 0) ? false : true;
                // After setLight or setLedLevel sets the counter to 3, the next three polls only
                // count down, so the device's pre-command state cannot echo back. The counter also
                // falls on unchanged polls, so later changes post at once.
                if (((_isLightAction != tmpIsLightOn) || (tmpLightOnLevel != currLightOnLevel)) && waitPollingLed_delay <= 0)
                {
                    _isLightAction = tmpIsLightOn;
                    // Keeps the last non-zero level so that turning the light on again can reuse
                    // it; an "off" report leaves currLightOnLevel untouched.
                    if (tmpLightOnLevel != 0)
                        currLightOnLevel = tmpLightOnLevel;
                    
                    if (_postLightStatusChangedData.Count > 0)
                    {
                        _postLightStatusChangedData.Clear();
                    }
                    _postLightStatusChangedData.Add("Camera", this);
                    _postLightStatusChangedData.Add("LightStatus", _isLightAction);
                    _postLightStatusChangedData.Add("LedLevel", tmpLightOnLevel);
                    NSNotificationCenter.defaultCenter.postNotification("LightStatusChanged", this, _postLightStatusChangedData);
                }
                else
                    waitPollingLed_delay--;
                // Field 3: low nibble is the exposure value, bit 7 set means manual exposure. For
                // "85" the exposure is 5 and auto exposure is off.
                uint tmpExpWb = Convert.ToUInt32(string.Format("0x{0}", deviceStatusTmp[3]), 16);
                //check exposure change

                if (Convert.ToInt32(tmpExpWb & 0xF) >= 1 && Convert.ToInt32(tmpExpWb & 0xF) <= 15)
                {
                    // A change is accepted only after the three-poll hold armed by setExposure has
                    // run out. A device-side change while manual then sends ev_lock 0 through
                    // setAutoExposure before the value is stored and ExposureChanged posted.
                    if (_exposureValue != (tmpExpWb & 0xF) && waitPolling_delay <= 0)
                    {
                        if (!_isAutoExposure)
                            setAutoExposure(true);
                        _exposureValue = (short)Convert.ToInt32(tmpExpWb & 0xF);
                        if (_postExposureChangedData.Count > 0)
                        {
                            _postExposureChangedData.Clear();
                        }
                        _postExposureChangedData.Add("Camera", this);
                        _postExposureChangedData.Add("ExposureValue", _exposureValue);
                        NSNotificationCenter.defaultCenter.postNotification("ExposureChanged", this, _postExposureChangedData);
                    }
                    else
                        waitPolling_delay--;
                }
                //check AutoExposure change
                bool tmpIsAutoExposure = ((tmpExpWb >> 7) & 1) == 1 ? false : true;
                if (_isAutoExposure != tmpIsAutoExposure)
                {
                    _isAutoExposure = tmpIsAutoExposure;
                    if (_postAutoExposureChangedData.Count > 0)
                    {
                        _postAutoExposureChangedData.Clear();
                    }
                    _postAutoExposureChangedData.Add("Camera", this);
                    _postAutoExposureChangedData.Add("AutoExposureStatus", _isAutoExposure);
                    NSNotificationCenter.defaultCenter.postNotification("AutoExposureChanged", this, _postAutoExposureChangedData);
                }
                // Same lock as setFormat and tryVerifyAccountPassword, so a format being applied
                // and one read from the device do not interleave.
                lock (this)
                {
                    TimeSpan calcLazyTime = new TimeSpan(0, 0, 2);
                    // For two seconds after a successful setFormat the device's reported
                    // resolution is ignored, since it may still show the old format. Outside that
                    // window the format is rebuilt from field 4 and ResolutionChanged posted on
                    // every poll.
                    if (DateTime.Now.Subtract(lastSetFormatTime) >= calcLazyTime)
                    {
                        //format changed by another client
                        if (_videoFormat.Count == 0 || _videoFormat.Count > 0)
                        {
                            // Width and Height stay strings split from "WxH" (e.g. "1280x720"
                            // gives "1280" and "720"). Media type and 30 fps are fixed, not read
                            // from the device.
                            _videoFormat = new Dictionary<ICCamera.FormatKey, object>
                            {
                                { ICCamera.FormatKey.Width, deviceStatusTmp[4].Split('x').First() },
                                { ICCamera.FormatKey.Height, deviceStatusTmp[4].Split('x').Last() },
                                { ICCamera.FormatKey.MediaType, ICCamera.MediaType.H264 },
                                { ICCamera.FormatKey.FPS, 30 },
                                { ICCamera.FormatKey.Resolution, deviceStatusTmp[4] },
                                { ICCamera.FormatKey.FormatInfo, string.Format("{0} {1}, {2}", deviceStatusTmp[4], ICCamera.MediaType.H264, 30) }
                            };
                            if (_postResolutionChangedData.Count > 0)
                            {
                                _postResolutionChangedData.Clear();
                            }
                            _postResolutionChangedData.Add("Camera", this);
                            _postResolutionChangedData.Add("Format", _videoFormat);
                            NSNotificationCenter.defaultCenter.postNotification("ResolutionChanged", this, _postResolutionChangedData);
                        }
                    }
                }
                // Field 6: bits 0–14 are the white-balance value, bit 15 the auto flag. For
                // "8FA0", auto is on and the value is 0x0FA0 = 4000.
                uint tmpWbAndFilter = Convert.ToUInt32(string.Format("0x{0}", deviceStatusTmp[6]), 16);
                //check whitebalance change
                _whitebalanceValue = (short)Convert.ToInt32(tmpWbAndFilter & 0x7FFF);
                if (_postWhitebalanceChangedData.Count > 0)
                {
                    _postWhitebalanceChangedData.Clear();
                }
                _postWhitebalanceChangedData.Add("Camera", this);
                _postWhitebalanceChangedData.Add("WhitebalanceValue", _whitebalanceValue);
                NSNotificationCenter.defaultCenter.postNotification("WhitebalanceChanged", this, _postWhitebalanceChangedData);
                //check AutoWhitebalance change
                bool tmpIsAutoWhitebalance = ((tmpWbAndFilter >> 15) & 1) == 1 ? true : false;
                if (_isAutoWhitebalance != tmpIsAutoWhitebalance)
                {
                    _isAutoWhitebalance = tmpIsAutoWhitebalance;
                    if (_postAutoWhitebalanceChangedData.Count > 0)
                    {
                        _postAutoWhitebalanceChangedData.Clear();
                    }
                    _postAutoWhitebalanceChangedData.Add("Camera", this);
                    _postAutoWhitebalanceChangedData.Add("AutoWhitebalanceStatus", _isAutoWhitebalance);
                    NSNotificationCenter.defaultCenter.postNotification("AutoWhitebalanceChanged", this, _postAutoWhitebalanceChangedData);
                }
            }
            // Re-sends the button lock at most every five seconds rather than on every poll.
            DateTime tmpNow = DateTime.Now;
            if ((tmpNow - _lastDateTime).TotalSeconds >= 5)
            {
                LockDeviceButton();
                _lastDateTime = tmpNow;
            }
            #endregion

            base.UpdateSelfInfoSlow();
        }
        /// <summary>
        /// Builds the format list from the active camera's h264 resolution text: one H264, 30 fps
        /// entry per resolution. A null entry or any parse error is swallowed and yields an empty
        /// list.
        /// </summary>
        public override List<Dictionary<ICCamera.FormatKey, object>> supportedFormats(bool isSupportFullFormats = false)
        {
            var formatInfoList = new List<Dictionary<ICCamera.FormatKey, object>>();
            try
            {
                lock (_lockObject)
                {
                    string resolutionStr = string.Empty;
                    resolutionStr = device_resolutionArray[nowUsingCamNumber - 1];
                    // The value arrives as JSON array text, possibly indented over several lines.
                    // ["1920x1080", "1280x720"] strips down to 1920x1080,1280x720 before splitting
                    // on commas.
                    resolutionStr = resolutionStr.Replace("\"", string.Empty).Replace("[", string.Empty).Replace("]", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty).Replace(" ", string.Empty);

                    if (!string.IsNullOrEmpty(resolutionStr))
                    {
                        var resolutionInfo = resolutionStr.Split(',');
                        for (int i = 0; i < resolutionInfo.Length; ++i)
                        {
                            var formatInfo = new Dictionary<ICCamera.FormatKey, object>
                            {
                                { ICCamera.FormatKey.Width, resolutionInfo[i].ToString().Split('x').First() },
                                { ICCamera.FormatKey.Height, resolutionInfo[i].ToString().Split('x').Last() },
                                { ICCamera.FormatKey.MediaType, ICCamera.MediaType.H264 },
                                { ICCamera.FormatKey.FPS, 30 },
                                { ICCamera.FormatKey.Resolution, resolutionInfo[i].ToString() },
                                { ICCamera.FormatKey.FormatInfo, string.Format("{0} {1}, {2}", resolutionInfo[i].ToString(), ICCamera.MediaType.H264, 30) }
                            };
                            formatInfoList.Add(formatInfo);
                        }
                    }
                }
            }
            catch (Exception) { }
            return formatInfoList;
        }
        /// <summary>
        /// Without polling support returns the cached format. With polling, a non-zero decimal
        /// field 8 means the device's own field 4 resolution is reported instead of the cache.
        /// Always returns Successed, even when the cache is empty.
        /// </summary>
        public override ICCamera.CommandReturnValue getFormat(out Dictionary<ICCamera.FormatKey, object> format)
        {
            if (!ICCameraManager.IsSupportPolling)
            {
                format = _videoFormat;
                return ICCamera.CommandReturnValue.Successed;
            }
            if (!string.IsNullOrEmpty(_deviceKeyStatus))
            {
                if (Convert.ToInt32(_deviceKeyStatus.Split(';')[8]) != 0)
                {
                    var formatInfo = new Dictionary<ICCamera.FormatKey, object>
                    {
                        { ICCamera.FormatKey.Width, _deviceKeyStatus.ToString().Split(';')[4].Split('x').First() },
                        { ICCamera.FormatKey.Height, _deviceKeyStatus.ToString().Split(';')[4].Split('x').Last() },
                        { ICCamera.FormatKey.MediaType, ICCamera.MediaType.H264 },
                        { ICCamera.FormatKey.FPS, 30 },
                        { ICCamera.FormatKey.Resolution, _deviceKeyStatus.ToString().Split(';')[4] },
                        { ICCamera.FormatKey.FormatInfo, string.Format("{0} {1}, {2}", _deviceKeyStatus.ToString().Split(';')[4], ICCamera.MediaType.H264, 30) }
                    };
                    format = formatInfo;
                    return ICCamera.CommandReturnValue.Successed;
                }
            }
            format = _videoFormat;
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// Tests the stored credentials by re-sending the current format's codec through
        /// private.fcgi. The result is the login state that request leaves behind; with no known
        /// format it returns the current isLoginStatus untouched.
        /// </summary>
        public bool tryVerifyAccountPassword()
        {
            UpdateSelfInfoSlow();
            if (_videoFormat != null && _videoFormat.Count != 0)
            {
                // The argument is _videoFormat itself, so the reference check in setFormat finds
                // no change and sends nothing; this only sets isLoginStatus true, which the next
                // line clears.
                setFormat(_videoFormat);
                isLoginStatus = false;
                lock (this)
                {
                    if (_videoFormat.Count > 0)
                    {
                        int tmpResolutionIndex = ResolutionToIndex(_videoFormat[ICCamera.FormatKey.Resolution].ToString());
                        Dictionary<string, object> settingInfo = new Dictionary<string, object>() { { "codec", tmpResolutionIndex } };
                        // A Status 0 reply from private.fcgi sets isLoginStatus back to true; a
                        // login page, a 401 or a network failure leaves it false, which triggers
                        // WIFILOGIN_MANAGER below.
                        sendHttpRequest(settingInfo);
                    }
                }
                if (!isLoginStatus)
                {
                    setWifiLoginInformation.Clear();
                    setWifiLoginInformation.Add("Camera", this);
                    NSNotificationCenter.defaultCenter.postNotification("WIFILOGIN_MANAGER", this, setWifiLoginInformation);
                }
            }
            return isLoginStatus;
        }
        /// <summary>
        /// Maps a "WxH" string to its 1-based position in supportedFormats, the numbering the
        /// device's codec command uses. With 1920x1080,1280x720, "1280x720" gives 2. Unknown text
        /// or an empty list gives 1.
        /// </summary>
        private int ResolutionToIndex(string resolution)
        {
            int resolutionIndex = 1;
            List<Dictionary<ICCamera.FormatKey, object>> formatList = supportedFormats(false);
            if (!string.IsNullOrEmpty(resolution) && formatList.Count > 0)
            {
                for (int i = 0; i < formatList.Count; i++)
                {
                    if (formatList[i][ICCamera.FormatKey.Resolution].ToString() == resolution)
                    {
                        resolutionIndex = i + 1;
                        break;
                    }
                }
            }
            return resolutionIndex;
        }
        private bool _isAutoExposure = true;
        /// <summary>
        /// 8 is the start value until the first poll reports an exposure nibble; waitPolling_delay
        /// is the poll hold re-armed to 3 by setExposure.
        /// </summary>
        private short _exposureValue = 8;
        private int waitPolling_delay = 3;
        private bool _isAutoWhitebalance = true;
        private short _whitebalanceValue = 0;
        private bool _isAutoFocus = true;
        private bool _isFocusButtonPress = false;
        /// <summary>
        /// -1 means no mode decoded yet, so the first decoded poll always differs and posts a mode
        /// notification.
        /// </summary>
        private int _focusModeIndex = -1;
        private int _powerlineFrequency = -1;
        private short _focusDistance = 0;
        private bool _isLightAction = false;
        /// <summary>
        /// Level sent when the light is switched on with LightIntensity support. Set by setLedLevel
        /// and by non-zero LED reports from polling.
        /// </summary>
        private int currLightOnLevel = 10;
        /// <summary>
        /// Mirrors the last setLight argument; getLedRange reports the current level only while
        /// this is true.
        /// </summary>
        private bool currLightOnStatus = false;
        private bool _isDeviceRotated = false;
        private int waitPollingLed_delay = 3;
        //Zoom
        private short _deviceZoomLevel = 0;
        //Firmware Version
        private int _firmwareVersion = 0;

        //Device Button
        private int _lockButtonValue = 0;

        //Device KeyStatus
        private string _deviceKeyStatus = string.Empty;
        /// <summary>
        /// True while a key_status request is outstanding, so overlapping polls do not stack
        /// requests; cleared at the end of the callback.
        /// </summary>
        private bool _isKeyStatusRequest = false;

        private int preKeyStatus_CamNumber;
        /// <summary>
        /// Failure counter and tick stamp of the last callback that completed without an exception;
        /// the callback uses both to decide between reconnecting the stream and detaching the
        /// device.
        /// </summary>
        private int exceptionCount = 0;
        private long lastTimeStampNoException = 0;

        private bool _isSetDeviceValeuRequest = false;
        /// <summary>
        /// Counts login-page replies and 401 responses; reset to 0 by any Status 0 reply from
        /// private.fcgi.
        /// </summary>
        private int response_error_count = 0;
        private bool _isAutoCheckAuthentication;
        private bool _isSwitchCodecRequest;
        private Dictionary<ICCamera.FormatKey, object> _switchCodecFormat;

        public int getWifiLoginStatus_error_count()
        {
            return this.response_error_count;
        }

        #region Http Polling

        /// <summary>
        /// Runs only when the base reports button locking on. The lock mask is fetched once from
        /// the proxy and sent as key_lock on every call.
        /// </summary>
        private void LockDeviceButton()
        {
            bool deviceLockStatus = false;
            getDeviceButtonLock(out deviceLockStatus);
            if (deviceLockStatus)
            {
                if (_lockButtonValue == 0)
                {
                    // Calls the proxy's non-public GetCustomLockDeviceButton through reflection;
                    // the null slot is the out argument, which Invoke writes back into
                    // parameters[1].
                    MethodInfo getMethod = ICCameraProxy.SharedProxy.GetType().GetMethod("GetCustomLockDeviceButton", BindingFlags.NonPublic | BindingFlags.Instance);
                    object[] parameters = new object[] { this, null };
                    getMethod.Invoke(ICCameraProxy.SharedProxy, parameters);
                    if (parameters.Length != 0)
                    {
                        Hashtable tmpLockData = (Hashtable)parameters[1];
                        // Bit mask: LockFilter 1, LockZoom 2, LockRotate 4, LockFocus 8; zoom plus
                        // focus gives 10. If every flag is false the value stays 0 and the proxy
                        // is asked again next time.
                        _lockButtonValue = 0;
                        if (tmpLockData.ContainsKey("LockFilter") && Convert.ToBoolean(tmpLockData["LockFilter"]))
                        {
                            _lockButtonValue += 1;
                        }
                        if (tmpLockData.ContainsKey("LockZoom") && Convert.ToBoolean(tmpLockData["LockZoom"]))
                        {
                            _lockButtonValue += 2;
                        }
                        if (tmpLockData.ContainsKey("LockRotate") && Convert.ToBoolean(tmpLockData["LockRotate"]))
                        {
                            _lockButtonValue += 4;
                        }
                        if (tmpLockData.ContainsKey("LockFocus") && Convert.ToBoolean(tmpLockData["LockFocus"]))
                        {
                            _lockButtonValue += 8;
                        }
                    }
                }
                Dictionary<string, object> settingInfo = new Dictionary<string, object>()
                {
                    { "key_lock",_lockButtonValue},
                };
                sendHttpRequest(settingInfo);
            }
        }

        /// <summary>
        /// Synchronous public request for {"info":1} with a 15-second timeout. Each top-level pair
        /// of a Status 0 reply becomes one "key=value" line; any failure, empty body or non-zero
        /// Status gives null.
        /// </summary>
        public List<string> getDeviceInfo()
        {
            try
            {
                Dictionary<string, object> settingInfo = new Dictionary<string, object>();
                settingInfo.Add("info", 1);

                // The JSON text is URL-encoded into the query string, giving
                // /public.fcgi?%7b%22info%22%3a1%7d.
                string jsonStr = HttpUtility.UrlEncode("{" + this.composeSettingStr(settingInfo) + "}");
                string furl = "http://" + deviceIPAddress + ":" + m_servicePort + "/public.fcgi?" + jsonStr;
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(furl);
                webRequest.Method = "GET";
                webRequest.Timeout = 15000;
                HttpWebResponse webResponse = webRequest.GetResponse() as HttpWebResponse;
                if (webResponse.StatusCode == HttpStatusCode.OK)
                {
                    using (var streamReader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        string strResult = streamReader.ReadToEnd();
                        webResponse.Close();
                        if (strResult != "")
                        {
                            JObject json = JObject.Parse(strResult);
                            if ((int.Parse(json["Status"].ToString())) == 0)
                            {
                                if (furl.Contains("private.fcgi"))
                                {
                                    response_error_count = 0;
                                    isLoginStatus = true;
                                }
                                List<string> msg = new List<string>();
                                // JToken.ToString returns string values without quotes but renders
                                // arrays and objects as indented JSON text. That is why
                                // supportedFormats strips quotes, brackets, line breaks and
                                // spaces.
                                foreach (KeyValuePair<string, JToken> pair in json)
                                {
                                    msg.Add(pair.Key.ToString() + "=" + pair.Value.ToString());
                                }
                                return msg;
                            }
                            else if ((int.Parse(json["Status"].ToString())) == 1)
                            {
                                //wifi login page
                                response_error_count++;
                                if (isLoginStatus)
                                {
                                    isLoginStatus = false;
                                    setWifiLoginInformation.Clear();
                                    setWifiLoginInformation.Add("Camera", this);
                                    NSNotificationCenter.defaultCenter.postNotification("WIFILOGIN_MANAGER", this, setWifiLoginInformation);
                                }
                                return null;
                            }
                        }
                        return null;
                    }
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Starts one asynchronous key_status request on the public endpoint; it is skipped while a
        /// previous one is pending or when address, account or password is empty.
        /// </summary>
        private void GetDeviceKeyStatus()
        {
            if (!_isKeyStatusRequest)
            {
                try
                {
                    if (!string.IsNullOrEmpty(deviceIPAddress) && !string.IsNullOrEmpty(NetDeviceAccount) && !string.IsNullOrEmpty(NetDevicePassword))
                    {
                        _isKeyStatusRequest = true;
                        Dictionary<string, object> settingInfo = new Dictionary<string, object>();
                        settingInfo.Add("key_status", 1);

                        string jsonStr = HttpUtility.UrlEncode("{" + this.composeSettingStr(settingInfo) + "}");
                        string fullurl = "http://" + deviceIPAddress + ":" + m_servicePort + "/public.fcgi?" + jsonStr;
                        HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(fullurl);
                        webRequest.Method = "GET";
                        webRequest.Timeout = 15000;
                        webRequest.BeginGetResponse(new AsyncCallback(GetDeviceKeyStatusResponesCallback), webRequest);
                    }
                }
                catch (Exception) { }
            }
        }
        /// <summary>
        /// Stores the status string, reacts to the device's active camera, and tracks callback
        /// timing. The caller may be polling again by the time this runs.
        /// </summary>
        private void GetDeviceKeyStatusResponesCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebResponse response = (HttpWebResponse)((HttpWebRequest)asynchronousResult.AsyncState).EndGetResponse(asynchronousResult);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string strResult = new StreamReader(response.GetResponseStream()).ReadToEnd();

                    JObject json = JObject.Parse(strResult);
                    response.Close();
                    if ((int.Parse(json["Status"].ToString())) == 0)
                    {
                        if (json.ContainsKey("key_status"))
                        {
                            _deviceKeyStatus = json["key_status"].ToString();
                            try
                            {
                                // Field 10 is the decimal number of the camera the device is
                                // using; a malformed string only skips this block.
                                int camNumber = Convert.ToInt32(_deviceKeyStatus.Split(';')[10]);
                                if (waitPollingUsingCam_delay > 0)
                                {
                                    waitPollingUsingCam_delay--;
                                }
                                else if (camNumber != nowUsingCamNumber || this.forceBroadcastStatus)
                                {
                                    this.forceBroadcastStatus = false;
                                    Hashtable returnValue = new Hashtable();
                                    returnValue.Add("Camera", this);
                                    returnValue.Add("camNumber", camNumber.ToString());
                                    NSNotificationCenter.defaultCenter.postNotification("change_iDocCam_cam_num", this, returnValue);
                                    // Emptying the format makes the next useCamNum switch
                                    // local-only, and makes the next polled resolution repopulate
                                    // it.
                                    _videoFormat = new Dictionary<ICCamera.FormatKey, object>();
                                }
                            }
                            catch (Exception) { }
                        }
                    }
                }
                // Ticks are 100 ns, so 30,000,000 is 3 seconds and 150,000,000 is 15 seconds. The
                // gap since the last exception-free callback picks the branch below.
                if (lastTimeStampNoException == 0)
                {
                    lastTimeStampNoException = DateTime.Now.Ticks;
                }
                else
                {
                    long _timer_now = DateTime.Now.Ticks;
                    long _timer_enoght = _timer_now - lastTimeStampNoException;

                    // Callbacks arriving within 3 seconds of each other are healthy: restamp and
                    // forget earlier failures.
                    if (_timer_enoght < 30000000)
                    {
                        lastTimeStampNoException = DateTime.Now.Ticks;
                        exceptionCount = 0;
                    }
                    else if ((_timer_enoght < 150000000 && _timer_enoght > 30000000) || exceptionCount > 1)
                    {
                        lastTimeStampNoException = DateTime.Now.Ticks;
                        if (isLoginStatus)
                            NSNotificationCenter.defaultCenter.postNotification("reConnectNetCameraStream", this, null);
                    }
                    else
                    {
                        lastTimeStampNoException = DateTime.Now.Ticks;
                    }
                }
            }
            catch (Exception)
            {
                // Before any callback completes the stamp is 0, so the difference exceeds 15
                // seconds and the first failure detaches the device; later, detaching waits for 15
                // seconds without a good callback.
                exceptionCount++;
                if (DateTime.Now.Ticks - lastTimeStampNoException > 150000000)
                {
                    ICCameraManager.sharedManager.DetachDevice(this);
                }
            }
            // Runs after success or failure, reopening GetDeviceKeyStatus for the next poll.
            _isKeyStatusRequest = false;
        }
        /// <summary>
        /// Synchronous authenticated command with a 15-second timeout. Returns the raw reply body,
        /// or "" for an empty dictionary, missing address or credentials, a login-page reply, a 401
        /// or any other failure; setFormat treats "" as failure.
        /// </summary>
        private string sendHttpRequest(Dictionary<string, object> data)
        {
            try
            {
                HttpWebResponse response;
                string composeStr = string.Empty;
                for (int i = 0; i < data.Count; i++)
                {
                    if (i == 0)
                    {
                        composeStr += string.Format("\"{0}\":{1}", data.Keys.ToList()[i], data[data.Keys.ToList()[i]]);
                    }
                    else
                    {
                        composeStr += string.Format(",\"{0}\":{1}", data.Keys.ToList()[i], data[data.Keys.ToList()[i]]);
                    }
                }
                
                if (!string.IsNullOrEmpty(composeStr) && !string.IsNullOrEmpty(deviceIPAddress) && !string.IsNullOrEmpty(NetDeviceAccount) && !string.IsNullOrEmpty(NetDevicePassword))
                {
                    Dictionary<string, object> settingInfo = data;
                    string jsonStr = HttpUtility.UrlEncode("{" + this.composeSettingStr(settingInfo) + "}");
                    // HttpUtility.UrlEncode writes spaces as '+', so they are rewritten as %20
                    // before the JSON reaches the device.
                    jsonStr = jsonStr.Replace("+", "%20");
                    string furl = "http://" + deviceIPAddress + ":" + m_servicePort + "/private.fcgi?" + jsonStr;
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(furl);
                    webRequest.Method = "GET";
                    webRequest.Timeout = 15000;
                    string authInfo = NetDeviceAccount + ":" + NetDevicePassword;
                    // Basic authentication over the system default encoding; account and password
                    // are joined with ':' and Base64-encoded into the header.
                    authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
                    webRequest.Headers["Authorization"] = "Basic " + authInfo;
                    response = webRequest.GetResponse() as HttpWebResponse;
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        string strResult = new StreamReader(response.GetResponseStream()).ReadToEnd();

                        response.Close();
                        if (strResult != "")
                        {
                            JObject json = JObject.Parse(strResult);
                            // Status 0 marks the session logged in; replies with another status
                            // besides 1 are still returned as raw text to the caller.
                            if ((int.Parse(json["Status"].ToString())) == 0)
                            {
                                if (furl.Contains("private.fcgi"))
                                {
                                    response_error_count = 0;
                                    isLoginStatus = true;
                                }
                            }
                            else if ((int.Parse(json["Status"].ToString())) == 1)
                            {
                                //wifi login page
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
                        return strResult;
                    }
                }
            }
            catch (WebException we)
            {
                // Only a 401 counts as a login failure here; other HTTP or network errors just
                // close the response and return "".
                if (we.Response != null && (we.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized)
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
                we.Response?.Close();
            }
            catch (Exception) { }
            return "";
        }

        /// <summary>
        /// Same request as sendHttpRequest but answered in sendHttpRequest_ResponesCallback with no
        /// keep-alive; the return value is always "", so callers learn the outcome only through the
        /// callback.
        /// </summary>
        private string sendHttpRequestAsync(Dictionary<string, object> data)
        {
            try
            {
                string composeStr = string.Empty;
                for (int i = 0; i < data.Count; i++)
                {
                    if (i == 0)
                    {
                        composeStr += string.Format("\"{0}\":{1}", data.Keys.ToList()[i], data[data.Keys.ToList()[i]]);
                    }
                    else
                    {
                        composeStr += string.Format(",\"{0}\":{1}", data.Keys.ToList()[i], data[data.Keys.ToList()[i]]);
                    }
                }

                if (!string.IsNullOrEmpty(composeStr) && !string.IsNullOrEmpty(deviceIPAddress) && !string.IsNullOrEmpty(NetDeviceAccount) && !string.IsNullOrEmpty(NetDevicePassword))
                {
                    Dictionary<string, object> settingInfo = data;
                    string jsonStr = HttpUtility.UrlEncode("{" + this.composeSettingStr(settingInfo) + "}");
                    jsonStr = jsonStr.Replace("+", "%20");
                    string furl = "http://" + deviceIPAddress + ":" + m_servicePort + "/private.fcgi?" + jsonStr;
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(furl);
                    webRequest.KeepAlive = false;
                    webRequest.Method = "GET";
                    webRequest.Timeout = 15000;
                    string authInfo = NetDeviceAccount + ":" + NetDevicePassword;
                    authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
                    webRequest.Headers["Authorization"] = "Basic " + authInfo;
                    webRequest.BeginGetResponse(new AsyncCallback(sendHttpRequest_ResponesCallback), webRequest);
                }
            }
            catch (WebException) { }
            catch (Exception) { }
            return "";
        }
        /// <summary>
        /// Treats every reply as a pairing response. Status 0 marks the login and sends the
        /// acknowledgement, Status 1 is a login page, and any other status posts pairFail with the
        /// decoded reply.
        /// </summary>
        private void sendHttpRequest_ResponesCallback(IAsyncResult asynchronousResult)
        {
            try
            {
                HttpWebRequest webRequest = (HttpWebRequest)asynchronousResult.AsyncState;
                HttpWebResponse response = (HttpWebResponse)(webRequest).EndGetResponse(asynchronousResult);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    string strResult = new StreamReader(response.GetResponseStream()).ReadToEnd();

                    response.Close();
                    if (strResult != "")
                    {
                        JObject json = JObject.Parse(strResult);
                        var returnInfo = JsonConvert.DeserializeObject<Dictionary<string, object>>(strResult);
                        if ((int.Parse(json["Status"].ToString())) == 0)
                        {
                            if ((webRequest).RequestUri.ToString().Contains("private.fcgi"))
                            {
                                response_error_count = 0;
                                isLoginStatus = true;
                                try
                                {
                                    // Continues pairing only when the reply carries response_pair;
                                    // a reply without it throws inside the try and is dropped.
                                    if (returnInfo["Status"].ToString() == "0")
                                    {
                                        this.request_pair_ack(pairData, JsonConvert.DeserializeObject<Dictionary<string, object>>(returnInfo["response_pair"].ToString()));
                                    }
                                }
                                catch (Exception) { }
                            }
                        }
                        else
                        {
                            if ((int.Parse(json["Status"].ToString())) == 1)
                            {
                                //wifi login page
                                response_error_count++;
                                if (isLoginStatus)
                                {
                                    isLoginStatus = false;
                                    setWifiLoginInformation.Clear();
                                    setWifiLoginInformation.Add("Camera", this);
                                    NSNotificationCenter.defaultCenter.postNotification("WIFILOGIN_MANAGER", this, setWifiLoginInformation);
                                }
                            }
                            else
                            {
                                Hashtable returnValue = new Hashtable();
                                returnValue.Add("Camera", this);
                                returnValue.Add("msg", returnInfo);
                                NSNotificationCenter.defaultCenter.postNotification("pairFail", this, returnValue);
                            }
                            return;
                        }
                    }
                    return;
                }
            }
            catch (WebException we) { we.Response?.Close(); }
            catch (Exception) { }
        }

        /// <summary>
        /// Reads the current format, then fetches key_status synchronously; when a format is known
        /// and status field 8 is 0, reapplies that format through setFormat.
        /// </summary>
        public void SwitchCodec(bool isAuto)
        {
            getFormat(out _switchCodecFormat);
            try
            {
                if (!string.IsNullOrEmpty(deviceIPAddress) && !string.IsNullOrEmpty(NetDeviceAccount) && !string.IsNullOrEmpty(NetDevicePassword))
                {
                    _isSwitchCodecRequest = true;
                    Dictionary<string, object> settingInfo = new Dictionary<string, object>();
                    settingInfo.Add("key_status", 1);

                    string jsonStr = HttpUtility.UrlEncode("{" + this.composeSettingStr(settingInfo) + "}");
                    string fullurl = "http://" + deviceIPAddress + ":" + m_servicePort + "/public.fcgi?" + jsonStr;
                    HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(fullurl);
                    webRequest.Method = "GET";
                    webRequest.Timeout = 15000;
                    HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        string strResult = new StreamReader(response.GetResponseStream()).ReadToEnd();

                        response.Close();
                        // The split runs over the whole JSON body. The JSON prefix stays in the
                        // first piece, so piece 8 still holds status field 8.
                        if (_switchCodecFormat.Count > 0 && Convert.ToInt32(strResult.Split(';')[8]) == 0)
                        {
                            setFormat(_switchCodecFormat);
                        }
                    }
                }
            }
            catch (Exception) { }
        }
        #endregion

        /// <summary>
        /// Joins pairs as JSON members, e.g. {"ev_lock":0,"ev":5} once wrapped in braces. Only int,
        /// short and string values are written; strings go in raw, so callers quote plain text or
        /// pass serialized JSON.
        /// </summary>
        private string composeSettingStr(Dictionary<string, object> keyValuePairs)
        {
            string composeStr = "";
            foreach (KeyValuePair<string, object> pair in keyValuePairs)
            {
                string item = "";
                if (pair.Value is int || pair.Value is short)
                {
                    item = ",\"" + pair.Key + "\":" + pair.Value?.ToString();
                }
                else if (pair.Value is string)
                {
                    item = ",\"" + pair.Key + "\":" + pair.Value?.ToString();
                }
                composeStr += item;
            }
            // Drops the leading comma that every written member carries.
            if (keyValuePairs.Count > 0)
            {
                return composeStr.Substring(1);
            }
            return "";
        }

        #region Get Function

        /// <summary>
        /// Falls back to the cached flag when no status string has arrived; otherwise bit 7 of
        /// field 3, inverted, answers directly.
        /// </summary>
        public override ICCamera.CommandReturnValue getAutoExposure(out bool value)
        {
            value = _isAutoExposure;
            string tmpResult = string.Empty;
            if (!string.IsNullOrEmpty(_deviceKeyStatus))
            {
                value = ((Convert.ToUInt32(string.Format("0x{0}", _deviceKeyStatus.Split(';')[3]), 16) >> 7) & 1) == 1 ? false : true;
            }
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// Range bounds come from the active camera's ev_range "min;max" text; Current reads the
        /// low nibble of status field 3, or the cached value before any status.
        /// </summary>
        public override ICCamera.CommandReturnValue getExposure(out short value, ICCamera.PropertyValueType type)
        {
            value = 0;
            string tmpResult = string.Empty;
            tmpResult = device_ev_rangeArray[nowUsingCamNumber - 1];
            switch (type)
            {
                case ICCamera.PropertyValueType.Minimum:
                    if (!string.IsNullOrEmpty(tmpResult))
                    {
                        value = (short)Convert.ToInt32(tmpResult.Split(';').First());
                    }
                    break;
                case ICCamera.PropertyValueType.Maximum:
                    if (!string.IsNullOrEmpty(tmpResult))
                    {
                        value = (short)Convert.ToInt32(tmpResult.Split(';').Last());
                    }
                    break;
                case ICCamera.PropertyValueType.Default:
                    // Default is the integer midpoint: for "1;15" it is 1 + 14 / 2 = 8.
                    int tmpMin = Convert.ToInt32(tmpResult.Split(';').First());
                    int tmpMax = Convert.ToInt32(tmpResult.Split(';').Last());
                    value = (short)(tmpMin + (tmpMax - tmpMin) / 2);
                    break;
                case ICCamera.PropertyValueType.Delta:
                    value = 1;
                    break;
                case ICCamera.PropertyValueType.Current:
                    if (!string.IsNullOrEmpty(_deviceKeyStatus))
                    {
                        value = (short)(Convert.ToInt32(string.Format("0x{0}", _deviceKeyStatus.ToString().Split(';')[3]), 16) & 15);
                    }
                    else
                    {
                        value = _exposureValue;
                    }
                    break;
            }
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// Bit 15 of status field 6 gives the auto white-balance state when status is available;
        /// otherwise the cached flag is returned.
        /// </summary>
        public override ICCamera.CommandReturnValue getAutoWhiteBalance(out bool value)
        {
            value = _isAutoWhitebalance;
            if (!string.IsNullOrEmpty(_deviceKeyStatus))
            {
                value = ((Convert.ToUInt32(string.Format("0x{0}", _deviceKeyStatus.Split(';')[6]), 16) >> 15) & 1) == 1;
            }
            return ICCamera.CommandReturnValue.Successed;
        }
        public override ICCamera.CommandReturnValue getWhiteBalance(out short value, ICCamera.PropertyValueType type)
        {
            value = 0;
            string tmpResult = string.Empty;
            tmpResult = device_wb_rangeArray[nowUsingCamNumber - 1];
            switch (type)
            {
                case ICCamera.PropertyValueType.Minimum:
                    if (!string.IsNullOrEmpty(tmpResult))
                    {
                        value = (short)Convert.ToInt32(tmpResult.Split(';').First());
                    }
                    break;
                case ICCamera.PropertyValueType.Maximum:
                    if (!string.IsNullOrEmpty(tmpResult))
                    {
                        value = (short)Convert.ToInt32(tmpResult.Split(';').Last());
                    }
                    break;
                case ICCamera.PropertyValueType.Delta:
                    value = 1;
                    break;
                // Default and Current share the live value from status field 6 (low 15 bits),
                // since no separate default is known.
                case ICCamera.PropertyValueType.Default:
                case ICCamera.PropertyValueType.Current:
                    if (!string.IsNullOrEmpty(_deviceKeyStatus))
                    {
                        value = (short)(Convert.ToUInt32(string.Format("0x{0}", _deviceKeyStatus.Split(';')[6]), 16) & 0x7FFF);
                    }
                    else
                    {
                        value = _whitebalanceValue;
                    }
                    break;
            }
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// Returns only the cached flag that polling and the focus button update; there is no live
        /// read here.
        /// </summary>
        public override ICCamera.CommandReturnValue getAutoFocus(out bool value)
        {
            value = _isAutoFocus;
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// Range bounds come from focus_range; Default and Current both report the low 12 bits of
        /// status field 1, or the cached distance before any status.
        /// </summary>
        public override ICCamera.CommandReturnValue getFocus(out short value, ICCamera.PropertyValueType type)
        {
            value = 0;
            string tmpResult = string.Empty;
            tmpResult = device_focus_rangeArray[nowUsingCamNumber - 1];
            switch (type)
            {
                case ICCamera.PropertyValueType.Minimum:
                    if (!string.IsNullOrEmpty(tmpResult))
                    {
                        value = (short)Convert.ToInt32(tmpResult.Split(';').First());
                    }
                    break;
                case ICCamera.PropertyValueType.Maximum:
                    if (!string.IsNullOrEmpty(tmpResult))
                    {
                        value = (short)Convert.ToInt32(tmpResult.Split(';').Last());
                    }
                    break;
                case ICCamera.PropertyValueType.Delta:
                    value = 1;
                    break;
                case ICCamera.PropertyValueType.Default:
                case ICCamera.PropertyValueType.Current:
                    if (!string.IsNullOrEmpty(_deviceKeyStatus))
                    {
                        value = (short)(Convert.ToUInt32(string.Format("0x{0}", _deviceKeyStatus.Split(';')[1]), 16) & 0xFFF);
                    }
                    else
                    {
                        value = _focusDistance;
                    }
                    break;
            }
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// Casts the polled mode index directly: 0 is reported as single, 1 as continuous, and -1
        /// before any decode.
        /// </summary>
        public override ICCamera.CommandReturnValue getAutoFocusMode(out ICCamera.AutoFocusMode value)
        {
            value = (ICCamera.AutoFocusMode)_focusModeIndex;
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// Bit 6 of status field 0 selects 50 Hz (0) or 60 Hz (1) and records 1 or 2 in
        /// _powerlineFrequency; without status the answer is None.
        /// </summary>
        public override ICCamera.CommandReturnValue getFrequency(out ICCamera.PowerlineFrequency value, ICCamera.PropertyValueType type)
        {
            value = ICCamera.PowerlineFrequency.None;
            int frequency = -1;
            if (!string.IsNullOrEmpty(_deviceKeyStatus))
            {
                frequency = Convert.ToInt32((Convert.ToUInt32(string.Format("0x{0}", _deviceKeyStatus.Split(';')[0]), 16) >> 6) & 1);
            }
            switch (frequency)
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

            return ICCamera.CommandReturnValue.Successed;
        }
        //Light
        public override ICCamera.CommandReturnValue getLight(out bool value)
        {
            value = _isLightAction;
            if (!string.IsNullOrEmpty(_deviceKeyStatus))
            {
                value = Convert.ToInt32(_deviceKeyStatus.Split(';')[2], 16) != 0;
            }
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// Bounds come from light_range. Current reflects the last level set locally, 0 while the
        /// last setLight call turned the light off, not the level the device reports.
        /// </summary>
        public void getLedRange(out short value, ICCamera.PropertyValueType type)
        {
            value = 0;
            string tmpResult = string.Empty;
            tmpResult = device_light_rangeArray[nowUsingCamNumber - 1]?.ToString();
            switch (type)
            {
                case ICCamera.PropertyValueType.Minimum:
                    if (!string.IsNullOrEmpty(tmpResult))
                    {
                        value = (short)Convert.ToInt32(tmpResult.Split(';').First());
                    }
                    break;
                case ICCamera.PropertyValueType.Maximum:
                    if (!string.IsNullOrEmpty(tmpResult))
                    {
                        value = (short)Convert.ToInt32(tmpResult.Split(';').Last());
                    }
                    break;
                case ICCamera.PropertyValueType.Default:
                    value = 0;
                    break;
                case ICCamera.PropertyValueType.Delta:
                    value = 1;
                    break;
                case ICCamera.PropertyValueType.Current:
                    if (!currLightOnStatus)
                    {
                        value = 0;
                        return;
                    }
                    value = (short)currLightOnLevel;
                    break;
            }
        }
        /// <summary>
        /// The rotation bit depends on firmware: bit 6 of field 5 from 2000 up, bit 3 below.
        /// _firmwareVersion is 0 until getFirmwareVersion parses it, so bit 3 is used until then.
        /// </summary>
        public override ICCamera.CommandReturnValue getRotate(out bool isRotated)
        {
            isRotated = false;
            if (!string.IsNullOrEmpty(_deviceKeyStatus))
            {
                isRotated = _isDeviceRotated = _firmwareVersion >= 2000 ? ((Convert.ToUInt32(string.Format("0x{0}", _deviceKeyStatus.Split(';')[5]), 16) >> 6) & 1) == 1 ? true : false : ((Convert.ToUInt32(string.Format("0x{0}", _deviceKeyStatus.Split(';')[5]), 16) >> 3) & 1) == 1 ? true : false;
            }
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// Zoom range text is in tenths: "10;120" gives minimum 1 and maximum 12. Current reads
        /// decimal status field 7 without dividing, or the cached level before any status.
        /// </summary>
        public ICCamera.CommandReturnValue GetHardwareZoomLevel(out short value, ICCamera.PropertyValueType type)
        {
            string tmpResult = device_zoom_rangeArray[nowUsingCamNumber - 1]?.ToString();
            switch (type)
            {
                case ICCamera.PropertyValueType.Minimum:
                    value = 0;
                    try
                    {
                        string min_value = tmpResult.Split(';')[0];
                        value = (short)(Convert.ToInt32(min_value) / 10);
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case ICCamera.PropertyValueType.Maximum:
                    // 12 is the maximum reported when the range text is missing or unparsable; the
                    // minimum falls back to 0 the same way.
                    value = 12;
                    try
                    {
                        string max_value = tmpResult.Split(';')[1];
                        value = (short)(Convert.ToInt32(max_value) / 10);
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case ICCamera.PropertyValueType.Delta:
                    value = 1;
                    break;
                case ICCamera.PropertyValueType.Current:
                    if (!string.IsNullOrEmpty(_deviceKeyStatus))
                    {
                        value = (short)int.Parse(_deviceKeyStatus.Split(';')[7]);
                    }
                    else
                    {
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
        /// Returns the firmware text from the device info and caches its numeric form, which
        /// getRotate and getHighResolutionImage depend on.
        /// </summary>
        public override ICCamera.CommandReturnValue getFirmwareVersion(out string version)
        {
            version = string.Empty;
            string tmpResult = string.Empty;
            tmpResult = device_fw_version;
            if (!string.IsNullOrEmpty(tmpResult))
            {
                version = tmpResult;
                _firmwareVersion = Convert.ToInt32(version);
            }
            return ICCamera.CommandReturnValue.Successed;
        }
        #endregion

        #region Set Function

        /// <summary>
        /// ev_lock is the inverse of auto: enabling auto sends 0, disabling sends 1.
        /// </summary>
        public override ICCamera.CommandReturnValue setAutoExposure(bool value)
        {
            Dictionary<string, object> settingInfo = new Dictionary<string, object>();
            int lockV = value ? 0 : 1;
            settingInfo.Add("ev_lock", lockV);
            sendHttpRequest(settingInfo);
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// Unlocks exposure and sets the value in one request, then holds polling for three rounds
        /// so the device's old value is not posted back.
        /// </summary>
        public override ICCamera.CommandReturnValue setExposure(short value)
        {
            Dictionary<string, object> settingInfo = new Dictionary<string, object>();
            settingInfo.Add("ev_lock", 0);
            settingInfo.Add("ev", value);
            waitPolling_delay = 3;
            sendHttpRequest(settingInfo);
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// When turning auto off, also sends the current white balance (live or cached) so the
        /// device holds that value.
        /// </summary>
        public override ICCamera.CommandReturnValue setAutoWhiteBalance(bool value)
        {
            Dictionary<string, object> settingInfo = new Dictionary<string, object>();
            if (!value)
            {
                short tmpEV = 0;
                getWhiteBalance(out tmpEV, ICCamera.PropertyValueType.Current);
                settingInfo.Add("wb", Convert.ToInt32(tmpEV));
            }
            int tmpValue = value ? 1 : 0;
            settingInfo.Add("wb_auto", tmpValue);
            sendHttpRequest(settingInfo);
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// Switches auto white balance off in the same request when it is on, because a manual
        /// value would not apply otherwise.
        /// </summary>
        public override ICCamera.CommandReturnValue setWhiteBalance(short value)
        {
            Dictionary<string, object> settingInfo = new Dictionary<string, object>();
            bool tmpAutoState;
            getAutoWhiteBalance(out tmpAutoState);
            if (tmpAutoState)
                settingInfo.Add("wb_auto", 0);

            settingInfo.Add("wb", value);
            sendHttpRequest(settingInfo);
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// Refused with Failed while a focus run is in progress; otherwise marks the press so
        /// polling reports DeviceFocusBegin and DeviceFocusEnd, and asks the device for one
        /// auto-focus pass.
        /// </summary>
        public override ICCamera.CommandReturnValue startFocus()
        {
            if (!_isFocusAction)
            {
                _isFocusButtonPress = true;
                Dictionary<string, object> settingInfo = new Dictionary<string, object>() { { "do_focus", 1 }, { "focus_auto", 1 } };
                sendHttpRequest(settingInfo);
                return ICCamera.CommandReturnValue.Successed;
            }
            return ICCamera.CommandReturnValue.Failed;
        }
        public override ICCamera.CommandReturnValue setAutoFocus(bool value)
        {
            int tmpValue = value ? 1 : 0;
            Dictionary<string, object> settingInfo = new Dictionary<string, object>() { { "focus_auto", tmpValue } };
            sendHttpRequest(settingInfo);
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// Always sends focus_auto 0 with the value, so a manual focus turns auto focus off.
        /// </summary>
        public override ICCamera.CommandReturnValue setFocus(short value)
        {
            Dictionary<string, object> settingInfo = new Dictionary<string, object>();
            bool tmpAutoState;
            getAutoFocus(out tmpAutoState);
            settingInfo.Add("focus_auto", 0);
            settingInfo.Add("focus", value);
            sendHttpRequest(settingInfo);
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// Single maps to 0, Continuous to 1; any other mode is sent as 0.
        /// </summary>
        public override ICCamera.CommandReturnValue setAutoFocusMode(ICCamera.AutoFocusMode value)
        {
            int tmpValue = 0;
            switch (value)
            {
                case ICCamera.AutoFocusMode.Single:
                    tmpValue = 0;
                    break;
                case ICCamera.AutoFocusMode.Continuous:
                    tmpValue = 1;
                    break;
            }

            Dictionary<string, object> settingInfo = new Dictionary<string, object>() { { "focus_continue", tmpValue } };
            sendHttpRequest(settingInfo);
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Stores the level and turns the light on for any positive level, off otherwise; the hold
        /// is re-armed after the request so polling waits three rounds.
        /// </summary>
        public void setLedLevel(int ledLevel)
        {
            currLightOnLevel = ledLevel;
            if (currLightOnLevel > 0)
            {
                setLight(true);
            }
            else
            {
                setLight(false);
            }

            waitPollingLed_delay = 3;
        }

        /// <summary>
        /// Devices with LightIntensity get the stored level (or 0); others get a plain 1 or 0.
        /// </summary>
        public override ICCamera.CommandReturnValue setLight(bool value)
        {
            waitPollingLed_delay = 3;
            currLightOnStatus = value;
            int tmpValue = 0;
            if (hasCapability(ICCamera.Capability.LightIntensity))
            {
                tmpValue = value ? currLightOnLevel : 0;
            }
            else
            {
                tmpValue = value ? 1 : 0;
            }
            Dictionary<string, object> settingInfo = new Dictionary<string, object>() { { "led", tmpValue } };
            sendHttpRequest(settingInfo);
            return ICCamera.CommandReturnValue.Successed;
        }
        public override ICCamera.CommandReturnValue setRotate(bool isRotate)
        {
            int tmpValue = isRotate ? 1 : 0;
            Dictionary<string, object> settingInfo = new Dictionary<string, object>() { { "rotate", tmpValue } };
            sendHttpRequest(settingInfo);
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// The cast applies before the multiply: 2.7 becomes 2 and sends zoom 20, so fractional
        /// levels are dropped.
        /// </summary>
        public ICCamera.CommandReturnValue SetHardwareZoomLevel(double value)
        {
            Dictionary<string, object> settingInfo = new Dictionary<string, object>() { { "zoom", (int)value * 10 } };
            sendHttpRequest(settingInfo);
            return ICCamera.CommandReturnValue.Successed;
        }
        #endregion

        /// <summary>
        /// Sends the codec index for the format's resolution. On success it caches the format,
        /// stamps lastSetFormatTime and restarts the stream. An empty format is a no-op reported as
        /// success.
        /// </summary>
        public override ICCamera.CommandReturnValue setFormat(Dictionary<ICCamera.FormatKey, object> format)
        {
            isLoginStatus = true;
            lock (this)
            {
                if (format.Count > 0)
                {
                    int tmpResolutionIndex = ResolutionToIndex(format[ICCamera.FormatKey.Resolution].ToString());
                    // Reference comparison: passing the cached dictionary itself sends nothing,
                    // while an equal but separate dictionary always sends.
                    if (_videoFormat != format)
                    {
                        Dictionary<string, object> settingInfo = new Dictionary<string, object>() { { "codec", tmpResolutionIndex } };
                        // An empty reply means a network failure, login page or 401, so the cache
                        // and stream stay unchanged.
                        if (sendHttpRequest(settingInfo) == "")
                        {
                            return ICCamera.CommandReturnValue.Failed;
                        }
                        _videoFormat = format;
                        lastSetFormatTime = DateTime.Now;
                        ICCameraStreamProxy.sharedProxy.restartStream(this);
                    }
                }
            }
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// For firmware 20 and above, asks the device for a still capture and decodes the body as a
        /// bitmap. Any failure or older firmware gives null.
        /// </summary>
        public System.Drawing.Bitmap getHighResolutionImage()
        {
            try
            {
                string tmpFirmwareVersion;
                getFirmwareVersion(out tmpFirmwareVersion);
                if (int.Parse(tmpFirmwareVersion) >= 20 && this.deviceIPAddress != null)
                {
                    Dictionary<string, object> settingInfo = new Dictionary<string, object>();
                    settingInfo.Add("do_capture", 1);
                    string jsonStr = HttpUtility.UrlEncode("{" + this.composeSettingStr(settingInfo) + "}");
                    string furl = "http://" + deviceIPAddress + ":" + m_servicePort + "/private.fcgi?" + jsonStr;
                    HttpWebResponse response = null;
                    try
                    {
                        HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(furl);
                        webRequest.Method = "GET";
                        // The body is read using the Content-Length the device reports, so the
                        // whole image must arrive in that declared size.
                        webRequest.ContinueTimeout = 15000;
                        if (furl.Contains("private.fcgi"))
                        {
                            string authInfo = NetDeviceAccount + ":" + NetDevicePassword;
                            authInfo = Convert.ToBase64String(Encoding.Default.GetBytes(authInfo));
                            webRequest.Headers["Authorization"] = "Basic " + authInfo;
                        }
                        response = webRequest.GetResponse() as HttpWebResponse;
                        if (response.StatusCode == HttpStatusCode.OK)
                        {
                            byte[] tempByte = new BinaryReader(response.GetResponseStream()).ReadBytes((int)response.ContentLength);
                            response.Close();
                            return (Bitmap)Bitmap.FromStream(new MemoryStream(tempByte));
                        }
                    }
                    catch (WebException we) { we.Response?.Close(); }
                }
            }
            catch (Exception) { }
            return null;
        }
        /// <summary>
        /// Resets to camera 1 and forces the next eligible key_status callback to post
        /// change_iDocCam_cam_num.
        /// </summary>
        public void initUsingCamNumber()
        {
            nowUsingCamNumber = 1;
            this.forceBroadcastStatus = true;
        }
        /// <summary>
        /// The pair request is kept in pairData because the acknowledgement must echo it. The
        /// serialized JSON is inserted raw by composeSettingStr, so it nests as a JSON object.
        /// </summary>
        public void request_pair(string uuid,string title,string osName,string appName)
        {
            pairData = new Dictionary<string, string>();
            pairData.Add("uuid", uuid);
            pairData.Add("device_name",title);
            pairData.Add("system_name",osName);
            pairData.Add("sw_name",appName);
            Dictionary<string, object> settingInfo = new Dictionary<string, object>() { { "request_pair", JsonConvert.SerializeObject(pairData) } };
            this.sendHttpRequestAsync(settingInfo);
        }

        private Dictionary<string, string> pairData;
        /// <summary>
        /// Sends both halves of the pairing back as ack_pair and checks that the device echoes the
        /// same uuid and device_name on each side before reporting success.
        /// </summary>
        private void request_pair_ack(Dictionary<string,string> request_pairData,Dictionary<string,object> response_pairData)
        {
            Dictionary<string, object> ack_pairData = new Dictionary<string, object>();
            ack_pairData.Add("request_pair", request_pairData);
            ack_pairData.Add("response_pair", response_pairData);
            Dictionary<string, object> settingInfo = new Dictionary<string, object>() { { "ack_pair", JsonConvert.SerializeObject(ack_pairData) } };
            var returnInfo = JsonConvert.DeserializeObject<Dictionary<string, object>>(this.sendHttpRequest(settingInfo).ToString());
            try
            {
                if (returnInfo["Status"].ToString() == "0")
                {
                    var ack_pair = JsonConvert.DeserializeObject<Dictionary<string, object>>(returnInfo["ack_pair"].ToString());
                    string requestUUID = JsonConvert.DeserializeObject<Dictionary<string, object>>(ack_pair["request_pair"].ToString())["uuid"].ToString();
                    string requestName = JsonConvert.DeserializeObject<Dictionary<string, object>>(ack_pair["request_pair"].ToString())["device_name"].ToString(); 
                    string responseUUID = JsonConvert.DeserializeObject<Dictionary<string, object>>(ack_pair["response_pair"].ToString())["uuid"].ToString();
                    string responseName = JsonConvert.DeserializeObject<Dictionary<string, object>>(ack_pair["response_pair"].ToString())["device_name"].ToString();
                    // All four echoed values must match; a mismatch, or a non-zero Status, posts
                    // pairFail with the whole reply.
                    if (requestUUID == request_pairData["uuid"] && requestName == request_pairData["device_name"]
                        && responseUUID == response_pairData["uuid"].ToString() && responseName == response_pairData["device_name"].ToString())
                    {
                        // The device's uuid is stored only when a pairSuccess handler is attached;
                        // without one a successful pairing changes nothing.
                        if (pairSuccess!=null)
                        {
                            this.UUID= responseUUID;
                            pairSuccess(responseUUID, responseName);
                        }
                    }
                    else
                    {
                        Hashtable returnValue = new Hashtable();
                        returnValue.Add("Camera", this);
                        returnValue.Add("msg", returnInfo);
                        NSNotificationCenter.defaultCenter.postNotification("pairFail", this, returnValue);
                    }
                }
                else
                {
                    Hashtable returnValue = new Hashtable();
                    returnValue.Add("Camera", this);
                    returnValue.Add("msg", returnInfo);
                    NSNotificationCenter.defaultCenter.postNotification("pairFail", this, returnValue);
                }
            }
            catch (Exception) { }
        }
    }
}
