/*
 * Drives a USB camera through a UVC extension unit by calling the native UVC_XU function. Each
 * call passes a control selector, a get or set mode and a byte buffer whose first two bytes are
 * fixed header values. No change events come from the device, so a caller must keep calling
 * UpdateSelfInfoFast, which reads key, autofocus, white-balance and exposure status under a lock.
 * It caches the decoded values in fields and posts NSNotificationCenter notifications when they
 * change. The getters return those cached fields, while the setters write straight to the device
 * and post matching notifications on success.
 */
using com.dormetro.windows.ToolKit;
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace com.dormetro.windows.CameraKit
{
    public class ICCameraV4K_Quatadex : ICIPEVOCamera
    {
        /// <summary>
        /// Control selectors passed as cmd_id to UVC_XU; each addresses one control inside the
        /// extension unit named by UVCExtensionGuid and NodeID.
        /// </summary>
        const int XU_ONE_FORCE_AF_CTRL = 0x02;
        const int XU_AFSTATUS_CTRL = 0x04;
        const int XU_AWB_CTRL = 0x05;
        const int XU_EV_CTRL = 0x06;
        const int XU_KEYSTATUS_CTRL = 0x08;
        const int XU_VERSION_CTRL = 0x07;

        public Guid UVCExtensionGuid = new Guid("DDDF7394-973E-4727-BED9-04ED6426DC67");
        public int NodeID = 0x02; // XU_ONE-TOUCH_FX_CUSTOM_CTRL

        /// <summary>
        /// Mode values passed to UVC_XU, hiding the base class members of the same name;
        /// setAutoExposure also uses them as the one-bit auto flag.
        /// </summary>
        public new const int SetMode = 0x01;
        public new const int GetMode = 0x00;

        /// <summary>
        /// Native device handle passed by ref to every UVC_XU call so the native side can set and
        /// reuse it; _UpdateDevice sets it back to zero.
        /// </summary>
        private IntPtr _deviceHandle = System.IntPtr.Zero;
        /// <summary>
        /// True while the device reports a focus run in progress; blocks new button-triggered focus
        /// runs and makes startFocus skip the device.
        /// </summary>
        private bool _isFocusAction = false;
        /// <summary>
        /// Edge latch for the hardware focus button, so a button held across several polls fires
        /// DeviceFocusButtonPress only once until the device reports it released.
        /// </summary>
        private bool _isDeviceFocusButtonPress = false;
        /// <summary>
        /// Cached auto-exposure state; only changed by setExposure, by a successful
        /// setAutoExposure, or by polling when the device reports a new exposure value.
        /// </summary>
        protected bool _isAutoExposure = false;
        /// <summary>
        /// Cached exposure level in the 1..15 range accepted by polling; setAutoExposure also sends
        /// its low four bits.
        /// </summary>
        protected short _exposureValue = 8;
        protected int _whitebalanceValue = 0;
        private int _focusDistance = 0;
        /// <summary>
        /// Starts at -1, which matches neither mode, so the first successful poll always posts a
        /// focus-mode notification.
        /// </summary>
        private int _focusModeIndex = -1;
        /// <summary>
        /// Set when a focus run is started by the button or startFocus; polling posts begin and end
        /// events only while it is set, and clears it after the end event.
        /// </summary>
        private bool _isFocusButtonPress = false;
        /// <summary>
        /// Notification payloads reused across posts; each is filled with the "Camera" entry only
        /// on first use, except the exposure one, which is rebuilt each time because its value
        /// changes.
        /// </summary>
        private Hashtable _postDeviceFocusButtonPressData = new Hashtable();
        private Hashtable _postFocusChangedData = new Hashtable();
        private Hashtable _postFocusBeginData = new Hashtable();
        private Hashtable _postFocusEndData = new Hashtable();
        private Hashtable _postSingleFocusData = new Hashtable();
        private Hashtable _postContinuousFocusData = new Hashtable();
        private Hashtable _postExposureChangedData = new Hashtable();

        /// <summary>
        /// Device path encoded with the system default code page, computed once because the native
        /// call takes the path as bytes.
        /// </summary>
        private readonly byte[] _devicePathByte;
        /// <summary>
        /// Shared request and reply buffer for the four polling queries, each of which overwrites
        /// the reply bytes the previous one left.
        /// </summary>
        private byte[] _pollingCommand = new byte[11];
        /// <summary>
        /// Scratch buffer for assembling four bytes into an Int32; bytes 2 and 3 are zeroed before
        /// each conversion so only two bytes count.
        /// </summary>
        private readonly byte[] _pollingResult = new byte[11];

        readonly object _lockObject = new object();


        /// <summary>
        /// Enables the white-balance capability, caches the encoded path and subscribes to
        /// DeviceDetached; PrepareToDetach removes that subscription.
        /// </summary>
        public ICCameraV4K_Quatadex(System.Object device) : base(device)
        {
            SupportCapability[ICCamera.Capability.WhiteBalance] = true;
            _devicePathByte = System.Text.Encoding.Default.GetBytes(Device.DevicePath);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceDetached", _UpdateDevice);
        }

        public override string Model
        {
            get
            {
                return "DORMETRO V4K Quatadex";
            }
        }

        public override string ShortModel
        {
            get
            {
                return "V4K";
            }
        }

        /// <summary>
        /// Takes the four characters after "pid_" in the device path. If "pid_" is absent, IndexOf
        /// gives -1 and the substring starts at index 3.
        /// </summary>
        public override string PID

        {
            get
            {
                if (Device != null)
                {
                    return Device.DevicePath.Substring(Device.DevicePath.IndexOf("pid_") + 4, 4);
                }
                else
                {
                    return base.PID;
                }
            }
        }

        /// <summary>
        /// Zeroes the cached handle when a detach notification carries userInfo, the manager still
        /// lists cameras, and this camera is no longer among them.
        /// </summary>
        private void _UpdateDevice(string notificationName, object sender, object userInfo)
        {
            if (userInfo != null && ICCameraManager.sharedManager.cameras.Count > 0 && !ICCameraManager.sharedManager.cameras.Contains(this))
            {
                _deviceHandle = System.IntPtr.Zero;
            }
        }

        /*
         * 
         * Due to the lack of notification mechanism, we have to do active polling.
         * 
        */
        public override void UpdateSelfInfoFast()
        {
            // Serializes polling passes; the shared _pollingCommand and _pollingResult buffers
            // would be corrupted by two passes running at once.
            lock (_lockObject)
            {
                // Each of the four queries has its own try, so a failure in one does not skip the
                // others; the outer catch swallows anything that escapes.
                try
                {
                    // Header bytes are set once before all four reads, and the same buffer is
                    // reused by each of them.
                    _pollingCommand[0] = 0x65;
                    _pollingCommand[1] = 0x60;
                    try
                    {
                        if ((USB != null) &&
                            UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, XU_KEYSTATUS_CTRL, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            // Bit 0 of reply byte 2 is the button state. A press while no latch is
                            // set and no focus is running posts DeviceFocusButtonPress and starts
                            // a focus run.
                            if ((_pollingCommand[2] & 0x01) == 0x01 && !_isDeviceFocusButtonPress && !_isFocusAction)
                            {
                                _isDeviceFocusButtonPress = true;
                                _isFocusButtonPress = true;
                                if (_postDeviceFocusButtonPressData.Count == 0)
                                {
                                    _postDeviceFocusButtonPressData.Add("Camera", this);
                                }
                                NSNotificationCenter.defaultCenter.postNotification("DeviceFocusButtonPress", this, _postDeviceFocusButtonPressData);
                                startFocus();
                            }
                            // The latch is cleared only when the button bit reads 0, so a new
                            // press is recognised after a release.
                            if ((_pollingCommand[2] & 0x01) == 0x00)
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
                        if ((USB != null) && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, XU_AFSTATUS_CTRL, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            // Begin and end events come only for focus runs started here or by
                            // startFocus. Bit 5 going high posts DeviceFocusBegin once, and going
                            // low afterwards posts DeviceFocusEnd and clears both flags.
                            if (_isFocusButtonPress)
                            {
                                if (((_pollingCommand[2] & 0x20) >> 5) == 0x01)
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
                            // Bit 6 of byte 2 selects the mode: 1 is Continuous, 0 is Single. A
                            // notification is posted only when the decoded mode differs from the
                            // cached one.
                            int autoFocusMode = (_pollingCommand[2] & 0x40) >> 6 == 0x01 ? (int)AutoFocusMode.Continuous : (int)AutoFocusMode.Single;
                            if (_focusModeIndex != autoFocusMode)
                            {
                                _focusModeIndex = autoFocusMode;
                                switch ((AutoFocusMode)_focusModeIndex)
                                {
                                    case AutoFocusMode.Single:
                                        if (_postSingleFocusData.Count == 0)
                                        {
                                            _postSingleFocusData.Add("Camera", this);
                                        }
                                        NSNotificationCenter.defaultCenter.postNotification("DeviceSingleFocus", this, _postSingleFocusData);
                                        break;
                                    case AutoFocusMode.Continuous:
                                        if (_postContinuousFocusData.Count == 0)
                                        {
                                            _postContinuousFocusData.Add("Camera", this);
                                        }
                                        NSNotificationCenter.defaultCenter.postNotification("DeviceContinuousFocus", this, _postContinuousFocusData);
                                        break;
                                    default:
                                        break;
                                }
                            }
                            // Focus distance is 12 bits, with byte 3 as the low byte and the low
                            // nibble of byte 2 as the high part. For example, byte 2 = 0x2B and
                            // byte 3 = 0x10 give bytes {0x10, 0x0B, 0, 0}, which is 0x0B10 = 2832
                            // on a little-endian machine.
                            _pollingResult[0] = _pollingCommand[3];
                            _pollingResult[1] = (byte)(_pollingCommand[2] & 0x0F);
                            _pollingResult[2] = 0x00;
                            _pollingResult[3] = 0x00;
                            _focusDistance = BitConverter.ToInt32(_pollingResult, 0);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        if ((USB != null) && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, XU_AWB_CTRL, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            // Bit 7 of byte 2 set means manual white balance; clear means auto.
                            if (((_pollingCommand[2] & 0x80) >> 7) == 0x01)
                            {
                                //manual
                                IsAutoWhiteBalance = false;
                            }
                            else
                            {
                                //auto
                                IsAutoWhiteBalance = true;
                            }
                            // White balance is 15 bits, with byte 3 as the low byte and the low
                            // seven bits of byte 2 as the high part. For example, byte 2 = 0x85
                            // and byte 3 = 0x20 read as manual with value 0x0520 = 1312.
                            _pollingResult[0] = _pollingCommand[3];
                            _pollingResult[1] = (byte)(_pollingCommand[2] & 0x7F);
                            _pollingResult[2] = 0x00;
                            _pollingResult[3] = 0x00;
                            _whitebalanceValue = BitConverter.ToInt32(_pollingResult, 0);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        if ((USB != null) && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, XU_EV_CTRL, GetMode, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            // Only the low nibble carries exposure. Values 0, and anything equal
                            // to the cached value, are ignored, so a notification fires only on a
                            // real change within 1..15.
                            int value = _pollingCommand[2] & 0x0F;
                            if (value >= 1 && value <= 15 && _exposureValue != value)
                            {
                                _exposureValue = (short)value;
                                if (!_isAutoExposure)
                                {
                                    // A device-reported exposure change turns auto exposure on
                                    // through the device if it was off, which also posts
                                    // AutoExposureChanged.
                                    setAutoExposure(true);
                                }
                                // The payload is cleared and refilled because Hashtable.Add throws
                                // on a key that already exists.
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
                    catch (Exception error)
                    {
                        // Only errors from the exposure query are logged; the logger payload
                        // carries the thread id under "0" and the exception text under "1".
                        if (ICCameraManager.IsSupportLog)
                        {
                            Hashtable parameters = new Hashtable
                            {
                                { "0" , Thread.CurrentThread.ManagedThreadId },
                                { "1" , error.ToString() }
                            };
                            NSNotificationCenter.defaultCenter.postNotification("Logger", this, parameters);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Forces auto exposure on, so bit 7 of byte 2 is 0, and puts the low four bits of value in
        /// the low nibble. For example, value 9 sends 0x09. On success it caches the value and
        /// posts both ExposureChanged and BrightnessChanged, because brightness is routed through
        /// exposure.
        /// </summary>
        public override ICCamera.CommandReturnValue setExposure(short value)
        {
            _isAutoExposure = true;
            byte[] command = new byte[16];
            command[0] = 0x65;
            command[1] = 0x60;
            command[2] = (byte)(((byte)(_isAutoExposure ? 0 : 1) << 7) | (value & 0x0F));
            if (USB != null)
            {
                if (UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, XU_EV_CTRL, SetMode, command, command.Length, ref _deviceHandle) == 0)
                {
                    _exposureValue = value;
                    Hashtable parameters = new Hashtable
                    {
                        { "Camera", this },
                        { "ExposureValue", value }
                    };
                    NSNotificationCenter.defaultCenter.postNotification("ExposureChanged", this, parameters);
                    Hashtable parameters1 = new Hashtable
                    {
                        { "Camera", this },
                        { "BrightnessValue", value }
                    };
                    NSNotificationCenter.defaultCenter.postNotification("BrightnessChanged", this, parameters1);
                }
                else
                {
                    if (ICCameraManager.IsSupportLog)
                    {
                        Hashtable parameters = new Hashtable();
                        parameters.Add("0", Thread.CurrentThread.ManagedThreadId);
                        parameters.Add("1", new StackTrace(true).GetFrame(0).GetFileLineNumber());
                        parameters.Add("2", new StackTrace(true).GetFrame(0).GetFileName());
                        parameters.Add("3", new StackTrace(true).GetFrame(0).GetMethod().Name);
                        parameters.Add("4", new StackTrace(true).GetFrame(1).GetMethod().Name);
                        parameters.Add("5", string.Format("SetExposure fail!!"));
                    }
                }
            }
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Range queries go to the base class; Current returns the value cached by polling or
        /// setExposure, and any other type yields 0.
        /// </summary>
        public override ICCamera.CommandReturnValue getExposure(out short value, ICCamera.PropertyValueType type)
        {
            switch (type)
            {
                case ICCamera.PropertyValueType.Max:
                case ICCamera.PropertyValueType.Min:
                case ICCamera.PropertyValueType.DefaultValue:
                case ICCamera.PropertyValueType.Resolution:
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
        /// Bit 7 of byte 2 is GetMode (0) for auto and SetMode (1) for manual, combined with the
        /// cached exposure nibble. For example, false with exposure 8 sends 0x88. The cached flag
        /// changes only when the device accepts the write.
        /// </summary>
        public override ICCamera.CommandReturnValue setAutoExposure(bool value)
        {
            byte[] command = new byte[16];
            command[0] = 0x65;
            command[1] = 0x60;
            command[2] = (byte)(((byte)(value ? GetMode : SetMode) << 7) | (_exposureValue & 0x0F));
            if (USB != null)
            {
                if (UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, XU_EV_CTRL, SetMode, command, command.Length, ref _deviceHandle) == 0)
                {
                    _isAutoExposure = value;
                    Hashtable parameters = new Hashtable
                    {
                        { "Camera", this },
                        { "AutoExposureStatus", value }
                    };
                    NSNotificationCenter.defaultCenter.postNotification("AutoExposureChanged", this, parameters);
                }
                else
                {
                    if (ICCameraManager.IsSupportLog)
                    {
                        Hashtable parameters = new Hashtable
                        {
                            { "0" , Thread.CurrentThread.ManagedThreadId },
                            { "1" , new StackTrace(true).GetFrame(0).GetFileLineNumber() },
                            { "2" , new StackTrace(true).GetFrame(0).GetFileName() },
                            { "3" , new StackTrace(true).GetFrame(0).GetMethod().Name },
                            { "4" , new StackTrace(true).GetFrame(1).GetMethod().Name },
                            { "5" , string.Format("SetAutoExposure fail!!") }
                        };
                    }
                }
            }
            else
            {
                // Without a USB device there is no device to write to, so the call reports Failed.
                return ICCamera.CommandReturnValue.Failed;
            }
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Returns the cached flag without asking the device.
        /// </summary>
        public override ICCamera.CommandReturnValue getAutoExposure(out bool value)
        {
            value = _isAutoExposure;
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Range queries go to the base class; Current and every other type return the
        /// white-balance value cached by the last poll, truncated to short.
        /// </summary>
        public override ICCamera.CommandReturnValue getWhiteBalance(out short value, ICCamera.PropertyValueType type)
        {
            switch (type)
            {
                case ICCamera.PropertyValueType.Max:
                case ICCamera.PropertyValueType.Min:
                case ICCamera.PropertyValueType.DefaultValue:
                case ICCamera.PropertyValueType.Resolution:
                    return base.getWhiteBalance(out value, type);
                case ICCamera.PropertyValueType.Current:
                    break;
                default:
                    break;
            }
            value = (short)_whitebalanceValue;
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Range queries go to the base class; Current and any other type return the 12-bit focus
        /// distance cached by polling.
        /// </summary>
        public override ICCamera.CommandReturnValue getFocus(out short value, ICCamera.PropertyValueType type)
        {
            switch (type)
            {
                case ICCamera.PropertyValueType.Max:
                case ICCamera.PropertyValueType.Min:
                case ICCamera.PropertyValueType.DefaultValue:
                case ICCamera.PropertyValueType.Resolution:
                    return base.getFocus(out value, type);
                case ICCamera.PropertyValueType.Current:
                    break;
                default:
                    break;
            }
            value = (short)_focusDistance;
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Writes 0 for Single or 1 for Continuous to the autofocus status control. Any other mode
        /// returns Failed before the device is touched. The cached mode is not updated here; the
        /// next poll reads it back from the device.
        /// </summary>
        public override ICCamera.CommandReturnValue setAutoFocusMode(ICCamera.AutoFocusMode value)
        {
            byte[] command = new byte[11];
            command[0] = 0x65;
            command[1] = 0x60;
            switch (value)
            {
                case ICCamera.AutoFocusMode.Single:
                    command[2] = 0x00;
                    break;
                case ICCamera.AutoFocusMode.Continuous:
                    command[2] = 0x01;
                    break;
                default:
                    return ICCamera.CommandReturnValue.Failed;
            }
            try
            {
                if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, XU_AFSTATUS_CTRL, SetMode, command, command.Length, ref _deviceHandle) == 0)
                {
                    switch (value)
                    {
                        case ICCamera.AutoFocusMode.Single:
                            Hashtable parameters1 = new Hashtable
                            {
                                { "Camera", this }
                            };
                            NSNotificationCenter.defaultCenter.postNotification("DeviceSingleFocus", this, parameters1);
                            break;
                        case ICCamera.AutoFocusMode.Continuous:
                            Hashtable parameters2 = new Hashtable
                            {
                                { "Camera", this }
                            };
                            NSNotificationCenter.defaultCenter.postNotification("DeviceContinuousFocus", this, parameters2);
                            break;
                        default:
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
        /// Casts the cached mode field, so before the first successful poll the result is the enum
        /// value for -1.
        /// </summary>
        public override ICCamera.CommandReturnValue getAutoFocusMode(out ICCamera.AutoFocusMode value)
        {
            value = (ICCamera.AutoFocusMode)_focusModeIndex;
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Skips the device while a focus run is already being reported. Otherwise it sets
        /// _isFocusButtonPress so that polling reports DeviceFocusBegin and DeviceFocusEnd for this
        /// run, then sends the one-shot focus command.
        /// </summary>
        public override ICCamera.CommandReturnValue startFocus()
        {
            if (!_isFocusAction)
            {
                byte[] command = new byte[11];
                command[0] = 0x65;
                command[1] = 0x60;
                command[2] = 0xaf;
                _isFocusButtonPress = true;
                try
                {
                    if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, XU_ONE_FORCE_AF_CTRL, SetMode, command, command.Length, ref _deviceHandle) == 0)
                    {
                        return ICCamera.CommandReturnValue.Successed;
                    }
                }
                catch (Exception)
                {
                }
                _isFocusAction = true;
            }
            return ICCamera.CommandReturnValue.Failed;
        }

        /// <summary>
        /// Brightness has no control of its own; it reads and writes the exposure value.
        /// </summary>
        public override ICCamera.CommandReturnValue setBrightness(short value)
        {
            return setExposure(value);
        }

        public override ICCamera.CommandReturnValue getBrightness(out short value, ICCamera.PropertyValueType type)
        {
            return getExposure(out value, type);
        }

        /// <summary>
        /// Native extension-unit call with cdecl convention; every caller treats a return of 0 as
        /// success and reads replies from data in GetMode.
        /// </summary>
        [DllImport("UVC_XU.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int UVC_XU(int vid, int pid, byte[] devicePath, Guid guid, int node_id, int cmd_id, int mode, byte[] data, int data_len, ref System.IntPtr deviceHandle);

        /// <summary>
        /// Removes the DeviceDetached observer added in the constructor so the notification center
        /// stops calling this camera after detach.
        /// </summary>
        public override void PrepareToDetach()
        {
            base.PrepareToDetach();
            NSNotificationCenter.defaultCenter.removeNotificationObserver("DeviceDetached", _UpdateDevice);
        }
    }
}
