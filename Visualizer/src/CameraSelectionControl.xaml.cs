using com.dormetro.windows.CameraKit;
using com.dormetro.windows.ToolKit;
using ICCustomControlKit = com.dormetro.windows.CustomControlKit;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ICCamerasManager = com.dormetro.windows.CameraKit.ICCameraManager;
using ICNetCameraIDocCam = com.dormetro.windows.CameraKit.ICCameraWirelessIDocCam;
using ICNetCameraIDocCamWebRTC = com.dormetro.windows.CameraKit.ICCameraWirelessIDocCamWebRTC;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// CameraSelectionControl.xaml 的互動邏輯: the camera part of DeviceSettingPage for one half of the split screen
    /// </summary>
    public partial class CameraSelectionControl : UserControl
    {
        public delegate void dele_backBtnClick();
        public dele_backBtnClick backBtnClick;
        public delegate void delegateSwitchCameraTo(ICCamera targetCam);
        public delegateSwitchCameraTo switchCameraTo;
        public delegate void deleToPair_iDocCam(ICCamera iDocCam);
        public deleToPair_iDocCam ToPair_iDocCam = null;
        public delegate void deleToUnpair_iDocCam(ICCamera iDocCam);
        public deleToUnpair_iDocCam ToUnpair_iDocCam = null;

        /// <summary>
        /// May be null. It is read only for the Windows 7 check, and that check is guarded.
        /// </summary>
        public SplitWindowControl owner;

        /// <summary>
        /// Set while the list is rebuilt, so the Clear and Add calls don't reach
        /// deviceComboBox_SelectionChanged.
        /// </summary>
        private bool IsUpdatingCameras;
        /// <summary>
        /// Cleared while the pair toggle is set from code, so its Checked and Unchecked handlers
        /// don't pair or unpair.
        /// </summary>
        private bool real_action_to_pair = true;

        // lens type -> (image, language key), as DeviceSettingPage shows them
        private static readonly Dictionary<string, Tuple<string, string>> lensTypes = new Dictionary<string, Tuple<string, string>>()
        {
            { "Normal", Tuple.Create("Assets/210120cameraType/cam_normal.png", "lang_cameraTypeNormal") },
            { "Front", Tuple.Create("Assets/210120cameraType/cam_front.png", "lang_cameraTypeFront") },
            { "Ultra Wide", Tuple.Create("Assets/210120cameraType/cam_wide.png", "lang_cameraTypeUltraWide") },
            { "Telephoto", Tuple.Create("Assets/210120cameraType/cam_telephoto.png", "lang_cameraTypeTelephoto") },
            { "cam_fov_80", Tuple.Create("Assets/220420totemCameraType/btn_camera_totem_fov80.png", "lang_cameraTypeFov80") },
            { "cam_fov_120", Tuple.Create("Assets/220420totemCameraType/btn_camera_totem_fov120.png", "lang_cameraTypeFov120") }
        };

        public CameraSelectionControl()
        {
            InitializeComponent();
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceAttached", UpdateDevice);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceDetached", UpdateDevice);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceInfoUpdated", UpdateDevice);

            NSNotificationCenter.defaultCenter.addNotificationObserver("refreshMenu", refreshCamListFor_iDocCamWebRTC);
            NSNotificationCenter.defaultCenter.addNotificationObserver("pairFail", refreshPairStatus);

            MISC.unifyGroupChildName(iDocCam_CamList);

            // made after the cameras attached (a later window's split screen): list them as their attach does
            List<ICCamera> attached = ICCamerasManager.sharedManager.cameras;
            // Any attached camera will do here. UpdateDevice only needs an ICCamera in userInfo,
            // and the "DeviceAttached" branch rebuilds from the whole list.
            if (attached.Count > 0) UpdateDevice("DeviceAttached", this, attached[0]);
        }

        public ComboBox getCameraList()
        {
            return cameraList;
        }

        private void backBtn_Click(object sender, RoutedEventArgs e)
        {
            if (backBtnClick != null) backBtnClick();
        }

        private void UpdateDevice(string notificationName, object sender, object userInfo)
        {
            // Runs on this control's dispatcher at Background priority, so the list changes on the
            // UI thread whichever thread posted the notification.
            Dispatcher.InvokeAsync(
                () =>
                {
                    ICCamera cam = userInfo as ICCamera;
                    if (cam == null) return;
                    switch (notificationName)
                    {
                        case "DeviceAttached":
                            List<ICCamera> cams = ICCamerasManager.sharedManager.cameras;
                            // The selection follows the camera to its position in the manager's
                            // list. If nothing was selected or the camera is gone, IndexOf gives
                            // -1 and this becomes 0.
                            int index = Math.Max(0, cams.IndexOf(cameraList.SelectedItem as ICCamera));
                            IsUpdatingCameras = true;
                            cameraList.Items.Clear();
                            foreach (ICCamera c in cams) cameraList.Items.Add(c);
                            IsUpdatingCameras = false;
                            // Set after the flag is cleared. Clear has already made SelectedIndex
                            // -1, so this always counts as a change and switchCameraTo runs.
                            cameraList.SelectedIndex = index;
                            break;
                        case "DeviceDetached":
                            if (cameraList.Items.Contains(cam)) cameraList.Items.Remove(cam);
                            // Picks the first camera only when cameras remain and the removal left
                            // nothing selected.
                            if (cameraList.Items.Count < 1 || cameraList.SelectedIndex >= 0) break;
                            cameraList.SelectedIndex = 0;
                            break;
                        case "DeviceInfoUpdated":
                            int oldindex = cameraList.SelectedIndex;
                            int newindex = cameraList.Items.IndexOf(cam);
                            if (newindex >= 0)
                            {
                                // Removing and reinserting the same camera refreshes its shown
                                // text. Removing the selected item clears the selection, so it is
                                // restored. The flag is not set, so the handler runs again and
                                // switches to it.
                                cameraList.Items.RemoveAt(newindex);
                                cameraList.Items.Insert(newindex, cam);
                                if (oldindex == newindex)
                                {
                                    cameraList.SelectedIndex = newindex;
                                }
                            }
                            break;
                    }
                }
                , System.Windows.Threading.DispatcherPriority.Background
                );
        }

        private void cam1_Checked(object sender, RoutedEventArgs e)
        {
            useCamNum(1);
        }

        private void cam2_Checked(object sender, RoutedEventArgs e)
        {
            useCamNum(2);
        }

        private void lensRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // Tag holds the 1-based lens number as text, set by refreshLensList.
            useCamNum(int.Parse(((RadioButton)sender).Tag.ToString()));
        }

        /// <summary>
        /// Only these three camera types take a lens number. Any other camera returns without
        /// switching, and exceptions are dropped.
        /// </summary>
        private void useCamNum(int camID)
        {
            try
            {
                ICCamera cam = cameraList.SelectedItem as ICCamera;
                if (cam is ICNetCameraIDocCam)
                {
                    ((ICNetCameraIDocCam)cam).useCamNum(camID);
                }
                else if (cam is ICNetCameraIDocCamWebRTC)
                {
                    ((ICNetCameraIDocCamWebRTC)cam).useCamNum(camID);
                }
                else if (cam is ICCameraTotem120)
                {
                    ((ICCameraTotem120)cam).useCamNum(camID);
                }
                else
                {
                    return;
                }
                switchCameraTo(cam);
            }
            catch (Exception)
            {
            }
        }

        public void makeCameraReselectableAction(ICCamera reSelectableCam)
        {
            // After this, choosing the same camera again is a selection change. The -1 selection
            // itself only collapses the lens panels.
            cameraList.SelectedIndex = -1;
        }

        public void refresh_iDocCam_lang()
        {
            // Synchronous on the application dispatcher, so the caller waits until the labels are
            // updated.
            Application.Current.Dispatcher.Invoke((Action)delegate
            {
                try
                {
                    foreach (Object obj in iDocCam_CamList.Children)
                    {
                        ICCustomControlKit.ICImageRadioButton radioButton = obj as ICCustomControlKit.ICImageRadioButton;
                        // Buttons whose TypeTag is not a known lens type keep their current text.
                        if (radioButton != null && lensTypes.ContainsKey(radioButton.TypeTag.ToString()))
                        {
                            radioButton.Content = Application.Current.Resources[lensTypes[radioButton.TypeTag.ToString()].Item2];
                            ToolTipService.SetToolTip(radioButton, radioButton.Content);
                        }
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        private void deviceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsUpdatingCameras) return;
            iDocCam_CamList.Visibility = Visibility.Collapsed;
            totem_CamList.Visibility = Visibility.Collapsed;

            ICCamera cam = cameraList.SelectedItem as ICCamera;
            if (cam == null) return;
            switchCameraTo(cam);
            iDocCam_Pair_Status.Visibility = Visibility.Collapsed;
            pairingAni_Icon.Visibility = Visibility.Collapsed;
            if (cam is ICCameraTotem120)
            {
                // Selecting a Totem camera always turns its rotation off.
                cam.setRotate(false);
            }

            if (cam is ICNetCameraIDocCam)
            {
                // When owner is set, its refMainWindow must be a MainWindow. On Windows 7, or for
                // cameras named with "WHITEBOARD", the pair toggle stays hidden.
                bool isWin7 = owner != null && (owner.refMainWindow as MainWindow).isWin7;
                if (isWin7 || cam.CameraInstanceName.ToUpper().Contains("WHITEBOARD"))
                {
                    iDocCam_Pair_Status.Visibility = Visibility.Collapsed;
                }
                else
                {
                    iDocCam_Pair_Status.Visibility = Visibility.Visible;
                }

                ICNetCameraIDocCam iDocCam = cam as ICNetCameraIDocCam;
                cam.getFirmwareVersion(out string firmwareVersion);
                // A firmware version that is not a number just skips the lens panel. Below
                // software 3.3.0 the panel is shown but its buttons are not rebuilt.
                if (int.TryParse(firmwareVersion, out int fwVersion) && fwVersion >= 30 && iDocCam.camCount >= 2)
                {
                    iDocCam_CamList.Visibility = Visibility.Visible;
                    if (new Version(iDocCam.getSW_Version()) >= new Version("3.3.0"))
                    {
                        refreshLensList(iDocCam_CamList, iDocCam.camCount, iDocCam.getCameraType);
                        iDocCam.initUsingCamNumber();
                    }
                }
            }
            if (cam is ICCameraTotem120 && (cam as ICCameraTotem120).camCount >= 2)
            {
                totem_CamList.Visibility = Visibility.Visible;
                refreshLensList(totem_CamList, (cam as ICCameraTotem120).camCount, (cam as ICCameraTotem120).getCameraType);
                (cam as ICCameraTotem120).initUsingCamNumber();
            }
        }

        private void refreshLensList(StackPanel camList, int camCount, Func<int, string> getCameraType)
        {
            camList.Children.Clear();
            // A new group name on each rebuild stops these radio buttons from grouping with
            // another lens list, such as the other panel or the other half of the split screen.
            string gID = Guid.NewGuid().ToString();
            for (int i = 0; i < camCount; i++)
            {
                ICCustomControlKit.ICImageRadioButton tempRadioButton = new ICCustomControlKit.ICImageRadioButton();
                tempRadioButton.GroupName = "camGrp_" + gID;
                // For the third lens: Name "cam3" (found by checkLens), Tag "3" (read by
                // lensRadioButton_Checked), and type getCameraType(3).
                tempRadioButton.Name = "cam" + ((i + 1).ToString());

                string typeName = getCameraType(i + 1);
                // Unknown type names get no image or text, but TypeTag still keeps the name.
                if (lensTypes.ContainsKey(typeName))
                {
                    tempRadioButton.Image = new BitmapImage(new Uri("pack://application:,,,/" + lensTypes[typeName].Item1));
                    tempRadioButton.Content = Application.Current.Resources[lensTypes[typeName].Item2];
                }

                tempRadioButton.Margin = new Thickness(5, 0, 5, 0);
                tempRadioButton.TypeTag = typeName;
                ToolTipService.SetToolTip(tempRadioButton, tempRadioButton.Content);
                tempRadioButton.VerticalContentAlignment = VerticalAlignment.Center;
                // Checking a button from code also runs this handler, so checkLens switches lenses
                // as well.
                tempRadioButton.Checked += lensRadioButton_Checked;
                tempRadioButton.Tag = (i + 1).ToString();
                tempRadioButton.Foreground = new SolidColorBrush(Colors.White);
                tempRadioButton.FontSize = 13;
                tempRadioButton.Style = ((Style)Application.Current.FindResource("cameraTypeRadioButtonStyle"));

                camList.Children.Add(tempRadioButton);
            }
        }

        private void refreshPairStatus(string notificationName, object sender, object userInfo)
        {
            Dispatcher.BeginInvoke((Action<object>)((object info) =>
            {
                ICCamera cam = cameraList.SelectedItem as ICCamera;
                // userInfo is read as a Hashtable with "Camera" and "msg" keys. Notifications for
                // any camera other than the selected one are ignored.
                if (cam == null || ((Hashtable)info)["Camera"] as ICCamera != cam) return;
                noAction_change_iDocCam_Pair_Status(false);
                pairingAni_Icon.Visibility = Visibility.Collapsed;
                try
                {
                    Dictionary<string, object> msg = (Dictionary<string, object>)((Hashtable)info)["msg"];
                    // The default alert is the status and message joined by a space. Statuses "5"
                    // and "6" are replaced with language resources. A missing key drops the alert.
                    string _alertMsg = msg["Status"].ToString() + " " + msg["message"].ToString();
                    if (msg["Status"].ToString() == "6")
                    {
                        _alertMsg = Application.Current.Resources["lang_iDocCam_pair_fail_6"].ToString();
                    }
                    else if (msg["Status"].ToString() == "5")
                    {
                        _alertMsg = Application.Current.Resources["lang_iDocCam_pair_fail_5"].ToString();
                    }
                    NSNotificationCenter.defaultCenter.postNotification("alertMsg", null, new Hashtable() { { "msg", _alertMsg } });
                }
                catch (Exception)
                {
                }
            }), new object[] { userInfo });
        }

        private void refreshCamListFor_iDocCamWebRTC(string notificationName, object sender, object userInfo)
        {
            Dispatcher.BeginInvoke((Action<object>)((object info) =>
            {
                ICNetCameraIDocCamWebRTC cam = cameraList.SelectedItem as ICNetCameraIDocCamWebRTC;
                if (cam == null || ((Hashtable)info)["Camera"] as ICCamera != cam) return;
                iDocCam_CamList.Visibility = Visibility.Collapsed;
                totem_CamList.Visibility = Visibility.Collapsed;
                iDocCam_Pair_Status.Visibility = Visibility.Collapsed;
                try
                {
                    cam.getFirmwareVersion(out string firmwareVersion);
                    // A firmware version that is not a number throws here and is dropped, leaving
                    // all three panels collapsed.
                    if (int.Parse(firmwareVersion) >= 30 && cam.camCount >= 2)
                    {
                        iDocCam_CamList.Visibility = Visibility.Visible;
                        if (new Version(cam.getSW_Version()) >= new Version("3.3.0"))
                        {
                            refreshLensList(iDocCam_CamList, cam.camCount, cam.getCameraType);
                            cam.initUsingCamNumber();
                        }
                    }
                }
                catch (Exception)
                {
                }
            }), new object[] { userInfo });
        }

        public void noAction_change_iDocCam_Pair_Status(bool isCheck)
        {
            // The flag is raised only around the IsChecked change, so the handlers it fires take
            // no action.
            real_action_to_pair = false;
            iDocCam_Pair_Status.IsChecked = isCheck;
            real_action_to_pair = true;
        }

        public void totem_changeCam(int camID)
        {
            checkLens(totem_CamList, camID);
        }

        public void iDocCam_changeCam(int camID)
        {
            checkLens(iDocCam_CamList, camID);
        }

        private void checkLens(StackPanel camList, int camID)
        {
            foreach (Object obj in camList.Children)
            {
                // Matches the Name given by refreshLensList. A button that is already checked
                // raises no Checked event, so no switch happens.
                if (obj is RadioButton && ((RadioButton)obj).Name == "cam" + camID.ToString())
                {
                    ((RadioButton)obj).IsChecked = true;
                }
            }
        }

        private void iDocCam_Pair_Status_Checked(object sender, RoutedEventArgs e)
        {
            // The toggle goes back to unchecked at once without an unpair. The animation stays
            // until refreshPairStatus hides it on "pairFail".
            if (real_action_to_pair && ToPair_iDocCam != null && cameraList.SelectedItem is ICNetCameraIDocCam)
            {
                noAction_change_iDocCam_Pair_Status(false);
                pairingAni_Icon.Visibility = Visibility.Visible;
                ToPair_iDocCam(cameraList.SelectedItem as ICCamera);
            }
        }

        private void iDocCam_Pair_Status_Unchecked(object sender, RoutedEventArgs e)
        {
            if (real_action_to_pair && ToUnpair_iDocCam != null && cameraList.SelectedItem is ICNetCameraIDocCam)
            {
                ToUnpair_iDocCam(cameraList.SelectedItem as ICCamera);
            }
        }
    }
}
