/*
 * Drives pointer interaction and overlay tools on the camera preview: panning a zoomed image while
 * keeping zoomSmallWindow's region in step, the light and freeze toggles, one-at-a-time submenus,
 * the reading line, the reading-aid mask, the magnifier lens, the grid overlay, the focus
 * indicator and fading info text. previewImage_PointerPressed must run first on a press, because
 * it seeds ptrPt and sets isZoomMoving, which previewImage_MouseMove then reads. Both of those
 * handlers also share prepareDo_previewImage_Tapped, which marks a tap as pending until the
 * pointer travels too far. enable_readingLine_PointerMoved, set by showReadingLine, gates whether
 * pointer moves redraw the reading line or mask. Camera settings are written with allConfig and
 * read back per camera class, and the KeepCameraSetting option decides whether they are applied.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using com.dormetro.windows.CameraKit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using com.dormetro.windows.CustomControlKit;
using MediaFoundation;
using MediaFoundation.Misc;
using Microsoft.Win32;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using System.Windows.Automation.Peers;
using System.Windows.Automation;
using System.Web.Configuration;
using System.Windows.Media.Effects;
using System.Runtime.CompilerServices;
using System.Windows.Diagnostics;
using System.Speech.Synthesis;
using System.Security.Policy;




namespace com.dormetro.windows.Visualizer {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
        




        /// <summary>
        /// Runs on every mouse move. It first cancels a pending tap once the pointer is more than
        /// 15 units from ptrPt. While panning, it adds the move delta to the image's translation
        /// and clamps it so the scaled crop region stays over the viewport. It then recentres
        /// zoomSmallWindow to match. It always ends by forwarding to the reading-line handler.
        /// </summary>
        private void previewImage_MouseMove(object sender, MouseEventArgs e) {


            try {
                Point pt = e.GetPosition(container);

                double x = pt.X - this.ptrPt.X;
                double y = pt.Y - this.ptrPt.Y;

                // This is the Euclidean distance. A move of (9, 12) gives exactly 15, which is not
                // over the limit, so the tap stays pending; a move of (12, 12) gives about 17 and
                // cancels it.
                if (Math.Sqrt(Math.Pow(x, 2) + Math.Pow(y, 2)) > 15) {
                    prepareDo_previewImage_Tapped = false;
                }

            }
            catch (Exception ) { }
            





            // isZoomMoving is set only by a single press while m_zoomValue is not 1, and a double
            // click clears it.
            if (isZoomMoving) {
                //zoom function is on



                double zoomValue = m_zoomValue;
                // The ScaleX actually on the image takes precedence; m_zoomValue is used only when
                // there is no TransformGroup or it has no ScaleTransform.
                TransformGroup zoomTf = previewImage.RenderTransform as TransformGroup;


                //try to find zoom
                for (int i = 0; zoomTf != null && i < zoomTf.Children.Count; i++) {
                    if ((object)(zoomTf.Children[i]) is ScaleTransform) {
                        zoomValue = ((ScaleTransform)(zoomTf.Children[i])).ScaleX;
                        break;
                    }
                }



                //calc zoom
                double moveXMax = 0;
                double moveYMax = 0;
                // The limit is half the scaled crop size minus half the viewport, and Math.Abs
                // keeps a negative (flipped) scale from producing a negative limit. Example: crop
                // width 800, zoom 2 and clip width 600 give 800*2/2 - 300 = 500, so X is held
                // within -500..500. Without a clip, the image's own actual size is the viewport.
                if (container.Clip != null) {
                    moveXMax = (cropRect.Width * Math.Abs(zoomValue) / 2) - container.Clip.Bounds.Width / 2;
                    moveYMax = (cropRect.Height * Math.Abs(zoomValue) / 2) - container.Clip.Bounds.Height / 2;
                } else {
                    moveXMax = (cropRect.Width * Math.Abs(zoomValue) / 2) - previewImage.ActualWidth / 2;
                    moveYMax = (cropRect.Height * Math.Abs(zoomValue) / 2) - previewImage.ActualHeight / 2;
                }




                //previous point(not zoom transition value)
                Point pt = e.GetPosition(container);

                // The delta is measured from ptrPt, which is reset at the end of each pan step, so
                // each event adds only the movement since the previous event.
                double x = pt.X - this.ptrPt.X;
                double y = pt.Y - this.ptrPt.Y;



                double tf_x = 0;
                double tf_y = 0;

                // Looks for an existing TranslateTransform and adds the delta to it, with
                // clamping. If the last child is reached without finding one, a new
                // TranslateTransform is appended with the raw, unclamped delta. If RenderTransform
                // is not a TransformGroup, nothing moves and tf_x/tf_y stay 0.
                TransformGroup tg = previewImage.RenderTransform as TransformGroup;
                for (int i = 0; tg != null && i < tg.Children.Count; i++) {
                    if ((object)(tg.Children[i]) is TranslateTransform) {

                        ((TranslateTransform)(tg.Children[i])).X += x;
                        ((TranslateTransform)(tg.Children[i])).Y += y;


                        // limit x and y
                        if (((TranslateTransform)(tg.Children[i])).X < -(moveXMax)) ((TranslateTransform)(tg.Children[i])).X = -(moveXMax);
                        if (((TranslateTransform)(tg.Children[i])).X > (moveXMax)) ((TranslateTransform)(tg.Children[i])).X = (moveXMax);

                        if (((TranslateTransform)(tg.Children[i])).Y < -(moveYMax)) ((TranslateTransform)(tg.Children[i])).Y = -(moveYMax);
                        if (((TranslateTransform)(tg.Children[i])).Y > (moveYMax)) ((TranslateTransform)(tg.Children[i])).Y = (moveYMax);

                        previewImage.RenderTransform = tg;

                        tf_x = ((TranslateTransform)(tg.Children[i])).X;
                        tf_y = ((TranslateTransform)(tg.Children[i])).Y;

                        break;
                    } else if (i == tg.Children.Count - 1) {
                        TranslateTransform move = new TranslateTransform();
                        move.X = x;
                        move.Y = y;

                        tg.Children.Add(move);
                        previewImage.RenderTransform = tg;

                        tf_x = move.X;
                        tf_y = move.Y;

                        break;
                    }
                }


                // Maps the image translation back into zoomSmallWindow coordinates. Dividing by
                // zoom and crop width gives the shift as a fraction of the crop, which is then
                // scaled to the window's total width. The result is subtracted from the centre
                // because moving the image right reveals content further left. Example: total
                // width 200, tf_x 100, zoom 2, crop 800 gives 100 - 100*200/2/800 = 87.5.
                double center_x;
                center_x = zoomSmallWindow.getTotalW() / 2 - (tf_x * zoomSmallWindow.getTotalW() / zoomValue / cropRect.Width);

                double center_y = zoomSmallWindow.getTotalH() / 2 - (tf_y * zoomSmallWindow.getTotalH() / zoomValue / cropRect.Height);

                zoomSmallWindow.setZoomRegionCenter(center_x, center_y);



                // ptrPt is updated only while panning. Otherwise it stays at the press point, so
                // the 15-unit tap check measures total travel since the press.
                this.ptrPt = pt;


            }

            // Forwarded on every move, panning or not; the reading-line handler does its own
            // enable check.
            this.readingLine_PointerMoved(sender, e);
        }



        /// <summary>
        /// Uses the button's Tag string ("off"/"on") as the light state, so the Tag must be set.
        /// Nothing happens without an active camera. Turning the light off also hides the LED
        /// intensity selector.
        /// </summary>
        private void lightBtn_Click(object sender, RoutedEventArgs e) {
            if (nowUsingCamera != null) {
                ICImageButton button = this.menuTool.lightMenu;
                if (button.Tag.ToString() == "off") {
                    // turn on
                    button.Tag = "on";
                    button.Image = img_led_on;
                    button.Foreground = menuOnColor;

                    nowUsingCamera.setLight(true);

                } else {
                    // turn off
                    button.Tag = "off";
                    button.Image = img_led_off;
                    button.Foreground = menuOffColor;

                    nowUsingCamera.setLight(false);

                    ledIntensitySelection.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Freezing unsubscribes cb_streamObserverEX from the shared stream proxy. It then disables
        /// the menus that change capture settings and the focus button, and closes any open
        /// submenu. Unfreezing clears nowUsingCamera, rebuilds the resolution list and restores the
        /// non-frozen UI.
        /// </summary>
        private void freezeBtn_Click(object sender, RoutedEventArgs e) {
            if (nowUsingCamera != null) {

                ICImageButton button = this.menuTool.freezeMenu;

                if (button.Tag.ToString() == "off") {
                    // freeze
                    button.Tag = "on";
                    button.Image = img_freeze_on;
                    button.Foreground = menuOnColor;
                } else {
                    // unfreeze
                    button.Tag = "off";
                    button.Image = img_freeze_off;
                    button.Foreground = menuOffColor;
                }

                // The tooltip and automation name both use lang_Unfreeze, so they name the action
                // the next click performs.
                if (button.Tag.ToString() == "on") {
                    // freeze
                    ToolTipService.SetToolTip(button, (Application.Current.Resources["lang_Unfreeze"].ToString()));
                    System.Windows.Automation.AutomationProperties.SetName(button, (Application.Current.Resources["lang_Unfreeze"].ToString()));

                    ICCameraStreamProxy.sharedProxy.removeStreamObserver(nowUsingCamera, cb_streamObserverEX);
                    cameraSelection.setCameraFreezeUI(true);
                    menuTool.resolutionMenu.IsEnabled = false;
                    menuTool.exposureMenu.IsEnabled = false;
                    menuTool.wbMenu.IsEnabled = false;
                    menuTool.focusMenu.IsEnabled = false;
                    menuTool.filterMenu.IsEnabled = false;

                    focusBtn.IsEnabled = false;


                    toogleSubMenu(null);
                } else {
                    // unfreeze
                    nowUsingCamera = null;
                    updateResolutionList_EX(false);


                    resetUItoNonFreeze();
                }
            }
        }


        /// <summary>
        /// Keeps at most one submenu open. It records the target's visibility, collapses every
        /// panel, then flips the target, so clicking an open panel closes it. Passing null only
        /// closes everything.
        /// </summary>
        private void toogleSubMenu(UIElement uiElement) {
            Visibility v = Visibility.Collapsed;
            if ((object)uiElement != null) {
                v = uiElement.Visibility;
            }

            // cameraSelection counts as open when either it or deviceCustomFilterSwitch is
            // visible, so a click while the filter-switch panel is showing closes it instead of
            // opening the camera panel.
            if ((object)uiElement == cameraSelection) {
                if (cameraSelection.Visibility == Visibility.Visible || deviceCustomFilterSwitch.Visibility == Visibility.Visible) {
                    v = Visibility.Visible;
                } else {
                    v = Visibility.Collapsed;
                }
            }

            cameraSelection.Visibility = Visibility.Collapsed;
            deviceCustomFilterSwitch.Visibility = Visibility.Collapsed;
            quickRotateUI.Visibility = Visibility.Collapsed;
            resolutionSelection.Visibility = Visibility.Collapsed;
            exposureSelection.Visibility = Visibility.Collapsed;
            wbSelection.Visibility = Visibility.Collapsed;
            focusSelection.Visibility = Visibility.Collapsed;
            this.filterSelection.Visibility = Visibility.Collapsed;
            quickZoomUI.Visibility = Visibility.Collapsed;
            this.gridTypeSettingPage.Visibility = Visibility.Collapsed;
            quickZoomUI.Visibility = Visibility.Collapsed;
            quickRotateUI.Visibility = Visibility.Collapsed;
            quickKeystoneUI.Visibility = Visibility.Collapsed;

            if ((object)uiElement != null) {
                if (v == Visibility.Collapsed) {
                    uiElement.Visibility = Visibility.Visible;
                } else {
                    uiElement.Visibility = Visibility.Collapsed;
                }
            }

            // gridTypeSettingPage re-applies its filter whenever either the rotate or the keystone
            // panel ends up collapsed.
            if (quickRotateUI.Visibility == Visibility.Collapsed || quickKeystoneUI.Visibility == Visibility.Collapsed) {
                gridTypeSettingPage.reApplyFilter();
            }
        }


        private void pipScreenBtn_Click(object sender, RoutedEventArgs e) {
            
        }


        /// <summary>
        /// Branches on maskingBtn's Tag. "yellow" shows the reading line inside the magnifier
        /// container with the magnified image hidden, then places the line at the current mouse
        /// position. "black" shows the dark mask with its band vertically centred. Any other Tag,
        /// or no camera, does nothing.
        /// </summary>
        private void showReadingLine(object sender, RoutedEventArgs e) {
            if (nowUsingCamera != null) {
                if (maskingBtn.Tag.ToString() == "yellow") {

                    readingLine.Width = magnifierContainer.ActualWidth;

                    magnifierContainer.Visibility = Visibility.Visible;
                    magnifierImage.Visibility = Visibility.Collapsed;
                    readingLine.Visibility = Visibility.Visible;
                    readingAidMask.Visibility = Visibility.Collapsed;

                    enable_readingLine_PointerMoved = true;
                    // UpdateLayout forces a layout pass, so the ActualWidth/ActualHeight values
                    // read by readingLineRefresh reflect the elements just made visible.
                    this.UpdateLayout();

                    Point currPos = Mouse.GetPosition(container);


                    double initX = currPos.X;
                    double initY = currPos.Y;

                    readingLineRefresh(initX, initY);

                } else if (maskingBtn.Tag.ToString() == "black") {

                    magnifierContainer.Visibility = Visibility.Collapsed;
                    magnifierImage.Visibility = Visibility.Collapsed;
                    readingLine.Visibility = Visibility.Collapsed;
                    readingAidMask.Visibility = Visibility.Visible;

                    enable_readingLine_PointerMoved = true;
                    refreshReadingAidMask(-1, -1);

                }
            }
        }
        



        /// <summary>
        /// Sets two rectangles on the mask: the full outer container, and a full-width band whose
        /// height is the preview height divided by maskingToolHeight_parameter. The band is centred
        /// on y, or on the container's middle when y is -1. Example: preview 600, parameter 4,
        /// container 800 and y -1 give a band 150 high starting at 325.
        /// </summary>
        private void refreshReadingAidMask(double x = -1, double y = -1) {
            if (readingAidMask.Visibility == Visibility.Visible) {
                Rect rect = new Rect();
                rect.X = 0;
                rect.Y = 0;
                rect.Width = outerContainer.ActualWidth;
                rect.Height = outerContainer.ActualHeight;
                this.readingAidMask_fullRegion.Rect = rect;


                Rect visibleRect = new Rect();
                visibleRect.X = 0;
                if (y == -1)
                    visibleRect.Y = outerContainer.ActualHeight / 2 - (previewImage.ActualHeight / maskingToolHeight_parameter) / 2;
                else
                    visibleRect.Y = y - (previewImage.ActualHeight / maskingToolHeight_parameter) / 2;


                visibleRect.Width = outerContainer.ActualWidth;
                visibleRect.Height = previewImage.ActualHeight / maskingToolHeight_parameter;
                this.readingAidMask_visibleRegion.Rect = visibleRect;
            }
        }


        /// <summary>
        /// Calls made while loadingCamera is true write nothing. allConfig is collected before the
        /// isSaving check, and the flag makes a call that arrives while another save is running
        /// skip the write.
        /// </summary>
        private void saveCameraConfig() {

            if (loadingCamera)
                return;

            Dictionary<String, String> d = allConfig();
            if (!isSaving) {
                isSaving = true;
                SettingConfig.saveCameraConfig(d);
                isSaving = false;
            }
        }



        /// <summary>
        /// Reads the stored settings for the camera class. When KeepCameraSetting is "True", each
        /// panel applies them; otherwise flip, zoom, rotation and EV are reset to defaults. Any
        /// exception, such as a missing key, is swallowed and the remaining steps are skipped.
        /// </summary>
        private void loadCameraConfig(String cameraClass) {

            Dictionary<String, String> d = SettingConfig.loadCameraConfigInFile(cameraClass);
            try {
                if (settingPage.getConfigs()["KeepCameraSetting"] == "True") {
                    //apply old settings

                    cameraSelection.applySetting(d);
                    exposureSelection.applySetting(d);
                    wbSelection.applySetting(d);

                    // Each slider is set to 0 before taking the camera's tilt. Because of this,
                    // assigning a non-zero tilt always raises ValueChanged, even when the slider
                    // already held that value.
                    cameraSelection.verticalTiltSlider.Value = 0;
                    cameraSelection.horizontalTiltSlider.Value = 0;
                    int verticalTilt = nowUsingCamera.getVerticalTilt();
                    int horizontalTilt = nowUsingCamera.getHorizontalTilt();
                    cameraSelection.verticalTiltSlider.Value = verticalTilt;
                    cameraSelection.horizontalTiltSlider.Value = horizontalTilt;

                    quickMenu.applySetting(d);
                    quickRotateUI.applySetting(d);
                    gridTypeSettingPage.applySetting(d);

                    // The grid is redrawn after gridTypeSettingPage has applied the loaded
                    // settings, so the overlay uses the loaded mode.
                    redrawGrid();

                    quickZoomUI.applySetting(d);
                } else {
                    //apply cam defaults

                    quickMenu.resetFlip();

                    quickZoomUI.zoomSlider.Value = 1;

                    this.quickRotateUI.reset();

                    exposureSelection.setEvSlider(0);
                }



            }
            catch (Exception ) { }


        }

        /// <summary>
        /// Acts only when the camera reports the FOCUS capability. It switches to auto focus,
        /// starts a focus pass, unlocks focus in the focus panel and shows the focus-start
        /// indicator (status 0).
        /// </summary>
        private void focusBtn_Click(object sender, RoutedEventArgs e) {


            ICImageButton freezeBtn = this.menuTool.freezeMenu;
            ICCamera cam = this.nowUsingCamera;
            if (cam != null) {
                if (cam.hasCapability(ICCamera.Capability.FOCUS)) {


                    cam.setAutoFocus(true);
                    cam.startFocus();

                    this.focusSelection.setFocusLock(false);


                    this.changeFocusStatucRect(0);
                }
            }


        }

        /// <summary>
        /// Any pending hide timer is stopped first. On the dispatcher, status 0 shows the
        /// indicator, optionally plays "focusBegin" and hides it after 10 seconds. Status 1 acts
        /// only while the indicator is still visible: it plays "focusEnd" and hides it after 1
        /// second. Any other status does nothing.
        /// </summary>
        private void changeFocusStatucRect(Int32 m_focus_status) {
            try {
                if (timerDisappearFocusStatus != null) {
                    timerDisappearFocusStatus.Stop();
                    timerDisappearFocusStatus = null;
                }
            }
            catch (Exception ex1) { }



            // InvokeAsync runs the body on the window's dispatcher thread, so this method may be
            // called from any thread.
            this.Dispatcher.InvokeAsync(() => {

                if (m_focus_status == 0) {
                    this.focusStatusRect.setStatus(m_focus_status);
                    this.focusStatusRect.Visibility = Visibility.Visible;


                    if (settingPage.getConfigs()["SoundEffectFocus"] == "True") {
                        PlaySound.playSound("focusBegin");
                    }

                    timerDisappearFocusStatus = new DispatcherTimer();
                    timerDisappearFocusStatus.Interval = TimeSpan.FromMilliseconds(10000);
                    timerDisappearFocusStatus.Tick += TimerDisappearFocusStatus_Tick;
                    timerDisappearFocusStatus.Start();

                    return;
                }
                if (m_focus_status == 1) {
                    if (this.focusStatusRect.Visibility == Visibility.Visible) {
                        this.focusStatusRect.setStatus(m_focus_status);
                        this.focusStatusRect.Visibility = Visibility.Visible;
                        if (settingPage.getConfigs()["SoundEffectFocus"] == "True") {
                            PlaySound.playSound("focusEnd");
                        }
                        if (timerDisappearFocusStatus != null) {
                            timerDisappearFocusStatus.Stop();
                        }

                        timerDisappearFocusStatus = new DispatcherTimer();
                        timerDisappearFocusStatus.Interval = TimeSpan.FromMilliseconds(1000);
                        timerDisappearFocusStatus.Tick += TimerDisappearFocusStatus_Tick;
                        timerDisappearFocusStatus.Start();
                    }
                    return;
                }

            });
        }

        /// <summary>
        /// Each hide timer hides the indicator and stops itself on its first tick.
        /// </summary>
        private void TimerDisappearFocusStatus_Tick(object sender, object e) {
            try {
                this.focusStatusRect.Visibility = Visibility.Collapsed;
                timerDisappearFocusStatus.Stop();
            }
            catch (Exception ex1) { }
        }

        /// <summary>
        /// Moves the magnifier lens, which is magnifierContainer's clip rectangle, by the delta. It
        /// clamps the lens to the container, then keeps the lens centre inside a centred band three
        /// lens-sizes wide and tall. It then refreshes the border and the magnified content.
        /// readingLineRefresh calls it with (0, 0) only to clamp and resync. Example: container
        /// 1200 wide and lens 200 give visibleWidth 600, so X ranges from 200 to 800 and the centre
        /// from 300 to 900.
        /// </summary>
        private void magnifierImage_ManipulationDelta(object sender, Int32 deltaX, Int32 deltaY) {
            Rect oldRect = magnifierContainer.Clip.Bounds;
            double visibleWidth = oldRect.Width * 3;
            double visibleHeight = oldRect.Height * 3;

            oldRect.X += deltaX;
            oldRect.Y += deltaY;

            if (oldRect.X < 0) {
                oldRect.X = 0;
            }
            if (oldRect.X + oldRect.Width > magnifierContainer.ActualWidth) {
                oldRect.X = magnifierContainer.ActualWidth - oldRect.Width;
            }
            if (oldRect.Y < 0) {
                oldRect.Y = 0;
            }
            if (oldRect.Y + oldRect.Height > magnifierContainer.ActualHeight) {
                oldRect.Y = magnifierContainer.ActualHeight - oldRect.Height;
            }

            if (oldRect.X < (double)(magnifierContainer.ActualWidth / 2) - (double)(visibleWidth / 2) - oldRect.Width / 2) {
                oldRect.X = magnifierContainer.ActualWidth / 2 - (double)(visibleWidth / 2) - oldRect.Width / 2;
            } else if (oldRect.X + oldRect.Width / 2 > ((magnifierContainer.ActualWidth - visibleWidth) / 2 + (visibleWidth))) {
                oldRect.X = ((magnifierContainer.ActualWidth - visibleWidth) / 2 + (visibleWidth)) - oldRect.Width / 2;
            }
            if (oldRect.Y < ((double)(magnifierContainer.ActualHeight / 2)) - (double)(visibleHeight / 2) - oldRect.Height / 2) {
                oldRect.Y = ((double)(magnifierContainer.ActualHeight / 2)) - (double)(visibleHeight / 2) - oldRect.Height / 2;
            } else if (oldRect.Y + oldRect.Height / 2 > ((magnifierContainer.ActualHeight - visibleHeight) / 2 + (visibleHeight))) {
                oldRect.Y = ((magnifierContainer.ActualHeight - visibleHeight) / 2 + (visibleHeight)) - oldRect.Height / 2;
            }


            RectangleGeometry g = new RectangleGeometry(oldRect);
            magnifierContainer.Clip = g;

            setMagnifierClipBorder(magnifierContainer.Clip.Bounds);
            setVisibleCenterRegion(oldRect);
        }
        /// <summary>
        /// The border sits 2 units outside the lens on every side, which is why 4 is added to each
        /// size and 2 subtracted from each position.
        /// </summary>
        private void setMagnifierClipBorder(Rect clipRect) {
            this.magnifierContainerClipBorder.Width = clipRect.Width + 4;
            this.magnifierContainerClipBorder.Height = clipRect.Height + 4;
            Canvas.SetLeft(this.magnifierContainerClipBorder, clipRect.X - 2);
            Canvas.SetTop(this.magnifierContainerClipBorder, clipRect.Y - 2);
        }
        /// <summary>
        /// diffX/diffY is the offset from the lens centre to the container centre. Example: lens
        /// centre 500 and container centre 600 give diffX 100, so at 3x the translation is 300
        /// followed by -100.
        /// </summary>
        private void setVisibleCenterRegion(Rect visibleRect) {
            double oldCenterX = visibleRect.X + visibleRect.Width / 2;
            double oldCenterY = visibleRect.Y + visibleRect.Height / 2;
            double newCenterX = magnifierContainer.ActualWidth / 2;
            double newCenterY = magnifierContainer.ActualHeight / 2;
            double diffX = newCenterX - oldCenterX;
            double diffY = newCenterY - oldCenterY;

            TranslateTransform tt = new TranslateTransform();

            int zoomMag = 3;
            // A Tag of "3x" selects 3; any other Tag selects 6.
            if (magnifierBtn.Tag.ToString() == "3x")
                zoomMag = 3;
            else
                zoomMag = 6;


            tt.X = diffX * zoomMag;
            tt.Y = diffY * zoomMag;

            this.magnifierTranslation = tt;
            // magnified about the view's centre, moved by magnifierTranslation (the lens's centre to the view's), then back to the lens
            magnifierZoom.RenderTransform = new TransformGroup { Children = { new ScaleTransform(zoomMag, zoomMag), tt, new TranslateTransform(-diffX, -diffY) } };
        }






        /// <summary>
        /// surfaceCanvas fills the outer container when in fill-screen or "autoRatio" mode, and
        /// otherwise matches the preview image. After clearing, mode 1 draws a horizontal centre
        /// line, mode 2 a vertical one, and modes 3 to 6 draw 3, 4, 8 or 16 divisions. Any other
        /// mode leaves the canvas empty.
        /// </summary>
        private void redrawGrid() {
            if (m_isFillScreen || resolutionSelection.getRatio() == "autoRatio") {
                surfaceCanvas.Width = outerContainer.ActualWidth;
                surfaceCanvas.Height = outerContainer.ActualHeight;
            }
            else {
                surfaceCanvas.Width = previewImage.ActualWidth;
                surfaceCanvas.Height = previewImage.ActualHeight;

            }
                surfaceCanvas.Children.Clear();

                if (displayGridMode == 0)
                // off --
                {
                }
                else if (displayGridMode == 1) {
                    // 2 lines +-
                    Line myLine = new Line();
                    // Each line is drawn twice: a 2-wide black stroke under a 1-wide white one, so
                    // it shows on both light and dark images.
                    myLine.X1 = 0;
                    myLine.Y1 = surfaceCanvas.Height / 2;
                    myLine.X2 = surfaceCanvas.Width;
                    myLine.Y2 = surfaceCanvas.Height / 2;
                    myLine.Stroke = new SolidColorBrush(Colors.Black);
                    myLine.StrokeThickness = 2;

                    Line myLine2 = new Line();
                    myLine2.X1 = 0;
                    myLine2.Y1 = surfaceCanvas.Height / 2;
                    myLine2.X2 = surfaceCanvas.Width;
                    myLine2.Y2 = surfaceCanvas.Height / 2;
                    myLine2.Stroke = new SolidColorBrush(Colors.White);
                    myLine2.StrokeThickness = 1;

                    surfaceCanvas.Children.Add(myLine);
                    surfaceCanvas.Children.Add(myLine2);
                }
                else if (displayGridMode == 2) {
                    // 2 lines |
                    Line myLine = new Line();
                    myLine.X1 = surfaceCanvas.Width / 2;
                    myLine.Y1 = 0;
                    myLine.X2 = myLine.X1;
                    myLine.Y2 = surfaceCanvas.Height;
                    myLine.Stroke = new SolidColorBrush(Colors.Black);
                    myLine.StrokeThickness = 2;

                    Line myLine2 = new Line();
                    myLine2.X1 = surfaceCanvas.Width / 2;
                    myLine2.Y1 = 0;
                    myLine2.X2 = myLine2.X1;
                    myLine2.Y2 = surfaceCanvas.Height;
                    myLine2.Stroke = new SolidColorBrush(Colors.White);
                    myLine2.StrokeThickness = 1;

                    surfaceCanvas.Children.Add(myLine);
                    surfaceCanvas.Children.Add(myLine2);
                }
                else if (displayGridMode == 3) {
                    drawGrid(3);
                }
                else if (displayGridMode == 4) {
                    drawGrid(4);
                }
                else if (displayGridMode == 5) {
                    drawGrid(8);
                }
                else if (displayGridMode == 6) {
                    drawGrid(16);
                }
            
        }


        /// <summary>
        /// Splits the canvas into grid_num_row equal bands in each direction and draws the n-1
        /// interior lines each way. All black lines are added before all white ones, so every white
        /// line sits on top. Example: n 4 and height 600 put horizontal lines at 150, 300 and 450,
        /// giving 12 lines in total.
        /// </summary>
        private void drawGrid(int grid_num_row) {
            int grid_num_col;
            int index;

            for (index = 1; index < grid_num_row; index++) {
                Line myLine = new Line();
                myLine.X1 = 0;
                myLine.Y1 = surfaceCanvas.Height / grid_num_row * index;
                myLine.X2 = surfaceCanvas.Width;
                myLine.Y2 = myLine.Y1;
                myLine.Stroke = new SolidColorBrush(Colors.Black);
                myLine.StrokeThickness = 2;

                surfaceCanvas.Children.Add(myLine);
            }

            grid_num_col = grid_num_row;
            for (index = 1; index < grid_num_row; index++) {
                Line myLine = new Line();
                myLine.X1 = surfaceCanvas.Width / grid_num_col * index;
                myLine.Y1 = 0;
                myLine.X2 = myLine.X1;
                myLine.Y2 = surfaceCanvas.Height;
                myLine.Stroke = new SolidColorBrush(Colors.Black);
                myLine.StrokeThickness = 2;

                surfaceCanvas.Children.Add(myLine);
            }

            for (index = 1; index < grid_num_row; index++) {
                Line myLine2 = new Line();
                myLine2.X1 = 0;
                myLine2.Y1 = surfaceCanvas.Height / grid_num_row * index;
                myLine2.X2 = surfaceCanvas.Width;
                myLine2.Y2 = myLine2.Y1;
                myLine2.Stroke = new SolidColorBrush(Colors.White);
                myLine2.StrokeThickness = 1;

                surfaceCanvas.Children.Add(myLine2);
            }

            for (index = 1; index < grid_num_row; index++) {
                Line myLine2 = new Line();
                myLine2.X1 = surfaceCanvas.Width / grid_num_col * index;
                myLine2.Y1 = 0;
                myLine2.X2 = myLine2.X1;
                myLine2.Y2 = surfaceCanvas.Height;
                myLine2.Stroke = new SolidColorBrush(Colors.White);
                myLine2.StrokeThickness = 1;

                surfaceCanvas.Children.Add(myLine2);
            }

        }


        /// <summary>
        /// Positions are taken relative to container, the same element the pan and mask handlers
        /// use.
        /// </summary>
        private void readingLine_PointerMoved(object sender, MouseEventArgs e) {
            if (enable_readingLine_PointerMoved) {
                Point currPos = e.GetPosition(container);
                readingLineRefresh(currPos.X, currPos.Y);
            }
        }
        /// <summary>
        /// Acts only while the reading line is visible. The yellow band's height is the preview
        /// height divided by the current ReadingLineYellowRectMode entry. A negative top margin of
        /// that height makes the band sit above posY. The red dot follows the pointer and the line
        /// sits at posY.
        /// </summary>
        private void readingLineRefresh(double posX = -1, double posY = -1) {



            if (readingLine.Visibility == Visibility.Visible) {

                readingLineYellowRect.Height = previewImage.ActualHeight / ReadingLineYellowRectMode[cur_ReadingLineYellowRectMode];

                readingLineYellowRect.Margin = new Thickness(0, -((int)(readingLineYellowRect.Height)), 0, 0);

                // When no Y is given (-1), a position near the vertical middle of the outer
                // container is derived.
                if (posY == -1)
                    posY = outerContainer.ActualHeight / 2 - (previewImage.ActualHeight / (readingLineYellowRect.Height)) / 2;



                Canvas.SetTop(readingLineYellowRect, posY);
                Canvas.SetLeft(readingLineRedDot, posX);
                Canvas.SetTop(readingLineRedDot, posY);
                readingLineRedDot.Visibility = Visibility.Visible;
                Canvas.SetTop(readingLine, posY);

                readingLineYellowRect.Width = magnifierContainer.ActualWidth;
                readingLine.Width = magnifierContainer.ActualWidth;





                // When the magnifier is showing, the lens is centred on the pointer, clamped by
                // magnifierImage_ManipulationDelta, and then shifted vertically off the line.
                if (magnifierImage.Visibility == Visibility.Visible) {
                    Rect rect = magnifierContainer.Clip.Bounds;
                    rect.X = posX - rect.Width / 2;
                    rect.Y = posY - rect.Height / 2;
                    magnifierContainer.Clip = new RectangleGeometry(rect);
                    magnifierImage_ManipulationDelta(null, 0, 0);

                    this.shift_because_readingLine = new TranslateTransform();
                    // The lens moves down when its top is within one lens height plus 20 of the
                    // top edge, and up otherwise. Example: with height 100, Y 80 shifts it by +70
                    // and Y 300 shifts it by -70.
                    if ((rect.Y < rect.Height + 20))
                        shift_because_readingLine.Y = rect.Height / 2 + 20;
                    else
                        shift_because_readingLine.Y = -(rect.Height / 2 + 20);

                    TransformGroup tg = new TransformGroup();
                    tg.Children.Add(this.shift_because_readingLine);
                    magnifierContainer.RenderTransform = tg;
                    // The same transform group is shared by the lens and its canvas, so both move
                    // together.
                    magnifierContainerCanvas.RenderTransform = tg;
                }
            }
        }

        /// <summary>
        /// Forwards a press on the reading line to the preview press handler, with null sender and
        /// arguments.
        /// </summary>
        private void readingLine_Tapped(object sender, MouseButtonEventArgs e) {
            this.previewImage_PointerPressed(null, null);
        }

        /// <summary>
        /// Shows or hides the window chrome. functionList is hidden whenever the chrome is hidden,
        /// but is shown again only if showMainFuncBtn's Tag is "on". In "splitSnapshot" mode
        /// leftTool stays collapsed regardless.
        /// </summary>
        public void showToolVisibility(Visibility vv) {
            titleUserControl.Visibility = vv;
            leftTool.Visibility = vv;

            centerFunction.Visibility = vv;
            centerFunction_message.Visibility = vv;
            refreshZoomSmallWindowPanel();

            if (vv == Visibility.Collapsed) {
                functionList.Visibility = vv;
            }



            if (vv == Visibility.Visible && ((showMainFuncBtn).Tag.ToString() == "on")) {
                functionList.Visibility = vv;
            }


            if (currFunc == "splitSnapshot")
                leftTool.Visibility = Visibility.Collapsed;
        }



        /// <summary>
        /// Shows the info string for a given milliseconds duration.
        /// </summary>
        /// <param name="str">The string to show.</param>
        /// <param name="milliSecDuration">The milli sec duration, the info window will disappear after given milliseconds. If setting to *0*, the information will stay forever until next information shows or close the camera.</param>

        private async void showInfoStr(string str, int milliSecDuration = 1500) {
            // Any running fade is stopped, so new text appears at full opacity. A duration of 0
            // leaves the text up. Otherwise, after a 500 ms wait, opacity fades from 1 to 0 over
            // the given time, so the default keeps it visible for about 2 seconds. Exceptions are
            // swallowed.
            try {
                if (infoTextBlockGrid.Opacity != 0 && myStoryboard != null) {
                    myStoryboard.Stop();
                }
                infoTextBlock.Text = str;
                infoTextBlockGrid.Opacity = 1;
                infoTextBlockGrid.Visibility = Visibility.Visible;

                if (milliSecDuration != 0) {
                    DoubleAnimation da = new DoubleAnimation();
                    da.From = 1;
                    da.To = 0;
                    da.Duration = new Duration(TimeSpan.FromMilliseconds(milliSecDuration));
                    da.AutoReverse = false;
                    da.Completed += MyDoubleAnimation_Completed;
                
                    myStoryboard = new Storyboard();
                    myStoryboard.Children.Add(da);
                    Storyboard.SetTarget(da, infoTextBlockGrid);
                    Storyboard.SetTargetProperty(da, new PropertyPath(Grid.OpacityProperty));
                    await Task.Delay(500);
                    myStoryboard.Begin();
                }

            }
            catch (Exception ) { }
        }

        /// <summary>
        /// Stop removes the animated opacity, so the grid returns to the opacity of 1 set by
        /// showInfoStr, while the collapsed Visibility keeps it hidden.
        /// </summary>
        private void MyDoubleAnimation_Completed(object sender, object e) {
            myStoryboard.Stop();
            infoTextBlockGrid.Visibility = Visibility.Collapsed;


        }










        /// <summary>
        /// Only the pointer's Y moves the band; refreshReadingAidMask ignores X.
        /// </summary>
        private void ReadingAidMask_PointerMoved(object sender, MouseEventArgs e) {
            if (readingAidMask.Visibility == Visibility.Visible) {
                Point currPos = e.GetPosition(container);
                refreshReadingAidMask(currPos.X, currPos.Y);
            }
        }



        /// <summary>
        /// On a double click, the handler ends panning, stops _clickTimer and toggles full screen
        /// through whichever title-bar button is visible. On a single click, it marks a tap as
        /// pending and, when zoomed (m_zoomValue not 1), records ptrPt and enters pan mode. A null
        /// e does nothing.
        /// </summary>
        private void previewImage_PointerPressed(object sender, MouseButtonEventArgs e) {


            try {

                if (e != null && e.ClickCount == 2) { //double click and actual live
                    isZoomMoving = false;
                    try {
                        if (_clickTimer != null) {
                            _clickTimer.Stop();
                        }
                    }
                    catch (Exception ) { }



                    if (titleUserControl.fullScreenButton.Visibility == System.Windows.Visibility.Visible) {
                        titleUserControl.fullScreenButton_Click(null, null);
                    }
                    else if (titleUserControl.unFullScreenButton.Visibility == System.Windows.Visibility.Visible) {
                        titleUserControl.unFullScreenButton_Click(null, null);
                    }

                }
                else if (e != null && e.ClickCount == 1) { //pan

                    prepareDo_previewImage_Tapped = true;

                    if (this.m_zoomValue != 1) { //add pan because zoom
                        //init past_ptr_point
                        Point pt = e.GetPosition(container);
                        ptrPt = pt;
                        isZoomMoving = true;
                    }
                }
            }
            catch (Exception ) { }
        }


        /// <summary>
        /// A single-shot tick: it stops its own timer and marks a tap as pending.
        /// </summary>
        private void _clickTimer_Tick(object sender, EventArgs e) {
            _clickTimer.Stop();
            prepareDo_previewImage_Tapped = true;
        }


    }// [The End] -- main window



}//[The End] -- namespace com.dormetro.windows.Visualizer
