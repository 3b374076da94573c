/*
 * Keeps one shared registry of cameras found through DirectShow video inputs, WMI device-change
 * events, WLAN connection changes with ARP lookups, mDNS announcements and HTTP probes, and
 * announces each addition or removal through NSNotificationCenter. startMonitor runs the first USB
 * scan and then wires the watchers; stopMonitor detaches the cameras and tears the watchers down.
 * Every discovery path ends in attachDevice, which calls PrepareToWork and posts DeviceAttached.
 * DetachDevice runs on the manager's Dispatcher thread, calls PrepareToDetach and posts
 * DeviceDetached. Instance flags keep USB scans, IP scans and model probes from overlapping, and a
 * 300 ms timer polls the cameras that are being streamed.
 */
using com.dormetro.windows.ToolKit;
using com.dormetro.windows.WirelessKit;
using DirectShowLib;
using Emgu.CV;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Timers;
using System.Web;
using System.Windows.Forms;
using System.Windows;
using com.dormetro.windows.CameraKit.inner;
using Microsoft.MixedReality.WebRTC;
using System.Net.WebSockets;
using USBLibrary;
using System.Windows.Controls;

namespace com.dormetro.windows.CameraKit
{
    /// <summary>
    /// Inheriting DependencyObject gives the instance a Dispatcher bound to the thread that
    /// constructs it, which is the thread that first reads sharedManager. ScanUVCCamera rescans,
    /// DetachDevice and the model probe's attach all run on that thread through Dispatcher.Invoke.
    /// Invoke blocks until the work is done, so that thread must keep pumping messages or those
    /// calls wait.
    /// </summary>
    public class ICCameraManager : DependencyObject
    {
        /// <summary>
        /// When true, most steps build a Hashtable and post it on the "Logger" notification; when
        /// false those tables are never built. The field is static, so it also governs the
        /// unhandled-exception hook.
        /// </summary>
        public static bool IsSupportLog = false;
        /// <summary>
        /// To disable polling service
        /// </summary>
        public static bool IsSupportPolling = true;
        /// <summary>
        /// Use UPNP proccess
        /// </summary>
        public static bool IsSupportedUPNP = true;

        /// <summary>
        /// To return the individual Cameras;
        /// </summary>
        public static bool IsDormetroUVCCamera(ICCamera x)
        {
            // Classification is by runtime type only: any ICIPEVOCamera counts, whatever its
            // instance name.
            return x is ICIPEVOCamera;
        }
        /// <summary>
        /// Needs both the generic ICUVCCamera type and one of two fixed name substrings. Contains
        /// is case-sensitive here, so a renamed instance no longer counts as virtual.
        /// </summary>
        public static bool IsDormetroVirtualCamera(ICCamera x)
        {
            return x is ICUVCCamera && (x.CameraInstanceName.Contains("DORMETRO EyeStage Camera") || x.CameraInstanceName.Contains("DORMETRO Virtual Camera"));
        }
        public static bool IsDormetroSharingCamera(ICCamera x)
        {
            // The prefix test is a case-sensitive StartsWith, unlike the upper-cased prefix tests
            // in MDnsServiceBrowser_ServiceAdded.
            return x is ICCameraWireless && (x.CameraInstanceName.StartsWith("Visualizer") || x.CameraInstanceName.StartsWith("Whiteboard"));
        }
        public static bool IsDormetroWirelessCamera(ICCamera x)
        {
            // Defined as whatever remains of ICCameraWireless after the sharing test, so the two
            // wireless predicates never both hold for one camera.
            return x is ICCameraWireless && !IsDormetroSharingCamera(x);
        }

        public static bool IsNonDORMETROCams(ICCamera x)
        {
            // True only when none of the four predicates hold; these cameras make up the last
            // group returned by the cameras property.
            return !IsDormetroUVCCamera(x) && !IsDormetroVirtualCamera(x) && !IsDormetroSharingCamera(x) && !IsDormetroWirelessCamera(x);
        }
        /// <summary>
        ///  To get all Cameras plugged in.
        /// </summary>
        public List<ICCamera> cameras
        {
            // Builds a fresh list on every read. It splits _cameraList into the same groups the
            // static predicates define, reverses each group so the newest attachment comes first,
            // and concatenates the groups in a fixed order. Example: attaching ICIPEVOCamera A,
            // then a virtual camera V, then ICIPEVOCamera B gives [B, A, V]. Because a new list is
            // returned, callers can detach while iterating it. Each indexed read such as
            // cameras[i] repeats the whole grouping.
            get
            {
                List<ICCamera> dormetroUVCCams = _cameraList.FindAll(x => x is ICIPEVOCamera);
                List<ICCamera> dormetroVirtualCams = _cameraList.FindAll(x => x is ICUVCCamera && (x.CameraInstanceName.Contains("DORMETRO EyeStage Camera") || x.CameraInstanceName.Contains("DORMETRO Virtual Camera")));
                List<ICCamera> dormetroSharingCams = _cameraList.FindAll(x => x is ICCameraWireless && (x.CameraInstanceName.StartsWith("Visualizer") || x.CameraInstanceName.StartsWith("Whiteboard")));
                // Wireless is defined by exclusion from the sharing list, matching
                // IsDormetroWirelessCamera.
                List<ICCamera> dormetroWirelessCams = _cameraList.FindAll(x => x is ICCameraWireless && !dormetroSharingCams.Contains(x));
                // Whatever matched none of the four groups ends up in the last group.
                List<ICCamera> remainigCams = _cameraList.FindAll(x => !dormetroUVCCams.Contains(x) && !dormetroVirtualCams.Contains(x) && !dormetroSharingCams.Contains(x) && !dormetroWirelessCams.Contains(x));

                // Reversal is per group, so within a group the newest attachment comes first while
                // the groups keep their fixed order.
                dormetroUVCCams.Reverse();
                dormetroVirtualCams.Reverse();
                dormetroSharingCams.Reverse();
                dormetroWirelessCams.Reverse();
                remainigCams.Reverse();

                List<ICCamera> _result = new List<ICCamera>();

                _result.AddRange(dormetroUVCCams);//1
                _result.AddRange(dormetroWirelessCams);//2
                _result.AddRange(dormetroSharingCams);//3
                _result.AddRange(dormetroVirtualCams);//4                
                _result.AddRange(remainigCams);//5

                return _result;
            }
        }
        #region Singleton
        /// <summary>
        /// The single shared instance, created lazily by sharedManager and cleared by dispose.
        /// </summary>
        private static ICCameraManager _manager = null;
        private ICCameraManager()
        {
        }

        public static ICCameraManager sharedManager
        {
            get
            {
                // The first read constructs the instance, and with it the Dispatcher every Invoke
                // here uses, on the calling thread. It also subscribes
                // CurrentDomain_UnhandledException once for each instance that gets created.
                if (_manager == null)
                {
                    _manager = new ICCameraManager();
                    AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);
                }
                return _manager;
            }
        }

        /// <summary>
        /// Only clears the static reference; stopping the timer, watchers and cameras is
        /// stopMonitor's job. The next sharedManager read creates a new instance and adds another
        /// UnhandledException subscription.
        /// </summary>
        public void dispose()
        {
            if (_manager != null)
            {
                _manager = null;
            }
        }

