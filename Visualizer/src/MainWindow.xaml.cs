/*
 * Sets up the main visualizer window. Field initializers load the pack-URI images and brushes used
 * for on/off button states and set the starting values for ratio, reading-line, recording,
 * scanning and super-resolution state. The constructor then applies process-wide network settings,
 * detects the OS version and builds the XAML tree. After that it creates the settings pages and
 * option windows, points their delegate properties at this window's do_* and refresh handlers, and
 * subscribes to named notifications on NSNotificationCenter.defaultCenter. Last, it hooks the
 * shared upload list and queues a first upload-status refresh on the dispatcher. The order
 * matters: anything that touches XAML-named elements has to come after InitializeComponent.
 */
using DalriRia;
using DalriRia.Sharing;
using MediaFoundation;
using Emgu.CV;
using Emgu.CV.Structure;
using Microsoft.Win32;
using Newtonsoft.Json;
using Ookii.Dialogs.Wpf;
using PdfSharp;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using com.dormetro.windows.SuperResolution;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Management;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;
using System.Windows.Shapes;
using Image = System.Windows.Controls.Image;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.ToolKit;
using com.dormetro.windows.Visualizer.AnnotationKit;
using com.dormetro.windows.Visualizer;
using System.Xml.Serialization;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Pack URIs with "application:,,," resolve to resources compiled into the application, and
        /// every BitmapImage field here is loaded while the window object is being constructed,
        /// before the constructor body runs. A missing resource therefore fails construction. These
        /// images and brushes are not frozen, so they belong to the thread that builds the window.
        /// </summary>
        BitmapImage magnifierBtnOn_img = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/action/action_magnify.png"));
        BitmapImage magnifierBtnOff_img = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/action/action_magnify.png"));

        string currFunc = "";

        // all function (control or mouse event)
        int current_focus_status = 1;      // continuous at first

        #region sharing
        /// <summary>
        /// Both events start unsignaled, so a thread waiting on either one blocks until Set is
        /// called. A ManualResetEvent then stays signaled for every waiter until Reset.
        /// </summary>
        ManualResetEvent _init_mjpeg_sharing = new ManualResetEvent(false);
        ManualResetEvent _init_sharing2 = new ManualResetEvent(false);
        BitmapImage shareStream_on = new BitmapImage(new Uri("pack://application:,,,/image/basic/share_stream_on.png"));
        BitmapImage shareStream_off = new BitmapImage(new Uri("pack://application:,,,/image/v3/stream_share.png"));
        #endregion

        /// <summary>
        /// Typed as object although it starts with a string, so comparing it with == against
        /// another object compares references, not text.
        /// </summary>
        object CameraFilterMode = "normal";
        object mainImageUpdateLockObj = new object();
        object pipImageUpdateLockObj = new object();
        int fg_grabFrameCount = 60;
        /// <summary>
        /// Ratio modes are tracked as plain strings ("freeRatio" here, "autoRatio" for
        /// beforeFullscreenRatioType below). String == is exact and case-sensitive, so every
        /// spelling must match.
        /// </summary>
        string currRatioType = "freeRatio";

        #region camera source images
        BitmapImage cam_DoCam = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_docam.png"));
        BitmapImage cam_p2v = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_p2v.png"));
        BitmapImage cam_p2v_ultra = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_p2vultra.png"));
        BitmapImage cam_totem120 = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_totem120.png"));
        BitmapImage cam_totem180 = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_totem180.png"));
        BitmapImage cam_totem360 = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_totem360.png"));
        BitmapImage cam_uvc = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_uvc.png"));
        BitmapImage cam_v4k = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_v4k.png"));
        BitmapImage cam_v4k_pro = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_v4kpro.png"));
        BitmapImage cam_vz1 = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_vz1.png"));
        BitmapImage cam_vzr = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/img_source_vzr.png"));
        BitmapImage cam_iDocCam = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/sw_idoccam.png"));
        BitmapImage cam_visualizer = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/sw_visualizer.png"));
        BitmapImage cam_whiteboard = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/select_cam/sw_whiteboard.png"));
        #endregion

        /// <summary>
        /// Starts true, so the window begins in the camera-loading state.
        /// </summary>
        bool loadingCamera = true;
        bool m_isFillScreen = true;
        double m_zoomValue = 1d;
        List<IntPtr> hideWindows = new List<IntPtr>();
        /// <summary>
        /// Preallocates room for 255 characters. The builder is kept as a field and reused, not
        /// created per call, and it grows if more text is appended.
        /// </summary>
        StringBuilder classNameStringBuilder = new StringBuilder(255);

        #region menu
        BitmapImage img_led_off = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/menu/light.png"));
        BitmapImage img_led_on = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/submenu/light_on.png"));
        BitmapImage img_freeze_off = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/menu/freeze.png"));
        BitmapImage img_freeze_on = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/submenu/freeze_on.png"));
        /// <summary>
        /// Amber (255, 196, 0) marks a menu item as on; the white brush below marks it as off.
        /// </summary>
        Brush menuOnColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 196, 0));
        Brush menuOffColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 255, 255));
        #endregion

        #region reading line
        /// <summary>
        /// The value 4 equals the number of entries in ReadingLineYellowRectMode, so the count and
        /// the array must be kept in step if either changes.
        /// </summary>
        int totalReadingLineYellowRectMode = 4;
        int[] ReadingLineYellowRectMode = new int[] { 8, 6, 5, 3 };
        /// <summary>
        /// Starts equal to maskingToolHeight_parameter_default, which keeps the starting value of
        /// 16 while this field can change.
        /// </summary>
        int maskingToolHeight_parameter = 16;
        int maskingToolHeight_parameter_default = 16;
        #endregion

        public bool showTool = true;
        /// <summary>
        /// A single Storyboard instance is held for the window's lifetime and reused, not created
        /// per animation.
        /// </summary>
        Storyboard myStoryboard = new Storyboard();
        BitmapImage arrow_down = new BitmapImage(new Uri("pack://application:,,,/image/main/arrow_down.png"));
        BitmapImage arrow_up = new BitmapImage(new Uri("pack://application:,,,/image/main/arrow_up.png"));

        #region snapshot and recording
        BitmapImage funcSnap = new BitmapImage(new Uri("pack://application:,,,/image/210903/action/action_snapshot.png"));
        BitmapImage funcSnapTimer = new BitmapImage(new Uri("pack://application:,,,/image/210903/action/action_snapshot_timer.png"));
        string recentFileSavePath = "";
        BitmapImage funcRecord = new BitmapImage(new Uri("pack://application:,,,/Visualizer;component/image/210903/action/action_record.png"));
        BitmapImage funcStop = new BitmapImage(new Uri("pack://application:,,,/Visualizer;component/image/210903/action/action_record_stop.png"));
        int slowMotionRecordFactor = 1;
        string target_video_name = "";
        /// <summary>
        /// Gives year-month-day followed by a 24-hour time with three-digit milliseconds, so the
        /// strings sort lexically in time order. In .NET custom formats ':' is the culture's time
        /// separator unless an invariant culture is passed.
        /// </summary>
        readonly string m_DateTimeFormatString = "yyyy-MM-dd HH:mm:ss.fff";
        /// <summary>
        /// A WPF BitmapEncoder can be saved only once, so a fresh encoder is needed for each image
        /// written out.
        /// </summary>
        BitmapEncoder encoder = new BmpBitmapEncoder();
        object lockObj = new object();
        DrawingVisual drawingVisual = new DrawingVisual();
        BitmapImage recordMicImg_on = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/btn/btn_microphone.png"));
        BitmapImage recordMicImg_off = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/btn/btn_microphone_mute.png"));
        BitmapImage recordPauseImg_on = new BitmapImage(new Uri("pack://application:,,,/Visualizer;component/image/210903/btn_pause_on.png"));
        BitmapImage recordPauseImg_off = new BitmapImage(new Uri("pack://application:,,,/Visualizer;component/image/210903/btn_pause.png"));
        BitmapImage drawingPenBtnImg_on = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/btn/btn_drawing_on.png"));
        BitmapImage drawingPenBtnImg_off = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/btn/btn_drawingtool.png"));
        BitmapImage funcSlowMotion = new BitmapImage(new Uri("pack://application:,,,/image/210903/action/action_slow_motion.png"));
        /// <summary>
        /// Interval in seconds, starting at 1.
        /// </summary>
        int timeLapseIntervalSec = 1;
        BitmapImage timeLapseStop = new BitmapImage(new Uri("pack://application:,,,/image/210903/action/action_timelapse_stop.png"));
        BitmapImage timeLapseImg = new BitmapImage(new Uri("pack://application:,,,/image/210903/action/action_timelapse.png"));
        string recordStorageFile = "";
        #endregion

        #region scan code
        BitmapImage qrcodeScan_on = new BitmapImage(new Uri("pack://application:,,,/image/210903/action/action_qrcode_on.png"));
        BitmapImage qrcodeScan_off = new BitmapImage(new Uri("pack://application:,,,/image/210903/action/action_qrcode.png"));
        BitmapImage qrcodeBtn_off = new BitmapImage(new Uri("pack://application:,,,/image/210903/btn/btn_qr.png"));
        BitmapImage qrcodeBtn_on = new BitmapImage(new Uri("pack://application:,,,/image/210903/btn/btn_qr_on.png"));
        BitmapImage barcodeBtn_off = new BitmapImage(new Uri("pack://application:,,,/image/210903/btn/btn_barcode.png"));
        BitmapImage barcodeBtn_on = new BitmapImage(new Uri("pack://application:,,,/image/210903/btn/btn_barcode_on.png"));
        /// <summary>
        /// Starts on "qrcode"; the matching on/off images for the QR and barcode buttons are the
        /// fields above.
        /// </summary>
        string now_scanCodeType = "qrcode";
        #endregion

        #region scan document
        /// <summary>
        /// Stored as object, so items need a cast back to their real type when read.
        /// </summary>
        List<object> pdf_used_img = new List<object>();
        BitmapImage scanDocControl_on = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/btn/btn_bluepoint_on.png"));
        BitmapImage scanDocControl_off = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/btn/btn_bluepoint.png"));
        BitmapImage img_pdf_on = new BitmapImage(new Uri("pack://application:,,,/image/210903/btn/btn_makePDF_on.png"));
        BitmapImage img_pdf_off = new BitmapImage(new Uri("pack://application:,,,/image/210903/btn/btn_makePDF.png"));
        #endregion

        List<object> stopMotion_used_img = new List<object>();
        System.Windows.Point pre_moveMagnifierPos = new System.Windows.Point(0d, 0d);
        BitmapImage liveBroadcastBtnOn_img = new BitmapImage(new Uri("pack://application:,,,/image/210903/action/action_live_stop.png"));
        BitmapImage liveBroadcastBtnOff_img = new BitmapImage(new Uri("pack://application:,,,/image/210903/action/action_live.png"));

        #region eraser
        /// <summary>
        /// Two ellipses, paired with the white brush and the black brush below.
        /// </summary>
        System.Windows.Shapes.Ellipse eraserCircle = new System.Windows.Shapes.Ellipse();
        System.Windows.Shapes.Ellipse eraserCircle2 = new System.Windows.Shapes.Ellipse();
        SolidColorBrush eraserCircleColor = new SolidColorBrush(Colors.White);
        SolidColorBrush eraserCircleColor2 = new SolidColorBrush(Colors.Black);
        #endregion

        /// <summary>
        /// Membership tests with List.Contains are exact and case-sensitive. Entries that share a
        /// prefix, such as the three that begin with "V4K", are separate values and must each
        /// appear.
        /// </summary>
        List<string> hotkeyCameraShortModels = new List<string>() { "TOTEM 360", "V4K", "V4K PRO", "V4K PRO 120", "VZ-R", "VZ-X", "Do-cam", "P2V Ultra", "TOTEM 120", "TOTEM 180" };

        #region Super Resolution properties
        private int superResolutionScale = 4;
        #endregion
        
        //state of UI.
        private CameraStatus cameraStatus = new CameraStatus();

        /// <summary>
        /// The four control groups start empty.
        /// </summary>
        private List<System.Windows.Controls.Control> grp_Presenting = new List<System.Windows.Controls.Control>();
        private List<System.Windows.Controls.Control> grp_Creating = new List<System.Windows.Controls.Control>();
        private List<System.Windows.Controls.Control> grp_Scanning = new List<System.Windows.Controls.Control>();
        private List<System.Windows.Controls.Control> grp_Reading = new List<System.Windows.Controls.Control>();

        string beforeFullscreenRatioType="autoRatio";
        #region masking
        BitmapImage maskingBlack_img = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/action/action_masking_black.png"));
        BitmapImage maskingYellow_img = new BitmapImage(new Uri("pack://application:,,,/Assets/200911UI/action/action_masking_yellow.png"));
        #endregion

        #region AI
        BitmapImage superResolutionOn_img = new BitmapImage(new Uri("pack://application:,,,/Assets/Misc/ai_clarify_on.png"));
        BitmapImage superResolutionOff_img = new BitmapImage(new Uri("pack://application:,,,/Assets/Misc/ai_clarify.png"));
        /// <summary>
        /// Green (118, 185, 0) marks super resolution as on and light grey (195, 195, 195) as off,
        /// matching the two images above.
        /// </summary>
        SolidColorBrush superResolutionOn_color = new SolidColorBrush(System.Windows.Media.Color.FromRgb(118, 185, 0));
        SolidColorBrush superResolutionOff_color = new SolidColorBrush(System.Windows.Media.Color.FromRgb(195, 195, 195));
        #endregion


        /// <summary>
        /// Runs once per window in a fixed order: network and OS settings, InitializeComponent,
        /// settings pages and delegate wiring, notification subscriptions, then upload-list hookup.
        /// Anything that reads a XAML-named element has to stay below InitializeComponent, and the
        /// deferred upload refresh at the end runs only after the constructor returns.
        /// </summary>
        public MainWindow()
        {
            // Both settings are process-wide. SecurityProtocol replaces the allowed protocol set
            // rather than adding to it, and DefaultConnectionLimit applies to ServicePoints
            // created afterwards, capping concurrent connections per host at 10.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            ServicePointManager.DefaultConnectionLimit = 10;

            // Windows 11 also reports major version 10. On .NET Framework without a compatibility
            // manifest, Windows 8 and later report 6.2, so this test depends on the application
            // manifest.
            if (System.Environment.OSVersion.Version.Major == 10)
            {
                isWin10 = true;
            }
            // Version 6.1 is the Windows 7 kernel; Windows Server 2008 R2 reports the same
            // numbers.
            if(System.Environment.OSVersion.Version.Major == 6 && System.Environment.OSVersion.Version.Minor == 1)
            {
                isWin7 = true;
            }
            // Creates the XAML-declared elements. Named fields such as quickZoomUI, menuTool and
            // titleUserControl are null until this returns.
            InitializeComponent();
            
            settingPage = new SettingPage();
            // changeLang is set before loadConfig runs, while IsVisibleChanged and doCheckUpdate
            // are attached only afterwards. Of these callbacks, only changeLang can be reached
            // while the config is loading.
            settingPage.changeLang = do_changeLang;
            settingPage.loadConfig();
            settingPage.IsVisibleChanged += SettingPage_IsVisibleChanged;
            settingPage.doCheckUpdate = SettingCheckUpdate;
            if (isWin7)
            {
                // Hidden keeps the list's layout space, unlike Collapsed, so the page layout does
                // not shift when it is hidden.
                settingPage.iDocCamList.Visibility = Visibility.Hidden;
            }

            // The pen and eraser option windows are created once here and kept for reuse.
            PenOptionWindow = new VIPenOptionWindow();
            EraserOptionWindow = new VIEraserOptionWindow();

            #region UI list
            // Each settings page, along with the two quick panels from XAML, routes its KeyDown to
            // Window_KeyDown, so shortcut keys keep working while one of them has focus.
            cameraSelection = new DeviceSettingPage();
            cameraSelection.KeyDown += Window_KeyDown;
            quickZoomUI.KeyDown += Window_KeyDown;
            quickRotateUI.KeyDown += Window_KeyDown;
            resolutionSelection = new ResolutionSettingPage();
            resolutionSelection.KeyDown += Window_KeyDown;
            exposureSelection = new ExposureSettingPage();
            exposureSelection.KeyDown += Window_KeyDown;
            wbSelection = new WhitebalanceSettingPage();
            wbSelection.KeyDown += Window_KeyDown;
            focusSelection = new FocusSettingPage();
            focusSelection.KeyDown += Window_KeyDown;
            filterSelection = new FilterSettingPage();
            filterSelection.KeyDown += Window_KeyDown;
            gridTypeSettingPage = new GridTypeSettingPage();
            gridTypeSettingPage.KeyDown += Window_KeyDown;
            #endregion

            //delgate
            cameraSelection.switchCameraTo    = do_SwitchDevice;
            // These are plain delegate assignments, not += subscriptions, so each one replaces
            // whatever callback the page held before. Only one handler per slot is active.
            cameraSelection.uvc_adjust        = do_uvc_adjust;
            cameraSelection.cameraAdvanceSettingClick = cameraAdvanceSettingClick;
            cameraSelection.saveUVC_Setting = saveCameraConfig;
            cameraSelection.tilt_adjust       = do_tilt_adjust;
            cameraSelection.ToPair_iDocCam = do_Pair_iDocCam;
            cameraSelection.ToUnpair_iDocCam = do_Unpair_iDocCam;
            cameraSelection.ViewModeChanged = do_ViewModeChanged;
            // deviceCustomFilterSwitch is a XAML element, so this assignment relies on
            // InitializeComponent having run.
            deviceCustomFilterSwitch.confirmUpdateFilterSwitch = do_confirmUpdateFilterSwitch;

            // The resolution page reports both resolution changes and display-ratio changes back
            // through separate callbacks.
            resolutionSelection.changeResolution = do_ChangeResolution;
            resolutionSelection.changeDisplayRatio = do_ChangeDisplayRatio;

            exposureSelection.exposureLock    = do_ExposureLock;
            exposureSelection.exposureChange  = do_ExposureChange;

            wbSelection.wb_Lock               = do_WB_Lock;
            wbSelection.changeWB              = do_WB_Change;

            focusSelection.changeFocusLock    = do_ChangeFocusLock;
            focusSelection.changeFocusType    = do_ChangeFocusType;
            focusSelection.changeFocusDistance= do_ChangeFocusDistance;
            filterSelection.changeFilter      = do_ChangeFilter;

            // zoomSmallWindow calls back into ShowRegion when its region changes.
            zoomSmallWindow.showRegion            = ShowRegion;

            // menuTool reports submenu actions through a delegate, while the light entry uses an
            // ordinary MouseEnter event subscription.
            menuTool.menuToolAction               = subMenuVisibility;
            menuTool.lightMenu.MouseEnter += lightBtn_MouseEnter;

            // The title bar drives window moves and button clicks through these two callbacks.
            titleUserControl.moveTitle            = do_moveWindow;
            titleUserControl.titleBarBtnClick     = do_titleBarBtnClick;

            netCameraLogin.relogin_netCamera      = updateResolutionList;
            // netCameraLogin receives a reference to this window in addition to its relogin
            // callback.
            netCameraLogin.parentCaller           = this;

            scanRatioSelection.changeRatio = ScanDocRatioChange;

            gridTypeSettingPage.changeGridType = do_ChangeGridType;

            // cb_streamObserverEX is pointed at update_ucCameraModeImageEX here.
            cb_streamObserverEX = update_ucCameraModeImageEX;

            // Observers are keyed by notification name. A notification posted before its observer
            // is registered in this constructor does not reach it.
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceDetached", detachCamera);
            Closing += MainWindow_Closing;
            NSNotificationCenter.defaultCenter.addNotificationObserver("PowerlineFrequencyChanged", Notify_PowerFrequency);

            // Two names share one handler here, and the next two lines do the same with
            // hardwareFocusStatus, so each handler receives both the start and end (or single and
            // continuous) notifications.
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceSingleFocus", hardwareAFS_AFC_Swicth);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceContinuousFocus", hardwareAFS_AFC_Swicth);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceFocusBegin", hardwareFocusStatus);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceFocusEnd", hardwareFocusStatus);
            NSNotificationCenter.defaultCenter.addNotificationObserver("ExposureChanged", manager_exposure);
            NSNotificationCenter.defaultCenter.addNotificationObserver("WhitebalanceChanged", receive_whitebalance_change_to_ChangeUI);
            NSNotificationCenter.defaultCenter.addNotificationObserver("FocusChanged", refreshFocusDistance);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceBtnAI_Mic", hardware_AI_Mic_change);
            // The stop-motion export dialog reports button clicks through exportFuncClick.
            exportStopMotionDialog.func_click = exportFuncClick;

            // Puts the UI into the disconnected state before the attach, status and Loaded
            // handlers below are registered, so it starts from a known baseline.
            refreshUI_isCameraConnected(false);

            NSNotificationCenter.defaultCenter.addNotificationObserver("LightStatusChanged", refreshLedStatus);
            NSNotificationCenter.defaultCenter.addNotificationObserver("AutoExposureChanged", manager_exposureLock);
            NSNotificationCenter.defaultCenter.addNotificationObserver("AutoWhitebalanceChanged", receive_whitebalance_change_to_ChangeUI_lock);
            NSNotificationCenter.defaultCenter.addNotificationObserver("AutoFocusChanged", refreshFocus_lock);
            // A hardware snapshot button is routed to the same handler used for key input.
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceSnapshot", mainfunc_keydown);
            NSNotificationCenter.defaultCenter.addNotificationObserver("ResolutionChanged", refreshResolutionSelection);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceSwitchFilter", Notify_NextFilterKeyPress);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceRotate", Notify_RotateKeyPress);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceZoomIn", Notify_ZoomInKeyPress);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceZoomOut", Notify_ZoomOutKeyPress);

            NSNotificationCenter.defaultCenter.addNotificationObserver("change_iDocCam_cam_num", do_change_iDocCam_cam_num);
            NSNotificationCenter.defaultCenter.addNotificationObserver("WIFILOGIN_MANAGER", managerWifiLogin);
            NSNotificationCenter.defaultCenter.addNotificationObserver("SELECT_NEXT_CAMERA", SelectNextCamera);
            NSNotificationCenter.defaultCenter.addNotificationObserver("refreshMenu", refreshMenu);
            NSNotificationCenter.defaultCenter.addNotificationObserver("Unpair_iDocCamWebRTC", do_unpair_iDocCam);
            NSNotificationCenter.defaultCenter.addNotificationObserver("alertMsg", do_showAlertMsg);
            NSNotificationCenter.defaultCenter.addNotificationObserver("handleWebSocketResponse", do_handleWebSocketResponse);
            NSNotificationCenter.defaultCenter.addNotificationObserver("signalServerFail", do_signalServerFail);
            NSNotificationCenter.defaultCenter.addNotificationObserver("recordingChangeResolutiontInfo", do_AskUserChangeResolution);
            NSNotificationCenter.defaultCenter.addNotificationObserver("KeystoneChanged", refreshKeystoneStatus);
            NSNotificationCenter.defaultCenter.addNotificationObserver("CamFovTypeChange", do_change_totem_cam_num);


            // Loaded fires after the constructor returns and the window has been laid out, so
            // MainWindow_Loaded runs after everything wired here.
            Loaded += MainWindow_Loaded;
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceAttached", decide_dontShowAdvertisement);

            // These fields refer to the same control instances that live inside titleUserControl
            // and quickMenu, not copies, so changes made through either name affect the same
            // button.
            uploadListBtn = titleUserControl.uploadListBtn;
            shareStreamBtn = titleUserControl.shareStreamBtn;
            pipFuncBtn = titleUserControl.pipFunBtn;
            split_snapshotModeBtn = titleUserControl.split_snapshotModeBtn;
            focusBtn = quickMenu.focus;
            quickMenu.btnClick = do_quickMenuBtnClick;
            quickZoomUI.zoomChange = do_ZoomChange;
            quickRotateUI.rotateChange = do_RotateChange;
            quickRotateUI.autoRotateTry = AutoRotateTry;
            quickKeystoneUI.tilt_adjust = do_tilt_adjust;

            // functionList reports feature switches through do_ChangeFunc.
            functionList.changeFunc = do_ChangeFunc;
            // SystemEvents.PowerModeChanged is a static event, so it holds a reference to this
            // window for as long as the handler stays attached.
            SystemEvents.PowerModeChanged += SystemEvents_PowerModeChanged;
            // Positions the picture-in-picture view once at startup.
            refreshPIP_position();

            // The shared task list is cleared before CollectionChanged is attached, so that clear
            // does not reach UploadTaskItems_Changed. Only changes made afterwards raise it.
            UploadManager.Shared.taskItems.Clear();
            UploadManager.Shared.taskItems.CollectionChanged += UploadTaskItems_Changed;
            NSNotificationCenter.defaultCenter.addNotificationObserver("CloudUploadStatusChanged", OnNotifyCloudUploadStatusChanged);
            NSNotificationCenter.defaultCenter.addNotificationObserver("CloudAuthorizationFailed", OnNotifyCloudAuthorizationFailed);
            // InvokeAsync queues the work on this window's dispatcher and returns at once, so it
            // runs after the constructor finishes. UpdateStatus runs first so the button refresh
            // reflects the updated status.
            this.Dispatcher.InvokeAsync(() =>
            {
                UploadManager.Shared.UpdateStatus();
                UpdateUploadListButton();
            });
        }
    }
} 
