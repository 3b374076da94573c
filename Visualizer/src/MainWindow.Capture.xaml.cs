using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using com.dormetro.windows.BarcodeKit;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.EmguCVKit;
using com.dormetro.windows.ImageKit;
using com.dormetro.windows.Visualizer.BRIVERIA;
using MF_VideoRecording;
using Application = System.Windows.Application;
using Path = System.IO.Path;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// MainWindow's actions: snapshot, recording, scans, PIP, pen, super resolution, stop motion, text to speech.
    /// </summary>
    public partial class MainWindow : Window
    {
        VideoGenerator mf_vg;
        object writeVideoFrameLock = new object();
        DispatcherTimer scanCodeTimer;
        bool isScanningCode = false;
        WriteableBitmap pipImage;
        com.dormetro.windows.SuperResolution.SuperResolution superResolution;
        /// <summary>
        /// Without the SuperResolutionModelPath setting, the model is expected next to the
        /// executable.
        /// </summary>
        string superResolutionModelPath = System.Configuration.ConfigurationManager.AppSettings["SuperResolutionModelPath"] ?? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SuperResolution.onnx");

        #region snapshot
        private void snapshotBtn_Click(object sender, RoutedEventArgs e)
        {
            doSnapShot();
        }

        private void doSnapShot()
        {
            Bitmap bmp = getEyeVisibleBitmap();
            if (bmp == null)
            {
                return;
            }

            // A return inside this try still reaches finally, so bmp is disposed on cancel as
            // well.
            try
            {
                // The setting is compared as the exact string "True".
                if (settingPage.getConfigs()["SoundEffectSnapshot"] == "True")
                {
                    // A failed shutter sound does not stop the snapshot.
                    try
                    {
                        PlaySound.playSound("shutter");
                    }
                    catch (Exception ex)
                    {
                    }
                }

                string snapshotPath = chooseSavePath(".jpg", "JPEG Image|*.jpg");
                if (snapshotPath == "")
                {
                    return;
                }

                saveJPG(bmp, snapshotPath);
                showInfoStr(snapshotPath, 1500);
                #region BRIVERIA PA Guard
                FileSavingManager.HandleSaveFile(snapshotPath);
                #endregion
            }
            catch (Exception ex)
            {
                /// ignore this
            }
            finally
            {
                bmp.Dispose();
            }
        }

        private void saveJPG(Bitmap bmp, string filePath)
        {
            bmp.Save(filePath, ICImageEncoder.GetEncoderInfo(ImageFormat.Jpeg), ICImageEncoder.EncoderParameterFormat());
        }

        /// <summary>
        /// Where a file of this kind is saved, by the settings' rule (as split_snapshotBtn_Click and slowMotion_record_init):
        /// no snapshot name -> the save dialog; else the name in the custom folder or a chosen one; "" when the user cancels.
        /// </summary>
        private string chooseSavePath(string ext, string filter = null)
        {
            string savePath = settingPage.getSnapshotName();
            if (savePath == "") /// select path and save manually
            {
                System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
                dialog.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                string customPath = settingPage.getCustomPath();
                if (customPath == "")
                {
                    // The last folder used is the starting point only when no custom folder is
                    // set.
                    if (recentFileSavePath != "")
                    {
                        dialog.InitialDirectory = recentFileSavePath;
                    }
                }
                else
                {
                    dialog.InitialDirectory = customPath;
                }
                dialog.DefaultExt = ext;
                if (filter != null)
                {
                    dialog.Filter = filter;
                }
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return "";
                }
                // The chosen folder is remembered for the next dialog.
                recentFileSavePath = System.IO.Path.GetDirectoryName(dialog.FileName);
                return dialog.FileName;
            }
            string saveFolder = settingPage.getCustomPath(); /// select folder path and save in default name
            if (saveFolder == "")
            {
                saveFolder = openSelectedFolder();
                if (saveFolder == "")
                {
                    return "";
                }
            }
            // The snapshot name gets the extension appended. For example, "IMG_001" and ".jpg"
            // give folder\IMG_001.jpg.
            return Path.Combine(saveFolder, savePath + ext);
        }

        /// <summary>
        /// Asks for the folder to save in ("ask where to save"); "" when the user cancels.
        /// </summary>
        private string openSelectedFolder()
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            // The folder dialog starts at the last folder used, or at the desktop.
            folderBrowserDialog.SelectedPath = recentFileSavePath != "" ? recentFileSavePath : Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            if (folderBrowserDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
            {
                return "";
            }
            recentFileSavePath = folderBrowserDialog.SelectedPath;
            return folderBrowserDialog.SelectedPath;
        }

        /// <summary>
        /// The camera's snapshot button acts as the space key: it clicks the button of the current function.
        /// </summary>
        private void press_space()
        {
            Button funcBtn = null;
            switch (currFunc)
            {
                // The HD snapshot button takes the key when it is visible.
                case "snap": funcBtn = snapshotHdBtn.Visibility == Visibility.Visible ? snapshotHdBtn : snapshotBtn; break;
                case "splitSnapshot": funcBtn = split_snapshotBtn; break;
                case "record": funcBtn = recordBtn; break;
                case "slowMotion": funcBtn = slowMotionBtn; break;
                case "liveBroadcast": funcBtn = liveBroadcastBtn; break;
                case "timeLapse": funcBtn = timeLapseBtn; break;
                case "qrcode": funcBtn = qrcodeBtn; break;
                case "scanDoc": funcBtn = scanDocBtn; break;
                case "textToSpeech": funcBtn = textToSpeechBtn; break;
                case "magnifier": funcBtn = magnifierBtn; break;
                case "stopMotion": funcBtn = stopMotionBtn; break;
            }
            // Hidden or disabled function buttons are not clicked, so the key does nothing there.
            if (funcBtn != null && funcBtn.Visibility == Visibility.Visible && funcBtn.IsEnabled)
            {
                funcBtn.RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
            }
        }

        /// <summary>
        /// TWAIN (1) / WIA (2) source asks for a picture (called from MainCenterControl's pipe threads):
        /// the visible picture is written to %TEMP%\DORMETRO\TWAIN.jpg or WIA.jpg for the source to take.
        /// </summary>
        public void doSnapshot_for_TWAIN(int sourceType)
        {
            // Invoke is synchronous, so the file has been written before the call returns to the
            // calling thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                Bitmap bmp = getEyeVisibleBitmap();
                if (bmp == null)
                {
                    return;
                }
                try
                {
                    string folder = Path.Combine(Path.GetTempPath(), "DORMETRO");
                    // CreateDirectory does nothing when the folder already exists.
                    Directory.CreateDirectory(folder);
                    // A source type of 2 writes WIA.jpg; any other value writes TWAIN.jpg.
                    saveJPG(bmp, Path.Combine(folder, sourceType == 2 ? "WIA.jpg" : "TWAIN.jpg"));
                }
                catch (Exception)
                {
                }
                finally
                {
                    bmp.Dispose();
                }
            }));
        }
        #endregion

        #region recording
        private void recordBtn_Click(object sender, RoutedEventArgs e)
        {
            hideMainFunctionSelection();
            if ((this.recordBtn.Tag as string) == "off")
            {
                // Without a camera, or if recording setup fails, the state stays "off" and the UI
                // is unchanged.
                if (nowUsingCamera == null || !slowMotion_record_init(false))
                {
                    return;
                }
                this.recordBtn.Tag = "on";
                this.recordBtnImg.Source = funcStop;
                System.Windows.Controls.ToolTipService.SetToolTip(recordBtn, Application.Current.Resources["lang_Stop"].ToString());

                this.resolutionSelection.Visibility = Visibility.Hidden;
                this.menuTool.resolutionMenu.IsEnabled = false;
                this.cameraSelection.cameraPart.IsEnabled = false;
                this.liveBroadcastSnapshotBtn.Visibility = Visibility.Visible;
                this.recordPauseBtn.Visibility = Visibility.Visible;
                this.recordPauseBtn.Margin = new Thickness(90, 30, 0, 0);
                setFunctionListVisible(Visibility.Collapsed);
            }
            else if ((this.recordBtn.Tag as string) == "on")
            {
                this.recordBtn.Tag = "off";
                this.recordBtnImg.Source = funcRecord;
                System.Windows.Controls.ToolTipService.SetToolTip(recordBtn, Application.Current.Resources["lang_Record"].ToString());

                // The writer is finalized before the file is shown and handed to
                // FileSavingManager.
                merge_images_record_stop();
                showInfoStr(recordStorageFile, 1500);
                FileSavingManager.HandleSaveFile(recordStorageFile);

                this.menuTool.resolutionMenu.IsEnabled = true;
                this.cameraSelection.cameraPart.IsEnabled = true;
                this.liveBroadcastSnapshotBtn.Visibility = Visibility.Hidden;
                this.recordPauseBtn.Visibility = Visibility.Hidden;
                setFunctionListVisible(Visibility.Visible);
            }
        }

        /// <summary>
        /// Once a second while recording: shows the time recorded (paused time left out).
        /// </summary>
        private void RecordingTimer_Tick(object sender, EventArgs e)
        {
            // The counter advances only while this timer runs. 3725 s shows as "01:02:05".
            recordingTotalSec++;
            showInfoStr(TimeSpan.FromSeconds(recordingTotalSec).ToString(@"hh\:mm\:ss"), 0);
        }

        /// <summary>
        /// Timer thread: takes the frame on the UI thread and hands it to the video generator.
        /// </summary>
        private void WriteVideoFrameTimer_Tick(object sender, ElapsedEventArgs e)
        {
            // The timer fires on a pool thread and Invoke blocks until the UI thread has written
            // the frame. If the previous tick still holds the lock, this tick is skipped, so slow
            // frames are dropped rather than queued.
            if (!Monitor.TryEnter(writeVideoFrameLock))
            {
                return;
            }
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // The checks run on the UI thread because recording may have stopped between
                    // the timer firing and this action running. After Stop, Enabled is false, so
                    // no frame reaches a finalized writer.
                    if (mf_vg == null || writeVideoFrameTimer == null || !writeVideoFrameTimer.Enabled)
                    {
                        return;
                    }
                    WriteableBitmap frame = getEyeVisibleBitmapForVideo();
                    if (frame != null)
                    {
                        merge_images_record_addImage(frame);
                    }
                }));
            }
            catch (Exception)
            {
            }
            finally
            {
                Monitor.Exit(writeVideoFrameLock);
            }
        }

        private WriteableBitmap resize_image(WriteableBitmap source, double scale)
        {
            // Math.Max keeps each side at least 1 pixel. For example, 3 px at scale 0.1 rounds to
            // 0 and becomes 1.
            int width = Math.Max(1, (int)Math.Round(source.PixelWidth * scale));
            int height = Math.Max(1, (int)Math.Round(source.PixelHeight * scale));
            return source.Resize(width, height, WriteableBitmapExtensions.Interpolation.Bilinear);
        }

        private void merge_images_record_stop()
        {
            // Both timers are stopped before FinalizeSinkWriter, so no frame is added after the
            // writer is finalized.
            if (writeVideoFrameTimer != null)
            {
                writeVideoFrameTimer.Stop();
            }
            if (recordingTimer != null)
            {
                recordingTimer.Stop();
            }
            if (mf_vg != null)
            {
                mf_vg.FinalizeSinkWriter();
            }
            // The pause state is reset, so the next recording starts unpaused with no paused time.
            totalPauseTime = 0;
            recordPauseBtn.Tag = "off";
            recordPauseBtnImg.Source = recordPauseImg_off;
        }

        /// <summary>
        /// Ends a recording in progress the way its stop button does (window closing, disk full).
        /// </summary>
        private void forceStopRecording()
        {
            if ((this.recordBtn.Tag as string) == "on")
            {
                // The handlers ignore their arguments, so nulls act as a button press.
                recordBtn_Click(null, null);
            }
            if ((this.slowMotionBtn.Tag as string) == "on")
            {
                slowMotionBtn_Click(null, null);
            }
        }

        private void hideMainFunctionSelection()
        {
            if (showMainFuncBtn.Tag.ToString() == "on")
            {
                showMainFuncBtn_Click(null, null);
            }
        }
        #endregion

        #region scan code
        private void qrcodeBtn_Click(object sender, RoutedEventArgs e)
        {
            if (qrcodeBtn.Tag.ToString() == "off")
            {
                qrcodeBtn.Tag = "on";
                // The flag is reset so a new scan session is not blocked by an earlier one.
                isScanningCode = false;
                scanCodeTimer = new DispatcherTimer();
                scanCodeTimer.Interval = TimeSpan.FromMilliseconds(500);
                scanCodeTimer.Tick += ScanCodeTimer_Tick;
                scanCodeTimer.Start();
            }
            else
            {
                qrcodeBtn.Tag = "off";
                if (scanCodeTimer != null)
                {
                    scanCodeTimer.Stop();
                    // The timer is discarded, and the next start creates a fresh one with a single
                    // Tick handler.
                    scanCodeTimer = null;
                }
            }
            refreshScanCodeUI();
        }

        /// <summary>
        /// Reads the code in the visible picture: QR codes with ZXing, barcodes found first by ICBarcodeDetection.
        /// </summary>
        private async void ScanCodeTimer_Tick(object sender, EventArgs e)
        {
            // Ticks come every 500 ms. While a decode is still running, the tick is skipped
            // instead of starting a second one.
            if (isScanningCode)
            {
                return;
            }
            Bitmap bmp = getEyeVisibleBitmap();
            if (bmp == null)
            {
                return;
            }
            isScanningCode = true;
            // The scan type is read before the await, so switching type during a scan does not
            // affect the running decode.
            string scanType = now_scanCodeType;
            string result = string.Empty;
            try
            {
                result = await Task.Run(() =>
                {
                    string code;
                    if (scanType == "barcode")
                    {
                        ICBarcodeDetection.ScanBarcode(bmp, out code);
                    }
                    else
                    {
                        ICDecodeBarcode.BarcodeDecode(bmp, true, out code);
                    }
                    bmp.Dispose();
                    return code;
                });
            }
            catch (Exception)
            {
            }
            // The flag is cleared after the await even when decoding throws, since the exception
            // is swallowed above.
            isScanningCode = false;

            // The Tag check covers the case where the user turned scanning off during the await.
            // Clicking the button turns scanning off, so a scan ends at its first result.
            if (!string.IsNullOrEmpty(result) && qrcodeBtn.Tag.ToString() == "on")
            {
                qrcodeBtn_Click(null, null);
                showInfoStr(result, 0);
            }
        }

        private void refreshScanCodeUI()
        {
            // Any type other than "barcode" counts as QR.
            bool isQRCode = now_scanCodeType != "barcode";
            setButtonImage(qrcodeBtn, qrcodeBtn.Tag.ToString() == "on" ? qrcodeScan_on : qrcodeScan_off);
            setButtonImage(scanCodeType_qr_Btn, isQRCode ? qrcodeBtn_on : qrcodeBtn_off);
            setButtonImage(scanCodeType_bar_Btn, isQRCode ? barcodeBtn_off : barcodeBtn_on);
            if (currFunc == "qrcode")
            {
                qrCodeMask.Visibility = isQRCode ? Visibility.Visible : Visibility.Collapsed;
                // The mask is resized to the current container size.
                qrCodeMask.maskRefresh(container.ActualWidth, container.ActualHeight);
            }
        }

        /// <summary>
        /// Sets the picture of a function button whose content is an Image.
        /// </summary>
        private void setButtonImage(Button btn, ImageSource img)
        {
            // Buttons whose content is not an Image are left unchanged.
            if (btn.Content is System.Windows.Controls.Image)
            {
                (btn.Content as System.Windows.Controls.Image).Source = img;
            }
        }

        private void scanCodeType_qr_Btn_Click(object sender, RoutedEventArgs e)
        {
            now_scanCodeType = "qrcode";
            refreshScanCodeUI();
        }

        private void scanCodeType_bar_Btn_Click(object sender, RoutedEventArgs e)
        {
            now_scanCodeType = "barcode";
            refreshScanCodeUI();
        }
        #endregion

        #region scan document
        /// <summary>
        /// "on": the corners are placed by hand (the detection stops); "off": they follow the detected document.
        /// </summary>
        private void scanDocControlBtn_Click(object sender, RoutedEventArgs e)
        {
            if (scanDocControlBtn.Tag.ToString() == "off")
            {
                scanDocControlBtn.Tag = "on";
                setButtonImage(scanDocControlBtn, scanDocControl_on);
                ToolTipService.SetToolTip(scanDocControlBtn, Application.Current.Resources["lang_AutoCrop"].ToString());
                System.Windows.Automation.AutomationProperties.SetName(scanDocControlBtn, Application.Current.Resources["lang_AutoCrop"].ToString());
                // Detection is stopped so it cannot move the hand-placed corners.
                if (scanDocTimer != null)
                {
                    scanDocTimer.Stop();
                }
                if (scanPanelCanvas.Visibility != Visibility.Visible)
                {
                    // The first manual corners sit at a quarter and three quarters of the
                    // container. For 800 x 600 they are (200,150), (600,150), (600,450) and
                    // (200,450). They are placed only when the canvas is not already shown, so
                    // earlier corners are kept.
                    double w = outerContainer.ActualWidth;
                    double h = outerContainer.ActualHeight;
                    scanPanelCanvas.Width = w;
                    scanPanelCanvas.Height = h;
                    Canvas.SetLeft(scanLeftTopThumb, w / 4);
                    Canvas.SetTop(scanLeftTopThumb, h / 4);
                    Canvas.SetLeft(scanRightTopThumb, w * 3 / 4);
                    Canvas.SetTop(scanRightTopThumb, h / 4);
                    Canvas.SetLeft(scanRightDownThumb, w * 3 / 4);
                    Canvas.SetTop(scanRightDownThumb, h * 3 / 4);
                    Canvas.SetLeft(scanLeftDownThumb, w / 4);
                    Canvas.SetTop(scanLeftDownThumb, h * 3 / 4);
                    scanPanelCanvas.Visibility = Visibility.Visible;
                    refreshScanDocRegion();
                }
                disableBtnMask.Visibility = Visibility.Collapsed;
                scanLeftTopThumb.Visibility = Visibility.Visible;
                scanRightTopThumb.Visibility = Visibility.Visible;
                scanRightDownThumb.Visibility = Visibility.Visible;
                scanLeftDownThumb.Visibility = Visibility.Visible;
            }
            else
            {
                scanDocControlBtn.Tag = "off";
                setButtonImage(scanDocControlBtn, scanDocControl_off);
                ToolTipService.SetToolTip(scanDocControlBtn, Application.Current.Resources["lang_ManualSelect"].ToString());
                System.Windows.Automation.AutomationProperties.SetName(scanDocControlBtn, Application.Current.Resources["lang_ManualSelect"].ToString());
                scanLeftTopThumb.Visibility = Visibility.Collapsed;
                scanRightTopThumb.Visibility = Visibility.Collapsed;
                scanRightDownThumb.Visibility = Visibility.Collapsed;
                scanLeftDownThumb.Visibility = Visibility.Collapsed;
                if (scanDocTimer != null)
                {
                    scanDocTimer.Start();
                }
            }
        }

        /// <summary>
        /// A corner dragged by hand.
        /// </summary>
        private void scanThumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            UIElement thumb = sender as UIElement;
            // Corners are clamped to the canvas, from 0 to its width and height.
            Canvas.SetLeft(thumb, Math.Max(0, Math.Min(scanPanelCanvas.Width, Canvas.GetLeft(thumb) + e.HorizontalChange)));
            Canvas.SetTop(thumb, Math.Max(0, Math.Min(scanPanelCanvas.Height, Canvas.GetTop(thumb) + e.VerticalChange)));
            refreshScanDocRegion();
        }

        private void scanDocSaveRatioBtn_Click(object sender, RoutedEventArgs e)
        {
            scanRatioSelection.Visibility = scanRatioSelection.Visibility == Visibility.Visible ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ScanDocRatioChange(string ratio)
        {
            if (scanPanelCanvas.Visibility == Visibility.Visible)
            {
                refreshScanDocRegion();
            }
        }
        #endregion

        #region PIP
        private void PipFuncBtn_Click(object sender, RoutedEventArgs e)
        {
            if (pipSelection.Visibility == Visibility.Visible)
            {
                pipSelection.Visibility = Visibility.Collapsed;
                isPipShow = false;
                pipFuncBtn.IsAction = false;
                if (nowPipCamera != null)
                {
                    // Unregistering stops the capture thread from calling update_pipImage after
                    // the PIP is closed.
                    ICCameraStreamProxy.sharedProxy.removeStreamObserver(nowPipCamera, update_pipImage);
                    nowPipCamera = null;
                }
            }
            else
            {
                if (cameraSelection.cameraList.Items.Count == 0)
                {
                    return;
                }
                pipSelection.Visibility = Visibility.Visible;
                isPipShow = true;
                pipFuncBtn.IsAction = true;
                refreshPIP_position();
                ComboBox pipCameraList = pipSelection.getCameraList();
                // The PIP list is filled from the main camera list only while it is empty.
                if (pipCameraList.Items.Count == 0)
                {
                    foreach (object camera in cameraSelection.cameraList.Items)
                    {
                        pipCameraList.Items.Add(camera);
                    }
                }
                if (pipCameraList.SelectedIndex < 0 && pipCameraList.Items.Count > 0)
                {
                    pipCameraList.SelectedIndex = 0;
                }
                // The handler is removed before being added so that reopening the PIP never
                // subscribes it twice.
                pipSelection.getCameraList().SelectionChanged -= pipCameraList_SelectionChanged;
                pipSelection.getCameraList().SelectionChanged += pipCameraList_SelectionChanged;
                pipCameraChange();
            }
        }

        private void pipCameraList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            pipCameraChange();
        }

        /// <summary>
        /// Shows in the PIP the camera chosen in its list.
        /// </summary>
        private void pipCameraChange()
        {
            ICCamera camera = pipSelection.getCameraList().SelectedItem as ICCamera;
            // The old camera's observer is removed before the new one is added, so at most one
            // camera feeds the PIP.
            if (nowPipCamera != null)
            {
                ICCameraStreamProxy.sharedProxy.removeStreamObserver(nowPipCamera, update_pipImage);
            }
            nowPipCamera = camera;
            if (camera != null && pipSelection.Visibility == Visibility.Visible)
            {
                ICCameraStreamProxy.sharedProxy.addStreamObserver(camera, update_pipImage, true);
            }
        }

        /// <summary>
        /// Stream observer of the PIP camera (capture thread): the frame goes into the PIP's picture.
        /// </summary>
        private void update_pipImage(ICCamera camera, IntPtr pBitmap, int camImgSrcSize, int frameVideoWidth = 0, int frameVideoHeight = 0)
        {
            // The frame is read as 4 bytes a pixel, so a buffer smaller than width * height * 4 is
            // dropped before the pointer is touched. For example, 640 x 480 needs at least
            // 1,228,800 bytes.
            if (frameVideoWidth <= 0 || frameVideoHeight <= 0 || camImgSrcSize < 4 * frameVideoWidth * frameVideoHeight)
            {
                return;
            }
            this.Dispatcher.Invoke(new Action(() =>
            {
                lock (pipImageUpdateLockObj)
                {
                    // The PIP camera may have been switched while this frame waited for the UI
                    // thread, so frames from a camera that is no longer chosen are dropped.
                    if (camera != nowPipCamera)
                    {
                        return;
                    }
                    // The bitmap is reallocated only when the frame size changes; otherwise the
                    // same bitmap is overwritten in place.
                    if (pipImage == null || pipImage.PixelWidth != frameVideoWidth || pipImage.PixelHeight != frameVideoHeight)
                    {
                        pipImage = new WriteableBitmap(frameVideoWidth, frameVideoHeight, 96, 96, PixelFormats.Pbgra32, null);
                    }
                    // Source row y is written to row height - 1 - y, and each row is 4 * width
                    // bytes. For a 640-wide frame, source row 0 starts at byte 0 and lands on the
                    // last row; row 1 starts at byte 2,560.
                    for (int y = 0; y < frameVideoHeight; y++) // frames come bottom-up
                        pipImage.WritePixels(new Int32Rect(0, frameVideoHeight - 1 - y, frameVideoWidth, 1), pBitmap + y * 4 * frameVideoWidth, 4 * frameVideoWidth, 4 * frameVideoWidth);
                    pipSelection.setCurrImage(pipImage);
                }
            }));
        }

        /// <summary>
        /// Keeps the PIP at the bottom right of the visible picture, 10 px from its edges.
        /// </summary>
        private void refreshPIP_position()
        {
            double right = 10;
            double bottom = 10;
            if (container.Clip != null)
            {
                Rect visible = container.Clip.Bounds;
                // With a clip, the gap between the visible area and the outer container is added,
                // so the PIP stays inside the visible picture.
                right += Math.Max(0, outerContainer.ActualWidth - visible.Right);
                bottom += Math.Max(0, outerContainer.ActualHeight - visible.Bottom);
            }
            pipSelection.Margin = new Thickness(0, 0, right, bottom);
        }
        #endregion

        #region super resolution
        /// <summary>
        /// Runs SuperResolution (x superResolutionScale) on the visible picture and shows the result over it.
        /// </summary>
        private async void RefreshSuperResolutionTimer_Tick(object sender, EventArgs e)
        {
            // The flag keeps ticks from overlapping while an inference is still running. It is
            // cleared in finally, so a failed run does not block the next ones.
            if (isDoingRefreshSuperResolutionTimer_Tick)
            {
                return;
            }
            isDoingRefreshSuperResolutionTimer_Tick = true;
            Bitmap bmp = null;
            try
            {
                bmp = getEyeVisibleBitmap();
                if (bmp != null)
                {
                    if (superResolution == null)
                    {
                        // The model is loaded on the first tick that has a picture and reused
                        // afterwards.
                        superResolution = new com.dormetro.windows.SuperResolution.SuperResolution(superResolutionModelPath);
                    }
                    // The output size is the picture size times superResolutionScale on each side.
                    int width = bmp.Width * superResolutionScale;
                    int height = bmp.Height * superResolutionScale;
                    Bitmap source = bmp;
                    byte[] result = await Task.Run(() => superResolution.Inference(source));
                    // The timer being null means super resolution was turned off during the await,
                    // so the late result is not shown. The length must be exactly 4 bytes a pixel
                    // of the scaled size. For example, 640 x 480 at x2 gives 1280 x 960 x 4 =
                    // 4,915,200 bytes.
                    if (refreshSuperResolutionTimer != null && result != null && result.Length == width * height * 4)
                    {
                        superResolutionImage.Source = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, result, width * 4);
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // bmp is disposed only after the awaited inference has finished with it.
                bmp?.Dispose();
                isDoingRefreshSuperResolutionTimer_Tick = false;
            }
        }
        #endregion

        #region drawing pen
        private void setInkPen()
        {
            penSettingSelection.changeColor = (color, thickness) =>
            {
                inkCanvas.DefaultDrawingAttributes.Color = color;
                inkCanvas.DefaultDrawingAttributes.Width = thickness;
                inkCanvas.DefaultDrawingAttributes.Height = thickness;
            };
            inkCanvas.DefaultDrawingAttributes.Color = penSettingSelection.getPenColor();
            inkCanvas.DefaultDrawingAttributes.Width = penSettingSelection.getPenSize();
            inkCanvas.DefaultDrawingAttributes.Height = penSettingSelection.getPenSize();
            inkCanvas.EditingMode = InkCanvasEditingMode.Ink;
        }

        private void setInkPenEraser()
        {
            eraserSettingSelection.changeSize = (thickness) =>
            {
                inkCanvas.EraserShape = new EllipseStylusShape(thickness, thickness);
                if (inkCanvas.EditingMode == InkCanvasEditingMode.EraseByPoint)
                {
                    // The InkCanvas applies EraserShape when the editing mode changes, so the mode
                    // is switched away and back to make the new size take effect.
                    inkCanvas.EditingMode = InkCanvasEditingMode.None;
                    inkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
                }
            };
            eraserSettingSelection.clearAll = () =>
            {
                inkCanvas.Strokes.Clear();
            };
            inkCanvas.EraserShape = new EllipseStylusShape(eraserSettingSelection.getPenSize(), eraserSettingSelection.getPenSize());
            inkCanvas.EditingMode = InkCanvasEditingMode.EraseByPoint;
        }
        #endregion

        #region stop motion
        /// <summary>
        /// Takes one stop-motion frame; the last one stays over the video as the onion skin.
        /// </summary>
        private void stopMotionBtn_Click(object sender, RoutedEventArgs e)
        {
            if (nowUsingCamera == null)
            {
                return;
            }
            // The recording size is read from the camera only for the first frame of a set.
            if (stopMotion_used_img.Count == 0)
            {
                Dictionary<ICCamera.FormatKey, object> cameraFormat;
                nowUsingCamera.getFormat(out cameraFormat);
                recWidth = Convert.ToInt32(cameraFormat[ICCamera.FormatKey.Width]);
                recHeight = Convert.ToInt32(cameraFormat[ICCamera.FormatKey.Height]);
            }
            WriteableBitmap frame = getEyeVisibleBitmapForVideo();
            if (frame == null)
            {
                return;
            }
            // getEyeVisibleBitmapForVideo gives the rows bottom-up, for the video
            WriteableBitmap picture = frame.Flip(WriteableBitmapExtensions.FlipMode.Vertical);
            // The picture kept for the onion skin and the export is upright.
            stopMotion_used_img.Add(picture);
            stopMotionTransparentImage.Source = picture;
            stopMotionMakingBtn.Opacity = 1;
        }

        private void stopMotionMakingBtn_Click(object sender, RoutedEventArgs e)
        {
            if (stopMotion_used_img.Count > 0)
            {
                exportStopMotionDialog.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// ExportStopMotionDialog: "export" writes the frames taken as a video at the dialog's frame rate and bitrate.
        /// </summary>
        private void exportFuncClick(string funcName)
        {
            if (funcName != "export" || stopMotion_used_img.Count == 0)
            {
                return;
            }
            int fps = exportStopMotionDialog.getFPSSetting();
            if (fps <= 0)
            {
                return;
            }
            int width = (stopMotion_used_img[0] as WriteableBitmap).PixelWidth;
            int height = (stopMotion_used_img[0] as WriteableBitmap).PixelHeight;
            // Above 4,194,304 pixels the export is .wmv, otherwise .mp4. For example, 3840 x 2160
            // = 8,294,400 pixels gives .wmv, and 1920 x 1080 = 2,073,600 gives .mp4.
            string videoExt = width * height > 4194304 ? ".wmv" : ".mp4";
            string videoFileName = chooseSavePath(videoExt);
            if (videoFileName == "")
            {
                return;
            }

            VideoGenerator stopMotionGenerator = new VideoGenerator(width, height, fps, getVideoRecordingRate(width, height, exportStopMotionDialog.getStopmotionBitrateOption()));
            stopMotionGenerator.isLive = false;
            stopMotionGenerator.recordMsgDictionary = new Dictionary<VideoGenerator.image2videoSourceType, int>();
            stopMotionGenerator.recordMsgDictionary.Add(VideoGenerator.image2videoSourceType.Camera, fps);
            stopMotionGenerator.setAudioWork(false);
            stopMotionGenerator.InitializSinkWriter_thread(videoFileName);
            foreach (WriteableBitmap picture in stopMotion_used_img)
            {
                // The first frame fixes the video size, and frames of any other size are skipped
                // rather than written.
                if (picture.PixelWidth == width && picture.PixelHeight == height)
                {
                    // the video takes the rows bottom-up
                    WriteableBitmap frame = picture.Flip(WriteableBitmapExtensions.FlipMode.Vertical);
                    // Frame duration is given in 100 ns units, so 10,000,000 / fps. At 12 fps each
                    // frame lasts 833,333 units, about 83 ms.
                    stopMotionGenerator.WriteFrame(frame.BackBuffer, 10000000L / fps, true);
                }
            }
            stopMotionGenerator.FinalizeSinkWriter();

            // After export the taken frames are discarded, the onion skin is cleared and the make
            // button dims. The next frame taken starts a new set.
            stopMotion_used_img.Clear();
            stopMotionTransparentImage.Source = null;
            stopMotionMakingBtn.Opacity = 0.5;
            showInfoStr(videoFileName, 1500);
            FileSavingManager.HandleSaveFile(videoFileName);
        }
        #endregion

        #region text to speech
        /// <summary>
        /// Opens TextToSpeechWindow on the current picture (OCR, then read aloud).
        /// </summary>
        private void textToSpeechBtn_Click(object sender, RoutedEventArgs e)
        {
            Bitmap bmp = getEyeVisibleBitmap();
            if (bmp == null)
            {
                return;
            }
            // Names carry a millisecond timestamp, so quick repeats do not overwrite each other.
            string imagePath = Path.Combine(Path.GetTempPath(), "Visualizer_TextToSpeech_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".jpg");
            try
            {
                saveJPG(bmp, imagePath);
            }
            catch (Exception)
            {
                // If the picture cannot be saved, the window is not opened; bmp is still disposed
                // by finally.
                return;
            }
            finally
            {
                bmp.Dispose();
            }
            TextToSpeechWindow textToSpeechWindow = new TextToSpeechWindow();
            textToSpeechWindow.Show();
            textToSpeechWindow.PrepareOCR(new TessdataManager().OCRLanguage, imagePath);
        }
        #endregion
    }
}
