/*
 * Drives a camera with two selectable lenses (camCount is 2) by sending vendor extension-unit
 * commands through the native UVC_XU function, and turns the device's replies into cached property
 * values and named notifications. Every command is a 16-byte buffer whose first two bytes are
 * 0x65, 0x60. It is sent with a node ID, a command ID and SetMode or GetMode; a return of 0 counts
 * as success, and for reads the reply is taken back from byte 2 onward of the same buffer.
 * UpdateSelfInfoFast is the polling path: under a lock it reads mic, buttons, active lens,
 * exposure, white balance, focus, rotation, AI framing and powerline frequency into fields, and
 * posts a notification when a value changes. The get methods mostly return those cached fields,
 * while the set methods build their own buffers, write to the device and post on success. A
 * DeviceDetached observer, registered in the constructor and removed in PrepareToDetach, can reset
 * the cached native handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using com.dormetro.windows.ToolKit;
namespace com.dormetro.windows.CameraKit
{
    /// <summary>
    /// Overrides ICIPEVOCamera's property accessors; members used here such as USB, Device,
    /// SupportCapability and getFirmwareVersion come from that base.
    /// </summary>
    public class ICCameraTotem120 : ICIPEVOCamera
    {
        /// <summary>
        /// Extension-unit GUID passed to every UVC_XU call in this class; all commands address node
        /// NodeID under it.
        /// </summary>
        public readonly Guid UVCExtensionGuid = new Guid("E307E649-4618-A3FF-82FC-2D8B5F216773");
        /// <summary>
        /// Passed by ref to every UVC_XU call, so the native side can store a handle here for later
        /// calls to reuse; UpdateDevice resets it to zero.
        /// </summary>
        private nint _deviceHandle = IntPtr.Zero;
        /// <summary>
        /// Sends one extension-unit command built from vendor and product IDs, the device path as
        /// bytes, the GUID, node and command IDs, SetMode or GetMode, and a data buffer with its
        /// length. This class treats a return of 0 as success, and with GetMode it reads the reply
        /// from the buffer it passed.
        /// </summary>
        [DllImport(@"UVC_XU.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int UVC_XU(
         int vid,
         int pid,
         byte[] devicePath,
         Guid guid,
         int node_id,
         int cmd_id,
         int mode,
         byte[] data,
         int data_len,
         ref nint deviceHandle);

        public const int NodeID = 1;                ///< Node ID

        /// <summary>
        /// These go into the cmd_id argument, and some carry more than their name says:
        /// CommandIDEffect holds both the filter code and the rotation bit, CommandIDButtonStatus
        /// is read for button presses and written for button locks, and setAudio sends on
        /// CommandIDLED.
        /// </summary>
        public const int CommandIDLED = 1;          ///< light command;
        public const int CommandIDForceFocus = 2;   ///< manual focus command;
        public const int CommandIDEffect = 3;       ///< filter command;
        public const int CommandIDFocusStatus = 4;  ///< Manual / auto focus command;
        public const int CommandIDWhitebalanceStatus = 5;  ///< Manual / auto white balance command;
        public const int CommandIDExposureStatus = 6;      ///< Manual / auto exposure command;
        public const int CommandIDFirmwareInfo = 7;        ///< firmware version command;
        public const int CommandIDButtonStatus = 8;        ///< device control button and zoom command;
        public const int CommandIDZoomStatus = 9;                   ///< Zoom command;
        public const int CS_ID_CAMERA_SWITCH = 10;     ///< Camera Switch command
        public const int CS_ID_MIC = 11;          ///< Mic/Voice command
        public const int CS_ID_AI_FRAMING = 12;          ///< AI Framing command

        public const int SetMode = 0x01;            ///< set mode;
        public const int GetMode = 0x00;            ///< get mode;

        /// <summary>
        /// Parsed once in the constructor; setAudio acts only from 2008 upward, and VideoStatus
        /// picks its bit layout by whether it is below 2000.
        /// </summary>
        private readonly int _firmwareVersion;
        /// <summary>
        /// Computed once from the device path with Encoding.Default and passed as devicePath to
        /// every native call.
        /// </summary>
        private readonly byte[] _devicePathByte;

        /// <summary>
        /// Highest lens number useCamNum accepts.
        /// </summary>
        public int camCount = 2;
        /// <summary>
        /// Lens last set by useCamNum or seen by polling. It starts at 0, so the first successful
        /// lens read of 1 or 2 counts as a change and posts CamFovTypeChange.
        /// </summary>
        private int nowUsingCamNumber = 0;

        /// <summary>
        /// Reusable notification payloads. Each is cleared or checked before the camera is added,
        /// because Hashtable.Add throws on a duplicate key; the same table instance goes out with
        /// every post of its kind.
        /// </summary>
        private readonly Hashtable _postPowerlineFrequencyData = new Hashtable();
        private readonly Hashtable _postDeviceFocusButtonPressData = new Hashtable();
        private readonly Hashtable _postFocusChangedData = new Hashtable();
        private readonly Hashtable _postFocusBeginData = new Hashtable();
        private readonly Hashtable _postFocusEndData = new Hashtable();
        private readonly Hashtable _postSingleFocusData = new Hashtable();
        private readonly Hashtable _postContinuousFocusData = new Hashtable();
        private readonly Hashtable _postExposureChangedData = new Hashtable();
        private readonly Hashtable _postDeviceRotateData = new Hashtable();
        private readonly Hashtable _postAutoWhitebalanceChangedData = new Hashtable();
        private readonly Hashtable _postData = new Hashtable();
        /// <summary>
        /// Time of the last LockDeviceButton call from polling, used to throttle it to once per
        /// half second.
        /// </summary>
        private DateTime _lastDateTime = DateTime.Now;
        /// <summary>
        /// True between a DeviceFocusBegin and a DeviceFocusEnd post; startFocus refuses to start
        /// another run while it is set.
        /// </summary>
        private bool _isFocusAction;
        /// <summary>
        /// Last rotation bit seen from the device, compared on each poll and refreshed by
        /// getRotate.
        /// </summary>
        private bool _isDeviceRotated;
        private bool _isRestartStream;
        private int _checkFilterCount;
        /// <summary>
        /// Shared buffer for the polling reads in UpdateSelfInfoFast. Each read overwrites it, so
        /// bytes left by one reply are still in it when the next request is sent. The set methods
        /// use local buffers instead.
        /// </summary>
        private byte[] _pollingCommand = new byte[16];
        /// <summary>
        /// Four-byte scratch used to assemble little-endian integers, white balance and focus
        /// distance, from reply bytes.
        /// </summary>
        private readonly byte[] _pollingResult = new byte[16];
        /// <summary>
        /// Held for the whole of UpdateSelfInfoFast; the set methods in this class do not take it.
        /// </summary>
        private readonly object _lockObject = new object();
        /// <summary>
        /// Auto-focus flag from bit 7 of the focus status reply; it starts true, so a first reply
        /// with the bit set posts nothing.
        /// </summary>
        private bool _isAutoFocus = true;

        private bool _isAutoExposure;
        /// <summary>
        /// Exposure level, sent in the low four bits of the exposure command; polling accepts only
        /// 1 to 15.
        /// </summary>
        private short _exposureValue = 8;
        private int _whitebalanceValue;
        private int _focusDistance;
        /// <summary>
        /// Starts at -1 so the first successful focus status read always posts DeviceSingleFocus or
        /// DeviceContinuousFocus.
        /// </summary>
        private int _focusModeIndex = -1;
        /// <summary>
        /// Starts at -1 so the first poll that reads 50 Hz or 60 Hz posts
        /// PowerlineFrequencyChanged.
        /// </summary>
        private int _powerlineFrequency = -1;
        /// <summary>
        /// Set by startFocus; while true, polling follows the focusing bit to post begin and end,
        /// and the end clears it.
        /// </summary>
        private bool _isFocusButtonPress;
        private bool _isAudioAction;
        private ICCamera.FilterType _filterType;
        private short _deviceZoomLevel;

        /// <summary>
        /// Button states from the previous poll, so polling posts only on the press edge and not
        /// while a button is held down.
        /// </summary>
        bool isRotateKeyPress = false;
        bool isAI_KeyPress = false;
        /// <summary>
        /// Last AI framing mode read from the device (0, 1 or 2); -1 until the first successful
        /// read, which therefore always posts AI_FramingStatusChanged.
        /// </summary>
        int _AI_Framing_Status = -1;

        int conti_count_get_change_fov = 0;

        /// <summary>
        /// Reads the firmware version string with getFirmwareVersion and parses it with
        /// Convert.ToInt32, so a non-numeric string throws here and a null string gives 0. Then
        /// fixes the capability flags for this model and registers UpdateDevice for DeviceDetached,
        /// which PrepareToDetach removes.
        /// </summary>
        public ICCameraTotem120(object device) : base(device)
        {
            _devicePathByte = System.Text.Encoding.Default.GetBytes(base.Device.DevicePath);
            getFirmwareVersion(out string firmwareVersion);
            _firmwareVersion = Convert.ToInt32(firmwareVersion);
            // Focus and ManualFocus are not set here; useCamNum and polling set them per lens.
            SupportCapability[Capability.ManualAutoFocusMode] = true;
            SupportCapability[Capability.WhiteBalance] = true;
            SupportCapability[Capability.PowerlineFrequency] = true;
            SupportCapability[Capability.Light] = false;
            SupportCapability[Capability.Audio] = false;
            SupportCapability[Capability.DeviceRotation] = true;
            SupportCapability[Capability.DeviceZoomLevel] = false;
            SupportCapability[Capability.LockDeviceButton] = true;
            SupportCapability[Capability.DeviceCustomFilter] = false;
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceDetached", UpdateDevice);
        }
        /// <summary>
        /// Maps a lens number to a field-of-view label: 1 gives cam_fov_120, and every other
        /// number, including 0 and 2, gives cam_fov_80.
        /// </summary>
        public string getCameraType(int cam_pos)
        {
            try
            {
                //如果是120 就回傳120,否則80
                if (cam_pos == 1)
                {
                    return "cam_fov_120";
                }
                else
                {
                    return "cam_fov_80";
                }

            }
            catch (Exception)
            {
            }
            return "";
        }

        public void initUsingCamNumber()
        {

        }

        /// <summary>
        /// Switches the active lens. Numbers up to camCount are cached before the device is told.
        /// Lens 1 sends byte 0x01 and turns Focus and ManualFocus off; lens 2 sends 0x02 and turns
        /// them on; any other accepted number (0 or negative) sends 0x00 and turns them on. The
        /// capability flags change even if the native call fails, but CamFovTypeChange is posted
        /// only when it returns 0.
        /// </summary>
        public void useCamNum(int camNumber)
        {
            try
            {
                // A number above camCount is ignored entirely: nothing is cached, sent or posted.
                if (camNumber <= camCount)
                {
                    nowUsingCamNumber = camNumber;
                    if (USB != null)
                    {
                        // A local buffer, so this call leaves the shared polling buffer alone.
                        var _pollingCommand = new byte[16];
                        _pollingCommand[0] = 0x65;
                        _pollingCommand[1] = 0x60;
                        if (camNumber == 1)
                        {
                            _pollingCommand[2] = 0x01;
                        }
                        else if (camNumber == 2)
                        {
                            _pollingCommand[2] = 0x02;
                        }

                        if(camNumber == 1) {
                            SupportCapability[Capability.ManualFocus] = false;
                            SupportCapability[Capability.Focus] = false;
                        } else {
                            SupportCapability[Capability.ManualFocus] = true;
                            SupportCapability[Capability.Focus] = true;
                        }

                        if (UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CS_ID_CAMERA_SWITCH, SetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            // _postData is shared with polling; clearing it first keeps Add from
                            // throwing on the existing Camera key. The payload carries the lens
                            // number under CamFovType.
                            _postData.Clear();
                            _postData.Add("Camera", this);
                            _postData.Add("CamFovType", camNumber);
                            NSNotificationCenter.defaultCenter.postNotification("CamFovTypeChange", this, _postData);
                        }
                    }
                }
            } catch (Exception)
            {
            }
        }
        public override string Model
        {
            get
            {
                return "DORMETRO TOTEM 120";
            }
        }
        public override string ShortModel
        {
            get
            {
                return "TOTEM 120";
            }
        }
        /// <summary>
        /// Takes the four characters after "pid_" in the device path; for example, a path
        /// containing "pid_ab12" gives "ab12". Without a Device it falls back to the base value.
        /// </summary>
        public override string PID
        {

            get
            {
                if (Device != null)
                    return Device.DevicePath.Substring(Device.DevicePath.IndexOf("pid_") + 4, 4);
                return base.PID;
            }
        }

        /// <summary>
        /// Polls the device once and publishes changes. The steps run in a fixed order under
        /// _lockObject: lock flags, mic, buttons, active lens, exposure, white balance, focus,
        /// rotation, AI framing, powerline frequency, then the throttled button lock. Most reads
        /// have their own try block, so one failing read does not stop the later ones; an outer
        /// catch takes anything else and ends the poll silently.
        /// </summary>
        public override void UpdateSelfInfoFast()
        {
            lock (_lockObject)
            {
                try
                {
                    //------------------------------- Device Lock -------------------------------
                    bool isFilterLock = false;
                    bool isZoomLock = false;
                    bool isRotateLock = false;
                    bool isFocusLock = false;
                    // Calls the proxy's non-public instance method GetCustomLockDeviceButton by
                    // reflection, with this camera and an empty slot. Reflection writes the
                    // method's out Hashtable back into parameters[1]. If the method is not found,
                    // method is null and the outer catch ends the poll.
                    MethodInfo method = ICCameraProxy.SharedProxy.GetType().GetMethod("GetCustomLockDeviceButton", BindingFlags.NonPublic | BindingFlags.Instance);
                    object[] parameters = new object[] { this, null };
                    method.Invoke(ICCameraProxy.SharedProxy, parameters);
                    if (parameters.Length > 0)
                    {
                        // If the proxy leaves the slot null, the ContainsKey call below throws and
                        // the outer catch ends the poll here.
                        Hashtable result = (Hashtable)parameters[1];
                        if (result.ContainsKey("LockFilter"))
                        {
                            isFilterLock = Convert.ToBoolean(result["LockFilter"]);
                        }
                        if (result.ContainsKey("LockZoom"))
                        {
                            isZoomLock = Convert.ToBoolean(result["LockZoom"]);
                        }
                        if (result.ContainsKey("LockRotate"))
                        {
                            isRotateLock = Convert.ToBoolean(result["LockRotate"]);
                        }
                        if (result.ContainsKey("LockFocus"))
                        {
                            isFocusLock = Convert.ToBoolean(result["LockFocus"]);
                        }
                    }


                    // Only the two header bytes are reset; bytes 2 onward still hold whatever the
                    // previous reply left.
                    _pollingCommand[0] = 0x65;
                    _pollingCommand[1] = 0x60;

                    //AI MIC
                    try
                    {
                        if (USB != null)
                        {
                            if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CS_ID_MIC, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                            {
                                var MicStatus_Bool = false;
                                // Bit 0 of byte 2 is the mic state. DeviceBtnAI_Mic is posted on
                                // every successful read, not only when the state changes.
                                if ((_pollingCommand[2] & 1) == 1)
                                {
                                    MicStatus_Bool = true;
                                }
                                else
                                {
                                    MicStatus_Bool = false;
                                }

                                _postDeviceFocusButtonPressData.Clear();
                                _postDeviceFocusButtonPressData.Add("Camera", this);
                                _postDeviceFocusButtonPressData.Add("AI_MicStatus", MicStatus_Bool);

                                NSNotificationCenter.defaultCenter.postNotification("DeviceBtnAI_Mic", this, _postDeviceFocusButtonPressData);
                            }

                            // Each button's state is compared with the previous poll's, so a press
                            // is reported once.
                            if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDButtonStatus, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                            {
                                //旋轉按鈕 :(0b11111111 & 0b10000000) >> 7
                                //AI_Framingi按鈕 :(0b11111111 & 0b00000100) >> 2
                                if (_pollingCommand != null)
                                {
                                    bool keyPress_FOV = false;
                                    // Operator precedence makes this (byte >> 7) & 1; for example,
                                    // 0x80 gives 1 and 0x7F gives 0.
                                    var key_Rotate = _pollingCommand[3] >> 7 & 1;
                                    if (key_Rotate == 1)
                                    {
                                        keyPress_FOV = true;
                                    }

                                    // Rising-edge check: DeviceRotate goes out only when the
                                    // previous poll saw the button up and this one sees it down,
                                    // so holding it posts once.
                                    if (isRotateKeyPress == false)
                                    {
                                        if (keyPress_FOV == true)
                                        {
                                            // A fresh local table, so the shared _postData is not
                                            // touched by this post.
                                            var _postData = new Hashtable();
                                            _postData.Add("Camera", this);
                                            NSNotificationCenter.defaultCenter.postNotification("DeviceRotate", this, _postData);
                                        }
                                    }

                                    // Stored after every successful read, so the next poll
                                    // compares against it; a failed read keeps the old state.
                                    isRotateKeyPress = keyPress_FOV;


                                    bool keyPress_AI = false;
                                    // For example, byte 2 = 0x04 gives 1 and 0x03 gives 0.
                                    var key_AI = _pollingCommand[2] >> 2 & 1;
                                    if (key_AI == 1)
                                    {
                                        keyPress_AI = true;
                                    }


                                    // Same rising-edge rule for the AI framing button, posting
                                    // DeviceBtnAI_Framing.
                                    if (isAI_KeyPress == false)
                                    {
                                        if (keyPress_AI == true)
                                        {
                                            var _postData = new Hashtable();
                                            _postData.Add("Camera", this);
                                            NSNotificationCenter.defaultCenter.postNotification("DeviceBtnAI_Framing", this, _postData);
                                        }
                                    }

                                    isAI_KeyPress = keyPress_AI;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }



                    try
                    {
                        // Byte 2 of the reply is the lens number. If USB is null or the read
                        // fails, the cached number is used instead, so no change is reported.
                        var resultCamNumber = (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CS_ID_CAMERA_SWITCH, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                            ? int.Parse(_pollingCommand[2].ToString()) : nowUsingCamNumber;
                        if (resultCamNumber != nowUsingCamNumber)
                        {

                            // Same per-lens rule as useCamNum: lens 1 loses Focus and ManualFocus,
                            // and any other lens gains them. This happens before the post, so
                            // listeners already see the new flags.
                            if (resultCamNumber == 1)
                            {
                                SupportCapability[Capability.ManualFocus] = false;
                                SupportCapability[Capability.Focus] = false;
                            } else {
                                SupportCapability[Capability.ManualFocus] = true;
                                SupportCapability[Capability.Focus] = true;
                            }

                            conti_count_get_change_fov = 0;
                            nowUsingCamNumber = resultCamNumber;
                            _postData.Clear();
                            _postData.Add("Camera", this);
                            _postData.Add("CamFovType", resultCamNumber);
                            NSNotificationCenter.defaultCenter.postNotification("CamFovTypeChange", this, _postData);
                        }
                    }
                    catch (Exception)
                    {
                    }

                    //Exposure
                    try
                    {
                        if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDExposureStatus, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            // Only the low four bits carry the level, and 0 is ignored; for
                            // example, a reply of 0x30 changes nothing, while 0x3A gives 10.
                            int localExposure = _pollingCommand[2] & 0b_0000_1111;
                            if (localExposure >= 1 && localExposure <= 15)
                            {
                                if (_exposureValue != localExposure)
                                {
                                    _exposureValue = Convert.ToInt16(localExposure);
                                    // When polling sees a new level while the cached auto flag is
                                    // false, it writes auto mode back to the device through
                                    // setAutoExposure(true), which also posts AutoExposureChanged
                                    // on success.
                                    if (!_isAutoExposure)
                                    {
                                        setAutoExposure(true);
                                    }
                                    // The table is emptied before refilling because Hashtable.Add
                                    // throws on a duplicate key.
                                    if (_postExposureChangedData.Count > 0)
                                    {
                                        _postExposureChangedData.Clear();
                                    }
                                    _postExposureChangedData.Add("Camera", this);
                                    _postExposureChangedData.Add("ExposureValue", _exposureValue);
                                    NSNotificationCenter.defaultCenter.postNotification("ExposureChanged", this, _postExposureChangedData);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Logging is opt-in; the payload carries the thread ID under "0" and the
                        // exception text under "1".
                        if (ICCameraManager.IsSupportLog)
                        {
                            NSNotificationCenter.defaultCenter.postNotification("Logger", this, new Hashtable { { "0", Thread.CurrentThread.ManagedThreadId }, { "1", ex.ToString() } });
                        }
                    }
                    //White Balance
                    try
                    {
                        if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDWhitebalanceStatus, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            // Bit 7 of byte 2 set means manual white balance; clear means auto.
                            if ((((_pollingCommand[2] & 0b_1000_0000) >> 7) == 1))
                            {
                                IsAutoWhiteBalance = false;
                            }
                            else
                            {
                                IsAutoWhiteBalance = true;
                            }

                            // Builds a little-endian int with byte 3 as the low byte and the low
                            // seven bits of byte 2 as the high byte. For example, byte 2 = 0x85
                            // and byte 3 = 0x10 give manual mode and 0x0510 = 1296 on a
                            // little-endian machine. The result is at most 32767.
                            _pollingResult[0] = _pollingCommand[3];
                            _pollingResult[1] = (byte)(_pollingCommand[2] & 0b_0111_1111);
                            _pollingResult[2] = 0;
                            _pollingResult[3] = 0;
                            _whitebalanceValue = BitConverter.ToInt32(_pollingResult, 0);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    //Focus Status
                    try
                    {
                        if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDFocusStatus, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            // Bit 7 is auto focus. DeviceFocusButtonPress is posted only when the
                            // bit changes to set, not when it clears.
                            if (_isAutoFocus != ((_pollingCommand[2] & 0b_1000_0000) >> 7 == 1))
                            {
                                _isAutoFocus = (_pollingCommand[2] & 0b_1000_0000) >> 7 == 1;
                                if (_isAutoFocus)
                                {
                                    // The camera is added only when the table is empty, because
                                    // Add would throw on a second Camera key; any entries already
                                    // in it are posted as they are.
                                    if (_postDeviceFocusButtonPressData.Count == 0)
                                    {
                                        _postDeviceFocusButtonPressData.Add("Camera", this);
                                    }
                                    NSNotificationCenter.defaultCenter.postNotification("DeviceFocusButtonPress", this, _postDeviceFocusButtonPressData);
                                }
                            }
                            //to avoid user press device Focus button then camera recognizes camera is doing manual focus (But user did not press SDK function).
                            if (_isFocusButtonPress)
                            {
                                // Bit 5 is the focusing flag. Its rise posts DeviceFocusBegin
                                // once; its fall posts DeviceFocusEnd and clears both flags, which
                                // stops this tracking until the next startFocus.
                                if (((_pollingCommand[2] & 0b_0010_0000) >> 5 == 1))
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

                            // Bit 6 gives continuous (1) or single (0); getAutoFocusMode casts
                            // this same index to AutoFocusMode.
                            int focusMode = ((_pollingCommand[2] & 0b_0100_0000) >> 6 == 1) ? 1 : 0;
                            if (_focusModeIndex != focusMode)
                            {
                                _focusModeIndex = focusMode;
                                // Posts exactly one of the two notifications per mode change.
                                switch (_focusModeIndex)
                                {
                                    case 0:
                                        _postSingleFocusData.Clear();
                                        _postSingleFocusData.Add("Camera", this);
                                        NSNotificationCenter.defaultCenter.postNotification("DeviceSingleFocus", this, _postSingleFocusData);
                                        break;
                                    case 1:
                                        _postContinuousFocusData.Clear();
                                        _postContinuousFocusData.Add("Camera", this);
                                        NSNotificationCenter.defaultCenter.postNotification("DeviceContinuousFocus", this, _postContinuousFocusData);
                                        break;
                                    default:
                                        break;
                                }
                            }

                            // Focus distance uses byte 3 as the low byte and the low nibble of
                            // byte 2 as the high byte, so the range is 0 to 4095. For example,
                            // byte 2 = 0xC3 and byte 3 = 0x20 give auto focus, continuous mode and
                            // 0x0320 = 800.
                            _pollingResult[0] = _pollingCommand[3];
                            _pollingResult[1] = (byte)(_pollingCommand[2] & 0b_0000_1111);
                            _pollingResult[2] = 0;
                            _pollingResult[3] = 0;
                            _focusDistance = BitConverter.ToInt32(_pollingResult, 0);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    //Device Rotation
                    if (!isRotateLock)
                    {
                        // Skipped while the proxy reports LockRotate. Bit 6 of byte 2 in the
                        // effect reply is the rotation flag, and a change in either direction
                        // posts DeviceRotate.
                        try
                        {
                            if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDEffect, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                            {
                                bool hardwareRotateStatus = ((_pollingCommand[2] >> 6) & 1) == 1;
                                if (_isDeviceRotated != hardwareRotateStatus)
                                {
                                    if (_postDeviceRotateData.Count == 0)
                                    {
                                        _postDeviceRotateData.Add("Camera", this);
                                    }
                                    NSNotificationCenter.defaultCenter.postNotification("DeviceRotate", this, _postDeviceRotateData);
                                    _isDeviceRotated = hardwareRotateStatus;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (ICCameraManager.IsSupportLog)
                            {
                                NSNotificationCenter.defaultCenter.postNotification("Logger", this, new Hashtable { { "0", Thread.CurrentThread.ManagedThreadId }, { "1", ex.ToString() } });
                            }
                        }
                    }

                    try
                    {
                        // Byte 2 holds the AI framing mode: 0, 1 and 2 pass through, and any other
                        // value is treated as 0.
                        if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CS_ID_AI_FRAMING, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            // Cleared before the change check, so the shared _postData is left
                            // empty when nothing changed.
                            _postData.Clear();

                            int AI_FramingStatus_tmp = 0;
                            if (_pollingCommand[2] == 0)
                            {
                                AI_FramingStatus_tmp = 0;
                            }
                            else if (_pollingCommand[2] == 1)
                            {
                                AI_FramingStatus_tmp = 1;
                            }
                            else if (_pollingCommand[2] == 2)
                            {
                                AI_FramingStatus_tmp = 2;
                            }

                            // Only changes post, and the new mode is cached before posting.
                            if (AI_FramingStatus_tmp != _AI_Framing_Status)
                            {
                                _AI_Framing_Status = AI_FramingStatus_tmp;
                                _postData.Add("Camera", this);
                                _postData.Add("AI_Framing_Status", _AI_Framing_Status);
                                NSNotificationCenter.defaultCenter.postNotification("AI_FramingStatusChanged", this, _postData);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (ICCameraManager.IsSupportLog)
                        {
                            NSNotificationCenter.defaultCenter.postNotification("Logger", this, new Hashtable { { "0", Thread.CurrentThread.ManagedThreadId }, { "1", ex.ToString() } });
                        }
                    }

                    // Reads the current powerline frequency with getFrequency. 50 Hz maps to mode
                    // 0 and index 0, 60 Hz to 1 and 1, and anything else to mode -1 with index 0.
                    getFrequency(out ICCamera.PowerlineFrequency frequency, ICCamera.PropertyValueType.Current);
                    int frequencyMode = -1;
                    int frequencyIndexMode = 0;
                    if (frequency == ICCamera.PowerlineFrequency._50Hz)
                    {
                        frequencyMode = 0;
                        frequencyIndexMode = 0;
                    }
                    else if (frequency == ICCamera.PowerlineFrequency._60Hz)
                    {
                        frequencyMode = 1;
                        frequencyIndexMode = 1;
                    }
                    // Posts only on change; since the field starts at -1, an unrecognised
                    // frequency on the first poll posts nothing.
                    if (_powerlineFrequency != frequencyMode)
                    {
                        _powerlineFrequency = frequencyMode;
                        if (_postPowerlineFrequencyData.Count > 0)
                        {
                            _postPowerlineFrequencyData.Clear();
                        }
                        _postPowerlineFrequencyData.Add("Camera", this);
                        _postPowerlineFrequencyData.Add("PowerlineFrequencyMode", frequencyIndexMode);
                        NSNotificationCenter.defaultCenter.postNotification("PowerlineFrequencyChanged", this, _postPowerlineFrequencyData);
                    }

                    DateTime nowTime = DateTime.Now;
                    // Re-sends the button lock at most once per 0.5 s of wall-clock time; for
                    // example, polls 0.2 s apart trigger it on every third poll.
                    if ((nowTime - _lastDateTime).TotalSeconds >= 0.5f)
                    {
                        LockDeviceButton();
                        _lastDateTime = nowTime;
                    }
                }
                catch (Exception)
                {
                    //do not post other error
                }
            }
        }

        /// <summary>
        /// Returns the cached flag without reading the device.
        /// </summary>
        public override ICCamera.CommandReturnValue getAutoExposure(out bool value)
        {
            value = _isAutoExposure;
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Writes the exposure mode together with the cached level: bit 7 is 0 for auto and 1 for
        /// manual, and the low four bits hold the level. With level 8, true sends 0x08 and false
        /// sends 0x88. The flag is updated and AutoExposureChanged posted only on success; the
        /// method returns Successed either way.
        /// </summary>
        public override ICCamera.CommandReturnValue setAutoExposure(bool value)
        {
            var _pollingCommand = new byte[16];
            _pollingCommand[0] = 0x65;
            _pollingCommand[1] = 0x60;
            int autoMode = (value == true) ? 0 : 1;
            _pollingCommand[2] = (byte)((autoMode << 7) | (_exposureValue & 0b_0000_1111));
            if (USB != null)
            {
                if (UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDExposureStatus, SetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                {
                    _isAutoExposure = value;
                    Hashtable exposureData = new Hashtable { { "Camera", this }, { "AutoExposureStatus", value } };
                    NSNotificationCenter.defaultCenter.postNotification("AutoExposureChanged", this, exposureData);
                }
                else
                {
                    if (ICCameraManager.IsSupportLog)
                    {
                        Hashtable logInfo = new Hashtable();
                        logInfo.Add("0", Thread.CurrentThread.ManagedThreadId);
                        logInfo.Add("1", (new StackTrace(true)).GetFrame(0).GetFileLineNumber());
                        logInfo.Add("2", (new StackTrace(true)).GetFrame(0).GetFileName());
                        logInfo.Add("3", (new StackTrace(true)).GetFrame(0).GetMethod().Name);
                        logInfo.Add("4", (new StackTrace(true)).GetFrame(1).GetMethod().Name);
                        logInfo.Add("5", string.Format("SetAutoExposure fail!!"));
                    }
                }
            }
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Range queries go to the base. Current returns the level cached by polling or
        /// setExposure, and unknown types give 0.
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
        /// Sends the level with bit 7 clear and only its low four bits, so 18 is sent as 2, while
        /// the cached value becomes 18 on success. The auto flag is set to true before the call,
        /// whether or not the call succeeds.
        /// </summary>
        public override ICCamera.CommandReturnValue setExposure(short value)
        {
            _isAutoExposure = true;
            var _pollingCommand = new byte[16];
            _pollingCommand[0] = 0x65;
            _pollingCommand[1] = 0x60;
            int autoMode = 0;
            _pollingCommand[2] = (byte)((autoMode << 7) | (value & 0b_0000_1111));
            if (USB != null)
            {
                if (UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDExposureStatus, SetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                {
                    _exposureValue = value;
                    Hashtable exposureData = new Hashtable { { "Camera", this }, { "ExposureValue", value } };
                    NSNotificationCenter.defaultCenter.postNotification("ExposureChanged", this, exposureData);
                }
                else
                {
                    if (ICCameraManager.IsSupportLog)
                    {

                        Hashtable logInfo = new Hashtable();
                        logInfo.Add("0", Thread.CurrentThread.ManagedThreadId);
                        logInfo.Add("1", (new StackTrace(true)).GetFrame(0).GetFileLineNumber());
                        logInfo.Add("2", (new StackTrace(true)).GetFrame(0).GetFileName());
                        logInfo.Add("3", (new StackTrace(true)).GetFrame(0).GetMethod().Name);
                        logInfo.Add("4", (new StackTrace(true)).GetFrame(1).GetMethod().Name);
                        logInfo.Add("5", string.Format("SetExposure fail!!"));
                    }
                }
            }
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Range queries go to the base; Current and any other type return the polled value, which
        /// always fits in a short.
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
                    value = Convert.ToInt16(_whitebalanceValue);
                    break;
            }
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Range queries go to the base; Current and any other type return the polled focus
        /// distance, 0 to 4095.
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
                    value = Convert.ToInt16(_focusDistance);
                    break;
            }
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Casts the polled index; before the first successful focus read it casts -1.
        /// </summary>
        public override ICCamera.CommandReturnValue getAutoFocusMode(out ICCamera.AutoFocusMode value)
        {
            value = (ICCamera.AutoFocusMode)_focusModeIndex;
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Single sends 0x00 and Continuous sends 0x01 on the focus status command; any other mode
        /// returns Failed before the device is touched. The matching notification is posted on
        /// success, while a failed native call still returns Successed.
        /// </summary>
        public override ICCamera.CommandReturnValue setAutoFocusMode(ICCamera.AutoFocusMode value)
        {
            var _pollingCommand = new byte[16];
            _pollingCommand[0] = 0x65;
            _pollingCommand[1] = 0x60;
            switch (value)
            {
                case ICCamera.AutoFocusMode.Single:
                    _pollingCommand[2] = 0x00;
                    break;
                case ICCamera.AutoFocusMode.Continuous:
                    _pollingCommand[2] = 0x01;
                    break;
                default:
                    return ICCamera.CommandReturnValue.Failed;
            }
            try
            {
                if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDFocusStatus, SetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                {
                    switch (value)
                    {
                        case ICCamera.AutoFocusMode.Single:
                            Hashtable singleFocusData = new Hashtable { { "Camera", this } };
                            NSNotificationCenter.defaultCenter.postNotification("DeviceSingleFocus", this, singleFocusData);
                            break;
                        case ICCamera.AutoFocusMode.Continuous:
                            Hashtable continuousFocusData = new Hashtable { { "Camera", this } };
                            NSNotificationCenter.defaultCenter.postNotification("DeviceContinuousFocus", this, continuousFocusData);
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
        /// Triggers one focus run by sending the fixed byte 0xaf on CommandIDForceFocus, and
        /// returns Failed without sending while a run is already being tracked. _isFocusButtonPress
        /// is set before sending, so polling reports begin and end, and it stays set if the send
        /// fails.
        /// </summary>
        public override ICCamera.CommandReturnValue startFocus()
        {
            if (!_isFocusAction)
            {
                var _pollingCommand = new byte[16];
                _pollingCommand[0] = 0x65;
                _pollingCommand[1] = 0x60;
                _pollingCommand[2] = 0xaf;
                _isFocusButtonPress = true;

                try
                {
                    if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDForceFocus, SetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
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

        /// <summary>
        /// Returns the cached _isAudioAction flag without reading the device.
        /// </summary>
        public override ICCamera.CommandReturnValue getAudio(out bool value)
        {
            value = _isAudioAction;
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Acts only on firmware 2008 or later. Reads the light state with getLight and puts it
        /// into byte 2 (1 on, 0 off), puts 0x07 for on or 0x06 for off into byte 3, and sends on
        /// CommandIDLED. AudioStatusChanged is posted on success, and Successed is returned in
        /// every case.
        /// </summary>
        public override ICCamera.CommandReturnValue setAudio(bool value)
        {
            if (_firmwareVersion >= 2008)
            {
                var _pollingCommand = new byte[16];
                _pollingCommand[0] = 0x65;
                _pollingCommand[1] = 0x60;
                getLight(out bool isLightOn);
                _pollingCommand[2] = isLightOn == true ? (byte)0x01 : (byte)0x00;
                _pollingCommand[3] = value == true ? (byte)0x07 : (byte)0x06;
                try
                {
                    if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDLED, SetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                    {
                        Hashtable audioData = new Hashtable { { "Camera", this }, { "AudioStatus", value } };
                        NSNotificationCenter.defaultCenter.postNotification("AudioStatusChanged", this, audioData);
                    }
                }
                catch (Exception)
                {
                }
            }
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Returns the mode cached by polling, or -1 before the first read.
        /// </summary>
        public ICCamera.CommandReturnValue getAI_Framing_Type(out int AI_Framing_Type)
        {
            AI_Framing_Type = _AI_Framing_Status;
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Sends 1 or 2 as given and maps every other value to 0. Returns Failed without USB or on
        /// a non-zero native result, and on success posts AI_FramingStatusChanged with the
        /// requested value.
        /// </summary>
        public ICCamera.CommandReturnValue setAI_Framing_Type(int AI_Framing_Type)
        {
            var _pollingCommand = new byte[16];
            _pollingCommand[0] = 0x65;
            _pollingCommand[1] = 0x60;

            if (AI_Framing_Type == 1)
            {
                _pollingCommand[2] = 0x01;
            }
            else if (AI_Framing_Type == 2)
            {
                _pollingCommand[2] = 0x02;
            }
            else
            {
                _pollingCommand[2] = 0x00;
            }

            try
            {
                if (USB != null)
                {
                    if (UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CS_ID_AI_FRAMING, SetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                    {
                        Hashtable AI_FramingData = new Hashtable { { "Camera", this }, { "AI_Framing_Status", AI_Framing_Type } };
                        NSNotificationCenter.defaultCenter.postNotification("AI_FramingStatusChanged", this, AI_FramingData);
                        return ICCamera.CommandReturnValue.Successed;
                    }
                    else
                    {
                        return ICCamera.CommandReturnValue.Failed;
                    }
                }
                else
                {
                    return ICCamera.CommandReturnValue.Failed;
                }
            }
            catch (Exception)
            {
            }
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Selects which part of the shared effect byte VideoStatus fills in.
        /// </summary>
        private enum VideoType
        {
            Filter, Rotate
        }
        /// <summary>
        /// Builds an effect-command buffer holding one part of the effect byte, so the caller can
        /// OR in the other part. Firmware below 2000 uses one layout (rotation 0x08, filters 0 to
        /// 5); 2000 or later uses another (rotation bit 6, filters 0 to 9 in the low bits).
        /// </summary>
        private void VideoStatus(VideoType type, out byte[] command)
        {
            command = new byte[16];
            command[0] = 0x65;
            command[1] = 0x60;
            command[2] = 0x00;
            var filter = this._filterType;
            switch (type)
            {
                // For Filter, asks the device for its rotation and sets the rotation bit when the
                // device reports rotation.
                case VideoType.Filter:
                    bool isRotate;
                    getRotate(out isRotate);
                    if (isRotate)
                    {
                        // Old firmware marks rotation with 0x08; 2000 and later use bit 6, which
                        // is the bit getRotate reads.
                        if (_firmwareVersion < 2000)
                        {
                            command[2] = 0x08;
                        }
                        else
                        {
                            command[2] = 0b_0100_0000;
                        }
                    }
                    break;
                case VideoType.Rotate:
                    // For Rotate, encodes the cached _filterType in the old layout; for example,
                    // Sepia gives 0x05, and unlisted filters give 0.
                    if (_firmwareVersion < 2000)
                    {
                        switch (filter)
                        {
                            case ICCamera.FilterType.None:
                                command[2] = 0x00;
                                break;
                            case ICCamera.FilterType.Invert:
                                command[2] = 0x01;
                                break;
                            case ICCamera.FilterType.YellowOnBlack:
                                command[2] = 0x02;
                                break;
                            case ICCamera.FilterType.BlackWhite:
                                command[2] = 0x03;
                                break;
                            case ICCamera.FilterType.InvertedBlackWhite:
                                command[2] = 0x04;
                                break;
                            case ICCamera.FilterType.Sepia:
                                command[2] = 0x05;
                                break;
                            default:
                                command[2] = 0x00;
                                break;
                        }
                    }
                    else
                    {
                        // New layout: Sepia gives 0x09, RedOnBlack gives 0x03, and unlisted
                        // filters leave the byte at 0.
                        switch (filter)
                        {
                            case ICCamera.FilterType.None:
                                command[2] |= 0b_0000_0000;
                                break;
                            case ICCamera.FilterType.BlackWhite:
                                command[2] |= 0b_0000_0001;
                                break;
                            case ICCamera.FilterType.InvertedBlackWhite:
                                command[2] |= 0b_0000_0010;
                                break;
                            case ICCamera.FilterType.RedOnBlack:
                                command[2] |= 0b_0000_0011;
                                break;
                            case ICCamera.FilterType.YellowOnBlack:
                                command[2] |= 0b_0000_0100;
                                break;
                            case ICCamera.FilterType.YellowOnBlue:
                                command[2] |= 0b_0000_0101;
                                break;
                            case ICCamera.FilterType.WhiteOnBlue:
                                command[2] |= 0b_0000_0110;
                                break;
                            case ICCamera.FilterType.Invert:
                                command[2] |= 0b_0000_0111;
                                break;
                            case ICCamera.FilterType.Grayscale:
                                command[2] |= 0b_0000_1000;
                                break;
                            case ICCamera.FilterType.Sepia:
                                command[2] |= 0b_0000_1001;
                                break;
                            default:
                                command[2] |= 0b_0000_0000;
                                break;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Reads the effect byte, reports bit 6 as rotated and refreshes _isDeviceRotated. Without
        /// USB it returns Failed; a failed native call or an exception leaves value false and still
        /// returns Successed.
        /// </summary>
        public override ICCamera.CommandReturnValue getRotate(out bool value)
        {
            value = false;
            var _pollingCommand = new byte[16];
            _pollingCommand[0] = 0x65;
            _pollingCommand[1] = 0x60;
            try
            {
                if (USB != null)
                {
                    if (UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDEffect, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                    {
                        // For example, 0x49 reads as rotated and 0x09 as not.
                        _isDeviceRotated = value = ((_pollingCommand[2] >> 6) & 1) == 1;
                    }
                }
                else
                {
                    return ICCamera.CommandReturnValue.Failed;
                }
            }
            catch (Exception ex)
            {
                if (ICCameraManager.IsSupportLog)
                {
                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, new Hashtable { { "0", Thread.CurrentThread.ManagedThreadId }, { "1", ex.ToString() } });
                }
            }
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Starts from VideoStatus(Rotate) so the current filter code is kept, then ORs in bit 6
        /// when rotating. For example, firmware 2010 with Sepia and value true sends 0x49; clearing
        /// rotation sends the filter code alone.
        /// </summary>
        public override ICCamera.CommandReturnValue setRotate(bool value)
        {
            VideoStatus(VideoType.Rotate, out var _pollingCommand);
            if (value)
            {
                _pollingCommand[2] |= 0b_0100_0000;
            }
            else
            {
                _pollingCommand[2] |= 0b_0000_0000;
            }
            try
            {
                if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDEffect, SetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                {
                    return ICCamera.CommandReturnValue.Successed;
                }
            }
            catch (Exception)
            {
            }
            return ICCamera.CommandReturnValue.Failed;
        }

        /// <summary>
        /// Reports a fixed range of 0 to 4 with step 1, and the cached _deviceZoomLevel as Current;
        /// Default and other types give 0.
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
        /// Sends 1 or 0 on the mic command. The native result is ignored, Successed is always
        /// returned, and no notification is posted here; polling reports the state through
        /// DeviceBtnAI_Mic.
        /// </summary>
        public ICCamera.CommandReturnValue setAI_mic(bool setAI_MicOn)
        {
            var _pollingCommand = new byte[16];
            _pollingCommand[0] = 0x65;
            _pollingCommand[1] = 0x60;
            if (setAI_MicOn)
            {
                _pollingCommand[2] = 0x01;
            }
            else
            {
                _pollingCommand[2] = 0x00;
            }
            if (USB != null)
            {
                UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CS_ID_MIC, SetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle);
            }

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Sends the level as one byte, so only the low 8 bits survive; for example, 260 is sent as
        /// 4. DeviceZoom is posted, and Successed returned, only when the call returns 0.
        /// </summary>
        public override ICCamera.CommandReturnValue setZoomLevel(short value)
        {
            var _pollingCommand = new byte[16];
            _pollingCommand[0] = 0x65;
            _pollingCommand[1] = 0x60;
            _pollingCommand[2] = (byte)value;
            try
            {
                if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDZoomStatus, SetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                {
                    Hashtable zoomLevelData = new Hashtable { { "Camera", this }, { "ZoomLevel", value } };
                    NSNotificationCenter.defaultCenter.postNotification("DeviceZoom", this, zoomLevelData);
                    return ICCamera.CommandReturnValue.Successed;
                }
            }
            catch (Exception)
            {
            }
            return ICCamera.CommandReturnValue.Failed;
        }

        /// <summary>
        /// Records the flag in the base, then pushes the lock state to the device at once instead
        /// of waiting for the next throttled poll.
        /// </summary>
        public override ICCamera.CommandReturnValue setDeviceButtonLock(bool isLockButton)
        {
            base.setDeviceButtonLock(isLockButton);
            LockDeviceButton();
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Last lock byte built; rebuilt from scratch on each LockDeviceButton call.
        /// </summary>
        byte _lockButtonByte = 0;
        /// <summary>
        /// Builds and sends the button-lock byte. When the proxy returns a non-empty lock table,
        /// that table decides: LockRotate adds 0x04 and LockAI_Framing adds 0x10, so both give
        /// 0x14. Otherwise the base flag alone decides. The native result is ignored.
        /// </summary>
        private void LockDeviceButton()
        {
            // The base lock flag is read first but used only when the proxy gives no usable table.
            getDeviceButtonLock(out bool isLockButton);

            MethodInfo method = ICCameraProxy.SharedProxy.GetType().GetMethod("GetCustomLockDeviceButton", BindingFlags.NonPublic | BindingFlags.Instance);
            object[] parameters = new object[] { this, null };
            method.Invoke(ICCameraProxy.SharedProxy, parameters);

            // Reflection writes the out Hashtable back into parameters[1]; a null or empty table
            // falls to the else branch.
            if (parameters[1] is Hashtable result && result.Count > 0)
            {
                if (result.Count > 0)
                {
                    _lockButtonByte = 0b_0000_00_00;

                    if (result.ContainsKey("LockRotate"))
                    {
                        _lockButtonByte |= Convert.ToBoolean(result["LockRotate"]) ? (byte)0b_0000_0100 : (byte)0b00000000;
                    }

                    // Locking the AI framing button also turns framing off through
                    // setAI_Framing_Type(0) when the cached mode is non-zero.
                    if (result.ContainsKey("LockAI_Framing") && Convert.ToBoolean(result["LockAI_Framing"]))
                    {
                        _lockButtonByte |= (byte)0b_0001_0000;

                        int currectAI_Framing = 0;
                        getAI_Framing_Type(out currectAI_Framing);
                        if (currectAI_Framing != 0)
                        {
                            setAI_Framing_Type(0);
                        }

                    }
                }
            }
            else
            {
                // 0x0F sets the four low bits when locked and 0 clears them; the per-button path
                // above uses bits 2 and 4 instead.
                _lockButtonByte = isLockButton ? (byte)0b00001111 : (byte)0b00000000;
            }

            byte[] lockButtonCommand = new byte[16];
            lockButtonCommand[0] = 0x65;
            lockButtonCommand[1] = 0x60;
            lockButtonCommand[2] = _lockButtonByte;
            try
            {
                if (USB != null)
                {
                    UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDButtonStatus, SetMode, lockButtonCommand, lockButtonCommand.Length, ref _deviceHandle);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on DeviceDetached when a payload is given. If the manager still lists cameras but
        /// not this one, the cached native handle is reset to zero; when the list is empty, nothing
        /// changes.
        /// </summary>
        private void UpdateDevice(string notificationName, object sender, object userInfo)
        {
            if (userInfo != null)
            {
                if (ICCameraManager.sharedManager.cameras.Count > 0 && !ICCameraManager.sharedManager.cameras.Contains(this))
                {
                    _deviceHandle = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Removes the observer the constructor added, after the base detach work.
        /// </summary>
        public override void PrepareToDetach()
        {
            base.PrepareToDetach();
            NSNotificationCenter.defaultCenter.removeNotificationObserver("DeviceDetached", UpdateDevice);
        }
    }
}
