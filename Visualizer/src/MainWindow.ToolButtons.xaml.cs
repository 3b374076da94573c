/*
 * Handles the main window's tool buttons. It shows and auto-hides an LED intensity popup for
 * cameras that support LED on/off, joins the two split-view panels into one side-by-side JPEG
 * snapshot, resizes the reading aids, toggles super resolution, checks free disk space while
 * recording and opens or closes the function list. The LED path runs from lightBtn_MouseEnter,
 * which positions and wires the popup, through AdjustLedLevl on slider changes, to timerToHide and
 * DispatcherTimer_Tick, which hide the popup after the pointer leaves. One dispatcherTimer field
 * is shared by those handlers, so a new hide request or re-entering the popup cancels any pending
 * hide. Many handlers catch and discard exceptions, so a failure leaves the window as it was
 * instead of propagating.
 */
using System;
using System.Collections;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Collections.Generic;
using com.dormetro.windows.ToolKit;
using com.dormetro.windows.LogKit;
using com.dormetro.windows.CameraKit;
using System.Drawing;
using com.dormetro.windows.CustomControlKit;
using System.Windows.Markup;
using System.Diagnostics;
using Makaretu.Dns;
using System.Web;
using Newtonsoft.Json;
using com.dormetro.windows.SuperResolution;
using PdfSharp.Pdf;
using PdfSharp.Drawing;
using System.Drawing.Imaging;
using Drawing = System.Drawing;
using ZXing;
using Microsoft.Win32;
using com.dormetro.windows.Visualizer.BRIVERIA;
using ICNetCameraIDocCam = com.dormetro.windows.CameraKit.ICCameraWirelessIDocCam;
namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        #region Function Login
        /// <summary>
        /// Shows the LED popup on hover only when the current camera is an ICNetCameraIDocCam that
        /// reports the SupportLedOnOff capability; in every other case the hover does nothing.
        /// </summary>
        private void lightBtn_MouseEnter(object sender, MouseEventArgs e)
        {
            if (nowUsingCamera != null)
            {
                ///for LED level in IC200
                if (nowUsingCamera is ICNetCameraIDocCam)
                {
                    if ((nowUsingCamera as ICNetCameraIDocCam).hasCapability(ICCamera.Capability.SupportLedOnOff))
                    {
                        // The zero initial values are overwritten by the three getLedRange calls,
                        // which fill max, min and default through out parameters.
                        short maxValue = 0, minValue = 0, defaultValue = 0;
                        (nowUsingCamera as ICNetCameraIDocCam).getLedRange(out maxValue, ICNetCameraIDocCam.PropertyValueType.MAX);
                        (nowUsingCamera as ICNetCameraIDocCam).getLedRange(out minValue, ICNetCameraIDocCam.PropertyValueType.MIN);
                        (nowUsingCamera as ICNetCameraIDocCam).getLedRange(out defaultValue, ICNetCameraIDocCam.PropertyValueType.DEF);
                        // The slider is reset to the camera's default value on every hover, not to
                        // the last level chosen.
                        ledIntensitySelection.setMaxMinCur(maxValue, minValue, defaultValue);
                        ledIntensitySelection.Visibility = Visibility.Visible;
                        // Places the popup 3 units past the tool menu's rendered width; for
                        // example, a menu 60 wide puts the popup at x = 63.
                        double left = menuTool.ActualWidth + 3;
                        Canvas.SetLeft(ledIntensitySelection, left);
                        // Converts the light menu item's top-left corner into menuTool
                        // coordinates, so the popup's top follows where that item sits, shifted 70
                        // down.
                        System.Windows.Point menuPT = menuTool.lightMenu.TranslatePoint(new System.Windows.Point(0,0), menuTool);
                        Canvas.SetTop(ledIntensitySelection, menuPT.Y + 70);

                        // Slider changes are routed to AdjustLedLevl, replacing whatever delegate
                        // an earlier hover set.
                        ledIntensitySelection.lightAction = new LedIntensityUserControl.delelightAction(AdjustLedLevl);
                        // This method runs on every hover, so the handlers are removed before
                        // being added to keep one subscription each; otherwise each hover would
                        // add another pair and a single leave would start the hide logic several
                        // times.
                        ledIntensitySelection.MouseEnter -= new MouseEventHandler(LedIntensitySelection_MouseEnter);
                        ledIntensitySelection.MouseLeave -= new MouseEventHandler(LedIntensitySelection_MouseLeave);
                        ledIntensitySelection.MouseEnter += new MouseEventHandler(LedIntensitySelection_MouseEnter);
                        ledIntensitySelection.MouseLeave += new MouseEventHandler(LedIntensitySelection_MouseLeave);
                    }
                }
            }
        }

        /// <summary>
        /// Re-checks the camera type at call time, so a level is sent only while a matching camera
        /// is in use.
        /// </summary>
        private void AdjustLedLevl(int ledLevel)
        {
            if (nowUsingCamera != null)
            {
                ///for LED level in IC200
                if (nowUsingCamera is ICNetCameraIDocCam)
                {
                    (nowUsingCamera as ICNetCameraIDocCam).setLedLevel(ledLevel);
                }
            }
        }

      
         private void LedIntensitySelection_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the popup schedules it to hide after 3000 ms.
            timerToHide(sender, 3*1000);
        }

        private void LedIntensitySelection_MouseEnter(object sender, MouseEventArgs e)
        {
           
            // Re-entering the popup cancels the pending hide, so it stays open while the pointer
            // is over it.
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
                dispatcherTimer = null;
            }
           
        }
        #region timerToHide function
        /// <summary>
        /// Replaces any running hide timer with a new one whose Tag carries the element to hide, so
        /// only the latest request can hide anything.
        /// </summary>
        private void timerToHide(object userControl, int milliSec)
        {
            if (dispatcherTimer != null)
            {
                dispatcherTimer.Stop();
                dispatcherTimer = null;
            }
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
            dispatcherTimer.Tag = userControl;
            // This TimeSpan constructor takes days, hours, minutes, seconds and milliseconds, so a
            // milliSec of 3000 gives three seconds.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, milliSec);
            dispatcherTimer.Start();
        }

        /// <summary>
        /// Hides the element stored in the timer's Tag and ignores tags that are not UIElements;
        /// the timer is left running and is stopped only by timerToHide or
        /// LedIntensitySelection_MouseEnter.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                if ((sender as DispatcherTimer).Tag is UIElement)
                {
                    ((sender as DispatcherTimer).Tag as UIElement).Visibility = Visibility.Hidden;
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #endregion

        private void snapshotHdBtn_Click(object sender, RoutedEventArgs e)
        {
            // Shares the normal snapshot handler and passes it a null sender and null args.
            snapshotBtn_Click(null, null);
        }


        /// <summary>
        /// Captures what each split panel currently shows, draws them into the left and right
        /// halves of one image, and saves it as a JPEG.
        /// </summary>
        private void split_snapshotBtn_Click(object sender, RoutedEventArgs e)
        {
            Bitmap left = splitWindowControl_left.getEyeVisibleBitmap();
            Bitmap right = splitWindowControl_right.getEyeVisibleBitmap();

            //Snapshot size determine by bight
            int leftvisiblePx = left.Width * left.Height;
            int rightvisiblePx = right.Width * right.Height;

            int snapShotWidth = 0;
            int snapShotHeight = 0;

            // The canvas is twice as wide as the panel with more visible pixels and exactly as
            // tall; for example, left 800x600 (480000) against right 640x480 (307200) gives
            // 1600x600, and ties go to the right panel.
            if (leftvisiblePx > rightvisiblePx)
            {
                snapShotWidth = left.Width * 2;
                snapShotHeight = left.Height;
            }
            else
            {
                snapShotWidth = right.Width * 2;
                snapShotHeight = right.Height;
            }

            Bitmap nbmp = new Bitmap(snapShotWidth, snapShotHeight);

            try
            {
                // The shutter sound plays only when the setting is exactly the string "True";
                // sound failures are ignored so the save still goes ahead.
                if (settingPage.getConfigs()["SoundEffectSnapshot"] == "True")
                {
                    try
                    {
                        PlaySound.playSound("shutter");
                    }
                    catch (Exception ex) // not thing
                    {
                    }
                }

                string snapshotPath = settingPage.getSnapshotName();
                // An empty snapshot name means the user picks the file in a dialog; otherwise the
                // generated name is saved into a folder.
                if (snapshotPath == "") /// select path and save manually
                {
                    System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
                    dialog.InitialDirectory = System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
                    string customPath = settingPage.getCustomPath();
                    // The dialog's starting folder is the custom path if set, else the last folder
                    // used, else the desktop.
                    if (customPath == "")
                    {
                        if (recentFileSavePath != "")
                        {
                            dialog.InitialDirectory = recentFileSavePath;
                        }
                    }
                    else/// default path is custom path
                    {
                        dialog.InitialDirectory = customPath;
                    }
                    dialog.DefaultExt = ".jpg";
                    dialog.Filter = "JPEG Image|*.jpg";
                    // Cancelling the dialog ends the handler without drawing or saving anything.
                    if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                    {
                        return;
                    }
                    // Remembers the chosen folder so the next dialog opens there.
                    recentFileSavePath = System.IO.Path.GetDirectoryName(dialog.FileName);
                    snapshotPath = dialog.FileName;


                }
                else/// select folder path and save in default name
                {
                    /// first check common path, then create random path
                    snapshotPath += ".jpg";

                    // With no custom path the user selects a folder through openSelectedFolder,
                    // and an empty result aborts the save.
                    string uploadPath = settingPage.getCustomPath();
                    if (uploadPath == "") //auto random create up a storred folder for take picture
                    {
                        uploadPath = openSelectedFolder();
                        if (uploadPath == "")
                            return;
                    }

                    // For example, folder C:\Shots and name img001 give C:\Shots\img001.jpg.
                    snapshotPath = uploadPath + "\\" + snapshotPath;


                }

                /// make image
                using (Graphics g = Graphics.FromImage(nbmp))
                {
                    g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;

                    /// second layup
                    g.DrawImage(left, new Drawing.Rectangle(0, 0, nbmp.Width / 2, nbmp.Height), 0, 0, left.Width, left.Height, GraphicsUnit.Pixel);
                    // Each panel is scaled to fill its half of the canvas whatever its own size,
                    // so the smaller panel is stretched to the larger one's height.
                    g.DrawImage(right, new Drawing.Rectangle(nbmp.Width / 2, 0, nbmp.Width / 2, nbmp.Height), 0, 0, right.Width, right.Height, GraphicsUnit.Pixel);
                    g.Flush();
                }

                // After writing the file, the path is shown for 1500 ms and handed to
                // FileSavingManager.
                saveJPG(nbmp, snapshotPath);
                showInfoStr(snapshotPath, 1500);
                #region BRIVERIA PA Guard
                FileSavingManager.HandleSaveFile(snapshotPath);
                #endregion
            }
            catch (Exception ex)
            {
                /// ignore this
            }
        }
        
        /// <summary>
        /// 按下Hamburger
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menuHamburger_Click(object sender, RoutedEventArgs e)
        {
            // The hamburger button only toggles the tool menu's visibility.
            toogleSubMenu(menuTool);
        }

        /// <summary>
        /// 按下menu html
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void KoreaLogoButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens a fixed web address in the default browser through the shell; any launch
                // failure is ignored.
                System.Diagnostics.Process.Start("http://www.partner-site.example");
            }
            catch
            {
            }
        }

        /// <summary>
        /// titlebar new window
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void NewWindowButton_Click(object sender, RoutedEventArgs e)
        {
            do_titleBarBtnClick("newWindow");
        }

        /// <summary>
        /// Maps a toolbar button to its function key string by reference comparison, returning an
        /// empty string for any button not listed.
        /// </summary>
        private string getFuncName(Button btn)
        {
            if (btn == snapshotBtn) { return "snap"; }
            else if (btn == recordBtn) { return "record"; }
            else if (btn == liveBroadcastBtn) { return "liveBroadcast"; }
            else if (btn == timeLapseBtn) { return "timeLapse"; }
            else if (btn == slowMotionBtn) { return "slowMotion"; }
            else if (btn == stopMotionBtn) { return "stopMotion"; }
            else if (btn == qrcodeBtn) { return "qrcode"; }
            else if (btn == scanDocBtn) { return "scanDoc"; }
            else if (btn == textToSpeechBtn) { return "textToSpeech"; }
            else if (btn == magnifierBtn) { return "magnifier"; }
            else return "";
        }

        private void split_snapshotModeBtn_Click(object sender, RoutedEventArgs e)
        {
            // IsAction is flipped first, and the new state picks the function: on selects
            // splitSnapshot, off returns to snap.
            split_snapshotModeBtn.IsAction = !split_snapshotModeBtn.IsAction;
            if (split_snapshotModeBtn.IsAction)
            {
                FuncChange("splitSnapshot");
            }
            else
            {
                FuncChange("snap");
            }

        }

        /// <summary>
        /// Each click swaps the Tag and icon between the two mask colors, then showReadingLine
        /// redraws with the new state; a Tag with any other value does nothing.
        /// </summary>
        private void maskingBtn_Click(object sender, RoutedEventArgs e)
        {
            if (maskingBtn.Tag.ToString() == "black")
            {
                maskingBtnImg.Source = maskingBlack_img;
                maskingBtn.Tag = "yellow";
                showReadingLine(null, null);
            }
            else if (maskingBtn.Tag.ToString() == "yellow")
            {
                maskingBtnImg.Source = maskingYellow_img;
                maskingBtn.Tag = "black";
                showReadingLine(null, null);
            }

        }

        /// <summary>
        /// Acts on whichever aid is visible; for the mask it lowers maskingToolHeight_parameter by
        /// 4 while it is at least 8, so starting at 16 it goes 12, 8, 4 and then stays.
        /// </summary>
        private void biggerMaskingBtnn_Click(object sender, RoutedEventArgs e)
        {
            if (readingAidMask.Visibility == Visibility.Visible)
            {
                try
                {
                    if (maskingToolHeight_parameter >= 8)
                    {
                        maskingToolHeight_parameter -= 4;
                    }
                    refreshReadingAidMask();
                }
                catch (Exception ex)
                {

                }
            }

            if (readingLineCanvas.Visibility == Visibility.Visible)
            {
                try
                {
                    // Steps the highlight mode up to the last index; the band height is the
                    // preview height divided by that mode's divisor, so a divisor of 4 on a
                    // 600-high preview gives 150.
                    if (cur_ReadingLineYellowRectMode < totalReadingLineYellowRectMode - 1)
                    {
                        cur_ReadingLineYellowRectMode = ++cur_ReadingLineYellowRectMode;
                        readingLineYellowRect.Height = previewImage.ActualHeight / ((double)ReadingLineYellowRectMode[cur_ReadingLineYellowRectMode]);
                    }
                    readingLineRefresh();
                }
                catch (Exception ex)
                {

                }
            }
        }

        /// <summary>
        /// For the mask it raises maskingToolHeight_parameter by 4 while it is at most 12, so
        /// starting at 4 it goes 8, 12, 16 and then stays.
        /// </summary>
        private void smallerMaskingBtn_Click(object sender, RoutedEventArgs e)
        {
            if (readingAidMask.Visibility == Visibility.Visible)
            {
                try
                {
                    if (maskingToolHeight_parameter <= 12)
                    {
                        maskingToolHeight_parameter += 4;
                    }
                    refreshReadingAidMask();
                }
                catch (Exception ex)
                {

                }
            }

            if (readingLineCanvas.Visibility == Visibility.Visible)
            {
                try
                {
                    if (cur_ReadingLineYellowRectMode > 0)
                    {
                        cur_ReadingLineYellowRectMode = --cur_ReadingLineYellowRectMode;
                        // Mode 0 hides the band by setting its height to zero instead of dividing
                        // by the table value.
                        if (cur_ReadingLineYellowRectMode == 0)
                        {
                            readingLineYellowRect.Height = 0;
                        }
                        else
                        {
                            readingLineYellowRect.Height = previewImage.ActualHeight / ((double)ReadingLineYellowRectMode[cur_ReadingLineYellowRectMode]);
                        }
                    }
                    readingLineRefresh();
                }
                catch (Exception ex)
                {

                }
            }
        }


        private void liveBroadcastLinkBtn_Click(object sender, RoutedEventArgs e)
        {

        }


        private void funcName_Click(object sender, RoutedEventArgs e)
        {
            // Each function button's Tag holds the function name passed to FuncChange.
            FuncChange((sender as Control).Tag.ToString());
        }

        /// <summary>
        /// Turning on starts a 30 ms refresh timer, clears the old image and shows the image with
        /// the "on" icon and color; turning off is handed to force_disable_superResolution.
        /// </summary>
        private void superResolutionBtn_Click(object sender, RoutedEventArgs e)
        {
            if (superResolutionImage.Visibility == Visibility.Collapsed)
            {
                // Cleared before the timer starts so the first tick begins from a not-running
                // state.
                isDoingRefreshSuperResolutionTimer_Tick = false;

                refreshSuperResolutionTimer = new DispatcherTimer();
                refreshSuperResolutionTimer.Tick += new EventHandler(this.RefreshSuperResolutionTimer_Tick);
                refreshSuperResolutionTimer.Interval = new TimeSpan(0, 0, 0, 0, 30);
                refreshSuperResolutionTimer.Start();
                try
                {
                    superResolutionImage.Source = null;
                }
                catch (Exception e1)
                {
                }
                superResolutionImage.Visibility = Visibility.Visible;
                superResolutionBtn.Image = superResolutionOn_img;
                superResolutionBtn.Foreground = superResolutionOn_color;
            }
            else
            {
                force_disable_superResolution();
            }
            return;
        }

        /// <summary>
        /// Matches the drive whose first two characters, such as "C:", equal the file path's; if
        /// that drive is ready and has minMB megabytes or less free, it logs, stops recording,
        /// warns and returns false. It returns true when no drive matches or a check throws.
        /// </summary>
        private bool checkDriveFreeSpace(int minMB = 20, string fileName = "")
        {
            bool ifRecording = true;
            string ss = fileName.Substring(0, 2);
            foreach (DriveInfo info in DriveInfo.GetDrives())
            {
                if (info.Name.Substring(0, 2).ToLower() == ss.ToLower())
                {
                    try
                    {
                        if (info.IsReady == true)
                        {
                            // The 1024L factors force long arithmetic; with the default 20 this is
                            // 20971520 bytes, and large minMB values cannot overflow int.
                            long safety = minMB * 1024L * 1024L;
                            if (info.AvailableFreeSpace <= safety)
                            {
                                // The log entry carries the thread id and drive details and is
                                // posted only when logging is supported.
                                if (ICLog.IsSupportedLog)
                                {
                                    Hashtable hashtable = new Hashtable();
                                    hashtable.Add("0", System.Threading.Thread.CurrentThread.ManagedThreadId);
                                    hashtable.Add("1", "STOP Record! checkDriveFreeSapce Drive " + info.Name + " Drive type: " + info.DriveFormat.ToString() + "  AvailableFreeSpace " + info.AvailableFreeSpace);
                                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, hashtable);
                                }
                                forceStopRecording();
                                System.Windows.MessageBox.Show("DISK is less than " + minMB + "MB, STOP Recording.");
                                ifRecording = false;
                                return ifRecording;
                            }
                        }
                    }
                    catch (Exception e1)
                    {

                    }
                }
            }
            return ifRecording;
        }
        /// <summary>
        /// switch function List
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void showMainFuncBtn_Click(object sender, RoutedEventArgs e)
        {
            // When the list opens, only the bottom corners are rounded, the arrow is turned 180
            // degrees and the list is sized to 80% of the window width.
            toogleSubMenu(functionList);
            if (functionList.Visibility == Visibility.Visible)
            {
                showMainFuncBtnBorder.CornerRadius = new CornerRadius(0, 0, 8, 8);
                showMainFuncBtn.Tag = "on";
                showMainFuncBtnImgAngle.Angle = 180;
                functionList.Width = this.Width * 0.8;
                // Invoking an empty delegate at ApplicationIdle priority waits for pending layout
                // work, so setNowFirstIndex runs against the new width.
                functionList.Dispatcher.Invoke(DispatcherPriority.ApplicationIdle, new NoArgDelegate(delegate { }));
                functionList.setNowFirstIndex(currFunc);
            }
            else
            {
                showMainFuncBtn.Tag = "off";
                showMainFuncBtnBorder.CornerRadius = new CornerRadius(8, 8, 8, 8);
                showMainFuncBtnImgAngle.Angle = 0;
            }
        }

        /// <summary>
        /// An open list is closed first and then given vv; a list that was already closed is left
        /// as it is, while the toggle's border always gets vv.
        /// </summary>
        private void setFunctionListVisible(Visibility vv)
        {
            if (showMainFuncBtn.Tag.ToString() == "on")
            {
                showMainFuncBtn_Click(null, null);//closed the function List.
                functionList.Visibility = vv;
            }
            showMainFuncBtnBorder.Visibility = vv;
        }
    }
}
