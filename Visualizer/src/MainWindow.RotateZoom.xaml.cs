/*
 * Keeps the main window's camera preview in step with the selected camera. It cycles the camera
 * selection, re-enables menus for each camera's capabilities after a freeze ends, and builds the
 * preview's flip, rotate, fill and zoom transform. Rotate, zoom and keystone changes go through
 * the do_* methods, which update shared fields (m_angle, m_zoomValue, m_mirrorType,
 * m_isFillScreen), call apply_rotate_and_zoom_factor to rebuild previewImage.RenderTransform and
 * the container clip, save the configuration, and arm one shared three-second timer that closes
 * the quick panel touched last. The loadingCamera flag links the two timers: no auto-hide timer
 * starts while it is true. The screen helpers convert monitor pixel bounds into WPF units through
 * ScreenScale.
 */
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.CustomControlKit;
using com.dormetro.windows.ToolKit;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;
using ICNetCamera = com.dormetro.windows.CameraKit.ICCameraWireless;
using ICNetCameraIDocCam = com.dormetro.windows.CameraKit.ICCameraWirelessIDocCam;
using ICNetCameraIDocCamWebRTC = com.dormetro.windows.CameraKit.ICCameraWirelessIDocCamWebRTC;
using ICNetCameraVZX = com.dormetro.windows.CameraKit.ICCameraWirelessVZX;
using ICCameraV4Ks = com.dormetro.windows.CameraKit.ICCameraV4KSunplus;

namespace com.dormetro.windows.Visualizer
{

    public partial class MainWindow : Window
    {

        private void SelectNextCamera(string str, object sender, object userInfo)
        {
            // While the left split window is shown, no camera switch happens.
            if (this.splitWindowControl_left.Visibility == Visibility.Visible)
            {
                return;
            }
            // Dispatcher.Invoke runs the body synchronously on the UI thread, so this can be
            // called from a notification raised on another thread; str, sender and userInfo are
            // not used.
            this.Dispatcher.Invoke(new Action(delegate ()
            {
                // Delegate equality compares target and method, so this tests which handler
                // relogin_netCamera currently holds. One handler cycles the main camera list, the
                // other cycles the picture-in-picture list, and any other value does nothing.
                if (netCameraLogin.relogin_netCamera == new DalriRia.NetCameraLogin.dele_relogin_netCamera(this.updateResolutionList))
                {
                    if (this.cameraSelection.cameraList.Items.Count > 0)
                    {
                        if (this.cameraSelection.cameraList.Items.Count == 1)
                        {
                            // SelectionChanged fires only when the index changes, so clearing to
                            // -1 first makes reselecting the only item raise the change again.
                            this.cameraSelection.cameraList.SelectedIndex = -1;
                            this.cameraSelection.cameraList.SelectedIndex = 0;
                        }
                        else
                        {
                            int nowIndex = this.cameraSelection.cameraList.SelectedIndex;
                            // Wraps to the start: with 3 items, index 2 becomes 0, and with no
                            // selection (-1) the first item is chosen.
                            this.cameraSelection.cameraList.SelectedIndex = ((nowIndex + 1) % this.cameraSelection.cameraList.Items.Count);
                        }
                    }
                    else
                    {
                        // With an empty list the menu is enabled and disableAllMenu is called,
                        // then the device button alone is turned back on.
                        this.menuTool.IsEnabled = true;
                        this.menuTool.disableAllMenu();
                        this.menuTool.DeviceButton.IsEnabled = true;
                        // With no items SelectedItem is null, so null is passed here.
                        cameraSelection.makeCameraReselectableAction(cameraSelection.cameraList.SelectedItem as ICCamera);
                    }
                }
                else if (netCameraLogin.relogin_netCamera == new DalriRia.NetCameraLogin.dele_relogin_netCamera(this.pipCameraChange))
                {
                    System.Windows.Controls.ComboBox tmp = this.pipSelection.getCameraList();
                    if (tmp.Items.Count > 0)
                    {
                        if (tmp.Items.Count == 1)
                        {
                            // Same -1 then 0 step as the main list, so a single item is reselected
                            // with a change event.
                            tmp.SelectedIndex = -1;
                            tmp.SelectedIndex = 0;
                        }
                        else
                        {
                            int nowIndex = tmp.SelectedIndex;
                            // Same wraparound as the main list, e.g. index 1 of 2 goes back to 0.
                            tmp.SelectedIndex = ((nowIndex + 1) % tmp.Items.Count);
                        }
                    }
                }
            }));
        }

