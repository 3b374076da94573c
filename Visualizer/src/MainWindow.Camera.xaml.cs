using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Microsoft.Win32;
using Emgu.CV.Util;
using CheckUpdateAPI;
using com.dormetro.windows.AppKit;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.CustomControlKit;
using com.dormetro.windows.ImageKit;
using com.dormetro.windows.LogKit;
using com.dormetro.windows.ToolKit;
using ICNetCamera = com.dormetro.windows.CameraKit.ICCameraWireless;
using ICNetCameraIDocCam = com.dormetro.windows.CameraKit.ICCameraWirelessIDocCam;
using ICNetCameraIDocCamWebRTC = com.dormetro.windows.CameraKit.ICCameraWirelessIDocCamWebRTC;
using ICNetCameraVZX = com.dormetro.windows.CameraKit.ICCameraWirelessVZX;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// MainWindow and its camera: the stream, the camera's pages and the camera notifications.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region camera
        /// <summary>
        /// The camera whose frames feed previewImage. It is null while none is selected, while a
        /// wireless camera waits for its login, and for a moment on resume from sleep.
        /// </summary>
        ICCamera nowUsingCamera;
        ICCamera nowPipCamera;
        ICCameraStreamProxy.StreamObserver cb_streamObserverEX;
        /// <summary>
        /// Set while do_ChangeResolution swaps the format. A second change waits on it in 100 ms
        /// steps.
        /// </summary>
        bool resolutionChanging = false;
        /// <summary>
        /// The size of the format last chosen by do_ChangeResolution, or 0 when no format matched.
        /// "autoRatio" takes its ratio from these.
        /// </summary>
        uint m_videoWidth;
        uint m_videoHeight;
        double now_fps;
        #endregion

        #region title bar / quick menu buttons
        ICImageActionButton shareStreamBtn;
        ICImageActionButton uploadListBtn;
        ICImageActionButton pipFuncBtn;
        public ICImageActionButton split_snapshotModeBtn;
        ICImageActionButton focusBtn;
        #endregion

        #region image adjust
        double m_angle;
        double tmp_angle0_actualW = 0;
        double tmp_angle0_actualH = 0;
        bool changeAngle = false;
        /// <summary>
        /// 0 none, 1 upside down, 2 left-right, 3 both.
        /// </summary>
        int m_mirrorType;
        /// <summary>
        /// 0 none, 1 horizontal, 2 vertical, 3 3x3, 4 4x4, 5 8x8, 6 16x16, as set by
        /// do_ChangeGridType.
        /// </summary>
        int displayGridMode;
        Rect cropRect;
        Rect wholeRect;
        Point ptrPt;
        bool isZoomMoving;
        bool prepareDo_previewImage_Tapped;
        UserControl hideControl;
        #endregion

        #region window
        double beforeFullScreenPosX;
        double beforeFullScreenPosY;
        double beforeFullScreenWindowWidth;
        double beforeFullScreenWindowHeight;
        bool isWin10 = false;
        public bool isWin7 = false;
        public bool showGuideInfo = false;
        string appLang;
        bool isSaving = false;
        /// <summary>
        /// NaN until CalculateWindowsLocation first runs, so the first call only records the
        /// position and moves no page.
        /// </summary>
        double lastWindowLeft = double.NaN;
        double lastWindowTop = double.NaN;
        #endregion

        #region functions
        int cur_ReadingLineYellowRectMode = 0;
        bool enable_readingLine_PointerMoved = false;
        TranslateTransform shift_because_readingLine;
        TranslateTransform magnifierTranslation;
        int scanDoc_NoResultCount = 0;
        VectorOfPoint g_resultVectorOfPoint;
        bool isPipShow = false;
        bool isGeneratingShareStreamFrame = false;
        bool isDoingRefreshSuperResolutionTimer_Tick = false;
        bool dontShowAdvertisement = false;
        #endregion

        #region recording
        int recWidth;
        int recHeight;
        int recordingTotalSec;
        long preFrameTime;
        long startPauseTime;
        long totalPauseTime;
        WriteableBitmap writeableBitmapForVideo;
        WriteableBitmap recordingFrame;
        WriteableBitmap resize_target;
        RenderTargetBitmap rt_Bitmap;
        byte[] convert_data;
        #endregion

        #region timers
        DispatcherTimer autoHideToolTimer;
        DispatcherTimer disableLoadingCameraTimer;
        DispatcherTimer dispatcherTimer;
        DispatcherTimer recordingTimer;
        DispatcherTimer refreshInfoTimer;
        DispatcherTimer refreshSuperResolutionTimer;
        DispatcherTimer scanDocTimer;
        DispatcherTimer shareStreamTimer;
        DispatcherTimer timerDisappearFocusStatus;
        DispatcherTimer timerToCloseWindow;
        DispatcherTimer reCorrectDrawPenBitmapSize_Timer;
        DispatcherTimer _clickTimer;
        System.Timers.Timer writeVideoFrameTimer;
        #endregion

        #region camera frame
        /// <summary>
        /// True while one frame is being copied. Frames that arrive meanwhile are dropped, not
        /// queued.
        /// </summary>
        bool isProcessing;
        WriteableBitmap previewClone;
        Int32Rect dirtyRect;
        /// <summary>
        /// Holds the filtered frame. It is pinned by cameraFrameHandle, so cameraFramePtr stays
        /// valid across frames until the frame size changes.
        /// </summary>
        byte[] cameraFrame;
        GCHandle cameraFrameHandle;
        IntPtr cameraFramePtr;
        double appliedPreviewWidth;
        double appliedPreviewHeight;
        /// <summary>
        /// Frames counted since fpsStartTicks. now_fps is taken from them about once a second.
        /// </summary>
        int fpsFrameCount;
        long fpsStartTicks;
        #endregion

        private delegate void NoArgDelegate();

        /// <summary>
        /// RtlMoveMemory copies Length bytes between raw addresses. It is used once per row to turn
        /// the frame over.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]
        private static extern void CopyMemory(IntPtr Destination, IntPtr Source, int Length);

        public static string GetAppVersion()
        {
            // The FileVersion of the executing assembly's file, which SettingCheckUpdate compares
            // with the newest version.
            return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        #region window
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            recordBtnImg.Source = funcRecord;
            slowMotionBtnImg.Source = funcSlowMotion;
            timeLapseBtnImg.Source = timeLapseImg;
            do_changeLang(settingPage.getConfigs()["Language"]);
            m_SnapCapturePromoEngine = new SnapCapturePromoEngine(snapCapturePromoView);
            if (showGuideInfo)
            {
                userGuide.Visibility = Visibility.Visible;
            }
            timerToRefreshUI();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            apply_rotate_and_zoom_factor();
            if (qrCodeMask.Visibility == Visibility.Visible)
            {
                qrCodeMask.maskRefresh(container.ActualWidth, container.ActualHeight);
            }
            if (currFunc == "splitSnapshot")
            {
                refreshSplitModeUI();
            }
            readingLineRefresh();
            refreshReadingAidMask();
            refreshPIP_position();
            if (magnifierImage.IsVisible)
            {
                magnifierImage_ManipulationDelta(null, 0, 0);
            }
        }

        /// <summary>
        /// The camera's pages are windows of their own: the open ones move along with MainWindow.
        /// </summary>
        private void CalculateWindowsLocation()
        {
            // Pages move by as much as the window moved since the last call; e.g. a window going
            // from Left 100 to 140 moves each open page 40 to the right.
            if (!double.IsNaN(lastWindowLeft))
            {
                Window[] pages = { cameraSelection, resolutionSelection, exposureSelection, wbSelection, focusSelection, filterSelection, gridTypeSettingPage, settingPage };
                foreach (Window page in pages)
                {
                    // Hidden pages keep their place and are not moved.
                    if (page != null && page.IsVisible)
                    {
                        page.Left += Left - lastWindowLeft;
                        page.Top += Top - lastWindowTop;
                    }
                }
            }
            // Always recorded, so the next call moves the pages only by the new step.
            lastWindowLeft = Left;
            lastWindowTop = Top;
        }

        private void do_moveWindow(double deltaX, double deltaY)
        {
            Left += deltaX;
            Top += deltaY;
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Space inside a text or password box stays typing. Anywhere else it goes to
            // press_space and is marked handled, so no focused button also reacts to it.
            if (e.Key == Key.Space && !(e.OriginalSource is System.Windows.Controls.Primitives.TextBoxBase || e.OriginalSource is PasswordBox))
            {
                press_space();
                e.Handled = true;
            }
        }

        private void SystemEvents_PowerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // PowerModeChanged comes on a system thread, so the UI and the stream proxy are
            // reached through the dispatcher.
            Dispatcher.InvokeAsync(() =>
            {
                if (e.Mode == PowerModes.Suspend)
                {
                    // Recording ends and the stream observer is removed before the system
                    // suspends.
                    forceStopRecording();
                    if (nowUsingCamera != null)
                    {
                        ICCameraStreamProxy.sharedProxy.removeStreamObserver(nowUsingCamera, cb_streamObserverEX);
                    }
                }
                else if (e.Mode == PowerModes.Resume && nowUsingCamera != null && menuTool.freezeMenu.Tag.ToString() == "off")
                {
                    nowUsingCamera = null;//signal restart update device resolution again
                    // resetDefault false keeps zoom, rotation and filter. This runs only when the
                    // picture is not frozen (freezeMenu Tag "off"); a frozen picture stays as it
                    // was.
                    updateResolutionList_EX(false);
                }
            });
        }

        private void do_ChangeFunc(string funcName)
        {
            FuncChange(funcName);
        }

        private void previewImage_Tapped()
        {
            // The first tap only closes any open page; the tools toggle on a later tap.
            if (hideAllSubWindows())
            {
                return;
            }
            showTool = !showTool;
            showToolVisibility(showTool ? Visibility.Visible : Visibility.Collapsed);
        }

        /// <summary>
        /// MenuTool's buttons and the title bar's setting button: one page or quick control at a time.
        /// </summary>
        private void subMenuVisibility(string menuName)
        {
            UIElement showControl = null;
            switch (menuName)
            {
                case "Device": toogleSubMenu(cameraSelection); break;
                case "Zoom": showControl = quickZoomUI; break;
                case "RotateMirror": showControl = quickRotateUI; break;
                case "Resolution": showControl = resolutionSelection; break;
                case "Exposure": showControl = exposureSelection; break;
                case "Whitebalance": showControl = wbSelection; break;
                case "ManualFocus": showControl = focusSelection; break;
                case "Filter": showControl = filterSelection; break;
                case "Grid": showControl = gridTypeSettingPage; break;
                case "Freeze": freezeBtn_Click(null, null); break;
                case "Light": lightBtn_Click(null, null); break;
                case "SettingPage":
                    if (settingPage.IsVisible)
                    {
                        settingPage.Hide();
                    }
                    else
                    {
                        // The setting page opens alone, so other pages close first.
                        toogleSubMenu(null);
                        settingPage.Show();
                    }
                    break;
            }
            // a page hidden by its X or by hideAllSubWindows is Hidden, not Collapsed: IsVisible decides, as in SplitWindowControl
            if (showControl != null)
            {
                // Read before toogleSubMenu(null) hides everything. That way a click on the open
                // page's button closes it, and another page replaces the one open.
                bool isVisible = showControl.IsVisible;
                toogleSubMenu(null);
                if (!isVisible)
                {
                    showControl.Visibility = Visibility.Visible;
                }
            }
        }

        private void SettingPage_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // the HD snapshot and snapshot timer settings decide which snapshot button shows (as FuncChange("snap") does)
            if (settingPage.IsVisible || currFunc != "snap")
            {
                return;
            }
            // HD snapshot needs an iDocCam, the HD setting on, no snapshot timer (slider at 0) and
            // the HighResolution capability. Otherwise the normal snapshot button shows.
            bool hdSnapshot = nowUsingCamera is ICNetCameraIDocCam && settingPage.hd_snapshot.IsChecked == true
                && settingPage.SnapshotTimerSlider.Value == 0 && nowUsingCamera.hasCapability(ICCamera.Capability.HighResolution);
            snapshotHdBtn.Visibility = hdSnapshot ? Visibility.Visible : Visibility.Collapsed;
            snapshotBtn.Visibility = hdSnapshot ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// SettingPage's "Check for updates": the update service's address is the setting "UpdateServer"
        /// (Visualizer.exe.config); it answers with the newest version (AppKit.ICUpdateInfo).
        /// </summary>
        private async void SettingCheckUpdate()
        {
            // Read from the config on every check.
            string serviceAddress = System.Configuration.ConfigurationManager.AppSettings["UpdateServer"];
            if (string.IsNullOrEmpty(serviceAddress))
            {
                MessageBox.Show(settingPage, "No update service is set (setting \"UpdateServer\").", "Visualizer");
                return;
            }
            try
            {
                // The request runs on a pool thread so the window keeps responding. The await
                // comes back to the UI thread for the message box.
                ICUpdateInfo newest = await Task.Run(() => ICCheckUpdate.getNewestVersion(serviceAddress));
                if (ICCheckUpdate.isNewerVersion(newest, GetAppVersion()))
                {
                    MessageBox.Show(settingPage, string.Format("Version {0} is available:\n{1}", newest.version, newest.download_url), "Visualizer");
                }
                else
                {
                    MessageBox.Show(settingPage, string.Format("Visualizer {0} is the newest version.", GetAppVersion()), "Visualizer");
                }
            }
            catch (Exception)
            {
                // Any failure, whether in the request or in comparing versions, is reported as the
                // service not being reachable.
                MessageBox.Show(settingPage, "The update service cannot be reached.", "Visualizer");
            }
        }
        #endregion

        #region stream
        /// <summary>
        /// A camera frame (BGRA, 4 * w * h bytes, bottom row first as DirectShow gives it) into previewImage's WriteableBitmap, through the chosen filter.
        /// </summary>
        private unsafe void update_ucCameraModeImageEX(ICCamera camera, IntPtr pBitmap, int camImgSrcSize, int frameVideoWidth = 0, int frameVideoHeight = 0)
        {
            // Checked on the camera's thread before the dispatcher call. While the previous frame
            // is still being handled, this one is skipped.
            if (isProcessing)
            {
                return;
            }
            // Invoke is synchronous: the camera thread waits until the frame is copied, so pBitmap
            // is only read while this call is running.
            this.Dispatcher.Invoke(new Action<int, int, int>((m_frameWidth, m_frameHeight, m_camImgSrcSize) =>
            {
                try
                {
                    // Each frame keeps the system awake. A failure there does not stop the frame.
                    MainCenterControl.sharedSingleInstance.PreventSystemSleep();
                }
                catch (Exception) { }

                try
                {
                    // Only whole BGRA frames are taken; e.g. 1920x1080 needs 8,294,400 bytes. A
                    // frame of any other size, or one with no width or height, is skipped with
                    // isProcessing left false.
                    if (m_frameWidth > 0 && m_frameHeight > 0 && m_camImgSrcSize == 4 * m_frameWidth * m_frameHeight)
                    {
                        isProcessing = true;
                        lock (mainImageUpdateLockObj)
                        {
                            // A new bitmap is made only when the frame size changes. Otherwise the
                            // same one is rewritten in place.
                            if (previewClone == null || previewClone.PixelWidth != m_frameWidth || previewClone.PixelHeight != m_frameHeight)
                            {
                                previewClone = new WriteableBitmap(m_frameWidth, m_frameHeight, 96, 96, PixelFormats.Pbgra32, null);
                                dirtyRect = new Int32Rect(0, 0, m_frameWidth, m_frameHeight);
                            }

                            // The pinned buffer follows the frame size. The old handle is freed
                            // first, or the old array would stay pinned.
                            if (cameraFrame == null || cameraFrame.Length != m_camImgSrcSize)
                            {
                                if (cameraFrameHandle.IsAllocated)
                                    cameraFrameHandle.Free();
                                cameraFrame = new byte[m_camImgSrcSize];
                                cameraFrameHandle = GCHandle.Alloc(cameraFrame, GCHandleType.Pinned);
                                cameraFramePtr = cameraFrameHandle.AddrOfPinnedObject();
                            }

                            IntPtr pBitmapResult = pBitmap;
                            string filterType = filterSelection.getFilter().ToString();
                            // "normal" copies straight from pBitmap. Every other filter writes
                            // into cameraFrame, and that buffer is copied instead.
                            if (filterType != "normal")
                            {
                                byte* ptrPvtBmp = (byte*)pBitmap;
                                byte* ptrResult = (byte*)cameraFramePtr;
                                byte zippedValue;
                                int pvtLen = m_camImgSrcSize;
                                for (int i = 0; i < pvtLen; i += 4)
                                {
                                    byte Blue = ptrPvtBmp[i];
                                    byte Green = ptrPvtBmp[i + 1];
                                    byte Red = ptrPvtBmp[i + 2];
                                    // Luma with the 0.299/0.587/0.114 weights; e.g. B 40, G 120, R
                                    // 200 gives 4.56 + 70.44 + 59.8 = 134.
                                    zippedValue = (byte)((Blue * 0.114) + Green * .587 + Red * .299);
                                    // Alpha is kept as the camera gave it, whatever the filter.
                                    ptrResult[i + 3] = ptrPvtBmp[i + 3];
                                    if (filterType == "bw")
                                    {
                                        // Threshold at 127: the example's 134 becomes 255 (white).
                                        zippedValue = (byte)(zippedValue > 127 ? 255 : 0);
                                        ptrResult[i] = ptrResult[i + 1] = ptrResult[i + 2] = zippedValue;
                                    }
                                    else if (filterType == "invert_bw")
                                    {
                                        // The opposite threshold: 134 becomes 0 (black).
                                        zippedValue = (byte)(zippedValue < 127 ? 255 : 0);
                                        ptrResult[i] = ptrResult[i + 1] = ptrResult[i + 2] = zippedValue;
                                    }
                                    else if (filterType == "invert")
                                    {
                                        ptrResult[i] = (byte)(255 - Blue);
                                        ptrResult[i + 1] = (byte)(255 - Green);
                                        ptrResult[i + 2] = (byte)(255 - Red);
                                    }
                                    else if (filterType == "grayScale")
                                    {
                                        ptrResult[i] = ptrResult[i + 1] = ptrResult[i + 2] = zippedValue;
                                    }
                                    else if (filterType == "whiteOnBlue")
                                    {
                                        // Inverted luma on full blue: a luma of 134 gives 121 for
                                        // green and red.
                                        zippedValue = (byte)~(Math.Min((int)zippedValue, 255));
                                        ptrResult[i] = (byte)255;
                                        ptrResult[i + 1] = ptrResult[i + 2] = zippedValue;
                                    }
                                    else if (filterType == "yellowOnBlue")
                                    {
                                        // Luma is raised by 30 (at most 255), then inverted, on a
                                        // blue of 90: 134 becomes 164, then 91 for green and red.
                                        zippedValue = (byte)~((Math.Min(zippedValue + 30, 255)));
                                        ptrResult[i] = (byte)90;
                                        ptrResult[i + 1] = ptrResult[i + 2] = zippedValue;
                                    }
                                    else if (filterType == "yellowOnBlack")
                                    {
                                        // The same yellow as yellowOnBlue, on black.
                                        zippedValue = (byte)~((Math.Min(zippedValue + 30, 255)));
                                        ptrResult[i] = (byte)0;
                                        ptrResult[i + 1] = ptrResult[i + 2] = zippedValue;
                                    }
                                    else if (filterType == "redOnBlack")
                                    {
                                        // Raised by 90, then inverted into red only: 134 becomes
                                        // 224, then 31. Any luma of 165 or more gives 0.
                                        zippedValue = (byte)~((Math.Min(zippedValue + 90, 255)));
                                        ptrResult[i] = ptrResult[i + 1] = (byte)0;
                                        ptrResult[i + 2] = zippedValue;
                                    }
                                    else if (filterType == "sepia")
                                    {
                                        // Each sepia row adds up to more than 1, so every channel
                                        // is clamped at 255. For example, white gives 255 * 1.351
                                        // = 344.5 for red, kept at 255.
                                        ptrResult[i] = (byte)Math.Min((Blue * 0.131) + (Green * 0.534) + (Red * 0.272), 255);
                                        ptrResult[i + 1] = (byte)Math.Min((Blue * 0.168) + (Green * 0.686) + (Red * 0.349), 255);
                                        ptrResult[i + 2] = (byte)Math.Min((Blue * 0.189) + (Green * 0.769) + (Red * 0.393), 255);
                                    }
                                    else
                                    {
                                        // An unknown filter name copies the colours unchanged.
                                        ptrResult[i] = Blue;
                                        ptrResult[i + 1] = Green;
                                        ptrResult[i + 2] = Red;
                                    }
                                }
                                // From here on the filtered frame is the source.
                                pBitmapResult = cameraFramePtr;
                            }

                            // CameraKit hands frames bottom row first, as DirectShow gives them: turned here like SplitWindowControl does
                            previewClone.Lock();
                            // Source rows are packed at 4 * width bytes. Destination rows use
                            // BackBufferStride, which can be wider.
                            byte* ptrKnetBmp = (byte*)pBitmapResult;
                            byte* ptrDestBmp = (byte*)previewClone.BackBuffer;
                            for (int j = 0; j < m_frameHeight; j++)
                            {
                                // Source row j goes to row height - 1 - j; e.g. with 1080 rows,
                                // row 0 becomes row 1079.
                                CopyMemory((IntPtr)(ptrDestBmp + (m_frameHeight - 1 - j) * previewClone.BackBufferStride), (IntPtr)(ptrKnetBmp + j * 4 * m_frameWidth), 4 * m_frameWidth);
                            }
                            // The whole frame is marked changed, since every row was rewritten.
                            previewClone.AddDirtyRect(dirtyRect);
                            previewClone.Unlock();

                            // Source is set only when the bitmap was replaced. The same bitmap is
                            // otherwise updated in place.
                            if (previewImage.Source != previewClone)
                                previewImage.Source = previewClone;
                            // The magnifier gets the same bitmap only while it is shown.
                            if (magnifierImage.Visibility == Visibility.Visible && magnifierImage.Source != previewClone)
                                magnifierImage.Source = previewClone;

                            // The laid-out size at 0° is kept. A rotated picture's size is not
                            // taken.
                            if (m_angle % 360 == 0 && previewImage.ActualWidth != 0 && previewImage.ActualHeight != 0)
                            {
                                tmp_angle0_actualW = previewImage.ActualWidth;
                                tmp_angle0_actualH = previewImage.ActualHeight;
                            }
                        }

                        // the picture's place changes only with its size; rotate/zoom/mirror/window changes apply it themselves
                        if (previewImage.ActualWidth != appliedPreviewWidth || previewImage.ActualHeight != appliedPreviewHeight)
                        {
                            appliedPreviewWidth = previewImage.ActualWidth;
                            appliedPreviewHeight = previewImage.ActualHeight;
                            apply_rotate_and_zoom_factor();
                        }

                        // The rate is frames over the time they took, not a fixed one-second
                        // count.
                        fpsFrameCount++;
                        long nowTicks = DateTime.Now.Ticks;
                        if (nowTicks - fpsStartTicks >= TimeSpan.TicksPerSecond)
                        {
                            // e.g. 31 frames over 1.05 s (10,500,000 ticks) give 29.5 fps.
                            now_fps = fpsFrameCount * (double)TimeSpan.TicksPerSecond / (nowTicks - fpsStartTicks);
                            fpsFrameCount = 0;
                            fpsStartTicks = nowTicks;
                        }

                        // Cleared only once the whole frame is done; the catch clears it too.
                        isProcessing = false;
                    }
                }
                catch (Exception)
                {
                    // A failed frame drops the bitmap, so the next frame builds a new one and
                    // frames flow again.
                    previewClone = null;
                    isProcessing = false;
                }

            }), frameVideoWidth, frameVideoHeight, camImgSrcSize);
        }

        /// <summary>
        /// What the user sees (mirror, rotation, zoom region and window crop applied) as a System.Drawing.Bitmap.
        /// </summary>
        public System.Drawing.Bitmap getEyeVisibleBitmap()
        {
            try
            {
                // Cloned so the flips, rotation and crops below work on a copy, not on the bitmap
                // being shown.
                WriteableBitmap writeBitmp = previewImage.Source.Clone() as WriteableBitmap;

                // A WebRTC frame can be shown at another size than the camera's format. It is
                // scaled to the format size first.
                if (nowUsingCamera is ICNetCameraIDocCamWebRTC)
                {
                    Dictionary<ICCamera.FormatKey, object> Format;
                    nowUsingCamera.getFormat(out Format);

                    int src_w = Convert.ToInt32(Format[ICCamera.FormatKey.Width]);
                    int src_h = Convert.ToInt32(Format[ICCamera.FormatKey.Height]);

                    if (writeBitmp.PixelWidth != src_w || writeBitmp.PixelHeight != src_h)
                    {
                        writeBitmp = writeBitmp.Resize(src_w, src_h, WriteableBitmapExtensions.Interpolation.Bilinear);
                    }
                }

                // m_mirrorType as apply_rotate_and_zoom_factor: 1 upside down, 2 left-right, 3 both
                if (m_mirrorType == 1 || m_mirrorType == 3)
                    writeBitmp = writeBitmp.Flip(WriteableBitmapExtensions.FlipMode.Vertical);
                if (m_mirrorType == 2 || m_mirrorType == 3)
                    writeBitmp = writeBitmp.Flip(WriteableBitmapExtensions.FlipMode.Horizontal);

                // Right angles turn the bitmap exactly. Any other angle goes to
                // RotateFreeAndCropFill with 360 - angle, e.g. 30 becomes 330. Only whole degrees
                // count, because of the int cast.
                if (m_angle % 360 != 0)
                {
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

                // The zoom window's region is in that window's own units (total W×H). For example,
                // a region at X 50 and 100 wide out of a total 200, on a 1920-wide picture, crops
                // from 480 and is 960 wide.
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

                // Fill screen keeps the centred part that has the container's aspect ratio; e.g.
                // 1440x1080 in a 16:9 container keeps 1440x810 from y 135.
                if (m_isFillScreen)
                {
                    float ofx2x_ratio = (float)outerContainer.ActualWidth / (float)outerContainer.ActualHeight;
                    float viewrate = (float)writeBitmp.PixelWidth / (float)writeBitmp.PixelHeight;

                    Rect reactCut;
                    double sx = 0;
                    double sy = 0;
                    // If the container is wider than the picture, the full width is kept and the
                    // height is cut; otherwise the full height is kept and the width is cut.
                    if (ofx2x_ratio >= viewrate)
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
                // Any failure, such as having no source yet, gives null, and callers get no
                // bitmap.
                return null;
            }
        }

        /// <summary>
        /// Starts the camera selected in the device page: resolution list, saved settings, stream and the pages' ranges.
        /// </summary>
        public async void updateResolutionList_EX(bool resetDefault = true)
        {
            try
            {
                // Set for the whole start. DisableLoadingCameraTimer_Tick follows two seconds
                // after a start that reaches the end.
                loadingCamera = true;
                // The old camera's frames stop before another camera is taken, so none reach
                // previewImage after it is cleared.
                if (nowUsingCamera != null)
                {
                    ICCameraStreamProxy.sharedProxy.removeStreamObserver(nowUsingCamera, cb_streamObserverEX);
                    previewImage.Source = null;
                    previewImage.InvalidateVisual();
                }
                nowUsingCamera = cameraSelection.cameraList.SelectedItem as ICCamera;

                // With no selection, nothing is started.
                if (nowUsingCamera == null)
                    return;

                VICameraKit.VICameraProxy.SharedProxy.SetDeviceButtonLock(nowUsingCamera);

                refreshUI_isCameraConnected(true);

                // Camera-dependent controls are reset or disabled first. enableMenuList later
                // turns on what this camera supports.
                focusSelection.setEnable_AFSAFC(false);
                quickZoomUI.setMinMax(1, 20);
                menuTool.wbMenu.IsEnabled = false;
                menuTool.exposureMenu.IsEnabled = false;

                // Only a fresh start resets zoom to 1, the rotation and the filter.
                if (resetDefault)
                {
                    quickZoomUI.setSlider_value(1);
                    quickRotateUI.resetBtn_Click(null, null);
                    filterSelection.resetFilterToNormal();
                }

                resetUItoNonFreeze();

                #region camera category icon
                if (nowUsingCamera is ICCameraP2V || nowUsingCamera is ICCameraP2VR)
                    menuTool.DeviceButton.Image = cam_p2v;
                else if (nowUsingCamera is ICCameraP2VUltra)
                    menuTool.DeviceButton.Image = cam_p2v_ultra;
                else if (nowUsingCamera is ICCameraVZR || nowUsingCamera is ICCameraVZX || nowUsingCamera is ICNetCameraVZX)
                    menuTool.DeviceButton.Image = cam_vzr;
                else if (nowUsingCamera is ICCameraV4K_PRO)
                    menuTool.DeviceButton.Image = cam_v4k_pro;
                else if (nowUsingCamera is ICCameraTotem120)
                    menuTool.DeviceButton.Image = cam_totem120;
                else if (nowUsingCamera is ICCameraTotem180)
                    menuTool.DeviceButton.Image = cam_totem180;
                else if (nowUsingCamera is ICCameraTotem360)
                    menuTool.DeviceButton.Image = cam_totem360;
                else if (nowUsingCamera is ICCameraDoCam)
                    menuTool.DeviceButton.Image = cam_DoCam;
                else if (nowUsingCamera is ICCameraZiggiHDPlus || nowUsingCamera is ICCameraV4K || nowUsingCamera is ICCameraV4KSunplus)
                    menuTool.DeviceButton.Image = cam_v4k;
                else if (nowUsingCamera is ICCameraVZ1)
                    menuTool.DeviceButton.Image = cam_vz1;
                else if (nowUsingCamera is SharingCam)
                    menuTool.DeviceButton.Image = cam_visualizer;
                else if (nowUsingCamera is ICNetCameraIDocCam || nowUsingCamera is ICNetCameraIDocCamWebRTC)
                    menuTool.DeviceButton.Image = nowUsingCamera.CameraInstanceName.ToUpper().StartsWith("WHITEBOARD") ? cam_whiteboard : cam_iDocCam;
                else if (nowUsingCamera is ICNetCamera)
                    menuTool.DeviceButton.Image = cam_v4k;
                else
                    menuTool.DeviceButton.Image = cam_uvc;
                #endregion

                if (nowUsingCamera is SharingCam)
                {
                    menuTool.focusMenu.IsEnabled = false;
                    menuTool.wbMenu.IsEnabled = false;
                    // A SharingCam must accept setFormat(null) before its stream starts. If it
                    // does not, no observer is added.
                    if (nowUsingCamera.setFormat(null) != ICCamera.CommandReturnValue.Successed)
                    {
                        return;
                    }
                    ICCameraStreamProxy.sharedProxy.addStreamObserver(nowUsingCamera, cb_streamObserverEX, true);
                }
                else if (nowUsingCamera is ICNetCameraIDocCamWebRTC)
                {
                    // No resolution list or saved settings are applied to a WebRTC camera here.
                    ICCameraStreamProxy.sharedProxy.addStreamObserver(nowUsingCamera, cb_streamObserverEX, true);
                }
                else
                {
                    if (resetDefault)
                    {
                        resolutionSelection.setResolutionListContent(nowUsingCamera.supportedFormats(false));
                        try
                        {
                            Dictionary<string, string> savedConfigShort = SettingConfig.loadCameraConfigInFile(nowUsingCamera.GetType().Name);
                            // Saved settings are used only when KeepCameraSetting is "True" and
                            // the file gave any. Otherwise defaults apply.
                            if (settingPage.getConfigs()["KeepCameraSetting"] == "True" && savedConfigShort.Count > 0)
                            {
                                resolutionSelection.applySetting(savedConfigShort);
                            }
                            else if (nowUsingCamera is ICNetCameraIDocCam)
                            {
                                // An iDocCam without saved settings is detached and attached
                                // again.
                                ICCameraStreamProxy.sharedProxy.removeStreamObserver(nowUsingCamera, cb_streamObserverEX);
                                ICCameraStreamProxy.sharedProxy.addStreamObserver(nowUsingCamera, cb_streamObserverEX, true);
                            }
                            else
                            {
                                // These models get 1280x720; the others pass an empty name.
                                string doCamSenseOneRes = "";
                                if (nowUsingCamera is ICCameraZiggiHD || nowUsingCamera is ICCameraVZ1 || nowUsingCamera is ICCameraP2V || nowUsingCamera is ICCameraP2VR)
                                {
                                    doCamSenseOneRes = "1280x720";
                                }
                                resolutionSelection.setDefaultResolution(doCamSenseOneRes);
                            }

                            // A logged-in wireless camera's account and password are saved with
                            // its settings. do_SwitchDevice reads them back when KeepCameraSetting
                            // is on.
                            if (nowUsingCamera is ICNetCamera && (nowUsingCamera as ICNetCamera).isLoginStatus)
                            {
                                savedConfigShort["camera_class"] = nowUsingCamera.GetType().Name;
                                savedConfigShort["user"] = (nowUsingCamera as ICNetCamera).NetDeviceAccount;
                                savedConfigShort["pwd"] = (nowUsingCamera as ICNetCamera).NetDevicePassword;
                                SettingConfig.saveCameraConfig(savedConfigShort);
                            }
                        }
                        catch (Exception)
                        {
                        }

                        // Reached even when the block above failed. White balance goes back to
                        // automatic for a camera that has it.
                        if (nowUsingCamera.hasCapability(ICCamera.Capability.WhiteBalance))
                        {
                            wbSelection.setWBLock(false);
                            do_WB_Lock(false);
                        }
                    }
                    else
                    {
                        // A restart keeps the resolution list as it is.
                        resolutionSelection.redo_again_checked();
                    }
                }

                ICCamera camera = nowUsingCamera;
                // Waits in 50 ms steps until previewImage has a size. If another camera is picked
                // meanwhile, this call stops and leaves the rest to the newer one.
                while (nowUsingCamera == camera && previewImage.ActualWidth == 0 && previewImage.ActualHeight == 0)
                {
                    await Task.Delay(50);
                }
                if (nowUsingCamera != camera)
                    return;

                // Menus and ranges are read only after that wait.
                menuTool.enableMenuList(getCameraCapability(nowUsingCamera));
                setSliderRanges();
                // A fresh start sets the adjust ranges anew; a restart only updates them.
                if (resetDefault)
                    initUVC_adjust_range();
                else
                    updateUVC_adjust_range();

                filterSelection.resetFilterVisible();
                // Device filters are offered only with firmware 2000 or above. A version that is
                // not a number throws, and the default filter list stays.
                if (nowUsingCamera is ICCameraVZR || nowUsingCamera is ICNetCameraVZX)
                {
                    string firmwareVersion = "";
                    nowUsingCamera.getFirmwareVersion(out firmwareVersion);
                    try
                    {
                        if (Int32.Parse(firmwareVersion) >= 2000)
                        {
                            filterSelection.refreshFilterVisible(convertFilterType_to_string(nowUsingCamera.supportedDeviceFilters));
                        }
                    }
                    catch (Exception)
                    {
                    }
                }

                // A pending timer of an earlier start is stopped, so only one tick comes, two
                // seconds after this start.
                if (disableLoadingCameraTimer != null)
                {
                    disableLoadingCameraTimer.Stop();
                    disableLoadingCameraTimer = null;
                }
                disableLoadingCameraTimer = new DispatcherTimer();
                disableLoadingCameraTimer.Tick += new EventHandler(DisableLoadingCameraTimer_Tick);
                disableLoadingCameraTimer.Interval = TimeSpan.FromSeconds(2);
                disableLoadingCameraTimer.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The exposure, focus and white balance pages get the camera's ranges (exposure centred on 0).
        /// </summary>
        private void setSliderRanges()
        {
            short Min, Max, Step;
            if (nowUsingCamera.hasCapability(ICCamera.Capability.Exposure))
            {
                nowUsingCamera.getExposure(out Min, ICCamera.PropertyValueType.Minimum);
                nowUsingCamera.getExposure(out Max, ICCamera.PropertyValueType.Maximum);
                nowUsingCamera.getExposure(out Step, ICCamera.PropertyValueType.Delta);

                // Exposure is shown centred on 0. For example, Min -13 and Max -1 give offset 7
                // and a slider of -6..6, and the camera's -10 shows as -3. Integer division: Min 0
                // and Max 255 give offset -127 and a slider of -127..128.
                int normalizedOffset = -((Min + (Max - Min) / 2));
                exposureSelection.setEvSliderRange(Min + normalizedOffset, Max + normalizedOffset, Step);
                exposureSelection.setEvLock(false);
                short Value;
                nowUsingCamera.getExposure(out Value, ICCamera.PropertyValueType.Current);
                exposureSelection.setEvSlider(Value + normalizedOffset);
            }

            if (nowUsingCamera.hasCapability(ICCamera.Capability.ManualFocus))
            {
                nowUsingCamera.getFocus(out Min, ICCamera.PropertyValueType.Minimum);
                nowUsingCamera.getFocus(out Max, ICCamera.PropertyValueType.Maximum);
                nowUsingCamera.getFocus(out Step, ICCamera.PropertyValueType.Delta);
                // Focus uses the camera's own values, with no offset.
                focusSelection.setFocusSliderRange(Min, Max, Step);
                focusSelection.setFocusLock(false);
            }

            // White balance ranges are set only while its menu is shown and enabled.
            if (nowUsingCamera.hasCapability(ICCamera.Capability.WhiteBalance) && menuTool.wbMenu.Visibility == Visibility.Visible && menuTool.wbMenu.IsEnabled)
            {
                nowUsingCamera.getWhiteBalance(out Min, ICCamera.PropertyValueType.Minimum);
                nowUsingCamera.getWhiteBalance(out Max, ICCamera.PropertyValueType.Maximum);
                nowUsingCamera.getWhiteBalance(out Step, ICCamera.PropertyValueType.Delta);
                wbSelection.setWBSliderRange(Min, Max, Step);
            }
        }
        #endregion

        #region camera pages
        private void do_SwitchDevice(ICCamera camera)
        {
            // Invoke runs this on the UI thread and returns when it is done.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (camera is ICNetCamera)
                {
                    netCameraLogin.relogin_netCamera = updateResolutionList;
                    try
                    {
                        Dictionary<string, string> savedConfigShort = SettingConfig.loadCameraConfigInFile(camera.GetType().Name);
                        // With KeepCameraSetting on, the saved account and password are filled in
                        // before the start. A missing key throws and leaves them as they were.
                        if (settingPage.getConfigs()["KeepCameraSetting"] == "True")
                        {
                            (camera as ICNetCamera).NetDeviceAccount = savedConfigShort["user"];
                            (camera as ICNetCamera).NetDevicePassword = savedConfigShort["pwd"];
                        }
                    }
                    catch { }
                }

                if (camera is ICNetCameraIDocCam)
                {
                    // The pair icon follows whether this UUID is in pairDevice; no UUID counts as
                    // unpaired.
                    cameraSelection.noAction_change_iDocCam_Pair_Status(camera.UUID != null && pairDevice.ContainsKey(camera.UUID));
                }

                // Choosing the camera already in use does nothing, except for iDocCams, which are
                // started again.
                if (!(nowUsingCamera is ICNetCameraIDocCam) &&
                    !(nowUsingCamera is ICNetCameraIDocCamWebRTC) &&
                    nowUsingCamera == camera)
                {
                    return;
                }

                if (nowUsingCamera is ICNetCameraIDocCamWebRTC)
                {
                    resetUItoNonFreeze();
                }

                loadingCamera = true;

                try
                {
                    if (ICLog.IsSupportedLog)
                    {
                        Hashtable logInfo = new Hashtable() {
                            { "0", System.Threading.Thread.CurrentThread.ManagedThreadId },
                            { "1", string.Format("MainWindow do_SwitchDevice ({0}, {1})", camera.Model, camera.PID) }
                        };
                        NSNotificationCenter.defaultCenter.postNotification("Logger", this, logInfo);
                    }
                }
                catch (Exception)
                {
                }

                // In split snapshot mode the stream is not started here.
                if (currFunc != "splitSnapshot")
                {
                    updateResolutionList_EX(true);
                }

                ICCamera.AutoFocusMode focusType;
                // The camera's focus mode is sent out so the focus controls can match it. Other
                // modes send nothing.
                camera.getAutoFocusMode(out focusType);
                if (focusType == ICCamera.AutoFocusMode.Single)
                {
                    NSNotificationCenter.defaultCenter.postNotification("DeviceSingleFocus", this, new Hashtable() { { "Camera", camera } });
                }
                else if (focusType == ICCamera.AutoFocusMode.Continuous)
                {
                    NSNotificationCenter.defaultCenter.postNotification("DeviceContinuousFocus", this, new Hashtable() { { "Camera", camera } });
                }

                if (isWin7)
                {
                    // Pairing is not offered on Windows 7.
                    cameraSelection.iDocCam_Pair_Status.Visibility = Visibility.Collapsed;
                }
            });
        }

        private async void do_ChangeResolution(object targetResolution)
        {
            // The camera at the time of the call. A later switch does not redirect this change.
            ICCamera camera = nowUsingCamera;
            if (camera == null)
                return;
            // One change at a time: a second call waits in 100 ms steps.
            while (resolutionChanging)
            {
                await Task.Delay(100);
            }
            resolutionChanging = true;
            int targetResolutionWidth = 0;
            int targetResolutionHeight = 0;
            try
            {
                previewImage.Source = null;
                // The stream is detached before the format changes.
                ICCameraStreamProxy.sharedProxy.removeStreamObserver(camera, cb_streamObserverEX);

                #region firmware_111_set_IDocCam_ResolutionBefore_bugFix
                if (camera is ICNetCameraIDocCam)
                {
                    string firmwareVersionVal = "";
                    camera.getFirmwareVersion(out firmwareVersionVal);
                }
                #endregion

                // Auto exposure is on while the format changes. If exposure was locked, a
                // one-second timer locks it again.
                bool rollbackEvStatus = exposureSelection.isEvLock.IsChecked == true;
                camera.setAutoExposure(true);

                List<Dictionary<ICCamera.FormatKey, object>> supportedFormat = camera.supportedFormats(false);
                // The entry is found by its Resolution text, e.g. "1920x1080". With no match, no
                // format is set, no observer is added and the size stays 0x0.
                for (int i = 0; i < supportedFormat.Count; i++)
                {
                    if (targetResolution as string == supportedFormat[i][ICCamera.FormatKey.Resolution].ToString())
                    {
                        targetResolutionWidth = int.Parse(supportedFormat[i][ICCamera.FormatKey.Width].ToString());
                        targetResolutionHeight = int.Parse(supportedFormat[i][ICCamera.FormatKey.Height].ToString());
                        camera.setFormat(supportedFormat[i]);
                        ICCameraStreamProxy.sharedProxy.addStreamObserver(camera, cb_streamObserverEX, true);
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
            }
            catch (Exception)
            {
            }
            // Also reached after an exception, so a later change is not left waiting.
            resolutionChanging = false;

            // The notification goes out only when the size differs from the last one.
            if (targetResolutionWidth != m_videoWidth || targetResolutionHeight != m_videoHeight)
            {
                Hashtable hash = new Hashtable() { { "Camera", camera }, { "Resolution", string.Format("{0}x{1}", targetResolutionWidth, targetResolutionHeight) } };
                NSNotificationCenter.defaultCenter.postNotification("CAMERA_RESOLUTION_CHANGE", this, hash);
            }
            m_videoWidth = (uint)targetResolutionWidth;
            m_videoHeight = (uint)targetResolutionHeight;
            refresh_superResolutionBtn();
        }

        private void RollbackEvLockTimer_Tick(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();
            // One shot: the timer stops itself on its first tick.
            if (nowUsingCamera != null)
            {
                nowUsingCamera.setAutoExposure(false);
            }
        }

        /// <summary>
        /// The aspect ratio of the view: the video area takes it (the window keeps its width); "freeRatio" leaves the window as it is,
        /// "autoRatio" is the camera picture's own.
        /// </summary>
        private void do_ChangeDisplayRatio(object targetDisplayRatio)
        {
            currRatioType = targetDisplayRatio.ToString();
            // 0 leaves the window alone. That covers "freeRatio", any unknown name, and
            // "autoRatio" before a size is known.
            double ratio = 0;
            switch (currRatioType)
            {
                case "squareRatio": ratio = 1.0; break;
                case "3_2_Ratio": ratio = 3.0 / 2.0; break;
                case "4_3_Ratio": ratio = 4.0 / 3.0; break;
                case "16_9_Ratio": ratio = 16.0 / 9.0; break;
                case "autoRatio":
                    if (m_videoWidth > 0 && m_videoHeight > 0)
                        ratio = (double)m_videoWidth / m_videoHeight;
                    break;
            }
            // Only a normal, non-full-screen window is resized. The width stays; the height is the
            // part outside the video area plus width / ratio. For example, a window 800 high with
            // a 1280x720 area at 4:3 gives 80 + 960 = 1040.
            if (ratio > 0 && WindowState == WindowState.Normal && !titleUserControl.IsFullScreenAction())
            {
                Height = (ActualHeight - outerContainer.ActualHeight) + outerContainer.ActualWidth / ratio;
            }
            apply_rotate_and_zoom_factor();
        }

        private void do_ExposureLock(bool isEvLock)
        {
            if (nowUsingCamera != null)
            {
                nowUsingCamera.setAutoExposure(!isEvLock);
            }
        }

        private void do_ExposureChange(int evVal)
        {
            if (nowUsingCamera == null)
                return;
            short outMin, outMax;
            nowUsingCamera.getExposure(out outMin, ICCamera.PropertyValueType.Minimum);
            nowUsingCamera.getExposure(out outMax, ICCamera.PropertyValueType.Maximum);

            // The same centring as setSliderRanges, undone: with offset 7, the slider's 2 sets -5.
            int normalizedOffset = -((outMin + (outMax - outMin) / 2));

            // A manual value turns the page's lock off.
            exposureSelection.setEvLock(false);
            nowUsingCamera.setExposure((short)(evVal - normalizedOffset));
        }

        private void do_WB_Lock(bool isLock)
        {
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

        private void do_WB_Change(int wbVal)
        {
            if (nowUsingCamera != null)
            {
                nowUsingCamera.setWhiteBalance((short)wbVal);
            }
        }

        private void do_ChangeFocusLock(bool isLock)
        {
            if (nowUsingCamera != null)
            {
                nowUsingCamera.setAutoFocus(!isLock);
            }
        }

        private void do_ChangeFocusType(int focusType)
        {
            if (nowUsingCamera == null)
                return;
            // 0 is single, 1 is continuous; anything else is ignored.
            if (focusType == 0)
            {
                nowUsingCamera.setAutoFocusMode(ICCamera.AutoFocusMode.Single);
            }
            else if (focusType == 1)
            {
                nowUsingCamera.setAutoFocusMode(ICCamera.AutoFocusMode.Continuous);
            }
        }

        private void do_ChangeFocusDistance(int focusDistance)
        {
            if (nowUsingCamera != null)
            {
                nowUsingCamera.setFocus((short)focusDistance);
            }
        }

        private void do_ChangeFilter(string filterType)
        {
            // Kept even when there is no camera.
            CameraFilterMode = filterType;
            if (nowUsingCamera == null)
                return;
            // An unknown name leaves the camera's filter as it is.
            switch (filterType)
            {
                case "normal": nowUsingCamera.setFilter(ICCamera.FilterType.None); break;
                case "bw": nowUsingCamera.setFilter(ICCamera.FilterType.BlackWhite); break;
                case "invert_bw": nowUsingCamera.setFilter(ICCamera.FilterType.InvertedBlackWhite); break;
                case "redOnBlack": nowUsingCamera.setFilter(ICCamera.FilterType.RedOnBlack); break;
                case "yellowOnBlack": nowUsingCamera.setFilter(ICCamera.FilterType.YellowOnBlack); break;
                case "yellowOnBlue": nowUsingCamera.setFilter(ICCamera.FilterType.YellowOnBlue); break;
                case "whiteOnBlue": nowUsingCamera.setFilter(ICCamera.FilterType.WhiteOnBlue); break;
                case "invert": nowUsingCamera.setFilter(ICCamera.FilterType.Invert); break;
                case "grayScale": nowUsingCamera.setFilter(ICCamera.FilterType.Grayscale); break;
                case "sepia": nowUsingCamera.setFilter(ICCamera.FilterType.Sepia); break;
            }
        }

        private void do_ChangeGridType(string gridType)
        {
            // An unknown name keeps the previous grid but still redraws and saves.
            if (gridType == "none")
                displayGridMode = 0;
            else if (gridType == "horizontal")
                displayGridMode = 1;
            else if (gridType == "vertical")
                displayGridMode = 2;
            else if (gridType == "3x3")
                displayGridMode = 3;
            else if (gridType == "4x4")
                displayGridMode = 4;
            else if (gridType == "8x8")
                displayGridMode = 5;
            else if (gridType == "16x16")
                displayGridMode = 6;

            redrawGrid();
            saveCameraConfig();
        }

        /// <summary>
        /// The zoom window's region: the zoomed picture moves so that the region is in the middle.
        /// </summary>
        private void ShowRegion(double x, double y, double w, double h)
        {
            double halfTotalW = zoomSmallWindow.getTotalW() / 2;
            double halfTotalH = zoomSmallWindow.getTotalH() / 2;
            double halfRegionW = x + w / 2;
            double halfRegionH = y + h / 2;
            // The scale found in the transform group wins over m_zoomValue. It is taken as
            // absolute because a mirror makes it negative.
            double finalRatio = m_zoomValue;
            TransformGroup tg = previewImage.RenderTransform as TransformGroup;
            for (int i = 0; tg != null && i < tg.Children.Count; i++)
            {
                if (tg.Children[i] is ScaleTransform)
                {
                    finalRatio = (tg.Children[i] as ScaleTransform).ScaleX;
                    break;
                }
            }
            finalRatio = Math.Abs(finalRatio);

            // e.g. a total 200 wide, a region from 20 and 60 wide (centre 50), a crop 1000 wide
            // and scale 2 move the picture 0.25 * 1000 * 2 = 500 to the right.
            double tranX = (halfTotalW - halfRegionW) / zoomSmallWindow.getTotalW() * cropRect.Width * finalRatio;
            double tranY = (halfTotalH - halfRegionH) / zoomSmallWindow.getTotalH() * cropRect.Height * finalRatio;

            // An existing TranslateTransform is reused; without one, a new one is appended. A
            // missing or empty group is left as it is.
            for (int i = 0; tg != null && i < tg.Children.Count; i++)
            {
                if (tg.Children[i] is TranslateTransform)
                {
                    (tg.Children[i] as TranslateTransform).X = tranX;
                    (tg.Children[i] as TranslateTransform).Y = tranY;
                    previewImage.RenderTransform = tg;
                    break;
                }
                else if (i == tg.Children.Count - 1)
                {
                    tg.Children.Add(new TranslateTransform(tranX, tranY));
                    previewImage.RenderTransform = tg;
                    break;
                }
            }
        }

        private void do_MirrorChange(int mirrorType)
        {
            m_mirrorType = mirrorType;
            apply_rotate_and_zoom_factor();
        }

        private bool do_quickMenuBtnClick(string btnName)
        {
            // Every button name reports the click as handled.
            if (btnName == "zoom")
            {
                toogleSubMenu(quickZoomUI);
                setAutoHideToolTimer(false, quickZoomUI);
            }
            else if (btnName == "rotate")
            {
                toogleSubMenu(quickRotateUI);
                setAutoHideToolTimer(false, quickRotateUI);
            }
            else if (btnName == "keystone")
            {
                toogleSubMenu(quickKeystoneUI);
                setAutoHideToolTimer(false, quickKeystoneUI);
            }
            else if (btnName == "mirror_v" || btnName == "mirror_h")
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
        #endregion

        #region iDocCam pairing
        public void do_Pair_iDocCam(ICCamera iDocCam)
        {
            ICNetCameraIDocCam camera = iDocCam as ICNetCameraIDocCam;
            if (camera == null)
                return;
            // The callback is set before the request, so the answer has a handler.
            camera.pairSuccess = savePairSuccess;
            camera.request_pair(settingPage.getConfigs()["loginSignalServerID"], Environment.MachineName, Environment.OSVersion.VersionString, ProjectInfo.prjName);
        }

        public void do_Unpair_iDocCam(ICCamera iDocCam)
        {
            // Nothing happens for a camera without a UUID.
            if (iDocCam != null && iDocCam.UUID != null)
            {
                removePair(iDocCam.UUID, iDocCam.CameraInstanceName);
            }
        }

        /// <summary>
        /// The iDocCams paired before (pairSetting.xml) come back as WebRTC cameras.
        /// </summary>
        public void showSavedPair_iDocCam()
        {
            // Each saved pair goes through the same path as a new pairing.
            foreach (KeyValuePair<string, string> pair in SettingConfig.loadPairConfigs())
            {
                savePairSuccess(pair.Key, pair.Value);
            }
        }
        #endregion

        #region notification observers
        private void detachCamera(string notificationName, object sender, object userInfo)
        {
            // userInfo here is the camera itself, not a Hashtable.
            ICCamera camera = userInfo as ICCamera;
            if (camera == null)
                return;
            Dispatcher.InvokeAsync(() =>
            {
                // Only the camera in use clears the picture. The same camera can also be the PIP
                // one, which is checked separately.
                if (camera == nowUsingCamera)
                {
                    ICCameraStreamProxy.sharedProxy.removeStreamObserver(camera, cb_streamObserverEX);
                    previewImage.Source = null;
                    nowUsingCamera = null;
                    refreshUI_isCameraConnected(false);
                }
                if (camera == nowPipCamera)
                {
                    ICCameraStreamProxy.sharedProxy.removeStreamObserver(camera, update_pipImage);
                    nowPipCamera = null;
                }
                // PIP availability is refreshed on every detach.
                refreshEnablePIPFunc();
            });
        }

        private void refreshLedStatus(string notificationName, object sender, object userInfo)
        {
            // Read on the notifying thread; only the UI work goes to the dispatcher.
            Hashtable userInfoHash = (Hashtable)userInfo;
            ICCamera camera = userInfoHash["Camera"] as ICCamera;
            bool ledStatus = Convert.ToBoolean(userInfoHash["LightStatus"]);
            Dispatcher.InvokeAsync(() =>
            {
                // Another camera's LED state is ignored.
                if (nowUsingCamera != null && nowUsingCamera == camera)
                {
                    ICImageButton button = menuTool.lightMenu;
                    button.Tag = ledStatus ? "on" : "off";
                    button.Image = ledStatus ? img_led_on : img_led_off;
                    button.Foreground = ledStatus ? menuOnColor : menuOffColor;
                    if (!ledStatus)
                    {
                        // The intensity slider closes when the light goes off.
                        ledIntensitySelection.Visibility = Visibility.Collapsed;
                    }

                    try
                    {
                        // Only an iDocCam's level is taken.
                        if (nowUsingCamera is ICNetCameraIDocCam && userInfoHash.ContainsKey("LedLevel"))
                        {
                            ledIntensitySelection.ledIntensitySlider.Value = Convert.ToInt32(userInfoHash["LedLevel"]);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            });
        }

        private void Notify_NextFilterKeyPress(string str, object sender, object userInfo)
        {
            ICCamera camera = (userInfo as Hashtable)["Camera"] as ICCamera;
            Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    // A key from another camera is ignored.
                    if (nowUsingCamera != null && nowUsingCamera == camera)
                    {
                        filterSelection.NextFilter();
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        private void Notify_RotateKeyPress(string str, object sender, object userInfo)
        {
            ICCamera camera = (userInfo as Hashtable)["Camera"] as ICCamera;
            Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    // Only while rotate is enabled. A Totem120 turns by 180, the others by 90.
                    if (nowUsingCamera != null && nowUsingCamera == camera && quickMenu.rotate.IsEnabled)
                    {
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

        private void Notify_ZoomInKeyPress(string str, object sender, object userInfo)
        {
            ICCamera camera = (userInfo as Hashtable)["Camera"] as ICCamera;
            Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    // Only while zoom is enabled.
                    if (nowUsingCamera != null && nowUsingCamera == camera && quickMenu.zoom.IsEnabled)
                    {
                        quickZoomUI.hardBtnZoomIn_Click(null, null);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        private void Notify_ZoomOutKeyPress(string str, object sender, object userInfo)
        {
            ICCamera camera = (userInfo as Hashtable)["Camera"] as ICCamera;
            Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    if (nowUsingCamera != null && nowUsingCamera == camera && quickMenu.zoom.IsEnabled)
                    {
                        quickZoomUI.hardBtnZoomOut_Click(null, null);
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        private void do_change_iDocCam_cam_num(string str, object sender, object userInfo)
        {
            // userInfo is passed as the argument. A missing or non-numeric "camNumber" is
            // swallowed.
            Dispatcher.BeginInvoke(new Action<object>((info) =>
            {
                try
                {
                    ICCamera camera = (info as Hashtable)["Camera"] as ICCamera;
                    int camNumber = int.Parse((info as Hashtable)["camNumber"].ToString());
                    if (nowUsingCamera != null && nowUsingCamera == camera)
                    {
                        cameraSelection.iDocCam_changeCam(camNumber);
                    }
                }
                catch (Exception)
                {
                }
            }), userInfo);
        }

        private void do_change_totem_cam_num(string str, object sender, object userInfo)
        {
            Dispatcher.BeginInvoke(new Action<object>((info) =>
            {
                try
                {
                    ICCamera camera = (info as Hashtable)["Camera"] as ICCamera;
                    int camFovType = int.Parse((info as Hashtable)["CamFovType"].ToString());
                    if (nowUsingCamera != null && nowUsingCamera == camera)
                    {
                        cameraSelection.totem_changeCam(camFovType);
                        // Dispatcher.Invoke inside refreshMenu runs inline here, as this is
                        // already the UI thread. The checked resolution is then set again for the
                        // new lens.
                        refreshMenu(str, sender, info);
                        resolutionSelection.setResolution(resolutionSelection.getResolution().ToString());
                    }
                }
                catch (Exception)
                {
                }
            }), userInfo);
        }

        /// <summary>
        /// A wireless camera asks for its account and password: the login box comes up over the window.
        /// </summary>
        private void managerWifiLogin(string notificationName, object sender, object userInfo)
        {
            ICCamera netCamera = (userInfo as Hashtable)["Camera"] as ICCamera;
            Dispatcher.InvokeAsync(() =>
            {
                if (netCamera != null && nowUsingCamera == netCamera)
                {
                    // The stream and the current camera are cleared before the login box shows.
                    ICCameraStreamProxy.sharedProxy.removeStreamObserver(netCamera, cb_streamObserverEX);
                    previewImage.Source = null;
                    nowUsingCamera = null;

                    refreshUI_isCameraConnected(false);

                    netCameraLogin.relogin_netCamera = updateResolutionList;
                    (netCamera as ICNetCamera).isLoginStatus = false;
                    netCameraLogin.cameraRef = netCamera;
                    netCameraLogin.setDeviceName(netCamera.ShortModel);
                    // Centred in the window; e.g. 1280 wide with a box 400 wide gives a left of
                    // 440.
                    Canvas.SetLeft(netCameraLogin, (ActualWidth - netCameraLogin.Width) / 2);
                    Canvas.SetTop(netCameraLogin, (ActualHeight - netCameraLogin.Height) / 2);
                    netCameraLogin.parentCaller = this;
                    netCameraLogin.Visibility = Visibility.Visible;
                }
            });
        }

        /// <summary>
        /// The camera's capabilities changed (another lens): menus and the pages' ranges again.
        /// </summary>
        private void refreshMenu(string str, object sender, object userInfo)
        {
            Dispatcher.Invoke(new Action<object>((info) =>
            {
                // Only for the camera in use.
                if ((info as Hashtable)["Camera"] as ICCamera == nowUsingCamera && nowUsingCamera != null)
                {
                    resetUItoNonFreeze();
                    menuTool.enableMenuList(getCameraCapability(nowUsingCamera));
                    setSliderRanges();
                    updateUVC_adjust_range();
                    // The resolution list is reloaded along with the menus.
                    resolutionSelection.setResolutionListContent(nowUsingCamera.supportedFormats(false));
                }
            }), userInfo);
        }

        private void do_unpair_iDocCam(string notificationName, object sender, object userInfo)
        {
            // userInfo is the UUID string. No name comes with it, so the name is empty.
            string uuid = userInfo as string;
            if (uuid != null)
            {
                Dispatcher.InvokeAsync(() => removePair(uuid, ""));
            }
        }

        private void do_showAlertMsg(string notificationName, object sender, object userInfo)
        {
            // Without a Hashtable or a "msg", nothing is shown.
            object msg = (userInfo as Hashtable)?["msg"];
            if (msg != null)
            {
                Dispatcher.InvokeAsync(() => MessageBox.Show(this, msg.ToString(), "Visualizer"));
            }
        }

        /// <summary>
        /// An answer of the WebRTC signal server (login of the iDocCam WebRTC session): a refused one is told to the user.
        /// </summary>
        private void do_handleWebSocketResponse(string notificationName, object sender, object userInfo)
        {
            Hashtable response = userInfo as Hashtable;
            // No answer, no status, or "success": nothing is shown.
            if (response == null || response["status"] == null || response["status"].ToString() == "success")
                return;
            Dispatcher.InvokeAsync(() => showInfoStr(string.Format("{0}: {1}", response["command"], response["status"]), 3000));
        }

        private void do_signalServerFail(string notificationName, object sender, object userInfo)
        {
            Dispatcher.InvokeAsync(() => showInfoStr("The signal server cannot be reached.", 3000));
        }

        /// <summary>
        /// Another resolution while recording: the recording stops first if the user agrees.
        /// </summary>
        private void do_AskUserChangeResolution(string notificationName, object sender, object userInfo)
        {
            Dispatcher.InvokeAsync(() =>
            {
                // No leaves both the recording and the resolution as they are. Yes stops the
                // recording even when no "Resolution" came.
                if (MessageBox.Show(this, "Changing the resolution stops the recording. Change it?", "Visualizer", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    forceStopRecording();
                    object resolution = (userInfo as Hashtable)?["Resolution"];
                    if (resolution != null)
                    {
                        do_ChangeResolution(resolution.ToString());
                    }
                }
            });
        }

        private void decide_dontShowAdvertisement(string notificationName, object sender, object userInfo)
        {
            // the advertisement for DORMETRO cameras is not for a user who has attached one
            ICCamera camera = userInfo as ICCamera;
            // Set when either camera check of ICCameraManager accepts the camera. Other cameras
            // leave the flag as it is.
            if (ICCameraManager.IsDormetroUVCCamera(camera) || ICCameraManager.IsDormetroWirelessCamera(camera))
            {
                dontShowAdvertisement = true;
            }
        }

        /// <summary>
        /// The camera status panel, once a second.
        /// </summary>
        private void RefreshInfoTimer_Tick(object sender, EventArgs e)
        {
            // With no camera, the panel is empty.
            if (nowUsingCamera == null)
            {
                infoSelection.Text = "";
                return;
            }
            if (previewClone != null)
            {
                // Taken from the bitmap being shown, so it matches the frames rather than the
                // chosen format.
                cameraStatus.resolution = previewClone.PixelWidth + "x" + previewClone.PixelHeight;
            }
            // isAutoFocus 0 shows as locked. AF-C shows when isAFC is 1, AF-S otherwise.
            infoSelection.Text = string.Format("{0}\nResolution: {1}  FPS: {2:0.0}\nExposure: {3}{4}\nWhite balance: {5}{6}\nFocus: {7}{8}{9}",
                nowUsingCamera.CameraInstanceName, cameraStatus.resolution, now_fps,
                cameraStatus.EV_Val, cameraStatus.isEV_Lock == 1 ? " (locked)" : "",
                cameraStatus.WB_Val, cameraStatus.isWB_Lock == 1 ? " (locked)" : "",
                cameraStatus.focusDistance, cameraStatus.isAutoFocus == 0 ? " (locked)" : "",
                cameraStatus.isAFC == 1 ? " AF-C" : " AF-S");
        }
        #endregion
    }
}
