/*
 * Adds a HID report channel to the camera. The constructor subscribes to USB events, and each
 * incoming report from the matched device is classified against fixed byte patterns and posted as
 * a notification through NSNotificationCenter. Property setters and getters exchange five-byte
 * reports through SendUSBData and GetInputData. Two flags carry state between these paths:
 * _isFocusAction, raised by a focus-begin report and cleared by a focus-end report, gates both
 * startFocus and the focus-button notification, while _isAutoExposure caches the last
 * auto-exposure setting. PrepareToDetach removes the handlers before the base detach runs.
 */
using com.dormetro.windows.ToolKit;
using System;
using System.Threading;
using System.Collections;
using com.dormetro.windows.USBLibrary;


namespace com.dormetro.windows.CameraKit
{
    public class ICIPEVOCameraWithHID : ICIPEVOCamera
    {
        /// <summary>
        /// Input reports that GetDeviceReportMessage recognizes only on an exact, same-length,
        /// byte-for-byte match.
        /// </summary>
        static readonly byte[] _snapshot = new byte[] { 0x01, 0x01, 0x00, 0x00, 0x00 };
        static readonly byte[] _focusButtonPress = new byte[] { 0x01, 0x02, 0x03, 0x00, 0x00 };

        static readonly byte[] _focusBegin = new byte[] { 0x01, 0x02, 0x01, 0x00, 0x00 };
        static readonly byte[] _focusFinish = new byte[] { 0x01, 0x02, 0x02, 0x00, 0x00 };

        static readonly byte[] _singleFocus = new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00 };
        static readonly byte[] _continuousFocus = new byte[] { 0x01, 0x03, 0x01, 0x00, 0x00 };

        static readonly byte[] _exposure = new byte[] { 0x01, 0x06, 0x00, 0x00, 0x00 };

        /// <summary>
        /// True from a focus-begin report until a focus-end report; while it is set, startFocus
        /// fails and focus-button presses are not posted.
        /// </summary>
        bool _isFocusAction = false;
        /// <summary>
        /// A local cache only: getAutoExposure returns it without querying the device, and it
        /// starts false.
        /// </summary>
        bool _isAutoExposure = false;

        public ICIPEVOCameraWithHID(object device) : base(device)
        {
            if (USB != null)
            {
                USB.OnSpecifiedDeviceArrived += USB_OnSpecifiedDeviceArrived;
                USB.OnDataReceived += USB_OnDataReceived;
                USB.CheckDevicePresent();
            }
        }

        public override string PID
        {
            get
            {
                if (Device != null)
                {
                    // Takes the four characters after the first "pid_" in the path and keeps their
                    // case, e.g. "...&pid_0331#..." gives "0331". The base value is used only when
                    // there is no device.
                    return Device.DevicePath.Substring(Device.DevicePath.IndexOf("pid_") + 4, 4);
                }
                return base.PID;
            }
        }

        public override void PrepareToDetach()
        {
            if (USB != null)
            {
                // Handlers are removed before the base detach so that reports no longer reach this
                // object.
                USB.OnSpecifiedDeviceArrived -= USB_OnSpecifiedDeviceArrived;
                USB.OnDataReceived -= USB_OnDataReceived;
            }

            base.PrepareToDetach();
        }

        void USB_OnSpecifiedDeviceArrived(object sender, EventArgs e)
        {
        }
      
        void USB_OnDataReceived(object sender, DataReceivedEventArgs args)
        {
            USBSpecifiedDevice specifiedDevice = sender as USBSpecifiedDevice; 

            // Reports raised by any device other than the currently specified one are ignored.
            if (USB != null && USB.SpecifiedDevice != null && USB.SpecifiedDevice.Equals(specifiedDevice))
            {
                CommandType type = GetDeviceReportMessage(args.data);
                // Every notification carries this camera under the "Camera" key.
                Hashtable userInfo = new Hashtable();
                userInfo.Add("Camera", this);

                switch (type)
                {
                    case CommandType.Snapshot:
                        NSNotificationCenter.defaultCenter.postNotification("DeviceSnapshot", this, userInfo);
                        break;

                    case CommandType.FocusButtonPress:
                        // Button presses are dropped while a focus action is in progress.
                        if (!_isFocusAction)
                            NSNotificationCenter.defaultCenter.postNotification("DeviceFocusButtonPress", this, userInfo);
                        break;

                    case CommandType.FocusBegin:
                        NSNotificationCenter.defaultCenter.postNotification("DeviceFocusBegin", this, userInfo);
                        _isFocusAction = true;
                        break;

                    case CommandType.FocusEnd:
                        NSNotificationCenter.defaultCenter.postNotification("DeviceFocusEnd", this, userInfo);
                        _isFocusAction = false;
                        break;

                    // These types post nothing.
                    case CommandType.FocusFailed:
                    case CommandType.FocusAgain:
                        break;

                    case CommandType.SetToSingleFocus:
                        NSNotificationCenter.defaultCenter.postNotification("DeviceSingleFocus", this, userInfo);
                        break;

                    case CommandType.SetToContinuousFocus:
                        NSNotificationCenter.defaultCenter.postNotification("DeviceContinuousFocus", this, userInfo);
                        break;

                    case CommandType.ReportExposureValue:                      
                        // While _isAutoExposure is false, an exposure report first calls
                        // setAutoExposure(true). That call sends a report and posts
                        // AutoExposureChanged, so listeners see it before the ExposureChanged
                        // posted below.
                        if (!_isAutoExposure)
                            setAutoExposure(true);

                        // The third byte becomes its decimal value, e.g. 0x0A gives 10.
                        int value = int.Parse(args.data[2].ToString());                       

                        userInfo.Add("ExposureValue", value);
                        NSNotificationCenter.defaultCenter.postNotification("ExposureChanged", this, userInfo);
                        break;

                    default:
                        break;
                }                
            }  
        }
    
