/*
 * Drives another camera model through the same native UVC_XU extension-unit call, with its own
 * GUID and node ID. It turns off most capability flags and enables powerline frequency and
 * device-button locking. Its only periodic device work is reapplying the button lock:
 * UpdateSelfInfoFast calls LockDeviceButton at most once every half second, and
 * setDeviceButtonLock calls it right after storing the new flag. The DeviceDetached observer added
 * in the constructor resets the native handle until PrepareToDetach removes it.
 */
using System;
using com.dormetro.windows.ToolKit;
using Emgu.CV.Flann;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Collections;

namespace com.dormetro.windows.CameraKit
{
    public class ICCameraTotem180 : ICIPEVOCamera
    {

        /// <summary>
        /// Node ID used together with UVCExtensionGuid for every UVC_XU call this class makes.
        /// </summary>
        public const int NodeID = 4;
        public const int CommandIDLED = 1;
        public const int CommandIDForceFocus = 2;
        public const int CommandIDEffect = 3;
        public const int CommandIDFocusStatus = 4;
        public const int CommandIDWhitebalanceStatus = 5;
        public const int CommandIDExposureStatus = 6;
        public const int CommandIDFirmwareInfo = 7;
        public const int CommandIDButtonStatus = 8;
        public const int CommandIDZoomStatus = 9;
        public const int CS_ID_CAMERA_SWITCH = 10;
        public const int CS_ID_MIC = 11;
        public const int CS_ID_AI_FRAMING = 12;

        public const int SetMode = 1;
        public const int GetMode = 0;

