/*
 * Polls a camera through UVC_XU calls for focus, white-balance, exposure, rotation and button
 * state, and turns changes into NSNotificationCenter posts. UpdateSelfInfoFast is the polling
 * entry point. It reuses one 16-byte buffer, writing a two-byte header into bytes 0 and 1 and
 * decoding status bits from bytes 2 and 3 after each read, and it caches the decoded values in
 * fields that the getters return. Autofocus mode and autofocus on/off are kept only in fields set
 * by the setters, and single mode is applied by pinning the current focus as a manual DirectShow
 * value on the Dispatcher. During polling, and on each setDeviceButtonLock call, the button lock
 * is written to the device when the lock setting is on; the polling write happens at most once
 * every two seconds.
 */
using System;
using System.Collections;
using System.Threading;
using com.dormetro.windows.ToolKit;

namespace com.dormetro.windows.CameraKit
{
    public class ICCameraDoCam : ICCameraV4KSunplus
    {
        public const int CommandIDEffect = 3;

        /// <summary>
        /// Payload for DeviceRotate posts from polling; it gets its single "Camera" entry on first
        /// use and the same instance is posted each time.
        /// </summary>
        private readonly Hashtable _postDeviceRotateData = new Hashtable();
        private readonly byte[] _devicePathByte;
        private IntPtr _deviceHandle = IntPtr.Zero;
        /// <summary>
        /// Shared request and response buffer for UpdateSelfInfoFast: bytes 0 and 1 carry the
        /// request header and bytes 2 and 3 are read back as status. Methods that talk to the
        /// device outside polling declare a local buffer of the same name, so they do not overwrite
        /// this one.
        /// </summary>
        private byte[] _pollingCommand = new byte[16];
        /// <summary>
        /// Last rotation state read from command 3, bit 6 of byte 2; polling posts DeviceRotate
        /// only when it reads a different value.
        /// </summary>
        private bool _isDeviceRotated;
        private readonly object _lockObject = new object();

        private readonly Hashtable _postFocusBeginData = new Hashtable();
        private readonly Hashtable _postFocusEndData = new Hashtable();

        private readonly Hashtable _postSingleFocusData = new Hashtable();
        private readonly Hashtable _postContinuousFocusData = new Hashtable();
        private readonly Hashtable _postExposureChangedData = new Hashtable();
        /// <summary>
        /// Scratch for building a 32-bit value from two response bytes; bytes 2 and 3 are zeroed
        /// before each conversion, so only the low 16 bits can be non-zero.
        /// </summary>
        private readonly byte[] _pollingResult = new byte[16];
        private int _focusModeIndex = -1;
        /// <summary>
        /// Rotate button state from the previous poll, used to post DeviceRotate only on the press
        /// edge.
        /// </summary>
        private bool isRotateKeyPress = false;
        /// <summary>
        /// Time of the last periodic button-lock write; it starts at DateTime.MinValue, so the
        /// first successful button poll writes the lock at once.
        /// </summary>
        private DateTime _lastDateTime;
        /// <summary>
        /// True while the last focus poll had bit 5 of byte 2 set; the change from true to false is
        /// what triggers DeviceFocusEnd.
        /// </summary>
        private bool _isFocusAction;
        /// <summary>
        /// Focus distance decoded by the last focus poll; getFocus returns it for
        /// PropertyValueType.UserSet.
        /// </summary>
        private int _focusDistance;
        /// <summary>
        /// Autofocus mode kept only in this field: setAutoFocusMode writes it, getAutoFocusMode
        /// returns it, and polling uses it to choose which focus-mode notification to post.
        /// </summary>
        private AutoFocusMode fakeAutoFocusMode = AutoFocusMode.Continuous;
        /// <summary>
        /// Autofocus on/off as last passed to setAutoFocus; getAutoFocus returns this instead of a
        /// device value.
        /// </summary>
        private bool m_user_fake_isAutoFocus = false;
        public ICCameraDoCam(object device) : base(device)
        {
            // Device path converted once to bytes in the system default encoding and passed to
            // every UVC_XU call.
            _devicePathByte = System.Text.Encoding.Default.GetBytes(Device.DevicePath);
            SupportCapability[Capability.DeviceRotation]    = true;
            SupportCapability[Capability.LockDeviceButton]  = true;
            SupportCapability[Capability.ManualAutoFocusMode] = true;
        }