        /// <summary>
        /// Runs when the camera-loading delay ends. It reapplies the stored config, resets and
        /// reapplies filters, starts focus, then rebuilds the view transform and the keystone UI
        /// for the new camera.
        /// </summary>
        private void DisableLoadingCameraTimer_Tick(object sender, object e)
        {
            if (nowUsingCamera != null)
            {
                // loadCameraConfig is given the runtime class name, not an instance identifier.
                loadCameraConfig(nowUsingCamera.GetType().Name);
                filterSelection.resetFilterToNormal();
                filterSelection.reApplyFilter();
                nowUsingCamera.startFocus();
                apply_rotate_and_zoom_factor();
                refreshKeystoneUI_Status();
            }
            // Clearing loadingCamera lets setAutoHideToolTimer start timers again.
            loadingCamera = false;
            // Stopping and nulling the timer makes this handler one-shot; the config is saved only
            // on this path, so a tick that arrives after the field is cleared saves nothing.
            if (disableLoadingCameraTimer != null)
            {
                disableLoadingCameraTimer.Stop();
                disableLoadingCameraTimer = null;
                saveCameraConfig();
            }
        }

        private void refreshKeystoneUI_Status()
        {
            // Reads both tilts from the camera and moves only the sliders, without writing the
            // values back to the camera; either nonzero value marks the keystone quick button
            // active. Any exception, including one from a null nowUsingCamera, is swallowed and
            // leaves the UI as it was.
            try
            {
                int kt = nowUsingCamera.getHorizontalTilt();
                int kl = nowUsingCamera.getVerticalTilt();
                this.quickKeystoneUI.setSliderUI_Only(kt, kl);
                if (kt != 0 || kl != 0)
                {
                    this.quickMenu.keystone.IsAction = true;
                }
                else
                {
                    this.quickMenu.keystone.IsAction = false;
                }
            }
            catch (Exception)
            {

            }
        }

