/*
 * Keeps a combo box of attached cameras in step with the "DeviceAttached", "DeviceDetached" and
 * "DeviceInfoUpdated" notifications. When the selection changes, it switches the camera and
 * rebuilds the model-specific controls: the pair toggle, the lens radio buttons, the AI mic
 * buttons and the advanced settings button. User changes are not applied here but passed out
 * through public delegate fields (uvc_adjust, switchCameraTo, ViewModeChanged, tilt_adjust, the
 * pair callbacks), which the owner assigns. The owner sends camera ranges back through
 * initUVC_AdjustRange and updateUVC_AdjustRange. Notification handlers move their work onto the UI
 * thread with the Dispatcher. IsUpdatingCameras and real_action_to_pair stop the page's own event
 * handlers from acting while it changes controls in code.
 */
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.ToolKit;
using ICCustomControlKit = com.dormetro.windows.CustomControlKit;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ICCamerasManager = com.dormetro.windows.CameraKit.ICCameraManager;
using ICNetCameraIDocCam = com.dormetro.windows.CameraKit.ICCameraWirelessIDocCam;
using ICNetCameraIDocCamWebRTC = com.dormetro.windows.CameraKit.ICCameraWirelessIDocCamWebRTC;
using ICCameraV4KPro = com.dormetro.windows.CameraKit.ICCameraV4K_PRO;

namespace com.dormetro.windows.Visualizer
{
    #region delegate

    /// <summary>
    /// Interaction logic for DeviceSettingPage.xaml
    /// </summary>
    public partial class DeviceSettingPage : BaseSettingWindow
    {
        /// <summary>
        /// Reset when the list is first filled and each time an attach passes the snapshot and
        /// three-second check in UpdateDevice, so a burst of attaches within three seconds can
        /// auto-switch at most once.
        /// </summary>
        private DateTime _lastAutoSelectCameraDateTime = DateTime.Now;

        /// <summary>
        /// Invoked from DeviceSettingPage_IsVisibleChanged when the page is hidden; it is
        /// null-checked there, so leaving it unassigned is allowed.
        /// </summary>
        public delegate void deleSaveUVC_Setting();
        public deleSaveUVC_Setting saveUVC_Setting = null;
        /// <summary>
        /// The pair and unpair callbacks run only while real_action_to_pair is true and the
        /// selected item is an ICNetCameraIDocCam.
        /// </summary>
        public delegate void deleToPair_iDocCam(ICCamera iDocCam);
        public deleToPair_iDocCam ToPair_iDocCam = null;
        public delegate void deleToUnpair_iDocCam(ICCamera iDocCam);
        public deleToUnpair_iDocCam ToUnpair_iDocCam = null;

        /// <summary>
        /// Loaded once and shared by every lens button that is rebuilt; they match the type names
        /// "Normal", "Front", "Ultra Wide" and "Telephoto" returned by getCameraType.
        /// </summary>
        private BitmapImage img_CameraTypeNormal = new BitmapImage(new Uri("pack://application:,,,/Assets/210120cameraType/cam_normal.png"));
        private BitmapImage img_CameraTypeFront = new BitmapImage(new Uri("pack://application:,,,/Assets/210120cameraType/cam_front.png"));
        private BitmapImage img_CameraTypeUltraWide = new BitmapImage(new Uri("pack://application:,,,/Assets/210120cameraType/cam_wide.png"));
        private BitmapImage img_CameraTypeTelephoto = new BitmapImage(new Uri("pack://application:,,,/Assets/210120cameraType/cam_telephoto.png"));

        /// <summary>
        /// Icons for the Totem lens types "cam_fov_80" and "cam_fov_120".
        /// </summary>
        private BitmapImage img_totem_fov_80 = new BitmapImage(new Uri("pack://application:,,,/Assets/220420totemCameraType/btn_camera_totem_fov80.png"));
        private BitmapImage img_totem_fov_120 = new BitmapImage(new Uri("pack://application:,,,/Assets/220420totemCameraType/btn_camera_totem_fov120.png"));

        /// <summary>
        /// Cleared in UpdateDevice when the camera it holds is detached.
        /// </summary>
        ICCamera nowSelectedCamera = null;

        public DeviceSettingPage()
        {
            InitializeComponent();
            // All three device notifications go to UpdateDevice, which tells them apart by
            // notification name.
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceAttached", UpdateDevice);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceDetached", UpdateDevice);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceInfoUpdated", UpdateDevice);

            // "refreshMenu" rebuilds the lens list for WebRTC cameras, and "pairFail" resets the
            // pair toggle and shows an alert.
            NSNotificationCenter.defaultCenter.addNotificationObserver("refreshMenu", refreshCamListFor_iDocCamWebRTC);
            NSNotificationCenter.defaultCenter.addNotificationObserver("pairFail", refreshPairStatus);
            // Hiding the page triggers saveUVC_Setting.
            this.IsVisibleChanged += new DependencyPropertyChangedEventHandler(DeviceSettingPage_IsVisibleChanged);

            MISC.unifyGroupChildName(iDocCam_CamList);
        }

        /// <summary>
        /// True only while UpdateDevice clears and refills cameraList.
        /// deviceComboBox_SelectionChanged returns early while it is set, so the passing selection
        /// changes caused by Clear and Add do not switch cameras.
        /// </summary>
        private bool IsUpdatingCameras;

