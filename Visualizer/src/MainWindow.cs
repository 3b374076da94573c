/*
 * Turns the live camera preview into recorded video and handles the recording and drawing toolbar
 * buttons of the main window. slowMotion_record_init reads the camera size, picks the output file
 * and bitrate, creates the VideoGenerator in mf_vg, and starts a one-second recordingTimer and a
 * frame timer. getEyeVisibleBitmapForVideo then rebuilds each frame as the viewer sees it (flip,
 * rotation, zoom, container crop, picture-in-picture), and merge_images_record_addImage stamps it
 * with a duration and writes it to mf_vg. The pause, mute and stop buttons change that same mf_vg
 * and the shared timers, so they only affect the output after initialization has run. Button state
 * is kept as "on"/"off" strings in each control's Tag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Speech.Synthesis;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Ink;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

using MF_VideoRecording;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.Visualizer.BRIVERIA;
using com.dormetro.windows.SuperResolution;
using System.Resources;
using Newtonsoft.Json.Linq;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>



    public partial class MainWindow : Window
    
    {
        /// <summary>
        /// Copies a BitmapSource into a WriteableBitmap by reusing two cached fields, convert_data
        /// and resize_target, which are reallocated only when the size changes. Every call returns
        /// the same resize_target instance when the size is unchanged, so a caller that keeps the
        /// result must copy it before the next call. The stride assumes tightly packed rows: a
        /// 1280-pixel-wide Pbgra32 source (32 bits) gives 1280 × 4 = 5120 bytes per row.
        /// </summary>
        private WriteableBitmap convert_BitmapSource_to_WriteableBitmap(BitmapSource source)
        {
            int pixelSize = source.PixelWidth * (source.Format.BitsPerPixel / 8);

            // The buffer is compared against the full byte count (stride × height), so a source
            // that has the same total size but a different shape still reuses the array.
            if (convert_data == null || convert_data.Length != pixelSize * source.PixelHeight)
            {
                convert_data = new Byte[pixelSize * source.PixelHeight];
            }
            source.CopyPixels(convert_data, pixelSize, 0);

            if (resize_target == null || resize_target.PixelWidth != source.PixelWidth || resize_target.PixelHeight != source.PixelHeight)
            {
                resize_target = new WriteableBitmap(
                source.PixelWidth, source.PixelHeight, source.DpiX, source.DpiY, source.Format, null);
            }

            resize_target.WritePixels(new Int32Rect(0, 0, source.PixelWidth, source.PixelHeight), convert_data, pixelSize, 0);

            return resize_target;
        }

        /// <summary>
        /// Produces one frame that matches the preview as it appears on screen. The steps are: copy
        /// the preview, undo or apply flips, rotate, crop to the zoom region, crop to the
        /// container's aspect ratio, letterbox into recordingFrame, overlay the PIP, flip
        /// vertically, and resize to recWidth × recHeight. Any exception is written to the debug
        /// output and the method returns null, so callers must handle a missing frame.
        /// </summary>
        public WriteableBitmap getEyeVisibleBitmapForVideo()
        {
            try
            {
                // The preview is cloned only when there is no cached bitmap or its size differs
                // from the preview's; otherwise it is blitted into the existing bitmap. The later
                // steps reassign this field to the flipped, rotated or cropped result, so this
                // check compares against whatever the previous call left behind.
                if (writeableBitmapForVideo == null || writeableBitmapForVideo.PixelWidth != previewImage.Source.Width || writeableBitmapForVideo.PixelHeight != previewImage.Source.Height)
                {
                    writeableBitmapForVideo = null;
                    writeableBitmapForVideo = previewImage.Source.Clone() as WriteableBitmap;
                    wholeRect = new Rect(0, 0, writeableBitmapForVideo.PixelWidth, writeableBitmapForVideo.PixelHeight);
                }
                else
                {
                    writeableBitmapForVideo.Blit(wholeRect, previewImage.Source as WriteableBitmap, wholeRect, WriteableBitmapExtensions.BlendMode.Alpha);
                }
                // recordingFrame is the Pbgra32 canvas that the final frame is composed on. It is
                // recreated only when the working bitmap's size changes, and is cleared before
                // each composition further down.
                if (recordingFrame == null || recordingFrame.PixelWidth != writeableBitmapForVideo.PixelWidth || recordingFrame.PixelHeight != writeableBitmapForVideo.PixelHeight)
                {
                    recordingFrame = null;
                    recordingFrame = new WriteableBitmap(writeableBitmapForVideo.PixelWidth, writeableBitmapForVideo.PixelHeight, 96, 96, PixelFormats.Pbgra32, null);
                }

                // Reads the preview's RenderTransform group to learn the on-screen mirror, zoom
                // scale and rotation. If there is no group, the defaults stay in place: scale 1
                // and angle 0.
                System.Windows.Media.TransformGroup tgForVideo = previewImage.RenderTransform as System.Windows.Media.TransformGroup;
                System.Windows.Media.ScaleTransform newScaleTransformForVideo = new System.Windows.Media.ScaleTransform();
                System.Windows.Media.ScaleTransform newScaleTransformForVideo_anti = new System.Windows.Media.ScaleTransform();
                System.Windows.Media.RotateTransform newRotateTransformForVideo = new System.Windows.Media.RotateTransform();
                for (int i = 0; tgForVideo != null && i < tgForVideo.Children.Count; i++)
                {
                    if (tgForVideo.Children[i] is System.Windows.Media.RotateTransform)
                    {
                        newRotateTransformForVideo = tgForVideo.Children[i] as System.Windows.Media.RotateTransform;
                    }
                    if (tgForVideo.Children[i] is System.Windows.Media.ScaleTransform)
                    {
                        // The _anti transform keeps only the mirror sign. A ScaleX of 2 records 1
                        // and a ScaleX of -2 records -1, while a value strictly between -1 and 1
                        // leaves the default of 1, so no flip happens for it.
                        if ((tgForVideo.Children[i] as System.Windows.Media.ScaleTransform).ScaleX >= 1)
                        {
                            newScaleTransformForVideo_anti.ScaleX = 1;
                        }
                        else if ((tgForVideo.Children[i] as System.Windows.Media.ScaleTransform).ScaleX <= -1)
                        {
                            newScaleTransformForVideo_anti.ScaleX = -1;
                        }

                        if ((tgForVideo.Children[i] as System.Windows.Media.ScaleTransform).ScaleY >= 1)
                        {
                            newScaleTransformForVideo_anti.ScaleY = 1;
                        }
                        else if ((tgForVideo.Children[i] as System.Windows.Media.ScaleTransform).ScaleY <= -1)
                        {
                            newScaleTransformForVideo_anti.ScaleY = -1;
                        }
                        // The full signed scale is kept separately, because the arbitrary-angle
                        // rotation below uses its magnitude as a zoom factor.
                        newScaleTransformForVideo.ScaleX = (tgForVideo.Children[i] as System.Windows.Media.ScaleTransform).ScaleX;
                        newScaleTransformForVideo.ScaleY = (tgForVideo.Children[i] as System.Windows.Media.ScaleTransform).ScaleY;
                    }
                }


                // Mirroring is applied in pixels before rotation. This matches the order in which
                // the view shows the image, because a flip followed by a rotation differs from a
                // rotation followed by a flip.
                if (newScaleTransformForVideo_anti.ScaleY == -1)
                {
                    writeableBitmapForVideo = writeableBitmapForVideo.Flip(WriteableBitmapExtensions.FlipMode.Vertical);
                }
                if (newScaleTransformForVideo_anti.ScaleX == -1)
                {
                    writeableBitmapForVideo = writeableBitmapForVideo.Flip(WriteableBitmapExtensions.FlipMode.Horizontal);
                }





                if (newRotateTransformForVideo.Angle != 0)
                {
                    // The angle is truncated to an int before matching, so 90.7 is treated as 90
                    // and goes through the exact pixel rotation.
                    int rotateAngle = (int)(newRotateTransformForVideo.Angle);

                    switch (rotateAngle)
                    {
                        // These angles are handled by the bitmap Rotate extension. Any other
                        // nonzero angle, -90 included, falls to the default branch and is rendered
                        // through a DrawingVisual.
                        case 90:
                        case 270:
                        case 180:
                        case -180:
                            writeableBitmapForVideo = (WriteableBitmap)writeableBitmapForVideo.Rotate((rotateAngle));
                            break;
                        default:

                            // For arbitrary angles, the image is drawn rotated and scaled around
                            // its center inside a clip. The clip is the largest axis-aligned
                            // rectangle that stays filled after rotation, so the cropped result
                            // has no empty corners.
                            DrawingContext drawingContext = drawingVisual.RenderOpen();
                            // The angle passed is (720 − angle) % 360, which keeps it in 0..359
                            // for both signs. For example, 30° becomes 330 and −30° becomes 30.
                            Rect biggestInnerRectAfterRotate = MathAPI.BiggestInnerRectAfterRotate_method2_f(new Rect(0, 0, (float)writeableBitmapForVideo.PixelWidth, (float)writeableBitmapForVideo.PixelHeight), (720 - newRotateTransformForVideo.Angle) % 360);


                            double drawing_stretch_ratio = Math.Abs(newScaleTransformForVideo.ScaleX);

                            double rectW = biggestInnerRectAfterRotate.Width * drawing_stretch_ratio;
                            double rectH = biggestInnerRectAfterRotate.Height * drawing_stretch_ratio;
                            double rectStretch = 1;
                            // When the zoomed inner rect is taller than the image, everything
                            // shrinks to fit. For example, an inner height of 500 at scale 2 gives
                            // rectH = 1000, and against a 720-pixel-high bitmap rectStretch = 720
                            // / 1000 = 0.72, which is applied to both the clip size and the
                            // drawing scale.
                            if (rectH > writeableBitmapForVideo.PixelHeight)
                            {
                                rectStretch = writeableBitmapForVideo.PixelHeight / rectH;
                            }


                            // The clip rectangle is centered in the bitmap, and the same rectangle
                            // is used afterwards for the crop, so the crop matches exactly what
                            // was drawn.
                            Rect center_area = new Rect((writeableBitmapForVideo.PixelWidth - rectW * rectStretch) / 2, (writeableBitmapForVideo.PixelHeight - rectH * rectStretch) / 2, rectW * rectStretch, rectH * rectStretch);
                            drawingContext.PushClip(new System.Windows.Media.RectangleGeometry(center_area));

                            drawingContext.PushTransform(new RotateTransform(newRotateTransformForVideo.Angle) { CenterX = (writeableBitmapForVideo.PixelWidth / 2), CenterY = (writeableBitmapForVideo.PixelHeight / 2) });
                            drawingContext.PushTransform(new ScaleTransform(newScaleTransformForVideo.ScaleX * rectStretch, newScaleTransformForVideo.ScaleY * rectStretch, (writeableBitmapForVideo.PixelWidth / 2), (writeableBitmapForVideo.PixelHeight / 2)));

                            drawingContext.DrawImage(writeableBitmapForVideo, new Rect(0, 0, writeableBitmapForVideo.PixelWidth, writeableBitmapForVideo.PixelHeight));
                            drawingContext.Pop();
                            drawingContext.Close();

                            // The render target is kept between calls and only cleared when the
                            // size matches, which avoids allocating a new RenderTargetBitmap for
                            // each frame.
                            if (rt_Bitmap == null || rt_Bitmap.PixelWidth != writeableBitmapForVideo.PixelWidth || rt_Bitmap.PixelHeight != writeableBitmapForVideo.PixelHeight)
                            {
                                rt_Bitmap = new RenderTargetBitmap(writeableBitmapForVideo.PixelWidth, writeableBitmapForVideo.PixelHeight, 96, 96, PixelFormats.Pbgra32);
                            }
                            else
                            {
                                rt_Bitmap.Clear();
                            }
                            rt_Bitmap.Render(drawingVisual);
                            // The rendered pixels are copied straight into the working bitmap's
                            // back buffer inside Lock/Unlock. The dirty rect covers the whole
                            // image so the bitmap picks up the change.
                            writeableBitmapForVideo.Lock();
                            rt_Bitmap.CopyPixels(new Int32Rect(0, 0, rt_Bitmap.PixelWidth, rt_Bitmap.PixelHeight), writeableBitmapForVideo.BackBuffer, writeableBitmapForVideo.BackBufferStride * writeableBitmapForVideo.PixelHeight, writeableBitmapForVideo.BackBufferStride);
                            writeableBitmapForVideo.AddDirtyRect(new Int32Rect(0, 0, writeableBitmapForVideo.PixelWidth, writeableBitmapForVideo.PixelHeight));
                            writeableBitmapForVideo.Unlock();


                            writeableBitmapForVideo = writeableBitmapForVideo.Crop(center_area);

                            break;
                    }
                }


                // When zoomed, the zoom window's region is mapped from its own coordinates to
                // bitmap pixels by proportion. For example, totals of 200×150 and a region of
                // (50,30,100,75) on a 1280×960 bitmap crop (320,192,640,480).
                if (m_zoomValue != 1)
                {
                    double ori_width = zoomSmallWindow.getTotalW();
                    double ori_height = zoomSmallWindow.getTotalH();
                    Rect region = zoomSmallWindow.getZoomRegion();
                    writeableBitmapForVideo = writeableBitmapForVideo.Crop(new Rect(region.X / ori_width * writeableBitmapForVideo.PixelWidth, region.Y / ori_height * writeableBitmapForVideo.PixelHeight, region.Width / ori_width * writeableBitmapForVideo.PixelWidth, region.Height / ori_height * writeableBitmapForVideo.PixelHeight));
                }

                tgForVideo = null;
                newScaleTransformForVideo_anti = null;
                newRotateTransformForVideo = null;



                // This crops the frame to the container's aspect ratio, so the recording shows
                // only the part of the image that is visible in the window.
                double drawing_scale = 1.0f;
                float container_ratio = (float)outerContainer.ActualWidth / (float)outerContainer.ActualHeight;
                float filter_ratio = (float)writeableBitmapForVideo.PixelWidth / (float)writeableBitmapForVideo.PixelHeight;

                Rect cropRect;

                double cropSideLength_X = 0;
                double cropSideLength_Y = 0;
                // The default scale is width-based. When both ratios are equal, neither branch
                // runs and the bitmap is left uncropped.
                drawing_scale = (double)outerContainer.ActualWidth / (double)writeableBitmapForVideo.PixelWidth;
                // If the container is wider than the image, the top and bottom are trimmed. For
                // example, a 1600×900 container (ratio ≈1.778) and a 1280×960 image keep 1280 ×
                // 720, starting at y = (960 − 720) / 2 = 120. The other branch trims the left and
                // right sides in the same way.
                if (container_ratio > filter_ratio)
                {
                    drawing_scale = (double)outerContainer.ActualWidth / (double)writeableBitmapForVideo.PixelWidth;
                    cropSideLength_X = writeableBitmapForVideo.PixelWidth;
                    cropSideLength_Y = writeableBitmapForVideo.PixelWidth / container_ratio;
                    cropRect = new Rect(0, (writeableBitmapForVideo.PixelHeight - cropSideLength_Y) / 2, cropSideLength_X, cropSideLength_Y);
                    writeableBitmapForVideo = writeableBitmapForVideo.Crop(cropRect);
                }
                else if (container_ratio < filter_ratio)
                {
                    drawing_scale = (double)outerContainer.ActualHeight / (double)writeableBitmapForVideo.PixelHeight;
                    cropSideLength_X = writeableBitmapForVideo.PixelHeight * container_ratio;
                    cropSideLength_Y = writeableBitmapForVideo.PixelHeight;
                    cropRect = new Rect((writeableBitmapForVideo.PixelWidth - cropSideLength_X) / 2, 0, cropSideLength_X, cropSideLength_Y);
                    writeableBitmapForVideo = writeableBitmapForVideo.Crop(cropRect);
                }

                // The cropped view is letterboxed into recordingFrame. It is fitted by height when
                // the frame is relatively wider and by width otherwise, and centered on the other
                // axis, with transparent bars left from the Clear.
                recordingFrame.Clear(Colors.Transparent);
                double rec_ratio = recordingFrame.Width / recordingFrame.Height;
                double ratio2 = writeableBitmapForVideo.Width / writeableBitmapForVideo.Height;
                double stretch = 1;
                Rect rectToCopy;
                if (rec_ratio >= ratio2)
                {
                    
                    stretch = recordingFrame.Height / writeableBitmapForVideo.Height;
                    rectToCopy = new Rect((recordingFrame.Width - writeableBitmapForVideo.Width * stretch) / 2, 0, (writeableBitmapForVideo.Width * stretch), previewImage.Source.Height);
                }
                else
                {
                    stretch = recordingFrame.Width / writeableBitmapForVideo.Width;
                    rectToCopy = new Rect(0, (recordingFrame.Height - writeableBitmapForVideo.Height * stretch) / 2, previewImage.Source.Width, (writeableBitmapForVideo.Height * stretch));
                }
                // The view is resized only when its pixel size differs from the target rectangle.
                // The scale factor comes from widths alone, so the aspect ratio is preserved.
                if (writeableBitmapForVideo.PixelWidth != rectToCopy.Width || writeableBitmapForVideo.PixelHeight != rectToCopy.Height)
                {
                    writeableBitmapForVideo = resize_image(writeableBitmapForVideo, rectToCopy.Width / writeableBitmapForVideo.PixelWidth);
                }
                recordingFrame.Blit(rectToCopy, writeableBitmapForVideo, new Rect(0, 0, writeableBitmapForVideo.Width, writeableBitmapForVideo.Height), WriteableBitmapExtensions.BlendMode.Alpha);

                // While the picture-in-picture panel is visible, its current image is drawn onto
                // the frame. It sits 10 units in from the bottom-right corner of the clipped
                // container, or of the outer container when there is no clip.
                if (this.pipSelection.Visibility == Visibility.Visible)
                {
                    WriteableBitmap pip_bitmap = pipSelection.getCurrImage();

                    double ori_width = 0;
                    double ori_height = 0;
                    if (container.Clip != null)
                    {
                        Rect cliprect = container.Clip.Bounds;
                        ori_width = cliprect.Width;
                        ori_height = cliprect.Height;
                    }
                    else
                    {
                        ori_width = (double)outerContainer.ActualWidth;
                        ori_height = (double)outerContainer.ActualHeight;
                    }

                    double scale_for_bitmap = (double)recordingFrame.PixelHeight / ori_height;
                    scale_for_bitmap = 1 / drawing_scale;
                    // Only this last assignment takes effect. It converts container units to frame
                    // pixels by dividing out the container's display scale and multiplying by the
                    // letterbox stretch.
                    scale_for_bitmap = (1 / drawing_scale) * stretch;
                    Rect PIP = new Rect((ori_width - pipSelection.Width - 10) * scale_for_bitmap, (ori_height - pipSelection.Height - 10) * scale_for_bitmap, pipSelection.Width * scale_for_bitmap, pipSelection.Height * scale_for_bitmap);

                    WriteableBitmap resizebp = pip_bitmap.Resize((int)PIP.Width, (int)PIP.Height, WriteableBitmapExtensions.Interpolation.Bilinear);
                    Rect wholePip = new Rect(0, 0, (double)resizebp.PixelWidth, (double)resizebp.PixelHeight);

                    //adjust the X,Y in rectangle to specific position on input writableBitmap
                    PIP.X += rectToCopy.X;
                    // The PIP position is measured inside the letterboxed area, so the area's
                    // offset within recordingFrame is added.
                    PIP.Y += rectToCopy.Y;

                    recordingFrame.Blit(PIP, resizebp, wholePip, WriteableBitmapExtensions.BlendMode.Alpha);

                    resizebp = null;

                }

                // The composed frame is flipped vertically as the last pixel step, so the writer
                // receives the rows in reversed order. It is then resized to the size read from
                // the camera format when recording began.
                recordingFrame = recordingFrame.Flip(WriteableBitmapExtensions.FlipMode.Vertical);
                if (recordingFrame.PixelWidth != recWidth || recordingFrame.PixelHeight != recHeight)
                {
                    recordingFrame = recordingFrame.Resize(recWidth, recHeight, WriteableBitmapExtensions.Interpolation.Bilinear);
                }

                return recordingFrame;
            }
            catch (Exception e)
            {
                Debug.WriteLine("Exception Source = {0}", e.Source);
                Debug.WriteLine("Exception Message = {0}", e.Message);
                return null;
            }
        }

        /// <summary>
        /// Works out how long the frame should last and passes the frame's back buffer to the video
        /// writer. An explicit imageDuration wins. Otherwise the duration is the wall-clock time
        /// since the previous frame in ticks (100 ns), multiplied by slowMotionRecordFactor. For
        /// example, 33 ms (330,000 ticks) at factor 4 gives 1,320,000 ticks, so playback is four
        /// times slower.
        /// </summary>
        private void merge_images_record_addImage(WriteableBitmap wBitmap, long imageDuration = 0L, bool mustWrite = false)
        {
            long duration;
            if (imageDuration == 0)
            {
                if (this.slowMotionRecordFactor == 1)
                {
                    long tempA = DateTime.Now.Ticks;
                    duration = tempA - preFrameTime;
                    // preFrameTime is advanced on every call, so each duration covers only the gap
                    // since the last written frame. It is seeded in slowMotion_record_init.
                    preFrameTime = tempA;
                }
                else
                {
                    long tempA = DateTime.Now.Ticks;
                    duration = (tempA - preFrameTime) * this.slowMotionRecordFactor;
                    preFrameTime = tempA;
                }
            }
            else
            {
                duration = imageDuration;
            }

            // The drive free-space check runs before every frame write, using the target file name
            // set during initialization.
            checkDriveFreeSpace(20, target_video_name);
            mf_vg.WriteFrame(wBitmap.BackBuffer, duration, mustWrite);
        }

        /// <summary>
        /// Toggles whether audio is recorded. The Tag holds the state, and the tooltip and
        /// automation name describe the action the next click performs. When no recording exists,
        /// only the Tag and icon change, and slowMotion_record_init reads the Tag later to switch
        /// audio off for a new recording.
        /// </summary>
        private void recordMicBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.recordMicBtn.Tag.ToString() == "on")
            {
                this.recordMicBtn.Tag = "off";
                this.recordMicBtnImg.Source = recordMicImg_off;
                if (mf_vg != null)
                {
                    mf_vg.setAudioWork(false);
                }
                System.Windows.Controls.ToolTipService.SetToolTip(this.recordMicBtn, Application.Current.Resources["lang_Unmute"].ToString());
                AutomationProperties.SetName(this.recordMicBtn, Application.Current.Resources["lang_Unmute"].ToString());
            }
            else {
                this.recordMicBtn.Tag = "on";
                this.recordMicBtnImg.Source = recordMicImg_on;
                if (mf_vg != null)
                {
                    mf_vg.setAudioWork(true);
                }
                System.Windows.Controls.ToolTipService.SetToolTip(this.recordMicBtn, Application.Current.Resources["lang_Mute"].ToString());
                AutomationProperties.SetName(this.recordMicBtn, Application.Current.Resources["lang_Mute"].ToString());
            }
        }

        /// <summary>
        /// Pauses or resumes the current recording. On pause, both timers stop, so no frames are
        /// written and the seconds counter holds, and the pause start tick is stored. On resume,
        /// the paused span is added to totalPauseTime before setPause(false) is called, so the
        /// writer receives the accumulated paused time.
        /// </summary>
        private void recordPauseBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.recordPauseBtn.Tag.ToString() == "on")
            {
                this.recordPauseBtn.Tag = "off";
                this.recordPauseBtnImg.Source = recordPauseImg_off;
                if (mf_vg != null)
                {
                    // Building a DateTime from the difference is only a way of carrying the
                    // elapsed tick count. For example, a 5-second pause adds 50,000,000 ticks.
                    DateTime dt = new DateTime(DateTime.Now.Ticks - startPauseTime);
                    totalPauseTime += dt.Ticks;
                    mf_vg.setPause(false, totalPauseTime);
                    recordingTimer.Start();
                    writeVideoFrameTimer.Start();
                }
            }
            else {
                this.recordPauseBtn.Tag = "on";
                this.recordPauseBtnImg.Source = recordPauseImg_on;
                if (mf_vg != null)
                {
                    recordingTimer.Stop();
                    writeVideoFrameTimer.Stop();
                    startPauseTime = DateTime.Now.Ticks;
                    mf_vg.setPause(true, totalPauseTime);
                }
            }
        }
        private void recordSnapshotBtn_Click(object sender, RoutedEventArgs e)
        {
            doSnapShot();
        }

        private void ReCorrectDrawPenBitmapSize_Timer_Tick(object sender, object e)
        {
            if (this.drawingPenBtn.Tag.ToString() == "on")
            {
            }
        }

        /// <summary>
        /// Enters or leaves drawing mode. Entering hides the other menus and function lists, shows
        /// the pen and eraser tools with the inkCanvas, and restores whichever tool's Tag is "on".
        /// Leaving reverses the visibility changes and hides both setting pop-ups.
        /// </summary>
        private void drawingPenBtn_Click(object sender, RoutedEventArgs e)
        {
            if (this.drawingPenBtn.Tag.ToString() == "off")
            {
                hideAllSubWindows();
                menuTool.Visibility = Visibility.Hidden;
                quickMenu.Visibility = Visibility.Hidden;
                focusBtn_single.Visibility = Visibility.Visible;
                setFunctionListVisible(Visibility.Collapsed);
                if (functionList.Visibility == Visibility.Visible)
                {
                    showMainFuncBtn_Click(null, null);
                }
                showMainFuncBtnBorder.Visibility = Visibility.Hidden;
                this.drawingPenBtnImg.Source = drawingPenBtnImg_on;
                this.drawingPenBtn.Tag = "on";
                this.drawingPenSettingBtn.Visibility = Visibility.Visible;
                this.drawingEraserSettingBtn.Visibility = Visibility.Visible;
                drawTool_BG.Visibility = Visibility.Visible;
                this.drawingPenSettingBtnImg_BG.Visibility = Visibility.Hidden;
                this.drawingEraserSettingBtnImg_BG.Visibility = Visibility.Hidden;
                if (this.drawingPenSettingBtn.Tag.ToString() == "on")
                {
                    this.drawingPenSettingBtnImg_BG.Visibility = Visibility.Visible;
                    setInkPen();
                }
                else if (this.drawingEraserSettingBtn.Tag.ToString() == "on")
                {
                    this.drawingEraserSettingBtnImg_BG.Visibility = Visibility.Visible;
                    setInkPenEraser();
                }
                this.inkCanvas.Visibility = Visibility.Visible;

                // Each time drawing is turned on, a new 0.8-second DispatcherTimer is created and
                // stored in the field. The off branch stops whichever timer the field holds at
                // that moment.
                reCorrectDrawPenBitmapSize_Timer = new System.Windows.Threading.DispatcherTimer();
                reCorrectDrawPenBitmapSize_Timer.Tick += new EventHandler(ReCorrectDrawPenBitmapSize_Timer_Tick);
                reCorrectDrawPenBitmapSize_Timer.Interval = TimeSpan.FromSeconds(0.8);
                reCorrectDrawPenBitmapSize_Timer.Start();
            }
            else
            {
                quickMenu.Visibility = Visibility.Visible;
                focusBtn_single.Visibility = Visibility.Hidden;
                setFunctionListVisible(Visibility.Visible);
                this.drawingPenBtnImg.Source = drawingPenBtnImg_off;
                this.drawingPenBtn.Tag = "off";
                this.drawingPenSettingBtn.Visibility = Visibility.Hidden;
                this.drawingEraserSettingBtn.Visibility = Visibility.Hidden;
                this.penSettingSelection.Visibility = Visibility.Hidden;
                this.eraserSettingSelection.Visibility = Visibility.Hidden;
                this.inkCanvas.Visibility = Visibility.Hidden;
                drawTool_BG.Visibility = Visibility.Hidden;

                if (this.reCorrectDrawPenBitmapSize_Timer != null)
                {
                    this.reCorrectDrawPenBitmapSize_Timer.Stop();
                }
            }
        }

        /// <summary>
        /// Clicking the pen while it is already selected toggles its settings pop-up. Clicking it
        /// from the eraser switches the selection and closes both pop-ups. In both cases, setInkPen
        /// applies the pen to the canvas.
        /// </summary>
        private void drawingPenSettingBtn_Click(object sender, RoutedEventArgs e)
        {
            this.drawingPenSettingBtnImg_BG.Visibility = Visibility.Visible;
            this.drawingEraserSettingBtnImg_BG.Visibility = Visibility.Hidden;
            if (this.drawingPenSettingBtn.Tag.ToString() == "on")
            {
                toogleSubMenu(this.penSettingSelection);
            }
            else if (this.drawingPenSettingBtn.Tag.ToString() == "off")
            {
                this.drawingPenSettingBtn.Tag = "on";
                this.drawingEraserSettingBtn.Tag = "off";
                this.penSettingSelection.Visibility = Visibility.Hidden;
                this.eraserSettingSelection.Visibility = Visibility.Hidden;
            }
            setInkPen();
        }

        /// <summary>
        /// This mirrors the pen handler for the eraser, and it also shows the two eraser-circle
        /// cursors before the ink canvas switches to erasing.
        /// </summary>
        private void drawingEraserSettingBtn_Click(object sender, RoutedEventArgs e)
        {
            this.drawingPenSettingBtnImg_BG.Visibility = Visibility.Hidden;
            this.drawingEraserSettingBtnImg_BG.Visibility = Visibility.Visible;
            if (this.drawingEraserSettingBtn.Tag.ToString() == "on")
            {
                toogleSubMenu(this.eraserSettingSelection);
            }
            else if (this.drawingEraserSettingBtn.Tag.ToString() == "off")
            {
                this.drawingPenSettingBtn.Tag = "off";
                this.drawingEraserSettingBtn.Tag = "on";
                this.penSettingSelection.Visibility = Visibility.Hidden;
                this.eraserSettingSelection.Visibility = Visibility.Hidden;
            }
            eraserCircle2.Visibility = eraserCircle.Visibility = Visibility.Visible;
            setInkPenEraser();
        }

        /// <summary>
        /// Starts or stops slow-motion recording. Starting can fail, for example when the file
        /// dialog is cancelled, and then the button stays "off". While recording, resolution and
        /// camera selection are disabled, because the output size is fixed from the camera format
        /// at start.
        /// </summary>
        private void slowMotionBtn_Click(object sender, RoutedEventArgs e)
        {
            hideMainFunctionSelection();
            if ((this.slowMotionBtn.Tag as string) == "off")
            {
                if (!slowMotion_record_init())
                {
                    return;
                }
                this.slowMotionBtn.Tag = "on";
                this.slowMotionBtnImg.Source = funcStop;
                System.Windows.Controls.ToolTipService.SetToolTip(slowMotionBtn, Application.Current.Resources["lang_Stop"].ToString());

                this.resolutionSelection.Visibility = Visibility.Hidden;
                this.menuTool.resolutionMenu.IsEnabled = false;
                this.cameraSelection.cameraPart.IsEnabled = false;
                this.liveBroadcastSnapshotBtn.Visibility = Visibility.Visible;
                this.recordPauseBtn.Visibility = Visibility.Visible;
                this.recordPauseBtn.Margin = new Thickness(90, 30, 0, 0);
                setFunctionListVisible(Visibility.Collapsed);

            }
            else if ((this.slowMotionBtn.Tag as string) == "on")
            {
                this.slowMotionBtn.Tag = "off";
                this.slowMotionBtnImg.Source = funcSlowMotion;
                System.Windows.Controls.ToolTipService.SetToolTip(slowMotionBtn, Application.Current.Resources["lang_SlowMotion"].ToString());

                // Recording is stopped before the file path is shown and handed to
                // FileSavingManager, so those steps see a finished file.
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

        // isSlowMotion false: a normal recording (factor 1, the recording bitrate), started by recordBtn_Click
        private bool slowMotion_record_init(bool isSlowMotion = true)
        {
            // The camera's current width and height become the fixed recording size.
            // getEyeVisibleBitmapForVideo resizes every frame to this size.
            Dictionary<ICCamera.FormatKey, object> cameraFormat;
            nowUsingCamera.getFormat(out cameraFormat);
            recWidth = Convert.ToInt32(cameraFormat[ICCamera.FormatKey.Width]);
            recHeight = Convert.ToInt32(cameraFormat[ICCamera.FormatKey.Height]);
            recordStorageFile = "";
            // The slow-motion factor comes from the configuration string and is parsed as an int.
            // It both multiplies frame durations and divides the encoder frame rate.
            slowMotionRecordFactor = isSlowMotion ? int.Parse(settingPage.getConfigs()["SlowMotionRate"]) : 1;
            string videoFileName = settingPage.getSnapshotName();
            int frameRate, bitrate;
            // An empty snapshot name means the user picks the full path in a save dialog. The
            // dialog starts on the Desktop, is replaced by the last used folder when there is one,
            // and is replaced by the custom path whenever that is set. Cancelling returns false
            // before anything is created.
            if (videoFileName == "")
            {
                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                string customPath = settingPage.getCustomPath();
                if (customPath == "")
                {
                    if (recentFileSavePath != "")
                    {
                        saveFileDialog.InitialDirectory = recentFileSavePath;
                    }
                }
                else
                {
                    saveFileDialog.InitialDirectory = customPath;
                }
                // The default extension depends on whether the pixel count (width × height) is
                // above the fixed threshold: .wmv above it and .mp4 otherwise. The named-file
                // branch below uses the same rule.
                if (recWidth * recHeight > 4194304)
                {
                    saveFileDialog.DefaultExt = ".wmv";
                }
                else
                {
                    saveFileDialog.DefaultExt = ".mp4";
                }
                if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }
                recentFileSavePath = System.IO.Path.GetDirectoryName(saveFileDialog.FileName);
                videoFileName = saveFileDialog.FileName;
            }
            else
            {
                if (recWidth * recHeight > 4194304)
                {
                    videoFileName += ".wmv";
                }
                else
                {
                    videoFileName += ".mp4";
                }
                // With a preset name, the folder is the custom path if one is set, otherwise a
                // folder picker. An empty result aborts initialization.
                string saveFolder = settingPage.getCustomPath();
                if (saveFolder == "")
                {
                    saveFolder = openSelectedFolder();
                    if (saveFolder == "")
                    {
                        return false;
                    }
                }
                videoFileName = saveFolder + "\\" + videoFileName;
            }
            recordStorageFile = videoFileName;
            frameRate = 30;
            bitrate = getVideoRecordingRate(recWidth, recHeight, isSlowMotion ? settingPage.getSlowMotionBitrateOption() : settingPage.getBitrateOption());
            // The encoder frame rate is 30 divided by the factor using integer division. Factor 1
            // gives 30 and factor 4 gives 7, and the same value is registered for the camera
            // source.
            mf_vg = new VideoGenerator(recWidth, recHeight, frameRate / slowMotionRecordFactor, bitrate);
            mf_vg.isLive = false;
            mf_vg.recordMsgDictionary = new Dictionary<VideoGenerator.image2videoSourceType, int>();
            mf_vg.recordMsgDictionary.Add(VideoGenerator.image2videoSourceType.Camera, frameRate / slowMotionRecordFactor);
            target_video_name = videoFileName;
            if (this.recordMicBtn.Tag.ToString() == "off")
            {
                mf_vg.setAudioWork(false);
            }
            // The sink writer is initialized only after the audio setting has been applied, so a
            // muted start takes effect from the first frame.
            mf_vg.InitializSinkWriter_thread(target_video_name);
            preFrameTime = DateTime.Now.Ticks;
            recordingTotalSec = 0;
            // A one-second timer at Send priority drives RecordingTimer_Tick for the elapsed-time
            // count that starts from recordingTotalSec = 0.
            recordingTimer = new DispatcherTimer(DispatcherPriority.Send);
            recordingTimer.Interval = new TimeSpan(0, 0, 1);
            recordingTimer.Tick += new EventHandler(RecordingTimer_Tick);
            recordingTimer.Start();
            // Frames are written on a System.Timers.Timer, which raises Elapsed on a thread-pool
            // thread rather than the UI thread. It uses a 60 ms interval when the measured camera
            // fps is below 13, and 20 ms otherwise.
            writeVideoFrameTimer = new System.Timers.Timer();
            if (now_fps < 13)
            {
                writeVideoFrameTimer.Interval = 60;
            }
            else
            {
                writeVideoFrameTimer.Interval = 20;
            }
            writeVideoFrameTimer.Elapsed += new ElapsedEventHandler(WriteVideoFrameTimer_Tick);
            writeVideoFrameTimer.Start();
            return true;
        }

        /// <summary>
        /// Computes the bitrate as width × height × rate / 1000 for the chosen level, truncated to
        /// int. For example, 1920×1080 at level1 with the default rate 1 gives 2073, and at level2
        /// (3.71) gives 7693. Any other level string returns 5000.
        /// </summary>
        private int getVideoRecordingRate(int widthVal, int heightVal, string levelVal)
        {
            double level1Rate = 1;
            double level2Rate = 3.71;
            double level3Rate = 9.81;
            int bitrate;
            try
            {
                // Registry values under HKLM can override each level's rate. The 32-bit-on-64-bit
                // view is tried first, then the native key. Once either open succeeds, registryKey
                // is reused for the later levels.
                Microsoft.Win32.RegistryKey registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\WOW6432Node\\DORMETRO\\Visualizer", false);
                if (registryKey != null)
                {
                    if (registryKey.GetValue("VideoRecordingRate_level_1") != null)
                    {
                        level1Rate = Convert.ToDouble(registryKey.GetValue("VideoRecordingRate_level_1"));
                    }
                }
                else
                {
                    registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\DORMETRO\\Visualizer", false);
                    if (registryKey != null && registryKey.GetValue("VideoRecordingRate_level_1") != null)
                    {
                        level1Rate = Convert.ToDouble(registryKey.GetValue("VideoRecordingRate_level_1"));
                    }
                }
                if (registryKey != null)
                {
                    if (registryKey.GetValue("VideoRecordingRate_level_2") != null)
                    {
                        level2Rate = Convert.ToDouble(registryKey.GetValue("VideoRecordingRate_level_2"));
                    }
                }
                else
                {
                    registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\DORMETRO\\Visualizer", false);
                    if (registryKey != null && registryKey.GetValue("VideoRecordingRate_level_2") != null)
                    {
                        level2Rate = Convert.ToDouble(registryKey.GetValue("VideoRecordingRate_level_2"));
                    }
                }
                if (registryKey != null)
                {
                    if (registryKey.GetValue("VideoRecordingRate_level_3") != null)
                    {
                        level3Rate = Convert.ToDouble(registryKey.GetValue("VideoRecordingRate_level_3"));
                    }
                }
                else
                {
                    registryKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SOFTWARE\\DORMETRO\\Visualizer", false);
                    if (registryKey != null && registryKey.GetValue("VideoRecordingRate_level_3") != null)
                    {
                        level3Rate = Convert.ToDouble(registryKey.GetValue("VideoRecordingRate_level_3"));
                    }
                }
            }
            catch (Exception)
            {
            }
            bitrate = 5000;
            if (levelVal == "level1")
            {
                bitrate = (int)(widthVal * heightVal * level1Rate / 1000);
            }
            else if (levelVal == "level2")
            {
                bitrate = (int)(widthVal * heightVal * level2Rate / 1000);
            }
            else if (levelVal == "level3")
            {
                bitrate = (int)(widthVal * heightVal * level3Rate / 1000);
            }
            return bitrate;
        }


    }



}