        /// <summary>
        /// Runs for any unhandled exception in the AppDomain. With logging on, it forwards the
        /// thread id and the exception text as keys "0" and "1" with a null sender; otherwise it
        /// does nothing.
        /// </summary>
        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (ICCameraManager.IsSupportLog)
            {
                Hashtable nc_userInfo = new Hashtable
                {
                    {"0",System.Threading.Thread.CurrentThread.ManagedThreadId},
                    {"1",e.ExceptionObject.ToString()}
                };

                NSNotificationCenter.defaultCenter.postNotification("Logger", null, nc_userInfo);
            }
        }

        #endregion

        #region Notification define
        /// <summary>
        /// Notification names posted through NSNotificationCenter. Each value equals its identifier
        /// except SelectNextCamera, whose value is SELECT_NEXT_CAMERA, so observers must register
        /// by the constant's value. Within this class only DeviceAttached and DeviceDetached are
        /// posted, each with the camera as the notification object.
        /// </summary>
        public abstract class ICNotification
        {
            public const string DeviceAttached = "DeviceAttached";
            public const string DeviceDetached = "DeviceDetached";
            public const string DeviceInfoUpdated = "DeviceInfoUpdated";
            public const string DeviceSnapshot = "DeviceSnapshot";
            public const string DeviceFocusButtonPress = "DeviceFocusButtonPress";
            public const string DeviceFocusBegin = "DeviceFocusBegin";
            public const string DeviceFocusEnd = "DeviceFocusEnd";
            /// <summary>
            /// 單次對焦
            /// </summary>
            public const string DeviceSingleFocus = "DeviceSingleFocus";
            /// <summary>
            /// 連續對焦
            /// </summary>
            public const string DeviceContinuousFocus = "DeviceContinuousFocus";
            public const string DeviceZoom = "DeviceZoom";
            public const string DeviceZoomIn = "DeviceZoomIn";
            public const string DeviceZoomOut = "DeviceZoomOut";
            public const string DeviceRotate = "DeviceRotate";
            public const string DeviceSwitchFilter = "DeviceSwitchFilter";
            public const string DeviceBtnAI_Mic = "DeviceBtnAI_Mic";
            public const string DeviceBtnAI_Framing = "DeviceBtnAI_Framing";
            public const string ResolutionChanged = "ResolutionChanged";
            public const string AutoExposureChanged = "AutoExposureChanged";
            public const string ExposureChanged = "ExposureChanged";
            public const string AutoWhitebalanceChanged = "AutoWhitebalanceChanged";
            public const string WhitebalanceChanged = "WhitebalanceChanged";
            public const string AutoFocusChanged = "AutoFocusChanged";
            public const string FocusChanged = "FocusChanged";
            public const string LightStatusChanged = "LightStatusChanged";
            public const string AudioStatusChanged = "AudioStatusChanged";
            public const string DeviceRotationStatusChanged = "DeviceRotationStatusChanged";
            public const string BrightnessChanged = "BrightnessChanged";
            public const string ContrastChanged = "ContrastChanged";
            public const string GammaChanged = "GammaChanged";
            public const string HueChanged = "HueChanged";
            public const string SaturationChanged = "SaturationChanged";
            public const string SharpnessChanged = "SharpnessChanged";
            public const string PowerlineFrequencyChanged = "PowerlineFrequencyChanged";
            public const string FilterListChanged = "FilterListChanged";
            public const string KeystoneChanged = "KeystoneChanged";

            public const string StartStreammingFailed = "StartStreammingFailed";
            public const string AI_FramingStatusChanged = "AI_FramingStatusChanged";

            public const string StreamDetached = "StreamDetached";
            public const string StreamWorked = "StreamWorked";
            public const string StreamStatus = "StreamStatus";
            public const string FilterChanged = "FilterChanged";
            public const string UpdateFPS = "UpdateFPS";
            public const string WirelessAuthentication = "WirelessAuthentication";

            public const string TransformMediaType = "TransformMediaType";
            public const string WIFILOGIN_MANAGER = "WIFILOGIN_MANAGER";
            public const string SelectNextCamera = "SELECT_NEXT_CAMERA";
            public const string Unpair_iDocCamWebRTC = "Unpair_iDocCamWebRTC";
            public const string CamFovTypeChange = "CamFovTypeChange";
        }

        /// <summary>
        /// String keys kept beside the notification names; every value here is identical to its
        /// identifier.
        /// </summary>
        public abstract class ICCommonString
        {
            // init
            public const string Camera = "Camera";
            public const string Format = "Format";
            //update info
            public const string AutoExposureStatus = "AutoExposureStatus";
            public const string ExposureValue = "ExposureValue";
            public const string AutoWhitebalanceStatus = "AutoWhitebalanceStatus";
            public const string WhitebalanceValue = "WhitebalanceValue";
            public const string AutoFocusStatus = "AutoFocusStatus";
            public const string FocusValue = "FocusValue";
            public const string LightStatus = "LightStatus";
            public const string AudioStatus = "AudioStatus";
            public const string DeviceRotationStatus = "DeviceRotationStatus";
            public const string ZoomLevel = "ZoomLevel";
            public const string AutoImageAdjust = "AutoImageAdjust";
            public const string BrightnessValue = "BrightnessValue";
            public const string ContrastValue = "ContrastValue";
            public const string GammaValue = "GammaValue";
            public const string HueValue = "HueValue";
            public const string SaturationValue = "SaturationValue";
            public const string SharpnessValue = "SharpnessValue";
            public const string PowerlineFrequencyMode = "PowerlineFrequencyMode";
            public const string StreamAction = "StreamAction";
            public const string FilterType = "FilterType";
            public const string FPS = "FPS";
            public const string WirelessAuthenticationStatus = "WirelessAuthenticationStatus";
            public const string SupportedRetryAuthentication = "SupportedRetryAuthentication";
            public const string Resolution = "Resolution";
            public const string AutoExposure = "AutoExposure";
            public const string Exposure = "Exposure";
            public const string Focus = "Focus";
            public const string LockFilter = "LockFilter";
            public const string LockZoom = "LockZoom";
            public const string LockRotate = "LockRotate";
            public const string LockFocus = "LockFocus";
            public const string LockAI_Framing = "LockAI_Framing";
            public const string CAMERA_RESOLUTION_CHANGE = "CAMERA_RESOLUTION_CHANGE";
            public const string AI_MicStatus = "AI_MicStatus";
            public const string HorizontalKeystone = "HorizontalKeystone";
            public const string VerticalKeystone = "VerticalKeystone";
            public const string CamFovType = "CamFovType";
            public const string AI_Framing_Status = "AI_Framing_Status";
        }
        #endregion

        #region Methods

        /// <summary>
        /// Attaches every source that DesktopCapture reports as an ordinary camera, through the
        /// same path as discovered devices. One try wraps the whole loop, so an exception from one
        /// attach skips the sources after it, and nothing is logged.
        /// </summary>
        public void addDesktopAsSource()
        {
            List<DesktopAsCamera> DACameraList = DesktopCapture.getDesktopAsCameraList();
            if (DACameraList.Count != 0)
            {
                try
                {
                    for (int i = 0; i < DACameraList.Count; i++)
                    {
                        this.attachDevice(DACameraList[i]);
                    }
                }
                catch (Exception ex)
                {
                }
            }
        }

        public void startMonitor()
        {
            // Log table layout used throughout this class: "0" is the thread id, "1" the line
            // number, "2" the file name, "3" the current method (frame 0), "4" the caller (frame
            // 1) and "5" the message. File and line come from debug symbols and are 0 or null when
            // none are loaded.
            if (ICCameraManager.IsSupportLog)
            {
                Hashtable nc_userInfo = new Hashtable
                {
                    {"0",System.Threading.Thread.CurrentThread.ManagedThreadId},
                    {"1",new StackTrace(true).GetFrame(0).GetFileLineNumber()},
                    {"2",new StackTrace(true).GetFrame(0).GetFileName()},
                    {"3",new StackTrace(true).GetFrame(0).GetMethod().Name},
                    {"4",new StackTrace(true).GetFrame(1).GetMethod().Name},
                    {"5",string.Format("Start Monitor")}
                };

                NSNotificationCenter.defaultCenter.postNotification("Logger", this, nc_userInfo);
            }

            // The mode is set before the first scan so that it attaches what is already plugged
            // in; with None the scan would only enumerate.
            _usbDeviceActionMode = USBDeviceAction.InsertUSB;
            if (ICCameraManager.IsSupportLog)
            {
                Hashtable nc_userInfo = new Hashtable
                {
                    {"0",System.Threading.Thread.CurrentThread.ManagedThreadId},
                    {"1",new StackTrace(true).GetFrame(0).GetFileLineNumber()},
                    {"2",new StackTrace(true).GetFrame(0).GetFileName()},
                    {"3",new StackTrace(true).GetFrame(0).GetMethod().Name},
                    {"4",new StackTrace(true).GetFrame(1).GetMethod().Name},
                    {"5",string.Format("Start Scan UVC Camera")}
                };
                NSNotificationCenter.defaultCenter.postNotification("Logger", this, nc_userInfo);
            }
            // Runs synchronously on the calling thread. Later rescans triggered by WMI events go
            // through Dispatcher.Invoke instead.
            sharedManager.ScanUVCCamera();
            // WMI watching starts after the first scan. On non-Windows platforms it returns at
            // once, leaving only the initial scan.
            UsbManagementWatcher();
            // The browser is created and its handlers attached whether or not IsSupportedUPNP is
            // set. Only StartBrowse depends on the flag, so with the flag off this browser is
            // never started.
            _mDnsServiceBrowser = new Tmds.MDns.ServiceBrowser();
            _mDnsServiceBrowser.ServiceAdded += MDnsServiceBrowser_ServiceAdded;
            _mDnsServiceBrowser.ServiceRemoved += MDnsServiceBrowser_ServiceRemoved;
            _mDnsServiceBrowser.ServiceChanged += MDnsServiceBrowser_ServiceChanged;
            if (IsSupportedUPNP)
            {
                _mDnsServiceBrowser.QueryParameters.Robustness = 100;
                _mDnsServiceBrowser.StartBrowse("_dormetroIpCam._tcp", true);
            }

            try
            {
                // WLAN handlers are attached to every interface before the first IP scan. A
                // machine without wireless interfaces skips both. Any exception here is only
                // logged, and USB and mDNS monitoring keep running.
                if (_wlanClient != null && _wlanClient.Interfaces != null)
                {
                    if (_wlanClient.Interfaces.Length > 0)
                    {
                        for (int i = 0; i < _wlanClient.Interfaces.Length; i++)
                        {
                            _wlanClient.Interfaces[i].WlanConnectionNotification += ICCameraManager_WlanConnectionNotification;
                        }
                        ScanIPCamera();
                    }
                }
            }
            catch (Exception ex)
            {
                if (ICCameraManager.IsSupportLog)
                {
                    Hashtable nc_userInfo = new Hashtable
                    {
                        {"0",System.Threading.Thread.CurrentThread.ManagedThreadId},
                        {"1",ex.ToString()}
                    };
                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, nc_userInfo);
                }
            }

            // The timer is created only if polling is enabled at start. Clearing IsSupportPolling
            // later leaves the timer firing, but each tick then does nothing.
            if (IsSupportPolling)
            {
                // No SynchronizingObject is set, so Elapsed runs on thread-pool threads and
                // UpdateSelfInfo* run off the Dispatcher thread. With the default AutoReset, a
                // slow tick can overlap the next one.
                _updateSelfInfoFastTimer = new System.Timers.Timer(300.0);
                _updateSelfInfoFastTimer.Elapsed += UpdateSelfInfoFastTimer_Elapsed;
                _updateSelfInfoFastTimer.Start();
            }
        }

        /// <summary>
        /// Only prints the changed announcement. A changed address or TXT record does not update a
        /// camera that is already attached.
        /// </summary>
        private void MDnsServiceBrowser_ServiceChanged(object sender, Tmds.MDns.ServiceAnnouncementEventArgs e)
        {
            printService('~', e.Announcement);
        }

        /// <summary>
        /// Polling timer created by startMonitor and disposed by stopMonitor; null while stopped.
        /// </summary>
        private System.Timers.Timer _updateSelfInfoFastTimer = null;
        /// <summary>
        /// The mDNS browser; null before startMonitor and after stopMonitor.
        /// </summary>
        private Tmds.MDns.ServiceBrowser _mDnsServiceBrowser = null;

        /// <summary>
        /// Polls slow-changing info only for cameras that the stream proxy reports as observed, so
        /// cameras nobody streams are not queried. Exceptions are swallowed so that later ticks
        /// still run.
        /// </summary>
        private void UpdateSelfInfoSlowTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if ((cameras.Count > 0) && IsSupportPolling)
                {
                    for (int index = 0; index < cameras.Count; index++)
                    {
                        if (ICCameraStreamProxy.sharedProxy.isCameraInStreamObserver(cameras[index]))
                        {
                            cameras[index].UpdateSelfInfoSlow();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
            }
        }
        /// <summary>
        /// Uses the same observer filter as the slow handler, but calls both UpdateSelfInfoFast and
        /// UpdateSelfInfoSlow, so the one 300 ms timer drives both refreshes. cameras is re-read
        /// for the count and for every index. The catch ends the tick on any exception, including
        /// an index that fell out of range after a detach on another thread.
        /// </summary>
        private void UpdateSelfInfoFastTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                if ((cameras.Count > 0) && IsSupportPolling)
                {
                    for (int index = 0; index < cameras.Count; index++)
                    {
                        if (ICCameraStreamProxy.sharedProxy.isCameraInStreamObserver(cameras[index]))
                        {
                            cameras[index].UpdateSelfInfoFast();
                            cameras[index].UpdateSelfInfoSlow();
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Detaches every camera, walking cameras from its last entry to its first. It then stops
        /// and disposes the timer and both WMI watchers and stops mDNS browsing, nulling each so
        /// startMonitor can create them again. Each DetachDevice blocks on Dispatcher.Invoke, so
        /// the Dispatcher thread must be pumping when this is called from another thread.
        /// </summary>
        public void stopMonitor()
        {
            if (cameras.Count > 0)
            {
                for (int i = cameras.Count - 1; i >= 0; i--)
                {
                    // Each pass indexes a freshly built cameras list. Going from the end means a
                    // removal only shortens the list beyond the current index, so i - 1 stays
                    // valid.
                    sharedManager.DetachDevice(cameras[i]);
                }
            }

            // Stops the timer only when it is running; Dispose and the reset to null follow in
            // every case through the null-conditional call.
            if (_updateSelfInfoFastTimer != null && _updateSelfInfoFastTimer.Enabled)
            {
                _updateSelfInfoFastTimer.Stop();
            }
            _updateSelfInfoFastTimer?.Dispose();
            _updateSelfInfoFastTimer = null;

            if (_watcherAttach != null)
            {
                _watcherAttach.Stop();
                _watcherAttach.Dispose();
                _watcherAttach = null;
            }

            if (_watcherRemove != null)
            {
                _watcherRemove.Stop();
                _watcherRemove.Dispose();
                _watcherRemove = null;
            }

            if (_mDnsServiceBrowser != null)
            {
                _mDnsServiceBrowser.StopBrowse();
                _mDnsServiceBrowser = null;
            }
        }

        /// <summary>
        /// Tells ScanUVCCamera what the last USB event was. InsertUSB creates and attaches new
        /// devices, RemoveUSB detaches vanished ones, and None makes the scan enumerate and do
        /// nothing else.
        /// </summary>
        private enum USBDeviceAction
        {
            None = 0,
            InsertUSB,
            RemoveUSB,
        }

        /// <summary>
        /// Maps a DirectShow device to a camera object by substrings of its DevicePath. Paths
        /// carrying vid_1778 are tested against pid tokens from top to bottom; the first hit wins,
        /// and several pids can share a class. An unmatched pid falls back to the generic
        /// ICUVCCamera. Other paths skip two named engines and one fixed GUID, then also become
        /// ICUVCCamera. Returns null for skipped devices, for a generic camera whose
        /// retryTime_ToGetSource reached 5, and when the generic constructor throws; ScanUVCCamera
        /// ignores nulls.
        /// </summary>
        private ICCamera CreateIPEVOUSBCameraInstance(DsDevice dsdevice)
        {
            string devicePath = dsdevice.DevicePath;
            if (ICCameraManager.IsSupportLog)
            {
                Hashtable nc_userInfo = new Hashtable
                {
                    {"0",System.Threading.Thread.CurrentThread.ManagedThreadId},
                    {"1","devicePath " + devicePath}
                };
                NSNotificationCenter.defaultCenter.postNotification("Logger", this, nc_userInfo);
            }
            // Each test below is a case-sensitive IndexOf on the raw path with lowercase tokens,
            // except the branch that upper-cases the path first. IndexOf(...) > 0 accepts the
            // token anywhere after the first character.
            if (devicePath.IndexOf("vid_1778") > 0)
            {
                if (devicePath.IndexOf("pid_0204") > 0)
                {
                    return new ICCameraP2V(dsdevice);
                }
                else if (devicePath.IndexOf("pid_0205") > 0)
                {
                    return new ICCameraZiggi(dsdevice);
                }
                else if (devicePath.IndexOf("pid_0206") > 0 || devicePath.IndexOf("pid_0210") > 0 || devicePath.IndexOf("pid_0216") > 0)
                {
                    return new ICCameraZiggiHD(dsdevice);
                }
                else if (devicePath.IndexOf("pid_0207") > 0 || devicePath.IndexOf("pid_0211") > 0 || devicePath.IndexOf("pid_0215") > 0)
                {//vz-1
                    return new ICCameraVZ1(dsdevice);
                }
                else if (devicePath.IndexOf("pid_0208") > 0 || devicePath.IndexOf("pid_0209") > 0 || devicePath.IndexOf("pid_0214") > 0)
                {
                    return new ICCameraP2VR(dsdevice);
                }
                else if (devicePath.IndexOf("pid_0212") > 0 || devicePath.IndexOf("pid_0219") > 0 || devicePath.IndexOf("pid_0221") > 0 || devicePath.IndexOf("pid_0225") > 0 || devicePath.IndexOf("pid_0226") > 0)
                {
                    return new ICCameraZiggiHDPlus(dsdevice);
                }
                else if (devicePath.IndexOf("pid_0223") > 0 || devicePath.IndexOf("pid_0224") > 0)
                {//V4K
                    return new ICCameraV4K(dsdevice);
                }
                else if (devicePath.IndexOf("pid_d020") > 0)
                {//VZ-R PC7720
                    return new ICCameraVZR(dsdevice);
                }
                else if (devicePath.IndexOf("pid_d021") > 0)
                {//VZ-R NT98528
                    return new ICCameraVZR_2(dsdevice);
                }
                else if (devicePath.IndexOf("pid_0227") > 0 || (devicePath.ToUpper().IndexOf("PID_D001") > 0) || (devicePath.ToUpper().IndexOf("PID_D008") > 0) || (devicePath.ToUpper().IndexOf("PID_D009") > 0))
                {//V4K Sunplus
                    return new ICCameraV4KSunplus(dsdevice);
                }
                else if (devicePath.IndexOf("pid_d007") > 0)
                {//V4K Quatadex
                    return new ICCameraV4K_Quatadex(dsdevice);
                }
                else if (devicePath.IndexOf("pid_d120") > 0)
                {//VZ-X 
                    return new ICCameraVZX(dsdevice);
                }
                else if (devicePath.IndexOf("pid_d121") > 0)
                {//VZ-X 
                    return new ICCameraVZX_2(dsdevice);
                }
                else if (devicePath.IndexOf("pid_d000") > 0)
                {//D024 DoCam
                    return new ICCameraDoCam(dsdevice);
                }
                else if (devicePath.IndexOf("pid_d003") > 0)
                {//D026 DoCam
                    return new ICCameraDoCam(dsdevice);
                }
                else if (devicePath.IndexOf("pid_d002") > 0)
                {//D027 V4K PRO
                    return new ICCameraV4K_PRO(dsdevice);
                }
                else if (devicePath.IndexOf("pid_d004") > 0)
                {//D028 V4K PRO
                    return new ICCameraV4K_PRO(dsdevice);
                }
                else if (devicePath.IndexOf("pid_d00d") > 0)
                {
                    return new ICCameraMP8M(dsdevice);
                }
                else if (devicePath.IndexOf("pid_d005") > 0)
                {//D029 V4K Vivotek
                    return new ICCameraV4K_Vivotek(dsdevice);
                }
                else if (devicePath.IndexOf("pid_d006") > 0)
                {//TOTEM 120 Vivotek
                    return new ICCameraTotem120(dsdevice);
                }
                else if (devicePath.IndexOf("pid_c002") > 0)
                {//Totem 180 CA5312
                    return new ICCameraTotem180(dsdevice);
                }
                else
                {

                    // For an unknown pid under vid_1778, the generic class is tried. It is dropped
                    // when retryTime_ToGetSource reached 5, and a constructor exception also
                    // yields null instead of ending the scan.
                    try
                    {
                        ICUVCCamera camera = new ICUVCCamera(dsdevice);
                        if (camera.retryTime_ToGetSource >= 5)
                        {
                            return null;
                        }

                        return camera;
                    }
                    catch (Exception e)
                    {
                    }

                }
            }
            else
            {
                // Devices whose friendly name contains either engine name are skipped before any
                // camera object is built.
                if (dsdevice.Name.Contains("CamEngine") || dsdevice.Name.Contains("LGP Stream Engine"))
                {
                    return null;
                }

                if (devicePath.Contains("A4B8A90A-4F94-4769-9949-72B20B765597"))
                { //DORMETRO Capture Screen cam so do not add it
                    return null;
                }

                try
                {
                    ICUVCCamera camera = new ICUVCCamera(dsdevice);

                    if (camera.retryTime_ToGetSource >= 5)
                    {
                        return null;
                    }

                    return camera;
                }
                catch (Exception e)
                {
                }

            }
            // Reached only when a generic construction threw in either branch.
            return null;
        }

        /// <summary>
        /// Registers two WMI queries on Win32_DeviceChangeEvent: the EventType 2 query feeds the
        /// attach handler and the EventType 3 query feeds the remove handler. These fire for any
        /// device change, not only cameras, and each one only triggers a full rescan. A failure to
        /// start is swallowed.
        /// </summary>
        private void UsbManagementWatcher()
        {
            // WMI device events are Windows' own: elsewhere (mono) a ManagementEventWatcher takes the process down at its finalizer.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;
            try
            {
                _watcherAttach = new ManagementEventWatcher("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2");
                _watcherAttach.EventArrived += WatcherAttach_EventArrived;
                _watcherAttach.Start();

                _watcherRemove = new ManagementEventWatcher("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3");
                _watcherRemove.EventArrived += WatcherRemove_EventArrived;
                _watcherRemove.Start();
            }
            catch (Exception ex)
            {
            }
        }

        ManagementEventWatcher _watcherAttach;
        ManagementEventWatcher _watcherRemove;
        /// <summary>
        /// Written by startMonitor and the WMI handlers just before each scan; ScanUVCCamera reads
        /// it to choose between attaching and detaching.
        /// </summary>
        USBDeviceAction _usbDeviceActionMode = USBDeviceAction.None;
        /// <summary>
        /// True while ScanUVCCamera runs. The WMI handlers drop events that arrive meanwhile, so a
        /// device change during a scan is picked up only by the next event.
        /// </summary>
        private bool _isScanUVCCameraWorked = false;

        /// <summary>
        /// Runs on a WMI thread. Unless a scan is in progress, it sets InsertUSB and runs the scan
        /// on the Dispatcher thread, waiting for it. Then, if no IP scan is active, it
        /// re-subscribes the WLAN handler on each interface and scans for IP cameras. The -= before
        /// += keeps exactly one subscription per interface however many USB events arrive.
        /// </summary>
        private void WatcherAttach_EventArrived(object sender, EventArrivedEventArgs e)
        {

            if (!_isScanUVCCameraWorked)
            {
                if (ICCameraManager.IsSupportLog)
                {
                    Hashtable nc_userInfo = new Hashtable
                    {
                        {"0",System.Threading.Thread.CurrentThread.ManagedThreadId},
                        {"1",string.Format("USB inserted!!")}
                    };
                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, nc_userInfo);
                }

                // The mode must be set before Invoke because the scan reads it on the Dispatcher
                // thread.
                _usbDeviceActionMode = USBDeviceAction.InsertUSB;
                this.Dispatcher.Invoke((Action)ScanUVCCamera);

                try
                {
                    if (_wlanClient != null && _wlanClient.Interfaces != null)
                    {
                        if (_wlanClient.Interfaces.Length > 0 && !_isScanIPCamera)
                        {
                            for (int i = 0; i < _wlanClient.Interfaces.Length; i++)
                            {
                                _wlanClient.Interfaces[i].WlanConnectionNotification -= ICCameraManager_WlanConnectionNotification;
                                _wlanClient.Interfaces[i].WlanConnectionNotification += ICCameraManager_WlanConnectionNotification;
                            }
                            ScanIPCamera();
                        }
                    }
                }
                catch (Exception ex)
                {
                    if (ICCameraManager.IsSupportLog)
                    {
                        Hashtable nc_userInfo = new Hashtable
                        {
                            {"0",System.Threading.Thread.CurrentThread.ManagedThreadId},
                            {"1",ex.ToString()}
                        };
                        NSNotificationCenter.defaultCenter.postNotification("Logger", this, nc_userInfo);
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same guard as the attach handler but rescans in RemoveUSB mode. No IP scan
        /// follows a removal.
        /// </summary>
        private void WatcherRemove_EventArrived(object sender, EventArrivedEventArgs e)
        {
            if (!_isScanUVCCameraWorked)
            {
                if (ICCameraManager.IsSupportLog)
                {
                    Hashtable nc_userInfo = new Hashtable
                    {
                        {"0",System.Threading.Thread.CurrentThread.ManagedThreadId},
                        {"1",string.Format("USB removed!!")}
                    };
                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, nc_userInfo);
                }

                _usbDeviceActionMode = USBDeviceAction.RemoveUSB;

                this.Dispatcher.Invoke((Action)ScanUVCCamera);
            }
        }

        /// <summary>
        /// Enumerates DirectShow video inputs, puts vid_1778 devices ahead of the rest and drops
        /// two fixed software device paths, then acts on _usbDeviceActionMode. On insert, each
        /// device whose UUID is not yet known and that reports at least one format gets a numbered
        /// name and is attached. On remove, each UVC camera whose UUID is missing from the current
        /// device paths is detached. The guard flag is cleared on both the normal and the exception
        /// path, so a throwing scan does not block later ones.
        /// </summary>
        private void ScanUVCCamera()
        {

            if (_isScanUVCCameraWorked)
                return;
            try
            {
                _isScanUVCCameraWorked = true;

                DsDevice[] devices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
                List<DsDevice> newCamListV2 = new List<DsDevice>();
                List<DsDevice> dormetroCamListV2 = new List<DsDevice>();
                List<DsDevice> otherCamListV2 = new List<DsDevice>();
                for (int i = 0; i < devices.Length; i++)
                {
                    // Listing vid_1778 devices first means they are constructed and numbered
                    // before other cameras in the same scan.
                    if (devices[i].DevicePath.Contains("vid_1778"))
                    {
                        dormetroCamListV2.Add(devices[i]);
                    }
                    else if ((devices[i].DevicePath != @"@device:sw:{860BB310-5D01-11D0-BD3B-00A0C911CE86}\{A3FCE0F5-3493-419F-958A-ABA1250EC20B}") //DORMETRO Capture Screen cam so do not add it
                        &&
                        (devices[i].DevicePath != @"@device:sw:{860BB310-5D01-11D0-BD3B-00A0C911CE86}\{27B05C2D-93DC-474A-A5DA-9BBA34CB2A9C}")) //{27B05C2D-93DC-474A-A5DA-9BBA34CB2A9C} OBS studio Virtual cam so do not add it
                    {
                        otherCamListV2.Add(devices[i]);
                    }
                }
                newCamListV2.AddRange(dormetroCamListV2);
                newCamListV2.AddRange(otherCamListV2);

                if (ICCameraManager.IsSupportLog)
                {
                    Hashtable nc_userInfo = new Hashtable
                    {
                        {"0",System.Threading.Thread.CurrentThread.ManagedThreadId}
                    };
                    string formatslist = string.Empty;
                    foreach (DsDevice device in newCamListV2)
                    {
                        formatslist += string.Format("{0}\n", device.Name);
                    }
                    nc_userInfo.Add("1", string.Format("DirectShow get device list:\n{0}", formatslist));
                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, nc_userInfo);
                }

                // Distinct DevicePath strings of the devices present now; only the remove branch
                // uses them.
                List<string> devicePaths = GetDevicePaths(newCamListV2);

                switch (_usbDeviceActionMode)
                {
                    case USBDeviceAction.InsertUSB:
                        if (newCamListV2.Count > 0)
                        {
                            foreach (DsDevice device in newCamListV2)
                            {
                                // Every insert scan builds a new object for every present device,
                                // including ones already attached. Those duplicates are discarded
                                // by the UUID check below.
                                ICCamera icamera = CreateIPEVOUSBCameraInstance(device);
                                if (icamera != null)
                                {
                                    ICUVCCamera camera = icamera as ICUVCCamera;
                                    // Duplicates are found by UUID, the same value the remove
                                    // branch compares against device paths.
                                    if (IsExistingCamera(camera.UUID) == false)
                                    {
                                        // A device that reports no formats is simply not added; it
                                        // is tried again on the next insert scan.
                                        if ((cameras != null) && (camera.supportedFormats(true).Count > 0))
                                        {
                                            if (ICCameraManager.IsSupportLog)
                                            {
                                                Hashtable nc_userInfo = new Hashtable
                                                {
                                                    {"0",System.Threading.Thread.CurrentThread.ManagedThreadId}
                                                };
                                                string formatslist = string.Empty;
                                                foreach (Dictionary<ICCamera.FormatKey, object> format in camera.supportedFormats(true))
                                                {
                                                    formatslist += string.Format("{0}\n", format[ICCamera.FormatKey.FormatInfo].ToString());
                                                }
                                                nc_userInfo.Add("1", string.Format("{0} formats:\n{1}\n", camera.CameraInstanceName, formatslist));
                                                NSNotificationCenter.defaultCenter.postNotification("Logger", this, nc_userInfo);
                                            }

                                            #region Calculate Same Instance QTY
                                            // Picks the lowest free "#n" suffix for this
                                            // ShortModel among attached cameras. With "X #1" and
                                            // "X #3" attached, Index 1 is taken and Index 2 is
                                            // free, so the new camera becomes "X #2". The name is
                                            // set before attachDevice, so DeviceAttached observers
                                            // see it.
                                            int Index = 1;
                                            while (true)
                                            {
                                                string getCamName = string.Format("{0} #{1}", camera.ShortModel, Index);
                                                bool breakWhile = false;
                                                foreach (ICCamera exitingCamera in cameras)
                                                {
                                                    if (exitingCamera.CameraInstanceName == string.Format("{0} #{1}", camera.ShortModel, Index))
                                                    {
                                                        breakWhile = true;
                                                        break;
                                                    }
                                                }
                                                if (!breakWhile)
                                                {
                                                    camera.CameraInstanceName = getCamName;
                                                    break;
                                                }
                                                Index++;
                                            }

                                            #endregion


                                            attachDevice(camera);
                                        }
                                    }
                                    else
                                    {
                                        // Already attached: the freshly built object is dropped
                                        // and the existing camera is left untouched.
                                        camera = null;
                                        icamera = null;
                                    }
                                }
                            }
                        }
                        break;
                    case USBDeviceAction.RemoveUSB:
                        // cameras is a fresh list, so DetachDevice removing from _cameraList does
                        // not disturb this foreach.
                        if ((cameras != null) && (cameras.Count > 0))
                        {
                            foreach (ICCamera c in cameras)
                            {
                                // Only ICUVCCamera instances are considered; cameras of other
                                // types stay attached through a USB removal.
                                if ((c is ICUVCCamera) && (!(devicePaths.Contains((c as ICUVCCamera).UUID))))
                                {
                                    DetachDevice(c);
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }//switch
                devices = null;
                System.GC.Collect();

                _isScanUVCCameraWorked = false;
            }
            catch (System.Exception ex)
            {
                if (ICCameraManager.IsSupportLog)
                {
                    Hashtable nc_userInfo = new Hashtable
                    {
                        {"0",System.Threading.Thread.CurrentThread.ManagedThreadId},
                        {"1",ex.ToString()}
                    };
                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, nc_userInfo);
                }
                _isScanUVCCameraWorked = false;
            }
        }

        /// <summary>
        /// Keeps the order of first occurrence and drops repeats. An empty input gives an empty
        /// list, and in the remove branch that detaches every UVC camera.
        /// </summary>
        private List<string> GetDevicePaths(List<DsDevice> devices)
        {
            List<string> devicePaths = new List<string>();
            foreach (DsDevice d in devices)
            {
                if (!(devicePaths.Contains(d.DevicePath)))
                {
                    devicePaths.Add(d.DevicePath);
                }
            }
            return devicePaths;
        }

        /// <summary>
        /// Linear search by UUID string equality over the grouped list; returns false when nothing
        /// is attached.
        /// </summary>
        private bool IsExistingCamera(string UUID)
        {
            if (cameras != null)
            {
                foreach (ICCamera existingCamera in cameras)
                {
                    if (existingCamera.UUID == UUID)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        #region Add for iDocCam WiFi connection handler
        /// <summary>
        /// maintain wifi status and handle the event. 
        /// </summary>
        private object _wlanConnectionNotificationLockObject = new object();

        /// <summary>
        /// Detaches wireless cameras whose deviceIPAddress text equals ipAddress. Callers pass
        /// IPAddress.ToString() output so that both sides use the same text form.
        /// </summary>
        private void DetachWirelessDevice(string ipAddress)
        {
            for (int i = 0; i < _cameraList.Count; i++)
            {
                if (_cameraList[i] is ICCameraWireless && (_cameraList[i] as ICCameraWireless).deviceIPAddress == ipAddress)
                {
                    DetachDevice(_cameraList[i]);
                }
            }
        }
        #endregion

        /// <summary>
        /// Serialized by a lock. It first classifies the event from each interface's state. Any
        /// interface that is not connected marks a disconnect. A connected interface that switches
        /// away from a profile equal to some camera's Model marks a move to another profile. It
        /// then looks for a wireless camera whose Model equals the notified profile. Unless an IP
        /// scan is running, that camera is detached on a disconnect or profile change. When no such
        /// camera exists and nothing disconnected, a new IP scan runs.
        /// </summary>
        private void ICCameraManager_WlanConnectionNotification(ICWirelessInterop.WlanNotificationData notifyData, ICWirelessInterop.WlanConnectionNotificationData connNotifyData)
        {
            lock (_wlanConnectionNotificationLockObject)
            {
                bool _isConnectedIDocCam = false;
                bool _isDisconnectWiFi = false;
                bool _isConnectToOtherProfile = false;
                string _ipAddress = "";
                if (_wlanClient != null && _wlanClient.Interfaces != null)
                {
                    if (_wlanClient.Interfaces.Length > 0)
                    {//考慮可能出現兩個以上的wlan interface
                        System.Threading.Thread.Sleep(50);
                        for (int i = 0; i < _wlanClient.Interfaces.Length; i++)
                        {
                            if (_wlanClient.Interfaces[i].InterfaceState == ICWirelessInterop.WlanInterfaceState.Connected)
                            {
                                // The first connection only records the profile; comparisons start
                                // with the next event.
                                if (String.IsNullOrEmpty(_lastConnectProfileName))
                                {
                                    _lastConnectProfileName = connNotifyData.profileName;
                                }
                                else
                                {
                                    bool _isConnectedIDocCamLastProfile = false;
                                    // WLAN profile names are compared with camera Model strings; a
                                    // match means the previous network was one a camera is known
                                    // by.
                                    for (int j = 0; j < cameras.Count; j++)
                                    {
                                        if (cameras[j].Model == _lastConnectProfileName)
                                        {
                                            _isConnectedIDocCamLastProfile = true;
                                            break;
                                        }
                                    }
                                    // Example: the last profile "CamA" equals an attached camera's
                                    // Model and the event reports "Home". The move is flagged and
                                    // "Home" becomes the last profile.
                                    if (_lastConnectProfileName != connNotifyData.profileName)
                                    {
                                        if (_isConnectedIDocCamLastProfile)
                                        {
                                            _isConnectToOtherProfile = true;
                                        }
                                        _lastConnectProfileName = connNotifyData.profileName;
                                    }
                                }
                            }
                            else
                            {
                                // With two interfaces, one disconnected and one connected, the
                                // whole event still counts as a disconnect.
                                _isDisconnectWiFi = true;
                                if (connNotifyData.profileName != _lastConnectProfileName && _isScanIPCamera)
                                {
                                    _isScanIPCamera = false;
                                }
                            }

                        }
                    }
                }
                for (int i = 0; i < _cameraList.Count; i++)
                {
                    if (_cameraList[i] is ICCameraWireless)
                    {
                        if ((_cameraList[i] as ICCameraWireless).Model == connNotifyData.profileName)
                        {
                            _ipAddress = (_cameraList[i] as ICCameraWireless).deviceIPAddress;
                            _isConnectedIDocCam = true;
                            break;
                        }
                    }
                }
                // While an IP scan is in progress, the event only updates _lastConnectProfileName
                // and the local flags; no detach or rescan happens.
                if (!_isScanIPCamera)
                {
                    if (_isConnectToOtherProfile || _isDisconnectWiFi)
                    {
                        // Example: a disconnect event for profile "CamA" while a wireless camera's
                        // Model is "CamA". The first loop flags the disconnect, the second finds
                        // that camera's address, and every wireless camera at that address is
                        // detached.
                        if (_isConnectedIDocCam)
                        {
                            DetachWirelessDevice(_ipAddress);
                        }
                    }
                    if (_wlanClient != null && _wlanClient.Interfaces != null)
                    {
                        // A rescan needs a profile that matches no camera and no disconnected
                        // interface. Afterwards the notified profile becomes the last profile.
                        if (_wlanClient.Interfaces.Length > 0 && !_isConnectedIDocCam && !_isDisconnectWiFi)
                        {
                            ScanIPCamera();
                            _lastConnectProfileName = connNotifyData.profileName;
                        }
                    }
                }
            }
        }
        #region Add for ipcam auto scan
        /// <summary>
        /// Win32 ARP lookup. DestIP is an IPv4 address packed into a uint in network byte order,
        /// and SrcIP 0 leaves the choice of interface to Windows. pMacAddr receives the hardware
        /// address, and PhyAddrLen goes in as the buffer size and comes back as the number of bytes
        /// written. A return of 0 means success.
        /// </summary>
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        public static extern int SendARP(uint DestIP, uint SrcIP, byte[] pMacAddr, ref uint PhyAddrLen);
        /// <summary>
        /// Cameras in attach order. Only attachDevice adds to it and only DetachDevice removes from
        /// it; cameras exposes the grouped order.
        /// </summary>
        private List<ICCamera> _cameraList = new List<ICCamera>();
        /// <summary>
        /// Created with the manager. Its Interfaces list decides whether any WLAN work happens at
        /// all.
        /// </summary>
        ICWlanClient _wlanClient = new ICWlanClient();
        /// <summary>
        /// Last WLAN profile seen by the notification handler; empty until the first connected
        /// event.
        /// </summary>
        private string _lastConnectProfileName = string.Empty;

        /// <summary>
        /// Console trace of an announcement. The prefix character marks add '+', remove '-' or
        /// change '~', followed by instance, interface, host with addresses, port and TXT entries.
        /// </summary>
        private void printService(Char startChar, Tmds.MDns.ServiceAnnouncement service)
        {
            Console.WriteLine("\n");
            Console.WriteLine("\n");
            Console.WriteLine("{0} '{1}' on {2}", startChar, service.Instance, service.NetworkInterface.Name);
            Console.WriteLine("\tHost: {0} ({1})", service.Hostname, string.Join(", ", service.Addresses));
            Console.WriteLine("\tPort: {0}", service.Port);
            Console.WriteLine("\tTxt : [{0}]", string.Join(", ", service.Txt));

            Console.WriteLine("\n");
            Console.WriteLine("\n");
        }

        /// <summary>
        /// Ignores an announcement whose first address already belongs to an attached wireless
        /// camera. Otherwise the instance name picks the camera type: containing "VZ-X"; containing
        /// "iDocCam" or starting with "WHITEBOARD_" in any case; or starting with "VISUALIZER_" in
        /// any case. The first two types are attached at once; the last is probed over HTTP first.
        /// Any other instance name is ignored.
        /// </summary>
        private void MDnsServiceBrowser_ServiceAdded(object sender, Tmds.MDns.ServiceAnnouncementEventArgs e)
        {
            printService('+', e.Announcement);
            Tmds.MDns.ServiceAnnouncement deviceInfo = e.Announcement;
            ICCamera.WirelessDeviceMode _wirelessDeviceMode = ICCamera.WirelessDeviceMode.None;

            bool _isExist = false;
            // Only the first announced address is compared, so a device is identified by that one
            // address.
            foreach (ICCamera camera in cameras)
            {
                if ((camera is ICCameraWireless) && (camera as ICCameraWireless).deviceIPAddress == deviceInfo.Addresses[0].ToString())
                {
                    _isExist = true;
                    break;
                }
            }
            if (_isExist)
            {
                return;
            }

            // The branches are tested in order, so a name containing both "VZ-X" and "iDocCam"
            // becomes a VZ-X camera.
            if (deviceInfo.Instance.Contains("VZ-X"))
            {
                IPAddress deviceIpAddress = deviceInfo.Addresses[0];
                ICCameraWireless _newIPCamera = new ICCameraWirelessVZX(deviceInfo.Instance, deviceIpAddress, ICCamera.WirelessDeviceMode.VZX, ICCameraWireless.APIFormatType.ipevoipcam, 1);
                AttachWirelessDevice(_newIPCamera);
            }
            else if (deviceInfo.Instance.Contains("iDocCam") || ((deviceInfo.Instance.ToUpper().Contains("WHITEBOARD_")) && (deviceInfo.Instance.ToUpper().IndexOf("WHITEBOARD_") == 0)))
            {
                IPAddress deviceIpAddress = deviceInfo.Addresses[0];
                // _wirelessDeviceMode is still None here; the TXT records and port are passed to
                // the camera object instead.
                ICCameraWireless _newIPCamera = new ICCameraWirelessIDocCam(deviceInfo.Instance, deviceIpAddress, _wirelessDeviceMode, ICCameraWireless.APIFormatType.ipevoipcam, 1,
                                                    deviceInfo.Txt, deviceInfo.Port);
                AttachWirelessDevice(_newIPCamera);
            }
            else if ((deviceInfo.Instance.ToUpper().Contains("VISUALIZER_")) && (deviceInfo.Instance.ToUpper().IndexOf("VISUALIZER_") == 0))
            {
                string deviceInstance = deviceInfo.Instance;
                IPAddress deviceIpAddress = deviceInfo.Addresses[0];
                // Skips a visualizer announced by this machine itself: if its address is one of
                // the local host's addresses, nothing is attached.
                string HostName = Dns.GetHostName();
                int count = 1;
                foreach (IPAddress addr in Dns.GetHostAddresses(HostName))
                {
                    Console.WriteLine("IP #" + count.ToString() + ": " + addr.ToString());
                    count++;
                    if (addr.ToString() == deviceIpAddress.ToString())
                    {
                        return;
                    }
                }
                // Asynchronous: any attach happens later in RespCallback.
                checkSharingCamAlive((string)deviceIpAddress.ToString(), deviceInfo.Port, deviceInstance, deviceInfo.Txt);
            }
        }

        /// <summary>
        /// Detaches by the first announced address when either the first TXT entry mentioning
        /// "model" ends in "=VZ-X" or the service type equals the type browsed in startMonitor.
        /// Example: TXT ["model=VZ-X"] splits into ["model", "VZ-X"], Last() is "VZ-X", and the
        /// camera at that address is detached.
        /// </summary>
        private void MDnsServiceBrowser_ServiceRemoved(object sender, Tmds.MDns.ServiceAnnouncementEventArgs e)
        {
            printService('-', e.Announcement);

            #region Detach wireless device

            Tmds.MDns.ServiceAnnouncement service = e.Announcement;
            bool _isiDoc = false;
            // Stops at the first TXT entry containing "model" in any case; later entries are not
            // examined even when that entry is not VZ-X.
            for (int i = 0; i < service.Txt.Count; i++)
            {
                if (service.Txt[i].IndexOf("model", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    if (service.Txt[i].Split('=').Last() == "VZ-X")
                    {
                        _isiDoc = true;
                    }
                    break;
                }
            }
            if ((service.Type == "_dormetroIpCam._tcp"))
            {
                _isiDoc = true;
            }
            if (_isiDoc)
            {
                DetachWirelessDevice(service.Addresses[0].ToString());
            }

            #endregion
        }

        /// <summary>
        /// Looks for candidate IP cameras on connected WLANs. For each connected interface it takes
        /// the first default gateway, resolves its MAC with SendARP, and passes profile, MAC and
        /// gateway address to WirelessModel when the MAC starts with one of three accepted
        /// prefixes. A lock stops concurrent scans, and _isScanIPCamera tells the other handlers
        /// that a scan is active.
        /// </summary>
        private void ScanIPCamera()
        {
            try
            {
                lock (_lockScanIPCamera)
                {
                    if (!_isScanIPCamera)
                    {
                        if (_wlanClient != null && _wlanClient.Interfaces != null)
                        {
                            if (_wlanClient.Interfaces.Length > 0)
                            {//有可能出現兩個以上的wlan interface
                                for (int i = 0; i < _wlanClient.Interfaces.Length; i++)
                                {
                                    // Set inside the loop, so with no interfaces the flag never
                                    // turns on.
                                    _isScanIPCamera = true;
                                    string deviceMac = string.Empty;
                                    if (_wlanClient.Interfaces[i].InterfaceState == ICWirelessInterop.WlanInterfaceState.Connected)
                                    {
                                        string profileName = _wlanClient.Interfaces[i].CurrentConnection.profileName;
                                        // An interface without a gateway throws here. The outer
                                        // catch logs it and ends the whole scan, so the remaining
                                        // interfaces are not scanned.
                                        IPAddress ipAddress = _wlanClient.Interfaces[i].NetworkInterface.GetIPProperties().GatewayAddresses[0].Address;
                                        if (ICCameraManager.IsSupportLog)
                                        {
                                            Hashtable nc_userInfo = new Hashtable
                                            {
                                                {"0",System.Threading.Thread.CurrentThread.ManagedThreadId},
                                                {"1",new StackTrace(true).GetFrame(0).GetFileLineNumber()},
                                                {"2",new StackTrace(true).GetFrame(0).GetFileName()},
                                                {"3",new StackTrace(true).GetFrame(0).GetMethod().Name},
                                                {"4",new StackTrace(true).GetFrame(1).GetMethod().Name},
                                                {"5",string.Format("Recive device IP address: {0}", ipAddress.ToString())}
                                            };
                                            NSNotificationCenter.defaultCenter.postNotification("Logger", this, nc_userInfo);
                                        }
                                        try
                                        {
                                            string arpResult = "";
                                            byte[] macAddr = new byte[6];
                                            uint macAddrLen = (uint)macAddr.Length;
                                            // GetAddressBytes returns the bytes in network order.
                                            // BitConverter reads those 4 bytes into a uint whose
                                            // in-memory layout keeps that order, which is the form
                                            // SendARP takes.
                                            if (SendARP(BitConverter.ToUInt32(ipAddress.GetAddressBytes(), 0), 0, macAddr, ref macAddrLen) == 0)
                                            {
                                                // Each byte becomes two lowercase hex digits joined
                                                // by '-', so a 6-byte result becomes 17 characters:
                                                // six groups and five dashes.
                                                string[] str = new string[(int)macAddrLen];
                                                for (int x = 0; x < macAddrLen; x++)
                                                {
                                                    str[x] = macAddr[x].ToString("x2");
                                                }
                                                Console.WriteLine(string.Join("-", str));
                                                arpResult = string.Join("-", str);
                                            }
                                            if (ICCameraManager.IsSupportLog)
                                            {
                                                Hashtable nc_userInfo = new Hashtable
                                                {
                                                    {"0",System.Threading.Thread.CurrentThread.ManagedThreadId},
                                                    {"1",new StackTrace(true).GetFrame(0).GetFileLineNumber()},
                                                    {"2",new StackTrace(true).GetFrame(0).GetFileName()},
                                                    {"3",new StackTrace(true).GetFrame(0).GetMethod().Name},
                                                    {"4",new StackTrace(true).GetFrame(1).GetMethod().Name},
                                                    {"5",string.Format("Command(arp -a) reult: {0}", arpResult)}
                                                };
                                                NSNotificationCenter.defaultCenter.postNotification("Logger", this, nc_userInfo);
                                            }
                                            // Matches six two-character alphanumeric groups joined
                                            // by dashes. After a failed ARP call arpResult is
                                            // empty, nothing matches, and deviceMac stays empty,
                                            // so the device is skipped.
                                            Regex macRegex = new Regex("(([A-Z]|[a-z]|[0-9]){2}-){5}([A-Z]|[a-z]|[0-9]){2}", RegexOptions.IgnoreCase | RegexOptions.Compiled);
                                            Match macMatch = macRegex.Match(arpResult);
                                            if (macMatch.Length > 0)
                                            {
                                                deviceMac = arpResult.Substring(macMatch.Index, macMatch.Length);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            if (ICCameraManager.IsSupportLog)
                                            {
                                                Hashtable nc_userInfo = new Hashtable
                                                {
                                                    {"0",System.Threading.Thread.CurrentThread.ManagedThreadId},
                                                    {"1",ex.ToString()}
                                                };
                                                NSNotificationCenter.defaultCenter.postNotification("Logger", this, nc_userInfo);
                                            }
                                        }
                                        //For get dormetro ipcam
                                        if (!String.IsNullOrEmpty(deviceMac))
                                        {
                                            // Only the first 8 characters, the first three bytes
                                            // with their dashes, are compared case-insensitively
                                            // with the accepted prefixes.
                                            if ((String.Compare(deviceMac.Substring(0, 8), "fc-1e-16", true) == 0) ||
                                                (String.Compare(deviceMac.Substring(0, 8), "00-1a-1d", true) == 0) ||
                                                (String.Compare(deviceMac.Substring(0, 8), "00-18-5c", true) == 0))
                                            {
                                                WirelessModel(profileName, deviceMac, ipAddress);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                if (ICCameraManager.IsSupportLog)
                {
                    Hashtable nc_userInfo = new Hashtable
                    {
                        {"0",System.Threading.Thread.CurrentThread.ManagedThreadId},
                        {"1",ex.ToString()}
                    };
                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, nc_userInfo);
                }
            }
            // Runs after the try/catch, so the flag is false whenever the method returns, even
            // while a model probe it started is still running.
            _isScanIPCamera = false;
        }
        /// <summary>
        /// General the wireless device by profile and ip address
        /// And verify the mac address.
        /// </summary>
        /// <param name="profileName">get from WLAN API</param>
        /// <param name="macAddress">get from iphlpapi.dll</param>
        /// <param name="ipAddress">get from WLAN</param>
        private void WirelessModel(string profileName, string macAddress, IPAddress ipAddress)
        {
            lock (_lockWirelessModelObject)
            {
                if (!String.IsNullOrEmpty(macAddress))
                {
                    bool _isExist = false;
                    for (int i = 0; i < _cameraList.Count; i++)
                    {
                        if (_cameraList[i] is ICCameraWireless && (_cameraList[i] as ICCameraWireless).deviceIPAddress == ipAddress.ToString())//already attached
                        {
                            _isExist = true;
                            break;
                        }
                    }
                    if (!_isExist)//If can't find the same ip in camera list, we will attach to camera list.
                    {
                        ICCameraWireless _newIPCamera = null;
                        ICCamera.WirelessDeviceMode _wirelessDeviceMode = ICCamera.WirelessDeviceMode.None;
                        //first verify the mac address.
                        if ((String.Compare(macAddress.Substring(0, 8), "00-1a-1d", true) == 0) ||
                            (String.Compare(macAddress.Substring(0, 8), "00-18-5c", true) == 0))
                        {//get ipAddress, profileName
                            _wirelessDeviceMode = ICCamera.WirelessDeviceMode.WS01;
                        }
                        else if (String.Compare(macAddress.Substring(0, 8), "fc-1e-16", true) == 0)
                        {
                            CheckWirelessDeviceModel(profileName, String.Format(@"http://{0}/set_hid.cgi?command=12", ipAddress.ToString()));
                        }
                        if (_wirelessDeviceMode != ICCamera.WirelessDeviceMode.None)
                        {
                            _newIPCamera = new ICCameraWireless(profileName, ipAddress, _wirelessDeviceMode, ICCameraWireless.APIFormatType.apicgi, 1);
                        }
                        if (_newIPCamera != null)
                        {
                            AttachWirelessDevice(_newIPCamera);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// profileName - for DORMETRO IP Camera instance name
        /// </summary>
        /// <param name="profileName"></param>
        /// <param name="command"></param>
        private void CheckWirelessDeviceModel(string profileName, string command)
        {
            if (!_isCheckWirelessModelAction)
            {
                new Thread(() =>
                {
                    // As a background thread, a request still waiting does not keep the process
                    // alive at exit.
                    Thread.CurrentThread.IsBackground = true;
                    if (!String.IsNullOrEmpty(profileName) && !String.IsNullOrEmpty(command))
                    {
                        _isCheckWirelessModelAction = true;
                        // Stored in a field and read later inside the Dispatcher lambda, which
                        // therefore uses the profile of the most recent probe.
                        _wirelessProfileName = profileName;
                        ICCamera.WirelessDeviceMode _wirelessDeviceMode;
                        ICCameraWireless.APIFormatType _apiTyp;
                        double _apiVersion;
                        HttpWebRequest webRequest = WebRequest.Create(command) as HttpWebRequest;
                        webRequest.Method = "GET";
                        // GetResponse waits up to 15000 ms before throwing into the catch below.
                        webRequest.Timeout = 15000;
                        webRequest.KeepAlive = false;
                        try
                        {
                            HttpWebResponse webResponse = webRequest.GetResponse() as HttpWebResponse;
                            if (webResponse.StatusCode == HttpStatusCode.OK)
                            {
                                _wirelessDeviceMode = ICCamera.WirelessDeviceMode.None;
                                _apiTyp = ICCameraWireless.APIFormatType.None;
                                // The body must be JSON; a parse error goes to the catch, which
                                // resets the flags.
                                string getResponseString = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                                JObject jObj = JObject.Parse(getResponseString);
                                webResponse.Close();

                                if (ICCameraManager.IsSupportLog)
                                {
                                    Hashtable nc_userInfo = new Hashtable
                                    {
                                        {"0",System.Threading.Thread.CurrentThread.ManagedThreadId},
                                        {"1",new StackTrace(true).GetFrame(0).GetFileLineNumber()},
                                        {"2",new StackTrace(true).GetFrame(0).GetFileName()},
                                        {"3",new StackTrace(true).GetFrame(0).GetMethod().Name},
                                        {"4",new StackTrace(true).GetFrame(1).GetMethod().Name},
                                        {"5",string.Format("IP Camera Version full info", getResponseString)}
                                    };
                                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, nc_userInfo);
                                }

                                _apiVersion = 1;
                                // Address is the URI that actually answered. It equals the
                                // requested command URL only when no redirect to a different URL
                                // took place, and only then is the mode set to IPCamera.
                                if (webRequest.Address.ToString() == String.Format(@"http://{0}/set_hid.cgi?command=12", webRequest.Address.Host))
                                {
                                    _wirelessDeviceMode = ICCamera.WirelessDeviceMode.IPCamera;
                                    // Requires Status 1 and a present API Version; otherwise
                                    // _apiVersion stays 1.
                                    if (int.Parse(jObj["Status"].ToString()) == 1 && jObj["API Version"] != null)
                                    {
                                        if (ICCameraManager.IsSupportLog)
                                        {
                                            Hashtable nc_userInfo = new Hashtable
                                            {
                                                {"0",System.Threading.Thread.CurrentThread.ManagedThreadId},
                                                {"1",new StackTrace(true).GetFrame(0).GetFileLineNumber()},
                                                {"2",new StackTrace(true).GetFrame(0).GetFileName()},
                                                {"3",new StackTrace(true).GetFrame(0).GetMethod().Name},
                                                {"4",new StackTrace(true).GetFrame(1).GetMethod().Name},
                                                {"5",string.Format("IP Camera Version", jObj["API Version"].ToString())}
                                            };
                                            NSNotificationCenter.defaultCenter.postNotification("Logger", this, nc_userInfo);
                                        }
                                        // Invariant culture makes "1.5" parse the same way under
                                        // locales that use a comma as the decimal separator.
                                        _apiVersion = Convert.ToDouble(jObj["API Version"].ToString(), System.Globalization.CultureInfo.InvariantCulture);
                                    }
                                    // Example: version 1.5 gives ipevoapicgi; version 1.4, or a
                                    // missing version that leaves the value at 1, gives apicgi.
                                    if (_apiVersion > 1.4)
                                    {
                                        _apiTyp = ICCameraWireless.APIFormatType.ipevoapicgi;
                                    }
                                    else
                                    {
                                        _apiTyp = ICCameraWireless.APIFormatType.apicgi;
                                    }
                                }
                                // Creation and attach are marshalled to the manager's Dispatcher,
                                // and the probe thread blocks until that thread has run them.
                                this.Dispatcher.Invoke((Action)(() =>
                                {
                                    ICCameraWireless _newIPCamera = null;
                                    if (_wirelessDeviceMode == ICCamera.WirelessDeviceMode.IPCamera)
                                    {
                                        // The device address is read back from the request URL's
                                        // host, so it is the address the command was sent to.
                                        _newIPCamera = new ICCameraWireless(_wirelessProfileName, IPAddress.Parse(webRequest.Address.Host), _wirelessDeviceMode, _apiTyp, _apiVersion);
                                    }
                                    if (_newIPCamera != null)
                                    {
                                        AttachWirelessDevice(_newIPCamera);
                                    }
                                }));

                            }
                        }
                        catch (Exception ex)
                        {
                            _isCheckWirelessModelAction = false;
                            _isScanIPCamera = false;
                        }
                    }
                }).Start();
            }
        }
        /// <summary>
        /// Public entry for a camera built elsewhere. It goes through the same duplicate check,
        /// PrepareToWork and DeviceAttached path as discovered cameras.
        /// </summary>
        public void add_iDocCam_WebRTC_Device(ICCamera iDocCam_WebRTC_Device)
        {
            attachDevice(iDocCam_WebRTC_Device);
        }
        /// <summary>
        /// True while a model probe is outstanding; cleared by AttachWirelessDevice or by a failed
        /// probe.
        /// </summary>
        private bool _isCheckWirelessModelAction = false;
        /// <summary>
        /// True while ScanIPCamera runs; the WLAN and USB handlers skip their own scanning while it
        /// is set.
        /// </summary>
        private bool _isScanIPCamera = false;
        /// <summary>
        /// Final ipcam model profile name
        /// </summary>
        private string _wirelessProfileName = string.Empty;
        /// <summary>
        /// New ipcam camera insert preventing.
        /// </summary>
        private bool _isAttachWirelessDevice = false;

        /// <summary>
        /// _isAttachWirelessDevice is set and cleared within this one call, and a null camera
        /// attaches nothing. Attaching clears _isCheckWirelessModelAction so the next model probe
        /// may start.
        /// </summary>
        private void AttachWirelessDevice(ICCamera newIPCamera)
        {
            if (!_isAttachWirelessDevice)
            {
                _isAttachWirelessDevice = true;
                if (newIPCamera != null)
                {
                    _isCheckWirelessModelAction = false;
                    attachDevice(newIPCamera);
                }
            }
            _isAttachWirelessDevice = false;
        }
        #endregion

        #region Attach / Dettach

        /// <summary>
        /// Serializes ScanIPCamera.
        /// </summary>
        private object _lockScanIPCamera = new object();
        /// <summary>
        /// Serializes WirelessModel, so its check of the address and its attach happen as one step.
        /// </summary>
        private object _lockWirelessModelObject = new object();

        /// <summary>
        /// Adds the camera only once: a camera already in cameras is not prepared or announced
        /// again. PrepareToWork runs before the camera is listed, so DeviceAttached observers,
        /// which get the camera as the notification object, find it ready and already in cameras.
        /// With logging on it also reads the firmware version and logs path or address details,
        /// even for a camera that was already present.
        /// </summary>
        private void attachDevice(ICCamera camera)
        {
            if (cameras != null)
            {
                if (!cameras.Contains(camera))
                {
                    camera.PrepareToWork();
                    _cameraList.Add(camera);
                    NSNotificationCenter.defaultCenter.postNotification(ICNotification.DeviceAttached, this, camera);
                }
                if (ICCameraManager.IsSupportLog)
                {
                    string fwString = string.Empty;
                    camera.getFirmwareVersion(out fwString);
                    if (camera is ICUVCCamera)
                    {
                        Hashtable nc_userInfo = new Hashtable
                        {
                            {"0",System.Threading.Thread.CurrentThread.ManagedThreadId},
                            {"1",new StackTrace(true).GetFrame(0).GetFileLineNumber()},
                            {"2",new StackTrace(true).GetFrame(0).GetFileName()},
                            {"3",new StackTrace(true).GetFrame(0).GetMethod().Name},
                            {"4",new StackTrace(true).GetFrame(1).GetMethod().Name},
                            {"5",string.Format("Attach Device: {0};\r\n Device Path: {1};\r\nFirmware Version:{2}", camera.CameraInstanceName, camera.DevicePath, fwString)}
                        };
                        NSNotificationCenter.defaultCenter.postNotification("Logger", this, nc_userInfo);
                    }
                    if (camera is ICCameraWireless)
                    {
                        if (_isScanIPCamera)
                        {
                            _isScanIPCamera = false;
                        }
                        Hashtable nc_userInfo = new Hashtable
                        {
                            {"0",System.Threading.Thread.CurrentThread.ManagedThreadId},
                            {"1",new StackTrace(true).GetFrame(0).GetFileLineNumber()},
                            {"2",new StackTrace(true).GetFrame(0).GetFileName()},
                            {"3",new StackTrace(true).GetFrame(0).GetMethod().Name},
                            {"4",new StackTrace(true).GetFrame(1).GetMethod().Name}
                        };
                        // The firmware version is reported only when getFirmwareVersion produced
                        // text.
                        if (!string.IsNullOrEmpty(fwString))
                        {
                            nc_userInfo.Add("5", string.Format("Attach Device: {0};\r\n IP Address: {1};\r\nWireless Device Type:{2};\r\nFirmware Version:{3}", camera.CameraInstanceName, (camera as ICCameraWireless).deviceIPAddress, (camera as ICCameraWireless).WirelessDeviceMode, fwString));
                        }
                        else
                        {
                            nc_userInfo.Add("5", string.Format("Attach Device: {0};\r\n IP Address: {1};\r\nWireless Device Type:{2}", camera.CameraInstanceName, (camera as ICCameraWireless).deviceIPAddress, (camera as ICCameraWireless).WirelessDeviceMode));
                        }
                        NSNotificationCenter.defaultCenter.postNotification("Logger", this, nc_userInfo);
                    }
                }
            }
        }

        /// <summary>
        /// Public. It blocks on Dispatcher.Invoke so the removal always runs on the manager's
        /// thread, and a camera that is not in the list is ignored. PrepareToDetach runs while the
        /// camera is still listed; then it is removed and DeviceDetached is posted with the camera
        /// as the notification object.
        /// </summary>
        public void DetachDevice(ICCamera camera)
        {
            if (cameras != null)
            {
                this.Dispatcher.Invoke((Action)(() =>
                {
                    if (cameras.Contains(camera))
                    {
                        camera.PrepareToDetach();
                        _cameraList.Remove(camera);
                        NSNotificationCenter.defaultCenter.postNotification(ICNotification.DeviceDetached, this, camera);

                        if (ICCameraManager.IsSupportLog)
                        {
                            if (camera is ICUVCCamera)
                            {
                                Hashtable nc_userInfo = new Hashtable
                                {
                                    {"0",System.Threading.Thread.CurrentThread.ManagedThreadId},
                                    {"1",new StackTrace(true).GetFrame(0).GetFileLineNumber()},
                                    {"2",new StackTrace(true).GetFrame(0).GetFileName()},
                                    {"3",new StackTrace(true).GetFrame(0).GetMethod().Name},
                                    {"4",new StackTrace(true).GetFrame(1).GetMethod().Name},
                                    {"5",string.Format("Detach Device: {0}",camera.CameraInstanceName)}
                                };
                                NSNotificationCenter.defaultCenter.postNotification("Logger", this, nc_userInfo);
                            }
                            if (camera is ICCameraWireless)
                            {
                                Hashtable nc_userInfo = new Hashtable
                                {
                                    {"0",System.Threading.Thread.CurrentThread.ManagedThreadId},
                                    {"1",new StackTrace(true).GetFrame(0).GetFileLineNumber()},
                                    {"2",new StackTrace(true).GetFrame(0).GetFileName()},
                                    {"3",new StackTrace(true).GetFrame(0).GetMethod().Name},
                                    {"4",new StackTrace(true).GetFrame(1).GetMethod().Name},
                                    {"5",string.Format("Detach Device: {0}",camera.CameraInstanceName)}
                                };
                                NSNotificationCenter.defaultCenter.postNotification("Logger", this, nc_userInfo);
                            }
                        }
                    }
                }));
            }
        }

        #endregion
        /// <summary>
        /// Starts an asynchronous GET to public.fcgi on the announced address and port, with
        /// {"info":1} URL-encoded as the query, which becomes %7b%22info%22%3a1%7d. Every value
        /// RespCallback needs travels in a state dictionary. Setup errors are swallowed, and then
        /// the device is simply not attached.
        /// </summary>
        private void checkSharingCamAlive(string deviceIP, int servicePort, string cameraName, object textAttr)
        {
            try
            {
                // These are process-wide settings, so they affect every later HttpWebRequest in
                // the application, not just this probe, and they are reapplied on every call.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls12;
                ServicePointManager.DefaultConnectionLimit = 10;
                string getCommand = @"{""info"":1}";
                HttpWebRequest _webRequest = WebRequest.Create(@"http://" + deviceIP + ":" + servicePort.ToString() + "/public.fcgi?" + HttpUtility.UrlEncode(getCommand)) as HttpWebRequest;

                _webRequest.Method = "GET";
                _webRequest.ContinueTimeout = 1500;
                _webRequest.KeepAlive = false;

                // The keys here must match the lookups in RespCallback; servicePort is boxed as an
                // int and unboxed there with an int cast.
                Dictionary<string, object> state = new Dictionary<string, object>();
                state.Add("deviceIP", deviceIP);
                state.Add("servicePort", servicePort);
                state.Add("cameraName", cameraName);
                state.Add("textAttr", textAttr);
                state.Add("webRequest", _webRequest);

                _webRequest.BeginGetResponse(new AsyncCallback(RespCallback), state);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Runs on a thread-pool thread when the probe completes. It attaches a SharingCam only if
        /// the reply is HTTP 200 with a non-empty JSON body whose Status is 0. The camera is built
        /// on Application.Current's Dispatcher rather than the manager's own, and it is attached
        /// only when connectIsSuccess. Web and other exceptions are only written to the console, so
        /// an unreachable device is dropped without further notice.
        /// </summary>
        private void RespCallback(IAsyncResult asynchronousResult)
        {
            string cameraName;
            string deviceIP;
            object textAttr;
            int servicePort;
            try
            {
                Dictionary<string, object> state = asynchronousResult.AsyncState as Dictionary<string, object>;
                deviceIP = state["deviceIP"] as string;
                servicePort = (int)state["servicePort"];
                cameraName = state["cameraName"] as string;
                textAttr = state["textAttr"];
                HttpWebRequest webRequest = state["webRequest"] as HttpWebRequest;

                HttpWebResponse webResponse = webRequest.EndGetResponse(asynchronousResult) as HttpWebResponse;
                if (webResponse.StatusCode == HttpStatusCode.OK)
                {
                    string getResponseString = new StreamReader(webResponse.GetResponseStream()).ReadToEnd();
                    webResponse.Close();
                    // An empty body skips parsing; any other body that is not JSON with a Status
                    // field throws into the catch below.
                    if (getResponseString != "")
                    {
                        JObject jObj = JObject.Parse(getResponseString);
                        if (int.Parse(jObj["Status"].ToString()) == 0) //0 OK; 1 Busy; 2 Error
                        {
                            System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                            {
                                // servicePort is narrowed to ushort; network ports lie in
                                // 0..65535, so the cast keeps the value.
                                SharingCam _newSharingCam = new SharingCam(cameraName, IPAddress.Parse(deviceIP), ICCamera.WirelessDeviceMode.None, ICCameraWireless.APIFormatType.None, 0, textAttr, (ushort)servicePort);
                                if (_newSharingCam.connectIsSuccess)
                                {
                                    // Replaces any name the constructor chose before attachDevice
                                    // posts DeviceAttached, so observers see the ShortModel name.
                                    _newSharingCam.CameraInstanceName = _newSharingCam.ShortModel;
                                    _newSharingCam.mdns_TxtAttr = textAttr;
                                    attachDevice(_newSharingCam);
                                }
                            }));
                        }
                    }
                }
            }
            catch (System.Net.WebException _wEx)
            {
                Console.WriteLine("WebException raised!");
                Console.WriteLine("\n{0}", _wEx.Message);
                Console.WriteLine("\n{0}", _wEx.Status);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Exception raised!");
                Console.WriteLine("Source : " + ex.Source);
                Console.WriteLine("Message : " + ex.Message);
            }
        }
        #endregion

    }
}
