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

		private static readonly object _lockObject = new object();

		private int m_servicePort = 80;

		public int m_h264_port = 554;

		public string m_h264_path = "/";

		private string device_fw_version = "";

		public int camCount = 1;

		public bool connectIsSuccess = true;

		public int m_mjpeg_port = 8080;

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

		private bool forceBroadcastStatus;

		private bool isAuthOk = true;

		private Dictionary<ICCamera.Capability, bool>[] supportCapabilityArray;

		private Dictionary<ICCamera.Capability, bool>[] m_remoteControllableArray;

		private string[] device_resolutionArray;

		private string[] device_light_rangeArray;

		private string[] device_focus_rangeArray;

		private string[] device_ev_rangeArray;

		private string[] device_wb_rangeArray;

		private string[] device_zoom_rangeArray;

		private string[] device_filter_rangeArray;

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

		private int _firmwareVersion;

		private int _lockButtonValue;

		private string _deviceKeyStatus;

		private bool _isKeyStatusRequest;

		private int preKeyStatus_CamNumber;

		private int exceptionCount;

		private long lastTimeStampNoException;

		private bool _isSetDeviceValeuRequest;

		private int response_error_count;

		private bool _isAutoCheckAuthentication;

		private bool _isSwitchCodecRequest;

		private Dictionary<ICCamera.FormatKey, object> _switchCodecFormat;

		private int waitPolling_delay = 3;

		private int waitPollingLed_delay = 3;

		private int nowUsingCamNumber = 1;

		private Hashtable setWifiLoginInformation = new Hashtable();

		public SharingCam(string routerName, IPAddress ipAddress, ICCamera.WirelessDeviceMode deviceMode, ICCameraWireless.APIFormatType apiType, double apiVersion = 1.0, object deviceInfoTxt = null, ushort servicePort = 80)
			: base(routerName, ipAddress, deviceMode, apiType, apiVersion)
		{
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
			NetDeviceAccount = "admin";
			NetDevicePassword = "admin";
			m_servicePort = servicePort;
			m_shortModelName = routerName;
			CameraInstanceName = routerName;
			List<string> list = getDeviceInfo();
			if (list == null)
			{
				connectIsSuccess = false;
				return;
			}
			deviceInfoTxt = list;
			if (deviceInfoTxt == null)
			{
				return;
			}
			foreach (string item in deviceInfoTxt as List<string>)
			{
				try
				{
					string[] array = item.Split('=');
					if (array[0] == "camera_count")
					{
						camCount = int.Parse(array[1]);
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
					else if (array[0] == "fw_version")
					{
						device_fw_version = array[1];
					}
					else if (array[0] == "h264_port")
					{
						m_h264_port = int.Parse(array[1]);
					}
					else if (array[0] == "h264_path")
					{
						m_h264_path = array[1].ToString();
					}
					else if (array[0] == "mjpeg_port")
					{
						m_mjpeg_port = int.Parse(array[1]);
					}
				}
				catch (Exception)
				{
				}
			}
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
			for (int i = 0; i < camCount; i++)
			{
				foreach (string item2 in deviceInfoTxt as List<string>)
				{
					try
					{
						string[] array = item2.Split('=');
						string text = array[0];
						string text2 = array[1];
						if (i == 0)
						{
							if (text == "capabilities")
							{
								supportCapabilityArray[0] = parseCapabilities(int.Parse(text2));
								supportCapabilityArray[0][ICCamera.Capability.Filter] = true;
								supportCapabilityArray[0][ICCamera.Capability.Rotate] = true;
								supportCapabilityArray[0][ICCamera.Capability.Zoom] = true;
							}
							else if (text == "remote_capabilities")
							{
								m_remoteControllableArray[0] = parseCapabilities(int.Parse(text2));
								m_remoteControllableArray[0][ICCamera.Capability.Filter] = true;
								m_remoteControllableArray[0][ICCamera.Capability.Rotate] = true;
								m_remoteControllableArray[0][ICCamera.Capability.Zoom] = true;
							}
							if (text == "h264_resolution_list" || text == "mjpeg_resolution_list")
							{
								device_resolutionArray[0] = text2;
							}
							else if (text == "light_range")
							{
								device_light_rangeArray[0] = text2;
							}
							else if (text == "focus_range")
							{
								device_focus_rangeArray[0] = text2;
							}
							else if (text == "ev_range")
							{
								device_ev_rangeArray[0] = text2;
							}
							else if (text == "wb_range")
							{
								device_wb_rangeArray[0] = text2;
							}
							else if (text == "zoom_range")
							{
								device_zoom_rangeArray[0] = text2;
							}
							else if (text == "filter_range")
							{
								device_filter_rangeArray[0] = text2;
							}
						}
						else
						{
							if (text == "capabilities_" + (i + 1))
							{
								supportCapabilityArray[i] = parseCapabilities(int.Parse(text2));
								supportCapabilityArray[i][ICCamera.Capability.Filter] = true;
								supportCapabilityArray[i][ICCamera.Capability.Rotate] = true;
								supportCapabilityArray[i][ICCamera.Capability.Zoom] = true;
							}
							else if (text == "remote_capabilities_" + (i + 1))
							{
								m_remoteControllableArray[i] = parseCapabilities(int.Parse(text2));
								m_remoteControllableArray[i][ICCamera.Capability.Filter] = true;
								m_remoteControllableArray[i][ICCamera.Capability.Rotate] = true;
								m_remoteControllableArray[i][ICCamera.Capability.Zoom] = true;
							}
							if (text == "h264_resolution_list_" + (i + 1))
							{
								device_resolutionArray[i] = text2;
							}
							else if (text == "light_range_" + (i + 1))
							{
								device_light_rangeArray[i] = text2;
							}
							else if (text == "focus_range_" + (i + 1))
							{
								device_focus_rangeArray[i] = text2;
							}
							else if (text == "ev_range_" + (i + 1))
							{
								device_ev_rangeArray[i] = text2;
							}
							else if (text == "wb_range_" + (i + 1))
							{
								device_wb_rangeArray[i] = text2;
							}
							else if (text == "zoom_range_" + (i + 1))
							{
								device_zoom_rangeArray[i] = text2;
							}
							else if (text == "filter_range_" + (i + 1))
							{
								device_filter_rangeArray[i] = text2;
							}
						}
					}
					catch (Exception)
					{
					}
				}
			}
			SupportCapability = supportCapabilityArray[0];
			m_remoteControllable = m_remoteControllableArray[0];
			useCamNum(1);
		}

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
					string value = _videoFormat[ICCamera.FormatKey.Width] + "x" + _videoFormat[ICCamera.FormatKey.Height];
					Dictionary<string, object> data = new Dictionary<string, object>
					{
						{
							"cam_position",
							camNumber
						},
						{
							"expect_resolution",
							"\"" + value + "\""
						}
					};
					waitPollingUsingCam_delay = 10;
					sendHttpRequest(data);
				}
			}
			catch (Exception)
			{
			}
		}

		private Dictionary<ICCamera.Capability, bool> parseCapabilities(int camCapbility)
		{
			Dictionary<ICCamera.Capability, bool> dictionary = new Dictionary<ICCamera.Capability, bool>();
			if ((camCapbility & 1) == 1)
			{
				dictionary[ICCamera.Capability.Resolution] = true;
			}
			if ((camCapbility >> 1 & 1) == 1)
			{
				dictionary[ICCamera.Capability.Focus] = true;
			}
			if ((camCapbility >> 2 & 1) == 1)
			{
				dictionary[ICCamera.Capability.ManualAutoFocusMode] = true;
			}
			if ((camCapbility >> 3 & 1) == 1)
			{
				dictionary[ICCamera.Capability.ManualFocus] = true;
			}
			if ((camCapbility >> 4 & 1) == 1)
			{
				dictionary[ICCamera.Capability.Exposure] = true;
			}
			if ((camCapbility >> 5 & 1) == 1)
			{
				dictionary[ICCamera.Capability.WhiteBalance] = true;
			}
			if ((camCapbility >> 8 & 1) == 1)
			{
				dictionary[ICCamera.Capability.Light] = true;
			}
			if ((camCapbility >> 9 & 1) == 1)
			{
				dictionary[ICCamera.Capability.LightIntensity] = true;
			}
			if ((camCapbility >> 10 & 1) == 1)
			{
				dictionary[ICCamera.Capability.HardwareZoom] = true;
			}
			if ((camCapbility >> 11 & 1) == 1)
			{
				dictionary[ICCamera.Capability.HighResolution] = true;
			}
			if ((camCapbility >> 12 & 1) == 1)
			{
				dictionary[ICCamera.Capability.SwitchCamera] = true;
			}
			return dictionary;
		}

		public bool isRemoteControllable(ICCamera.Capability capability)
		{
			if (m_remoteControllable.ContainsKey(capability))
			{
				return m_remoteControllable[capability];
			}
			return false;
		}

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
			if (!ICCameraManager.IsSupportPolling)
			{
				base.UpdateSelfInfoSlow();
			}
		}

		public override List<Dictionary<ICCamera.FormatKey, object>> supportedFormats(bool isSupportFullFormats = false)
		{
			List<Dictionary<ICCamera.FormatKey, object>> list = new List<Dictionary<ICCamera.FormatKey, object>>();
			try
			{
				lock (_lockObject)
				{
					string text = string.Empty;
					text = device_resolutionArray[nowUsingCamNumber - 1];
					if (text == null)
					{
						Dictionary<ICCamera.FormatKey, object> item = new Dictionary<ICCamera.FormatKey, object>
						{
							[ICCamera.FormatKey.Width] = "1280",
							[ICCamera.FormatKey.Height] = "720",
							[ICCamera.FormatKey.MediaType] = ICCamera.MediaType.MJPEG,
							[ICCamera.FormatKey.FPS] = 30,
							[ICCamera.FormatKey.Resolution] = "1280x720",
							[ICCamera.FormatKey.FormatInfo] = $"{"1280x720"} {ICCamera.MediaType.MJPEG}, {30}"
						};
						list.Add(item);
					}
					else
					{
						text = text.Replace("\"", string.Empty).Replace("[", string.Empty).Replace("]", string.Empty)
							.Replace("\r", string.Empty)
							.Replace("\n", string.Empty)
							.Replace(" ", string.Empty);
						if (!string.IsNullOrEmpty(text))
						{
							string[] array = text.Split(',');
							for (int i = 0; i < array.Length; i++)
							{
								Dictionary<ICCamera.FormatKey, object> item2 = new Dictionary<ICCamera.FormatKey, object>
								{
									[ICCamera.FormatKey.Width] = array[i].ToString().Split('x').First(),
									[ICCamera.FormatKey.Height] = array[i].ToString().Split('x')
										.Last(),
									[ICCamera.FormatKey.MediaType] = ICCamera.MediaType.MJPEG,
									[ICCamera.FormatKey.FPS] = 30,
									[ICCamera.FormatKey.Resolution] = array[i].ToString(),
									[ICCamera.FormatKey.FormatInfo] = $"{array[i].ToString()} {ICCamera.MediaType.MJPEG}, {30}"
								};
								list.Add(item2);
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return list;
		}

		public override ICCamera.CommandReturnValue getFormat(out Dictionary<ICCamera.FormatKey, object> format)
		{
			List<Dictionary<ICCamera.FormatKey, object>> list = supportedFormats();
			if (list.Count == 0)
			{
				format = null;
			}
			else
			{
				format = list[0];
			}
			return ICCamera.CommandReturnValue.Successed;
		}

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
			string text = sendHttpRequest(data);
			if (text != "")
			{
				if (int.Parse(JObject.Parse(text)["Status"].ToString()) == 1)
				{
					isAuthOk = false;
					return ICCamera.CommandReturnValue.Failed;
				}
				if (isAuthOk)
				{
					Thread.Sleep(500);
					return ICCamera.CommandReturnValue.Successed;
				}
			}
			setWifiLoginInformation.Clear();
			setWifiLoginInformation.Add("Camera", this);
			NSNotificationCenter.defaultCenter.postNotification("WIFILOGIN_MANAGER", this, setWifiLoginInformation);
			isAuthOk = false;
			return ICCamera.CommandReturnValue.Failed;
		}

		private int ResolutionToIndex(string resolution)
		{
			int result = 1;
			List<Dictionary<ICCamera.FormatKey, object>> list = supportedFormats();
			if (!string.IsNullOrEmpty(resolution) && list.Count > 0)
			{
				for (int i = 0; i < list.Count; i++)
				{
					if (list[i][ICCamera.FormatKey.Resolution].ToString() == resolution)
					{
						result = i + 1;
						break;
					}
				}
			}
			return result;
		}

		public override ICCamera.CommandReturnValue getAutoExposure(out bool value)
		{
			value = _isAutoExposure;
			if (!string.IsNullOrEmpty(_deviceKeyStatus))
			{
				uint num = Convert.ToUInt32($"0x{_deviceKeyStatus.ToString().Split(';')[3]}", 16);
				value = ((num >> 7) & 1) == 0;
			}
			return ICCamera.CommandReturnValue.Successed;
		}

		public override ICCamera.CommandReturnValue setAutoExposure(bool value)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			int value2 = (value ? 0 : 1);
			dictionary.Add("ev_lock", value2);
			sendHttpRequest(dictionary);
			return ICCamera.CommandReturnValue.Successed;
		}

		public override ICCamera.CommandReturnValue getExposure(out short value, ICCamera.PropertyValueType type)
		{
			value = 0;
			string text = string.Empty;
			text = device_ev_rangeArray[nowUsingCamNumber - 1];
			switch (type)
			{
			case ICCamera.PropertyValueType.Minimum:
				if (!string.IsNullOrEmpty(text))
				{
					value = (short)Convert.ToInt32(text.Split(';').First());
				}
				break;
			case ICCamera.PropertyValueType.Maximum:
				if (!string.IsNullOrEmpty(text))
				{
					value = (short)Convert.ToInt32(text.Split(';').Last());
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

		public override ICCamera.CommandReturnValue setExposure(short value)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			getAutoExposure(out var value2);
			dictionary.Add("ev_lock", 0);
			dictionary.Add("ev", (int)value);
			waitPolling_delay = 3;
			sendHttpRequest(dictionary);
			return ICCamera.CommandReturnValue.Successed;
		}

		public override ICCamera.CommandReturnValue getAutoWhiteBalance(out bool value)
		{
			value = _isAutoWhitebalance;
			if (!string.IsNullOrEmpty(_deviceKeyStatus))
			{
				uint num = Convert.ToUInt32($"0x{_deviceKeyStatus.ToString().Split(';')[6]}", 16);
				value = ((num >> 15) & 1) == 1;
			}
			return ICCamera.CommandReturnValue.Successed;
		}

		public override ICCamera.CommandReturnValue setAutoWhiteBalance(bool value)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			if (!value)
			{
				getWhiteBalance(out var value2, ICCamera.PropertyValueType.Current);
				dictionary.Add("wb", Convert.ToInt32(value2));
			}
			int value3 = (value ? 1 : 0);
			dictionary.Add("wb_auto", value3);
			sendHttpRequest(dictionary);
			return ICCamera.CommandReturnValue.Successed;
		}

		public override ICCamera.CommandReturnValue getWhiteBalance(out short value, ICCamera.PropertyValueType type)
		{
			value = 0;
			string text = string.Empty;
			text = device_wb_rangeArray[nowUsingCamNumber - 1];
			switch (type)
			{
			case ICCamera.PropertyValueType.Minimum:
				if (!string.IsNullOrEmpty(text))
				{
					value = (short)Convert.ToInt32(text.Split(';').First());
				}
				break;
			case ICCamera.PropertyValueType.Maximum:
				if (!string.IsNullOrEmpty(text))
				{
					value = (short)Convert.ToInt32(text.Split(';').Last());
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

		public override ICCamera.CommandReturnValue setWhiteBalance(short value)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			getAutoWhiteBalance(out var value2);
			if (value2)
			{
				dictionary.Add("wb_auto", 0);
			}
			dictionary.Add("wb", (int)value);
			sendHttpRequest(dictionary);
			return ICCamera.CommandReturnValue.Successed;
		}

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

		public override ICCamera.CommandReturnValue getAutoFocus(out bool value)
		{
			value = _isAutoFocus;
			return ICCamera.CommandReturnValue.Successed;
		}

		public override ICCamera.CommandReturnValue setAutoFocus(bool value)
		{
			int num = (value ? 1 : 0);
			Dictionary<string, object> dictionary = new Dictionary<string, object>
			{
				{
					"focus_auto",
					num
				}
			};
			if (value)
			{
				dictionary.Add("focus_continue", 1);
			}
			sendHttpRequest(dictionary);
			return ICCamera.CommandReturnValue.Successed;
		}

		public override ICCamera.CommandReturnValue getFocus(out short value, ICCamera.PropertyValueType type)
		{
			value = 0;
			string text = string.Empty;
			text = device_focus_rangeArray[nowUsingCamNumber - 1];
			switch (type)
			{
			case ICCamera.PropertyValueType.Minimum:
				if (!string.IsNullOrEmpty(text))
				{
					value = (short)Convert.ToInt32(text.Split(';').First());
				}
				break;
			case ICCamera.PropertyValueType.Maximum:
				if (!string.IsNullOrEmpty(text))
				{
					value = (short)Convert.ToInt32(text.Split(';').Last());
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

		public override ICCamera.CommandReturnValue setFocus(short value)
		{
			Dictionary<string, object> dictionary = new Dictionary<string, object>();
			getAutoFocus(out var value2);
			if (value2)
			{
				dictionary.Add("focus_auto", 0);
			}
			dictionary.Add("focus", (int)value);
			sendHttpRequest(dictionary);
			return ICCamera.CommandReturnValue.Successed;
		}

		public override ICCamera.CommandReturnValue getAutoFocusMode(out ICCamera.AutoFocusMode value)
		{
			value = (ICCamera.AutoFocusMode)_focusModeIndex;
			return ICCamera.CommandReturnValue.Successed;
		}

		public override ICCamera.CommandReturnValue setAutoFocusMode(ICCamera.AutoFocusMode value)
		{
			int num = 0;
			switch (value)
			{
			case ICCamera.AutoFocusMode.Single:
				num = 0;
				break;
			case ICCamera.AutoFocusMode.Continuous:
				num = 1;
				break;
			}
			Dictionary<string, object> dictionary = new Dictionary<string, object>
			{
				{
					"focus_continue",
					num
				}
			};
			sendHttpRequest(dictionary);
			return ICCamera.CommandReturnValue.Successed;
		}

		public override ICCamera.CommandReturnValue getFrequency(out ICCamera.PowerlineFrequency value, ICCamera.PropertyValueType type)
		{
			value = ICCamera.PowerlineFrequency.None;
			int num = -1;
			if (!string.IsNullOrEmpty(_deviceKeyStatus))
			{
				uint num2 = Convert.ToUInt32($"0x{_deviceKeyStatus.ToString().Split(';')[0]}", 16);
				num = Convert.ToInt32((num2 >> 6) & 1);
			}
			switch (num)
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

		public override ICCamera.CommandReturnValue getLight(out bool value)
		{
			value = _isLightAction;
			if (!string.IsNullOrEmpty(_deviceKeyStatus))
			{
				value = Convert.ToInt32(_deviceKeyStatus.ToString().Split(';')[2], 16) != 0;
			}
			return ICCamera.CommandReturnValue.Successed;
		}

		public override ICCamera.CommandReturnValue setLight(bool value)
		{
			currLightOnStatus = value;
			int num = 0;
			if (hasCapability(ICCamera.Capability.LightIntensity))
			{
				num = (value ? currLightOnLevel : 0);
			}
			else
			{
				num = (value ? 1 : 0);
			}
			Dictionary<string, object> data = new Dictionary<string, object>
			{
				{
					"led",
					num
				}
			};
			sendHttpRequest(data);
			return ICCamera.CommandReturnValue.Successed;
		}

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

		public override ICCamera.CommandReturnValue getRotate(out bool isRotated)
		{
			isRotated = false;
			if (!string.IsNullOrEmpty(_deviceKeyStatus))
			{
				uint num = Convert.ToUInt32($"0x{_deviceKeyStatus.ToString().Split(';')[5]}", 16);
				bool flag = (_firmwareVersion >= 2000) ? ((num >> 6) & 1) == 1 : ((num >> 3) & 1) == 1;
				isRotated = flag;
				_isDeviceRotated = flag;
			}
			return ICCamera.CommandReturnValue.Successed;
		}

		public override ICCamera.CommandReturnValue setRotate(bool isRotate)
		{
			int num = (isRotate ? 1 : 0);
			Dictionary<string, object> data = new Dictionary<string, object>
			{
				{
					"rotate",
					num
				}
			};
			sendHttpRequest(data);
			return ICCamera.CommandReturnValue.Successed;
		}

		public ICCamera.CommandReturnValue GetHardwareZoomLevel(out short value, ICCamera.PropertyValueType type)
		{
			string text = device_zoom_rangeArray[nowUsingCamNumber - 1]?.ToString();
			switch (type)
			{
			case ICCamera.PropertyValueType.Minimum:
				value = 0;
				try
				{
					string s2 = text.Split(';')[0];
					value = (short)(Convert.ToInt32(s2) / 10);
				}
				catch (Exception)
				{
				}
				break;
			case ICCamera.PropertyValueType.Maximum:
				value = 12;
				try
				{
					string s = text.Split(';')[1];
					value = (short)(Convert.ToInt32(s) / 10);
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

		public override ICCamera.CommandReturnValue getFirmwareVersion(out string version)
		{
			version = string.Empty;
			string text = string.Empty;
			text = device_fw_version;
			if (!string.IsNullOrEmpty(text))
			{
				version = text;
				_firmwareVersion = Convert.ToInt32(version);
			}
			return ICCamera.CommandReturnValue.Successed;
		}

		private void LockDeviceButton()
		{
			getDeviceButtonLock(out bool isLocked);
			if (isLocked)
			{
				if (_lockButtonValue == 0)
				{
					MethodInfo method = ICCameraProxy.SharedProxy.GetType().GetMethod("GetCustomLockDeviceButton", BindingFlags.Instance | BindingFlags.NonPublic);
					object[] array = new object[2] { this, null };
					method.Invoke(ICCameraProxy.SharedProxy, array);
					if (array.Length != 0)
					{
						Hashtable hashtable = (Hashtable)array[1];
						_lockButtonValue = 0;
						if (hashtable.ContainsKey("LockFilter") && Convert.ToBoolean(hashtable["LockFilter"]))
						{
							_lockButtonValue++;
						}
						if (hashtable.ContainsKey("LockZoom") && Convert.ToBoolean(hashtable["LockZoom"]))
						{
							_lockButtonValue += 2;
						}
						if (hashtable.ContainsKey("LockRotate") && Convert.ToBoolean(hashtable["LockRotate"]))
						{
							_lockButtonValue += 4;
						}
						if (hashtable.ContainsKey("LockFocus") && Convert.ToBoolean(hashtable["LockFocus"]))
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

		public List<string> getDeviceInfo()
		{
			try
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				dictionary.Add("info", 1);
				string text = HttpUtility.UrlEncode("{" + composeSettingStr(dictionary) + "}");
				string text2 = "http://" + deviceIPAddress + ":" + m_servicePort + "/public.fcgi?" + text;
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
				ServicePointManager.DefaultConnectionLimit = 10;
				HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(text2);
				httpWebRequest.Method = "GET";
				httpWebRequest.Timeout = 3000;
				httpWebRequest.KeepAlive = false;
				HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
				if (httpWebResponse.StatusCode == HttpStatusCode.OK)
				{
					Stream responseStream = httpWebResponse.GetResponseStream();
					StreamReader streamReader = new StreamReader(responseStream);
					string text3 = streamReader.ReadToEnd();
					httpWebResponse.Close();
					if (text3 != "")
					{
						JObject jObject = JObject.Parse(text3);
						if (int.Parse(jObject["Status"].ToString()) == 0)
						{
							if (text2.Contains("private.fcgi"))
							{
								response_error_count = 0;
								isLoginStatus = true;
							}
							List<string> list = new List<string>();
							foreach (KeyValuePair<string, JToken> current in jObject)
							{
								list.Add(current.Key + "=" + current.Value.ToString());
							}
							return list;
						}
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

		private void GetDeviceKeyStatus()
		{
			if (_isKeyStatusRequest)
			{
				return;
			}
			try
			{
				if (!string.IsNullOrEmpty(deviceIPAddress) && !string.IsNullOrEmpty(NetDeviceAccount) && !string.IsNullOrEmpty(NetDevicePassword))
				{
					_isKeyStatusRequest = true;
					Dictionary<string, object> dictionary = new Dictionary<string, object>();
					dictionary.Add("key_status", 1);
					string text = HttpUtility.UrlEncode("{" + composeSettingStr(dictionary) + "}");
					HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create("http://" + deviceIPAddress + ":" + m_servicePort + "/public.fcgi?" + text);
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

		private void GetDeviceKeyStatusResponesCallback(IAsyncResult asynchronousResult)
		{
			try
			{
				object value = ((HttpWebRequest)asynchronousResult.AsyncState).EndGetResponse(asynchronousResult);
				HttpWebResponse httpWebResponse = (HttpWebResponse)value;
				if (httpWebResponse.StatusCode == HttpStatusCode.OK)
				{
					Stream responseStream = httpWebResponse.GetResponseStream();
					StreamReader streamReader = new StreamReader(responseStream);
					string value2 = streamReader.ReadToEnd();
					JObject jObject = JObject.Parse(value2);
					httpWebResponse.Close();
					if (int.Parse(jObject["Status"].ToString()) == 0 && jObject.ContainsKey("key_status"))
					{
						_deviceKeyStatus = jObject["key_status"].ToString();
						try
						{
							int num = Convert.ToInt32(_deviceKeyStatus.ToString().Split(';')[10]);
							if (waitPollingUsingCam_delay > 0)
							{
								waitPollingUsingCam_delay--;
							}
							else if (num != nowUsingCamNumber || forceBroadcastStatus)
							{
								forceBroadcastStatus = false;
								Hashtable hashtable = new Hashtable();
								hashtable.Add("Camera", this);
								hashtable.Add("camNumber", num.ToString());
								NSNotificationCenter.defaultCenter.postNotification("change_iDocCam_cam_num", this, hashtable);
							}
						}
						catch (Exception)
						{
						}
					}
				}
				httpWebResponse.Close();
				if (lastTimeStampNoException == 0L)
				{
					lastTimeStampNoException = DateTime.Now.Ticks;
				}
				else
				{
					long num2 = DateTime.Now.Ticks - lastTimeStampNoException;
					if (num2 < 30000000)
					{
						lastTimeStampNoException = DateTime.Now.Ticks;
						exceptionCount = 0;
					}
					else if ((num2 < 150000000 && num2 > 30000000) || exceptionCount > 1)
					{
						lastTimeStampNoException = DateTime.Now.Ticks;
						if (isLoginStatus)
						{
							NSNotificationCenter.defaultCenter.postNotification("reConnectNetCameraStream", this, null);
						}
					}
				}
			}
			catch (Exception)
			{
				exceptionCount++;
				if (DateTime.Now.Ticks - lastTimeStampNoException > 150000000)
				{
					ICCameraManager.sharedManager.DetachDevice(this);
				}
			}
			_isKeyStatusRequest = false;
		}

		private string sendHttpRequest(Dictionary<string, object> data)
		{
			bool flag = false;
			int num = 5;
			while (!flag && num > 0)
			{
				ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
				try
				{
					string text = string.Empty;
					for (int i = 0; i < data.Count; i++)
					{
						if (i == 0)
						{
							text += $"\"{data.Keys.ToList()[i]}\":{data[data.Keys.ToList()[i]]}";
						}
						else
						{
							text += $",\"{data.Keys.ToList()[i]}\":{data[data.Keys.ToList()[i]]}";
						}
					}
					if (!string.IsNullOrEmpty(text) && !string.IsNullOrEmpty(deviceIPAddress))
					{
						Dictionary<string, object> dictionary = data;
						string text2 = HttpUtility.UrlEncode("{" + composeSettingStr(dictionary) + "}");
						string text3 = "http://" + deviceIPAddress + ":" + m_servicePort + "/private.fcgi?" + text2;
						HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(text3);
						httpWebRequest.Method = "GET";
						httpWebRequest.Timeout = 5000;
						httpWebRequest.KeepAlive = false;
						string s = NetDeviceAccount + ":" + NetDevicePassword;
						s = Convert.ToBase64String(Encoding.Default.GetBytes(s));
						httpWebRequest.Headers["Authorization"] = "Basic " + s;
						HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse;
						if (httpWebResponse.StatusCode == HttpStatusCode.OK)
						{
							Stream responseStream = httpWebResponse.GetResponseStream();
							StreamReader streamReader = new StreamReader(responseStream);
							string text4 = streamReader.ReadToEnd();
							flag = true;
							httpWebResponse.Close();
							if (text4 != "")
							{
								JObject jObject = JObject.Parse(text4);
								if (int.Parse(jObject["Status"].ToString()) == 0)
								{
									if (text3.Contains("private.fcgi"))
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
									return "";
								}
							}
							return text4;
						}
						httpWebResponse.Close();
					}
					num--;
				}
				catch (WebException ex)
				{
					num--;
					Thread.Sleep(10);
					if (ex.Response != null && (ex.Response as HttpWebResponse).StatusCode == HttpStatusCode.Unauthorized)
					{
						num = 0;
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
				catch (Exception)
				{
					num--;
				}
			}
			return "";
		}

		public void SwitchCodec(bool isAuto)
		{
			getFormat(out _switchCodecFormat);
			try
			{
				if (!string.IsNullOrEmpty(deviceIPAddress) && !string.IsNullOrEmpty(NetDeviceAccount) && !string.IsNullOrEmpty(NetDevicePassword))
				{
					_isSwitchCodecRequest = true;
					Dictionary<string, object> dictionary = new Dictionary<string, object>();
					dictionary.Add("key_status", 1);
					string text = HttpUtility.UrlEncode("{" + composeSettingStr(dictionary) + "}");
					HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create("http://" + deviceIPAddress + ":" + m_servicePort + "/public.fcgi?" + text);
					httpWebRequest.Method = "GET";
					httpWebRequest.Timeout = 15000;
					httpWebRequest.KeepAlive = false;
					HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();
					if (httpWebResponse.StatusCode == HttpStatusCode.OK)
					{
						Stream responseStream = httpWebResponse.GetResponseStream();
						StreamReader streamReader = new StreamReader(responseStream);
						string value = streamReader.ReadToEnd();
						httpWebResponse.Close();
						if (_switchCodecFormat.Count > 0 && Convert.ToInt32(value.Split(';')[8]) == 0)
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

		public void getLedRange(out short value, ICCamera.PropertyValueType type)
		{
			value = 0;
			string text = string.Empty;
			text = device_light_rangeArray[nowUsingCamNumber - 1]?.ToString();
			switch (type)
			{
			case ICCamera.PropertyValueType.Minimum:
				if (!string.IsNullOrEmpty(text))
				{
					value = (short)Convert.ToInt32(text.Split(';').First());
					break;
				}
				return;
			case ICCamera.PropertyValueType.Maximum:
				if (!string.IsNullOrEmpty(text))
				{
					value = (short)Convert.ToInt32(text.Split(';').Last());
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

		private string composeSettingStr(Dictionary<string, object> keyValuePairs)
		{
			string text = "";
			foreach (KeyValuePair<string, object> keyValuePair in keyValuePairs)
			{
				string text2 = "";
				if (keyValuePair.Value is int)
				{
					text2 = ",\"" + keyValuePair.Key + "\":" + keyValuePair.Value;
				}
				text += text2;
			}
			if (keyValuePairs.Count > 0)
			{
				return text.Substring(1);
			}
			return "";
		}
	}
}
