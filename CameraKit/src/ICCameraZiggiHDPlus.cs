/*
 * Drives a camera through a native UVC extension-unit call, sending 16-byte command buffers to one
 * fixed extension GUID and node. UpdateSelfInfoFast polls the device by writing a request and
 * reading a status buffer back. It caches exposure, focus mode, focus distance and white balance,
 * and posts notifications when they change. The setters send their own buffers and post change
 * notifications when the native call returns 0. The getters answer current readings from the cache
 * and leave ranges and defaults to the base class, and brightness is routed to exposure. A
 * DeviceDetached observer added at construction resets the shared device handle and is removed in
 * PrepareToDetach.
 */
using com.dormetro.windows.ToolKit;
using DirectShowLib;
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace com.dormetro.windows.CameraKit {
    public class ICCameraZiggiHDPlus : ICIPEVOCamera {
        /// <summary>
        /// Enables white balance, caches the device path as bytes for every native call, and
        /// subscribes to DeviceDetached; PrepareToDetach removes that subscription.
        /// </summary>
        public ICCameraZiggiHDPlus(object device) : base(device) {
            SupportCapability[Capability.WhiteBalance] = true;
            // Encoding.Default is the system's default encoding, so the bytes depend on the
            // machine the code runs on.
            _devicePathByte = Encoding.Default.GetBytes(Device.DevicePath);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceDetached", UpdateDevice);
        }

        public override string Model => "DORMETRO Ziggi-HD Plus";
        public override string ShortModel => "Ziggi-HD Plus";
        /// <summary>
        /// Takes the four characters after "pid_" in the device path, so a path containing
        /// "pid_1234" yields "1234"; without a device it falls back to the base value.
        /// </summary>
        public override string PID => Device != null ? Device.DevicePath.Substring(Device.DevicePath.IndexOf("pid_") + "pid_".Length, 4) : base.PID;

        /// <summary>
        /// Returns how many matching devices come before the given one in the video input list, or
        /// 0 when the list is empty; a device matches when its path contains this camera's vid and
        /// pid fragments.
        /// </summary>
        private int CheckIndex(DsDevice device) {
            DsDevice[] _devices;
            int hr = 0;
            _devices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            if (_devices.Length == 0) {
                return hr;
            }
            for (int i = 0; i < _devices.Length; i++) {
                // The vid fragment is the four characters after "vid_" in this camera's path.
                if (_devices[i].DevicePath.IndexOf("vid" + string.Format("_{0:X}", Device.DevicePath.Substring(Device.DevicePath.IndexOf("vid_") + "vid_".Length, 4))) > 0 && _devices[i].DevicePath.IndexOf("pid" + string.Format("_{0:0000}", int.Parse(string.Format("{0:X}", PID)))) > 0) {
                    if (string.Compare(_devices[i].DevicePath, device.DevicePath) == 0) {
                        return hr;
                    } else {
                        ++hr;
                    }
                }
            }
            return hr;
        }

        /// <summary>
        /// Native entry point used for every extension-unit exchange; node_id, cmd_id and mode
        /// select the operation, data is the 16-byte buffer, and deviceHandle is passed by
        /// reference so one handle field is shared by all calls.
        /// </summary>
        [DllImport("UVC_XU.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int UVC_XU(int vid, int pid, byte[] devicePath, Guid guid, int node_id, int cmd_id, int mode, byte[] data, int data_len, ref IntPtr deviceHandle);

        private readonly Guid _uvcExtensionGuid = new Guid("23E49ED0-1178-4f31-AE52-D2FB8A8D3B48");
        /// <summary>
        /// Starts at zero and is reset to zero by UpdateDevice.
        /// </summary>
        private IntPtr _deviceHandle = IntPtr.Zero;
        private readonly byte[] _devicePathByte;
        /// <summary>
        /// Sent as the poll request and overwritten in place by the device's reply, so its first
        /// two bytes must be rewritten before each poll.
        /// </summary>
        private byte[] _pollingCommand = new byte[16];
        /// <summary>
        /// Scratch buffer that rebuilds the two white balance bytes into an Int32.
        /// </summary>
        private readonly byte[] _pollingResult = new byte[16];

        /// <summary>
        /// Fixed arguments for UVC_XU: SetCommand and GetCommand are the cmd_id values for writing
        /// and reading, and SetMode and GetMode are the matching mode values.
        /// </summary>
        private const int NodeID = 0x03;
        /// <summary>
        /// GetCommand also serves as the request byte inside the poll buffer.
        /// </summary>
        private const int SetCommand = 0x0E;
        private const int GetCommand = 0x0F;
        private const int SetForceFocusCommand = 0x01;
        private const int SetAutoExposureCommand = 0x01;
        private const int SetMode = 0x01;
        private const int GetMode = 0x00;

        /// <summary>
        /// One reusable payload per notification; the ones filled only when empty keep a single
        /// "Camera" entry, while the others are cleared and refilled, because Hashtable.Add throws
        /// on a duplicate key.
        /// </summary>
        private readonly Hashtable _postDeviceFocusButtonPressData = new Hashtable();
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

        /// <summary>
        /// Serialises polls, which share _pollingCommand.
        /// </summary>
        private readonly object _lockObject = new object();

        private short _exposureValue = 8;
        private int _hr;
        private bool _isFocusAction;
        private bool _isAutoExposure;
        /// <summary>
        /// -1 means no focus mode has been reported yet, so the first poll always counts as a
        /// change.
        /// </summary>
        private int _focusModeIndex = -1;
        private int _whitebalanceValue;
        private int _focusDistance;
        private bool _isFocusButtonPress;

        /// <summary>
        /// Get infomation quickly.
        /// </summary>
        public override void UpdateSelfInfoFast() {
            // Any exception inside the poll is caught below and, when logging is enabled, posted
            // to "Logger" with the thread id and exception text.
            lock (_lockObject) {
                try {
                    // Reset the request bytes, since the previous reply overwrote them.
                    _pollingCommand[0] = (byte)1;
                    _pollingCommand[1] = (byte)GetCommand;

                    if (USB != null) {
                        // Step one writes the request; step two reads the reply into the same
                        // buffer, and a non-zero result at either step ends the poll with the
                        // cache unchanged.
                        _hr = UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, _uvcExtensionGuid, NodeID, SetCommand, SetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle);

                        if (_hr != 0) { return; }

                        if (_hr == 0) {
                            _hr = UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, _uvcExtensionGuid, NodeID, GetCommand, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle);

                            if (_hr != 0) { return; }

                            // A zero first byte marks a usable reply; bytes 1 to 7 then carry
                            // exposure, focus state, focus mode, focus distance, button state and
                            // white balance.
                            if (_pollingCommand[0] == 0x00) {
                                // Only exposure levels 1 to 15 are accepted; other values leave
                                // the cached exposure as it is.
                                if ((_pollingCommand[1] >= 0x01) && (_pollingCommand[1] <= 0x0f)) {
                                    if (_exposureValue != _pollingCommand[1]) {
                                        // A device-side exposure change while auto exposure is off
                                        // first switches auto exposure on.
                                        if (_isAutoExposure == false) {
                                            setAutoExposure(true);
                                        }

                                        _exposureValue = _pollingCommand[1];

                                        if (_postExposureChangedData.Count > 0) {
                                            _postExposureChangedData.Clear();
                                        }

                                        _postExposureChangedData.Add("Camera", this);
                                        _postExposureChangedData.Add("ExposureValue", _exposureValue);
                                        NSNotificationCenter.defaultCenter.postNotification("ExposureChanged", this, _postExposureChangedData);
                                    }
                                }

                                // Focus begin and end are tracked only after a press, whether it
                                // came from the device button or from startFocus. State 0 posts
                                // DeviceFocusBegin once, and state 2 or 3 posts DeviceFocusEnd and
                                // clears both flags, ready for the next press.
                                if (_isFocusButtonPress == true) {
                                    if (_pollingCommand[2] == 0x00) {
                                        if (_isFocusAction == false) {
                                            if (_postFocusBeginData.Count == 0) {
                                                _postFocusBeginData.Add("Camera", this);
                                            }
                                            NSNotificationCenter.defaultCenter.postNotification("DeviceFocusBegin", this, _postFocusBeginData);
                                            _isFocusAction = true;
                                        }
                                    } else if ((_pollingCommand[2] == 0x02) || (_pollingCommand[2] == 0x03)) {
                                        if (_isFocusAction == true) {
                                            if (_postFocusEndData.Count > 0) {
                                                _postFocusEndData.Clear();
                                            }

                                            _postFocusEndData.Add("Camera", this);
                                            NSNotificationCenter.defaultCenter.postNotification("DeviceFocusEnd", this, _postFocusEndData);
                                            _isFocusAction = false;
                                            _isFocusButtonPress = false;
                                        }
                                    }
                                }

                                // Focus mode notifications fire only on a change: 0 posts
                                // DeviceSingleFocus, 1 posts DeviceContinuousFocus, and other
                                // values are cached without a notification.
                                if (_focusModeIndex != _pollingCommand[3]) {
                                    _focusModeIndex = _pollingCommand[3];

                                    switch (_pollingCommand[3]) {
                                        case 0x00:
                                            if (_postSingleFocusData.Count == 0) {
                                                _postSingleFocusData.Add("Camera", this);
                                            }
                                            NSNotificationCenter.defaultCenter.postNotification("DeviceSingleFocus", this, _postSingleFocusData);
                                            break;
                                        case 0x01:
                                            if (_postContinuousFocusData.Count == 0) {
                                                _postContinuousFocusData.Add("Camera", this);
                                            }
                                            NSNotificationCenter.defaultCenter.postNotification("DeviceContinuousFocus", this, _postContinuousFocusData);
                                            break;
                                    }
                                }

                                // A zero distance byte is ignored, so the last non-zero distance
                                // stays cached.
                                if (_pollingCommand[4] != 0x00) {
                                    _focusDistance = _pollingCommand[4];
                                }

                                // A press is taken only when no press or focus is already in
                                // progress. Because the focus state check runs earlier in the same
                                // poll, begin is detected from the next poll onward.
                                if ((_pollingCommand[5] == 0x01)) {
                                    if (!_isFocusButtonPress && !_isFocusAction) {
                                        _isFocusButtonPress = true;

                                        if (_postDeviceFocusButtonPressData.Count == 0) {
                                            _postDeviceFocusButtonPressData.Add("Camera", this);
                                        }
                                        NSNotificationCenter.defaultCenter.postNotification("DeviceFocusButtonPress", this, _postDeviceFocusButtonPressData);
                                    }
                                }

                                // Bytes 6 and 7 are swapped into the low two bytes, so on a
                                // little-endian machine byte 6 is the high byte: 0x13 and 0x88
                                // give 0x1388, which is 5000.
                                _pollingResult[0] = _pollingCommand[7];
                                _pollingResult[1] = _pollingCommand[6];
                                _pollingResult[2] = (byte)0;
                                _pollingResult[3] = (byte)0;

                                int value = BitConverter.ToInt32(_pollingResult, 0);

                                // Readings outside 2200 to 7500 are dropped, keeping the previous
                                // white balance.
                                if (value >= 2200 && value <= 7500) {
                                    _whitebalanceValue = BitConverter.ToInt32(_pollingResult, 0);
                                }
                            }
                        }
                    }
                }
                catch (Exception e) {
                    if (ICCameraManager.IsSupportLog) {
                        Hashtable 
                        hashtabel = new Hashtable()
                        {
                            { "0", Thread.CurrentThread.ManagedThreadId },
                            { "1", e.ToString() }
                        };
                        NSNotificationCenter.defaultCenter.postNotification("Logger", this, hashtabel);
                    }
                }
            }
        }

        /// <summary>
        /// Sends command byte 0x02 with the value; the cast to byte keeps only the low 8 bits, so
        /// 256 becomes 0.
        /// </summary>
        public override ICCamera.CommandReturnValue setExposure(short value) {
            // Set before sending, so the next poll that sees a new exposure does not call
            // setAutoExposure.
            _isAutoExposure = true;
            byte[] buffer = new byte[16];
            buffer[0] = 0x02;
            buffer[1] = (byte)value;

            if (USB != null) {
                _hr = UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, _uvcExtensionGuid, NodeID, SetCommand, SetMode, buffer, buffer.Length, ref _deviceHandle);

                // On success, posts both ExposureChanged and BrightnessChanged, since brightness
                // is served by exposure in this class.
                if (_hr == 0) {
                    _exposureValue = value;

                    Hashtable dict = new Hashtable() {
                        {"Camera", this },
                        {"ExposureValue", _exposureValue }
                    };

                    NSNotificationCenter.defaultCenter
                        .postNotification("ExposureChanged", this, dict);

                    Hashtable brightnessDictionary = new Hashtable() {
                        {"Camera", this },
                        {"BrightnessValue", value }
                    };

                    NSNotificationCenter.defaultCenter.postNotification("BrightnessChanged", this, brightnessDictionary);
                } else {
                    if (ICCameraManager.IsSupportLog) {
                        Hashtable ht = new Hashtable();
                        ht.Add("0", Thread.CurrentThread.ManagedThreadId);
                        ht.Add("1", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber());
                        ht.Add("2", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
                        ht.Add("3", new System.Diagnostics.StackTrace(true).GetFrame(0).GetMethod().Name);
                        ht.Add("4", new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
                        ht.Add("5", $"SetExposure fail!!");
                    }
                }
            }

            return CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue getExposure(out short value, PropertyValueType type) {
            switch (type) {
                case PropertyValueType.Current:
                    // The current value comes from the cache, filled by setExposure or by polling,
                    // and starts at 8.
                    value = _exposureValue;
                    break;
                case PropertyValueType.Min:
                case PropertyValueType.Max:
                case PropertyValueType.Step:
                case PropertyValueType.Default:
                    // Range and default values come from the base class; any other type yields 0.
                    return base.getExposure(out value, type); ;
                default:
                    value = 0;
                    break;
            }

            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Sends 0xFF, 0x05 and a 1 or 0 flag; SetForceFocusCommand and SetAutoExposureCommand are
        /// both 1 and fill the cmd_id and mode slots.
        /// </summary>
        public override ICCamera.CommandReturnValue setAutoExposure(bool value) {
            byte[] buffer = new byte[16];
            buffer[0] = 0xFF;
            buffer[1] = 0x05;
            buffer[2] = value == true ? (byte)0x01 : (byte)0x00;

            if (USB != null) {
                // The cache and the AutoExposureChanged notification change only when the call
                // returns 0.
                _hr = UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, _uvcExtensionGuid, NodeID, SetForceFocusCommand, SetAutoExposureCommand, buffer, buffer.Length, ref _deviceHandle);

                if (_hr == 0) {
                    _isAutoExposure = value;

                    Hashtable dict = new Hashtable() {
                        {"Camera", this },
                        {"AutoExposureStatus", value }
                    };

                    NSNotificationCenter.defaultCenter.postNotification("AutoExposureChanged", this, dict);
                }

                if (_hr != 0) {
                    if (ICCameraManager.IsSupportLog) {
                        Hashtable ht = new Hashtable();
                        ht.Add("0", Thread.CurrentThread.ManagedThreadId);
                        ht.Add("1", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber());
                        ht.Add("2", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
                        ht.Add("3", new System.Diagnostics.StackTrace(true).GetFrame(0).GetMethod().Name);
                        ht.Add("4", new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
                        ht.Add("5", $"SetAutoExposure fail!!");
                    }
                }
            }

            return CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue getAutoExposure(out bool value) {
            value = _isAutoExposure;

            return CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue getWhiteBalance(out short value, PropertyValueType type) {
            switch (type) {
                case PropertyValueType.Default:
                case PropertyValueType.Max:
                case PropertyValueType.Min:
                case PropertyValueType.Step:
                    return base.getWhiteBalance(out value, type);
                default:
                    // Current and any other type return the polled reading, which is 0 until a
                    // poll accepts a value; 7500 fits in a short.
                    value = (short)_whitebalanceValue;
                    break;
            }

            return CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue getFocus(out short value, PropertyValueType type) {
            switch (type) {
                case PropertyValueType.Default:
                case PropertyValueType.Max:
                case PropertyValueType.Min:
                case PropertyValueType.Step:
                    return base.getFocus(out value, type);
                default:
                    // Returns the last non-zero distance polled, or 0 before any.
                    value = (short)_focusDistance;
                    break;
            }

            return CommandReturnValue.Successed;
        }

        public override ICCamera.CommandReturnValue getAutoFocusMode(out ICCamera.AutoFocusMode value) {
            // Before the first poll, _focusModeIndex is -1 and is cast as is.
            value = (ICCamera.AutoFocusMode)_focusModeIndex;

            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Sends 0x01, 0x02, 0x00 to trigger focusing. Returns Successed only when the call returns
        /// 0; returns Failed when a focus is already running, USB is null, the call fails, or an
        /// exception is thrown.
        /// </summary>
        public override ICCamera.CommandReturnValue startFocus() {
            if (_isFocusAction == false) {
                byte[] buffer = new byte[16];

                buffer[0] = 0x01;
                buffer[1] = 0x02;
                buffer[2] = 0x00;

                // Marks a press so polling reports DeviceFocusBegin and DeviceFocusEnd for this
                // focus.
                _isFocusButtonPress = true;

                try {
                    if (USB != null) {
                        int hr = UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, _uvcExtensionGuid, NodeID, SetForceFocusCommand, SetMode, buffer, buffer.Length, ref _deviceHandle);

                        if (hr == 0) {
                            return CommandReturnValue.Successed;
                        }
                    }
                }
                catch (Exception e) {
                    if (ICCameraManager.IsSupportLog) {
                        Hashtable
                        hashtabel = new Hashtable()
                        {
                            { "0", Thread.CurrentThread.ManagedThreadId },
                            { "1", e.ToString() }
                        };
                        NSNotificationCenter.defaultCenter.postNotification("Logger", this, hashtabel);
                    }
                }
            }

            return CommandReturnValue.Failed;
        }

        /// <summary>
        /// Command 0x09: 50 Hz sends 0x02 and reports mode 0, and 60 Hz sends 0x01 and reports mode
        /// 1. Other values leave byte 1 at 0 and report mode 0.
        /// </summary>
        public override ICCamera.CommandReturnValue setFrequency(PowerlineFrequency value) {
            byte[] buffer = new byte[16];
            buffer[0] = 0x09;
            buffer[2] = 0x00;
            int mode = 0;

            switch (value) {
                case PowerlineFrequency._50Hz:
                    buffer[1] = 0x02;
                    mode = 0;
                    break;
                case PowerlineFrequency._60Hz:
                    buffer[1] = 0x01;
                    mode = 1;
                    break;
            }

            if (USB != null) {
                int hr = UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, _uvcExtensionGuid, NodeID, SetForceFocusCommand, SetAutoExposureCommand, buffer, buffer.Length, ref _deviceHandle);

                if (hr == 0) {
                    Hashtable dict = new Hashtable() {
                        { "Camera", this },
                        { "PowerlineFrequencyMode", mode}
                    };

                    // Posted only when the native call returns 0.
                    NSNotificationCenter.defaultCenter.postNotification("PowerlineFrequencyChanged", this, dict);
                } else {
                    if (ICCameraManager.IsSupportLog) {
                        Hashtable ht = new Hashtable();
                        ht.Add("0", Thread.CurrentThread.ManagedThreadId);
                        ht.Add("1", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileLineNumber());
                        ht.Add("2", new System.Diagnostics.StackTrace(true).GetFrame(0).GetFileName());
                        ht.Add("3", new System.Diagnostics.StackTrace(true).GetFrame(0).GetMethod().Name);
                        ht.Add("4", new System.Diagnostics.StackTrace(true).GetFrame(1).GetMethod().Name);
                        ht.Add("5", $"SetFrequency fail!!");
                    }
                }
            }

            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Brightness is mapped onto exposure in both directions.
        /// </summary>
        public override CommandReturnValue setBrightness(short value) {
            return setExposure(value);
        }

        public override CommandReturnValue getBrightness(out short value, PropertyValueType type) {
            return getExposure(out value, type);
        }

        /// <summary>
        /// Handles DeviceDetached: when the manager still lists cameras but not this one, the
        /// shared handle is reset to zero for the next native call.
        /// </summary>
        private void UpdateDevice(string notificationName, object sender, object userInfo) {
            if (userInfo != null) {
                if (ICCameraManager.sharedManager.cameras.Count > 0) {
                    if (!ICCameraManager.sharedManager.cameras.Contains((ICCamera) this)) {
                        _deviceHandle = new IntPtr();
                    }
                }
            }
        }

        /// <summary>
        /// Removes the observer added in the constructor after the base detach steps.
        /// </summary>
        public override void PrepareToDetach() {
            base.PrepareToDetach();
            NSNotificationCenter.defaultCenter.removeNotificationObserver("DeviceDetached", UpdateDevice);
        }
    }
}
