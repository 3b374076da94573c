/*
 * Shows one pane of a split camera view. It takes the camera selected in cameraSelection and
 * subscribes to its frames through ICCameraStreamProxy. Each frame is copied, optionally
 * recoloured by a software filter, into a WriteableBitmap, then drawn with mirror, rotation, zoom
 * and fill-screen transforms. User changes in the submenu controls reach the camera through
 * delegates wired in the constructor, and device-side changes come back through
 * NSNotificationCenter observers, most of which act only when the notification's "Camera" entry is
 * nowUsingCamera. updateResolutionList_EX sets loadingCamera and prepares the camera, then a
 * two-second timer loads saved settings and clears the flag; several handlers ignore notifications
 * until then, and frames are drawn only after do_ChangeResolution has stored a nonzero video size.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.CustomControlKit;
using com.dormetro.windows.EmguCVKit;
using com.dormetro.windows.ImageKit;
using com.dormetro.windows.LogKit;
using com.dormetro.windows.ToolKit;
using DalriRia;
using Ookii.Dialogs.Wpf;
using ICNetCamera = com.dormetro.windows.CameraKit.ICCameraWireless;
using ICNetCameraIDocCam = com.dormetro.windows.CameraKit.ICCameraWirelessIDocCam;
using ICNetCameraIDocCamWebRTC = com.dormetro.windows.CameraKit.ICCameraWirelessIDocCamWebRTC;
using ICNetCameraVZX = com.dormetro.windows.CameraKit.ICCameraWirelessVZX;
using ICNetCameraVideoStreamer = com.dormetro.windows.CameraKit.SharingCam;
using ICCameraV4Ks = com.dormetro.windows.CameraKit.ICCameraV4KSunplus;
using ICCameraV4KPro = com.dormetro.windows.CameraKit.ICCameraV4K_PRO;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// SplitWindowControl.xaml 的互動邏輯
    /// </summary>
    public partial class SplitWindowControl : UserControl
    {
        /// <summary>
        /// Each use casts this to MainWindow to reach the shared splitWindowControlContainer, the
        /// network login dialog, pairing data and the toolbar flag, so those paths need a
        /// MainWindow assigned before they run.
        /// </summary>
        public object refMainWindow;
        /// <summary>
        /// Set to true only by setIamRight; lightBtn_MouseEnter reads it to place the LED intensity
        /// popup against the pane's right edge instead of beside the menu.
        /// </summary>
        public bool isControlAlignRight;

        /// <summary>
        /// Holds the TranslateTransform that ShowRegion last updated or appended to the preview's
        /// transform group; ShowRegion is its only writer.
        /// </summary>
        TranslateTransform translationByZoomRegion;

        /// <summary>
        /// Grid overlay mode read by redrawGrid: 0 none, 1 one horizontal line, 2 one vertical
        /// line, and 3 to 6 grids with 3, 4, 8 and 16 cells per side. do_ChangeGridType and
        /// do_Change8x8_GridType_tmp set it.
        /// </summary>
        private int displayGridMode; //和setting同
        /// <summary>
        /// At most one auto-hide timer exists at a time: setAutoHideToolTimer stops and drops the
        /// old one before it may create a new one, and hideControl names the quick panel the next
        /// tick closes.
        /// </summary>
        private DispatcherTimer autoHideToolTimer;
        private UserControl hideControl;

        /// <summary>
        /// Size of the area the preview shows after rotation; apply_rotate_and_zoom_factor
        /// recomputes it on every call and ShowRegion uses it to turn a mini-window offset into
        /// preview pixels.
        /// </summary>
        private Rect cropRect;

        #region Image Adjust Attribute
        /// <summary>
        /// Last filter name passed to do_ChangeFilter, such as "normal" or "sepia"; the per-frame
        /// software filter reads filterSelection.getFilter() rather than this field.
        /// </summary>
        private object CameraFilterMode = "normal";

        /// <summary>
        /// Fill-screen scales the image so it covers the whole pane and the overflow is clipped;
        /// apply_rotate_and_zoom_factor sets it to true on every pass, and getEyeVisibleBitmap
        /// crops the exported image the same way when it is set.
        /// </summary>
        private bool m_isFillScreen = true;
        /// <summary>
        /// Zoom multiplier from quickZoomUI; 1.0 means no zoom, which also hides the zoom
        /// mini-window and skips the zoom crop on export.
        /// </summary>
        private double m_zoomValue = 1.0;
        /// <summary>
        /// A MainCenterControl.MirrorType value stored as int; it becomes a negative ScaleTransform
        /// on screen and bitmap flips in getEyeVisibleBitmap.
        /// </summary>
        private int m_mirrorType;
        /// <summary>
        /// Rotation in degrees from quickRotateUI; multiples of 360 count as unrotated in the
        /// checks below.
        /// </summary>
        private double m_angle;
        /// <summary>
        /// Preview size recorded by update_ucCameraModeImageEX while the angle is a multiple of
        /// 360, so apply_rotate_and_zoom_factor still has the unrotated size after a rotation.
        /// </summary>
        private double tmp_angle0_actualW = 0;
        private double tmp_angle0_actualH = 0;
        /// <summary>
        /// True only across the two apply_rotate_and_zoom_factor calls inside do_RotateChange.
        /// </summary>
        private bool changeAngle = false;

        #endregion

        /// <summary>
        /// Set while a frame is being copied on the UI thread; update_ucCameraModeImageEX drops any
        /// frame that arrives while it is set.
        /// </summary>
        bool isProcessing;

        /// <summary>
        /// Bitmap shown by previewImage. It is reused from frame to frame and replaced only when
        /// the frame size changes, with dirtyRect always covering the whole frame.
        /// </summary>
        WriteableBitmap previewClone;
        Int32Rect dirtyRect;
        /// <summary>
        /// Scratch buffer for software-filtered frames, 4 bytes per pixel. cameraFrameHandle pins
        /// it so cameraFramePtr stays valid for the unsafe loops and CopyMemory; the old handle is
        /// freed before a resized buffer is pinned.
        /// </summary>
        byte[] cameraFrame;
        GCHandle cameraFrameHandle;
        IntPtr cameraFramePtr;

        /// <summary>
        /// Video size stored by do_ChangeResolution; update_ucCameraModeImageEX draws nothing while
        /// either value is zero.
        /// </summary>
        private uint m_videoWidth;
        private uint m_videoHeight;

        /// <summary>
        /// Serialises the frame copy into previewClone and cameraFrame.
        /// </summary>
        private object mainImageUpdateLockObj = new object();

        /// <summary>
        /// Busy flag for do_ChangeResolution; a second request polls every 100 ms until the first
        /// one clears it.
        /// </summary>
        private bool resolutionChanging = false;
        /// <summary>
        /// Camera shown by this pane. It is null before a selection, after a Wi-Fi login reset and
        /// briefly while unfreezing; notification handlers compare their "Camera" entry with it.
        /// </summary>
        private ICCamera nowUsingCamera;

        /// <summary>
        /// Frame callback; the same delegate instance is passed to every addStreamObserver and
        /// removeStreamObserver call in this class.
        /// </summary>
        public ICCameraStreamProxy.StreamObserver cb_streamObserverEX;

        /// <summary>
        /// True from the start of a camera load until DisableLoadingCameraTimer_Tick; while set,
        /// several notification handlers return early and setAutoHideToolTimer starts no timer.
        /// </summary>
        public bool loadingCamera = true;

        /// <summary>
        /// The quick-menu focus button; resetUItoNonFreeze enables it only for cameras with
        /// HAS_AF_FORCE_ON, and freezing disables it.
        /// </summary>
        private ICImageActionButton focusBtn;

        private Dictionary<string, string> pairDevice = new Dictionary<string, string>();

        #region Cam selection category icon
        /// <summary>
        /// Icons for menuTool.cameraIcon, chosen by camera type in updateResolutionList_EX.
        /// </summary>
        private BitmapImage cam_DoCam = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_docam.png"));
        private BitmapImage cam_p2v = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_p2v.png"));
        private BitmapImage cam_p2v_ultra = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_p2vultra.png"));
        private BitmapImage cam_totem120 = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_totem120.png"));
        private BitmapImage cam_totem180 = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_totem180.png"));
        private BitmapImage cam_totem360 = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_totem360.png"));
        private BitmapImage cam_uvc = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_uvc.png"));
        private BitmapImage cam_v4k = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_v4k.png"));
        private BitmapImage cam_v4k_pro = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_v4kpro.png"));
        private BitmapImage cam_vz1 = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_vz1.png"));
        private BitmapImage cam_vzr = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_vzr.png"));
        private BitmapImage cam_iDocCam = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/sw_idoccam.png"));
        private BitmapImage cam_visualizer = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/sw_visualizer.png"));
        private BitmapImage cam_whiteboard = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/sw_whiteboard.png"));
        #endregion

        /// <summary>
        /// Freeze button images; freezeBtn_Click swaps them together with the button's Tag and
        /// foreground colour.
        /// </summary>
        private BitmapImage img_freeze_off = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/menu/freeze.png"));
        private BitmapImage img_freeze_on = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/submenu/freeze_on.png"));

        /// <summary>
        /// Freeze button foreground while freeze is on and while it is off.
        /// </summary>
        System.Windows.Media.Brush menuOnColor = new SolidColorBrush(Color.FromRgb(255, 196, 0));
        System.Windows.Media.Brush menuOffColor = new SolidColorBrush(Color.FromRgb(255, 255, 255));

        /// <summary>
        /// Win32 RtlMoveMemory, used to copy frame rows into the bitmap's back buffer by address
        /// and byte count.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, int Length);

        /// <summary>
        /// Updated by hardwareFocusStatus only for notifications about the current camera, so a
        /// focus begin repeated for the same camera doesn't click the focus button twice.
        /// </summary>
        private int current_focus_status = 1;//0 begin, 1 end

        /// <summary>
        /// Used only to queue an empty call at ApplicationIdle priority in lightBtn_MouseEnter.
        /// </summary>
        private delegate void NoArgDelegate();

        /// <summary>
        /// Wires the submenu controls' callback delegates to the do_ handlers and registers the
        /// notification observers and the size and visibility handlers; no camera is opened here.
        /// </summary>
        public SplitWindowControl()
        {
            InitializeComponent();
            //initial
            menuTool.toShowSubMenu = new MenuTool_forSplit.delegateToShowSubMenu(subMenuVisibility);
            menuTool.toogleSubMenu = new MenuTool_forSplit.DelegateToogleSubMenu(hideAllSubWindows);
            cameraSelection.backBtnClick = new CameraSelectionControl.dele_backBtnClick(submenuBack);
            cameraSelection.switchCameraTo = new CameraSelectionControl.delegateSwitchCameraTo(do_SwitchDevice);

            resolutionSelection.changeResolution = new ResolutionSettingControl.delegateChangeResolution(do_ChangeResolution);
            exposureSelection.exposureLock = new ExposureSettingControl.deleExposureLock(do_ExposureLock);
            exposureSelection.exposureChange = new ExposureSettingControl.deleExposureChange(do_ExposureChange);
            wbSelection.wb_Lock = new WhitebalanceSettingControl.deleWB_Lock(do_WB_Lock);
            wbSelection.changeWB = new WhitebalanceSettingControl.deleWB_Change(do_WB_Change);
            filterSelection.changeFilter = new FilterSettingControl.deleChangeFilter(do_ChangeFilter);
            focusSelection.changeFocusLock = new FocusSettingControl.deleChangeFocusLock(do_ChangeFocusLock);
            focusSelection.changeFocusType = new FocusSettingControl.deleChangeFocusType(do_ChangeFocusType);
            focusSelection.changeFocusDistance = new FocusSettingControl.deleChangeFocusDistance(do_ChangeFocusDistance);

            zoomSmallWindow.showRegion = new ZoomSmallWindow.dele_showRegion(ShowRegion);
            gridTypeSelection.changeGridType = new GridTypeSettingControl.deleChangeGridType(do_ChangeGridType);

            // Kept in a field so the identical delegate can later be removed from
            // ICCameraStreamProxy.
            cb_streamObserverEX = new ICCameraStreamProxy.StreamObserver(update_ucCameraModeImageEX);

            //register
            NSNotificationCenter.defaultCenter.addNotificationObserver("FocusChanged", refreshFocusDistance);
            // Observers from here on get the notification name, a sender and a Hashtable, usually
            // with a "Camera" entry naming the device; most handlers act only when it matches
            // nowUsingCamera.
            NSNotificationCenter.defaultCenter.addNotificationObserver("WhitebalanceChanged", receive_whitebalance_change_to_ChangeUI);
            // Both focus-mode notifications go to one handler that tells them apart by name;
            // do_SwitchDevice posts them itself after reading the camera's focus mode.
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceSingleFocus", hardwareAFS_AFC_Swicth);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceContinuousFocus", hardwareAFS_AFC_Swicth);
            NSNotificationCenter.defaultCenter.addNotificationObserver("ExposureChanged", manager_exposure);
            // Begin and end of a device focus run share hardwareFocusStatus, which also branches
            // on the notification name.
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceFocusBegin", hardwareFocusStatus);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceFocusEnd", hardwareFocusStatus);
            NSNotificationCenter.defaultCenter.addNotificationObserver("AutoExposureChanged", manager_exposureLock);
            NSNotificationCenter.defaultCenter.addNotificationObserver("AutoWhitebalanceChanged", receive_whitebalance_change_to_ChangeUI_lock);
            NSNotificationCenter.defaultCenter.addNotificationObserver("AutoFocusChanged", refreshFocus_lock);
            NSNotificationCenter.defaultCenter.addNotificationObserver("ResolutionChanged", refreshResolutionSelection);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceSwitchFilter", Notify_NextFilterKeyPress);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceRotate", Notify_RotateKeyPress);

            // Device zoom keys; both handlers act only while the quick zoom button is enabled.
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceZoomIn", Notify_ZoomInKeyPress);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceZoomOut", Notify_ZoomOutKeyPress);
            NSNotificationCenter.defaultCenter.addNotificationObserver("LightStatusChanged", refreshLedStatus);

            // Carries a camNumber for the current ICNetCameraIDocCam; the next two observers
            // handle a required network login and a request to select the next listed camera.
            NSNotificationCenter.defaultCenter.addNotificationObserver("change_iDocCam_cam_num", do_change_iDocCam_cam_num);
            NSNotificationCenter.defaultCenter.addNotificationObserver("WIFILOGIN_MANAGER", managerWifiLogin);
            NSNotificationCenter.defaultCenter.addNotificationObserver("SELECT_NEXT_CAMERA", SelectNextCamera);

            // KeystoneChanged is also posted by do_tilt_adjust, so this pane also receives its own
            // keystone edits; CamFovTypeChange carries a CamFovType number.
            NSNotificationCenter.defaultCenter.addNotificationObserver("KeystoneChanged", refreshKeystoneStatus);
            NSNotificationCenter.defaultCenter.addNotificationObserver("CamFovTypeChange", do_change_totem_cam_num);
            // Stops the frame stream when the pane stops being Visible.
            IsVisibleChanged += SplitWindowControl_IsVisibleChanged;

            //light & motor
            menuTool.setLightIsOn = new MenuTool_forSplit.DeleSetLightIsOn(SetLightOn);
            // Hovering the light button opens the LED intensity popup for cameras that support LED
            // levels.
            menuTool.lightMenu.MouseEnter += new MouseEventHandler(lightBtn_MouseEnter);
            // The refreshMenu observer rebuilds sliders and menus from the camera's current
            // capabilities.
            NSNotificationCenter.defaultCenter.addNotificationObserver("refreshMenu", refreshMenu);

            // Cached so resetUItoNonFreeze and freezeBtn_Click can enable and disable the focus
            // button directly.
            focusBtn = quickMenu.focus;
            quickMenu.btnClick = new QuickMenu.deleBtnClick(do_quickMenuBtnClick);
            quickZoomUI.zoomChange = new ZoomTuningUI.delegateZoomChange(do_ZoomChange);
            quickRotateUI.rotateChange = new RotateTuningUI.delegateRotateChange(do_RotateChange);
            quickRotateUI.autoRotateTry = new RotateTuningUI.dele_autoRotateTry(AutoRotateTry);

            // Keystone slider changes go straight to the camera in do_tilt_adjust.
            quickKeystoneUI.tilt_adjust = new KeystoneUI.delegateTilt_adjust(do_tilt_adjust);

            // Keeps the grid overlay matched to the new pane size.
            this.SizeChanged += SplitWindowControl_SizeChanged;
        }

        /// <summary>
        /// Runs on the UI thread via BeginInvoke, so the poster doesn't wait. For the current
        /// camera it switches the selection list's view type, rebuilds the menus and re-selects the
        /// current resolution. A missing key or a non-numeric CamFovType throws inside the try and
        /// is swallowed.
        /// </summary>
        private void do_change_totem_cam_num(string str, object sender, object userInfo)
        {
            this.Dispatcher.BeginInvoke(new Action<object>((info) =>
            {
                try
                {
                    Hashtable hstbl = (Hashtable)info;
                    ICCamera camera = (info as Hashtable)["Camera"] as ICCamera;
                    int camFovType = int.Parse((info as Hashtable)["CamFovType"].ToString());

                    if (null != nowUsingCamera
                            && nowUsingCamera == camera)
                    {
                        cameraSelection.totem_changeCam(camFovType);
                        refreshMenu(str, sender, userInfo);
                        // Re-selects the resolution resolutionSelection already reports, after
                        // refreshMenu has refilled its list.
                        resolutionSelection.setResolution(resolutionSelection.getResolution().ToString());
                    }
                }
                catch (Exception)
                {
                }
            }), userInfo);
        }

        private void SplitWindowControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            redrawGrid();
        }

        /// <summary>
        /// Dispatcher.Invoke blocks the poster until the UI is rebuilt: freeze state reset, fresh
        /// exposure, focus and white-balance slider ranges, menus enabled by capability and the
        /// resolution list refilled. Called on the UI thread, as from do_change_totem_cam_num,
        /// Invoke runs the action directly.
        /// </summary>
        private void refreshMenu(string str, object sender, object userInfo)
        {
            this.Dispatcher.Invoke(new Action<object>((info) =>
            {
                if ((info as Hashtable)["Camera"] as ICCamera == nowUsingCamera)
                {
                    // Resets menu enabling first, so the range reads below start from the per-type
                    // defaults.
                    resetUItoNonFreeze();
                    short Min, Max, Default;

                    if (nowUsingCamera.hasCapability(ICCamera.Capability.HAS_EXPO_CONTROL)) //new ev slider range value
                    {
                        nowUsingCamera.getExposure(out Min, ICCamera.PropertyValueType.MIN);
                        nowUsingCamera.getExposure(out Max, ICCamera.PropertyValueType.MAX);
                        nowUsingCamera.getExposure(out Default, ICCamera.PropertyValueType.DEF);

                        // Shifts the exposure range so its midpoint is zero. Example: Min -13, Max
                        // -1 gives (Max - Min) / 2 = 6 and offset -(-13 + 6) = 7, so the slider
                        // spans -6..6; the default is passed unshifted. do_ExposureChange
                        // subtracts the same offset when writing back.
                        int normalizedOffset = -((Min + (Max - Min) / 2));
                        int normalizedMin = Min + normalizedOffset;
                        int normalizedMax = Max + normalizedOffset;

                        exposureSelection.setEvSliderRange(normalizedMin, normalizedMax, Default);
                        exposureSelection.setEvLock(false);
                        short Value;
                        nowUsingCamera.getExposure(out Value, ICCamera.PropertyValueType.CUR);

                        // With the example offset 7, a current exposure of -5 shows as 2 on the
                        // slider.
                        Value += (short)normalizedOffset;
                        exposureSelection.setEvSlider(Value);
                    }

                    if (nowUsingCamera.hasCapability(ICCamera.Capability.HAS_FOCUS_CONTROL)) //new focus slider range value 
                    {
                        nowUsingCamera.getFocus(out Min, ICCamera.PropertyValueType.MIN);
                        nowUsingCamera.getFocus(out Max, ICCamera.PropertyValueType.MAX);
                        nowUsingCamera.getFocus(out Default, ICCamera.PropertyValueType.DEF);

                        focusSelection.setFocusSliderRange(Min, Max, Default);
                        focusSelection.setFocusLock(false);
                    }

                    // Casting Visibility to byte compares it with Visible, whose value is 0, so
                    // the white-balance range is refreshed only while its menu button is shown and
                    // enabled.
                    if (nowUsingCamera.hasCapability(ICCamera.Capability.HAS_WHITE_BALANCE) && (byte)menuTool.wbMenu.Visibility == 0 && menuTool.wbMenu.IsEnabled)  //new whiteblance slider range value
                    {
                        nowUsingCamera.getWhiteBalance(out Min, ICCamera.PropertyValueType.MIN);
                        nowUsingCamera.getWhiteBalance(out Max, ICCamera.PropertyValueType.MAX);
                        nowUsingCamera.getWhiteBalance(out Default, ICCamera.PropertyValueType.DEF);

                        wbSelection.setWBSliderRange(Min, Max, Default);
                    }

                    // getCameraCapability turns the camera's capability flags into the list of
                    // menu entries to enable.
                    menuTool.enableMenuList(getCameraCapability(nowUsingCamera)); //manage cap

                    List<Dictionary<ICCamera.FormatKey, object>> supportFormat = nowUsingCamera.supportedFormats(false); //set resolution list content
                    resolutionSelection.setResolutionListContent(supportFormat);
                }
            }), userInfo);
        }

        /// <summary>
        /// Switches the camera light; switching it off also hides the LED intensity popup. Nothing
        /// happens without a current camera.
        /// </summary>
        private void SetLightOn(bool isLightOn)
        {
            if (null != nowUsingCamera)
            {
                nowUsingCamera.setLight(isLightOn);
                if (!isLightOn)
                {
                    ledIntensitySelection.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Same pattern as do_change_totem_cam_num for a camNumber change; missing or non-numeric
        /// values throw inside the try and are swallowed.
        /// </summary>
        private void do_change_iDocCam_cam_num(string str, object sender, object userInfo)
        {
            this.Dispatcher.BeginInvoke(new Action<object>((info) =>
            {
                try
                {
                    Hashtable hstbl = (Hashtable)info;
                    ICCamera camera = (info as Hashtable)["Camera"] as ICCamera;
                    int camNumber = int.Parse((info as Hashtable)["camNumber"].ToString());

                    if (null != nowUsingCamera
                            && nowUsingCamera == camera)
                    {
                        cameraSelection.iDocCam_changeCam(camNumber);
                    }
                }
                catch (Exception)
                {
                }
            }), userInfo);
        }

        /// <summary>
        /// Synchronous on the UI thread: mirrors the device light state into the menu and, for an
        /// ICNetCameraIDocCam, the LED level into the popup slider.
        /// </summary>
        private void refreshLedStatus(string notificationName, object sender, object userInfo)
        {
            this.Dispatcher.Invoke(new Action<object>((userInfo_in) =>
            {
                Hashtable userInfoHash = (Hashtable)userInfo_in;
                ICCamera camera = userInfoHash["Camera"] as ICCamera;
                // A missing key reads as null, which Convert.ToBoolean turns into false, so the
                // light then shows as off.
                bool ledStatus = Convert.ToBoolean(userInfoHash["LightStatus"]);
                if (null != nowUsingCamera && nowUsingCamera == camera)
                {
                    if (true == ledStatus)
                    {
                        menuTool.setLightStatus(true);
                    }
                    else if (false == ledStatus)
                    {
                        menuTool.setLightStatus(false);
                    }

                    try
                    {
                        // Only the ICNetCameraIDocCam path reads LedLevel; a missing entry becomes
                        // 0 through Convert.ToInt32, and slider errors are swallowed.
                        if (nowUsingCamera is ICNetCameraIDocCam)
                        {
                            int ledIntensity = Convert.ToInt32(userInfoHash["LedLevel"]);
                            ledIntensitySelection.ledIntensitySlider.Value = ledIntensity;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }), userInfo);
        }

        /// <summary>
        /// Reads the Hashtable on the posting thread, then queues the UI work. Focus begin clicks
        /// the focus button unless the last recorded status was already begin, so a device-started
        /// focus shows the same indicator and sound as a user-started one; focus end shows the end
        /// state and unlocks the focus slider.
        /// </summary>
        private void hardwareFocusStatus(string str, object sender, object userInfo)
        {
            Hashtable userInfoHash = (Hashtable)userInfo;
            ICCamera camera = userInfoHash["Camera"] as ICCamera;

            // Any other notification name falls back to 0, the begin status.
            int focusStatus = 0;
            if (str == "DeviceFocusBegin")
            {
                focusStatus = 0;
            }
            else if (str == "DeviceFocusEnd")
            {
                focusStatus = 1;
            }

            this.Dispatcher.InvokeAsync(
            () =>
            {
                if (null != nowUsingCamera && nowUsingCamera == camera)
                {
                    if (focusStatus == 0)
                    {
                        //focus begin
                        if (current_focus_status != focusStatus)
                        {
                            // focusBtn_Click also turns auto focus on and calls startFocus on the
                            // camera.
                            focusBtn_Click(null, null);
                        }
                    }
                    else if (focusStatus == 1)
                    {
                        //focus end
                        try
                        {
                            // Status 1 only updates the indicator if it is already showing.
                            changeFocusStatucRect(1);
                            focusSelection.setFocusLock(false);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Recorded only for the current camera, so a begin from another device doesn't
                    // suppress the next begin here.
                    current_focus_status = focusStatus;
                }
            });
        }

        /// <summary>
        /// Device filter key: steps filterSelection to its next filter for the current camera;
        /// errors are swallowed.
        /// </summary>
        private void Notify_NextFilterKeyPress(string str, object sender, object userInfo)
        {
            Hashtable userInfoHash = (Hashtable)userInfo;
            ICCamera camera = userInfoHash["Camera"] as ICCamera;
            this.Dispatcher.InvokeAsync(
            () =>
            {
                try
                {
                    if (null != nowUsingCamera && nowUsingCamera == camera)
                    {
                        filterSelection.NextFilter();
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Device rotate key, honoured only while the quick rotate button is enabled.
        /// </summary>
        private void Notify_RotateKeyPress(string str, object sender, object userInfo)
        {
            Hashtable userInfoHash = (Hashtable)userInfo;
            ICCamera camera = userInfoHash["Camera"] as ICCamera;
            this.Dispatcher.InvokeAsync(
            () =>
            {
                try
                {
                    if (null != nowUsingCamera && nowUsingCamera == camera && quickMenu.rotate.IsEnabled)
                    {
                        // ICCameraTotem120 rotates in 180-degree steps and every other camera in
                        // 90-degree steps.
                        if (nowUsingCamera is ICCameraTotem120)
                            quickRotateUI.hardwareRotate_click_180();
                        else
                            quickRotateUI.hardwareRotate_click_90();
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Reuses quickZoomUI's own zoom-in button handler so the slider and transform follow.
        /// </summary>
        private void Notify_ZoomInKeyPress(string str, object sender, object userInfo)
        {
            Hashtable userInfoHash = (Hashtable)userInfo;
            ICCamera camera = userInfoHash["Camera"] as ICCamera;
            this.Dispatcher.InvokeAsync(
            () =>
            {
                try
                {
                    if (null != nowUsingCamera && nowUsingCamera == camera && quickMenu.zoom.IsEnabled)
                    {
                        quickZoomUI.hardBtnZoomIn_Click(null, null);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Same as Notify_ZoomInKeyPress, using the zoom-out button handler.
        /// </summary>
        private void Notify_ZoomOutKeyPress(string str, object sender, object userInfo)
        {
            Hashtable userInfoHash = (Hashtable)userInfo;
            ICCamera camera = userInfoHash["Camera"] as ICCamera;
            this.Dispatcher.InvokeAsync(
            () =>
            {
                try
                {
                    if (null != nowUsingCamera && nowUsingCamera == camera && quickMenu.zoom.IsEnabled)
                    {
                        quickZoomUI.hardBtnZoomOut_Click(null, null);
                    }
                }
                catch (Exception)
                {
                }
            });
        }
        /// <summary>
        /// 更新自動對焦鎖定狀態
        /// </summary>
        private void refreshFocus_lock(string notificationName, object sender, object userInfo)
        {
            // Ignored while a camera is loading. AutoFocusStatus true means auto focus is on,
            // which the slider shows as unlocked, so the value is inverted before setFocusLock.
            if (loadingCamera)
                return;
            Hashtable userInfoHash = (Hashtable)userInfo;
            ICCamera camera = userInfoHash["Camera"] as ICCamera;
            bool isLock = !(Convert.ToBoolean(userInfoHash["AutoFocusStatus"]));

            this.Dispatcher.InvokeAsync(() =>
            {
                if (null != nowUsingCamera && nowUsingCamera == camera)
                {
                    focusSelection.setFocusLock(isLock);
                }
            });
        }
        private void refreshResolutionSelection(string notificationName, object sender, object userInfo)
        {
            // Ignored while loading. The new format's MODEL entry becomes the selected resolution;
            // a missing Format or MODEL throws before anything is queued and is swallowed.
            if (loadingCamera)
                return;
            Hashtable userInfoHash = (Hashtable)userInfo;
            ICCamera camera = userInfoHash["Camera"] as ICCamera;

            object camResolution;

            try
            {
                Dictionary<ICCamera.FormatKey, object> Format = userInfoHash["Format"] as Dictionary<ICCamera.FormatKey, object>;
                camResolution = Format[ICCamera.FormatKey.MODEL];
                this.Dispatcher.InvokeAsync(() =>
                {
                    if (null != nowUsingCamera && nowUsingCamera == camera)
                    {
                        resolutionSelection.setResolution(camResolution.ToString());
                    }
                });
            }
            catch (Exception)
            {
            }
        }

        private void refreshKeystoneStatus(string notificationName, object sender, object userInfo)
        {
            // Ignored while loading. Writes the reported tilts straight into the keystone sliders;
            // since do_tilt_adjust posts this notification too, the sliders also receive this
            // pane's own edits.
            if (loadingCamera)
                return;
            Hashtable userInfoHash = (Hashtable)userInfo;
            ICCamera camera = userInfoHash["Camera"] as ICCamera;
            int h_keystone_val = Convert.ToInt32(userInfoHash["HorizontalKeystone"]);
            int v_keystone_val = Convert.ToInt32(userInfoHash["VerticalKeystone"]);
            this.Dispatcher.InvokeAsync(() =>
            {
                if (null != nowUsingCamera && nowUsingCamera == camera)
                {
                    quickKeystoneUI.horizontalTiltSlider.Value = h_keystone_val;
                    quickKeystoneUI.verticalTiltSlider.Value = v_keystone_val;
                }
            });
        }

        /// <summary>
        /// 更新白平衡鎖定狀態
        /// </summary>
        private void receive_whitebalance_change_to_ChangeUI_lock(string notificationName, object sender, object userInfo)
        {
            // Ignored while loading. AutoWhitebalanceStatus true means automatic, shown as
            // unlocked, hence the inversion.
            if (loadingCamera)
                return;
            Hashtable userInfoHash = (Hashtable)userInfo;
            ICCamera camera = userInfoHash["Camera"] as ICCamera;
            bool isWhitebalanceLock = !Convert.ToBoolean(userInfoHash["AutoWhitebalanceStatus"]);

            this.Dispatcher.InvokeAsync(() =>
            {
                if (null != nowUsingCamera && nowUsingCamera == camera)
                {
                    wbSelection.setWBLock(isWhitebalanceLock);
                }
            });
        }
        /// <summary>
        /// 更新曝光鎖定狀態
        /// </summary>
        private void manager_exposureLock(string notificationName, object sender, object userInfo)
        {
            // Ignored while loading. Sets the lock checkbox directly, with auto exposure on shown
            // as unchecked.
            if (loadingCamera)
                return;
            Hashtable userInfoHash = (Hashtable)userInfo;
            ICCamera camera = userInfoHash["Camera"] as ICCamera;
            bool isLock = !(Convert.ToBoolean(userInfoHash["AutoExposureStatus"]));

            this.Dispatcher.InvokeAsync(() =>
            {
                if (camera == nowUsingCamera)
                {
                    exposureSelection.isEvLock.IsChecked = isLock;
                }
            });
        }
        /// <summary>
        /// 更新硬體曝光接收曝光改變事件
        /// </summary>
        private void manager_exposure(string notificationName, object sender, object userInfo)
        {
            // Ignored while loading. Converts the device exposure value into slider units using
            // the slider's current minimum.
            if (loadingCamera)
                return;
            Hashtable userInfoHash = (Hashtable)userInfo;
            ICCamera camera = userInfoHash["Camera"] as ICCamera;
            short exposureValue = (short)Convert.ToInt32(userInfoHash["ExposureValue"]);

            this.Dispatcher.InvokeAsync(() =>
            {
                if (camera == nowUsingCamera)
                {
                    // Example: with a slider minimum of 0 the offset is 1, so a reported value of
                    // 5 shows as 4.
                    int offset = (int)(1 - exposureSelection.evSlider.Minimum);
                    exposureSelection.setEvSlider(exposureValue - offset);
                }
            });
        }
        /// <summary>
        /// Reads the Hashtable on the posting thread and queues the focus-mode change on the UI
        /// thread for the current camera.
        /// </summary>
        private async void hardwareAFS_AFC_Swicth(string str, object sender, object userInfo)
        {
            Hashtable userInfoHash = (Hashtable)userInfo;
            ICCamera camera = userInfoHash["Camera"] as ICCamera;
            // 0 is single auto focus and 1 continuous, matching do_ChangeFocusType; any other name
            // falls back to 0.
            int focusMode = 0;
            if (str == "DeviceSingleFocus")
            {
                focusMode = 0;
            }
            else if (str == "DeviceContinuousFocus")
            {
                focusMode = 1;
            }

            this.Dispatcher.InvokeAsync(() =>
            {
                if (null != nowUsingCamera && nowUsingCamera == camera)
                {
                    focusSelection.setFocusMode(focusMode);
                }
            });
        }

        /// <summary>
        /// Lays the pane out for the right-hand side: bottom panels align right and each submenu
        /// background is mirrored horizontally.
        /// </summary>
        public void setIamRight()
        {
            isControlAlignRight = true;

            bottomStackPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            bottomToolStackPanel.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;

            // ScaleX -1 mirrors the background, and a left margin equal to the canvas width
            // offsets the mirrored drawing back over the canvas area.
            cameraSelection.toolCanvasBgScale.ScaleX = -1;
            cameraSelection.toolCanvasBg.Margin = new Thickness(cameraSelection.totalCanvas.Width, 0, 0, 0);

            exposureSelection.toolCanvasBgScale.ScaleX = -1;
            exposureSelection.toolCanvasBg.Margin = new Thickness(exposureSelection.totalCanvas.Width, 0, 0, 0);

            filterSelection.toolCanvasBgScale.ScaleX = -1;
            filterSelection.toolCanvasBg.Margin = new Thickness(filterSelection.totalCanvas.Width, 0, 0, 0);

            focusSelection.toolCanvasBgScale.ScaleX = -1;
            focusSelection.toolCanvasBg.Margin = new Thickness(focusSelection.totalCanvas.Width, 0, 0, 0);

            resolutionSelection.toolCanvasBgScale.ScaleX = -1;
            resolutionSelection.toolCanvasBg.Margin = new Thickness(resolutionSelection.totalCanvas.Width, 0, 0, 0);

            wbSelection.toolCanvasBgScale.ScaleX = -1;
            wbSelection.toolCanvasBg.Margin = new Thickness(wbSelection.totalCanvas.Width, 0, 0, 0);

            gridTypeSelection.toolCanvasBgScale.ScaleX = -1;
            gridTypeSelection.toolCanvasBg.Margin = new Thickness(gridTypeSelection.totalCanvas.Width, 0, 0, 0);
        }
        /// <summary>
        /// 更新接收白平衡改變事件
        /// </summary>
        private void receive_whitebalance_change_to_ChangeUI(string notificationName, object sender, object userInfo)
        {
            // Ignored while loading. Rounds the reported white balance to the camera's step before
            // showing it.
            if (loadingCamera)
                return;
            Hashtable userInfoHash = (Hashtable)userInfo;
            ICCamera camera = userInfoHash["Camera"] as ICCamera;

            short wbStepMode = 1;
            // The camera's DEF white-balance value serves as the step size, and only a value of 10
            // changes the rounding. This call runs on the posting thread, before the
            // current-camera check.
            camera.getWhiteBalance(out wbStepMode, ICCamera.PropertyValueType.DEF);
            short whitebalanceValue = (short)Convert.ToDouble(userInfoHash["WhitebalanceValue"]);
            // Truncates to a multiple of 10: 4567.8 is cast to 4567 and becomes 4560.
            if (wbStepMode == 10)
            {
                whitebalanceValue = (short)((whitebalanceValue / 10) * 10);
            }
            // For ICCameraVZR, ICCameraVZX and ICNetCameraVZX the value is instead rounded to the
            // nearest integer, replacing the step rounding: 4567.8 gives 4568.
            if (camera is ICCameraVZR || camera is ICCameraVZX || camera is ICNetCameraVZX)
            {
                whitebalanceValue = (short)Math.Round(Convert.ToDouble(userInfoHash["WhitebalanceValue"]));
            }
            this.Dispatcher.InvokeAsync(() =>
            {
                if (null != nowUsingCamera && nowUsingCamera == camera)
                {
                    wbSelection.setWBSlider(whitebalanceValue);
                }
            });
        }

        /// <summary>
        /// Pans the zoomed preview so the region placed in the zoom mini-window sits in the middle
        /// of the pane. The region centre's offset from the mini-window centre, as a fraction of
        /// the mini-window, is multiplied by the crop size and the current scale.
        /// </summary>
        private void ShowRegion(double x, double y, double w, double h)
        {
            //間距比例以放大倍數來取得
            double halfTotalW = zoomSmallWindow.getTotalW() / 2;
            double halfTotalH = zoomSmallWindow.getTotalH() / 2;
            // halfRegionW and halfRegionH hold the region's centre point in mini-window
            // coordinates.
            double halfRegionW = x + w / 2;
            double halfRegionH = y + h / 2;
            // Uses the first ScaleTransform in the preview's group, which already includes fit,
            // fill and zoom scaling; m_zoomValue is only the fallback. Abs removes the mirror
            // sign.
            double finalRatio = m_zoomValue;
            TransformGroup tg2 = previewImage.RenderTransform as TransformGroup;
            for (int i = 0; tg2 != null && i < tg2.Children.Count; i++)
            {
                if (tg2.Children[i] is ScaleTransform)
                {
                    finalRatio = (tg2.Children[i] as ScaleTransform).ScaleX;
                    break;
                }
            }
            finalRatio = Math.Abs(finalRatio);

            // Example: mini-window 200 wide, region x 100 and w 50: centre 125, offset (100 - 125)
            // / 200 = -0.125; with cropRect width 1280 and scale 2.5 the preview moves by -400 px.
            double tranX = (halfTotalW - halfRegionW) / zoomSmallWindow.getTotalW() * cropRect.Width * finalRatio;
            double tranY = (halfTotalH - halfRegionH) / zoomSmallWindow.getTotalH() * cropRect.Height * finalRatio;

            TransformGroup tg = previewImage.RenderTransform as TransformGroup;
            // Updates the group's existing TranslateTransform in place, or appends a new one once
            // the last child is reached without finding one. A missing or empty group is left
            // unchanged.
            for (int i = 0; tg != null && i < tg.Children.Count; i++)
            {
                if (tg.Children[i] is TranslateTransform)
                {
                    (tg.Children[i] as TranslateTransform).X = tranX;
                    (tg.Children[i] as TranslateTransform).Y = tranY;

                    previewImage.RenderTransform = tg;
                    translationByZoomRegion = (TranslateTransform)tg.Children[i];
                    break;
                }
                else if (i == tg.Children.Count - 1)
                {
                    TranslateTransform translateT = new TranslateTransform();
                    translateT.X = tranX;
                    translateT.Y = tranY;
                    tg.Children.Add(translateT);
                    previewImage.RenderTransform = tg;
                    translationByZoomRegion = translateT;
                    break;
                }
            }
        }

        /// <summary>
        /// 依據使用者設定所獲得最佳視覺去背影像
        /// </summary>
        /// <returns></returns>
        public System.Drawing.Bitmap getEyeVisibleBitmap()
        {
            // Builds the frame as the user sees it, as a System.Drawing.Bitmap: clone, optional
            // resize, mirror, rotation, zoom crop and fill-screen crop, in that order.
            // AutoRotateTry uses it; any exception returns null.
            try
            {
                // Clone keeps the steps below from changing the live preview bitmap.
                WriteableBitmap writeBitmp = previewImage.Source.Clone() as WriteableBitmap;

                // For ICNetCameraIDocCamWebRTC, a displayed frame whose pixel size differs from
                // the format's WIDTH and HEIGHT is first resized to that size with bilinear
                // interpolation.
                if (nowUsingCamera is ICNetCameraIDocCamWebRTC)
                {
                    Dictionary<ICCamera.FormatKey, object> Format;
                    nowUsingCamera.getFormat(out Format);

                    int src_w = Convert.ToInt32(Format[ICCamera.FormatKey.WIDTH]);
                    int src_h = Convert.ToInt32(Format[ICCamera.FormatKey.HEIGHT]);

                    if (writeBitmp.PixelWidth != src_w || writeBitmp.PixelHeight != src_h)
                    {
                        writeBitmp = writeBitmp.Resize(src_w, src_h, WriteableBitmapExtensions.Interpolation.Bilinear);
                    }
                }

                // Horizontal mirroring flips top to bottom (FlipMode.Vertical) and Vertical flips
                // left to right, matching the ScaleY and ScaleX signs in
                // apply_rotate_and_zoom_factor.
                if (m_mirrorType != (int)MainCenterControl.MirrorType.None)
                {
                    if (m_mirrorType == (int)MainCenterControl.MirrorType.Horizontal)
                        writeBitmp = writeBitmp.Flip(WriteableBitmapExtensions.FlipMode.Vertical);
                    else if (m_mirrorType == (int)MainCenterControl.MirrorType.Vertical)
                        writeBitmp = writeBitmp.Flip(WriteableBitmapExtensions.FlipMode.Horizontal);
                    else if (m_mirrorType == (int)MainCenterControl.MirrorType.Both)
                    {
                        writeBitmp = writeBitmp.Flip(WriteableBitmapExtensions.FlipMode.Horizontal);
                        writeBitmp = writeBitmp.Flip(WriteableBitmapExtensions.FlipMode.Vertical);
                    }
                }

                if (m_angle != 0)
                {
                    // The angle is truncated to int; exactly 90, 270, 180 or -180 use a plain
                    // rotate, and any other angle goes through MISC.RotateFreeAndCropFill with 360
                    // minus the angle.
                    switch ((int)m_angle)
                    {
                        case 90:
                        case 270:
                        case 180:
                        case -180:
                            writeBitmp = ((WriteableBitmap)writeBitmp.Rotate((int)m_angle));
                            break;
                        default:
                            writeBitmp = MISC.RotateFreeAndCropFill(writeBitmp, 360 - (int)m_angle, false);
                            break;
                    }
                }

                // Crops to the zoom region, mapping mini-window coordinates to pixels. Example:
                // region (50, 25, 100, 75) in a 200 x 150 mini-window on a 1280 x 960 frame
                // becomes (320, 160, 640, 480).
                if (m_zoomValue != 1.0)
                {
                    double totalW = zoomSmallWindow.getTotalW();
                    double totalH = zoomSmallWindow.getTotalH();

                    Rect regionRect = zoomSmallWindow.getZoomRegion();

                    writeBitmp = writeBitmp.Crop(new Rect(
                                                regionRect.X / totalW * writeBitmp.PixelWidth,
                                                regionRect.Y / totalH * writeBitmp.PixelHeight,
                                                regionRect.Width / totalW * writeBitmp.PixelWidth,
                                                regionRect.Height / totalH * writeBitmp.PixelHeight
                                                ));
                }

                // Crops the centre to the pane's aspect ratio. Example: pane 1600 x 900 (1.78) and
                // frame 1280 x 960 (1.33): the pane is wider, so width stays 1280, height becomes
                // 1280 / 1.78 = 720, starting at y = 120.
                if (m_isFillScreen)
                {
                    float ofx2x_ratio = (float)outerContainer.ActualWidth / (float)outerContainer.ActualHeight;
                    float viewrate = (float)writeBitmp.PixelWidth / (float)writeBitmp.PixelHeight;

                    Rect reactCut;

                    double sx = 0;
                    double sy = 0;
                    if (ofx2x_ratio >= viewrate)// 新寬高比大於視窗寬高比
                    {
                        sx = writeBitmp.PixelWidth;
                        sy = writeBitmp.PixelWidth / ofx2x_ratio;

                        reactCut = new Rect(0, (writeBitmp.PixelHeight - sy) / 2, sx, sy);
                    }
                    else
                    {
                        sx = writeBitmp.PixelHeight * ofx2x_ratio;
                        sy = writeBitmp.PixelHeight;

                        reactCut = new Rect((writeBitmp.PixelWidth - sx) / 2, 0, sx, sy);
                    }

                    writeBitmp = writeBitmp.Crop(reactCut);
                }

                return ICImageConversion.BitmapSourceToBitmap(writeBitmp);
            }
            catch (Exception)
            {
                // Any failure, including a preview without a source, yields null, and
                // AutoRotateTry then stops.
                return null;
            }
        }

        /// <summary>
        /// Runs deskew detection on the visible frame, hands a nonzero angle to quickRotateUI, then
        /// rebuilds the transform.
        /// </summary>
        private void AutoRotateTry() //auto correct angle method here
        {
            System.Drawing.Bitmap autoCorrectBitmap = getEyeVisibleBitmap();
            if (autoCorrectBitmap == null) { return; }
            int improve_angle = 0;
            EmguCVKit.ICDeskewDetection.DeskewDetection(autoCorrectBitmap, out improve_angle); //and result angle what wantted correct
            if (improve_angle != 0)
            {
                quickRotateUI.setMoreAngle(improve_angle); //here set UI will call quickUI change angle method 
            }
            apply_rotate_and_zoom_factor();
        }

        /// <summary>
        /// Stores the mirror type and rebuilds the transform; the bitmap export reads the same
        /// field.
        /// </summary>
        private void do_MirrorChange(int mirrorType)
        {
            m_mirrorType = mirrorType;
            apply_rotate_and_zoom_factor();
        }

        /// <summary>
        /// Stores the angle and rebuilds the transform twice with changeAngle set. The rotate
        /// button is then marked active when the angle isn't a multiple of 360, and the rotate
        /// panel's auto-hide timer restarts.
        /// </summary>
        private void do_RotateChange(double rotateAngle)
        {
            m_angle = rotateAngle;
            changeAngle = true;
            apply_rotate_and_zoom_factor();
            apply_rotate_and_zoom_factor();
            changeAngle = false;

            if (m_angle % 360 != 0)
                quickMenu.rotate.IsAction = true;
            else
                quickMenu.rotate.IsAction = false;

            setAutoHideToolTimer(true, quickRotateUI);
        }

        /// <summary>
        /// Maps the grid name to displayGridMode and redraws. Ignored without a camera; an unknown
        /// name keeps the old mode but still redraws.
        /// </summary>
        private void do_ChangeGridType(string gridType)
        {
            if (nowUsingCamera != null)
            {
                if (gridType.ToString() == "none")
                    displayGridMode = 0;
                else if (gridType.ToString() == "horizontal")
                    displayGridMode = 1;
                else if (gridType.ToString() == "vertical")
                    displayGridMode = 2;
                else if (gridType.ToString() == "3x3")
                    displayGridMode = 3;
                else if (gridType.ToString() == "4x4")
                    displayGridMode = 4;
                else if (gridType.ToString() == "8x8")
                    displayGridMode = 5;
                else if (gridType.ToString() == "16x16")
                    displayGridMode = 6;

                redrawGrid();
            }
        }

        /// <summary>
        /// Sizes the overlay canvas to the pane and redraws it from scratch; clearing the children
        /// first keeps repeated calls from stacking old lines.
        /// </summary>
        private void redrawGrid()
        {
            surfaceCanvas.Width = outerContainer.ActualWidth;
            surfaceCanvas.Height = outerContainer.ActualHeight;
            surfaceCanvas.Children.Clear();

            if (displayGridMode == 0)
            {// none
            }
            else if (displayGridMode == 1)
            {// horizontal
                //black
                Line lineBlack = new Line();
                // A line across the middle of the canvas height.
                lineBlack.X1 = 0;
                lineBlack.Y1 = surfaceCanvas.Height / 2;
                lineBlack.X2 = surfaceCanvas.Width;
                lineBlack.Y2 = surfaceCanvas.Height / 2;
                lineBlack.Stroke = new SolidColorBrush(System.Windows.Media.Colors.Black);
                lineBlack.StrokeThickness = 2.0;

                //white
                Line lineWhite = new Line();
                lineWhite.X1 = 0;
                lineWhite.Y1 = surfaceCanvas.Height / 2;
                lineWhite.X2 = surfaceCanvas.Width;
                lineWhite.Y2 = surfaceCanvas.Height / 2;
                lineWhite.Stroke = new SolidColorBrush(System.Windows.Media.Colors.White);
                lineWhite.StrokeThickness = 1.0;

                // Each line is drawn twice, black 2 px and then white 1 px on top, so it stays
                // visible on both light and dark images.
                surfaceCanvas.Children.Add(lineBlack);
                surfaceCanvas.Children.Add(lineWhite);
            }
            else if (displayGridMode == 2)
            {// vertical
                //black
                Line lineBlack = new Line();
                // A line down the middle of the canvas width.
                lineBlack.X1 = surfaceCanvas.Width / 2;
                lineBlack.Y1 = 0;
                lineBlack.X2 = lineBlack.X1;
                lineBlack.Y2 = surfaceCanvas.Height;
                lineBlack.Stroke = new SolidColorBrush(System.Windows.Media.Colors.Black);
                lineBlack.StrokeThickness = 2.0;

                //white
                Line lineWhite = new Line();
                lineWhite.X1 = surfaceCanvas.Width / 2;
                lineWhite.Y1 = 0;
                lineWhite.X2 = lineWhite.X1;
                lineWhite.Y2 = surfaceCanvas.Height;
                lineWhite.Stroke = new SolidColorBrush(System.Windows.Media.Colors.White);
                lineWhite.StrokeThickness = 1.0;

                surfaceCanvas.Children.Add(lineBlack);
                surfaceCanvas.Children.Add(lineWhite);
            }
            else if (displayGridMode == 3)
            {// 3x3
                // Modes 3 to 6 delegate to drawGrid with 3, 4, 8 and 16 cells per side.
                drawGrid(3);
            }
            else if (displayGridMode == 4)
            {// 4x4
                drawGrid(4);
            }
            else if (displayGridMode == 5)
            {// 8x8
                drawGrid(8);
            }
            else if (displayGridMode == 6)
            {// 16x16
                drawGrid(16);
            }
        }

        /// <summary>
        /// Draws grid_num_row - 1 horizontal and as many vertical lines at equal spacing; 3 gives
        /// lines at 1/3 and 2/3 of each side. Every black line is added before any white one, so
        /// each white line renders on top.
        /// </summary>
        private void drawGrid(int grid_num_row)
        {
            for (int i = 1; i < grid_num_row; i++)
            {
                //black Horizontal
                Line lineBlack = new Line();
                lineBlack.X1 = 0;
                lineBlack.Y1 = surfaceCanvas.Height / grid_num_row * i;
                lineBlack.X2 = surfaceCanvas.Width;
                lineBlack.Y2 = lineBlack.Y1;
                lineBlack.Stroke = new SolidColorBrush(System.Windows.Media.Colors.Black);
                lineBlack.StrokeThickness = 2.0;

                surfaceCanvas.Children.Add(lineBlack);
            }

            //8x8  8 =>row
            int row = grid_num_row;

            // Vertical lines use the same spacing along the width.
            for (int i = 1; i < grid_num_row; i++)
            {
                //black vertical
                Line lineBlack = new Line();
                lineBlack.X1 = surfaceCanvas.Width / row * i;
                lineBlack.Y1 = 0;
                lineBlack.X2 = lineBlack.X1;
                lineBlack.Y2 = surfaceCanvas.Height;
                lineBlack.Stroke = new SolidColorBrush(System.Windows.Media.Colors.Black);
                lineBlack.StrokeThickness = 2.0;
                surfaceCanvas.Children.Add(lineBlack);
            }

            // White horizontal 1 px lines over the black ones.
            for (int i = 1; i < grid_num_row; i++)
            {
                //white Horizontal
                Line lineBlack = new Line();
                lineBlack.X1 = 0;
                lineBlack.Y1 = surfaceCanvas.Height / grid_num_row * i;
                lineBlack.X2 = surfaceCanvas.Width;
                lineBlack.Y2 = lineBlack.Y1;
                lineBlack.Stroke = new SolidColorBrush(System.Windows.Media.Colors.White);
                lineBlack.StrokeThickness = 1.0;

                surfaceCanvas.Children.Add(lineBlack);
            }

            // White vertical 1 px lines, added last.
            for (int i = 1; i < grid_num_row; i++)
            {
                //white vertical
                Line lineBlack = new Line();
                lineBlack.X1 = surfaceCanvas.Width / row * i;
                lineBlack.Y1 = 0;
                lineBlack.X2 = lineBlack.X1;
                lineBlack.Y2 = surfaceCanvas.Height;
                lineBlack.Stroke = new SolidColorBrush(System.Windows.Media.Colors.White);
                lineBlack.StrokeThickness = 1.0;
                surfaceCanvas.Children.Add(lineBlack);
            }
        }

        /// <summary>
        /// 監聽this參數"顯示"的改變
        /// 不顯示時移除串流觀察者
        /// </summary>
        private void SplitWindowControl_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // Stops frames when the pane's Visibility is not Visible; the observer is added back
            // by the camera, resolution and unfreeze paths, not here.
            if (Visibility != System.Windows.Visibility.Visible)
            {
                ICCameraStreamProxy.sharedProxy.removeStreamObserver(nowUsingCamera, cb_streamObserverEX);
            }
        }
        /// <summary>
        /// 更新接收焦距改變事件
        /// </summary>
        private void refreshFocusDistance(string notificationName, object sender, object userInfo)
        {
            // Ignored while loading; shows the device's focus distance on the slider.
            if (loadingCamera)
                return;
            Hashtable userInfoHash = (Hashtable)userInfo;
            ICCamera camera = userInfoHash["Camera"] as ICCamera;
            int focusDistance = Convert.ToInt32(userInfoHash["FocusValue"]);

            this.Dispatcher.InvokeAsync(() =>
            {
                if (null != nowUsingCamera && nowUsingCamera == camera)
                {
                    focusSelection.setFocusDistance(focusDistance);
                }
            });
        }
        /// <summary>
        /// 硬體對焦改變事件
        /// </summary>
        private void do_ChangeFocusDistance(int focusDistance)
        {
            // The slider's focus distance goes to the camera as a short.
            nowUsingCamera.setFocus((short)focusDistance);
        }
        /// <summary>
        /// 硬體對焦模式改變事件
        /// </summary>
        private void do_ChangeFocusType(int focusType)
        {
            // 0 sets single auto focus and 1 continuous; other values are ignored.
            if (focusType == 0)
            {
                nowUsingCamera.setAutoFocusMode(ICCamera.AutoFocusMode.SINGLE);
            }
            else if (focusType == 1)
            {
                nowUsingCamera.setAutoFocusMode(ICCamera.AutoFocusMode.CONTINUOUS);
            }
        }
        /// <summary>
        /// 硬體對焦鎖改變事件
        /// </summary>
        private void do_ChangeFocusLock(bool isLock)
        {
            // A locked slider means auto focus off.
            nowUsingCamera.setAutoFocus(!isLock);
        }
        /// <summary>
        /// 濾鏡改變事件
        /// </summary>
        /// <param name="filterType"></param>
        private void do_ChangeFilter(string filterType)
        {
            // Remembers the filter name even without a camera, then maps it to the camera's
            // FilterType. An unknown name leaves the camera's filter as it was.
            CameraFilterMode = filterType;
            if (nowUsingCamera != null)
            {
                if (CameraFilterMode.ToString() == "normal")
                {
                    nowUsingCamera.setFilter(ICCamera.FilterType.NORMAL);
                }
                else if (CameraFilterMode.ToString() == "bw")
                {
                    nowUsingCamera.setFilter(ICCamera.FilterType.BW);
                }
                else if (CameraFilterMode.ToString() == "invert_bw")
                {
                    nowUsingCamera.setFilter(ICCamera.FilterType.INVERTED_BW);
                }
                else if (CameraFilterMode.ToString() == "redOnBlack")
                {
                    nowUsingCamera.setFilter(ICCamera.FilterType.RED_ON_BLACK);
                }
                else if (CameraFilterMode.ToString() == "yellowOnBlack")
                {
                    nowUsingCamera.setFilter(ICCamera.FilterType.YELLOW_ON_BLACK);
                }
                else if (CameraFilterMode.ToString() == "yellowOnBlue")
                {
                    nowUsingCamera.setFilter(ICCamera.FilterType.YELLOW_ON_BLUE);
                }
                else if (CameraFilterMode.ToString() == "whiteOnBlue")
                {
                    nowUsingCamera.setFilter(ICCamera.FilterType.WHITE_ON_BLUE);
                }
                else if (CameraFilterMode.ToString() == "invert")
                {
                    nowUsingCamera.setFilter(ICCamera.FilterType.INVERT);
                }
                else if (CameraFilterMode.ToString() == "grayScale")
                {
                    nowUsingCamera.setFilter(ICCamera.FilterType.GRAY_SCALE);
                }
                else if (CameraFilterMode.ToString() == "sepia")
                {
                    nowUsingCamera.setFilter(ICCamera.FilterType.SEPIA);
                }
            }
        }

        /// <summary>
        /// 白平衡鎖改變事件
        /// </summary>
        private void do_WB_Lock(bool isLock)
        {
            // Locked means automatic white balance off; camera exceptions are swallowed.
            try
            {
                if (nowUsingCamera != null)
                {
                    nowUsingCamera.setAutoWhiteBalance(!isLock);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 白平衡改變事件
        /// </summary>
        private void do_WB_Change(int evVal)
        {
            // The slider value goes to the camera unchanged, as a short.
            nowUsingCamera.setWhiteBalance((short)evVal);
        }
        /// <summary>
        /// 自動曝光鎖改變事件
        /// </summary>
        private void do_ExposureLock(bool isEvLock)
        {
            // Locked means automatic exposure off.
            nowUsingCamera.setAutoExposure(!isEvLock);
        }
        /// <summary>
        /// 曝光改變事件
        /// </summary>
        private void do_ExposureChange(int evVal)
        {
            // Converts the slider value back to device units with the same midpoint offset that
            // refreshMenu and updateResolutionList_EX used to build the slider range, releasing
            // the lock checkbox first.
            short outMin; short outMax;
            nowUsingCamera.getExposure(out outMin, ICCamera.PropertyValueType.MIN);
            nowUsingCamera.getExposure(out outMax, ICCamera.PropertyValueType.MAX);

            int normalizedOffset = -((outMin + (outMax - outMin) / 2));

            exposureSelection.setEvLock(false);
            // Example: range -13..-1 gives offset 7, so slider value 2 becomes device value -5.
            nowUsingCamera.setExposure(((short)(evVal - normalizedOffset)));
        }
        /// <summary>
        /// 縮放改變事件
        /// </summary>
        private void do_ZoomChange(double zoomValue)
        {
            // Stores the zoom; at 1.0 the margin resets and the mini-window hides. Then the
            // mini-window text and transform are updated, the zoom button is marked and the zoom
            // panel's auto-hide restarts.
            m_zoomValue = zoomValue;
            if (m_zoomValue == 1.0)
            {
                previewImage.Margin = new Thickness(0);
                zoomSmallWindow.Visibility = System.Windows.Visibility.Collapsed;
            }
            zoomSmallWindow.setZoomText(m_zoomValue);
            apply_rotate_and_zoom_factor();
            if (zoomValue != 1.0)
                quickMenu.zoom.IsAction = true;
            else
                quickMenu.zoom.IsAction = false;

            setAutoHideToolTimer(true, quickZoomUI);
        }

        /// <summary>
        /// Always replaces the target and stops any running timer. A new 3-second timer starts only
        /// when enabling, the panel is Visible and no camera is loading, so passing false cancels a
        /// pending auto-hide.
        /// </summary>
        private void setAutoHideToolTimer(bool toEnable, UserControl userControl)
        {
            hideControl = userControl;
            if (autoHideToolTimer != null)
            {
                autoHideToolTimer.Stop();
                autoHideToolTimer = null;
            }

            // (byte)Visibility == 0 tests for Visible.
            if (toEnable && (byte)userControl.Visibility == 0 && !loadingCamera)
            {
                autoHideToolTimer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Render);
                autoHideToolTimer.Tick += new EventHandler(AutoHideToolTimer_Tick);
                autoHideToolTimer.Interval = new TimeSpan(0, 0, 3);
                autoHideToolTimer.Start();
            }
        }

        /// <summary>
        /// Stops its own timer, then closes the panel through the matching quick-menu click handler
        /// so the button state follows; a panel that is already hidden is left alone.
        /// </summary>
        private void AutoHideToolTimer_Tick(object sender, EventArgs e)
        {
            (sender as System.Windows.Threading.DispatcherTimer).Stop();
            if (hideControl != null && hideControl.Visibility == Visibility.Visible)
            {
                if (hideControl == quickRotateUI)
                {
                    quickMenu.rotate_Click(null, null);
                }
                if (hideControl == quickZoomUI)
                {
                    quickMenu.zoom_Click(null, null);
                }
                if (hideControl == quickKeystoneUI) {
                    quickMenu.keystone_Click(null, null);
                }
            }
        }

        /// <summary>
        /// Rebuilds the preview's RenderTransform from the mirror, angle, fill and zoom state and
        /// refreshes the zoom mini-window's size. It runs after every frame and every user change,
        /// and does nothing until the preview has a measured size.
        /// </summary>
        private void apply_rotate_and_zoom_factor()
        {
            if (previewImage.ActualWidth == 0 || previewImage.ActualHeight == 0)
                return;

            // Starts as the unrotated preview size; the rotated inner rectangle below replaces it.
            cropRect = new System.Windows.Rect(0, 0, (float)previewImage.ActualWidth, (float)previewImage.ActualHeight);

            // Unmirrored and unrotated: clears the clip and scales the preview to cover the pane.
            // Example: pane 1600 x 900 and preview 1280 x 960, the pane is wider, so the scale is
            // 1600 / 1280 = 1.25 and the image becomes 1600 x 1200, overflowing top and bottom.
            if (m_mirrorType == (int)MainCenterControl.MirrorType.None && m_angle % 360 == 0)
            {
                container.Clip = null;
                previewImage.RenderTransform = null;

                if (m_isFillScreen)
                {
                    double scalerate0 = 1;
                    float ofx2x_ratio0 = (float)outerContainer.ActualWidth / (float)outerContainer.ActualHeight;
                    float viewrate0 = (float)previewImage.ActualWidth / (float)previewImage.ActualHeight;
                    if (ofx2x_ratio0 >= viewrate0)
                    {
                        scalerate0 = outerContainer.ActualWidth / previewImage.ActualWidth;
                    }
                    else
                    {
                        scalerate0 = outerContainer.ActualHeight / previewImage.ActualHeight;
                    }

                    previewImage.RenderTransformOrigin = new Point(0.5, 0.5);

                    ScaleTransform newScale = new ScaleTransform();
                    newScale.ScaleX *= scalerate0;
                    newScale.ScaleY *= scalerate0;

                    TransformGroup tg0 = new TransformGroup();
                    tg0.Children.Add(newScale);

                    previewImage.RenderTransform = tg0;
                }

                // At zoom 1 the mini-window gets the unrotated preview size.
                if (m_zoomValue == 1.0)
                {
                    zoomSmallWindow.setVisibleWidthHeight(cropRect.Width, cropRect.Height);
                }
            }

            // Scale and rotation both act around the image centre.
            previewImage.RenderTransformOrigin = new Point(0.5, 0.5);
            ScaleTransform tempTransForm = new ScaleTransform();
            tempTransForm.ScaleX = 1;
            tempTransForm.ScaleY = 1;

            // Mirror signs: Horizontal negates ScaleY, Vertical negates ScaleX, Both negates both.
            if (m_mirrorType == (int)MainCenterControl.MirrorType.None)
            {
                tempTransForm.ScaleX *= 1;
                tempTransForm.ScaleY *= 1;
            }
            else if (m_mirrorType == (int)MainCenterControl.MirrorType.Horizontal)
            {
                tempTransForm.ScaleX *= 1;
                tempTransForm.ScaleY *= -1;
            }
            else if (m_mirrorType == (int)MainCenterControl.MirrorType.Vertical)
            {
                tempTransForm.ScaleX *= -1;
                tempTransForm.ScaleY *= 1;
            }
            else if (m_mirrorType == (int)MainCenterControl.MirrorType.Both)
            {
                tempTransForm.ScaleX *= -1;
                tempTransForm.ScaleY *= -1;
            }

            // Rotation by m_angle degrees, applied after the scale in the group below.
            RotateTransform tempRotate = new RotateTransform();
            tempRotate.Angle = m_angle;


            Rect old_innerBiggestRect;

            // old_innerBiggestRect comes from the size recorded at angle 0 and is read only when
            // fill-screen is off while the angle is changing.
            Rect outRect = new Rect(0, 0, (float)tmp_angle0_actualW, (float)tmp_angle0_actualH);
            old_innerBiggestRect = MathAPI.BiggestInnerRectAfterRotate_method2_f(outRect, m_angle - 180);
            //note here, must use actualW & H doing cropRect Calculate
            cropRect = MathAPI.BiggestInnerRectAfterRotate_method2_f(new Rect(0, 0, (float)previewImage.ActualWidth, (float)previewImage.ActualHeight), m_angle - 180);

            // Comparing the pane's aspect with the crop's decides which side is fitted.
            float ofx2x_ratio = (float)outerContainer.ActualWidth / (float)outerContainer.ActualHeight;
            float viewrate = (float)cropRect.Width / (float)cropRect.Height;

            float scalerate = 1;
            // Fits the crop to the container: by container height when the pane is relatively
            // wider, otherwise by preview width. Example without rotation: crop 1280 x 960, pane
            // 1600 x 900, container height 900 gives 900 / 960 = 0.9375 and a 1200 x 900 image.
            if (ofx2x_ratio >= viewrate)
            {
                double scale = container.ActualHeight; // 縮放比例，適應新高度
                scalerate = (float)(scale / cropRect.Height);
                tempTransForm.ScaleX *= scalerate;
                tempTransForm.ScaleY *= scalerate;
            }
            else
            {
                double scale = previewImage.ActualWidth; // 縮放比例，適應新寬度
                scalerate = (float)(scale / cropRect.Width);
                tempTransForm.ScaleX *= scalerate;
                tempTransForm.ScaleY *= scalerate;
            }


            RectangleGeometry newBackcoverFrame = new RectangleGeometry();

            // Scaled crop size and the margins that centre it; the magnitude of ScaleX serves for
            // both axes because both were scaled by the same factor.
            double scaled_cropRect_Width = Math.Abs(tempTransForm.ScaleX) * cropRect.Width;
            double scaled_cropRect_Height = Math.Abs(tempTransForm.ScaleX) * cropRect.Height;
            double scaled_cropRect_Width_margin = (container.ActualWidth - scaled_cropRect_Width) / 2;
            double scaled_cropRect_Height_margin = (container.ActualHeight - scaled_cropRect_Height) / 2;

            newBackcoverFrame.Rect = new Rect(scaled_cropRect_Width_margin, scaled_cropRect_Height_margin, scaled_cropRect_Width, scaled_cropRect_Height);

            // Fill-screen is set on each pass, so the clip below is cleared and the fill scaling
            // runs.
            m_isFillScreen = true;
            if (m_isFillScreen == false)
            {
                container.Clip = newBackcoverFrame;
            }
            else
            {
                container.Clip = null;
            }


            if (m_isFillScreen == false && changeAngle == true)
            {
                Width = old_innerBiggestRect.Width;
                Height = old_innerBiggestRect.Height;
            }

            if (m_isFillScreen)
            {
                // Stretches the fitted crop to cover the pane. Continuing the example: 1600 / 1200
                // = 1.333, so the total scale is 0.9375 x 1.333 = 1.25, the same as the unrotated
                // fill.
                double scalerate_to_window = 1;
                if (ofx2x_ratio >= viewrate)
                {
                    scalerate_to_window = outerContainer.ActualWidth / scaled_cropRect_Width;
                }
                else
                {
                    scalerate_to_window = outerContainer.ActualHeight / scaled_cropRect_Height;
                }
                tempTransForm.ScaleX *= scalerate_to_window;
                tempTransForm.ScaleY *= scalerate_to_window;
            }

            // Zoom multiplies on top of the fit and fill factors.
            tempTransForm.ScaleX *= m_zoomValue;
            tempTransForm.ScaleY *= m_zoomValue;

            // Order matters: the scale with its mirror signs comes first, then rotation about the
            // centre.
            TransformGroup tg = new TransformGroup();
            tg.Children.Add(tempTransForm);
            tg.Children.Add(tempRotate);

            previewImage.RenderTransform = tg;

            // The mini-window gets the pane's own size here.
            zoomSmallWindow.setVisibleWidthHeight(ActualWidth, ActualHeight);
            // ClipToBounds hides the overflow that fill-screen and zoom create.
            container.ClipToBounds = true;
        }

        /// <summary>
        /// 讀取相機畫面
        /// </summary>
        /// <param name="camera"></param>
        /// <param name="pBitmap"></param>
        private unsafe void update_ucCameraModeImageEX(ICCamera camera, IntPtr pBitmap, int camImgSrcSize, int frameVideoWidth = 0, int frameVideoHeight = 0)
        {
            // Stream callback with a BGRA frame pointer, its byte count and the frame size. The
            // work runs synchronously on the UI thread, and frames that arrive while one is being
            // processed are dropped.
            if (isProcessing)
            {
                return;
            }
            this.Dispatcher.Invoke(new Action<int, int, int>((m_frameWidth, m_frameHeight, m_camImgSrcSize) =>
            {
                try
                {
                    // Each frame also asks MainCenterControl to keep the system awake; failures
                    // there don't stop the frame.
                    MainCenterControl.sharedSingleInstance.PreventSystemSleep();
                }
                catch (Exception) { }

                try
                {
                    // Nothing is drawn until do_ChangeResolution has stored a nonzero video size.
                    if (m_videoWidth > 0 && m_videoHeight > 0)
                    {
                        isProcessing = true;
                        lock (mainImageUpdateLockObj) //只有一個camera!!
                        {
                            // The bitmap is reallocated when the frame size changes, and also
                            // whenever the byte count isn't exactly 4 x width x height.
                            if (previewClone == null || previewClone.PixelWidth != m_frameWidth
                                || previewClone.PixelHeight != m_frameHeight || camImgSrcSize != 4 * m_frameWidth * m_frameHeight)
                            {
                                previewClone = new WriteableBitmap(m_frameWidth, m_frameHeight, 96, 96, PixelFormats.Pbgra32, null);
                                dirtyRect = new Int32Rect(0, 0, m_frameWidth, m_frameHeight);
                            }

                            // The scratch buffer changes only when 4 x width x height changes; the
                            // old pinned handle is freed first, so only one buffer stays pinned.
                            if (cameraFrame == null || cameraFrame.Length != 4 * m_frameWidth * m_frameHeight)
                            {
                                if (cameraFrameHandle.IsAllocated)
                                    cameraFrameHandle.Free();
                                cameraFrame = new byte[4 * m_frameWidth * m_frameHeight];
                                cameraFrameHandle = GCHandle.Alloc(cameraFrame, GCHandleType.Pinned);
                                cameraFramePtr = cameraFrameHandle.AddrOfPinnedObject();
                            }

                            // With the normal filter the camera's own buffer is copied; any other
                            // filter writes into cameraFrame, and that buffer is copied instead.
                            IntPtr pBitmapResult = pBitmap;
                            if (filterSelection.getFilter().ToString() == "normal")
                            {
                                pBitmapResult = pBitmap;
                            }
                            else
                            {
                                string filterType = filterSelection.getFilter().ToString();
                                byte* ptrPvtBmp = (byte*)pBitmap;
                                byte* ptrResult = (byte*)cameraFramePtr;
                                byte zippedValue;

                                // The loops walk camImgSrcSize bytes as 4-byte BGRA pixels;
                                // luminance is 0.114 B + 0.587 G + 0.299 R. Alpha bytes of
                                // cameraFrame are not written.
                                int pvtLen = camImgSrcSize;
                                if (filterType == "bw")
                                {
                                    // Threshold: luminance above 127 becomes white, else black.
                                    // Example: B 200, G 100, R 50 gives 22.8 + 58.7 + 14.95 = 96
                                    // after truncation, so black.
                                    for (int i = 0; i < pvtLen; i += 4)
                                    {
                                        zippedValue = (byte)(((ptrPvtBmp)[i] * 0.114) + (ptrPvtBmp + i)[1] * .587 + (ptrPvtBmp + i)[2] * .299);
                                        zippedValue = (byte)(zippedValue > 127 ? 255 : 0);
                                        (ptrResult)[i] = zippedValue;
                                        (ptrResult + i)[1] = zippedValue;
                                        (ptrResult + i)[2] = zippedValue;
                                    }
                                }
                                else if (filterType == "invert_bw")
                                {
                                    // Inverse threshold: luminance below 127 becomes white, so the
                                    // example pixel with luminance 96 turns white.
                                    for (int i = 0; i < pvtLen; i += 4)
                                    {
                                        zippedValue = (byte)(((ptrPvtBmp)[i] * 0.114) + (ptrPvtBmp + i)[1] * .587 + (ptrPvtBmp + i)[2] * .299);
                                        zippedValue = (byte)(zippedValue < 127 ? 255 : 0);
                                        (ptrResult)[i] = zippedValue;
                                        (ptrResult + i)[1] = zippedValue;
                                        (ptrResult + i)[2] = zippedValue;
                                    }
                                }
                                else if (filterType == "invert")
                                {
                                    // Inverts B, G and R byte by byte and skips every fourth
                                    // (alpha) byte; 200 becomes 55.
                                    for (int i = 0; i < pvtLen; i += 1)
                                    {
                                        if (i % 4 == 3)
                                            continue;
                                        (ptrResult)[i] = (byte)(255 - (ptrPvtBmp)[i]);
                                    }
                                }
                                else if (filterType == "grayScale")
                                {
                                    // Writes the luminance into all three colour bytes.
                                    for (int i = 0; i < pvtLen; i += 4)
                                    {
                                        zippedValue = (byte)(((ptrPvtBmp)[i] * 0.114) + (ptrPvtBmp + i)[1] * .587 + (ptrPvtBmp + i)[2] * .299);
                                        (ptrResult)[i] = zippedValue;
                                        (ptrResult + i)[1] = zippedValue;
                                        (ptrResult + i)[2] = zippedValue;
                                    }
                                }
                                else if (filterType == "whiteOnBlue")
                                {
                                    // B is fixed at 255 and G = R = the bitwise complement of the
                                    // luminance: luminance 200 gives 55, luminance 30 gives 225.
                                    for (int i = 0; i < pvtLen; i += 4)
                                    {
                                        zippedValue = (byte)(((ptrPvtBmp)[i] * 0.114) + (ptrPvtBmp + i)[1] * .587 + (ptrPvtBmp + i)[2] * .299);
                                        zippedValue = (byte)~(Math.Min((int)zippedValue, 255));
                                        (ptrResult)[i] = (byte)255;
                                        (ptrResult + i)[1] = zippedValue;
                                        (ptrResult + i)[2] = zippedValue;
                                    }
                                }
                                else if (filterType == "yellowOnBlue")
                                {
                                    // G and R take the complement of luminance plus 30, capped at
                                    // 255, with B fixed at 90. Example: luminance 100 gives ~130 =
                                    // 125; luminance 225 or more gives 0.
                                    for (int i = 0; i < pvtLen; i += 4)
                                    {
                                        zippedValue = (byte)(((ptrPvtBmp)[i] * 0.114) + (ptrPvtBmp + i)[1] * .587 + (ptrPvtBmp + i)[2] * .299);
                                        zippedValue = (byte)~((Math.Min(zippedValue + 30, 255)));
                                        (ptrResult)[i] = (byte)90;
                                        (ptrResult + i)[1] = zippedValue;
                                        (ptrResult + i)[2] = zippedValue;
                                    }
                                }
                                else if (filterType == "yellowOnBlack")
                                {
                                    // Same G and R formula as yellowOnBlue, with B fixed at 0.
                                    for (int i = 0; i < pvtLen; i += 4)
                                    {
                                        zippedValue = (byte)(((ptrPvtBmp)[i] * 0.114) + (ptrPvtBmp + i)[1] * .587 + (ptrPvtBmp + i)[2] * .299);
                                        zippedValue = (byte)~((Math.Min(zippedValue + 30, 255)));
                                        (ptrResult)[i] = (byte)0;
                                        (ptrResult + i)[1] = zippedValue;
                                        (ptrResult + i)[2] = zippedValue;
                                    }
                                }
                                else if (filterType == "redOnBlack")
                                {
                                    // Only R carries the complement of luminance plus 90, capped
                                    // at 255; B and G are 0. Example: luminance 100 gives ~190 =
                                    // 65; luminance 165 or more gives 0.
                                    for (int i = 0; i < pvtLen; i += 4)
                                    {
                                        zippedValue = (byte)(((ptrPvtBmp)[i] * 0.114) + (ptrPvtBmp + i)[1] * .587 + (ptrPvtBmp + i)[2] * .299);
                                        zippedValue = (byte)~((Math.Min(zippedValue + 90, 255)));
                                        (ptrResult)[i] = (byte)0;
                                        (ptrResult + i)[1] = (byte)0;
                                        (ptrResult + i)[2] = zippedValue;
                                    }
                                }
                                else if (filterType == "sepia")
                                {
                                    // Sepia matrix per channel, each result capped at 255.
                                    // Example: white 255/255/255 gives B = 255 x 0.937 = 238, with
                                    // G and R capped at 255.
                                    for (int i = 0; i < pvtLen; i += 4)
                                    {
                                        byte Blue = (ptrPvtBmp)[i];
                                        byte Green = (ptrPvtBmp + i)[1];
                                        byte Red = (ptrPvtBmp + i)[2];

                                        (ptrResult)[i] = (byte)Math.Min((Blue * 0.131) + (Green * 0.534) + (Red * 0.272), 255);
                                        (ptrResult + i)[1] = (byte)Math.Min((Blue * 0.168) + (Green * 0.686) + (Red * 0.349), 255);
                                        (ptrResult + i)[2] = (byte)Math.Min((Blue * 0.189) + (Green * 0.769) + (Red * 0.393), 255);
                                    }
                                }
                                // From here the copy reads the filtered buffer.
                                pBitmapResult = cameraFramePtr;
                            }

                            // Copies rows in reverse order, source row 0 into the last bitmap row,
                            // flipping the image top to bottom. Each copy is BackBufferStride
                            // bytes, which for Pbgra32 is 4 x width, the same row length as the
                            // source.
                            if (previewClone.PixelWidth == m_frameWidth && previewClone.PixelHeight == m_frameHeight)
                            {
                                try
                                {
                                    byte* ptrKnetBmp = (byte*)pBitmapResult;
                                    byte* ptrDestBmp = (byte*)previewClone.BackBuffer;

                                    int height = (int)previewClone.Height;
                                    for (int j = 0; j < previewClone.Height; j++)
                                        CopyMemory(
                                            (IntPtr)(ptrDestBmp + (height - 1 - j) * previewClone.BackBufferStride),
                                            (IntPtr)(ptrKnetBmp + j * previewClone.BackBufferStride),
                                            previewClone.BackBufferStride);
                                }
                                catch (Exception) { }
                            }

                            // Marks the whole bitmap dirty so WPF redraws it.
                            previewClone.Lock();
                            previewClone.AddDirtyRect(dirtyRect);
                            previewClone.Unlock();

                            // The source is reassigned only when previewClone was replaced.
                            if (previewImage.Source != previewClone)
                                previewImage.Source = previewClone;

                            // Records the unrotated preview size for apply_rotate_and_zoom_factor.
                            if (m_angle % 360 == 0 && previewImage.ActualWidth != 0 && previewImage.ActualHeight != 0)
                            {
                                tmp_angle0_actualW = previewImage.ActualWidth;
                                tmp_angle0_actualH = previewImage.ActualHeight;
                            }
                        }


                        // The transform is rebuilt after every frame, so a new frame size takes
                        // effect at once.
                        apply_rotate_and_zoom_factor();

                        isProcessing = false;
                    }
                }
                catch (Exception)
                {
                    // On error the bitmap is dropped so the next frame allocates a fresh one, and
                    // the busy flag is cleared so later frames aren't blocked.
                    previewClone = null;
                    isProcessing = false;
                }

            }), frameVideoWidth, frameVideoHeight, camImgSrcSize);
        }
        /// <summary>
        /// 接收解析度更改事件
        /// </summary>
        /// <returns></returns>
        private async void do_ChangeResolution(object targetResolution)
        {
            // Switches the current camera to the format whose MODEL string equals
            // targetResolution, stopping and restarting the stream around the change, and posts
            // CAMERA_RESOLUTION_CHANGE when the size differs from the stored one. Does nothing
            // while the pane is hidden or without a camera.
            if (this.Visibility != System.Windows.Visibility.Visible)
                return;
            int targetResolutionWidth = 0;
            int targetResolutionHeight = 0;
            if (nowUsingCamera != null)
            {
                // Because the lambda is async, Invoke returns when it finishes or reaches its
                // first await, whichever comes first.
                this.Dispatcher.Invoke(new Action(async () =>
                {
                    // Waits while another change is in progress, polling every 100 ms.
                    while (resolutionChanging)
                    {
                        await Task.Delay(100);
                    }
                    resolutionChanging = true;

                    // The preview is cleared and the stream stopped before the format changes; the
                    // observer is added back only when a format matches.
                    previewImage.Source = null;
                    ICCameraStreamProxy.sharedProxy.removeStreamObserver(nowUsingCamera, cb_streamObserverEX);

                    #region firmware_111_set_IDocCam_ResolutionBefore_bugFix
                    if (nowUsingCamera is ICNetCameraIDocCam)
                    {
                        string firmwareVersionVal = "";
                        nowUsingCamera.getFirmwareVersion(out firmwareVersionVal);
                    }
                    #endregion

                    // Remembers whether exposure was locked and turns auto exposure on for the
                    // switch; if it was locked, RollbackEvLockTimer_Tick turns it off again one
                    // second later.
                    bool rollbackEvStatus = false;
                    if ((bool)exposureSelection.isEvLock.IsChecked)
                        rollbackEvStatus = true;

                    nowUsingCamera.setAutoExposure(true);

                    List<Dictionary<ICCamera.FormatKey, object>> supportedFormat = nowUsingCamera.supportedFormats(false);
                    for (int i = 0; i < supportedFormat.Count; i++)
                    {
                        // Matches by MODEL string; the first match wins and stops the loop. With
                        // no match the stream stays stopped.
                        if ((targetResolution as string == supportedFormat[i][ICCamera.FormatKey.MODEL].ToString()))
                        {
                            targetResolutionWidth = int.Parse(supportedFormat[i][ICCamera.FormatKey.WIDTH].ToString());
                            targetResolutionHeight = int.Parse(supportedFormat[i][ICCamera.FormatKey.HEIGHT].ToString());
                            if (nowUsingCamera != null)
                            {
                                nowUsingCamera.setFormat(supportedFormat[i]);
                            }
                            ICCameraStreamProxy.sharedProxy.addStreamObserver(nowUsingCamera, cb_streamObserverEX, true);

                            break;
                        }
                    }

                    if (rollbackEvStatus)
                    {
                        DispatcherTimer rollbackEvLockTimer = new DispatcherTimer();
                        rollbackEvLockTimer.Tick += RollbackEvLockTimer_Tick;
                        rollbackEvLockTimer.Interval = TimeSpan.FromSeconds(1);
                        rollbackEvLockTimer.Start();
                    }
                    resolutionChanging = false;
                }));

                // Compares the matched size with the stored video size and tells other listeners
                // when it changed; the stored size then gates drawing in
                // update_ucCameraModeImageEX.
                if (targetResolutionWidth != m_videoWidth || targetResolutionHeight != m_videoHeight)
                {
                    Hashtable hash = new Hashtable() { { "Camera", nowUsingCamera }, { "Resolution", string.Format("{0}x{1}", targetResolutionWidth, targetResolutionHeight) } };
                    NSNotificationCenter.defaultCenter.postNotification("CAMERA_RESOLUTION_CHANGE", this, hash);
                }
                m_videoWidth = (uint)targetResolutionWidth;
                m_videoHeight = (uint)targetResolutionHeight;
            }
        }

        /// <summary>
        /// One-shot: stops itself and restores the exposure lock by turning auto exposure off.
        /// </summary>
        private void RollbackEvLockTimer_Tick(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();
            nowUsingCamera.setAutoExposure(false);
        }

        /// <summary>
        /// 接收切換攝影機事件
        /// </summary>
        /// <param name="camera"></param>
        /// <returns></returns>
        private void do_SwitchDevice(ICCamera camera)
        {
            // Called when a camera is picked in cameraSelection. Sets up network login and pairing
            // hooks and returns if the current camera is picked again, except ICNetCameraIDocCam
            // and ICNetCameraIDocCamWebRTC. Otherwise it sets loadingCamera, reloads through
            // updateResolutionList_EX and posts the camera's focus mode as a focus notification.
            if (this.Visibility != System.Windows.Visibility.Visible)
                return;
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                // Network cameras get the relogin hook and, with KeepCameraSetting on, the saved
                // user and pwd entries; a missing entry throws and is swallowed.
                if (camera is ICNetCamera)
                {
                    (refMainWindow as MainWindow).netCameraLogin.relogin_netCamera = new NetCameraLogin.dele_relogin_netCamera(relogin_updateResolutionList);
                    Dictionary<string, string> savedConfigShort = SettingConfig.loadCameraConfigInFile(camera.GetType().Name);
                    try
                    {
                        //Wifi pair setting 
                        if (MainWindow.settingPage.getConfigs()["KeepCameraSetting"] == "True")
                        {
                            (camera as ICNetCamera).NetDeviceAccount = savedConfigShort["user"];
                            (camera as ICNetCamera).NetDevicePassword = savedConfigShort["pwd"];
                        }
                    }
                    catch { }

                    // The pairing hooks attach to nowUsingCamera, still the camera being left at
                    // this point, when it is an ICNetCameraIDocCam.
                    if (nowUsingCamera is ICNetCameraIDocCam)
                    {
                        ((ICNetCameraIDocCam)nowUsingCamera).pairSuccess = new ICNetCameraIDocCam.delePairSuccess((refMainWindow as MainWindow).savePairSuccess);
                        cameraSelection.ToPair_iDocCam = new CameraSelectionControl.deleToPair_iDocCam((refMainWindow as MainWindow).do_Pair_iDocCam);
                        cameraSelection.ToUnpair_iDocCam = new CameraSelectionControl.deleToUnpair_iDocCam((refMainWindow as MainWindow).do_Unpair_iDocCam);
                    }
                }

                try
                {
                    // Shows the pair status of a chosen ICNetCameraIDocCam by looking up its UUID
                    // in MainWindow.pairDevice.
                    if (camera is ICNetCameraIDocCam)
                    {
                        if ((refMainWindow as MainWindow).pairDevice.ContainsKey(((ICCamera)(camera as ICNetCameraIDocCam)).UUID))
                        {
                            cameraSelection.noAction_change_iDocCam_Pair_Status(true);
                        }
                        else
                        {
                            cameraSelection.noAction_change_iDocCam_Pair_Status(false);
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Re-picking the current camera does nothing, except for the two
                // ICNetCameraIDocCam types, which reload.
                if (!(nowUsingCamera is ICNetCameraIDocCam) &&
                    !(nowUsingCamera is ICNetCameraIDocCamWebRTC) &&
                    nowUsingCamera == camera)
                {
                    return;
                }

                // Leaving an ICNetCameraIDocCamWebRTC resets the freeze state first.
                if (nowUsingCamera is ICNetCameraIDocCamWebRTC)
                {
                    resetUItoNonFreeze();
                }

                // Holds off the loading-gated notification handlers until the timer started in
                // updateResolutionList_EX clears it.
                loadingCamera = true;

                cameraSelection.Visibility = Visibility.Collapsed;

                try
                {
                    // When logging is on, posts a Logger notification with the thread id and the
                    // camera's model and PID.
                    if (ICLog.IsSupportedLog)
                    {
                        Hashtable logInfo = new Hashtable() {
                            { "0", System.Threading.Thread.CurrentThread.ManagedThreadId },
                            { "1", string.Format("splitWindowControl do_SwitchDevice ({0}, {1})", camera.Model.ToString(), camera.PID.ToString()) }
                        };
                        NSNotificationCenter.defaultCenter.postNotification("Logger", this, logInfo);
                    }
                }
                catch (Exception)
                {
                }

                #region do inquire off focus type fixed
                // Loads the selected camera with defaults reset.
                if (Visibility == Visibility.Visible)
                {
                    updateResolutionList_EX(true);
                }

                // Starts as a value that is neither mode; only SINGLE or CONTINUOUS leads to a
                // notification, which hardwareAFS_AFC_Swicth turns into the focus UI mode.
                ICCamera.AutoFocusMode focusType = unchecked((ICCamera.AutoFocusMode)(-1));

                camera.getAutoFocusMode(out focusType);
                if (focusType == ICCamera.AutoFocusMode.SINGLE)
                {
                    Hashtable userInfoSingle = new Hashtable();
                    userInfoSingle.Add("Camera", camera);
                    NSNotificationCenter.defaultCenter.postNotification("DeviceSingleFocus", this, userInfoSingle);
                }
                else if (focusType == ICCamera.AutoFocusMode.CONTINUOUS)
                {
                    Hashtable userInfoContinuous = new Hashtable();
                    userInfoContinuous.Add("Camera", camera);
                    NSNotificationCenter.defaultCenter.postNotification("DeviceContinuousFocus", this, userInfoContinuous);
                }
                #endregion
                // The pair status control is hidden when MainWindow reports isWin7.
                if ((refMainWindow as MainWindow).isWin7)
                {
                    cameraSelection.iDocCam_Pair_Status.Visibility = Visibility.Collapsed;
                }
            });
        }

        /// <summary>
        /// Reloads the current selection without resetting zoom, rotation, filter or resolution
        /// defaults.
        /// </summary>
        private async void updateResolutionList()
        {
            updateResolutionList_EX(false);
        }

        /// <summary>
        /// Used after a network login: reloads with defaults, waits 2 seconds, then applies the
        /// ICNetCameraIDocCam default resolution.
        /// </summary>
        private async void relogin_updateResolutionList()
        {
            updateResolutionList_EX(true);
            await Task.Delay(2000); //pending some seconds wait ui well-formed.. then call set
            set_iDocCam_Resolution();
        }

        /// <summary>
        /// Makes the camera selected in cameraSelection the current one and prepares it: stops the
        /// old stream, sets icon and menus, starts the stream or chooses a resolution, waits for
        /// the preview to get a size and fills the slider ranges. It ends by starting a 2-second
        /// timer whose tick loads saved settings and clears loadingCamera. resetDefault also resets
        /// zoom, rotation, filter, resolution and white-balance lock.
        /// </summary>
        public async void updateResolutionList_EX(bool resetDefault = true)
        {
            try
            {
                loadingCamera = true;
                CameraSelectionControl caller = cameraSelection;
                caller.owner = this;
                if (caller.getCameraList().SelectedItem == null || caller.getCameraList().SelectedItem as ICCamera != nowUsingCamera || caller.getCameraList().SelectedItem != null)
                {
                    // The old stream is stopped and the preview cleared before switching.
                    if (nowUsingCamera != null)
                    {
                        ICCameraStreamProxy.sharedProxy.removeStreamObserver(nowUsingCamera, cb_streamObserverEX);
                        previewImage.Source = null;
                        previewImage.InvalidateVisual();
                    }
                    nowUsingCamera = caller.getCameraList().SelectedItem as ICCamera;

                    // With nothing selected it returns before any setup.
                    if (nowUsingCamera == null)
                        return;

                    VICameraKit.VICameraProxy.SharedProxy.SetDeviceButtonLock(nowUsingCamera);

                    if (nowUsingCamera != null)
                    {
                        refreshUI_isCameraConnected(true);

                        // Starts from defaults: AF mode switch off, zoom range 1 to 20,
                        // white-balance and exposure menus off; the type checks below and
                        // resetUItoNonFreeze switch them back on.
                        focusSelection.setEnable_AFSAFC(false);
                        quickZoomUI.setMinMax(1, 20);
                        menuTool.wbMenu.IsEnabled = false;
                        menuTool.exposureMenu.IsEnabled = false;

                        if (resetDefault)
                        {
                            //zoom slider 重置
                            quickZoomUI.setSlider_value(1);
                            //rotate重置
                            quickRotateUI.resetBtn_Click(null, null);
                            //掃描模式重置
                            filterSelection.resetFilterToNormal();
                        }

                        resetUItoNonFreeze();

                        #region camera category icon
                        // Chooses the icon by type; ICCameraV4KPro, ICCameraTotem120 and
                        // ICCameraDoCam also enable the AF mode switch. The else-if order decides
                        // which branch a type matching several checks takes.
                        if (nowUsingCamera is ICCameraP2V)
                        {
                            menuTool.cameraIcon.Source = cam_p2v;
                        }
                        else if (nowUsingCamera is ICCameraP2VR)
                        {
                            menuTool.cameraIcon.Source = cam_p2v;
                        }
                        else if (nowUsingCamera is ICCameraP2VUltra)
                        {
                            menuTool.cameraIcon.Source = cam_p2v_ultra;
                        }
                        else if (nowUsingCamera is ICCameraVZR || nowUsingCamera is ICCameraVZX)
                        {
                            menuTool.cameraIcon.Source = cam_vzr;
                        }
                        else if (nowUsingCamera is ICCameraV4KPro)
                        {
                            menuTool.cameraIcon.Source = cam_v4k_pro;
                            focusSelection.setEnable_AFSAFC(true);
                        }
                        else if (nowUsingCamera is ICCameraTotem120)
                        {
                            menuTool.cameraIcon.Source = cam_totem120;
                            focusSelection.setEnable_AFSAFC(true);
                        }
                        else if (nowUsingCamera is ICCameraTotem180)
                        {
                            menuTool.cameraIcon.Source = cam_totem180;
                        }
                        else if (nowUsingCamera is ICCameraTotem360)
                        {
                            menuTool.cameraIcon.Source = cam_totem360;
                        }
                        else if (nowUsingCamera is ICCameraDoCam)
                        {
                            menuTool.cameraIcon.Source = cam_DoCam;
                            focusSelection.setEnable_AFSAFC(true);
                        }
                        else if (nowUsingCamera is ICCameraZiggiHDPlus || nowUsingCamera is ICCameraV4K || nowUsingCamera is ICCameraV4Ks || nowUsingCamera is ICCameraV4Ks2)
                        {
                            menuTool.cameraIcon.Source = cam_v4k;
                        }
                        else if (nowUsingCamera is ICCameraVZ1)
                        {
                            menuTool.cameraIcon.Source = cam_vz1;
                        }
                        else if (nowUsingCamera is ICNetCameraVZX)
                        {
                            menuTool.cameraIcon.Source = cam_vzr;
                        }
                        else
                        {
                            if (nowUsingCamera is ICNetCameraVideoStreamer)
                            {
                                menuTool.cameraIcon.Source = cam_visualizer;

                                menuTool.focusMenu.IsEnabled = false;
                                menuTool.wbMenu.IsEnabled = false;
                            }
                            else if (nowUsingCamera is ICNetCamera)
                            {
                                menuTool.cameraIcon.Source = cam_v4k;
                                // ICNetCameraIDocCam and ICNetCameraIDocCamWebRTC instances whose
                                // CameraInstanceName, in upper case, starts with WHITEBOARD get
                                // the whiteboard icon.
                                if (nowUsingCamera is ICNetCameraIDocCam || nowUsingCamera is ICNetCameraIDocCamWebRTC)
                                {
                                    if (nowUsingCamera.CameraInstanceName.ToUpper().StartsWith("WHITEBOARD"))
                                    {
                                        menuTool.cameraIcon.Source = cam_whiteboard;
                                    }
                                    else
                                    {
                                        menuTool.cameraIcon.Source = cam_iDocCam;
                                    }
                                }
                            }
                            else
                            {
                                menuTool.cameraIcon.Source = cam_uvc;
                            }
                        }
                        #endregion

                        // ICNetCameraVideoStreamer is started with setFormat(null); if that fails
                        // the method returns here, skipping the rest of the setup.
                        if (nowUsingCamera is ICNetCameraVideoStreamer)
                        {
                            ICCameraStreamProxy.sharedProxy.removeStreamObserver(nowUsingCamera, cb_streamObserverEX);
                            if (((ICNetCameraVideoStreamer)nowUsingCamera).setFormat(null) == ICCamera.CommandReturnValue.SUCCESS)
                            {
                                ICCameraStreamProxy.sharedProxy.addStreamObserver(nowUsingCamera, cb_streamObserverEX, true);
                            }
                            else
                            {
                                return;
                            }
                        }
                        else if (nowUsingCamera is ICNetCameraIDocCamWebRTC)
                        {
                            // ICNetCameraIDocCamWebRTC streams without a format choice.
                            ICCameraStreamProxy.sharedProxy.addStreamObserver(nowUsingCamera, cb_streamObserverEX, true);
                        }
                        else
                        {
                            // Other cameras refill the resolution list; with resetDefault, saved
                            // settings or a default resolution then decide the format.
                            if (resetDefault && nowUsingCamera != null)
                            {
                                List<Dictionary<ICCamera.FormatKey, object>> supportedFormats = nowUsingCamera.supportedFormats(false);
                                resolutionSelection.setResolutionListContent(supportedFormats);
                            }
                            if (resetDefault)
                            {
                                try
                                {
                                    Dictionary<string, string> savedConfigShort = SettingConfig.loadCameraConfigInFile(nowUsingCamera.GetType().Name);
                                    if (MainWindow.settingPage.getConfigs()["KeepCameraSetting"] == "True")
                                    {
                                        // KeepCameraSetting on but nothing saved for this camera
                                        // class: an ICNetCameraIDocCam restarts its stream as is,
                                        // while other cameras get a default resolution.
                                        if (savedConfigShort.Count == 0)
                                        {
                                            //handle no setting memory.
                                            if (nowUsingCamera is ICNetCameraIDocCam)
                                            {
                                                previewImage.Source = null;
                                                ICCameraStreamProxy.sharedProxy.removeStreamObserver(nowUsingCamera, cb_streamObserverEX);
                                                ICCameraStreamProxy.sharedProxy.addStreamObserver(nowUsingCamera, cb_streamObserverEX, true);
                                            }
                                            else //un-select resolution handle
                                            {
                                                string doCamSenseOneRes = "";
                                                // ICCameraZiggiHD, ICCameraVZ1, ICCameraP2V and
                                                // ICCameraP2VR default to 1280x720.
                                                if (nowUsingCamera is ICCameraZiggiHD || nowUsingCamera is ICCameraVZ1 || nowUsingCamera is ICCameraP2V || nowUsingCamera is ICCameraP2VR)
                                                {
                                                    doCamSenseOneRes = "1280x720";
                                                }
                                                resolutionSelection.setDefaultResolution(doCamSenseOneRes);
                                            }
                                        }
                                        else
                                        {
                                            // Saved settings choose the resolution.
                                            resolutionSelection.applySetting(savedConfigShort);
                                        }
                                    }
                                    else
                                    {
                                        // KeepCameraSetting off: the same default handling as when
                                        // nothing is saved.
                                        if (!(nowUsingCamera is ICNetCameraIDocCam)) //un-select resolution handle
                                        {
                                            string doCamSenseOneRes = "";
                                            if (nowUsingCamera is ICCameraZiggiHD || nowUsingCamera is ICCameraVZ1 || nowUsingCamera is ICCameraP2V || nowUsingCamera is ICCameraP2VR)
                                            {
                                                doCamSenseOneRes = "1280x720";
                                            }
                                            resolutionSelection.setDefaultResolution(doCamSenseOneRes);
                                        }
                                        else
                                        {
                                            previewImage.Source = null;
                                            ICCameraStreamProxy.sharedProxy.removeStreamObserver(nowUsingCamera, cb_streamObserverEX);
                                            ICCameraStreamProxy.sharedProxy.addStreamObserver(nowUsingCamera, cb_streamObserverEX, true);
                                        }
                                    }
                                    #region ICNetCamera saveCacheConfig
                                    // A logged-in network camera's user and pwd are written back
                                    // into the saved config.
                                    if (nowUsingCamera is ICNetCamera && (nowUsingCamera as ICNetCamera).isLoginStatus)
                                    {
                                        savedConfigShort["user"] = (nowUsingCamera as ICNetCamera).NetDeviceAccount;
                                        savedConfigShort["pwd"] = (nowUsingCamera as ICNetCamera).NetDevicePassword;
                                        SettingConfig.saveCameraConfig(savedConfigShort);
                                    }
                                    #endregion
                                }
                                catch (Exception)
                                {
                                }
                            }
                            else
                            {
                                // Without resetDefault the resolution list re-checks its current
                                // choice.
                                resolutionSelection.redo_again_checked();
                            }
                            // Resetting defaults also unlocks white balance in the UI and on the
                            // camera.
                            if (resetDefault)
                            {
                                if (nowUsingCamera.hasCapability(ICCamera.Capability.HAS_WHITE_BALANCE))
                                {
                                    wbSelection.setWBLock(false);
                                    do_WB_Lock(false);
                                }
                            }
                        }

                        // Polls every 50 ms and goes on once the preview has a nonzero width or
                        // height; each await resumes on the UI thread.
                        while (previewImage.ActualWidth == 0 && previewImage.ActualHeight == 0)
                        {
                            await Task.Delay(50);
                        }

                        menuTool.enableMenuList(getCameraCapability(nowUsingCamera)); //manage cap

                        //取一次值
                        if (nowUsingCamera != null)
                        {
                            short Min, Max, Default;

                            if (nowUsingCamera.hasCapability(ICCamera.Capability.HAS_EXPO_CONTROL)) //new ev slider range value
                            {
                                nowUsingCamera.getExposure(out Min, ICCamera.PropertyValueType.MIN);
                                nowUsingCamera.getExposure(out Max, ICCamera.PropertyValueType.MAX);
                                nowUsingCamera.getExposure(out Default, ICCamera.PropertyValueType.DEF);

                                // Same midpoint normalisation as refreshMenu: range -13..-1
                                // becomes -6..6.
                                int normalizedOffset = -((Min + (Max - Min) / 2));
                                int normalizedMin = Min + normalizedOffset;
                                int normalizedMax = Max + normalizedOffset;

                                exposureSelection.setEvSliderRange(normalizedMin, normalizedMax, Default);
                                exposureSelection.setEvLock(false);
                                short Value;
                                nowUsingCamera.getExposure(out Value, ICCamera.PropertyValueType.CUR);

                                Value += (short)normalizedOffset;
                                exposureSelection.setEvSlider(Value);
                            }

                            if (nowUsingCamera.hasCapability(ICCamera.Capability.HAS_FOCUS_CONTROL)) //new focus slider range value 
                            {
                                nowUsingCamera.getFocus(out Min, ICCamera.PropertyValueType.MIN);
                                nowUsingCamera.getFocus(out Max, ICCamera.PropertyValueType.MAX);
                                nowUsingCamera.getFocus(out Default, ICCamera.PropertyValueType.DEF);

                                focusSelection.setFocusSliderRange(Min, Max, Default);
                                focusSelection.setFocusLock(false);
                            }

                            if (nowUsingCamera.hasCapability(ICCamera.Capability.HAS_WHITE_BALANCE) && (byte)menuTool.wbMenu.Visibility == 0 && menuTool.wbMenu.IsEnabled)  //new whiteblance slider range value
                            {
                                nowUsingCamera.getWhiteBalance(out Min, ICCamera.PropertyValueType.MIN);
                                nowUsingCamera.getWhiteBalance(out Max, ICCamera.PropertyValueType.MAX);
                                nowUsingCamera.getWhiteBalance(out Default, ICCamera.PropertyValueType.DEF);

                                wbSelection.setWBSliderRange(Min, Max, Default);
                            }

                            // Filter buttons return to their default visibility; only ICCameraVZR,
                            // ICCameraVZX and ICNetCameraVZX with a firmware version of 2000 or
                            // more narrow them to the device's filters.
                            filterSelection.resetFilterVisible();

                            if (nowUsingCamera is ICCameraVZR || nowUsingCamera is ICCameraVZX || nowUsingCamera is ICNetCameraVZX)
                            {
                                string firmwareVersion = "";
                                if (nowUsingCamera is ICCameraVZR || nowUsingCamera is ICCameraVZX)
                                {
                                    (nowUsingCamera as ICCameraVZR).getFirmwareVersion(out firmwareVersion);
                                }
                                else if (nowUsingCamera is ICNetCameraVZX)
                                {
                                    (nowUsingCamera as ICNetCameraVZX).getFirmwareVersion(out firmwareVersion);
                                }
                                try
                                {
                                    // A firmware version that doesn't parse as an integer throws
                                    // and keeps the default filter list.
                                    if (Int32.Parse(firmwareVersion) >= 2000)
                                    {
                                        if (nowUsingCamera != null)
                                        {
                                            List<ICCamera.FilterType> supportedCustomFilters = nowUsingCamera.supportedCustomFilters;
                                            List<ICCamera.FilterType> supportedDeviceFilters = nowUsingCamera.supportedDeviceFilters;
                                            filterSelection.refreshFilterVisible(MISC.convertFilterType_to_string(supportedDeviceFilters));
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        // After 2 seconds DisableLoadingCameraTimer_Tick applies saved settings
                        // and clears loadingCamera.
                        DispatcherTimer fcOpt = new System.Windows.Threading.DispatcherTimer();
                        fcOpt.Tick += new EventHandler(DisableLoadingCameraTimer_Tick);
                        fcOpt.Interval = TimeSpan.FromSeconds(2);

                        fcOpt.Start();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Handles a required network login for the current camera: stops its stream, clears
        /// nowUsingCamera, disables the menu and opens MainWindow's login dialog centred on the
        /// window, with relogin_updateResolutionList as the success hook.
        /// </summary>
        private void managerWifiLogin(string notificationName, object sender, object userInfo)
        {
            Hashtable userInfoHash = userInfo as Hashtable;
            ICCamera netCamera = userInfoHash["Camera"] as ICCamera;

            System.Windows.Application.Current.Dispatcher.InvokeAsync(
            () =>
            {
                if (netCamera != null && nowUsingCamera == netCamera)
                {
                    ICCameraStreamProxy.sharedProxy.removeStreamObserver(netCamera, cb_streamObserverEX);

                    if (nowUsingCamera != null)
                    {
                        ICCameraStreamProxy.sharedProxy.removeStreamObserver(nowUsingCamera, cb_streamObserverEX);
                        previewImage.Source = null;
                        // With nowUsingCamera null, later notifications for this camera are
                        // ignored until it is selected again.
                        nowUsingCamera = null;
                    }

                    refreshUI_isCameraConnected(false);

                    NetCameraLogin nclg = (refMainWindow as MainWindow).netCameraLogin;
                    nclg.relogin_netCamera = new NetCameraLogin.dele_relogin_netCamera(relogin_updateResolutionList);
                    (netCamera as ICNetCamera).isLoginStatus = false;

                    nclg.Visibility = Visibility.Visible;
                    nclg.cameraRef = netCamera;
                    nclg.setDeviceName(netCamera.ShortModel);
                    // Centres the dialog within MainWindow's actual size.
                    Canvas.SetLeft(nclg, ((refMainWindow as MainWindow).ActualWidth - nclg.Width) / 2);
                    Canvas.SetTop(nclg, ((refMainWindow as MainWindow).ActualHeight - nclg.Height) / 2);
                    nclg.Visibility = Visibility.Visible;
                    nclg.parentCaller = this;

                }
            }); 
        }


        /// <summary>
        /// Moves the camera list selection to the next item, wrapping around: from index 2 of 3
        /// items it goes to 0. A request from this pane advances when there is more than one item;
        /// a request from a camera advances only when the pane is visible and that camera is the
        /// selected network camera.
        /// </summary>
        public void SelectNextCamera(string str, object sender, object userInfo)
        {
            if (sender == this)
            {
                System.Windows.Application.Current.Dispatcher.Invoke(
                () =>
                {
                    if (cameraSelection.getCameraList().Items.Count > 1)
                    {
                        int originalsIndex = cameraSelection.getCameraList().SelectedIndex;
                        cameraSelection.getCameraList().SelectedIndex = ((originalsIndex + 1) % cameraSelection.getCameraList().Items.Count);
                    }
                    // With a single network camera there is nothing to move to, so only the camera
                    // menu is enabled and the camera is made selectable again.
                    if (cameraSelection.getCameraList().SelectedItem is ICNetCamera && cameraSelection.getCameraList().Items.Count <= 1)
                    {
                        menuTool.IsEnabled = true;
                        menuTool.disableAllMenu();
                        menuTool.cameraMenu.IsEnabled = true;
                        cameraSelection.makeCameraReselectableAction(cameraSelection.cameraList.SelectedItem as ICCamera);
                    }
                });
                return;
            }
            else if (sender is ICCamera && cameraSelection.cameraList.SelectedItem as ICCamera != sender as ICCamera)
            {
                // Requests from a camera that isn't the selected one are ignored.
                return;
            }

            if (this.Visibility != System.Windows.Visibility.Visible)
                return;
            System.Windows.Application.Current.Dispatcher.Invoke(
            () =>
            {
                // Same advance as the branch above, limited to the selected network camera that
                // sent the request.
                if (cameraSelection.getCameraList().SelectedItem is ICNetCamera && cameraSelection.cameraList.SelectedItem as ICCamera == sender as ICCamera)
                {
                    if (cameraSelection.getCameraList().Items.Count > 1)
                    {
                        int originalsIndex = cameraSelection.getCameraList().SelectedIndex;
                        cameraSelection.getCameraList().SelectedIndex = ((originalsIndex + 1) % cameraSelection.getCameraList().Items.Count);
                    }

                    if (cameraSelection.getCameraList().SelectedItem is ICNetCamera && cameraSelection.getCameraList().Items.Count <= 1)
                    {
                        menuTool.IsEnabled = true;
                        menuTool.disableAllMenu();
                        menuTool.cameraMenu.IsEnabled = true;
                        cameraSelection.makeCameraReselectableAction(cameraSelection.cameraList.SelectedItem as ICCamera);
                    }
                }
            });
            return;
        }

        /// <summary>
        /// 攝影機開啟或關閉動作(loadingCamera)
        /// </summary>
        private void DisableLoadingCameraTimer_Tick(object sender, object e)
        {
            // Ends a camera load: starts a focus run, applies saved settings, resets and reapplies
            // the filter, rebuilds the transform and reads the keystone values. Then it clears
            // loadingCamera, even without a camera, and stops the timer.
            if (nowUsingCamera != null)
            {
                nowUsingCamera.startFocus();
                loadCameraConfig(nowUsingCamera.GetType().Name);
                filterSelection.resetFilterToNormal();
                filterSelection.reApplyFilter();
                apply_rotate_and_zoom_factor();
                refreshKeystoneUI_Status();
            }
            loadingCamera = false;
            (sender as System.Windows.Threading.DispatcherTimer).Stop();
        }

        /// <summary>
        /// Reads both tilts from the camera into the keystone sliders and marks the keystone button
        /// active when either is nonzero; camera errors are swallowed.
        /// </summary>
        private void refreshKeystoneUI_Status()
        {
            //usage for keystone.
            try
            {
                int h_keystone_val=nowUsingCamera.getHorizontalTilt();
                int v_keystone_val=nowUsingCamera.getVerticalTilt();
                quickKeystoneUI.setSliderUI_Only(h_keystone_val,v_keystone_val);
                if (h_keystone_val != 0 || v_keystone_val != 0)
                    quickMenu.keystone.IsAction = true;
                else
                    quickMenu.keystone.IsAction = false;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// With KeepCameraSetting on, applies the values saved for this camera class to the
        /// exposure, white-balance, quick menu, rotation and zoom controls; otherwise it resets
        /// flip, zoom, rotation and the exposure slider. Any exception silently skips the remaining
        /// steps.
        /// </summary>
        private void loadCameraConfig(string cameraClass)
        {
            Dictionary<string, string> savedConfigShort = SettingConfig.loadCameraConfigInFile(cameraClass);
            try
            {
                if (MainWindow.settingPage.getConfigs()["KeepCameraSetting"] == "True")
                {
                    exposureSelection.applySetting(savedConfigShort);
                    wbSelection.applySetting(savedConfigShort);
                    nowUsingCamera.getVerticalTilt();//SDK bug. will lost swing. so we doing inquire clear swing flag
                    nowUsingCamera.getHorizontalTilt();
                    
                    quickMenu.applySetting(savedConfigShort);
                    quickRotateUI.applySetting(savedConfigShort);
                    // The grid is redrawn after the quick menu settings are applied.
                    redrawGrid();
                    quickZoomUI.applySetting(savedConfigShort);
                }
                else
                {

                    quickMenu.resetFlip();
                    quickZoomUI.zoomSlider.Value = 1;
                    quickRotateUI.reset();
                    exposureSelection.setEvSlider(0);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 根據使用者的camera類型給定不同功能選單
        /// </summary>
        /// <param name="camera"></param>
        /// <returns></returns>
        private List<MainCenterControl.AdjustMenu> getCameraCapability(ICCamera camera)
        {
            // Turns capability flags into the menus to enable; a null camera gives an empty list.
            List<MainCenterControl.AdjustMenu> enableList = new List<MainCenterControl.AdjustMenu>();

            if (camera != null)
            {
                if (camera.hasCapability(ICCamera.Capability.HAS_ZOOM_CONTROL))
                    enableList.Add(MainCenterControl.AdjustMenu.Zoom);

                // Rotate/mirror needs either flip or rotate control.
                if (camera.hasCapability(ICCamera.Capability.HAS_FLIP_CONTROL) ||
                    camera.hasCapability(ICCamera.Capability.HAS_ROTATE_CONTROL))
                    enableList.Add(MainCenterControl.AdjustMenu.RotateMirror);

                if (camera.hasCapability(ICCamera.Capability.HAS_FORMAT_CONTROL))
                    enableList.Add(MainCenterControl.AdjustMenu.Resolution);

                if (camera.hasCapability(ICCamera.Capability.HAS_EXPO_CONTROL))
                    enableList.Add(MainCenterControl.AdjustMenu.Exposure);

                if (camera.hasCapability(ICCamera.Capability.HAS_WHITE_BALANCE))
                    enableList.Add(MainCenterControl.AdjustMenu.Whitebalance);

                if (camera.hasCapability(ICCamera.Capability.HAS_FOCUS_CONTROL))
                    enableList.Add(MainCenterControl.AdjustMenu.ManualFocus);

                if (camera.hasCapability(ICCamera.Capability.HAS_FILTER_CONTROL))
                    enableList.Add(MainCenterControl.AdjustMenu.Filter);
            }

            return enableList;
        }

        /// <summary>
        /// 依相機能力重設選單啟用狀態
        /// </summary>
        private void resetUItoNonFreeze()
        {
            // Re-enables menus after freeze or a camera change. Light and the focus button go off
            // first and come back only with their capabilities, then per-type rules override; the
            // else-if chain stops at the first matching type.
            menuTool.lightMenu.IsEnabled = false;
            focusBtn.IsEnabled = false;
            if (null != nowUsingCamera)
            {
                menuTool.resolutionMenu.IsEnabled = true;
                menuTool.exposureMenu.IsEnabled = true;
                menuTool.wbMenu.IsEnabled = true;
                menuTool.focusMenu.IsEnabled = true;
                menuTool.filterMenu.IsEnabled = true;
                if (nowUsingCamera.hasCapability(ICCamera.Capability.HAS_LIGHT_CONTROL))
                {
                    menuTool.lightMenu.IsEnabled = true;
                }
                if (nowUsingCamera.hasCapability(ICCamera.Capability.HAS_FOCUS_MODE_CONTROL))
                {
                    focusSelection.setEnable_AFSAFC(true);
                }
                if (nowUsingCamera.hasCapability(ICCamera.Capability.HAS_AF_FORCE_ON))
                {
                    focusBtn.IsEnabled = true;
                }

                if (nowUsingCamera is ICCameraP2V)
                {
                    menuTool.wbMenu.IsEnabled = false;
                }
                else if (nowUsingCamera is ICCameraP2VR)
                {
                    menuTool.wbMenu.IsEnabled = false;
                }
                else if (nowUsingCamera is ICCameraZiggi || nowUsingCamera is ICCameraZiggiHD)
                {
                    menuTool.wbMenu.IsEnabled = false;
                }
                else if (nowUsingCamera is ICCameraVZ1)
                {
                    menuTool.wbMenu.IsEnabled = false;
                    if (!nowUsingCamera.hasCapability(ICCamera.Capability.HAS_FOCUS_CONTROL)) menuTool.focusMenu.IsEnabled = false;
                }
                else if (nowUsingCamera is ICCameraV4K || nowUsingCamera is ICCameraV4Ks || nowUsingCamera is ICCameraZiggiHDPlus)
                {
                    menuTool.wbMenu.IsEnabled = true;
                }
                else if (nowUsingCamera is ICCameraVZR || nowUsingCamera is ICCameraVZX)
                {
                    focusSelection.setEnable_AFSAFC(true);
                }
                else if (nowUsingCamera is ICNetCameraVZX)
                {
                    focusSelection.setEnable_AFSAFC(true);
                }
                else if (nowUsingCamera is ICNetCameraIDocCam)
                {
                    // ICNetCameraIDocCam enables all, then disables each menu whose capability is
                    // missing; focus needs both HAS_AF_FORCE_ON and HAS_FOCUS_CONTROL.
                    menuTool.focusMenu.IsEnabled = true;
                    focusSelection.setEnable_AFSAFC(true);
                    menuTool.wbMenu.IsEnabled = true;
                    menuTool.exposureMenu.IsEnabled = true;

                    if (!nowUsingCamera.hasCapability(ICCamera.Capability.HAS_AF_FORCE_ON)) menuTool.focusMenu.IsEnabled = false;
                    if (!nowUsingCamera.hasCapability(ICCamera.Capability.HAS_WHITE_BALANCE)) menuTool.wbMenu.IsEnabled = false;
                    if (!nowUsingCamera.hasCapability(ICCamera.Capability.HAS_EXPO_CONTROL)) menuTool.exposureMenu.IsEnabled = false;
                    if (!nowUsingCamera.hasCapability(ICCamera.Capability.HAS_FOCUS_CONTROL)) menuTool.focusMenu.IsEnabled = false;
                }
                else if (nowUsingCamera is ICUVCCamera)
                {
                    // ICUVCCamera keeps each of focus, white balance and exposure only if the
                    // matching capability exists.
                    if (!nowUsingCamera.hasCapability(ICCamera.Capability.HAS_FOCUS_CONTROL)) menuTool.focusMenu.IsEnabled = false;
                    if (!nowUsingCamera.hasCapability(ICCamera.Capability.HAS_WHITE_BALANCE)) menuTool.wbMenu.IsEnabled = false;
                    if (!nowUsingCamera.hasCapability(ICCamera.Capability.HAS_EXPO_CONTROL)) menuTool.exposureMenu.IsEnabled = false;
                }
                else if (nowUsingCamera is ICNetCamera)
                {
                    menuTool.wbMenu.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// 是否連上攝影機
        /// </summary>
        private void refreshUI_isCameraConnected(bool isConnected)
        {
            if (!isConnected)
            {
                menuTool.IsEnabled = false;
            }
            else
            {
                menuTool.IsEnabled = true;
            }
        }

        #region handle menu or submenu toggle controls
        /// <summary>
        /// 返回鈕
        /// </summary>
        private void submenuBack()
        {
            // Closes every submenu, then clicks the menu button to return to the main menu.
            hideAllSubWindows();
            menuTool.menuBtn_Click(null, null);
        }
        /// <summary>
        /// 子選單顯示
        /// 同一時間只能操作一個子選單
        /// </summary>
        /// <param name="type"></param>
        private void subMenuVisibility(MainCenterControl.ActionMenu type)
        {
            // Toggles one submenu: its visibility is read before everything is hidden, and it is
            // shown again only if it was hidden, so a second click closes it. Freeze has no panel
            // and toggles freeze instead.
            UIElement showControl = null;
            bool isVisible = false;

            switch (type)
            {
                case MainCenterControl.ActionMenu.Device: showControl = cameraSelection; isVisible = cameraSelection.IsVisible; break;
                case MainCenterControl.ActionMenu.Zoom: showControl = quickZoomUI; isVisible = quickZoomUI.IsVisible; break;
                case MainCenterControl.ActionMenu.RotateMirror: showControl = quickRotateUI; isVisible = quickRotateUI.IsVisible; break;
                case MainCenterControl.ActionMenu.Resolution: showControl = resolutionSelection; isVisible = resolutionSelection.IsVisible; break;
                case MainCenterControl.ActionMenu.Exposure: showControl = exposureSelection; isVisible = exposureSelection.IsVisible; break;
                case MainCenterControl.ActionMenu.Whitebalance: showControl = wbSelection; isVisible = wbSelection.IsVisible; break;
                case MainCenterControl.ActionMenu.ManualFocus: showControl = focusSelection; isVisible = focusSelection.IsVisible; break;
                case MainCenterControl.ActionMenu.Filter: showControl = filterSelection; isVisible = filterSelection.IsVisible; break;
                case MainCenterControl.ActionMenu.ShowGrid: showControl = gridTypeSelection; isVisible = gridTypeSelection.IsVisible; break;
                case MainCenterControl.ActionMenu.Freeze: freezeBtn_Click(null, null); break;
            }

            hideAllSubWindows();

            if (!isVisible && showControl != null)
            {
                showControl.Visibility = Visibility.Visible;
            }
        }
        #endregion

        private void freezeBtn_Click(object sender, RoutedEventArgs e)
        {
            // Toggles freeze through the button's Tag, "off" or "on". Freezing stops the stream,
            // leaving the last frame on screen, and disables the adjustment menus; unfreezing
            // reloads the selected camera without resetting defaults.
            if (null != nowUsingCamera)
            {
                Button btn = menuTool.freezeMenu;
                Image img = menuTool.freezeMenuImg;

                if (btn.Tag.ToString() == "off") { btn.Tag = "on"; img.Source = img_freeze_on; btn.Foreground = menuOnColor; }
                else { btn.Tag = "off"; img.Source = img_freeze_off; btn.Foreground = menuOffColor; }

                if (btn.Tag.ToString() == "on")
                {
                    ToolTipService.SetToolTip(btn, Application.Current.Resources["lang_Unfreeze"].ToString());
                    AutomationProperties.SetName(btn, Application.Current.Resources["lang_Unfreeze"].ToString());

                    // Removing the observer stops new frames, so previewClone keeps the last one
                    // on screen.
                    ICCameraStreamProxy.sharedProxy.removeStreamObserver(nowUsingCamera, cb_streamObserverEX);

                    //把"操作性選項"休眠
                    menuTool.resolutionMenu.IsEnabled = false;
                    menuTool.exposureMenu.IsEnabled = false;
                    menuTool.wbMenu.IsEnabled = false;
                    menuTool.focusMenu.IsEnabled = false;
                    menuTool.filterMenu.IsEnabled = false;
                    focusBtn.IsEnabled = false;

                    hideAllSubWindows();
                }
                else
                {
                    // With nowUsingCamera null, updateResolutionList_EX skips removing an observer
                    // that is already gone.
                    nowUsingCamera = null;//signal restart update device resolution again
                    updateResolutionList_EX(false);
                    resetUItoNonFreeze();
                }
            }
        }

        public bool hideSelfSub_window()
        {
            // Collapses each open submenu of this pane and returns true if any was open; closing
            // rotate or keystone also calls gridTypeSelection.reApplyFilter.
            bool result = false;
            if (cameraSelection.IsVisible)
            {
                cameraSelection.Visibility = System.Windows.Visibility.Collapsed;
                result = true;
            }
            if (quickZoomUI.IsVisible)
            {
                quickZoomUI.Visibility = System.Windows.Visibility.Collapsed;
                result = true;
            }
            if (quickRotateUI.IsVisible)
            {
                quickRotateUI.Visibility = System.Windows.Visibility.Collapsed;
                result = true;
                gridTypeSelection.reApplyFilter();
            }
            if (quickKeystoneUI.IsVisible)
            {
                quickKeystoneUI.Visibility = System.Windows.Visibility.Collapsed;
                result = true;
                gridTypeSelection.reApplyFilter();
            }
            if (resolutionSelection.IsVisible)
            {
                resolutionSelection.Visibility = System.Windows.Visibility.Collapsed;
                result = true;
            }
            if (exposureSelection.IsVisible)
            {
                exposureSelection.Visibility = System.Windows.Visibility.Collapsed;
                result = true;
            }
            if (wbSelection.IsVisible)
            {
                wbSelection.Visibility = System.Windows.Visibility.Collapsed;
                result = true;
            }
            if (focusSelection.IsVisible)
            {
                focusSelection.Visibility = System.Windows.Visibility.Collapsed;
                result = true;
            }
            if (filterSelection.IsVisible)
            {
                filterSelection.Visibility = System.Windows.Visibility.Collapsed;
                result = true;
            }
            if (gridTypeSelection.IsVisible)
            {
                gridTypeSelection.Visibility = System.Windows.Visibility.Collapsed;
                result = true;
            }

            return result;
        }

        public bool hideAllSubWindows()
        {
            // Collapses the main menu and submenus of each other pane in MainWindow's container,
            // then this pane's submenus; the result reports only this pane.
            for (int i = 0; i < (refMainWindow as MainWindow).splitWindowControlContainer.Children.Count; i++)
            {
                if ((refMainWindow as MainWindow).splitWindowControlContainer.Children[i] as SplitWindowControl != this)
                {
                    ((refMainWindow as MainWindow).splitWindowControlContainer.Children[i] as SplitWindowControl).menuTool.menuCanvas.Visibility = Visibility.Collapsed;
                    ((refMainWindow as MainWindow).splitWindowControlContainer.Children[i] as SplitWindowControl).hideSelfSub_window();
                }
            }

            return hideSelfSub_window();
        }

        private void previewImage_PointerPressed(object sender, MouseButtonEventArgs e)
        {
            // A press on the preview is handled as a tap.
            previewImage_Tapped();
        }

        private void previewImage_PointerReleased(object sender, MouseButtonEventArgs e)
        {
        }

        private void previewImage_MouseMove(object sender, MouseEventArgs e)
        {
        }

        private void ReadingAidMask_PointerMoved(object sender, MouseEventArgs e)
        {
        }

        #region UI action
        /// <summary>
        /// 處理light控制
        /// 處理滑鼠焦點獲得
        /// </summary>
        private void lightBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            // Only for an ICNetCameraIDocCam with HAS_LED_LEVEL_CONTROL. Reads the LED minimum,
            // maximum and current level, shows the popup and places it beside the light button.
            if (null != nowUsingCamera && nowUsingCamera is ICNetCameraIDocCam && (nowUsingCamera as ICNetCameraIDocCam).hasCapability(ICCamera.Capability.HAS_LED_LEVEL_CONTROL))
            {
                short Max = 0;
                short Min = 0;
                short Default = 0;
                (nowUsingCamera as ICNetCameraIDocCam).getLedRange(out Min, ICCamera.PropertyValueType.MIN);
                (nowUsingCamera as ICNetCameraIDocCam).getLedRange(out Max, ICCamera.PropertyValueType.MAX);
                (nowUsingCamera as ICNetCameraIDocCam).getLedRange(out Default, ICCamera.PropertyValueType.CUR);

                // setMaxMinCur takes the maximum first, then the minimum and current level.
                ledIntensitySelection.setMaxMinCur(Max, Min, Default);
                ledIntensitySelection.Visibility = Visibility.Visible;
                
                // Left-aligned panes put the popup 3 px right of the menu.
                double PosX = menuTool.ActualWidth + 3;
                if (isControlAlignRight)
                {
                    // The empty call at ApplicationIdle lets layout run first, so the popup's
                    // ActualWidth is measured before it is placed 50 px in from the pane's right
                    // edge.
                    ledIntensitySelection.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.ApplicationIdle, new NoArgDelegate(() => { }));
                    PosX = this.ActualWidth-50- ledIntensitySelection.ActualWidth;
                }
                    Canvas.SetLeft(ledIntensitySelection, PosX);
                
                Point lighPoint = menuTool.lightMenu.TranslatePoint(new Point(0, 0), menuTool);
                // 70 px below the light button's top, in menuTool coordinates.
                Canvas.SetTop(ledIntensitySelection, lighPoint.Y + 70);
                ledIntensitySelection.lightAction = new LedIntensityUserControl.delelightAction(AdjustLedLevl);
                
                // Handlers are removed before being added, so repeated hovers attach each one only
                // once.
                ledIntensitySelection.MouseEnter -= LedIntensitySelection_MouseEnter;
                ledIntensitySelection.MouseLeave -= LedIntensitySelection_MouseLeave;
                ledIntensitySelection.MouseEnter += LedIntensitySelection_MouseEnter;
                ledIntensitySelection.MouseLeave += LedIntensitySelection_MouseLeave;
            }
        }

        private void LedIntensitySelection_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the popup hides it after 3 seconds; entering it again cancels that.
            timerToHide(sender, 3000);
        }

        private void LedIntensitySelection_MouseEnter(object sender, MouseEventArgs e)
        {
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
                dispatcherTimer = null;
            }
        }

        /// <summary>
        /// Shared hide timer for the LED popup.
        /// </summary>
        DispatcherTimer dispatcherTimer;

        /// <summary>
        /// A running timer is stopped and replaced; the target goes in Tag and is collapsed on each
        /// tick.
        /// </summary>
        private void timerToHide(object userControl, int milliSec)
        {
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
                dispatcherTimer = null;
            }
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += DispatcherTimer_Tick;
            dispatcherTimer.Tag = userControl;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, milliSec);
            dispatcherTimer.Start();
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if ((sender as DispatcherTimer).Tag is UIElement)
                    ((sender as DispatcherTimer).Tag as UIElement).Visibility = Visibility.Collapsed;
            }
            catch (Exception)
            {
            }
        }

        private void AdjustLedLevl(int ledLevel)
        {
            // Forwards the popup's level to an ICNetCameraIDocCam; other cameras ignore it.
            if (null != nowUsingCamera && nowUsingCamera is ICNetCameraIDocCam)
            {
                (nowUsingCamera as ICNetCameraIDocCam).setLedLevel(ledLevel);
            }
        }
        /// <summary>
        /// 硬體對焦
        /// </summary>
        private void focusBtn_Click(object sender, RoutedEventArgs e)
        {
            // Forces auto focus on, starts a focus run, unlocks the focus slider and shows the
            // focus-begin indicator.
            ICCamera camera = nowUsingCamera;
            if (null != camera)
            {
                camera.setAutoFocus(true);
                camera.startFocus();
                focusSelection.setFocusLock(false);

                changeFocusStatucRect(0);
            }
        }
        /// <summary>
        /// 硬體對焦狀態顯示
        /// </summary>
        private void changeFocusStatucRect(int m_focus_status)
        {
            // Shows the focus indicator. Status 0 appears with an optional focusBegin sound and
            // hides after 10 seconds; status 1 only updates an indicator already showing, with an
            // optional focusEnd sound, and hides after 1 second.
            try
            {
                if (timerDisappearFocusStatus != null)
                {
                    timerDisappearFocusStatus.Stop();
                    timerDisappearFocusStatus = null;
                }
            }
            catch (Exception) { }

            Dispatcher.InvokeAsync(new Action(() =>
            {
                if (m_focus_status == 0)
                {
                    focusStatusRect.setStatus(m_focus_status);
                    focusStatusRect.Visibility = Visibility.Visible;

                    // Sounds play only when the SoundEffectFocus setting is True.
                    if (MainWindow.settingPage.getConfigs()["SoundEffectFocus"] == "True")
                    {
                        PlaySound.playSound("focusBegin");
                    }

                    timerDisappearFocusStatus = new DispatcherTimer();
                    timerDisappearFocusStatus.Interval = TimeSpan.FromMilliseconds(10000);
                    timerDisappearFocusStatus.Tick += TimerDisappearFocusStatus_Tick;
                    timerDisappearFocusStatus.Start();
                }
                else if (m_focus_status == 1)
                {
                    if (focusStatusRect.Visibility == Visibility.Visible)
                    {
                        focusStatusRect.setStatus(m_focus_status);
                        focusStatusRect.Visibility = Visibility.Visible;

                        if (MainWindow.settingPage.getConfigs()["SoundEffectFocus"] == "True")
                        {
                            PlaySound.playSound("focusEnd");
                        }
                        if (timerDisappearFocusStatus != null)
                        {
                            timerDisappearFocusStatus.Stop();
                        }
                        timerDisappearFocusStatus = new DispatcherTimer();
                        timerDisappearFocusStatus.Interval = TimeSpan.FromMilliseconds(1000);
                        timerDisappearFocusStatus.Tick += TimerDisappearFocusStatus_Tick;
                        timerDisappearFocusStatus.Start();
                    }
                }
            }));
        }

        /// <summary>
        /// Hide timer for focusStatusRect; only the latest one is kept here.
        /// </summary>
        DispatcherTimer timerDisappearFocusStatus = null;
        private void TimerDisappearFocusStatus_Tick(object sender, object e)
        {
            try
            {
                // Stops the timer stored in the field, which is the most recent one.
                focusStatusRect.Visibility = Visibility.Collapsed;
                timerDisappearFocusStatus.Stop();
            }
            catch (Exception) {  }
        }

        #endregion

        #region sub menu triggle

        private void previewImage_Tapped()
        {
            // Other panes' menus are closed first, then this pane's panels. A tap that closed
            // anything does nothing more; otherwise it toggles MainWindow's toolbar and moves
            // every pane's menu panel between top margins 10 and 50.
            hideAnotherSplitWindows_subWindow();

            bool hasSubWindowShown = false;
            // Each child of subMenuCanvas that is Visible (byte value 0) is collapsed.
            foreach (UIElement item in subMenuCanvas.Children)
            {
                if ((byte)item.Visibility == 0)
                {
                    item.Visibility = Visibility.Collapsed;
                    hasSubWindowShown = true;
                }
            }
            bool closedSelfSubwindow = hideAllSubWindows();
            //for split control version
            if (hasSubWindowShown || closedSelfSubwindow)
                return;

            if (!hasSubWindowShown || !closedSelfSubwindow)
            {
                if (refMainWindow != null)
                {
                    if ((refMainWindow as MainWindow).showTool == true)
                    {
                        (refMainWindow as MainWindow).showTool = false;
                        (refMainWindow as MainWindow).showToolVisibility(Visibility.Collapsed);
                        for (int i = 0; i < (refMainWindow as MainWindow).splitWindowControlContainer.Children.Count; i++)
                        {
                            ((refMainWindow as MainWindow).splitWindowControlContainer.Children[i] as SplitWindowControl).menuPanel.Margin = new Thickness(5, 10, 5, 0);
                        }
                    }
                    else
                    {
                        (refMainWindow as MainWindow).showTool = true;
                        (refMainWindow as MainWindow).showToolVisibility(Visibility.Visible);
                        for (int i = 0; i < (refMainWindow as MainWindow).splitWindowControlContainer.Children.Count; i++)
                        {
                            ((refMainWindow as MainWindow).splitWindowControlContainer.Children[i] as SplitWindowControl).menuPanel.Margin = new Thickness(5, 50, 5, 0);
                        }
                    }
                }
            }
        }

        private void hideAnotherSplitWindows_subWindow()
        {
            for (int i = 0; i < (refMainWindow as MainWindow).splitWindowControlContainer.Children.Count; i++)
            {
                if ((refMainWindow as MainWindow).splitWindowControlContainer.Children[i] as SplitWindowControl != this)
                {
                    ((refMainWindow as MainWindow).splitWindowControlContainer.Children[i] as SplitWindowControl).menuTool.menuCanvas.Visibility = Visibility.Collapsed;
                    ((refMainWindow as MainWindow).splitWindowControlContainer.Children[i] as SplitWindowControl).hideAllSubWindows();
                }
            }
        }
        #endregion

        /// <summary>
        /// 只用於 iDocCam 重新登入後套用預設解析度
        /// </summary>
        public void set_iDocCam_Resolution()
        {
            // Queued on the UI thread; only an ICNetCameraIDocCam gets the default resolution.
            this.Dispatcher.InvokeAsync(new Action(() =>
            {
                if (nowUsingCamera != null && nowUsingCamera is ICNetCameraIDocCam)
                {
                    resolutionSelection.setDefaultResolution("");
                }
            }));
        }

        /// <summary>
        /// Zoom, rotate and keystone toggle their panel and cancel any pending auto-hide; the
        /// mirror buttons close panels and apply quickMenu's mirror type; focus closes panels and
        /// starts a focus run. Always returns true.
        /// </summary>
        private bool do_quickMenuBtnClick(string btnName)
        {
            if (btnName == "zoom")
            {
                toogleSubMenu(this.quickZoomUI);
                setAutoHideToolTimer(false, this.quickZoomUI);
            }
            else if (btnName == "rotate")
            {
                toogleSubMenu(this.quickRotateUI);
                setAutoHideToolTimer(false, this.quickRotateUI);
            }
            else if (btnName == "keystone")
            {
                toogleSubMenu(this.quickKeystoneUI);
                setAutoHideToolTimer(false, this.quickKeystoneUI);
            }
            else if (btnName == "mirror_v")
            {
                toogleSubMenu(null);
                do_MirrorChange(quickMenu.getMirrorType());
            }
            else if (btnName == "mirror_h")
            {
                toogleSubMenu(null);
                do_MirrorChange(quickMenu.getMirrorType());
            }
            else if (btnName == "focus")
            {
                toogleSubMenu(null);
                focusBtn_Click(null, null);
            }
            return true;
        }

        private void toogleSubMenu(UIElement uiElement)
        {
            // Reads the target's visibility before everything is collapsed; afterwards a target
            // that was collapsed is shown and any other target stays hidden. Passing null just
            // closes all panels.
            Visibility targetVisibility = Visibility.Collapsed;
            if (uiElement != null)
            {
                targetVisibility = uiElement.Visibility;
            }
            // cameraSelection uses an explicit Visible check, so a Hidden cameraSelection is
            // treated like a collapsed one and is shown.
            if (uiElement == this.cameraSelection)
            {
                if ((byte)cameraSelection.Visibility == 0)
                {
                    targetVisibility = Visibility.Visible;
                }
                else {
                    targetVisibility = Visibility.Collapsed;
                }
            }

            this.cameraSelection.Visibility = System.Windows.Visibility.Collapsed;
            this.quickRotateUI.Visibility = System.Windows.Visibility.Collapsed;
            this.resolutionSelection.Visibility = System.Windows.Visibility.Collapsed;
            this.exposureSelection.Visibility = System.Windows.Visibility.Collapsed;
            this.wbSelection.Visibility = System.Windows.Visibility.Collapsed;
            this.focusSelection.Visibility = System.Windows.Visibility.Collapsed;
            this.filterSelection.Visibility = System.Windows.Visibility.Collapsed;
            this.quickZoomUI.Visibility = System.Windows.Visibility.Collapsed;
            // The grid is redrawn when the rotate or keystone panel is still visible at this
            // point.
            if (quickRotateUI.Visibility == Visibility.Visible|| quickKeystoneUI.Visibility == Visibility.Visible)
            {
                this.redrawGrid();
            }
            this.quickZoomUI.Visibility = System.Windows.Visibility.Collapsed;



            this.quickRotateUI.Visibility = System.Windows.Visibility.Collapsed;
            this.quickKeystoneUI.Visibility = System.Windows.Visibility.Collapsed;
            if (uiElement != null)
            {
                if (targetVisibility == Visibility.Collapsed)
                {
                    uiElement.Visibility = Visibility.Visible;
                }
                else
                {
                    uiElement.Visibility = Visibility.Collapsed;
                }
            }

        }

        private void do_Change8x8_GridType_tmp()
        {
            // Selects the 8x8 grid (mode 5) and redraws.
            displayGridMode = 5;
            redrawGrid();
        }

        private void do_tilt_adjust(int topTilt,int leftTilt)
        {
            // Sends both tilts to the camera when there is one, then marks the keystone button,
            // announces the values through KeystoneChanged and restarts the keystone panel's
            // auto-hide.
            if(nowUsingCamera!=null)
                nowUsingCamera.setVerticalTilt(topTilt);
            if (nowUsingCamera != null)
                nowUsingCamera.setHorizontalTilt(leftTilt);

            if (topTilt != 0 || leftTilt != 0)
                quickMenu.keystone.IsAction = true;
            else
                quickMenu.keystone.IsAction = false;

            // Uses the same keys refreshKeystoneStatus reads, so that handler sets the sliders
            // from these values.
            Hashtable hash = new Hashtable() {
                { "Camera", (ICCamera)nowUsingCamera },
                { "HorizontalKeystone", leftTilt },
                { "VerticalKeystone", topTilt }
            };
            NSNotificationCenter.defaultCenter.postNotification("KeystoneChanged", this, hash);

            setAutoHideToolTimer(true, quickKeystoneUI);
        }


    }


}