        private void resetUItoNonFreeze()
        {
            ICImageButton btn = this.menuTool.lightMenu;
            ICImageButton btn2 = this.menuTool.freezeMenu;
            // Tag "off" marks the freeze state; the tooltip and the automation name are reset to
            // the localized "lang_Freeze" text.
            btn2.Tag = "off";
            System.Windows.Controls.ToolTipService.SetToolTip(btn2, Application.Current.Resources["lang_Freeze"].ToString());
            System.Windows.Automation.AutomationProperties.SetName(btn2, Application.Current.Resources["lang_Freeze"].ToString());
            // The manual focus button stays disabled unless the camera reports ManualFocus below;
            // with no camera, only the freeze and focus buttons are reset.
            focusBtn.IsEnabled = false;

            if (nowUsingCamera != null)
            {
                this.cameraSelection.setCameraFreezeUI(false);

                // Every menu is enabled first; the type branches below only switch individual
                // menus off or back on.
                this.menuTool.zoomMenu.IsEnabled = true;
                this.menuTool.mirrorMenu.IsEnabled = true;
                this.menuTool.resolutionMenu.IsEnabled = true;
                this.menuTool.exposureMenu.IsEnabled = true;
                this.menuTool.wbMenu.IsEnabled = true;
                this.menuTool.focusMenu.IsEnabled = true;
                this.menuTool.filterMenu.IsEnabled = true;

                // These checks can only make the light button visible; only the two branches below
                // collapse it again when HardwareStream is missing.
                if (nowUsingCamera.hasCapability(ICCamera.Capability.HardwareStream))
                {
                    btn.Visibility = Visibility.Visible;
                }
                if (nowUsingCamera.hasCapability(ICCamera.Capability.AutoFocus))
                {
                    focusSelection.setEnable_AFSAFC(true);
                }
                if (nowUsingCamera.hasCapability(ICCamera.Capability.ManualFocus))
                {
                    focusBtn.IsEnabled = true;
                }


                // This is an else-if chain, so only the first matching type's rules apply, and a
                // class that would also match a later test never reaches it. Keep that order in
                // mind when adding types.
                if (nowUsingCamera is ICCameraP2V)
                {
                    this.menuTool.wbMenu.IsEnabled = false;
                }
                else if (nowUsingCamera is ICCameraP2VR)
                {
                    this.menuTool.wbMenu.IsEnabled = false;
                }
                else if (nowUsingCamera is ICCameraZiggi || nowUsingCamera is ICCameraZiggiHD)
                {
                    this.menuTool.wbMenu.IsEnabled = false;
                }
                else if (nowUsingCamera is ICCameraVZ1)
                {
                    this.menuTool.wbMenu.IsEnabled = false;
                    // For this type the focus menu stays enabled only if the camera reports the
                    // Focus capability.
                    if (!nowUsingCamera.hasCapability(ICCamera.Capability.Focus))
                    {
                        this.menuTool.focusMenu.IsEnabled = false;
                    }
                }
                else if (nowUsingCamera is ICCameraV4K || nowUsingCamera is ICCameraV4Ks || nowUsingCamera is ICCameraZiggiHDPlus)
                {
                    this.menuTool.wbMenu.IsEnabled = true;
                }
                else if (nowUsingCamera is ICCameraTotem120)
                {
                    this.menuTool.wbMenu.IsEnabled = true;
                    if (!nowUsingCamera.hasCapability(ICCamera.Capability.Focus))
                    {
                        this.menuTool.focusMenu.IsEnabled = false;
                    }
                }
                else if (nowUsingCamera is ICCameraVZR || nowUsingCamera is ICCameraVZX)
                {
                    // These types turn on the auto-focus modes and show the light button whatever
                    // their capability flags say.
                    focusSelection.setEnable_AFSAFC(true);
                    btn.Visibility = Visibility.Visible;
                }
                else if (nowUsingCamera is ICNetCameraVZX)
                {
                    focusSelection.setEnable_AFSAFC(true);
                    btn.Visibility = Visibility.Visible;
                }
                else if (nowUsingCamera is ICNetCameraIDocCam)
                {
                    // Everything starts on, and each missing capability then switches its control
                    // off again, so the final state follows the capability flags alone.
                    btn.Visibility = Visibility.Visible;
                    this.menuTool.focusMenu.IsEnabled = true;
                    focusSelection.setEnable_AFSAFC(true);
                    this.menuTool.wbMenu.IsEnabled = true;
                    this.menuTool.exposureMenu.IsEnabled = true;

                    if (!nowUsingCamera.hasCapability(ICCamera.Capability.HardwareStream))
                    {
                        btn.Visibility = Visibility.Collapsed;
                    }
                    if (!nowUsingCamera.hasCapability(ICCamera.Capability.Focus))
                    {
                        this.menuTool.focusMenu.IsEnabled = false;
                    }
                    if (!nowUsingCamera.hasCapability(ICCamera.Capability.WhiteBalance))
                    {
                        this.menuTool.wbMenu.IsEnabled = false;
                    }
                    if (!nowUsingCamera.hasCapability(ICCamera.Capability.Bright))
                    {
                        this.menuTool.exposureMenu.IsEnabled = false;
                    }
                }
                else if (nowUsingCamera is ICNetCameraIDocCamWebRTC)
                {
                    btn.Visibility = Visibility.Visible;
                    // Unlike the branch above, this one also sets the light button's IsEnabled.
                    btn.IsEnabled = true;
                    this.menuTool.focusMenu.IsEnabled = true;
                    focusSelection.setEnable_AFSAFC(true);
                    this.menuTool.wbMenu.IsEnabled = true;
                    this.menuTool.exposureMenu.IsEnabled = true;

                    if (!nowUsingCamera.hasCapability(ICCamera.Capability.HardwareStream))
                    {
                        btn.Visibility = Visibility.Collapsed;
                    }
                    if (!nowUsingCamera.hasCapability(ICCamera.Capability.Focus))
                    {
                        this.menuTool.focusMenu.IsEnabled = false;
                    }
                    if (!nowUsingCamera.hasCapability(ICCamera.Capability.WhiteBalance))
                    {
                        this.menuTool.wbMenu.IsEnabled = false;
                    }
                    if (!nowUsingCamera.hasCapability(ICCamera.Capability.Bright))
                    {
                        this.menuTool.exposureMenu.IsEnabled = false;
                    }
                }
                else if (nowUsingCamera is ICUVCCamera)
                {
                    // For this type, focus, white balance and exposure follow the capability
                    // flags.
                    if (!nowUsingCamera.hasCapability(ICCamera.Capability.Focus))
                    {
                        this.menuTool.focusMenu.IsEnabled = false;
                    }
                    if (!nowUsingCamera.hasCapability(ICCamera.Capability.WhiteBalance))
                    {
                        this.menuTool.wbMenu.IsEnabled = false;
                    }
                    if (!nowUsingCamera.hasCapability(ICCamera.Capability.Bright))
                    {
                        this.menuTool.exposureMenu.IsEnabled = false;
                    }
                }
                else if (nowUsingCamera is ICNetCamera)
                {
                    // Reached only by a wireless camera that none of the earlier tests matched.
                    this.menuTool.wbMenu.IsEnabled = false;
                }

            }
        }

        private void refreshUI_isCameraConnected(bool isConnected)
        {
            // menuTool.IsEnabled mirrors isConnected, and then the stored function mode is
            // reapplied.
            if (isConnected == false)
            {
                menuTool.IsEnabled = false;
            }
            else
            {
                menuTool.IsEnabled = true;
            }

            try
            {
                // A stored "splitSnapshot" mode is restored as plain "snap", and any other stored
                // value is passed through. A missing key or a failing FuncChange is swallowed.
                if (settingPage.getConfigs()["FunctionMode"].ToString() == "splitSnapshot")
                {
                    FuncChange("snap");
                }
                else
                {
                    FuncChange(settingPage.getConfigs()["FunctionMode"]);
                }
            }
            catch (Exception)
            {

            }
        }



