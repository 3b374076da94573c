/*
 * Keeps this window's controls in step with the camera and runs the window's title-bar commands.
 * Camera notifications arrive with a Hashtable holding the sending "Camera" and its new values.
 * Each handler reads the values, then queues the UI change on the dispatcher, and applies it only
 * if that camera is still nowUsingCamera; it also copies the value into cameraStatus. Title-bar
 * buttons arrive as strings in do_titleBarBtnClick. Close goes through an upload check, then quit,
 * then a one-second timer that closes the window. Share-stream mode starts two servers and a 30 ms
 * timer that builds each outgoing frame, with the picture-in-picture and ink overlays drawn in.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Media;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using com.dormetro.windows.CameraKit;
using System.Security.Cryptography;
using com.dormetro.windows.SuperResolution;
using MJPEGStreamer;
using DalriRia.Sharing;
using System.Runtime.InteropServices.ComTypes;
using System.Management;
using com.dormetro.windows.ImageKit;
using Microsoft.Win32;
using Makaretu.Dns;
using Path = System.IO.Path;
using Application = System.Windows.Application;
using Visibility = System.Windows.Visibility;
using Point = System.Windows.Point;
using ICNetCamera = com.dormetro.windows.CameraKit.ICCameraWireless;
using ICNetCameraVZX = com.dormetro.windows.CameraKit.ICCameraWirelessVZX;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region synchronized scan func.
        /// <summary>
        /// Rebuilds the highlight polygon from the Canvas.Left/Top of the four corner thumbs, taken
        /// clockwise from top-left, so it reflects wherever the thumbs sit at the moment of the
        /// call.
        /// </summary>
        public void refreshScanDocRegion()
        {
            // Clearing first keeps the polygon at exactly four points, which the split branch
            // below reads as indexes 0 to 3.
            scanHighLightPolygon.Points.Clear();

            UIElement top_left = scanLeftTopThumb;
            UIElement top_right = scanRightTopThumb;
            UIElement down_right = scanRightDownThumb;
            UIElement down_left = scanLeftDownThumb;

            scanHighLightPolygon.Points.Add(new Point(Canvas.GetLeft(top_left), Canvas.GetTop(top_left)));
            scanHighLightPolygon.Points.Add(new Point(Canvas.GetLeft(top_right), Canvas.GetTop(top_right)));
            scanHighLightPolygon.Points.Add(new Point(Canvas.GetLeft(down_right), Canvas.GetTop(down_right)));
            scanHighLightPolygon.Points.Add(new Point(Canvas.GetLeft(down_left), Canvas.GetTop(down_left)));
            
            // Only the two split ratios show the dividing line; every other ratio hides it.
            if (scanRatioSelection.getRatio().ToString() == "split_left_first" || scanRatioSelection.getRatio().ToString() == "split_right_first")
            {
                List<Point> pList = new List<Point>();
                pList.Add(scanHighLightPolygon.Points[0]);
                pList.Add(scanHighLightPolygon.Points[1]);
                pList.Add(scanHighLightPolygon.Points[2]);
                pList.Add(scanHighLightPolygon.Points[3]);
                // Sorting by Y puts the two upper corners first and the two lower ones last,
                // whatever order the thumbs were added in. The line joins the midpoint of the
                // upper pair to the midpoint of the lower pair. For corners (0,0), (100,0),
                // (100,200) and (0,200), the line runs from (50,0) to (50,200).
                pList = pList.OrderBy(a => a.Y).ToList();
                splitLine.Visibility = Visibility.Visible;
                splitLine.X1 = (pList[0].X + pList[1].X) / 2;
                splitLine.Y1 = (pList[0].Y + pList[1].Y) / 2;
                splitLine.X2 = (pList[2].X + pList[3].X) / 2;
                splitLine.Y2 = (pList[2].Y + pList[3].Y) / 2;
                pList.Clear();
            }
            else
            {
                splitLine.Visibility = Visibility.Hidden;
            }
        }
        #endregion

        #region sync request func

        //Handle sync white balance
        private void receive_whitebalance_change_to_ChangeUI(string notificationName, object sender, object userInfo)
        {
            // While loadingCamera is set the notification is dropped outright; nothing is queued
            // to apply later.
            if (loadingCamera)
            {
                return;
            }

            Hashtable _table;
            _table = (Hashtable)userInfo;
            ICCamera _camera;
            _camera = _table["Camera"] as ICCamera;
            short type = 1;
            // The initial 1 is overwritten by the out parameter, which gives the camera's current
            // white-balance step type.
            _camera.getWhiteBalance(out type,ICCamera.PropertyValueType.Current);

            // The table value is read as a double and cast to short, which truncates toward zero:
            // 4567.8 becomes 4567.
            short whitebalance_value = (short)Convert.ToDouble(_table["WhitebalanceValue"]);
            if (type == 10)
            {
                // With step type 10 the value is cut down to a multiple of ten by integer
                // division: 4567 / 10 = 456, times 10 = 4560.
                whitebalance_value = (short)((whitebalance_value / 10) * 10);
            }

            if (_camera is ICCameraVZR || _camera is ICCameraVZX || _camera is ICNetCameraVZX)
            {
                // For these three camera classes the raw value is rounded instead, replacing any
                // stepped result above: 4567.8 becomes 4568.
                whitebalance_value = (short)Math.Round((double)(Convert.ToDouble(_table["WhitebalanceValue"])));
            }

            //fire request
            base.Dispatcher.InvokeAsync(() =>
            {
                // This check runs on the UI thread when the queued work executes, so a
                // notification from a camera that is no longer selected by then is discarded.
                if (nowUsingCamera != null && nowUsingCamera == _camera)
                {
                    wbSelection.setWBSlider(whitebalance_value);
                    // cameraStatus keeps the same value as the slider, cast to uint.
                    cameraStatus.WB_Val = (uint)whitebalance_value;
                }
            });
        }
        /// <summary>
        /// Same flow as the value handler, for the lock state. AutoWhitebalanceStatus true means
        /// automatic, so the lock is its inverse, and cameraStatus.isWB_Lock stores it as 1 or 0.
        /// </summary>
        private void receive_whitebalance_change_to_ChangeUI_lock(string notificationName, object sender, object userInfo)
        {
            if (loadingCamera)
            {
                return;
            }

            Hashtable _table;
            _table = (Hashtable)userInfo;
            ICCamera _camera;
            _camera = _table["Camera"] as ICCamera;
            bool status = Convert.ToBoolean(_table["AutoWhitebalanceStatus"]);
            bool isWhitebalanceLock = !status;

            //fire request
            base.Dispatcher.InvokeAsync(() =>
            {
                if (nowUsingCamera != null && nowUsingCamera == _camera)
                {
                    wbSelection.setWBLock(isWhitebalanceLock);
                    if (isWhitebalanceLock)
                    {
                        cameraStatus.isWB_Lock = 1;
                    }
                    else
                    {
                        cameraStatus.isWB_Lock = 0;
                    }
                }
            });
        }

        /// <summary>
        /// Besides the loading and camera checks, focus updates apply only while the freeze menu's
        /// Tag is "off"; updates that arrive while frozen are lost, not deferred.
        /// </summary>
        private void refreshFocusDistance(string notificationName, object sender, object userInfo)
        {
            if (loadingCamera)
            {
                return;
            }

            Hashtable _table;
            _table = (Hashtable)userInfo;
            ICCamera _camera;
            _camera = _table["Camera"] as ICCamera;
            int focusDistance = Convert.ToInt32(_table["FocusValue"]);

            base.Dispatcher.InvokeAsync(() =>
            {
                // If Tag holds something other than a string, the "as" cast yields null and the
                // update is skipped.
                String menuButtonTag = menuTool.freezeMenu.Tag as String;
                if (menuButtonTag == "off")
                {
                    if (nowUsingCamera != null && nowUsingCamera == _camera)
                    {
                        focusSelection.setFocusDistance(focusDistance);
                        cameraStatus.focusDistance = (uint)focusDistance;
                    }
                }
            });
        }
        /// <summary>
        /// Lock is the inverse of AutoFocusStatus. cameraStatus.isAutoFocus records the auto state,
        /// so a lock stores 0 and auto stores 1.
        /// </summary>
        private void refreshFocus_lock(string notificationName, object sender, object userInfo)
        {
            if (loadingCamera)
            {
                return;
            }

            Hashtable _table;
            _table = (Hashtable)userInfo;
            ICCamera _camera;
            _camera = _table["Camera"] as ICCamera;
            bool status = Convert.ToBoolean(_table["AutoFocusStatus"]);
            bool isLock = !(status);

            base.Dispatcher.InvokeAsync(() =>
            {
                String menuButtonTag = menuTool.freezeMenu.Tag as String;
                if (menuButtonTag == "off")
                {
                    if (nowUsingCamera != null && nowUsingCamera == _camera)
                    {
                        focusSelection.setFocusLock(isLock);
                        if (isLock)
                        {
                            cameraStatus.isAutoFocus = 0;
                        }
                        else
                        {
                            cameraStatus.isAutoFocus = 1;
                        }
                    }
                }
            });
        }
        /// <summary>
        /// No loadingCamera check here, so resolution changes reach the UI even while a camera is
        /// loading.
        /// </summary>
        private void refreshResolutionSelection(string notificationName, object sender, object userInfo)
        {
            Hashtable _table;
            _table = (Hashtable)userInfo;
            ICCamera _camera;
            _camera = _table["Camera"] as ICCamera;

            object camResolution;
            try
            {
                // If "Format" is missing or of another type, the cast gives null and the indexer
                // throws; a missing Size key also throws. Both end in the empty catch, so no UI
                // update is queued.
                Dictionary<ICCamera.FormatKey, object> CurFormat = _table["Format"] as Dictionary<ICCamera.FormatKey, object>;
                camResolution = CurFormat[ICCamera.FormatKey.Size];
                base.Dispatcher.InvokeAsync(() =>
                {
                    if (nowUsingCamera != null && nowUsingCamera == _camera)
                    {
                        resolutionSelection.setResolution(camResolution.ToString());
                    }
                    // The selector is redrawn even when the notification came from a camera other
                    // than the selected one.
                    resolutionSelection.InvalidateVisual();
                });

            }
            catch (Exception e)
            {

            }
        }

        private void refreshKeystoneStatus(string notificationName, object sender, object userInfo)
        {
            if (loadingCamera)
            {
                return;
            }
            Hashtable _table;
            _table = (Hashtable)userInfo;
            ICCamera _camera;
            _camera = _table["Camera"] as ICCamera;
            int h_keystone_val = Convert.ToInt32(_table["HorizontalKeystone"]);
            int v_keystone_val = Convert.ToInt32(_table["VerticalKeystone"]);

            base.Dispatcher.InvokeAsync(() =>
            {
                if (nowUsingCamera != null && nowUsingCamera == _camera)
                {
                    // Assigning Value raises the sliders' ValueChanged event when the value
                    // differs, so handlers attached to these sliders run as they would for a user
                    // change.
                    quickKeystoneUI.horizontalTiltSlider.Value = h_keystone_val;
                    quickKeystoneUI.verticalTiltSlider.Value = v_keystone_val;
                }
            });
        }

        /// <summary>
        /// A key press reported by the selected camera runs the same action as pressing space in
        /// the window.
        /// </summary>
        private void mainfunc_keydown(string notificationName, object sender, object userInfo)
        {
            if (loadingCamera)
            {
                return;
            }

            Hashtable _table;
            _table = (Hashtable)userInfo;
            ICCamera _camera;
            _camera = _table["Camera"] as ICCamera;
            base.Dispatcher.InvokeAsync(() =>
            {
                if (nowUsingCamera != null && nowUsingCamera == _camera)
                {
                    press_space();
                }
            });
        }

        //ExposureValue
        private void manager_exposure(string notificationName, object sender, object userInfo)
        {
            if (loadingCamera)
            {
                return;
            }

            Hashtable _table;
            _table = (Hashtable)userInfo;
            ICCamera _camera;
            _camera = _table["Camera"] as ICCamera;
            short exposureValue = (short)Convert.ToInt32(_table["ExposureValue"]);
            base.Dispatcher.InvokeAsync(() =>
            {
                String menuButtonTag = menuTool.freezeMenu.Tag as String;
                if (menuButtonTag == "off")
                {
                    // Compares directly with nowUsingCamera, without the separate null test the
                    // other handlers use.
                    if (_camera == nowUsingCamera)
                    {
                        // The camera's EV scale starts at 1, while the slider may start elsewhere;
                        // the offset shifts the camera value onto the slider. With slider Minimum
                        // -3, evOffset = 1 - (-3) = 4, so camera value 1 maps to -3 and 5 maps to
                        // 1.
                        int evMin = 1;
                        int evOffset = (int)(evMin - exposureSelection.evSlider.Minimum);
                        int ui_ev = exposureValue - evOffset;
                        exposureSelection.setEvSlider(ui_ev);
                        // cameraStatus keeps the camera's own value, not the shifted slider value.
                        cameraStatus.EV_Val = (uint)exposureValue;
                    }
                }
            });
        }

        //ExposureLock
        private void manager_exposureLock(string notificationName, object sender, object userInfo)
        {
            if (loadingCamera)
            {
                return;
            }

            Hashtable _table;
            _table = (Hashtable)userInfo;
            ICCamera _camera;
            _camera = _table["Camera"] as ICCamera;
            bool status = Convert.ToBoolean(_table["AutoExposureStatus"]);
            bool isLock = !(status);
            base.Dispatcher.InvokeAsync(() =>
            {
                String menuButtonTag = menuTool.freezeMenu.Tag as String;
                if (menuButtonTag == "off")
                {
                    if (_camera == nowUsingCamera)
                    {
                        // Setting IsChecked directly updates the checkbox; its Checked and
                        // Unchecked events fire when the state changes.
                        exposureSelection.isEvLock.IsChecked = isLock;
                        if (isLock)
                        {
                            cameraStatus.isEV_Lock = 1;
                        }
                        else
                        {
                            cameraStatus.isEV_Lock = 0;
                        }
                    }
                }
            });
        }

        /// <summary>
        /// The notification name selects the state: "DeviceFocusBegin" gives 0, "DeviceFocusEnd"
        /// gives 1, and any other name stays at 0 and is handled like a begin. There is no
        /// loadingCamera check here.
        /// </summary>
        private void hardwareFocusStatus(string str, object sender, object userInfo)
        {
            Hashtable _table;
            _table = (Hashtable)userInfo;
            ICCamera _camera;
            _camera = (userInfo as Hashtable)["Camera"] as ICCamera;

            int focusStatus = 0;
            if (str == "DeviceFocusBegin")
            {
                focusStatus = 0;
            }
            else if (str == "DeviceFocusEnd")
            {
                focusStatus = 1;
            }
            
            base.Dispatcher.InvokeAsync(() =>
            {
                if (nowUsingCamera != null && nowUsingCamera == _camera)
                {
                    if(focusStatus == 0)
                    {
                        // A begin triggers the focus button's click handler only when the last
                        // recorded status differs, so repeated begin notifications do not fire it
                        // again.
                        if(current_focus_status != focusStatus)
                        {
                            focusBtn_Click(null, null);
                        }
                    }
                    else if(focusStatus == 1)
                    {
                        try
                        {
                            // On end, the focus indicator is set to state 1 and the lock is
                            // released; exceptions from either call are ignored.
                            changeFocusStatucRect(1);
                            focusSelection.setFocusLock(false);
                        }
                        catch (Exception e) { }
                    }
                    // Recorded after acting, so the next notification compares against this one.
                    current_focus_status = focusStatus;

                    // focusingStatus is the inverse of focusStatus: 1 while focusing, 0 once focus
                    // has ended.
                    if (focusStatus == 1)
                    {
                        cameraStatus.focusingStatus = 0;
                    }
                    else
                    {
                        cameraStatus.focusingStatus = 1;
                    }
                }
            });
        }

        /// <summary>
        /// Unlike the other handlers, the Hashtable is read inside the dispatcher work. Any name
        /// other than "DeviceContinuousFocus" leaves the mode at 0, single focus.
        /// </summary>
        private void hardwareAFS_AFC_Swicth(string str, object sender, object userInfo)
        {
            base.Dispatcher.InvokeAsync(() =>
            {
                Hashtable _table;
                _table = (Hashtable)userInfo;
                ICCamera _camera;
                _camera = _table["Camera"] as ICCamera;

                int focusMode = 0;
                if (str == "DeviceSingleFocus")
                {
                    focusMode = 0;
                }
                else if (str == "DeviceContinuousFocus")
                {
                    focusMode = 1;
                }

                if (nowUsingCamera != null && nowUsingCamera == _camera)
                {
                    focusSelection.setFocusMode(focusMode);
                    if (focusMode == 0)
                    {
                        cameraStatus.isAFC = 0;
                    }
                    else
                    {
                        cameraStatus.isAFC = 1;
                    }
                }
            });
        }

        /// <summary>
        /// Runs only when userInfo is non-null. The mode is compared as text: "0" selects frequency
        /// 0 and any other value selects 1. A missing key makes ToString throw, which the catch
        /// ignores.
        /// </summary>
        private void Notify_PowerFrequency(string str, object sender, object userInfo)
        {
            base.Dispatcher.InvokeAsync(() =>
            {
                if (userInfo != null)
                {
                    Hashtable _table;
                    _table = (Hashtable)userInfo;
                    ICCamera _camera;
                    _camera = (userInfo as Hashtable)["Camera"] as ICCamera;
                    try
                    {
                        if (nowUsingCamera != null && nowUsingCamera == _camera)
                        {
                            if ((userInfo as Hashtable)["PowerlineFrequencyMode"].ToString() == "0")
                            {
                                cameraSelection.setPowerFrequency(0);
                            }
                            else
                            {
                                cameraSelection.setPowerFrequency(1);
                            }
                        }
                    }
                    catch (Exception e) { }
                }
            });
        }

        /// <summary>
        /// The (bool) unboxing throws if AI_MicStatus is missing or not a bool; that exception is
        /// ignored, and the mic state is left unchanged.
        /// </summary>
        private void hardware_AI_Mic_change(string str, object sender, object userInfo)
        {
            base.Dispatcher.InvokeAsync(() =>
            {
                if (userInfo != null)
                {
                    Hashtable _table;
                    _table = (Hashtable)userInfo;
                    ICCamera _camera;
                    _camera = (userInfo as Hashtable)["Camera"] as ICCamera;
                    try
                    {
                        if (nowUsingCamera != null && nowUsingCamera == _camera)
                        {
                            if((bool)(userInfo as Hashtable)["AI_MicStatus"])
                            {
                                cameraSelection.setAI_MicStatus(true);
                            }
                            else
                            {
                                cameraSelection.setAI_MicStatus(false);
                            }
                        }
                    }catch(Exception e) { }
                }
            });
        }
        #endregion sync request func

        private void MainWindow_Closing(object sender, CancelEventArgs e)
        {
            // closed from the taskbar or with Alt+F4: the title bar's close path instead, whose quit closes the window (TimerToCloseWindow_Tick)
            if (timerToCloseWindow == null)
            {
                e.Cancel = true;
                do_titleBarBtnClick("close");
                return;
            }
            // Reached only after quit has created timerToCloseWindow, so the usual closing work
            // runs when the window really closes, after the upload check and stream-observer
            // removal.
            Window_Closing(sender, e);
        }

        /// <summary>
        /// Runs one title-bar command, chosen by name. It returns false only when fullScreen falls
        /// back to splitting the screen; every other name, including unknown ones, returns true.
        /// </summary>
        private bool do_titleBarBtnClick(string funcName)
        {
            //title button click
            if (funcName == "setting")
            {
                subMenuVisibility("SettingPage");
                
            }
            else if (funcName == "newWindow")
            {
                // CreateNewWindow can return null; a created window is placed 10 units down and
                // right of this one.
                Window newWindow = MainCenterControl.sharedSingleInstance.CreateNewWindow(MainCenterControl.WindowType.Visualizer);
                if(newWindow!=null)
                {
                    newWindow.Top = this.Top + 10;
                    newWindow.Left = this.Left + 10;
                }
            }
            else if (funcName == "minScreen")
            {
                WindowState = WindowState.Minimized;
            }
            else if (funcName == "fullScreen")
            {
                
                // Position and size are saved before the branch below, so they are overwritten
                // even when the screen is split instead of entering full screen.
                beforeFullScreenPosX = this.Left;
                beforeFullScreenPosY = this.Top;
                beforeFullScreenWindowWidth = this.ActualWidth;
                beforeFullScreenWindowHeight = this.ActualHeight;
                List<Window> wp = MainCenterControl.sharedSingleInstance.getWindowInSameMonitor(this);
                // Full screen is used only when this is the only active window or the only one on
                // its monitor; otherwise every window on that monitor is handed to splitScreen.
                if (MainCenterControl.activeWindow.Count == 1 || wp.Count==1)
                {
                    // The ratio in use is saved and replaced by freeRatio, and the ratio panel is
                    // disabled until unFullScreen restores both.
                    beforeFullscreenRatioType = currRatioType;

                    resolutionSelection.setRatio("freeRatio");
                    resolutionSelection.setRatioPanelEnable(false);
                    double screenHeight, posX, posY, width, height;
                    ScreenInfo(out screenHeight, out posX, out posY, out width, out height, true);
                    this.Left = posX;
                    this.Top = posY;

                    this.Width = width;
                    this.Height = height;
                    return true;
                }
                else
                {
                    MainCenterControl.sharedSingleInstance.splitScreen(wp);
                    return false;
                }
            }
            else if (funcName == "unFullScreen")
            {
                
                //title button click
                this.Left = beforeFullScreenPosX;
                // Restores the bounds saved by the most recent fullScreen command.
                this.Top = beforeFullScreenPosY;
                this.Width = beforeFullScreenWindowWidth;
                this.Height = beforeFullScreenWindowHeight;
                resolutionSelection.setRatio(beforeFullscreenRatioType);
                resolutionSelection.setRatioPanelEnable(true);
                // Besides setRatio, the display ratio is applied again 500 ms later through a
                // one-shot timer.
                timerToRefreshRatio();
            }
            else if (funcName == "close")
            {
                
                //title button click
                if(UploadManager.Shared.CurrentStatus ==  UploadManager.Status.Uploading || UploadManager.Shared.CurrentStatus == UploadManager.Status.HasFailure)
                {
                    // An upload in progress or an upload failure makes the user decide first;
                    // otherwise close goes straight to quit.
                    do_AskUserUploadInProgress();
                }
                else
                {
                    do_titleBarBtnClick("quit");
                }
            }
            else if (funcName == "quit")
            {

                // Stream observers are removed at once, but the window closes one second later, on
                // the timer tick.
                if (nowUsingCamera != null)
                {
                    com.dormetro.windows.CameraKit.ICCameraStreamProxy.sharedProxy.removeStreamObserver(nowUsingCamera, cb_streamObserverEX);
                }
                if (nowPipCamera != null)
                {
                    com.dormetro.windows.CameraKit.ICCameraStreamProxy.sharedProxy.removeStreamObserver(nowPipCamera, update_pipImage);
                }

                // A non-null timerToCloseWindow is what lets MainWindow_Closing go ahead with a
                // close; each quit command creates and starts a new timer.
                timerToCloseWindow = new System.Windows.Threading.DispatcherTimer();
                timerToCloseWindow.Tick += new EventHandler(TimerToCloseWindow_Tick);
                timerToCloseWindow.Interval = new TimeSpan(0, 0, 1);
                timerToCloseWindow.Start();
            }
            else if(funcName == "cameraStatus")
            {
                var infoBtn = titleUserControl.cameraStatusButton;
                // The button's Tag holds the on or off state as text; a null Tag would make
                // ToString throw.
                var infoBtnTag = infoBtn.Tag.ToString();
                if(infoBtnTag == "off")
                {
                    infoBtn.Tag = "on";
                    infoSelection.Visibility = Visibility.Visible;
                    // While the info panel is shown, RefreshInfoTimer_Tick runs every second;
                    // hiding the panel stops the timer and clears the reference.
                    refreshInfoTimer = new System.Windows.Threading.DispatcherTimer();
                    refreshInfoTimer.Interval = TimeSpan.FromMilliseconds(1000);
                    refreshInfoTimer.Tick += new EventHandler(RefreshInfoTimer_Tick);
                    refreshInfoTimer.Start();
                }
                else
                {
                    infoBtn.Tag = "off";
                    infoSelection.Visibility = Visibility.Hidden;
                    if (refreshInfoTimer != null)
                    {
                        refreshInfoTimer.Stop();
                        refreshInfoTimer = null;
                    }
                }
            }
            else if (funcName == "shareStream")
            {
                // IsAction false means sharing is not running, so this branch starts it and the
                // else branch stops it.
                if(shareStreamBtn.IsAction == false)
                {
                    shareStreamBtn.Tag = "on";
                    shareStreamBtn.IsAction = true;
                    // Snapshot split mode is unavailable while sharing; stopping re-enables it
                    // only when currFunc is "snap".
                    split_snapshotModeBtn.IsEnabled = false;
                    try
                    {
                        mjpegStreamer = new MJPEGStreamer.MJPEGStreamer();
                        mjpegStreamer.userName = settingPage.shareStreamServerUserName.Text.ToString();
                        mjpegStreamer.password = settingPage.shareStreamServerPassword.Text.ToString();
                        _init_mjpeg_sharing = new ManualResetEvent(false);
                        // Blocks the UI thread twice: first on the task returned by startServer,
                        // then on the event passed to the server, so execution continues only once
                        // that event has been set.
                        mjpegStreamer.startServer((object)_init_mjpeg_sharing).Wait();
                        _init_mjpeg_sharing.WaitOne();

                        ShareStreamServer.userName = settingPage.shareStreamServerUserName.Text.ToString();
                        ShareStreamServer.password = settingPage.shareStreamServerPassword.Text.ToString();
                        ShareStreamServer.cameraStatusRef = cameraStatus;
                        // Frames are produced every 30 ms by ShareStreamTimer_Tick; the busy flag
                        // is cleared first so the first tick is not skipped.
                        shareStreamTimer = new System.Windows.Threading.DispatcherTimer();
                        shareStreamTimer.Interval = new TimeSpan(0, 0, 0, 0, 30);
                        shareStreamTimer.Tick += new EventHandler(ShareStreamTimer_Tick);
                        isGeneratingShareStreamFrame = false;
                        shareStreamTimer.Start();

                        _init_sharing2 = new ManualResetEvent(false);
                        // Same blocking start for the second server, which also receives
                        // cameraStatus to report from.
                        ShareStreamServer.startServer(_init_sharing2).Wait();
                        _init_sharing2.WaitOne();

                        // Service advertisement is created only after both servers have started;
                        // an exception anywhere in this block skips the remaining steps.
                        BonjourService.createBonjourService();
                    }
                    catch (Exception e) { }
                }
                else
                {
                    // Stops in order: frame timer, service advertisement, ShareStreamServer, then
                    // the MJPEG server.
                    shareStreamBtn.Tag = "off";
                    shareStreamBtn.IsAction = false;
                    if(currFunc == "snap")
                    {
                        split_snapshotModeBtn.IsEnabled = true;
                    }
                    
                    if (shareStreamTimer != null)
                    {
                        shareStreamTimer.Stop();
                    }
                    BonjourService.stopBonjourService();
                    ShareStreamServer.stopServer();
                    mjpegStreamer.stopServer();
                }
            }
            else if (funcName == "uploadList")
            {
                // Toggles the upload popover, based on whether it is currently visible.
                UploadingPopover.Visibility = UploadingPopover.IsVisible ? Visibility.Collapsed : Visibility.Visible;
            }
            else if (funcName == "logo")
            {
                LogoButton_Click(null, null);
            }
            else if (funcName == "koreaLogo")
            {
                KoreaLogoButton_Click(null, null);
            }
            else if (funcName == "pip")
            {

                PipFuncBtn_Click(null, null);
            }
            else if(funcName == "splitMode")
            {
                split_snapshotModeBtn_Click(null, null);
            }
            return true;

        }

        /// <summary>
        /// A one-shot tick: the timer is stopped first, and the window is removed from activeWindow
        /// and the all-closed check is run even if Close throws.
        /// </summary>
        private void TimerToCloseWindow_Tick(object sender, EventArgs e)
        {
            timerToCloseWindow.Stop();
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {
                try
                {
                    this.Close();
                }
                catch(Exception ex) { }
                MainCenterControl.activeWindow.Remove(this);
                MainCenterControl.sharedSingleInstance.checkActiveWindowIsAllClosed();
            }));
        }

        /// <summary>
        /// Each call creates a separate 500 ms timer; the tick handler stops whichever timer fired,
        /// through sender.
        /// </summary>
        private void timerToRefreshRatio()
        {
            System.Windows.Threading.DispatcherTimer Timer = new System.Windows.Threading.DispatcherTimer();
            Timer.Tick += new EventHandler(RefreshRatioTimer_Tick);
            Timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
            Timer.Start();
        }

        private void RefreshRatioTimer_Tick(object sender, EventArgs e)
        {
            (sender as System.Windows.Threading.DispatcherTimer).Stop();
            // Applies the ratio saved before full screen, after restoring the window bounds has
            // had time to take effect.
            do_ChangeDisplayRatio(beforeFullscreenRatioType);
        }

        private void ShareStreamTimer_Tick(object sender, EventArgs e)
        {
            // A tick that finds a frame still being built returns without work. The flag is
            // cleared at the end even when the frame fails, because the catch absorbs the
            // exception.
            if (isGeneratingShareStreamFrame)
            {
                return;
            }
            isGeneratingShareStreamFrame = true;
            if (shareStreamBtn.Tag.ToString() == "on")
            {
                try
                {
                    // The visible frame is fetched, the overlays are drawn onto it in place, it is
                    // scaled down, and then it is handed to the MJPEG streamer.
                    Bitmap sourceBitmap = getEyeVisibleBitmap();

                    if (pipSelection.Visibility == Visibility.Visible)
                    {
                        double container_width = 0;
                        double container_height = 0;

                        // UI size comes from the clip bounds when the container is clipped,
                        // otherwise from the outer container's actual size.
                        if (container.Clip != null)
                        {
                            Rect bounds = container.Clip.Bounds;
                            container_width = bounds.Width;
                            container_height = bounds.Height;
                        }
                        else
                        {
                            container_width = outerContainer.ActualWidth;
                            container_height = outerContainer.ActualHeight;
                        }

                        // UI units are mapped to bitmap pixels by the height ratio, and the
                        // picture-in-picture sits 10 units in from the bottom-right. With bitmap
                        // height 1080 and container 960x540, the scale is 2, and a 320x180 pip
                        // lands at (1260, 700) with size 640x360.
                        double scaleFactor = sourceBitmap.Height / container_height;
                        Rect pipRect = new Rect(
                                                 (container_width - pipSelection.Width - 10) * scaleFactor,
                                                 (container_height - pipSelection.Height - 10) * scaleFactor,
                                                 pipSelection.Width * scaleFactor,
                                                 pipSelection.Height * scaleFactor
                                               );

                        WriteableBitmap pipImage = (WriteableBitmap)pipSelection.getCurrImage();
                        Bitmap pipDrawingImage = ICImageConversion.BitmapSourceToBitmap(pipImage);

                        using (Graphics g = Graphics.FromImage(sourceBitmap))
                        {
                            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                            g.DrawImage(pipDrawingImage, new System.Drawing.Rectangle((int)pipRect.X, (int)pipRect.Y, (int)pipRect.Width, (int)pipRect.Height)
                                                       , 0, 0, pipDrawingImage.Width, pipDrawingImage.Height, GraphicsUnit.Pixel);
                            g.Flush();
                        }
                        pipDrawingImage.Dispose();
                    }

                    if (inkCanvas.Visibility == Visibility.Visible)
                    {
                        // The ink layer is rendered at the frame's DPI: at 144 DPI the scale is
                        // 1.5, so an 800x600 canvas renders to 1200x900.
                        double highDPIScale = sourceBitmap.HorizontalResolution / 96.0;
                        RenderTargetBitmap inkBitmap = new RenderTargetBitmap((int)(inkCanvas.ActualWidth * highDPIScale),
                                                                        (int)(inkCanvas.ActualHeight * highDPIScale), sourceBitmap.HorizontalResolution,
                                                                        sourceBitmap.VerticalResolution, PixelFormats.Default);

                        inkBitmap.Render(inkCanvas as Visual);

                        // The WPF render is saved as PNG in memory and read back as a GDI+ image,
                        // so it can be drawn onto the System.Drawing bitmap, stretched over the
                        // whole frame.
                        MemoryStream memStreamInkShare = new MemoryStream();
                        PngBitmapEncoder inkEncoder = new PngBitmapEncoder();

                        inkEncoder.Interlace = PngInterlaceOption.On;
                        inkEncoder.Frames.Add(BitmapFrame.Create(inkBitmap));
                        inkEncoder.Save(memStreamInkShare);
                        memStreamInkShare.Position = 0;
                        using (Graphics g = Graphics.FromImage(sourceBitmap))
                        using (System.Drawing.Image img = System.Drawing.Image.FromStream(memStreamInkShare))
                        {
                            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                            g.DrawImage(img, new System.Drawing.Rectangle(0,0,sourceBitmap.Width,sourceBitmap.Height)
                                                       , 0, 0, img.Width, img.Height, GraphicsUnit.Pixel);
                            g.Flush();
                        }
                        memStreamInkShare.Dispose();
                    }

                    string shareStreamBitrateSetting = settingPage.getShareStreamBitrateOption();
                    // level1 and level2 cap the height at 720; any other setting caps it at 1080.
                    // Width keeps the aspect ratio, is truncated, then made even: 1235x1000 at 720
                    // gives 889.2, then 889, then 888, for 888x720.
                    if (shareStreamBitrateSetting == "level1" || shareStreamBitrateSetting == "level2")
                    {
                        if (sourceBitmap.Height > 720)
                        {
                            uint resizeWidth = (uint)((double)sourceBitmap.Width / (double)sourceBitmap.Height * 720);
                            if (resizeWidth % 2 != 0)
                            {
                                resizeWidth -= 1;
                            }
                            uint resizeHeight = 720;
                            Bitmap resizedBitmap = ICImageConversion.resizeBitmap(sourceBitmap, sourceBitmap.Width, sourceBitmap.Height, (int)resizeWidth, (int)resizeHeight);
                            // The original frame is disposed once the resized copy replaces it.
                            sourceBitmap.Dispose();
                            sourceBitmap = resizedBitmap;
                        }
                    }
                    else
                    {
                        if (sourceBitmap.Height > 1080)
                        {
                            uint resizeWidth = (uint)((double)sourceBitmap.Width / (double)sourceBitmap.Height * 1080);
                            if (resizeWidth % 2 != 0)
                            {
                                resizeWidth -= 1;
                            }
                            uint resizeHeight = 1080;
                            Bitmap resizedBitmap = ICImageConversion.resizeBitmap(sourceBitmap, sourceBitmap.Width, sourceBitmap.Height, (int)resizeWidth, (int)resizeHeight);
                            sourceBitmap.Dispose();
                            sourceBitmap = resizedBitmap;
                        }
                    }

                    mjpegStreamer.prepareFrame(sourceBitmap, shareStreamBitrateSetting);
                    // cameraStatus.resolution reports the size actually sent, after any
                    // downscaling.
                    cameraStatus.resolution = sourceBitmap.Width.ToString() + "x" + sourceBitmap.Height.ToString();
                    sourceBitmap.Dispose();
                    sourceBitmap = null;

                }
                catch (Exception ex)
                {

                }
            }

            isGeneratingShareStreamFrame = false;
        }

        private async void stopBonjourService()
        {
            await Task.Delay(100);
        }

        private void SplitScreen(bool isAction, bool isFullScreen = false, bool isDragMove = false)
        {
            double screenHeight, posX, posY, width, height;
            ScreenInfo(out screenHeight, out posX, out posY, out width, out height, true);
        }

        /// <summary>
        /// Collects the current settings as string pairs, starting with the camera settings merged
        /// in. Exposure, white-balance and focus keys appear only when a camera is selected and has
        /// that capability. A duplicate key in Add, or a missing "camera_class", throws, and the
        /// pairs gathered up to that point are returned.
        /// </summary>
        private Dictionary<string, string> allConfig()
        {
            Dictionary<string, string> ret = new Dictionary<string, string>();
            try
            {
                MergeDictionaries.Merge(ret, cameraSelection.getCameraSetting());
                ret.Add("rotate", quickRotateUI.getRotate_UI_angle().ToString());
                ret.Add("mirror_type", quickMenu.getMirrorType().ToString());
                ret.Add("resolution", resolutionSelection.getResolution().ToString());
                if(nowUsingCamera != null && nowUsingCamera.hasCapability(ICCamera.Capability.AutoExposure))
                {
                    ret.Add("exposure_lock", exposureSelection.getIsEvLock().ToString());
                    ret.Add("exposure", exposureSelection.getEvValue().ToString());
                }
                if(nowUsingCamera != null && nowUsingCamera.hasCapability(ICCamera.Capability.AutoWhitebalance))
                {
                    ret.Add("whitebalance_lock", wbSelection.getIsWbLock().ToString());
                    ret.Add("whitebalance_value", wbSelection.getWbValue().ToString());
                }
                if(nowUsingCamera!= null && nowUsingCamera.hasCapability(ICCamera.Capability.AutoFocus))
                {
                    ret.Add("focus_lock", focusSelection.getFocusLock().ToString());
                    ret.Add("focus_value", focusSelection.getFocusValue().ToString());
                    ret.Add("focus_type", focusSelection.getFocusType());
                }
                ret.Add("videoFilter_value", filterSelection.getFilter().ToString());
                ret.Add("gridMode_value", displayGridMode.ToString());
                // CompareTo returns 0 only for an exact match, so brightness is left out just for
                // that camera class.
                if (ret["camera_class"].CompareTo("ICCameraZiggiHDPlus") != 0)
                {
                    ret.Add("uvc_brightness", cameraSelection.BrightnessSlider.Value.ToString());
                }
                ret.Add("uvc_contrast", cameraSelection.ContrastSlider.Value.ToString());
                ret.Add("uvc_gamma", cameraSelection.GammaSlider.Value.ToString());
                ret.Add("uvc_hue", cameraSelection.HueSlider.Value.ToString());
                ret.Add("uvc_saturation", cameraSelection.SaturationSlider.Value.ToString());
                ret.Add("uvc_sharpness", cameraSelection.SharpnessSlider.Value.ToString());
                if(nowUsingCamera is ICNetCamera)
                {
                    // Network cameras also save their device account and password with the
                    // settings.
                    ret.Add("user",(nowUsingCamera as ICNetCamera).NetDeviceAccount);
                    ret.Add("pwd", (nowUsingCamera as ICNetCamera).NetDevicePassword);
                }
                ret.Add("zoom", quickZoomUI.getZoomVal().ToString());
                if(nowUsingCamera is ICCameraP2VUltra || nowUsingCamera is ICCameraV4KPro120)
                {
                    // IsChecked is a nullable bool, so this stores "True", "False", or an empty
                    // string when it is null.
                    ret.Add("view_mode", cameraSelection.ViewModeDocumentRadioButton.IsChecked.ToString());
                }
            }
            catch (Exception ex) { }
            return ret;
        }

        /// <summary>
        /// Does nothing without a selected camera. Otherwise it sets the view mode and then resets
        /// zoom: Document gives 1.8 on ICCameraV4KPro120 and 1.3 on other cameras, and every other
        /// mode gives 1.0.
        /// </summary>
        private void do_ViewModeChanged(ICCamera.ViewMode viewMode)
        {
            var _camera = nowUsingCamera;
            if (_camera != null)
            {
                _camera.setViewMode(viewMode);
                var zoomVal = 1.0;
                if(viewMode == ICCamera.ViewMode.Document)
                {
                    if(_camera is ICCameraV4KPro120)
                    {
                        zoomVal = 1.8;
                    }
                    else
                    {
                        zoomVal = 1.3;
                    }
                }
                quickZoomUI.zoomSlider.Value = zoomVal;
            }
        }
    }
}
