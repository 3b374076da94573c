/*
 * Controls a networked camera over HTTP. The constructor fetches a key=value device description
 * from public.fcgi, splits it into per-camera capability and range tables, and selects camera 1.
 * Each setter builds a small dictionary of integers; composeSettingStr turns it into a JSON
 * object, and sendHttpRequest URL-encodes that and sends it to private.fcgi with Basic
 * authorization, trying up to five times. Getters for live values parse the semicolon-separated
 * key_status text that the asynchronous status callback stores, and use cached fields until that
 * text exists. Per-camera lookups index arrays by nowUsingCamNumber - 1, and authentication
 * failures post a WIFILOGIN_MANAGER notification.
 */
using com.dormetro.windows.ToolKit;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;

namespace com.dormetro.windows.CameraKit
{
	/// <summary>
	/// A device may hold several cameras. camCount sizes every per-camera array, and the 1-based
	/// nowUsingCamNumber picks the slot.
	/// </summary>
	public class SharingCam : ICCameraWireless
	{
		private enum DeviceInfoType
		{
			bitrate_range,
			ev_range,
			wb_range,
			focus_range,
			focus_range_2,
			zoom_range,
			filter_range,
			fw_version,
			mjpeg_resolution_list,
			h264_resolution_list,
			model,
			revision,
			h264_path,
			h264_port,
			mjpeg_path,
			mjpeg_port,
			custom_filter
		}

		/// <summary>
		/// Static, so every SharingCam instance shares this one lock. Only supportedFormats takes
		/// it.
		/// </summary>
		private static readonly object _lockObject = new object();

		/// <summary>
		/// Port used for both the public.fcgi and private.fcgi requests. The constructor's
		/// servicePort argument replaces it.
		/// </summary>
		private int m_servicePort = 80;

		/// <summary>
		/// Replaced by the h264_port value from device info when the device sends one.
		/// </summary>
		public int m_h264_port = 554;

		public string m_h264_path = "/";

		private string device_fw_version = "";

		/// <summary>
		/// Stays 1 unless device info contains camera_count. It is also the upper bound that
		/// useCamNum accepts.
		/// </summary>
		public int camCount = 1;

		/// <summary>
		/// Cleared when the constructor gets no device info. In that case the per-camera arrays
		/// stay unallocated.
		/// </summary>
		public bool connectIsSuccess = true;

		public int m_mjpeg_port = 8080;

		/// <summary>
		/// Number of key-status responses that skip the camera-number comparison. useCamNum raises
		/// it to 10, so the next ten responses post nothing.
		/// </summary>
		private int waitPollingUsingCam_delay = 3;

		protected Dictionary<ICCamera.Capability, bool> m_remoteControllable = new Dictionary<ICCamera.Capability, bool>();

		private string m_shortModelName = "Visualizer_Sharing";

		public object mdns_TxtAttr;

		private readonly Hashtable _postPowerlineFrequencyData = new Hashtable();

		private readonly Hashtable _postDeviceFocusButtonPressData = new Hashtable();

		private readonly Hashtable _postDeviceSnapshotData = new Hashtable();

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

		private readonly Hashtable _postWhitebalanceChangedData = new Hashtable();

		private readonly Hashtable _postAutoWhitebalanceChangedData = new Hashtable();

		/// <summary>
		/// Set by useCamNum. The first compared key-status response then posts
		/// change_iDocCam_cam_num even when the device's number already matches.
		/// </summary>
		private bool forceBroadcastStatus;

		private bool isAuthOk = true;

		/// <summary>
		/// One capability table per camera, filled from capabilities or capabilities_N in device
		/// info.
		/// </summary>
		private Dictionary<ICCamera.Capability, bool>[] supportCapabilityArray;

		private Dictionary<ICCamera.Capability, bool>[] m_remoteControllableArray;

		/// <summary>
		/// Raw resolution-list text per camera, in JSON array form. supportedFormats strips and
		/// splits it.
		/// </summary>
		private string[] device_resolutionArray;

		private string[] device_light_rangeArray;

		private string[] device_focus_rangeArray;

		/// <summary>
		/// Range texts in this group are split on ';'. The first piece is read as the minimum and
		/// the last piece as the maximum.
		/// </summary>
		private string[] device_ev_rangeArray;

		private string[] device_wb_rangeArray;

		private string[] device_zoom_rangeArray;

		private string[] device_filter_rangeArray;

		/// <summary>
		/// While this dictionary is empty, useCamNum returns without doing anything.
		/// </summary>
		private Dictionary<ICCamera.FormatKey, object> _videoFormat = new Dictionary<ICCamera.FormatKey, object>();

		private bool _isAutoExposure = true;

		private short _exposureValue = 8;

		private DateTime _lastDateTime;

		private bool _isFocusAction;

		private bool _isDeviceFocusButtonPress;

		private short _whitebalanceValue;

		private bool _isFocusButtonPress;

		private bool _isAutoWhitebalance = true;

		private bool _isAutoFocus = true;

		private short _focusDistance;

		private int _focusModeIndex = -1;

		private int _powerlineFrequency = -1;

		private bool _isLightAction;

		private bool currLightOnStatus;

		private int currLightOnLevel = 10;

		private bool _isDeviceRotated;

		private short _deviceZoomLevel;

		/// <summary>
		/// Set only by getFirmwareVersion. getRotate uses it to choose which status bit holds
		/// rotation.
		/// </summary>
		private int _firmwareVersion;

		/// <summary>
		/// Bitmask of locked buttons: Filter 1, Zoom 2, Rotate 4, Focus 8. It is computed once
		/// while still 0, and reused after that.
		/// </summary>
		private int _lockButtonValue;

		/// <summary>
		/// Latest key_status text from the device, made of ';'-separated fields, most of them hex.
		/// It stays null until the first status response, so getters fall back to cached fields.
		/// </summary>
		private string _deviceKeyStatus;

		/// <summary>
		/// Keeps a new status request from starting while one is still in flight. The response
		/// callback clears it.
		/// </summary>
		private bool _isKeyStatusRequest;

		private int preKeyStatus_CamNumber;

		private int exceptionCount;

		/// <summary>
		/// DateTime ticks of the last successful status response. 0 means none has arrived yet.
		/// </summary>
		private long lastTimeStampNoException;

		private bool _isSetDeviceValeuRequest;

		private int response_error_count;

		private bool _isAutoCheckAuthentication;

		private bool _isSwitchCodecRequest;

		private Dictionary<ICCamera.FormatKey, object> _switchCodecFormat;

		private int waitPolling_delay = 3;

		private int waitPollingLed_delay = 3;

		/// <summary>
		/// 1-based, so array lookups subtract 1.
		/// </summary>
		private int nowUsingCamNumber = 1;

		/// <summary>
		/// One payload table, cleared and refilled before each WIFILOGIN_MANAGER notification.
		/// </summary>
		private Hashtable setWifiLoginInformation = new Hashtable();