        private void do_RotateChange(double rotateAngle)
        {
            // The display ratio switches to "freeRatio" before the angle is applied.
            this.do_ChangeDisplayRatio("freeRatio");

            m_angle = rotateAngle;

            // changeAngle stays true across both rebuilds and is cleared afterwards, so only
            // rotation-driven rebuilds may resize the window; rebuilds from zoom or camera load
            // keep the current size.
            changeAngle = true;
            apply_rotate_and_zoom_factor();
            apply_rotate_and_zoom_factor();
            changeAngle = false;

            // Any whole turn gives 0, even with C#'s sign-keeping %: 90 or -270 marks rotate
            // active, while 360 or -720 does not.
            if (m_angle % 360 != 0)
            {
                this.quickMenu.rotate.IsAction = true;
            }
            else
            {
                this.quickMenu.rotate.IsAction = false;
            }
            // Re-arms the three-second auto-hide for the rotate panel.
            setAutoHideToolTimer(true, this.quickRotateUI);
        }


        /// <summary>
        /// Rebuilds previewImage.RenderTransform and container.Clip from m_mirrorType, m_angle,
        /// m_zoomValue and the fill mode; it is called after every rotate, zoom and camera load.
        /// </summary>
        private void apply_rotate_and_zoom_factor()
        {
            // Before layout both sizes are 0, and returning here avoids dividing by zero in the
            // ratios below.
            if (previewImage.ActualWidth == 0 || previewImage.ActualHeight == 0)
            {
                return;
            }
            // cropRect starts as the full preview size; the general path below replaces it.
            cropRect = new Rect(0, 0, (float)this.previewImage.ActualWidth, (float)this.previewImage.ActualHeight);
            // Shortcut for an unmirrored, unrotated view. There is no return, so the general path
            // below still runs and replaces the RenderTransform and Clip set here. The
            // m_isFillScreen read here is the value left by the previous call, because it is
            // recomputed further down.
            if (m_mirrorType == 0 && m_angle % 360 == 0)
            {
                this.container.Clip = null;
                this.previewImage.RenderTransform = null;
                if (m_isFillScreen)
                {
                    double fillScale = 1.0;

                    float containerRatio = (float)this.outerContainer.ActualWidth / (float)this.outerContainer.ActualHeight;

                    float imageRatio = (float)this.previewImage.ActualWidth / (float)this.previewImage.ActualHeight;
                    // Example: container 1600x900 (ratio 1.78) and image 1280x960 (ratio 1.33).
                    // The container is wider, so the scale is 1600/1280 = 1.25; the width fills
                    // and the height overflows.
                    if (containerRatio >= imageRatio)
                    {
                        fillScale = this.outerContainer.ActualWidth / this.previewImage.ActualWidth;
                    }
                    else
                    {
                        fillScale = this.outerContainer.ActualHeight / this.previewImage.ActualHeight;
                    }

                    this.previewImage.RenderTransformOrigin = new Point(0.5f, 0.5f);
                    ScaleTransform scale = new ScaleTransform();
                    scale.ScaleX = scale.ScaleX * fillScale;
                    scale.ScaleY = scale.ScaleY * fillScale;
                    TransformGroup fillGroup = new TransformGroup();
                    fillGroup.Children.Add(scale);

                    this.previewImage.RenderTransform = fillGroup;
                }
                // Only at zoom 1 does this shortcut refresh the small window, the grid and the
                // config, with cropRect still equal to the full preview size.
                if (m_zoomValue == 1.0)
                {
                    zoomSmallWindow.setVisibleWidthHeight(this.cropRect.Width, this.cropRect.Height);
                    redrawGrid();
                    saveCameraConfig();
                }
            }
            this.previewImage.RenderTransformOrigin = new Point(0.5f, 0.5f);

            // flipScale starts as identity and is multiplied by the mirror sign, the fit scale,
            // the fill scale and the zoom, in that order. X and Y always get the same magnitude;
            // only their signs can differ.
            ScaleTransform flipScale = new ScaleTransform();
            flipScale.ScaleX = 1.0;
            flipScale.ScaleY = 1.0;

            // m_mirrorType 0 means no flip, 1 negates Y (vertical flip), 2 negates X (horizontal
            // flip) and 3 negates both; any other value behaves like 0.
            if (m_mirrorType == 0)
            {
                flipScale.ScaleX = flipScale.ScaleX * 1.0;
                flipScale.ScaleY = flipScale.ScaleY * 1.0;
            }
            else if (m_mirrorType == 1)
            {
                flipScale.ScaleX = flipScale.ScaleX * 1.0;
                flipScale.ScaleY = flipScale.ScaleY * -1.0;
            }
            else if (m_mirrorType == 2)
            {
                flipScale.ScaleX = flipScale.ScaleX * -1.0;
                flipScale.ScaleY = flipScale.ScaleY * 1.0;
            }
            else if (m_mirrorType == 3)
            {
                flipScale.ScaleX = flipScale.ScaleX * -1.0;
                flipScale.ScaleY = flipScale.ScaleY * -1.0;
            }


            // The angle is in degrees and positive values turn clockwise, about the centre origin
            // set above.
            RotateTransform rotate = new RotateTransform();
            rotate.Angle = m_angle;

            // Both rectangles come from MathAPI with m_angle - 180. The first, from
            // tmp_angle0_actualW/H, is used only for the window resize; the second replaces
            // cropRect and drives every scale below.
            Rect mainWindowSizeRect = MathAPI.BiggestInnerRectAfterRotate_method2_f(new Rect(0, 0, (float)tmp_angle0_actualW, (float)tmp_angle0_actualH), (m_angle - 180));
            cropRect = MathAPI.BiggestInnerRectAfterRotate_method2_f(new Rect(0, 0, (float)this.previewImage.ActualWidth, (float)this.previewImage.ActualHeight), (m_angle - 180));

            double nowPreviewRatio = this.previewImage.ActualWidth / this.previewImage.ActualHeight;

            float windowRatio = (float)this.outerContainer.ActualWidth / (float)this.outerContainer.ActualHeight;
            float previewRatio = (float)this.cropRect.Width / (float)this.cropRect.Height;
            float fillScale2 = 1.0f;
            // Fit scale: when the outer container is relatively wider than the crop, scale by
            // height, e.g. container height 900 over crop height 600 gives 1.5.
            if (windowRatio >= previewRatio)
            {
                double w = this.container.ActualHeight;
                double h = cropRect.Width / cropRect.Height * this.container.ActualHeight;
                double x = (this.container.ActualWidth - h) / 2;
                double y = 0;
                Rect rect = new Rect(x, y, h, w);
                fillScale2 = (float)(w / cropRect.Height);
                flipScale.ScaleX = flipScale.ScaleX * fillScale2;
                flipScale.ScaleY = flipScale.ScaleY * fillScale2;
            }
            else
            {
                // Otherwise scale by width, e.g. preview width 1280 over crop width 1000 gives
                // 1.28.
                double w = this.previewImage.ActualWidth;
                double h = cropRect.Height / cropRect.Width * this.previewImage.ActualWidth;
                double x = 0;
                double y = (this.previewImage.ActualHeight - h) / 2;
                Rect rect = new Rect(x, y, w, h);
                fillScale2 = (float)(w / cropRect.Width);
                flipScale.ScaleX = flipScale.ScaleX * fillScale2;
                flipScale.ScaleY = flipScale.ScaleY * fillScale2;
            }

            RectangleGeometry clipRect = new RectangleGeometry();
            // Both axes share one magnitude, so |ScaleX| sizes both sides. Example: a crop of
            // 800x600 at scale 1.5 gives a 1200x900 clip, centred in a 1600x900 container at
            // x=200, y=0.
            double clipScaleX = Math.Abs(flipScale.ScaleX);
            double clipW = (cropRect.Width * clipScaleX);
            double clipH = (cropRect.Height * clipScaleX);
            double clipSX = (container.ActualWidth - clipW) / 2;
            double clipSY = (container.ActualHeight - clipH) / 2;
            clipRect.Rect = new Rect(clipSX, clipSY, clipW, clipH);


            // Fill mode is decided here: it is always on in "splitSnapshot", and otherwise on
            // unless the ratio is "autoRatio".
            if (currFunc == "splitSnapshot")
            {
                m_isFillScreen = true;
            }
            else
            {
                if (resolutionSelection.getRatio() == "autoRatio")
                {
                    m_isFillScreen = false;
                }
                else
                {
                    m_isFillScreen = true;

                }
            }


            // Without fill, the container is clipped to the scaled crop so the rotated corners
            // stay hidden; with fill the clip is removed and the image is scaled further instead.
            if (!m_isFillScreen)
            {
                this.container.Clip = clipRect;
            }
            else
            {
                this.container.Clip = null;
            }

            if (!m_isFillScreen)
            {
                // The window is resized only during a rotation change, and only outside fill mode.
                if (changeAngle == true)
                {
                    this.Width = mainWindowSizeRect.Width;
                    this.Height = mainWindowSizeRect.Height;
                }
            }

            if (m_isFillScreen)
            {
                // The fill scale divides the outer container by the clip size, e.g. an outer width
                // of 1920 over clipW 1200 gives 1.6, so the clip-sized area grows to fill the
                // window.
                double fillScale = 1.0;
                if (windowRatio >= previewRatio)
                {
                    fillScale = this.outerContainer.ActualWidth / clipW;
                }
                else
                {
                    fillScale = this.outerContainer.ActualHeight / clipH;
                }
                flipScale.ScaleX = flipScale.ScaleX * fillScale;
                flipScale.ScaleY = flipScale.ScaleY * fillScale;
            }
            // Zoom multiplies last, e.g. a combined scale of 1.5 at zoom 2 becomes 3.
            flipScale.ScaleX = flipScale.ScaleX * m_zoomValue;
            flipScale.ScaleY = flipScale.ScaleY * m_zoomValue;

            // TransformGroup applies its children in order: scale (with flips) first, then rotate,
            // both about the centre.
            TransformGroup transGroup = new TransformGroup();
            transGroup.Children.Add(flipScale);
            transGroup.Children.Add(rotate);
            this.previewImage.RenderTransform = transGroup;

            // In the general path the small zoom window gets the window's actual size, not the
            // crop size.
            zoomSmallWindow.setVisibleWidthHeight(this.ActualWidth, this.ActualHeight);
            redrawGrid();
            saveCameraConfig();
        }

