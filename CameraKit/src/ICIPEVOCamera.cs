/*
 * Adapts a UVC camera for this device family. At construction it parses vendor and product IDs
 * from the device path into the USB object and marks exposure and focus capabilities as supported.
 * Format lists from the base class are filtered to 640x480 and larger. The firmware version is
 * read from the device's HardwareID registry value, and the exposure range is a fixed table rather
 * than a device query.
 */
using com.dormetro.windows.ToolKit;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Emgu.CV.Cuda;
using Emgu.CV;
using System.Net.WebSockets;
using Microsoft.MixedReality.WebRTC;
using com.dormetro.windows.USBLibrary;
using System.Windows.Forms;

namespace com.dormetro.windows.CameraKit
{
    class WebSocketData
    {
        public string type = "login";
        public Dictionary<object, object> payload = new Dictionary<object, object>() { 
        {"username","username"},
        {"password","password"}
        };
    }

    class SdpMessageEX
    {
        public string sdp = "";
        public string type = "";
    }

    class IceCandidateEX
    {
        public int sdpMLineIndex;
        public string sdp = "";
        public string sdpMid = "";
    }

    class LoginResponse
    {
        public string command = "";
        public string status = "";
        public string username = "";
    }

    public class ICIPEVOCamera : ICUVCCamera
    {
        public ICIPEVOCamera(object device)
            : base(device)
        {
            // Runs after the base constructor has supplied Device and USB; the capability flags
            // below are set whether or not the ID parse matched.
            SetDevicePidVid(Device.DevicePath);


            SupportCapability[Capability.Exposure] = true;
            SupportCapability[Capability.AutoExposure] = true;
            SupportCapability[Capability.Focus] = true;
            SupportCapability[Capability.ManualFocus] = true;
        }
   
        /// <summary>
        /// Formats the product ID as four upper-case hex digits, e.g. 817 becomes "0331".
        /// </summary>
        public string getPidHex()
        {
            return Convert.ToString(USB.ProductId, 16).PadLeft(4, '0').ToUpper();
        }

        private void SetDevicePidVid(string devicePath)
        {
            // IndexOf must be greater than zero, so the vendor marker has to appear after the
            // start of the path; otherwise USB keeps its existing IDs.
            if (devicePath.IndexOf("vid_1778") > 0 && USB != null)
            {
                
                //6008 is a integer of hexadecimal value 1778 , here always to be 1778
                USB.VendorId = int.Parse("1778", System.Globalization.NumberStyles.HexNumber);

                // Takes the four characters right after the marker, e.g.
                // "...vid_1778&pid_0331#..." gives "0331", which is parsed as hex to 817.
                string pid_str = devicePath.Substring(devicePath.IndexOf("vid_1778&pid_") + "vid_1778&pid_".Length, 4);

                USB.ProductId = Convert.ToInt32(pid_str, 16);
            }
        }

        public override List<Dictionary<FormatKey, object>> supportedFormats(bool isSupportFullFormats = false)
        {
            // Keeps only formats at least 640 wide and 480 high: 640x480 and 1920x1080 stay, while
            // 320x240 and 1280x360 are dropped. An empty base list yields an empty result.
            List<Dictionary<FormatKey, object>> formatList = base.supportedFormats(isSupportFullFormats);
            List<Dictionary<FormatKey, object>> formatListSupport = new List<Dictionary<FormatKey, object>>();
            for (int i = 0; i < formatList.Count; i++)
            {
                if (Convert.ToInt32(formatList[i][FormatKey.Width]) >= 640 && Convert.ToInt32(formatList[i][FormatKey.Height]) >= 480)
                {
                    formatListSupport.Add(formatList[i]);
                }
            }
            return formatListSupport;
        }

        public override CommandReturnValue getFirmwareVersion(out string version)
        {
            version = string.Empty;

            if (Device != null)
            {
                // The second and third '#'-separated parts of the device path form the subkey
                // under the registry's USB enumeration tree.
                string[] splitDivicePath = Device.DevicePath.Split('#');
                RegistryKey reg = Registry.LocalMachine.OpenSubKey(string.Format(@"SYSTEM\CurrentControlSet\Enum\USB\{0}\{1}", splitDivicePath[1], splitDivicePath[2]));
                if (reg != null)
                {
                    string[] hordwareID = (string[])reg.GetValue("HardwareID");
                    if (hordwareID != null)
                    {
                        // The first HardwareID entry is split on '&' and must have more than three
                        // parts; the third part loses its first four characters, e.g.
                        // "USB\VID_xxxx&PID_yyyy&REV_0123&MI_00" yields "0123".
                        splitDivicePath = hordwareID[0].Split('&');
                        if (splitDivicePath != null && splitDivicePath.Length > 3)
                        {
                            version = splitDivicePath[2].Substring(4, splitDivicePath[2].Length - 4);
                            return CommandReturnValue.Successed;
                        }
                    }
                }
            }
            return CommandReturnValue.Unsupported;
        }
        public override CommandReturnValue getExposure(out short value, PropertyValueType type)
        {
            // Reports a fixed range of 1 to 15 with default 8 and step 1, without asking the
            // device. Any other type, such as Current, yields 0 but still returns Successed.
            switch (type)
            {
                case PropertyValueType.Minimum:
                    value = 1;
                    break;
                case PropertyValueType.Maximum:
                    value = 15;
                    break;
                case PropertyValueType.Default:
                    value = 8;
                    break;
                case PropertyValueType.Delta:
                    value = 1;
                    break;
                default:
                    value = 0;
                    break;
            }
            return CommandReturnValue.Successed;
        }
    }
}