        /// <summary>
        /// userInfo is expected to be the ICCamera concerned. The combo box holds the same ICCamera
        /// objects as the manager, and they are matched by reference.
        /// </summary>
        private void UpdateDevice(string notificationName, object sender, object userInfo)
        {
            // Notifications may come from any thread, so the work is queued on the page's
            // Dispatcher at Background priority. It runs after pending input and render work.
            Dispatcher.InvokeAsync(
                () =>
                {
                    // With null userInfo the list is left as it is, but the
                    // "DeviceChange_ui_have_updated" notification below is still posted.
                    if (userInfo != null)
                    {
                        ICCamera cam = userInfo as ICCamera;
                        switch (notificationName)
                        {
                            case "DeviceAttached":
                                // Elapsed time since the last auto-select is measured before the
                                // list or the timestamp changes.
                                double timeSeconds = (DateTime.Now - _lastAutoSelectCameraDateTime).TotalSeconds;
                                List<ICCamera> cams = ICCamerasManager.sharedManager.cameras;
                                // On the first attach, the list is filled in manager order and
                                // index 0 is selected. That raises SelectionChanged, which
                                // switches to that camera.
                                if (cameraList.Items.Count == 0)
                                {
                                    foreach (ICCamera c in cams) cameraList.Items.Add(c);
                                    _lastAutoSelectCameraDateTime = DateTime.Now;
                                    cameraList.SelectedIndex = 0;
                                }
                                else
                                {
                                    // By default the selection follows the previously selected
                                    // camera object to wherever it lands in the rebuilt list.
                                    int index = cameraList.SelectedIndex;
                                    ICCamera oldSelectedCam = cameraList.SelectedItem as ICCamera;
                                    // Auto-switch applies only when the snapshot-mode button is
                                    // not active and more than three seconds have passed. Example:
                                    // a second camera attaches 5 s after the last auto-select with
                                    // the wired option "True"; it becomes the selection if it is
                                    // first in the manager list.
                                    if (!(Owner as MainWindow).split_snapshotModeBtn.IsAction && timeSeconds > 3)
                                    {
                                        _lastAutoSelectCameraDateTime = DateTime.Now;
                                        if (cam is ICIPEVOCamera && MainWindow.settingPage.getConfigs()["AutoSwitchToIncomingDORMETROWiredCamera"] == "True")
                                        {
                                            // For wired cameras, "first" means the first camera in
                                            // the manager list of any type. A newly attached
                                            // camera that is not first leaves the selection
                                            // unchanged.
                                            ICCamera firstDORMETROWiredCam = cams.First();
                                            if (cam == firstDORMETROWiredCam)
                                            {
                                                oldSelectedCam = firstDORMETROWiredCam;
                                            }
                                        }
                                        else if (ICCamerasManager.IsDormetroWirelessCamera(cam) && MainWindow.settingPage.getConfigs()["AutoSwitchToIncomingDORMETROWirelessCamera"] == "True")
                                        {
                                            // For wireless cameras, the newcomer must be the first
                                            // wireless camera in the manager list.
                                            ICCamera firstDORMETROWirelessCam = cams.First(x => ICCamerasManager.IsDormetroWirelessCamera(x));
                                            if (cam == firstDORMETROWirelessCam)
                                            {
                                                oldSelectedCam = firstDORMETROWirelessCam;
                                            }
                                        }
                                    }
                                    // The list is rebuilt in full so its order matches the manager
                                    // list.
                                    IsUpdatingCameras = true;
                                    cameraList.Items.Clear();
                                    for (int i = 0, l = cams.Count; i < l; i++)
                                    {
                                        ICCamera c = cams[i];
                                        // Example: the list was [A,B] with B selected at index 1,
                                        // and the manager now holds [C,A,B]; B is found at i = 2,
                                        // so index becomes 2. If the target is missing, index
                                        // keeps the old SelectedIndex.
                                        if (c == oldSelectedCam)
                                            index = i;
                                        cameraList.Items.Add(c);
                                    }
                                    IsUpdatingCameras = false;
                                    // Clear left the selection at -1. With the flag now false,
                                    // this assignment raises SelectionChanged once and reruns the
                                    // per-camera setup.
                                    cameraList.SelectedIndex = index;
                                }
                                break;
                            case "DeviceDetached":
                                // The removal applies only if the camera is in the list.
                                if (cameraList.Items.Contains(cam))
                                {
                                    if (nowSelectedCamera == cam) nowSelectedCamera = null;
                                    cameraList.Items.Remove(cam);
                                }
                                // If items remain but the removal cleared the selection, the first
                                // camera is selected, which switches to it through the selection
                                // handler.
                                if (cameraList.Items.Count < 1) break;
                                if (cameraList.SelectedIndex < 0) cameraList.SelectedIndex = 0;
                                break;
                            case "DeviceInfoUpdated":
                                // Remove and Insert of the same object at the same index make the
                                // combo box show the camera's updated info. Removing the selected
                                // item clears the selection, so it is set back only when the
                                // updated camera was the selected one. That reruns the selection
                                // handler and switchCameraTo.
                                int oldindex = cameraList.SelectedIndex;
                                int newindex = cameraList.Items.IndexOf(cam);
                                if (newindex >= 0)
                                {
                                    cameraList.Items.RemoveAt(newindex);
                                    cameraList.Items.Insert(newindex, cam);
                                    if (oldindex == newindex)
                                    {
                                        cameraList.SelectedIndex = newindex;
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                    }
                    // Posted after every notification, including a null userInfo or an unknown
                    // name, once the list changes above have run.
                    NSNotificationCenter.defaultCenter.postNotification("DeviceChange_ui_have_updated", null, null);
                }
                , System.Windows.Threading.DispatcherPriority.Background
                );
        }


        /// <summary>
        /// Called without a null check from AdvancedSettingsButton_Click, so it must be assigned
        /// before the button can be clicked.
        /// </summary>
        public delegate void delegateCameraAdvanceSettingClick();
        public delegateCameraAdvanceSettingClick cameraAdvanceSettingClick;

        /// <summary>
        /// Reruns the full selection setup for the current camera; the handler does not use its
        /// arguments, so nulls are accepted.
        /// </summary>
        public void trigger_comboBoxChange()
        {
            deviceComboBox_SelectionChanged(null, null);
        }

        private void AdvancedSettingsButton_Click(object sender, RoutedEventArgs e)
        {
            cameraAdvanceSettingClick();
        }

        /// <summary>
        /// Selects lens 1 on the selected iDocCam and then passes the camera to switchCameraTo
        /// again. Exceptions are swallowed, so a failed switch leaves the UI unchanged.
        /// </summary>
        private void cam1_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (cameraList.SelectedItem != null &&
                    cameraList.SelectedItem is ICNetCameraIDocCam)
                {
                    ((ICNetCameraIDocCam)(cameraList.SelectedItem)).useCamNum(1);
                    switchCameraTo((ICNetCameraIDocCam)cameraList.SelectedItem);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Same as cam1_Checked but selects lens 2.
        /// </summary>
        private void cam2_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (cameraList.SelectedItem != null &&
                cameraList.SelectedItem is ICNetCameraIDocCam)
                {
                    ((ICNetCameraIDocCam)(cameraList.SelectedItem)).useCamNum(2);
                    switchCameraTo((ICNetCameraIDocCam)cameraList.SelectedItem);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Clearing the selection lets the same camera be picked again with a real
        /// SelectionChanged. The -1 assignment itself runs the handler, which hides both lens lists
        /// and stops at its null check.
        /// </summary>
        public void makeCameraReselectableAction(ICCamera reSelectableCam)
        {
            cameraList.SelectedIndex = -1;
        }

        /// <summary>
        /// Relabels the iDocCam lens buttons from the current language resources. The match uses
        /// TypeTag, which keeps the raw type name set when the button was built. Invoke runs this
        /// synchronously on the UI thread.
        /// </summary>
        public void refresh_iDocCam_lang()//20200612
        {
            Application.Current.Dispatcher.Invoke((Action)delegate {
                try
                {
                    foreach (Object obj in iDocCam_CamList.Children)
                    {
                        if (obj is ICCustomControlKit.ICImageRadioButton)
                        {
                            string typeTag = (((ICCustomControlKit.ICImageRadioButton)obj).TypeTag).ToString();

                            if (typeTag == "Normal")
                            {
                                ((ICCustomControlKit.ICImageRadioButton)obj).Content = Application.Current.Resources["lang_cameraTypeNormal"];
                            }
                            else if (typeTag == "Front")
                            {
                                ((ICCustomControlKit.ICImageRadioButton)obj).Content = Application.Current.Resources["lang_cameraTypeFront"];
                            }
                            else if (typeTag == "Ultra Wide")
                            {
                                ((ICCustomControlKit.ICImageRadioButton)obj).Content = Application.Current.Resources["lang_cameraTypeUltraWide"];
                            }
                            else if (typeTag == "Telephoto")
                            {
                                ((ICCustomControlKit.ICImageRadioButton)obj).Content = Application.Current.Resources["lang_cameraTypeTelephoto"];
                            }
                            // The tooltip is reset from the new content for every image radio
                            // button, including ones whose TypeTag matched none of the four names.
                            ToolTipService.SetToolTip((((ICCustomControlKit.ICImageRadioButton)obj)), ((ICCustomControlKit.ICImageRadioButton)obj).Content);
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            });
        }

        /// <summary>
        /// Central handler for a camera selection. It hides both lens lists, switches the camera,
        /// then sets up the controls for that model. Order matters: the lists stay hidden unless a
        /// branch below shows them again.
        /// </summary>
        private void deviceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored while UpdateDevice is rebuilding the list.
            if (IsUpdatingCameras) return;
            iDocCam_CamList.Visibility = Visibility.Collapsed;//20191106
            totem_CamList.Visibility = Visibility.Collapsed;//220420

            ICCamera cam = cameraList.SelectedItem as ICCamera;
            // A cleared selection (index -1) stops here with both lens lists hidden.
            if (cam == null) return;
            // The switch happens before any model-specific control below is set up, and it is
            // called without a null check.
            switchCameraTo(cam);
            if (cam != null)
            {
                AdvancedSettingsButton.Visibility = (cam.hasCapability(ICCamera.Capability.ProAdvanceSettings) ? Visibility.Visible : Visibility.Collapsed);
                iDocCam_Pair_Status.Visibility = Visibility.Collapsed;
                pairingAni_Icon.Visibility = Visibility.Collapsed;
                // The AI mic label is shown for V4K Pro and P2V Ultra but their buttons are
                // disabled. Only Totem120 gets working buttons, and selecting it also turns
                // rotation off.
                if (cam is ICCameraV4KPro || cam is ICCameraP2VUltra)
                {
                    AI_MIC_label.Visibility = Visibility.Visible;
                    AI_MicOn.IsEnabled = false;
                    AI_MicOff.IsEnabled = false;
                }
                else if (cam is ICCameraTotem120)
                {
                    AI_MIC_label.Visibility = Visibility.Visible;
                    AI_MicOn.IsEnabled = true;
                    AI_MicOff.IsEnabled = true;
                    cam.setRotate(false);
                }
                else
                {
                    AI_MIC_label.Visibility = Visibility.Collapsed;
                }
                // Only VZR and VZX models leave this handler with the advanced settings button
                // visible.
                if(cam is ICCameraVZR|| cam is ICCameraVZX)
                {
                    AdvancedSettingsButton.Visibility = Visibility.Visible;
                }
                else
                {
                    AdvancedSettingsButton.Visibility = Visibility.Collapsed;
                }
                // The list keeps a top margin of 15. Its bottom margin is 0 when the advanced
                // button shows and 20 when it does not, and it is assigned only when it differs.
                if (AdvancedSettingsButton.Visibility == Visibility.Visible)
                {
                    if (cameraList.Margin.Bottom != 0) cameraList.Margin = new Thickness(0, 15, 0, 0);
                }
                else
                {
                    if (cameraList.Margin.Bottom != 20) cameraList.Margin = new Thickness(0, 15, 0, 20);
                }


                if (cam is ICNetCameraIDocCam)
                {
                    // The pair toggle is hidden on Windows 7 and for cameras whose instance name
                    // contains "WHITEBOARD" in any letter case, since ToUpper is used before
                    // Contains.
                    if ((Owner as MainWindow).isWin7 || ((ICCamera)(cam as ICNetCameraIDocCam)).CameraInstanceName.ToUpper().Contains("WHITEBOARD"))
                    {
                        iDocCam_Pair_Status.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        iDocCam_Pair_Status.Visibility = Visibility.Visible;
                    }

                    // Both firmware and SW versions are read fresh from the camera each time the
                    // selection changes.
                    string firmwareVersion = "";
                    ((ICCamera)(cam as ICNetCameraIDocCam)).getFirmwareVersion(out firmwareVersion);
                    // The lens list needs a firmware string that parses as an integer of at least
                    // 30 and a camera with two or more lenses. An empty or non-numeric firmware
                    // string, such as "", fails TryParse and keeps the list hidden.
                    if (int.TryParse(firmwareVersion, out int fwVersion) && fwVersion >= 30 && (cam as ICNetCameraIDocCam).camCount >= 2)
                    {
                        iDocCam_CamList.Visibility = Visibility.Visible;
                        // Version compares field by field, so "3.10.0" counts as newer than
                        // "3.3.0". Below 3.3.0 the list is shown but not rebuilt, so it keeps its
                        // earlier children.
                        if (new Version((cam as ICNetCameraIDocCam).getSW_Version()) >= new Version("3.3.0"))
                        {
                            iDocCam_CamList.Children.Clear();

                            // A new group name on every rebuild keeps these buttons in their own
                            // radio group. It stays apart from the Totem list and any earlier set
                            // of buttons.
                            string gID = Guid.NewGuid().ToString();

                            for (int i = 0; i < (cam as ICNetCameraIDocCam).camCount; i++)
                            {
                                ICCustomControlKit.ICImageRadioButton tempRadioButton = new ICCustomControlKit.ICImageRadioButton();
                                tempRadioButton.GroupName = "camGrp_" + gID;
                                // Numbering is 1-based: i = 0 gives the name "cam1" and Tag "1".
                                // iDocCam_changeCam finds buttons by Name, and iDocCamCam_Checked
                                // reads the lens number from Tag.
                                tempRadioButton.Name = "cam" + ((i + 1).ToString());

                                // Each reported type chooses the icon and localized label. A type
                                // outside the four known names gets neither.
                                string typeName = ((cam as ICNetCameraIDocCam).getCameraType(i + 1));

                                if (typeName == "Normal")
                                {
                                    tempRadioButton.Image = img_CameraTypeNormal;
                                    tempRadioButton.Content = Application.Current.Resources["lang_cameraTypeNormal"];
                                }
                                else if (typeName == "Front")
                                {
                                    tempRadioButton.Image = img_CameraTypeFront;
                                    tempRadioButton.Content = Application.Current.Resources["lang_cameraTypeFront"];
                                }
                                else if (typeName == "Ultra Wide")
                                {
                                    tempRadioButton.Image = img_CameraTypeUltraWide;
                                    tempRadioButton.Content = Application.Current.Resources["lang_cameraTypeUltraWide"];
                                }
                                else if (typeName == "Telephoto")
                                {
                                    tempRadioButton.Image = img_CameraTypeTelephoto;
                                    tempRadioButton.Content = Application.Current.Resources["lang_cameraTypeTelephoto"];
                                }

                                tempRadioButton.Margin = new Thickness(5, 0, 5, 0);
                                // TypeTag keeps the raw type name so refresh_iDocCam_lang can
                                // relabel the button after a language change.
                                tempRadioButton.TypeTag = typeName.ToString();
                                ToolTipService.SetToolTip((tempRadioButton), tempRadioButton.Content.ToString());
                                tempRadioButton.VerticalContentAlignment = VerticalAlignment.Center;
                                // Checking a button selects that lens through useCamNum and
                                // switches to the camera again.
                                tempRadioButton.Checked += iDocCamCam_Checked;
                                tempRadioButton.Tag = (i + 1).ToString();
                                tempRadioButton.Foreground = new SolidColorBrush(Colors.White);
                                tempRadioButton.FontSize = 13;
                                tempRadioButton.Style = ((Style)Application.Current.FindResource("cameraTypeRadioButtonStyle"));

                                // initUsingCamNumber is called only after every lens button has
                                // been added.
                                iDocCam_CamList.Children.Add(tempRadioButton);
                            }

                            //20200612
                            (cam as ICNetCameraIDocCam).initUsingCamNumber();
                        }
                    }
                }
                #region 220420 totem120多鏡頭切換ui
                // Totem120 cameras with two or more lenses get their own lens list, built the same
                // way but without any firmware or version check.
                if (cam is ICCameraTotem120 && (cam as ICCameraTotem120).camCount >= 2)
                {
                    totem_CamList.Visibility = Visibility.Visible;
                    totem_CamList.Children.Clear();
                    // A separate random group name keeps Totem buttons from unchecking iDocCam
                    // buttons and the other way round.
                    string randGenGrpID = Guid.NewGuid().ToString();
                    for (int i = 0; i < (cam as ICCameraTotem120).camCount; i++)
                    {
                        ICCustomControlKit.ICImageRadioButton tempRadioButton = new ICCustomControlKit.ICImageRadioButton();
                        tempRadioButton.GroupName = "camGrp_" + randGenGrpID;
                        tempRadioButton.Name = "cam" + ((i + 1).ToString());

                        // Totem types are "cam_fov_80" and "cam_fov_120"; each chooses its icon
                        // and label.
                        string cameraType = ((cam as ICCameraTotem120).getCameraType(i + 1));

                        if (cameraType == "cam_fov_80")
                        {
                            tempRadioButton.Image = img_totem_fov_80;
                            tempRadioButton.Content = Application.Current.Resources["lang_cameraTypeFov80"];
                        }
                        else if (cameraType == "cam_fov_120")
                        {
                            tempRadioButton.Image = img_totem_fov_120;
                            tempRadioButton.Content = Application.Current.Resources["lang_cameraTypeFov120"];
                        }

                        tempRadioButton.Margin = new Thickness(5, 0, 5, 0);
                        tempRadioButton.TypeTag = cameraType.ToString();
                        ToolTipService.SetToolTip((tempRadioButton), tempRadioButton.Content.ToString());
                        tempRadioButton.VerticalContentAlignment = VerticalAlignment.Center;
                        // The Totem buttons are wired to totem_Cam_Checked instead of the iDocCam
                        // handler.
                        tempRadioButton.Checked += totem_Cam_Checked;
                        tempRadioButton.Tag = (i + 1).ToString();
                        tempRadioButton.Foreground = new SolidColorBrush(Colors.White);
                        tempRadioButton.FontSize = 13;
                        tempRadioButton.Style = ((Style)Application.Current.FindResource("cameraTypeRadioButtonStyle"));

                        totem_CamList.Children.Add(tempRadioButton);
                    }

                    (cam as ICCameraTotem120).initUsingCamNumber();

                }
                #endregion
            }
        }

        //20191106
        private void refreshPairStatus(string notificationName, object sender, object userInfo)
        {
            // Handles "pairFail". userInfo is expected to be a Hashtable with "Camera" and "msg"
            // entries, and it is passed into the queued delegate as its argument.
            Dispatcher.BeginInvoke((Action<object>)((object info) =>
            {
                ICCamera cam = cameraList.SelectedItem as ICCamera;
                // Failures for cameras other than the selected one are ignored.
                if (cam == null) return;
                //refreshPair
                if (((Hashtable)info)["Camera"] as ICCamera == cam)
                {
                    // The toggle is turned off without starting another pairing, and the pairing
                    // animation stops.
                    noAction_change_iDocCam_Pair_Status(false);
                    pairingAni_Icon.Visibility = Visibility.Collapsed;

                    try
                    {
                        // The default text is "Status message"; for example, Status 3 with message
                        // "timeout" gives "3 timeout". Missing keys or wrong types throw here and
                        // are swallowed, so no alert is posted.
                        String _alertMsg = ((Dictionary<string, object>)(((Hashtable)info)["msg"]))["Status"].ToString() + " " + ((Dictionary<string, object>)(((Hashtable)info)["msg"]))["message"].ToString();

                        // Statuses "6" and "5" are replaced by their localized texts.
                        if (((Dictionary<string, object>)(((Hashtable)info)["msg"]))["Status"].ToString() == "6")
                        {
                            _alertMsg = Application.Current.Resources["lang_iDocCam_pair_fail_6"].ToString();
                        }
                        else if (((Dictionary<string, object>)(((Hashtable)info)["msg"]))["Status"].ToString() == "5")
                        {
                            _alertMsg = Application.Current.Resources["lang_iDocCam_pair_fail_5"].ToString();
                        }


                        Hashtable userHashInfo = new Hashtable();
                        userHashInfo.Clear();
                        userHashInfo.Add("msg", _alertMsg);
                        // The text is handed on in a Hashtable under "msg" through an "alertMsg"
                        // notification.
                        NSNotificationCenter.defaultCenter.postNotification("alertMsg", null, userHashInfo);
                    }
                    catch (Exception ex)
                    {
                    }
                }
            }), new object[] { userInfo });
        }

        /// <summary>
        /// Handles "refreshMenu" for the selected camera only. It resets the page's per-camera
        /// controls, then rebuilds the lens list when the camera is a WebRTC iDocCam.
        /// </summary>
        private void refreshCamListFor_iDocCamWebRTC(string notificationName, object sender, object userInfo)
        {
            Dispatcher.BeginInvoke((Action<object>)((object info) =>
            {
                ICCamera cam = cameraList.SelectedItem as ICCamera;
                if (cam == null) return;
                //refreshPair
                if (((Hashtable)info)["Camera"] as ICCamera == cam)
                {
                    iDocCam_CamList.Visibility = Visibility.Collapsed;
                    totem_CamList.Visibility = Visibility.Collapsed;//220420
                    if (cam != null)
                    {
                        // Later lines here hide the advanced button and the pair toggle and
                        // disable the AI mic, whatever the model.
                        AdvancedSettingsButton.Visibility = cam.hasCapability(ICCamera.Capability.ProAdvanceSettings) ? Visibility.Visible : Visibility.Collapsed;
                        iDocCam_Pair_Status.Visibility = Visibility.Collapsed;
                        AI_MIC_label.Visibility = Visibility.Collapsed;
                        AI_MicOn.IsEnabled = false;
                        AI_MicOff.IsEnabled = false;
                        AdvancedSettingsButton.Visibility = Visibility.Collapsed;
                        if (AdvancedSettingsButton.Visibility == Visibility.Visible)
                        {
                            if (cameraList.Margin.Bottom != 0) cameraList.Margin = new Thickness(0, 15, 0, 0);
                        }
                        else
                        {
                            if (cameraList.Margin.Bottom != 20) cameraList.Margin = new Thickness(0, 15, 0, 20);
                        }

                        if (cam is ICNetCameraIDocCamWebRTC)
                        {
                            string firmwareVersion = "";
                            ((ICCamera)(cam as ICNetCameraIDocCamWebRTC)).getFirmwareVersion(out firmwareVersion);
                            // The same gates apply as in the selection handler: firmware of at
                            // least 30, at least two lenses, and SW 3.3.0 or newer before
                            // rebuilding.
                            if (int.Parse(firmwareVersion) >= 30 && (cam as ICNetCameraIDocCamWebRTC).camCount >= 2)
                            {
                                iDocCam_CamList.Visibility = Visibility.Visible;
                                if (new Version((cam as ICNetCameraIDocCamWebRTC).getSW_Version()) >= new Version("3.3.0"))
                                {
                                    iDocCam_CamList.Children.Clear();

                                    // Each rebuild gets its own radio group name.
                                    string gID = Guid.NewGuid().ToString();

                                    for (int i = 0; i < (cam as ICNetCameraIDocCamWebRTC).camCount; i++)
                                    {
                                        ICCustomControlKit.ICImageRadioButton tempRadioButton = new ICCustomControlKit.ICImageRadioButton();
                                        tempRadioButton.GroupName = "camGrp_" + gID;
                                        tempRadioButton.Name = "cam" + ((i + 1).ToString());

                                        string typeName = ((cam as ICNetCameraIDocCamWebRTC).getCameraType(i + 1));

                                        if (typeName == "Normal")
                                        {
                                            tempRadioButton.Image = img_CameraTypeNormal;
                                            tempRadioButton.Content = Application.Current.Resources["lang_cameraTypeNormal"];
                                        }
                                        else if (typeName == "Front")
                                        {
                                            tempRadioButton.Image = img_CameraTypeFront;
                                            tempRadioButton.Content = Application.Current.Resources["lang_cameraTypeFront"];
                                        }
                                        else if (typeName == "Ultra Wide")
                                        {
                                            tempRadioButton.Image = img_CameraTypeUltraWide;
                                            tempRadioButton.Content = Application.Current.Resources["lang_cameraTypeUltraWide"];
                                        }
                                        else if (typeName == "Telephoto")
                                        {
                                            tempRadioButton.Image = img_CameraTypeTelephoto;
                                            tempRadioButton.Content = Application.Current.Resources["lang_cameraTypeTelephoto"];
                                        }

                                        tempRadioButton.Margin = new Thickness(5, 0, 5, 0);
                                        tempRadioButton.TypeTag = typeName.ToString();
                                        ToolTipService.SetToolTip((tempRadioButton), tempRadioButton.Content.ToString());
                                        tempRadioButton.VerticalContentAlignment = VerticalAlignment.Center;
                                        // WebRTC lens buttons share iDocCamCam_Checked, which
                                        // tells the two iDocCam types apart by runtime type.
                                        tempRadioButton.Checked += iDocCamCam_Checked;
                                        tempRadioButton.Tag = (i + 1).ToString();
                                        tempRadioButton.Foreground = new SolidColorBrush(Colors.White);
                                        tempRadioButton.FontSize = 13;
                                        tempRadioButton.Style = ((Style)Application.Current.FindResource("cameraTypeRadioButtonStyle"));

                                        iDocCam_CamList.Children.Add(tempRadioButton);
                                    }

                                    //20200612
                                    (cam as ICNetCameraIDocCamWebRTC).initUsingCamNumber();
                                }
                            }
                        }
                    }


                }
            }), new object[] { userInfo });
        }

        //20200612
        public void noAction_change_iDocCam_Pair_Status(bool isCheck)
        {
            // While the flag is false, the Checked and Unchecked handlers on the pair toggle do
            // nothing. Setting IsChecked from code therefore starts neither a pair nor an unpair.
            real_action_to_pair = false;
            iDocCam_Pair_Status.IsChecked = isCheck;
            real_action_to_pair = true;
        }

        //220420 totem多鏡頭切換回撥
        public void totem_changeCam(int camID)
        {
            // Checks the Totem lens button named "cam" plus camID, for example "cam2" for 2. That
            // raises totem_Cam_Checked and switches again, unless the button is already checked. A
            // camID with no match changes nothing.
            foreach (Object obj in totem_CamList.Children)
            {
                // A child that is not a RadioButton fails the cast, and the exception is caught
                // for that child only.
                try
                {
                    if (((System.Windows.Controls.RadioButton)obj).Name == "cam" + camID.ToString())
                    {
                        ((System.Windows.Controls.RadioButton)obj).IsChecked = true;
                    }
                }
                catch (Exception)
                {
                }

            }
        }

        /// <summary>
        /// Same as totem_changeCam for the iDocCam lens list, whose Checked handler is
        /// iDocCamCam_Checked.
        /// </summary>
        public void iDocCam_changeCam(int camID)
        {
            foreach (Object obj in iDocCam_CamList.Children)
            {
                try
                {
                    if (((System.Windows.Controls.RadioButton)obj).Name == "cam" + camID.ToString())
                    {
                        ((System.Windows.Controls.RadioButton)obj).IsChecked = true;
                    }
                }
                catch (Exception)
                {
                }

            }
        }

        /// <summary>
        /// Runs synchronously on the UI thread through Invoke.
        /// </summary>
        private void iDocCamCam_Checked(object sender, RoutedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke((Action)delegate {
                // The lens number comes from the button's Tag: "2" gives lens 2. This parse is
                // outside the try.
                int camID = int.Parse(((System.Windows.Controls.RadioButton)sender).Tag.ToString());
                try
                {
                    if (cameraList.SelectedItem != null)
                    {
                        // Each iDocCam type is cast to itself so useCamNum runs on the right class
                        // before the camera is switched again.
                        if (cameraList.SelectedItem is ICNetCameraIDocCam)
                        {
                            ((ICNetCameraIDocCam)(cameraList.SelectedItem)).useCamNum(camID);
                            switchCameraTo((ICNetCameraIDocCam)cameraList.SelectedItem);
                        }
                        else if (cameraList.SelectedItem is ICNetCameraIDocCamWebRTC)
                        {
                            ((ICNetCameraIDocCamWebRTC)(cameraList.SelectedItem)).useCamNum(camID);
                            switchCameraTo((ICNetCameraIDocCamWebRTC)cameraList.SelectedItem);
                        }
                    }
                }
                catch (Exception ex)
                {
                }
            });
        }
        //220420 總彙 新ui
        private void totem_Cam_Checked(object sender, RoutedEventArgs e)
        {
            // Same pattern as iDocCamCam_Checked, limited to a selected Totem120.
            Application.Current.Dispatcher.Invoke((Action)delegate {
                int camID = int.Parse(((System.Windows.Controls.RadioButton)sender).Tag.ToString());
                try
                {
                    if (cameraList.SelectedItem != null &&
                        cameraList.SelectedItem is ICCameraTotem120)
                    {
                        ((ICCameraTotem120)(cameraList.SelectedItem)).useCamNum(camID);
                        switchCameraTo((ICCameraTotem120)cameraList.SelectedItem);
                    }
                }
                catch (Exception ex)
                {
                }
            });
        }

        private void DeviceSettingPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // The Visibility property is checked, not the event's new value. The settings are
            // saved whenever the page is Collapsed or Hidden.
            if (this.Visibility == Visibility.Collapsed || this.Visibility == Visibility.Hidden)
            {
                if (saveUVC_Setting != null) saveUVC_Setting();
            }
        }

        public Dictionary<string, string> getCameraSetting()
        {

            // Returns an empty dictionary when no camera is selected. Otherwise it holds the
            // instance name and the runtime class name, for example "ICCameraTotem120".
            Dictionary<string, string> c = new Dictionary<string, string>();

            ICCamera cam = cameraList.SelectedItem as ICCamera;
            if (cam != null)
            {
                c.Add("camera_name", cam.CameraInstanceName);
                c.Add("camera_class", cam.GetType().Name);
            }

            return c;
        }

        public void setCameraFreezeUI(bool isFreeze)
        {
            // Freezing disables only the six image sliders; the power-frequency buttons are left
            // as they are.
            if (isFreeze)
            {
                BrightnessSlider.IsEnabled = false;
                ContrastSlider.IsEnabled = false;
                GammaSlider.IsEnabled = false;
                HueSlider.IsEnabled = false;
                SaturationSlider.IsEnabled = false;
                SharpnessSlider.IsEnabled = false;
                return;
            }

            // Unfreezing re-enables the sliders only for ICUVCCamera; for other camera types they
            // stay as they are.
            ICCamera cam = cameraList.SelectedItem as ICCamera;
            if (cam != null)
            {
                if (cam is ICUVCCamera)
                {
                    BrightnessSlider.IsEnabled = true;
                    ContrastSlider.IsEnabled = true;
                    GammaSlider.IsEnabled = true;
                    HueSlider.IsEnabled = true;
                    SaturationSlider.IsEnabled = true;
                    SharpnessSlider.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Pair and unpair requests run only while this is true.
        /// noAction_change_iDocCam_Pair_Status turns it off for the length of a code-driven toggle
        /// change.
        /// </summary>
        bool real_action_to_pair = true;

        /// <summary>
        /// Receives the item name and value: slider names with the slider value, or
        /// "PowerFrequency" with 1 for 50 Hz and 2 for 60 Hz. It is called without a null check.
        /// </summary>
        public delegate void delegateUvc_adjust(string adjustItem, int value);
        public delegateUvc_adjust uvc_adjust;

        public delegate void delegateViewModeChanged(ICCamera.ViewMode viewMode);
        public delegateViewModeChanged ViewModeChanged;

        /// <summary>
        /// Called without a null check from the selection handler and every lens handler, so the
        /// owner must assign it before the list gets items.
        /// </summary>
        public delegate void delegateSwitchCameraTo(ICCamera targetCam);
        public delegateSwitchCameraTo switchCameraTo;

        public delegate void delegateTilt_adjust(int topTilt, int leftTilt);
        public delegateTilt_adjust tilt_adjust;

        public System.Windows.Threading.DispatcherTimer dispatcherTimer;

        /// <summary>
        /// Sets up a slider from the camera's range. Unknown item names leave the slider null, so
        /// only the PowerFrequency and ViewMode branches can apply. A delta of 0 skips the slider
        /// entirely.
        /// </summary>
        public void initUVC_AdjustRange(string adjustItem, int max, int min, int defau, int delta, int nowVal)
        {
            object sliderParam = null;

            switch (adjustItem)
            {
                case "Brightness":
                    sliderParam = BrightnessSlider; break;
                case "Contrast":
                    sliderParam = ContrastSlider; break;
                case "Gamma":
                    sliderParam = GammaSlider; break;
                case "Hue":
                    sliderParam = HueSlider; break;
                case "Saturation":
                    sliderParam = SaturationSlider; break;
                case "Sharpness":
                    sliderParam = SharpnessSlider; break;
            }
            if (sliderParam != null && delta != 0)
            {
                ((Slider)sliderParam).Maximum = max;
                ((Slider)sliderParam).Minimum = min;
                // When the camera's current value is in range, the slider is set to the default
                // value, not to nowVal. Example: min 0, max 255, default 128, nowVal 200 gives a
                // value of 128.
                if ((nowVal >= min) && (nowVal <= max))
                {
                    ((Slider)sliderParam).Value = defau;
                }
                if (delta != 0)
                {
                    ((Slider)sliderParam).Interval = delta;
                }

                ((Slider)sliderParam).Tag = defau;
                // Called directly with null args to send the slider's value out through
                // uvc_adjust, even if Value did not change.
                uvc_Slider_ValueChanged(sliderParam, null);

            }
            // Here 1 means 50 Hz and 2 means 60 Hz, the same scale the radio click handlers send;
            // other values change nothing.
            if (adjustItem == "PowerFrequency")
            {
                if (nowVal == 1)
                {
                    _50HzRadioButton.IsChecked = true;
                }
                else if (nowVal == 2)
                {
                    _60HzRadioButton.IsChecked = true;
                }
            }
            // 0 checks object mode and 1 checks document mode. Setting IsChecked does not raise
            // Click, so ViewModeChanged is not called.
            if (adjustItem == "ViewMode")
            {
                if (nowVal == 0)
                {
                    ViewModeObjectRadioButton.IsChecked = true;
                }
                else if (nowVal == 1)
                {
                    ViewModeDocumentRadioButton.IsChecked = true;
                }
            }


        }

        /// <summary>
        /// Works like initUVC_AdjustRange with two differences. It still applies the range when
        /// delta is 0, keeping the old Interval. It sets the slider to nowVal, so min 0, max 255,
        /// nowVal 200 gives 200.
        /// </summary>
        public void updateUVC_AdjustRange(string adjustItem, int max, int min, int defau, int delta, int nowVal)
        {
            object sliderParam = null;

            switch (adjustItem)
            {
                case "Brightness":
                    sliderParam = BrightnessSlider; break;
                case "Contrast":
                    sliderParam = ContrastSlider; break;
                case "Gamma":
                    sliderParam = GammaSlider; break;
                case "Hue":
                    sliderParam = HueSlider; break;
                case "Saturation":
                    sliderParam = SaturationSlider; break;
                case "Sharpness":
                    sliderParam = SharpnessSlider; break;
            }
            if (sliderParam != null)
            {
                ((Slider)sliderParam).Maximum = max;
                ((Slider)sliderParam).Minimum = min;
                if ((nowVal >= min) && (nowVal <= max))
                {
                    ((Slider)sliderParam).Value = nowVal;
                }
                if (delta != 0)
                {
                    ((Slider)sliderParam).Interval = delta;
                }

                ((Slider)sliderParam).Tag = defau;
                uvc_Slider_ValueChanged(sliderParam, null);
            }
            if (adjustItem == "PowerFrequency")
            {
                if (nowVal == 1)
                {
                    _50HzRadioButton.IsChecked = true;
                }
                else if (nowVal == 2)
                {
                    _60HzRadioButton.IsChecked = true;
                }
            }
            if (adjustItem == "ViewMode")
            {
                if (nowVal == 0)
                {
                    ViewModeObjectRadioButton.IsChecked = true;
                }
                else if (nowVal == 1)
                {
                    ViewModeDocumentRadioButton.IsChecked = true;
                }
            }


        }

        /// <summary>
        /// This uses a different scale from the other frequency paths: 0 checks 50 Hz and 1 checks
        /// 60 Hz. It only checks the button and does not call uvc_adjust.
        /// </summary>
        public void setPowerFrequency(int powerFrequency)
        {
            if (powerFrequency == 0)
            {
                _50HzRadioButton.IsChecked = true;
            }
            else if (powerFrequency == 1)
            {
                _60HzRadioButton.IsChecked = true;
            }

        }

        /// <summary>
        /// Checking a mic button raises its Checked handler, which sends setAI_mic to a selected
        /// Totem120.
        /// </summary>
        public void setAI_MicStatus(bool isAI_Mic_On)
        {
            if (isAI_Mic_On)
            {
                AI_MicOn.IsChecked = true;
            }
            else if (!isAI_Mic_On)
            {
                AI_MicOff.IsChecked = true;
            }
        }


        /// <summary>
        /// The 60 Hz button sends 2.
        /// </summary>
        private void _60HzRadioButton_Click(object sender, RoutedEventArgs e)
        {
            uvc_adjust("PowerFrequency", 2);
        }

        /// <summary>
        /// The 50 Hz button sends 1.
        /// </summary>
        private void _50HzRadioButton_Click(object sender, RoutedEventArgs e)
        {
            uvc_adjust("PowerFrequency", 1);
        }

        /// <summary>
        /// Acts only when a camera is selected. It checks the button itself, so calls from code
        /// with null args also update the UI, and then reports object mode.
        /// </summary>
        private void ViewModeObjectRadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (cameraList.SelectedItem is ICCamera)
            {
                ViewModeObjectRadioButton.IsChecked = true;
                ViewModeChanged(ICCamera.ViewMode.ViewModeObject);
            }
        }

        /// <summary>
        /// Same as the object handler, but reports document mode.
        /// </summary>
        private void ViewModeDocumentRadioButton_Click(object sender, RoutedEventArgs e)
        {
            if (cameraList.SelectedItem is ICCamera)
            {
                ViewModeDocumentRadioButton.IsChecked = true;
                ViewModeChanged(ICCamera.ViewMode.ViewModeDocument);
            }
        }

        /// <summary>
        /// A checked document button switches to object mode; otherwise the page switches to
        /// document mode.
        /// </summary>
        public void ToggleViewMode()
        {
            if (ViewModeDocumentRadioButton.IsChecked.Value)
                ViewModeObjectRadioButton_Click(null, null);
            else
                ViewModeDocumentRadioButton_Click(null, null);
        }

        /// <summary>
        /// The slider that raised the event is matched by reference, and its value is truncated
        /// toward zero, so 42.9 is sent as 42. A sender that is none of the six sliders sends
        /// nothing.
        /// </summary>
        private void uvc_Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (sender == BrightnessSlider)
            {
                uvc_adjust("Brightness", (short)((Slider)sender).Value);
            }
            if (sender == ContrastSlider)
            {
                uvc_adjust("Contrast", (short)((Slider)sender).Value);
            }
            if (sender == GammaSlider)
            {
                uvc_adjust("Gamma", (short)((Slider)sender).Value);
            }
            if (sender == HueSlider)
            {
                uvc_adjust("Hue", (short)((Slider)sender).Value);
            }
            if (sender == SaturationSlider)
            {
                uvc_adjust("Saturation", (short)((Slider)sender).Value);
            }
            if (sender == SharpnessSlider)
            {
                uvc_adjust("Sharpness", (short)((Slider)sender).Value);
            }
        }

        /// <summary>
        /// Each enabled slider returns to the default kept in its Tag, set by init or update. Every
        /// value change raises ValueChanged, which sends the value through uvc_adjust.
        /// </summary>
        private void DefaultButton_Click(object sender, RoutedEventArgs e)
        {

            if (BrightnessSlider.IsEnabled) BrightnessSlider.Value = int.Parse(BrightnessSlider.Tag.ToString());
            if (ContrastSlider.IsEnabled) ContrastSlider.Value = int.Parse(ContrastSlider.Tag.ToString());
            if (GammaSlider.IsEnabled) GammaSlider.Value = int.Parse(GammaSlider.Tag.ToString());
            if (HueSlider.IsEnabled) HueSlider.Value = int.Parse(HueSlider.Tag.ToString());
            if (SaturationSlider.IsEnabled) SaturationSlider.Value = int.Parse(SaturationSlider.Tag.ToString());
            if (SharpnessSlider.IsEnabled) SharpnessSlider.Value = int.Parse(SharpnessSlider.Tag.ToString());

            // Both calls mean 60 Hz on their own scales: setPowerFrequency(1) checks the 60 Hz
            // button, and uvc_adjust gets 2.
            setPowerFrequency(1);
            uvc_adjust("PowerFrequency", 2);
        }

        /// <summary>
        /// Toggles IsEnabled rather than Visibility. Unlike setCameraFreezeUI, it also covers the
        /// power-frequency buttons.
        /// </summary>
        public void setUVC_PropertyVisibility(bool isVisible)
        {
            if (isVisible)
            {
                _50HzRadioButton.IsEnabled = true;
                _60HzRadioButton.IsEnabled = true;
                BrightnessSlider.IsEnabled = true;
                ContrastSlider.IsEnabled = true;
                GammaSlider.IsEnabled = true;
                HueSlider.IsEnabled = true;
                SaturationSlider.IsEnabled = true;
                SharpnessSlider.IsEnabled = true;
            }
            else
            {
                _50HzRadioButton.IsEnabled = false;
                _60HzRadioButton.IsEnabled = false;
                BrightnessSlider.IsEnabled = false;
                ContrastSlider.IsEnabled = false;
                GammaSlider.IsEnabled = false;
                HueSlider.IsEnabled = false;
                SaturationSlider.IsEnabled = false;
                SharpnessSlider.IsEnabled = false;
            }
        }

        /// <summary>
        /// Restores saved values keyed "uvc_brightness", "uvc_contrast" and so on. Any missing key
        /// or unparsable number throws and ends the method, so later keys, including the view mode,
        /// are not applied.
        /// </summary>
        public void applySetting(Dictionary<string, string> cameraConfig)
        {
            try
            {

                if (cameraConfig.ContainsKey("uvc_brightness"))
                {
                    // Brightness is not restored for the class named "ICCameraZiggiHDPlus". This
                    // lookup needs "camera_class" whenever "uvc_brightness" is present.
                    if ((cameraConfig["camera_class"].CompareTo("ICCameraZiggiHDPlus") != 0))
                    {
                        BrightnessSlider.Value = int.Parse(cameraConfig["uvc_brightness"]);
                    }
                }

                if (cameraConfig.ContainsKey("uvc_contrast"))
                {
                    ContrastSlider.Value = int.Parse(cameraConfig["uvc_contrast"]);
                }

                if (cameraConfig.ContainsKey("uvc_gamma"))
                {
                    GammaSlider.Value = int.Parse(cameraConfig["uvc_gamma"]);
                }

                if (cameraConfig.ContainsKey("uvc_hue"))
                {
                    HueSlider.Value = int.Parse(cameraConfig["uvc_hue"]);
                }

                if (cameraConfig.ContainsKey("uvc_saturation"))
                {
                    SaturationSlider.Value = int.Parse(cameraConfig["uvc_saturation"]);
                }

                if (cameraConfig.ContainsKey("uvc_sharpness"))
                {
                    SharpnessSlider.Value = int.Parse(cameraConfig["uvc_sharpness"]);
                }

                if (cameraConfig.ContainsKey("uvc_powerFrequency"))
                {
                    // Only "60Hz" and "50Hz" are recognized. Checking a button in code raises no
                    // Click, so nothing is sent to the camera here.
                    if (cameraConfig["uvc_powerFrequency"] == "60Hz")
                    {
                        _60HzRadioButton.IsChecked = true;
                    }
                    else if (cameraConfig["uvc_powerFrequency"] == "50Hz")
                    {
                        _50HzRadioButton.IsChecked = true;
                    }
                }

                // Only the exact string "True" selects document mode; a missing key or any other
                // value selects object mode. Both paths go through the click handlers, so
                // ViewModeChanged fires when a camera is selected.
                if (cameraConfig.ContainsKey("view_mode") && cameraConfig["view_mode"] == "True")
                {
                    ViewModeDocumentRadioButton_Click(null, null);
                }
                else
                {
                    ViewModeObjectRadioButton_Click(null, null);
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// The vertical slider is sent as topTilt and the horizontal one as leftTilt, both
        /// truncated to int.
        /// </summary>
        private void tiltSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tilt_adjust != null)
            {
                tilt_adjust((int)verticalTiltSlider.Value, (int)horizontalTiltSlider.Value);
            }
        }

        /// <summary>
        /// A user click on the pair toggle returns it to unchecked without re-entering this
        /// handler, shows the pairing animation and requests pairing. This applies only to
        /// non-WebRTC iDocCams.
        /// </summary>
        private void iDocCam_Pair_Status_Checked(object sender, RoutedEventArgs e)
        {
            if (real_action_to_pair)
            {
                if (ToPair_iDocCam != null)
                {
                    if (cameraList.SelectedItem is ICNetCameraIDocCam)
                    {
                        noAction_change_iDocCam_Pair_Status(false);
                        pairingAni_Icon.Visibility = Visibility.Visible; //20191106
                        ToPair_iDocCam(cameraList.SelectedItem as ICCamera);
                    }
                }
            }
        }

        /// <summary>
        /// Unpairing is requested only for a user-driven uncheck, because
        /// noAction_change_iDocCam_Pair_Status disables this path.
        /// </summary>
        private void iDocCam_Pair_Status_Unchecked(object sender, RoutedEventArgs e)
        {
            if (real_action_to_pair)
            {
                if (ToUnpair_iDocCam != null)
                {
                    if (cameraList.SelectedItem is ICNetCameraIDocCam)
                    {
                        ToUnpair_iDocCam(cameraList.SelectedItem as ICCamera);
                    }
                }
            }
        }

        /// <summary>
        /// Only a selected Totem120 receives the AI mic setting; other models ignore the buttons.
        /// </summary>
        private void AI_MicOn_Checked(object sender, RoutedEventArgs e)
        {
            if (cameraList.SelectedItem is ICCameraTotem120)
            {
                ((ICCameraTotem120)cameraList.SelectedItem).setAI_mic(true);
            }
        }

        private void AI_MicOff_Checked(object sender, RoutedEventArgs e)
        {
            if (cameraList.SelectedItem is ICCameraTotem120)
            {
                ((ICCameraTotem120)cameraList.SelectedItem).setAI_mic(false);
            }
        }

        /// <summary>
        /// Opens the firmware update alert owned by this page's owner, centered over it after it is
        /// shown. Example: owner Top 100 and Height 800 with an alert Height of 200 gives Top = 100
        /// + 400 - 100 = 400.
        /// </summary>
        private void FWVersionUpdateAvailableButton_Click(object sender, RoutedEventArgs e)
        {
            FWUpdateAlertWindow alertControl = new FWUpdateAlertWindow();
            alertControl.Owner = this.Owner;
            alertControl.Show();

            alertControl.Top = this.Owner.Top + this.Owner.Height / 2 - alertControl.Height / 2;
            alertControl.Left = this.Owner.Left + this.Owner.Width / 2 - alertControl.Width / 2;

            alertControl.Show();
        }
    }
    #endregion
}