        /// <summary>
        /// Sets the zoom. It may leave light-page view mode, then updates the small zoom window,
        /// rebuilds the transform, refreshes the super-resolution button and the quick-menu
        /// indicator, re-arms the auto-hide and saves.
        /// </summary>
        private void do_ZoomChange(double zoomValue)
        {
            ICCamera cam = this.nowUsingCamera;
            if (cam != null)
            {
                ICCamera.ViewMode nowMode;
                cam.getViewMode(out nowMode);
                // In light-page mode, for the two camera types tested, any zoom other than the
                // single value listed for that type switches the camera to object mode and checks
                // the object radio button; other types keep their mode.
                if (nowMode == ICCamera.ViewMode.ViewMode_ParLightPage)
                {
                    if (((cam is ICCameraP2VUltra) && (zoomValue != 1.3)) || ((cam is ICCameraV4KPro120) && (zoomValue != 1.8)))
                    {
                        cam.setViewMode(ICCamera.ViewMode.ViewMode_ProjectObject);
                        this.cameraSelection.ViewModeObjectRadioButton.IsChecked = true;
                    }
                }
            }
            m_zoomValue = zoomValue;
            // Only exactly 1 counts as unzoomed: the margin is reset and the small window hidden.
            // Any other value, including one below 1, shows it.
            if (m_zoomValue != 1)
            {
                zoomSmallWindow.Visibility = Visibility.Visible;
                refreshZoomSmallWindowPanel();
            }
            else
            {
                previewImage.Margin = new Thickness(0, 0, 0, 0);
                zoomSmallWindow.Visibility = Visibility.Collapsed;
            }

            zoomSmallWindow.setZoomText(m_zoomValue);
            // The transform and the super-resolution check run after m_zoomValue is set, because
            // both read that field.
            apply_rotate_and_zoom_factor();
            refresh_superResolutionBtn();

            if (zoomValue != 1)
            {
                this.quickMenu.zoom.IsAction = true;
            }
            else
            {
                this.quickMenu.zoom.IsAction = false;
            }
            setAutoHideToolTimer(true, this.quickZoomUI);
            saveCameraConfig();
        }