		/// <summary>
		/// Queries the device for its description as part of construction. If that query fails, the
		/// object is left with connectIsSuccess false and no per-camera tables.
		/// </summary>
		public SharingCam(string routerName, IPAddress ipAddress, ICCamera.WirelessDeviceMode deviceMode, ICCameraWireless.APIFormatType apiType, double apiVersion = 1.0, object deviceInfoTxt = null, ushort servicePort = 80)
			: base(routerName, ipAddress, deviceMode, apiType, apiVersion)
		{
			// This is a process-wide ServicePointManager setting, so it applies to every request
			// in the process, not just this camera's.
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
			// Default credentials. sendHttpRequest sends them as a Basic Authorization header.
			NetDeviceAccount = "admin";
			NetDevicePassword = "admin";
			m_servicePort = servicePort;
			m_shortModelName = routerName;
			CameraInstanceName = routerName;
			// getDeviceInfo returns null on any error or on a status other than 0. Returning here
			// skips all table setup.
			List<string> deviceInfo = getDeviceInfo();
			if (deviceInfo == null)
			{
				connectIsSuccess = false;
				return;
			}
			// The fetched list replaces whatever was passed as deviceInfoTxt.
			deviceInfoTxt = deviceInfo;
			if (deviceInfoTxt == null)
			{
				return;
			}
			// First pass reads the device-wide keys. camera_count has to be known before the
			// second pass fills the per-camera slots.
			foreach (string infoLine in deviceInfoTxt as List<string>)
			{
				try
				{
					// Only the first two '='-separated pieces are used. A line without '=' throws
					// on keyValue[1], and the empty catch skips that line.
					string[] keyValue = infoLine.Split('=');
					if (keyValue[0] == "camera_count")
					{
						// Allocates every per-camera array at the reported count. For example,
						// camera_count=2 gives slots [0] and [1].
						camCount = int.Parse(keyValue[1]);
						supportCapabilityArray = new Dictionary<ICCamera.Capability, bool>[camCount];
						m_remoteControllableArray = new Dictionary<ICCamera.Capability, bool>[camCount];
						device_resolutionArray = new string[camCount];
						device_light_rangeArray = new string[camCount];
						device_focus_rangeArray = new string[camCount];
						device_ev_rangeArray = new string[camCount];
						device_wb_rangeArray = new string[camCount];
						device_zoom_rangeArray = new string[camCount];
						device_filter_rangeArray = new string[camCount];
					}
					else if (keyValue[0] == "fw_version")
					{
						device_fw_version = keyValue[1];
					}
					else if (keyValue[0] == "h264_port")
					{
						m_h264_port = int.Parse(keyValue[1]);
					}
					else if (keyValue[0] == "h264_path")
					{
						m_h264_path = keyValue[1].ToString();
					}
					else if (keyValue[0] == "mjpeg_port")
					{
						m_mjpeg_port = int.Parse(keyValue[1]);
					}
				}
				catch (Exception)
				{
				}
			}
			// When camera_count is missing or equal to 1, the single-slot arrays are allocated
			// here so that slot [0] exists.
			if (camCount == 1)
			{
				supportCapabilityArray = new Dictionary<ICCamera.Capability, bool>[camCount];
				m_remoteControllableArray = new Dictionary<ICCamera.Capability, bool>[camCount];
				device_resolutionArray = new string[camCount];
				device_light_rangeArray = new string[camCount];
				device_focus_rangeArray = new string[camCount];
				device_ev_rangeArray = new string[camCount];
				device_wb_rangeArray = new string[camCount];
				device_zoom_rangeArray = new string[camCount];
				device_filter_rangeArray = new string[camCount];
			}
			// Second pass, run once per camera. Each run scans the whole list for that camera's
			// keys.
			for (int i = 0; i < camCount; i++)
			{
				foreach (string infoLine in deviceInfoTxt as List<string>)
				{
					try
					{
						string[] keyValue = infoLine.Split('=');
						string key = keyValue[0];
						string value = keyValue[1];
						// Camera 1 reads unsuffixed keys. Camera i+1 reads keys ending in _(i+1);
						// for example, i = 1 matches capabilities_2 and ev_range_2.
						if (i == 0)
						{
							if (key == "capabilities")
							{
								supportCapabilityArray[0] = parseCapabilities(int.Parse(value));
								// Filter, Rotate and Zoom are marked as supported whatever the
								// bitmask says.
								supportCapabilityArray[0][ICCamera.Capability.Filter] = true;
								supportCapabilityArray[0][ICCamera.Capability.Rotate] = true;
								supportCapabilityArray[0][ICCamera.Capability.Zoom] = true;
							}
							else if (key == "remote_capabilities")
							{
								m_remoteControllableArray[0] = parseCapabilities(int.Parse(value));
								m_remoteControllableArray[0][ICCamera.Capability.Filter] = true;
								m_remoteControllableArray[0][ICCamera.Capability.Rotate] = true;
								m_remoteControllableArray[0][ICCamera.Capability.Zoom] = true;
							}
							// Either list name fills slot 0. If both lines are present, the later
							// one in the list wins.
							if (key == "h264_resolution_list" || key == "mjpeg_resolution_list")
							{
								device_resolutionArray[0] = value;
							}
							else if (key == "light_range")
							{
								device_light_rangeArray[0] = value;
							}
							else if (key == "focus_range")
							{
								device_focus_rangeArray[0] = value;
							}
							else if (key == "ev_range")
							{
								device_ev_rangeArray[0] = value;
							}
							else if (key == "wb_range")
							{
								device_wb_rangeArray[0] = value;
							}
							else if (key == "zoom_range")
							{
								device_zoom_rangeArray[0] = value;
							}
							else if (key == "filter_range")
							{
								device_filter_rangeArray[0] = value;
							}
						}
						else
						{
							// Capability keys and range keys are checked in separate chains, so a
							// single line can only ever match one of them.
							if (key == "capabilities_" + (i + 1))
							{
								supportCapabilityArray[i] = parseCapabilities(int.Parse(value));
								supportCapabilityArray[i][ICCamera.Capability.Filter] = true;
								supportCapabilityArray[i][ICCamera.Capability.Rotate] = true;
								supportCapabilityArray[i][ICCamera.Capability.Zoom] = true;
							}
							else if (key == "remote_capabilities_" + (i + 1))
							{
								m_remoteControllableArray[i] = parseCapabilities(int.Parse(value));
								m_remoteControllableArray[i][ICCamera.Capability.Filter] = true;
								m_remoteControllableArray[i][ICCamera.Capability.Rotate] = true;
								m_remoteControllableArray[i][ICCamera.Capability.Zoom] = true;
							}
							// For cameras after the first, only the h264 list has a suffixed form.
							if (key == "h264_resolution_list_" + (i + 1))
							{
								device_resolutionArray[i] = value;
							}
							else if (key == "light_range_" + (i + 1))
							{
								device_light_rangeArray[i] = value;
							}
							else if (key == "focus_range_" + (i + 1))
							{
								device_focus_rangeArray[i] = value;
							}
							else if (key == "ev_range_" + (i + 1))
							{
								device_ev_rangeArray[i] = value;
							}
							else if (key == "wb_range_" + (i + 1))
							{
								device_wb_rangeArray[i] = value;
							}
							else if (key == "zoom_range_" + (i + 1))
							{
								device_zoom_rangeArray[i] = value;
							}
							else if (key == "filter_range_" + (i + 1))
							{
								device_filter_rangeArray[i] = value;
							}
						}
					}
					catch (Exception)
					{
					}
				}
			}
			// If device info had no capabilities key, slot 0 is still null at this point, and so
			// are these properties.
			SupportCapability = supportCapabilityArray[0];
			m_remoteControllable = m_remoteControllableArray[0];
			// _videoFormat is empty during construction, so this call returns straight away.
			useCamNum(1);
		}

