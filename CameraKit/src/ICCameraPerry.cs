/*
 * Drives one camera model through a native UVC extension-unit call, UVC_XU, and every device read
 * and write here uses the same GUID, node ID and a 16-byte buffer. UpdateSelfInfoFast polls
 * button, focus, white-balance and exposure status, caches the decoded values in fields and posts
 * notifications when they change. For Current queries, the get methods return those cached fields
 * rather than asking the device. The set methods and startFocus write commands and update the same
 * fields and flags that polling reads. A DeviceDetached observer, registered in the constructor
 * and removed in PrepareToDetach, resets the native handle.
 */
using com.dormetro.windows.ToolKit;
using Emgu.CV.Flann;
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace com.dormetro.windows.CameraKit
{
    /// <summary>
    /// Focus state moves through two flags. _isFocusButtonPress arms tracking and is set by a
    /// device button press or by startFocus. _isFocusAction marks a focus run seen in progress.
    /// Both are cleared when that run ends.
    /// </summary>
    public class ICCameraPerry : ICIPEVOCamera
    {
        /// <summary>
        /// Node ID sent with every extension-unit call on this device; the command IDs below select
        /// which control the 16-byte buffer is read from or written to.
        /// </summary>
        public const int NodeID = 2;
        public const int CommandIDForceFocus = 2;
        public const int CommandIDFocusStatus = 4;
        public const int CommandIDWhitebalanceStatus = 5;
        public const int CommandIDExposureStatus = 6;
        public const int CommandIDButtonStatus = 8;

        /// <summary>
        /// Mode argument to UVC_XU: with 1 the buffer is written to the device, with 0 the code
        /// reads the device's status out of the same buffer after the call.
        /// </summary>
        public const int SetMode = 1;
        public const int GetMode = 0;

        /// <summary>
        /// Native entry point for all device access; a return of 0 is treated as success
        /// everywhere. deviceHandle is passed by ref, so whatever the native side leaves in it is
        /// kept in _deviceHandle for the next call.
        /// </summary>
        [DllImport("UVC_XU.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int UVC_XU(
            int vid, int pid, byte[] devicePath, Guid guid, int node_id, int cmd_id, int mode,
            byte[] data, int data_len,
            ref IntPtr deviceHandle
            );

        /// <summary>
        /// Starts as IntPtr.Zero and is set back to that value by UpdateDevice when the manager no
        /// longer lists this camera.
        /// </summary>
        private IntPtr _deviceHandle = IntPtr.Zero;
        public readonly Guid UVCExtensionGuid = new Guid("0FB885C3-68C2-4547-90F7-8F47579D95FC");

        /// <summary>
        /// Device path converted once with Encoding.Default in the constructor and passed to every
        /// UVC_XU call.
        /// </summary>
        private readonly byte[] _devicePathByte;

        /// <summary>
        /// Shared request and reply buffer for all four status queries in UpdateSelfInfoFast. Bytes
        /// 0 and 1 are set once per poll, and each successful read is then decoded from bytes 2 and
        /// 3.
        /// </summary>
        private byte[] _pollingCommand = new byte[16];
        /// <summary>
        /// Scratch buffer for building 32-bit values from a reply: byte 0 gets the low byte and
        /// byte 1 the masked high part, with bytes 2 and 3 zeroed before BitConverter reads the
        /// first four bytes.
        /// </summary>
        private readonly byte[] _pollingResult = new byte[16];
        /// <summary>
        /// Taken only by UpdateSelfInfoFast; the set methods and startFocus run without it.
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// Notification payloads reused across posts. Each gets its "Camera" entry on first use
        /// only, except _postExposureChangedData, which is cleared and refilled because its
        /// exposure value changes.
        /// </summary>
        private readonly Hashtable _postDeviceFocusButtonPressData = new Hashtable();
        private readonly Hashtable _postFocusChangedData = new Hashtable();
        private readonly Hashtable _postFocusBeginData = new Hashtable();
        private readonly Hashtable _postFocusEndData = new Hashtable();
        private readonly Hashtable _postSingleFocusData = new Hashtable();
        private readonly Hashtable _postContinuousFocusData = new Hashtable();
        private readonly Hashtable _postExposureChangedData = new Hashtable();

        /// <summary>
        /// True between a DeviceFocusBegin and the matching DeviceFocusEnd. While it is set,
        /// startFocus returns Failed and new hardware button presses post nothing.
        /// </summary>
        private bool _isFocusAction = false;
        /// <summary>
        /// Edge detector for the hardware focus button: set on the first poll that sees it pressed
        /// and cleared on the first poll that sees it released, so one press posts one
        /// DeviceFocusButtonPress.
        /// </summary>
        private bool _isDeviceFocusButtonPress = false;

        protected bool _isAutoExposure = false;
        /// <summary>
        /// Exposure level, 1 to 15, as last polled or set; setAutoExposure sends its low four bits
        /// alongside the auto flag.
        /// </summary>
        protected short _exposureValue = 8;
        protected int _whitebalanceValue;

        /// <summary>
        /// -1 equals neither polled mode bit value (0 or 1), so the first successful focus poll
        /// always stores the mode and may post a mode notification.
        /// </summary>
        private int _focusModeIndex = -1;
        /// <summary>
        /// Decoded focus position from the last focus poll, returned by getFocus.
        /// </summary>
        private int _focusDistance = 0;

        /// <summary>
        /// Arms begin/end tracking in the focus poll; set by a hardware button press or startFocus
        /// and cleared when a focus run ends.
        /// </summary>
        private bool _isFocusButtonPress = false;

        /// <summary>
        /// Marks white balance as supported and subscribes UpdateDevice to DeviceDetached; the
        /// subscription lasts until PrepareToDetach removes it.
        /// </summary>
        public ICCameraPerry(object device) : base(device)
        {
            SupportCapability[Capability.WhiteBalance] = true;

            _devicePathByte = Encoding.Default.GetBytes(Device.DevicePath);

            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceDetached", UpdateDevice); // Release the handle when deviceDetached
        }

        public override string Model
        {
            get { return "DORMETRO Perry"; }
        }

        public override string ShortModel
        {
            get { return "Perry"; }
        }

        /// <summary>
        /// Takes the four characters after "pid_" in the device path, e.g. a path containing
        /// "&amp;pid_1a2b&amp;" yields "1a2b"; with no device it falls back to the base value.
        /// </summary>
        public override string PID
        {
            get
            {
                if (Device != null)
                    return Device.DevicePath.Substring((Device.DevicePath.IndexOf("pid_") + 4), 4);

                else
                    return base.PID;
            }
        }

        public override void UpdateSelfInfoFast()
        {
            // Keeps overlapping polls from interleaving their writes to the shared buffers and
            // flags.
            lock (_lockObject)
            {
                try
                {
                    // get the dev button status, not reliable, triggering update, just need to request once after triggering
                    _pollingCommand[0] = 0x65;
                    _pollingCommand[1] = 0x60;

                    // Each query has its own try, so an exception in one still lets the later
                    // queries run.
                    try
                    {
                        if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDButtonStatus, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            if ((_pollingCommand[2] & 0x01) == 0x01) // bit 1 for focus button press
                            {
                                // Posts only on the released-to-pressed edge, and not while a
                                // focus run is already in progress.
                                if (!_isDeviceFocusButtonPress && !_isFocusAction)
                                {
                                    _isDeviceFocusButtonPress = true;
                                    _isFocusButtonPress = true;

                                    if (_postDeviceFocusButtonPressData.Count == 0) { _postDeviceFocusButtonPressData.Add("Camera", this); }
                                    NSNotificationCenter.defaultCenter.postNotification("DeviceFocusButtonPress", this, _postDeviceFocusButtonPressData);
                                }
                            }

                            if (((_pollingCommand[2] & 0x01) == 0)) // bit 1 is 0 focus button released
                            {
                                _isDeviceFocusButtonPress = false;
                            }


                        }
                    }
                    catch (Exception ex)
                    {

                    }


                    try
                    {
                        if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDFocusStatus, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            // Begin and end are reported only after a button press or startFocus
                            // armed tracking, so focus runs started any other way post nothing.
                            if (_isFocusButtonPress)
                            {
                                // Bit 5 of byte 2 (mask 0x20) is the focusing flag. A rising edge
                                // posts DeviceFocusBegin once; a later falling edge posts
                                // DeviceFocusEnd and disarms tracking.
                                if ((_pollingCommand[2] & 0x20) >> 5 == 1) // bit 5 for focus status
                                {
                                    if (!_isFocusAction)
                                    {
                                        if (_postFocusBeginData.Count == 0) { _postFocusBeginData.Add("Camera", this); }
                                        NSNotificationCenter.defaultCenter.postNotification("DeviceFocusBegin", this, _postFocusBeginData);
                                        _isFocusAction = true;
                                    }
                                }
                                else
                                {
                                    if (_isFocusAction)
                                    {
                                        if (_postFocusEndData.Count == 0) { _postFocusEndData.Add("Camera", this); }
                                        NSNotificationCenter.defaultCenter.postNotification("DeviceFocusEnd", this, _postFocusEndData);
                                        _isFocusAction = false;
                                        _isFocusButtonPress = false;
                                    }
                                }
                            }

                            // Bit 6 of byte 2 gives the focus mode as 0 or 1. A change is matched
                            // against the AutoFocusMode values cast to int, and a value matching
                            // neither case updates the field without posting.
                            int tm = (_pollingCommand[2] & 0x40) >> 6;
                            if (_focusModeIndex != tm)
                            {
                                _focusModeIndex = tm;
                                switch (_focusModeIndex)
                                {
                                    case (int)AutoFocusMode.Single:
                                        if (_postSingleFocusData.Count == 0) { _postSingleFocusData.Add("Camera", this); }
                                        NSNotificationCenter.defaultCenter.postNotification("DeviceSingleFocus", this, _postSingleFocusData);
                                        break;
                                    case (int)AutoFocusMode.Continuous:
                                        if (_postContinuousFocusData.Count == 0) { _postContinuousFocusData.Add("Camera", this); }
                                        NSNotificationCenter.defaultCenter.postNotification("DeviceContinuousFocus", this, _postContinuousFocusData);
                                        break;
                                }
                            }

                            // Focus distance is 12 bits: byte 3 is the low byte and the low nibble
                            // of byte 2 the high part. For example, byte 2 = 0x6A and byte 3 =
                            // 0x10 give 0x0A10 = 2576 on a little-endian machine. That byte 2 also
                            // has bit 5 (focusing) and bit 6 (mode 1) set.
                            _pollingResult[0] = _pollingCommand[3];
                            _pollingResult[1] = (byte)(_pollingCommand[2] & 0x0f);
                            _pollingResult[2] = 0;
                            _pollingResult[3] = 0;
                            _focusDistance = BitConverter.ToInt32(_pollingResult, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    try
                    {
                        if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDWhitebalanceStatus, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            if ((_pollingCommand[2] & 0x80) >> 7 == 1)  // bit 7 for manual/auto whitebalance
                            {
                                IsAutoWhiteBalance = false;
                            }
                            else
                            {
                                IsAutoWhiteBalance = true;
                            }

                            // White balance takes the low seven bits of byte 2 as the high part
                            // and byte 3 as the low byte. For example, byte 2 = 0x93 and byte 3 =
                            // 0x20 give manual mode (bit 7 set) and a value of 0x1320 = 4896.
                            _pollingResult[0] = _pollingCommand[3];
                            _pollingResult[1] = (byte)(_pollingCommand[2] & 0x7f);
                            _pollingResult[2] = 0;
                            _pollingResult[3] = 0;
                            _whitebalanceValue = BitConverter.ToInt32(_pollingResult, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                    try
                    {
                        // exposure
                        if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDExposureStatus, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            // monitor exposure parameters

                            int exposureValue = _pollingCommand[2] & 0xf;
                            // Only the low nibble of byte 2 is the exposure level. A 0 is ignored
                            // and an unchanged level posts nothing, so ExposureChanged fires only
                            // when a new level from 1 to 15 is seen.
                            if (exposureValue >= 1 && exposureValue <= 15 && _exposureValue != exposureValue)
                            {
                                _exposureValue = (short)exposureValue;

                                // If a new level arrives while the cached flag says manual,
                                // setAutoExposure(true) is sent, which also posts
                                // AutoExposureChanged.
                                if (!_isAutoExposure)  // workaround to make sure auto exposure is enabled.
                                    setAutoExposure(true);

                                if (_postExposureChangedData.Count > 0) _postExposureChangedData.Clear();  // avoid data race condition with the notification consumer.
                                _postExposureChangedData.Add("Camera", this);
                                _postExposureChangedData.Add("ExposureValue", _exposureValue);
                                NSNotificationCenter.defaultCenter.postNotification("ExposureChanged", this, _postExposureChangedData);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Only this exposure query reports its exception, and only when logging is
                        // enabled, as a Logger notification keyed "0" for the thread id and "1"
                        // for the exception text.
                        if (ICCameraManager.IsSupportLog)
                        {
                            Hashtable logInfo = new Hashtable()
                            {
                                {"0", Thread.CurrentThread.ManagedThreadId },
                                {"1", ex.ToString() }
                            };

                            NSNotificationCenter.defaultCenter.postNotification("Logger", this, logInfo);
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Switches to auto exposure first, then writes the level with bit 7 of byte 2 clear, the
        /// same encoding setAutoExposure(true) uses. Only the low four bits reach the device, so 20
        /// is sent as 4. On success it posts both ExposureChanged and BrightnessChanged, because
        /// setBrightness routes here.
        /// </summary>
        public override ICCamera.CommandReturnValue setExposure(short value)
        {
            setAutoExposure(true);        // enable auto exposure first

            byte[] cmd = new byte[16];

            cmd[0] = 0x65;
            cmd[1] = 0x60;
            int reserved = 0;
            cmd[2] = (byte)((reserved << 0x7) | (value & 0xf));
            if (USB != null)
            {
                if (UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDExposureStatus, SetMode, cmd, cmd.Length, ref _deviceHandle) == 0)
                {
                    _exposureValue = (short)value;

                    Hashtable info = new Hashtable()
                    {
                        {"Camera", this },
                        {"ExposureValue", value }
                    };
                    NSNotificationCenter.defaultCenter.postNotification("ExposureChanged", this, info);
                    Hashtable info1 = new Hashtable()
                    {
                        {"Camera", this },
                        {"BrightnessValue", value }
                    };
                    NSNotificationCenter.defaultCenter.postNotification("BrightnessChanged", this, info1);
                }
                else
                {
                    if (ICCameraManager.IsSupportLog)
                    {
                        Hashtable hashtable = new Hashtable();
                        hashtable.Add("0", Thread.CurrentThread.ManagedThreadId);
                        hashtable.Add("1", new StackTrace(true).GetFrame(0).GetFileLineNumber());   // get code file line
                        hashtable.Add("2", new StackTrace(true).GetFrame(0).GetFileName());         // get class file path
                        hashtable.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);      // get method
                        hashtable.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);      // get method
                        hashtable.Add("5", string.Format("SetExposure fail!!"));
                    }
                }
            }
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// Range queries go to the base class. Current returns the cached level from polling or
        /// setExposure without reading the device, and any other type yields 0.
        /// </summary>
        public override ICCamera.CommandReturnValue getExposure(out short value, PropertyValueType type)
        {
            switch (type)
            {
                case PropertyValueType.Minimum:
                case PropertyValueType.Maximum:
                case PropertyValueType.Default:
                case PropertyValueType.Delta:
                    return base.getExposure(out value, type);
                case PropertyValueType.Current:
                    value = (short)_exposureValue;
                    break;
                default:
                    value = 0;
                    break;
            }

            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// Bit 7 of byte 2 is set for manual and clear for auto, with the cached level in the low
        /// nibble; with level 8, auto off sends 0x88 and auto on sends 0x08. Returns Failed when
        /// there is no USB device. A rejected write leaves _isAutoExposure unchanged and posts
        /// nothing.
        /// </summary>
        public override ICCamera.CommandReturnValue setAutoExposure(bool value)
        {
            byte[] cmd = new byte[16];
            cmd[0] = 0x65;
            cmd[1] = 0x60;
            int reserved = value ? 0 : 1;
            cmd[2] = (byte)((reserved << 0x7) | (_exposureValue & 0xf));
            if (USB != null)
            {
                if (UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDExposureStatus, SetMode, cmd, cmd.Length, ref _deviceHandle) == 0)
                {
                    _isAutoExposure = value;

                    Hashtable info = new Hashtable()
                    {
                        { "Camera", this },
                        { "AutoExposureStatus", value }
                    };
                    NSNotificationCenter.defaultCenter.postNotification("AutoExposureChanged", this, info);
                }
                else
                {
                    if (ICCameraManager.IsSupportLog)
                    {
                        Hashtable hashtable = new Hashtable();
                        hashtable.Add("0", Thread.CurrentThread.ManagedThreadId);
                        hashtable.Add("1", new StackTrace(true).GetFrame(0).GetFileLineNumber());   // get code file line
                        hashtable.Add("2", new StackTrace(true).GetFrame(0).GetFileName());         // get class file path
                        hashtable.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);      // get method
                        hashtable.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);      // get method
                        hashtable.Add("5", string.Format("SetAutoExposure fail!!"));
                    }
                }
            }
            else
                return ICCamera.CommandReturnValue.Failed;

            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// Returns the cached flag, which changes only after a successful setAutoExposure write.
        /// </summary>
        public override ICCamera.CommandReturnValue getAutoExposure(out bool value)
        {
            value = _isAutoExposure;
            return ICCamera.CommandReturnValue.Successed;
        }
        /// <summary>
        /// Unlike getExposure, any type other than the four range types returns the cached
        /// white-balance value, which only the white-balance poll updates.
        /// </summary>
        public override ICCamera.CommandReturnValue getWhiteBalance(out short value, PropertyValueType type)
        {
            switch (type)
            {
                case PropertyValueType.Minimum:
                case PropertyValueType.Maximum:
                case PropertyValueType.Default:
                case PropertyValueType.Delta:
                    return base.getWhiteBalance(out value, type);
                case PropertyValueType.Current:
                    value = (short)_whitebalanceValue;
                    break;
                default:
                    value = (short)_whitebalanceValue;
                    break;
            }

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Current and any other non-range type return the polled focus distance as a short; a
        /// 12-bit value (at most 4095) always fits.
        /// </summary>
        public override ICCamera.CommandReturnValue getFocus(out short value, PropertyValueType type)
        {
            switch (type)
            {
                case PropertyValueType.Minimum:
                case PropertyValueType.Maximum:
                case PropertyValueType.Default:
                case PropertyValueType.Delta:
                    return base.getFocus(out value, type);
                case PropertyValueType.Current:
                    value = (short)_focusDistance;
                    break;
                default:
                    value = (short)_focusDistance;
                    break;
            }
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Writes 0x00 for Single or 0x01 for Continuous to the focus-status control; other modes
        /// return Failed before any device call. On success it posts the matching notification at
        /// once. Because _focusModeIndex is not updated here, the next poll may post it again when
        /// it sees the mode bit change.
        /// </summary>
        public override ICCamera.CommandReturnValue setAutoFocusMode(AutoFocusMode value)
        {
            byte[] cmd = new byte[16];
            cmd[0] = 0x65;
            cmd[1] = 0x60;
            switch (value)
            {
                case AutoFocusMode.Single:
                    cmd[2] = 0x00;
                    break;
                case AutoFocusMode.Continuous:
                    cmd[2] = 0x01;
                    break;
                default:
                    return ICCamera.CommandReturnValue.Failed; // Do Nothing
            }
            try
            {
                if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDFocusStatus, SetMode, cmd, cmd.Length, ref _deviceHandle) == 0)
                {
                    switch (value)
                    {
                        case AutoFocusMode.Single:
                            {
                                Hashtable hashtable = new Hashtable()
                                {
                                    { "Camera", this}
                                };
                                NSNotificationCenter.defaultCenter.postNotification("DeviceSingleFocus", this, hashtable);
                            }
                            break;
                        case AutoFocusMode.Continuous:
                            {
                                Hashtable hashtable = new Hashtable()
                                {
                                    { "Camera", this}
                                };
                                NSNotificationCenter.defaultCenter.postNotification("DeviceContinuousFocus", this, hashtable);
                            }
                            break;
                    }

                }
            }
            catch (Exception ex)
            {

            }

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Casts the last polled mode bit, so before the first successful focus poll the result is
        /// (AutoFocusMode)(-1).
        /// </summary>
        public override ICCamera.CommandReturnValue getAutoFocusMode(out AutoFocusMode value)
        {
            value = (AutoFocusMode)_focusModeIndex;

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Arms focus tracking before sending the force-focus command, so later polls report the
        /// run through DeviceFocusBegin and DeviceFocusEnd. Returns Failed while a run is in
        /// progress, when USB is null, or when the call fails or throws; in the last three cases
        /// the arming flag stays set.
        /// </summary>
        public override ICCamera.CommandReturnValue startFocus()
        {
            if (!_isFocusAction)
            {
                byte[] cmd = new byte[16];
                cmd[0] = 0x65;
                cmd[1] = 0x60;
                cmd[2] = 0xAF;

                _isFocusButtonPress = true;

                try
                {
                    if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDForceFocus, SetMode, cmd, cmd.Length, ref _deviceHandle) == 0)
                    {
                        return ICCamera.CommandReturnValue.Successed;
                    }
                }
                catch (Exception ex)
                {

                }
            }

            return ICCamera.CommandReturnValue.Failed;
        }

        /// <summary>
        /// Brightness is the exposure level on this device, so brightness reads and writes route to
        /// the exposure methods.
        /// </summary>
        public override ICCamera.CommandReturnValue setBrightness(short value)
        {
            return setExposure(value);
        }

        public override ICCamera.CommandReturnValue getBrightness(out short value, PropertyValueType type)
        {
            return getExposure(out value, type);
        }

        /// <summary>
        /// Handles DeviceDetached. With non-null user info, it clears the handle if the manager
        /// still has cameras but not this one. With an empty camera list or null user info, the
        /// handle is kept.
        /// </summary>
        private void UpdateDevice(string notificationName, object sender, object userInfo)
        {
            if (userInfo != null)
            {
                if (ICCameraManager.sharedManager.cameras.Count > 0)
                {
                    if (!ICCameraManager.sharedManager.cameras.Contains(this))
                    {
                        _deviceHandle = IntPtr.Zero;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the DeviceDetached observer added in the constructor, after the base detach work
        /// has run.
        /// </summary>
        public override void PrepareToDetach()
        {
            base.PrepareToDetach();

            NSNotificationCenter.defaultCenter.removeNotificationObserver("DeviceDetached", UpdateDevice);
        }
    }
}