        private static CommandType GetDeviceReportMessage(byte[] receivedData)
        {
            // Exact patterns are tried first; their order doesn't matter because they all differ.
            if (ByteArrayCompare(receivedData, _snapshot))
                return CommandType.Snapshot;

            if (ByteArrayCompare(receivedData, _focusButtonPress))
                return CommandType.FocusButtonPress;

            if (ByteArrayCompare(receivedData, _focusBegin))
                return CommandType.FocusBegin;

            if (ByteArrayCompare(receivedData, _focusFinish))
                return CommandType.FocusEnd;

            if (ByteArrayCompare(receivedData, _singleFocus))
                return CommandType.SetToSingleFocus;

            if (ByteArrayCompare(receivedData, _continuousFocus))
                return CommandType.SetToContinuousFocus;

            // Exposure reports match on their first two bytes only, so the third byte, which
            // carries the value, can be anything.
            if (receivedData[0] == 0x01 && receivedData[1] == 0x06)
                return CommandType.ReportExposureValue;         
            return CommandType.None;
        }

        private static bool ByteArrayCompare(byte[] receiveData, byte[] compareData)
        {
            // Arrays of different lengths never match, so a longer report with a matching prefix
            // is rejected.
            if (receiveData.Length != compareData.Length)
                return false;

            for (int i = 0; i < compareData.Length; i++)
            {
                if (receiveData[i] != compareData[i])
                {
                    return false;
                }
            }
            return true;
        }

        public override CommandReturnValue startFocus()
        {
            // The request is only sent; the flag changes when the device later reports focus
            // begin. Two calls made before that report therefore both send.
            if (!_isFocusAction)
            {
                byte[] data = { 0x02, 0x4F, 0x00, 0x00, 0x00 };
                SendUSBData(data);
                return CommandReturnValue.Successed;
            }
            return CommandReturnValue.Failed;
        }

        public override CommandReturnValue setExposure(short value)
        {
            // Calls setAutoExposure(true), which sends a report and posts AutoExposureChanged,
            // then blocks the calling thread for 200 ms before sending the value.
            this.setAutoExposure(true);
            Thread.Sleep(200);
            short tempValue = value;

            byte[] data = { 0x02, 0x06, 0x00, 0x00, 0x00 };
            data[2] = 0x06;
            // Values outside 1..15, the range getExposure reports, are replaced by 6: 12 is sent
            // as 12, while 0 or 20 is sent as 6.
            if (tempValue >= 1 && tempValue <= 15)
            {
                data[2] = (byte)tempValue;
            }

            SendUSBData(data);          
            return CommandReturnValue.Successed;
        }

        public override CommandReturnValue getExposure(out short value, PropertyValueType type)
        {            
            switch (type)
            {
                case PropertyValueType.Minimum:
                case PropertyValueType.Maximum:
                case PropertyValueType.Default:
                case PropertyValueType.Delta:
                    // Range values come from the fixed table in ICIPEVOCamera.
                    return base.getExposure(out value, type);

                case PropertyValueType.Current:
                    // Sends a query, then reads the reply synchronously; the value is taken from
                    // the reply's second byte.
                    byte[] data = { 0x02, 0x00, 0x06, 0x00, 0x00 };

                    SendUSBData(data);
                    if (USB != null && USB.SpecifiedDevice != null)
                    {
                        byte[] receiveData = { 0x01, 0x00, 0x00, 0x00, 0x00 };
                        USB.SpecifiedDevice.GetInputData(ref receiveData);
                        // A zero reply byte returns Failed, and nonzero bytes are passed through
                        // without clamping to 1..15.
                        if (receiveData[1] > 0)
                        {
                            value = receiveData[1];
                        }
                        else
                        {
                            value = 0;
                            return CommandReturnValue.Failed;
                        }
                    }
                    else
                    {
                        // With no device the result is 0, but the call still returns Successed.
                        value = 0;
                    }
                    break;

                default:
                    value = 0;
                    break;
            }            
            return CommandReturnValue.Successed;
        }

