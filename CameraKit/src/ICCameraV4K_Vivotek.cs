/*
 * Reads and writes camera state through the native UVC_XU function, sending 16-byte buffers with a
 * two-byte header and decoding status bits from bytes 2 and 3. UpdateSelfInfoFast polls the
 * button, focus, white-balance and exposure commands under a lock and caches the decoded values.
 * It posts NSNotificationCenter notifications on a button press, focus start and end, a focus-mode
 * change or a new exposure. The setters write the same commands in set mode with local buffers and
 * post the matching notification when the write returns 0, while the getters answer UserSet
 * queries from the polled cache and pass most other queries to the base. The native handle is kept
 * in _deviceHandle across calls and reset when a DeviceDetached notification shows this camera is
 * no longer managed.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using com.dormetro.windows.ToolKit;

namespace com.dormetro.windows.CameraKit
{
    public class ICCameraV4K_Vivotek : ICIPEVOCamera
    {
        /// <summary>
        /// Node and command ids passed to UVC_XU; GetMode (0) reads into the buffer and SetMode (1)
        /// writes it.
        /// </summary>
        public const int NodeID = 2;
        public const int CommandIDForceFocus = 0x2;
        public const int CommandIDFocusStatus = 0x4;
        public const int CommandIDWhitebalanceStatus = 0x5;
        public const int CommandIDExposureStatus = 0x6;
        public const int CommandIDButtonStatus = 0x8;
        public const int SetMode = 0x1;
        public const int GetMode = 0x0;

        /// <summary>
        /// The byte array is passed to native code and read back by callers after reads, and
        /// deviceHandle is passed by ref, so a handle can be kept between calls. Callers treat only
        /// a 0 return as success.
        /// </summary>
        [DllImport("UVC_XU.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int UVC_XU(int vid, int pid, byte[] devicePath, Guid guid, int node_id, int cmd_id, int mode, byte[] data, int data_len, ref IntPtr deviceHandle);

        public readonly Guid UVCExtensionGuid = new Guid("0FB885C3-68C2-4547-90F7-8F47579D95FC");
        /// <summary>
        /// Handle passed by ref to every UVC_XU call; UpdateDevice clears it when this camera
        /// leaves the manager's list.
        /// </summary>
        private IntPtr _deviceHandle = IntPtr.Zero;

        private readonly byte[] _devicePathByte;
        private readonly Hashtable _postDeviceFocusButtonPressData = new Hashtable();
        private readonly Hashtable _postFocusChangedData = new Hashtable();
        private readonly Hashtable _postFocusBeginData = new Hashtable();
        private readonly Hashtable _postFocusEndData = new Hashtable();

        private readonly Hashtable _postSingleFocusData = new Hashtable();
        private readonly Hashtable _postContinuousFocusData = new Hashtable();
        private readonly Hashtable _postExposureChangedData = new Hashtable();
        /// <summary>
        /// Shared polling buffer; the setters and startFocus use local buffers of the same name, so
        /// they never overwrite it during a poll.
        /// </summary>
        private byte[] _pollingCommand = new byte[16];
        private readonly byte[] _pollingResult = new byte[16];
        private readonly object _lockObject = new object();

        /// <summary>
        /// True between DeviceFocusBegin and DeviceFocusEnd; while it is set, startFocus refuses
        /// and button presses are not reported.
        /// </summary>
        private bool _isFocusAction;
        /// <summary>
        /// Raw button state from the last poll, kept so the press edge can be detected.
        /// </summary>
        private bool _isDeviceFocusButtonPress;
        /// <summary>
        /// Starts false, so the first external exposure change seen by polling switches auto
        /// exposure on.
        /// </summary>
        protected bool _isAutoExposure;
        /// <summary>
        /// Exposure cache starting at 8; setAutoExposure sends it in the low 4 bits of byte 2.
        /// </summary>
        protected short _exposureValue = 8;
        protected int _whitebalanceValue;
        /// <summary>
        /// Focus mode from bit 6 of the focus status: 0 is single and 1 is continuous. It is -1
        /// before the first successful read, so the first read always posts a mode notification.
        /// </summary>
        private int _focusModeIndex = -1;
        private int _focusDistance;
        /// <summary>
        /// Set by a button press or by startFocus. Focus start and end are only reported while it
        /// is set, and it is cleared when DeviceFocusEnd is posted.
        /// </summary>
        private bool _isFocusButtonPress;

        public ICCameraV4K_Vivotek(object device) : base(device)
        {
            SupportCapability[Capability.WhiteBalance]      = true;
            // Device path converted once to bytes in the system default encoding and passed to
            // every UVC_XU call.
            _devicePathByte = System.Text.Encoding.Default.GetBytes(Device.DevicePath);
            // This observer is removed in PrepareToDetach.
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceDetached", UpdateDevice);
        }

        public override string Model => "DORMETRO V4K Vivotek";
        public override string ShortModel => "V4K";

        /// <summary>
        /// Takes the four characters after "pid_" in the device path, so a path containing
        /// "pid_1a2b" gives "1a2b"; the match is case-sensitive. Falls back to the base when Device
        /// is null.
        /// </summary>
        public override string PID
        {
            get
            {
                if (Device != null)
                {
                    return Device.DevicePath.Substring(Device.DevicePath.IndexOf("pid_") + 4, 4);
                }
                return base.PID;
            }
        }

        /// <summary>
        /// Runs one polling pass under _lockObject in a fixed order: button status, focus status,
        /// white balance, exposure. Each read has its own try and is decoded only when UVC_XU
        /// returns 0, so one failing command does not stop the rest. The button read comes first so
        /// that a press sets _isFocusButtonPress before the focus read of the same pass.
        /// </summary>
        public override void UpdateSelfInfoFast()
        {
            lock(_lockObject)
            {
                try
                {
                    _pollingCommand[0] = 0x65;
                    _pollingCommand[1] = 0x60;
                    try
                    {
                        if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDButtonStatus, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            // Press edge: bit 0 of byte 2 is set, the previous poll saw the button
                            // released and no focus is running. This posts DeviceFocusButtonPress
                            // once and arms focus reporting.
                            if ((_pollingCommand[2] & 0x1) == 0x1 && !_isDeviceFocusButtonPress && !_isFocusAction)
                            {
                                _isDeviceFocusButtonPress = true;
                                _isFocusButtonPress = true;
                                if (_postDeviceFocusButtonPressData.Count == 0)
                                    _postDeviceFocusButtonPressData.Add("Camera", this);
                                NSNotificationCenter.defaultCenter.postNotification("DeviceFocusButtonPress", this, _postDeviceFocusButtonPressData);
                            }
                            // Release clears the edge state, which lets the next press be
                            // reported.
                            if ((_pollingCommand[2] & 0x1) == 0x0)
                            {
                                _isDeviceFocusButtonPress = false;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDFocusStatus, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            // Focus start and end are tracked only after a button press or
                            // startFocus; without one, changes in bit 5 are ignored.
                            if (_isFocusButtonPress)
                            {
                                // Bit 5 of byte 2 set means focusing is in progress.
                                if (((_pollingCommand[2] & 0x20) >> 5) == 0x1)
                                {
                                    if (!_isFocusAction)
                                    {
                                        if (_postFocusBeginData.Count == 0)
                                            _postFocusBeginData.Add("Camera", this);
                                        NSNotificationCenter.defaultCenter.postNotification("DeviceFocusBegin", this, _postFocusBeginData);
                                        _isFocusAction = true;
                                    }
                                }
                                else
                                {
                                    if (_isFocusAction)
                                    {
                                        if (_postFocusEndData.Count == 0)
                                            _postFocusEndData.Add("Camera", this);
                                        NSNotificationCenter.defaultCenter.postNotification("DeviceFocusEnd", this, _postFocusEndData);
                                        _isFocusAction = false;
                                        // Clearing the press flag ends tracking until the next
                                        // press or startFocus.
                                        _isFocusButtonPress = false;
                                    }
                                }
                            }
                            // Bit 6 of byte 2 selects the mode: byte 2 = 0x40 gives 1 (continuous)
                            // and 0x00 gives 0 (single).
                            var mode = ((_pollingCommand[2] & 0x40) >> 6) == 0x1 ? 1 : 0;
                            if (_focusModeIndex != mode)
                            {
                                _focusModeIndex = mode;
                                switch (_focusModeIndex)
                                {
                                    case 0:
                                        if (_postSingleFocusData.Count == 0)
                                            _postSingleFocusData.Add("Camera", this);
                                        NSNotificationCenter.defaultCenter.postNotification("DeviceSingleFocus", this, _postSingleFocusData);
                                        break;
                                    case 1:
                                        if (_postContinuousFocusData.Count == 0)
                                            _postContinuousFocusData.Add("Camera", this);
                                        NSNotificationCenter.defaultCenter.postNotification("DeviceContinuousFocus", this, _postContinuousFocusData);
                                        break;
                                }
                            }

                            // last focus status
                            _pollingResult[0] = _pollingCommand[3];
                            // Distance is byte 3 plus the low 4 bits of byte 2 as the high byte:
                            // byte 2 = 0x62 and byte 3 = 0x10 give 0x0210 = 528.
                            _pollingResult[1] = (byte)(_pollingCommand[2] & 0xf);
                            _pollingResult[2] = 0;
                            _pollingResult[3] = 0;
                            _focusDistance = BitConverter.ToInt32(_pollingResult, 0);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDWhitebalanceStatus, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            // Bit 7 of byte 2 set means manual white balance.
                            if (((_pollingCommand[2] & 0x80) >> 7) == 0x1)
                            {
                                IsAutoWhiteBalance = false;
                            }
                            else
                            {
                                IsAutoWhiteBalance = true;
                            }
                            //last whitebalance
                            _pollingResult[0] = _pollingCommand[3];
                            // Value is byte 3 plus the low 7 bits of byte 2 as the high byte: byte
                            // 2 = 0x05 and byte 3 = 0x00 give auto mode and 0x0500 = 1280.
                            _pollingResult[1] = (byte)(_pollingCommand[2] & 0x7f);
                            _pollingResult[2] = 0;
                            _pollingResult[3] = 0;
                            _whitebalanceValue = BitConverter.ToInt32(_pollingResult, 0);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDExposureStatus, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            // Exposure is the low 4 bits of byte 2; a reading of 0 is ignored and
                            // 1 to 15 are accepted.
                            int tmpExposureValue = _pollingCommand[2] & 0xF;
                            if (16 > tmpExposureValue && tmpExposureValue > 0)
                            {
                                // We do exposure command only on externel changes (timming also matter)
                                if (_exposureValue != tmpExposureValue)
                                {
                                    // The cache is updated before setAutoExposure, so the write it
                                    // sends carries the new value in its low 4 bits.
                                    _exposureValue = (short)tmpExposureValue;
                                    if (_isAutoExposure == false)
                                        setAutoExposure(true);
                                    // The payload is cleared and refilled because it carries the
                                    // new ExposureValue.
                                    if (_postExposureChangedData.Count > 0)
                                        _postExposureChangedData.Clear();
                                    _postExposureChangedData.Add("Camera", this);
                                    _postExposureChangedData.Add("ExposureValue", _exposureValue);
                                    NSNotificationCenter.defaultCenter.postNotification("ExposureChanged", this, _postExposureChangedData);
                                }


                            }
                        }
                    }
                    catch (Exception e)
                    {
                        if (ICCameraManager.IsSupportLog)
                        {
                            var logValue = new Hashtable
                            {
                                {"0", Thread.CurrentThread.ManagedThreadId},
                                {"1", e.ToString()}
                            };
                            NSNotificationCenter.defaultCenter.postNotification("Logger", this, logValue);
                        }
                    }


                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Writes the exposure with bit 7 of byte 2 clear and the value in the low 4 bits, so value
        /// 9 sends 0x09 and value 20 sends 0x04 (only 20 &amp; 0xF is kept). _isAutoExposure is set
        /// true before the write, whatever the result. Returns Successed even when USB is null or
        /// the write fails; ExposureChanged is posted only on success.
        /// </summary>
        public override CommandReturnValue setExposure(short value)
        {
            _isAutoExposure = true;
            byte[] _pollingCommand = new byte[16];
            _pollingCommand[0] = 0x65;
            _pollingCommand[1] = 0x60;
            int autoExposureMode = 0;
            _pollingCommand[2] = (byte)((autoExposureMode << 7) | (value & 0xf));
            if (USB != null)
            {
                if (UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDExposureStatus, SetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                {
                    // Caching the value means that if the next poll reads back the value just
                    // written, it does not post a second ExposureChanged.
                    _exposureValue = value;
                    var postData = new Hashtable
                        {
                            {"Camera", this},
                            {"ExposureValue", value}
                        };
                    NSNotificationCenter.defaultCenter.postNotification("ExposureChanged", this, postData);
                }
                else
                {
                    if (ICCameraManager.IsSupportLog)
                    {
                        var logValue = new Hashtable();
                        logValue.Add("0", Thread.CurrentThread.ManagedThreadId);
                        logValue.Add("1", new StackTrace(true).GetFrame(0).GetFileLineNumber());
                        logValue.Add("2", new StackTrace(true).GetFrame(0).GetFileName());
                        logValue.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
                        logValue.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
                        logValue.Add("5", String.Format("SetExposure fail!!"));
                    }
                }
            }
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// UserSet returns the cached exposure and any type not listed returns 0; both report
        /// Successed.
        /// </summary>
        public override CommandReturnValue getExposure(out short value, PropertyValueType type = PropertyValueType.Current)
        {
            switch (type)
            {
                case PropertyValueType.Current:
                case PropertyValueType.Min:
                case PropertyValueType.Max:
                case PropertyValueType.Default:
                    return base.getExposure(out value, type);
                case PropertyValueType.UserSet:
                    value = _exposureValue;
                    break;
                default:
                    value = 0;
                    break;
            }
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Bit 7 of byte 2 is 0 for auto and 1 for manual, with the cached exposure in the low 4
        /// bits, so turning auto off with exposure 8 sends 0x88. _isAutoExposure changes only when
        /// the write returns 0, and the result is Failed only when USB is null.
        /// </summary>
        public override CommandReturnValue setAutoExposure(bool value)
        {
            byte[] _pollingCommand = new byte[16];
            _pollingCommand[0] = 0x65;
            _pollingCommand[1] = 0x60;
            int autoExposureMode = value ? 0 : 1;
            _pollingCommand[2] = (byte)((autoExposureMode << 7) | (_exposureValue & 0xf));
            if (USB != null)
            {
                if (UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDExposureStatus, SetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                {
                    _isAutoExposure = value;
                    var postData = new Hashtable
                        {
                            {"Camera", this},
                            {"AutoExposureStatus", value}
                        };
                    NSNotificationCenter.defaultCenter.postNotification("AutoExposureChanged", this, postData);
                }
                else
                {
                    if (ICCameraManager.IsSupportLog)
                    {
                        var logValue = new Hashtable();
                        logValue.Add("0", Thread.CurrentThread.ManagedThreadId);
                        logValue.Add("1", new StackTrace(true).GetFrame(0).GetFileLineNumber());
                        logValue.Add("2", new StackTrace(true).GetFrame(0).GetFileName());
                        logValue.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
                        logValue.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
                        logValue.Add("5", String.Format("SetAutoExposure fail!!"));
                    }
                }
            }
            else
            {
                return CommandReturnValue.Failed;
            }
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Returns the cached flag, not a device read.
        /// </summary>
        public override CommandReturnValue getAutoExposure(out bool value)
        {
            value = _isAutoExposure;
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// UserSet, and any type not listed, returns the white-balance value from the last poll;
        /// Current, Min, Max and Default go to the base.
        /// </summary>
        public override CommandReturnValue getWhiteBalance(out short value, PropertyValueType type = PropertyValueType.Current)
        {
            switch (type)
            {
                case PropertyValueType.Current:
                case PropertyValueType.Min:
                case PropertyValueType.Max:
                case PropertyValueType.Default:
                    return base.getWhiteBalance(out value, type);
                case PropertyValueType.UserSet:
                    break;
            }
            value = (short)_whitebalanceValue;
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// UserSet, and any type not listed, returns the focus distance from the last poll;
        /// Current, Min, Max and Default go to the base.
        /// </summary>
        public override CommandReturnValue getFocus(out short value, PropertyValueType type = PropertyValueType.Current)
        {
            switch (type)
            {
                case PropertyValueType.Current:
                case PropertyValueType.Min:
                case PropertyValueType.Max:
                case PropertyValueType.Default:
                    return base.getFocus(out value, type);
                case PropertyValueType.UserSet:
                    break;
            }
            value = (short)_focusDistance;
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Writes byte 2 = 0x00 for single or 0x01 for continuous with the focus status command in
        /// set mode, and posts the matching mode notification when the write returns 0. Only an
        /// unsupported mode returns Failed; a failed or throwing write still returns Successed.
        /// _focusModeIndex is not changed here, so the next poll posts a mode notification if it
        /// reads a mode different from the cached one.
        /// </summary>
        public override CommandReturnValue setAutoFocusMode(AutoFocusMode value)
        {
            byte[] _pollingCommand = new byte[16];
            _pollingCommand[0] = 0x65;
            _pollingCommand[1] = 0x60;
            switch (value)
            {
                case AutoFocusMode.Single:
                    _pollingCommand[2] = 0x00;
                    break;
                case AutoFocusMode.Continuous:
                    _pollingCommand[2] = 0x01;
                    break;
                default:
                    return CommandReturnValue.Failed;
            }
            try
            {
                if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDFocusStatus, SetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                {
                    switch (value)
                    {
                        case AutoFocusMode.Single:
                            NSNotificationCenter.defaultCenter.postNotification("DeviceSingleFocus", this, new Hashtable
                        {
                            {"Camera", this}
                        });
                            break;
                        case AutoFocusMode.Continuous:
                            NSNotificationCenter.defaultCenter.postNotification("DeviceContinuousFocus", this, new Hashtable
                        {
                            {"Camera", this}
                        });
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Casts the mode index cached by polling; it is -1 until a focus read succeeds.
        /// </summary>
        public override CommandReturnValue getAutoFocusMode(out AutoFocusMode value)
        {
            value = (AutoFocusMode)_focusModeIndex;
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Returns Failed while a focus action is in progress. Otherwise it arms focus reporting
        /// before the write, so the next poll can post DeviceFocusBegin and DeviceFocusEnd, and
        /// sends 0xaf in byte 2 with the force-focus command. Returns Successed only when UVC_XU
        /// returns 0.
        /// </summary>
        public override CommandReturnValue startFocus()
        {
            if (!_isFocusAction)
            {
                byte[] _pollingCommand = new byte[16];
                _pollingCommand[0] = 0x65;
                _pollingCommand[1] = 0x60;
                _pollingCommand[2] = 0xaf;
                _isFocusButtonPress = true;
                try
                {
                    if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, CommandIDForceFocus, SetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                    {
                        return CommandReturnValue.Successed;
                    }
                }
                catch (Exception)
                {
                }
            }
            return CommandReturnValue.Failed;
        }

        /// <summary>
        /// On DeviceDetached with a non-null userInfo, drops the handle when the manager still
        /// lists cameras but not this one, so the next UVC_XU call starts from IntPtr.Zero. If the
        /// list is empty the handle is kept.
        /// </summary>
        private void UpdateDevice(string notificationName, object sender, object userInfo)
        {
            if (userInfo != null && ICCameraManager.sharedManager.cameras.Count > 0 && !ICCameraManager.sharedManager.cameras.Contains(this))
            {
                _deviceHandle = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Runs the base preparation, then removes the DeviceDetached observer added in the
        /// constructor.
        /// </summary>
        public override void PrepareToDetach()
        {
            base.PrepareToDetach();
            NSNotificationCenter.defaultCenter.removeNotificationObserver("DeviceDetached", UpdateDevice);
        }
    }
}