        [DllImport("UVC_XU.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int UVC_XU(
            int vid, int pid,byte[] devicePath,Guid guid, int node_id, int cmd_id, int mode,
            byte[] data, int data_len,
            ref IntPtr deviceHandle
            );

        private readonly int _firmwareVersion;

        private IntPtr _deviceHandle = IntPtr.Zero;
        public readonly Guid UVCExtensionGuid = new Guid("495F4241-4550-4F56-5F4D-4F4445000000");

        private readonly byte[] _devicePathByte;

        /// <summary>
        /// Time of the last lock refresh; its default, DateTime.MinValue, makes the first poll
        /// refresh at once.
        /// </summary>
        private DateTime _lastDateTime;

        private byte[] _pollingCommand = new byte[16];
        private readonly byte[] _pollingResult = new byte[16];
        private readonly object _lockObject = new object();

        private short _deviceZoomLevel;

        public int camCount = 2;

        /// <summary>
        /// Reads the firmware version through getFirmwareVersion and parses it with
        /// Convert.ToInt32, which throws for a non-numeric string and gives 0 for null.
        /// </summary>
        public ICCameraTotem180(object device) :base(device)
        {
            _devicePathByte = Encoding.Default.GetBytes(Device.DevicePath);

            getFirmwareVersion(out string fw);
            _firmwareVersion = Convert.ToInt32(fw);

            SupportCapability[Capability.Exposure] = false;
            SupportCapability[Capability.AutoExposure] = false;
            SupportCapability[Capability.Focus] = false;
            SupportCapability[Capability.ManualFocus] = false;
            SupportCapability[Capability.ManualAutoFocusMode] = false;
            SupportCapability[Capability.WhiteBalance] = false;
            SupportCapability[Capability.PowerlineFrequency] = true;
            SupportCapability[Capability.Light] = false;
            SupportCapability[Capability.Audio] = false;
            SupportCapability[Capability.DeviceRotation] = false;
            SupportCapability[Capability.DeviceZoomLevel] = false;
            SupportCapability[Capability.LockDeviceButton] = true;
            SupportCapability[Capability.DeviceCustomFilter] = false;           // SYR-1513: default to false

            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceDetached", UpdateDevice); // Release the handle when deviceDetached
        }

        public override string Model
        {
            get { return "DORMETRO TOTEM 180"; }
        }

        public override string ShortModel
        {
            get { return "TOTEM 180"; }
        }

        /// <summary>
        /// Same rule as the other model: the four characters after "pid_" in the device path, or
        /// the base value with no device.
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
            lock (_lockObject)
            {
                try
                {
                    var tickNow = _lastDateTime;
                    var currDateTime = DateTime.Now;

                    // Throttles lock refreshes to one per 0.5 s. With calls at 0.0, 0.3 and 0.6 s,
                    // the refresh runs at 0.0 and 0.6, because the skipped call at 0.3 does not
                    // move _lastDateTime.
                    if ((currDateTime-tickNow).TotalSeconds >= 0.5)
                    {
                        LockDeviceButton();
                        _lastDateTime = currDateTime;
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Reports a zoom range of 0 to 4 in steps of 1; Current returns _deviceZoomLevel, and
        /// Default or any other type yields 0.
        /// </summary>
        public override ICCamera.CommandReturnValue getZoomLevel(out short value, PropertyValueType type)
        {
            switch (type)
            {
                case PropertyValueType.Minimum:
                    value = 0;
                    break;
                case PropertyValueType.Maximum:
                    value = 4;
                    break;
                case PropertyValueType.Delta:
                    value = 1;
                    break;
                case PropertyValueType.Current:
                   value = _deviceZoomLevel;
                break;
                default:
                   value = 0;
                break;
            }

            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Stores the flag through the base class first, so LockDeviceButton reads the new value
        /// when it runs.
        /// </summary>
        public override ICCamera.CommandReturnValue setDeviceButtonLock(bool isLockButton)
        {
            base.setDeviceButtonLock(isLockButton);
            LockDeviceButton();
            return ICCamera.CommandReturnValue.Successed;
        }

        /// <summary>
        /// Decides whether the AI-framing lock applies. A non-empty Hashtable from the proxy's
        /// custom setting wins, and gives true only if it holds a true "LockAI_Framing"; otherwise
        /// the general button lock is used. Only a true result sends anything, a single byte 0x01
        /// to command 1, so this never clears a lock on the device.
        /// </summary>
        private void LockDeviceButton()
        {
            bool _lockDeviceButton;         // Operation mode
            bool _lockAIFramming;           // Device mode

            getDeviceButtonLock(out _lockDeviceButton);

            // get custom lock button
            var mi = ICCameraProxy.SharedProxy.GetType().GetMethod("GetCustomLockDeviceButton", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            // The second slot is for the method's output: if that parameter is out or ref,
            // reflection copies the value back into p[1] after Invoke.
            var p = new object[] { this, null };
            mi.Invoke(ICCameraProxy.SharedProxy, p);

            // A null, non-Hashtable or empty result falls back to the general button-lock flag.
            if (p[1] is Hashtable h && h.Count > 0)
            {
                _lockAIFramming = false;

                if (h.Count > 0 && h.ContainsKey("LockAI_Framing") && Convert.ToBoolean(h["LockAI_Framing"]))
                {
                    _lockAIFramming = true;
                }
            }
            else
            {
                _lockAIFramming = _lockDeviceButton;
            }

            if (_lockAIFramming)
            {
                byte[] cmd = new byte[1];
                cmd[0] = 0x01;
                try
                {
                    if (USB != null)
                    {
                        UVC_XU(USB.VendorId, USB.ProductId, _devicePathByte, UVCExtensionGuid, NodeID, 1, SetMode, cmd, 1, ref _deviceHandle);
                    }
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// Handles DeviceDetached. With user info present, it clears the handle only if the manager
        /// has cameras and this one is not among them.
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
        /// Removes the DeviceDetached observer added in the constructor, after the base detach
        /// work.
        /// </summary>
        public override void PrepareToDetach()
        {
            base.PrepareToDetach();

            NSNotificationCenter.defaultCenter.removeNotificationObserver("DeviceDetached", UpdateDevice);
        }
    }
}