        public override string Model => "DORMETRO Do-Cam";
        public override string ShortModel => "Do-cam";

        /// <summary>
        /// Runs one polling pass. The focus, white-balance and exposure reads (commands 4, 5 and 6,
        /// mode 0) run under _lockObject, then the rotation and button reads (commands 3 and 8) run
        /// after the lock is released. Each read is decoded only when UVC_XU returns 0, and each
        /// has its own try, so a failure in one leaves the others to run.
        /// </summary>
        public override void UpdateSelfInfoFast()
        {
            lock(_lockObject)
            {
                try
                {
                    // Header bytes are written once here and are not rewritten between the next
                    // three reads.
                    _pollingCommand[0] = 0x65;
                    _pollingCommand[1] = 0x60;
                    try
                    {
                        if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, 4, 0, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            // Bit 5 of byte 2 means focusing is in progress; for example byte 2 =
                            // 0x23 reads as focusing.
                            if ((_pollingCommand[2] & 0x20) >> 5 == 1)
                            {
                                if (!_isFocusAction)
                                {
                                    _isFocusAction = true;
                                }
                            }
                            else
                            {
                                // Focus has stopped after being in progress: post DeviceFocusEnd
                                // once and clear the flag, so later idle polls stay quiet.
                                if (_isFocusAction)
                                {
                                    if (_postFocusEndData.Count == 0)
                                        _postFocusEndData.Add("Camera", this);
                                    NSNotificationCenter.defaultCenter.postNotification("DeviceFocusEnd", this, _postFocusEndData);
                                    _isFocusAction = false;
                                    AutoFocusMode tmpMode;
                                    getAutoFocusMode(out tmpMode);
                                    // In single mode the lens is held where it stopped by writing
                                    // the current focus back as a manual DirectShow value. The
                                    // work is queued with Dispatcher.InvokeAsync, so it does not
                                    // block the poll.
                                    if (tmpMode == AutoFocusMode.Single)
                                    {
                                        Dispatcher.InvokeAsync(() =>
                                        {
                                            short value;
                                            getFocus(out value);
                                            SetCameraControlFlag(DirectShowLib.CameraControlProperty.Focus, value, DirectShowLib.CameraControlFlags.Manual);
                                            var postData = new Hashtable
                                            {
                                                {"Camera", this},
                                                {"AutoFocusStatus", true}
                                            };
                                            NSNotificationCenter.defaultCenter.postNotification("AutoFocusChanged", this, postData);
                                        });
                                    }
                                }
                            }

                            AutoFocusMode fakeAutoFocus;

                            getAutoFocusMode(out fakeAutoFocus);

                            // These mode notifications are posted on every successful focus read,
                            // not only when the mode changes. The choice comes from
                            // fakeAutoFocusMode rather than from the device.
                            if (fakeAutoFocus == AutoFocusMode.Single)
                            {
                                _postSingleFocusData.Clear();
                                _postSingleFocusData.Add("Camera", this);
                                NSNotificationCenter.defaultCenter.postNotification("DeviceSingleFocus", this, _postSingleFocusData);
                            }
                            else if (fakeAutoFocus == AutoFocusMode.Continuous)
                            {
                                _postContinuousFocusData.Clear();
                                _postContinuousFocusData.Add("Camera", this);
                                NSNotificationCenter.defaultCenter.postNotification("DeviceContinuousFocus", this, _postContinuousFocusData);
                            }

                            // last focus status
                            _pollingResult[0] = _pollingCommand[3];
                            // Distance is byte 3 as the low byte plus the low 4 bits of byte 2 as
                            // the high byte: byte 2 = 0x23 and byte 3 = 0x40 give 0x0340 = 832.
                            _pollingResult[1] = (byte) (_pollingCommand[2] & 0xf);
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
                        if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, 5, 0, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {
                            // Bit 7 of byte 2 set means manual white balance; clear means auto.
                            if ((_pollingCommand[2] & 0x80) >> 7 == 1)
                            {
                                IsAutoWhiteBalance = false;
                            }
                            else
                            {
                                IsAutoWhiteBalance = true;
                            }
                            //last whitebalance
                            _pollingResult[0] = _pollingCommand[3];
                            // White-balance value is byte 3 plus the low 7 bits of byte 2 as the
                            // high byte: byte 2 = 0x85 and byte 3 = 0x20 give manual mode and
                            // 0x0520 = 1312.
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
                        if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, 6, 0, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                        {


                            // Exposure is the low 4 bits of byte 2. Only 1 to 15 are accepted, so
                            // a reading of 0 is ignored and leaves the cached value alone.
                            int tmpExposureValue = _pollingCommand[2] & 0xF;
                            if (16 > tmpExposureValue && tmpExposureValue > 0)
                            {
                                // We do exposure command only on externel changes (timming also matter)
                                if (_exposureValue != tmpExposureValue)
                                {
                                    _exposureValue = (short)tmpExposureValue;
                                    if (_isAutoExposure == false)
                                        setAutoExposure(true);
                                    // The payload is cleared and refilled because it carries the
                                    // new ExposureValue, unlike the focus and rotate payloads that
                                    // only hold the camera.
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
                        // Only exposure-read exceptions are logged, and only when
                        // ICCameraManager.IsSupportLog is on; key "0" holds the thread id and "1"
                        // the exception text.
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

            // query for key press, cmd = 96, sub_cmd = 3
            _pollingCommand[0] = 0x65;
            // These reads run outside _lockObject but still use the shared field buffer.
            _pollingCommand[1] = 0x60;

            try
            {
                if (USB != null)
                {
                    if (UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, 3, 0, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                    {
                        // Rotation flag is bit 6 of byte 2 in the command 3 response.
                        bool rotatedValue = ((_pollingCommand[2] >> 6) & 0x1) == 1;
                        if (_isDeviceRotated != rotatedValue)
                        {
                            if (_postDeviceRotateData.Count == 0)
                                _postDeviceRotateData.Add("Camera", this);
                            NSNotificationCenter.defaultCenter.postNotification("DeviceRotate", this, _postDeviceRotateData);
                        }
                        // The field starts false and is stored after the comparison, so the first
                        // poll after construction posts DeviceRotate only if the device reports
                        // rotated.
                        _isDeviceRotated = rotatedValue;
                    }

                    if (UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, 8, 0, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                    {
                        bool rotateBtnPressed = false;
                        // Rotate button is bit 7 of byte 3 in the command 8 response.
                        if (((_pollingCommand[3] >> 7) & 0x1) == 1)
                        {
                            rotateBtnPressed = true;
                        }

                        // Posts only on the change from released to pressed; holding the button
                        // keeps isRotateKeyPress true and posts nothing further.
                        if (!isRotateKeyPress)
                        {
                            if (rotateBtnPressed)
                            {
                                var postData = new Hashtable
                                        {
                                            {"Camera", this}
                                        };
                                NSNotificationCenter.defaultCenter.postNotification("DeviceRotate", this, postData);
                            }

                        }

                        isRotateKeyPress = rotateBtnPressed;

                        //Do cam polling button and set every two sec.
                        var now = DateTime.Now;
                        // Writes the lock at most once every two seconds of polling, and only when
                        // a command 8 read succeeds.
                        if ((now - _lastDateTime).TotalSeconds >= 2)
                        {
                            LockDeviceButton();
                            _lastDateTime = now;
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

        /// <summary>
        /// Reads rotation directly with command 3 into a local buffer and refreshes
        /// _isDeviceRotated. It reports Successed even when USB is null or the read fails or
        /// throws; in those cases value stays false and the field is untouched.
        /// </summary>
        public override CommandReturnValue getRotate(out bool value)
        {
            value = false;
            byte[] _pollingCommand = new byte[16];
            _pollingCommand[0] = 0x65;
            _pollingCommand[1] = 0x60;
            try
            {
                if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, 3, 0, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                {
                    value = ((_pollingCommand[2] >> 6) & 0x1) == 1;
                    _isDeviceRotated = value;
                }
            }
            catch (Exception)
            {
            }
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Writes rotation with command 3, mode 1: byte 2 is 0x40 to rotate and 0x00 otherwise.
        /// Returns Failed when USB is null or the write returns non-zero or throws.
        /// </summary>
        public override CommandReturnValue setRotate(bool value)
        {
            byte[] _pollingCommand = new byte[16];

            _pollingCommand[0] = 0x65;
            _pollingCommand[1] = 0x60;
            _pollingCommand[2] = 0x00;
            if (value)
            {
                _pollingCommand[2] |= 0x40;

            }
            else
            {
                _pollingCommand[2] |= 0x00;
            }

            try
            {
                if (USB != null && UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, 3, 1, _pollingCommand, _pollingCommand.Length, ref _deviceHandle) == 0)
                {
                    // Updating the cached state here means the next poll posts DeviceRotate again
                    // only if the device then reports a different value.
                    _isDeviceRotated = _pollingCommand[2] == 0x40;
                    var postData = new Hashtable
                        {
                            {"Camera", this}
                        };
                    NSNotificationCenter.defaultCenter.postNotification("DeviceRotate", this, postData);
                    return CommandReturnValue.Successed;
                }
            }
            catch (Exception)
            {
            }
            return CommandReturnValue.Failed;
        }

        /// <summary>
        /// Passes the setting to the base first, then applies it to the device at once instead of
        /// waiting for the next two-second poll. With false nothing is written here, because
        /// LockDeviceButton only writes when the lock is on.
        /// </summary>
        public override CommandReturnValue setDeviceButtonLock(bool isLockButton)
        {
            base.setDeviceButtonLock(isLockButton);
            LockDeviceButton();
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Writes 0x04 into byte 2 with command 8, mode 1, when getDeviceButtonLock reports the
        /// lock on. The UVC_XU result is ignored and exceptions are swallowed, so the next periodic
        /// call is the only retry after a failed write.
        /// </summary>
        private void LockDeviceButton()
        {
            bool userLockBtn;
            getDeviceButtonLock(out userLockBtn);
            if (userLockBtn)
            {
                byte disable_btn = 0x04;
                byte[] _pollingCommand = new byte[16];
                _pollingCommand[0] = 0x65;
                _pollingCommand[1] = 0x60;
                _pollingCommand[2] = disable_btn;
                _pollingCommand[3] = 0;
                try
                {
                    if (USB != null)
                    {
                        var ret = UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, 8, 1, _pollingCommand, _pollingCommand.Length, ref _deviceHandle);
                        System.Console.WriteLine("QXM Lock Btn 0x04");
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Records the mode for getAutoFocusMode and polling, then applies it. Continuous turns
        /// autofocus on through setAutoFocus, and Single queues a Dispatcher task that pins the
        /// current focus as a manual value. Other modes are only recorded. Returns Successed in
        /// every case.
        /// </summary>
        public override CommandReturnValue setAutoFocusMode(AutoFocusMode value)
        {

            fakeAutoFocusMode = value;
            if (value == AutoFocusMode.Continuous)
            {
                setAutoFocus(true);
            }
            else if (value == AutoFocusMode.Single)
            {
                Dispatcher.InvokeAsync(() =>
                {
                    short focus;
                    getFocus(out focus);
                    SetCameraControlFlag(DirectShowLib.CameraControlProperty.Focus, focus, DirectShowLib.CameraControlFlags.Manual);
                });
            }
            return CommandReturnValue.Successed;
        }

        public override CommandReturnValue getAutoFocusMode(out AutoFocusMode value)
        {

            value = fakeAutoFocusMode;
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// UserSet returns the distance decoded by the last focus poll, and Current, Min, Max and
        /// Default go to the base. Any type not listed also falls through to the polled distance.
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
        /// Reads the stored flag through Dispatcher.Invoke, which blocks the caller until the read
        /// runs on the dispatcher thread. The result is the value last passed to setAutoFocus, or
        /// false until then.
        /// </summary>
        public override CommandReturnValue getAutoFocus(out bool value)
        {
            bool tempValue = true;
            Dispatcher.Invoke(() =>
            {
                tempValue = m_user_fake_isAutoFocus;
            });
            value = tempValue;

            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Calls the base first, then records the requested value for getAutoFocus.
        /// </summary>
        public override CommandReturnValue setAutoFocus(bool value)
        {
            base.setAutoFocus(value);
            m_user_fake_isAutoFocus = value;

            return CommandReturnValue.Successed;
        }
    }
}