		/// <summary>
		/// Switches the active camera when camNumber is within camCount and differs from the
		/// current one. With camCount 2 and camera 1 active, useCamNum(2) switches, while
		/// useCamNum(1) and useCamNum(3) do nothing. Capabilities change locally at once, and the
		/// device is told through cam_position.
		/// </summary>
		public void useCamNum(int camNumber)
		{
			try
			{
				if (_videoFormat.Count == 0)
				{
					return;
				}
				if (camNumber <= camCount && camNumber != nowUsingCamNumber)
				{
					nowUsingCamNumber = camNumber;
					forceBroadcastStatus = true;
					SupportCapability = supportCapabilityArray[nowUsingCamNumber - 1];
					m_remoteControllable = m_remoteControllableArray[nowUsingCamNumber - 1];
					// Builds text such as 1280x720 from the stored width and height.
					string resolution = _videoFormat[ICCamera.FormatKey.Width] + "x" + _videoFormat[ICCamera.FormatKey.Height];
					Dictionary<string, object> data = new Dictionary<string, object>
					{
						{
							"cam_position",
							camNumber
						},
						{
							"expect_resolution",
							"\"" + resolution + "\""
						}
					};
					// Holds off status comparisons for ten responses. Once the delay runs out,
					// forceBroadcastStatus makes the next response post the camera number.
					waitPollingUsingCam_delay = 10;
					// The response is discarded, and failures reach no caller.
					sendHttpRequest(data);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Bits 0–5 and 8–12 each turn on one capability. Bits 6, 7 and anything above 12 are
		/// ignored, and a capability whose bit is clear is left out rather than stored as false.
		/// For example, 259 (0x103) sets bits 0, 1 and 8, giving Resolution, Focus and Light.
		/// </summary>
		private Dictionary<ICCamera.Capability, bool> parseCapabilities(int camCapability)
		{
			Dictionary<ICCamera.Capability, bool> capabilities = new Dictionary<ICCamera.Capability, bool>();
			if ((camCapability & 1) == 1)
			{
				capabilities[ICCamera.Capability.Resolution] = true;
			}
			if ((camCapability >> 1 & 1) == 1)
			{
				capabilities[ICCamera.Capability.Focus] = true;
			}
			if ((camCapability >> 2 & 1) == 1)
			{
				capabilities[ICCamera.Capability.ManualAutoFocusMode] = true;
			}
			if ((camCapability >> 3 & 1) == 1)
			{
				capabilities[ICCamera.Capability.ManualFocus] = true;
			}
			if ((camCapability >> 4 & 1) == 1)
			{
				capabilities[ICCamera.Capability.Exposure] = true;
			}
			if ((camCapability >> 5 & 1) == 1)
			{
				capabilities[ICCamera.Capability.WhiteBalance] = true;
			}
			if ((camCapability >> 8 & 1) == 1)
			{
				capabilities[ICCamera.Capability.Light] = true;
			}
			if ((camCapability >> 9 & 1) == 1)
			{
				capabilities[ICCamera.Capability.LightIntensity] = true;
			}
			if ((camCapability >> 10 & 1) == 1)
			{
				capabilities[ICCamera.Capability.HardwareZoom] = true;
			}
			if ((camCapability >> 11 & 1) == 1)
			{
				capabilities[ICCamera.Capability.HighResolution] = true;
			}
			if ((camCapability >> 12 & 1) == 1)
			{
				capabilities[ICCamera.Capability.SwitchCamera] = true;
			}
			return capabilities;
		}

		/// <summary>
		/// Reads m_remoteControllable, which tracks the current camera. A capability with no entry
		/// counts as not controllable.
		/// </summary>
		public bool isRemoteControllable(ICCamera.Capability capability)
		{
			if (m_remoteControllable.ContainsKey(capability))
			{
				return m_remoteControllable[capability];
			}
			return false;
		}

		/// <summary>
		/// Reads the active camera's slot directly. A null array or slot, or an out-of-range index,
		/// throws, and the catch turns that into false.
		/// </summary>
		public override bool hasCapability(ICCamera.Capability capability)
		{
			try
			{
				if (m_remoteControllableArray[nowUsingCamNumber - 1] != null && m_remoteControllableArray[nowUsingCamNumber - 1].ContainsKey(capability) && m_remoteControllableArray[nowUsingCamNumber - 1][capability])
				{
					return true;
				}
				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public override string ShortModel => m_shortModelName;

		public override void UpdateSelfInfoFast()
		{
		}

		public override void UpdateSelfInfoSlow()
		{
			// When polling is supported, this method does nothing, because status comes from the
			// key-status requests instead.
			if (!ICCameraManager.IsSupportPolling)
			{
				base.UpdateSelfInfoSlow();
			}
		}

		/// <summary>
		/// Returns one MJPEG 30 fps entry for each resolution in the active camera's list. When the
		/// device sent no list at all, it returns a single 1280x720 entry.
		/// </summary>
		public override List<Dictionary<ICCamera.FormatKey, object>> supportedFormats(bool isSupportFullFormats = false)
		{
			List<Dictionary<ICCamera.FormatKey, object>> formats = new List<Dictionary<ICCamera.FormatKey, object>>();
			try
			{
				lock (_lockObject)
				{
					// A null list means the key was absent; this is a different case from a list
					// that is present but empty.
					string resolutionList = device_resolutionArray[nowUsingCamNumber - 1];
					if (resolutionList == null)
					{
						Dictionary<ICCamera.FormatKey, object> defaultFormat = new Dictionary<ICCamera.FormatKey, object>
						{
							[ICCamera.FormatKey.Width] = "1280",
							[ICCamera.FormatKey.Height] = "720",
							[ICCamera.FormatKey.MediaType] = ICCamera.MediaType.MJPEG,
							[ICCamera.FormatKey.FPS] = 30,
							[ICCamera.FormatKey.Resolution] = "1280x720",
							[ICCamera.FormatKey.FormatInfo] = $"{"1280x720"} {ICCamera.MediaType.MJPEG}, {30}"
						};
						formats.Add(defaultFormat);
					}
					else
					{
						// JToken.ToString renders the array with quotes, brackets, line breaks and
						// spaces. Stripping them leaves text such as 1920x1080,1280x720, which
						// gives two entries; the first has Width 1920 and Height 1080.
						resolutionList = resolutionList.Replace("\"", string.Empty).Replace("[", string.Empty).Replace("]", string.Empty)
							.Replace("\r", string.Empty)
							.Replace("\n", string.Empty)
							.Replace(" ", string.Empty);
						// A list that strips down to nothing gives zero formats, and no default is
						// added.
						if (!string.IsNullOrEmpty(resolutionList))
						{
							string[] resolutions = resolutionList.Split(',');
							for (int i = 0; i < resolutions.Length; i++)
							{
								Dictionary<ICCamera.FormatKey, object> format = new Dictionary<ICCamera.FormatKey, object>
								{
									[ICCamera.FormatKey.Width] = resolutions[i].ToString().Split('x').First(),
									[ICCamera.FormatKey.Height] = resolutions[i].ToString().Split('x')
										.Last(),
									[ICCamera.FormatKey.MediaType] = ICCamera.MediaType.MJPEG,
									[ICCamera.FormatKey.FPS] = 30,
									[ICCamera.FormatKey.Resolution] = resolutions[i].ToString(),
									[ICCamera.FormatKey.FormatInfo] = $"{resolutions[i].ToString()} {ICCamera.MediaType.MJPEG}, {30}"
								};
								formats.Add(format);
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
			// On an exception, the entries added before the failure are still returned.
			return formats;
		}

		/// <summary>
		/// Reports the first supported format instead of asking the device. It returns Successed
		/// even when format ends up null.
		/// </summary>
		public override ICCamera.CommandReturnValue getFormat(out Dictionary<ICCamera.FormatKey, object> format)
		{
			List<Dictionary<ICCamera.FormatKey, object>> formats = supportedFormats();
			if (formats.Count == 0)
			{
				format = null;
			}
			else
			{
				format = formats[0];
			}
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// Sends codec 0 and reads the device's answer. Status 1 gives Failed. Any other non-empty
		/// answer waits 500 ms and gives Successed. An empty answer posts the login notification
		/// and gives Failed.
		/// </summary>
		public override ICCamera.CommandReturnValue setFormat(Dictionary<ICCamera.FormatKey, object> format)
		{
			isAuthOk = true;
			Dictionary<string, object> data = new Dictionary<string, object>
			{
				{
					"codec",
					0
				}
			};
			// sendHttpRequest returns "" after an authorization rejection, after a Status 1 reply,
			// or when all five attempts fail.
			string response = sendHttpRequest(data);
			if (response != "")
			{
				if (int.Parse(JObject.Parse(response)["Status"].ToString()) == 1)
				{
					isAuthOk = false;
					return ICCamera.CommandReturnValue.Failed;
				}
				// isAuthOk was set to true at the start of this method, so this branch runs
				// whenever Status is not 1.
				if (isAuthOk)
				{
					Thread.Sleep(500);
					return ICCamera.CommandReturnValue.Successed;
				}
			}
			// Reached only with an empty response. The login manager gets this camera in its
			// payload.
			setWifiLoginInformation.Clear();
			setWifiLoginInformation.Add("Camera", this);
			NSNotificationCenter.defaultCenter.postNotification("WIFILOGIN_MANAGER", this, setWifiLoginInformation);
			isAuthOk = false;
			return ICCamera.CommandReturnValue.Failed;
		}

		/// <summary>
		/// Maps a resolution to its 1-based position in supportedFormats, with 1 as the fallback.
		/// If the list is 1920x1080 then 1280x720, "1280x720" gives 2, and an unknown value or
		/// empty text gives 1.
		/// </summary>
		private int ResolutionToIndex(string resolution)
		{
			int index = 1;
			List<Dictionary<ICCamera.FormatKey, object>> formats = supportedFormats();
			if (!string.IsNullOrEmpty(resolution) && formats.Count > 0)
			{
				for (int i = 0; i < formats.Count; i++)
				{
					if (formats[i][ICCamera.FormatKey.Resolution].ToString() == resolution)
					{
						index = i + 1;
						break;
					}
				}
			}
			return index;
		}

		/// <summary>
		/// Field 3 of the status is hex, and bit 7 clear means automatic. For example, 8A is 0x8A,
		/// which has bit 7 set, so the result is manual.
		/// </summary>
		public override ICCamera.CommandReturnValue getAutoExposure(out bool value)
		{
			value = _isAutoExposure;
			if (!string.IsNullOrEmpty(_deviceKeyStatus))
			{
				// Convert.ToUInt32 with base 16 accepts the 0x prefix added here.
				uint exposureStatus = Convert.ToUInt32($"0x{_deviceKeyStatus.ToString().Split(';')[3]}", 16);
				value = ((exposureStatus >> 7) & 1) == 0;
			}
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// ev_lock is the inverse of the flag: auto sends 0 and manual sends 1.
		/// </summary>
		public override ICCamera.CommandReturnValue setAutoExposure(bool value)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			int evLock = (value ? 0 : 1);
			data.Add("ev_lock", evLock);
			sendHttpRequest(data);
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// Minimum and maximum come from the active camera's ev_range. Default is 0 and Delta is 1.
		/// Current is the low 4 bits of status field 3, so 8A gives 10.
		/// </summary>
		public override ICCamera.CommandReturnValue getExposure(out short value, ICCamera.PropertyValueType type)
		{
			value = 0;
			string evRange = device_ev_rangeArray[nowUsingCamNumber - 1];
			switch (type)
			{
			case ICCamera.PropertyValueType.Minimum:
				if (!string.IsNullOrEmpty(evRange))
				{
					value = (short)Convert.ToInt32(evRange.Split(';').First());
				}
				break;
			case ICCamera.PropertyValueType.Maximum:
				if (!string.IsNullOrEmpty(evRange))
				{
					value = (short)Convert.ToInt32(evRange.Split(';').Last());
				}
				break;
			case ICCamera.PropertyValueType.Default:
				value = 0;
				break;
			case ICCamera.PropertyValueType.Delta:
				value = 1;
				break;
			case ICCamera.PropertyValueType.Current:
				if (!string.IsNullOrEmpty(_deviceKeyStatus))
				{
					value = (short)(Convert.ToInt32($"0x{_deviceKeyStatus.ToString().Split(';')[3]}", 16) & 0xF);
				}
				else
				{
					value = _exposureValue;
				}
				break;
			}
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// The request carries ev_lock 0 together with the new ev, so every exposure change also
		/// sends the auto-exposure unlock. waitPolling_delay goes back to 3.
		/// </summary>
		public override ICCamera.CommandReturnValue setExposure(short value)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			getAutoExposure(out var isAutoExposure);
			data.Add("ev_lock", 0);
			data.Add("ev", (int)value);
			waitPolling_delay = 3;
			sendHttpRequest(data);
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// The flag is bit 15 of hex status field 6, and a set bit means automatic white balance.
		/// </summary>
		public override ICCamera.CommandReturnValue getAutoWhiteBalance(out bool value)
		{
			value = _isAutoWhitebalance;
			if (!string.IsNullOrEmpty(_deviceKeyStatus))
			{
				uint whiteBalanceStatus = Convert.ToUInt32($"0x{_deviceKeyStatus.ToString().Split(';')[6]}", 16);
				value = ((whiteBalanceStatus >> 15) & 1) == 1;
			}
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// When switching to manual, the current white-balance value goes in the same request, so
		/// the device holds the value it is already showing.
		/// </summary>
		public override ICCamera.CommandReturnValue setAutoWhiteBalance(bool value)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			if (!value)
			{
				getWhiteBalance(out var currentWhiteBalance, ICCamera.PropertyValueType.Current);
				data.Add("wb", Convert.ToInt32(currentWhiteBalance));
			}
			int wbAuto = (value ? 1 : 0);
			data.Add("wb_auto", wbAuto);
			sendHttpRequest(data);
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// Default and Current both read the low 15 bits of status field 6. For example, 8FA0 has
		/// bit 15 set (auto) and a value of 0x0FA0 = 4000.
		/// </summary>
		public override ICCamera.CommandReturnValue getWhiteBalance(out short value, ICCamera.PropertyValueType type)
		{
			value = 0;
			string wbRange = device_wb_rangeArray[nowUsingCamNumber - 1];
			switch (type)
			{
			case ICCamera.PropertyValueType.Minimum:
				if (!string.IsNullOrEmpty(wbRange))
				{
					value = (short)Convert.ToInt32(wbRange.Split(';').First());
				}
				break;
			case ICCamera.PropertyValueType.Maximum:
				if (!string.IsNullOrEmpty(wbRange))
				{
					value = (short)Convert.ToInt32(wbRange.Split(';').Last());
				}
				break;
			case ICCamera.PropertyValueType.Delta:
				value = 1;
				break;
			case ICCamera.PropertyValueType.Default:
			case ICCamera.PropertyValueType.Current:
				if (!string.IsNullOrEmpty(_deviceKeyStatus))
				{
					value = (short)(Convert.ToUInt32($"0x{_deviceKeyStatus.ToString().Split(';')[6]}", 16) & 0x7FFF);
				}
				else
				{
					value = _whitebalanceValue;
				}
				break;
			}
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// If the device reports auto white balance, the same request turns auto off, so the manual
		/// value can take effect.
		/// </summary>
		public override ICCamera.CommandReturnValue setWhiteBalance(short value)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			getAutoWhiteBalance(out var isAutoWhiteBalance);
			if (isAutoWhiteBalance)
			{
				data.Add("wb_auto", 0);
			}
			data.Add("wb", (int)value);
			sendHttpRequest(data);
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// Asks for a one-off focus run, with auto and continuous focus turned on. While
		/// _isFocusAction is set, the request is refused with Failed.
		/// </summary>
		public override ICCamera.CommandReturnValue startFocus()
		{
			if (!_isFocusAction)
			{
				_isFocusButtonPress = true;
				Dictionary<string, object> data = new Dictionary<string, object>
				{
					{
						"do_focus",
						1
					},
					{
						"focus_auto",
						1
					},
					{
						"focus_continue",
						1
					}
				};
				sendHttpRequest(data);
				return ICCamera.CommandReturnValue.Successed;
			}
			return ICCamera.CommandReturnValue.Failed;
		}

		/// <summary>
		/// Returns the cached flag only. Unlike the other getters, it does not read the status
		/// text.
		/// </summary>
		public override ICCamera.CommandReturnValue getAutoFocus(out bool value)
		{
			value = _isAutoFocus;
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// Turning auto focus on also asks for continuous focusing. Turning it off sends only
		/// focus_auto 0.
		/// </summary>
		public override ICCamera.CommandReturnValue setAutoFocus(bool value)
		{
			int focusAuto = (value ? 1 : 0);
			Dictionary<string, object> data = new Dictionary<string, object>
			{
				{
					"focus_auto",
					focusAuto
				}
			};
			if (value)
			{
				data.Add("focus_continue", 1);
			}
			sendHttpRequest(data);
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// Current and Default read the low 12 bits of hex status field 1. For example, 1234 is
		/// 0x1234, which masks to 0x234 = 564. Minimum and maximum come from focus_range.
		/// </summary>
		public override ICCamera.CommandReturnValue getFocus(out short value, ICCamera.PropertyValueType type)
		{
			value = 0;
			string focusRange = device_focus_rangeArray[nowUsingCamNumber - 1];
			switch (type)
			{
			case ICCamera.PropertyValueType.Minimum:
				if (!string.IsNullOrEmpty(focusRange))
				{
					value = (short)Convert.ToInt32(focusRange.Split(';').First());
				}
				break;
			case ICCamera.PropertyValueType.Maximum:
				if (!string.IsNullOrEmpty(focusRange))
				{
					value = (short)Convert.ToInt32(focusRange.Split(';').Last());
				}
				break;
			case ICCamera.PropertyValueType.Delta:
				value = 1;
				break;
			case ICCamera.PropertyValueType.Default:
			case ICCamera.PropertyValueType.Current:
				if (!string.IsNullOrEmpty(_deviceKeyStatus))
				{
					value = (short)(Convert.ToUInt32($"0x{_deviceKeyStatus.ToString().Split(';')[1]}", 16) & 0xFFF);
				}
				else
				{
					value = _focusDistance;
				}
				break;
			}
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// Turns auto focus off in the same request when the cached flag says it is on. Otherwise
		/// the manual focus value could be overridden.
		/// </summary>
		public override ICCamera.CommandReturnValue setFocus(short value)
		{
			Dictionary<string, object> data = new Dictionary<string, object>();
			getAutoFocus(out var isAutoFocus);
			if (isAutoFocus)
			{
				data.Add("focus_auto", 0);
			}
			data.Add("focus", (int)value);
			sendHttpRequest(data);
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// A plain cast of the cached index, which starts at -1, so the result is enum value -1
		/// until something sets the index.
		/// </summary>
		public override ICCamera.CommandReturnValue getAutoFocusMode(out ICCamera.AutoFocusMode value)
		{
			value = (ICCamera.AutoFocusMode)_focusModeIndex;
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// Single, and any mode not listed below, sends focus_continue 0. Only Continuous sends 1.
		/// </summary>
		public override ICCamera.CommandReturnValue setAutoFocusMode(ICCamera.AutoFocusMode value)
		{
			int focusContinue = 0;
			switch (value)
			{
			case ICCamera.AutoFocusMode.Single:
				focusContinue = 0;
				break;
			case ICCamera.AutoFocusMode.Continuous:
				focusContinue = 1;
				break;
			}
			Dictionary<string, object> data = new Dictionary<string, object>
			{
				{
					"focus_continue",
					focusContinue
				}
			};
			sendHttpRequest(data);
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// Bit 6 of hex status field 0: 0 gives 50 Hz and 1 gives 60 Hz. Without status text, the
		/// value stays None and _powerlineFrequency is not changed.
		/// </summary>
		public override ICCamera.CommandReturnValue getFrequency(out ICCamera.PowerlineFrequency value, ICCamera.PropertyValueType type)
		{
			value = ICCamera.PowerlineFrequency.None;
			int frequencyBit = -1;
			if (!string.IsNullOrEmpty(_deviceKeyStatus))
			{
				uint statusField0 = Convert.ToUInt32($"0x{_deviceKeyStatus.ToString().Split(';')[0]}", 16);
				frequencyBit = Convert.ToInt32((statusField0 >> 6) & 1);
			}
			switch (frequencyBit)
			{
			case 0:
				value = ICCamera.PowerlineFrequency._50Hz;
				_powerlineFrequency = 1;
				break;
			case 1:
				value = ICCamera.PowerlineFrequency._60Hz;
				_powerlineFrequency = 2;
				break;
			}
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// Field 2 is parsed as hex without a prefix. Any non-zero value means the light is on.
		/// </summary>
		public override ICCamera.CommandReturnValue getLight(out bool value)
		{
			value = _isLightAction;
			if (!string.IsNullOrEmpty(_deviceKeyStatus))
			{
				value = Convert.ToInt32(_deviceKeyStatus.Split(';')[2], 16) != 0;
			}
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// A camera with adjustable intensity is sent the stored level, which starts at 10.
		/// Otherwise it is sent 1 for on and 0 for off. The on/off state is stored first, so
		/// getLedRange can report it.
		/// </summary>
		public override ICCamera.CommandReturnValue setLight(bool value)
		{
			currLightOnStatus = value;
			int ledValue = 0;
			if (hasCapability(ICCamera.Capability.LightIntensity))
			{
				ledValue = (value ? currLightOnLevel : 0);
			}
			else
			{
				ledValue = (value ? 1 : 0);
			}
			Dictionary<string, object> data = new Dictionary<string, object>
			{
				{
					"led",
					ledValue
				}
			};
			sendHttpRequest(data);
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// The level is stored before setLight reads it, so setLedLevel(5) sends led 5 to an
		/// intensity-capable camera. A level of 0 or below turns the light off.
		/// </summary>
		public void setLedLevel(int ledLevel)
		{
			currLightOnLevel = ledLevel;
			if (currLightOnLevel > 0)
			{
				setLight(value: true);
			}
			else
			{
				setLight(value: false);
			}
			waitPollingLed_delay = 3;
		}

		/// <summary>
		/// Rotation is bit 6 of hex status field 5 on firmware 2000 and later, and bit 3 on older
		/// firmware. _firmwareVersion is 0 until getFirmwareVersion runs, so bit 3 is read before
		/// then.
		/// </summary>
		public override ICCamera.CommandReturnValue getRotate(out bool isRotated)
		{
			isRotated = false;
			if (!string.IsNullOrEmpty(_deviceKeyStatus))
			{
				uint rotateStatus = Convert.ToUInt32($"0x{_deviceKeyStatus.ToString().Split(';')[5]}", 16);
				bool rotated = (_firmwareVersion >= 2000) ? ((rotateStatus >> 6) & 1) == 1 : ((rotateStatus >> 3) & 1) == 1;
				isRotated = rotated;
				_isDeviceRotated = rotated;
			}
			return ICCamera.CommandReturnValue.Successed;
		}

		public override ICCamera.CommandReturnValue setRotate(bool isRotate)
		{
			int rotateValue = (isRotate ? 1 : 0);
			Dictionary<string, object> data = new Dictionary<string, object>
			{
				{
					"rotate",
					rotateValue
				}
			};
			sendHttpRequest(data);
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// The device range is in tenths. For example, zoom_range 10;120 gives a Minimum of 1 and a
		/// Maximum of 12. If the range is missing, the split throws, and the fallbacks 0 and 12 are
		/// kept.
		/// </summary>
		public ICCamera.CommandReturnValue GetHardwareZoomLevel(out short value, ICCamera.PropertyValueType type)
		{
			string zoomRange = device_zoom_rangeArray[nowUsingCamNumber - 1]?.ToString();
			switch (type)
			{
			case ICCamera.PropertyValueType.Minimum:
				value = 0;
				try
				{
					string minimumText = zoomRange.Split(';')[0];
					value = (short)(Convert.ToInt32(minimumText) / 10);
				}
				catch (Exception)
				{
				}
				break;
			case ICCamera.PropertyValueType.Maximum:
				value = 12;
				try
				{
					string maximumText = zoomRange.Split(';')[1];
					value = (short)(Convert.ToInt32(maximumText) / 10);
				}
				catch (Exception)
				{
				}
				break;
			case ICCamera.PropertyValueType.Delta:
				value = 1;
				break;
			case ICCamera.PropertyValueType.Current:
				if (!string.IsNullOrEmpty(_deviceKeyStatus))
				{
					// Status field 7 is parsed as decimal, with no scaling by 10.
					value = (short)int.Parse(_deviceKeyStatus.ToString().Split(';')[7]);
				}
				else
				{
					value = _deviceZoomLevel;
				}
				break;
			default:
				value = 0;
				break;
			}
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// The cast happens before the multiplication, so 2.7 becomes 2 and is sent as zoom 20.
		/// </summary>
		public ICCamera.CommandReturnValue SetHardwareZoomLevel(double value)
		{
			Dictionary<string, object> data = new Dictionary<string, object>
			{
				{
					"zoom",
					(int)value * 10
				}
			};
			sendHttpRequest(data);
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// Also caches the version as an integer for getRotate. Text that is not a decimal integer
		/// makes Convert.ToInt32 throw out of this method.
		/// </summary>
		public override ICCamera.CommandReturnValue getFirmwareVersion(out string version)
		{
			version = string.Empty;
			string firmwareVersion = device_fw_version;
			if (!string.IsNullOrEmpty(firmwareVersion))
			{
				version = firmwareVersion;
				_firmwareVersion = Convert.ToInt32(version);
			}
			return ICCamera.CommandReturnValue.Successed;
		}

		/// <summary>
		/// When the base class reports the buttons as locked, this sends the key_lock bitmask. For
		/// example, a locked filter and locked focus give 1 + 8 = 9.
		/// </summary>
		private void LockDeviceButton()
		{
			getDeviceButtonLock(out bool isLocked);
			if (isLocked)
			{
				if (_lockButtonValue == 0)
				{
					// Calls a non-public method of the shared proxy by name. After Invoke,
					// invokeArgs[1] holds that method's out argument, a Hashtable of lock
					// settings.
					MethodInfo method = ICCameraProxy.SharedProxy.GetType().GetMethod("GetCustomLockDeviceButton", BindingFlags.Instance | BindingFlags.NonPublic);
					object[] invokeArgs = new object[2] { this, null };
					method.Invoke(ICCameraProxy.SharedProxy, invokeArgs);
					if (invokeArgs.Length != 0)
					{
						Hashtable lockSettings = (Hashtable)invokeArgs[1];
						_lockButtonValue = 0;
						if (lockSettings.ContainsKey("LockFilter") && Convert.ToBoolean(lockSettings["LockFilter"]))
						{
							_lockButtonValue++;
						}
						if (lockSettings.ContainsKey("LockZoom") && Convert.ToBoolean(lockSettings["LockZoom"]))
						{
							_lockButtonValue += 2;
						}
						if (lockSettings.ContainsKey("LockRotate") && Convert.ToBoolean(lockSettings["LockRotate"]))
						{
							_lockButtonValue += 4;
						}
						if (lockSettings.ContainsKey("LockFocus") && Convert.ToBoolean(lockSettings["LockFocus"]))
						{
							_lockButtonValue += 8;
						}
					}
				}
				Dictionary<string, object> data = new Dictionary<string, object>
				{
					{
						"key_lock",
						_lockButtonValue
					}
				};
				sendHttpRequest(data);
			}
		}

		/// <summary>
		/// Synchronous GET of {"info":1}, URL-encoded, to public.fcgi, with a 3-second timeout. It
		/// returns one key=value line per top-level JSON property when Status is 0, and null for
		/// any other outcome or any exception.
		/// </summary>
		public List<string> getDeviceInfo()
		{
			try
			{
				Dictionary<string, object> query = new Dictionary<string, object>();
				query.Add("info", 1);
				string encodedQuery = HttpUtility.UrlEncode("{" + composeSettingStr(query) + "}");
				string url = "http://" + deviceIPAddress + ":" + m_servicePort + "/public.fcgi?" + encodedQuery;
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
				ServicePointManager.DefaultConnectionLimit = 10;
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
				httpWebRequest.Method = "GET";
				httpWebRequest.Timeout = 3000;
				httpWebRequest.KeepAlive = false;
				HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
				if (httpWebResponse.StatusCode == HttpStatusCode.OK)
				{
					Stream responseStream = httpWebResponse.GetResponseStream();
					StreamReader streamReader = new StreamReader(responseStream);
					string responseText = streamReader.ReadToEnd();
					httpWebResponse.Close();
					if (responseText != "")
					{
						JObject jObject = JObject.Parse(responseText);
						if (int.Parse(jObject["Status"].ToString()) == 0)
						{
							if (url.Contains("private.fcgi"))
							{
								response_error_count = 0;
								isLoginStatus = true;
							}
							List<string> deviceInfo = new List<string>();
							// JToken.ToString keeps arrays and objects in their JSON text, which
							// is why the consumers strip brackets and quotes.
							foreach (KeyValuePair<string, JToken> current in jObject)
							{
								deviceInfo.Add(current.Key + "=" + current.Value.ToString());
							}
							return deviceInfo;
						}
						// Status 1 counts as a rejected login. The notification is posted only on
						// the change from logged in to logged out.
						if (int.Parse(jObject["Status"].ToString()) == 1)
						{
							response_error_count++;
							if (isLoginStatus)
							{
								isLoginStatus = false;
								setWifiLoginInformation.Clear();
								setWifiLoginInformation.Add("Camera", this);
								NSNotificationCenter.defaultCenter.postNotification("WIFILOGIN_MANAGER", this, setWifiLoginInformation);
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// Starts an asynchronous GET of key_status from public.fcgi. At most one request is in
		/// flight at a time, and the callback parses the result.
		/// </summary>
		private void GetDeviceKeyStatus()
		{
			if (_isKeyStatusRequest)
			{
				return;
			}
			try
			{
				// Needs an address and non-empty credentials, even though this request sends no
				// Authorization header.
				if (!string.IsNullOrEmpty(deviceIPAddress) && !string.IsNullOrEmpty(NetDeviceAccount) && !string.IsNullOrEmpty(NetDevicePassword))
				{
					_isKeyStatusRequest = true;
					Dictionary<string, object> query = new Dictionary<string, object>();
					query.Add("key_status", 1);
					string encodedQuery = HttpUtility.UrlEncode("{" + composeSettingStr(query) + "}");
					HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create("http://" + deviceIPAddress + ":" + m_servicePort + "/public.fcgi?" + encodedQuery);
					httpWebRequest.Method = "GET";
					httpWebRequest.Timeout = 15000;
					httpWebRequest.KeepAlive = false;
					httpWebRequest.BeginGetResponse(GetDeviceKeyStatusResponesCallback, httpWebRequest);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Stores the latest status text, reports camera-number changes, and tracks how long it has
		/// been since the last successful response, in ticks of 100 ns.
		/// </summary>
		private void GetDeviceKeyStatusResponesCallback(IAsyncResult asynchronousResult)
		{
			try
			{
				object response = ((HttpWebRequest)asynchronousResult.AsyncState).EndGetResponse(asynchronousResult);
				HttpWebResponse httpWebResponse = (HttpWebResponse)response;
				if (httpWebResponse.StatusCode == HttpStatusCode.OK)
				{
					Stream responseStream = httpWebResponse.GetResponseStream();
					StreamReader streamReader = new StreamReader(responseStream);
					string responseText = streamReader.ReadToEnd();
					JObject jObject = JObject.Parse(responseText);
					httpWebResponse.Close();
					if (int.Parse(jObject["Status"].ToString()) == 0 && jObject.ContainsKey("key_status"))
					{
						// Every getter that parses _deviceKeyStatus sees this new text from now
						// on.
						_deviceKeyStatus = jObject["key_status"].ToString();
						try
						{
							// Field 10 is the device's active camera, in decimal.
							int deviceCamNumber = Convert.ToInt32(_deviceKeyStatus.ToString().Split(';')[10]);
							// Each response counts the delay down by one. Comparison resumes only
							// once the delay reaches 0.
							if (waitPollingUsingCam_delay > 0)
							{
								waitPollingUsingCam_delay--;
							}
							else if (deviceCamNumber != nowUsingCamNumber || forceBroadcastStatus)
							{
								forceBroadcastStatus = false;
								Hashtable camNumberInfo = new Hashtable();
								camNumberInfo.Add("Camera", this);
								camNumberInfo.Add("camNumber", deviceCamNumber.ToString());
								NSNotificationCenter.defaultCenter.postNotification("change_iDocCam_cam_num", this, camNumberInfo);
							}
						}
						catch (Exception)
						{
						}
					}
				}
				httpWebResponse.Close();
				// The first successful response only records the time.
				if (lastTimeStampNoException == 0L)
				{
					lastTimeStampNoException = DateTime.Now.Ticks;
				}
				else
				{
					long elapsedTicks = DateTime.Now.Ticks - lastTimeStampNoException;
					// 30,000,000 ticks is 3 seconds. A response within 3 s of the previous one
					// clears the exception count.
					if (elapsedTicks < 30000000)
					{
						lastTimeStampNoException = DateTime.Now.Ticks;
						exceptionCount = 0;
					}
					else if ((elapsedTicks < 150000000 && elapsedTicks > 30000000) || exceptionCount > 1)
					{
						lastTimeStampNoException = DateTime.Now.Ticks;
						if (isLoginStatus)
						{
							NSNotificationCenter.defaultCenter.postNotification("reConnectNetCameraStream", this, null);
						}
					}
					else
					{
						lastTimeStampNoException = DateTime.Now.Ticks;
					}
				}
			}
			catch (Exception)
			{
				// If more than 15 s have passed since the last successful response, the failure
				// detaches the device from the manager.
				exceptionCount++;
				if (DateTime.Now.Ticks - lastTimeStampNoException > 150000000)
				{
					ICCameraManager.sharedManager.DetachDevice(this);
				}
			}
			// Runs after both success and failure, so the next poll can start.
			_isKeyStatusRequest = false;
		}

		/// <summary>
		/// Returns the body of the first 200 response whose Status is not 1. It returns "" after
		/// Status 1, after a 401 (which stops retrying at once), or after five failed attempts.
		/// </summary>
		private string sendHttpRequest(Dictionary<string, object> data)
		{
			bool answered = false;
			int attemptsLeft = 5;
			while (!answered && attemptsLeft > 0)
			{
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
				try
				{
					string settingText = string.Empty;
					// This local text is only checked for emptiness. The request itself is built
					// by composeSettingStr.
					for (int i = 0; i < data.Count; i++)
					{
						if (i == 0)
						{
							settingText += $"\"{data.Keys.ToList()[i]}\":{data[data.Keys.ToList()[i]]}";
						}
						else
						{
							settingText += $",\"{data.Keys.ToList()[i]}\":{data[data.Keys.ToList()[i]]}";
						}
					}
					if (!string.IsNullOrEmpty(settingText) && !string.IsNullOrEmpty(deviceIPAddress))
					{
						string encodedQuery = HttpUtility.UrlEncode("{" + composeSettingStr(data) + "}");
						// For example, ev_lock 0 and ev 3 give {"ev_lock":0,"ev":3}, URL-encoded
						// after private.fcgi?.
						string url = "http://" + deviceIPAddress + ":" + m_servicePort + "/private.fcgi?" + encodedQuery;
						HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
						httpWebRequest.Method = "GET";
						httpWebRequest.Timeout = 5000;
						httpWebRequest.KeepAlive = false;
						string credentials = NetDeviceAccount + ":" + NetDevicePassword;
						// The Basic credentials are user:password in Base64, encoded with the
						// system default code page.
						credentials = Convert.ToBase64String(Encoding.Default.GetBytes(credentials));
						httpWebRequest.Headers["Authorization"] = "Basic " + credentials;
						HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
						if (httpWebResponse.StatusCode == HttpStatusCode.OK)
						{
							Stream responseStream = httpWebResponse.GetResponseStream();
							StreamReader streamReader = new StreamReader(responseStream);
							string responseText = streamReader.ReadToEnd();
							answered = true;
							httpWebResponse.Close();
							if (responseText != "")
							{
								JObject jObject = JObject.Parse(responseText);
								if (int.Parse(jObject["Status"].ToString()) == 0)
								{
									if (url.Contains("private.fcgi"))
									{
										response_error_count = 0;
										isLoginStatus = true;
									}
								}
								else if (int.Parse(jObject["Status"].ToString()) == 1)
								{
									response_error_count++;
									if (isLoginStatus)
									{
										isLoginStatus = false;
										setWifiLoginInformation.Clear();
										setWifiLoginInformation.Add("Camera", this);
										NSNotificationCenter.defaultCenter.postNotification("WIFILOGIN_MANAGER", this, setWifiLoginInformation);
									}
									// A Status 1 reply ends the loop with "" instead of retrying.
									return "";
								}
							}
							return responseText;
						}
						// A non-200 response without an exception falls through and uses up one
						// attempt.
						httpWebResponse.Close();
					}
					attemptsLeft--;
				}
				catch (WebException ex)
				{
					attemptsLeft--;
					Thread.Sleep(10);
					// 401 means the credentials were rejected, so retrying is pointless and the
					// attempts are set to zero.
					if (ex.Response != null && (ex.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized)
					{
						attemptsLeft = 0;
						response_error_count++;
						if (isLoginStatus)
						{
							isLoginStatus = false;
							setWifiLoginInformation.Clear();
							setWifiLoginInformation.Add("Camera", this);
							NSNotificationCenter.defaultCenter.postNotification("WIFILOGIN_MANAGER", this, setWifiLoginInformation);
						}
					}
					ex.Response?.Close();
				}
				catch (Exception)
				{
					attemptsLeft--;
				}
			}
			return "";
		}

		/// <summary>
		/// Reads key_status synchronously. It splits the raw response body on ';', and when the
		/// ninth piece is 0 and a current format exists, it calls setFormat with that format.
		/// </summary>
		public void SwitchCodec(bool isAuto)
		{
			// getFormat builds its result from supportedFormats, so the stored format is never
			// taken from the device.
			getFormat(out _switchCodecFormat);
			try
			{
				if (!string.IsNullOrEmpty(deviceIPAddress) && !string.IsNullOrEmpty(NetDeviceAccount) && !string.IsNullOrEmpty(NetDevicePassword))
				{
					_isSwitchCodecRequest = true;
					Dictionary<string, object> query = new Dictionary<string, object>();
					query.Add("key_status", 1);
					string encodedQuery = HttpUtility.UrlEncode("{" + composeSettingStr(query) + "}");
					HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create("http://" + deviceIPAddress + ":" + m_servicePort + "/public.fcgi?" + encodedQuery);
					httpWebRequest.Method = "GET";
					httpWebRequest.Timeout = 15000;
					httpWebRequest.KeepAlive = false;
					HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
					if (httpWebResponse.StatusCode == HttpStatusCode.OK)
					{
						Stream responseStream = httpWebResponse.GetResponseStream();
						StreamReader streamReader = new StreamReader(responseStream);
						string responseText = streamReader.ReadToEnd();
						httpWebResponse.Close();
						if (_switchCodecFormat.Count > 0 && Convert.ToInt32(responseText.Split(';')[8]) == 0)
						{
							setFormat(_switchCodecFormat);
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Minimum and maximum come from light_range. Current is the stored level while the light
		/// is on, and 0 while it is off.
		/// </summary>
		public void getLedRange(out short value, ICCamera.PropertyValueType type)
		{
			value = 0;
			string ledRange = device_light_rangeArray[nowUsingCamNumber - 1]?.ToString();
			switch (type)
			{
			case ICCamera.PropertyValueType.Minimum:
				if (!string.IsNullOrEmpty(ledRange))
				{
					value = (short)Convert.ToInt32(ledRange.Split(';').First());
					break;
				}
				return;
			case ICCamera.PropertyValueType.Maximum:
				if (!string.IsNullOrEmpty(ledRange))
				{
					value = (short)Convert.ToInt32(ledRange.Split(';').Last());
					break;
				}
				return;
			case ICCamera.PropertyValueType.Default:
				value = 0;
				return;
			case ICCamera.PropertyValueType.Delta:
				value = 1;
				return;
			case ICCamera.PropertyValueType.Current:
				if (!currLightOnStatus)
				{
					value = 0;
					break;
				}
				value = (short)currLightOnLevel;
				return;
			default:
				return;
			}
		}

		/// <summary>
		/// Joins the integer-valued pairs as "key":value separated by commas, without braces. For
		/// example, led 10 and rotate 1 give "led":10,"rotate":1. Values of any other type are left
		/// out, and Substring(1) removes the leading comma.
		/// </summary>
		private string composeSettingStr(Dictionary<string, object> keyValuePairs)
		{
			string settingText = "";
			foreach (KeyValuePair<string, object> keyValuePair in keyValuePairs)
			{
				string pair = "";
				if (keyValuePair.Value is int)
				{
					pair = ",\"" + keyValuePair.Key + "\":" + keyValuePair.Value;
				}
				settingText += pair;
			}
			if (keyValuePairs.Count > 0)
			{
				return settingText.Substring(1);
			}
			return "";
		}
	}
}