        public override CommandReturnValue setAutoExposure(bool value)
        {
            // The cache is updated before the send, and SendUSBData discards send errors, so
            // getAutoExposure reflects the request even if the report never reached the device.
            _isAutoExposure = value;
            byte[] data = { 0x02, 0x05, 0x00, 0x00, 0x00 };
           
            if (value)
                data[2] = 0x00;
            else
                data[2] = 0x01;

            SendUSBData(data);

            Hashtable userInfo = new Hashtable();
            userInfo.Add("Camera", this);
            userInfo.Add("AutoExposureStatus", value);

            NSNotificationCenter.defaultCenter.postNotification("AutoExposureChanged", this, userInfo);
            return CommandReturnValue.Successed;
        }

        public override CommandReturnValue getAutoExposure(out bool value)
        {
            value = _isAutoExposure;
            return CommandReturnValue.Successed;
        }

        public override CommandReturnValue getAutoFocusMode(out AutoFocusMode value)
        {
            value = AutoFocusMode.Unknown;
          
            byte[] data = { 0x02, 0x00, 0x03, 0x00, 0x00 };
            SendUSBData(data);
            if (USB != null && USB.SpecifiedDevice != null)
            {
                byte[] receiveData = { 0x01, 0x00, 0x00, 0x00, 0x00 };
                USB.SpecifiedDevice.GetInputData(ref receiveData);
                // The reply's second byte is cast straight to AutoFocusMode. Without a device the
                // mode stays Unknown, and the call returns Successed either way.
                value = (AutoFocusMode)(receiveData[1]);
            }
            return CommandReturnValue.Successed;
        }

        public override CommandReturnValue setFrequency(PowerlineFrequency value)
        {          
            byte[] data = { 0x02, 0x04, 0x00, 0x00, 0x00 };
            
            int mode = 0;

            // The report byte and the notified mode number run opposite: _60Hz sends 0 and posts
            // mode 1, and _50Hz sends 1 and posts mode 0. Any other value sends 0 and posts 0.
            switch (value)
            {
                case PowerlineFrequency._60Hz:
                    data[2] = 0x00;
                    mode = 1;
                    break;

                case PowerlineFrequency._50Hz:
                    data[2] = 0x01;
                    mode = 0;
                    break;
            }

            SendUSBData(data);

            Hashtable userInfo = new Hashtable();
            userInfo.Add("Camera", this);
            userInfo.Add("PowerlineFrequencyMode", mode);

            NSNotificationCenter.defaultCenter.postNotification("PowerlineFrequencyChanged", this, userInfo);
            return CommandReturnValue.Successed;
        }

        public override CommandReturnValue getFrequency(out PowerlineFrequency value, PropertyValueType type)
        {
            // Default answers _60Hz without contacting the device; every other type queries it.
            if (type == PropertyValueType.Default)
            {
                value = PowerlineFrequency._60Hz;
            }
            else
            {
                value = PowerlineFrequency.None;
                byte[] data = { 0x02, 0x00, 0x04, 0x00, 0x00 };
                SendUSBData(data);
                if (USB != null && USB.SpecifiedDevice != null)
                {
                    byte[] receiveData = { 0x01, 0x00, 0x00, 0x00, 0x00 };
                    USB.SpecifiedDevice.GetInputData(ref receiveData);
                    // Reply byte 0 maps to _60Hz and 1 to _50Hz, the same encoding setFrequency
                    // sends. Any other byte, or no device, leaves None and still returns
                    // Successed.
                    if (receiveData[1] == 0x00 || receiveData[1] == 0x01)
                    {
                        if (receiveData[1] == 0x00)
                        {
                            value = PowerlineFrequency._60Hz;
                        }
                        else if (receiveData[1] == 0x01)
                        {
                            value = PowerlineFrequency._50Hz;
                        }
                    }
                }
            }

            return CommandReturnValue.Successed;
        }

        protected void SendUSBData(byte[] data)
        {
            try
            {
                // Does nothing without a specified device, and any exception from SendData is
                // discarded, so callers that return Successed cannot tell whether the report was
                // sent.
                if (USB != null && USB.SpecifiedDevice != null)
                {
                    USB.SpecifiedDevice.SendData(data);
                }
            }
            catch (Exception)
            {
            }
          
        }
    }
}
