/*
 * Controls one USB camera model through vendor extension-unit requests sent by the native UVC_XU
 * function. Each request is a 16-byte buffer tagged with a node ID, a command ID and a get or set
 * mode. UpdateSelfInfoFast is the polling half: under _lockObject it reads button, exposure, white
 * balance, focus, rotation, zoom, filter, LED and audio status into one shared buffer and caches
 * the decoded values in fields. It posts NSNotificationCenter notifications when a value changes
 * or a button bit is set. The ICCamera overrides are the command half: several getters return
 * those cached fields, getRotate and getFrequency query the device, and setters build their own
 * buffers and post the matching notification on success. Several settings share one command, so
 * setters for filter, rotation or audio first fetch the other setting's current value, from the
 * device or a cached field, and send it back unchanged; the firmware version read in the
 * constructor picks between two bit layouts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using com.dormetro.windows.ToolKit;
using DirectShowLib;

namespace com.dormetro.windows.CameraKit
{
    /// <summary>
    /// Every device request in this class goes through UVC_XU with the same GUID and NodeID, and
    /// passes USB's vendor and product IDs and the encoded device path. A return of 0 is the only
    /// result treated as success.
    /// </summary>
    public class ICCameraVZR : ICIPEVOCamera
    {
        // XU: VZR
        public const int NodeID = 1;
        /// <summary>
        /// Command IDs select which extension-unit control a request addresses. Some carry more
        /// than one setting: CommandIDEffect holds both the filter code and the rotation bit, and
        /// CommandIDLED holds the light in byte 2 and audio in byte 3. CommandIDButtonStatus
        /// returns button and powerline bits when read but takes the button lock mask when written.
        /// </summary>
        public const int CommandIDLED = 1;
        public const int CommandIDForceFocus = 2;
        public const int CommandIDEffect = 3;
        public const int CommandIDFocusStatus = 4;
        public const int CommandIDWhitebalanceStatus = 5;
        public const int CommandIDExposureStatus = 6;
        public const int CommandIDFirmwareInfo = 7;
        public const int CommandIDButtonStatus = 8;
        public const int CommandIDZoomStatus = 9;
        /// <summary>
        /// Passed as the mode argument: 1 writes the buffer to the device, and 0 reads the device's
        /// reply back into the same buffer, whose bytes from index 2 onward are then decoded.
        /// </summary>
        public const int SetMode = 1;
        public const int GetMode = 0;
        /// <summary>
        /// Numeric firmware version, read once in the constructor. Below 2000 the effect byte uses
        /// a 3-bit filter code and bit 3 for rotation. From 2000 it uses DeviceFilterCode's 4-bit
        /// codes and bit 6, and from 2008 audio is also polled and set.
        /// </summary>
        private readonly int _firmwareVersion;
        /// <summary>
        /// Device path bytes in the system default encoding, built once and passed to every UVC_XU
        /// call along with the vendor and product IDs.
        /// </summary>
        private readonly byte[] _devicePathByte;
        /// <summary>
        /// Extension unit GUID, sent unchanged with every request.
        /// </summary>
        public readonly Guid UVCExtensionGuid = new Guid("E307E649-4618-A3FF-82FC-2D8B5F216773");
        /// <summary>
        /// Native handle shared by all UVC_XU calls of this instance and passed by reference, so
        /// whatever the native side stores in it is handed to later calls. UpdateDevice resets it
        /// to IntPtr.Zero.
        /// </summary>
        private IntPtr _deviceHandle = IntPtr.Zero;
        /// <summary>
        /// Time of the last button-lock push from the polling loop. Its default value lies far in
        /// the past, so the first poll that reaches the end of its try block calls
        /// LockDeviceButton.
        /// </summary>
        private DateTime _lastDateTime;
        /// <summary>
        /// Reusable notification payloads. Tables that are filled only when empty keep a single
        /// "Camera" entry, and the same Hashtable is posted every time. Tables that carry a value
        /// are cleared and refilled before each post, so a receiver that keeps a reference sees it
        /// change on the next post.
        /// </summary>
        private readonly Hashtable _postDeviceSwitchFilterData = new Hashtable();
        private readonly Hashtable _postZoomInData = new Hashtable();
        private readonly Hashtable _postZoomOutData = new Hashtable();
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
        private readonly Hashtable _postFilterChangedData = new Hashtable();
        private readonly Hashtable _postDeviceRotateData = new Hashtable();
        private readonly Hashtable _postAutoWhitebalanceChangedData = new Hashtable();
        private readonly Hashtable _postDeviceZoomLevelData = new Hashtable();
        private readonly Hashtable _postAudioStatusChangedData = new Hashtable();
        private bool _isAutoExposure;
        private bool _isAutoFocus = true;
        /// <summary>
        /// Edge detector for the hardware focus button. It is set when byte 2 bit 0 of the button
        /// reply first reads 1 and cleared when that bit reads 0, so holding the button posts
        /// DeviceFocusButtonPress once.
        /// </summary>
        private bool _isDeviceFocusButtonPress;
        private bool _isDeviceRotated;
        /// <summary>
        /// Set whenever CameraFrames is zero or less at the start of a poll. While it and
        /// isLockFilter are both true, each poll re-checks that the device filter still matches
        /// _filterType.
        /// </summary>
        private bool _isRestartStream;
        /// <summary>
        /// Cached exposure level, starting at 8. The poll accepts device values from 1 to 15 and
        /// posts only when the value differs, so a device already at 8 produces no first
        /// ExposureChanged.
        /// </summary>
        private short _exposureValue = 8;
        private int _whitebalanceValue;
        /// <summary>
        /// Last focus mode seen: 0 is single and 1 is continuous. Starting at -1 makes the first
        /// successful focus poll post one of the two mode notifications.
        /// </summary>
        private int _focusModeIndex = -1;
        private int _focusDistance;
        /// <summary>
        /// Counts polls during the restart re-check in which the device filter already matched
        /// _filterType; the counter step in UpdateSelfInfoFast shows when it ends the re-check.
        /// </summary>
        private int _checkFilterCount;
        /// <summary>
        /// Shared request and reply buffer for UpdateSelfInfoFast. Each query overwrites it with
        /// the device reply, so every block decodes its bytes before the next query reuses it.
        /// Bytes 0 and 1 are written once per poll, before the button query.
        /// </summary>
        private byte[] _pollingCommand = new byte[16];
        /// <summary>
        /// Scratch bytes used to assemble a 16-bit value from two reply bytes before
        /// BitConverter.ToInt32. Bytes 2 and 3 are zeroed each time, so only the low 16 bits count.
        /// </summary>
        private readonly byte[] _pollingResult = new byte[16];
        /// <summary>
        /// Only UpdateSelfInfoFast takes this lock. The get and set overrides run without it and
        /// allocate their own command buffers instead of using _pollingCommand.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// Rotate key state from the previous poll, so DeviceRotate from the key is posted only on
        /// the press edge.
        /// </summary>
        private bool isRotateKeyPress;
        /// <summary>
        /// Marks that a focus run was requested, either by the hardware button or by startFocus.
        /// Only while it is set does the focus poll turn bit 5 into DeviceFocusBegin and
        /// DeviceFocusEnd, and the end notification clears it.
        /// </summary>
        private bool _isFocusButtonPress;
        /// <summary>
        /// Per-button lock flags, refreshed each poll from the proxy's custom lock map.
        /// isLockFilter, isLockZoom and isLockRotate skip the matching status polls. isLockFilter
        /// also enables the restart re-check and makes setFilter leave the device alone.
        /// </summary>
        private bool isLockFilter;
        private bool isLockZoom;
        private bool isLockRotate;
        private bool isLockFocus;
        /// <summary>
        /// Light state from byte 2 of the LED reply. setLight does not change it; the next poll
        /// does.
        /// </summary>
        private bool _isLightAction;
        private bool _isAudioAction;
        /// <summary>
        /// Last powerline bit seen. Starting at -1 makes the first successful button poll post
        /// PowerlineFrequencyChanged.
        /// </summary>
        private int _powerlineFrequency = -1;
        /// <summary>
        /// Filter last applied to or seen on the device. setRotate sends it back together with the
        /// rotation bit, and the restart re-check restores it while the filter is locked.
        /// </summary>
        private ICCamera.FilterType _filterType;
        private short _deviceZoomLevel;
        /// <summary>
        /// Button lock mask last built by LockDeviceButton: 0x01 is filter, 0x02 zoom, 0x04 rotate
        /// and 0x08 focus, taken from the custom lock map keys.
        /// </summary>
        private byte _lockButtonByte;
        /// <summary>
        /// True between DeviceFocusBegin and DeviceFocusEnd. While it is set, the focus button edge
        /// is ignored and startFocus returns Failed.
        /// </summary>
        private bool _isFocusAction;

        /// <summary>
        /// Device is used right after the base constructor runs, so it must already be set.
        /// Convert.ToInt32 throws if the reported version is not an integer, which aborts
        /// construction. A null version string gives 0, which selects the older firmware paths.
        /// </summary>
        public ICCameraVZR(object device) : base(device)
        {
            _devicePathByte = System.Text.Encoding.Default.GetBytes(Device.DevicePath);

            // FirmwareVersion
            string version;
            getFirmwareVersion(out version);
            _firmwareVersion = Convert.ToInt32(version);

            SupportCapability[ICCamera.Capability.ManualAutoFocusMode] = true;
            SupportCapability[ICCamera.Capability.WhiteBalance] = true;
            SupportCapability[ICCamera.Capability.PowerlineFrequency] = false;
            SupportCapability[ICCamera.Capability.Light] = true;
            // Audio is advertised from firmware 2009 and custom device filters from 2000; the
            // other capability flags are fixed for this model.
            SupportCapability[ICCamera.Capability.Audio] = _firmwareVersion >= 2009;
            SupportCapability[ICCamera.Capability.DeviceFilter] = true;
            SupportCapability[ICCamera.Capability.DeviceRotation] = true;
            SupportCapability[ICCamera.Capability.DeviceZoomLevel] = true;
            SupportCapability[ICCamera.Capability.LockDeviceButton] = true;
            SupportCapability[ICCamera.Capability.DeviceCustomFilter] = _firmwareVersion >= 2000;

            // PrepareToDetach removes this observer. The callback clears the cached native handle
            // once this camera is no longer in the manager's list.
            NSNotificationCenter.defaultCenter.addNotificationObserver(
                "DeviceDetached", UpdateDevice);
        }

        public override string Model
        {
            get { return "DORMETRO VZ-R"; }
        }

        public override string ShortModel
        {
            get { return "VZ-R"; }
        }

        /// <summary>
        /// Reads the four characters after "pid_" in the device path, so a path containing
        /// "pid_1234&amp;" yields "1234". Without a Device it falls back to the base value. If
        /// "pid_" is absent, IndexOf returns -1 and the substring starts at index 3.
        /// </summary>
        public override string PID
        {
            get
            {
                return Device != null ? Device.DevicePath.Substring(Device.DevicePath.IndexOf("pid_") + 4, 4) : base.PID;
            }
        }

        /// <summary>
        /// Returns the position of device among the enumerated video input devices whose paths
        /// contain this camera's vendor and product IDs, counting matching entries only. With
        /// matches A, B and C in enumeration order and device C, the result is 2. If device is not
        /// among them the result is the number of matches, and with no video devices at all it is
        /// 0.
        /// </summary>
        private int CheckIndex(DsDevice device)
        {
            DsDevice[] systemCameras;
            var index = 0;
            systemCameras = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            if (systemCameras.Length <= 0)
                return index;
            for (var i = 0; i < systemCameras.Length; i++)
            {
                // The {0:X} format does not alter a string argument, so each pattern is just
                // "vid_" or "pid_" followed by the four ID characters. IndexOf is case-sensitive
                // here, and a match at position 0 does not count.
                if (systemCameras[i].DevicePath.IndexOf("vid" + string.Format(@"_{0:X}", Device.DevicePath.Substring(Device.DevicePath.IndexOf("vid_") + 4, 4))) > 0 &&
                    systemCameras[i].DevicePath.IndexOf("pid" + string.Format(@"_{0:X}", PID)) > 0)
                {
                    // An exact, case-sensitive comparison of the full path picks the requested
                    // device out of the matches.
                    if (string.Compare(systemCameras[i].DevicePath, device.DevicePath) == 0)
                        return index;

                    index++;
                }
            }

            return index;
        }

        /// <summary>
        /// Native extension-unit call. data serves as both request and reply: in GetMode the
        /// device's answer overwrites it, which is why the polling code decodes the same array it
        /// sent. It returns 0 on success, and callers catch any exception it throws.
        /// </summary>
        [DllImport("UVC_XU.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int UVC_XU(int vid, int pid, [MarshalAs(UnmanagedType.LPArray)] Byte[] devicePath, Guid guid, int node_id, int cmd_id, int mode, [MarshalAs(UnmanagedType.LPArray)] Byte[] data, int data_len, ref IntPtr deviceHandle);

        // Update Self Camera Information
        public override void UpdateSelfInfoFast()
        {
            // A CameraFrames value of zero or less starts the locked-filter re-check below. The
            // flag stays set until that re-check has counted enough matching polls.
            if (CameraFrames <= 0)
            {
                _isRestartStream = true;
            }

            // Holding one lock for the whole poll stops concurrent polls from interleaving on
            // _pollingCommand and the cached fields. Any exception that escapes the inner blocks
            // is swallowed by the outer catch, which ends the poll early.
            lock (_lockObject)
            {
                try
                {
                    // Calls the proxy's non-public GetCustomLockDeviceButton by reflection. The
                    // second array slot is its out parameter and holds the lock map after the
                    // call.
                    var getLockButton = ICCameraProxy.SharedProxy.GetType().GetMethod("GetCustomLockDeviceButton", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                    object[] getLockButtonArgs = { this, null };
                    getLockButton.Invoke(ICCameraProxy.SharedProxy, getLockButtonArgs);

                    if (getLockButtonArgs.Length != 0)
                    {
                        // The map is read as a Hashtable keyed "LockFilter", "LockZoom",
                        // "LockRotate" and "LockFocus". A missing key leaves the previous lock
                        // flag unchanged.
                        var lockableButtons = (Hashtable)getLockButtonArgs[1];
                        if (lockableButtons.ContainsKey("LockFilter"))
                        {
                            isLockFilter = Convert.ToBoolean(lockableButtons["LockFilter"]);
                        }
                        if (lockableButtons.ContainsKey("LockZoom"))
                        {
                            isLockZoom = Convert.ToBoolean(lockableButtons["LockZoom"]);
                        }
                        if (lockableButtons.ContainsKey("LockRotate"))
                        {
                            isLockRotate = Convert.ToBoolean(lockableButtons["LockRotate"]);
                        }
                        if (lockableButtons.ContainsKey("LockFocus"))
                        {
                            isLockFocus = Convert.ToBoolean(lockableButtons["LockFocus"]);
                        }
                    }

                    // While the filter is locked, the unlocked filter poll below is skipped. So
                    // after a restart the device filter is read back and pushed again if it no
                    // longer matches _filterType.
                    if(_isRestartStream && isLockFilter)
                    {
                        try
                        {
                            // get filter
                            if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDEffect, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                            {
                                ICCamera.FilterType type = ICCamera.FilterType.None;
                                // Older firmware keeps a 3-bit filter code in byte 2. Codes 0 to 5
                                // map as listed, and 6 or 7 fall back to None. For example, byte 2
                                // = 0x0B has rotation bit 3 set and code 3, giving BlackWhite.
                                if (_firmwareVersion < 2000)
                                {
                                    switch (_pollingCommand[2] & 0x07)
                                    {
                                        case 0: type = ICCamera.FilterType.None; break;
                                        case 1: type = ICCamera.FilterType.Invert; break;
                                        case 2: type = ICCamera.FilterType.YellowOnBlack; break;
                                        case 3: type = ICCamera.FilterType.BlackWhite; break;
                                        case 4: type = ICCamera.FilterType.InvertedBlackWhite; break;
                                        case 5: type = ICCamera.FilterType.Sepia; break;
                                    }
                                }
                                else
                                {
                                    // Newer firmware keeps a 4-bit code, compared with
                                    // DeviceFilterCode for each supported filter, so a code whose
                                    // filter is not in the list decodes as None. Each read of
                                    // supportedDeviceFilters re-runs its getter, which sends its
                                    // own device query into a separate buffer. For example, byte 2
                                    // = 0x49 gives code 9, which is Sepia if Sepia is supported.
                                    for (var i = 0; i < supportedDeviceFilters.Count; i++)
                                    {
                                        if ((_pollingCommand[2] & 0x0f) == DeviceFilterCode(supportedDeviceFilters[i]))
                                        {
                                            type = supportedDeviceFilters[i];
                                        }
                                    }
                                }

                                // setFilter writes to the device only when isLockFilter is false,
                                // so the flag is dropped around the call and restored afterwards.
                                if (_filterType != type)
                                {
                                    isLockFilter = false;
                                    setFilter(_filterType);
                                    isLockFilter = true;
                                }
                                else
                                {
                                    // The re-check ends on the 17th poll that finds the device
                                    // already matching. Matches raise the count from 0 to 16, and
                                    // the next match clears _isRestartStream and resets the count.
                                    // Mismatches do not reset the count.
                                    if (_checkFilterCount > 15)
                                    {
                                        _isRestartStream = false;
                                        _checkFilterCount = 0;
                                    }
                                    else
                                    {
                                        _checkFilterCount++;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Log payload: key "0" is the managed thread ID and key "1" the
                            // exception text, posted as a Logger notification only when logging is
                            // enabled. The other catch blocks use the same shape.
                            if (ICCameraManager.IsSupportLog)
                            {
                                var userInfo = new Hashtable
                                {
                                    { "0", System.Threading.Thread.CurrentThread.ManagedThreadId },
                                    { "1", e.ToString() }
                                };
                                NSNotificationCenter.defaultCenter.
                                    postNotification("Logger", this, userInfo);
                            }
                        }
                    }

                    // 8.1.4.3	USB + Button. 機器按鍵詢問
                    _pollingCommand[0] = 0x65;
                    _pollingCommand[1] = 0x60;
                    try
                    {
                        // Button status reply: byte 2 bit 0 is the focus button. In byte 3, bit 0
                        // is the filter switch, bit 1 zoom in, bit 5 zoom out, bit 6 the powerline
                        // frequency and bit 7 the rotate key. Exceptions in this block are
                        // swallowed without logging.
                        if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDButtonStatus, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            // DeviceFocusButtonPress is posted only on the press edge and not
                            // while a focus run is in progress. The press also marks auto focus on
                            // and arms _isFocusButtonPress, so the focus poll reports begin and
                            // end.
                            if ((_pollingCommand[2] & 0x01) == 1 && !_isDeviceFocusButtonPress && !_isFocusAction)
                            {
                                _isDeviceFocusButtonPress = true;
                                _isAutoFocus = true;
                                _isFocusButtonPress = true;
                                if (_postDeviceFocusButtonPressData.Count == 0)
                                    _postDeviceFocusButtonPressData.Add("Camera", this);

                                NSNotificationCenter.defaultCenter.postNotification("DeviceFocusButtonPress", this, _postDeviceFocusButtonPressData);
                            }
                            if ((_pollingCommand[2] & 0x01) == 0)
                            {
                                _isDeviceFocusButtonPress = false;
                            }
                            // The zoom and filter-switch bits are level-triggered. DeviceZoomIn,
                            // DeviceZoomOut and DeviceSwitchFilter are posted on every poll while
                            // their bit reads 1, not once per press.
                            if (((_pollingCommand[3] >> 1) & 0x01) == 1)
                            {
                                if (_postZoomInData.Count == 0)
                                    _postZoomInData.Add("Camera", this);
                                NSNotificationCenter.defaultCenter.postNotification(
                                    "DeviceZoomIn", this, _postZoomInData);
                            }
                            if (((_pollingCommand[3] >> 5) & 0x01) == 1)
                            {
                                if (_postZoomOutData.Count == 0)
                                    _postZoomOutData.Add("Camera", this);
                                NSNotificationCenter.defaultCenter.postNotification(
                                    "DeviceZoomOut", this, _postZoomOutData);
                            }
                            // The rotate key is edge-triggered: with the previous state held in
                            // isRotateKeyPress, DeviceRotate is posted only when the bit goes from
                            // 0 to 1. This payload is a new table each time rather than
                            // _postDeviceRotateData.
                            var isPress = false;
                            if (((_pollingCommand[3] >> 7) & 0x01) == 1)
                            {
                                isPress = true;
                            }
                            if (!isRotateKeyPress)
                            {
                                if (isPress)
                                {
                                    Hashtable rotateUserInfo = new Hashtable();
                                    rotateUserInfo.Add("Camera", this);
                                    NSNotificationCenter.defaultCenter.postNotification("DeviceRotate", this, rotateUserInfo);
                                }
                            }
                            isRotateKeyPress = isPress;
                            // Bit 6 of byte 3 becomes PowerlineFrequencyMode 0 or 1. getFrequency
                            // reads the same bit and maps 0 to 50 Hz and 1 to 60 Hz.
                            var powerlineFrequency = ((_pollingCommand[3] >> 6) & 0x01);
                            if (_powerlineFrequency != powerlineFrequency)
                            {
                                _powerlineFrequency = powerlineFrequency;
                                int powerlinefrequencyIndex = 0;
                                switch (powerlineFrequency)
                                {
                                    case 0:
                                        powerlinefrequencyIndex = 0;
                                        break;
                                    case 1:
                                        powerlinefrequencyIndex = 1;
                                        break;
                                }

                                if (_postPowerlineFrequencyData.Count > 0)
                                    _postPowerlineFrequencyData.Clear();
                                _postPowerlineFrequencyData.Add("Camera", this);
                                _postPowerlineFrequencyData.Add("PowerlineFrequencyMode", powerlinefrequencyIndex);
                                NSNotificationCenter.defaultCenter.postNotification(
                                    "PowerlineFrequencyChanged", this, _postPowerlineFrequencyData);
                            }
                            if (((_pollingCommand[3]) & 0x01) == 1)
                            {
                                if (_postDeviceSwitchFilterData.Count == 0)
                                    _postDeviceSwitchFilterData.Add("Camera", this);
                                NSNotificationCenter.defaultCenter.
                                    postNotification("DeviceSwitchFilter", this, _postDeviceSwitchFilterData);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // camera disConnected or timeout
                    }

                    // 8.1.4.8	USB + Exposure. 機器曝光詢問
                    try
                    {
                        // Exposure reply: the low nibble of byte 2 is the level. A change that
                        // stays within 1 to 15 is cached and posted, and a 0 is ignored.
                        if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDExposureStatus, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            const int maxExposure = 0x0f;
                            const int minExposure = 0x01;
                            var value = _pollingCommand[2] & 0x0f;
                            if (maxExposure >= value && value >= minExposure && _exposureValue != value)
                            {
                                _exposureValue = (short)value;
                                // A level reported by the device first turns auto exposure on,
                                // which writes the new level back with bit 7 clear. On success
                                // AutoExposureChanged is posted before ExposureChanged.
                                if (!_isAutoExposure)
                                {
                                    setAutoExposure(true);
                                }
                                if (_postExposureChangedData.Count > 0)
                                    _postExposureChangedData.Clear();
                                _postExposureChangedData.Add("Camera", this);
                                _postExposureChangedData.Add("ExposureValue", _exposureValue);
                                NSNotificationCenter.defaultCenter.postNotification(
                                    "ExposureChanged", this, _postExposureChangedData);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (ICCameraManager.IsSupportLog)
                        {
                            var userInfo = new Hashtable
                            {
                                { "0", System.Threading.Thread.CurrentThread.ManagedThreadId },
                                { "1", e.ToString() }
                            };
                            NSNotificationCenter.defaultCenter.
                                postNotification("Logger", this, userInfo);
                        }
                    }

                    // 8.1.4.7	USB + White Balance. 機器白平衡詢問
                    try
                    {
                        if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDWhitebalanceStatus, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            // White balance reply: bit 7 of byte 2 set means manual, so auto is
                            // off. The value has 15 bits, with byte 3 as the low byte and bits 0
                            // to 6 of byte 2 as the high byte.
                            if ((_pollingCommand[2] & 0x80) >> 7 == 1)
                                IsAutoWhiteBalance = false;
                            else
                                IsAutoWhiteBalance = true;

                            // Example: byte 2 = 0x85 and byte 3 = 0x10 give manual mode and a
                            // value of 0x0510 = 1296. BitConverter uses machine byte order, which
                            // is little-endian on x86 and x64, so index 0 is the low byte.
                            _pollingResult[0] = _pollingCommand[3];
                            _pollingResult[1] = (byte)(_pollingCommand[2] & 0x7f);
                            _pollingResult[2] = 0;
                            _pollingResult[3] = 0;
                            _whitebalanceValue = BitConverter.ToInt32(_pollingResult, 0);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // 8.1.4.6	USB + Focus. 機器對焦詢問
                    try
                    {
                        if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDFocusStatus, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            // Focus reply byte 2: bit 7 is auto focus on, bit 6 continuous mode,
                            // bit 5 focusing in progress, and bits 0 to 3 the high part of the
                            // distance. A switch to auto focus posts DeviceFocusButtonPress, and a
                            // switch to manual posts nothing.
                            var isAutoFocusOn = (_pollingCommand[2] & 0x80) >> 7 == 1;
                            if (_isAutoFocus != isAutoFocusOn)
                            {
                                _isAutoFocus = (_pollingCommand[2] & 0x80) >> 7 == 1;
                                if (_isAutoFocus)
                                {
                                    if (_postDeviceFocusButtonPressData.Count == 0)
                                        _postDeviceFocusButtonPressData.Add("Camera", this);
                                    NSNotificationCenter.defaultCenter.postNotification(
                                        "DeviceFocusButtonPress", this, _postDeviceFocusButtonPressData);
                                }
                            }
                            // Begin and end are reported only for a run started by the hardware
                            // button or by startFocus. When bit 5 rises, DeviceFocusBegin is
                            // posted once. When it falls, DeviceFocusEnd is posted and tracking
                            // stops until the next request.
                            if (_isFocusButtonPress)
                            {
                                if ((_pollingCommand[2] & 0x20) >> 5 == 1)
                                {
                                    if (!_isFocusAction)
                                    {
                                        if (_postFocusBeginData.Count == 0)
                                            _postFocusBeginData.Add("Camera", this);
                                        NSNotificationCenter.defaultCenter.postNotification(
                                            "DeviceFocusBegin", this, _postFocusBeginData);
                                        _isFocusAction = true;
                                    }
                                }
                                else
                                {
                                    if (_isFocusAction)
                                    {
                                        if (_postFocusEndData.Count == 0)
                                            _postFocusEndData.Add("Camera", this);
                                        NSNotificationCenter.defaultCenter.postNotification(
                                            "DeviceFocusEnd", this, _postFocusEndData);
                                        _isFocusAction = false;
                                        _isFocusButtonPress = false;
                                    }
                                }
                            }
                            // Bit 6 gives the mode index: 1 is continuous and 0 is single. A
                            // change posts DeviceContinuousFocus or DeviceSingleFocus.
                            // setAutoFocusMode does not update this field, so the poll after it
                            // sees the change and posts again.
                            var focusModeIndex = (_pollingCommand[2] & 0x40) >> 6 == 1 ? 1 : 0;
                            if (_focusModeIndex != focusModeIndex)
                            {
                                _focusModeIndex = focusModeIndex;
                                switch (_focusModeIndex)
                                {
                                    case 0:
                                        _postSingleFocusData.Clear();
                                        _postSingleFocusData.Add("Camera", this);
                                        NSNotificationCenter.defaultCenter.postNotification(
                                            "DeviceSingleFocus", this, _postSingleFocusData);
                                        break;
                                    case 1:
                                        _postContinuousFocusData.Clear();
                                        _postContinuousFocusData.Add("Camera", this);
                                        NSNotificationCenter.defaultCenter.postNotification(
                                            "DeviceContinuousFocus", this, _postContinuousFocusData);
                                        break;
                                }
                            }

                            // The distance has 12 bits: byte 3 is the low byte and the low nibble
                            // of byte 2 the high part. Example: byte 2 = 0x4A and byte 3 = 0x20
                            // give continuous mode, auto focus off, no run in progress and a
                            // distance of 0x0A20 = 2592.
                            _pollingResult[0] = _pollingCommand[3];
                            _pollingResult[1] = (byte)(_pollingCommand[2] & 0x0f);
                            _pollingResult[2] = 0;
                            _pollingResult[3] = 0;
                            _focusDistance = BitConverter.ToInt32(_pollingResult, 0);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // Rotate
                    if (!isLockRotate)
                    {
                        // 取得旋轉狀態
                        try
                        {
                            // Rotation is read from the effect reply: bit 3 on firmware below 2000
                            // and bit 6 from 2000. getRotate and setRotate also update
                            // _isDeviceRotated, so a change they have already recorded is not
                            // posted again here.
                            if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDEffect, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                            {
                                var isDeviceRotated = ((_pollingCommand[2] >> (_firmwareVersion < 2000 ? 3 : 6)) & 0x01) == 1;
                                if (_isDeviceRotated != isDeviceRotated)
                                {
                                    if (_postDeviceRotateData.Count == 0)
                                        _postDeviceRotateData.Add("Camera", this);
                                    NSNotificationCenter.defaultCenter.postNotification(
                                        "DeviceRotate", this, _postDeviceRotateData);
                                    _isDeviceRotated = isDeviceRotated;
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            if (ICCameraManager.IsSupportLog)
                            {
                                var userInfo = new Hashtable
                                {
                                    { "0", System.Threading.Thread.CurrentThread.ManagedThreadId },
                                    { "1", e.ToString() }
                                };
                                NSNotificationCenter.defaultCenter.
                                    postNotification("Logger", this, userInfo);
                            }
                        }
                    }
                    // Zoom
                    if (!isLockZoom)
                    {
                        // 取得zoom level
                        try
                        {
                            // Byte 2 of the zoom reply is the level, compared raw with the cached
                            // short. The ZoomLevel posted here is that byte, whereas setZoomLevel
                            // posts a short.
                            if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDZoomStatus, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                            {
                                if (_deviceZoomLevel != _pollingCommand[2])
                                {
                                    _deviceZoomLevel = _pollingCommand[2];
                                    Hashtable userInfo = new Hashtable
                                    {
                                        {"Camera", this},
                                        {"ZoomLevel", _pollingCommand[2]}
                                    };
                                    NSNotificationCenter.defaultCenter.
                                        postNotification("DeviceZoom", this, userInfo);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            if (ICCameraManager.IsSupportLog)
                            {
                                var userInfo = new Hashtable
                                {
                                    { "0", System.Threading.Thread.CurrentThread.ManagedThreadId },
                                    { "1", e.ToString() }
                                };
                                NSNotificationCenter.defaultCenter.
                                    postNotification("Logger", this, userInfo);
                            }
                        }
                    }
                    // Filter
                    if(!isLockFilter)
                    {
                        // 取得濾鏡狀態
                        try
                        {
                            // Unlocked filter poll: it decodes the effect reply the same way as
                            // the restart re-check. On a change it passes
                            // FilterController.DeviceControl to the proxy's non-public
                            // SetFilterTool, then caches the new filter and posts FilterChanged.
                            if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDEffect, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                            {
                                ICCamera.FilterType type = ICCamera.FilterType.None;
                                if (_firmwareVersion < 2000)
                                {
                                    switch (_pollingCommand[2] & 0x07)
                                    {
                                        case 0: type = ICCamera.FilterType.None; break;
                                        case 1: type = ICCamera.FilterType.Invert; break;
                                        case 2: type = ICCamera.FilterType.YellowOnBlack; break;
                                        case 3: type = ICCamera.FilterType.BlackWhite; break;
                                        case 4: type = ICCamera.FilterType.InvertedBlackWhite; break;
                                        case 5: type = ICCamera.FilterType.Sepia; break;
                                    }
                                }
                                else
                                {
                                    for (var i = 0; i < supportedDeviceFilters.Count; i++)
                                    {
                                        if ((_pollingCommand[2] & 0x0f) == DeviceFilterCode(supportedDeviceFilters[i]))
                                        {
                                            type = supportedDeviceFilters[i];
                                        }
                                    }
                                }

                                if (_filterType != type)
                                {
                                    var setFilterTool = ICCameraProxy.SharedProxy.GetType().GetMethod("SetFilterTool", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                                    object[] parameters = { this, ICCamera.FilterController.DeviceControl };
                                    setFilterTool.Invoke(ICCameraProxy.SharedProxy, parameters);
                                    _filterType = type;
                                    Hashtable userInfo = new Hashtable()
                                    {
                                        {"Camera", this},
                                        {"FilterType", type}
                                    };
                                    NSNotificationCenter.defaultCenter.
                                        postNotification("FilterChanged", this, userInfo);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            if (ICCameraManager.IsSupportLog)
                            {
                                var userInfo = new Hashtable
                                {
                                    { "0", System.Threading.Thread.CurrentThread.ManagedThreadId },
                                    { "1", e.ToString() }
                                };
                                NSNotificationCenter.defaultCenter.
                                    postNotification("Logger", this, userInfo);
                            }
                        }
                    }

                    // 8.1.4.1	USB + LED. Camera LED狀態詢問
                    try
                    {
                        // LED reply: byte 2 equal to 1 means the light is on, and any other value
                        // means off. LightStatusChanged is posted only on a change, including
                        // changes made through setLight.
                        if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDLED, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            var lightStatus = _pollingCommand[2] == 1;
                            if (_isLightAction != lightStatus)
                            {
                                _isLightAction = lightStatus;
                                if (_postLightStatusChangedData.Count > 0)
                                    _postLightStatusChangedData.Clear();
                                _postLightStatusChangedData.Add("Camera", this);
                                _postLightStatusChangedData.Add("LightStatus", _isLightAction);
                                NSNotificationCenter.defaultCenter.postNotification(
                                    "LightStatusChanged", this, _postLightStatusChangedData);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (ICCameraManager.IsSupportLog)
                        {
                            var userInfo = new Hashtable
                            {
                                { "0", System.Threading.Thread.CurrentThread.ManagedThreadId },
                                { "1", e.ToString() }
                            };
                            NSNotificationCenter.defaultCenter.
                                postNotification("Logger", this, userInfo);
                        }
                    }

                    // Audio
                    if (_firmwareVersion >= 2008)
                    {
                        // 取得mic狀態
                        try
                        {
                            // From firmware 2008 the LED command is read a second time, and byte 3
                            // equal to 1 means audio is on.
                            if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDLED, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                            {
                                var audioStatus = _pollingCommand[3] == 1;
                                if (_isAudioAction != audioStatus)
                                {
                                    _isAudioAction = audioStatus;
                                    if (_postAudioStatusChangedData.Count > 0)
                                        _postAudioStatusChangedData.Clear();
                                    _postAudioStatusChangedData.Add("Camera", this);
                                    _postAudioStatusChangedData.Add("AudioStatus", _isAudioAction);
                                    NSNotificationCenter.defaultCenter.postNotification(
                                        "AudioStatusChanged", this, _postAudioStatusChangedData);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            if (ICCameraManager.IsSupportLog)
                            {
                                var userInfo = new Hashtable
                                {
                                    { "0", System.Threading.Thread.CurrentThread.ManagedThreadId },
                                    { "1", e.ToString() }
                                };
                                NSNotificationCenter.defaultCenter.
                                    postNotification("Logger", this, userInfo);
                            }
                        }
                    }

                    // The lock mask is pushed again whenever 8 seconds or more have passed on the
                    // local clock. The first poll pushes at once because _lastDateTime starts at
                    // its default value.
                    var dateTimeNow = DateTime.Now;
                    if ((dateTimeNow - _lastDateTime).TotalSeconds >= 8)
                    {
                        LockDeviceButton();
                        _lastDateTime = dateTimeNow;
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        #region ICCameraInterface

        /// <summary>
        /// Returns the cached flag. setAutoExposure sets it on success, and setExposure sets it
        /// before sending; it is not read from the device.
        /// </summary>
        public override ICCamera.CommandReturnValue getAutoExposure(out bool value)
        {
            value = _isAutoExposure;

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Bit 7 of byte 2 clear means auto and set means manual, with the cached exposure in the
        /// low nibble. With level 8, true sends 0x08 and false sends 0x88. On success the flag is
        /// updated and AutoExposureChanged is posted.
        /// </summary>
        public override ICCamera.CommandReturnValue setAutoExposure(bool value)
        {
            var command = new byte[16];
            command[0] = 0x65;
            command[1] = 0x60;
            var bit7 = value ? 0 : 1;
            command[2] = (byte)(bit7 << 7 | _exposureValue & 0x0f);

            if (USB != null)
            {
                if (UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDExposureStatus, SetMode, command, command.Length, ref _deviceHandle) == 0)
                {
                    _isAutoExposure = value;
                    Hashtable userInfo = new Hashtable()
                    {
                        {"Camera", this},
                        {"AutoExposureStatus", value}
                    };
                    NSNotificationCenter.defaultCenter.
                        postNotification("AutoExposureChanged", this, userInfo);
                }
                else if (ICCameraManager.IsSupportLog)
                {
                    var userInfo = new Hashtable();
                    userInfo.Add("0", System.Threading.Thread.CurrentThread.ManagedThreadId);
                    userInfo.Add("1", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber());
                    userInfo.Add("2", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
                    userInfo.Add("3", new System.Diagnostics.StackTrace(true).GetFrame(0).GetMethod().Name);
                    userInfo.Add("4", new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
                    userInfo.Add("5", string.Format("SetAutoExposure fail!!"));
                }
            }

            // Successed is returned whether or not the request reached the device.
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Range values come from the base class. Current returns the level cached by the poll or
        /// by setExposure, and any other type gives 0.
        /// </summary>
        public override ICCamera.CommandReturnValue getExposure(out short value, ICCamera.PropertyValueType type)
        {
            switch (type)
            {
                case ICCamera.PropertyValueType.Minimum:
                case ICCamera.PropertyValueType.Maximum:
                case ICCamera.PropertyValueType.Delta:
                case ICCamera.PropertyValueType.Default:
                    return base.getExposure(out value, type);
                case ICCamera.PropertyValueType.Current:
                    value = _exposureValue;
                    break;
                default:
                    value = 0;
                    break;
            }

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Sends the level with bit 7 clear, the same layout setAutoExposure uses for auto mode, so
        /// only the low four bits reach the device: a level of 12 sends 0x0C. On success the level
        /// is cached and ExposureChanged is posted, and Successed is returned either way.
        /// </summary>
        public override ICCamera.CommandReturnValue setExposure(short value)
        {
            _isAutoExposure = true;
            var command = new byte[16];
            command[0] = 0x65;
            command[1] = 0x60;
            var bit7 = 0;
            command[2] = (byte)(bit7 << 7 | value & 0x0f);

            if (USB != null)
            {
                if (UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDExposureStatus, SetMode, command, command.Length, ref _deviceHandle) == 0)
                {
                    _exposureValue = value;
                    Hashtable userInfo = new Hashtable()
                    {
                        {"Camera", this},
                        {"ExposureValue", value}
                    };
                    NSNotificationCenter.defaultCenter.
                        postNotification("ExposureChanged", this, userInfo);
                }
                else if (ICCameraManager.IsSupportLog)
                {
                    var userInfo = new Hashtable();
                    userInfo.Add("0", System.Threading.Thread.CurrentThread.ManagedThreadId);
                    userInfo.Add("1", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber());
                    userInfo.Add("2", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
                    userInfo.Add("3", new System.Diagnostics.StackTrace(true).GetFrame(0).GetMethod().Name);
                    userInfo.Add("4", new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
                    userInfo.Add("5", string.Format("SetExposure fail!!"));
                }
            }

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Current and any type not listed return the 15-bit value cached by the last white balance
        /// poll, cast to short. Range values come from the base class.
        /// </summary>
        public override ICCamera.CommandReturnValue getWhiteBalance(out short value, ICCamera.PropertyValueType type)
        {
            switch (type)
            {
                case ICCamera.PropertyValueType.Minimum:
                case ICCamera.PropertyValueType.Maximum:
                case ICCamera.PropertyValueType.Delta:
                case ICCamera.PropertyValueType.Default:
                    return base.getWhiteBalance(out value, type);
                case ICCamera.PropertyValueType.Current:
                default:
                    value = (short)_whitebalanceValue;
                    break;
            }

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Current and any type not listed return the 12-bit distance cached by the last focus
        /// poll, cast to short. Range values come from the base class.
        /// </summary>
        public override ICCamera.CommandReturnValue getFocus(out short value, ICCamera.PropertyValueType type)
        {
            switch (type)
            {
                case ICCamera.PropertyValueType.Minimum:
                case ICCamera.PropertyValueType.Maximum:
                case ICCamera.PropertyValueType.Delta:
                case ICCamera.PropertyValueType.Default:
                    return base.getFocus(out value, type);
                case ICCamera.PropertyValueType.Current:
                default:
                    value = (short)_focusDistance;
                    break;
            }

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Casts the polled mode index directly. Before the first successful focus poll the index
        /// is -1.
        /// </summary>
        public override ICCamera.CommandReturnValue getAutoFocusMode(out ICCamera.AutoFocusMode value)
        {
            value = (ICCamera.AutoFocusMode)_focusModeIndex;

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Single sends 0 and Continuous sends 1 in byte 2, and any other mode returns Failed
        /// without a request. On device success the mode notification is posted; a failure or an
        /// exception still returns Successed.
        /// </summary>
        public override ICCamera.CommandReturnValue setAutoFocusMode(ICCamera.AutoFocusMode value)
        {
            var command = new byte[16];
            command[0] = 0x65;
            command[1] = 0x60;

            switch (value)
            {
                case ICCamera.AutoFocusMode.Single:
                    command[2] = 0;
                    break;
                case ICCamera.AutoFocusMode.Continuous:
                    command[2] = 1;
                    break;
                default:
                    return ICCamera.CommandReturnValue.Failed;
            }

            try
            {
                if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDFocusStatus, SetMode, command, command.Length, ref _deviceHandle) == 0)
                {
                    switch (value)
                    {
                        case ICCamera.AutoFocusMode.Single:
                            var userInfo1 = new Hashtable()
                            {
                                {"Camera", this}
                            };
                            NSNotificationCenter.defaultCenter.
                                postNotification("DeviceSingleFocus", this, userInfo1);
                            break;
                        case ICCamera.AutoFocusMode.Continuous:
                            var userInfo2 = new Hashtable()
                            {
                                {"Camera", this}
                            };
                            NSNotificationCenter.defaultCenter.
                                postNotification("DeviceContinuousFocus", this, userInfo2);

                            break;
                    }
                }
            }
            catch (Exception)
            {
            }

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Starts a focus run by writing 0xaf to the ForceFocus command and arms
        /// _isFocusButtonPress, so the poll reports DeviceFocusBegin and DeviceFocusEnd. It returns
        /// Failed while a run is in progress, without USB, or when the call fails or throws. In the
        /// last two cases _isFocusButtonPress stays armed.
        /// </summary>
        public override ICCamera.CommandReturnValue startFocus()
        {
            if (!_isFocusAction)
            {
                var commandByte = new byte[16];
                commandByte[0] = 0x65;
                commandByte[1] = 0x60;
                commandByte[2] = 0xaf;
                _isFocusButtonPress = true;

                try
                {
                    if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDForceFocus, SetMode, commandByte, commandByte.Length, ref _deviceHandle) == 0)
                    {
                        return ICCamera.CommandReturnValue.Successed;
                    }
                }
                catch (Exception)
                {
                }
            }

            return ICCamera.CommandReturnValue.Failed;
        }

        public override ICCamera.CommandReturnValue getLight(out bool value)
        {
            value = _isLightAction;

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Writes 1 or 0 in byte 2 and posts LightStatusChanged on success. _isLightAction is left
        /// for the next poll to update, and Successed is returned either way.
        /// </summary>
        public override ICCamera.CommandReturnValue setLight(bool value)
        {
            var commandByte = new byte[16];
            commandByte[0] = 0x65;
            commandByte[1] = 0x60;
            commandByte[2] = value ? (byte)1 : (byte)0;
            try
            {
                if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDLED, SetMode, commandByte, commandByte.Length, ref _deviceHandle) == 0)
                {
                    Hashtable userInfo = new Hashtable()
                            {
                                {"Camera", this},
                                {"LightStatus", value}
                            };
                    NSNotificationCenter.defaultCenter.
                        postNotification("LightStatusChanged", this, userInfo);
                }
            }
            catch (Exception)
            {
            }

            return ICCamera.CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue getAudio(out bool value)
        {
            value = _isAudioAction;

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Audio shares the LED command, and setLight uses byte 2 of it for the light. So the
        /// cached light state is copied into byte 2 and sent back unchanged, and byte 3 carries
        /// 0x07 when value is true or 0x06 when false. Below firmware 2008 nothing is sent, and
        /// Successed is returned.
        /// </summary>
        public override ICCamera.CommandReturnValue setAudio(bool value)
        {
            // Audio
            if (_firmwareVersion >= 2008)
            {
                var commandByte = new byte[16];
                commandByte[0] = 0x65;
                commandByte[1] = 0x60;
                var isLightAction = false;
                // getLight returns the value cached by the last poll, so a light change made since
                // that poll is not reflected here.
                getLight(out isLightAction);
                commandByte[2] = isLightAction ? (byte)1 : (byte)0;
                commandByte[3] = value ? (byte)0x07 : (byte)0x06;
                try
                {
                    if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDLED, SetMode, commandByte, commandByte.Length, ref _deviceHandle) == 0)
                    {
                        Hashtable userInfo = new Hashtable()
                            {
                                {"Camera", this},
                                {"AudioStatus", value}
                            };
                        NSNotificationCenter.defaultCenter.
                            postNotification("AudioStatusChanged", this, userInfo);
                    }
                }
                catch (Exception)
                {
                }
            }

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Builds the device filter list on each read. Starting from the base list it adds None,
        /// then either the five fixed filters of older firmware or the set read from the device.
        /// Filters whose bit is 1 are added and those whose bit is 0 are removed. On newer firmware
        /// every read is a device query.
        /// </summary>
        public override List<ICCamera.FilterType> supportedDeviceFilters
        {
            get
            {
                // Entries are added to and removed from the list that the base property returns.
                var types = base.supportedDeviceFilters;
                if (!types.Contains(ICCamera.FilterType.None))
                {
                    types.Add(ICCamera.FilterType.None);
                }
                if (_firmwareVersion < 2000)
                {
                    if (!types.Contains(ICCamera.FilterType.Invert))
                    {
                        types.Add(ICCamera.FilterType.Invert);
                    }
                    if (!types.Contains(ICCamera.FilterType.YellowOnBlack))
                    {
                        types.Add(ICCamera.FilterType.YellowOnBlack);
                    }
                    if (!types.Contains(ICCamera.FilterType.BlackWhite))
                    {
                        types.Add(ICCamera.FilterType.BlackWhite);
                    }
                    if (!types.Contains(ICCamera.FilterType.InvertedBlackWhite))
                    {
                        types.Add(ICCamera.FilterType.InvertedBlackWhite);
                    }
                    if (!types.Contains(ICCamera.FilterType.Sepia))
                    {
                        types.Add(ICCamera.FilterType.Sepia);
                    }
                }
                else
                {
                    try
                    {
                        // Uses its own buffer, so a read made from inside UpdateSelfInfoFast
                        // leaves _pollingCommand untouched. If the query fails or throws, the list
                        // keeps the base entries plus None.
                        var blank = new byte[16];
                        blank[0] = 0x65;
                        blank[1] = 0x60;
                        if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDEffect, GetMode, blank, blank.Length, ref _deviceHandle) == 0)
                        {
                            // Byte 4 then byte 3 are written as a 16-character binary string, so
                            // the last character is bit 0 of byte 3, and filters.Length - 1 - i
                            // turns a string index back into a bit number from 0 to 15. Only bits
                            // 0 to 8 are mapped, which is the layout setCustomDeviceFilter writes.
                            var filters = String.Format("{0}{1}",
                                Convert.ToString(blank[4], 2).PadLeft(8, '0'),
                                Convert.ToString(blank[3], 2).PadLeft(8, '0'));

                            for (var i = filters.Length - 1; i >= 0; i--)
                            {
                                if (filters.Substring(i, 1) == "1")
                                {
                                    // Bit order: 0 BlackWhite, 1 InvertedBlackWhite, 2 RedOnBlack,
                                    // 3 YellowOnBlack, 4 YellowOnBlue, 5 WhiteOnBlue, 6 Invert, 7
                                    // Grayscale, 8 Sepia. For example, byte 3 = 0x41 and byte 4 =
                                    // 0x01 give "0000000101000001", so BlackWhite, Invert and
                                    // Sepia are added and the other six are removed.
                                    switch (filters.Length - 1 - i)
                                    {
                                        case 0:
                                            if (!types.Contains(ICCamera.FilterType.BlackWhite))
                                            {
                                                types.Add(ICCamera.FilterType.BlackWhite);
                                            }
                                            break;
                                        case 1:
                                            if (!types.Contains(ICCamera.FilterType.InvertedBlackWhite))
                                            {
                                                types.Add(ICCamera.FilterType.InvertedBlackWhite);
                                            }
                                            break;
                                        case 2:
                                            if (!types.Contains(ICCamera.FilterType.RedOnBlack))
                                            {
                                                types.Add(ICCamera.FilterType.RedOnBlack);
                                            }
                                            break;
                                        case 3:
                                            if (!types.Contains(ICCamera.FilterType.YellowOnBlack))
                                            {
                                                types.Add(ICCamera.FilterType.YellowOnBlack);
                                            }
                                            break;
                                        case 4:
                                            if (!types.Contains(ICCamera.FilterType.YellowOnBlue))
                                            {
                                                types.Add(ICCamera.FilterType.YellowOnBlue);
                                            }
                                            break;
                                        case 5:
                                            if (!types.Contains(ICCamera.FilterType.WhiteOnBlue))
                                            {
                                                types.Add(ICCamera.FilterType.WhiteOnBlue);
                                            }
                                            break;
                                        case 6:
                                            if (!types.Contains(ICCamera.FilterType.Invert))
                                            {
                                                types.Add(ICCamera.FilterType.Invert);
                                            }
                                            break;
                                        case 7:
                                            if (!types.Contains(ICCamera.FilterType.Grayscale))
                                            {
                                                types.Add(ICCamera.FilterType.Grayscale);
                                            }
                                            break;
                                        case 8:
                                            if (!types.Contains(ICCamera.FilterType.Sepia))
                                            {
                                                types.Add(ICCamera.FilterType.Sepia);
                                            }
                                            break;
                                    }
                                }
                                else
                                {
                                    // A 0 bit removes the filter even if the base list supplied
                                    // it, so for these nine filters the device mask takes
                                    // precedence over the base class.
                                    switch (filters.Length - 1 - i)
                                    {
                                        case 0:
                                            if (types.Contains(ICCamera.FilterType.BlackWhite))
                                            {
                                                types.Remove(ICCamera.FilterType.BlackWhite);
                                            }
                                            break;
                                        case 1:
                                            if (types.Contains(ICCamera.FilterType.InvertedBlackWhite))
                                            {
                                                types.Remove(ICCamera.FilterType.InvertedBlackWhite);
                                            }
                                            break;
                                        case 2:
                                            if (types.Contains(ICCamera.FilterType.RedOnBlack))
                                            {
                                                types.Remove(ICCamera.FilterType.RedOnBlack);
                                            }
                                            break;
                                        case 3:
                                            if (types.Contains(ICCamera.FilterType.YellowOnBlack))
                                            {
                                                types.Remove(ICCamera.FilterType.YellowOnBlack);
                                            }
                                            break;
                                        case 4:
                                            if (types.Contains(ICCamera.FilterType.YellowOnBlue))
                                            {
                                                types.Remove(ICCamera.FilterType.YellowOnBlue);
                                            }
                                            break;
                                        case 5:
                                            if (types.Contains(ICCamera.FilterType.WhiteOnBlue))
                                            {
                                                types.Remove(ICCamera.FilterType.WhiteOnBlue);
                                            }
                                            break;
                                        case 6:
                                            if (types.Contains(ICCamera.FilterType.Invert))
                                            {
                                                types.Remove(ICCamera.FilterType.Invert);
                                            }
                                            break;
                                        case 7:
                                            if (types.Contains(ICCamera.FilterType.Grayscale))
                                            {
                                                types.Remove(ICCamera.FilterType.Grayscale);
                                            }
                                            break;
                                        case 8:
                                            if (types.Contains(ICCamera.FilterType.Sepia))
                                            {
                                                types.Remove(ICCamera.FilterType.Sepia);
                                            }
                                            break;
                                    }
                                }
                            }
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }

                return types;
            }
        }

        /// <summary>
        /// While isLockFilter is set, only the base class is told and Successed is returned,
        /// leaving the device filter alone. Otherwise byte 2 combines the device's current rotation
        /// bit, read by getRotate, with the filter code, so changing the filter keeps the rotation.
        /// </summary>
        public override ICCamera.CommandReturnValue setFilter(ICCamera.FilterType value)
        {
            if (isLockFilter)
            {
                base.setFilter(value);
                return ICCamera.CommandReturnValue.Successed;
            }

            var commandByte = new byte[16];
            commandByte[0] = 0x65;
            commandByte[1] = 0x60;

            var isRotate = false;
            // getRotate makes its own device read. If that read fails, rotation is treated as off
            // and the bit is not set.
            getRotate(out isRotate);
            if (isRotate)
            {
                if (_firmwareVersion < 2000)
                {
                    commandByte[2] |= 0x08;
                }
                else
                {
                    commandByte[2] |= 0x40;
                }
            }
            else
            {
                commandByte[2] |= 0x00;
            }

            // Older firmware codes are Invert 1, YellowOnBlack 2, BlackWhite 3, InvertedBlackWhite
            // 4 and Sepia 5; None and other types add nothing. For example, rotated Sepia gives
            // 0x08 | 0x05 = 0x0D.
            if (_firmwareVersion < 2000)
            {
                switch (value)
                {
                    case ICCamera.FilterType.Invert: commandByte[2] |= 0x01; break;
                    case ICCamera.FilterType.YellowOnBlack: commandByte[2] |= 0x02; break;
                    case ICCamera.FilterType.BlackWhite: commandByte[2] |= 0x03; break;
                    case ICCamera.FilterType.InvertedBlackWhite: commandByte[2] |= 0x04; break;
                    case ICCamera.FilterType.Sepia: commandByte[2] |= 0x05; break;
                }
            }
            else
            {
                // Newer firmware uses DeviceFilterCode. The 0 for None and the -1 for unknown
                // types both leave only the rotation bit. For example, rotated Sepia gives 0x40 |
                // 0x09 = 0x49.
                int filterCode = DeviceFilterCode(value);
                if (filterCode > 0)
                {
                    commandByte[2] |= (byte)filterCode;
                }
            }

            try
            {
                // On success the filter is cached and FilterChanged is posted; the cache also
                // stops the poll from reporting the same change. A failure or an exception returns
                // Failed.
                if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDEffect, SetMode, commandByte, commandByte.Length, ref _deviceHandle) == 0)
                {
                    _filterType = value;
                    Hashtable userInfo = new Hashtable()
                    {
                        {"Camera", this},
                        {"FilterType", value}
                    };
                    NSNotificationCenter.defaultCenter.
                        postNotification("FilterChanged", this, userInfo);
                    return ICCamera.CommandReturnValue.Successed;
                }
            }
            catch (Exception)
            {
            }

            return ICCamera.CommandReturnValue.Failed;
        }

        /// <summary>
        /// 4-bit filter codes for firmware 2000 and later, used to build and decode byte 2 of the
        /// effect command. Older firmware numbers filters differently: Invert is 1 there and 7
        /// here. The -1 marks a type with no code, so it never equals a decoded nibble.
        /// </summary>
        private static int DeviceFilterCode(ICCamera.FilterType type)
        {
            switch (type)
            {
                case ICCamera.FilterType.None: return 0x00;
                case ICCamera.FilterType.BlackWhite: return 0x01;
                case ICCamera.FilterType.InvertedBlackWhite: return 0x02;
                case ICCamera.FilterType.RedOnBlack: return 0x03;
                case ICCamera.FilterType.YellowOnBlack: return 0x04;
                case ICCamera.FilterType.YellowOnBlue: return 0x05;
                case ICCamera.FilterType.WhiteOnBlue: return 0x06;
                case ICCamera.FilterType.Invert: return 0x07;
                case ICCamera.FilterType.Grayscale: return 0x08;
                case ICCamera.FilterType.Sepia: return 0x09;
                default: return -1;
            }
        }

        /// <summary>
        /// Selects which part of the shared effect byte VideoStatus fills in when it prepares a
        /// command.
        /// </summary>
        private enum VideoType
        {
            Filter = 0,
            Rotate = 1,
        }

        /// <summary>
        /// Builds a 16-byte effect command whose byte 2 carries the setting the caller is not
        /// changing. For Filter it holds the device's rotation bit, read by getRotate; for Rotate
        /// it holds the code of the cached _filterType. The caller then ORs in its own bits.
        /// </summary>
        private void VideoStatus(VideoType type, out byte[] command)
        {
            //[0] [1]   [2]    [3]    [4]   [5]   [6]
            //0x65,0x60,0x00,  0x00,  0x00, 0x00, 0x00

            command = new byte[16];
            command[0] = 0x65;
            command[1] = 0x60;
            command[2] = 0x00;
            //Filter
            switch (type)
            {
                case VideoType.Filter:
                    {
                        //default
                        bool isRotate = false;
                        getRotate(out isRotate);
                        if (isRotate)
                        {
                            if (_firmwareVersion < 2000)
                            {
                                command[2] = 0x08;
                            }
                            else
                            {
                                command[2] = 0x40;
                            }
                        }
                        else
                        {
                            command[2] = 0x00;
                        }
                        break;
                    }
                // The filter codes here repeat those in setFilter and DeviceFilterCode. Byte 2
                // starts at 0, so |= acts as plain assignment. For example, on newer firmware with
                // Grayscale cached it becomes 0x08.
                case VideoType.Rotate:
                    {
                        //rotate
                        if (_firmwareVersion < 2000)
                        {
                            switch (_filterType)
                            {
                                case ICCamera.FilterType.None:
                                    {
                                        command[2] = 0x00;
                                        break;
                                    }
                                case ICCamera.FilterType.BlackWhite:
                                    {
                                        command[2] = 0x03;
                                        break;
                                    }
                                case ICCamera.FilterType.InvertedBlackWhite:
                                    {
                                        command[2] = 0x04;
                                        break;
                                    }
                                case ICCamera.FilterType.YellowOnBlack:
                                    {
                                        command[2] = 0x02;
                                        break;
                                    }
                                case ICCamera.FilterType.Invert:
                                    {
                                        command[2] = 0x01;
                                        break;
                                    }
                                case ICCamera.FilterType.Sepia:
                                    {
                                        command[2] = 0x05;
                                        break;
                                    }
                            }
                        }
                        else
                        {
                            switch (_filterType)
                            {
                                case ICCamera.FilterType.None:
                                    {
                                        command[2] &= 0x00;
                                        break;
                                    }
                                case ICCamera.FilterType.BlackWhite:
                                    {
                                        command[2] |= 0x01;
                                        break;
                                    }
                                case ICCamera.FilterType.InvertedBlackWhite:
                                    {
                                        command[2] |= 0x02;
                                        break;
                                    }
                                case ICCamera.FilterType.RedOnBlack:
                                    {
                                        command[2] |= 0x03;
                                        break;
                                    }
                                case ICCamera.FilterType.YellowOnBlack:
                                    {
                                        command[2] |= 0x04;
                                        break;
                                    }
                                case ICCamera.FilterType.YellowOnBlue:
                                    {
                                        command[2] |= 0x05;
                                        break;
                                    }
                                case ICCamera.FilterType.WhiteOnBlue:
                                    {
                                        command[2] |= 0x06;
                                        break;
                                    }
                                case ICCamera.FilterType.Invert:
                                    {
                                        command[2] |= 0x07;
                                        break;
                                   }
                                case ICCamera.FilterType.Grayscale:
                                    {
                                        command[2] |= 0x08;
                                        break;
                                    }
                                case ICCamera.FilterType.Sepia:
                                    {
                                        command[2] |= 0x09;
                                        break;
                                    }
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Sends the set of filters the device should offer. Byte 2 keeps the rotation bit and
        /// gains 0x80, and bytes 3 and 4 get one bit per filter, in the order
        /// supportedDeviceFilters decodes. For example, BlackWhite, Invert and Sepia on newer
        /// firmware, unrotated, give 0x80, 0x41 and 0x01.
        /// </summary>
        public override ICCamera.CommandReturnValue setCustomDeviceFilter(List<ICCamera.FilterType> filters)
        {
            var isValid = false;
            double buffInt = 0;
            byte[] command = new byte[16];
            // VideoStatus replaces the array allocated above with a new one that already carries
            // the two leading bytes and the rotation bit.
            VideoStatus(VideoType.Filter, out command);
            // None and other types have no bit and are skipped. buffInt sums the same powers of
            // two that the bytes receive.
            if (filters.Contains(ICCamera.FilterType.BlackWhite))
            {
                command[3] |= 0x01;
                buffInt += Math.Pow(2, 0);
                isValid = true;
            }
            if (filters.Contains(ICCamera.FilterType.InvertedBlackWhite))
            {
                command[3] |= 0x02;
                buffInt += Math.Pow(2, 1);
                isValid = true;
            }
            if (filters.Contains(ICCamera.FilterType.RedOnBlack))
            {
                command[3] |= 0x04;
                buffInt += Math.Pow(2, 2);
                isValid = true;
            }
            if (filters.Contains(ICCamera.FilterType.YellowOnBlack))
            {
                command[3] |= 0x08;
                buffInt += Math.Pow(2, 3);
                isValid = true;
            }
            if (filters.Contains(ICCamera.FilterType.YellowOnBlue))
            {
                command[3] |= 0x10;
                buffInt += Math.Pow(2, 4);
                isValid = true;
            }
            if (filters.Contains(ICCamera.FilterType.WhiteOnBlue))
            {
                command[3] |= 0x20;
                buffInt += Math.Pow(2, 5);
                isValid = true;
            }
            if (filters.Contains(ICCamera.FilterType.Invert))
            {
                command[3] |= 0x40;
                buffInt += Math.Pow(2, 6);
                isValid = true;
            }
            if (filters.Contains(ICCamera.FilterType.Grayscale))
            {
                command[3] |= 0x80;
                buffInt += Math.Pow(2, 7);
                isValid = true;
            }
            if (filters.Contains(ICCamera.FilterType.Sepia))
            {
                command[4] |= 0x01;
                buffInt += Math.Pow(2, 8);
                isValid = true;
            }
            // A request is sent only for a list with at least one mapped filter. On success
            // FilterListChanged is posted and the list is returned untouched.
            if (isValid == true)
            {
                command[2] |= 0x80;//custom mode
                try
                {
                    if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDEffect, SetMode, command, command.Length, ref _deviceHandle) == 0)
                    {
                        Hashtable userInfo = new Hashtable
                        {
                            {"Camera", this}
                        };
                        NSNotificationCenter.defaultCenter.
                            postNotification("FilterListChanged", this, userInfo);
                        return ICCamera.CommandReturnValue.Successed;
                    }
                }
                catch (Exception)
                {
                }
            }

            // When nothing was sent, the request failed, or it threw, the caller's list is emptied
            // and Successed is still returned.
            filters.Clear();
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Reads the button status command and maps bit 6 of byte 3 to 50 Hz for 0 and 60 Hz for 1,
        /// the same bit the poll reports as PowerlineFrequencyMode. Without USB it returns Failed;
        /// a failed request or an exception leaves None and returns Successed.
        /// </summary>
        public override ICCamera.CommandReturnValue getFrequency(out ICCamera.PowerlineFrequency value, ICCamera.PropertyValueType type)
        {
            value = ICCamera.PowerlineFrequency.None;

            var command = new byte[16];
            command[0] = 0x65;
            command[1] = 0x60;

            try
            {
                if (USB != null)
                {
                    if (UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDButtonStatus, GetMode, command, command.Length, ref _deviceHandle) == 0)
                    {
                        var powerlineFrequency = (command[3] >> 6) & 0x01;
                        switch (powerlineFrequency)
                        {
                            case 0:
                                value = ICCamera.PowerlineFrequency._50Hz;
                                break;
                            case 1:
                                value = ICCamera.PowerlineFrequency._60Hz;
                                break;
                        }
                    }
                }
                else
                {
                    return ICCamera.CommandReturnValue.Failed;
                }
            }
            catch (Exception e)
            {
                if (ICCameraManager.IsSupportLog)
                {
                    var userInfo = new Hashtable
                    {
                        { "0", System.Threading.Thread.CurrentThread.ManagedThreadId },
                        { "1", e.ToString() }
                    };
                    NSNotificationCenter.defaultCenter.
                        postNotification("Logger", this, userInfo);
                }
            }

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Queries the effect command directly instead of using the cache, and also stores the
        /// decoded bit in _isDeviceRotated: bit 3 below firmware 2000 and bit 6 from 2000. A failed
        /// request leaves false and still returns Successed, while a missing USB returns Failed.
        /// </summary>
        public override ICCamera.CommandReturnValue getRotate(out bool value)
        {
            value = false;
            var command = new byte[16];
            command[0] = 0x65;
            command[1] = 0x60;

            try
            {
                if (USB != null)
                {
                    if (UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDEffect, GetMode, command, command.Length, ref _deviceHandle) == 0)
                    {
                        _isDeviceRotated = value = ((command[2] >> (_firmwareVersion < 2000 ? 3 : 6)) & 0x01) == 1;
                    }
                }
                else
                {
                    return ICCamera.CommandReturnValue.Failed;
                }
            }
            catch (Exception e)
            {
                if (ICCameraManager.IsSupportLog)
                {
                    var userInfo = new Hashtable
                    {
                        { "0", System.Threading.Thread.CurrentThread.ManagedThreadId },
                        { "1", e.ToString() }
                    };
                    NSNotificationCenter.defaultCenter.
                        postNotification("Logger", this, userInfo);
                }
            }

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Byte 2 starts with the cached filter code from VideoStatus and gains the rotation bit
        /// when value is true. For example, on newer firmware with Grayscale cached, 0x08 | 0x40 =
        /// 0x48. On success the rotation state is recorded and DeviceRotate is posted, so the next
        /// poll does not post the same change.
        /// </summary>
        public override ICCamera.CommandReturnValue setRotate(bool value)
        {
            var commandByte = new byte[16];
            VideoStatus(VideoType.Rotate, out commandByte);
            if (value)
            {
                if (_firmwareVersion < 2000)
                {
                    commandByte[2] |= 0x08;
                }
                else
                {
                    commandByte[2] |= 0x40;
                }
            }
            else
            {
                commandByte[2] |= 0x00;
            }

            try
            {
                if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDEffect, SetMode, commandByte, commandByte.Length, ref _deviceHandle) == 0)
                {
                    _isDeviceRotated =
                        (commandByte[2] &
                        (byte)(_firmwareVersion < 2000 ? 0x08 : 0x40)) != 0;
                    Hashtable userInfo = new Hashtable()
                    {
                        {"Camera", this}
                    };
                    NSNotificationCenter.defaultCenter.
                        postNotification("DeviceRotate", this, userInfo);

                    return ICCamera.CommandReturnValue.Successed;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return ICCamera.CommandReturnValue.Failed;
        }

        /// <summary>
        /// Fixed range from 0 to 4 in steps of 1. Current returns the level cached by the zoom
        /// poll, and Default or any other type gives 0.
        /// </summary>
        public override ICCamera.CommandReturnValue getZoomLevel(out short value, ICCamera.PropertyValueType type)
        {
            switch (type)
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
                    value = _deviceZoomLevel;
                    break;
                default:
                    value = 0;
                    break;
            }

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Writes value truncated to a byte without a range check, so 4 sends 0x04 and 260 would
        /// also send 0x04. _deviceZoomLevel is left for the poll to update, and that poll then
        /// posts DeviceZoom again for the same change.
        /// </summary>
        public override ICCamera.CommandReturnValue setZoomLevel(short value)
        {
            var commandByte = new byte[16];
            commandByte[0] = 0x65;
            commandByte[1] = 0x60;
            commandByte[2] = (byte)value;

            try
            {
                if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDZoomStatus, SetMode, commandByte, commandByte.Length, ref _deviceHandle) == 0)
                {
                    Hashtable userInfo = new Hashtable()
                    {
                        {"Camera", this},
                        {"ZoomLevel", value}
                    };
                    NSNotificationCenter.defaultCenter.
                        postNotification("DeviceZoom", this, userInfo);

                    return ICCamera.CommandReturnValue.Successed;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return ICCamera.CommandReturnValue.Failed;
        }

        /// <summary>
        /// The base class records the global lock flag, and the mask is then pushed at once instead
        /// of waiting for the next 8-second poll.
        /// </summary>
        public override ICCamera.CommandReturnValue setDeviceButtonLock(bool isLockButton)
        {
            base.setDeviceButtonLock(isLockButton);
            LockDeviceButton();

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Decides whether to write the button lock mask. A write happens when the global lock is
        /// on, or when it is off but a non-zero mask was sent earlier, so unlocking can send the
        /// clearing mask. With the global lock off and a zero mask, nothing is sent.
        /// </summary>
        private void LockDeviceButton()
        {
            bool isLockButton = false;
            getDeviceButtonLock(out isLockButton);
            bool isLock = isLockButton;
            if (!isLockButton && _lockButtonByte != 0)
            {
                isLock = true;
            }

            if (isLock)
            {
                var getLockButton = ICCameraProxy.SharedProxy.GetType().GetMethod("GetCustomLockDeviceButton", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                object[] getParams = { this, null };
                getLockButton.Invoke(ICCameraProxy.SharedProxy, getParams);

                // A non-empty lock map defines the mask on its own, whatever the global flag says;
                // for example, LockZoom and LockFocus true give 0x02 | 0x08 = 0x0A. A missing or
                // empty map falls back to all four bits, 0x0F, when locked and to 0 when not.
                if (getParams[1] is Hashtable lockableButtons && lockableButtons.Count > 0)
                {
                    if (lockableButtons.Count > 0)
                    {
                        _lockButtonByte = 0;
                        if (lockableButtons.ContainsKey("LockFilter") && Convert.ToBoolean(lockableButtons["LockFilter"]))
                        {
                            _lockButtonByte |= 0x01;
                        }
                        if (lockableButtons.ContainsKey("LockZoom") && Convert.ToBoolean(lockableButtons["LockZoom"]))
                        {
                            _lockButtonByte |= 0x02;
                        }
                        if (lockableButtons.ContainsKey("LockRotate") && Convert.ToBoolean(lockableButtons["LockRotate"]))
                        {
                            _lockButtonByte |= 0x04;
                        }
                        if (lockableButtons.ContainsKey("LockFocus") && Convert.ToBoolean(lockableButtons["LockFocus"]))
                        {
                            _lockButtonByte |= 0x08;
                        }
                    }
                }
                else
                {
                    _lockButtonByte = isLockButton ? (byte)0x0f : (byte)0x00;
                }

                var commandByte = new byte[16];
                commandByte[0] = 0x65;
                commandByte[1] = 0x60;
                // Byte 2 carries the mask on the button status command in SetMode. Exceptions from
                // the call are swallowed.
                commandByte[2] = _lockButtonByte;
                try
                {
                    if (USB != null)
                        UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDButtonStatus, SetMode, commandByte, commandByte.Length, ref _deviceHandle);
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// On a DeviceDetached notification with a payload, if the manager still lists cameras but
        /// not this one, the cached native handle is reset so the next UVC_XU call passes
        /// IntPtr.Zero. When the manager's list is empty, the handle is kept.
        /// </summary>
        private void UpdateDevice(string notificationName, object sender, object userInfo)
        {
            if (userInfo != null && ICCameraManager.sharedManager.cameras.Count > 0
                && !ICCameraManager.sharedManager.cameras.Contains(this))
            {
                _deviceHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Removes the DeviceDetached observer added in the constructor after the base class has
        /// prepared for detaching.
        /// </summary>
        public override void PrepareToDetach()
        {
            base.PrepareToDetach();
            NSNotificationCenter.defaultCenter.removeNotificationObserver("DeviceDetached", UpdateDevice);
        }

        #endregion
    }
}