        /// <summary>
        /// Reports the bounds of the monitor that holds the window, divided by the scale so the
        /// results are in WPF device-independent units; e.g. 2880 px wide at 150% gives 1920. With
        /// isSupportScale false, scale is 1 and raw pixels come back.
        /// </summary>
        public void ScreenInfo(out double scale, out double screenX, out double screenY, out double screenWidth, out double screenHeight, bool isSupportScale = true)
        {
            scale = isSupportScale ? ScreenScale : 1;

            screenX = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).Bounds.X / scale;
            screenY = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).Bounds.Y / scale;
            screenWidth = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).Bounds.Width / scale;
            screenHeight = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).Bounds.Height / scale;
        }

        /// <summary>
        /// Same as ScreenInfo but uses WorkingArea, which excludes the taskbar and docked bars.
        /// </summary>
        private void WorkingAreaInfo(out double scale, out double workingAreaX, out double workingAreaY, out double workingAreaWidth, out double workingAreaHeight, bool isSupportScale = true)
        {
            scale = isSupportScale ? ScreenScale : 1;

            workingAreaX = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea.X / scale;
            workingAreaY = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea.Y / scale;
            workingAreaWidth = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea.Width / scale;
            workingAreaHeight = System.Windows.Forms.Screen.FromHandle(new WindowInteropHelper(this).Handle).WorkingArea.Height / scale;
        }

        /// <summary>
        /// One timer is shared by all panels. hideControl is always updated and any pending timer
        /// is cancelled, so only the panel touched last can auto-close. A new three-second timer
        /// starts only when enabled, when the panel is visible and when no camera is loading.
        /// </summary>
        private void setAutoHideToolTimer(Boolean toEnable, System.Windows.Controls.UserControl userControl)
        {
            hideControl = userControl;
            if (autoHideToolTimer != null)
            {
                autoHideToolTimer.Stop();
                autoHideToolTimer = null;
            }

            if (toEnable == true && userControl.Visibility == Visibility.Visible && loadingCamera == false)
            {
                autoHideToolTimer = new DispatcherTimer(DispatcherPriority.Render);
                autoHideToolTimer.Tick += AutoHideToolTimer_Tick;
                autoHideToolTimer.Interval = new TimeSpan(0, 0, 3); //hours , minutes, seconds
                autoHideToolTimer.Start();
            }
        }

        /// <summary>
        /// Stops the timer so it fires once. If the recorded panel is still visible, it calls that
        /// panel's quick-menu click handler with null arguments, the same path a user click takes.
        /// </summary>
        private void AutoHideToolTimer_Tick(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();
            if(hideControl != null && hideControl.Visibility == Visibility.Visible)
            {
                if(hideControl == quickRotateUI)
                {
                    this.quickMenu.rotate_Click(null, null);
                }
                if (hideControl == quickZoomUI)
                {
                    this.quickMenu.zoom_Click(null, null);
                }
                if (hideControl == quickKeystoneUI)
                {
                    this.quickMenu.keystone_Click(null, null);
                }
            }
        }

        /// <summary>
        /// The super-resolution button is shown only when the zoomed view drops below 360 px in
        /// either direction, on Windows 10, in "snap" mode. Example: 1920x1080 at zoom 3 gives a
        /// height of 360, which is not below, so it stays hidden; at zoom 3.5 the height is 308.6
        /// and it qualifies.
        /// </summary>
        private void refresh_superResolutionBtn()
        {
            // An unknown video size (0) is treated as not qualifying.
            if (m_videoWidth != 0 && m_videoHeight != 0)
            {
                if (m_videoWidth / m_zoomValue < 360 || m_videoHeight / m_zoomValue < 360)
                {
                    if (isWin10 == true)
                    {
                        if (currFunc == "snap")
                        {
                            this.superResolutionBtn.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            this.superResolutionBtn.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        this.superResolutionBtn.Visibility = Visibility.Collapsed;
                    }
                    // A qualifying case returns without force-disabling, so when the button is
                    // only hidden here (not Windows 10, or not "snap"), the current
                    // super-resolution state is left as it is.
                    return;
                }
            }
            // Not qualifying: the button is hidden and the feature is switched off.
            this.superResolutionBtn.Visibility = Visibility.Collapsed;
            force_disable_superResolution();
        }

        /// <summary>
        /// Turns super-resolution fully off: it hides the overlay image, stops and drops the
        /// refresh timer, and sets the button to its off image and colour.
        /// </summary>
        private void force_disable_superResolution()
        {
            this.superResolutionImage.Visibility = Visibility.Collapsed;
            if (refreshSuperResolutionTimer != null)
            {
                refreshSuperResolutionTimer.Stop();
                refreshSuperResolutionTimer = null;
            }
            this.superResolutionBtn.Image = superResolutionOff_img;
            this.superResolutionBtn.Foreground = superResolutionOff_color;
        }
        private void refreshZoomSmallWindowPanel()
        {
        }

        /// <summary>
        /// Maps camera filter enums to filterSelection keys. The output order follows these checks,
        /// not the input order; a type given twice yields one entry, unlisted types are dropped,
        /// and an empty list gives an empty result.
        /// </summary>
        List<string> convertFilterType_to_string(List<ICCamera.FilterType> enabledFilters)
        {
            List<string> result = new List<string>();
            if (enabledFilters.Contains(ICCamera.FilterType.FilterType_blackWhite))
            {
                result.Add("bw");
            }
            if (enabledFilters.Contains(ICCamera.FilterType.FilterType_invertBlackWhite))
            {
                result.Add("invert_bw");
            }
            if (enabledFilters.Contains(ICCamera.FilterType.FilterType_redOnBlack))
            {
                result.Add("redOnBlack");
            }
            if (enabledFilters.Contains(ICCamera.FilterType.FilterType_yellowOnBlack))
            {
                result.Add("yellowOnBlack");
            }
            if (enabledFilters.Contains(ICCamera.FilterType.FilterType_yellowOnBlue))
            {
                result.Add("yellowOnBlue");
            }
            if (enabledFilters.Contains(ICCamera.FilterType.FilterType_whiteOnBlue))
            {
                result.Add("whiteOnBlue");
            }
            if (enabledFilters.Contains(ICCamera.FilterType.FilterType_invert))
            {
                result.Add("invert");
            }
            if (enabledFilters.Contains(ICCamera.FilterType.FilterType_grayShades))
            {
                result.Add("grayScale");
            }
            if (enabledFilters.Contains(ICCamera.FilterType.FilterType_sepia))
            {
                result.Add("sepia");
            }

            return result;
        }

        /// <summary>
        /// Sends the chosen filters to the camera, then reads supportedDeviceFilters back after the
        /// change and shows only those in the filter menu. nowUsingCamera must be set, since there
        /// is no null check.
        /// </summary>
        private void do_confirmUpdateFilterSwitch(List<ICCamera.FilterType> toEnableFilterList)
        {
            nowUsingCamera.setCustomDeviceFilter(toEnableFilterList);
            List<ICCamera.FilterType> supportDeviceFilters = nowUsingCamera.supportedDeviceFilters;
            filterSelection.refreshFilterVisible(convertFilterType_to_string(supportDeviceFilters));
        }

        /// <summary>
        /// Toggles the filter switch panel: a call while it is visible hides it. Otherwise it fills
        /// the panel from the camera's supported lists (a camera is required) and places it next to
        /// the camera selection and menu tool, overlapping by 6 units.
        /// </summary>
        private void cameraAdvanceSettingClick()
        {
            if (this.deviceCustomFilterSwitch.Visibility == Visibility.Visible)
            {
                this.deviceCustomFilterSwitch.Visibility = Visibility.Collapsed;
                return;
            }
            List<ICCamera.FilterType> supportCustomFilters = nowUsingCamera.supportedCustomFilters;
            List<ICCamera.FilterType> supportDeviceFilters = nowUsingCamera.supportedDeviceFilters;
            deviceCustomFilterSwitch.setFilterItemList(supportCustomFilters, supportDeviceFilters);
            this.deviceCustomFilterSwitch.Visibility = Visibility.Visible;
            System.Windows.Controls.Canvas.SetTop(this.deviceCustomFilterSwitch, 115);
            System.Windows.Controls.Canvas.SetLeft(this.deviceCustomFilterSwitch, this.cameraSelection.ActualWidth + this.menuTool.ActualWidth - 6);
        }

        private void do_tilt_adjust(int topTilt, int leftTilt)
        {
            // topTilt goes to the vertical tilt and leftTilt to the horizontal one. The camera is
            // updated only if present, but the indicator and the notification are always updated.
            if (nowUsingCamera != null)
            {
                nowUsingCamera.setVerticalTilt(topTilt);
                nowUsingCamera.setHorizontalTilt(leftTilt);
            }
            if (topTilt != 0 || leftTilt != 0)
            {
                this.quickMenu.keystone.IsAction = true;
            }
            else
            {
                this.quickMenu.keystone.IsAction = false;
            }

            // The "KeystoneChanged" notification carries the camera (possibly null) and both
            // values to any observer of the default center.
            Hashtable ht = new Hashtable
            {
                { "Camera", nowUsingCamera }, 
                { "HorizontalKeystone", leftTilt },
                { "VerticalKeystone", topTilt }
            };
            NSNotificationCenter.defaultCenter.postNotification("KeystoneChanged", this, ht);
            setAutoHideToolTimer(true, this.quickKeystoneUI);
        }

        /// <summary>
        /// Applies a named image adjustment to the current camera; unknown names are ignored.
        /// Values are cast to short, so in an unchecked context anything outside -32768..32767
        /// wraps, e.g. 40000 becomes -25536.
        /// </summary>
        private void do_uvc_adjust(string adjustItem, int value)
        {
            if (nowUsingCamera != null)
            {
                if (adjustItem == "Brightness")
                {
                    nowUsingCamera.setBrightness((short)value);
                }
                else if (adjustItem == "Contrast")
                {
                    nowUsingCamera.setContrast((short)value);
                }
                else if (adjustItem == "Gamma")
                {
                    nowUsingCamera.setGamma((short)value);
                }
                else if (adjustItem == "Hue")
                {
                    nowUsingCamera.setHue((short)value);
                }
                else if (adjustItem == "Saturation")
                {
                    nowUsingCamera.setSaturation((short)value);
                }
                else if (adjustItem == "Sharpness")
                {
                    nowUsingCamera.setSharpness((short)value);

                }
                else if (adjustItem == "PowerFrequency")
                {
                    // Only 1 and 2 are mapped; other values leave the frequency unchanged.
                    if (value == 1)//50hz
                    {
                        nowUsingCamera.setFrequency(ICCamera.PowerlineFrequency.PowerlineFrequency_Hz50);
                    }
                    else if (value == 2)//60hz
                    {
                        nowUsingCamera.setFrequency(ICCamera.PowerlineFrequency.PowerlineFrequency_Hz60);

                    }
                }
                else if (adjustItem == "ViewMode")
                {
                    // 0 selects object mode and 1 selects light-page mode; other values are
                    // ignored.
                    if (value == 0)//normal
                    {
                        nowUsingCamera.setViewMode(ICCamera.ViewMode.ViewMode_ProjectObject);
                    }
                    else if (value == 1)//light page
                    {
                        nowUsingCamera.setViewMode(ICCamera.ViewMode.ViewMode_ParLightPage);
                    }
                }
            }
        }
        /// <summary>
        /// M11 of TransformToDevice is the horizontal DPI factor, 1.0 at 96 DPI and 1.5 at 144 DPI.
        /// It is read through Dispatcher.Invoke so any thread can call this. If the read fails,
        /// e.g. before the window has a presentation source, 1 is returned.
        /// </summary>
        private double ScreenScale
        {
            get
            {
                double scale = 1;
                try
                {
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        scale = PresentationSource.FromVisual(this).CompositionTarget.TransformToDevice.M11;
                    }));
                }
                catch
                {
                }
                return scale;
            }
        }


    }  
}
