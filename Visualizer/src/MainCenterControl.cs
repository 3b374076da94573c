/*
 * Coordinates the visualizer's windows, startup and external snapshot requests through one lazily
 * created singleton. Creating it subscribes to logging notifications and starts two background
 * named-pipe listeners, which turn TWAIN and WIA requests into snapshots on the first open window.
 * Startup goes through readyToStartApp: it either finds an accepted agreement version in the
 * registry or shows the agreement window first, and both paths end in AgreeActionApp, which opens
 * the first window and starts camera monitoring. The static activeWindow list is the shared state.
 * CreateNewWindow caps it at four, the layout helpers tile its windows per monitor, and
 * checkActiveWindowIsAllClosed shuts the app down once it is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Microsoft.Win32;
using System.Diagnostics;
using Emgu.CV;
using Emgu.CV.Structure;

using com.dormetro.windows.ToolKit;
using com.dormetro.windows.Visualizer;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.CameraKit.DI;
using com.dormetro.windows.Visualizer.VICameraKit;
using com.dormetro.windows.LogKit;
using com.dormetro.windows.CustomControlKit;

using System.Speech.Synthesis;
using System.Reflection;
using System.Configuration;
using com.dormetro.windows.Visualizer.MainWindowController;
using DalriRia;
using ICCamerasManager = com.dormetro.windows.CameraKit.ICCameraManager;

namespace com.dormetro.windows.Visualizer
{
    public class MainCenterControl : DependencyObject
    {
        /// <summary>
        /// Win32 call that tells the power manager what this thread needs kept awake;
        /// PreventSystemSleep is the only caller here.
        /// </summary>
        [DllImport("kernel32.dll")]
        static extern uint SetThreadExecutionState(ExecutionFlag flags);

        /// <summary>
        /// Bit values passed to SetThreadExecutionState: system required, display required, and the
        /// continuous flag that keeps the request in force until the next call.
        /// </summary>
        [Flags]
        enum ExecutionFlag : uint
        {
            System = 0x00000001,
            Display = 0x00000002,
            Continus = 0x80000000,
        }

        /// <summary>
        /// Does nothing while any window is still registered. When activeWindow is empty, it stops
        /// camera monitoring, aborts both pipe threads and then shuts the application down. The
        /// pipe threads have to be aborted because they can be blocked in WaitForConnection
        /// indefinitely.
        /// </summary>
        public void checkActiveWindowIsAllClosed()
        {
            if (MainCenterControl.activeWindow.Count == 0)
            {
                ICCamerasManager.sharedManager.stopMonitor();
                if (TWAINThread != null)
                    TWAINThread.Abort();
                if (WIAThread != null)
                    WIAThread.Abort();
                App.Current.Shutdown();
            }
        }

        /// <summary>
        /// Collects the registered windows whose monitor bounds match those of fromWindow. It does
        /// this by comparing the second and third ScreenInfo out values exactly, so fromWindow
        /// itself is included when it is in activeWindow.
        /// </summary>
        public List<Window> getWindowInSameMonitor(Window fromWindow)
        {
            List<Window> inSameMonitorWindow = new List<Window>();

            double screenLeft, monitorLeft, monitorRight, screenTop, screenRight;
            (fromWindow as MainWindow).ScreenInfo(out screenLeft, out monitorLeft, out monitorRight
                , out screenTop, out screenRight, true);

            double fromWindowMonitorLeft = monitorLeft;
            double fromWindowMonitorRight = monitorRight;

            for (int i = 0; i < MainCenterControl.activeWindow.Count; i++)
            {
                double screenLeft1, monitorLeft1, monitorRight1, screenTop2, screenRight1;

                (MainCenterControl.activeWindow[i] as MainWindow).ScreenInfo(out screenLeft1, out monitorLeft1, out monitorRight1
                , out screenTop2, out screenRight1, true);

                // Both edges must be equal, so windows on monitors that share only a left or only
                // a right edge are not grouped.
                if (monitorLeft1 == fromWindowMonitorLeft && monitorRight1 == fromWindowMonitorRight)
                {
                    inSameMonitorWindow.Add((MainWindow)MainCenterControl.activeWindow[i]);
                }
            }
            return inSameMonitorWindow;
        }

        /// <summary>
        /// Tiles the given windows over the monitor of the first one, reading its second to fifth
        /// ScreenInfo out values as left, top, width and height. Two or three windows become equal
        /// vertical strips and four become a two-by-two grid; any other count leaves the windows
        /// unchanged. Each window is switched to freeform sizing so the forced size is kept.
        /// </summary>
        public void splitScreen(List<Window> inSameMonitorWindow)
        {
            double SCREENLeft, monitorLeft, monitorTop, monitorWidth, monitorHeight;
            (inSameMonitorWindow[0] as MainWindow).ScreenInfo(out SCREENLeft, out monitorLeft, out monitorTop,
            out monitorWidth, out monitorHeight, true);

            // Example: a 1920 wide monitor at left 0 with three windows gives widths of 640 at
            // lefts 0, 640 and 1280, each at full height.
            if (inSameMonitorWindow.Count == 2 || inSameMonitorWindow.Count == 3)
            {
                for (int i = 0; i < inSameMonitorWindow.Count; i++)
                {
                    ((inSameMonitorWindow[i] as MainWindow).resolutionSelection.FreeformRadioButton as ToggleButton).IsChecked = true;
                    (inSameMonitorWindow[i] as MainWindow).Left = monitorLeft + (monitorWidth / inSameMonitorWindow.Count) * i;
                    (inSameMonitorWindow[i] as MainWindow).Top = monitorTop;
                    (inSameMonitorWindow[i] as MainWindow).Width = monitorWidth / inSameMonitorWindow.Count;
                    (inSameMonitorWindow[i] as MainWindow).Height = monitorHeight;
                }
            }
            else if (inSameMonitorWindow.Count == 4)
            {
                // Windows 0 and 1 form the top row and windows 2 and 3 the bottom row. With a
                // 1920x1080 monitor, window 3 lands at left 960, top 540, size 960x540.
                for (int i = 0; i < inSameMonitorWindow.Count; i++)
                {
                    if (i == 0 || i == 1)
                    {
                        ((inSameMonitorWindow[i] as MainWindow).resolutionSelection.FreeformRadioButton as ToggleButton).IsChecked = true;
                        (inSameMonitorWindow[i] as MainWindow).Left = monitorLeft + (monitorWidth / 2) * i;
                        (inSameMonitorWindow[i] as MainWindow).Top = monitorTop;
                        (inSameMonitorWindow[i] as MainWindow).Width = monitorWidth / 2;
                        (inSameMonitorWindow[i] as MainWindow).Height = monitorHeight / 2;
                    }
                    else if (i == 2 || i == 3)
                    {
                        ((inSameMonitorWindow[i] as MainWindow).resolutionSelection.FreeformRadioButton as ToggleButton).IsChecked = true;
                        (inSameMonitorWindow[i] as MainWindow).Left = monitorLeft + (monitorWidth / 2) * (i - 2);
                        (inSameMonitorWindow[i] as MainWindow).Top = monitorTop + (monitorHeight / 2);
                        (inSameMonitorWindow[i] as MainWindow).Width = monitorWidth / 2;
                        (inSameMonitorWindow[i] as MainWindow).Height = monitorHeight / 2;
                    }
                }
            }
        }
        /// <summary>
        /// Creates the instance on first access. Because the private constructor starts both pipe
        /// threads, the first read of this property is what starts listening.
        /// </summary>
        public static MainCenterControl sharedSingleInstance
        {
            get
            {
                if (m_mainCenterControl == null)
                {
                    m_mainCenterControl = new MainCenterControl();
                }
                return m_mainCenterControl;
            }
        }

        private string osVersion = string.Empty;
        private string _addressWidth = string.Empty;

        #region Initialized Control
        /// <summary>
        /// Registers the log and tray observers, then starts the two pipe listener threads.
        /// isSupportTWAIN is set before the TWAIN thread starts so its loop runs from the first
        /// check. Both threads are background threads, so they do not keep the process alive on
        /// their own.
        /// </summary>
        private MainCenterControl()
        {
            NSNotificationCenter.defaultCenter.addNotificationObserver("Logger", PrintLogger);
            NSNotificationCenter.defaultCenter.addNotificationObserver(VINotification.ManagerTrayWnd, TaskbarManager);

            TWAINThread = new Thread(NamedPipeServerStreamAction);
            TWAINThread.IsBackground = true;
            isSupportTWAIN = true;
            TWAINThread.Start();

            WIAThread = new Thread(NamedPipeServerStreamAction_forWIA);
            WIAThread.IsBackground = true;
            WIAThread.Start();

            NSNotificationCenter.defaultCenter.addNotificationObserver("WindowsClosed", toCloseWindow);
        }

        void toCloseWindow(string notificationName, object sender, object userInfo)
        {
        }

        /// <summary>
        /// Stores the OS details for later queries, then decides whether the license agreement must
        /// be shown. The current executable file version is compared with the accepted version
        /// recorded under three registry locations, and a match in any one counts as agreed. On a
        /// match it goes straight to AgreeActionApp and skips loading the language resources here.
        /// Otherwise it loads the language and shows the agreement window, which calls
        /// AgreeActionApp when the user agrees.
        /// </summary>
        public void readyToStartApp(string osVersion, string addressWidth)
        {
            this.osVersion = osVersion;
            _addressWidth = addressWidth;

            string version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion.ToString();
            // Registry.GetValue returns null when the key is absent, so a missing location simply
            // fails the check.
            var agreeedVer_x86 = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\DORMETRO\" + ProjectInfo.prjName, "eula_accept_version", null);

            //fix error for OS 32bit
            if (agreeedVer_x86 != null && (string)agreeedVer_x86 == version)
            {
                ProjectInfo.EULA_result(true, version);
                isAlreadyAgreed = true;
            }

            var agreeedVer = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\DORMETRO\" + ProjectInfo.prjName, "eula_accept_version", null);
            if (agreeedVer != null && (string)agreeedVer == version)
            {
                ProjectInfo.EULA_result(true, version);
                isAlreadyAgreed = true;
            }

            var agreedVer_cu = Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\DORMETRO\" + ProjectInfo.prjName, "eula_accept_version", null);
            if (agreedVer_cu != null && (string)agreedVer_cu == version)
            {
                ProjectInfo.EULA_result(true, version);
                isAlreadyAgreed = true;
            }

            // isAlreadyAgreed also controls whether the first window shows its guide info in
            // CreateNewWindow.
            if (isAlreadyAgreed == true)
            {
                AgreeActionApp();
                return;
            }


            changeLangResource();

            userAgreementWindow = new UserAgreementWindow();
            userAgreementWindow.agreeAction = AgreeActionApp;
            userAgreementWindow.Show();

        }

        //設定語系
        private void changeLangResource()
        {
            // Maps the UI culture to a language code, lets a stored registry setting override it,
            // then swaps in the matching XAML dictionary. Languages outside the supported list
            // fall back to English.
            string cultureStr = System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            string _language = "en";
            //  20171020 SP-3632 沒有在支援的Lang,設定為 en E
            if (new string[] { "en", "fr", "de", "es", "zh", "zh-tw", "zh-cn", "ja", "it", "nl", "ko", "fi", "ru", "th", "uk", "pl", "ro" }.Contains(cultureStr))
            {
                // Chinese is split by script: zh-CN, zh-SG, zh-CHS and any zh-Hans name map to
                // simplified, and every other Chinese culture, such as zh-TW or zh-HK, maps to
                // traditional.
                if (cultureStr == "zh")
                {
                    string cultureName = System.Globalization.CultureInfo.CurrentCulture.Name;
                    if (cultureName == "zh-CN" || cultureName == "zh-SG" || cultureName == "zh-CHS" || cultureName.StartsWith("zh-Hans"))
                        _language = "zh-cn";
                    else
                        _language = "zh-tw";
                }
                else
                {
                    _language = cultureStr;
                }
            }
            //  20171020 SP-3632 沒有在支援的Lang,設定為 en E
            else
            {
                _language = "en";
            }

            // A stored Language value wins over the detected culture. Registry errors are
            // swallowed, which leaves the detected language in place.
            try
            {
                string settingPath = @"Software\DORMETRO\Visualizer\Settings";
                RegistryKey vKey = Registry.CurrentUser.OpenSubKey(settingPath);
                if (vKey != null && vKey.GetValue("Language") != null)
                {
                    _language = vKey.GetValue("Language").ToString();
                }
            }
            catch (Exception)
            {
             
            }

            ResourceDictionary resDict = new ResourceDictionary();

            // Any value without a case, including an unrecognised registry setting, loads the
            // English dictionary.
            switch (_language)
            {
                case "en":
                case "en-US":
                    resDict.Source = new Uri("pack://application:,,,/lang/lang_en.xaml");
                    break;
                case "zh-tw":
                    resDict.Source = new Uri("pack://application:,,,/lang/lang_zh-tw.xaml");
                    break;
                case "zh-cn":
                    resDict.Source = new Uri("pack://application:,,,/lang/lang_zh-cn.xaml");
                    break;
                case "ja":
                    resDict.Source = new Uri("pack://application:,,,/lang/lang_ja.xaml");
                    break;
                case "fr":
                    resDict.Source = new Uri("pack://application:,,,/lang/lang_fr.xaml");
                    break;
                case "de":
                    resDict.Source = new Uri("pack://application:,,,/lang/lang_de.xaml");
                    break;
                case "es":
                    resDict.Source = new Uri("pack://application:,,,/lang/lang_es.xaml");
                    break;
                case "it":
                    resDict.Source = new Uri("pack://application:,,,/lang/lang_it.xaml");
                    break;
                case "ko":
                    resDict.Source = new Uri("pack://application:,,,/lang/lang_ko.xaml");
                    break;
                case "fi":
                    resDict.Source = new Uri("pack://application:,,,/lang/lang_fi.xaml");
                    break;
                case "nl":
                    resDict.Source = new Uri("pack://application:,,,/lang/lang_nl.xaml");
                    break;
                case "ru":
                    resDict.Source = new Uri("pack://application:,,,/lang/lang_ru.xaml");
                    break;
                case "th":
                    resDict.Source = new Uri("pack://application:,,,/lang/lang_th.xaml");
                    break;
                case "uk":
                    resDict.Source = new Uri("pack://application:,,,/lang/lang_uk.xaml");
                    break;
                case "pl":
                    resDict.Source = new Uri("pack://application:,,,/lang/lang_pl.xaml");
                    break;
                case "ro":
                    resDict.Source = new Uri("pack://application:,,,/lang/lang_ro.xaml");
                    break;
                default:
                    resDict.Source = new Uri("pack://application:,,,/lang/lang_en.xaml");
                    break;
            }

            // The new dictionary is added only when the application already has merged
            // dictionaries.
            if (Application.Current.Resources.MergedDictionaries.Count > 0)
            {
                // Iterates backwards so that RemoveAt does not shift entries that have not been
                // checked yet. Every earlier language dictionary is removed before the new one is
                // added, so only one set of language strings is active.
                for (int i = Application.Current.Resources.MergedDictionaries.Count - 1; i >= 0; i--)//移除原本Resource
                {
                    if (Application.Current.Resources.MergedDictionaries[i].Source.OriginalString.Contains("lang/lang_"))
                        Application.Current.Resources.MergedDictionaries.RemoveAt(i);
                }
                Application.Current.Resources.MergedDictionaries.Add(resDict);
            }
        }

        /// <summary>
        /// Records acceptance of the current version, opens the first Visualizer window with
        /// isAppStart set, and makes it the application's main window. The new window is created
        /// before the agreement window is closed, so at least one window stays open throughout.
        /// </summary>
        private void AgreeActionApp()
        {
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion.ToString();
            ProjectInfo.EULA_result(true, version);

            WindowType winType = WindowType.Visualizer;
            CreateNewWindow(winType, null, true);
            // activeWindow[0] is the window just created, because this is the first window added
            // to the list.
            Application.Current.MainWindow = activeWindow[0] as Window;

            if (userAgreementWindow != null)
                userAgreementWindow.Close();
            
        }
        #endregion

        #region Computer and OS Information
        /// <summary>
        /// Both counts are always reported as zero.
        /// </summary>
        public static void WindowTypeInformation(out int normalWindowCount, out int xlWindowCount)
        {
            normalWindowCount = 0;
            xlWindowCount = 0;
        }

        /// <summary>
        /// Support OS is Win8.1 and up, get this string will equal 6.3, 10.0.
        /// </summary>
        public string FullOSVersion
        {
            get
            {
                return osVersion;
            }
        }

        /// <summary>
        /// Turns the stored version string into a major Windows number. "6.1" gives 7, "6.2" and
        /// "6.3" give 8, and "10.0" gives 10. An empty string, or 6 with any other minor part,
        /// stays at the default of 7.
        /// </summary>
        public int OSVersion
        {
            get
            {
                int version = 7;
                if (!string.IsNullOrEmpty(FullOSVersion))
                {
                    string[] items = FullOSVersion.Split(new char[] { '.' });
                    if (items[0] == "6")
                    {
                        if (items[1] == "1")
                        {
                            version = 7;
                        }

                        if (items[1] == "3" || items[1] == "2")
                        {
                            version = 8;
                        }
                    }
                    else
                    {
                        // Any major part other than 6 is used as the number directly;
                        // Convert.ToInt32 throws if it is not numeric.
                        version = Convert.ToInt32(items[0]);
                    }
                }
                return version;
            }
        }

        public string AddressWidth
        {
            get
            {
                return _addressWidth;
            }
        }
        #endregion

        #region CreateNewWindow

        /// <summary>
        /// Opens or creates the settings key under the current user and records which window type
        /// was last started. CreateNewWindow calls it without an argument, so it writes
        /// "Visualizer" there.
        /// </summary>
        private void setInitVisualizerType(bool isXL = false)
        {
            RegistryKey regKey = Registry.CurrentUser.CreateSubKey(SettingPage.settingRegPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            if (regKey != null)
            {
                if (!isXL)
                {
                    regKey.SetValue("WindowType", "Visualizer");
                }
                else
                {
                    regKey.SetValue("WindowType", "XLVisualizer");
                }
            }
        }

        /// <summary>
        /// Opens a new window unless four are already registered, in which case it returns null.
        /// Only the Visualizer type builds a window here; for other types the returned window is
        /// null. The window is added to activeWindow before Show, so it counts towards the limit
        /// immediately.
        /// </summary>
        public Window CreateNewWindow(WindowType type, ICCamera camera = null, bool isAppStart = false)
        {
            if (MainCenterControl.activeWindow.Count< 4)
            {
                Window newWindow = null;
                if (type == WindowType.Visualizer)
                {
                    setInitVisualizerType();

                    newWindow = new MainWindow();

                    if (newWindow != null)
                    {
                        // A window created before any stored agreement was found shows its guide
                        // info.
                        if (!isAlreadyAgreed)
                        {
                            (newWindow as MainWindow).showGuideInfo = true;
                        }
                        // Later windows copy the camera list entries of the first window so they
                        // offer the same devices right away.
                        if (MainCenterControl.activeWindow.Count > 0)
                        {
                            ComboBox comboBox1 = null;
                            
                            if (MainCenterControl.activeWindow[0] is MainWindow)
                            {
                                comboBox1 = (MainCenterControl.activeWindow[0] as MainWindow).cameraSelection.cameraList;
                            }

                            foreach (object cmb in comboBox1.Items)
                            {
                                (newWindow as MainWindow).cameraSelection.cameraList.Items.Add(cmb);
                            }
                        }

                        MainCenterControl.activeWindow.Add(newWindow);
                    }
                    newWindow.Show();
                }

                // Only the startup call installs the keystone engine factory and starts camera
                // monitoring, so these run once, for the first window.
                if (isAppStart)
                {
                  

                    // The factory must be set before monitoring starts so that streams opened
                    // during monitoring can get an engine.
                    ICCameraStreamProxy.sharedProxy.m_NewKeystoneEngineCallback = NewKeystoneEngineCallback;

                    VICameraProxy.SharedProxy.StartMonitor(ICLog.IsSupportedLog, true, true);

                    //[SP-3968]
                    if (!(newWindow as MainWindow).isWin7)//Win7 會有閃爍機器碼的問題
                        (newWindow as MainWindow).showSavedPair_iDocCam();
                }

                return newWindow;
            }
            return null;
        }
        #endregion

        #region NewKeystoneEngineCallback

        /// <summary>
        /// Factory handed to the stream proxy; each call returns a new engine instance.
        /// </summary>
        IKeystoneEngine NewKeystoneEngineCallback()
        {
            return new DORMETROKeystoneEngine();
        }

        #endregion

        #region Initialized Parameter

        /// <summary>
        /// Backing field for sharedSingleInstance; it stays null until the first access.
        /// </summary>
        private static MainCenterControl m_mainCenterControl = null; //設為null，直到呼叫SingleInstance才初始化，確保其為null時為單Instance

        /// <summary>
        /// Shared registry of open windows, used for the window limit, camera list copying, pipe
        /// snapshot targets and the shutdown check. Entries are stored as objects and cast to
        /// MainWindow where they are used.
        /// </summary>
        static public List<Object> activeWindow = new List<Object>();
        
        /// <summary>
        /// Held so checkActiveWindowIsAllClosed can abort them at shutdown.
        /// </summary>
        private Thread TWAINThread = null;
        private Thread WIAThread = null;

        /// <summary>
        /// Set when the registry shows the current version was already accepted.
        /// </summary>
        private bool isAlreadyAgreed = false;
        private UserAgreementWindow userAgreementWindow = null;

        private System.Windows.Forms.FolderBrowserDialog dialog = null;
        /// <summary>
        /// Creates one dialog on first use and returns that same instance afterwards, so a folder
        /// chosen earlier can carry over between uses.
        /// </summary>
        public System.Windows.Forms.FolderBrowserDialog FolderBrowserDialog
        {
            get
            {
                if (dialog == null) { dialog = new System.Windows.Forms.FolderBrowserDialog(); }
                return dialog;
            }
        }

        /// <summary>
        /// Loop condition for the TWAIN pipe thread; both the connection loop and the read loop
        /// check it.
        /// </summary>
        private bool isSupportTWAIN = false;
        #endregion

        #region UI Setting Function

        /// <summary>
        /// The lock and settings queries in this region return fixed values: multi-window settings
        /// are never locked and the selection type is the enum default.
        /// </summary>
        public bool IsLockSettingsMultiWindow
        {
            get
            {
                return false;
            }
        }

        public bool IsLockSettingsSelectionIndex
        {
            get
            {
                return false;
            }
        }

        public ICFunctionIconMode.FunctionIconType LockSettingsSelectionType
        {
            get
            {
                ICFunctionIconMode.FunctionIconType type = default(ICFunctionIconMode.FunctionIconType);
                return type;
            }
        }

        #endregion

      

        #region VICommonString
        /// <summary>
        /// Shared key names, kept as constants so different parts of the app use the same spelling.
        /// </summary>
        public abstract class VICommonString
        {
            public const string RotateValue = "RotateValue";
            public const string MirrorType = "MirrorType";

            public const string TWAINStatus = "TWAINStatus";
            public const string LockPrimaryStatus = "LockPrimaryStatus";

            public const string SettingsDisplayStatus = "SettingsDisplayStatus";
            public const string SettingsSelectionType = "SettingsSelectionType";
            public const string LockSettingsSelectionStatus = "LockSettingsSelectionStatus";
            public const string NewNoteIconStatus = "NewNoteIconStatus";

            public const string Version = "Version";
            public const string ReleaseDate = "ReleaseDate";
            public const string ReleaseNote = "ReleaseNote";
            public const string Language = "Language";
            public const string Path = "Path";
        }
        #endregion

        #region VINotification
        /// <summary>
        /// Notification names for the notification center. The constructor observes WindowsClosed
        /// through the same literal text and also observes ManagerTrayWnd.
        /// </summary>
        public abstract class VINotification
        {

            public const string WindowsClosed = "WindowsClosed";
            public const string RotateChanged = "RotateChanged";
            public const string MirrorChanged = "MirrorChanged";
            public const string LockInterface = "LockInterface";
            public const string TWAINChanged = "TWAINChanged";
            public const string LockPrimaryFunction = "LockPrimaryFunction";
            public const string DisplaySettingsChanged = "DisplaySettingsChanged";

            /* Snapshot */
            public const string SnapshotSettingChanged = "SnapshotSettingChanged";
            public const string KeepCameraSettingAction = "KeepCameraSettingAction";

            /* Record Audio */
            public const string RecordAudioSettingsChanged = "RecordAudioSettingsChanged";

            /* Transform App Language */
            public const string TransformAppLanguage = "TransformAppLanguage";

            /* Display Update App Icon New */
            public const string DisplayUpdateIconStatus = "DisplayUpdateIconStatus";

            /*UserAccount*/
            public const string UserAccount = "UserAccount";


            public const string ManagerTrayWnd = "ManagerTrayWnd";
        }
        #endregion

        #region public enum
        public enum WindowActionType
        {
            None,

            Minimize,
            FullScreen,
            UnFullScreen,
            Close,

            Settings,
            NewWindow,
            SwitchMode,
            CameraStatus
        }

        public enum WindowType
        {
            Visualizer,
            XLVisualizer,
            windowType_PIP
        }

        public enum SettingsMode
        {
            None,
            Grneral,
            Snapshot,
            Recording,
            TimeLapse,
            LiveBoradcast,
            About
        }

        public enum AdjustMenu
        {
            Device = 0,
            DeviceSwitch = 1,
            Zoom = 2,
            RotateMirror = 3,
            Rotation180 = 4,
            Resolution = 5,
            ResolutionRatio = 6,
            Exposure = 7,
            Whitebalance = 8,
            ManualFocus = 9,
            Filter = 10,
            Light = 11,
        }

        public enum ActionMenu
        {
            None = 0,
            Device = 1,
            RotateMirror = 2,
            Zoom = 3,
            Resolution = 4,
            Exposure = 5,
            Whitebalance = 6,
            ManualFocus = 7,
            Filter = 8,
            OCRLanguage = 9,
            AspectRatio = 10,
            StopMotion = 11,
            PenOption = 12,
            EraserOption = 13,
            XLMenu = 14,
            PIPDevice = 15,
            SettingPage = 16,
            ShowGrid = 17,
            Freeze = 18
        }

        public enum MenuEnableMode
        {
            None = 0,
            InitializeDevice = 1,
            ReceiveStream = 2,
            Normal = 3,
            Freeze = 4
        }

        public enum FileNameFormat
        {
            Default,
            Date,
            Custom,
            AlwaysAsk
        }

        public enum TilteMenu
        {
            Settings = 0,
            NewWindow = 1,
            Mode = 2,
            CameraStatus = 3,
            Minimize = 4,
            FullScreen = 5,
            Close = 6
        }

        public enum MirrorType
        {
            None,
            Vertical,
            Horizontal,
            Both
        }

        public enum DragMoveType
        {
            TitileBar,
            Windows
        }

        /// <summary>
        /// Explicit numbers fix each ratio's integer value.
        /// </summary>
        public enum DisplayRatioType
        {
            Auto = 0,
            FreeForm = 1,
            Square = 2,
            ThreeToTwo = 3,
            FourToThree = 4,
            SixteenToNine = 5
        }

        public enum MaskType
        {
            None,
            Annotation,
            QRCode,
            ScanDocument,
            ZoomMover,
            StopMotion
        }

        public enum AnnotationColorType
        {
            Black,
            Gray,
            White,
            Red,
            Yellow,
            Blue
        }

        public enum CameraSetting
        {
            Zoom,
            Mirror,
            Rotate,
            Resolution,
            AutoExposure,
            ExposureValue,
            AutoWhiteBalance,
            WhiteBalanceValue,
            AutoFocus,
            FocusValue,
            FilterType,

            Brightness,
            Contrast,
            Gamma,
            Hue,
            Saturation,
            Sharpness,
            PowerLineFrequency,
            LightStatus,
        }

        public enum AppendFunction
        {
            Light,
            Freeze,
            PIPScreen,
            ReadMode,
            Gridlines,
            Focus
        }

        public enum MagnifierType
        {
            Magnifier,
            ReadMode
        }

        public enum RefreshDeviceType
        {
            None,
            Initialization,
            Attached,
            Detached
        }

        public enum MessageType
        {
            None,
            UpdateInfo,
            Progress,
            Message,
            BarcodeResult,
            DownloadOCR,
            RecordFormatLimit,
            WirelessCameraLogin,
            StopMotionOption,
            ResetSNOption,
            ReplaceFileOption
        }

        public enum VideoFormat
        {
            H264,
            WMV3,
        }

        public enum LiveBroadcastType
        {
            RtmpServer,
            Youtube,
        }
        #endregion

        /// <summary>
        /// The multi-window function is never locked, whatever the sender.
        /// </summary>
        public bool IsLockMultiWindowFunction(object sender)
        {
            return false;
        }

        /// <summary>
        /// Reports every adjust menu as locked for any camera.
        /// </summary>
        public bool IsLockDeviceAdjustMenu(ICCamera camera, AdjustMenu menu)
        {
            return true;
        }

        /// <summary>
        /// Reports every title menu as locked.
        /// </summary>
        public bool IsLockTitleMenu(TilteMenu menu)
        {
            return true;
        }

        public bool IsLockCloseApp
        {
            get { return false; }
        }

        public bool IsTWAINAction
        {
            get { return false; }
        }

        /// <summary>
        /// TWAIN pipe server. It waits for a client, then reads lines until an empty line, end of
        /// stream or a cleared flag. Each "NamePipeSnapshotForTWAIN" line triggers a snapshot with
        /// argument 1 on the first window, if one is open. When the client disconnects, the using
        /// block disposes the pipe and a new server instance waits for the next client.
        /// </summary>
        private void NamedPipeServerStreamAction()
        {
            try
            {
                while (isSupportTWAIN)
                {
                    using (NamedPipeServerStream streamForTWAIN = new NamedPipeServerStream("dormetroPipe"))
                    {
                        if (streamForTWAIN != null)
                        {
                            streamForTWAIN.WaitForConnection();
                            StreamReader sr = new StreamReader(streamForTWAIN);
                            string cmd = string.Empty;
                            // ReadLine returns null after the client disconnects, which ends the
                            // inner loop; an empty line ends it too.
                            while (isSupportTWAIN && !string.IsNullOrEmpty(cmd = sr.ReadLine()))
                            {
                                if (cmd == "NamePipeSnapshotForTWAIN")
                                {
                                    if (MainCenterControl.activeWindow.Count > 0 && MainCenterControl.activeWindow[0] is MainWindow)
                                    {
                                        (MainCenterControl.activeWindow[0] as MainWindow).doSnapshot_for_TWAIN(1);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // An exception ends the thread for good. When logging is supported, the thread id
                // and exception text are posted as a "Logger" notification, which PrintLogger
                // passes to the log.
                if (ICLog.IsSupportedLog)
                {
                    Hashtable hash = new Hashtable { { "0", Thread.CurrentThread.ManagedThreadId }, { "1", e.ToString() } };
                    NSNotificationCenter.defaultCenter.postNotification(
                        "Logger", this, hash);
                }
            }
        }

        /// <summary>
        /// WIA pipe server. Each client connection triggers one snapshot with argument 2 on the
        /// first window, without reading any data, and then the pipe is recreated for the next
        /// connection. An exception ends the thread without any logging.
        /// </summary>
        private void NamedPipeServerStreamAction_forWIA()
        {
            try
            {
                while (true)
                {
                    using (NamedPipeServerStream streamForWIA = new NamedPipeServerStream("dormetroPipe_WIA"))
                    {
                        if (streamForWIA != null)
                        {
                            streamForWIA.WaitForConnection();
                            StreamReader sr = new StreamReader(streamForWIA);
                            if (MainCenterControl.activeWindow.Count > 0 && MainCenterControl.activeWindow[0] is MainWindow)
                            {
                                (MainCenterControl.activeWindow[0] as MainWindow).doSnapshot_for_TWAIN(2);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// The continuous flag keeps the request in force until the next call. With isAction the
        /// display is kept on as well; without it only the system is kept awake and the display may
        /// turn off.
        /// </summary>
        internal void PreventSystemSleep(bool isAction = false)
        {
            if (isAction)
                SetThreadExecutionState(ExecutionFlag.System | ExecutionFlag.Display | ExecutionFlag.Continus);
            else
                SetThreadExecutionState(ExecutionFlag.System | ExecutionFlag.Continus);
        }

        private void TaskbarManager(string notificationName, object sender, object userInfo)
        {

        }

        /// <summary>
        /// Always reports that the virtual keyboard is not supported.
        /// </summary>
        public void SupportedVirtualKeyboard(object sender, string windowTitle, out bool isSupported)
        {
            isSupported = false;
        }

        /// <summary>
        /// Handler for "Logger" notifications; the payload, such as the Hashtable posted by the
        /// TWAIN thread, goes straight to the shared log.
        /// </summary>
        private void PrintLogger(string notificationName, object sender, object userInfo)
        {
            ICLog.SharedLog.PrintLog(userInfo);
        }
    }

}
