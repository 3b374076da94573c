/*
 * Camera model classes plus a shared proxy that keeps per-camera settings state. ICCameraMP8M and
 * ICCameraP2V change model names and capabilities. The P2V class also converts exposure levels -2
 * to 2 into device byte codes, which it sends and reads over USB. ICCameraProxy is reached through
 * SharedProxy. It keeps two dictionaries keyed by camera, one for device button lock flags and one
 * for filter tools, plus helpers that narrow and pick resolutions from a camera's supportedFormats
 * list. PrepareToWork must run for a camera before SetCustomLockDeviceButton can succeed for it,
 * and PrepareToDetach drops that camera's lock entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.dormetro.tools;

namespace com.dormetro.windows.CameraKit
{
    /// <summary>
    /// Differs from ICCameraV4K_PRO only in the model names it reports; all other behaviour is
    /// inherited.
    /// </summary>
    public class ICCameraMP8M : ICCameraV4K_PRO
    {
        public ICCameraMP8M(object device) : base(device) { }

        public override string Model
        {
            get
            {
                return "DORMETRO MP-8M";
            }
        }

        public override string ShortModel
        {
            get
            {
                return "MP-8M";
            }
        }
    }

    public class ICCameraP2V : ICIPEVOCameraWithHID
    {
        public ICCameraP2V(object device) : base(device)
        {
            // The capabilities are cleared after the base constructor has run, so the P2V reports
            // no auto exposure and no manual focus support, whatever the base class set.
            SupportCapability[Capability.AutoExposure] = false;
            SupportCapability[Capability.ManualFocus] = false;
        }

        public override string Model
        {
            get
            {
                return "DORMETRO Point 2 View";
            }
        }

        public override string ShortModel
        {
            get
            {
                return "P2V";
            }
        }

        /// <summary>
        /// Auto exposure is switched on first, then a five-byte report carrying the level code in
        /// its third byte is sent. Levels map -2 to 3, -1 to 4, 1 to 7 and 2 to 9. Level 0 and
        /// every other value, such as 5 or -3, fall to the default code 5. Successed is returned
        /// regardless of what SendUSBData does.
        /// </summary>
        public override CommandReturnValue setExposure(short value)
        {            
            setAutoExposure(true);
            byte[] buffer = { 2, 6, 0x00, 0x00, 0x00 };
            switch (value)
            {
                case -2:
                    buffer[2] = 3;
                    break;
                case -1:
                    buffer[2] = 4;
                    break;
                default:
                    buffer[2] = 5;
                    break;
                case 1:
                    buffer[2] = 7;
                    break;
                case 2:
                    buffer[2] = 9;
                    break;
            }
            SendUSBData(buffer);
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Reports the fixed range -2 to 2 with step 1 and default 0 without touching the device;
        /// only Current queries it, and any other PropertyValueType yields 0.
        /// </summary>
        public override CommandReturnValue getExposure(out short value, PropertyValueType type)
        {
            switch (type)
            {
                case PropertyValueType.Minimum:
                    value = -2;
                    break;
                case PropertyValueType.Maximum:
                    value = 2;
                    break;
                case PropertyValueType.Default:
                    value = 0;
                    break;
                case PropertyValueType.Delta:
                    value = 1;
                    break;
                case PropertyValueType.Current:
                    // A query report is sent, then the reply is read into a five-byte buffer whose
                    // first byte is preset to 1 before GetInputData fills it.
                    byte[] buffer = { 2, 0x00, 6, 0x00, 0x00 };
                    SendUSBData(buffer);
                    if (USB != null && USB.SpecifiedDevice != null)
                    {
                        byte[] receivedData = { 1, 0x00, 0x00, 0x00, 0x00 };
                        USB.SpecifiedDevice.GetInputData(ref receivedData);
                        // Byte 1 of the reply holds the level code and is mapped back by the
                        // inverse of setExposure's table, so 7 gives 1. A zero, an unlisted code
                        // such as 6, or a missing USB device all give 0, and Successed is still
                        // returned.
                        short autoExposureValue = receivedData[1];
                        if (autoExposureValue > 0)
                        {
                            switch (autoExposureValue)
                            {
                                case 3:
                                    value = -2;
                                    break;
                                case 4:
                                    value = -1;
                                    break;
                                case 5:
                                    value = 0;
                                    break;
                                case 7:
                                    value = 1;
                                    break;
                                case 9:
                                    value = 2;
                                    break;
                                default:
                                    value = 0;
                                    break;
                            }
                        }
                        else
                        {
                            value = 0;
                        }
                    }
                    else
                    {
                        value = 0;
                    }
                    break;
                default:
                    value = 0;
                    break;
            }
            return CommandReturnValue.Successed;
        }
    }

    /// <summary>
    /// Holds settings state that the camera classes do not keep themselves, keyed by camera
    /// instance.
    /// </summary>
    public class ICCameraProxy : ICCamera
    {

        /* singleton design pattern */
        private static ICCameraProxy _proxy;
        /// <summary>
        /// Creates the instance on first access and returns the same one afterwards. The public
        /// constructor still lets other instances be made, each with its own dictionaries.
        /// </summary>
        public static ICCameraProxy SharedProxy
        {
            get
            {
                if (_proxy == null)
                {
                    _proxy = new ICCameraProxy();
                }
                return _proxy;
            }
        }

        public ICCameraProxy() { }

        /// <summary>
        /// The three ICCameraManager flags are static and are written before startMonitor, so they
        /// are already set when monitoring begins. The defaults turn polling and UPnP on and
        /// logging off.
        /// </summary>
        private void StartMonitor(bool isSupportLog = false, bool isSupportPolling = true, bool isSupportedUPNP = true)
        {
            ICCameraManager.IsSupportLog = isSupportLog;
            ICCameraManager.IsSupportPolling = isSupportPolling;
            ICCameraManager.IsSupportedUPNP = isSupportedUPNP;
            ICCameraManager.sharedManager.startMonitor();
        }

        /// <summary>
        /// Only cameras with the LockDeviceButton capability get a lock entry, starting with all
        /// four locks false. A camera that already has an entry keeps its current flags.
        /// </summary>
        private void PrepareToWork(ICCamera camera)
        {
            if (camera.hasCapability(Capability.LockDeviceButton))
            {
                if (_lockDeviceButtons != null && !_lockDeviceButtons.ContainsKey(camera))
                {
                    _lockDeviceButtons.Add(camera, new Hashtable { { "LockFilter", false }, { "LockZoom", false }, { "LockRotate", false }, { "LockFocus", false } });
                }
            }
        }

        /// <summary>
        /// Once the entry is removed, SetCustomLockDeviceButton returns Failed for this camera and
        /// GetCustomLockDeviceButton returns an empty table.
        /// </summary>
        private void PrepareToDetach(ICCamera camera)
        {
            if (_lockDeviceButtons != null && _lockDeviceButtons.ContainsKey(camera))
            {
                _lockDeviceButtons.Remove(camera);
            }
        }

        private ICCamera.CommandReturnValue Test(out string temp)
        {
            temp = "hello world";
            System.Windows.MessageBox.Show("get");
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Narrows the list from supportedFormats(false) in place and hands back that same list. A
        /// bound applies to area when both its width and height are positive, to width alone when
        /// only width is positive, and to height alone when only height is positive. It is ignored
        /// when both are zero or less. For example, a minimum of 1280 by 720 sets an area of
        /// 921600, so 1024 by 768 (786432) is dropped while 1280 by 1024 stays. An empty list gives
        /// Unsupported, but a list emptied by the filters still gives Successed.
        /// </summary>
        private CommandReturnValue CustomFormats(ICCamera camera, int minimumWidth, int minimumHeight, int maximumWidth, int maximumHeight, out List<Dictionary<FormatKey, object>> formats)
        {
            formats = camera.supportedFormats(false);
            if (formats.Count > 0)
            {
                if (minimumWidth > 0 && minimumHeight > 0)
                {
                    for (int i = 0; i < formats.Count; i++)
                    {
                        if (Convert.ToDouble(formats[i][FormatKey.Width]) * Convert.ToDouble(formats[i][FormatKey.Height])
                            < (minimumWidth * minimumHeight))
                        {
                            // Stepping i back after RemoveAt re-examines the element that shifted
                            // into this slot; otherwise that element would be skipped.
                            formats.RemoveAt(i);
                            i--;
                        }
                    }
                }

                if (minimumWidth > 0 && minimumHeight <= 0)
                {
                    for (int i = 0; i < formats.Count; i++)
                    {
                        if (Convert.ToDouble(formats[i][FormatKey.Width]) < minimumWidth)
                        {
                            formats.RemoveAt(i);
                            i--;
                        }
                    }
                }

                if (minimumWidth <= 0 && minimumHeight > 0)
                {
                    for (int i = 0; i < formats.Count; i++)
                    {
                        if (Convert.ToDouble(formats[i][FormatKey.Height]) < minimumHeight)
                        {
                            formats.RemoveAt(i);
                            i--;
                        }
                    }
                }

                if (maximumWidth > 0 && maximumHeight > 0)
                {
                    for (int i = 0; i < formats.Count; i++)
                    {
                        if (Convert.ToDouble(formats[i][FormatKey.Width]) * Convert.ToDouble(formats[i][FormatKey.Height])
                            > (maximumWidth * maximumHeight))
                        {
                            formats.RemoveAt(i);
                            i--;
                        }
                    }
                }

                if (maximumWidth > 0 && maximumHeight <= 0)
                {
                    for (int i = 0; i < formats.Count; i++)
                    {
                        if (Convert.ToDouble(formats[i][FormatKey.Width]) > maximumWidth)
                        {
                            formats.RemoveAt(i);
                            i--;
                        }
                    }
                }

                if (maximumWidth <= 0 && maximumHeight > 0)
                {
                    for (int i = 0; i < formats.Count; i++)
                    {
                        if (Convert.ToDouble(formats[i][FormatKey.Height]) > maximumHeight)
                        {
                            formats.RemoveAt(i);
                            i--;
                        }
                    }
                }
                return CommandReturnValue.Successed;
            }
            return CommandReturnValue.Unsupported;
        }

        /// <summary>
        /// Picks a preferred resolution when the camera offers it, otherwise the first entry of
        /// baseFormats. The four listed camera types prefer 1920 by 1080; every other camera,
        /// wireless or not, prefers 1024 by 768. An empty list leaves format as an empty array, and
        /// Successed is returned in every case.
        /// </summary>
        private CommandReturnValue GetDefaultFormat(ICCamera camera, List<Dictionary<FormatKey, object>> baseFormats, out int[] format)
        {
            format = new int[] { };
            if (baseFormats.Count > 0)
            {
                if (camera is ICCameraZiggiHDPlus ||
                    camera is ICCameraV4KSunplus ||
                    camera is ICCameraVZR ||
                    camera is ICCameraVZX)
                {

                    // The fallback reads Width and Height from baseFormats[0] directly, so that
                    // entry must carry both keys.
                    if (baseFormats.Where(dict => dict.ContainsKey(FormatKey.Width) && Convert.ToInt32(dict[FormatKey.Width]) == 1920
                        && dict.ContainsKey(FormatKey.Height) && Convert.ToInt32(dict[FormatKey.Height]) == 1080).ToList().Count > 0)
                    {
                        format = new int[] { 1920, 1080 };
                    }
                    else
                    {
                        Dictionary<FormatKey, object> supportedMaximumFormat = baseFormats[0];
                        format = new int[] { Convert.ToInt32(supportedMaximumFormat[FormatKey.Width]), Convert.ToInt32(supportedMaximumFormat[FormatKey.Height]) };
                    }
                }
                else if (camera is ICCameraWireless)
                {
                    if (baseFormats.Where(dict => dict.ContainsKey(FormatKey.Width) && Convert.ToInt32(dict[FormatKey.Width]) == 1024
                        && dict.ContainsKey(FormatKey.Height) && Convert.ToInt32(dict[FormatKey.Height]) == 768).ToList().Count > 0)
                    {
                        format = new int[] { 1024, 768 };
                    }
                    else
                    {
                        Dictionary<FormatKey, object> supportedMaximumFormat = baseFormats[0];
                        format = new int[] { Convert.ToInt32(supportedMaximumFormat[FormatKey.Width]), Convert.ToInt32(supportedMaximumFormat[FormatKey.Height]) };
                    }
                }
                else
                {
                    if (baseFormats.Where(dict => dict.ContainsKey(FormatKey.Width) && Convert.ToInt32(dict[FormatKey.Width]) == 1024
                        && dict.ContainsKey(FormatKey.Height) && Convert.ToInt32(dict[FormatKey.Height]) == 768).ToList().Count > 0)
                    {
                        format = new int[] { 1024, 768 };
                    }
                    else
                    {
                        Dictionary<FormatKey, object> supportedMaximumFormat = baseFormats[0];
                        format = new int[] { Convert.ToInt32(supportedMaximumFormat[FormatKey.Width]), Convert.ToInt32(supportedMaximumFormat[FormatKey.Height]) };
                    }
                }
            }
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Treats the first entry as the largest format, so callers must pass baseFormats ordered
        /// from largest down. An empty list yields an empty array.
        /// </summary>
        private CommandReturnValue GetMaximumFormat(ICCamera camera, List<Dictionary<FormatKey, object>> baseFormats, out int[] format)
        {

            if (baseFormats.Count > 0)
            {
                Dictionary<FormatKey, object> supportedMaximumFormat = baseFormats[0];
                format = new int[] { Convert.ToInt32(supportedMaximumFormat[FormatKey.Width]), Convert.ToInt32(supportedMaximumFormat[FormatKey.Height]) };
            }
            else
            {
                format = new int[] { };
            }
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Takes the last entry as the smallest, relying on the same largest-first order as
        /// GetMaximumFormat.
        /// </summary>
        private CommandReturnValue GetMinimumFormat(ICCamera camera, List<Dictionary<FormatKey, object>> baseFormats, out int[] format)
        {
            if (baseFormats.Count > 0)
            {
                Dictionary<FormatKey, object> supportedMinimumFormat = baseFormats[baseFormats.Count - 1];
                format = new int[] { Convert.ToInt32(supportedMinimumFormat[FormatKey.Width]), Convert.ToInt32(supportedMinimumFormat[FormatKey.Height]) };
            }
            else
            {
                format = new int[] { };
            }
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Filled on first read with every FilterType value from 0 through Sepia, which assumes
        /// those enum values run contiguously from 0. The same list object is returned each time,
        /// so a caller that changes it changes it for every camera.
        /// </summary>
        private readonly List<FilterType> _baseFilters = new List<FilterType>();
        private List<FilterType> BaseFilters
        {
            get
            {
                if (_baseFilters.Count <= 0)
                {
                    for (int i = 0; i <= (int)FilterType.Sepia; i++)
                    {
                        _baseFilters.Add((FilterType)i);
                    }
                }
                return _baseFilters;
            }
        }

        /// <summary>
        /// Every camera gets the same full filter list; the camera argument does not affect the
        /// result.
        /// </summary>
        private CommandReturnValue GetSupportedFilters(ICCamera camera, out List<FilterType> filters)
        {
            filters = BaseFilters;
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Per-camera filter tool. SetFilterTool only replaces the value for a camera that is
        /// already a key.
        /// </summary>
        private readonly Dictionary<ICCamera, FilterController> _filterTool = new Dictionary<ICCamera, FilterController>();
        private CommandReturnValue SetFilterTool(ICCamera camera, FilterController tool)
        {
            if (camera != null)
            {
                if (_filterTool.ContainsKey(camera))
                {
                    _filterTool[camera] = tool;
                }
            }
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Returns DirectShow for any camera, without consulting _filterTool.
        /// </summary>
        private CommandReturnValue GetFilterTool(ICCamera camera, out FilterController tool)
        {
            tool = FilterController.DirectShow;
            return CommandReturnValue.Successed;
        }

        /// <summary>
        /// Per-camera table of lock flags under "LockFilter", "LockZoom", "LockRotate", "LockFocus"
        /// and, once set, "LockAI_Framing". Entries are created in PrepareToWork and removed in
        /// PrepareToDetach.
        /// </summary>
        private readonly Dictionary<ICCamera, Hashtable> _lockDeviceButtons = new Dictionary<ICCamera, Hashtable>();
        /// <summary>
        /// A single flag shared by all cameras, holding the result of the most recent
        /// SetCustomLockDeviceButton call.
        /// </summary>
        private bool _isCustomDeviceLockButton = false;

        /// <summary>
        /// lockList must carry the four keys read with bool.Parse, each holding a value whose text
        /// is "True" or "False" in any case; a missing key throws on ToString. LockAI_Framing is
        /// optional, because Convert.ToBoolean turns a missing (null) value into false.
        /// </summary>
        private CommandReturnValue SetCustomLockDeviceButton(ICCamera camera, Hashtable lockList)
        {
            if (camera != null)
            {
                if (_lockDeviceButtons.ContainsKey(camera))
                {
                    bool lockFilter = bool.Parse(lockList["LockFilter"].ToString());
                    bool lockZoom = bool.Parse(lockList["LockZoom"].ToString());
                    bool lockRotate = bool.Parse(lockList["LockRotate"].ToString());
                    bool lockFocus = bool.Parse(lockList["LockFocus"].ToString());
                    bool lockXmAutoTracking = Convert.ToBoolean(lockList["LockAI_Framing"]);
                    
                    // The device-level lock is on when any single lock is requested. For example,
                    // LockZoom alone true gives true, while all five false gives false; this value
                    // is what setDeviceButtonLock receives.
                    _isCustomDeviceLockButton = (lockFilter || lockZoom || lockRotate || lockFocus || lockXmAutoTracking);
                    _lockDeviceButtons[camera]["LockFilter"] = lockFilter;
                    _lockDeviceButtons[camera]["LockZoom"] = lockZoom;
                    _lockDeviceButtons[camera]["LockRotate"] = lockRotate;
                    _lockDeviceButtons[camera]["LockFocus"] = lockFocus;
                    _lockDeviceButtons[camera]["LockAI_Framing"] = lockXmAutoTracking;
                    camera.setDeviceButtonLock(_isCustomDeviceLockButton);
                    return CommandReturnValue.Successed;
                }
            }
            return CommandReturnValue.Failed;
        }

        /// <summary>
        /// For a known camera, returns the stored table itself, so a caller that edits it alters
        /// the proxy's state. An unknown or null camera gets a new empty table, and the result is
        /// always Successed.
        /// </summary>
        private CommandReturnValue GetCustomLockDeviceButton(ICCamera camera, out Hashtable lockDeviceButtons)
        {
            if (camera != null && _lockDeviceButtons.ContainsKey(camera))
            {
                bool isLockButton;
                camera.getDeviceButtonLock(out isLockButton);
                lockDeviceButtons = _lockDeviceButtons[camera];
            }
            else
            {
                lockDeviceButtons = new Hashtable();
            }
            return CommandReturnValue.Successed;
        }
    }
}
